using System.Windows;

namespace TOFViewer
{
    public partial class App : Application
    {
    }
}

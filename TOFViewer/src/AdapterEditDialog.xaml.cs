/*
 * Code-behind for the adapter settings window; it only loads the XAML layout, and its Dispose
 * method has an empty body.
 */
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for AdapterEditDialog.xaml
    /// </summary>
    public partial class AdapterEditDialog : Window
    {
        public AdapterEditDialog()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for WarningIcon.xaml
    /// </summary>
    public partial class WarningIcon : UserControl
    {
        /// <summary>
        /// Builds the empty iconContainer border declared in the markup.
        /// </summary>
        public WarningIcon()
        {
            InitializeComponent();
        }

    }
}

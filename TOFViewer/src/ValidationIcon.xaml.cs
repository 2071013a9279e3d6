using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for ValidationIcon.xaml
    /// </summary>
    public partial class ValidationIcon : UserControl
    {
        /// <summary>
        /// Builds the empty iconContainer border declared in the markup.
        /// </summary>
        public ValidationIcon()
        {
            InitializeComponent();
        }

    }
}

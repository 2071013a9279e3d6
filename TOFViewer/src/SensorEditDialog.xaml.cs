/*
 * Window that only loads its XAML layout; SensorEditDialogVM holds the editing logic and closes
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for SensorEditDialog.xaml
    /// </summary>
    public partial class SensorEditDialog : Window
    {
        public SensorEditDialog()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
        }
    }
}

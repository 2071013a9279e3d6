using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// The overlay with which SensorDiscoveryUserControl asks before a restore or firmware update
    /// of several sensors; the host attaches its handlers to the two buttons for each prompt.
    /// </summary>
    public partial class MultiSensorOperationConfirmationUserControl : UserControl
    {
        public MultiSensorOperationConfirmationUserControl()
        {
            InitializeComponent();
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}

using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// The bus line drawn beside a sensor icon in SensorDiscoveryUserControl: a full vertical bus
    /// where the column goes on, a half one where it ends.
    /// </summary>
    public partial class SensorConnectorUserControl : UserControl
    {
        public SensorConnectorUserControl()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// One bit of a coil register in IndustrialProtocolRegisterUserControl: its position and its
    /// state; the host sets the tooltip and the highlight on _ParentDockPanel.
    /// </summary>
    public partial class IndustrialProtocolCoilUserControl : UserControl
    {
        public IndustrialProtocolCoilUserControl()
        {
            InitializeComponent();
        }
    }
}

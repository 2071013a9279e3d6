using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Loads a device's factory test captures (.t3f) from a search path plus device unique ID. The
    /// owner wires the browse button, the GO tab and the hit-test rectangle around the panel.
    /// </summary>
    public partial class FactoryAssistantUserControl : UserControl
    {
        public FactoryAssistantUserControl()
        {
            InitializeComponent();
            // A SelectionTab starts unavailable and ignores clicks until it is made available.
            _GoSelectionTab.Caption = "GO";
            _GoSelectionTab.IsAvailable = true;
            _GoSelectionTab.IsSelected = true;
        }
    }
}

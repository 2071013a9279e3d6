/*
 * Shows one of two camera images for the 3D view's reset state; the ResetState setter records a
 * changed value and swaps which image is visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for Reset3DViewUserControl.xaml
    /// </summary>
    public partial class Reset3DViewUserControl : UserControl
    {
        private bool _IsReset;

        public Reset3DViewUserControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates the named images, so the initial false
            // state shows _Reset3DCamera.
            ShowResetState();
        }

        public bool ResetState
        {
            set
            {
                // Equal values are skipped, so images change only on a real toggle.
                if (value == _IsReset)
                    return;
                _IsReset = value;
                ShowResetState();
            }
            get { return _IsReset; }
        }

        private void ShowResetState()
        {
            if (_IsReset)
            {
                _Reset3DCameraNormal.Visibility = Visibility.Visible;
                _Reset3DCamera.Visibility = Visibility.Collapsed;
            }
            else
            {
                _Reset3DCameraNormal.Visibility = Visibility.Collapsed;
                _Reset3DCamera.Visibility = Visibility.Visible;
            }
        }
    }
}

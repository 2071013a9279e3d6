/*
 * Shows one of four flow-direction arrow grids and a selection border. Each Set method hides all
 * four grids first and then shows only its own, so one arrow is visible after any such call.
 * IsSelected paints the border green or clears it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for FlowDirectionSelectionUserControl
    /// </summary>
    public partial class FlowDirectionSelectionUserControl : UserControl
    {
        private bool _IsSelected = false;

        public FlowDirectionSelectionUserControl()
        {
            InitializeComponent();
            _SelectionBorder.Background = null;
        }

        /// <summary>
        /// Every Set method calls this first. That keeps a previous direction from staying visible
        /// beside the new one.
        /// </summary>
        private void HideAllDirections()
        {
            _RightFlowGrid.Visibility = Visibility.Hidden;
            _LeftFlowGrid.Visibility = Visibility.Hidden;
            _UpFlowGrid.Visibility = Visibility.Hidden;
            _DownFlowGrid.Visibility = Visibility.Hidden;
        }

        public void SetRightX()
        {
            HideAllDirections();
            _RightFlowGrid.Visibility = Visibility.Visible;
        }

        public void SetLeftX()
        {
            HideAllDirections();
            _LeftFlowGrid.Visibility = Visibility.Visible;
        }

        public void SetUpY()
        {
            HideAllDirections();
            _UpFlowGrid.Visibility = Visibility.Visible;
        }

        public void SetDownY()
        {
            HideAllDirections();
            _DownFlowGrid.Visibility = Visibility.Visible;
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                // A null brush removes the border colour, so deselecting draws no outline.
                _SelectionBorder.BorderBrush = _IsSelected ? new SolidColorBrush(Colors.Green) : null;
            }
        }
    }
}

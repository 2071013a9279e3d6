/*
 * Shows which of four flip orientations is selected by making one of two stack panels visible and
 * filling one of its two polygons black. The FlipMode property stores the choice and redraws
 * through ShowFlipMode only when the value changes. The constructor draws the initial horizontal
 * normal state once the XAML elements exist.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for FlipModeSelectorUserControl.xaml
    /// </summary>
    public partial class FlipModeSelectorUserControl : UserControl
    {
        /// <summary>
        /// Horizontal values use the left and right polygons and vertical values use the top and
        /// bottom polygons. NORMAL fills the first of each pair and FLIPPED fills the second.
        /// </summary>
        public enum FlipModeType
        {
            HORIZONTAL_NORMAL,
            HORIZONTAL_FLIPPED,
            VERTICAL_NORMAL,
            VERTICAL_FLIPPED
        }

        private FlipModeType _FlipMode;

        public FlipModeSelectorUserControl()
        {
            // This must run before ShowFlipMode, because it creates the named panels and polygons
            // that ShowFlipMode changes.
            InitializeComponent();

            // The field is set directly because HORIZONTAL_NORMAL is already the enum's default
            // value, so the property setter would return early and draw nothing.
            _FlipMode = FlipModeType.HORIZONTAL_NORMAL;
            ShowFlipMode();
        }

        #region Public Properties
        public FlipModeType FlipMode
        {
            get 
            {
                return _FlipMode; 
            }

            set
            {
                if (_FlipMode == value)
                    return;

                _FlipMode = value;
                ShowFlipMode();
            }
        }
        #endregion

        #region Private Methods

        void ShowFlipMode()
        {
            switch (_FlipMode)
            {
                case FlipModeType.HORIZONTAL_NORMAL:
                    // An opacity of 0 hides the panel but keeps its layout space.
                    _VerticalStackPanel.Opacity = 0.0;
                    _HorizontalStackPanel.Opacity = 1.0;
                    _HorizontalLeftPolygon.Fill = new SolidColorBrush(Colors.Black);
                    // Clearing the other polygon's fill leaves exactly one polygon marked.
                    _HorizontalRightPolygon.Fill = null;
                    break;
                case FlipModeType.HORIZONTAL_FLIPPED:
                    _VerticalStackPanel.Opacity = 0.0;
                    _HorizontalStackPanel.Opacity = 1.0;
                    _HorizontalLeftPolygon.Fill = null;
                    _HorizontalRightPolygon.Fill = new SolidColorBrush(Colors.Black);
                    break;
                case FlipModeType.VERTICAL_NORMAL:
                    _HorizontalStackPanel.Opacity = 0.0;
                    _VerticalStackPanel.Opacity = 1.0;
                    _VerticalTopPolygon.Fill = new SolidColorBrush(Colors.Black);
                    _VerticalBottomPolygon.Fill = null;
                    break;

                case FlipModeType.VERTICAL_FLIPPED:
                    _HorizontalStackPanel.Opacity = 0.0;
                    _VerticalStackPanel.Opacity = 1.0;
                    _VerticalTopPolygon.Fill = null;
                    _VerticalBottomPolygon.Fill = new SolidColorBrush(Colors.Black);
                    break;
            }
        }


        #endregion
    }
}

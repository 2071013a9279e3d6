/*
 * Code-behind for a cell showing one text value on a translucent background. The background is
 * grey with "---" when empty, red when the caller flags the value as exceeding limits, and blue
 * otherwise.
 */
using System.Windows.Media;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for PeakHeightCellUserControl.xaml
    /// </summary>
    public partial class PeakHeightCellUserControl : UserControl
    {
        public static readonly SolidColorBrush EXCEEDS_LIMITS_BRUSH = new SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0x00, 0x00));
        public static readonly SolidColorBrush WITHIN_LIMITS_BRUSH = new SolidColorBrush(Color.FromArgb(0x88, 0x00, 0x00, 0xFF));
        public static readonly SolidColorBrush EMPTY_CELL_BRUSH = new SolidColorBrush(Color.FromArgb(0x88, 0x50, 0x50, 0x50));

        /// <summary>
        /// The static brushes are shared by every cell, so they are frozen to make them read-only.
        /// </summary>
        static PeakHeightCellUserControl()
        {
            EXCEEDS_LIMITS_BRUSH.Freeze();
            WITHIN_LIMITS_BRUSH.Freeze();
            EMPTY_CELL_BRUSH.Freeze();
        }

        public PeakHeightCellUserControl()
        {
            InitializeComponent();

            // New cells start in the empty state.
            SetEmptyCell();
        }

        public void SetEmptyCell()
        {
            _ParentBorder.Background = EMPTY_CELL_BRUSH;
            _TextValueTextBlock.Text = "---";
        }

        /// <summary>
        /// The caller decides the limit check; this only picks the matching brush.
        /// </summary>
        public void SetCellValue(string textValue, bool exceedsLimits)
        {
            _TextValueTextBlock.Text = textValue;
            _ParentBorder.Background = exceedsLimits ? EXCEEDS_LIMITS_BRUSH : WITHIN_LIMITS_BRUSH;
        }
    }
}

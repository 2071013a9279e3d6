using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    public partial class PeakHeightMatrixUserControl : UserControl
    {
        /// <summary>
        /// Controls the minimum size of the grid.
        /// 
        /// WARNING - changing either of the below values will result in re-sizing the font in the cells.
        /// </summary>
        public static readonly int MINIMUM_GRID_SIZE_X = 130;
        public static readonly int MINIMUM_GRID_SIZE_Y = 72;
        public static readonly int MAXIMUM_GRID_SIZE_X = 200;
        public static readonly int MAXIMUM_GRID_SIZE_Y = 200;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PeakHeightMatrixUserControl()
        {
            InitializeComponent();
            int x = _MatrixParentGrid.Children.Count;
        }

        /// <summary>
        /// Updates aspect ratio based on the lengths and widths as they come from the mode data.
        /// </summary>
        /// <param name="binLengthX"></param>
        /// <param name="binWidthY"></param>
        public void UpdateAspectRatio(int binLengthX, int binWidthY)
        {
            int matrixWidth = MINIMUM_GRID_SIZE_X;
            int matrixHeight = MINIMUM_GRID_SIZE_Y;

            // The longer side is scaled and the shorter stays at its minimum; equal sides give a
            // ratio of 1 and the minimum size.
            if (binLengthX >= binWidthY) 
            {
                matrixHeight = MINIMUM_GRID_SIZE_Y;
                // The ratio is an integer quotient: length 250 and width 100 give 2, so the width
                // is 260, which is then capped at 200.
                matrixWidth = MINIMUM_GRID_SIZE_X * (binLengthX / binWidthY);
            } 
            else 
            {
                matrixWidth = MINIMUM_GRID_SIZE_X;
                matrixHeight = MINIMUM_GRID_SIZE_Y * (binWidthY / binLengthX);
            }

            // Each side is capped on its own after scaling, so the other side keeps its value.
            if (matrixWidth > MAXIMUM_GRID_SIZE_X)
            {
                matrixWidth = MAXIMUM_GRID_SIZE_X;
            }
            if (matrixHeight > MAXIMUM_GRID_SIZE_Y)
            {
                matrixHeight = MAXIMUM_GRID_SIZE_Y;
            }

            _MatrixParentGrid.Width = matrixWidth;
            _MatrixParentGrid.Height = matrixHeight;
        }

        /// <summary>
        /// Sets the units label. This can be changed regardless of units being used
        /// by the rest of the app
        /// 
        /// Clears the existing data before setting new units.
        /// </summary>
        /// <param name="unitsText"></param>
        public void SetUnits(string unitsText)
        {
            _PeakZoneUnits.Text = unitsText;
            for (int i = 0; i < _MatrixParentGrid.Children.Count; ++i) 
            {
                // With isEmpty true, the text and limit flag are ignored.
                SetCellValue(i, "", false, true);
            }
        }

        /// <summary>
        /// Sets the value for the cell identified by the matrix index (0-8, starting in top left, going across)
        /// </summary>
        /// <param name="matrixIndex"></param>
        /// <param name="textValue"></param>
        /// <param name="exceedsLimits"></param>
        public void SetCellValue(int matrixIndex, string textValue, bool exceedsLimits, bool isEmpty)
        {       
            PeakHeightCellUserControl cell = null;
            // The index follows the order of Children, which matches the XAML declaration order:
            // row is index / 3, column is index % 3.
            if (matrixIndex < 0 || matrixIndex >= 9) 
            {
                return;
            }
            // If the grid holds any other number of children, every call does nothing, including
            // the clearing in SetUnits.
            if (_MatrixParentGrid.Children.Count != 9)
            {
                return;
            }
            // An index holding a child that is not a cell is skipped without error.
            if (!(_MatrixParentGrid.Children[matrixIndex] is PeakHeightCellUserControl))
            {
                return;
            }
            cell = (_MatrixParentGrid.Children[matrixIndex] as PeakHeightCellUserControl);

            
            if (isEmpty) 
            {
                cell.SetEmptyCell();
                return;
            }

            cell.SetCellValue(textValue, exceedsLimits);
        }

        /// <summary>
        /// Sets value in the parent LOPS cell for peak zone minus zone fill (format should already have the percent).
        /// </summary>
        /// <param name="text"></param>
        public void SetLopsidedViaPeakMinusFill(string text)
        {
            _PeakMinusFillPercentTextBlock.Text = text;
        }

    }
}

/*
 * Estimates how full a rectangular bin is from a time-of-flight point capture by dropping the
 * points into a grid of square cells laid over the bin floor. SetInputs must run first: it stores
 * the bin's bottom-centre position and dimensions and builds the BinGrid cells, centred on the
 * origin. ComputeResults then resets the cells, adds each in-bounds point's Z to its cell, and
 * walks outward from the centre cell in rings, lowering any cell whose Z rises too far above its
 * inner neighbour. It then turns each cell's Z into a fill height measured up from the bottom Z.
 * FillPercent and PeakHeight report the outcome of the last ComputeResults call.
 */
using System;
using TOF3DLibrary;

namespace TOFViewer
{
    public class BinFillViaMesh
    {
        /// <summary>
        /// Cell edge in mm; it is read both when cells are built and when points are mapped to
        /// cells, so changing it after SetInputs makes the two disagree.
        /// </summary>
        public static int GRID_SIZE_MM = 32;

        int _BottomCX;
        int _BottomCY;
        int _BottomCZ;
        int _LengthX;
        int _WidthY;
        int _HeightZ;

        /// <summary>
        /// Integer halves of the bin size; with a length of 101 they give -50 and 50.
        /// </summary>
        int _MinX;
        int _MaxX;
        int _MinY;
        int _MaxY;

        /// <summary>
        /// One cell more than the bin size divides into, so a point at exactly _MaxX still has a
        /// cell: length 640 gives 640/32+1 = 21 cells, and x = 320 maps to index 20.
        /// </summary>
        int _XGrids;
        int _YGrids;

        BinGrid[,] _Grids;

        int _FillPercent;
        int _PeakHeight;

        /// <summary>
        /// A neighbour more than 100 above the inner cell is pulled down to 33 above it.
        /// </summary>
        int SPAN_THRESHOLD = 100;
        int SPAN_BOOST = 33;

        public BinFillViaMesh()
        {

        }

        public void SetInputs(int bottomCX, int bottomCY, int bottomCZ, int lengthX, int widthY, int heightZ)
        {
            _BottomCX = bottomCX;
            _BottomCY = bottomCY;
            _BottomCZ = bottomCZ;

            _LengthX = lengthX;
            _WidthY = widthY;
            _HeightZ = heightZ;

            _MinX = -(_LengthX / 2);
            _MaxX = _LengthX / 2;

            _MinY = -(_WidthY / 2);
            _MaxY = _WidthY / 2;

            _XGrids = (lengthX / GRID_SIZE_MM) + 1;
            _YGrids = (widthY / GRID_SIZE_MM) + 1;

            int startY = 0;
            int startX = 0;

            bool isYEdge = false;
            bool isXEdge = false;

            // Indexed [row, column], that is [y, x], everywhere in this class.
            _Grids = new BinGrid[_YGrids, _XGrids];

            startY = _MinY;

            for (int y = 0; y < _YGrids; y++)
            {
                isYEdge = false;

                if (y == 0 || (y + 1) == _YGrids)
                {
                    isYEdge = true;
                }

                startX = _MinX;

                for (int x = 0; x < _XGrids; x++)
                {
                    isXEdge = false;

                    if (x == 0 || (x + 1) == _XGrids)
                    {
                        isXEdge = true;
                    }

                    // Cell bounds are inclusive and span GRID_SIZE_MM values, so the extra last
                    // cell reaches past the bin: with _MinX -320 the last cell covers 320 to 351.
                    _Grids[y, x] = new BinGrid(startX, 
                        startY,
                        (startX + GRID_SIZE_MM - 1),
                        (startY + GRID_SIZE_MM - 1),
                        (isYEdge || isXEdge));

                    startX += GRID_SIZE_MM;
                }

                startY += GRID_SIZE_MM;
            }
        }

        public void Reset()
        {
            _PeakHeight = 0;
            _FillPercent = 0;

            for (int y = 0; y < _YGrids; y++)
            {
                for (int x = 0; x < _XGrids; x++)
                {
                    _Grids[y, x].ResetZValues();
                }
            }
        }

        /// <summary>
        /// Compares the cell with the one in row gridY-1 and lowers that outer cell if it is more
        /// than SPAN_THRESHOLD higher: current 500 and north 650 differ by 150, so north becomes
        /// 533.
        /// </summary>
        void IterateUpwards(int gridY, int gridX)
        {
            // Verify that there is a valid grid north of the current position

            if (gridY < 1)
            {
                return;
            }

            // Check left-to-right bounds of grid

            if (gridX < 0 || (gridX + 1) > _XGrids)
            {
                return;
            }

            int currentZ = _Grids[gridY, gridX].ZValue;
            int northZ = _Grids[(gridY - 1), gridX].ZValue;

            if ((northZ - currentZ) > SPAN_THRESHOLD)
            {
                _Grids[(gridY - 1), gridX].ZValue = currentZ + SPAN_BOOST;
            }
        }

        /// <summary>
        /// Mirror of IterateUpwards for row gridY+1; gridY+2 &gt; _YGrids means no such row exists.
        /// </summary>
        void IterateDownwards(int gridY, int gridX)
        {
            // Verify that there is a valid grid south of the current position

            if ((gridY + 2) > _YGrids)
            {
                return;
            }

            // Check left-to-right bounds of grid

            if (gridX < 0 || (gridX + 1) > _XGrids)
            {
                return;
            }

            int currentZ = _Grids[gridY, gridX].ZValue;
            int southZ = _Grids[(gridY + 1), gridX].ZValue;

            if ((southZ - currentZ) > SPAN_THRESHOLD)
            {
                _Grids[(gridY + 1), gridX].ZValue = currentZ + SPAN_BOOST;
            }
        }

        /// <summary>
        /// Same rule across columns, against column gridX-1; southZ here holds that western
        /// neighbour's value.
        /// </summary>
        void IterateLeftwards(int gridY, int gridX)
        {
            // Verify that there is a valid grid west of the current position

            if (gridX < 1)
            {
                return;
            }

            // Check top-to-bottom bounds of grid

            if (gridY < 0 || (gridY + 1) > _YGrids)
            {
                return;
            }

            int currentZ = _Grids[gridY, gridX].ZValue;
            int southZ = _Grids[gridY, (gridX - 1)].ZValue;

            if ((southZ - currentZ) > SPAN_THRESHOLD)
            {
                _Grids[gridY, (gridX - 1)].ZValue = currentZ + SPAN_BOOST;
            }
        }

        /// <summary>
        /// Same rule against column gridX+1, which exists only while gridX+2 &lt;= _XGrids.
        /// </summary>
        void IterateRightwards(int gridY, int gridX)
        {
            // Verify that there is a valid grid east of the current position

            if ((gridX + 2) > _XGrids)
            {
                return;
            }

            // Check top-to-bottom bounds of grid

            if (gridY < 0 || (gridY + 1) > _YGrids)
            {
                return;
            }

            int currentZ = _Grids[gridY, gridX].ZValue;
            int southZ = _Grids[gridY, (gridX + 1)].ZValue;

            if ((southZ - currentZ) > SPAN_THRESHOLD)
            {
                _Grids[gridY, (gridX + 1)].ZValue = currentZ + SPAN_BOOST;
            }
        }

        /// <summary>
        /// Each ring cell at this radius pushes the limit onto the next ring out, so with radius 1
        /// around (5,5), rows 4 and 6 are checked against rows 3 and 7. Because radii grow in
        /// order, a lowered cell then serves as the reference for the ring beyond it.
        /// </summary>
        void IterateOutwards(int centerYIndex, int centerXIndex, int radius)
        {
            for (int x = (centerXIndex - radius); x < (centerXIndex + radius); x++)
            {
                IterateUpwards((centerYIndex - radius), x);
                IterateDownwards((centerYIndex + radius), x);
            }

            for (int y = (centerYIndex - radius); y < (centerYIndex + radius); y++)
            {
                IterateLeftwards(y, (centerXIndex - radius));
                IterateRightwards(y, (centerXIndex + radius));
            }
        }

        /// <summary>
        /// Needs SetInputs first; the capture's Y and Z arrays are read by the same index as
        /// FilteredXsMM, so they must be at least as long.
        /// </summary>
        public bool ComputeResults(TOFCapture capture)
        {
            int x;
            int y;
            int z;

            int gridX = 0;
            int gridY = 0;

            int totalTop = 0;
            int fillHeight = 0;

            Reset();

            BinGrid unitGrid;

            for (int i = 0; i < capture.FilteredXsMM.Length; i++)
            {
                x = capture.FilteredXsMM[i];
                y = capture.FilteredYsMM[i];
                z = capture.FilteredZsMM[i];

                // Points with Z of zero or below are dropped.
                if (z > 0)
                {
                    if ((x >= _MinX) && (x <= _MaxX) && (y >= _MinY) && (y <= _MaxY))
                    {
                        // Offsets from the minimum map to cells: x = -289 with _MinX -320 gives
                        // 31/32 = 0, and x = -288 gives 1.
                        gridX = (x - _MinX) / GRID_SIZE_MM;
                        gridY = (y - _MinY) / GRID_SIZE_MM;

                        _Grids[gridY, gridX].AddZValue(z);
                    }
                }
            }

            gridY = _YGrids / 2;
            gridX = _XGrids / 2;

            // Runs until the radius passes half of both dimensions; rings that leave the grid on
            // one axis are skipped by the bounds checks.
            for (int radius = 1; 
                (radius <= (_YGrids / 2)) ||
                (radius <= (_XGrids / 2));
                radius++)
            {
                IterateOutwards(gridY, gridX, radius);
            }

            int boundaryFill = 0;
            fillHeight = 0;

            int thresholdCells = 2;

            for (y = 0; y < _YGrids; y++)
            {
                for (x = 0; x < _XGrids; x++)
                {
                    unitGrid = _Grids[y, x];

                    // Each cell's final Z is computed only here, after the outward pass.
                    unitGrid.ComputeZValue();

                    z = unitGrid.ZValue;

                    // Fill height is how far the cell sits above the bottom Z: bottom 1200 and z
                    // 900 give 300. A Z at or past the bottom gives 0, and the result is capped at
                    // the bin height.
                    if (z >= _BottomCZ)
                    {
                        fillHeight = 0;
                    }
                    else
                    {
                        fillHeight = _BottomCZ - z;
                    }

                    if (fillHeight > _HeightZ)
                    {
                        fillHeight = _HeightZ;
                    }

                    // Peak height only counts interior cells with more than 3 samples. With 21
                    // rows, that means rows 2 through 17.
                    if ((!unitGrid.IsEdge) && 
                        (y >= thresholdCells) &&
                        ((y + 1 + thresholdCells) < _YGrids) &&
                        (x >= thresholdCells) &&
                        ((x + 1 + thresholdCells) < _XGrids) &&
                        (fillHeight > _PeakHeight) &&
                        (unitGrid.ZSamples > 3))
                    {
                        _PeakHeight = fillHeight;
                    }

                    // Adds this cell's filled volume in cubic mm.
                    totalTop += fillHeight * GRID_SIZE_MM * GRID_SIZE_MM;
                }
            }

            // Filled volume as a percentage of the bin: 61,440,000 filled out of 640×480×400 =
            // 122,880,000 gives 50.
            _FillPercent = System.Convert.ToInt16((System.Convert.ToSingle(totalTop * 100.0)) / (System.Convert.ToSingle((double)_LengthX * _WidthY * _HeightZ)));

            return true;
        }

        public int FillPercent { get { return _FillPercent; } }
        public int PeakHeight { get { return _PeakHeight; } }
    }
}

/*
 * Draws contour lines for a grid of raw distance values onto a WPF Canvas. RenderContourImage
 * samples rawValues into reusable buffers, builds pixel coordinates and evenly spaced levels, then
 * hands them to Conrec.Contour with RenderSegment as its callback. The drawing context and pen sit
 * in fields only during that call, so RenderSegment can draw only while a render is running.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TOFViewer
{
    public class ContourImage
    {
        double[,] _Distances = null;
        double[] _XIndexes = null;
        double[] _YIndexes = null;
        double[] _ZLevels = null;
        /// <summary>
        /// Set only while RenderContourImage runs, so RenderSegment draws through it.
        /// </summary>
        DrawingContext _RenderContext = null;
        Pen _RenderPen = null;
        int _RenderedSegments = 0;

        public Pen BlackPen = new Pen()     { Thickness = 1, Brush = Brushes.Black };
        public Pen WhitePen = new Pen()     { Thickness = 1, Brush = Brushes.White };
        public Pen GreenPen = new Pen()     { Thickness = 1, Brush = Brushes.DarkGreen };
        public Pen BluePen = new Pen()      { Thickness = 1, Brush = Brushes.DarkBlue };

        public ContourImage()
        {
            // A frozen pen can no longer be changed, which lets WPF share it and skip change
            // tracking.
            BlackPen.Freeze();
            WhitePen.Freeze();
            GreenPen.Freeze();
            BluePen.Freeze();
        }

        void RenderSegment(double x1, double y1, double x2, double y2, double z)
        {
            _RenderContext.DrawLine(_RenderPen, new Point(x1, y1), new Point(x2, y2));
            _RenderedSegments++;
        }

        public void RenderContourImage(Canvas contourCanvas, Pen contourPen, short[] rawValues, int width, int height, int minimumLevel, int maximumLevel, int levelStepSize, int decimationLevel = 1)
        {
            int i = 0;
            int decimatedWidth = width;
            int decimatedHeight = height;

            // Decimation is clamped to 1..4, so 0 becomes 1 and 6 becomes 4.
            if (decimationLevel < 1)
            {
                decimationLevel = 1;
            }
            else if (decimationLevel > 4)
            {
                decimationLevel = 4;
            }

            decimatedWidth = width / decimationLevel;
            decimatedHeight = height / decimationLevel;
            if (_Distances == null)
            {
                _Distances = new double[decimatedWidth, decimatedHeight];
                _XIndexes = new double[decimatedWidth];
                _YIndexes = new double[decimatedHeight];
            }
            else
            {
                if (_Distances.GetUpperBound(0) != decimatedWidth || _Distances.GetUpperBound(1) != decimatedHeight)
                {
                    _Distances = new double[decimatedWidth, decimatedHeight];
                    _XIndexes = new double[decimatedWidth];
                    _YIndexes = new double[decimatedHeight];
                }
            }

            for (int y = 0; y < decimatedHeight; y++)
            {
                // This is the start of image row y*decimationLevel, and every decimationLevel-th
                // pixel in it is read. For example, width 640, level 2 and y 3 give i 3840.
                // rawValues must hold width*height row-major values.
                i = (y * decimationLevel) * width;
                for (int x = 0; x < decimatedWidth; x++)
                {
                    _Distances[x, y] = rawValues[i];
                    i += decimationLevel;
                }
            }
            // Coordinates stay in full-image pixels, so the contours line up with the undecimated
            // image.
            for (int x = 0; x < decimatedWidth; x++)
            {
                _XIndexes[x] = x * decimationLevel;
            }
            for (int y = 0; y < decimatedHeight; y++)
            {
                _YIndexes[y] = y * decimationLevel;
            }

            // The level count rounds up, and the last level may pass maximumLevel. For example,
            // min 0, max 10 and step 4 give 3 levels, and remainder 2 adds one more: 0, 4, 8, 12.
            // levelStepSize must be nonzero.
            int zLevelCount = (maximumLevel - minimumLevel) / levelStepSize + 1;
            if ((maximumLevel - minimumLevel) % levelStepSize > 0)
            {
                zLevelCount++;
            }
            if (_ZLevels == null)
            {
                _ZLevels = new double[zLevelCount];
            }
            else
            {
                if (_ZLevels.Length != zLevelCount)
                {
                    _ZLevels = new double[zLevelCount];
                }
            }
            i = 0;
            _ZLevels[i++] = minimumLevel;
            while (i < zLevelCount)
            {
                _ZLevels[i] = _ZLevels[i - 1] + levelStepSize;
                i++;
            }

            _RenderedSegments = 0;
            DrawingVisual drawingVisual = new DrawingVisual();
            // Lines drawn into the context show only after Close.
            _RenderContext = drawingVisual.RenderOpen();

            _RenderPen = contourPen;
            Conrec.Contour(_Distances, _XIndexes, _YIndexes, _ZLevels, RenderSegment);
            
            _RenderContext.Close();

            // Earlier drawings stay, so each call adds one more child.
            contourCanvas.Children.Add(new VisualHost() { Visual = drawingVisual });

            // Releases the closed context and the caller's pen between renders.
            _RenderPen = null;
            _RenderContext = null;
        }
    }
}

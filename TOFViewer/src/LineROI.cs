using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TOFViewer
{
    /// <summary>
    /// A line region of interest on the 2D image overlay, whose coordinates are image pixels. Either end is
    /// dragged by its handle, and the whole line by the line itself. LineChangedEvent gives the end points
    /// whenever SetLine places the line and whenever a drag that moved it ends.
    /// </summary>
    public class LineROI : Canvas
    {
        /// <summary>
        /// The end points of the line after a change.
        /// </summary>
        public class LineROIUpdateEventArgs : EventArgs
        {
            public Point StartPoint { get; private set; }
            public Point EndPoint { get; private set; }

            public LineROIUpdateEventArgs(Point startPoint, Point endPoint)
            {
                StartPoint = startPoint;
                EndPoint = endPoint;
            }

            /// <summary>
            /// The end points rounded to whole pixels.
            /// </summary>
            public void GetPointInInt(out int startX, out int startY, out int endX, out int endY)
            {
                startX = Convert.ToInt32(StartPoint.X);
                startY = Convert.ToInt32(StartPoint.Y);
                endX = Convert.ToInt32(EndPoint.X);
                endY = Convert.ToInt32(EndPoint.Y);
            }
        }

        public event EventHandler<LineROIUpdateEventArgs> LineChangedEvent;

        private static readonly SolidColorBrush LINE_BRUSH = new SolidColorBrush(Colors.Yellow);
        private static readonly SolidColorBrush HANDLE_BRUSH = new SolidColorBrush(Colors.Red);

        private readonly Line _Line = new Line();
        private readonly Rectangle _StartHandle = new Rectangle();
        private readonly Rectangle _EndHandle = new Rectangle();
        private Point _StartPoint = new Point();
        private Point _EndPoint = new Point();
        // The element being dragged (a handle or the line), the last mouse position over the parent, and
        // whether the drag has moved anything yet.
        private UIElement _MouseDragElement = null;
        private Point _MouseDragLastPoint = new Point();
        private bool _MouseDragMoved = false;
        private UIElement _Parent = null;

        static LineROI()
        {
            LINE_BRUSH.Freeze();
            HANDLE_BRUSH.Freeze();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineROI"/> class.
        /// </summary>
        /// <param name="parent">Overlay this line is added to; drag positions are measured over it.</param>
        public LineROI(UIElement parent)
        {
            _Parent = parent;

            _Line.Stroke = LINE_BRUSH;
            _Line.Cursor = Cursors.SizeAll;
            _StartHandle.Fill = HANDLE_BRUSH;
            _StartHandle.Cursor = Cursors.Hand;
            _EndHandle.Fill = HANDLE_BRUSH;
            _EndHandle.Cursor = Cursors.Hand;

            Children.Add(_Line);
            Children.Add(_StartHandle);
            Children.Add(_EndHandle);

            foreach (UIElement element in new UIElement[] { _Line, _StartHandle, _EndHandle })
            {
                element.MouseLeftButtonDown += OnMouseDragLeftButtonDown;
                element.MouseMove += OnMouseDragMove;
                element.MouseLeftButtonUp += OnMouseDragLeftButtonUp;
            }
        }

        /// <summary>
        /// Places the line between the two points, draws it the given number of pixels thick with handles
        /// twice as wide, and raises LineChangedEvent.
        /// </summary>
        public void SetLine(Point startPoint, Point endPoint, int thickness)
        {
            _Line.StrokeThickness = thickness;
            _StartHandle.Width = _StartHandle.Height = 2 * thickness + 1;
            _EndHandle.Width = _EndHandle.Height = 2 * thickness + 1;

            PlaceLine(startPoint, endPoint);
            FireLineChangedEvent();
        }

        private void PlaceLine(Point startPoint, Point endPoint)
        {
            _StartPoint = startPoint;
            _EndPoint = endPoint;

            _Line.X1 = startPoint.X;
            _Line.Y1 = startPoint.Y;
            _Line.X2 = endPoint.X;
            _Line.Y2 = endPoint.Y;

            SetLeft(_StartHandle, startPoint.X - _StartHandle.Width / 2);
            SetTop(_StartHandle, startPoint.Y - _StartHandle.Height / 2);
            SetLeft(_EndHandle, endPoint.X - _EndHandle.Width / 2);
            SetTop(_EndHandle, endPoint.Y - _EndHandle.Height / 2);
        }

        private void FireLineChangedEvent()
        {
            LineChangedEvent?.Invoke(this, new LineROIUpdateEventArgs(_StartPoint, _EndPoint));
        }

        /// <summary>
        /// Keeps a point inside the parent overlay, which is sized to the image, and on whole pixels.
        /// </summary>
        private Point ClampToParent(Point point)
        {
            FrameworkElement parent = _Parent as FrameworkElement;
            double x = Math.Round(point.X);
            double y = Math.Round(point.Y);

            if (parent != null && parent.ActualWidth >= 1 && parent.ActualHeight >= 1)
            {
                x = Math.Max(0, Math.Min(parent.ActualWidth - 1, x));
                y = Math.Max(0, Math.Min(parent.ActualHeight - 1, y));
            }
            return new Point(x, y);
        }

        private void OnMouseDragLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_MouseDragElement != null)
            {
                return;
            }

            _MouseDragElement = sender as UIElement;
            _MouseDragLastPoint = e.MouseDevice.GetPosition(_Parent);
            _MouseDragMoved = false;
            _MouseDragElement.CaptureMouse();
            // Handled, so the image below does not also start panning.
            e.Handled = true;
        }

        private void OnMouseDragMove(object sender, MouseEventArgs e)
        {
            if (_MouseDragElement == null || _MouseDragElement != sender || !_MouseDragElement.IsMouseCaptured)
            {
                return;
            }

            Point position = e.MouseDevice.GetPosition(_Parent);

            if (_MouseDragElement == _StartHandle)
            {
                PlaceLine(ClampToParent(position), _EndPoint);
            }
            else if (_MouseDragElement == _EndHandle)
            {
                PlaceLine(_StartPoint, ClampToParent(position));
            }
            else
            {
                // The whole line moves by whole pixels, and only as far as both ends stay on the overlay.
                Vector delta = new Vector(Math.Round(position.X - _MouseDragLastPoint.X), Math.Round(position.Y - _MouseDragLastPoint.Y));
                Point newStart = _StartPoint + delta;
                Point newEnd = _EndPoint + delta;
                if (newStart != ClampToParent(newStart) || newEnd != ClampToParent(newEnd))
                {
                    return;
                }
                PlaceLine(newStart, newEnd);
                position = _MouseDragLastPoint + delta;
            }

            _MouseDragLastPoint = position;
            _MouseDragMoved = true;
            e.Handled = true;
        }

        private void OnMouseDragLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_MouseDragElement == null || _MouseDragElement != sender)
            {
                return;
            }

            _MouseDragElement.ReleaseMouseCapture();
            _MouseDragElement = null;
            e.Handled = true;

            if (_MouseDragMoved)
            {
                FireLineChangedEvent();
            }
        }
    }
}

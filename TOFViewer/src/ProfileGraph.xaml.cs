/*
 * Draws profile, trend and overlay graphs onto the `_GraphContentCanvas` WPF canvas. Each
 * `DrawData` overload maps values to canvas pixels in the same way: it clamps each value into
 * [valueMinimum, valueMaximum] and scales it linearly against the canvas ActualWidth and
 * ActualHeight at the moment of the call. The profile and list overloads and the trend overloads
 * clear the canvas, draw labelled grid lines through `DrawGridLines` and then build
 * `StreamGeometry` paths, with `DrawSingleTrend` producing one path per series. The focus overload
 * instead overlays a path on whatever is already drawn, tracking it in `_ActivePath` or
 * `_LockedPath` so the next call can remove it. A mouse handler cycles `_DisplayOption`, which
 * only the profile and list overloads read when they next draw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TOF3DLibrary;
using System.ComponentModel;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for ProfileGraph.xaml
    /// </summary>
    public partial class ProfileGraph : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised in this code only by the display-mode handler, with the name "DisplayOption".
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check lets the event fire with no subscribers without throwing; the empty
        /// default name means, by WPF convention, that all properties changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Green overlay made by the focus overload when lockPath is true; it stays on screen
        /// through unlocked focus calls until a locked call or `RemoveLockedPath` removes it.
        /// </summary>
        private Path _LockedPath = null;
        /// <summary>
        /// Black overlay made by the focus overload when lockPath is false; every focus call
        /// removes and replaces it.
        /// </summary>
        private Path _ActivePath = null;

        /// <summary>
        /// Pixels kept free on the left for the y-axis labels, which are drawn at x = 3; most
        /// overloads start data at this x, and interior grid lines start here too.
        /// </summary>
        private int Y_AXIS_LABELS_WIDTH = 24;

        public ProfileGraph()
        {
            InitializeComponent();
        }

        public enum ProfileGraphDataSource
        {
            Z_DISTANCE,
            AMPLITUDE
        }

        /// <summary>
        /// Cycled by `OnCursorRightButtonDown` in declaration order, wrapping from `STAIR_STEPS`
        /// back to `LINE_ONLY`.
        /// </summary>
        public enum LineDisplayOption
        {
            LINE_ONLY,
            POINTS_ONLY,
            LINE_WITH_POINTS,
            STEPS_ONLY,
            STAIR_STEPS
        }

        private LineDisplayOption _DisplayOption = LineDisplayOption.LINE_ONLY;

        /// <summary>
        /// Reusable buffer filled by the timed trend's `GetTrendEntries`; `DrawSingleTrend`
        /// allocates it lazily and reallocates it when a trend needs more room.
        /// </summary>
        private TrendEntry[] _TrendEntries = null;
        /// <summary>
        /// The sampled buffers are always allocated together with the same length, so one index
        /// refers to the same sample in all three.
        /// </summary>
        private double[] _SampledEntries = null;
        private double[] _SampledMinimums = null;
        private double[] _SampledMaximums = null;

        /// <summary>
        /// Replaces the whole canvas with grid lines and the profile's TotalPoints values, drawn in
        /// the current display mode.
        /// </summary>
        public void DrawData(TOFProfile profile, double valueMinimum, double valueMaximum, Int16 invalidValue, bool invertPlot)
        {
            if (_GraphContentCanvas.Children.Count > 0)
            {
                _GraphContentCanvas.Children.Clear();
            }

            DrawGridLines(valueMinimum, valueMaximum, this.Y_AXIS_LABELS_WIDTH, invertPlot);

            // Only `LINE_WITH_POINTS` sets two flags; `STEPS_ONLY` draws bars with no path, and
            // `POINTS_ONLY` leaves the geometry empty so no path is added.
            bool includeLines = ((_DisplayOption == LineDisplayOption.LINE_ONLY) || (_DisplayOption == LineDisplayOption.LINE_WITH_POINTS));
            bool includePoints = ((_DisplayOption == LineDisplayOption.POINTS_ONLY) || (_DisplayOption == LineDisplayOption.LINE_WITH_POINTS));
            bool includeSteps = (_DisplayOption == LineDisplayOption.STEPS_ONLY);
            bool includeStairSteps = (_DisplayOption == LineDisplayOption.STAIR_STEPS);

            double screenX = 0.0;
            double screenY = 0.0;
            double lastScreenX = 0.0;

            // Callers need valueMaximum greater than valueMinimum; equal bounds make every y
            // division by zero and give non-finite coordinates.
            double valueRange = valueMaximum - valueMinimum;
            double drawingValue = 0.0;

            bool moveToNextFigure;

            Ellipse point = null;
            Rectangle bar = null;

            Path path = new Path();
            path.Stroke = Brushes.Black;
            path.StrokeThickness = 1.0;

            StreamGeometry geometry = new StreamGeometry();
            geometry.FillRule = FillRule.EvenOdd;

            // Starting true makes the first valid value open a figure instead of drawing a line
            // from the origin.
            moveToNextFigure = true;
            using(StreamGeometryContext ctx = geometry.Open())
            {
                for(int index = 0; index < profile.TotalPoints; index++)
                {
                    drawingValue = profile.Values[index];

                    // A sentinel value draws nothing and forces the next valid value to begin a
                    // new figure, so the line shows a gap instead of bridging the missing point.
                    if(drawingValue == invalidValue)
                    {
                        moveToNextFigure = true;
                        continue;
                    }

                    // Out-of-range values are pinned to the edge rather than dropped; with min 0
                    // and max 1000, a value of 1200 is drawn at the top as 1000.
                    if (drawingValue < valueMinimum)
                    {
                        drawingValue = valueMinimum;
                    }
                    else if (drawingValue > valueMaximum)
                    {
                        drawingValue = valueMaximum;
                    }

                    // X spreads the points over the width right of the label strip; with width 424
                    // and 100 points, index 50 gives 0.5 × 400 + 24 = 224, and the last index (99)
                    // gives 420, so the last point falls short of the right edge.
                    screenX = (index / (double)profile.TotalPoints) * (_GraphContentCanvas.ActualWidth - this.Y_AXIS_LABELS_WIDTH);
                    screenX += this.Y_AXIS_LABELS_WIDTH;

                    // Normally the maximum is at the top (y = 0); inverted, the minimum is. With
                    // height 200, range 0–1000 and value 250, normal gives 750 / 1000 × 200 = 150
                    // and inverted gives 50.
                    if (invertPlot)
                    {
                        screenY = ((drawingValue - valueMinimum) / valueRange) * _GraphContentCanvas.ActualHeight;
                    }
                    else
                    {
                        screenY = ((valueMaximum - drawingValue) / valueRange) * _GraphContentCanvas.ActualHeight;
                    }

                    if(includeLines || includeStairSteps)
                    {
                        if(moveToNextFigure)
                        {
                            moveToNextFigure = false;

                            // Figures are neither filled nor closed, so only the polyline is
                            // stroked; lastScreenX is reset so a stair after a gap starts from the
                            // figure's own x.
                            ctx.BeginFigure(new Point(screenX, screenY), false, false);
                            lastScreenX = screenX;
                        }
                        else
                        {
                            // Each stair draws a vertical segment at the previous x to the new y,
                            // then a horizontal run to the new x; from (100, 50) to a point at
                            // (110, 80) it draws to (100, 80) and then to (110, 80).
                            if (includeStairSteps)
                            {
                                ctx.LineTo(new Point(lastScreenX, screenY), true, false);
                                ctx.LineTo(new Point(screenX, screenY), true, false);

                                lastScreenX = screenX;
                            }
                            else
                            {
                                ctx.LineTo(new Point(screenX, screenY), true, false);
                            }
                        }
                    }

                    // The 5 × 5 dot is offset by 2 pixels so it sits roughly centred on the data
                    // point; markers are added as separate canvas children, not into the geometry.
                    if (includePoints)
                    {
                        point = new Ellipse();
                        point.Width = 5.0;
                        point.Height = 5.0;

                        point.Fill = Brushes.Blue;

                        _GraphContentCanvas.Children.Add(point);
                        point.SetValue(Canvas.LeftProperty, (screenX - 2.0));
                        point.SetValue(Canvas.TopProperty, (screenY - 2.0));
                    }
                    else if(includeSteps)
                    {
                        // The 9 × 3 bar is offset by 4 and 1 pixels so it lies across the data
                        // point as a short horizontal tick.
                        bar = new Rectangle();
                        bar.Width = 9.0;
                        bar.Height = 3.0;

                        bar.Fill = Brushes.Blue;

                        _GraphContentCanvas.Children.Add(bar);
                        bar.SetValue(Canvas.LeftProperty, (screenX - 4.0));
                        bar.SetValue(Canvas.TopProperty, (screenY - 1.0));
                    }
                }
            }

            // The path is added after the grid and markers, so it renders above them; in modes
            // without lines the empty geometry is discarded.
            if(includeLines || includeStairSteps)
            {
                // Freezing makes the finished geometry unmodifiable, which lets WPF skip change
                // tracking for it.
                geometry.Freeze();
                path.Data = geometry;

                _GraphContentCanvas.Children.Add(path);
            }
        }

        /// <summary>
        /// Same drawing as the profile overload, for a list of values with a vertical offset; index
        /// positions use values.Count.
        /// </summary>
        public void DrawData(List<Int16> values, double valueMinimum, double valueMaximum, double offsetY,  Int16 invalidValue, bool invertPlot)
        {
            if (_GraphContentCanvas.Children.Count > 0)
            {
                _GraphContentCanvas.Children.Clear();
            }

            DrawGridLines(valueMinimum, valueMaximum, this.Y_AXIS_LABELS_WIDTH, invertPlot);

            bool includeLines = ((_DisplayOption == LineDisplayOption.LINE_ONLY) || (_DisplayOption == LineDisplayOption.LINE_WITH_POINTS));
            bool includePoints = ((_DisplayOption == LineDisplayOption.POINTS_ONLY) || (_DisplayOption == LineDisplayOption.LINE_WITH_POINTS));
            bool includeSteps = (_DisplayOption == LineDisplayOption.STEPS_ONLY);
            bool includeStairSteps = (_DisplayOption == LineDisplayOption.STAIR_STEPS);

            double screenX = 0.0;
            double screenY = 0.0;
            double lastScreenX = 0.0;

            double valueRange = valueMaximum - valueMinimum;
            double drawingValue = 0.0;

            bool moveToNextFigure;

            Ellipse point = null;
            Rectangle bar = null;

            Path path = new Path();
            path.Stroke = Brushes.Black;
            path.StrokeThickness = 1.0;

            StreamGeometry geometry = new StreamGeometry();
            geometry.FillRule = FillRule.EvenOdd;

            moveToNextFigure = true;
            using(StreamGeometryContext ctx = geometry.Open())
            {
                for(int index = 0; index < values.Count; index++)
                {
                    drawingValue = values[index];

                    if(drawingValue == invalidValue)
                    {
                        moveToNextFigure = true;
                        continue;
                    }

                    // The offset is applied after the sentinel test, so the test uses the raw
                    // value, and before clamping; a value of 100 with offsetY −20 is drawn as 80.
                    drawingValue += offsetY;

                    if (drawingValue < valueMinimum)
                    {
                        drawingValue = valueMinimum;
                    }
                    else if (drawingValue > valueMaximum)
                    {
                        drawingValue = valueMaximum;
                    }

                    screenX = (index / (double)values.Count) * (_GraphContentCanvas.ActualWidth - this.Y_AXIS_LABELS_WIDTH);
                    screenX += this.Y_AXIS_LABELS_WIDTH;

                    if (invertPlot)
                    {
                        screenY = ((drawingValue - valueMinimum) / valueRange) * _GraphContentCanvas.ActualHeight;
                    }
                    else
                    {
                        screenY = ((valueMaximum - drawingValue) / valueRange) * _GraphContentCanvas.ActualHeight;
                    }

                    if(includeLines || includeStairSteps)
                    {
                        if(moveToNextFigure)
                        {
                            moveToNextFigure = false;

                            ctx.BeginFigure(new Point(screenX, screenY), false, false);
                            lastScreenX = screenX;
                        }
                        else
                        {
                            if (includeStairSteps)
                            {
                                ctx.LineTo(new Point(lastScreenX, screenY), true, false);
                                ctx.LineTo(new Point(screenX, screenY), true, false);

                                lastScreenX = screenX;
                            }
                            else
                            {
                                ctx.LineTo(new Point(screenX, screenY), true, false);
                            }
                        }
                    }

                    if (includePoints)
                    {
                        point = new Ellipse();
                        point.Width = 5.0;
                        point.Height = 5.0;

                        point.Fill = Brushes.Blue;

                        _GraphContentCanvas.Children.Add(point);
                        point.SetValue(Canvas.LeftProperty, (screenX - 2.0));
                        point.SetValue(Canvas.TopProperty, (screenY - 2.0));
                    }
                    else if(includeSteps)
                    {
                        bar = new Rectangle();
                        bar.Width = 9.0;
                        bar.Height = 3.0;

                        bar.Fill = Brushes.Blue;

                        _GraphContentCanvas.Children.Add(bar);
                        bar.SetValue(Canvas.LeftProperty, (screenX - 4.0));
                        bar.SetValue(Canvas.TopProperty, (screenY - 1.0));
                    }
                }
            }

            if(includeLines || includeStairSteps)
            {
                geometry.Freeze();
                path.Data = geometry;

                _GraphContentCanvas.Children.Add(path);
            }
        }

        /// <summary>
        /// Draws six labels at equal steps from minimum to maximum and grey lines at the four inner
        /// steps; with range 0–1000 the labels read 0, 200, 400, 600, 800 and 1000.
        /// </summary>
        private void DrawGridLines(double valueMinimum, double valueMaximum, int reservedLabelWidth, bool invertPlot)
        {
            double valueRange = valueMaximum - valueMinimum;
            // The step is a fifth of the range, so index 5 lands exactly on valueMaximum.
            double valueStep = (valueMaximum - valueMinimum)/5.0;
            double numericValue = 0.0;

            double screenY = 0.0;

            FormattedText markingText;
            Geometry defPath;
            Path path;

            for (int index = 0; index <= 5; index++)
            {
                numericValue = (double)valueMinimum + (index * valueStep);

                if (invertPlot)
                {
                    // Uses the same y mapping as the data, so labels line up with the values they
                    // name.
                    screenY = ((numericValue - valueMinimum) / valueRange) * _GraphContentCanvas.ActualHeight;
                }
                else
                {
                    screenY = ((valueMaximum - numericValue) / valueRange) * _GraphContentCanvas.ActualHeight;
                }

                // Convert.ToInt32 rounds to the nearest integer, with ties going to the even
                // neighbour, so fractional steps show as whole numbers. Text is 9-point Tahoma
                // formatted with the current culture.
                markingText = new FormattedText(Convert.ToInt32(numericValue).ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Tahoma"), 9.0, Brushes.Black);
                // Edge labels are shifted to stay inside the canvas: the label at the bottom edge
                // is raised 12 pixels, and the label at the top edge hangs below its line.
                // Inverting swaps which index sits at which edge, so the offsets swap too.
                if(index == 0)
                {
                    if(invertPlot)
                    {
                        defPath = markingText.BuildGeometry(new Point(3.0, screenY));
                    }
                    else
                    {
                        defPath = markingText.BuildGeometry(new Point(3.0, screenY - 12));
                    }
                }
                else if(index >= 5)
                {
                    if(invertPlot)
                    {
                        defPath = markingText.BuildGeometry(new Point(3.0, screenY - 12));
                    }
                    else
                    {
                        defPath = markingText.BuildGeometry(new Point(3.0, screenY));
                    }
                }
                else
                {
                    // Inner labels are raised 6 pixels so they sit roughly centred on their grid
                    // line.
                    defPath = markingText.BuildGeometry(new Point(3.0, screenY - 6));
                }

                // The label glyphs become geometry that is stroked with a thin pen and not filled.
                path = new Path();
                path.Stroke = Brushes.Black;
                path.StrokeThickness = 0.65;

                path.Data = defPath;

                _GraphContentCanvas.Children.Add(path);
                
                // Only the four inner steps get a line, running from the label strip to the right
                // edge; the top and bottom edges get none.
                if(0 < index && index < 5)
                {
                    path = new Path();
                    path.Stroke = Brushes.LightSlateGray;
                    path.StrokeThickness = 0.5;

                    StreamGeometry geometry = new StreamGeometry();

                    geometry.FillRule = FillRule.EvenOdd;
                    using (StreamGeometryContext ctx = geometry.Open())
                    {
                        ctx.BeginFigure(new Point(reservedLabelWidth, screenY), false /* is filled */, false /* is closed */);
                        ctx.LineTo(new Point(_GraphContentCanvas.ActualWidth, screenY), true /* is stroked */, false /* is smooth join */);
                    }
                    geometry.Freeze();
                    path.Data = geometry;

                    _GraphContentCanvas.Children.Add(path);
                }
            }
        }

        /// <summary>
        /// Overlays one line on the existing canvas without clearing it or drawing a grid, ignoring
        /// the display mode. It removes the previous unlocked overlay every time, and removes the
        /// previous locked overlay only when locking a new one.
        /// </summary>
        public void DrawData(int[] focusValues, double valueMinimum, double valueMaximum, Int16 invalidValue, bool invertPlot, bool lockPath)
        {
            if (_ActivePath != null)
            {
                _GraphContentCanvas.Children.Remove(_ActivePath);
                _ActivePath = null;
            }

            if (lockPath && (_LockedPath != null))
            {
                _GraphContentCanvas.Children.Remove(_LockedPath);
                _LockedPath = null;
            }
            
            double screenX = 0.0;
            double screenY = 0.0;

            double valueRange = valueMaximum - valueMinimum;
            double drawingValue = 0.0;

            bool moveToNextFigure;

            Path path = new Path();

            // A locked overlay is drawn green and 2 pixels wide so it stands out from the black,
            // 1-pixel unlocked overlay.
            if (lockPath)
            {
                path.Stroke = Brushes.Green;
                path.StrokeThickness = 2.0;
            }
            else
            {
                path.Stroke = Brushes.Black;
                path.StrokeThickness = 1.0;
            }

            StreamGeometry geometry = new StreamGeometry();
            geometry.FillRule = FillRule.EvenOdd;

            moveToNextFigure = true;
            using(StreamGeometryContext ctx = geometry.Open())
            {
                for(int index = 0; index < focusValues.Length; index++)
                {
                    drawingValue = focusValues[index];

                    if(drawingValue == invalidValue)
                    {
                        moveToNextFigure = true;
                        continue;
                    }

                    if (drawingValue < valueMinimum)
                    {
                        drawingValue = valueMinimum;
                    }
                    else if (drawingValue > valueMaximum)
                    {
                        drawingValue = valueMaximum;
                    }

                    // Unlike the other overloads, x spans the full canvas width with no label
                    // offset: index / Length × width.
                    screenX = (index / (double)focusValues.Length) * _GraphContentCanvas.ActualWidth;

                    if (invertPlot)
                    {
                        screenY = ((drawingValue - valueMinimum) / valueRange) * _GraphContentCanvas.ActualHeight;
                    }
                    else
                    {
                        screenY = ((valueMaximum - drawingValue) / valueRange) * _GraphContentCanvas.ActualHeight;
                    }

                    // Every valid point is drawn as a line; sentinel gaps split the line into
                    // separate figures, as in the profile overload.
                    if(moveToNextFigure)
                    {
                        moveToNextFigure = false;

                        ctx.BeginFigure(new Point(screenX, screenY), false, false);
                    }
                    else
                    {
                        ctx.LineTo(new Point(screenX, screenY), true, false);
                    }
                }
            }

            geometry.Freeze();
            path.Data = geometry;

            // The new path is remembered in the matching field so a later call or
            // `RemoveLockedPath` can take it off the canvas.
            if (lockPath)
            {
                _LockedPath = path;
            }
            else
            {
                _ActivePath = path;
            }

            _GraphContentCanvas.Children.Add(path);
        }

        /// <summary>
        /// Builds one path for a timed trend, placing points by elapsed time; it returns null when
        /// the trend has fewer than 5 entries, and callers skip null paths.
        /// </summary>
        private Path DrawSingleTrend(double valueMinimum, double valueMaximum, TimedDataTrend trend, Brush plotBrush)
        {
            if(trend.Entries.Count < 5)
            {
                return (null);
            }

            // The buffer holds MaximumEntries + 1 entries and is reallocated only when it is
            // shorter than MaximumEntries, so one buffer serves trends of equal or smaller size.
            if(_TrendEntries == null)
            {
                _TrendEntries = new TrendEntry[(trend.MaximumEntries + 1)];
            }
            else if(_TrendEntries.Length < trend.MaximumEntries)
            {
                _TrendEntries = new TrendEntry[(trend.MaximumEntries + 1)];
            }

            double screenX = 0.0;
            double screenY = 0.0;

            double valueRange = valueMaximum - valueMinimum;
            double drawingValue = 0.0;

            bool moveToNextFigure;

            Path path = new Path();

            path.Stroke = plotBrush;
            path.StrokeThickness = 1.0;

            StreamGeometry geometry = new StreamGeometry();
            geometry.FillRule = FillRule.EvenOdd;

            moveToNextFigure = true;

            int actualEntries = 0;
            // GetTrendEntries fills the buffer and reports, through actualEntries, how many
            // entries it wrote; only that many are drawn.
            trend.GetTrendEntries(_TrendEntries, (_TrendEntries.Length), ref actualEntries);

            long firstTime = _TrendEntries[0].ElapsedMsec;
            // The first entry's time is the zero of the x axis, and the span runs to the last
            // written entry.
            double totalElapsedTime = _TrendEntries[(actualEntries - 1)].ElapsedMsec - firstTime;

            // A span shorter than the trend window is widened to the window, so a short history
            // fills only the left part; 15000 ms of data in a 60000 ms window covers the first
            // quarter of the plot width.
            if(totalElapsedTime < trend.WindowSizeMsec)
            {
                totalElapsedTime = trend.WindowSizeMsec;
            }

            using(StreamGeometryContext ctx = geometry.Open())
            {
                for(int index = 0; index < actualEntries; index++)
                {
                    TrendEntry entry = _TrendEntries[index];

                    drawingValue = entry.Value;
                    if(drawingValue < valueMinimum)
                    {
                        drawingValue = valueMinimum;
                    }
                    else if (drawingValue > valueMaximum)
                    {
                        drawingValue = valueMaximum;
                    }

                    // X is elapsed time since the first entry as a fraction of the span, scaled
                    // into the area right of the label strip.
                    screenX = (entry.ElapsedMsec - firstTime) / totalElapsedTime * (_GraphContentCanvas.ActualWidth - Y_AXIS_LABELS_WIDTH);
                    screenX += Y_AXIS_LABELS_WIDTH;
                    // This overload has no inversion: the maximum is always at the top.
                    screenY = ((valueMaximum - drawingValue) / valueRange) * _GraphContentCanvas.ActualHeight;

                    if(moveToNextFigure)
                    {
                        moveToNextFigure = false;

                        ctx.BeginFigure(new Point(screenX, screenY), false, false);
                    }
                    else
                    {
                        ctx.LineTo(new Point(screenX, screenY), true, false);
                    }
                }
            }

            geometry.Freeze();
            path.Data = geometry;

            return (path);
        }

        /// <summary>
        /// Builds one path from a value array, placing points by index against the trend's capacity
        /// rather than its current count. It always returns a path, and draws no gaps or sentinel
        /// checks.
        /// </summary>
        private Path DrawSingleTrend(double valueMinimum, double valueMaximum, double[] values, int totalEntries, int maximumEntries, bool invertPlot, Brush plotBrush)
        {
            double screenX = 0.0;
            double screenY = 0.0;

            double valueRange = valueMaximum - valueMinimum;
            double drawingValue = 0.0;

            bool moveToNextFigure;

            Path path = new Path();

            path.Stroke = plotBrush;
            path.StrokeThickness = 1.0;

            StreamGeometry geometry = new StreamGeometry();
            geometry.FillRule = FillRule.EvenOdd;

            moveToNextFigure = true;

            using(StreamGeometryContext ctx = geometry.Open())
            {
                for(int index = 0; index < totalEntries; index++)
                {
                    drawingValue = values[index];

                    if(drawingValue < valueMinimum)
                    {
                        drawingValue = valueMinimum;
                    }
                    else if (drawingValue > valueMaximum)
                    {
                        drawingValue = valueMaximum;
                    }

                    // Dividing by maximumEntries − 1 lets a full buffer span the whole width while
                    // a partial one fills the left portion; with a capacity of 101 and 51 entries,
                    // the last point sits at 50 / 100, halfway across.
                    screenX = (Convert.ToDouble(index) / Convert.ToDouble((maximumEntries - 1))) * (_GraphContentCanvas.ActualWidth - Y_AXIS_LABELS_WIDTH);
                    screenX += Y_AXIS_LABELS_WIDTH;

                    if (invertPlot)
                    {
                        screenY = ((drawingValue - valueMinimum) / valueRange) * _GraphContentCanvas.ActualHeight;
                    }
                    else
                    {
                        screenY = ((valueMaximum - drawingValue) / valueRange) * _GraphContentCanvas.ActualHeight;
                    }

                    if(moveToNextFigure)
                    {
                        moveToNextFigure = false;

                        ctx.BeginFigure(new Point(screenX, screenY), false, false);
                    }
                    else
                    {
                        ctx.LineTo(new Point(screenX, screenY), true, false);
                    }
                }
            }

            geometry.Freeze();
            path.Data = geometry;

            return (path);
        }

        /// <summary>
        /// Clears the canvas and plots up to four temperature trends on one uninverted grid. If the
        /// first trend has fewer than 5 entries, nothing is drawn, not even the grid.
        /// </summary>
        public void DrawData(double valueMinimum, double valueMaximum, TimedDataTrend temperature1, TimedDataTrend temperature2, TimedDataTrend temperature3, TimedDataTrend temperature4)
        {
            if (_GraphContentCanvas.Children.Count > 0)
            {
                _GraphContentCanvas.Children.Clear();
            }

            if(temperature1.Entries.Count < 5)
            {
                return;
            }

            DrawGridLines(valueMinimum, valueMaximum, this.Y_AXIS_LABELS_WIDTH, false);

            // The four calls share `_TrendEntries`. Each call finishes its geometry before the
            // next one refills the buffer, so the calls must stay sequential. Later series (blue,
            // green, purple, red) render above earlier ones.
            Path path = DrawSingleTrend(valueMinimum, valueMaximum, temperature1, Brushes.Blue);
            if(path != null)
            {
                _GraphContentCanvas.Children.Add(path);
            }

            path = DrawSingleTrend(valueMinimum, valueMaximum, temperature2, Brushes.Green);
            if (path != null)
            {
                _GraphContentCanvas.Children.Add(path);
            }

            path = DrawSingleTrend(valueMinimum, valueMaximum, temperature3, Brushes.Purple);
            if (path != null)
            {
                _GraphContentCanvas.Children.Add(path);
            }

            path = DrawSingleTrend(valueMinimum, valueMaximum, temperature4, Brushes.Red);
            if (path != null)
            {
                _GraphContentCanvas.Children.Add(path);
            }
        }

        /// <summary>
        /// Clears the canvas and plots a sampled trend in blue, with its minimum and maximum series
        /// in black, returning before the grid when there are fewer than 3 entries.
        /// </summary>
        public void DrawData(double valueMinimum, double valueMaximum, SampledDataTrend trend, bool invertPlot)
        {
            if (_GraphContentCanvas.Children.Count > 0)
            {
                _GraphContentCanvas.Children.Clear();
            }

            if(trend.Entries.Count < 3)
            {
                return;
            }

            // The three buffers grow together to MaximumEntries + 1, which keeps their lengths
            // equal for the shared fill call.
            if(_SampledEntries == null)
            {
                _SampledEntries = new double[(trend.MaximumEntries + 1)];
                _SampledMinimums = new double[(trend.MaximumEntries + 1)];
                _SampledMaximums = new double[(trend.MaximumEntries + 1)];
            }
            else if(_SampledEntries.Length < trend.MaximumEntries)
            {
                _SampledEntries = new double[(trend.MaximumEntries + 1)];
                _SampledMinimums = new double[(trend.MaximumEntries + 1)];
                _SampledMaximums = new double[(trend.MaximumEntries + 1)];
            }
            
            DrawGridLines(valueMinimum, valueMaximum, this.Y_AXIS_LABELS_WIDTH, invertPlot);

            int actualEntries = 0;
            // The fill call takes the first buffer's length as the capacity of all three buffers
            // and reports how many samples it wrote in actualEntries.
            trend.GetTrendEntries(_SampledEntries, _SampledMinimums, _SampledMaximums, (_SampledEntries.Length), ref actualEntries);

            Path path = DrawSingleTrend(valueMinimum, valueMaximum, _SampledEntries, actualEntries, trend.MaximumEntries, invertPlot, Brushes.Blue);
            if(path != null)
            {
                _GraphContentCanvas.Children.Add(path);
            }

            // Minimum and maximum are drawn after the average, so the black bounds render on top
            // of the blue line.
            path = DrawSingleTrend(valueMinimum, valueMaximum, _SampledMinimums, actualEntries, trend.MaximumEntries, invertPlot, Brushes.Black);
            if (path != null)
            {
                _GraphContentCanvas.Children.Add(path);
            }

            path = DrawSingleTrend(valueMinimum, valueMaximum, _SampledMaximums, actualEntries, trend.MaximumEntries, invertPlot, Brushes.Black);
            if (path != null)
            {
                _GraphContentCanvas.Children.Add(path);
            }
        }

        /// <summary>
        /// Removes the locked overlay if there is one. Nothing happens when no locked overlay
        /// exists, so repeated calls are harmless.
        /// </summary>
        public void RemoveLockedPath()
        {
            if(_LockedPath != null)
            {
                _GraphContentCanvas.Children.Remove(_LockedPath);
                _LockedPath = null;
            }
        }

        /// <summary>
        /// Advances the display mode one step around the cycle: lines, points, lines with points,
        /// steps, stair steps, and back. It does not redraw, so the new mode shows on the next
        /// profile or list `DrawData` call.
        /// </summary>
        void OnCursorRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_DisplayOption == LineDisplayOption.LINE_ONLY)
            {
                _DisplayOption = LineDisplayOption.POINTS_ONLY;
            }
            else if (_DisplayOption == LineDisplayOption.POINTS_ONLY)
            {
                _DisplayOption = LineDisplayOption.LINE_WITH_POINTS;
            }
            else if (_DisplayOption == LineDisplayOption.LINE_WITH_POINTS)
            {
                _DisplayOption = LineDisplayOption.STEPS_ONLY;
            }
            else if (_DisplayOption == LineDisplayOption.STEPS_ONLY)
            {
                _DisplayOption = LineDisplayOption.STAIR_STEPS;
            }
            else if (_DisplayOption == LineDisplayOption.STAIR_STEPS)
            {
                _DisplayOption = LineDisplayOption.LINE_ONLY;
            }

            // Raised after every click, since every mode has a successor in the cycle.
            NotifyPropertyChanged("DisplayOption");
        }
    }
}

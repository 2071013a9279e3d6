/*
 * Draws a live trend chart as a row of vertical rectangles. ConfigureChart must run first: it
 * reads the laid-out size of the chart area, sets the height limits and the warning threshold, and
 * creates one bar per data slot in both _VerticalBars and the stack panel. UpdateEntries then maps
 * each queued value of 0–100 onto a bar height, clamps it, and gives the bar the warning brush
 * when it reaches the threshold. Both brushes are static and frozen, so every instance shares
 * them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for LiveTrendBarGraphUserControl
    /// </summary>
    public partial class LiveTrendBarGraphUserControl : UserControl
    {
        /// <summary>
        /// UpdateEntries compares a bar's Fill with these instances by reference to decide whether
        /// to reassign it.
        /// </summary>
        private static readonly SolidColorBrush _VerticalBarNormalBrush;
        private static readonly SolidColorBrush _VerticalBarWarningBrush;

        private List<System.Windows.Shapes.Rectangle> _VerticalBars = new List<System.Windows.Shapes.Rectangle>();
        private double _VerticalBarMaximumHeight = 0;
        private double _VerticalBarMinimumHeight = 0;

        private double _WarningPercent = 85;
        /// <summary>
        /// A bar whose height is at or above this value gets the warning brush. ConfigureChart
        /// recomputes it from the warning zone.
        /// </summary>
        private double _WarningBarHeight = 99;

        public LiveTrendBarGraphUserControl()
        {
            InitializeComponent();
        }

        static LiveTrendBarGraphUserControl()
        {
            Color OriginalColor = new Color();

            OriginalColor.A = 255;
            OriginalColor.R = 18;
            OriginalColor.G = 197;
            OriginalColor.B = 255;
            _VerticalBarNormalBrush = new SolidColorBrush(OriginalColor);
            _VerticalBarNormalBrush.Freeze();

            OriginalColor.A = 255;
            OriginalColor.R = 255;
            OriginalColor.G = 185;
            OriginalColor.B = 0;
            _VerticalBarWarningBrush = new SolidColorBrush(OriginalColor);
            _VerticalBarWarningBrush.Freeze();
        }

        private void ResetChart()
        {
            _VerticalBarsStackPanel.Children.Clear();
            _VerticalBars.Clear();
            _VerticalBarMaximumHeight = 0;
            _VerticalBarMinimumHeight = 0;

            _WarningPercent = 85;
            _WarningBarHeight = 99;
        }

        public void ConfigureChart(String chartTitle,
            string xAxisTitle,
            string xAxisUnits,
            string xAxisMaximumValue,
            double warningPercent,
            int dataQueueLength)
        {
            System.Windows.Shapes.Rectangle liveTrendBar = null;
            // ActualWidth and ActualHeight are zero before layout. Configuring too early gives
            // zero-width bars and a maximum height of -2.
            Double chartWidth = _NormalAreaRectangle.ActualWidth;
            Double chartHeight = _NormalAreaRectangle.ActualHeight;
            // For example, a 300-wide area with a dataQueueLength of 60 gives bars 5 wide.
            Double barWidth = chartWidth / Convert.ToDouble(dataQueueLength);

            ResetChart();

            _VerticalBarMinimumHeight = 2;
            // With a chart height of 200, bars range from 2 to 198.
            _VerticalBarMaximumHeight = chartHeight - 2;
            _WarningPercent = warningPercent;

            _ChartTitleTextBox.Text = chartTitle;
            _XAxisTitleTextBox.Text = xAxisTitle;
            _XAxisMinimumValueTextBox.Text = "0";
            _XAxisMaximumValueTextBox.Text = xAxisMaximumValue;
            _XAxisMinimumUnitsTextBox.Text = xAxisUnits;
            _XAxisMaximumUnitsTextBox.Text = xAxisUnits;

            // An out-of-range percentage hides the warning zone. It also sets the threshold above
            // any reachable bar height, so no bar turns to the warning colour.
            if (warningPercent <= 0 || warningPercent >= 100)
            {
                _WarningAreaRectangle.Visibility = Visibility.Hidden;
                _WarningBarHeight = 99999999;
            }
            else
            {
                // For example, a height of 200 at 85 percent gives a top margin of 30. The zone
                // then covers the lower 170, and _WarningBarHeight becomes 170.
                _WarningAreaRectangle.Margin = new Thickness(-4, (100 - warningPercent) / 100 * chartHeight, -4, 0);
                _WarningAreaRectangle.Visibility = Visibility.Visible;

                _WarningBarHeight = chartHeight - _WarningAreaRectangle.Margin.Top;
            }

            // Bars are added to the list and the panel in the same order, so list indices match
            // panel positions. Each bar starts at zero height with the normal brush.
            for (int WhichBar = 0; WhichBar < dataQueueLength; WhichBar++)
            {
                liveTrendBar = new System.Windows.Shapes.Rectangle();

                liveTrendBar.MinWidth = .5;
                liveTrendBar.Width = barWidth;
                liveTrendBar.Height = 0;
                liveTrendBar.HorizontalAlignment = HorizontalAlignment.Left;
                liveTrendBar.VerticalAlignment = VerticalAlignment.Bottom;
                liveTrendBar.Fill = _VerticalBarNormalBrush;
                liveTrendBar.Margin = new Thickness(0, 0, 0, 0);

                _VerticalBars.Add(liveTrendBar);

                _VerticalBarsStackPanel.Children.Add(liveTrendBar);
            }
        }

        //Queue elements are 0 to 100.
        //Bar heights below the minimum are raised to the minimum, and heights above the maximum are set to the maximum.
        public void UpdateEntries(Queue<double> values)
        {
            double newBarHeight = 0;
            int whichBar = 0;
            System.Windows.Shapes.Rectangle emulatorBar = null;

            // An unconfigured chart or an empty queue leaves the bars unchanged.
            if (_VerticalBars.Count < 1 || values.Count < 1)
            {
                return;
            }
            else
            {
                // Filling starts at the last bar and moves toward index 0.
                whichBar = _VerticalBars.Count - 1;
            }

            // Queue enumeration runs from head to tail. The value at the head therefore lands in
            // the last bar, and later values land in bars further toward index 0.
            foreach (int intensity in values)
            {
                // For example, a value of 50 with a maximum of 198 gives a height of 99. At the
                // 170 threshold, 85 gives 168.3 (normal) and 86 gives about 170.3 (warning).
                newBarHeight = (intensity / 100.0) * _VerticalBarMaximumHeight;

                // A value of 0 still draws a 2-high bar, so an empty slot stays visible.
                if (newBarHeight < _VerticalBarMinimumHeight)
                {
                    newBarHeight = _VerticalBarMinimumHeight;
                }
                else if (newBarHeight > _VerticalBarMaximumHeight)
                {
                    newBarHeight = _VerticalBarMaximumHeight;
                }

                emulatorBar = _VerticalBars[whichBar];

                // Fill is reassigned only when the colour actually has to change.
                if (newBarHeight >= _WarningBarHeight && emulatorBar.Fill != _VerticalBarWarningBrush)
                {
                    emulatorBar.Fill = _VerticalBarWarningBrush;
                }
                else if (newBarHeight < _WarningBarHeight && emulatorBar.Fill != _VerticalBarNormalBrush)
                {
                    emulatorBar.Fill = _VerticalBarNormalBrush;
                }

                emulatorBar.Height = newBarHeight;

                whichBar -= 1;

                // Values beyond the number of bars are ignored. If there are fewer values than
                // bars, the bars nearest index 0 keep their previous heights.
                if (whichBar < 0)
                {
                    return;
                }
            }
        }
    }
}

/*
 * Draws a trend of recent values as a row of vertical bars, one per queue slot. ConfigureChart
 * must run first: it sizes the bars from the chart area's current rendered size, sets the axis
 * labels and turns the warning percentage into a bar height. UpdateEntries then reads each value
 * as a percentage of the area, turns it into a clamped bar height, and switches the bar to the
 * warning brush when it reaches that threshold. Both brushes are shared by every instance and
 * frozen once in the static constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;

namespace TOFViewer
{
  public partial class VerticalBarTrendUserControl : UserControl
  {
    private static readonly SolidColorBrush _VerticalBarNormalBrush;
    private static readonly SolidColorBrush _VerticalBarWarningBrush;

    private double _VerticalBarMaximumHeight = 0;
    private double _VerticalBarMinimumHeight = 0;

    private bool _IsDirectionReversed = false;

    /// <summary>
    /// Bars in the order they were added to the stack panel. UpdateEntries walks this list from its
    /// end.
    /// </summary>
    private List<Rectangle> _VerticalBars = new List<Rectangle>();

    private double _WarningPercent = 85;
    private double _WarningBarHeight = 99;

    private void ResetChart()
    {
      //Set variables
      this._VerticalBarsStackPanel.Children.Clear();
      this._VerticalBars.Clear();

      this._VerticalBarMaximumHeight = 0;
      this._VerticalBarMinimumHeight = 0;

      this._WarningPercent = 85;
      this._WarningBarHeight = 99;

      this._IsDirectionReversed = false;
    }

    static VerticalBarTrendUserControl()
    {
      Color clr = new Color();
      VerticalBarTrendUserControl._VerticalBarNormalBrush = System.Windows.Media.Brushes.DarkOrange;
      VerticalBarTrendUserControl._VerticalBarNormalBrush.Freeze();
      clr.A = 255;
      clr.R = 255;
      clr.G = 185;
      clr.B = 0;
      VerticalBarTrendUserControl._VerticalBarWarningBrush = new SolidColorBrush(clr);
      VerticalBarTrendUserControl._VerticalBarWarningBrush.Freeze();
    }

    public VerticalBarTrendUserControl()
    {
      this.InitializeComponent();
    }

    public void ConfigureChart(string chartTitle, string xAxisTitle, string xAxisUnits, string xAxisMaximumValue, double warningPercent, int dataQueueLength, bool isDirectionReversed)
    {
      Rectangle bar = null;
      // These sizes are read before ResetChart and depend on the control already having been laid
      // out. With a 300-wide area and 60 slots, each bar is 5 wide.
      double normalAreaRectangleWidth = this._NormalAreaRectangle.ActualWidth;
      double normalAreaRectangleHeight = this._NormalAreaRectangle.ActualHeight;
      double eachBarWidth = normalAreaRectangleWidth / System.Convert.ToDouble(dataQueueLength);

      this.ResetChart();

      this._VerticalBarMinimumHeight = 2;
      this._VerticalBarMaximumHeight = normalAreaRectangleHeight - 2;

      this._WarningPercent = warningPercent;

      this._XAxisTitleTextBox.Text = xAxisTitle;
      this._XAxisMinimumValueTextBox.Text = "0";
      this._XAxisMaximumValueTextBox.Text = xAxisMaximumValue;
      this._XAxisMinimumUnitsTextBox.Text = xAxisUnits;
      this._XAxisMaximumUnitsTextBox.Text = xAxisUnits;

      // A percentage outside 0 to 100 sets a threshold far above any clamped bar height, so the
      // warning brush is never used. Otherwise an 85 percent warning on an area 102 high (bar
      // maximum 100) gives a threshold of 85.
      if (warningPercent <= 0 || warningPercent >= 100)
      {
        this._WarningBarHeight = 99999999;
      }
      else
      {
        this._WarningBarHeight = warningPercent / 100 * this._VerticalBarMaximumHeight;
      }

      for (int lp = 0; lp < dataQueueLength; lp++)
      {
        bar = new Rectangle();
        bar.MinWidth = 1;
        bar.Width = eachBarWidth;
        bar.Height = 1;

        bar.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        bar.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;

        bar.Fill = VerticalBarTrendUserControl._VerticalBarNormalBrush;
        bar.Margin = new Thickness(0, 0, 0, 0);

        this._VerticalBars.Add(bar);
        this._VerticalBarsStackPanel.Children.Add(bar);
      }
    }

    public void UpdateEntries(Queue<double> values)
    {
      double barHeight = 0;
      int barIndex = 0;
      Rectangle bar = null;

      if (this._VerticalBars.Count < 1 || values.Count < 1)
      {
        return;
      }

      // The first value in the queue goes to the last bar, the next to the bar before it, and so
      // on. When the queue is shorter than the bar list, the remaining bars keep their previous
      // height and colour.
      barIndex = this._VerticalBars.Count - 1;
      foreach (double value in values) {

        //Calculate the height of each bar
        barHeight = (int)value / (double)100 * this._VerticalBarMaximumHeight;
        if (barHeight < this._VerticalBarMinimumHeight)
        {
          barHeight = this._VerticalBarMinimumHeight;
        }
        else if (barHeight > this._VerticalBarMaximumHeight)
        {
          barHeight = this._VerticalBarMaximumHeight;
        }

        bar = this._VerticalBars[barIndex];

        if (barHeight >= this._WarningBarHeight)
        {
          // The brush is reassigned only when it differs.
          if (bar.Fill != VerticalBarTrendUserControl._VerticalBarWarningBrush)
          {
            bar.Fill = VerticalBarTrendUserControl._VerticalBarWarningBrush;
          }
        }
        else if (barHeight < this._WarningBarHeight)
        {
          if (bar.Fill != VerticalBarTrendUserControl._VerticalBarNormalBrush)
          {
            bar.Fill = VerticalBarTrendUserControl._VerticalBarNormalBrush;
          }
        }

        bar.Height = barHeight;
        barIndex--;

        // Stops once every bar has a value and ignores any further queue entries.
        if (barIndex < 0)
        {
          return;
        }
      }
    }
  }
}

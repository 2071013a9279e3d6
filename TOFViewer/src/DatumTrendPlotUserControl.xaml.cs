/*
 * Draws a trend plot of a datum's recent result history on a canvas. The first UpdateTrend call
 * adds a light blue band over the middle 20% of the height, and that band is never redrawn; every
 * call then removes the markers it drew last time and plots up to maximumToShow of the newest
 * history values. Each value is placed in one of three vertical bands: the middle band for values
 * inside the passing range, the upper 40% for values above it and the lower 40% for values below
 * it, with band limits taken from ComputeYAxisPoint according to the datum's operation. Markers
 * are tracked in a list so later calls can remove them while the shading stays.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;


namespace TOFViewer
{
   public partial class DatumTrendPlotUserControl : UserControl
   {
      /// <summary>
      /// The three marker brushes are built and frozen once in the static constructor and shared by
      /// every instance.
      /// </summary>
      private static System.Windows.Media.SolidColorBrush VALUE_TOO_LOW_BRUSH;
      private static System.Windows.Media.SolidColorBrush VALUE_TOO_HIGH_BRUSH;
      private static System.Windows.Media.SolidColorBrush VALUE_PASSING_BRUSH;

      /// <summary>
      /// Set once the band has been added, so its size and position come from the canvas size at
      /// the first UpdateTrend call.
      /// </summary>
      private bool _RangeShadingRendered = false;
      private System.Windows.Shapes.Rectangle _ValidRangeRectangle = null;

      
      /// <summary>
      /// Initializes the static brushes of the <see cref="DatumTrendPlotUserControl"/> class.
      /// </summary>
      static DatumTrendPlotUserControl()
      {
         System.Windows.Media.Color newColor = new System.Windows.Media.Color();

         // Purple
         newColor.A = 255;
         newColor.R = 112;
         newColor.G = 0;
         newColor.B = 112;
         VALUE_TOO_LOW_BRUSH = new System.Windows.Media.SolidColorBrush(newColor);
         VALUE_TOO_LOW_BRUSH.Freeze();

         // Purple 2
         newColor.A = 255;
         newColor.R = 160;
         newColor.G = 0;
         newColor.B = 160;
         VALUE_TOO_HIGH_BRUSH = new System.Windows.Media.SolidColorBrush(newColor);
         VALUE_TOO_HIGH_BRUSH.Freeze();

         // Green
         newColor.A = 255;
         newColor.R = 0;
         newColor.G = 255;
         newColor.B = 0;
         VALUE_PASSING_BRUSH = new System.Windows.Media.SolidColorBrush(newColor);
         VALUE_PASSING_BRUSH.Freeze();
      }


      public DatumTrendPlotUserControl()
      {
         InitializeComponent();
      }

      private void RenderRangeShading(double pixelHeight)
      {
         // Centres the band on half the control's height, e.g. height 200 and a band of 40 pixels
         // gives a top of 80.
         double topY = (this.ActualHeight) / 2 - pixelHeight / 2;

         // Render a blue shaded rectangle over spanning the entire width and covering the "valid range" bounds on the
         // vertical axis in both the positive and negative y region.
         _ValidRangeRectangle = new Rectangle();
         _ValidRangeRectangle.Width = _PlotCanvas.ActualWidth;
         _ValidRangeRectangle.Height = pixelHeight;
         _ValidRangeRectangle.Fill = System.Windows.Media.Brushes.LightBlue;
         _ValidRangeRectangle.SetValue(Canvas.LeftProperty, 0.0);
         _ValidRangeRectangle.SetValue(Canvas.TopProperty, topY);
         _PlotCanvas.Children.Add(_ValidRangeRectangle);

         _RangeShadingRendered = true;
      }


      private List<System.Windows.Shapes.Shape> _DisplayedDatumShapes = new List<System.Windows.Shapes.Shape>();
      public void UpdateTrend(DatumInputs inputs, DatumResults results, int maximumToShow)
      {
         // Uses the same 20% share as the middle band in RenderDatumMethod, so the shading lines
         // up with where passing values are drawn.
         int pixelsForYAxis = System.Convert.ToInt32(0.2 * _PlotCanvas.ActualHeight);

         if (_RangeShadingRendered == false)
         {
            RenderRangeShading(pixelsForYAxis);
         }

         // Erase all existing shapes that represent the data trends for this box.
         foreach (System.Windows.Shapes.Shape oldShape in _DisplayedDatumShapes)
         {
            _PlotCanvas.Children.Remove(oldShape);
         }
         // Clearing the list after removal keeps it holding only the markers currently on the
         // canvas.
         _DisplayedDatumShapes.Clear();

         // Passing true draws each value as a circle rather than a square.
         RenderDatumMethod(inputs, results, maximumToShow, true, VALUE_TOO_LOW_BRUSH, VALUE_TOO_HIGH_BRUSH, VALUE_PASSING_BRUSH);
      }


      /// <summary>
      /// Fills the full value range (rawMinimum, rawMaximum) and the passing range (testMinimum,
      /// testMaximum) for the datum's operation. AVERAGE uses the lower and upper thresholds with
      /// an upper range of 1500 or 3500 depending on the image source, while the four count
      /// operations use the passing results and the ROI area SizeX * SizeY as the upper range, e.g.
      /// a 10 by 8 ROI gives 80. DISABLED and unknown operations set all four to -1.
      /// </summary>
      private void ComputeYAxisPoint(DatumInputs inputs, DatumResults results, ref int rawMinimum, ref int rawMaximum, ref int testMinimum, ref int testMaximum)
      {
         switch (inputs.DatumOperation)
         {
            case DatumOperationType.DISABLED:
               rawMinimum = -1;
               rawMaximum = -1;
               testMinimum = -1;
               testMaximum = -1;
               // Do nothing.
               break;

            case DatumOperationType.AVERAGE:
               rawMinimum = 1;
               if (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                  rawMaximum = 1500;
               else
                  rawMaximum = 3500;
               testMinimum = inputs.LowerThreshold;
               testMaximum = inputs.UpperThreshold;
               break;

            case DatumOperationType.INSIDE_RANGE_COUNT:
               rawMinimum = 1;
               rawMaximum = inputs.ROI.SizeX * inputs.ROI.SizeY;
               testMinimum = inputs.MinimumPassingResult;
               testMaximum = inputs.MaximumPassingResult;
               break;

            case DatumOperationType.OUTSIDE_RANGE_COUNT:
               rawMinimum = 1;
               rawMaximum = inputs.ROI.SizeX * inputs.ROI.SizeY;
               testMinimum = inputs.MinimumPassingResult;
               testMaximum = inputs.MaximumPassingResult;
               break;

            case DatumOperationType.VALID_PIXEL_COUNT:
               rawMinimum = 1;
               rawMaximum = inputs.ROI.SizeX * inputs.ROI.SizeY;
               testMinimum = inputs.MinimumPassingResult;
               testMaximum = inputs.MaximumPassingResult;
               break;

            case DatumOperationType.INVALID_PIXEL_COUNT:
               rawMinimum = 1;
               rawMaximum = inputs.ROI.SizeX * inputs.ROI.SizeY;
               testMinimum = inputs.MinimumPassingResult;
               testMaximum = inputs.MaximumPassingResult;
               break;

            default:
               rawMinimum = -1;
               rawMaximum = -1;
               testMinimum = -1;
               testMaximum = -1;
               // Do nothing.
               break;
         }
      }


      /// <summary>
      /// Maps each value to a y pixel: with a 200-pixel canvas the middle band is 40 pixels (y 80
      /// to 120), leaving 80 pixels above and below. With a passing range of 10 to 20, the value 15
      /// lands at 120 - (5 / 10) * 40 = 100; with an upper limit of 100, the value 60 lands at 80 -
      /// (40 / 80) * 80 = 40; with a lower limit of 1, the value 4 lands at 120 + (6 / 9) * 80 ≈
      /// 173.
      /// </summary>
      private void RenderDatumMethod(DatumInputs inputs, DatumResults results, int maximumVisiblePoints, bool showEllipse, System.Windows.Media.SolidColorBrush valueTooLowBrush, System.Windows.Media.SolidColorBrush valueTooHighBrush, System.Windows.Media.SolidColorBrush valuePassingBrush)
      {
         int firstHistoryIndex = 0;
         int lastHistoryIndex = 0;
         int currentAddIndex = 0;
         int currentValue = 0;
         double xAxisValue = 0;
         double yAxisValue = 0;
         double plotWidth = _PlotCanvas.ActualWidth;
         double plotHeight = _PlotCanvas.ActualHeight;

         // Compute the pixel size on the canvas of an errata datum.
         double erratumPixelWidth = plotWidth / maximumVisiblePoints;
         // Each point sits in the middle of its own slot, e.g. a 300-pixel width with 100 points
         // gives 3-pixel slots centred at 1.5, 4.5 and so on.
         double erratumHalfPixelWidth = erratumPixelWidth / 2;

         // The band valid for a value to be passed is 20% of total y axis distance.
         // The band for bad values is 40% of total on both too high and too low directions.
         int pixelsForMiddleBand = System.Convert.ToInt32(0.2 * plotHeight);
         double topBandPixelsAvailable = (_PlotCanvas.ActualHeight - pixelsForMiddleBand) / 2;

         // Compute the y axis range for values that are passing, lower than the pass band range, and higher than the pass band range.
         int yAxisPassingMinimumLimit = 0;
         int yAxisPassingMaximumLimit = 0;
         int yAxisTooLowMinimumLimit = 0;
         int yAxisTooHighMaximumLimit = 0;
         // pixelsForMiddleBand / 2 is integer division, so an odd band of 41 pixels uses 20 on
         // each side of the centre.
         double yAxisValuePassingMaximumLimit = plotHeight / 2 + pixelsForMiddleBand / 2;
         double yAxisValuePassingMinimumLimit = plotHeight / 2 - pixelsForMiddleBand / 2;
         ComputeYAxisPoint(inputs, results, ref yAxisTooLowMinimumLimit, ref yAxisTooHighMaximumLimit, ref yAxisPassingMinimumLimit, ref yAxisPassingMaximumLimit);

         // Keeps only the newest values, e.g. 150 entries with 100 visible plots indices 50 to
         // 149. An empty list gives a last index of -1, so the loop draws nothing.
         if (results.ResultHistoryList.Count > maximumVisiblePoints)
         {
            lastHistoryIndex = results.ResultHistoryList.Count - 1;
            firstHistoryIndex = lastHistoryIndex - maximumVisiblePoints + 1;
         }
         else
         {
            firstHistoryIndex = 0;
            lastHistoryIndex = results.ResultHistoryList.Count - 1;
         }

         currentAddIndex = 0;
         for (int loopIndex = firstHistoryIndex; loopIndex <= lastHistoryIndex; ++loopIndex)
         {
            System.Windows.Media.SolidColorBrush valueBrush = null;
            yAxisValue = 0;

            currentValue = results.ResultHistoryList[loopIndex];
            // The passing test comes first, so a value that also meets a later condition is still
            // drawn as passing. Higher y means lower on the canvas, which is why passing values
            // count up from the band's bottom edge.
            if (currentValue >= yAxisPassingMinimumLimit && currentValue <= yAxisPassingMaximumLimit)
            {
               yAxisValue = yAxisValuePassingMaximumLimit - (((currentValue - yAxisPassingMinimumLimit) / ((double)(yAxisPassingMaximumLimit - yAxisPassingMinimumLimit))) * pixelsForMiddleBand);
               valueBrush = valuePassingBrush;
            }
            else if (currentValue > yAxisPassingMaximumLimit && currentValue <= yAxisTooHighMaximumLimit)
            {
               yAxisValue = yAxisValuePassingMinimumLimit - ((currentValue - yAxisPassingMaximumLimit) / ((double)(yAxisTooHighMaximumLimit - yAxisPassingMaximumLimit))) * topBandPixelsAvailable;
               valueBrush = valueTooHighBrush;
            }
            else if (currentValue < yAxisPassingMinimumLimit && currentValue >= yAxisTooLowMinimumLimit)
            {
               yAxisValue = yAxisValuePassingMaximumLimit + ((yAxisPassingMinimumLimit - currentValue) / ((double)(yAxisPassingMinimumLimit - yAxisTooLowMinimumLimit))) * topBandPixelsAvailable;
               valueBrush = valueTooLowBrush;
            }
            else if (currentValue > yAxisTooHighMaximumLimit)
            {
               // Values above the full range are pinned 5 pixels below the top edge instead of
               // being scaled.
               yAxisValue = 5;  // Position "visually" as higher than the highest value not trucated.
               valueBrush = valueTooHighBrush;
            }
            else if (currentValue < yAxisTooLowMinimumLimit)
            {
               // Values below the full range are pinned 5 pixels above the bottom edge.
               yAxisValue = _PlotCanvas.ActualHeight - 5;  // Position "visually" as lower than the highest value not trucated.
               valueBrush = valueTooLowBrush;
            }

            // x comes from the draw count rather than the history index, so the oldest visible
            // value is always leftmost.
            xAxisValue = (currentAddIndex * erratumPixelWidth) + erratumHalfPixelWidth;
            if (showEllipse)
            {
               Ellipse indicator = new Ellipse();
               indicator.Width = 5;
               indicator.Height = 5;
               indicator.Fill = valueBrush;
               // The marker is 5 pixels wide, so shifting it 2 pixels left and up places its
               // centre close to the computed point.
               indicator.SetValue(Canvas.LeftProperty, xAxisValue - 2); // Minus two because size field above is doubling length on all sides.
               indicator.SetValue(Canvas.TopProperty, ((double)yAxisValue) - 2);
               _PlotCanvas.Children.Add(indicator);

               // Stored so the next UpdateTrend call can remove this marker from the canvas.
               _DisplayedDatumShapes.Add(indicator);
            }
            else
            {
               Rectangle indicator = new Rectangle();
               indicator.Width = 5;
               indicator.Height = 5;
               indicator.Fill = valueBrush;
               indicator.SetValue(Canvas.LeftProperty, xAxisValue - 2); // Minus two because size field above is doubling length on all sides.
               indicator.SetValue(Canvas.TopProperty, ((double)yAxisValue) - 2);
               _PlotCanvas.Children.Add(indicator);

               _DisplayedDatumShapes.Add(indicator);
            }

            ++currentAddIndex;
         }

      }
   }
};

using System.Windows.Controls;
namespace TOFViewer
{
  /// <summary>
  /// The control user interface.
  /// </summary>
  public partial class LevelIndicatorUserControl : UserControl
  {
    /// <summary>
    /// Angles at or beyond plus or minus this value pin a marker or the bubble to the edge.
    /// </summary>
    public static readonly double MAXIMUM_BUBBLE_ANGLE_DEGREES = 15.0;

    // This method calculates the horizontal position of a level marker, based on the width of the level background and the angle (in degrees).
    // The calculation assumes that the level marker follows a linear function based on the full scale angle and radial position:
    // A radius of (0 degrees) = 0
    // A radius fullScaleMarkerWidth/2 = MAXIMUM_BUBBLE_ANGLE_DEGREES (+Y or -Y)
    private double ComputeMarkerOffset(double fullScaleMarkerWidth, double angleDegrees)
    {
      // Example: width 100 and angle 7.5 give 7.5 / 15 * 100 = 50. An angle of 15 or more gives
      // 99, and -15 or less gives -99.
      double maximumPositiveRadius = fullScaleMarkerWidth / 1.0;
      if (angleDegrees <= (-MAXIMUM_BUBBLE_ANGLE_DEGREES)) // Limit the level bubble to a certain maximum angle; also prevent the bubble from drawing outside the bounding box (hence the -1 pixel)
      {
        return (-maximumPositiveRadius) + 1;
      }
      else if (angleDegrees >= MAXIMUM_BUBBLE_ANGLE_DEGREES)
      {
        return maximumPositiveRadius - 1;
      }
      else if (angleDegrees < -0.1)
      {
        // Between the dead zone and the limit the offset is linear in the angle and keeps its
        // sign.
        return (angleDegrees / MAXIMUM_BUBBLE_ANGLE_DEGREES) * maximumPositiveRadius;
      }
      else if (angleDegrees > 0.1)
      {
        return (angleDegrees / MAXIMUM_BUBBLE_ANGLE_DEGREES) * maximumPositiveRadius;
      }
      else
      {
        return 0.0; // If the angle is inside +/- 0.1 degrees, then mark it as zero
      }
    }

    /// <summary>
    /// This constructor for this ui element.
    /// </summary>
    public LevelIndicatorUserControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// This method sets the indicators for horizontal and vertical angle.
    /// It will calculate and set the text plus the position of the marker within the bounding box.
    /// </summary>
    public void SetAngles(double horizontalAngleDegrees, double verticalAngleDegrees)
    {
      double horizontalMarkerOffset = 0.0;
      double verticalMarkerOffset = 0.0;

      // The text is formatted from the raw readings before the clamping below, so values past the
      // limit still show as read.
      _HorizontalAngleTextBlock.Text = string.Format("{0:F2}°", horizontalAngleDegrees);
      _VerticalAngleTextBlock.Text = string.Format("{0:F2}°", verticalAngleDegrees);
      // ActualWidth is 0 until layout has run, so before then every offset is 0.
      horizontalMarkerOffset = ComputeMarkerOffset(_HorizontalLevelBackgroundRectangle.ActualWidth, horizontalAngleDegrees);
      // Negated so that a positive vertical angle moves the opposite way to a positive horizontal
      // one.
      verticalMarkerOffset = -ComputeMarkerOffset(_VerticalLevelBackgroundRectangle.ActualWidth, verticalAngleDegrees);
      _HorizontalLevelMarkerRectangle.Margin = new System.Windows.Thickness(horizontalMarkerOffset, 0.0, 0.0, 0.0);
      _VerticalLevelMarkerRectangle.Margin = new System.Windows.Thickness(verticalMarkerOffset, 0.0, 0.0, 0.0);

      // Limit the maximum angle for level bubble (since we have no idea what the user will be rotating it to - it's easy to calculate a value off of the bounding box)
      if (horizontalAngleDegrees < (-MAXIMUM_BUBBLE_ANGLE_DEGREES))
      {
        horizontalAngleDegrees = (-MAXIMUM_BUBBLE_ANGLE_DEGREES);
      }
      else if (horizontalAngleDegrees > MAXIMUM_BUBBLE_ANGLE_DEGREES)
      {
        horizontalAngleDegrees = MAXIMUM_BUBBLE_ANGLE_DEGREES;
      }

      if (verticalAngleDegrees < (-MAXIMUM_BUBBLE_ANGLE_DEGREES))
      {
        verticalAngleDegrees = (-MAXIMUM_BUBBLE_ANGLE_DEGREES);
      }
      else if (verticalAngleDegrees > MAXIMUM_BUBBLE_ANGLE_DEGREES)
      {
        verticalAngleDegrees = MAXIMUM_BUBBLE_ANGLE_DEGREES;
      }

      // Both axes use the ellipse width, so the bubble has one scale in both directions.
      horizontalMarkerOffset = ComputeMarkerOffset(_LevelBackgroundEllipse.ActualWidth, horizontalAngleDegrees);
      verticalMarkerOffset = -ComputeMarkerOffset(_LevelBackgroundEllipse.ActualWidth, verticalAngleDegrees);
      // The left margin moves the bubble sideways and the top margin moves it vertically.
      _LevelBubbleEllipse.Margin = new System.Windows.Thickness(horizontalMarkerOffset, verticalMarkerOffset, 0.0, 0.0);
    }

    /// <summary>
    /// This method will show the invalid state of the control elements.
    /// </summary>
    public void ShowInvalidState()
    {
      _HorizontalAngleTextBlock.Text = "XX.XX°";
      _VerticalAngleTextBlock.Text = "XX.XX°";
    }

  }
}

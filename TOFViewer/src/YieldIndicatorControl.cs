using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// This class provides the details for the yield indicator button that shows the instantaneous yield and whether the current
    /// instantaneous yield is passed or failed.
    /// </summary>
    public partial class YieldIndicatorControl : UserControl
    {
        public YieldIndicatorControl()
        {
            // The named XAML elements exist only after InitializeComponent, so SetNotUsed has to
            // come after it.
            InitializeComponent();

            // Setting colours etc. based on defaults
            SetNotUsed();

            return;
        }

        public void SetNotUsed()
        {
            // Light blue / not used state
            _BackgroundRectangle.Fill = new SolidColorBrush(Colors.LightBlue);
            // Dashes fill the value while the indicator is unused.
            _ValueTextBlock.Text = "------";

            return;
        }

        public void SetPassed(string textValue)
        {
            // Green / passed state
            _BackgroundRectangle.Fill = new SolidColorBrush(Colors.Green);
            // The text is shown exactly as given, and every call fills the background with a new
            // brush.
            _ValueTextBlock.Text = textValue;

            return;
        }

        public void SetFailed(string textValue)
        {
            // Red / failed state
            _BackgroundRectangle.Fill = new SolidColorBrush(Colors.Red);
            _ValueTextBlock.Text = textValue;

            return;
        }
    }
}

using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// The title line above the active image: empty, the file the capture came from, or the frame
    /// number of a capture taken from the sensor
    /// </summary>
    public partial class ActiveImageTitle : UserControl
    {
        public ActiveImageTitle()
        {
            InitializeComponent();
            SetTitleAsEmpty();
        }

        public void SetTitleAsEmpty()
        {
            _TitleTextBlock.Text = "";
        }

        /// <summary>
        /// Shows the capture's file description as given.
        /// </summary>
        public void SetTitleAsFileName(string fileName)
        {
            _TitleTextBlock.Text = fileName;
        }

        /// <summary>
        /// Shows "Frame N", or "Live Frame N" for a frame still arriving from the sensor.
        /// </summary>
        public void SetTitleAsFrameNumber(int frameNumber, bool isLive)
        {
            _TitleTextBlock.Text = (isLive ? "Live Frame " : "Frame ") + frameNumber.ToString();
        }
    }
}

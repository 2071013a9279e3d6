using System.Windows.Controls;

namespace TOFViewer
{
    public partial class PeakHeightPointerUserControl : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PeakHeightPointerUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets peak height for the specified zone (0-2)
        /// </summary>
        /// <param name="zone"></param>
        /// <param name="peakHeightMM"></param>
        public void SetPeakHeight(int zone, int peakHeightMM)
        {
            // The value is right-aligned in four characters, so 75 shows as "  75"; wider numbers
            // are not cut.
            _PeakHeightTextBlock.Text = string.Format("{0,4}", peakHeightMM);
        }

    }
}

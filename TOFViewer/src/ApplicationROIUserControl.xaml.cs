/*
 * Swaps two images to show whether the ROI is on: setting ShowROI to a new value stores it and
 * toggles which of the outlined and non-outlined images is visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for ApplicationROIUserControl.xaml
    /// </summary>
    public partial class ApplicationROIUserControl : UserControl
    {
        /// <summary>
        /// Starts true, but nothing is applied until ShowROI changes, so the first look comes from
        /// the XAML.
        /// </summary>
        private bool _ShowROI = true;
        public ApplicationROIUserControl()
        {
            InitializeComponent();
        }

        public bool ShowROI
        {
            set
            {
                // Repeated values are ignored.
                if (value == _ShowROI)
                    return;
                _ShowROI = value;
                ShowROIState();
            }
            get { return _ShowROI; }
        }

        private void ShowROIState()
        {
            if (_ShowROI)
            {
                _BinNotOutlinedImage.Visibility = Visibility.Collapsed;
                _BinIsOutlinedImage.Visibility = Visibility.Visible;
            }
            else
            {
                _BinIsOutlinedImage.Visibility = Visibility.Collapsed;
                _BinNotOutlinedImage.Visibility = Visibility.Visible;
            }
        }
   }
}

using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// One column heading of SensorListEntryHeaderUserControl: a caption with an up (ascending) and
    /// a down (descending) sort arrow. The host listens to _HitTestRectangle for clicks.
    /// </summary>
    public partial class SensorListEntryHeadingUserControl : UserControl
    {
        private SensorSortingOptions _AscendingOption = SensorSortingOptions.NONE;
        private SensorSortingOptions _DescendingOption = SensorSortingOptions.NONE;

        public SensorListEntryHeadingUserControl()
        {
            InitializeComponent();
        }

        public void Configure(string caption, SensorSortingOptions ascendingOption, SensorSortingOptions descendingOption)
        {
            _CaptionTextBlock.Text = caption;
            _AscendingOption = ascendingOption;
            _DescendingOption = descendingOption;
        }

        public void ShowSortArrow(bool showSortUpAscending, bool showSortDownDescending)
        {
            _SortUpAscendingPolygon.Visibility = showSortUpAscending ? Visibility.Visible : Visibility.Hidden;
            _SortDownDescendingPolygon.Visibility = showSortDownDescending ? Visibility.Visible : Visibility.Hidden;
        }

        public bool IsSortUpAscendingVisible
        {
            get { return _SortUpAscendingPolygon.Visibility == Visibility.Visible; }
        }

        public bool IsSortDownDescendingVisible
        {
            get { return _SortDownDescendingPolygon.Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// The sort the shown arrow stands for; NONE when no arrow is shown.
        /// </summary>
        public SensorSortingOptions SortOption
        {
            get
            {
                if (IsSortUpAscendingVisible)
                {
                    return _AscendingOption;
                }
                if (IsSortDownDescendingVisible)
                {
                    return _DescendingOption;
                }
                return SensorSortingOptions.NONE;
            }
        }
    }
}

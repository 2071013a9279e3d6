using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// A "bubble level" control for displaying and selecting levels on a scale, rendered in 2-D
    /// with WPF effects
    /// </summary>
    public partial class BubbleLevelSelector : UserControl
    {
        private readonly Brush SelectedBrush = new SolidColorBrush(Colors.Green);
        private readonly Brush UnselectedBrush = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Constructor
        /// </summary>
        public BubbleLevelSelector()
        {
            InitializeComponent();

            // Freezing makes both brushes read-only. IsSelected compares by reference, so Fill
            // must stay one of these two instances.
            SelectedBrush.Freeze();
            UnselectedBrush.Freeze();
            this._OutsideEllipse.Fill = UnselectedBrush;
        }

        /// <summary>
        /// Whether the circle inside the ellipse is filled-in / selected
        /// </summary>
        public bool IsSelected
        {
            // This is a reference comparison. Any other brush set on Fill, even another green one,
            // reads as unselected.
            get { return this._OutsideEllipse.Fill == SelectedBrush; }
            set {
                if (value) this._OutsideEllipse.Fill = SelectedBrush;
                else this._OutsideEllipse.Fill = UnselectedBrush;
            }
        }
    }
}

using System.Windows.Controls;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// A selector for showing the cross hairs through the image center, drawn like the bubble
    /// level selector: the outer ring is green while selected and black otherwise
    /// </summary>
    public partial class CrossHairSelector : UserControl
    {
        private readonly Brush SelectedBrush = new SolidColorBrush(Colors.Green);
        private readonly Brush UnselectedBrush = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Constructor
        /// </summary>
        public CrossHairSelector()
        {
            InitializeComponent();

            // IsSelected compares by reference, so Fill must stay one of these two instances.
            SelectedBrush.Freeze();
            UnselectedBrush.Freeze();
            this._OutsideEllipse.Fill = UnselectedBrush;
        }

        /// <summary>
        /// Whether the cross hairs are selected (outer ring filled green)
        /// </summary>
        public bool IsSelected
        {
            get { return this._OutsideEllipse.Fill == SelectedBrush; }
            set
            {
                if (value) this._OutsideEllipse.Fill = SelectedBrush;
                else this._OutsideEllipse.Fill = UnselectedBrush;
            }
        }
    }
}

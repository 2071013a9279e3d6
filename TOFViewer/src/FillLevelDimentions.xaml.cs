using System.Windows.Controls;

namespace TOFViewer {
    // <summary>
	// Interaction logic for FillLevelDimentions.xaml
    // </summary>
    public partial class FillLevelDimentions : UserControl {
        /// <summary>
        /// This only loads the empty markup grid; no behavior is attached.
        /// </summary>
        public FillLevelDimentions() {
            InitializeComponent();
        }
    }
}

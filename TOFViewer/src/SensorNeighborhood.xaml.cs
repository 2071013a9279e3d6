using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for SensorNeighborhood.xaml
    /// </summary>
    public partial class SensorNeighborhood : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the data grid gets no columns or rows here.
        /// </summary>
        public SensorNeighborhood()
        {
            InitializeComponent();
        }
    }
}

/*
 * WPF user control that shows a decimation ratio as text such as "4:1" and lets callers step it
 * down through 4, 3, 2, 1 or set it directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    public partial class DecimationSelector : UserControl
    {
        public DecimationSelector()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the text block exists only once the XAML is
            // loaded.
            UpdateDecimationLevel();
        }

        int _DecimationLevel = 1;
        public void AdvanceDecimationLevel()
        {
            // Trace: from the initial 1 it drops to 0 and resets to 4, giving 4, 3, 2, 1, 4 and so
            // on.
            _DecimationLevel--;
            if (_DecimationLevel <= 0) // count down then reset
                _DecimationLevel = 4;
            UpdateDecimationLevel();
        }

        void UpdateDecimationLevel()
        {
            _DecimationRatioTextBlock.Text = _DecimationLevel.ToString() + ":1";
        }

        public int DecimationLevel {
            get { return _DecimationLevel; }
            // Refreshes the text only when the value actually changes.
            set { if (_DecimationLevel != value) { _DecimationLevel = value; UpdateDecimationLevel(); } }
        }
    }
}

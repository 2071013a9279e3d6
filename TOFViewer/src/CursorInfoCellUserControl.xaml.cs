/*
 * A WPF user control for one labelled cell. Callers set the title text, switch the title
 * background between blue for focused and black for unfocused, and set the value text, or a dash
 * placeholder when there is no value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for CursorInfoCellUserControl.xaml
    /// </summary>
    public partial class CursorInfoCellUserControl : UserControl
    {
        public CursorInfoCellUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each instance holds its own two brushes, and a focus change only swaps which one the
        /// title grid uses.
        /// </summary>
        SolidColorBrush FocusedCellBrush = new SolidColorBrush(Colors.Blue);
        SolidColorBrush UnFocusedCellBrush = new SolidColorBrush(Colors.Black);

        public void SetTitle(string text)
        {
            _TitleTextBlock.Text = text;
        }

        public void SetFocusedState(bool isFocused)
        {
            if (isFocused)
                _TitleGrid.Background = FocusedCellBrush;
            else
                _TitleGrid.Background = UnFocusedCellBrush;
        }

        public void SetEmptyValue()
        {
            _ValueTextBlock.Text = "----";
        }

        public void SetTextValue(string text)
        {
            _ValueTextBlock.Text = text;
        }
    }
}

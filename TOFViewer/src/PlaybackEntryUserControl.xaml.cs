/*
 * Shows one playback entry as a bordered line-number box whose fill, text colour and tooltip
 * reflect one of four entry states. The static constructor builds six frozen brushes that every
 * instance shares. The instance constructor loads the XAML, applies the unselected look and bolds
 * the file name. Callers then switch the look with SetResponseEntry, which also stores a response
 * text as the tooltip, or clear it with ResetResponseEntry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for PlaybackEntryUserControl.xaml
    /// </summary>
    public partial class PlaybackEntryUserControl : UserControl
    {
        /// <summary>
        /// States that SetResponseEntry maps to a fill and text brush pair; for example, SENDING
        /// gives a translucent green fill with white text.
        /// </summary>
        public enum EntryType { UNSELECTED, SELECTED, SENDING, FAILED }

        #region private fields

        /// <summary>
        /// Shared by all instances and created once in the static constructor, so changing one of
        /// these colours changes every entry.
        /// </summary>
        private static readonly System.Windows.Media.SolidColorBrush _UnSelectedTextBrush;
        private static readonly System.Windows.Media.SolidColorBrush _SelectedTextBrush;
        private static readonly System.Windows.Media.SolidColorBrush _UnSelectedFillBrush;
        private static readonly System.Windows.Media.SolidColorBrush _SelectedFillBrush;
        private static readonly System.Windows.Media.SolidColorBrush _SendingFillBrush;
        private static readonly System.Windows.Media.SolidColorBrush _ErrorFillBrush;

        #endregion

        #region constructors

        /// <summary>
        /// Color is a struct, so each SolidColorBrush gets its own copy of Temp's current values,
        /// and reusing Temp for the next colour leaves earlier brushes unchanged. Freezing makes
        /// each brush unmodifiable, which lets one instance be assigned to many controls.
        /// </summary>
        static PlaybackEntryUserControl()
        {
            System.Windows.Media.Color Temp = new System.Windows.Media.Color();
            Temp.A = 255;
            Temp.R = 0;
            Temp.G = 0;
            Temp.B = 0;
            _UnSelectedTextBrush = new System.Windows.Media.SolidColorBrush(Temp);
            _UnSelectedTextBrush.Freeze();
            Temp.A = 255;
            Temp.R = 255;
            Temp.G = 255;
            Temp.B = 255;
            _SelectedTextBrush = new System.Windows.Media.SolidColorBrush(Temp);
            _SelectedTextBrush.Freeze();
            Temp.A = 255;
            Temp.R = 255;
            Temp.G = 255;
            Temp.B = 255;
            _UnSelectedFillBrush = new System.Windows.Media.SolidColorBrush(Temp);
            _UnSelectedFillBrush.Freeze();
            Temp.A = 255;
            Temp.R = 0;
            Temp.G = 0;
            Temp.B = 170;
            _SelectedFillBrush = new System.Windows.Media.SolidColorBrush(Temp);
            _SelectedFillBrush.Freeze();
            // An alpha of 136 out of 255 is about 53% opacity, so the error and sending fills let
            // the background show through.
            Temp.A = 136;
            Temp.R = 255;
            Temp.G = 0;
            Temp.B = 0;
            _ErrorFillBrush = new System.Windows.Media.SolidColorBrush(Temp);
            _ErrorFillBrush.Freeze();
            Temp.A = 136;
            Temp.R = 0;
            Temp.G = 255;
            Temp.B = 0;
            _SendingFillBrush = new System.Windows.Media.SolidColorBrush(Temp);
            _SendingFillBrush.Freeze();
        }
        public PlaybackEntryUserControl()
        {
            // InitializeComponent must run first, because the named elements used by
            // ResetResponseEntry are created from the XAML and are null until then.
            InitializeComponent();
            ResetResponseEntry();
            _FileNameTextBlock.FontWeight = FontWeights.Bold;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Gives the same look as the UNSELECTED state, with a one-unit border, black text and a
        /// white fill, and also clears the tooltip to an empty string.
        /// </summary>
        public void ResetResponseEntry()
        {
            _LineNumberBorder.BorderThickness = new Thickness(1.0f);
            _LineNumberTextBlock.Foreground = _UnSelectedTextBrush;
            _LineNumberBorder.Background = _UnSelectedFillBrush;
            _LineNumberBorder.ToolTip = "";
        }
        /// <summary>
        /// Every state sets the same one-unit border, so only the fill and text brushes differ. A
        /// value outside the four enum members matches no case and leaves the colours as they were,
        /// but the tooltip is still replaced.
        /// </summary>
        public void SetResponseEntry(string responseText, EntryType entryType)
        {
            switch (entryType)
            {
                case EntryType.UNSELECTED:
                    {
                        _LineNumberBorder.BorderThickness = new Thickness(1.0f);
                        _LineNumberBorder.Background = _UnSelectedFillBrush;
                        _LineNumberTextBlock.Foreground = _UnSelectedTextBrush;
                    }
                    break;
                case EntryType.SELECTED:
                    {
                        _LineNumberBorder.BorderThickness = new Thickness(1.0f);
                        _LineNumberBorder.Background = _SelectedFillBrush;
                        _LineNumberTextBlock.Foreground = _SelectedTextBrush;
                    }
                    break;
                case EntryType.SENDING:
                    {
                        _LineNumberBorder.BorderThickness = new Thickness(1.0f);
                        _LineNumberBorder.Background = _SendingFillBrush;
                        _LineNumberTextBlock.Foreground = _SelectedTextBrush;
                    }
                    break;
                case EntryType.FAILED:
                    {
                        _LineNumberBorder.BorderThickness = new Thickness(1.0f);
                        _LineNumberBorder.Background = _ErrorFillBrush;
                        _LineNumberTextBlock.Foreground = _UnSelectedTextBrush;
                    }
                    break;
            }
            // Runs after the switch for every entryType, so the tooltip always shows the latest
            // response text, even in the UNSELECTED state.
            _LineNumberBorder.ToolTip = responseText;
        }

        #endregion
    }
}

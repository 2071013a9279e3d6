/*
 * Draws a tab whose look follows two flags, availability and selection, using four shared brushes
 * built once in the static constructor. The tab starts unavailable: half-transparent, ignoring
 * mouse input and painted with the available colours. Making it available restores full opacity
 * and input and makes it visible. Only then can it be selected, which swaps in the gold background
 * and dark text. Deselecting returns the available colours.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TOFViewer
{
    public partial class SelectionTab : UserControl
    {

        private static SolidColorBrush SELECTED_BACKGROUND_BRUSH;
        private static SolidColorBrush SELECTED_FOREGROUND_BRUSH;

        private static SolidColorBrush AVAILABLE_BACKGROUND_BRUSH;
        private static SolidColorBrush AVAILABLE_FOREGROUND_BRUSH;

        private bool _IsAvailable = false;
        private bool _IsSelected = false;

        /// <summary>
        /// Frozen brushes can no longer be changed, so every instance can share the same four
        /// objects. One Color struct is reused for all four, and each brush gets its own copy
        /// because Color is a value type.
        /// </summary>
        static SelectionTab()
        {
            Color c = new Color();

            c.A = 255; c.R = 255; c.G = 215; c.B = 1; // gold
            SELECTED_BACKGROUND_BRUSH = new SolidColorBrush(c);
            SELECTED_BACKGROUND_BRUSH.Freeze();

            c.A = 255; c.R = 55; c.G = 55; c.B = 55; // dark grey
            SELECTED_FOREGROUND_BRUSH = new SolidColorBrush(c);
            SELECTED_FOREGROUND_BRUSH.Freeze();

            c.A = 255; c.R = 51; c.G = 51; c.B = 51; // dark grey
            AVAILABLE_BACKGROUND_BRUSH = new SolidColorBrush(c);
            AVAILABLE_BACKGROUND_BRUSH.Freeze();

            c.A = 255; c.R = 190; c.G = 190; c.B = 190; // light grey
            AVAILABLE_FOREGROUND_BRUSH = new SolidColorBrush(c);
            AVAILABLE_FOREGROUND_BRUSH.Freeze();
        }

        /// <summary>
        /// These settings must match what IsAvailable = false produces, because the tab starts
        /// unavailable without going through that setter.
        /// </summary>
        public SelectionTab()
        {
            InitializeComponent();

            this.Opacity = 0.5; // semi-transparent

            _BackgroundRectangle.Fill = AVAILABLE_BACKGROUND_BRUSH;
            _TextBlock.Foreground = AVAILABLE_FOREGROUND_BRUSH;

            this.IsHitTestVisible = false;

            _IsAvailable = false;
        }

        /// <summary>
        /// Write-only: the text is kept only in the text block.
        /// </summary>
        public string Caption
        {
            set { _TextBlock.Text = value; }
        }

        public bool IsAvailable
        {
            get
            {
                return _IsAvailable;
            }
            set
            {
                // This branch forces Visibility to Visible, while the false branch leaves
                // visibility as it is.
                if (value == true)
                {
                    if (Opacity != 1.0)
                    {
                        Opacity = 1.0;
                    }

                    IsHitTestVisible = true;

                    if (Visibility != Visibility.Visible)
                    {
                        Visibility = System.Windows.Visibility.Visible;
                    }

                    _IsAvailable = true;
                }
                else
                {
                    if (Opacity != 0.50)
                    {
                        Opacity = 0.50;
                    }

                    IsHitTestVisible = false;

                    _IsAvailable = false;
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                if (value == true)
                {
                    // Selecting an unavailable tab is ignored without any error, leaving
                    // _IsSelected and the colours as they were.
                    if (_IsAvailable == false)
                    {
                        return;
                    }

                    _BackgroundRectangle.Fill = SELECTED_BACKGROUND_BRUSH;
                    _TextBlock.Foreground = SELECTED_FOREGROUND_BRUSH;

                    _IsSelected = true;
                }
                else
                {
                    // Deselecting always takes effect, whether or not the tab is available.
                    _BackgroundRectangle.Fill = AVAILABLE_BACKGROUND_BRUSH;
                    _TextBlock.Foreground = AVAILABLE_FOREGROUND_BRUSH;

                    _IsSelected = false;
                }
            }
        }

 
    }
}

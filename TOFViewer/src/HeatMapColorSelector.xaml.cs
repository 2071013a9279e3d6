/*
 * Lets the user pick one of three heat map color styles by clicking a swatch, and marks the
 * current pick with a black border. Each click handler stores the style, redraws the borders
 * through UpdateDisplayState and raises PropertyChanged for SelectedStyle. The SelectedStyle
 * setter redraws only when the value changes. IsGrayScaleVisible shows or collapses the gray scale
 * swatch.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for HeatMapColorSelector.xaml
    /// </summary>
    public partial class HeatMapColorSelector : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as RGB, so the RGB swatch is outlined once the constructor calls
        /// UpdateDisplayState.
        /// </summary>
        private StyleType _SelectedStyle = StyleType.RGB;

        public enum StyleType { GRAYS, RGB, BGR };

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, and does nothing when there are no
        /// subscribers.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Gives the selected style's border the shared brush and clears the other two, so at most
        /// one swatch is outlined. A value outside the three enum members leaves every border as it
        /// was.
        /// </summary>
        private void UpdateDisplayState()
        {
            switch(_SelectedStyle)
            {
                case StyleType.GRAYS:
                    {
                        this._BorderGrayScale.BorderBrush = this._SelectedBorderBrush;
                        this._BorderRGB.BorderBrush = null;
                        this._BorderBGR.BorderBrush = null;
                        break;
                    }
                case StyleType.RGB:
                    {
                        this._BorderGrayScale.BorderBrush = null;
                        this._BorderRGB.BorderBrush = this._SelectedBorderBrush;
                        this._BorderBGR.BorderBrush = null;
                        break;
                    }
                case StyleType.BGR:
                    {
                        this._BorderGrayScale.BorderBrush = null;
                        this._BorderRGB.BorderBrush = null;
                        this._BorderBGR.BorderBrush = this._SelectedBorderBrush;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads straight from the border's Visibility, so a Hidden border also reads as false.
        /// Hiding the swatch does not change SelectedStyle.
        /// </summary>
        public bool IsGrayScaleVisible
        {
            get { return this._BorderGrayScale.Visibility == Visibility.Visible; }
            set
            {
                if (value == this.IsGrayScaleVisible)
                    return;

                if (value)
                    this._BorderGrayScale.Visibility = Visibility.Visible;
                else
                    this._BorderGrayScale.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this brush already exists when
        /// the constructor first calls UpdateDisplayState, even though it is declared below some of
        /// the code that uses it.
        /// </summary>
        SolidColorBrush _SelectedBorderBrush = new SolidColorBrush(Colors.Black);

        public HeatMapColorSelector()
        {
            InitializeComponent();

            UpdateDisplayState();
        }

        /// <summary>
        /// The three click handlers differ only in the style they set. Each one redraws before
        /// notifying, so listeners are told of the change after the borders already show it.
        /// </summary>
        private void OnRectangleGrayScaleCursorClicked(object sender, MouseButtonEventArgs e)
        {
            _SelectedStyle = StyleType.GRAYS;
            UpdateDisplayState();

            NotifyPropertyChanged("SelectedStyle");
        }

        private void OnRectangleRGBCursorClicked(object sender, MouseButtonEventArgs e)
        {
            _SelectedStyle = StyleType.RGB;
            UpdateDisplayState();

            NotifyPropertyChanged("SelectedStyle");
        }

        private void OnRectangleBGRCursorClicked(object sender, MouseButtonEventArgs e)
        {
            _SelectedStyle = StyleType.BGR;
            UpdateDisplayState();
            
            NotifyPropertyChanged("SelectedStyle");
        }

        public StyleType SelectedStyle
        {
            get { return this._SelectedStyle; }
            set
            {
                // An unchanged style skips the redraw.
                if (this._SelectedStyle != value)
                {
                    _SelectedStyle = value;
                    
                    UpdateDisplayState();
                }
            }
        }
    }
}

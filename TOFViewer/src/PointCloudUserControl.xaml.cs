/*
 * Edits a point cloud filter made of an enable check box, pitch, roll and yaw angles, and an X, Y,
 * Z origin. Each value has a slider and a text block that shows one decimal place. Slider handlers
 * copy the slider value into a backing field, update the text, switch the filter on and raise
 * PropertyChanged with the property name. The public setters clamp the value to a range, then push
 * it to the slider. When that changes the slider's value, its ValueChanged event runs the same
 * handler, so a change made in code also notifies and enables the filter. The check box handlers
 * keep FilterEnabled in step and notify on each check or uncheck.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for PointCloudUserControl.xaml
    /// </summary>
    public partial class PointCloudUserControl : UserControl
    {
        /// <summary>
        /// Raised by the check box and slider handlers with the name of the public property that
        /// changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void FirePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Backing fields, all zero or off at start. The constructor copies them into the controls,
        /// and the public setters clamp values before writing them.
        /// </summary>
        private bool _FilterEnabled = false;
        private double _PitchDegrees = 0d;
        private double _RollDegrees = 0d;
        private double _YawDegrees = 0d;

        private double _OriginX = 0d;
        private double _OriginY = 0d;
        private double _OriginZ = 0d;

        private void OnEnableFilterCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // The null check skips a call that arrives before InitializeComponent has assigned the
            // check box field, as can happen while the XAML is still loading.
            if (_EnableFilterCheckBox != null)
            {
                // Checked fires whenever IsChecked becomes true, including when a slider handler
                // or the FilterEnabled setter sets it, so this also raises FilterEnabled on those
                // paths.
                _FilterEnabled = true;
                FirePropertyChanged("FilterEnabled");
            }
        }

        private void OnEnableFilterCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            if (_EnableFilterCheckBox != null)
            {
                _FilterEnabled = false;
                FirePropertyChanged("FilterEnabled");
            }
        }


        private void OnPitchDegreesSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Both controls must exist, because a slider's initial XAML value can raise this event
            // during InitializeComponent, before the text block field is set.
            if ((_PitchDegreesSlider != null) && (_PitchDegreesTextBlock != null))
            {
                _PitchDegrees = _PitchDegreesSlider.Value;

                // F1 keeps one decimal place. Under a culture that uses a dot, 12.345 becomes
                // "12.3" and -7 becomes "-7.0".
                _PitchDegreesTextBlock.Text = String.Format("{0:F1}", _PitchDegrees);

                // Moving any slider switches the filter on. If the box was unchecked, setting
                // IsChecked runs the Checked handler, which raises FilterEnabled before this
                // handler raises PitchDegrees.
                this._EnableFilterCheckBox.IsChecked = true;
                _FilterEnabled = true;
                FirePropertyChanged("PitchDegrees");
            }
        }

        private void OnRollDegreesSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same steps as the pitch handler, for roll.
            if ((_RollDegreesSlider != null) && (_RollDegreesTextBlock != null))
            {
                _RollDegrees = _RollDegreesSlider.Value;

                _RollDegreesTextBlock.Text = String.Format("{0:F1}", _RollDegrees);

                this._EnableFilterCheckBox.IsChecked = true;
                _FilterEnabled = true;
                FirePropertyChanged("RollDegrees");
            }
        }

        private void OnYawDegreesSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same steps as the pitch handler, for yaw.
            if ((_YawDegreesSlider != null) && (_YawDegreesTextBlock != null))
            {
                _YawDegrees = _YawDegreesSlider.Value;

                _YawDegreesTextBlock.Text = String.Format("{0:F1}", _YawDegrees);

                this._EnableFilterCheckBox.IsChecked = true;
                _FilterEnabled = true;
                FirePropertyChanged("YawDegrees");
            }
        }

        private void OnOriginXSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same steps as the pitch handler, for the X origin.
            if ((_OriginXSlider != null) && (_OriginXTextBlock != null))
            {
                _OriginX = _OriginXSlider.Value;

                _OriginXTextBlock.Text = String.Format("{0:F1}", _OriginX);

                this._EnableFilterCheckBox.IsChecked = true;
                _FilterEnabled = true;
                FirePropertyChanged("OriginX");
            }
        }

        private void OnOriginYSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same steps as the pitch handler, for the Y origin.
            if ((_OriginYSlider != null) && (_OriginYTextBlock != null))
            {
                _OriginY = _OriginYSlider.Value;

                _OriginYTextBlock.Text = String.Format("{0:F1}", _OriginY);

                this._EnableFilterCheckBox.IsChecked = true;
                _FilterEnabled = true;
                FirePropertyChanged("OriginY");
            }
        }

        private void OnOriginZSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same steps for the Z origin, whose setter range is 0 to 7000 rather than symmetric.
            if ((_OriginZSlider != null) && (_OriginZTextBlock != null))
            {
                _OriginZ = _OriginZSlider.Value;

                _OriginZTextBlock.Text = String.Format("{0:F1}", _OriginZ);

                this._EnableFilterCheckBox.IsChecked = true;
                _FilterEnabled = true;
                FirePropertyChanged("OriginZ");
            }
        }

        public PointCloudUserControl()
        {
            InitializeComponent();

            // Copies the field defaults into the controls after InitializeComponent has created
            // them. The check box is set first. If a slider's XAML value differs from zero,
            // assigning zero here raises that slider's ValueChanged handler, which checks the box
            // again.
            this._EnableFilterCheckBox.IsChecked = this._FilterEnabled;
            this._PitchDegreesSlider.Value = this._PitchDegrees;
            this._RollDegreesSlider.Value = this._RollDegrees;
            this._YawDegreesSlider.Value = this._YawDegrees;
            this._OriginXSlider.Value = this._OriginX;
            this._OriginYSlider.Value = this._OriginY;
            this._OriginZSlider.Value = this._OriginZ;
        }

        public Boolean FilterEnabled
        {
            get
            {
                return _FilterEnabled;
            }

            set
            {
                // Only a real change touches the check box. Its Checked or Unchecked handler then
                // raises PropertyChanged for FilterEnabled.
                if (_FilterEnabled != value)
                {
                    _FilterEnabled = value;
                    this._EnableFilterCheckBox.IsChecked = this._FilterEnabled;
                }
            }
        }

        public double PitchDegrees
        {
            get
            {
                return _PitchDegrees;
            }

            set
            {
                // Clamps to -45..45 before comparing: 60 is stored as 45 and -50 as -45. A value
                // that matches the current field after clamping changes nothing.
                if (value > 45)
                {
                    value = 45;
                }
                else if (value < -45)
                {
                    value = -45;
                }

                if (_PitchDegrees != value)
                {
                    // The field is written before the slider. The ValueChanged handler that the
                    // slider assignment triggers therefore reads the same value, rewrites the
                    // text, enables the filter and raises PitchDegrees.
                    _PitchDegrees = value;
                    _PitchDegreesSlider.Value = _PitchDegrees;
                    _PitchDegreesTextBlock.Text = String.Format("{0:F1}", _PitchDegrees);
                }
            }
        }

        public double RollDegrees
        {
            get
            {
                return _RollDegrees;
            }

            set
            {
                // Same -45..45 clamp as pitch.
                if (value > 45)
                {
                    value = 45;
                }
                else if (value < -45)
                {
                    value = -45;
                }

                if (_RollDegrees != value)
                {
                    _RollDegrees = value;
                    _RollDegreesSlider.Value = _RollDegrees;
                    _RollDegreesTextBlock.Text = String.Format("{0:F1}", _RollDegrees);
                }
            }
        }

        public double YawDegrees
        {
            get
            {
                return _YawDegrees;
            }

            set
            {
                // Same -45..45 clamp as pitch.
                if (value > 45)
                {
                    value = 45;
                }
                else if (value < -45)
                {
                    value = -45;
                }

                if (_YawDegrees != value)
                {
                    _YawDegrees = value;
                    _YawDegreesSlider.Value = _YawDegrees;
                    _YawDegreesTextBlock.Text = String.Format("{0:F1}", _YawDegrees);
                }
            }
        }

        public double OriginX
        {
            get
            {
                return _OriginX;
            }

            set
            {
                // Origin X and Y clamp to -2000..2000, so 2500 becomes 2000.
                if (value > 2000)
                {
                    value = 2000;
                }
                else if (value < -2000)
                {
                    value = -2000;
                }

                if (_OriginX != value)
                {
                    _OriginX = value;
                    _OriginXSlider.Value = _OriginX;
                    _OriginXTextBlock.Text = String.Format("{0:F1}", _OriginX);
                }
            }
        }

        public double OriginY
        {
            get
            {
                return _OriginY;
            }

            set
            {
                if (value > 2000)
                {
                    value = 2000;
                }
                else if (value < -2000)
                {
                    value = -2000;
                }

                if (_OriginY != value)
                {
                    _OriginY = value;
                    _OriginYSlider.Value = _OriginY;
                    _OriginYTextBlock.Text = String.Format("{0:F1}", _OriginY);
                }
            }
        }

        public double OriginZ
        {
            get
            {
                return _OriginZ;
            }

            set
            {
                // Z clamps to 0..7000, so -10 is stored as 0 and 8000 as 7000.
                if (value > 7000)
                {
                    value = 7000;
                }
                else if (value < 0)
                {
                    value = 0;
                }

                if (_OriginZ != value)
                {
                    _OriginZ = value;
                    // As with the angles, this slider assignment runs the Z handler, which enables
                    // the filter and raises OriginZ.
                    _OriginZSlider.Value = _OriginZ;
                    _OriginZTextBlock.Text = String.Format("{0:F1}", _OriginZ);
                }
            }
        }

    }
}

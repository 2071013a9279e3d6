/*
 * Shows one datum as a horizontal meter row: a red bar spanning the passing extents, a green band
 * over the passing limits, a marker at the live result, and a bit-index cell coloured green or red
 * by the latched state. SetDatum must come first; it stores the inputs and results and calls
 * UpdateInputs, which recomputes the extents and limits, chooses linear or logarithmic mapping and
 * hides the marker. Each UpdateResults call then reads the results object and moves the marker.
 * Clicks on the index, name or meter raise SelectionToggledEvent, and clicks on the ROI hit area
 * flip the local ROI flag and raise ShowROIToggledEvent, both carrying the datum's
 * RegisterBitIndex.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for DatumLiveStatusUserControl.xaml
    /// </summary>
    public partial class DatumLiveStatusUserControl : UserControl
    {
        /// <summary>
        /// Starts true and changes only on clicks; UpdateInputs does not copy it from
        /// DatumInputs.ShowROI.
        /// </summary>
        private bool _ShowROI = true;
        private DatumInputs _Inputs;
        private DatumResults _Results;

        /// <summary>
        /// Filled from DatumInputs.GetPassingExtents and copied to the meter range, which
        /// ValueToMeterOffsetX maps to pixels.
        /// </summary>
        private int _MinimumPossibleValue;
        private int _MaximumPossibleValue;
        private int _LowerLimitValue;
        private int _UpperLimitValue;
        private bool _ShowLiveValue;
        private int _LiveValue;
        private int _MinimumMeterValue;
        private int _MaximumMeterValue;
        /// <summary>
        /// Chosen in UpdateInputs when the value span is wide compared with the meter's pixel
        /// width.
        /// </summary>
        private bool _UseLogarithmicMapping;
        private bool _IsSelected;
        /// <summary>
        /// These are public delegate fields, so subscribers assign or combine handlers directly;
        /// null means nobody is listening.
        /// </summary>
        public EventHandler<EventArgs> SelectionToggledEvent = null;
        public EventHandler<EventArgs> ShowROIToggledEvent = null;

        /// <summary>
        /// Inside this class this nested type hides System.EventArgs; it carries the register bit
        /// index to handlers.
        /// </summary>
        public class EventArgs
        {
            public int BitIndex;
            public EventArgs(int bitIndex)
            {
                BitIndex = bitIndex;
            }
        }

        private void FireEventEntrySelected(int bitIndex)
        {
            // The delegate is copied to a local before the null check, so a handler removed in
            // between cannot cause a null call.
            EventHandler<EventArgs> handler = this.SelectionToggledEvent;
            if (handler != null)
            {
                EventArgs args = new EventArgs(bitIndex);
                handler(this, args);
            }
        }

        private void FireEventEntryShowROIChanged(int bitIndex)
        {
            EventHandler<EventArgs> handler = this.ShowROIToggledEvent;
            if (handler != null)
            {
                EventArgs args = new EventArgs(bitIndex);
                handler(this, args);
            }
        }

        public DatumLiveStatusUserControl()
        {
            InitializeComponent();

            // The marker and the limit band stay hidden until inputs and results arrive.
            _LiveValuePolygon.Visibility = Visibility.Hidden;
            _LimitsRectangle.Visibility = Visibility.Hidden;

            this._BitIndexGrid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnEntrySelectionMouseLeftButtonDown);
            this._NameGrid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnEntrySelectionMouseLeftButtonDown);
            this._MeterParentGrid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnEntrySelectionMouseLeftButtonDown);
            this._ROIShowHideHitTestRectangle.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnEntryShowideROIMouseLeftButtonDown);
        }

        private void OnEntrySelectionMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reads _Inputs, so SetDatum must have been called before the control can be clicked.
            this.FireEventEntrySelected(_Inputs.RegisterBitIndex);
        }

        private void OnEntryShowideROIMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The flag and the text colour are updated before listeners run, so handlers that read
            // ShowROI see the new value.
            this._ShowROI = !this._ShowROI;
            this.UpdateShowHideState();
            this.FireEventEntryShowROIChanged(_Inputs.RegisterBitIndex);
        }

        /// <summary>
        /// Maps a value to an x offset inside the meter, clamped to [minimumIndent, width −
        /// minimumIndent]. Values at or beyond the meter range snap to the ends before any
        /// division, so in linear mode a zero-span range never reaches the division. Linear
        /// example: range 0–4500, width 300, value 1500 gives 1500 / 4500 × 300 = 100.
        /// </summary>
        private double ValueToMeterOffsetX(int dataValue, double minimumIndent)
        {
            if (dataValue <= _MinimumMeterValue)
            {
                return minimumIndent;
            }
            if (dataValue >= _MaximumMeterValue)
            {
                return _MeterRectangle.ActualWidth - minimumIndent;
            }
            double visMinValue = _MinimumMeterValue;
            double visMaxValue = _MaximumMeterValue;
            double visMaxWidth = _MeterRectangle.ActualWidth;

            double visRange = 0.0;
            double x = dataValue;
            double retVal = 0.0;
            // Log mode compares natural logs. A non-positive bound maps to 0, the same as ln 1,
            // and a non-positive value sits at the low end. E.g. range 0–1000, value 100: ln 100 /
            // ln 1000 ≈ 0.667 of the width.
            if (_UseLogarithmicMapping == true)
            {
                if (_MinimumMeterValue > 0)
                {
                    visMinValue = Math.Log(_MinimumMeterValue);
                }
                else
                {
                    visMinValue = 0.0;
                }
                if (_MaximumMeterValue > 0)
                {
                    visMaxValue = Math.Log(_MaximumMeterValue);
                }
                else
                {
                    visMaxValue = 0.0;
                }
                if (dataValue > 0)
                {
                    x = Math.Log(dataValue);
                }
                else
                {
                    x = visMinValue;
                }
            }
            visRange = visMaxValue - visMinValue;

            retVal = (x - visMinValue) / visRange * visMaxWidth;
            if (retVal < minimumIndent)
            {
                retVal = minimumIndent;
            }
            else if (retVal > _MeterRectangle.ActualWidth - minimumIndent)
            {
                retVal = _MeterRectangle.ActualWidth - minimumIndent;
            }
            return retVal;
        }

        private void UpdateShowHideState()
        {
            if (this._ShowROI == true)
            {
                this._ShowHideTextBlock.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                this._ShowHideTextBlock.Foreground = new SolidColorBrush(Colors.DarkGray);
            }
        }

        /// <summary>
        /// Places the green band between the passing limits. A band narrower than 6 px is widened
        /// by 3 px on each side. A limit that lies strictly inside the meter range keeps at least 3
        /// px from its end, so it stays distinct from the red bar. The offsets can still collapse,
        /// e.g. while ActualWidth is still 0 and both limits lie inside the range; the band then
        /// stays hidden, and UpdateResults tries again for as long as it is hidden.
        /// </summary>
        public void UpdateDisplayedLimits()
        {
            double visWidth = _MeterRectangle.ActualWidth;

            double lowerOffsetX = this.ValueToMeterOffsetX(_LowerLimitValue, 0.0);
            double upperOffsetX = this.ValueToMeterOffsetX(_UpperLimitValue, 0.0);
            if (upperOffsetX - lowerOffsetX < 6)
            {
                lowerOffsetX -= 3.0;
                upperOffsetX += 3.0;
            }
            if (lowerOffsetX < 3 && _LowerLimitValue > _MinimumMeterValue)
            {
                lowerOffsetX = 3;
            }
            if ((visWidth - upperOffsetX) < 3 && _UpperLimitValue < _MaximumMeterValue)
            {
                upperOffsetX = visWidth - 3;
            }
            if (upperOffsetX <= lowerOffsetX)
            {
                return;
            }
            _LimitsRectangle.Margin = new Thickness(lowerOffsetX, 0, 0, 0);
            _LimitsRectangle.Width = upperOffsetX - lowerOffsetX;
            _LimitsRectangle.Visibility = Visibility.Visible;
        }

        private void UpdateLiveValue()
        {
            if (_ShowLiveValue == true)
            {
                // The index cell colour follows the latched state, not whether the live value lies
                // between the limits.
                _BitIndexGrid.Background = (_Results.LatchedState) ? Brushes.Green : Brushes.Red;
                // An indent of 40% of the marker's width keeps the marker from being placed past
                // either end of the meter.
                double x = ValueToMeterOffsetX(_LiveValue, (_LiveValuePolygon.ActualWidth * 0.4));
                _LiveValuePolygon.Margin = new Thickness(x - 4, 0, 0, 0);
                _MeterParentGrid.ToolTip = _LiveValue.ToString();
                if (_LiveValuePolygon.Visibility != Visibility.Visible)
                {
                    _LiveValuePolygon.Visibility = Visibility.Visible;
                }
            }
            else
            {
                _LiveValuePolygon.Visibility = Visibility.Hidden;
            }
        }

        public void SetDatum(DatumInputs inputs, DatumResults results)
        {
            _Inputs = inputs;
            _Results = results;
            this.UpdateInputs();
        }

        /// <summary>
        /// Does nothing until both inputs and results are set. The passing limits are clamped into
        /// the extents, so a default lower limit of -1 becomes the minimum extent. Logarithmic
        /// mapping is chosen when the extent span is more than three times the meter's pixel width,
        /// e.g. 0–56576 on a 300 px meter; this choice is made here from ActualWidth at the moment
        /// of the call.
        /// </summary>
        public void UpdateInputs()
        {
            if (_Inputs == null || _Results == null)
            {
                return;
            }

            // D02 pads to two digits, e.g. bit 5 is shown as "05".
            _BitIndexTextBlock.Text = String.Format("{0:D02}", _Inputs.RegisterBitIndex);
            _IDTextBlock.Text = _Inputs.ID;
            // When this returns false, both extents are 0.
            _Inputs.GetPassingExtents(ref _MinimumPossibleValue, ref _MaximumPossibleValue);
            _MinimumMeterValue = _MinimumPossibleValue;
            _MaximumMeterValue = _MaximumPossibleValue;
            _LowerLimitValue = _Inputs.MinimumPassingResult;
            _UpperLimitValue = _Inputs.MaximumPassingResult;
            if (_LowerLimitValue < _MinimumPossibleValue)
            {
                _LowerLimitValue = _MinimumPossibleValue;
            }
            if (_UpperLimitValue > _MaximumPossibleValue)
            {
                _UpperLimitValue = _MaximumPossibleValue;
            }
            int valueRange = _UpperLimitValue - _LowerLimitValue;
            int lowerOverShoot = _LowerLimitValue - _MinimumMeterValue;
            int lowerOverShootMargin = valueRange / 3;
            int upperOverShoot = _MaximumMeterValue - _UpperLimitValue;
            int upperOverShootMargin = valueRange / 3;
            _UseLogarithmicMapping = false;
            if ((_MaximumMeterValue - _MinimumMeterValue) > 3 * _MeterRectangle.ActualWidth)
            {
                _UseLogarithmicMapping = true;
            }

            // Resetting keeps the marker hidden until the next UpdateResults.
            _LiveValue = 0;
            _ShowLiveValue = false;
            _LimitsRectangle.Visibility = Visibility.Hidden;
            _LiveValuePolygon.Visibility = Visibility.Hidden;
            this.UpdateShowHideState();

            _MeterRectangle.Fill = Brushes.Red;
            _LimitsRectangle.Fill = Brushes.Green;

            this.UpdateDisplayedLimits();
        }

        /// <summary>
        /// Called for each new result; it reads _Results.Result, so SetDatum must already have
        /// supplied a results object.
        /// </summary>
        public void UpdateResults()
        {
            if (this._LimitsRectangle.Visibility != Visibility.Visible)
            {
                this.UpdateDisplayedLimits();
            }

            _LiveValue = _Results.Result;
            _ShowLiveValue = true;
            this.UpdateLiveValue();
        }

        public DatumInputs Inputs
        {
            get { return this._Inputs; }
        }
        public bool ShowROI
        {
            get { return this._ShowROI; }
        }
        /// <summary>
        /// Selection changes only the border brush and raises no event.
        /// </summary>
        public bool IsSelected
        {
            get { return this._IsSelected; }
            set
            {
                if (value == true)
                {
                    this._ParentBorder.BorderBrush = Brushes.Black;
                    this._IsSelected = true;
                }
                else
                {
                    this._ParentBorder.BorderBrush = null;
                    this._IsSelected = false;
                }
            }
        }
    }
}

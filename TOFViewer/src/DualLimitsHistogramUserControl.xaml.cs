using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using TOF3DLibrary;



namespace TOFViewer
    {
    public partial class DualLimitsHistogramUserControl : UserControl
        {

        /// <summary>
        /// One bar of the histogram; the bound rectangle's height follows Height through
        /// PropertyChanged, so bars refresh in place without rebuilding the items.
        /// </summary>
        public class BinEntry : INotifyPropertyChanged
            {
            public double _Height = 0;


            /// <summary>
            /// Set by UpdateHistogram in the range 0 to 30, which matches the 30 pixel tall plot
            /// grid. PropertyChanged is raised only when the value actually differs.
            /// </summary>
            public double Height
                {
                get
                    {
                    return _Height;
                    }
                set
                    {
                    if (_Height != value)
                        {
                        _Height = value;
                        FirePropertyChanged("Height");
                        }

                    }
                }



            public event PropertyChangedEventHandler PropertyChanged;

            protected void FirePropertyChanged(string propertyName)
                {
                var PropertyChangedEvent = PropertyChanged;
                if (PropertyChangedEvent != null)
                    {
                    PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
                    }
                }

            }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default empty name tells WPF listeners that every property may have changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
            {
            if (PropertyChanged != null)
                {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }

            }


        public DualLimitsHistogramUserControl()
            {
            InitializeComponent();
            // Cursor and rectangle margins are absolute pixels computed from the plot width, so
            // they have to be recomputed whenever the control is resized.
            SizeChanged += OnUserControlSizeChanged;
            }


        void OnUserControlSizeChanged(object sender, SizeChangedEventArgs e)
            {
            UpdateCursors();

            // Hide the specific limits rectangle while we re-layout the cursors
            // in order to keep it from lagging behind.
            _DisplayRangeLimitsRectangle.Visibility = Visibility.Collapsed;
            // Neither rectangle is shown again by UpdateCursors; they only reappear when ReSynch
            // runs with SpecificLimitsEnabled.
            _SpecificRangeLimitsRectangle.Visibility = Visibility.Collapsed;

            }


        /// <summary>
        /// Places both limit cursors from the current limits. The plot starts 10 pixels in, because
        /// of the ItemsControl margin. The lower cursor's line is at the right edge of its 10 pixel
        /// grid, and the upper cursor's line is at the left edge of its grid. Example: width 200,
        /// range 0 to 1000, limit 250 gives a leftMargin of 50.
        /// </summary>
        private void UpdateCursors()
            {
            if (ActiveLimits == null)
                return;

            double gridWidth
                    = _BinsItemsControl.ActualWidth;

            double leftMargin = 0.0; // for measurements from the left

            leftMargin = gridWidth
                            * (Convert.ToDouble(ActiveLimits.Minimum - MinimumValue)
                            / Convert.ToDouble(MaximumValue - MinimumValue));
            // No offset is needed here, because this 10 pixel grid ends where the plot starts,
            // which puts its right-aligned line on the value.
            _LowerLimitCursorGrid.Margin = new System.Windows.Thickness(leftMargin + 0, 0, 0, 0);

            leftMargin = gridWidth
                            * (Convert.ToDouble(ActiveLimits.Maximum - MinimumValue)
                            / Convert.ToDouble(MaximumValue - MinimumValue));
            // The added 10 moves past the plot margin, so the left-aligned line sits on the value.
            _UpperLimitCursorGrid.Margin = new System.Windows.Thickness(leftMargin + 10, 0, 0, 0);

            }


        //////////////////////////////////////////////////////////////////////
        // Updates the the cursor positions and the text values from the
        // auto values in the histogram table.  Does nothing if there is no
        // corresponding entry in the table or autoranging is not enabled.
        //////////////////////////////////////////////////////////////////////
        private bool UpdateAutoValues()
            {
            // Can't update auto values if there is no corresponding entry in the table.
            if (ActiveLimits == null)
                {
                return false;
                }

            // Can't update auto values unless ranging is set to auto.
            if (ActiveLimits.AutoEnabled == false)
                {
                return false;
                }

            double gridWidth
                    = _BinsItemsControl.ActualWidth;

            double leftMargin = 0.0; // for measurements from the left

            // This uses the same placement as UpdateCursors; the text boxes are also refreshed
            // below because auto ranging may have moved the limits.
            leftMargin = gridWidth
                            * (Convert.ToDouble(ActiveLimits.Minimum - MinimumValue)
                            / Convert.ToDouble(MaximumValue - MinimumValue));
            _LowerLimitCursorGrid.Margin = new System.Windows.Thickness(leftMargin + 0, 0, 0, 0);

            leftMargin = gridWidth
                            * (Convert.ToDouble(ActiveLimits.Maximum - MinimumValue)
                            / Convert.ToDouble(MaximumValue - MinimumValue));
            _UpperLimitCursorGrid.Margin = new System.Windows.Thickness(leftMargin + 10, 0, 0, 0);

            // Update the text string values of the bin values
            _UserMinimumTextBox.Text = ActiveLimits.Minimum.ToString();
            _UserMaximumTextBox.Text = ActiveLimits.Maximum.ToString();

            return true;

            }


        //**********************************************************************
        //**********************************************************************
        // Histogram Update Access
        //
        // This control does not observe the histogram objects it is given,
        // it copies their contents in to an internal set of bin entries
        // and then triggers any local needs to update.
        //
        //**********************************************************************
        //**********************************************************************
        #region Histogram Update Access

        ObservableCollection<BinEntry> _BinCollection = new ObservableCollection<BinEntry>();

        /// <summary>
        /// Capture ID of the last histogram displayed via UpdateHistogram()
        /// </summary>
        private int _CaptureID;

        /// <summary>
        /// Maintained local copy of last raw histogram minimum value
        /// </summary>
        private int _MinimumValue;

        /// <summary>
        /// Maintained local copy of last raw histogram maximum value
        /// </summary>
        private int _MaximumValue;

        /// <summary>
        /// Sets/clears/contains units string to indicate this display is for distance or reflectance
        /// </summary>
        private string _UnitsID = "";

        /// <summary>
        /// Indicates if this is the first histogram seated by UpdateHistogram()
        /// and used to know when to seat new controls to the bin collection etc.
        /// </summary>
        private bool _FirstUse = true;

        //////////////////////////////////////////////////////////////////////
        // Adds a new histogram to the data display.  If the minimum and maximum
        // values match the previous histogram the same values and bin count
        // histogram objects will be reused.  If the histogram does not have
        // an exact match controls will built or destroyed and seated with new
        // histogram objects.
        //////////////////////////////////////////////////////////////////////
        public void UpdateHistogram(TOFHistogram histogram, AutoInt32Limits autoLimits)
            {
            // The order matters: the range fields must be updated before ReSynch or
            // UpdateAutoValues, which convert limits to pixels using them.
            BinEntry binEntry;
            double height = 0;
            bool seatItemsSource = false;

            // See if the active limits mirror object changed
            if (autoLimits != _AutoLimits)
                {
                _FirstUse = true;
                }

            // Trigger a complete update if the capturing system changed or 
            // if we are just starting to display captures.
            if (_CaptureID != histogram.CaptureID)
                {
                _FirstUse = true;
                }

            // IF this is the first display or if the histogram
            // minimum value changes then make minimum changes
            if (_FirstUse || _MinimumValue != histogram.MinimumValue)
                {
                _MinimumValue = histogram.MinimumValue;
                _MinimumLimitTextBlock.Text = histogram.MinimumValue.ToString();
                }

            // IF this is the first display or if the histogram
            // maximum value changes then make maximum changes
            if (_FirstUse || _MaximumValue != histogram.MaximumValue)
                {
                _MaximumValue = histogram.MaximumValue;
                _MaximumLimitTextBlock.Text = histogram.MaximumValue.ToString();
                }

            // An empty units string hides both unit labels instead of showing blank ones.
            if (_FirstUse || histogram.UnitsID != _UnitsID)
                {
                _UnitsID = histogram.UnitsID;
                if (_UnitsID.Length > 0)
                    {
                    _UserMinimumUnitsTextBlock.Text = _UnitsID;
                    _UserMaximumUnitsTextBlock.Text = _UnitsID;
                    _UserMinimumUnitsTextBlock.Visibility = Visibility.Visible;
                    _UserMaximumUnitsTextBlock.Visibility = Visibility.Visible;
                    }
                else
                    {
                    _UserMinimumUnitsTextBlock.Text = "";
                    _UserMaximumUnitsTextBlock.Text = "";
                    _UserMinimumUnitsTextBlock.Visibility = Visibility.Collapsed;
                    _UserMaximumUnitsTextBlock.Visibility = Visibility.Collapsed;
                    }
                }

            // If this is the first display or if the histogram
            // bins count changes then clear out all the bins 
            // to force the rebuild of the bins collection.
            if (_FirstUse || _BinCollection.Count != histogram.TotalBins)
                {
                // Remember if we will need to seat a new items source to the bins
                seatItemsSource = true;
                // Bins are only recreated when the count changes or a full update is forced.
                // Otherwise the existing entries are refreshed in place below.
                _BinCollection.Clear();
                for (int binIndex = 0; binIndex < histogram.TotalBins; binIndex++)
                    {
                    // Allocate the next new bin entry
                    binEntry = new BinEntry();
                    _BinCollection.Add(binEntry);

                    }
                }

            // Refresh the bin values for all of the bins.
            for (int binIndex = 0; binIndex < histogram.TotalBins; binIndex++)
                {
                // Refresh one bin values
                binEntry = _BinCollection[binIndex];

                // Each bar is scaled against NormalizingBinCount and capped at full height.
                // Example: 50 counts against 200 gives 0.25, which is 7.5 pixels. With
                // PeakBinCount at zero or below, every bar is flat.
                if (histogram.PeakBinCount > 0)
                    {
                    height = Convert.ToDouble(histogram.Bins[binIndex])
                            / Convert.ToDouble(histogram.NormalizingBinCount);

                    if (height <= 0)
                        {
                        binEntry.Height = 0;
                        }
                    else if (height >= 1.0)
                        {
                        binEntry.Height = 30;
                        }
                    else
                        {
                        binEntry.Height = height * 30;
                        // Small nonzero bins are raised to 0.6 pixels so they stay visible. For
                        // example, 1 count against 1000 would otherwise be 0.03 pixels.
                        if (binEntry.Height < 0.6)
                            {
                            binEntry.Height = 0.6;
                            }
                        }
                    }
                else
                    {
                    binEntry.Height = 0;
                    }

                }

            // If we created a new bins collectionseat it to the control's items source
            if (seatItemsSource)
                {
                // ItemsSource is assigned after the heights are filled, so the first layout
                // already has real values.
                _BinsItemsControl.ItemsSource = _BinCollection;
                }


            // On first display do what is needed to set up the controls
            if (_FirstUse)
                {
                // _AutoLimits must be set before ReSynch, because ReSynch returns false while
                // ActiveLimits is null.
                _AutoLimits = autoLimits;
                ReSynch();
                }
            else
                {
                if (UpdateAutoValues() == false)
                    {
                    UpdateCursors();
                    }
                }


            // No longer first time we've been here
            _FirstUse = false;

            // Update the capture ID
            _CaptureID = histogram.CaptureID;

            }


        #endregion

        
        /// <summary>
        /// This stays null until the first UpdateHistogram. Handlers that can run before then check
        /// it first.
        /// </summary>
        AutoInt32Limits _AutoLimits;
        public AutoInt32Limits ActiveLimits
            {
            get
                {
                return _AutoLimits;
                }
            }

        /// <summary>
        /// The raw range of the last histogram; it is zero before any histogram arrives.
        /// </summary>
        public int MinimumValue
            {
            get
                {
                return _MinimumValue;
                }
            }

        public int MaximumValue
            {
            get
                {
                return _MaximumValue;
                }
            }


        public CursorInfoArea CursorInfoArea
            {
            get
                {
                return _CursorInfoArea;
                }
            }


        //**********************************************************************
        //**********************************************************************
        // State of the cursor and mouse while dragging the cursor
        // along the horizontal bar area.
        bool _LimitsMouseCaptured = false;
        /// <summary>
        /// Both cursors share this state. Only the cursor holding the mouse capture receives the
        /// move and up events.
        /// </summary>
        double _LimitsMouseStartX = 0;
        double _LimitsGridStartX = 0;
        //**********************************************************************
        //**********************************************************************
        #region Cursors mouse assistance methods

        //////////////////////////////////////////////////////////////////////
        // Converts a signed pixel X position value in the plot area, where
        // 0 is the start of the plot area and positive values extend to
        // the right, into a data value on the display.
        //////////////////////////////////////////////////////////////////////
        int PlotXToValue(double plotX)
            {
            double plotAreaWidth = _BinsItemsControl.ActualWidth;

            if (plotX <= 0)
                {
                return _MinimumValue;
                }
            if (plotX >= plotAreaWidth)
                {
                return _MaximumValue;
                }

            // Values are linear across the plot width and rounded to the nearest integer. Example:
            // width 200, range 0 to 1000, x 50 gives 250.
            return _MinimumValue + Convert.ToInt32(plotX / plotAreaWidth * (_MaximumValue - _MinimumValue));

            }

        //////////////////////////////////////////////////////////////////////
        // Converts a data value on the display into a signed pixel X position 
        // value in the plot area, where 0 is the start of the plot area and
        // positive values extend to the right
        //
        //////////////////////////////////////////////////////////////////////
        double ValueToPlotX(int value)
            {

            double plotAreaWidth = _BinsItemsControl.ActualWidth;

            if (value <= _MinimumValue)
                {
                return 0;
                }

            if (value >= _MaximumValue)
                {
                return plotAreaWidth;
                }

            // This is the inverse of PlotXToValue and is clamped to 0 through the plot width.
            // Example: 250 in 0 to 1000 over 200 pixels gives 50.
            return Convert.ToDouble(value - _MinimumValue) / Convert.ToDouble(_MaximumValue - _MinimumValue) * plotAreaWidth;

            }


        #endregion Cursors mouse assistance methods

        //////////////////////////////////////////////////////////////////////
        // Prepares for cursor dragging, turns off autoranging,
        // and seats the tracking flag.
        //////////////////////////////////////////////////////////////////////
        private void OnLowerLimitMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
            // If the capture fails, no drag state is set, so later moves are ignored.
            if (_LowerLimitCursorGrid.CaptureMouse() == false)
                {
                return;
                }

            // Turn off auto control checkboxes
            if (_AutoLimits != null)
                {
                _AutoLimits.AutoEnabled = false;
                // Unchecking the box also raises OnAutoLimitsCheckBoxUnchecked, which enables the
                // text boxes for manual entry.
                _AutoLimitsCheckbox.IsChecked = false;
                }

            // Set flag so we know we are tracking the mouse
            _LimitsMouseCaptured = true;

            // Remember where we started the drag (in the overall user control for consistency)
            _LimitsMouseStartX = e.GetPosition(this._UserControlParentContainer).X;

            // remember where the grid is already
            _LimitsGridStartX = _LowerLimitCursorGrid.Margin.Left;

            }


        //////////////////////////////////////////////////////////////////////
        // Moves the dragged cursor as the mouse moves, constrains the cursor within
        // the spectrum bar area, and updates the lower limit settings in the table.
        //////////////////////////////////////////////////////////////////////
        private void OnLowerLimitCursorMove(object sender, MouseEventArgs e)
            {
            // ignore unless we are tracking a mouse down
            if (_LimitsMouseCaptured == false || _AutoLimits == null)
                {
                return;
                }

            // Get the amount the mouse has moved from the start of the drag
            double delta = (e.GetPosition(this._UserControlParentContainer).X - _LimitsMouseStartX);
            // The lower cursor's margin equals its plot X, so the shifted margin is converted
            // directly. The position is measured against the parent container, because the cursor
            // grid itself moves during the drag.
            double newX = _LimitsGridStartX + delta;

            // Convert the new X position to data value and constrain the value
            int value = PlotXToValue(newX);
            bool constrained = false;
            // The lower limit stays in MinimumValue to Maximum - 1, so it always stays below the
            // upper limit.
            if (value >= _AutoLimits.Maximum)
                {
                value = _AutoLimits.Maximum - 1;
                constrained = true;
                }
            else if (value < _MinimumValue)
                {
                value = _MinimumValue;
                constrained = true;
                }

            // Do nothing if the cursor has not moved to a new value
            if (value == _AutoLimits.Minimum)
                {
                // When the value has not changed, the cursor is not moved either, so small moves
                // within one value step leave it in place.
                return;
                }

            // At a bound, the cursor snaps to the bound's position instead of following the mouse
            // past it.
            if (constrained)
                {
                // Reset to the limit position to hold the value constant
                newX = ValueToPlotX(value);

                _LowerLimitCursorGrid.Margin = new System.Windows.Thickness((newX), 0, 0, 0);
                }
            else
                {
                _LowerLimitCursorGrid.Margin = new System.Windows.Thickness((_LimitsGridStartX + delta), 0, 0, 0);
                }

            // A manual drag writes straight into the limits; auto ranging was already turned off
            // when the drag started.
            _AutoLimits.Minimum = value;

            // Update the edit control string values
            _UserMinimumTextBox.Text = value.ToString();
            NotifyPropertyChanged("UserLowerLimit");

            }

        //////////////////////////////////////////////////////////////////////
        // Clears the dragging tracking state when the user releases the mouse.
        //////////////////////////////////////////////////////////////////////
        private void OnLowerLimitMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
            // The drag offsets are cleared so that a stray move after release cannot reuse them.
            _LimitsMouseCaptured = false;
            _LimitsMouseStartX = 0;
            _LimitsGridStartX = 0;
            _LowerLimitCursorGrid.ReleaseMouseCapture();

            }

        //////////////////////////////////////////////////////////////////////
        // Begins to track moving the upper limits cursor.  Disables auto lmiits,
        //records where the dragging started, and records where the dragged 
        // element started.
        //////////////////////////////////////////////////////////////////////
        private void OnUpperLimitMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
            if (_UpperLimitCursorGrid.CaptureMouse() == false)
                {
                return;
                }

            // Turn off auto control checkboxes
            if (_AutoLimits != null)
                {
                _AutoLimits.AutoEnabled = false;
                _AutoLimitsCheckbox.IsChecked = false;
                }

            // Set flag so we know we are tracking the mouse
            _LimitsMouseCaptured = true;

            // Remember where we started the drag
            _LimitsMouseStartX = e.GetPosition(this._UserControlParentContainer).X;

            // remember where the grid is already
            _LimitsGridStartX = _UpperLimitCursorGrid.Margin.Left;

            }


        //////////////////////////////////////////////////////////////////////
        // Moves the dragged cursor as the mouse moves, constrains the cursor within
        // the spectrum bar area, and updates the upper limit settings in the table.
        //////////////////////////////////////////////////////////////////////
        private void OnUpperLimitCursorMove(object sender, MouseEventArgs e)
            {
            // ignore unless we are tracking a mouse down
            if (_LimitsMouseCaptured == false || _AutoLimits == null)
            {
                return;
            }

            // Get the amount the mouse has moved from the start of the drag
            double delta = (e.GetPosition(this._UserControlParentContainer).X - _LimitsMouseStartX);
            // The upper cursor's margin is its plot X plus 10, so the offset is removed before
            // converting.
            double newX = _LimitsGridStartX + delta - 10;

            // Convert the new X position to data value and constrain the value
            int value = PlotXToValue(newX);
            bool constrained = false;
            // The upper limit stays in Minimum + 1 to MaximumValue, which mirrors the lower
            // cursor's bounds.
            if (value <= _AutoLimits.Minimum)
            {
                value = _AutoLimits.Minimum + 1;
                constrained = true;
            }
            else if (value > _MaximumValue)
            {
                value = _MaximumValue;
                constrained = true;
            }

            // Do nothing if the cursor has not moved to a new value
            if (value == _AutoLimits.Maximum)
            {
                return;
            }

            if (constrained)
            {
                // Reset to the limit position to hold the value constant
                newX = ValueToPlotX(value);

                // The 10 pixel offset is added back so the line sits on the snapped value.
                _UpperLimitCursorGrid.Margin = new System.Windows.Thickness((10 + newX), 0, 0, 0);
            }
            else
            {
                _UpperLimitCursorGrid.Margin = new System.Windows.Thickness((_LimitsGridStartX + delta), 0, 0, 0);
            }

            _AutoLimits.Maximum = value;

            // Update the edit control string values
            _UserMaximumTextBox.Text = value.ToString();
            NotifyPropertyChanged("UserUpperLimit");

        }

        //////////////////////////////////////////////////////////////////////
        // Clears the dragging tracking state when the user releases the mouse.
        //////////////////////////////////////////////////////////////////////
        private void OnUpperLimitMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
            _LimitsMouseCaptured = false;
            _LimitsMouseStartX = 0;
            _LimitsGridStartX = 0;

            _UpperLimitCursorGrid.ReleaseMouseCapture();
            }

        //////////////////////////////////////////////////////////////////
        // Turns on auto ranging, greys out the edit controls, 
        // and updates the table.
        //////////////////////////////////////////////////////////////////
        private void OnAutoLimitsCheckBoxChecked(object sender, RoutedEventArgs e)
            {
            if (_AutoLimits != null)
                {
                // Enable auto ranging
                _AutoLimits.AutoEnabled = true;

                // Disable cursor entry
                _UserMinimumTextBox.IsEnabled = false;
                _UserMaximumTextBox.IsEnabled = false;

                //Cursors grid still need to capture mouse clicks even if auto gotten
                _LowerLimitCursorGrid.IsEnabled = true;
                _UpperLimitCursorGrid.IsEnabled = true;

                NotifyPropertyChanged("AutoLimits");
                }
            }

        //////////////////////////////////////////////////////////////////////
        // Turns off auto ranging, enables the edit controls and cursor 
        // elements, and updates the table.
        //////////////////////////////////////////////////////////////////////
        private void OnAutoLimitsCheckBoxUnchecked(object sender, RoutedEventArgs e)
            {
            if (_AutoLimits != null)
                {

                _AutoLimits.AutoEnabled = false;

                // Enable cursor edit
                _UserMinimumTextBox.IsEnabled = true;
                _UserMaximumTextBox.IsEnabled = true;
                _LowerLimitCursorGrid.IsEnabled = true;
                _UpperLimitCursorGrid.IsEnabled = true;

                NotifyPropertyChanged("AutoLimits");
                }
            }


        //////////////////////////////////////////////////////////////////////
        // Turns on clip and updates the table.
        //////////////////////////////////////////////////////////////////////
        private void OnClipCheckBoxChecked(object sender, RoutedEventArgs e)
            {
            if (_AutoLimits != null)
                {
                _AutoLimits.ClipEnabled = true;
                NotifyPropertyChanged("AutoLimits");
                }
            }

        //////////////////////////////////////////////////////////////////////
        // Turns off clip and updates the table.
        //////////////////////////////////////////////////////////////////////
        private void OnClipCheckBoxUnchecked(object sender, RoutedEventArgs e)
            {
            if (_AutoLimits != null)
                {
                _AutoLimits.ClipEnabled = false;
                NotifyPropertyChanged("AutoLimits");
                }
            }


        //////////////////////////////////////////////////////////////////////
        // Depending upon the edit control which triggered the event moves the
        // matching cursor to the entered value when that value is valid.
        //////////////////////////////////////////////////////////////////////
        private void OnUserEditFieldLostFocus(object sender, RoutedEventArgs e)
            {
            double cursorX;

            if (_AutoLimits == null)
                {
                return;
                }

            // Test User Minimum control
            if (sender == _UserMinimumTextBox)
                {
                // The allowed ranges mirror the drag bounds: the minimum field accepts
                // MinimumValue to Maximum - 1 and the maximum field accepts Minimum + 1 to
                // MaximumValue. Passing the limit by ref requires Minimum and Maximum to be
                // fields. The cursor moves only when the call returns true.
                if (Helpers.GetValidatedInt32EditFieldValue(
                                _UserMinimumTextBox,
                                _MinimumValue,
                                _AutoLimits.Maximum - 1,
                                ref _AutoLimits.Minimum) == true)
                    {
                    // Entered value valid so update to all other presentations.
                    cursorX = ValueToPlotX(_AutoLimits.Minimum);
                    _LowerLimitCursorGrid.Margin = new System.Windows.Thickness((cursorX), 0, 0, 0);
                    NotifyPropertyChanged("UserMinimum");
                    }
                }

            // Test User Maximum Control
            else if (sender == _UserMaximumTextBox)
                {
                if (Helpers.GetValidatedInt32EditFieldValue(_UserMaximumTextBox, _AutoLimits.Minimum + 1, _MaximumValue, ref _AutoLimits.Maximum) == true)
                    {
                    cursorX = ValueToPlotX(_AutoLimits.Maximum);
                    // The same 10 pixel offset as UpdateCursors, because the upper line is
                    // left-aligned in its grid.
                    _UpperLimitCursorGrid.Margin = new System.Windows.Thickness((10 + cursorX), 0, 0, 0);
                    NotifyPropertyChanged("UserMaximum");
                    }

                }
            }

        #region Autovalues controls
        //**********************************************************************
        //**********************************************************************
        // Autovalues controls
        //**********************************************************************
        //**********************************************************************

        // Cursors grids are needed so that we can capture mouse
        // down, then we can track the mouse move properly and then
        // release the capture.  


        public bool ReSynch()
            {
            // If we don't have a valid limits object there is nothing to do
            if (ActiveLimits == null)
                {
                return false;
                }

            // Pushes the limits object into every control. Setting IsChecked raises the Checked or
            // Unchecked handlers, which write back the same AutoEnabled value and set which
            // controls are enabled.
            _UserMinimumTextBox.Text = _AutoLimits.Minimum.ToString();
            _UserMaximumTextBox.Text = _AutoLimits.Maximum.ToString();
            _AutoLimitsCheckbox.IsChecked = ActiveLimits.AutoEnabled;
            _ClipCheckbox.IsChecked = ActiveLimits.ClipEnabled;

            // Both branches keep the cursor grids enabled; only the text boxes differ.
            if (ActiveLimits.AutoEnabled)
                {
                _UserMinimumTextBox.IsEnabled = false;
                _UserMaximumTextBox.IsEnabled = false;
                _LowerLimitCursorGrid.IsEnabled = true;
                _UpperLimitCursorGrid.IsEnabled = true;
                }
            else
                {
                _UserMinimumTextBox.IsEnabled = true;
                _UserMaximumTextBox.IsEnabled = true;
                _LowerLimitCursorGrid.IsEnabled = true;
                _UpperLimitCursorGrid.IsEnabled = true;
                }

            // Update Specific range limits rectangle if specific range is on
            if (ActiveLimits.SpecificLimitsEnabled)
                {
                double gridWidth
                        = _BinsItemsControl.ActualWidth;

                double leftMargin = 0.0;

                // Find the left edge of the rectangle
                leftMargin = gridWidth
                                * (Convert.ToDouble(ActiveLimits.SpecificLimitMinimum - MinimumValue)
                                / Convert.ToDouble(MaximumValue - MinimumValue));

                // Find the width of the rectangle
                double width = gridWidth
                                * (Convert.ToDouble(ActiveLimits.SpecificLimitMaximum - ActiveLimits.SpecificLimitMinimum)
                                / Convert.ToDouble(MaximumValue - MinimumValue));

                // Here the 10 pixel offset aligns the rectangle with the plot start. Example:
                // width 200, range 0 to 1000, specific limits 200 to 600 give a margin of 50 and a
                // width of 80.
                _SpecificRangeLimitsRectangle.Margin = new Thickness((leftMargin + 10), 0, 0, 0);
                _SpecificRangeLimitsRectangle.Width = width;
                _SpecificRangeLimitsRectangle.Visibility = Visibility.Visible;
                _DisplayRangeLimitsRectangle.Visibility = Visibility.Visible;
                }
            else
                {
                _SpecificRangeLimitsRectangle.Visibility = Visibility.Collapsed;
                _DisplayRangeLimitsRectangle.Visibility = Visibility.Collapsed;
                }

            // Update vertical cursor lines
            if (ActiveLimits.AutoEnabled)
                {
                // UpdateAutoValues also rewrites the text boxes, which UpdateCursors leaves as set
                // above.
                UpdateAutoValues();
                }
            else
                {
                UpdateCursors();
                }

            // Success
            return true;

            }


        #endregion 

        }
    }

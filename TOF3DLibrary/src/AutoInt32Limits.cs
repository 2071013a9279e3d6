using System;


namespace TOF3DLibrary
{
    /// <summary>
    /// Holds a min/max pair with debounce: widening applies at once, narrowing waits for repeated
    /// calls or a large jump.
    /// </summary>
    public class AutoInt32Limits
    {
        #region Private Members

        private Int32 _MinimumAllowedValue;
        private Int32 _MaximumAllowedValue;
        private Int32 _StepSize;

        /// <summary>
        /// Count of consecutive calls asking to narrow each bound; reset to 0 whenever that bound
        /// is applied.
        /// </summary>
        private Int32 _MinimumDebounceCount;
        private Int32 _MaximumDebounceCount;
        /// <summary>
        /// Pending narrower value; while debouncing it keeps the least narrowing request seen.
        /// </summary>
        private Int32 _MinimumNextValue;
        private Int32 _MaximumNextValue;

        #endregion
        #region Public Members

        // Internal status variables used to operate the Auto Limits feature.
        public bool AutoEnabled;
        /// <summary>
        /// AutoEnabled, ClipEnabled and the specific limits are only stored; SetLimits does not
        /// read them.
        /// </summary>
        public bool ClipEnabled;
        public Int32 Minimum;
        public Int32 Maximum;

        // Internal status variables to maintain the special feature of setting
        // "specific" limits, that are used instead of auto limits.
        public bool SpecificLimitsEnabled;
        public Int32 SpecificLimitMinimum;
        public Int32 SpecificLimitMaximum;

        #endregion
        #region Public Methods

        /// <summary>
        /// Constructor that will set our internal limits to the supplied arguments
        /// and invoke the Initialize() method to set our independent members.
        /// </summary>
        public AutoInt32Limits( Int32 minimumAllowedValue, Int32 maximumAllowedValue, Int32 stepSize)
        {
            // StepSize must be non-zero, or SetLimits throws DivideByZeroException.
            Initialize(minimumAllowedValue, maximumAllowedValue, stepSize);
        }

        /// <summary>
        /// Initializes our independent members; must be called in the 
        /// constructor.
        /// </summary>
        public void Initialize( Int32 minimumAllowedValue, Int32 maximumAllowedValue, Int32 stepSize)
        {
            // Resets the debounce state too, so it can also be used to reconfigure an existing
            // object.
            _MinimumAllowedValue = minimumAllowedValue;
            _MaximumAllowedValue = maximumAllowedValue;
            _StepSize = stepSize;

            _MinimumDebounceCount = 0;
            _MaximumDebounceCount = 0;
            _MinimumNextValue = 0;
            _MaximumNextValue = 0;

            // reset our current limits, and set min and max to the
            // absolute min and absolute max in our range.
            Minimum = _MinimumAllowedValue;
            Maximum = _MaximumAllowedValue;
            SpecificLimitMinimum = _MinimumAllowedValue;
            SpecificLimitMaximum = _MaximumAllowedValue;
        }

        /// <summary>
        /// Method used to clear our internal "specific limits" member values, and
        /// set them to default.  Also disables the SpecificLimits feature.
        /// </summary>
        public void DisableSpecificLimits()
        {
            SpecificLimitMinimum = _MinimumAllowedValue;
            SpecificLimitMaximum = _MaximumAllowedValue;
            // Specific limits fall back to the full allowed range.
            SpecificLimitsEnabled = false;
		}

        /// <summary>
        /// Updates our internal "specific limits" member values with the supplied
        /// minimum and maximum values, and automatically enables the SpecificLimits
        /// feature.
        /// </summary>
        public bool EnableSpecificLimits( Int32 minimum, Int32 maximum)
        {
            // Rejects empty or inverted ranges and values outside the allowed range, leaving state
            // unchanged.
            if (minimum >= maximum) return (false);
            if (minimum < _MinimumAllowedValue) return (false);
            if (maximum > _MaximumAllowedValue) return (false);

            SpecificLimitMinimum = minimum;
            SpecificLimitMaximum = maximum;
            SpecificLimitsEnabled = true;

            return (true);
		}

        /// <summary>
        /// This method will limit the minimum and maximum to not exceed the
        /// allowed minimum and maximum values, it will also make sure that the
        /// distance from min to max is at least as large as minimumAllowedSpan,
        /// and that the minimum and maximum snap to step size intervals.
        /// It will also ignore small adjustments to the min or max based on how big
        /// the step size is, and forceValues will ignore the above logic and just
        /// set the min and max exactly to what was passed in.
        /// </summary>
        /// <param name="minimum">Input - The minimum value that has been passed in by the Nudge Button
        /// to TOFLibrary, that should be snapped correctly and on a delay.</param>
        /// <param name="maximum">Input - The maximum value that has been passed in by the Nudge Button
        /// to TOFLibrary, that should be snapped correctly and on a delay.</param>
        /// <param name="minimumAllowedSpan">Input - The minimum span, or distance between the
        /// minimum and maximum values.</param>
        /// <param name="forceValues">Input - A calculated value provided by the TOFLibrary, 
        /// true if the user has excluded an area, which will bypass the debounce logic and
        /// reset the nudge buttons immediately.</param>
        public bool SetLimits( Int32 minimum, Int32 maximum, Int32 minimumAllowedSpan, bool forceValues)
        {
            bool useNextMinimum = false;
            bool useNextMaximum = false;
            Int32 diff;

            // Verify that the minimum and maximum values are within
            // our limits defined in this object.
            if (minimum >= maximum) return (false);
            // Rejected calls return false before any debounce counter changes.
            if (minimum < _MinimumAllowedValue) return (false);
            if (maximum > _MaximumAllowedValue) return (false);

            // If the Force Values flag is TRUE, we will set the minimum
            // and maximum values to the supplied values, reset our internal
            // debounce counters and values, and return immediately.
            // This is used when the Nudge Buttons are supposed to update their
            // minimum and maximum values without the standard wait-time delay.
            if (forceValues)
            {
                Minimum = minimum;
                Maximum = maximum;
                _MinimumDebounceCount = 0;
                _MaximumDebounceCount = 0;
                _MinimumNextValue = 0;
                _MaximumNextValue = 0;
                return (true);
            } // if (forceValues)


            // If we are not forcing the values, we will process the supplied Minimum
            // and Maximum values to see if we need to immediately update our Minimum and
            // Maximum limits, or if we need to wait according to our debounce count.

            // Code to process Minimum Value (lower limit)
            if (minimum < Minimum)
            {
                _MinimumNextValue = minimum;
                useNextMinimum = true;
            }
            else if (minimum > Minimum)
            {
                // Update our internal low limit debounce next value.
                if (_MinimumDebounceCount <= 0)
                {
                    _MinimumNextValue = minimum;
                }
                else if (minimum < _MinimumNextValue)
                {
                    _MinimumNextValue = minimum;
                } // if (_MinimumDebounceCount <= 0)

                // IF the new minimum height is larger than the current minimum height
                // by at least eight step sizes then we should jump to the new
                // lower height immediately and bypass the debounce wait loop
                if ((minimum - Minimum) / _StepSize >= 8)
                {
                    _MinimumNextValue = minimum;
                    useNextMinimum = true;
                }
                else
                {
                    // Not reset by calls that leave minimum equal to Minimum, so the count spans
                    // such calls.
                    _MinimumDebounceCount++;

                    // Check to see if we have passed all of the debounce values we want
                    if (_MinimumDebounceCount >= 10)
                    {
                        useNextMinimum = true;
                    } // if (_MinimumDebounceCount >= 10)
                } // if ((minimum - Minimum) / _StepSize >= 8)
            } // if (minimum > Minimum)
            if (useNextMinimum)
            {
                Minimum = _MinimumNextValue;
                _MinimumDebounceCount = 0;
                _MinimumNextValue = 0;
            } // if (useNextMinimum)

            // Code to process Maximum Value (upper limit)
            if (maximum > Maximum)
            {
                useNextMaximum = true;
                _MaximumNextValue = maximum;
            }
            else if (maximum < Maximum)
            {
                // Update our internal high limit debounce next value.
                if (_MaximumDebounceCount <= 0)
                {
                    _MaximumNextValue = maximum;
                }
                else if (maximum > _MaximumNextValue)
                {
                    _MaximumNextValue = maximum;
                } // if (_MaximumDebounceCount <= 0)

                // IF the new maximum height is smaller that the current maximum height by
                // at least eight step sizes, then we should jump to the new smaller
                // height immediately and bypass the debounce wait loop
                if ((Maximum - maximum) / _StepSize >= 8)
                {
                    _MaximumNextValue = maximum;
                    useNextMaximum = true;
                }
                else
                {
                    _MaximumDebounceCount++;

                    // Check to see if we have passed all of the debounce values we want
                    if (_MaximumDebounceCount >= 10)
                    {
                        useNextMaximum = true;
                    } // if (_MaximumDebounceCount >= 10)
                } // if ((Maximum - maximum) / _StepSize >= 8)
            } // if (maximum < Maximum)
            if (useNextMaximum)
            {
                Maximum = _MaximumNextValue;
                _MaximumDebounceCount = 0;
                _MaximumNextValue = 0;
            } // if (useNextMaximum)


            // At this point, we have reset the "target" high and low limit values that 
            // should be reflected by our Nudge Buttons.  Now we adjust our internal limit
            // values so they are properly padded and snapped.

            // Limit the interval between Minimum and Maximum (inter-limit span) to the extremes of the sliders to maximize limit range.
            if ((Maximum - Minimum) < minimumAllowedSpan)
            {
                Minimum -= (minimumAllowedSpan / 2);
                Maximum += (minimumAllowedSpan / 2);
            }

            // Normalize the interval limits and prevent the interval from breaching extremes of the 2 sliders.
            diff = Minimum % _StepSize;
            Minimum -= diff;

            diff = Maximum % _StepSize;
            if (diff > 0)
            {
                Maximum += (_StepSize - diff);
            } // if (diff > 0)

            // Clamping is last, so a bound at an allowed edge may be off the step grid.
            if (Minimum < _MinimumAllowedValue)
            {
                Minimum = _MinimumAllowedValue;
            }

            if (Maximum > _MaximumAllowedValue)
            {
                Maximum = _MaximumAllowedValue;
            }

            return (true);
        } // public bool SetLimits( Int32 minimum, Int32 maximum, Int32 minimumAllowedSpan, bool forceValues)

        #endregion
        #region Public Properties

        public Int32 MinimumAllowedValue
        {
            get { return (_MinimumAllowedValue); }
        }

        public Int32 MaximumAllowedValue
        {
            get { return (_MaximumAllowedValue); }
        }

        #endregion
    }
}

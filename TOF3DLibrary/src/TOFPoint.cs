using System;

namespace TOF3DLibrary
{
    /// <summary>
    /// A view of one pixel across shared per-frame arrays. Every setter writes into those arrays at
    /// _Index, so the change is seen by anything else holding the same arrays.
    /// </summary>
    public class TOFPoint
    {
        public TOFPointType Type;

        // to reset flags
        public void ResetFlags()
        {
            // Only the flags and type are reset here; the pixel values in the arrays are left as
            // they are.
            _IsAmplitudeValid = true;
            _IsDistanceValid = true;
            _IsFilteredAmplitudeValid = true;
            _IsFilteredDistanceValid = true;
            Type = TOFPointType.RAW;
            // to clean filtering holder
            _PendingType = TOFPointType.RAW;
            // Clearing the hit count along with the pending type restarts the hysteresis count.
            _PendingHits = 0;
        }

        /// <summary>
        /// To set the DCS values.
        /// </summary>
        /// <param name="dcs0">New value.</param>
        /// <param name="dcs90">New value.</param>
        /// <param name="dcs180">New value.</param>
        /// <param name="dcs270">New value.</param>
        public void SetDCSValues(short dcs0, short dcs90, short dcs180, short dcs270)
        {
            // DCS arrays may be null; missing channels are skipped silently.
            if (_DCS0 != null)
                _DCS0[_Index] = dcs0;
            if (_DCS90 != null)
                _DCS90[_Index] = dcs90;
            if (_DCS180 != null)
                _DCS180[_Index] = dcs180;
            if (_DCS270 != null)
                _DCS270[_Index] = dcs270;
        }

        /// <summary>
        /// To set raw values.
        /// </summary>
        /// <param name="rawAmplitude">Amplitude value.</param>
        /// <param name="rawDistanceMM">Radial distance in millimeters.</param>
        public void SetRawValues(short rawAmplitude, short rawDistanceMM)
        {
            _IsAmplitudeValid = true;
            _IsDistanceValid = true;
            _RawAmplitudes[_Index] = rawAmplitude;
            _RawDistancesMM[_Index] = rawDistanceMM;
        }

        /// <summary>
        /// To set filtered values.
        /// </summary>
        /// <param name="filteredAmplitude">Amplitude value.</param>
        /// <param name="filteredDistanceMM">Radial distance in millimeters.</param>
        public void SetFilteredValues(short filteredAmplitude, short filteredDistanceMM)
        {
            _IsFilteredAmplitudeValid = true;
            _IsFilteredDistanceValid = true;
            _FilteredAmplitudes[_Index] = filteredAmplitude;
            _FilteredDistancesMM[_Index] = filteredDistanceMM;
        }

        /// <summary>
        /// ZERO out point values and type.
        /// </summary>
        public void SetIgnored()
        {
            // Confidence is zeroed too, but DCS values are left untouched.
            Type = TOFPointType.IGNORED;
            _RawXsMM[_Index] = 0;
            _RawYsMM[_Index] = 0;
            _RawZsMM[_Index] = 0;
            _RawDistancesMM[_Index] = 0;
            _RawAmplitudes[_Index] = 0;
            _RawConfidences[_Index] = 0;
            _FilteredXsMM[_Index] = 0;
            _FilteredYsMM[_Index] = 0;
            _FilteredZsMM[_Index] = 0;
            _FilteredDistancesMM[_Index] = 0;
            _FilteredAmplitudes[_Index] = 0;
        }

        /// <summary>
        /// To set this point as a background capture value.
        /// </summary>
        /// <param name="amplitude">Amplitude value.</param>
        /// <param name="distanceMM">Radial distance in millimeters.</param>
        public void SetAsBackground(short amplitude, short distanceMM, bool userFilteredValues)
        {
            Type = TOFPointType.BACKGROUND;
            // Only the chosen set, filtered or raw, keeps the background value; the other set is
            // zeroed. All XYZ values and confidence are always cleared.
            if (userFilteredValues)
            {
                _RawDistancesMM[_Index] = 0;
                _RawAmplitudes[_Index] = 0;
                _FilteredAmplitudes[_Index] = amplitude;
                _FilteredDistancesMM[_Index] = distanceMM;
            }
            else
            {
                _RawAmplitudes[_Index] = amplitude;
                _RawDistancesMM[_Index] = distanceMM;
                _FilteredDistancesMM[_Index] = 0;
                _FilteredAmplitudes[_Index] = 0;
            }
            _RawXsMM[_Index] = 0;
            _RawYsMM[_Index] = 0;
            _RawZsMM[_Index] = 0;
            _FilteredXsMM[_Index] = 0;
            _FilteredYsMM[_Index] = 0;
            _FilteredZsMM[_Index] = 0;
            _RawConfidences[_Index] = 0;
        }

        /// <summary>
        /// To return the value of the desire point for the selected iterator.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <returns>False if iterator is not valid.</returns>
        public bool GetValue(ValueSelectionType valueSelectionType, bool isFiltered, bool detectInvalid, ref short value)
        {
            value = 0;
            switch (valueSelectionType)
            {
                case ValueSelectionType.DCS_0:
                    // DCS values exist only in raw form, so a filtered request always fails.
                    if (isFiltered || _DCS0 == null)
                        return false;
                    // The range is inclusive: -4096 and 4096 are accepted, and anything outside is
                    // reported as unavailable.
                    if (_DCS0[Index] < DCS_VALUE_MINIMUM || _DCS0[Index] > DCS_VALUE_MAXIMUM)
                        return false;
                    value = _DCS0[Index];
                    break;
                case ValueSelectionType.DCS_180:
                    if (isFiltered || _DCS180 == null)
                        return false;
                    if (_DCS180[Index] < DCS_VALUE_MINIMUM || _DCS180[Index] > DCS_VALUE_MAXIMUM)
                        return false;
                    value = _DCS180[Index];
                    break;
                case ValueSelectionType.DCS_90:
                    if (isFiltered || _DCS90 == null)
                        return false;
                    if (_DCS90[Index] < DCS_VALUE_MINIMUM || _DCS90[Index] > DCS_VALUE_MAXIMUM)
                        return false;
                    value = _DCS90[Index];
                    break;
                case ValueSelectionType.DCS_270:
                    if (isFiltered || _DCS270 == null)
                        return false;
                    if (_DCS270[Index] < DCS_VALUE_MINIMUM || _DCS270[Index] > DCS_VALUE_MAXIMUM)
                        return false;
                    value = _DCS270[Index];
                    break;
                case ValueSelectionType.AMPLITUDE:
                    if (isFiltered)
                    {
                        value = _FilteredAmplitudes[Index];
                    }
                    else
                    {
                        value = _RawAmplitudes[Index];
                    }
                    // Zero or negative amplitude, distance or Z counts as invalid. X and Y are
                    // never checked, because they can legitimately be negative.
                    if (detectInvalid && value <= 0)
                        return false;
                    break;
                case ValueSelectionType.DISTANCE_RADIAL:
                    if (isFiltered)
                    {
                        value = _FilteredDistancesMM[Index];
                    }
                    else
                    {
                        value = _RawDistancesMM[Index];
                    }
                    if (detectInvalid && value <= 0)
                        return false;
                    break;
                case ValueSelectionType.POINT_X:
                    if (isFiltered)
                    {
                        value = _FilteredXsMM[Index];
                    }
                    else
                    {
                        value = _RawXsMM[Index];
                    }
                    break;
                case ValueSelectionType.POINT_Y:
                    if (isFiltered)
                    {
                        value = _FilteredYsMM[Index];
                    }
                    else
                    {
                        value = _RawYsMM[Index];
                    }
                    break;
                case ValueSelectionType.POINT_Z:
                    if (isFiltered)
                    {
                        value = _FilteredZsMM[Index];
                    }
                    else
                    {
                        value = _RawZsMM[Index];
                    }
                    if (detectInvalid && value <= 0)
                        return false;
                    break;
                default:
                    return false;
            }

            return true;
        }


        #region AccessorsAndModifiers

        public static readonly int DCS_VALUE_MINIMUM = -4096;
        public static readonly int DCS_VALUE_MAXIMUM = 4096;


        private readonly int _Index;
        private readonly short[] _DCS0;
        private readonly short[] _DCS180;
        private readonly short[] _DCS90;
        private readonly short[] _DCS270;
        private readonly short[] _RawXsMM;
        private readonly short[] _RawYsMM;
        private readonly short[] _RawZsMM;
        private readonly short[] _RawDistancesMM;
        private readonly UInt16[] _RawConfidences;
        private readonly short[] _RawAmplitudes;
        private readonly short[] _FilteredXsMM;
        private readonly short[] _FilteredYsMM;
        private readonly short[] _FilteredZsMM;
        private readonly short[] _FilteredDistancesMM;
        private readonly short[] _FilteredAmplitudes;

        // validity flags
        private bool _IsAmplitudeValid = true;
        private bool _IsDistanceValid = true;
        private bool _IsFilteredAmplitudeValid = true;
        private bool _IsFilteredDistanceValid = true;

        /// <summary>
        /// Ctor
        /// </summary>
        public TOFPoint(int index, short[] dcs0, short[] dcs1, short[] dcs2, short[] dcs3, 
            short[] rawXsMM, short[] rawYsMM, short[] rawZsMM, short[] rawDistancesMM, short[] rawAmplitudes, UInt16[] rawConfidences,
            short[] filteredXsMM, short[] filteredYsMM, short[] filteredZsMM, short[] filteredDistancesMM, short[] filteredAmplitudes)
        {
            _Index = index;
            // The second and third arrays map to 180 and 90 degrees, not 90 and 180, so callers
            // must pass them in that order.
            _DCS0 = dcs0;
            _DCS180 = dcs1;
            _DCS90 = dcs2;
            _DCS270 = dcs3;
            _RawXsMM = rawXsMM;
            _RawYsMM = rawYsMM;
            _RawZsMM = rawZsMM;
            _RawDistancesMM = rawDistancesMM;
            _RawAmplitudes = rawAmplitudes;
            _RawConfidences = rawConfidences;
            _FilteredXsMM = filteredXsMM;
            _FilteredYsMM = filteredYsMM;
            _FilteredZsMM = filteredZsMM;
            _FilteredDistancesMM = filteredDistancesMM;
            _FilteredAmplitudes = filteredAmplitudes;
        }

        public bool IsAmplitudeValid
        {
            get { return _IsAmplitudeValid; }
            set { _IsAmplitudeValid = value; }
        }
        public bool IsDistanceValid
        {
            get { return _IsDistanceValid; }
            set { _IsDistanceValid = value; }
        }
        public bool IsFilteredAmplitudeValid
        {
            get { return _IsFilteredAmplitudeValid; }
            set { _IsFilteredAmplitudeValid = value; }
        }
        public bool IsFilteredDistanceValid
        {
            get { return _IsFilteredDistanceValid; }
            set { _IsFilteredDistanceValid = value; }
        }

        /// <summary>
        /// To return if this point is valid by its raw capture values.
        /// </summary>
        public bool IsValidPoint
        {
            get
            {
                // Validity here depends only on raw amplitude greater than zero; it does not
                // depend on the IsAmplitudeValid flag.
                if (Amplitude > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Verify if this point is valid by its filtered values.
        /// </summary>
        public bool IsValidFilteredPoint
        {
            get
            {
                if (FilteredAmplitude > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Verify if point is a detection of motion or shadow.
        /// </summary>
        public bool IsActualTypeDetection
        {
            get
            {
                if (Type == TOFPointType.MOTION || Type == TOFPointType.SHADOW || Type == TOFPointType.SHIFT)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Verify if point is pending to be detection of motion or shadow.
        /// </summary>
        public bool IsPendingTypeDetection
        {
            get
            {
                if (_PendingType == TOFPointType.MOTION || _PendingType == TOFPointType.SHADOW || _PendingType == TOFPointType.SHIFT)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Verify if point is positioned in XYZ zero.
        /// </summary>
        public bool IsZeroPoint
        {
            get
            {
                if (X == 0 && Y == 0 && Z == 0)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Verify if is positioned in the zero
        /// </summary>
        public bool IsFilteredZeroPoint
        {
            get
            {
                if (FilteredX == 0 && FilteredY == 0 && FilteredZ == 0)
                    return true;
                return false;
            }
        }

        // to hold pending types
        private TOFPointType _PendingType = TOFPointType.RAW;
        /// <summary>
        /// Setting a different type resets the count to 0. Setting a detection type then adds one
        /// hit, so repeated sets of the same detection count up: MOTION three times in a row gives
        /// 3. A non-detection type leaves the count at 0.
        /// </summary>
        public TOFPointType PendingType
        {
            get { return _PendingType; }
            set
            {
                if (_PendingType != value)
                {
                    _PendingHits = 0;
                }
                _PendingType = value;
                if (IsPendingTypeDetection)
                    _PendingHits++;
            }
        }
        // to act as a hysteresis filter
        private int _PendingHits = 0;


        #endregion
        #region VariableAccessUsingIndex

        /// <summary>
        /// The index
        /// </summary>
        public int Index
        {
            get { return _Index; }
        }
        /// <summary>
        /// The raw DCS0
        /// </summary>
        public short DCS0
        {
            get
            {
                if (_DCS0 != null)
                    return _DCS0[_Index];
                return 0;
            }
        }
        /// <summary>
        /// The raw DCS90
        /// </summary>
        public short DCS90
        {
            get
            {
                if (_DCS90 != null)
                    return _DCS90[_Index];
                return 0;
            }
        }
        /// <summary>
        /// The raw DCS180
        /// </summary>
        public short DCS180
        {
            get
            {
                if (_DCS180 != null)
                    return _DCS180[_Index];
                return 0;
            }
        }
        /// <summary>
        /// The raw DCS270
        /// </summary>
        public short DCS270
        {
            get
            {
                if (_DCS270 != null)
                    return _DCS270[_Index];
                return 0;
            }
        }
        /// <summary>
        /// The raw X value in millimeters.
        /// </summary>
        public short X
        {
            get { return _RawXsMM[_Index]; }
        }
        /// <summary>
        /// The raw Y value in millimeters.
        /// </summary>
        public short Y
        {
            get { return _RawYsMM[_Index];}
        }
        /// <summary>
        /// The raw Z value in millimeters.
        /// </summary>
        public short Z
        {
            get { return _RawZsMM[_Index]; }
        }
        /// <summary>
        /// The raw radial distance to the camera in millimeters.
        /// </summary>
        public short Distance
        {
            get { return _RawDistancesMM[_Index]; }
        }
        /// <summary>
        /// The raw point amplitude.
        /// </summary>
        public short Amplitude
        {
            get { return _RawAmplitudes[_Index]; }
        }
        /// <summary>
        /// The raw point confidence based on the sensor saturation.
        /// </summary>
        public UInt16 Confidence
        {
            get { return _RawConfidences[_Index]; }
        }
        /// <summary>
        /// The microcode filtered X value in millimeters.
        /// </summary>
        public short FilteredX
        {
            get { return _FilteredXsMM[_Index]; }
        }
        /// <summary>
        /// The microcode filtered Y value in millimeters.
        /// </summary>
        public short FilteredY
        {
            get { return _FilteredYsMM[_Index]; }
        }
        /// <summary>
        /// The microcode filtered Z value in millimeters.
        /// </summary>
        public short FilteredZ
        {
            get { return _FilteredZsMM[_Index]; }
        }
        /// <summary>
        /// The microcode filtered radial distance to the camera in millimeters.
        /// </summary>
        public short FilteredDistance
        {
            get { return _FilteredDistancesMM[_Index]; }
        }
        /// <summary>
        /// The microcode filtered amplitude.
        /// </summary>
        public short FilteredAmplitude
        {
            get { return _FilteredAmplitudes[_Index]; }
        }

        /// <summary>
        /// The number of pending hits accumulated.
        /// </summary>
        public int PendingHits
        {
            get { return _PendingHits; }
        }

        /// <summary>
        /// Verify the DCS with the smallest value.
        /// </summary>
        public short MinimumDCSValue
        {
            get
            {
                // A missing DCS channel reads as 0 and takes part in the comparison, so with any
                // missing channel the minimum is never above 0 and the maximum is never below 0.
                short minimum = 0;
                minimum = DCS0;
                if (DCS90 < minimum)
                    minimum = DCS90;
                if (DCS180 < minimum)
                    minimum = DCS180;
                if (DCS270 < minimum)
                    minimum = DCS270;
                return minimum;
            }
        }
        /// <summary>
        /// Verify the DCS with the highest value.
        /// </summary>
        public short MaximumDCSValue
        {
            get
            {
                short maximum = 0;
                maximum = DCS0;
                if (DCS90 > maximum)
                    maximum = DCS90;
                if (DCS180 > maximum)
                    maximum = DCS180;
                if (DCS270 > maximum)
                    maximum = DCS270;
                return maximum;
            }
        }

        #endregion

      
    }
}

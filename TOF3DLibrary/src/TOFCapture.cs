using System;
using System.Collections.Generic;
using System.Linq;

namespace TOF3DLibrary
{
    /// <summary>
    /// One frame from the camera. It holds the flat per-pixel buffers, the TOFPoint views onto
    /// them, the set of data packages present, statistics and the detection results. InstanceID
    /// comes from a process-wide counter.
    /// </summary>
    public class TOFCapture
    {
        public const byte DATA_SET_NOT_USED = 0x00;
        public const byte DATA_SET_RAW_RADIAL_DISTANCES = 0x01;
        public const byte DATA_SET_RAW_AMPLITUDES = 0x02;
        public const byte DATA_SET_RAW_Xs = 0x0a;
        public const byte DATA_SET_RAW_Ys = 0x0b;
        public const byte DATA_SET_RAW_Zs = 0x0c;
        public const byte DATA_SET_DCS_0 = 0x32;
        public const byte DATA_SET_DCS_90 = 0x33;
        public const byte DATA_SET_DCS_180 = 0x34;
        public const byte DATA_SET_DCS_270 = 0x35;
        public const byte DATA_SET_CORRECTED_RADIAL_DISTANCES = 0x65;
        public const byte DATA_SET_CORRECTED_AMPLITUDES = 0x66;
        public const byte DATA_SET_CORRECTED_Xs = 0x6E;
        public const byte DATA_SET_CORRECTED_Ys = 0x6F;
        public const byte DATA_SET_CORRECTED_Zs = 0x70;
        public readonly int InstanceID;
        /// <summary>
        /// Sentinel for a pixel whose DCS value was saturated in at least one averaged frame.
        /// </summary>
        public static readonly short SATURATED_DCS_VALUE = -30000;
        private static int _TotalInstances = 0;

        // Raw copies of the upstream data packages.
        protected TOFPoint[][] _Points;
        /// <summary>
        /// Up to 32 data-set IDs can be present. 0 marks a free slot, so ID 0 (DATA_SET_NOT_USED)
        /// can never be recorded.
        /// </summary>
        protected byte[] _DataPackageIndexes = new byte[32];
        private TOFParameters _SensorParameters = new TOFParameters();
        protected short[] _DCS0;
        protected short[] _DCS90;
        protected short[] _DCS180;
        protected short[] _DCS270;
        protected short[] _RawXsMM;
        protected short[] _RawYsMM;
        protected short[] _RawZsMM;
        protected short[] _RawDistancesMM;
        protected short[] _RawAmplitudes;
        protected ushort[] _RawConfidences;
        protected short[] _FilteredDistancesMM;
        protected short[] _FilteredAmplitudes;
        protected short[] _FilteredXsMM;
        protected short[] _FilteredYsMM;
        protected short[] _FilteredZsMM;
        protected int _FrameNumber;

        // Raw statistics.
        private int _TotalInvalidPoints = 0;
        private int _TotalValidAmplitudes = 0;
        private int _MinimumAmplitude = 0;
        private int _MaximumAmplitude = 0;
        private int _TotalValidDistances = 0;
        private int _MinimumDistanceMM = 0;
        private int _MaximumDistanceMM = 0;
        private int _MinimumXMM = 0;
        private int _MaximumXMM = 0;
        private int _MinimumYMM = 0;
        private int _MaximumYMM = 0;
        private int _MinimumZMM = 0;
        private int _MaximumZMM = 0;
        private int _TotalValidZs = 0;

        // Filtered statistics.
        private int _TotalFilteredInvalidPoints = 0;
        private int _TotalFilteredValidAmplitudes = 0;
        private int _MinimumFilteredAmplitude = 0;
        private int _MaximumFilteredAmplitude = 0;
        private int _TotalFilteredValidDistances = 0;
        private int _MinimumFilteredDistanceMM = 0;
        private int _MaximumFilteredDistanceMM = 0;
        private int _MinimumFilteredXMM = 0;
        private int _MaximumFilteredXMM = 0;
        private int _MinimumFilteredYMM = 0;
        private int _MaximumFilteredYMM = 0;
        private int _MinimumFilteredZMM = 0;
        private int _MaximumFilteredZMM = 0;
        private int _TotalFilteredValidZs = 0;

        // DCS statistics.  Usually used when creating other types of captures, such as standard deviation maps.
        private int _MinimumDCSValue = 0;
        private int _MaximumDCSValue = 0;

        // Optional descriptive text.
        private string _CaptureDescription = "";

        // Communication integrity check values.
        private uint _CRCExpectedHeader = 0;
        private uint _CRCExpectedHeaderAndData = 0;
        private uint _CRCDetectedHeader = 0;
        private uint _CRCDetectedHeaderAndData = 0;

        // Data analysis results.
        private bool _ForegroundData = false;
        public List<TOFBlob> _DetectionBlobs = new List<TOFBlob>();
        public TOFBlob _NearestBlob = null;
        public TOFBlob _LargestBlob = null;

        // TOF surface codes
        public const byte SURFACE_MAP_CODE_UNINITIALIZED = 0;
        public const byte SURFACE_MAP_CODE_GOOD = 1;
        public const byte SURFACE_MAP_CODE_BAD_INVALID = 20;
        public const byte SURFACE_MAP_CODE_DISTANCE_NEAR = 21;
        public const byte SURFACE_MAP_CODE_DISTANCE_FAR = 22;
        public const byte SURFACE_MAP_CODE_BAD_SLOPE = 23;
        public const byte SURFACE_MAP_CODE_BAD_STEP = 24;
        public const byte SURFACE_MAP_CODE_BAD_ILLEGAL = 0xFF;

        // Constructor
        public TOFCapture()
        {
            InstanceID = _TotalInstances;
            _TotalInstances++;
        }

        // Method to perform DCS range check.
        private bool AreDCSValuesValid(int minimumValue, int maximumValue, short value0, short value1, short value2, short value3)
        {
            // Verify all four DCS values are within range.
            if (value0 < TOFPoint.DCS_VALUE_MINIMUM || value0 > TOFPoint.DCS_VALUE_MAXIMUM)
            {
                return false;
            }
            if (value1 < TOFPoint.DCS_VALUE_MINIMUM || value1 > TOFPoint.DCS_VALUE_MAXIMUM)
            {
                return false;
            }
            if (value2 < TOFPoint.DCS_VALUE_MINIMUM || value2 > TOFPoint.DCS_VALUE_MAXIMUM)
            {
                return false;
            }
            if (value3 < TOFPoint.DCS_VALUE_MINIMUM || value3 > TOFPoint.DCS_VALUE_MAXIMUM)
            {
                return false;
            }

            // All of the DCS values were within range.
            return true;
        }

        /// <summary>
        /// Returns true if the ID is already present or a free slot took it, and false when all 32
        /// slots are in use.
        /// </summary>
        public bool SetDataPackageIncluded(byte dataPackageID)
        {
            int packagesCount = _DataPackageIndexes.Length;

            for (int index = 0; index < packagesCount; index++)
            {
                // If this package ID is already in the list, that counts as success.
                if (_DataPackageIndexes[index] == dataPackageID)
                {
                    return true;
                }

                // Else if this entry is not used, set it to the specified package ID. [Note: 0 is considered "not used"]
                if (_DataPackageIndexes[index] == 0x00)
                {
                    _DataPackageIndexes[index] = dataPackageID;
                    return true;
                }
            }

            // There wasn't room in the list to add this item.
            return false;
        }

        /// <summary>
        /// Frees the slot, leaving a gap that SetDataPackageIncluded fills next.
        /// </summary>
        public bool ClearDataPackage(byte dataPackageID)
        {
            int packagesCount = _DataPackageIndexes.Length;

            for (int index = 0; index < packagesCount; index++)
            {
                // If this package ID is in the list, mark its entry as not used.
                if (_DataPackageIndexes[index] == dataPackageID)
                {
                    _DataPackageIndexes[index] = TOFCapture.DATA_SET_NOT_USED;
                    return true;
                }
            }

            // The package ID was not in the list.
            return false;
        }

        /// <summary>
        /// Prepares the capture for a frame. Buffers are reused only when the new parameters have
        /// the same width, height and DCS setting as the old ones and the arrays already exist.
        /// Otherwise every buffer and point is created again.
        /// </summary>
        public void Initialize(TOFParameters sensorParameters, int frameNumber)
        {
            bool freeAndRealloc = false;

            // Check for a resolution match.  Not really necessary, but saves time in some cases.
            int uVerticalAngleIndex = 0;
            // The comparison must run before _SensorParameters.Copy below, because it checks the
            // old settings against the new ones.
            if (_SensorParameters.ImageWidth == sensorParameters.ImageWidth &&
                _SensorParameters.ImageHeight == sensorParameters.ImageHeight &&
                _SensorParameters.HasDCSFrames == sensorParameters.HasDCSFrames)
            {
                // Check if the arrays are already allocated and sized correctly.
                if (_RawXsMM != null && _RawXsMM.Length == _SensorParameters.ImageWidth * _SensorParameters.ImageHeight)
                {
                    // Despite its name, true here means "keep the existing arrays". Only the point
                    // flags are reset on that path.
                    freeAndRealloc = true;
                }

                if (sensorParameters.HasDCSFrames == true)
                {
                    // When DCS frames are now expected but the DCS arrays were never created, a
                    // full reallocation is forced. Otherwise the points would keep null DCS
                    // references.
                    if (_DCS0 == null)
                    {
                        freeAndRealloc = false;
                    }
                }
            }

            // Update the parameters.
            _SensorParameters.Copy(sensorParameters);
            _FrameNumber = frameNumber;
            _CaptureDescription = "";

            // Reset the integrity check values.
            _CRCExpectedHeader = 0;
            _CRCExpectedHeaderAndData = 0;
            _CRCDetectedHeader = 0;
            _CRCDetectedHeaderAndData = 0;

            // Check if the arrays were allocated.  If so, set the used entries to zero for the next packet. If not, allocate the arrays.
            if (freeAndRealloc == true)
            {
                // On the reuse path only the flags are reset. Sample values from the previous
                // frame stay in the buffers until new data overwrites them or ResetAll runs.
                for (int imageRow = 0; imageRow < ImageHeight; imageRow++)
                {
                    for (int imageColumn = 0; imageColumn < ImageWidth; imageColumn++)
                    {
                        // Reset the flags. Subsequent functions will set flags for specific regions.
                        _Points[imageRow][imageColumn].ResetFlags();
                    }
                }
            }
            else
            {
                if (_SensorParameters.HasDCSFrames)
                {
                    _DCS0 = new short[ImageWidth * ImageHeight];
                    _DCS90 = new short[ImageWidth * ImageHeight];
                    _DCS180 = new short[ImageWidth * ImageHeight];
                    _DCS270 = new short[ImageWidth * ImageHeight];
                }
                _RawXsMM = new short[ImageWidth * ImageHeight];
                _RawYsMM = new short[ImageWidth * ImageHeight];
                _RawZsMM = new short[ImageWidth * ImageHeight];
                _RawDistancesMM = new short[ImageWidth * ImageHeight];
                _RawAmplitudes = new short[ImageWidth * ImageHeight];
                _RawConfidences = new ushort[ImageWidth * ImageHeight];
                _FilteredDistancesMM = new short[ImageWidth * ImageHeight];
                _FilteredAmplitudes = new short[ImageWidth * ImageHeight];
                _FilteredXsMM = new short[ImageWidth * ImageHeight];
                _FilteredYsMM = new short[ImageWidth * ImageHeight];
                _FilteredZsMM = new short[ImageWidth * ImageHeight];
                // Each TOFPoint is given the shared flat buffers and its linear index (row * width
                // + column). Points therefore read and write these arrays rather than holding
                // copies, and the arrays must not be replaced without rebuilding _Points.
                _Points = new TOFPoint[ImageHeight][];

                uVerticalAngleIndex = 0;

                // Create points.
                for (int imageRow = 0; imageRow < ImageHeight; imageRow++)
                {
                    _Points[imageRow] = new TOFPoint[ImageWidth];
                    for (int imageColumn = 0; imageColumn < ImageWidth; imageColumn++)
                    {
                        // The DCS arrays are passed in the order 0, 180, 90, 270, which is the
                        // order the TOFPoint constructor takes them.
                        _Points[imageRow][imageColumn] = new TOFPoint(uVerticalAngleIndex, _DCS0, _DCS180, _DCS90, _DCS270, _RawXsMM, _RawYsMM, _RawZsMM, _RawDistancesMM, _RawAmplitudes, _RawConfidences, _FilteredXsMM, _FilteredYsMM, _FilteredZsMM, _FilteredDistancesMM, _FilteredAmplitudes);
                        uVerticalAngleIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes the statistics, the package list and the buffers, but keeps the arrays and the
        /// points. Initialize must have allocated the buffers first, because the non-DCS arrays are
        /// not null-checked.
        /// </summary>
        public void ResetAll()
        {
            // Reset the frame number.
            _FrameNumber = 0;

            // Reset the raw statistics.
            _TotalInvalidPoints = 0;
            _TotalValidAmplitudes = 0;
            _MinimumAmplitude = 0;
            _MaximumAmplitude = 0;
            _TotalValidDistances = 0;
            _MinimumDistanceMM = 0;
            _MaximumDistanceMM = 0;
            _TotalValidZs = 0;
            _MinimumZMM = 0;
            _MaximumZMM = 0;

            // Reset the corrected statistics.
            _TotalFilteredInvalidPoints = 0;
            _TotalFilteredValidAmplitudes = 0;
            _MinimumFilteredAmplitude = 0;
            _MaximumFilteredAmplitude = 0;
            _TotalFilteredValidDistances = 0;
            _MinimumFilteredDistanceMM = 0;
            _MaximumFilteredDistanceMM = 0;
            _TotalFilteredValidZs = 0;
            _MinimumFilteredZMM = 0;
            _MaximumFilteredZMM = 0;

            // Reset the DCS statistics.
            _MinimumDCSValue = 0;
            _MaximumDCSValue = 0;

            // Reset the data set inclusion flags.
            for (int index = 0; index < _DataPackageIndexes.Length; index++)
            {
                _DataPackageIndexes[index] = 0;
            }

            // Clear all data arrays.
            if (_DCS0 != null)
            {
                Array.Clear(_DCS0, 0, _DCS0.Length);
            }
            if (_DCS90 != null)
            {
                Array.Clear(_DCS90, 0, _DCS90.Length);
            }
            if (_DCS180 != null)
            {
                Array.Clear(_DCS180, 0, _DCS180.Length);
            }
            if (_DCS270 != null)
            {
                Array.Clear(_DCS270, 0, _DCS270.Length);
            }
            Array.Clear(_RawAmplitudes, 0, _RawAmplitudes.Length);
            Array.Clear(_RawDistancesMM, 0, _RawDistancesMM.Length);
            Array.Clear(_RawXsMM, 0, _RawXsMM.Length);
            Array.Clear(_RawYsMM, 0, _RawYsMM.Length);
            Array.Clear(_RawZsMM, 0, _RawZsMM.Length);

            Array.Clear(_FilteredAmplitudes, 0, _FilteredAmplitudes.Length);
            Array.Clear(_FilteredDistancesMM, 0, _FilteredDistancesMM.Length);
            Array.Clear(_FilteredXsMM, 0, _FilteredXsMM.Length);
            Array.Clear(_FilteredYsMM, 0, _FilteredYsMM.Length);
            Array.Clear(_FilteredZsMM, 0, _FilteredZsMM.Length);

            // Reset the integrity check values.
            _CRCExpectedHeader = 0;
            _CRCExpectedHeaderAndData = 0;
            _CRCDetectedHeader = 0;
            _CRCDetectedHeaderAndData = 0;
        }

        public uint CRCExpectedHeader
        {
            get
            {
                return _CRCExpectedHeader;
            }
            set
            {
                _CRCExpectedHeader = value;
            }
        }

        public uint CRCDetectedHeader
        {
            get
            {
                return _CRCDetectedHeader;
            }
            set
            {
                _CRCDetectedHeader = value;
            }
        }

        /// <summary>
        /// A CRC of 0 is taken to mean "not supplied", so a real CRC of 0 would not be checked.
        /// </summary>
        public bool IsCRCExpectedHeaderAssigned
        {
            get
            {
                return (_CRCExpectedHeader != 0);
            }
        }

        public bool IsCRCExpectedHeaderMismatched
        {
            get
            {
                return (IsCRCExpectedHeaderAssigned == true && _CRCExpectedHeader != _CRCDetectedHeader);
            }
        }

        public uint CRCExpectedHeaderAndData
        {
            get
            {
                return _CRCExpectedHeaderAndData;
            }
            set
            {
                _CRCExpectedHeaderAndData = value;
            }
        }

        public uint CRCDetectedHeaderAndData
        {
            get
            {
                return _CRCDetectedHeaderAndData;
            }
            set
            {
                _CRCDetectedHeaderAndData = value;
            }
        }

        public bool IsCRCExpectedHeaderAndDataAssigned
        {
            get
            {
                return (_CRCExpectedHeaderAndData != 0);
            }
        }

        public bool IsCRCExpectedHeaderAndDataMismatched
        {
            get
            {
                return (IsCRCExpectedHeaderAndDataAssigned == true && _CRCExpectedHeaderAndData != _CRCDetectedHeaderAndData);
            }
        }

        /// <summary>
        /// Table-driven version of the conversion. The lookup gets the differences (DCS0 - DCS180,
        /// DCS270 - DCS90). A failed lookup, like an out-of-range DCS sample, writes zero amplitude
        /// and distance.
        /// </summary>
        public void ComputeDCSToAmplitudeAndDistance(TOFAmpDistLUT tofDepthLUT)
        {
            short newDistanceMM = 0;
            short newAmplitude = 0;

            short value0 = 0;
            short value1 = 0;
            short value2 = 0;
            short value3 = 0;

            if (_DCS0 == null || _DCS180 == null || _DCS90 == null || _DCS270 == null)
            {
                return;
            }

            for (int index = 0; index < _DCS0.Length; index++)
            {
                value0 = _DCS0[index];
                value1 = _DCS90[index];
                value2 = _DCS180[index];
                value3 = _DCS270[index];

                // Check for invalid pixel
                if (AreDCSValuesValid(TOFPoint.DCS_VALUE_MINIMUM, TOFPoint.DCS_VALUE_MAXIMUM, value0, value2, value1, value3) == true)
                {
                    // Convert.ToInt16 throws when the difference leaves the Int16 range. Valid DCS
                    // samples are expected to keep both differences inside it.
                    short valueX = System.Convert.ToInt16(value0 - value2);
                    short valueY = System.Convert.ToInt16(value3 - value1);

                    if (tofDepthLUT.LookupAmplitudeAndDistance(valueX, valueY, ref newAmplitude, ref newDistanceMM) == true)
                    {
                        _RawDistancesMM[index] = newDistanceMM;
                        _RawAmplitudes[index] = newAmplitude;
                    }
                    else
                    {
                        _RawAmplitudes[index] = 0;
                        _RawDistancesMM[index] = 0;
                    }
                }
                else
                {
                    _RawAmplitudes[index] = 0;
                    _RawDistancesMM[index] = 0;
                }
            }

            // Both data sets are marked as present even when every pixel came out as zero.
            SetDataPackageIncluded(DATA_SET_RAW_AMPLITUDES);
            SetDataPackageIncluded(DATA_SET_RAW_RADIAL_DISTANCES);
        }

        /// <summary>
        /// Computes amplitude and radial distance per pixel straight from the four DCS samples,
        /// without a lookup table. Pixels with any DCS value out of range, and pixels without DCS
        /// arrays, end up with amplitude and distance zero.
        /// </summary>
        public void ComputeDCSToAmplitudeAndDistance()
        {
            Int16 A = 0;
            Int16 B = 0;
            Int16 C = 0;
            Int16 D = 0;

            double x = 0.00;
            double y = 0.00;
            double newAmplitudeDouble = 0.00;

            double distanceDouble = 0.00;
            // Half the speed of light gives the round-trip range. At 12 MHz the unambiguous range
            // is 149896229 / 12000000 ≈ 12.49 m, and radianScale ≈ 1.988 m per radian.
            const double halfLightSpeedMpS = 149896229.00;
            double unambiguousRangeM = halfLightSpeedMpS / Convert.ToDouble(_SensorParameters.ModulationFrequencyHz);

            double radianScale = unambiguousRangeM / (Math.PI * 2.00);

            if (_DCS0 == null || _DCS180 == null || _DCS90 == null || _DCS270 == null)
            {
                return;
            }

            for (int index = 0; index < _DCS0.Length; index++)
            {
                A = _DCS0[index];
                B = _DCS90[index];
                C = _DCS180[index];
                D = _DCS270[index];

                // Check for invalid pixel
                if (AreDCSValuesValid(TOFPoint.DCS_VALUE_MINIMUM, TOFPoint.DCS_VALUE_MAXIMUM, A, C, B, D) == true)
                {
                    x = Convert.ToDouble(A - C);
                    y = Convert.ToDouble(D - B);

                    // Amplitude is the length of the (A-C, D-B) vector. For example, A-C = 300 and
                    // D-B = 400 give an amplitude of 500.
                    newAmplitudeDouble = Math.Sqrt(Math.Pow(x, 2.00) + Math.Pow(y, 2.00));

                    _RawAmplitudes[index] = Convert.ToInt16(newAmplitudeDouble);

                    // Atan2 returns a value from -π to π. Adding π maps the phase to 0..2π, so the
                    // distance runs from 0 to the unambiguous range and the loop below does not
                    // add to it.
                    distanceDouble = (Math.Atan2(y, x) + Math.PI) * radianScale;

                    while (distanceDouble < 0.00)
                    {
                        distanceDouble += unambiguousRangeM;
                    }

                    // Convert to millimeters.
                    distanceDouble *= 1000.00;

                    // Convert.ToInt16 throws OverflowException above 32767 mm. At 12 MHz the
                    // maximum is about 12491 mm, but modulation frequencies below about 4.6 MHz
                    // give ranges past that limit.
                    _RawDistancesMM[index] = Convert.ToInt16(distanceDouble);
                }
                else
                {
                    _RawAmplitudes[index] = 0;
                    _RawDistancesMM[index] = 0;
                }
            }

            SetDataPackageIncluded(DATA_SET_RAW_AMPLITUDES);
            SetDataPackageIncluded(DATA_SET_RAW_RADIAL_DISTANCES);
        }

        /// <summary>
        /// Multiplies each amplitude by its correction factor. Nothing happens when the vignette is
        /// uninitialized or a different size. A result above 32767 throws OverflowException.
        /// </summary>
        public void RemoveRawAmplitudeVignette(TOFVignette amplitudeVignette)
        {
            if (amplitudeVignette.IsInitialized == false)
            {
                return;
            }

            if (amplitudeVignette.ImageWidth != _SensorParameters.ImageWidth)
            {
                return;
            }

            if (amplitudeVignette.ImageHeight != _SensorParameters.ImageHeight)
            {
                return;
            }

            for (int index = 0; index < (_SensorParameters.ImageWidth * _SensorParameters.ImageHeight); index++)
            {
                _RawAmplitudes[index] = Convert.ToInt16(_RawAmplitudes[index] * amplitudeVignette.CorrectionMap[index]);
            }
        }

        public void RemoveFilteredAmplitudeVignette(TOFVignette amplitudeVignette)
        {
            if (amplitudeVignette.IsInitialized == false)
            {
                return;
            }

            if (amplitudeVignette.ImageWidth != _SensorParameters.ImageWidth)
            {
                return;
            }

            if (amplitudeVignette.ImageHeight != _SensorParameters.ImageHeight)
            {
                return;
            }

            for (int index = 0; index < (_SensorParameters.ImageWidth * _SensorParameters.ImageHeight); index++)
            {
                _FilteredAmplitudes[index] = Convert.ToInt16(_FilteredAmplitudes[index] * amplitudeVignette.CorrectionMap[index]);
            }
        }

        // Routine to compute basic array statistics (mostly for finding the value range for display purpose)
        //   entry: array -- specifies the Int16-based data
        //          arrayLength -- specifies the number of entries in array
        //          validLowValue -- specifies the minimum range for "valid" entries
        //          validHighValue -- specifies the maximum range for "valid" entries
        //          includeZero -- set to true if zero can be considered a "valid" value for statistics
        //          minimumValue -- initialized to zero (or invalid if nothing valid detected)
        //          maximumValue -- initialized to zero (or invalid if nothing valid detected)
        //   return: number of "valid" values found
        private int ComputeInt16ArrayStats(Int16[] array, int arrayLength, int validLowValue, int validHighValue,
            bool includeZero, ref int minimumValue, ref int maximumValue)
        {
            int validValues = 0;
            int value = 0;

            for (int index = 0; index < arrayLength; index++)
            {
                value = array[index];

                // Check for valid range.
                if (value >= validLowValue && value <= validHighValue)
                {
                    // Check for zero being valid.
                    if (includeZero == true || value != 0)
                    {
                        // Check for first value.
                        if (validValues <= 0)
                        {
                            minimumValue = value;
                            maximumValue = value;
                        }
                        // Else update the min, max accordingly.
                        else
                        {
                            if (value < minimumValue)
                            {
                                minimumValue = value;
                            }

                            if (value > maximumValue)
                            {
                                maximumValue = value;
                            }
                        }
                    }

                    // The count increases for every in-range value, even a zero that was left out
                    // of the min and max. All callers that pass includeZero = false also use a
                    // lower bound of 1, so no zero reaches this point in their case.
                    validValues++;
                }
            }

            return validValues;
        }

        public void SetDCSStatistisc(Int16 minimumDCSValue, Int16 maximiumDCSValue)
        {
            _MinimumDCSValue = minimumDCSValue;
            _MaximumDCSValue = maximiumDCSValue;
        }

        // Helper to merge one array's DCS range into the overall DCS range.
        private void MergeDCSRange(int arrayMinimum, int arrayMaximum, ref bool hasDCSRange)
        {
            if (hasDCSRange == false || arrayMinimum < _MinimumDCSValue)
            {
                _MinimumDCSValue = arrayMinimum;
            }

            if (hasDCSRange == false || arrayMaximum > _MaximumDCSValue)
            {
                _MaximumDCSValue = arrayMaximum;
            }

            hasDCSRange = true;
        }

        // Routine to compute the min, max of the DCS arrays.
        public void ComputeDCSStatistics()
        {
            _MinimumDCSValue = 0;
            _MaximumDCSValue = 0;
            int arrayMinimum = 0;
            int arrayMaximum = 0;
            bool hasDCSRange = false;

            int uTotalPixels = Convert.ToInt32(ImageWidth * ImageHeight);

            if (HasDataPackage(DATA_SET_DCS_0) == true && _DCS0 != null)
            {
                if (ComputeInt16ArrayStats(_DCS0, uTotalPixels, -10000, 10000, true, ref arrayMinimum, ref arrayMaximum) > 0)
                {
                    MergeDCSRange(arrayMinimum, arrayMaximum, ref hasDCSRange);
                }
            }

            if (HasDataPackage(DATA_SET_DCS_90) == true && _DCS90 != null)
            {
                if (ComputeInt16ArrayStats(_DCS90, uTotalPixels, -10000, 10000, true, ref arrayMinimum, ref arrayMaximum) > 0)
                {
                    MergeDCSRange(arrayMinimum, arrayMaximum, ref hasDCSRange);
                }
            }

            if (HasDataPackage(DATA_SET_DCS_180) == true && _DCS180 != null)
            {
                if (ComputeInt16ArrayStats(_DCS180, uTotalPixels, -10000, 10000, true, ref arrayMinimum, ref arrayMaximum) > 0)
                {
                    MergeDCSRange(arrayMinimum, arrayMaximum, ref hasDCSRange);
                }
            }

            if (HasDataPackage(DATA_SET_DCS_270) == true && _DCS270 != null)
            {
                if (ComputeInt16ArrayStats(_DCS270, uTotalPixels, -10000, 10000, true, ref arrayMinimum, ref arrayMaximum) > 0)
                {
                    MergeDCSRange(arrayMinimum, arrayMaximum, ref hasDCSRange);
                }
            }
        }

        // Routine to compute the number of invalid points (based on the raw data).
        public int ComputeTotalInvalidPoints(bool useFiltered)
        {
            int totalValidPoints = 0;
            int minimumValue = 0;
            int maximumValue = 0;

            int totalPixels = Convert.ToInt32(ImageWidth * ImageHeight);

            totalValidPoints = totalPixels;

            if (useFiltered == true)
            {
                if (HasDataPackage(DATA_SET_CORRECTED_AMPLITUDES) == true)
                {
                    totalValidPoints = ComputeInt16ArrayStats(_FilteredAmplitudes, totalPixels, 1, 10000, false,
                        ref minimumValue, ref maximumValue);
                }
                else if (HasDataPackage(DATA_SET_CORRECTED_RADIAL_DISTANCES) == true)
                {
                    totalValidPoints = ComputeInt16ArrayStats(_FilteredDistancesMM, totalPixels, 1, 10000, false,
                        ref minimumValue, ref maximumValue);
                }
                else if (HasDataPackage(DATA_SET_CORRECTED_Zs) == true)
                {
                    totalValidPoints = ComputeInt16ArrayStats(_FilteredZsMM, totalPixels, 1, 10000, false,
                        ref minimumValue, ref maximumValue);
                }
            }
            else
            {
                if (HasDataPackage(DATA_SET_RAW_AMPLITUDES) == true)
                {
                    totalValidPoints = ComputeInt16ArrayStats(_RawAmplitudes, totalPixels, 1, 10000, false,
                        ref minimumValue, ref maximumValue);
                }
                else if (HasDataPackage(DATA_SET_RAW_RADIAL_DISTANCES) == true)
                {
                    totalValidPoints = ComputeInt16ArrayStats(_RawDistancesMM, totalPixels, 1, 10000, false,
                        ref minimumValue, ref maximumValue);
                }
                else if (HasDataPackage(DATA_SET_RAW_Zs) == true)
                {
                    totalValidPoints = ComputeInt16ArrayStats(_RawZsMM, totalPixels, 1, 10000, false,
                        ref minimumValue, ref maximumValue);
                }
            }

            return (totalPixels - totalValidPoints);
        }

        // Manual setter to set the raw statistics.
        //
        // This method is used by the TOF registration system when the values should be maintained during saves and loads.
        public void SetRawStatistics(Int16 minimumAmplitude, Int16 maximumAmplitude, Int16 minimumDistanceMM, Int16 maximumDistanceMM,
            Int16 minimumXMM, Int16 maximumXMM, Int16 minimumYMM, Int16 maximumYMM, Int16 minimumZMM, Int16 maximumZMM,
            int totalInvalidPoints)
        {
            _TotalValidAmplitudes = 0;
            _TotalValidDistances = 0;
            _TotalValidZs = 0;

            // Just assign the value.  Use the invalid check method to verify assignment.
            _TotalInvalidPoints = totalInvalidPoints;

            // Just assign the values.
            _MinimumAmplitude = minimumAmplitude;
            _MaximumAmplitude = maximumAmplitude;
            _MinimumDistanceMM = minimumDistanceMM;
            _MaximumDistanceMM = maximumDistanceMM;
            _MinimumXMM = minimumXMM;
            _MaximumXMM = maximumXMM;
            _MinimumYMM = minimumYMM;
            _MaximumYMM = maximumYMM;
            _MinimumZMM = minimumZMM;
            _MaximumZMM = maximumZMM;
        }

        // Method to compute the min, max of the raw data arrays.
        public void ComputeRawStatistics()
        {
            // Reset the statistics.
            _TotalInvalidPoints = 0;
            _TotalValidAmplitudes = 0;
            _MinimumAmplitude = 0;
            _MaximumAmplitude = 0;
            _TotalValidDistances = 0;
            _MinimumDistanceMM = 0;
            _MaximumDistanceMM = 0;
            _MinimumXMM = 0;
            _MaximumXMM = 0;
            _MinimumYMM = 0;
            _MaximumYMM = 0;
            _MinimumZMM = 0;
            _MaximumZMM = 0;
            _TotalValidZs = 0;

            int uTotalPixels = Convert.ToInt32(ImageWidth * ImageHeight);

            if (HasDataPackage(DATA_SET_RAW_AMPLITUDES) == true)
            {
                _TotalValidAmplitudes = ComputeInt16ArrayStats(_RawAmplitudes, uTotalPixels, 1, 10000, false, ref _MinimumAmplitude, ref _MaximumAmplitude);
            }

            if (HasDataPackage(DATA_SET_RAW_RADIAL_DISTANCES) == true)
            {
                _TotalValidDistances = ComputeInt16ArrayStats(_RawDistancesMM, uTotalPixels, 1, 10000, false, ref _MinimumDistanceMM, ref _MaximumDistanceMM);
            }

            if (HasDataPackage(DATA_SET_RAW_Xs) == true)
            {
                // X and Y can be negative and can be zero, so they use a symmetric range with zero
                // included and their counts are not kept.
                ComputeInt16ArrayStats(_RawXsMM, uTotalPixels, -30000, 30000, true, ref _MinimumXMM, ref _MaximumXMM);
            }

            if (HasDataPackage(DATA_SET_RAW_Ys) == true)
            {
                ComputeInt16ArrayStats(_RawYsMM, uTotalPixels, -30000, 30000, true, ref _MinimumYMM, ref _MaximumYMM);
            }

            if (HasDataPackage(DATA_SET_RAW_Zs) == true)
            {
                _TotalValidZs = ComputeInt16ArrayStats(_RawZsMM, uTotalPixels, 1, 10000, false, ref _MinimumZMM, ref _MaximumZMM);
            }
        }

        // Manual setter to set the corrected statistics.
        //
        // This method is used by the TOF registration system when the values should be maintained during saves and loads.
        public void SetCorrectedStatistics(Int16 minimumAmplitude, Int16 maximumAmplitude, Int16 minimumDistanceMM, Int16 maximumDistanceMM,
            Int16 minimumXMM, Int16 maximumXMM, Int16 minimumYMM, Int16 maximumYMM, Int16 minimumZMM, Int16 maximumZMM,
            int totalInvalidPoints)

        {
            _TotalFilteredValidAmplitudes = 0;
            _TotalFilteredValidDistances = 0;
            _TotalFilteredValidZs = 0;

            // Just assign the value.  Use the invalid check method to verify assignment.
            _TotalFilteredInvalidPoints = totalInvalidPoints;

            // Just assign the values.
            _MinimumFilteredAmplitude = minimumAmplitude;
            _MaximumFilteredAmplitude = maximumAmplitude;
            _MinimumFilteredDistanceMM = minimumDistanceMM;
            _MaximumFilteredDistanceMM = maximumDistanceMM;
            _MinimumFilteredXMM = minimumXMM;
            _MaximumFilteredXMM = maximumXMM;
            _MinimumFilteredYMM = minimumYMM;
            _MaximumFilteredYMM = maximumYMM;
            _MinimumFilteredZMM = minimumZMM;
            _MaximumFilteredZMM = maximumZMM;
        }

        // Method to compute the min, max of the filtered data arrays.
        public void ComputeCorrectedStatistics()
        {
            // Reset the statistics.
            _TotalFilteredInvalidPoints = 0;
            _TotalFilteredValidAmplitudes = 0;
            _MinimumFilteredAmplitude = 0;
            _MaximumFilteredAmplitude = 0;
            _TotalFilteredValidDistances = 0;
            _MinimumFilteredDistanceMM = 0;
            _MaximumFilteredDistanceMM = 0;
            _MinimumFilteredXMM = 0;
            _MaximumFilteredXMM = 0;
            _MinimumFilteredYMM = 0;
            _MaximumFilteredYMM = 0;
            _MinimumFilteredZMM = 0;
            _MaximumFilteredZMM = 0;
            _TotalFilteredValidZs = 0;

            int uTotalPixels = Convert.ToInt32(ImageWidth * ImageHeight);

            if (HasDataPackage(DATA_SET_CORRECTED_AMPLITUDES) == true)
            {
                _TotalFilteredValidAmplitudes = ComputeInt16ArrayStats(_FilteredAmplitudes, uTotalPixels, 1, 10000, false, ref _MinimumFilteredAmplitude, ref _MaximumFilteredAmplitude);
            }

            if (HasDataPackage(DATA_SET_CORRECTED_RADIAL_DISTANCES) == true)
            {
                _TotalFilteredValidDistances = ComputeInt16ArrayStats(_FilteredDistancesMM, uTotalPixels, 1, 10000, false, ref _MinimumFilteredDistanceMM, ref _MaximumFilteredDistanceMM);
            }

            if (HasDataPackage(DATA_SET_CORRECTED_Xs) == true)
            {
                ComputeInt16ArrayStats(_FilteredXsMM, uTotalPixels, -30000, 30000, true, ref _MinimumFilteredXMM, ref _MaximumFilteredXMM);
            }

            if (HasDataPackage(DATA_SET_CORRECTED_Ys) == true)
            {
                ComputeInt16ArrayStats(_FilteredYsMM, uTotalPixels, -30000, 30000, true, ref _MinimumFilteredYMM, ref _MaximumFilteredYMM);
            }

            if (HasDataPackage(DATA_SET_CORRECTED_Zs) == true)
            {
                _TotalFilteredValidZs = ComputeInt16ArrayStats(_FilteredZsMM, uTotalPixels, 1, 10000, false, ref _MinimumFilteredZMM, ref _MaximumFilteredZMM);
            }
        }

        /// <summary>
        /// Classifies each pixel against the background, then groups detections into blobs and
        /// drops blobs smaller than objectSizeCutoffArea. Throws when the background is null or its
        /// size differs from this capture.
        /// </summary>
        public void ComputeForeground(TOFBackground background, int temporalFilterDepth, int objectSizeCutoffArea, int motionToleranceZmm, bool useFilteredValues)
        {
            if (background == null)
            {
                throw new System.Exception("Null background detected");
            }

            if (ImageWidth != background.ImageWidth)
            {
                throw new System.Exception("Width mismatch");
            }

            if (ImageHeight != background.ImageHeight)
            {
                throw new System.Exception("Height mismatch");
            }

            TOFPoint capturePoint = null;
            TOFPoint backgroundPoint = null;
            double amplitudeValue = 0.00;
            double distanceValue = 0.00;
            double backgroundAmplitudeValue = 0.00;
            double backgroundDistanceValue = 0.00;
            double distanceDelta = 0.00;

            for (int imageRow = 0; imageRow < ImageHeight; imageRow++)
            {
                for (int imageColumn = 0; imageColumn < ImageWidth; imageColumn++)
                {
                    capturePoint = _Points[imageRow][imageColumn];
                    backgroundPoint = background.Points[imageRow][imageColumn];

                    amplitudeValue = 0.00;
                    distanceValue = 0.00;
                    backgroundAmplitudeValue = 0.00;
                    backgroundDistanceValue = 0.00;

                    if (useFilteredValues == true)
                    {
                        amplitudeValue = capturePoint.FilteredAmplitude;
                        distanceValue = capturePoint.FilteredDistance;
                        backgroundAmplitudeValue = backgroundPoint.FilteredAmplitude;
                        backgroundDistanceValue = backgroundPoint.FilteredDistance;
                    }
                    else
                    {
                        amplitudeValue = capturePoint.Amplitude;
                        distanceValue = capturePoint.Distance;
                        backgroundAmplitudeValue = backgroundPoint.Amplitude;
                        backgroundDistanceValue = backgroundPoint.Distance;
                    }

                    distanceDelta = distanceValue - backgroundDistanceValue;

                    // Background-to-XXX transitions.
                    if (backgroundPoint.Type == TOFPointType.BACKGROUND)
                    {
                        // Looks like motion.
                        if (amplitudeValue > 0.00 && distanceValue > 0.00)
                        {
                            // Background to near foreground detection.
                            if (distanceDelta < -motionToleranceZmm)
                            {
                                backgroundPoint.PendingType = TOFPointType.MOTION;
                            }
                            // Background to far foreground detection.
                            else if (distanceDelta > motionToleranceZmm)
                            {
                                backgroundPoint.PendingType = TOFPointType.IGNORED;
                            }
                            // Background to background (despite motion tolerance).
                            else
                            {
                                backgroundPoint.PendingType = TOFPointType.IGNORED;
                            }
                        }
                        // Possible Shadow detection.
                        else if (capturePoint.Amplitude > 100)
                        {
                            backgroundPoint.PendingType = TOFPointType.SHADOW;
                        }
                        // Background persists.
                        else
                        {
                            backgroundPoint.PendingType = TOFPointType.IGNORED;
                        }
                    }
                    // XXX-to-XXX transitions.
                    else
                    {
                        // Detection to detection.
                        if (amplitudeValue > 0.00 && distanceValue > 0.00)
                        {
                            backgroundPoint.PendingType = TOFPointType.MOTION;
                        }
                        // Detection to background.
                        else
                        {
                            backgroundPoint.PendingType = TOFPointType.IGNORED;
                        }
                    }

                    // Check if the new point type persists long enough.
                    if (backgroundPoint.PendingHits >= temporalFilterDepth)
                    {
                        capturePoint.Type = backgroundPoint.PendingType;
                    }
                    else
                    {
                        capturePoint.Type = TOFPointType.IGNORED;
                    }
                }
            }

            // Results from an earlier call are replaced.
            _DetectionBlobs = new List<TOFBlob>();
            _NearestBlob = null;
            _LargestBlob = null;

            // Calculate the streaks.
            List<TOFStreak> detectedStreaks = ComputeMotionStreaks();

            // Calculate the blobs.
            List<TOFBlob> detectedBlobs = ComputeBlobs(detectedStreaks);

            TOFPoint diagnosticPoint = null;

            foreach (TOFBlob blob in detectedBlobs)
            {
                // Check if the object is small.
                if (blob.TotalArea < objectSizeCutoffArea)
                {
                    // Before a small blob is skipped, its detection pixels are turned back to
                    // IGNORED so that later streak passes do not see them.
                    foreach (TOFStreak streak in blob.Streaks)
                    {
                        for (int offset = 0; offset < streak.Length; offset++)
                        {
                            diagnosticPoint = _Points[streak.Row][streak.StartColumn + offset];
                            if (diagnosticPoint.IsActualTypeDetection == true)
                            {
                                // Un-do any changes related to this point.
                                diagnosticPoint.Type = TOFPointType.IGNORED;
                            }
                        }
                    }

                    // Stop processing this blob as it should have been invalidated.
                    continue;
                }

                blob.ComputeCartesianExtents(_Points, ImageWidth, ImageHeight);

                // Get the Z Histogram
                blob.ComputeHistogram(_Points, ImageWidth, ImageHeight, 0, 3000, 10);

                // Calculate the corners of the flat surface.
                if (blob.HasMajorFlatSurface)
                {
                    blob.ComputeFlatSurfaceCorners(_Points, ImageWidth, ImageHeight);
                }

                // Blobs are appended to the list, which is replaced at the start of each call.
                _DetectionBlobs.Add(blob);

                // Keep track of the nearest and the largest blobs.
                if (_NearestBlob != null)
                {
                    // The nearest blob is compared by the distance of its NearestPoint. On a tie
                    // the first blob found is kept. The largest blob also keeps the first one
                    // found on a tie.
                    if (blob.NearestPoint.Distance < _NearestBlob.NearestPoint.Distance)
                    {
                        _NearestBlob = blob;
                    }
                }
                else
                {
                    _NearestBlob = blob;
                }

                if (_LargestBlob != null)
                {
                    if (blob.TotalArea > _LargestBlob.TotalArea)
                    {
                        _LargestBlob = blob;
                    }
                }
                else
                {
                    _LargestBlob = blob;
                }
            }

            _ForegroundData = true;
        }

        // Method to create a series of "streaks" meeting the provided amplitude constraints in a specified area.  Useful for focus operations.
        //   entry: centerX, centerY -- specify the center of the area to scan
        //          width, height -- specify the size of the area to scan
        //          minimumValue ---- specifies the lower end of the qualifying amplitude range
        //          maximumValue ---- specifies the higher end of the qualifying amplitude range
        //          isFiltered -- set to true to use the filtered amplitudes
        //   return: the detected streaks (empty if none found)
        public List<TOFStreak> ComputeAmplitudeStreaks(int centerX, int centerY, int width, int height,
            int minimumValue, int maximumValue, bool isFiltered)
        {
            // Determine the left, right, top, and bottom extents based on the center focus point provided.
            int left = centerX - (width / 2);
            int right = centerX + (width / 2);
            int top = centerY - (height / 2);
            int bottom = centerY + (height / 2);

            List<TOFStreak> detectedStreaks = new List<TOFStreak>();

            TOFPoint amplitudePoint = null;
            TOFStreak detectedStreak = null;
            int amplitudeValue;
            bool forcedDetection = false;
            bool cornerFound = false;

            // Check for initial left bounds (which should be positive, but just in case).
            if (left < 0)
            {
                left = 0;
            }

            // Check for initial top bounds (which should be positive, but just in case).
            if (top < 0)
            {
                top = 0;
            }

            // Visit pixels on left to right --- top to bottom order.
            for (int y = top; y < ImageHeight && y <= bottom; y++)
            {
                forcedDetection = false;

                // Points on the outer rows or columns of the box, or on the last image row or
                // column, are added with the forced flag.
                if (y == top || (Convert.ToInt32(y + 1) == Convert.ToInt32(ImageHeight)) || y == bottom)
                {
                    forcedDetection = true;
                }

                for (int x = left; x < ImageWidth && x <= right; x++)
                {
                    cornerFound = false;

                    if (x == left || (Convert.ToInt32(x + 1) == Convert.ToInt32(ImageWidth)) || x == right)
                    {
                        cornerFound = true;
                    }

                    amplitudePoint = _Points[y][x];

                    if (isFiltered == true)
                    {
                        amplitudeValue = amplitudePoint.FilteredAmplitude;
                    }
                    else
                    {
                        amplitudeValue = amplitudePoint.Amplitude;
                    }

                    // Check if the point is within range.
                    if (amplitudeValue >= minimumValue && amplitudeValue <= maximumValue)
                    {
                        // Streak is already detected for this row --- add to existing.
                        if (detectedStreak != null)
                        {
                            detectedStreak.AddPoint(amplitudePoint, forcedDetection || cornerFound);
                        }
                        // This is the first point in a potential new streak.
                        else
                        {
                            detectedStreak = new TOFStreak(TOFStreak.StreakType.Z, Convert.ToUInt16(y), Convert.ToUInt16(x), amplitudePoint, forcedDetection || cornerFound);
                        }
                    }
                    else
                    {
                        // Complete the streak.
                        if (detectedStreak != null)
                        {
                            // If range constraints did not merge the points, then we have seemingly valid streak to keep.
                            detectedStreaks.Add(detectedStreak);

                            // Move to the next row for the next detection.
                            detectedStreak = null;
                        }
                    }
                }

                if (detectedStreak != null)
                {
                    // If range constraints did not merge the points, then we have seemingly valid streak to keep.
                    detectedStreaks.Add(detectedStreak);

                    // Move to the next row for the next detection.
                    detectedStreak = null;
                }
            }

            return detectedStreaks;
        }

        /// <summary>
        /// Builds horizontal runs of pixels whose type counts as a detection, row by row and left
        /// to right. ComputeBlobs depends on this order.
        /// </summary>
        public List<TOFStreak> ComputeMotionStreaks()
        {
            List<TOFStreak> detectedStreaks = new List<TOFStreak>();

            TOFPoint detectedPoint = null;
            TOFStreak detectedStreak = null;

            // Visit pixels on left to right --- top to bottom order.
            for (int y = 0; y < ImageHeight; y++)
            {
                for (int x = 0; x < ImageWidth; x++)
                {
                    detectedPoint = _Points[y][x];

                    if (detectedPoint.IsActualTypeDetection == true)
                    {
                        // Streak is already detected for this row --- add to existing.
                        if (detectedStreak != null)
                        {
                            detectedStreak.AddPoint(detectedPoint, false);
                        }
                        // This is the first point in a potential new streak.
                        else
                        {
                            detectedStreak = new TOFStreak(TOFStreak.StreakType.Z, Convert.ToUInt16(y), Convert.ToUInt16(x), detectedPoint, false);
                        }
                    }
                    else
                    {
                        // Complete the streak.
                        if (detectedStreak != null)
                        {
                            // If range constraints did not merge the points, then we have seemingly valid streak to keep.
                            detectedStreaks.Add(detectedStreak);

                            // Move to the next row for the next detection.
                            detectedStreak = null;
                        }
                    }
                }

                if (detectedStreak != null)
                {
                    // If range constraints did not merge the points, then we have seemingly valid streak to keep.
                    detectedStreaks.Add(detectedStreak);

                    // Move to the next row for the next detection.
                    detectedStreak = null;
                }
            }

            return detectedStreaks;
        }

        // Routine to take a set of line-stripe streaks and connect them to identify blobs.
        //
        // Method is completely independent and could be used to batch-verify streak sets before doing any real processing work.
        public List<TOFBlob> ComputeBlobs(List<TOFStreak> detectedStreaks)
        {
            List<TOFBlob> detectedBlobs = new List<TOFBlob>();

            TOFStreak currentStreak = null;
            TOFStreak previousStreak = null;
            TOFBlob detectionBlob = null;
            TOFBlob previousBlob = null;

            // Verify that there are detected streaks.
            if (detectedStreaks.Count < 0)
            {
                return detectedBlobs;
            }

            // Process the detected streaks in order.
            for (int streakIndex = 0; streakIndex < detectedStreaks.Count; streakIndex++)
            {
                // Consider this streak as a potential blob candidate.
                currentStreak = detectedStreaks[streakIndex];

                // Consider lookback to two rows above the current row.
                for (int checkIndex = streakIndex - 1; checkIndex >= 0; checkIndex--)
                {
                    previousStreak = detectedStreaks[checkIndex];

                    // Have we gotten to two lines up?
                    if (previousStreak.Row < currentStreak.Row - 1)
                    {
                        break;
                    }
                    // This streak is one line up.
                    else if (previousStreak.Row == currentStreak.Row - 1)
                    {
                        // Check if they overlap.
                        if (currentStreak.IsVerticallyConnected(previousStreak) == true)
                        {
                            // Check if the current streak is not in a blob.
                            if (currentStreak.ParentBlob == null)
                            {
                                // The streak above is always in a blob already, because every
                                // earlier streak either joined one or started one at the end of
                                // its own iteration.
                                previousStreak.ParentBlob.AbsorbStreak(currentStreak);
                            }
                            // Check if this blob is in a blob and it is not the one we're already with.
                            else
                            {
                                previousBlob = currentStreak.ParentBlob;
                                detectionBlob = previousStreak.ParentBlob;

                                if (previousBlob != detectionBlob)
                                {
                                    // Transfer all streaks from the partner blob to this blob.
                                    //
                                    // Then remove the partner blob from the list of detected blobs.
                                    detectionBlob.AbsorbBlob(previousBlob);
                                    detectedBlobs.Remove(previousBlob);
                                }
                            }
                        }
                    }
                    // Streaks on the same row are skipped; any other row ends the lookback.
                    else if (previousStreak.Row != currentStreak.Row)
                    {
                        break;
                    }
                }

                // Check if the streak was not attached to an existing blob.
                if (currentStreak.ParentBlob == null)
                {
                    // Start a new blob.
                    detectionBlob = new TOFBlob(currentStreak);
                    detectedBlobs.Add(detectionBlob);
                }
            }

            return detectedBlobs;
        }

        /// <summary>
        /// Builds a synthetic surface. X spans -500..+500 mm whatever the width (with a width of
        /// 100 the step is 10 mm), Y is centred on the same step, and Z = 200 * sin(column / 10).
        /// No data-package IDs are set, so the statistics methods will treat the arrays as absent.
        /// </summary>
        public void FillTestPattern(uint width, uint height, float focalLengthMM, float pixelPitchMM)
        {
            TOFParameters sensorParameters = new TOFParameters();
            double pixelPitchMM2;
            double startX;
            double startY;
            int totalPixels;

            sensorParameters.VendorID = "None";
            sensorParameters.ModelID = "Test Data";
            sensorParameters.ImageWidth = width;
            sensorParameters.ImageHeight = height;
            sensorParameters.FocalLengthMM = focalLengthMM;
            sensorParameters.PixelPitchXMM = pixelPitchMM;
            sensorParameters.PixelPitchYMM = pixelPitchMM;
            this.Initialize(sensorParameters, 0);

            pixelPitchMM2 = 1000.00 / ImageWidth;
            startX = -500.00;
            startY = -(ImageHeight / 2.00 * pixelPitchMM2);

            totalPixels = 0;
            for (int y = 0; y < ImageHeight; y++)
            {
                for (int x = 0; x < ImageWidth; x++)
                {
                    _RawAmplitudes[totalPixels] = 50;
                    _RawXsMM[totalPixels] = Convert.ToInt16(startX + (x * pixelPitchMM2));
                    _RawYsMM[totalPixels] = Convert.ToInt16(startY + (y * pixelPitchMM2));
                    _RawZsMM[totalPixels] = Convert.ToInt16(200.00 * Math.Sin(x / 10.00));
                    totalPixels++;
                }
            }
        }

        /// <summary>
        /// Bounds are checked against the unflipped coordinates. Flipping maps column x to
        /// width-1-x, so with a width of 160, x = 0 becomes 159.
        /// </summary>
        public TOFPoint GetPoint(int x, int y, bool horizontalFlipped, bool verticalFlipped)
        {
            // Check for clipping.
            if (x < 0 || x >= ImageWidth)
            {
                return null;
            }

            if (y < 0 || y >= ImageHeight)
            {
                return null;
            }

            if (horizontalFlipped == true)
            {
                x = Convert.ToInt32(ImageWidth - x - 1);
            }

            if (verticalFlipped == true)
            {
                y = Convert.ToInt32(ImageHeight - y - 1);
            }

            return _Points[y][x];
        }

        // Routine to compute the min and max values to see if the data appears valid.
        public int GetValueRange(ValueSelectionType valueSelectionType, bool isFiltered, ref int minimumValue, ref int maximumValue)
        {
            int totalValidPoints = 0;
            Int16 value = 0;

            minimumValue = 0;
            maximumValue = 0;

            // Process each point, except for the outside border.
            for (int y = 1; y + 1 < _SensorParameters.ImageHeight; y++)
            {
                for (int x = 1; x + 1 < _SensorParameters.ImageWidth; x++)
                {
                    if (_Points[y][x].GetValue(valueSelectionType, isFiltered, true, ref value) == true)
                    {
                        if (totalValidPoints <= 0)
                        {
                            minimumValue = value;
                            maximumValue = value;
                        }
                        else
                        {
                            if (value < minimumValue)
                            {
                                minimumValue = value;
                            }

                            if (value > maximumValue)
                            {
                                maximumValue = value;
                            }
                        }

                        totalValidPoints++;
                    }
                }
            }

            return totalValidPoints;
        }

        public bool GetAmplitude(int x, int y, ref double amplitudeValue)
        {
            amplitudeValue = -1.00;

            // Check for clipping.
            if (x < 0 || x >= ImageWidth)
            {
                return false;
            }

            if (y < 0 || y >= ImageHeight)
            {
                return false;
            }

            amplitudeValue = _Points[y][x].Amplitude;

            return true;
        }

        public bool GetFilteredAmplitude(int x, int y, ref double amplitudeValue)
        {
            amplitudeValue = -1.00;

            // Check for clipping.
            if (x < 0 || x >= ImageWidth)
            {
                return false;
            }

            if (y < 0 || y >= ImageHeight)
            {
                return false;
            }

            amplitudeValue = _Points[y][x].FilteredAmplitude;

            return true;
        }

        public bool GetDistance(int x, int y, ref double distanceValue)
        {
            distanceValue = -1.00;

            // Check for clipping.
            if (x < 0 || x >= ImageWidth)
            {
                return false;
            }

            if (y < 0 || y >= ImageHeight)
            {
                return false;
            }

            distanceValue = _Points[y][x].Distance;

            return true;
        }

        public bool GetFilteredDistance(int x, int y, ref double distanceValue)
        {
            distanceValue = -1.00;

            // Check for clipping.
            if (x < 0 || x >= ImageWidth)
            {
                return false;
            }

            if (y < 0 || y >= ImageHeight)
            {
                return false;
            }

            distanceValue = _Points[y][x].FilteredDistance;

            return true;
        }

        public bool GetZ(int x, int y, ref double zValue)
        {
            zValue = -1.00;

            // Check for clipping.
            if (x < 0 || x >= ImageWidth)
            {
                return false;
            }

            if (y < 0 || y >= ImageHeight)
            {
                return false;
            }

            zValue = _Points[y][x].Z;

            return true;
        }

        public bool GetFilteredZ(int x, int y, ref double zValue)
        {
            zValue = -1.00;

            // Check for clipping.
            if (x < 0 || x >= ImageWidth)
            {
                return false;
            }

            if (y < 0 || y >= ImageHeight)
            {
                return false;
            }

            zValue = _Points[y][x].FilteredZ;

            return true;
        }

        /// <summary>
        /// True once Initialize has run with a non-zero size.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return (ImageWidth > 0 && ImageHeight > 0 && _Points != null);
            }
        }

        public TOFParameters SensorParameters
        {
            get { return _SensorParameters; }
        }

        public uint ImageWidth
        {
            get { return _SensorParameters.ImageWidth; }
        }

        public uint ImageHeight
        {
            get { return _SensorParameters.ImageHeight; }
        }

        public uint FOVLeft
        {
            get { return _SensorParameters.FOVLeft; }
        }

        public uint FOVTop
        {
            get { return _SensorParameters.FOVTop; }
        }

        public uint FOVRight
        {
            get { return _SensorParameters.FOVRight; }
        }

        public uint FOVBottom
        {
            get { return _SensorParameters.FOVBottom; }
        }

        public uint ModulationFrequencyHz
        {
            get { return _SensorParameters.ModulationFrequencyHz; }
        }

        public uint IlluminationPowerPercent
        {
            get { return _SensorParameters.IlluminationPowerControl; }
        }

        public uint IntegrationTimeUsec
        {
            get { return _SensorParameters.IntegrationTimeUsec; }
        }

        public float FocalLengthMM
        {
            get { return _SensorParameters.FocalLengthMM; }
        }

        public float PixelPitchXMM
        {
            get { return _SensorParameters.PixelPitchXMM; }
        }

        public float PixelPitchYMM
        {
            get { return _SensorParameters.PixelPitchYMM; }
        }

        public int FrameNumber
        {
            get { return _FrameNumber; }
        }

        /// <summary>
        /// This is true only when all four DCS arrays exist, whatever the package list says.
        /// </summary>
        public bool HasDCSFrames
        {
            get
            {
                return (_DCS0 != null && _DCS180 != null && _DCS90 != null && _DCS270 != null);
            }
        }

        public int TotalInvalidPoints
        {
            get { return _TotalInvalidPoints; }
        }

        public int TotalValidAmplitudes
        {
            get { return _TotalValidAmplitudes; }
        }

        public int TotalValidDistances
        {
            get { return _TotalValidDistances; }
        }

        public int TotalValidZs
        {
            get { return _TotalValidZs; }
        }

        public int MinimumAmplitude
        {
            get { return _MinimumAmplitude; }
        }

        public int MaximumAmplitude
        {
            get { return _MaximumAmplitude; }
        }

        public int MinimumDistanceMM
        {
            get { return _MinimumDistanceMM; }
        }

        public int MaximumDistanceMM
        {
            get { return _MaximumDistanceMM; }
        }

        public int MinimumXMM
        {
            get { return _MinimumXMM; }
        }

        public int MaximumXMM
        {
            get { return _MaximumXMM; }
        }

        public int MinimumYMM
        {
            get { return _MinimumYMM; }
        }

        public int MaximumYMM
        {
            get { return _MaximumYMM; }
        }

        public int MinimumZMM
        {
            get { return _MinimumZMM; }
        }

        public int MaximumZMM
        {
            get { return _MaximumZMM; }
        }

        public int TotalFilteredInvalidPoints
        {
            get { return _TotalFilteredInvalidPoints; }
        }

        public int TotalFilteredValidAmplitudes
        {
            get { return _TotalFilteredValidAmplitudes; }
        }

        public int TotalFilteredValidDistances
        {
            get { return _TotalFilteredValidDistances; }
        }

        public int TotalFilteredValidZs
        {
            get { return _TotalFilteredValidZs; }
        }

        public int MinimumFilteredAmplitude
        {
            get { return _MinimumFilteredAmplitude; }
        }

        public int MaximumFilteredAmplitude
        {
            get { return _MaximumFilteredAmplitude; }
        }

        public int MinimumFilteredDistanceMM
        {
            get { return _MinimumFilteredDistanceMM; }
        }

        public int MaximumFilteredDistanceMM
        {
            get { return _MaximumFilteredDistanceMM; }
        }

        public int MinimumFilteredXMM
        {
            get { return _MinimumFilteredXMM; }
        }

        public int MaximumFilteredXMM
        {
            get { return _MaximumFilteredXMM; }
        }

        public int MinimumFilteredYMM
        {
            get { return _MinimumFilteredYMM; }
        }

        public int MaximumFilteredYMM
        {
            get { return _MaximumFilteredYMM; }
        }

        public int MinimumFilteredZMM
        {
            get { return _MinimumFilteredZMM; }
        }

        public int MaximumFilteredZMM
        {
            get { return _MaximumFilteredZMM; }
        }

        public int MinimumDCSValue
        {
            get { return _MinimumDCSValue; }
        }

        public int MaximumDCSValue
        {
            get { return _MaximumDCSValue; }
        }

        public byte[] DataPackageIndexes
        {
            get
            {
                return _DataPackageIndexes;
            }
        }

        public Int16[] RawXsMM
        {
            get
            {
                return _RawXsMM;
            }
        }

        public Int16[] RawYsMM
        {
            get
            {
                return _RawYsMM;
            }
        }

        public Int16[] RawZsMM
        {
            get
            {
                return _RawZsMM;
            }
        }

        public Int16[] RawDistancesMM
        {
            get
            {
                return _RawDistancesMM;
            }
        }

        public Int16[] RawAmplitudes
        {
            get
            {
                return _RawAmplitudes;
            }
        }

        public UInt16[] RawConfidences
        {
            get
            {
                return _RawConfidences;
            }
        }

        public Int16[] FilteredDistancesMM
        {
            get { return _FilteredDistancesMM; }
        }

        public Int16[] FilteredAmplitudes
        {
            get { return _FilteredAmplitudes; }
        }

        public Int16[] FilteredXsMM
        {
            get { return _FilteredXsMM; }
        }

        public Int16[] FilteredYsMM
        {
            get { return _FilteredYsMM; }
        }

        public Int16[] FilteredZsMM
        {
            get { return _FilteredZsMM; }
        }

        public Int16[] DCS0
        {
            get { return _DCS0; }
        }

        public Int16[] DCS90
        {
            get { return _DCS90; }
        }

        public Int16[] DCS180
        {
            get { return _DCS180; }
        }

        public Int16[] DCS270
        {
            get { return _DCS270; }
        }

        public TOFPoint[][] Points
        {
            get { return _Points; }
        }

        public string CaptureDescription
        {
            get { return _CaptureDescription; }
            set { _CaptureDescription = value; }
        }

        public bool ForegroundData
        {
            get { return _ForegroundData; }
            set { _ForegroundData = value; }
        }

        public List<TOFBlob> DetectionBlobs
        {
            get { return _DetectionBlobs; }
        }

        public TOFBlob NearestBlob
        {
            get { return _NearestBlob; }
        }

        public TOFBlob LargestBlob
        {
            get { return _LargestBlob; }
        }

        // Helper method to see if this data package contains a specific data set.
        public bool HasDataPackage(byte dataPackageID)
        {
            int packagesCount = _DataPackageIndexes.Length;

            for (int index = 0; index < packagesCount; index++)
            {
                if (_DataPackageIndexes[index] == dataPackageID)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasDCSDataPackages
        {
            get
            {
                if (HasDataPackage(DATA_SET_DCS_0) == true ||
                    HasDataPackage(DATA_SET_DCS_90) == true ||
                    HasDataPackage(DATA_SET_DCS_180) == true ||
                    HasDataPackage(DATA_SET_DCS_270) == true)
                {
                    return true;
                }

                return false;
            }
        }

        public bool HasRawDataPackages
        {
            get
            {
                if (HasDataPackage(DATA_SET_RAW_AMPLITUDES) == true ||
                    HasDataPackage(DATA_SET_RAW_RADIAL_DISTANCES) == true ||
                    HasDataPackage(DATA_SET_RAW_Zs) == true)
                {
                    return true;
                }

                return false;
            }
        }

        public bool HasFilteredDataPackages
        {
            get
            {
                if (HasDataPackage(DATA_SET_CORRECTED_AMPLITUDES) == true ||
                    HasDataPackage(DATA_SET_CORRECTED_RADIAL_DISTANCES) == true ||
                    HasDataPackage(DATA_SET_CORRECTED_Zs) == true)
                {
                    return true;
                }

                return false;
            }
        }

        // Helper method to determine if a 2D point is within a triangle that is defined by other 2D points.
        //   entry: p -- specifies the point being tested
        //          p0, p1, p2 -- specify the corner point of the triangle
        //   return: true if the point is within the triangle
        public static bool IsPointInTriangle(Integer2DPoint p, Integer2DPoint p0, Integer2DPoint p1, Integer2DPoint p2)
        {
            Int32 testValue1 = (p0.X - p2.X) * (p.Y - p2.Y) - (p0.Y - p2.Y) * (p.X - p2.X);
            Int32 testValue2 = (p1.X - p0.X) * (p.Y - p0.Y) - (p1.Y - p0.Y) * (p.X - p0.X);
            Int32 testValue3 = (p2.X - p1.X) * (p.Y - p1.Y) - (p2.Y - p1.Y) * (p.X - p1.X);

            // Eliminate if not all three tests are <0 or not all three tests are >0.
            if (((testValue1 < 0) != (testValue2 < 0)) && testValue1 != 0 && testValue2 != 0)
            {
                return false;
            }

            return (testValue3 == 0 || ((testValue3 < 0) == ((testValue1 + testValue2) <= 0)));
        }

        // Routine to transform the point cloud data using the provided transformation matrix.
        //   entry: transform -- specifies the 4x4 transformation matrix to apply to the point cloud
        //          isFiltered -- set to true to transform the filtered X, Y, Z point cloud data; otherwise use the raw data
        //   effect: the point cloud data is modified using the transform
        //   exit: true if the point cloud data could be transformed using the provided matrix
        public bool TransformPointCloud(TOFTransform transform, bool isFiltered)
        {
            Int16[] oldXs = null;
            Int16[] oldYs = null;
            Int16[] oldZs = null;

            // Check if the filtered point cloud was specified.
            if (isFiltered == true)
            {
                if (HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) == true && HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) == true && HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true)
                {
                    oldXs = _FilteredXsMM;
                    oldYs = _FilteredYsMM;
                    oldZs = _FilteredZsMM;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (HasDataPackage(TOFCapture.DATA_SET_RAW_Xs) == true && HasDataPackage(TOFCapture.DATA_SET_RAW_Ys) == true && HasDataPackage(TOFCapture.DATA_SET_RAW_Zs) == true)
                {
                    oldXs = _RawXsMM;
                    oldYs = _RawYsMM;
                    oldZs = _RawZsMM;
                }
                else
                {
                    return false;
                }
            }

            // Update the canonical matrix form that is used for full-body transformations.
            transform.UpdateTransform();

            // Apply the transformation to update the point cloud.
            for (int index = 0; index < oldXs.Length; index++)
            {
                // In-place transform.
                transform.TransformPoint(ref oldXs[index], ref oldYs[index], ref oldZs[index]);
            }

            return true;
        }

        // Method to compute the physical X and Y location in millimeters.  Note that Z must already be known.
        public bool Compute3DPoint(int pixelX, int pixelY, int zDepthMM, double fovWidthDegrees, ref double xMM, ref double yMM)
        {
            xMM = 0.00;
            yMM = 0.00;

            // Verify that the request is within bounds.
            if (pixelX < 0 || pixelX + 1 > ImageWidth)
            {
                return false;
            }

            if (pixelY < 0 || pixelY + 1 > ImageHeight)
            {
                return false;
            }

            double degreesPerPixel = fovWidthDegrees / ImageWidth;
            double centerX = ImageWidth / 2.00;
            double centerY = ImageHeight / 2.00;
            double angleXDegrees = (pixelX - centerX) * degreesPerPixel;
            double angleYDegrees = (pixelY - centerY) * degreesPerPixel;

            xMM = Math.Tan(angleXDegrees * (Math.PI / 180.00)) * zDepthMM;
            yMM = Math.Tan(angleYDegrees * (Math.PI / 180.00)) * zDepthMM;

            return true;
        }

        // Routine to compute the difference of two captures and return a new capture.
        //
        //  The intended reason for this is to create a detection capturer when an inter-frame delta is planned.
        public static TOFCapture CreateDifferenceCapture(TOFCapture baseCapture, TOFCapture otherCapture, Int16 fixedOffsetMM, bool useFiltered)
        {
            TOFCapture differenceCapture = new TOFCapture();

            Int16 minuend;
            Int16 subtrahend;
            Int16 difference;

            differenceCapture.Initialize(baseCapture._SensorParameters, otherCapture.FrameNumber + 1);

            if (useFiltered == true)
            {
                if (baseCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) == true && otherCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) == true)
                {
                    for (int index = 0; index < baseCapture.FilteredAmplitudes.Length; index++)
                    {
                        minuend = baseCapture.FilteredAmplitudes[index];
                        subtrahend = otherCapture.FilteredAmplitudes[index];

                        // A pixel is compared only when both frames have data. Equal values become
                        // 1 instead of 0, so 0 still means "no data" in the result.
                        if (minuend > 0 && subtrahend > 0)
                        {
                            difference = Convert.ToInt16(Math.Abs(subtrahend - minuend));

                            if (difference <= 0)
                            {
                                difference = 1;
                            }
                        }
                        else if (minuend <= 0 && subtrahend > 0)
                        {
                            difference = 0;
                        }
                        else if (minuend > 0 && subtrahend <= 0)
                        {
                            difference = 0;
                        }
                        else
                        {
                            difference = 0;
                        }

                        differenceCapture.FilteredAmplitudes[index] = difference;
                    }
                    differenceCapture.SetDataPackageIncluded(DATA_SET_CORRECTED_AMPLITUDES);
                }

                if (baseCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true && otherCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true)
                {
                    for (int index = 0; index < baseCapture.FilteredZsMM.Length; index++)
                    {
                        minuend = baseCapture.FilteredZsMM[index];
                        subtrahend = otherCapture.FilteredZsMM[index];

                        // Either detection does not rule out presence.
                        if (minuend > 0 && subtrahend > 0)
                        {
                            difference = Convert.ToInt16(Math.Abs(subtrahend - minuend));

                            if (difference <= 0)
                            {
                                difference = 1;
                            }

                            // Assume that the two detections are far enough apart to trigger the alternative detection.
                            //
                            //  This adds a little extra visualization to help focus on motion vs. just a presence.
                            difference += fixedOffsetMM;
                        }
                        // Either detection rules out presence. 
                        else if (minuend <= 0 && subtrahend > 0)
                        {
                            difference = 0;
                        }
                        else if (minuend > 0 && subtrahend <= 0)
                        {
                            difference = 0;
                        }
                        else
                        {
                            difference = 0;
                        }

                        differenceCapture.FilteredZsMM[index] = difference;
                    }
                    differenceCapture.SetDataPackageIncluded(DATA_SET_CORRECTED_Zs);
                }
            }

            return differenceCapture;
        }

        // Routine to create a new capture that is the average of the provided overall sums.
        public static TOFCapture CreateAveragedCapture(TOFCapture referenceCapture, TOFArraySum amplitudeSumArray,
            TOFArraySum distanceSumArray, TOFArraySum XSumArray, TOFArraySum YSumArray, TOFArraySum ZSumArray, int frameNumber)
        {
            TOFCapture averageCapture = new TOFCapture();

            averageCapture.Initialize(referenceCapture._SensorParameters, frameNumber);

            if (referenceCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) == true)
            {
                for (int valueIndex = 0; valueIndex < averageCapture.FilteredAmplitudes.Length; valueIndex++)
                {
                    averageCapture.FilteredAmplitudes[valueIndex] = 0;

                    if (amplitudeSumArray.SampleSums[valueIndex] > 0)
                    {
                        averageCapture.FilteredAmplitudes[valueIndex] = Convert.ToInt16(amplitudeSumArray.SampleSums[valueIndex] / amplitudeSumArray.TotalSamples);
                    }
                }

                averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES);
            }

            if (referenceCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES) == true)
            {
                for (int valueIndex = 0; valueIndex < averageCapture.FilteredDistancesMM.Length; valueIndex++)
                {
                    averageCapture.FilteredDistancesMM[valueIndex] = 0;

                    if (distanceSumArray.SampleSums[valueIndex] > 0)
                    {
                        averageCapture.FilteredDistancesMM[valueIndex] = Convert.ToInt16(distanceSumArray.SampleSums[valueIndex] / distanceSumArray.TotalSamples);
                    }
                }

                averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES);
            }

            if (referenceCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) == true &&
                referenceCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) == true &&
                referenceCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true)
            {
                for (int valueIndex = 0; valueIndex < averageCapture.FilteredZsMM.Length; valueIndex++)
                {
                    Int16 averageX = 0;
                    Int16 averageY = 0;
                    Int16 averageZ = 0;

                    averageCapture.FilteredXsMM[valueIndex] = 0;
                    averageCapture.FilteredYsMM[valueIndex] = 0;
                    averageCapture.FilteredZsMM[valueIndex] = 0;

                    if (ZSumArray.SampleSums[valueIndex] > 0)
                    {
                        averageX = Convert.ToInt16(XSumArray.SampleSums[valueIndex] / XSumArray.TotalSamples);
                        averageY = Convert.ToInt16(YSumArray.SampleSums[valueIndex] / YSumArray.TotalSamples);
                        averageZ = Convert.ToInt16(ZSumArray.SampleSums[valueIndex] / ZSumArray.TotalSamples);

                        averageCapture.FilteredXsMM[valueIndex] = averageX;
                        averageCapture.FilteredYsMM[valueIndex] = averageY;
                        averageCapture.FilteredZsMM[valueIndex] = averageZ;
                    }
                }

                averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_Xs);
                averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_Ys);
                averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_Zs);
            }

            return averageCapture;
        }

        // Routine to create a new capture that is the average of the provided overall sums.
        public static TOFCapture CreateAveragedCapture(TOFCapture referenceCapture, TOFArraySum amplitudeSumArray, TOFArraySum distanceSumArray, int frameNumber)
        {
            TOFCapture averageCapture = new TOFCapture();

            averageCapture.Initialize(referenceCapture._SensorParameters, frameNumber);

            // If detected, compute the average amplitude.
            for (int valueIndex = 0; valueIndex < averageCapture.RawAmplitudes.Length; valueIndex++)
            {
                averageCapture.RawAmplitudes[valueIndex] = 0;

                if (amplitudeSumArray.SampleSums[valueIndex] > 0)
                {
                    averageCapture.RawAmplitudes[valueIndex] = Convert.ToInt16(amplitudeSumArray.SampleSums[valueIndex] / amplitudeSumArray.TotalSamples);
                }
            }

            averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_AMPLITUDES);

            // If detected, compute the average distance.
            for (int valueIndex = 0; valueIndex < averageCapture.RawDistancesMM.Length; valueIndex++)
            {
                averageCapture.RawDistancesMM[valueIndex] = 0;

                if (distanceSumArray.SampleSums[valueIndex] > 0)
                {
                    averageCapture.RawDistancesMM[valueIndex] = Convert.ToInt16(distanceSumArray.SampleSums[valueIndex] / distanceSumArray.TotalSamples);
                }
            }

            averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES);

            return averageCapture;
        }

        // Routine to create a new capture that is the average of the provided overall sums.
        public static TOFCapture CreateAveragedCapture(TOFCapture referenceCapture, 
            TOFArraySum dcs0SumArray, TOFArraySum dcs90SumArray, TOFArraySum dcs180SumArray, TOFArraySum dcs270SumArray, Int64 dcsInvalidValue,
            TOFArraySum amplitudeSumArray, TOFArraySum distanceSumArray, int frameNumber)
        {
            TOFCapture averageCapture = new TOFCapture();

            averageCapture.Initialize(referenceCapture._SensorParameters, frameNumber);

            // Compute the average for DCS0, if any valid samples were found.
            for (int valueIndex = 0; valueIndex < averageCapture.DCS0.Length; valueIndex++)
            {
                averageCapture.DCS0[valueIndex] = 30000;

                if (dcs0SumArray.SampleSums[valueIndex] != dcsInvalidValue)
                {
                    averageCapture.DCS0[valueIndex] = Convert.ToInt16(dcs0SumArray.SampleSums[valueIndex] / dcs0SumArray.TotalSamples);
                }
            }

            averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_0);

            // Compute the average for DCS90, if any valid samples were found.
            for (int valueIndex = 0; valueIndex < averageCapture.DCS90.Length; valueIndex++)
            {
                averageCapture.DCS90[valueIndex] = 30000;

                if (dcs90SumArray.SampleSums[valueIndex] != dcsInvalidValue)
                {
                    averageCapture.DCS90[valueIndex] = Convert.ToInt16(dcs90SumArray.SampleSums[valueIndex] / dcs90SumArray.TotalSamples);
                }
            }

            averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_90);

            // Compute the average for DCS180, if any valid samples were found.
            for (int valueIndex = 0; valueIndex < averageCapture.DCS180.Length; valueIndex++)
            {
                averageCapture.DCS180[valueIndex] = 30000;

                if (dcs180SumArray.SampleSums[valueIndex] != dcsInvalidValue)
                {
                    averageCapture.DCS180[valueIndex] = Convert.ToInt16(dcs180SumArray.SampleSums[valueIndex] / dcs180SumArray.TotalSamples);
                }
            }

            averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_180);

            // Compute the average for DCS270, if any valid samples were found.
            for (int valueIndex = 0; valueIndex < averageCapture.DCS270.Length; valueIndex++)
            {
                averageCapture.DCS270[valueIndex] = 30000;

                if (dcs270SumArray.SampleSums[valueIndex] != dcsInvalidValue)
                {
                    averageCapture.DCS270[valueIndex] = Convert.ToInt16(dcs270SumArray.SampleSums[valueIndex] / dcs270SumArray.TotalSamples);
                }
            }

            averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_270);

            // If detected, compute the average amplitude.
            for (int valueIndex = 0; valueIndex < averageCapture.RawAmplitudes.Length; valueIndex++)
            {
                averageCapture.RawAmplitudes[valueIndex] = 0;

                if (amplitudeSumArray.SampleSums[valueIndex] > 0)
                {
                    averageCapture.RawAmplitudes[valueIndex] = Convert.ToInt16(amplitudeSumArray.SampleSums[valueIndex] / amplitudeSumArray.TotalSamples);
                }
            }

            averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_AMPLITUDES);

            // If detected, compute the average distance.
            for (int valueIndex = 0; valueIndex < averageCapture.RawDistancesMM.Length; valueIndex++)
            {
                averageCapture.RawDistancesMM[valueIndex] = 0;

                if (distanceSumArray.SampleSums[valueIndex] > 0)
                {
                    averageCapture.RawDistancesMM[valueIndex] = Convert.ToInt16(distanceSumArray.SampleSums[valueIndex] / distanceSumArray.TotalSamples);
                }
            }

            averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES);

            return averageCapture;
        }

        /// <summary>
        /// Treats the averaged A and B sums as the two DCS differences. It gets the amplitude from
        /// their magnitude and the distance from their phase, as ComputeDCSToAmplitudeAndDistance
        /// does.
        /// </summary>
        public static TOFCapture CreateAveragedCapture(TOFCapture referenceCapture,
            TOFArraySum dcsASums, TOFArraySum dcsBSums, Int64 invalidValue, int frameNumber)
        {
            TOFCapture averageCapture = new TOFCapture();
            double newDistanceMM = 0.00;
            const double halfLightSpeedMpS = 149896229.00;
            double unambiguousRangeM = halfLightSpeedMpS / Convert.ToDouble(referenceCapture.SensorParameters.ModulationFrequencyHz);

            double radianScale = unambiguousRangeM / (Math.PI * 2.00);

            double A = 0.00;
            double B = 0.00;

            double distanceDouble = 0.00;

            averageCapture.Initialize(referenceCapture._SensorParameters, frameNumber);

            for (int index = 0; index < averageCapture.RawAmplitudes.Length; index++)
            {
                averageCapture.RawAmplitudes[index] = 0;
                averageCapture.RawDistancesMM[index] = 0;

                // Check for invalid pixel
                if (dcsASums.SampleSums[index] != invalidValue && dcsBSums.SampleSums[index] != invalidValue)
                {
                    A = Convert.ToDouble(dcsASums.SampleSums[index]) / Convert.ToDouble(dcsASums.TotalSamples);
                    B = Convert.ToDouble(dcsBSums.SampleSums[index]) / Convert.ToDouble(dcsBSums.TotalSamples);

                    distanceDouble = Math.Sqrt(Math.Pow(A, 2.00) + Math.Pow(B, 2.00));

                    // Magnitudes that would not fit in Int16 are set to zero, which makes the
                    // pixel invalid further down instead of throwing.
                    if (distanceDouble > 32767)
                    {
                        distanceDouble = 0.00;
                    }

                    newDistanceMM = (Math.Atan2(B, A) + Math.PI) * radianScale;

                    while (newDistanceMM < 0.00)
                    {
                        newDistanceMM += unambiguousRangeM;
                    }

                    // Convert to millimeters.
                    newDistanceMM *= 1000.00;

                    // Both values must be positive to be stored. A phase of exactly -π maps to
                    // distance 0 and is dropped.
                    if (distanceDouble > 0.00 && newDistanceMM > 0.00)
                    {
                        averageCapture.RawAmplitudes[index] = Convert.ToInt16(distanceDouble);
                        averageCapture.RawDistancesMM[index] = Convert.ToInt16(newDistanceMM);
                    }
                }
            }

            averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_AMPLITUDES);
            averageCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES);

            return averageCapture;
        }

        // Routine to compute an averaged capture from a provided list of captures.
        public static TOFCapture CreateAveragedCapture(List<TOFCapture> captureList, int frameNumber)
        {
            bool hasDCSDataSets = false;
            Int32 minimumDCSValue = -4095;
            Int16 saturatedDCSValue = TOFCapture.SATURATED_DCS_VALUE;
            Int64 sumDCS0;
            Int64 sumDCS90;
            Int64 sumDCS180;
            Int64 sumDCS270;
            Int64 sumRawAmplitudes;
            Int64 sumRawDistances;
            Int64 sumFilteredAmplitudes;
            Int64 sumFilteredDistances;
            TOFPoint capturePoint = null;
            TOFPoint averagePoint = null;
            TOFCapture averageCapture = new TOFCapture();

            // Verify that there are captures present.
            if (captureList == null)
            {
                return null;
            }

            // Check for error condition.
            if (captureList.Count <= 0)
            {
                throw new System.Exception("Invalid Capture List Detected");
            }

            // Initialize the blank capture with the reference capture's parameters.
            averageCapture.Initialize(captureList[0]._SensorParameters, frameNumber);

            // Indicate that the same data packages are contained.
            Array.Copy(captureList[0].DataPackageIndexes, averageCapture.DataPackageIndexes, captureList[0].DataPackageIndexes.Length);

            // Check if this list contains DCS values.
            hasDCSDataSets = averageCapture.HasDCSDataPackages;

            // Visit each point in the range.
            for (int y = 0; y < averageCapture.ImageHeight; y++)
            {
                for (int x = 0; x < averageCapture.ImageWidth; x++)
                {
                    // Set initial values to indicate error state.
                    sumDCS0 = saturatedDCSValue;
                    sumDCS90 = saturatedDCSValue;
                    sumDCS180 = saturatedDCSValue;
                    sumDCS270 = saturatedDCSValue;
                    sumRawAmplitudes = 0;
                    sumRawDistances = 0;
                    sumFilteredAmplitudes = 0;
                    sumFilteredDistances = 0;

                    // Retrieve the first sample point.
                    capturePoint = captureList[0].Points[y][x];

                    // Set the initial sum values to the first sample point.
                    sumRawAmplitudes = capturePoint.Amplitude;
                    sumRawDistances = capturePoint.Distance;
                    sumFilteredAmplitudes = capturePoint.FilteredAmplitude;
                    sumFilteredDistances = capturePoint.FilteredDistance;

                    // Check if this capture contains DCS values.
                    if (hasDCSDataSets == true)
                    {
                        // DCS samples below -4095 mark the pixel as saturated. The -30000 sentinel
                        // then stays for the rest of the frames and is written unchanged instead
                        // of being divided.
                        sumDCS0 = (capturePoint.DCS0 >= minimumDCSValue) ? capturePoint.DCS0 : TOFCapture.SATURATED_DCS_VALUE;
                        sumDCS90 = (capturePoint.DCS90 >= minimumDCSValue) ? capturePoint.DCS90 : TOFCapture.SATURATED_DCS_VALUE;
                        sumDCS180 = (capturePoint.DCS180 >= minimumDCSValue) ? capturePoint.DCS180 : TOFCapture.SATURATED_DCS_VALUE;
                        sumDCS270 = (capturePoint.DCS270 >= minimumDCSValue) ? capturePoint.DCS270 : TOFCapture.SATURATED_DCS_VALUE;
                    }

                    // Add the remaining captures.
                    for (int captureIndex = 1; captureIndex < captureList.Count; captureIndex++)
                    {
                        // Retrieve this sample point.
                        capturePoint = captureList[captureIndex].Points[y][x];

                        // Check if any error conditions exist.
                        if (sumRawAmplitudes > 0 && capturePoint.Amplitude > 0)
                        {
                            sumRawAmplitudes += capturePoint.Amplitude;
                        }
                        else
                        {
                            sumRawAmplitudes = 0;
                        }

                        // Check if any error conditions exist.
                        if (sumRawDistances > 0 && capturePoint.Distance > 0)
                        {
                            sumRawDistances += capturePoint.Distance;
                        }
                        else
                        {
                            sumRawDistances = 0;
                        }

                        // Check if any error conditions exist.
                        if (sumFilteredAmplitudes > 0 && capturePoint.FilteredAmplitude > 0)
                        {
                            sumFilteredAmplitudes += capturePoint.FilteredAmplitude;
                        }
                        else
                        {
                            sumFilteredAmplitudes = 0;
                        }

                        // Check if any error conditions exist.
                        if (sumFilteredDistances > 0 && capturePoint.FilteredDistance > 0)
                        {
                            sumFilteredDistances += capturePoint.FilteredDistance;
                        }
                        else
                        {
                            sumFilteredDistances = 0;
                        }

                        // Check if this capture contains DCS values.
                        if (hasDCSDataSets == true)
                        {
                            if (sumDCS0 != TOFCapture.SATURATED_DCS_VALUE && capturePoint.DCS0 >= minimumDCSValue)
                            {
                                sumDCS0 += capturePoint.DCS0;
                            }
                            else
                            {
                                sumDCS0 = TOFCapture.SATURATED_DCS_VALUE;
                            }

                            if (sumDCS90 != TOFCapture.SATURATED_DCS_VALUE && capturePoint.DCS90 >= minimumDCSValue)
                            {
                                sumDCS90 += capturePoint.DCS90;
                            }
                            else
                            {
                                sumDCS90 = TOFCapture.SATURATED_DCS_VALUE;
                            }

                            if (sumDCS180 != TOFCapture.SATURATED_DCS_VALUE && capturePoint.DCS180 >= minimumDCSValue)
                            {
                                sumDCS180 += capturePoint.DCS180;
                            }
                            else
                            {
                                sumDCS180 = TOFCapture.SATURATED_DCS_VALUE;
                            }

                            if (sumDCS270 != TOFCapture.SATURATED_DCS_VALUE && capturePoint.DCS270 >= minimumDCSValue)
                            {
                                sumDCS270 += capturePoint.DCS270;
                            }
                            else
                            {
                                sumDCS270 = TOFCapture.SATURATED_DCS_VALUE;
                            }
                        }
                    }

                    // Update the averaged capture.
                    averagePoint = averageCapture.Points[y][x];
                    // Integer division truncates. For example, amplitudes 101, 102 and 102 sum to
                    // 305 and average to 101.
                    averagePoint.SetRawValues(Convert.ToInt16(sumRawAmplitudes / captureList.Count), Convert.ToInt16(sumRawDistances / captureList.Count));
                    averagePoint.SetFilteredValues(Convert.ToInt16(sumFilteredAmplitudes / captureList.Count), Convert.ToInt16(sumFilteredDistances / captureList.Count));

                    if (hasDCSDataSets == true)
                    {
                        averagePoint.SetDCSValues(
                            (sumDCS0 != TOFCapture.SATURATED_DCS_VALUE) ? Convert.ToInt16(sumDCS0 / captureList.Count) : TOFCapture.SATURATED_DCS_VALUE,
                            (sumDCS90 != TOFCapture.SATURATED_DCS_VALUE) ? Convert.ToInt16(sumDCS90 / captureList.Count) : TOFCapture.SATURATED_DCS_VALUE,
                            (sumDCS180 != TOFCapture.SATURATED_DCS_VALUE) ? Convert.ToInt16(sumDCS180 / captureList.Count) : TOFCapture.SATURATED_DCS_VALUE,
                            (sumDCS270 != TOFCapture.SATURATED_DCS_VALUE) ? Convert.ToInt16(sumDCS270 / captureList.Count) : TOFCapture.SATURATED_DCS_VALUE);
                    }
                }
            }

            return averageCapture;
        }

        // Routine to create a new capture that is the standard deviation of the provided overall sums.
        public static TOFCapture CreateStdDevCapture(TOFCapture referenceCapture,
            TOFArraySum dcs0SumArray, TOFArraySum dcs90SumArray, TOFArraySum dcs180SumArray, TOFArraySum dcs270SumArray,
            TOFArraySum amplitudeSumsArray, TOFArraySum distanceSumsArray, int frameNumber,
            bool useFilteredValues)
        {
            TOFCapture stdDevCapture = new TOFCapture();
            float stdDevValue;
            Int16 outputValue;

            stdDevCapture.Initialize(referenceCapture._SensorParameters, frameNumber);

            // Select which data buffers to use.
            Int16[] currentAmplitudes = (useFilteredValues ? stdDevCapture.FilteredAmplitudes : stdDevCapture.RawAmplitudes);
            Int16[] currentDistances = (useFilteredValues ? stdDevCapture.FilteredDistancesMM : stdDevCapture.RawDistancesMM);

            // Check if DCS0 data is available.
            if (dcs0SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < stdDevCapture.DCS0.Length; index++)
                {
                    stdDevValue = dcs0SumArray.GetStdDevValue(index);

                    if (stdDevValue * 100 > 4096)
                    {
                        stdDevCapture.DCS0[index] = 4096;
                    }
                    else
                    {
                        stdDevCapture.DCS0[index] = Convert.ToInt16(stdDevValue * 100);
                    }
                }

                stdDevCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_0);
            }

            // Check if DCS90 data is available.
            if (dcs90SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < stdDevCapture.DCS90.Length; index++)
                {
                    stdDevValue = dcs90SumArray.GetStdDevValue(index);

                    if (stdDevValue * 100 > 4096)
                    {
                        stdDevCapture.DCS90[index] = 4096;
                    }
                    else
                    {
                        stdDevCapture.DCS90[index] = Convert.ToInt16(stdDevValue * 100);
                    }
                }

                stdDevCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_90);
            }

            // Check if DCS180 data is available.
            if (dcs180SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < stdDevCapture.DCS180.Length; index++)
                {
                    stdDevValue = dcs180SumArray.GetStdDevValue(index);

                    if (stdDevValue * 100 > 4096)
                    {
                        stdDevCapture.DCS180[index] = 4096;
                    }
                    else
                    {
                        stdDevCapture.DCS180[index] = Convert.ToInt16(stdDevValue * 100);
                    }
                }

                stdDevCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_180);
            }

            // Check if DCS270 data is available.
            if (dcs270SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < stdDevCapture.DCS270.Length; index++)
                {
                    stdDevValue = dcs270SumArray.GetStdDevValue(index);

                    if (stdDevValue * 100 > 4096)
                    {
                        stdDevCapture.DCS270[index] = 4096;
                    }
                    else
                    {
                        stdDevCapture.DCS270[index] = Convert.ToInt16(stdDevValue * 100);
                    }
                }

                stdDevCapture.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_270);
            }

            // Compute the amplitude standard deviations.
            for (int index = 0; index < amplitudeSumsArray.SampleSums.Length; index++)
            {
                currentAmplitudes[index] = 0;

                stdDevValue = amplitudeSumsArray.GetStdDevValue(index);

                if (stdDevValue * 600 >= 10000)
                {
                    outputValue = 10000;
                }
                else
                {
                    outputValue = Convert.ToInt16(stdDevValue * 600);
                }

                currentAmplitudes[index] = outputValue;
            }

            stdDevCapture.SetDataPackageIncluded(useFilteredValues ? DATA_SET_CORRECTED_AMPLITUDES : DATA_SET_RAW_AMPLITUDES);

            // Compute the distance standard deviations.
            for (int index = 0; index < distanceSumsArray.SampleSums.Length; index++)
            {
                currentDistances[index] = 0;

                stdDevValue = distanceSumsArray.GetStdDevValue(index);

                if (1000 + (stdDevValue * 60) >= 7500)
                {
                    outputValue = 7500;
                }
                else
                {
                    outputValue = 1000;
                    outputValue += Convert.ToInt16(stdDevValue * 60);
                }

                currentDistances[index] = outputValue;
            }

            stdDevCapture.SetDataPackageIncluded(useFilteredValues ? DATA_SET_CORRECTED_RADIAL_DISTANCES : DATA_SET_RAW_RADIAL_DISTANCES);

            return stdDevCapture;
        }

        // Routine to convert the provided capture data sums into std dev and save them to the output file.
        public static bool SaveStddevsFile(int imageWidth, int imageHeight,
            TOFArraySum dcs0SumArray, TOFArraySum dcs90SumArray, TOFArraySum dcs180SumArray, TOFArraySum dcs270SumArray,
            TOFArraySum amplitudeSumsArray, TOFArraySum distanceSumsArray,
            TOFArraySum XSumsArray, TOFArraySum YSumsArray, TOFArraySum ZSumsArray, String outputFileName)
        {
            float stdDevValue;

            System.IO.BinaryWriter newFile;
            try
            {
                newFile = new System.IO.BinaryWriter(new System.IO.FileStream(outputFileName, System.IO.FileMode.Create));
            }
            catch (Exception)
            {
                // Could not create the output file.
                return false;
            }

            // Check if DCS0 data is available.
            if (dcs0SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < dcs0SumArray.ArrayLength; index++)
                {
                    stdDevValue = dcs0SumArray.GetStdDevValue(index);
                    newFile.Write(Convert.ToSingle(stdDevValue));
                }
            }

            // Check if DCS90 data is available.
            if (dcs90SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < dcs90SumArray.ArrayLength; index++)
                {
                    stdDevValue = dcs90SumArray.GetStdDevValue(index);
                    newFile.Write(Convert.ToSingle(stdDevValue));
                }
            }

            // Check if DCS180 data is available.
            if (dcs180SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < dcs180SumArray.ArrayLength; index++)
                {
                    stdDevValue = dcs180SumArray.GetStdDevValue(index);
                    newFile.Write(Convert.ToSingle(stdDevValue));
                }
            }

            // Check if DCS270 data is available.
            if (dcs270SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < dcs270SumArray.ArrayLength; index++)
                {
                    stdDevValue = dcs270SumArray.GetStdDevValue(index);
                    newFile.Write(Convert.ToSingle(stdDevValue));
                }
            }

            // Check if amplitude data is available.
            if (amplitudeSumsArray.TotalSamples > 0)
            {
                for (int index = 0; index < amplitudeSumsArray.ArrayLength; index++)
                {
                    stdDevValue = amplitudeSumsArray.GetStdDevValue(index);
                    newFile.Write(Convert.ToSingle(stdDevValue));
                }
            }

            // Check if distance data is available.
            if (distanceSumsArray.TotalSamples > 0)
            {
                for (int index = 0; index < distanceSumsArray.ArrayLength; index++)
                {
                    stdDevValue = distanceSumsArray.GetStdDevValue(index);
                    newFile.Write(Convert.ToSingle(stdDevValue));
                }
            }

            // Check if X data is available.
            if (XSumsArray.TotalSamples > 0)
            {
                for (int index = 0; index < XSumsArray.ArrayLength; index++)
                {
                    stdDevValue = XSumsArray.GetStdDevValue(index);
                    newFile.Write(Convert.ToSingle(stdDevValue));
                }
            }

            // Check if Y data is available.
            if (YSumsArray.TotalSamples > 0)
            {
                for (int index = 0; index < YSumsArray.ArrayLength; index++)
                {
                    stdDevValue = YSumsArray.GetStdDevValue(index);
                    newFile.Write(Convert.ToSingle(stdDevValue));
                }
            }

            // Check if Z data is available.
            if (ZSumsArray.TotalSamples > 0)
            {
                for (int index = 0; index < ZSumsArray.ArrayLength; index++)
                {
                    stdDevValue = ZSumsArray.GetStdDevValue(index);
                    newFile.Write(Convert.ToSingle(stdDevValue));
                }
            }

            newFile.Close();

            return true;
        }

        // Routine to convert the provided capture data sums into span values and save them to the output file.
        public static bool SaveSpansFile(int imageWidth, int imageHeight,
            TOFArraySum dcs0SumArray, TOFArraySum dcs90SumArray, TOFArraySum dcs180SumArray, TOFArraySum dcs270SumArray,
            TOFArraySum amplitudeSumsArray, TOFArraySum distanceSumsArray,
            TOFArraySum XSumsArray, TOFArraySum YSumsArray, TOFArraySum ZSumsArray, String outputFileName)
        {
            Int16 spanValue;

            System.IO.BinaryWriter newFile;
            try
            {
                newFile = new System.IO.BinaryWriter(new System.IO.FileStream(outputFileName, System.IO.FileMode.Create));
            }
            catch (Exception)
            {
                // Could not create the output file.
                return false;
            }

            // Check if DCS0 data is available.
            if (dcs0SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < dcs0SumArray.ArrayLength; index++)
                {
                    spanValue = dcs0SumArray.GetSpanValue(index);
                    newFile.Write(Convert.ToInt16(spanValue));
                }
            }

            // Check if DCS90 data is available.
            if (dcs90SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < dcs90SumArray.ArrayLength; index++)
                {
                    spanValue = dcs90SumArray.GetSpanValue(index);
                    newFile.Write(Convert.ToInt16(spanValue));
                }
            }

            // Check if DCS180 data is available.
            if (dcs180SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < dcs180SumArray.ArrayLength; index++)
                {
                    spanValue = dcs180SumArray.GetSpanValue(index);
                    newFile.Write(Convert.ToInt16(spanValue));
                }
            }

            // Check if DCS270 data is available.
            if (dcs270SumArray.TotalSamples > 0)
            {
                for (int index = 0; index < dcs270SumArray.ArrayLength; index++)
                {
                    spanValue = dcs270SumArray.GetSpanValue(index);
                    newFile.Write(Convert.ToInt16(spanValue));
                }
            }

            // Check if amplitude data is available.
            if (amplitudeSumsArray.TotalSamples > 0)
            {
                for (int index = 0; index < amplitudeSumsArray.ArrayLength; index++)
                {
                    spanValue = amplitudeSumsArray.GetSpanValue(index);
                    newFile.Write(Convert.ToInt16(spanValue));
                }
            }

            // Check if distance data is available.
            if (distanceSumsArray.TotalSamples > 0)
            {
                for (int index = 0; index < distanceSumsArray.ArrayLength; index++)
                {
                    spanValue = distanceSumsArray.GetSpanValue(index);
                    newFile.Write(Convert.ToInt16(spanValue));
                }
            }

            // Check if X data is available.
            if (XSumsArray.TotalSamples > 0)
            {
                for (int index = 0; index < XSumsArray.ArrayLength; index++)
                {
                    spanValue = XSumsArray.GetSpanValue(index);
                    newFile.Write(Convert.ToInt16(spanValue));
                }
            }

            // Check if Y data is available.
            if (YSumsArray.TotalSamples > 0)
            {
                for (int index = 0; index < YSumsArray.ArrayLength; index++)
                {
                    spanValue = YSumsArray.GetSpanValue(index);
                    newFile.Write(Convert.ToInt16(spanValue));
                }
            }

            // Check if Z data is available.
            if (ZSumsArray.TotalSamples > 0)
            {
                for (int index = 0; index < ZSumsArray.ArrayLength; index++)
                {
                    spanValue = ZSumsArray.GetSpanValue(index);
                    newFile.Write(Convert.ToInt16(spanValue));
                }
            }

            newFile.Close();

            return true;
        }

        // Method to create a new capture that is difference between the "latest" and "previous" captures.
        //
        //  This is used during single-point focus (when not continuous) to highlight the differences for the motion detectors.
        public static TOFCapture CreateFocusCapture(TOFCapture latestCapture, TOFCapture previousCapture)
        {
            TOFCapture averageCapture = new TOFCapture();
            Int32 tempValue;

            averageCapture.Initialize(latestCapture._SensorParameters, latestCapture.FrameNumber);

            // Verify that both captures contain DCS values.
            if (latestCapture.HasDCSFrames == false || previousCapture.HasDCSFrames == false)
            {
                return null;
            }

            // Compute the DCS0 differences.
            for (int outputIndex = 0; outputIndex < averageCapture.DCS0.Length; outputIndex++)
            {
                try
                {
                    // The int subtraction itself cannot throw. The 30000 fallback applies only if
                    // reading the arrays fails.
                    tempValue = -(latestCapture.DCS0[outputIndex] - previousCapture.DCS0[outputIndex]);
                }
                catch (System.Exception)
                {
                    tempValue = 30000;
                }

                averageCapture.DCS0[outputIndex] = Convert.ToInt16(tempValue);
            }

            averageCapture.SetDataPackageIncluded(DATA_SET_DCS_0);

            // Compute the DCS90 differences.
            for (int outputIndex = 0; outputIndex < averageCapture.DCS90.Length; outputIndex++)
            {
                try
                {
                    tempValue = -(latestCapture.DCS90[outputIndex] - previousCapture.DCS90[outputIndex]);
                }
                catch (System.Exception)
                {
                    tempValue = 30000;
                }

                averageCapture.DCS90[outputIndex] = Convert.ToInt16(tempValue);
            }

            averageCapture.SetDataPackageIncluded(DATA_SET_DCS_90);

            // Compute the DCS180 differences.
            for (int outputIndex = 0; outputIndex < averageCapture.DCS180.Length; outputIndex++)
            {
                try
                {
                    tempValue = -(latestCapture.DCS180[outputIndex] - previousCapture.DCS180[outputIndex]);
                }
                catch (System.Exception)
                {
                    tempValue = 30000;
                }

                averageCapture.DCS180[outputIndex] = Convert.ToInt16(tempValue);
            }

            averageCapture.SetDataPackageIncluded(DATA_SET_DCS_180);

            // Compute the DCS270 differences.
            for (int outputIndex = 0; outputIndex < averageCapture.DCS270.Length; outputIndex++)
            {
                try
                {
                    tempValue = -(latestCapture.DCS270[outputIndex] - previousCapture.DCS270[outputIndex]);
                }
                catch (System.Exception)
                {
                    tempValue = 30000;
                }

                averageCapture.DCS270[outputIndex] = Convert.ToInt16(tempValue);
            }

            averageCapture.SetDataPackageIncluded(DATA_SET_DCS_270);

            return averageCapture;
        }

        // Routine to compute the "focus number" for a region of the capture.  Higher focus numbers are intended to be sharper-focused.
        //   entry: focusAreaLeft -- specifies the left pixel coordinate of the focus area (relative to capture image)
        //          focusAreaTop -- specifies the top pixel coordinate of the focus area (relative to capture image)
        //          focusAreaRight -- specifies the right pixel coordinate of the focus area (relative to capture image)
        //          focusAreaBottom -- specifies the bottom pixel coordinate of the focus area (relative to capture image)
        //          focusAreaStepSize -- specifies the size in pixels for deltas when estimating focus (larger steps should be less sensitive to simple noise)
        //          valueSelectionType -- specifies which data element to process
        //          useFilteredValues -- set to true to use the filtered values
        //          maxValueArray -- collects the largest absolute differences
        //          horizontalFlip, verticalFlip -- specify whether the coordinate space is flipped
        //          focusNumber -- used to return the computed estimate
        //          minimum, maximum -- used to return the value range found in the focus area
        //   exit: true if the focus number was successfully computed
        public bool ComputeRectangularFocusValue(int focusAreaLeft, int focusAreaTop, int focusAreaRight, int focusAreaBottom, int focusAreaStepSize,
            ValueSelectionType valueSelectionType, bool useFilteredValues, Int32MaxArray maxValueArray, bool horizontalFlip, bool verticalFlip, ref float focusNumber,
            ref float minimum, ref float maximum)
        {
            int width = Convert.ToInt32(ImageWidth);
            int height = Convert.ToInt32(ImageHeight);
            float range = 0;
            int totalValidSamples = 0;
            TOFPoint anchorPoint = null;
            TOFPoint comparePoint = null;
            Int16 anchorValue = 0;
            Int16 compareValue = 0;
            int absoluteDifference = 0;

            focusNumber = -1;
            minimum = 0;
            maximum = 0;

            // Verify the left, right set of coordinates.
            if (focusAreaLeft < 0 || focusAreaLeft >= focusAreaRight)
            {
                return false;
            }

            if (focusAreaRight <= focusAreaLeft || focusAreaRight >= width)
            {
                return false;
            }

            // Verify the top, bottom set of coordinates.
            if (focusAreaTop < 0 || focusAreaTop >= focusAreaBottom)
            {
                return false;
            }

            if (focusAreaBottom <= focusAreaTop || focusAreaBottom >= height)
            {
                return false;
            }

            // Verify a valid step size has been chosen.
            if (focusAreaStepSize < 1 || focusAreaStepSize > 10)
            {
                return false;
            }

            // Verify that the box contains a minimal amount of detected and contrasting values.
            totalValidSamples = 0;
            for (int y = focusAreaTop; y <= focusAreaBottom; y++)
            {
                for (int x = focusAreaLeft; x <= focusAreaRight; x++)
                {
                    anchorPoint = GetPoint(x, y, horizontalFlip, verticalFlip);
                    if (anchorPoint != null)
                    {
                        if (anchorPoint.GetValue(valueSelectionType, useFilteredValues, true, ref anchorValue) == true)
                        {
                            // Check if this value range has already been analyzed.
                            if (totalValidSamples > 0)
                            {
                                if (anchorValue < minimum)
                                {
                                    minimum = anchorValue;
                                }

                                if (anchorValue > maximum)
                                {
                                    maximum = anchorValue;
                                }
                            }
                            else
                            {
                                minimum = anchorValue;
                                maximum = anchorValue;
                            }

                            totalValidSamples++;
                        }
                    }
                }
            }

            // Quick sanity check on value range.
            range = maximum - minimum;
            if (range < 5)
            {
                return false;
            }

            // Only the largest ten differences are kept, so the score reflects the sharpest edges
            // and not the flat areas.
            maxValueArray.Restart(10);

            // Process the horizontal lines.
            for (int y = focusAreaTop; y <= focusAreaBottom; y++)
            {
                // Pairs are compared focusAreaStepSize pixels apart in both directions. With a
                // step of 2, x is compared with x+2 up to right-2.
                for (int x = focusAreaLeft; x <= focusAreaRight - focusAreaStepSize; x++)
                {
                    // Determine origin and compare pixels.
                    anchorPoint = GetPoint(x, y, horizontalFlip, verticalFlip);
                    comparePoint = GetPoint(x + focusAreaStepSize, y, horizontalFlip, verticalFlip);

                    if (anchorPoint != null && comparePoint != null)
                    {
                        // Check for valid points.
                        if (anchorPoint.GetValue(valueSelectionType, useFilteredValues, true, ref anchorValue) == true &&
                            comparePoint.GetValue(valueSelectionType, useFilteredValues, true, ref compareValue) == true)
                        {
                            absoluteDifference = Math.Abs(anchorValue - compareValue);
                            maxValueArray.AddValue(absoluteDifference);
                        }
                    }
                }
            }

            // Process the vertical lines.
            for (int x = focusAreaLeft; x <= focusAreaRight; x++)
            {
                for (int y = focusAreaTop; y <= focusAreaBottom - focusAreaStepSize; y++)
                {
                    // Determine origin and compare pixels.
                    anchorPoint = GetPoint(x, y, horizontalFlip, verticalFlip);
                    comparePoint = GetPoint(x, y + focusAreaStepSize, horizontalFlip, verticalFlip);

                    if (anchorPoint != null && comparePoint != null)
                    {
                        // Check for valid points.
                        if (anchorPoint.GetValue(valueSelectionType, useFilteredValues, true, ref anchorValue) == true &&
                            comparePoint.GetValue(valueSelectionType, useFilteredValues, true, ref compareValue) == true)
                        {
                            absoluteDifference = Math.Abs(anchorValue - compareValue);
                            maxValueArray.AddValue(absoluteDifference);
                        }
                    }
                }
            }

            // Verify that sufficient differencese were detected.
            if (maxValueArray.TotalValues < 1)
            {
                return false;
            }

            // Result is simply the average of the accepted values.
            focusNumber = Convert.ToSingle(maxValueArray.Average);

            return true;
        }

        // Helper method to fill values along a circular ring.  Designed to numerically evaluate the roundness of objects.
        //   entry: centerX, centerY -- specify pixel coordinates of the center point
        //          radius -- specifies the radius of the circle to evaluate
        //          flippedHorizontal -- set to true if the image should be flipped horizontally
        //          flippedVertical -- set to true if the image should be flipped vertically
        //          values -- the resizable list that will be filled by this function.
        //   return: false if it found nothing useful.
        private bool ComputeImatestRing(int centerX, int centerY, int radius, bool flippedHorizontal, bool flippedVertical,
            bool useFilteredValues, List<Int16> values)
        {
            TOFPoint targetPoint;
            Int16 targetValue;
            int x = 0;
            int y = 0;
            int previousX = -1;
            int previousY = -1;

            // Decreasing in smaller steps of degree increases the quality of the measurement (1.00)
            for (double angleDegrees = 0.00; angleDegrees <= 359.90; angleDegrees += 0.10)
            {
                // Starting to use the round method only helps in rare occasions.
                x = centerX + Convert.ToInt32(Math.Round((Convert.ToDouble(radius) * Math.Cos(2.00 * Math.PI * (angleDegrees / 360.00)))));
                y = centerY + Convert.ToInt32(Math.Round((Convert.ToDouble(radius) * Math.Sin(2.00 * Math.PI * (angleDegrees / 360.00)))));

                // This does cut down some repeat sampling.
                if (x != previousX || y != previousY)
                {
                    targetPoint = this.GetPoint(x, y, flippedHorizontal, flippedVertical);
                    if (targetPoint != null)
                    {
                        // Retreive the amplitude or filtered amplitude value.
                        if (useFilteredValues == true)
                        {
                            targetValue = targetPoint.FilteredAmplitude;
                        }
                        else
                        {
                            targetValue = targetPoint.Amplitude;
                        }
                    }
                    else
                    {
                        targetValue = 0;
                    }

                    // We successfully found a point on the ring.
                    values.Add(targetValue);

                    previousX = x;
                    previousY = y;
                }
            }

            return true;
        }

        // Helper method to compute statistics for a set of ring values.  Designed to numerically determine how circular this is.
        public static bool ComputeImatestRingStats(List<Int16> ringValues, out int minimum, out int maximum, out int average, out int peaks)
        {
            long sum = 0;
            int value;
            int validSamples = 0;
            int previousValue = 0;
            int totalPeaks = 0;
            int totalVallies = 0;
            int peakLength = 0;

            minimum = 0;
            maximum = 0;
            average = 0;
            peaks = 0;

            // Verify that there were sufficient samples.
            if (ringValues.Count < 50)
            {
                return false;
            }

            // Count the total number of valid samples, compute the average amplitude detected
            for (int index = 0; index < ringValues.Count; index++)
            {
                value = ringValues[index];

                if (value > 0)
                {
                    if (validSamples > 0)
                    {
                        if (value < minimum)
                        {
                            minimum = value;
                        }
                        if (value > maximum)
                        {
                            maximum = value;
                        }
                    }
                    else
                    {
                        minimum = value;
                        maximum = value;
                    }

                    sum += value;
                    validSamples++;
                }
            }

            // Verify that there were sufficient samples.
            if (validSamples < 50)
            {
                return false;
            }

            // Compute the average of the valid values.
            average = Convert.ToInt32(sum / validSamples);

            totalPeaks = 0;
            totalVallies = 0;
            peakLength = 0;
            validSamples = 0;

            // Now count the peaks and vallies.
            for (int index = 0; index < ringValues.Count; index++)
            {
                value = ringValues[index];

                if (value > 0)
                {
                    // Process the first value.  This sets a baseline for tracking.
                    if (validSamples <= 0)
                    {
                        previousValue = value;
                    }
                    // The values are increasing.
                    else if (value > previousValue)
                    {
                        if (peakLength < 0)
                        {
                            // Verify that this transition was large enough.
                            if (peakLength <= -2)
                            {
                                totalVallies++;
                            }

                            peakLength = 0;
                        }
                        peakLength++;
                    }
                    // The values are descending.
                    else if (value < previousValue)
                    {
                        if (peakLength > 0)
                        {
                            // Verify that this transition was large enough.
                            if (peakLength >= 2)
                            {
                                totalPeaks++;
                            }
                            peakLength = 0;
                        }
                        peakLength--;
                    }

                    validSamples++;
                    previousValue = value;
                }
            }

            // Return the total number of peaks and vallies.
            peaks = totalPeaks + totalVallies;

            return true;
        }

        // Routine to generate image focus characteristics compatible with Imatest quality scoring.
        public bool ComputeImatestFocusData(int centerX, int centerY, int innerRadius, int outerRadius,
            bool flippedHorizontal, bool flippedVertical, bool useFilteredValues, List<List<Int16>> ringValuesList)
        {
            int totalRings = outerRadius - innerRadius + 1;

            // Check if the number of rings does not match.
            if (ringValuesList.Count != totalRings)
            {
                ringValuesList.Clear();

                // Resize to be the same to overwrite any past data in this buffer.
                for (int index = 0; index < totalRings; index++)
                {
                    ringValuesList.Add(new List<Int16>());
                }
            }
            else
            {
                // Clear out the old values.
                for (int index = 0; index < totalRings; index++)
                {
                    ringValuesList[index].Clear();
                }
            }

            // Start with the outerradius and work in.
            // This orients the results to match Imatest.
            for (int index = 0; index < totalRings; index++)
            {
                ComputeImatestRing(centerX, centerY, outerRadius - index, flippedHorizontal, flippedVertical, useFilteredValues, ringValuesList[index]);
            }

            return true;
        }

        // Method to compute the numerical value for a datum on the image.  Square dimensions are required (width == height).
        //   entry: pixelX -- specifies the middle of the datum x coordinate
        //          pixelY -- specifies the middle of the datum y coordinate
        //          datumSizePixels --  specifies distance from center of the datum to one row of it
        //          minimumSamples -- specifies the minimum number of valid samples required to make a datum determination
        //          flippedHorizontal-- specifies whether to flip coordinate space horizontally
        //          flippedVertical = specifies whether to flip coordinate space vertically
        //          radialDistanceMM -- if method succeeds, this holds the average radial distance in millimeters
        //          xMM,yMM,zMM -% if method succeeds, thes hold the average X, Y, Z points in millimeters
        //   return: true if it succeeds
        public bool ComputeDatum(int pixelX, int pixelY, int datumSizePixels, int minimumSamples,
                        bool horizontalFlipped, bool verticalFlipped, bool useFilteredValues,
            ref double amplitude, ref double radialDistanceMM, ref double xMM, ref double yMM, ref double zMM,
            ref double totalInvalidPixels)
        {
            TOFPoint samplePoint;
            Int32 amplitudeSum = 0;
            Int32 distanceSum = 0;
            Int32 xSum = 0;
            Int32 ySum = 0;
            Int32 zSum = 0;
            Int16 amplitudeValue;
            Int16 distanceValue;
            Int16 xValue;
            Int16 yValue;
            Int16 zValue;
            int totalSamples = 0;

            // Initialize the return values.
            amplitude = -1.00;
            radialDistanceMM = -1.00;
            xMM = -1.00;
            yMM = -1.00;
            zMM = -1.00;
            totalInvalidPixels = 0.00;

            // Verify that the request is within bounds.
            if ((pixelX - datumSizePixels) < 0 || (pixelX + datumSizePixels) >= ImageWidth)
            {
                return false;
            }

            if (pixelY - datumSizePixels < 0 || (pixelY + datumSizePixels) >= ImageHeight)
            {
                return false;
            }

            // No samples yet...
            amplitudeSum = 0;
            distanceSum = 0;
            xSum = 0;
            ySum = 0;
            zSum = 0;
            totalSamples = 0;

            // Visit the box in the datum.
            for (int x = pixelX - datumSizePixels; x < (pixelX + datumSizePixels); x++)
            {
                for (int y = pixelY - datumSizePixels; y < (pixelY + datumSizePixels); y++)
                {
                    samplePoint = GetPoint(x, y, horizontalFlipped, verticalFlipped);
                    if (samplePoint != null)
                    {
                        // Get amplitude from the sample point.
                        if (useFilteredValues == true)
                        {
                            amplitudeValue = samplePoint.FilteredAmplitude;
                            distanceValue = samplePoint.FilteredDistance;
                            xValue = samplePoint.FilteredX;
                            yValue = samplePoint.FilteredY;
                            zValue = samplePoint.FilteredZ;
                        }
                        else
                        {
                            amplitudeValue = samplePoint.Amplitude;
                            distanceValue = samplePoint.Distance;
                            xValue = samplePoint.X;
                            yValue = samplePoint.Y;
                            zValue = samplePoint.Z;
                        }

                        // Verify valid amplitude
                        if (amplitudeValue > 0 || distanceValue > 0 || zValue > 0)
                        {
                            // Add amplitude to the sum.
                            amplitudeSum += amplitudeValue;

                            // Add radial distance to the sum.
                            distanceSum += distanceValue;

                            // Add x component to the sum.
                            xSum += xValue;

                            // Add y component to the sum.
                            ySum += yValue;

                            // Add z component to the sum.
                            zSum += zValue;

                            totalSamples++;
                        }
                        else
                        {
                            totalInvalidPixels = totalInvalidPixels + 1;
                        }
                    }
                }
            }

            // Only update output values if sufficient data was accumulated.
            if (totalSamples >= minimumSamples)
            {
                // The integer sums are divided before the conversion to double, so averages are
                // truncated. For example, 10 / 4 gives 2.0.
                amplitude = Convert.ToDouble(amplitudeSum / totalSamples);
                radialDistanceMM = Convert.ToDouble(distanceSum / totalSamples);
                xMM = Convert.ToDouble(xSum / totalSamples);
                yMM = Convert.ToDouble(ySum / totalSamples);
                zMM = Convert.ToDouble(zSum / totalSamples);
            }

            return (totalSamples >= minimumSamples);
        }

        // Method to compute the angle between two points.
        //   entry: pixelX1.  pixelY1 -- specify the first point location in pixel units
        //          pixelX2, pixelY2 -- specify the second point location in pixel units
        //          valueSelection -- specifies the point in TOF space to sample (amplitude, radial distance or Z)
        //          angleDegrees -- the computed angle, if successful
        //   return: true if the angle was computed successfully
        public bool ComputeAngle3D(int pixelX1, int PixelY1, int pixelX2, int pixelY2, int datumSizePixels,
            bool horizontalFlipped, bool verticalFlipped,ValueSelectionType valueSelection, bool useFilteredValues, ref double angleDegrees)
        {
            double amplitudeA = 0.00;
            double distanceA = 0.00;
            double xA = 0.00;
            double yA = 0.00;
            double zA = 0.00;
            double amplitudeB = 0.00;
            double distanceB = 0.00;
            double xB = 0.00;
            double yB = 0.00;
            double zB = 0.00;
            double deltaY = 0.00;
            double deltaZ = 0.00;

            angleDegrees = 0.00;

            double totalInvalidPixels = 0.00;

            if (ComputeDatum(pixelX1, PixelY1, datumSizePixels, 3, horizontalFlipped, verticalFlipped,
                useFilteredValues, ref amplitudeA, ref distanceA, ref xA, ref yA, ref zA, ref totalInvalidPixels) != true)
            {
                return false;
            }

            if (ComputeDatum(pixelX2, pixelY2, datumSizePixels, 3, horizontalFlipped, verticalFlipped,
                useFilteredValues, ref amplitudeB, ref distanceB, ref xB, ref yB, ref zB, ref totalInvalidPixels) != true)
            {
                return false;
            }

            // Use the amplitude measurement.
            if (valueSelection == ValueSelectionType.AMPLITUDE)
            {
                deltaZ = amplitudeB - amplitudeA;
                deltaY = Math.Sqrt(Math.Pow(Convert.ToDouble(pixelX2 - pixelX1), 2.00) + Math.Pow(Convert.ToDouble(pixelY2 - PixelY1), 2.00));
                angleDegrees = (180.00 / Math.PI) * Math.Atan2(deltaZ, deltaY);
                return true;
            }

            // Use the radial distance measurement.
            if (valueSelection == ValueSelectionType.DISTANCE_RADIAL)
            {
                deltaZ = distanceB - distanceA;
                deltaY = Math.Sqrt(Math.Pow(Convert.ToDouble(pixelX2 - pixelX1), 2.00) + Math.Pow(Convert.ToDouble(pixelY2 - PixelY1), 2.00));
                angleDegrees = (180.00 / Math.PI) * Math.Atan2(deltaZ, deltaY);
                return true;
            }

            // Use the estimated point Z component.
            if (valueSelection == ValueSelectionType.POINT_Z)
            {
                deltaZ = zB - zA;
                deltaY = Math.Sqrt(Math.Pow(xB - xA, 2.00) + Math.Pow(yB - yA, 2.00));
                angleDegrees = (180.00 / Math.PI) * Math.Atan2(deltaZ, deltaY);
                return true;
            }

            return false;
        }

        // Helper method to render a shade color in a datum box.
        //   entry: pixelX, pixelY -- specify the center point of the datum taken
        //          datumSize -- specifies the square size of the box
        //          shadeCode -- specifies what to render
        //          surfaceErrorMap -- specifies the buffer to render into
        private void RenderDatumShading(int pixelX, int pixelY, int datumSizePixels, byte shadeCode, byte[,] surfaceErrorMap)
        {
            // Visit the box in the datum.
            for (int validateY = pixelY - datumSizePixels; validateY <= pixelY + datumSizePixels; validateY++)
            {
                for (int validateX = pixelX - datumSizePixels; validateX <= pixelX + datumSizePixels; validateX++)
                {
                    surfaceErrorMap[validateY, validateX] = shadeCode;
                }
            }
        }

        // Method to validate the slope between two datums.
        //   entry: pixelX1, pixelY1, pixelX2, pixelY2 -- specify the two pixel locations to compare for a slope
        //          datumSizePixels -- specifies the square subset used to produce the average value at each point being validated
        //          horizontalFlipped -- specifies whether the coordinate space has been flipped horizontally
        //          verticalFlipped -- specifies whether the coordinate space has been flipped vertically
        //          valueSelection -- allows amplitude or distance to be used in the calculations
        //          maximumAllowedAngleDegrees -- specifies the largest angle that is allowed
        //          angleDegrees -- returns the computed angle
        //   return: SURFACE_MAP_CODE_GOOD if the slope computation is acceptable
        private byte VerifySlope(int pixelX1, int pixelY1, int pixelX2, int pixelY2, int datumSize,
            bool horizontalFlipped, bool verticalFlipped, ValueSelectionType valueSelection, bool useFilteredValues, double maximumAllowedAngleDegrees,
            ref double angleDegrees)
        {
            // Initialize invalid case.
            angleDegrees = 0.00;

            if (ComputeAngle3D(pixelX1, pixelY1, pixelX2, pixelY2, datumSize, horizontalFlipped, verticalFlipped, valueSelection, useFilteredValues ,ref angleDegrees) != true)
            {
                return TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_INVALID;
            }

            // Check if angle is within range.
            if (Math.Abs(angleDegrees) > maximumAllowedAngleDegrees)
            {
                return TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_SLOPE;
            }

            return TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_GOOD;
        }

        // Method to generate a surface error map of the capture.
        //   entry: targetValue -- specifies the constant target to check for
        //          exteriorBorderPixels -- specifies how much of the cabinet to avoid checking (to get past trouble spots)
        //          interiorTolerance -- specifies the variance threshold to be expected for uniformity measurements.
        //          exteriorTolerance -- specifies the variance threshold to be expected along the border
        //          datumSizePixels -- specifies the size of datums to sample around center out from anchor points.
        //          slopeToleranceDegrees -- specifies the largest slope datum testing specimens to allow before ruling out the cabinet quality
        //          stepTolerance -- specifies the largest step between neighbouring datums to allow
        //          invalidsPercentage -- returns a summary of the percentage of invalid points in the collection
        //          interiorGoodPercentage -- returns a summary of the percentage of good points on the interior
        //          exteriorGoodPercentage -- returns a summary of the percentage of good points on the exterior
        //          worstSlopeAngleDegrees -- returns the largest slope angle detected
        //          worstStepSize -- returns the largest step detected
        //          surfaceErrorMap -- returns a grid sized to the cabinet (offset from the actual capture by the top, left values provided) that has colorizations according to test results
        public void GenerateSurfaceErrorMap(int targetValue, int exteriorBorderPixels, int interiorTolerance, int exteriorTolerance, int datumSizePixels,
            double slopeToleranceDegrees, int stepTolerance, ValueSelectionType valueSelection, bool useFilteredValues, bool horizontalFlipped, bool verticalFlipped,
        ref byte[,] surfaceErrorMap, ref double invalidsPercentage, ref double interiorGoodPercentage, ref double exteriorGoodPercentage, ref double worstSlopeAngleDegrees, ref int worstStepSize)
        {
            TOFPoint sourcePoint = null;
            bool isOuterEdge = false;
            bool isRowOuterEdge = false;
            bool isColumnOuterEdge = false;
            int testingTolerance = 0;
            int calculatedValue;
            int x;
            int y;
            int rightColumn;
            int bottomRow;
            int upperRightColumn;
            int lowerRightRow;
            double sampleValueB = 0.00;
            double sampleValueC = 0.00;
            double sampleValueD = 0.00;
            double sampleValueE = 0.00;
            double sampleValueF = 0.00;
            double sampleValueG = 0.00;
            double sampleValueH = 0.00;
            double sampleValueI = 0.00;
            double sampleValueJ = 0.00;
            double sampleValueK = 0.00;
            double sampleValueL = 0.00;
            double sampleValueM = 0.00;
            double angle = 0.00;
            int stepSize;
            byte checkResult;
            double totalPixels = Convert.ToInt32(ImageHeight * ImageWidth);
            double totalInvalidPixels = 0.00;
            double totalInteriorPixels = 0.00;
            double totalExteriorPixels = 0.00;
            double totalGoodInteriorPixels = 0.00;
            double totalGoodExteriorPixels = 0.00;

            if (surfaceErrorMap == null)
            {
                surfaceErrorMap = new byte[ImageHeight, ImageWidth];
            }
            else if (surfaceErrorMap.GetUpperBound(0) != ImageHeight - 1 || surfaceErrorMap.GetUpperBound(1) != ImageWidth - 1)
            {
                surfaceErrorMap = new byte[ImageHeight, ImageWidth];
            }

            // Process each point.
            for (y = 0; y < ImageHeight; y++)
            {
                isRowOuterEdge = false;
                // A border of 5 on a 60-row image marks rows 0-4 and 56-59 as exterior. The lower
                // edge uses >, so it is one row narrower than "the last 5 rows".
                if (y < exteriorBorderPixels || (y + exteriorBorderPixels) > ImageHeight)
                {
                    isRowOuterEdge = true;
                }

                for (x = 0; x < ImageWidth; x++)
                {
                    isColumnOuterEdge = false;
                    if (x < exteriorBorderPixels || (x + exteriorBorderPixels) > ImageWidth)
                    {
                        isColumnOuterEdge = true;
                    }

                    isOuterEdge = isRowOuterEdge | isColumnOuterEdge;

                    // Choose between testing at the edge of the cabinet and the interior of the cabinet.
                    if (isOuterEdge == true)
                    {
                        testingTolerance = exteriorTolerance;
                        totalExteriorPixels++;
                    }
                    else
                    {
                        testingTolerance = interiorTolerance;
                        totalInteriorPixels++;
                    }

                    // Calculate the absolute difference of the selected data set.
                    sourcePoint = GetPoint(x, y, horizontalFlipped, verticalFlipped);
                    if (sourcePoint != null)
                    {
                        // Select the data element to return.
                        calculatedValue = 0;
                        if (useFilteredValues == true)
                        {
                            if (valueSelection == ValueSelectionType.AMPLITUDE)
                            {
                                calculatedValue = Convert.ToInt32(sourcePoint.FilteredAmplitude);
                            }
                            else if (valueSelection == ValueSelectionType.DISTANCE_RADIAL)
                            {
                                calculatedValue = Convert.ToInt32(sourcePoint.FilteredDistance);
                            }
                            else if (valueSelection == ValueSelectionType.POINT_Z)
                            {
                                calculatedValue = Convert.ToInt32(sourcePoint.FilteredZ);
                            }
                        }
                        else
                        {
                            if (valueSelection == ValueSelectionType.AMPLITUDE)
                            {
                                calculatedValue = Convert.ToInt32(sourcePoint.Amplitude);
                            }
                            else if (valueSelection == ValueSelectionType.DISTANCE_RADIAL)
                            {
                                calculatedValue = Convert.ToInt32(sourcePoint.Distance);
                            }
                            else if (valueSelection == ValueSelectionType.POINT_Z)
                            {
                                calculatedValue = Convert.ToInt32(sourcePoint.Z);
                            }
                        }

                        // Verify the value exists.
                        if (calculatedValue <= 0)
                        {
                            surfaceErrorMap[y, x] = TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_INVALID;
                            totalInvalidPixels = totalInvalidPixels + 1.00;

                            // Invalid pixels are removed from their interior or exterior total, so
                            // the good percentages count only pixels that had data.
                            if (isOuterEdge == true)
                            {
                                totalExteriorPixels = totalExteriorPixels - 1.00;
                            }
                            else
                            {
                                totalInteriorPixels = totalInteriorPixels - 1.00;
                            }
                        }
                        // Check against an upper test target.
                        else if ((calculatedValue - targetValue) > testingTolerance)
                        {
                            surfaceErrorMap[y, x] = TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_DISTANCE_FAR;
                        }
                        // Check against a lower test target.
                        else if ((targetValue - calculatedValue) > testingTolerance)
                        {
                            surfaceErrorMap[y, x] = TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_DISTANCE_NEAR;
                        }
                        else
                        {
                            // This is a good data point.
                            surfaceErrorMap[y, x] = TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_GOOD;

                            if (isOuterEdge == true)
                            {
                                totalGoodExteriorPixels++;
                            }
                            else
                            {
                                totalGoodInteriorPixels++;
                            }
                        }
                    }
                    else
                    {
                        surfaceErrorMap[y, x] = TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_ILLEGAL;
                    }
                }
            }

            // Horizontal Tests
            upperRightColumn = System.Convert.ToInt32((2 * exteriorBorderPixels) + datumSizePixels);
            lowerRightRow = System.Convert.ToInt32((2 * exteriorBorderPixels) + datumSizePixels);
            rightColumn = System.Convert.ToInt32(ImageWidth - ((2 * exteriorBorderPixels) + datumSizePixels) - 1);
            bottomRow = System.Convert.ToInt32(ImageHeight - ((2 * exteriorBorderPixels) + datumSizePixels) - 1);
            worstSlopeAngleDegrees = 0.00;

            // From the top left corner going right.
            checkResult = VerifySlope(upperRightColumn, lowerRightRow, rightColumn, lowerRightRow, datumSizePixels,
                horizontalFlipped, verticalFlipped, valueSelection, useFilteredValues, slopeToleranceDegrees, ref angle);
            if (checkResult == TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_SLOPE)
            {
                RenderDatumShading(upperRightColumn, lowerRightRow, datumSizePixels, checkResult, surfaceErrorMap);
                RenderDatumShading(rightColumn, lowerRightRow, datumSizePixels, checkResult, surfaceErrorMap);
            }
            // The worst angle is taken from the absolute value, as in VerifySlope.
            if (Math.Abs(angle) > worstSlopeAngleDegrees)
            {
                worstSlopeAngleDegrees = Math.Abs(angle);
            }

            checkResult = VerifySlope(upperRightColumn, bottomRow, rightColumn, bottomRow, datumSizePixels,
                horizontalFlipped, verticalFlipped, valueSelection, useFilteredValues, slopeToleranceDegrees, ref angle);
            if (checkResult == TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_SLOPE)
            {
                RenderDatumShading(upperRightColumn, bottomRow, datumSizePixels, checkResult, surfaceErrorMap);
                RenderDatumShading(rightColumn, bottomRow, datumSizePixels, checkResult, surfaceErrorMap);
            }
            if (Math.Abs(angle) > worstSlopeAngleDegrees)
            {
                worstSlopeAngleDegrees = Math.Abs(angle);
            }

            // Vertical Tests
            checkResult = VerifySlope(upperRightColumn, lowerRightRow, upperRightColumn, bottomRow, datumSizePixels,
                horizontalFlipped, verticalFlipped, valueSelection, useFilteredValues, slopeToleranceDegrees, ref angle);
            if (checkResult == TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_SLOPE)
            {
                RenderDatumShading(upperRightColumn, lowerRightRow, datumSizePixels, checkResult, surfaceErrorMap);
                RenderDatumShading(upperRightColumn, bottomRow, datumSizePixels, checkResult, surfaceErrorMap);
            }
            if (Math.Abs(angle) > worstSlopeAngleDegrees)
            {
                worstSlopeAngleDegrees = Math.Abs(angle);
            }

            checkResult = VerifySlope(rightColumn, lowerRightRow, rightColumn, bottomRow, datumSizePixels,
                horizontalFlipped, verticalFlipped, valueSelection, useFilteredValues, slopeToleranceDegrees, ref angle);
            if (checkResult == TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_SLOPE)
            {
                RenderDatumShading(rightColumn, lowerRightRow, datumSizePixels, checkResult, surfaceErrorMap);
                RenderDatumShading(rightColumn, bottomRow, datumSizePixels, checkResult, surfaceErrorMap);
            }
            if (Math.Abs(angle) > worstSlopeAngleDegrees)
            {
                worstSlopeAngleDegrees = Math.Abs(angle);
            }

            // Diagonal Tests
            checkResult = VerifySlope(upperRightColumn, lowerRightRow, rightColumn, bottomRow, datumSizePixels,
                horizontalFlipped, verticalFlipped, valueSelection, useFilteredValues, slopeToleranceDegrees, ref angle);
            if (checkResult == TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_SLOPE)
            {
                RenderDatumShading(upperRightColumn, lowerRightRow, datumSizePixels, checkResult, surfaceErrorMap);
                RenderDatumShading(rightColumn, bottomRow, datumSizePixels, checkResult, surfaceErrorMap);
            }
            if (Math.Abs(angle) > worstSlopeAngleDegrees)
            {
                worstSlopeAngleDegrees = Math.Abs(angle);
            }

            checkResult = VerifySlope(rightColumn, lowerRightRow, upperRightColumn, bottomRow, datumSizePixels,
                horizontalFlipped, verticalFlipped, valueSelection, useFilteredValues, slopeToleranceDegrees, ref angle);
            if (checkResult == TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_SLOPE)
            {
                RenderDatumShading(rightColumn, lowerRightRow, datumSizePixels, checkResult, surfaceErrorMap);
                RenderDatumShading(upperRightColumn, bottomRow, datumSizePixels, checkResult, surfaceErrorMap);
            }
            if (Math.Abs(angle) > worstSlopeAngleDegrees)
            {
                worstSlopeAngleDegrees = Math.Abs(angle);
            }


            // Step size check -- increasing / decreasing value from the each side to the other.
            // This only works if the captured target has recognizable points outside of the cabinet.
            worstStepSize = 0;
            // The step check pairs datums 8 pixels apart along each row, moving 4 rows at a time.
            // Columns start at 3 and anything at or inside the border is skipped, as is a pair
            // with a datum of too few valid pixels.
            for (y = exteriorBorderPixels; (y + 8 + datumSizePixels + exteriorBorderPixels) + 1 < ImageHeight; y += 4)
            {
                for (x = 3; (x + 8 + datumSizePixels + exteriorBorderPixels + 1) < ImageWidth; x += 8)
                {
                    if (x - 1 <= exteriorBorderPixels)
                    {
                        continue;
                    }

                    // Create a 1 pixel wide comparision to speed up the process.
                    if (ComputeDatum(x, y, 1, 3, horizontalFlipped, verticalFlipped, useFilteredValues, ref sampleValueB, ref sampleValueC, ref sampleValueD, ref sampleValueE, ref sampleValueF, ref sampleValueG) != true)
                    {
                        continue;
                    }

                    if (ComputeDatum(x + 8, y, 1, 3, horizontalFlipped, verticalFlipped, useFilteredValues, ref sampleValueH, ref sampleValueI, ref sampleValueJ, ref sampleValueK, ref sampleValueL, ref sampleValueM) != true)
                    {
                        continue;
                    }

                    // Select the data element to return.
                    if (valueSelection == ValueSelectionType.AMPLITUDE)
                    {
                        stepSize = Math.Abs(Convert.ToInt32(sampleValueH - sampleValueB));
                    }
                    else if (valueSelection == ValueSelectionType.DISTANCE_RADIAL)
                    {
                        stepSize = Math.Abs(Convert.ToInt32(sampleValueI - sampleValueC));
                    }
                    else if (valueSelection == ValueSelectionType.POINT_Z)
                    {
                        stepSize = Math.Abs(Convert.ToInt32(sampleValueL - sampleValueF));
                    }
                    else
                    {
                        continue;
                    }

                    if (stepSize > stepTolerance)
                    {
                        RenderDatumShading(x, y, 1, TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_STEP, surfaceErrorMap);
                        RenderDatumShading(x + 8, y, 1, TOF3DLibrary.TOFCapture.SURFACE_MAP_CODE_BAD_STEP, surfaceErrorMap);
                    }

                    if (stepSize > worstStepSize)
                    {
                        worstStepSize = stepSize;
                    }

                }
            }

            // The invalid percentage uses all image pixels as the base, while the good percentages
            // use only the valid pixels in their own region.
            invalidsPercentage = (totalInvalidPixels / totalPixels) * 100.00;
            if (totalInteriorPixels > 0)
            {
                interiorGoodPercentage = (totalGoodInteriorPixels / totalInteriorPixels) * 100.00;
            }
            else
            {
                interiorGoodPercentage = 0.00;
            }

            if (totalExteriorPixels > 0)
            {
                exteriorGoodPercentage = (totalGoodExteriorPixels / totalExteriorPixels) * 100.00;
            }
            else
            {
                exteriorGoodPercentage = 0.00;
            }

            return;
        }
    }
}

using System;


namespace TOF3DLibrary {

    /// <summary>
    /// TOFHistogram class (container for histogram data computed from TOF values). 
    /// </summary>
    public class TOFHistogram {
        private int _CaptureID;
        private string _ID = "";
        private string _UnitsID = "";
        private int _MinimumValue;
        private int _MaximumValue;
        private int _BinSize;
        private int _TotalBins;
        private int[] _Bins;
        private int _TotalEntries;
        private int _PeakBinCount;
        private int _PeakBinIndex;
        private int _NormalizingBinCount;



        /// <summary>
        /// Constructor
        /// </summary>
        public TOFHistogram() {
        }


        /// <summary>
        /// Get capture ID
        /// </summary>
        public int CaptureID {
            get { return(_CaptureID); }
        }


        /// <summary>
        /// Get ID
        /// </summary>
        public string ID {
            get { return (_ID); }
        }


        /// <summary>
        /// Get Units ID
        /// </summary>
        public string UnitsID {
            get { return (_UnitsID); }
        }


        /// <summary>
        /// Get Minmum value used for binning
        /// </summary>
        public int MinimumValue {
            get { return (_MinimumValue); }
        }


        /// <summary>
        /// Get maximum value used for binning
        /// </summary>
        public int MaximumValue {
            get { return (_MaximumValue); }
        }


        /// <summary>
        /// Get given bin size
        /// </summary>
        public int BinSize {
            get { return (_BinSize); }
        }


        /// <summary>
        /// Get total number of bins
        /// </summary>
        public int TotalBins {
            get { return (_TotalBins); }
        }


        /// <summary>
        /// Get binned data
        /// </summary>
        public int[] Bins {
            get { return (_Bins); }
        }


        /// <summary>
        /// Get total number of entries in max - min + 1 (total range)
        /// </summary>
        public int TotalEntries {
            get { return (_TotalEntries); }
        }


        /// <summary>
        /// Get Peak Bin Count
        /// </summary>
        public int PeakBinCount {
            get { return (_PeakBinCount); }
        }


        /// <summary>
        /// Index of the peak bin
        /// </summary>
        public int PeakBinIndex {
            get { return (_PeakBinIndex); }
        }

        /// <summary>
        /// Get suggested count to use as count normalizing refernce (no count will exceed 100%)
        /// </summary>
        public int NormalizingBinCount {
            get { return (_NormalizingBinCount); }
        }


        /// <summary>
        /// Get bin histogram data
        /// </summary>
        /// <param name="array"></param>
        public void ComputeHistogram(int captureID, string ID, string unitsID, int minimumValue, int maximumValue, int binSize, Int16[] array, int totalEntries) {
            // Bins the first totalEntries values of array into bins of binSize over [minimumValue,
            // maximumValue] inclusive, then finds the peak bin and a normalizing count. binSize
            // must be positive.
            int bindex = 0;
            int ivalue;
            int nextHigestCount;

            // Identity fields are stored even when array is null, so a null call still relabels
            // the previous bins.
            _CaptureID = captureID;
            _ID = ID;
            _UnitsID = unitsID;
            // Guard!
            if (array == null)
                return;
            // See if we need to update the buffer
            if (_MinimumValue != minimumValue || _MaximumValue != maximumValue || _BinSize != binSize) {
                // Book keeping 
                _MinimumValue = minimumValue;
                // Bins are reallocated only when the range or size changes; otherwise the same
                // array is cleared and reused, so callers holding Bins see it change.
                _MaximumValue = maximumValue;
                _BinSize = binSize;
                // Total bins
                int binCount = (_MaximumValue - _MinimumValue + 1) / _BinSize;
                if ((binCount * _BinSize) < (_MaximumValue - _MinimumValue + 1))
                    binCount++;
                _TotalBins = binCount;
                // Create empty bins
                _Bins = new int[_TotalBins];
            }
            // Clear the array
            System.Array.Clear(Bins, 0, _TotalBins);
            // Initialize entry count
            _TotalEntries = 0;
            // totalEntries must not exceed array.Length. Values outside the range are dropped and
            // not counted.
            for (int x = 0; x < totalEntries; x++) {
                // get value
                ivalue = array[x];
                // see if we make the cut 
                if (ivalue >= _MinimumValue && ivalue <= _MaximumValue) {
                    // compute bin index
                    bindex = (ivalue - _MinimumValue) / _BinSize;
                    // accumulate entry
                    _Bins[bindex] = _Bins[bindex] + 1;
                    // Book keeping
                    _TotalEntries++;
                }
            }
            // Now track peak bin
            nextHigestCount = Bins[0];
            // Needs at least one bin; this is the first one.
            _PeakBinCount = Bins[0];
            _PeakBinIndex = 0;
            // Tracks the highest and second-highest bin counts in a single pass; when a new peak
            // appears, the old peak becomes the runner-up.
            for (int x = 1; x < _TotalBins; x++) {
                ivalue = Bins[x];
                if (ivalue > _PeakBinCount) {
                    if (_PeakBinCount > nextHigestCount) {
                        nextHigestCount = _PeakBinCount;
                        bindex = _PeakBinIndex;
                    }
                    _PeakBinCount = ivalue;
                    _PeakBinIndex = x;
                } else {
                    if (ivalue > nextHigestCount) {
                        nextHigestCount = ivalue;
                    }
                }
            }
            // Determine best normalizing count
            if (nextHigestCount * 2 < _PeakBinCount) {
                // A lone spike more than twice the runner-up is capped near the runner-up so other
                // bins stay visible. Example: peak 1000, next 100 gives 100 + 900/20 = 145. Bins
                // above this count exceed 100%.
                _NormalizingBinCount = nextHigestCount + (_PeakBinCount - nextHigestCount) / 20;
            } else {
                _NormalizingBinCount = _PeakBinCount;
            }
        }


        /// <summary>
        /// Compute a quick estimate of lower and upper limit values. Since this is used for setting display limits,
        /// it will not return the real max and min where zero. It will return a banding consistent with the peak bin
        /// threshold levels.
        /// </summary>
        public void ComputeThresholdLimits(double thresholdPercentage, out int lowerLimit, out int upperLimit) {
            // Finds the first and last bins reaching thresholdPercentage of the peak, widens each
            // outward while bins stay at or above two thirds of that count, and returns their
            // value edges. Without a valid band the full binning range is kept.
            int lowerIndex = -1;
            int upperIndex = -1;
            // Example: peak 300 at 10% gives a threshold of 30 and a widening cutoff of 20.
            int thresholdCount = Convert.ToInt32(_PeakBinCount * thresholdPercentage / 100.0);
            int lowerLimitHysteresisCount = thresholdCount * 2 / 3;

            lowerLimit = MinimumValue;
            upperLimit = MaximumValue;

            // The lower scan never tests the last bin and the upper scan never tests bin 0, so a
            // single bin gives no band.
            for (int x = 0; x + 1 < _TotalBins; x++) {
                if (_Bins[x] >= thresholdCount) {
                    if (x > 0) {
                        x--;
                        // Walks left to the first bin under the cutoff, then steps back onto the
                        // last bin that passed; reaching bin 0 keeps bin 0.
                        for(; x > 0; x--) {
                            if (_Bins[x] < lowerLimitHysteresisCount) {
                                x++;
                                break;
                            }
                        }
                    }
                    lowerIndex = x;
                    break;
                }
            }
            for (int x = _TotalBins - 1; x > 0; x--) {
                if (_Bins[x] >= thresholdCount) {
                    if ((x + 1) < _TotalBins) {
                        x++;
                        // Walks right; if no bin falls under the cutoff the loop leaves x at
                        // _TotalBins, one past the last bin.
                        for (; x < _TotalBins; x++) {
                            if (_Bins[x] < lowerLimitHysteresisCount) {
                                x--;
                                break;
                            }
                        }
                    }
                    upperIndex = x;
                    break;
                }
            }
            // Requires a band at least two bins wide; the upper limit is the top edge of the upper
            // bin, one bin size past its start.
            if (lowerIndex >= 0 && upperIndex > lowerIndex) {
                lowerLimit = _MinimumValue + _BinSize * (lowerIndex);
                upperLimit = _MinimumValue + _BinSize * (upperIndex + 1);
            }
        }
    }
}

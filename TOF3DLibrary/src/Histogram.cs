using System;

namespace TOF3DLibrary {
    /// <summary>
    /// Fixed-width bins over [minimum, maximum), with the most filled bin tracked as entries
    /// arrive.
    /// </summary>
    public class Histogram {
        public readonly int MinimumValue;
        public readonly int MaximumValue;
        public readonly int BinWidth;
        public readonly int TotalBins;
        readonly int[] _Bins;

        int _TotalEntries = 0;
        int _PeakEntryPercent = 0;
        int _PeakEntryIndex = -1;

        public Histogram (int minimumValue, int maximumValue, int binWidth) {
            MinimumValue = minimumValue;
            MaximumValue = maximumValue;
            BinWidth = binWidth;
            // Integer division drops any remainder; for example 0..1000 with a width of 300 gives
            // 3 bins. A zero width throws DivideByZeroException.
            TotalBins = (MaximumValue - MinimumValue) / BinWidth;
            _Bins = new int[TotalBins];
        }

        public void AddEntry (int newEntryValue) {
            int binIndex = 0;
            if (newEntryValue <= MinimumValue) {
                binIndex = 0;
            } else if (newEntryValue >= MaximumValue) {
                binIndex = TotalBins - 1;
            } else {
                // Each bin covers BinWidth values; any remainder of the range falls into the last
                // bin. For example, 0..100 with a width of 10 maps 55 to bin 5.
                binIndex = Math.Min((newEntryValue - MinimumValue) / BinWidth, TotalBins - 1);
            }

            // Bins are int counters.
            _Bins[binIndex]++;
            _TotalEntries++;

            // The first entry sets the peak directly, because _PeakEntryIndex starts at -1 and
            // cannot be used as an index.
            if (_TotalEntries > 1) {
                // A tie keeps the earlier peak bin.
                if (_Bins[binIndex] > _Bins[_PeakEntryIndex]) {
                    _PeakEntryIndex = binIndex;
                }

                _PeakEntryPercent = (_Bins[_PeakEntryIndex] * 100) / _TotalEntries;
            } else {
                _PeakEntryIndex = binIndex;
                _PeakEntryPercent = 100;
            }
        }

        #region Public Accessors
        public int TotalEntries {
            get { return _TotalEntries; }
        }

        public int PeakEntryIndex {
            get { return _PeakEntryIndex; }
        }

        public int PeakEntryPercent {
            get { return _PeakEntryPercent; }
        }

        public int PeakEntryValue {
            // Returns the bin centre measured from MinimumValue, and gives a value below the
            // minimum before any entry.
            get { return MinimumValue + _PeakEntryIndex * BinWidth + (BinWidth / 2); }
        }
        #endregion
    }
}

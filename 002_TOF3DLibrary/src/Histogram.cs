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
        readonly UInt16[] _Bins;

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
            _Bins = new UInt16[TotalBins];
        }

        public void AddEntry (int newEntryValue) {
            int binIndex = 0;
            if (newEntryValue <= MinimumValue) {
                binIndex = 0;
            } else if (newEntryValue >= MaximumValue) {
                binIndex = TotalBins - 1;
            } else {
                // Spreads values over bins 0 to TotalBins-2 only, so the last bin gets just values
                // at or above the maximum. For example, 0..100 with 10 bins maps 55 to 55*9/100 =
                // 4.
                binIndex = (newEntryValue - MinimumValue) * (TotalBins - 1) / (MaximumValue - MinimumValue);
            }

            // Bins are UInt16, so a bin wraps to zero after 65535 entries and peak tracking goes
            // wrong after that.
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
            // Returns the bin centre measured from zero, without adding MinimumValue, and gives a
            // negative value before any entry.
            get { return _PeakEntryIndex * BinWidth + (BinWidth / 2); }
        }
        #endregion
    }
}

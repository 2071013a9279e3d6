using System;

namespace TOF3DLibrary
{
    /// <summary>
    /// Flow utility for computing heights relative to baseline after capture and filtering
    /// </summary>
    public class VolumePeakHeightDetector
    {
        /// <summary>
        /// Must stay at least 1: the scan reads the row above and below each centre row and the
        /// column left of the first centre column.
        /// </summary>
        private int _PixelMargin = 1;   // Don't include the outer perim of pixels to eliminate motion and shadow artifacts.
        private int _BottomCX;
        private int _BottomCY;
        private int _BottomCZ;
        private int _LengthX;
        private int _WidthY;
        private int _HeightZ;
        private TOFTransform _AntiLocateTransform;

        /// <summary>
        /// Set by ComputeResults; -1 before any scan and after a scan that finds no qualifying
        /// pixel.
        /// </summary>
        public int PeakZoneIndex = -1;      // Zone with highest point in volume
        /// <summary>
        /// Height above the belt: _BottomCZ minus the smallest zone distance.
        /// </summary>
        public short PeakZHeightMM;
        public int PeakZArrayIndex;
        public int PeakZPixelX;
        public int PeakZPixelY;
        /// <summary>
        /// Zone whose recorded distance is largest, i.e. the lowest surface.
        /// </summary>
        public int LowZoneIndex = -1;      // Zone with lowest point in volume
        public short LowZHeightMM;

        /// <summary>
        /// Zone bounds and peaks stay zero until SetInputs runs, so no pixel falls inside any zone
        /// before then.
        /// </summary>
        public VolumePeakHeightDetector()
        {
            for (int i = 0; i < _Zones.Length; i++)
            {
                _Zones[i] = new Zone();
            }
        }

#region "Zones Definition"

        /// <summary>
        /// The bottom rectangle of the volume cube is divided into 9 zones
        /// </summary>
        public struct Zone
        {
            /// <summary>
            /// Zone is a struct, so fields are changed in place through _Zones[i]; a copy in a
            /// local variable would not write back.
            /// </summary>
            public short MinimumXMM;
            public short MaximumXMM;
            public short MinimumYMM;
            public short MaximumYMM;
            /// <summary>
            /// Distance from the sensor in mm, not a height: smaller means taller. 3000 means
            /// nothing was recorded.
            /// </summary>
            public short PeakHeightZMM;
            /// <summary>
            /// Image column and row of the peak, not millimetres.
            /// </summary>
            public short PeakHeightPixelX;
            public short PeakHeightPixelY;
            public bool IsWarningZone;      // Identified as a warning zone
            /// <summary>
            /// Integer division truncates toward zero: bounds -99 and 100 give 0, and -300 and -100
            /// give -200.
            /// </summary>
            public short CenterXMM { get { return Convert.ToInt16((this.MinimumXMM + this.MaximumXMM) / 2); } }
            public short CenterYMM { get { return Convert.ToInt16((this.MinimumYMM + this.MaximumYMM) / 2); } }
        }
        /// <summary>
        /// Index is row * 3 + column, with rows taken by Y from the low-Y edge and columns by X
        /// from the low-X edge.
        /// </summary>
        public Zone[] _Zones = new Zone[9]; // indices 0 to 8  -- each stores 1 peak value

        /// <summary>
        /// Example: centre (0,0), length 600 and width 600 give X columns -300..-100, -99..100 and
        /// 101..300, and the same Y rows. Convert.ToInt16 throws OverflowException when a bound
        /// leaves the short range.
        /// </summary>
        private void InitializeZones(int bottomCX, int bottomCY, int bottomCZ, int halfLengthXmm, int halfWidthYmm, int centerCellDeltaXmm, int centerCellDeltaYmm)
        {
            /// Left Column from Left to Right
            _Zones[0].MinimumXMM = Convert.ToInt16(bottomCX - halfLengthXmm);
            // Inner boundaries sit at the centre plus and minus one sixth of the length, giving
            // three columns of about one third each.
            _Zones[0].MaximumXMM = Convert.ToInt16(bottomCX - centerCellDeltaXmm);
            _Zones[0].MinimumYMM = Convert.ToInt16(bottomCY - halfWidthYmm);
            _Zones[0].MaximumYMM = Convert.ToInt16(bottomCY - centerCellDeltaYmm);

            /// Center Column From Left to Right
            _Zones[1].MinimumXMM = Convert.ToInt16(_Zones[0].MaximumXMM+1);
            _Zones[1].MaximumXMM = Convert.ToInt16(bottomCX + centerCellDeltaXmm);
            _Zones[1].MinimumYMM = _Zones[0].MinimumYMM;
            _Zones[1].MaximumYMM = _Zones[0].MaximumYMM;

            /// Right Column From Left to Right
            _Zones[2].MinimumXMM = Convert.ToInt16(_Zones[1].MaximumXMM + 1);
            _Zones[2].MaximumXMM = Convert.ToInt16(bottomCX + halfLengthXmm);
            _Zones[2].MinimumYMM = _Zones[0].MinimumYMM;
            _Zones[2].MaximumYMM = _Zones[0].MaximumYMM;

            /// Top Row from Top to Bottom
            _Zones[3].MinimumXMM = _Zones[0].MinimumXMM;
            _Zones[3].MaximumXMM = _Zones[0].MaximumXMM;
            // Each next row starts 1 mm past the previous row's maximum.
            _Zones[3].MinimumYMM = Convert.ToInt16(_Zones[0].MaximumYMM + 1);
            _Zones[3].MaximumYMM = Convert.ToInt16(bottomCY + centerCellDeltaYmm);

            /// Middle Row from Top to Bottom
            _Zones[4].MinimumXMM = _Zones[1].MinimumXMM;
            _Zones[4].MaximumXMM = _Zones[1].MaximumXMM;
            _Zones[4].MinimumYMM = Convert.ToInt16(_Zones[3].MinimumYMM);
            _Zones[4].MaximumYMM = Convert.ToInt16(_Zones[3].MaximumYMM);

            /// Bottom Row from Top to Bottom
            _Zones[5].MinimumXMM = _Zones[2].MinimumXMM;
            _Zones[5].MaximumXMM = _Zones[2].MaximumXMM;
            _Zones[5].MinimumYMM = Convert.ToInt16(_Zones[3].MinimumYMM);
            _Zones[5].MaximumYMM = Convert.ToInt16(_Zones[3].MaximumYMM);

            /// Left Column from Left to Right
            _Zones[6].MinimumXMM = _Zones[0].MinimumXMM;
            _Zones[6].MaximumXMM = _Zones[0].MaximumXMM;
            _Zones[6].MinimumYMM = Convert.ToInt16(_Zones[3].MaximumYMM + 1);
            _Zones[6].MaximumYMM = Convert.ToInt16(bottomCY + halfWidthYmm);

            /// Center Column From Left to Right
            _Zones[7].MinimumXMM = _Zones[1].MinimumXMM;
            _Zones[7].MaximumXMM = _Zones[1].MaximumXMM;
            _Zones[7].MinimumYMM = Convert.ToInt16(_Zones[6].MinimumYMM);
            _Zones[7].MaximumYMM = Convert.ToInt16(_Zones[6].MaximumYMM);

            /// Right Column From Left to Right
            _Zones[8].MinimumXMM = _Zones[2].MinimumXMM;
            _Zones[8].MaximumXMM = _Zones[2].MaximumXMM;
            _Zones[8].MinimumYMM = Convert.ToInt16(_Zones[6].MinimumYMM);
            _Zones[8].MaximumYMM = Convert.ToInt16(_Zones[6].MaximumYMM);

            /// Initialize result zone information
            for (int i = 0; i < 9; i++)
            {
                _Zones[i].PeakHeightPixelX = 0;
                _Zones[i].PeakHeightPixelY = 0;
                // Sentinel distance; only a pixel nearer than 3000 mm can become a zone peak.
                _Zones[i].PeakHeightZMM = 3000;
                // Warning flags are cleared only here, so they persist until the next SetInputs.
                _Zones[i].IsWarningZone = false;
            }
        }
        /// <summary>
        /// This function sequences through the zone table and if the location is inside the zone,
        /// it returns the index of the table.
        /// </summary>
        /// <param name="pixelXmm">lateral symmetry line of belt</param>
        /// <param name="pixelYmm">down belt direction</param>
        /// <returns>location information</returns>
        private int LookupZoneIndex(short pixelXmm, short pixelYmm)
        {
            for (int i = 0; i < 9; i++)
            {
                // Minimum is inclusive and maximum exclusive; the first matching zone in index
                // order wins.
                if ((pixelXmm >= _Zones[i].MinimumXMM && pixelXmm < _Zones[i].MaximumXMM) && 
                    (pixelYmm >= _Zones[i].MinimumYMM && pixelYmm < _Zones[i].MaximumYMM))
                {
                    return i;
                }
            }
            // -1 means the point is outside every zone, and the scan skips it.
            return -1;
        }
#endregion

        /// <summary>
        /// This function is called with the current volume inputs BEFORE calling ComputeResults.
        /// </summary>
        /// <param name="bottomCX"></param>
        /// <param name="bottomCY"></param>
        /// <param name="bottomCZ"></param>
        /// <param name="lengthX"></param>
        /// <param name="widthY"></param>
        /// <param name="heightZ"></param>
        public void SetInputs(int bottomCX, int bottomCY, int bottomCZ, int lengthX, int widthY, int heightZ)
        {
            int halfLengthXmm;
            int halfWidthYmm;
            int centerCellDeltaXmm;
            int centerCellDeltaYmm;

            // Integer division: length 600 gives half 300 and centre offset 100; length 100 gives
            // 50 and 16.
            halfLengthXmm = lengthX / 2;
            halfWidthYmm = widthY / 2;
            centerCellDeltaXmm = lengthX / 6;
            centerCellDeltaYmm = widthY / 6;

            // Configure the zone rectangles for the bottom rectangle.
            _BottomCX = bottomCX;
            _BottomCY = bottomCY;
            _BottomCZ = bottomCZ;
            _LengthX = lengthX;
            _WidthY = widthY;
            _HeightZ = heightZ;
            _AntiLocateTransform = null;

            // Also resets every zone peak to 3000 and every warning flag, so this must run again
            // before each new ComputeResults.
            InitializeZones(bottomCX, bottomCY, bottomCZ, halfLengthXmm, halfWidthYmm, centerCellDeltaXmm, centerCellDeltaYmm);
        }
        /// <summary>
        /// As SetInputs, with a transform that moves each pixel into the volume's own frame (as
        /// taught, before it was located) before its zone is looked up.
        /// </summary>
        public void SetInputs(int bottomCX, int bottomCY, int bottomCZ, int lengthX, int widthY, int heightZ, TOFTransform antiLocateTransform)
        {
            SetInputs(bottomCX, bottomCY, bottomCZ, lengthX, widthY, heightZ);
            _AntiLocateTransform = antiLocateTransform;
        }

        /// <summary>
        /// Z values are distances from the sensor, so the smallest Z in a zone is its highest
        /// point. Only SetInputs resets the peaks; a second call without it keeps the previous
        /// ones. Returns false when no zone recorded a pixel.
        /// </summary>
        public bool ComputeResults(TOFCapture capture)
        {
            // Scan the array and find the point containing the greatest height in Z.
            short pixelXmm = 0;
            short pixelYmm = 0;
            short pixelZmm = 0;
            short bottomXmm = System.Convert.ToInt16(_BottomCX - (_LengthX / 2));
            short bottomYmm = System.Convert.ToInt16(_BottomCX + (_LengthX / 2));
            short bottomCZmm = System.Convert.ToInt16(_BottomCY - (_WidthY / 2));
            short topYmm = System.Convert.ToInt16(_BottomCY + (_WidthY / 2));
            int ImageStartIndex = 0, ImageCenterIndex = 0, ImageEndIndex = 0;
            short zDelta = 0;
            short[] Z = new short[9];        // 3 x 3 window
            short[] Z1 = new short[9];        // Deltas
            int Ztotal = 0;
            int ZpointsConsidered;
			int ZoneIndex = -1;

            // Centre rows run from the margin to ImageHeight - margin - 2, so the row below (y +
            // 1) stays inside the image.
            for (int y = _PixelMargin; y < (capture.ImageHeight - _PixelMargin - 1); y++)
            {
                ImageStartIndex = Convert.ToInt32((y - 1) * capture.ImageWidth);
                ImageCenterIndex = Convert.ToInt32(y * capture.ImageWidth);
                ImageEndIndex = Convert.ToInt32((y + 1) * capture.ImageWidth);

                // Preloads the 3 x 3 window for the first centre column; Z[4] is the centre pixel.
                Z[0] = capture.FilteredZsMM[ImageStartIndex + _PixelMargin - 1];
                Z[1] = capture.FilteredZsMM[ImageStartIndex + _PixelMargin + 0];
                Z[2] = capture.FilteredZsMM[ImageStartIndex + _PixelMargin + 1];
                Z[3] = capture.FilteredZsMM[ImageCenterIndex + _PixelMargin - 1];
                Z[4] = capture.FilteredZsMM[ImageCenterIndex + _PixelMargin + 0];
                Z[5] = capture.FilteredZsMM[ImageCenterIndex + _PixelMargin + 1];
                Z[6] = capture.FilteredZsMM[ImageEndIndex + _PixelMargin - 1];
                Z[7] = capture.FilteredZsMM[ImageEndIndex + _PixelMargin + 0];
                Z[8] = capture.FilteredZsMM[ImageEndIndex + _PixelMargin + 1];

                // The last centre column is ImageWidth - margin - 2, so the x + 2 read at the end
                // of each step stays inside the row.
                for (int x = _PixelMargin; x < (capture.ImageWidth - _PixelMargin - 1); x++)
                {
                    pixelZmm = Z[(1 * 3) + 1];
                    // Skips readings within 50 mm of the sensor and anything at or beyond the belt
                    // distance.
                    if (pixelZmm > 50 && pixelZmm < this._BottomCZ)
                    {
                        // The X and Y maps use the same row-major indexing as the Z map.
                        pixelXmm = capture.FilteredXsMM[(y * capture.ImageWidth) + x];
                        pixelYmm = capture.FilteredYsMM[(y * capture.ImageWidth) + x];

                        if (_AntiLocateTransform != null)
                        {
                            short pixelZLocatedmm = pixelZmm;
                            _AntiLocateTransform.TransformPoint(ref pixelXmm, ref pixelYmm, ref pixelZLocatedmm);
                        }
                        ZoneIndex = this.LookupZoneIndex(pixelXmm, pixelYmm);
                        // Only pixels nearer the sensor than the zone's current peak are examined
                        // further.
                        if (ZoneIndex >= 0 && pixelZmm < _Zones[ZoneIndex].PeakHeightZMM)
                        {
                            // Find the point farthest from bottom center
                            Ztotal = 0;
                            ZpointsConsidered = 0;
                            // The centre has delta 0 and is never counted, so at most 8 neighbours
                            // qualify.
                            for (int j = 0; j < 9; j++)
                            {
                                Z1[j] = Convert.ToInt16(Z[j] - pixelZmm);
                                zDelta = Convert.ToInt16(Z[j] - pixelZmm);
                                if (zDelta > 0 && zDelta < 10)
                                {
                                    ZpointsConsidered++;
                                    Ztotal += Z[j];
                                }
                            }

                            // All 8 neighbours must be 1 to 9 mm farther than the centre, so a
                            // lone spike or a surface edge fails. Example: a centre of 1000 with
                            // neighbours 1002 to 1009 averages to 1005.
                            if (ZpointsConsidered >= 8)
                            {
                                // The stored peak is the neighbour average, which lies farther
                                // than the centre, so it is compared against the zone again.
                                pixelZmm = Convert.ToInt16(Ztotal / ZpointsConsidered);
                                if (pixelZmm < _Zones[ZoneIndex].PeakHeightZMM)
                                {
                                    _Zones[ZoneIndex].PeakHeightZMM = pixelZmm;
                                    _Zones[ZoneIndex].PeakHeightPixelX = Convert.ToInt16(x);
                                    _Zones[ZoneIndex].PeakHeightPixelY = Convert.ToInt16(y);
                                }
                            }
                        }
                    }

                    // Shift over to the next column but prefer not to load the line when we don't have to.
                    Z[0] = Z[1];
                    Z[1] = Z[2];
                    // Only the new right-hand column is read from the image; the other six values
                    // shift left.
                    Z[2] = capture.FilteredZsMM[ImageStartIndex + x + 2];
                    Z[3] = Z[4];
                    Z[4] = Z[5];
                    Z[5] = capture.FilteredZsMM[ImageCenterIndex + x + 2];
                    Z[6] = Z[7];
                    Z[7] = Z[8];
                    Z[8] = capture.FilteredZsMM[ImageEndIndex + x + 2];
                }
            }

            // Evaluate zone peaks and return as volume list.
            int MinimumZoneIndex = -1, MinimumZoneHeightMM = 3000;
            // Strict less-than keeps the lowest index on ties and ignores zones still at 3000.
            for (int i = 0; i < 9; i ++)
            {
                if (_Zones[i].PeakHeightZMM < MinimumZoneHeightMM)
                {
                    MinimumZoneIndex = i;
                    MinimumZoneHeightMM = _Zones[i].PeakHeightZMM;
                }
            }

            // Zones that no pixel reached still hold 3000, so any such zone wins here.
            int MaximumZoneIndex = -1, MaximumZoneHeightMM = 0;
            for (int i = 0; i < 9; i ++)
            {
                if (_Zones[i].PeakHeightZMM > MaximumZoneHeightMM)
                {
                    MaximumZoneIndex = i;
                    MaximumZoneHeightMM = _Zones[i].PeakHeightZMM;
                }
            }

            // Clamped so LowZHeightMM is never negative; an untouched zone therefore gives a low
            // height of 0.
            if (MaximumZoneHeightMM > _BottomCZ)
            {
                MaximumZoneHeightMM = _BottomCZ;
            }

            // No zone recorded a pixel: all outputs are zeroed and the warning flags are left as
            // they are.
            if (MinimumZoneIndex < 0)
            {
                PeakZHeightMM = 0;
                PeakZPixelX = 0;
                PeakZPixelY = 0;
                PeakZoneIndex = -1;
                LowZoneIndex = -1;
                LowZHeightMM = 0;
                return false;
            }

            // Example: a belt at 2000 mm and a nearest zone peak at 1400 mm give 600 mm.
            PeakZHeightMM = System.Convert.ToInt16(_BottomCZ - _Zones[MinimumZoneIndex].PeakHeightZMM);
            PeakZPixelX = _Zones[MinimumZoneIndex].PeakHeightPixelX;
            PeakZPixelY = _Zones[MinimumZoneIndex].PeakHeightPixelY;
            PeakZoneIndex = MinimumZoneIndex;
            LowZoneIndex = MaximumZoneIndex;
            LowZHeightMM = System.Convert.ToInt16(_BottomCZ - MaximumZoneHeightMM);

            // Convert.ToInt32 rounds to nearest: height 1003 gives 200.6, so 201.
            int WarningThreshold = Convert.ToInt32((_HeightZ * 0.20)); // 20% of total height
            // Integer division truncates: height 1003 gives 50.
            int SecondaryWarnThreshold = (_HeightZ * 5) / 100; // 5 % of total height

            // Parcel must matter a little bit, like 20 percent of height before we do the second scan.
            if (PeakZHeightMM >= WarningThreshold)
            {
                // A zone other than the peak zone is flagged when its height is within
                // SecondaryWarnThreshold below the peak and more than that above the low height.
                for (int i = 0; i < 9; i++)
                {
                    if (i == PeakZoneIndex)
                    {
                        _Zones[i].IsWarningZone = true;
                        continue;
                    }
                    else if (_Zones[i].PeakHeightZMM > 0)
                    {
                        /// ZPeak - BottomCZ = Relative zone height from 0
                        int ZoneRelativeHeight = Convert.ToInt16(_BottomCZ - _Zones[i].PeakHeightZMM);
                        // An untouched zone gives a negative height here, e.g. -1000 with the belt
                        // at 2000 mm.
                        int HeightDeltaFromPeak = PeakZHeightMM - ZoneRelativeHeight;
                        int HeightDeltaFromBottom = ZoneRelativeHeight - LowZHeightMM;

                        // Example: height 1000 gives a threshold of 50. With peak 600, low 100 and
                        // a zone at 560, the zone is 40 below the peak and 460 above the low, so
                        // it is flagged.
                        if (HeightDeltaFromPeak >= 0 && HeightDeltaFromPeak <= SecondaryWarnThreshold)
                        {
                            if (HeightDeltaFromBottom > SecondaryWarnThreshold)
                            {
                                _Zones[i].IsWarningZone = true;
                            }
                        }
                    }
                }
            }

            return true;
        }
    }
}

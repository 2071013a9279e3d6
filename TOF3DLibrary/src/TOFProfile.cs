/*
 * Samples a straight line between two image points and reads time-of-flight capture values along
 * it. Initialize must run first: it stores the endpoints, derives length and angle, and for lines
 * at least 5 pixels long lays out one integer sample point per pixel of length. ComputeProfile
 * then averages values over an optional perpendicular band at each sample, stores the results in
 * Values and feeds the valid ones to Stats. ExportProfile writes one CSV row per sample, with
 * amplitude, distance, Cartesian coordinates and optional DCS-derived columns. Both later methods
 * return false when Initialize produced no samples.
 */
using System;
using System.Text;

namespace TOF3DLibrary
{
    public class TOFProfile
    {
        /// <summary>
        /// Filled through Copy in Initialize; the StartPoint and EndPoint properties return these
        /// instances themselves.
        /// </summary>
        private Integer2DPoint _StartPoint = new Integer2DPoint();
        private Integer2DPoint _EndPoint = new Integer2DPoint();
        /// <summary>
        /// One entry per sample, parallel to _Values; null until Initialize sees a line of length 5
        /// or more.
        /// </summary>
        private Integer2DPoint[] _SamplePoints;
        private int _TotalPoints;
        private short[] _Values;
        private double _Length;
        /// <summary>
        /// Direction of the line in radians, from Atan2 on the image-space deltas; reused by
        /// ComputeProfile to build perpendicular offsets.
        /// </summary>
        private double _AngleRadians;
        private TOFStats _Stats = new TOFStats();

        public TOFProfile()
        {
        }

        /// <summary>
        /// Always returns true, even for short lines; callers detect a line with no samples through
        /// TotalPoints or the false result of the later methods.
        /// </summary>
        public bool Initialize(Integer2DPoint startPoint, Integer2DPoint endPoint)
        {
            int dx=0;
            int dy=0;

            // Cleared before the geometry so that a short line cannot leave samples from an
            // earlier call in place.
            _SamplePoints = null;
            _Values = null;
            _TotalPoints = 0;

            _StartPoint.Copy(startPoint);
            _EndPoint.Copy(endPoint);

            dx = _EndPoint.X - _StartPoint.X;
            dy = _EndPoint.Y - _StartPoint.Y;

            _Length = Math.Sqrt( (dx*dx) + (dy*dy) );
            _AngleRadians = Math.Atan2(dy,dx);

            if (_Length < 5.0) return true;

            // One sample per whole pixel of length plus one, so both ends are included: start
            // (0,0) to end (3,4) gives length 5 and 6 points.
            _TotalPoints = Convert.ToInt32(Math.Floor(_Length)) + 1;

            _SamplePoints = new Integer2DPoint[_TotalPoints];
            _Values = new short[_TotalPoints];

            for (int i = 0; i < _TotalPoints; ++i)
            {
                _SamplePoints[i] = new Integer2DPoint();
                // The ends are copied exactly rather than computed, so rounding cannot move them;
                // the last point also absorbs any fractional length, e.g. length 5.4 gives 6
                // points with the last 5.4 from the start.
                if (i == 0)
                {
                    _SamplePoints[i].X = _StartPoint.X;
                    _SamplePoints[i].Y = _StartPoint.Y;
                }
                else if (i == (_TotalPoints-1))
                {
                    _SamplePoints[i].X = _EndPoint.X;
                    _SamplePoints[i].Y = _EndPoint.Y;
                }
                else
                {
                    // Convert.ToInt32 on a double rounds to nearest, ties to even; for
                    // (0,0)-(3,4), i=1 gives 0.6,0.8 -> (1,1) and i=2 gives 1.2,1.6 -> (1,2).
                    _SamplePoints[i].X = _StartPoint.X + Convert.ToInt32( Math.Cos(_AngleRadians) * Convert.ToDouble(i) );
                    _SamplePoints[i].Y = _StartPoint.Y + Convert.ToInt32( Math.Sin(_AngleRadians) * Convert.ToDouble(i) );
                }

                _Values[i] = 0;
            }

            return true;
        }

        /// <summary>
        /// Returns false only when Initialize produced no samples; otherwise it fills every entry
        /// of Values, using invalidValue where nothing contributed.
        /// </summary>
        public bool ComputeProfile(TOFCapture tofCapture, ValueSelectionType valueSelection, bool useFilteredValues, bool horizontalFlipped, bool verticalFlipped, short invalidValue, int width=1)
        {
            TOFPoint point = null;
            short pointValue=0;
            long aveSum;
            int aveCount;
            // A quarter turn, added to and subtracted from the line angle to step sideways across
            // the line.
            double angle = Math.PI / 2.0;
            int x;
            int y;
            int mid;

            if (_TotalPoints <= 0 || _SamplePoints == null || _Values == null) return false;
            // Forces an odd band centred on the line: width 4 becomes 5 and mid 2, i.e. the centre
            // plus two pixels each side; 0 or negative widths end up as 1.
            if (width % 2 != 1) ++width;
            if (width < 1) width = 1;
            mid = width / 2;

            _Stats.Start(_TotalPoints, 1);

            for (int i = 0; i < _TotalPoints; ++i)
            {
                aveCount = 0;
                aveSum = 0;

                // Stays invalidValue, and is kept out of Stats, when neither the centre nor any
                // offset pixel gives a value.
                _Values[i] = invalidValue;

                point = tofCapture.GetPoint(_SamplePoints[i].X, _SamplePoints[i].Y, horizontalFlipped, verticalFlipped);
                // A pixel contributes only when the capture returns a point and GetValue reports
                // success, so the average covers contributing pixels alone.
                if (point != null && point.GetValue(valueSelection, useFilteredValues, true, ref pointValue) == true)
                {
                    aveSum += pointValue;
                    ++aveCount;
                }

                // Steps j pixels to each side of the sample along the perpendicular, rounding each
                // offset the same way as the sample points.
                for (int j = 1; j <= mid; ++j)
                {
                    x = _SamplePoints[i].X + Convert.ToInt32(Math.Cos(_AngleRadians - angle) * Convert.ToDouble(j));
                    y = _SamplePoints[i].Y + Convert.ToInt32(Math.Sin(_AngleRadians - angle) * Convert.ToDouble(j));
                    point = tofCapture.GetPoint(x, y, horizontalFlipped, verticalFlipped);
                    
                    if (point != null && point.GetValue(valueSelection, useFilteredValues, true, ref pointValue) == true)
                    {
                        aveSum += pointValue;
                        ++aveCount;
                    }

                    x = _SamplePoints[i].X + Convert.ToInt32(Math.Cos(_AngleRadians + angle) * Convert.ToDouble(j));
                    y = _SamplePoints[i].Y + Convert.ToInt32(Math.Sin(_AngleRadians + angle) * Convert.ToDouble(j));
                    point = tofCapture.GetPoint(x, y, horizontalFlipped, verticalFlipped);

                    if (point != null && point.GetValue(valueSelection, useFilteredValues, true, ref pointValue) == true)
                    {
                        aveSum += pointValue;
                        ++aveCount;
                    }
                }

                if (aveCount > 0)
                {
                    // Integer division truncates: a sum of 7 over 2 pixels stores 3. An average of
                    // shorts always fits in a short.
                    _Values[i] = Convert.ToInt16(aveSum / aveCount);
                    _Stats.AddValue(_Values[i]);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false when there are no samples or the file cannot be opened; an existing file
        /// is overwritten.
        /// </summary>
        public bool ExportProfile(string fileName, TOFCapture tofCapture, bool useFilteredValues, bool horizontalFlipped, bool verticalFlipped, short invalidValue, bool exportDCSValues)
        {
            System.IO.StreamWriter sw;
            TOFPoint point = null;
            short pointValue0 = 0;
            short pointValue90 = 0;
            short pointValue180 = 0;
            short pointValue270 = 0;
            int dx = 0;
            int dy = 0;
            int dxy = 0;
            double phase = 0.0;

            if (_TotalPoints <= 0 || _SamplePoints == null || _Values == null) return false;
            // DCS columns are dropped when the capture has no DCS frames, so the header and the
            // rows keep the same column count.
            if (exportDCSValues == true && tofCapture.HasDCSFrames == false) exportDCSValues = false;

            try
            {
                sw = new System.IO.StreamWriter(fileName, false, Encoding.ASCII);
            }
            catch (Exception)
            {
                return false;
            }

            // Every header cell and row cell ends with a comma, so all lines carry a trailing
            // comma and their columns stay aligned.
            sw.Write("Index,");
            sw.Write("ImageX,");
            sw.Write("ImageY,");
            sw.Write("Amplitude,");
            sw.Write("Distance,");
            sw.Write("CartesianX,");
            sw.Write("CartesianY,");
            sw.Write("CartesianZ,");

            if (exportDCSValues == true)
            {
                sw.Write("DCS0,");
                sw.Write("DCS90,");
                sw.Write("DCS180,");
                sw.Write("DCS270,");
                sw.Write("DiffA,");
                sw.Write("DiffB,");
                sw.Write("Magnitude,");
                sw.Write("Phase,");
            }
            sw.WriteLine();
            sw.Flush();

            _Stats.Start(_TotalPoints, 1);

            for (int i = 0; i < _TotalPoints; ++i)
            {
                _Values[i] = invalidValue;

                point = tofCapture.GetPoint(_SamplePoints[i].X, _SamplePoints[i].Y, horizontalFlipped, verticalFlipped);
                if (point != null)
                {
                    // Chooses the filtered or the raw amplitude, distance and coordinates; the
                    // Index column is one-based.
                    if (useFilteredValues == true)
                    {
                        sw.Write((i + 1).ToString() + ",");
                        sw.Write(_SamplePoints[i].X.ToString() + ",");
                        sw.Write(_SamplePoints[i].Y.ToString() + ",");
                        sw.Write(point.FilteredAmplitude.ToString() + ",");
                        sw.Write(point.FilteredDistance.ToString() + ",");
                        sw.Write(point.FilteredX.ToString() + ",");
                        sw.Write(point.FilteredY.ToString() + ",");
                        sw.Write(point.FilteredZ.ToString() + ",");
                    }
                    else
                    {
                        sw.Write((i + 1).ToString() + ",");
                        sw.Write(_SamplePoints[i].X.ToString() + ",");
                        sw.Write(_SamplePoints[i].Y.ToString() + ",");
                        sw.Write(point.Amplitude.ToString() + ",");
                        sw.Write(point.Distance.ToString() + ",");
                        sw.Write(point.X.ToString() + ",");
                        sw.Write(point.Y.ToString() + ",");
                        sw.Write(point.Z.ToString() + ",");
                    }


                    if (exportDCSValues == true)
                    {
                        // DCS samples are always read unfiltered, whatever useFilteredValues says.
                        point.GetValue(ValueSelectionType.DCS_0, false, false, ref pointValue0);
                        point.GetValue(ValueSelectionType.DCS_90, false, false, ref pointValue90);
                        point.GetValue(ValueSelectionType.DCS_180, false, false, ref pointValue180);
                        point.GetValue(ValueSelectionType.DCS_270, false, false, ref pointValue270);
                    
                        // The two differences, their magnitude and the phase in degrees: DCS0=100,
                        // DCS90=400, DCS180=300, DCS270=200 gives dx=200, dy=200, magnitude 283
                        // and phase 45.
                        dx = pointValue180 - pointValue0;
                        dy = pointValue90 - pointValue270;

                        dxy = Convert.ToInt32(Math.Sqrt( (dx*dx) + (dy*dy) ));

                        phase = Math.Atan2(dy, dx) * 180.0 / Math.PI;

                        sw.Write(pointValue0.ToString() + ",");
                        sw.Write(pointValue90.ToString() + ",");
                        sw.Write(pointValue180.ToString() + ",");
                        sw.Write(pointValue270.ToString() + ",");
                        sw.Write(dx.ToString() + ",");
                        sw.Write(dy.ToString() + ",");
                        sw.Write(dxy.ToString() + ",");
                        sw.Write(phase.ToString() + ",");
                    }

                    sw.WriteLine();
                    sw.Flush();
                }
                else
                {
                    // A sample outside the capture still gets a row, with zeros in every data
                    // column, so the row indices stay continuous.
                    sw.Write((i + 1).ToString() + ",");
                    sw.Write(_SamplePoints[i].X.ToString() + ",");
                    sw.Write(_SamplePoints[i].Y.ToString() + ",");
                    sw.Write("0,");
                    sw.Write("0,");
                    sw.Write("0,");
                    sw.Write("0,");
                    sw.Write("0,");
                    if (exportDCSValues == true)
                    {
                        sw.Write("0,");
                        sw.Write("0,");
                        sw.Write("0,");
                        sw.Write("0,");
                        sw.Write("0,");
                        sw.Write("0,");
                        sw.Write("0,");
                        sw.Write("0,");
                    }
                    sw.WriteLine();
                    sw.Flush();
                }
            }

            // Close flushes the writer and releases the file.
            if (sw != null) sw.Close();

            return true;
        }

        public Integer2DPoint StartPoint
        {
            get { return _StartPoint;  }
        }

        public Integer2DPoint EndPoint
        {
            get { return _EndPoint; }
        }

        public int TotalPoints
        {
            get { return _TotalPoints; }
        }

        /// <summary>
        /// Returns the internal array, so changes made by the caller show up in later reads.
        /// </summary>
        public short[] Values
        {
            get { return _Values; }
        }

        /// <summary>
        /// Restarted by both ComputeProfile and ExportProfile.
        /// </summary>
        public TOFStats Stats
        {
            get { return _Stats; }
        }
    }
}

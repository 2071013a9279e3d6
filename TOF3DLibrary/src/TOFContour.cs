/*
 * Finds the regions of a depth capture whose depth falls inside value bands. For one band,
 * ComputeStreaks scans rows into runs of consecutive in-band pixels, and ComputeBlobs joins runs
 * on adjacent rows that touch into blobs. ComputeContourLines then turns each blob into a contour
 * line. ComputeContours clears the shared lists and runs these three steps in that order.
 * TOFContourMap holds one band per 50-unit step and runs them all on the same capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TOF3DLibrary
{
    #region TOFContourPoint
    public class TOFContourPoint
    {
        public readonly double X;
        public readonly double Y;

        public TOFContourPoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
    #endregion

    #region TOFContourLine
    /// <summary>
    /// Ordered list of points. Points returns the live list, so changes made through it affect this
    /// line.
    /// </summary>
    public class TOFContourLine
    {
        private List<TOFContourPoint> _Points = new List<TOFContourPoint>();

        public TOFContourLine()
        {
        }

        public void AddPoint(double x, double y)
        {
            _Points.Add(new TOFContourPoint(x, y));
        }

        public List<TOFContourPoint> Points { get { return (_Points); } }
    }
    #endregion

    #region TOFContour
    /// <summary>
    /// One depth band: the minimum value is inclusive and the maximum is exclusive.
    /// </summary>
    public class TOFContour
    {
        private double _MinimumValue;
        private double _MaximumValue;
        private List<TOFStreak> _Streaks = new List<TOFStreak>();
        private List<TOFBlob> _Blobs = new List<TOFBlob>();
        private List<TOFContourLine> _ContourLines = new List<TOFContourLine>();

        public TOFContour(double minimumValue, double maximumValue)
        {
            _MinimumValue = minimumValue;
            _MaximumValue = maximumValue;
        }

        /// <summary>
        /// Streaks never span rows, because a run closes at the first out-of-band pixel or at the
        /// row's end. _Streaks therefore ends up ordered by row and then column, which ComputeBlobs
        /// relies on. For example, band [200,250) over a row of 210, 249, 250 gives one two-pixel
        /// streak.
        /// </summary>
        public void ComputeStreaks(TOFCapture capture, bool useFilteredData)
        {
            TOFPoint currentPoint = null;
            TOFStreak currentStreak = null;
            int currentDistance;

            _Streaks.Clear();

            // find all the streaks along each row
            for (int row = 0; row < capture.ImageHeight; row++)
            {
                for (int column = 0; column < capture.ImageWidth; column++)
                {
                    currentPoint = capture.Points[row][column];

                    // The same band test applies to either the filtered or the raw depth, chosen
                    // once per call.
                    if (useFilteredData)
                        currentDistance = currentPoint.FilteredZ;
                    else
                        currentDistance = currentPoint.Z;

                    if (currentDistance >= _MinimumValue && currentDistance < _MaximumValue)
                    {
                        if (currentStreak != null)
                            currentStreak.AddPoint(currentPoint, false);
                        else
                            currentStreak = new TOFStreak(TOFStreak.StreakType.Z, Convert.ToUInt16(row), Convert.ToUInt16(column), currentPoint, false);
                    }
                    else
                    {
                        if (currentStreak != null)
                        {
                            _Streaks.Add(currentStreak);
                            currentStreak = null;
                        }
                    }
                }

                if (currentStreak != null)
                {
                    _Streaks.Add(currentStreak);
                    currentStreak = null;
                }
            }
       }

        /// <summary>
        /// Each streak looks back through earlier streaks and stops once it reaches a row more than
        /// one above its own. Only streaks in the row directly above are tested with
        /// IsVerticallyConnected. If a connected streak has no blob yet, the neighbour's blob
        /// absorbs it. If it already has a different blob, that blob merges into the neighbour's
        /// and is removed from the list, so a U-shaped region becomes one blob where its arms meet.
        /// A streak connected to nothing starts a new blob.
        /// </summary>
        public void ComputeBlobs()
        {
            TOFStreak currentStreak = null;
            TOFStreak previousStreak = null;
            TOFBlob newBlob = null;

            _Blobs.Clear();

            if (_Streaks.Count < 0)
                return;

            // combine the streaks into blobs
            for (int streakIndex = 0; streakIndex < _Streaks.Count; streakIndex++)
            {
                currentStreak = _Streaks[streakIndex];

                for (int previousStreakIndex = streakIndex - 1; previousStreakIndex >= 0; previousStreakIndex--)
                {
                    previousStreak = _Streaks[previousStreakIndex];

                    if (previousStreak.Row < currentStreak.Row - 1)
                        break;
                    else
                    {
                        if (previousStreak.Row == currentStreak.Row - 1)
                        {
                            if (currentStreak.IsVerticallyConnected(previousStreak))
                            {
                                if (currentStreak.ParentBlob == null)
                                    previousStreak.ParentBlob.AbsorbStreak(currentStreak);
                                else
                                {
                                    TOFBlob currentBlob = currentStreak.ParentBlob;
                                    TOFBlob previousBlob = previousStreak.ParentBlob;

                                    if (currentBlob != previousBlob)
                                    {
                                        previousBlob.AbsorbBlob(currentBlob);

                                        _Blobs.Remove(currentBlob);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (previousStreak.Row != currentStreak.Row) // ie; > currentStreak.Row
                                break;
                        }
                    }
                }

                if (currentStreak.ParentBlob == null)
                {
                    newBlob = new TOFBlob(currentStreak);
                    _Blobs.Add(newBlob);
                }
            }
        }

        /// <summary>
        /// Returns null only when blob is null, and the caller skips null results.
        /// </summary>
        private TOFContourLine ComputeContourLine(TOFBlob blob)
        {
            TOFContourLine newContourLine = null;
            TOFStreak currentStreak = null;
            int currentColumn;
            double lastX = 0.0;
            double lastY = 0.0;
            bool foundContourPoint = false;

            if (blob == null)
                return (newContourLine);

            newContourLine = new TOFContourLine();

            for (int streakIndex = 0; streakIndex < blob.Streaks.Count; streakIndex++)
            {
                currentStreak = blob.Streaks[streakIndex];

                for (currentColumn = currentStreak.StartColumn; currentColumn < (currentStreak.StartColumn + currentStreak.Length); currentColumn++)
                {
                }

                if (foundContourPoint)
                {
                    newContourLine.AddPoint(lastX, lastY);
                }
            }

            return (newContourLine);
        }

        /// <summary>
        /// Appends rather than replaces, so a fresh result depends on ComputeContours clearing
        /// _ContourLines first.
        /// </summary>
        private void ComputeContourLines()
        {
            TOFContourLine newContourLine = null;

            for (int blobIndex = 0; blobIndex < _Blobs.Count; blobIndex++)
            {
                newContourLine = ComputeContourLine(_Blobs[blobIndex]);

                if (newContourLine != null)
                    _ContourLines.Add(newContourLine);
            }
        }

        /// <summary>
        /// Clears all three lists first, so results from an earlier capture never mix with this
        /// one.
        /// </summary>
        public void ComputeContours(TOFCapture capture, bool useFilteredData)
        {
            _Streaks.Clear();
            _Blobs.Clear();
            _ContourLines.Clear();

            ComputeStreaks(capture, useFilteredData);
            ComputeBlobs();
            ComputeContourLines();
        }

        /// <summary>
        /// Returns the live list, which the next ComputeContours call clears and refills.
        /// </summary>
        public List<TOFContourLine> ContourLines { get { return (_ContourLines); } }
    }
    #endregion

    #region TOFContourMap
    /// <summary>
    /// Bands run from [200,250) up to [2500,2550) in steps of 50, giving 47 contours. Their units
    /// are those of the capture's Z values.
    /// </summary>
    public class TOFContourMap
    {
        private List<TOFContour> _Contours = new List<TOFContour>();

        public TOFContourMap()
        {
            int contourValue = 200;

            do
            {
                _Contours.Add(new TOFContour(contourValue, contourValue + 50));
                contourValue += 50;

            } while (contourValue <= 2500);
        }

        /// <summary>
        /// Each contour rebuilds its own lists from scratch, so calling this again replaces the
        /// earlier results.
        /// </summary>
        public void GenerateContours(TOFCapture capture, bool useFilteredValues)
        {
            for (int contourIndex = 0; contourIndex < _Contours.Count; contourIndex++)
            {
                _Contours[contourIndex].ComputeContours(capture, useFilteredValues);
            }
        }

        public List<TOFContour> Contours { get { return (_Contours); } }
    }
    #endregion
}

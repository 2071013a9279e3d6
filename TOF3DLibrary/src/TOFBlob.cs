using System;
using System.Collections.Generic;

namespace TOF3DLibrary
{
    ///
    /// A class to contain a collection of Streaks and the set of 4 corner points
    ///
    public class TOFBlob
    {
        //TOF Blob Indexer
        public int Index = -1;

        // The type of blob

        public readonly TOFStreak.StreakType Type;

        /// <summary>
        /// The point of smallest Distance across the blob's streaks, kept up to date as streaks and
        /// blobs are absorbed.
        /// </summary>
        public TOFPoint NearestPoint = null;

        /// <summary>
        /// Number of pixels, the sum of absorbed streak lengths; extents and surface corners are
        /// filled only by their Compute methods.
        /// </summary>
        private int _TotalArea = 0;
        private bool _TouchesBoundary = false;
        private bool _TouchesMinimumXBoundary = false;
        private bool _TouchesMaximumXBoundary = false;
        private bool _TouchesMinimumYBoundary = false;
        private bool _TouchesMaximumYBoundary = false;
        private double _MinimumXExtentMM = 0;
        private double _MaximumXExtentMM = 0;
        private double _MinimumYExtentMM = 0;
        private double _MaximumYExtentMM = 0;
        private double _MinimumZExtentMM = 0;
        private double _MaximumZExtentMM = 0;
        private TOFPoint _SurfaceLeftRearPoint = null;
        private TOFPoint _SurfaceLeftFrontPoint = null;
        private TOFPoint _SurfaceRightRearPoint = null;
        private TOFPoint _SurfaceRightFrontPoint = null;
        private bool _CartesianExtentsValid = false;
        private Histogram _Histogram = null;

        /// <summary>
        /// Streaks in the order they were added; ComputeAreaVolumePeak takes the first and last as
        /// the top and bottom rows.
        /// </summary>
        public List<TOFStreak> Streaks = new List<TOFStreak>();

        /// <summary>
        ///     Construct a new TOF Blob
        /// </summary>
        ///
        /// <param name="initialStreak">The initial streak making up this blob.</param>

        public TOFBlob(TOFStreak initialStreak)
        {
            Type = initialStreak.Type;
            Streaks.Add(initialStreak);
            _TotalArea = initialStreak.Length;
            NearestPoint = initialStreak.NearestPoint;
            // Streaks point back to their blob; GenerateBlobs relies on this link to merge blobs.
            initialStreak.ParentBlob = this;
            _TouchesBoundary = initialStreak.TouchesBoundary;
            _TouchesMinimumXBoundary = initialStreak.TouchesMinimumXBoundary;
            _TouchesMaximumXBoundary = initialStreak.TouchesMaximumXBoundary;
            _TouchesMinimumYBoundary = initialStreak.TouchesMinimumYBoundary;
            _TouchesMaximumYBoundary = initialStreak.TouchesMaximumYBoundary;
        }

        /// <summary>
        ///     Reset the data back to its initial empty state.
        /// </summary>

        public void Reset()
        {
            Index = -1;
            NearestPoint = null;
            _TotalArea = 0;
            _TouchesBoundary = false;
            _TouchesMinimumXBoundary = false;
            _TouchesMaximumXBoundary = false;
            _TouchesMinimumYBoundary = false;
            _TouchesMaximumYBoundary = false;
            _CartesianExtentsValid = false;
            _MinimumXExtentMM = 0;
            _MaximumXExtentMM = 0;
            _MinimumYExtentMM = 0;
            _MaximumYExtentMM = 0;
            _MinimumZExtentMM = 0;
            _MaximumZExtentMM = 0;
            _SurfaceLeftRearPoint = null;
            _SurfaceLeftFrontPoint = null;
            _SurfaceRightRearPoint = null;
            _SurfaceRightFrontPoint = null;
            // Streaks still point to this blob after the reset; the caller must reassign them, as
            // AbsorbBlob does before it calls this.
            Streaks.Clear();
        }


        /// <summary>
        ///     Absorbs all the streaks from within the (otherBlob) into this blob, changing the parent blob for those streaks.
        /// </summary>
        ///
        /// <param name="otherBlob">A TOF Blob</param>

        public void AbsorbBlob(TOFBlob otherBlob)
        {
            // Area and boundary flags are combined by sum and OR before the streaks move over.
            _TotalArea += otherBlob._TotalArea;

            if (otherBlob._TouchesBoundary)
            {
                _TouchesBoundary = true;
            }

            if (otherBlob._TouchesMinimumXBoundary)
            {
                _TouchesMinimumXBoundary = true;
            }

            if (otherBlob._TouchesMaximumXBoundary)
            {
                _TouchesMaximumXBoundary = true;
            }

            if (otherBlob._TouchesMinimumYBoundary)
            {
                _TouchesMinimumYBoundary = true;
            }

            if (otherBlob._TouchesMaximumYBoundary)
            {
                _TouchesMaximumYBoundary = true;
            }


            // NearestPoint is updated only when this blob already has one; a null NearestPoint is
            // never filled in by absorbing.
            foreach (TOFStreak outsideStreak in otherBlob.Streaks)
            {
                Streaks.Add(outsideStreak);
                outsideStreak.ParentBlob = this;

                if (NearestPoint != null && outsideStreak.NearestPoint != null && outsideStreak.NearestPoint.Distance < NearestPoint.Distance)
                {
                    NearestPoint = outsideStreak.NearestPoint;
                }
            }
            // The absorbed blob is left empty; callers remove it from their own lists.
            otherBlob.Reset();

        }

        /// <summary>
        ///     Absorbs a new streak into this blob, also changing the streak previous blob to this blob.
        /// </summary>
        ///
        /// <param name="newStreak">The streak to absorb into this blob.</param>

        public void AbsorbStreak(TOFStreak newStreak)
        {
            _TotalArea += newStreak.Length;

            if (newStreak.TouchesBoundary)
            {
                _TouchesBoundary = true;
            }

            if (newStreak.TouchesMinimumXBoundary)
            {
                _TouchesMinimumXBoundary = true;
            }

            if (newStreak.TouchesMaximumXBoundary)
            {
                _TouchesMaximumXBoundary = true;
            }

            if (newStreak.TouchesMinimumYBoundary)
            {
                _TouchesMinimumYBoundary = true;
            }

            if (newStreak.TouchesMaximumYBoundary)
            {
                _TouchesMaximumYBoundary = true;
            }

            Streaks.Add(newStreak);
            newStreak.ParentBlob = this;

            // Keep the nearest point up to date...

            if (NearestPoint != null && newStreak.NearestPoint != null && newStreak.NearestPoint.Distance < NearestPoint.Distance)
            {
                NearestPoint = newStreak.NearestPoint;
            }
        }


        /// <summary>
        ///     Compute the area, volume and peak for this TOF Blob from a set of X, Y, Z, and A values.
        /// </summary>
        ///
        /// <param name="aValues">A array of short integers containing the raw amplitude values for the whole picture.</param>
        /// <param name="xValues">A array of short integers containing the raw X values for the whole picture.</param>
        /// <param name="yValues">A array of short integers containing the raw Y values for the whole picture.</param>
        /// <param name="zValues">A array of short integers containing the raw Z values for the whole picture.</param>
        /// <param name="imageWidthPixels">The width of the captured image in pixels (normally 128).</param>
        /// <param name="imageHeightPixels">The height of the captured image in pixels (normally 128).</param>
        /// <param name="zFloorMM">The raw Z value in mm which represents the ground plane on the range.</param>
        /// <param name="pixelSizeMM">The pixel size in mm that the camera was configured for (normally 1.485mm).</param>
        /// <param name="focalLengthMM">The camera's focal length in millimeters.  Normally 2.882mm for a Kodak KAI300 Configuration.</param>
        /// <param name="amplitudeHeightMM">The height above the reference plane (zFloor) where the measured amplitude is taken from.</param>
        /// <param name="areaMM2">[Output] The computed area of this blob in mm^2</param>
        /// <param name="volumeMM3">[Output] The computed volume above the floor for this blob in mm^3</param>
        /// <param name="peakMM">[Output] The maximum computed height of any streak in this blob</param>
        /// <param name="peakPixelX">[Output] The X pixel of the point which represents the peak height for the blob.</param>
        /// <param name="peakPixelY">[Output] The Y pixel of the point which represents the peak height for the blob.</param>

        public void ComputeAreaVolumePeak(
            short[] aValues,
            short[] xValues,
            short[] yValues,
            short[] zValues,
            short imageWidthPixels,
            short imageHeightPixels,
            short zFloorMM,
            short amplitudeHeightMM,
            double focalLengthMM,
            double pixelSizeMM,
            ref double areaMM2,
            ref double volumeMM3,
            ref short peakMM,
            ref short peakPixelX,
            ref short peakPixelY
            )
        {
            double streakArea = 0;
            double streakVolume = 0;
            short streakPeak = 0;
            short streakPeakPixelColumn = 0;
            short streakPeakPixelRow = 0;
            int minimumSearchRow = 0;
            int maximumSearchRow = 0;

            // Sanity checks....

            areaMM2 = 0;
            volumeMM3 = 0;

            peakMM = 0;
            peakPixelX = 0;
            peakPixelY = 0;

            // With no streaks, all outputs stay at zero.
            if (Streaks.Count <= 0)
            {
                return;
            }


            // With multiple streaks, the peak is looked for only at least two rows inside the
            // first and last streak rows. For rows 10 to 20 that is rows 12 to 18. A single streak
            // keeps the 0..0 window, so it only counts if it lies on row 0.
            if (Streaks.Count > 1)
            {
                minimumSearchRow = Streaks[0].Row + 2;
                maximumSearchRow = Streaks[Streaks.Count - 1].Row - 2;
            }


            foreach (TOFStreak streak in Streaks)
            {
                streak.ComputeAreaVolumePeak(
                    aValues,
                    xValues,
                    yValues,
                    zValues,
                    imageWidthPixels,
                    imageHeightPixels,
                    zFloorMM,
                    amplitudeHeightMM,
                    focalLengthMM,
                    pixelSizeMM,
                    ref streakArea,
                    ref streakVolume,
                    ref streakPeak,
                    ref streakPeakPixelColumn,
                    ref streakPeakPixelRow
                    );

                areaMM2 += streakArea;
                volumeMM3 += streakVolume;

                // A peak counts only if it is strictly above 0, so an all-nonpositive blob reports
                // peakMM 0 at pixel (0,0).
                if (streak.Row >= minimumSearchRow && streak.Row <= maximumSearchRow && streakPeak > peakMM)
                {
                    peakMM = streakPeak;
                    peakPixelX = streakPeakPixelColumn;
                    peakPixelY = streakPeakPixelRow;
                }
            }
        }


        /// <summary>
        ///     Computes the blob's bounding volume from the points contained in the blob.
        /// </summary>

        public void ComputeCartesianExtents(TOFPoint[][] points, uint width, uint height)
        {
            int totalPoints = 0;
            int cartesianX;
            int cartesianY;
            int cartesianZ;
            // Extents come from filtered XYZ, and only points with FilteredZ > 0 are included.
            _CartesianExtentsValid = false;

            foreach (TOFStreak streak in Streaks)
            {
                for (int streakPixelIndex = 0; streakPixelIndex < streak.Length; streakPixelIndex++)
                {
                    TOFPoint point = points[streak.Row][streak.StartColumn + streakPixelIndex];

                    cartesianX = point.FilteredX;
                    cartesianY = point.FilteredY;
                    cartesianZ = point.FilteredZ;

                    if (cartesianZ > 0)
                    {
                        // The first accepted point seeds every min and max, so the stored values
                        // from earlier calls are overwritten.
                        if (totalPoints > 0)
                        {
                            if (cartesianX < _MinimumXExtentMM)
                            {
                                _MinimumXExtentMM = cartesianX;
                            }
                            if (cartesianX > _MaximumXExtentMM)
                            {
                                _MaximumXExtentMM = cartesianX;
                            }

                            if (cartesianY < _MinimumYExtentMM)
                            {
                                _MinimumYExtentMM = cartesianY;
                            }
                            if (cartesianY > _MaximumYExtentMM)
                            {
                                _MaximumYExtentMM = cartesianY;
                            }

                            if (cartesianZ < _MinimumZExtentMM)
                            {
                                _MinimumZExtentMM = cartesianZ;
                            }
                            if (cartesianZ > _MaximumZExtentMM)
                            {
                                _MaximumZExtentMM = cartesianZ;
                            }
                        }
                        else
                        {
                            _MinimumXExtentMM = cartesianX;
                            _MaximumXExtentMM = cartesianX;
                            _MinimumYExtentMM = cartesianY;
                            _MaximumYExtentMM = cartesianY;
                            _MinimumZExtentMM = cartesianZ;
                            _MaximumZExtentMM = cartesianZ;
                        }

                        totalPoints++;
                    }
                }
            }

            // At least four points are needed for the extents to count as valid; otherwise stale
            // or partial values remain readable.
            if (totalPoints > 3)
            {
                _CartesianExtentsValid = true;
            }
        }

        /// <summary>
        ///     Computes a histogram of Z values from the points contained in the blob.
        /// </summary>
        ///
        /// <param name="minimumValue">Minimum Z value in mm</param>
        /// <param name="maximumValue">Maximum Z value in mm</param>
        /// <param name="binWidth">The bin width in the histogram</param>

        public void ComputeHistogram(TOFPoint[][] points, uint width, uint height, int minimumValue, int maximumValue, int binWidth)
        {
            // Replaces any earlier histogram; HasMajorFlatSurface and ComputeFlatSurfaceCorners
            // depend on this having been called.
            _Histogram = new Histogram(minimumValue, maximumValue, binWidth);
            TOFPoint point;

            foreach (TOFStreak streak in Streaks)
            {
                for (int streakPixelIndex = 0; streakPixelIndex < streak.Length; streakPixelIndex++)
                {
                    point = points[streak.Row][streak.StartColumn + streakPixelIndex];

                    if (!point.IsZeroPoint)
                    {
                        _Histogram.AddEntry(Convert.ToInt32(point.Z));
                    }
                }
            }
         }

        /// <summary>
        ///     Returns a blob's amplitude center based on the points contained in the blob.
        /// </summary>
        public bool ComputeAmplitudeCentroid(TOFPoint[][] points, uint width, uint height, bool useFilteredValues,
            ref double centerX, ref double centerY)
        {
            // This centroid averages pixel column and row equally; amplitude and useFilteredValues
            // do not affect it.
            int totalCenterX = 0;
            int totalCenterY = 0;
            int totalPoints = 0;
            centerX = 0;
            centerY = 0;
            
            foreach (TOFStreak streak in Streaks)
            {
                for (int streakPixelIndex = 0; streakPixelIndex < streak.Length; streakPixelIndex++)
                {
                    totalCenterX += streak.StartColumn + streakPixelIndex;
                    totalCenterY += streak.Row ;
    
                        totalPoints++;
                  }
            }

            if (totalPoints > 0)
            {

                // Integer division truncates, so the centroid is a whole pixel. Columns 3 and 4
                // give 3, not 3.5.
                centerX = totalCenterX/totalPoints;
                centerY = totalCenterY/totalPoints;
                return true;
            }
            return false;
        }

        /// <summary>
        /// compute the vertices of the planar flatsurface...
        /// we have to hope we have a perfectly flat surface...
        /// </summary>
        public void ComputeFlatSurfaceCorners(TOFPoint[][] points, uint width, uint height)
        {
            TOFPoint point;
            TOFPoint minX = null;
            TOFPoint maxX = null;
            TOFPoint minY = null;
            TOFPoint maxY = null;
            int count = 0;

            // Returns early without clearing the old corners when there is no dominant flat
            // surface.
            if (!HasMajorFlatSurface)
            {
                return;
            }

            _SurfaceLeftRearPoint = null;
            _SurfaceRightRearPoint = null;
            _SurfaceLeftFrontPoint = null;
            _SurfaceRightFrontPoint = null;
            foreach (TOFStreak streak in Streaks)
            {
                for (int streakPixelIndex = 0; streakPixelIndex < streak.Length; streakPixelIndex++)
                {
                    point = points[streak.Row][streak.StartColumn + streakPixelIndex];

                    // make sure point is valid
                    if (point.IsValidPoint && 
                        !point.IsZeroPoint && 
                        Math.Abs(point.Z - _Histogram.PeakEntryValue) <= 20
                        )
                    {
                        if (count > 0)
                        {
                            // The else-if means one point cannot set both the min and max of the
                            // same axis, which is only correct after the first point seeds all
                            // four.
                            if (point.X < minX.X)
                            {
                                minX = point;
                            }
                            else if (point.X > maxX.X)
                            {
                                maxX = point;
                            }
                            if (point.Y < minY.Y)
                            {
                                minY = point;
                            }
                            else if (point.Y > maxY.Y)
                            {
                                maxY = point;
                            }
                        }
                        else
                        {
                            minX = point;
                            maxX = point;
                            minY = point;
                            maxY = point;
                        }
                        count++;
                    }
                }
            }
            if (count > 0)
            {
                // The corner labels depend on which of the x-extreme points lies higher, so they
                // follow the rotation of the surface.
                if (minX.Y < maxX.Y)
                {
                    _SurfaceLeftFrontPoint = maxY;
                    _SurfaceLeftRearPoint = minX;
                    _SurfaceRightRearPoint = minY;
                    _SurfaceRightFrontPoint = maxX;
                }
                else
                {
                    _SurfaceLeftFrontPoint = minX;
                    _SurfaceLeftRearPoint = minY;
                    _SurfaceRightRearPoint = maxX;
                    _SurfaceRightFrontPoint = maxY;
                }
            }
        }

        /// <summary>
        ///     Given a point within the blob's bounding volume, determine whether or not that point is inside or outside of the perimiter.
        /// </summary>
        ///
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>

        public bool IsOutsidePerimeterPoint(double x, double y)
        {
            TOFStreak streakEx;

            for (int streakIndex = 0; streakIndex < Streaks.Count; streakIndex++)
            {
                streakEx = Streaks[streakIndex];

                // A streak on the row returns false when x lies within its columns;
                // true is returned only when no streak on row y covers x.
                if (streakEx.Row == y)
                {
                    if (x < streakEx.StartColumn)
                    {
                        continue;
                    }
                    else if (x < streakEx.StartColumn + streakEx.Length)
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        ///     Generate a set of blobs from a set of streaks.
        /// </summary>
        ///
        /// <param name="detectedStreaks">A list of streaks</param>
        /// <param name="minimumStreakOverlap">The minimum number of overlapping streaks to be considered a blob.</param>
        ///
        /// <returns>Returns a TOFBlobCollection containing the generated blobs.</returns>

        public static List<TOFBlob> GenerateBlobs(
            List<TOFStreak> detectedStreaks,
            int minimumStreakOverlap,
            bool enforceMatchingStreakTypes
            )
        {
            List<TOFBlob> detectedBlobs = new List<TOFBlob>();
            TOFStreak newStreak = null;
            TOFStreak currentStreak = null;
            TOFBlob currentBlob = null;

            // Count is never negative, so this never returns early; an empty list simply falls
            // through the loop.
            if (detectedStreaks.Count < 0)
            {
                return detectedBlobs;
            }

            // Streaks must be sorted by row, then column, because the look-back stops at the first
            // streak more than one row up.
            for (int streakIndex = 0; streakIndex < detectedStreaks.Count; streakIndex++)
            {
                newStreak = detectedStreaks[streakIndex];

                for (int lookBackIndex = streakIndex - 1; lookBackIndex >= 0; lookBackIndex--)
                {
                    currentStreak = detectedStreaks[lookBackIndex];

                    // Going back past the previous row cannot find any more neighbours.
                    if (currentStreak.Row < newStreak.Row - 1)
                    {
                        break;
                    }
                    else if (currentStreak.Row == newStreak.Row - 1)
                    {
                        if (newStreak.IsVerticallyConnected(currentStreak, minimumStreakOverlap, enforceMatchingStreakTypes))
                        {
                            // The first connected streak above adopts the new streak; later ones
                            // merge their blobs into it.
                            if (newStreak.ParentBlob == null)
                            {
                                currentStreak.ParentBlob.AbsorbStreak(newStreak);
                            }
                            else
                            {
                                TOFBlob subsumedBlob = newStreak.ParentBlob;
                                TOFBlob candidateBlob = currentStreak.ParentBlob;

                                // Both streaks may already share a blob, for example a U shape
                                // joined earlier; merging a blob into itself would empty it.
                                if (subsumedBlob != candidateBlob)
                                {
                                    candidateBlob.AbsorbBlob(subsumedBlob);
                                    // Remove relies on reference equality; the blob had been added
                                    // when its first streak was seen.
                                    detectedBlobs.Remove(subsumedBlob);
                                }
                            }
                        }
                    }
                    else
                        if (currentStreak.Row != newStreak.Row)
                    {
                        break;
                    }
                }

                // Create a new Blob...

                if (newStreak.ParentBlob == null)
                {
                    currentBlob = new TOFBlob(newStreak);
                    detectedBlobs.Add(currentBlob);
                }
            }

            return detectedBlobs;
        }
        #region Public Properties
        public int TotalArea
        {
            get { return _TotalArea; }
        }

        public bool TouchesBoundary
        {
            get { return _TouchesBoundary; }
        }

        public bool TouchesMinimumXBoundary
        {
            get { return _TouchesMinimumXBoundary; }
        }

        public bool TouchesMaximumXBoundary
        {
            get { return _TouchesMaximumXBoundary; }
        }

        public bool TouchesMinimumYBoundary
        {
            get { return _TouchesMinimumYBoundary; }
        }

        public bool TouchesMaximumYBoundary
        {
            get { return _TouchesMaximumYBoundary; }
        }

        public double MinimumXExtentMM
        {
            get { return _MinimumXExtentMM; }
        }

        public double MaximumXExtentMM
        {
            get { return _MaximumXExtentMM; }
        }

        public double MinimumYExtentMM
        {
            get { return _MinimumYExtentMM; }
        }

        public double MaximumYExtentMM
        {
            get { return _MaximumYExtentMM; }
        }

        public double MinimumZExtentMM
        {
            get { return _MinimumZExtentMM; }
        }

        public double MaximumZExtentMM
        {
            get { return _MaximumZExtentMM; }
        }


        public bool CartesianExtentsValid
        {
            get { return _CartesianExtentsValid; }
        }

        /// <summary>
        /// A major flat surface needs at least 100 histogram entries, with at least 50% of them in
        /// the peak bin.
        /// </summary>
        public bool HasMajorFlatSurface
        {
            get
            {
                if (_Histogram == null)
                {
                    return false;
                }

                if (_Histogram.TotalEntries < 100)
                {
                    return false;
                }

                if (_Histogram.PeakEntryPercent < 50)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Throws if ComputeHistogram has not run, because _Histogram is null until then.
        /// </summary>
        public int PeakSurfacePoint
        {
            get { return _Histogram.PeakEntryValue; }
        }

        public TOFPoint SurfaceLeftFrontPoint
        {
            get { return _SurfaceLeftFrontPoint; }
        }

        public TOFPoint SurfaceLeftRearPoint
        {
            get { return _SurfaceLeftRearPoint; }
        }

        public TOFPoint SurfaceRightRearPoint
        {
            get { return _SurfaceRightRearPoint; }
        }

        public TOFPoint SurfaceRightFrontPoint
        {
            get { return _SurfaceRightFrontPoint; }
        }
        #endregion Public Properties

        /// <summary>
        /// Returns null when no blob fits. Only the first candidate is checked against minimumArea,
        /// and later ones only need to be larger than it, so the minimum still holds. Ties keep the
        /// earlier blob.
        /// </summary>
        public static TOFBlob FindLargestBlob(List<TOFBlob> blobs, int minimumArea, int maximumArea, bool ignoreBoundaryBlobs = false)
        {
            TOFBlob largestBlob = null;

            for (int index = 0; index < blobs.Count; index++)
            {
                if (!ignoreBoundaryBlobs || !(blobs[index].TouchesBoundary))
                {
                    if (largestBlob == null)
                    {
                        if (blobs[index].TotalArea >= minimumArea && blobs[index].TotalArea <= maximumArea)
                        {
                            largestBlob = blobs[index];
                        }
                    }
                    else if (blobs[index].TotalArea > largestBlob.TotalArea && blobs[index].TotalArea <= maximumArea)
                    {
                        largestBlob = blobs[index];
                    }
                }
            }
            return largestBlob;

        }
    }
}

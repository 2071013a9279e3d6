/*
 * Locates a four-spot boresight target in a capture. For each corner region it finds amplitude
 * streaks, groups them into blobs, chooses the largest blob that is within the area range and does
 * not touch the boundary, and takes its pixel centroid. The UL–LR and UR–LL diagonals are then
 * intersected to give the target center. That center is compared with the image middle to get
 * pixel offsets, and the diagonal angles and side lengths are also reported.
 * DetectBoreSiteLocation stops at the first corner whose blob is missing and names that corner in
 * errorString.
 */
using System;
using System.Collections.Generic;

namespace TOF3DLibrary
{
    public class TOFBoresight
    {
        /// <summary>
        /// Segment intersection by cross products. It returns false for parallel or collinear
        /// segments and when the crossing lies beyond either segment's ends. Example: (0,0)-(2,2)
        /// with (0,2)-(2,0) gives d = -8 and s1 = t1 = -4, so tt = 0.5 and the result is (1,1).
        /// </summary>
        public static bool ComputeLineIntersection(
            double p0_x, double p0_y, double p1_x, double p1_y,
            double p2_x, double p2_y, double p3_x, double p3_y,
            ref double i_x, ref double i_y)
        {
            double s1_x, s1_y, s2_x, s2_y;
            s1_x = p1_x - p0_x; s1_y = p1_y - p0_y;
            s2_x = p3_x - p2_x; s2_y = p3_y - p2_y;

            double d = s1_x * s2_y - s2_x * s1_y;
            if (d == 0)
            { return false; }
            // s holds the sign of d, so the range checks on s1 and t1 avoid dividing. When d is
            // negative, both must lie between d and 0, as in the example above.
            bool s = (d > 0);
            double tt;
            double s1, t1;

            double s10_x = p0_x - p2_x;
            double s10_y = p0_y - p2_y;

            s1 = s1_x * s10_y - s1_y * s10_x;
            if ((s1 < 0) == s)
            { return false; }

            t1 = s2_x * s10_y - s2_y * s10_x;
            if ((t1 < 0) == s)
            { return false; }

            // Rejects a parameter past the far end of its segment, that is, s1/d or t1/d greater
            // than 1.
            if (((s1 > d) == s) || ((t1 > d) == s))
            { return false; }

            // Collision detected
            tt = t1 / d;
            // tt is the fraction along the first segment, measured from p0.
            i_x = p0_x + (tt * s1_x);
            i_y = p0_y + (tt * s1_y);

            return true;
        }

        /// <summary>
        /// The region is given by its center and size, and only values between minimumValue and
        /// maximumValue become streaks. The optional lists let callers see the chosen blob and the
        /// discarded ones.
        /// </summary>
        public static bool DetectBoreSiteBlob(
            TOFCapture tofCapture,
            bool isFiltered, 
            int roiCenterX, 
            int roiCenterY, 
            int width,
            int height,
            int minimumValue, 
            int maximumValue,
            int minimumArea,
            int maximumArea,
            ref double centroidX,
            ref double centroidY,
            List<TOFBlob> goodBlobs = null,
            List<TOFBlob> rejectedBlobs = null
            )
        {
            centroidX = 0;
            centroidY = 0;
            List<TOFStreak> streaks = tofCapture.ComputeAmplitudeStreaks(roiCenterX, roiCenterY, width, height, minimumValue, maximumValue, isFiltered);
            List<TOFBlob> blobs = tofCapture.ComputeBlobs(streaks);
            TOFBlob biggestBlob = TOFBlob.FindLargestBlob(blobs, minimumArea, maximumArea, true);
            // Every blob is added first, and the chosen one is removed below. When nothing
            // qualifies, rejectedBlobs holds all of them and goodBlobs is left unchanged.
            if (rejectedBlobs != null)
            {
                foreach (TOFBlob blob in blobs)
                {
                    rejectedBlobs.Add(blob);
                }
            }
            if (biggestBlob == null)
            {
                return false;
            }
            if (goodBlobs != null)
            {
                goodBlobs.Add(biggestBlob);
            }
            if (rejectedBlobs != null)
            {
                rejectedBlobs.Remove(biggestBlob);
            }
            // The centroid is the mean column and row of the blob's pixels, computed with integer
            // division, so the coordinates are whole pixel numbers.
            if (biggestBlob.ComputeAmplitudeCentroid(tofCapture.Points, tofCapture.ImageWidth, tofCapture.ImageHeight, isFiltered, 
                ref centroidX, ref centroidY))
            {
                return true;
            }
            return false;
        }

        public static bool DetectBoreSiteLocation(
            TOFCapture tofCapture,
            bool isFiltered, 
            int ulCenterX,      // upper left
            int ulCenterY,      // upper left
            int urCenterX,      // upper right
            int urCenterY,      // upper right
            int llCenterX,      // lower left
            int llCenterY,      // lower left
            int lrCenterX,      // lower right
            int lrCenterY,      // lower right
            int width,
            int height,
            int minimumValue,
            int maximumValue,
            int minimumArea,
            int maximumArea,
            ref double centerX,
            ref double centerY,
            ref double dx,
            ref double dy,
            ref double extentsAngle1Degrees,
            ref double extentsAngle2Degrees,
            ref double extentsWidth,
            ref double extentsHeight,
            ref string errorString
            )
        {
            double ulCentroidX = 0;
            double ulCentroidY = 0;
            double urCentroidX = 0;
            double urCentroidY = 0;
            double llCentroidX = 0;
            double llCentroidY = 0;
            double lrCentroidX = 0;
            double lrCentroidY = 0;
            // Cleared so that a true result always comes with an empty message.
            errorString = "";
            if (!DetectBoreSiteBlob(tofCapture, isFiltered, ulCenterX, ulCenterY, width, height, minimumValue, maximumValue,
                minimumArea, maximumArea, ref ulCentroidX, ref ulCentroidY))
            {
                errorString = "(UL) Upper Left boresight blob was not found";
                return false;
            }
            if (!DetectBoreSiteBlob(tofCapture, isFiltered, urCenterX, urCenterY, width, height, minimumValue, maximumValue,
                minimumArea, maximumArea, ref urCentroidX, ref urCentroidY))
            {
                errorString = "(UR) Upper Right boresight blob was not found";
                return false;
            }
            if (!DetectBoreSiteBlob(tofCapture, isFiltered, llCenterX, llCenterY, width, height, minimumValue, maximumValue, 
                minimumArea, maximumArea, ref llCentroidX, ref llCentroidY))
            {
                errorString = "(LL) Lower Left boresight blob was not found";
                return false;
            }
            if (!DetectBoreSiteBlob(tofCapture, isFiltered, lrCenterX, lrCenterY, width, height, minimumValue, maximumValue,
                minimumArea, maximumArea, ref lrCentroidX, ref lrCentroidY))
            {
                errorString = "(LR) Lower right boresight blob was not found";
                return false;
            }
            // Only the UL and LR centroids are tested here. A centroid at column or row 0 fails
            // this test even though its blob was found.
            if (ulCentroidX > 0 && ulCentroidY > 0 && lrCentroidX > 0 && lrCentroidY > 0)
            {
                if (ComputeLineIntersection(ulCentroidX, ulCentroidY, lrCentroidX, lrCentroidY,
 urCentroidX, urCentroidY, llCentroidX, llCentroidY, ref centerX, ref centerY))
                {
                    // Offset from the image middle to the target center. Example: a width of 128
                    // and centerX 61.4 give 64 - 61.4 = 2.6, which Convert.ToInt32 rounds to 3; a
                    // positive value means the center lies left of, or above, the middle.
                    dx = Convert.ToInt32(tofCapture.ImageWidth/2 - centerX);
                    dy = Convert.ToInt32(tofCapture.ImageHeight / 2 - centerY);
                    // Angle of the UL→LR diagonal in degrees, with rows growing downward. Example:
                    // UL (20,20) and LR (100,100) give atan2(80,80) = 45.
                    extentsAngle1Degrees = Math.Atan2(lrCentroidY - ulCentroidY, lrCentroidX - ulCentroidX)*180.0/Math.PI;
                    // The x difference is taken as UR minus LL, so the mirrored diagonal also
                    // comes out positive. Example: UR (100,20) and LL (20,100) give atan2(80,80) =
                    // 45.
                    extentsAngle2Degrees = Math.Atan2(llCentroidY - urCentroidY, urCentroidX - llCentroidX)*180.0/Math.PI;
                    if (isFiltered && tofCapture.HasFilteredDataPackages)
                    {
                        // Centroids are rounded to the nearest pixel so that the filtered
                        // Cartesian coordinates at each spot can be read.
                        TOFPoint tofPointUL = tofCapture.GetPoint(                             Convert.ToInt32(Math.Round(ulCentroidX)), Convert.ToInt32(Math.Round(ulCentroidY)), false, false);
                        TOFPoint tofPointUR = tofCapture.GetPoint(Convert.ToInt32(Math.Round(urCentroidX)), Convert.ToInt32(Math.Round(urCentroidY)), false, false);
                        TOFPoint tofPointLL = tofCapture.GetPoint(Convert.ToInt32(Math.Round(llCentroidX)), Convert.ToInt32(Math.Round(llCentroidY)), false, false);
                        TOFPoint tofPointLR = tofCapture.GetPoint(Convert.ToInt32(Math.Round(lrCentroidX)), Convert.ToInt32(Math.Round(lrCentroidY)), false, false);
                        // Width is the UL→UR distance and height is the UL→LL distance, both
                        // measured in filtered X/Y units.
                        extentsWidth = Math.Sqrt(Math.Pow(tofPointUR.FilteredX - tofPointUL.FilteredX, 2) +
                            Math.Pow(tofPointUR.FilteredY - tofPointUL.FilteredY, 2));
                        extentsHeight = Math.Sqrt(Math.Pow(tofPointLL.FilteredX - tofPointUL.FilteredX, 2) +
                              Math.Pow(tofPointLL.FilteredY - tofPointUL.FilteredY, 2));
                    }
                    else
                    {
                        // Without filtered data, the same side lengths are measured in pixels
                        // between the centroids.
                        extentsWidth = Math.Sqrt(Math.Pow(urCentroidX - ulCentroidX, 2) +
                                Math.Pow(urCentroidY - ulCentroidY, 2));
                        extentsHeight = Math.Sqrt(Math.Pow(llCentroidX - ulCentroidX, 2) +
                             Math.Pow(llCentroidY - ulCentroidY, 2));
                    }
                    return true;
                }
                else
                {
                    errorString = "The line intersection between UL <--> LR and LL <--> UR did not yield a solution";
                    return false;
                }
            }
            else
            {
                errorString = "One or more boresight blob centroids were not valid (negative)";
                return false;
            }
        }

    }
}

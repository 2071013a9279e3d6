/*
 * Classifies each pixel of a new frame against a background frame of the same size, tagging points
 * as motion, shift, shadow or ignored by their depth difference. Points with a valid distance over
 * a background pixel are compared within a tolerance; points with no distance over a background
 * pixel become shadows.
 */
using System;

namespace TOF3DLibrary
{
    // Represents data for the Forground frame
    public class TOFForeground : TOFCapture
    {
        /// <summary>
        /// Changes Type on this frame's points in place, indexed by row then column, and throws
        /// when background is null or its width or height differ.
        /// </summary>
        public void ComputeForeground(TOFBackground background, int motionToleranceZmm)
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

            TOFPoint newPoint = null;
            TOFPoint backgroundPoint = null;
            double distanceDeltaMm = 0.0;
            for (int i = 0; i < ImageHeight; i++)
            {
                for (int j = 0; j < ImageWidth; j++)
                {
                    newPoint = Points[i][j];
                    backgroundPoint = background.Points[i][j];

                    // Valid points with a positive distance are compared; a point inside plus or
                    // minus motionToleranceZmm keeps its current Type. Example with tolerance 50
                    // and background 2000: new 1900 gives -100, so MOTION; new 2080 gives +80, so
                    // SHIFT; new 2030 stays unchanged.
                    if ((newPoint.IsValidPoint == true) && (newPoint.Distance > 0))
                    {
                        // Measure distance difference between background & new image
                        if (backgroundPoint.Type == TOFPointType.BACKGROUND)
                        {
                            distanceDeltaMm = newPoint.Distance - backgroundPoint.Distance;

                            if (distanceDeltaMm < (-motionToleranceZmm))
                            {
                                newPoint.Type = TOFPointType.MOTION;
                            }
                            else
                            {
                                if (distanceDeltaMm > (motionToleranceZmm))
                                {
                                    newPoint.Type = TOFPointType.SHIFT;
                                }
                            }
                        }
                        else
                        {
                            // The background pixel is not of BACKGROUND type, so this pixel is
                            // excluded however far it moved.
                            newPoint.Type = TOFPointType.IGNORED;
                        }
                    }
                    else
                    {
                        if (backgroundPoint.Type == TOFPointType.BACKGROUND)
                        {
                            // No usable depth where the background had one becomes SHADOW.
                            newPoint.Type = TOFPointType.SHADOW;
                        }
                        else
                        {
                            newPoint.Type = TOFPointType.IGNORED;
                        }
                    }
                }
            }
        }
    }
}

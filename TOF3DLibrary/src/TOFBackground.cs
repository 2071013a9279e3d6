/*
 * Builds a per-pixel background by averaging amplitude and distance over a list of captures. A
 * pixel keeps its average only when every capture gave a usable reading there; otherwise it is
 * marked ignored. Geometry and sensor parameters come from the first capture, so every capture in
 * the list is indexed with its height and width. ComputeHistogramZMM adds this background's Z
 * values to a histogram owned by the instance and exposed through SurfaceHistogram; nothing here
 * clears it, so repeated calls add to the same counts.
 */
using System;
using System.Collections.Generic;

namespace TOF3DLibrary
{
    public class TOFBackground : TOFCapture
    {
        /// <summary>
        /// Ranges 0 to 4000 with bins of width 5, in the (minimum, maximum, bin width) order that
        /// TOFBlob.ComputeHistogram also uses.
        /// </summary>
        private readonly Histogram _Histogram = new Histogram(0, 4000, 5);

        public TOFBackground(List<TOFCapture> captureList, bool useFilteredValues)
        {
            int amplitudeSum;
            double amplitudeSumAvg;
            double distanceSumAvg;
            TOFPoint currentPoint;
            TOFPoint newPoint;

            // Verify a few things...

            if (captureList.Count <= 0)
            {
                // The first capture supplies the image size, and the averages divide by the list
                // count, so an empty list cannot produce a background.
                throw new Exception("Invalid Capture List Detected");
            }

            // Initializes

            Initialize(captureList[0].SensorParameters, 0);

            // Compute Background...

            for (uint row = 0; row < captureList[0].ImageHeight; row++)
            {
                for (uint column = 0; column < captureList[0].ImageWidth; column++)
                {
                    // Despite its name, amplitudeSum counts the captures accepted for this pixel,
                    // and it is the divisor for both averages.
                    amplitudeSum = 0;
                    amplitudeSumAvg = 0.0;
                    distanceSumAvg = 0.0;

                    for (int listIndex = 0; listIndex < captureList.Count; listIndex++)
                    {
                        currentPoint = captureList[listIndex].Points[row][column];

                        // Filtered mode needs positive filtered amplitude and distance; raw mode
                        // needs a valid point with positive distance, and amplitude is not
                        // checked.
                        if (useFilteredValues)
                        {
                            if (currentPoint.FilteredAmplitude > 0 && currentPoint.FilteredDistance > 0)
                            {
                                amplitudeSum += 1;
                                amplitudeSumAvg += currentPoint.FilteredAmplitude;
                                distanceSumAvg += currentPoint.FilteredDistance;
                            }
                        }
                        else
                        {
                            if (currentPoint.IsValidPoint && currentPoint.Distance > 0)
                            {
                                amplitudeSum += 1;
                                amplitudeSumAvg += currentPoint.Amplitude;
                                distanceSumAvg += currentPoint.Distance;
                            }
                        }
                    }

                    // Points belongs to this capture, set up by Initialize, and the point is
                    // changed in place.
                    newPoint = Points[row][column];

                    // Only unanimous pixels are kept: with 10 captures and 9 accepted, the pixel
                    // is ignored. Since the count is never zero here, the division is defined;
                    // Convert.ToInt16 rounds to nearest and throws if the average exceeds the
                    // short range.
                    if (amplitudeSum == captureList.Count)
                    {
                        newPoint.SetAsBackground(Convert.ToInt16(amplitudeSumAvg / amplitudeSum), Convert.ToInt16(distanceSumAvg / amplitudeSum), useFilteredValues);
                    }
                    else
                    {
                        newPoint.SetIgnored();
                    }
                }
            }

            // Marks which amplitude and distance packages this capture now holds, matching the
            // values used for the averages.
            if (useFilteredValues)
            {
                SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES);
                SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES);
            }
            else
            {
                SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_AMPLITUDES);
                SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES);
            }
        }

        /// <summary>
        /// build a histogram of ZMMs values in our 4 meter viewing range
        /// </summary>
        /// <param name="useFilteredValues">use filtered results if available</param>
        /// <returns>always true</returns>
        public bool ComputeHistogramZMM(bool useFilteredValues)
        {
            TOFPoint p = null;

            for (int y = 0; y < ImageHeight; y++)
            {
                for (int x = 0; x < ImageWidth; x++)
                {
                    p = Points[y][x];

                    // Filtered mode reads FilteredZ and raw mode reads Z, and each needs a
                    // positive amplitude and a positive Z.
                    if (useFilteredValues)
                    {
                        if (p.FilteredAmplitude > 0 &&
                            p.FilteredZ > 0)
                        {
                            _Histogram.AddEntry(p.FilteredZ);
                        }
                    }
                    else
                    {
                        if (p.Amplitude > 0 &&
                            p.Z > 0)
                        {
                            _Histogram.AddEntry(p.Z);
                        }
                    }
                }
            }

            return true;
        }

        public Histogram SurfaceHistogram
        {
            get { return _Histogram; }
        }
    }
}

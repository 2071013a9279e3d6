/*
 * Each streak is a horizontal run of qualifying pixels within one row of amplitude and X, Y, Z
 * images stored row-major. GenerateStreaksAXYZStreaks scans the image row by row: it opens a
 * streak at a qualifying pixel, extends it while pixels keep qualifying, and emits it when the run
 * ends if it is long enough. IsVerticallyConnected tests a streak against one in the row directly
 * above, and ComputeAreaVolumePeak measures one streak by indexing the same arrays through Row,
 * StartColumn and Length. Because the methods mix StartColumn + Length with EndColumn, EndColumn
 * must stay equal to StartColumn + Length - 1.
 */
using System;
using System.Collections.Generic;

namespace TOF3DLibrary
{
    public class TOFStreak
    {
        public enum StreakType
        {
            None = 0,
            Amplitude = 1,
            Z = 2,
        };

        public readonly StreakType Type;
        public int ParentIndex = -1;
        public ushort Row;
        public ushort StartColumn;
        public ushort EndColumn;
        public ushort Length;
        /// <summary>
        /// The first constructor sets this flag, and AddPoint latches it true once any added pixel
        /// touches a boundary; nothing here clears it.
        /// </summary>
        public bool TouchesBoundary;

        public bool TouchesMinimumXBoundary;
        public bool TouchesMaximumXBoundary;
        public bool TouchesMinimumYBoundary;
        public bool TouchesMaximumYBoundary;

        public TOFBlob ParentBlob;
        public TOFPoint NearestPoint;

        /// <summary>
        /// Initializes a new instance of the TOFStreak class
        /// </summary>
        /// <param name="streakType"></param>
        /// <param name="row"></param>
        /// <param name="startColumn"></param>
        public TOFStreak(StreakType streakType, ushort row, ushort startColumn, TOFPoint startPoint, bool touchesBoundary)
        {
            Type = streakType;
            Row = row;
            StartColumn = startColumn;
            EndColumn = startColumn;
            // A new streak covers only its start pixel. AddPoint, ExtendByOne and the dark-pixel
            // join keep EndColumn = StartColumn + Length - 1 by growing both fields together.
            Length = 1;

            // Only this constructor sets NearestPoint, and AddPoint reads NearestPoint.Distance,
            // so AddPoint depends on streaks built with this constructor.
            NearestPoint = startPoint;
            TouchesBoundary = touchesBoundary;
        }

        /// <summary>
        /// Initializes a new instance of the TOFStreak class
        /// </summary>
        /// <param name="streakType"></param>
        /// <param name="row"></param>
        /// <param name="startColumn"></param>
        public TOFStreak(StreakType streakType, ushort row, ushort startColumn)
        {
            Type = streakType;
            Row = row;
            StartColumn = startColumn;
            EndColumn = startColumn;
            Length = 1;
        }

        /// <summary>
        /// All five outputs are reset to 0 first. The loop visits Length consecutive indices
        /// starting at the streak's first pixel and adds each pixel's footprint area and volume to
        /// the running totals.
        /// </summary>
        public void ComputeAreaVolumePeak(short[] aValues, short[] xValues, short[] yValues, short[] zValues,
            short imageWidthPixels, short imageHeightPixels,
            short zFloorMM, short amplitudeHeightMM, double focalLengthMM, double pixelSizeMM,
            ref double areaMM2, ref double volumeMM3, ref short peakMM, ref short peakPixelX, ref short peakPixelY)
        {
            int i = 0;
            short sampleZMM = 0;
            double pixelScaleX = 0;
            double sampleAreaMM2 = 0;
            double sampleVolumeMM3 = 0;

            // Peak filter logic
            int lastzMM = 0;
            short currentZMM = 0;
            int cnt = 0;
            short cntMax = 0;
            short cntMin = 0;

            // Reset measurements
            areaMM2 = 0;
            volumeMM3 = 0;
            peakMM = 0;
            peakPixelX = 0;
            peakPixelY = 0;

            // Row-major index: in a 320-wide image, row 3 starting at column 10 begins at 3 * 320
            // + 10 = 970, and each step moves one column right.
            i = (Row * imageWidthPixels) + StartColumn;
            for (int p = 0; p < Length; p++)
            {
                short amplitude = aValues[i];           // amplitude by index
                short z = zValues[i];                   // z by index

                // Calculate the base MMZ pixel scaling factor
                pixelScaleX = Convert.ToDouble(z / focalLengthMM);

                // Determine sample height in MM
                if (z > zFloorMM)
                {
                    z = zFloorMM;
                }
                // Z at or beyond the floor is clamped, so the height above the floor is never
                // negative; for example, a floor of 2000 and z of 1850 give 150 mm.
                sampleZMM = Convert.ToInt16(zFloorMM - z);

                // Peak Averaging Filter
                if (p >= 2 && (p + 2) < Length)
                {
                    // Only pixels 2 through Length - 3 reach the filter, and a result needs 8 of
                    // them, so streaks shorter than 12 pixels leave peakMM at 0. A new window
                    // fixes a ±8 mm band around its first sample, with the lower edge held at 1,
                    // and the band does not move as later samples arrive.
                    if (cnt <= 0)
                    {
                        cntMax = Convert.ToInt16(sampleZMM + 8);
                        cntMin = Convert.ToInt16(sampleZMM - 8);
                        if (cntMin < 1) cntMin = 1;         // Min Z to avoid uint16 issues
                        lastzMM = sampleZMM;
                        cnt = 1;
                    }
                    else if (sampleZMM >= cntMin && sampleZMM <= cntMax)
                    {
                        lastzMM += sampleZMM;
                        cnt++;
                        if (cnt >= 8)
                        {
                            // Eight in-band samples are averaged with integer division. For
                            // example, 50, 52, 49, 51, 50, 53, 48, 51 in band 42..58 sum to 404
                            // and give 50. The window then restarts from the next sample instead
                            // of sliding.
                            currentZMM = Convert.ToInt16(lastzMM / cnt);
                            if (currentZMM > peakMM)
                            {
                                peakMM = currentZMM;
                                // The window spans p - 7 to p, so p - 4 lies near its middle.
                                peakPixelX = Convert.ToInt16(StartColumn + p - 4);
                                peakPixelY = Convert.ToInt16(Row);
                            }
                            cnt = 0;
                        }
                    }
                    else
                    {
                        cnt = 0;
                    }
                }

                // Calculate the final MMZ pixel scaling factor
                pixelScaleX = Convert.ToDouble(z / focalLengthMM);
                // Pinhole scaling: one pixel at depth z spans z / focalLength * pixelSize
                // millimetres, and the square of that is its area. For example, z 1000, focal
                // length 2 and pixel size 0.02 give 10 mm and 100 mm².
                pixelScaleX = (pixelScaleX * pixelSizeMM * (pixelScaleX * pixelSizeMM));
                sampleAreaMM2 = Convert.ToDouble(pixelScaleX);
                areaMM2 = areaMM2 + sampleAreaMM2;
                if (Type == StreakType.Amplitude)
                {
                    // Volume uses the height above the floor, but never less than
                    // amplitudeHeightMM, so low pixels still add a minimum slab; both streak types
                    // apply the same rule.
                    if (sampleZMM > amplitudeHeightMM)
                    {
                        sampleVolumeMM3 = (sampleAreaMM2 * sampleZMM);
                    }
                    else
                    {
                        sampleVolumeMM3 = (sampleAreaMM2 * amplitudeHeightMM);
                    }
                }
                else if (Type == StreakType.Z)
                {
                    if (sampleZMM > amplitudeHeightMM)
                    {
                        sampleVolumeMM3 = (sampleAreaMM2 * sampleZMM);

                    }
                    else
                    {
                        sampleVolumeMM3 = (sampleAreaMM2 * amplitudeHeightMM);
                    }
                }

                // Incremental measurement sums
                volumeMM3 += sampleVolumeMM3;

                // Next Sample index
                i++;
            }
        }

        /// <summary>
        /// Determine if this streak is vertically continuous with another streak.
        /// </summary>
        /// <param name="upperStreak"></param>
        /// <returns></returns>
        public bool IsVerticallyConnected(TOFStreak upperStreak)
        {
            // Only the row directly above can connect. With noEdgeOverlap at 0, StartColumn +
            // Length is one past EndColumn, so the checks below fail only when at least one empty
            // column separates the streaks. Diagonal touching counts: a streak on columns 0..4
            // connects to an upper streak starting at column 5, but not to one starting at 6.
            int noEdgeOverlap = 0;

            // Check to see if this streak is one row below
            if ((upperStreak.Row + 1) != this.Row)
            {
                return false;
            }

            // Check to see if this streak is on the right of the upper streak
            if ((StartColumn + Length + noEdgeOverlap) < upperStreak.StartColumn)
            {
                return false;
            }

            // Check to see if this streak is on the left of the upper streak
            if ((upperStreak.StartColumn + upperStreak.Length + noEdgeOverlap) < StartColumn)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determine if this streak is vertically continuous with another streak,
        /// while allowing for the specified amount of pixel overlap
        /// </summary>
        /// <param name="upperStreak">Streak the vertical alignment is being tested against</param>
        /// <param name="minimumHorizontalOverlap">Minimum pixel overlap</param>
        /// <param name="enforceMatchingStreakTypes">Enforce/Ignore streak types for connection</param>
        /// <returns>True if connected vertically (with same type when enforced), False otherwise.</returns>
        public bool IsVerticallyConnected(TOFStreak upperStreak, int minimumHorizontalOverlap, bool enforceMatchingStreakTypes)
        {
            // Both values measure reach rather than shared columns. With this streak on 3..7 and
            // the upper one on 6..10 they are 2 and 8, so a minimum of 2 passes; when one streak
            // spans the other, both exceed the shared count. A minimum of 1 requires at least one
            // shared column, and 0 also accepts diagonal touching.
            int overlapLeft = 0;        // Horizontal overlap
            int overlapRight = 0;       // Horizontal overlap

            // Check to see if this streak is one row below
            if ((upperStreak.Row + 1) != this.Row)
            {
                return false;
            }

            // Enforce common streak types
            if (enforceMatchingStreakTypes &&
                this.Type != upperStreak.Type)
            {
                return false;
            }

            // Check to see if the upper streak overlaps this one from the left (upper right)
            overlapLeft = (this.EndColumn - upperStreak.StartColumn) + 1;
            if (overlapLeft < minimumHorizontalOverlap)
            {
                return false;
            }
            
            // Check to see if the upper streak overlaps this one from the right (upper left)
            overlapRight = (upperStreak.EndColumn - this.StartColumn) + 1;
            if (overlapRight < minimumHorizontalOverlap)
            {
                return false;
            }

            return true;
        }

        public void AddPoint(TOFPoint newPoint, bool touchesBoundary)
        {
            // No column is passed in, so each call appends the pixel just right of EndColumn and
            // pixels must arrive in column order.
            Length++;
            EndColumn++;
            if (touchesBoundary)
            {
                TouchesBoundary = true;
            }

            if (newPoint.Distance < NearestPoint.Distance)
            {
                NearestPoint = newPoint;
            }
        }

        public void ExtendByOne()
        {
            Length++;
            EndColumn++;
        }

        /// <summary>
        /// Streaks come out in row order, left to right within a row, and none spans two rows.
        /// Width and height must stay below 65536, because the row and column counters are ushort.
        /// </summary>
        public static List<TOFStreak> GenerateStreaksAXYZStreaks(
            short[] aValues, short[] xValues, short[] yValues, short[] zValues,
            uint imageWidth, uint imageHeight,
            int minimumX, int maximumX,
            int minimumY, int maximumY,
            int distanceFloorMM, int distanceObjectThresholdMM, int amplitudeObjectThreshold,
            int minimumStreakLength,
            bool joinDarkPixels)
        {
            List<TOFStreak> outputStreaks = new List<TOFStreak>();

            // Streak saved transforms to hopefully improve clarity
            StreakType lastStreakType = StreakType.None;
            StreakType currentStreakType;
            TOFStreak currentStreak = null;
            uint currentRowStart = 0;
            short currentA = 0;
            short currentX = 0;
            short currentY = 0;
            short currentZ = 0;
            uint streakCounter = 0;

            bool enableDistanceDetection = false;
            bool enableAmplitudeDetection = false;

            for (ushort row = 0; row < imageHeight; row++)
            {
                streakCounter = 0;
                currentRowStart = row * imageWidth;
                for (ushort i = 0; i < imageWidth; i++)
                {
                    currentA = aValues[(int)currentRowStart + i];
                    currentX = xValues[(int)currentRowStart + i];
                    currentY = yValues[(int)currentRowStart + i];
                    currentZ = zValues[(int)currentRowStart + i];
                    enableDistanceDetection = false;
                    enableAmplitudeDetection = false;
                    // A pixel qualifies when amplitude exceeds 10, z is positive, X and Y lie
                    // inside the inclusive bounds, and an enabled test is met; a threshold of 0 or
                    // less disables its test. For example, floor 2000, threshold 50 and z 1940
                    // pass the distance test because 60 >= 50.
                    if(currentA > 10 &&
                        currentZ > 0 &&
                        currentX >= minimumX && currentX <= maximumX &&
                        currentY >= minimumY && currentY <= maximumY)
                    {
                        enableAmplitudeDetection = (amplitudeObjectThreshold > 0 ?
                            (currentA >= amplitudeObjectThreshold) : false);
                        enableDistanceDetection = (distanceObjectThresholdMM > 0 ?
                            ((distanceFloorMM - currentZ) >= distanceObjectThresholdMM) : false);
                    }

                    if (enableAmplitudeDetection || enableDistanceDetection)
                    {
                        if (enableDistanceDetection)
                        {
                            if (lastStreakType == StreakType.Amplitude)
                            {
                                currentStreakType = StreakType.Amplitude;
                            }
                            else
                            {
                                currentStreakType = StreakType.Z;
                            }
                        }
                        else
                        {
                            if (lastStreakType == StreakType.Z)
                            {
                                currentStreakType = StreakType.Z;
                            }
                            else
                            {
                                currentStreakType = StreakType.Amplitude;
                            }
                        }

                        // Force Z streak type
                        currentStreakType = StreakType.Z;
                        // The assignment above replaces the chosen type with Z, so every streak
                        // produced has Type Z, and each qualifying pixel after the first extends
                        // the current streak.
                        if (currentStreak != null)
                        {
                            if (currentStreak.Type == currentStreakType)
                            {
                                currentStreak.ExtendByOne();
                            }
                            else
                            {
                                if (currentStreak.Length >= minimumStreakLength)
                                {
                                    outputStreaks.Add(currentStreak);
                                    streakCounter++;
                                }
                                currentStreak = null;
                                lastStreakType = StreakType.None;

                                currentStreak = new TOFStreak(currentStreakType, row, i);
                                lastStreakType = currentStreakType;
                            }
                        }
                        else
                        {
                            currentStreak = new TOFStreak(currentStreakType, row, i);
                            lastStreakType = currentStreakType;
                        }
                    }
                    else if (currentStreak != null)
                    {
                        // A non-qualifying pixel closes the run, and runs shorter than
                        // minimumStreakLength are dropped instead of emitted.
                        if (currentStreak.Length >= minimumStreakLength)
                        {
                            outputStreaks.Add(currentStreak);
                            streakCounter++;
                        }
                        currentStreak = null;
                        lastStreakType = StreakType.None;
                    }
                }
                // The streak is closed at the end of the row so it never wraps onto the next row.
                if (currentStreak != null)
                {
                    if (currentStreak.Length >= minimumStreakLength)
                    {
                        outputStreaks.Add(currentStreak);
                        streakCounter++;
                    }
                    currentStreak = null;
                    lastStreakType = StreakType.None;
                }

                // Join dark pixels else irregular spacing on MMZ ramps
                if (joinDarkPixels)
                {
                    int cpi;
                    bool isFirst;
                    bool isLast;
                    // streakCounter holds the number of streaks emitted for this row, so they are
                    // the last streakCounter entries of the list; with none, the loop does not
                    // run.
                    for (uint k = Convert.ToUInt32(outputStreaks.Count - streakCounter); k < outputStreaks.Count; k++)
                    {
                        isFirst = ((k - (outputStreaks.Count - streakCounter)) == 0);
                        isLast = ((k - (outputStreaks.Count - streakCounter)) == (streakCounter - 1));
                        currentStreak = outputStreaks[Convert.ToInt32(k)];
                        // Only middle streaks of at least 4 pixels grow: the leftmost is skipped,
                        // and the rightmost never enters the while loop. Growth covers pixels with
                        // z = 0 and stops at the first non-zero z, which every qualifying pixel
                        // has, so it cannot run into the next streak.
                        if (!isFirst && currentStreak.Length >= 4)
                        {
                            while (!isLast && (currentStreak.EndColumn + 1) < imageWidth)
                            {
                                cpi = (int)currentRowStart + currentStreak.EndColumn + 1;
                                if (zValues[cpi] != 0)
                                {
                                    break;
                                }
                                currentStreak.EndColumn++;
                                currentStreak.Length++;
                            }
                        }
                    }
                    // currentStreak served as the loop variable, so clearing it stops the next row
                    // from extending one of this row's streaks.
                    currentStreak = null;
                }
            }
            return outputStreaks;
        }
    }
}

/*
 * Checks the library's analysis routines on small hand-built scenes: streaks and blobs, contour
 * bands, the angle between two datums, line profiles, background averaging, volume peak height
 * zoning and boresight target detection. Each test fills the planes of a fresh capture directly,
 * calls one analysis entry point and asserts exact numbers worked out from that scene. Planes are
 * indexed row-major as y * width + x, so index 17 in a 16-wide image is pixel (1, 1). The helpers
 * ProfileCapture, Belt and BoresightTargets build a new capture on every call, so no test sees
 * another test's edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TOF3DLibrary;
using Xunit;

namespace TOF3DLibrary.Tests
{
    public class AnalysisTests
    {
        /// <summary>
        /// Builds a capture whose planes hold width × height values; the same 10 mm focal length
        /// and 0.02 mm pitch are passed by hand to ComputeAreaVolumePeak in the blob test.
        /// </summary>
        private static TOFCapture Capture(uint width, uint height)
        {
            TOFCapture capture = new TOFCapture();
            capture.Initialize(new TOFParameters { ImageWidth = width, ImageHeight = height, FocalLengthMM = 10f, PixelPitchXMM = 0.02f, PixelPitchYMM = 0.02f }, 0);
            return capture;
        }

        [Fact]
        public void StreaksFollowObjectsAboveTheFloorAndJoinDarkPixels()
        {
            // Readings of 1800 mm sit above the 2000 mm floor, and pixels 7 and 8 read 0; pixel 13
            // is a lone 1800 mm reading whose amplitude is lowered to 10 below, and it forms no
            // streak.
            short[] z = { 1800, 1800, 2000, 1800, 1800, 1800, 1800, 0, 0, 2000, 1800, 1800, 2000, 1800 };
            short[] a = new short[14], xy = new short[14];
            for (int i = 0; i < 14; i++) a[i] = 50;
            a[13] = 10;

            List<TOFStreak> streaks = TOFStreak.GenerateStreaksAXYZStreaks(a, xy, xy, z, 14, 1, -100, 100, -100, 100, 2000, 100, 0, 2, false);
            Assert.Equal(new[] { "0-1", "3-6", "10-11" }, streaks.ConvertAll(s => s.StartColumn + "-" + s.EndColumn).ToArray());
            // Streak 3 to 6 counts both ends: 6 − 3 + 1 = 4.
            Assert.Equal(4, streaks[1].Length);

            // With the last argument true, streak 3 to 6 runs on through the zero pixels 7 and 8
            // to end at 8 (length 6), while 10 to 11 stays as it was because pixel 9 reads the
            // 2000 mm floor, not 0.
            streaks = TOFStreak.GenerateStreaksAXYZStreaks(a, xy, xy, z, 14, 1, -100, 100, -100, 100, 2000, 100, 0, 2, true);
            Assert.Equal(8, streaks[1].EndColumn);
            Assert.Equal(6, streaks[1].Length);
            Assert.Equal(11, streaks[2].EndColumn);
        }

        [Fact]
        public void BlobsMergeAUShapeAndMeasureAreaVolumeAndExtents()
        {
            TOFCapture capture = Capture(16, 6);
            for (int i = 0; i < 16 * 6; i++)
            {
                capture.FilteredAmplitudes[i] = 50;
                capture.FilteredXsMM[i] = (short)(10 * (i % 16));
                capture.FilteredYsMM[i] = (short)(10 * (i / 16));
                capture.FilteredZsMM[i] = 2000;
            }
            // Row 1 columns 1–2 and 5–6 are the arms and row 2 columns 1–6 the base of a U; 78 is
            // a lone raised pixel at row 4, column 14.
            foreach (int i in new[] { 17, 18, 21, 22, 33, 34, 35, 36, 37, 38, 78 })
                capture.FilteredZsMM[i] = 1000;
            // Row 4 columns 10–12, kept apart from pixel 78 by the floor reading at column 13.
            foreach (int i in new[] { 74, 75, 76 })
                capture.FilteredZsMM[i] = 1500;

            List<TOFStreak> streaks = TOFStreak.GenerateStreaksAXYZStreaks(capture.FilteredAmplitudes, capture.FilteredXsMM, capture.FilteredYsMM, capture.FilteredZsMM,
                16, 6, -1000, 1000, -1000, 1000, 2000, 100, 0, 2, false);
            List<TOFBlob> blobs = TOFBlob.GenerateBlobs(streaks, 1, false);

            // The two arms join through the base into one blob of 2 + 2 + 6 = 10 pixels, and the
            // lone pixel 78 gives no blob of its own.
            Assert.Equal(2, blobs.Count);
            Assert.Equal(10, blobs[0].TotalArea);
            Assert.Equal(3, blobs[1].TotalArea);
            // With 5 as the last argument the 10-pixel blob is passed over and the 3-pixel blob is
            // chosen, while 100 lets the larger one win.
            Assert.Same(blobs[0], TOFBlob.FindLargestBlob(blobs, 2, 100));
            Assert.Same(blobs[1], TOFBlob.FindLargestBlob(blobs, 2, 5));

            double area = 0, volume = 0;
            short peak = 0, peakX = 0, peakY = 0;
            blobs[1].ComputeAreaVolumePeak(capture.FilteredAmplitudes, capture.FilteredXsMM, capture.FilteredYsMM, capture.FilteredZsMM,
                16, 6, 2000, 0, 10.0, 0.02, ref area, ref volume, ref peak, ref peakX, ref peakY);
            // At Z 1500 each pixel spans 1500 × 0.02 / 10 = 3 mm per side, so 9 mm² per pixel and
            // 27 mm² for three pixels.
            Assert.Equal(3 * 9.0, area, 6);
            // Volume multiplies that area by the height above the 2000 mm floor: 27 × (2000 −
            // 1500) = 13,500.
            Assert.Equal(3 * 9.0 * 500, volume, 3);

            // Only the Filtered planes were written, yet the extents come from capture.Points, so
            // the points reflect those planes.
            blobs[0].ComputeCartesianExtents(capture.Points, 16, 6);
            Assert.True(blobs[0].CartesianExtentsValid);
            // Columns 1–6 at 10 mm steps give X 10 to 60, rows 1–2 give Y 10 to 20, and every U
            // pixel sits at Z 1000.
            Assert.Equal(new[] { 10.0, 60.0, 10.0, 20.0, 1000.0 }, new[] { blobs[0].MinimumXExtentMM, blobs[0].MaximumXExtentMM, blobs[0].MinimumYExtentMM, blobs[0].MaximumYExtentMM, blobs[0].MaximumZExtentMM });
        }

        [Fact]
        public void ContourMapFindsOneContourPerConnectedRegionOfEachBand()
        {
            TOFCapture capture = Capture(10, 3);
            // Two separate 1010 mm regions: a 2×2 block at columns 0–1 and a run at row 0, columns
            // 6–8.
            foreach (int i in new[] { 0, 1, 10, 11, 6, 7, 8 })
                capture.RawZsMM[i] = 1010;
            // Pixels 24 and 25 are neighbours in row 2; the test expects 1260 and 1299 to share
            // one band.
            capture.RawZsMM[24] = 1260;
            capture.RawZsMM[25] = 1299;

            TOFContourMap map = new TOFContourMap();
            map.GenerateContours(capture, false);

            Assert.Equal(47, map.Contours.Count);
            // Band 16 holds both 1010 mm regions, and as they don't touch it gets two contour
            // lines.
            Assert.Equal(2, map.Contours[16].ContourLines.Count);
            Assert.Single(map.Contours[21].ContourLines);
            Assert.Empty(map.Contours[0].ContourLines);
        }

        private static TOFCapture ProfileCapture()
        {
            TOFCapture capture = Capture(8, 8);
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                {
                    // Amplitude is 10x + 100, plus 30 on row 1, and 0 in column 4; for example
                    // pixel (2, 1) reads 120 + 30 = 150.
                    capture.RawAmplitudes[y * 8 + x] = (short)(x == 4 ? 0 : 10 * x + 100 + (y == 1 ? 30 : 0));
                    capture.RawDistancesMM[y * 8 + x] = (short)(1000 + x);
                    capture.RawZsMM[y * 8 + x] = (short)(900 + y);
                }
            return capture;
        }

        [Fact]
        public void AngleBetweenTwoDatumsNeedsEnoughValidPixelsInEach()
        {
            // Z climbs 10 mm for each 10 mm of X, so the surface leans at 45 degrees.
            TOFCapture capture = Capture(12, 6);
            for (int i = 0; i < 12 * 6; i++)
            {
                capture.FilteredAmplitudes[i] = 50;
                capture.FilteredXsMM[i] = (short)(10 * (i % 12));
                capture.FilteredYsMM[i] = (short)(10 * (i / 12));
                capture.FilteredZsMM[i] = (short)(1000 + 10 * (i % 12));
            }
            double angle = 0;
            // Along X the surface rises 10 mm per 10 mm, so the angle is atan(10 / 10).
            Assert.True(capture.ComputeAngle3D(3, 2, 8, 2, 2, false, false, ValueSelectionType.POINT_Z, true, ref angle));
            Assert.Equal(45.0, angle, 6);

            // The second datum's pixels all read nothing.
            for (int i = 0; i < 12 * 6; i++)
            {
                if (i % 12 >= 6)
                {
                    capture.FilteredAmplitudes[i] = 0;
                    capture.FilteredZsMM[i] = 0;
                }
            }
            Assert.False(capture.ComputeAngle3D(3, 2, 8, 2, 2, false, false, ValueSelectionType.POINT_Z, true, ref angle));
        }

        [Fact]
        public void ProfileAveragesABandAcrossTheLineAndSkipsInvalidPixels()
        {
            TOFProfile profile = new TOFProfile();
            Assert.True(profile.Initialize(new Integer2DPoint { X = 1, Y = 2 }, new Integer2DPoint { X = 6, Y = 2 }));
            // Each value averages rows 1 to 3 at one column: column 1 gives (140 + 110 + 110) / 3
            // = 120; column 4 reads amplitude 0 and yields the -1 passed in.
            Assert.True(profile.ComputeProfile(ProfileCapture(), ValueSelectionType.AMPLITUDE, false, false, false, -1, 3));

            Assert.Equal(6, profile.TotalPoints);
            Assert.Equal(new short[] { 120, 130, 140, -1, 160, 170 }, profile.Values);
            Assert.Equal(120, profile.Stats.Minimum);
            Assert.Equal(170, profile.Stats.Maximum);
            // The -1 sample is left out of the statistics: (120 + 130 + 140 + 160 + 170) / 5 =
            // 144.
            Assert.Equal(144, profile.Stats.Average, 6);
        }

        [Fact]
        public void ProfileOfAShortLineHasNothingToCompute()
        {
            TOFProfile profile = new TOFProfile();
            Assert.True(profile.Initialize(new Integer2DPoint { X = 1, Y = 1 }, new Integer2DPoint { X = 4, Y = 1 }));
            // A 4-pixel line gives no points at all, where the 6-pixel line above gave 6.
            Assert.Equal(0, profile.TotalPoints);
            Assert.False(profile.ComputeProfile(ProfileCapture(), ValueSelectionType.AMPLITUDE, false, false, false, -1));
        }

        [Fact]
        public void ProfileExportsOneCsvRowPerSample()
        {
            TOFProfile profile = new TOFProfile();
            // The line runs to row 9 of an 8-row image.
            profile.Initialize(new Integer2DPoint { X = 2, Y = 0 }, new Integer2DPoint { X = 2, Y = 9 });
            // A fixed name in the temp folder; the file is deleted once its lines are read.
            string fileName = Path.Combine(Path.GetTempPath(), "profile-test.csv");

            Assert.True(profile.ExportProfile(fileName, ProfileCapture(), false, false, false, -1, false));
            string[] lines = File.ReadAllLines(fileName);
            File.Delete(fileName);

            // One header line plus ten samples for rows 0 to 9.
            Assert.Equal(11, lines.Length);
            Assert.Equal("Index,ImageX,ImageY,Amplitude,Distance,CartesianX,CartesianY,CartesianZ,", lines[0]);
            // Sample 2 is pixel (2, 1): amplitude 20 + 100 + 30 = 150, distance 1002, Z 900 + 1; X
            // and Y were never set, so they read 0.
            Assert.Equal("2,2,1,150,1002,0,0,901,", lines[2]);
            // Row 9 lies past the image and exports as all zeros.
            Assert.Equal("10,2,9,0,0,0,0,0,", lines[10]);
        }

        [Fact]
        public void BackgroundAveragesPixelsValidInEveryCapture()
        {
            TOFCapture first = Capture(2, 2), second = Capture(2, 2);
            short[] amplitudes1 = { 100, 50, 60, 70 }, amplitudes2 = { 200, 0, 80, 90 };
            short[] distances1 = { 1000, 900, 0, 700 }, distances2 = { 1011, 900, 800, 701 };
            for (int i = 0; i < 4; i++)
            {
                // Index i maps to Points[i / 2][i % 2], the same row-major order as the planes
                // asserted on below.
                first.Points[i / 2][i % 2].SetRawValues(amplitudes1[i], distances1[i]);
                second.Points[i / 2][i % 2].SetRawValues(amplitudes2[i], distances2[i]);
            }

            TOFBackground background = new TOFBackground(new List<TOFCapture> { first, second }, false);

            // Pixel 0 averages (100 + 200) / 2; pixel 1 has amplitude 0 in the second capture and
            // pixel 2 distance 0 in the first, so both come out 0.
            Assert.Equal(new short[] { 150, 0, 0, 80 }, background.RawAmplitudes);
            // The halves 1005.5 and 700.5 come out as 1006 and 700, each the even neighbour.
            Assert.Equal(new short[] { 1006, 0, 0, 700 }, background.RawDistancesMM);
            Assert.Equal(TOFPointType.BACKGROUND, background.Points[0][0].Type);
            Assert.Equal(TOFPointType.IGNORED, background.Points[0][1].Type);
            Assert.True(background.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES));
        }

        private static TOFCapture Belt(bool withParcel)
        {
            TOFCapture capture = Capture(9, 9);
            for (int i = 0; i < 81; i++)
                capture.FilteredZsMM[i] = 2000;
            if (withParcel)
            {
                for (int y = 3; y <= 5; y++)
                    for (int x = 3; x <= 5; x++)
                        capture.FilteredZsMM[y * 9 + x] = 1504;
                // The centre pixel at 1500 is the one high point; the ring around it reads 1504.
                capture.FilteredZsMM[4 * 9 + 4] = 1500;
            }
            return capture;
        }

        [Fact]
        public void VolumePeakHeightFindsTheParcelTopInTheCentreZone()
        {
            VolumePeakHeightDetector detector = new VolumePeakHeightDetector();
            detector.SetInputs(0, 0, 2000, 600, 600, 1000);

            Assert.True(detector.ComputeResults(Belt(true)));
            Assert.Equal(4, detector.PeakZoneIndex);
            // The height is 2000 − 1504 = 496, from the ring around the centre, not the 500 the
            // single 1500 mm pixel would give, while the peak pixel is still (4, 4).
            Assert.Equal(496, detector.PeakZHeightMM);
            Assert.Equal(4, detector.PeakZPixelX);
            Assert.Equal(4, detector.PeakZPixelY);
            Assert.True(detector._Zones[4].IsWarningZone);
            Assert.False(detector._Zones[5].IsWarningZone);
        }

        [Fact]
        public void VolumePeakHeightOfALocatedBinIsZonedInTheBinsOwnFrame()
        {
            // 50 mm pixels over a belt 2000 mm away, with a bump peaking 1000 mm away at pixel
            // (9, 5): X = 150, Y = 0.
            TOFCapture capture = Capture(12, 10);
            for (int y = 0; y < 10; y++)
            {
                for (int x = 0; x < 12; x++)
                {
                    int distanceFromPeak = System.Math.Abs(x - 9) + System.Math.Abs(y - 5);
                    capture.FilteredXsMM[y * 12 + x] = (short)((x - 6) * 50);
                    capture.FilteredYsMM[y * 12 + x] = (short)((y - 5) * 50);
                    // Z grows 2 mm for each step of Manhattan distance from (9, 5) out to 3, and
                    // the rest is the 2000 mm belt.
                    capture.FilteredZsMM[y * 12 + x] = (short)(distanceFromPeak <= 3 ? 1000 + 2 * distanceFromPeak : 2000);
                }
            }
            // The bin was located turned by 90 degrees: the anti-locate transform turns the peak
            // back to X = 0, Y = -150 in the bin, zone 1 of its 200 mm zones (zone 5 unturned).
            TOFTransform antiLocate = new TOFTransform();
            antiLocate.RotateYawDegrees = -90;
            antiLocate.UpdateTransform();
            VolumePeakHeightDetector detector = new VolumePeakHeightDetector();
            detector.SetInputs(0, 0, 1500, 600, 600, 1000, antiLocate);

            Assert.True(detector.ComputeResults(capture));
            Assert.Equal(1, detector.PeakZoneIndex);
            Assert.Equal(9, detector.PeakZPixelX);
            Assert.Equal(5, detector.PeakZPixelY);
        }

        [Fact]
        public void VolumePeakHeightOfAnEmptyBeltReportsNoZone()
        {
            VolumePeakHeightDetector detector = new VolumePeakHeightDetector();
            detector.SetInputs(0, 0, 2000, 600, 600, 1000);

            Assert.False(detector.ComputeResults(Belt(false)));
            // With no parcel there is no zone and the height stays 0.
            Assert.Equal(-1, detector.PeakZoneIndex);
            Assert.Equal(0, detector.PeakZHeightMM);
        }

        private static TOFCapture BoresightTargets(bool withLowerLeft)
        {
            TOFCapture capture = Capture(40, 40);
            // Four 3×3 bright squares centred on the positions also passed to
            // DetectBoreSiteLocation.
            foreach (int[] centre in new[] { new[] { 9, 8 }, new[] { 29, 8 }, new[] { 9, 28 }, new[] { 29, 28 } })
            {
                // Leaves out the lower-left square when asked, for the missing-target test.
                if (!withLowerLeft && centre[0] == 9 && centre[1] == 28)
                    continue;
                for (int y = centre[1] - 1; y <= centre[1] + 1; y++)
                    for (int x = centre[0] - 1; x <= centre[0] + 1; x++)
                        capture.RawAmplitudes[y * 40 + x] = 1000;
            }
            return capture;
        }

        private static bool DetectBoresight(TOFCapture capture, double[] results, ref string error)
        {
            double cx = 0, cy = 0, dx = 0, dy = 0, angle1 = 0, angle2 = 0, width = 0, height = 0;
            bool found = TOFBoresight.DetectBoreSiteLocation(capture, false, 9, 8, 29, 8, 9, 28, 29, 28, 10, 10, 500, 2000, 4, 100,
                ref cx, ref cy, ref dx, ref dy, ref angle1, ref angle2, ref width, ref height, ref error);
            new[] { cx, cy, dx, dy, angle1, angle2, width, height }.CopyTo(results, 0);
            return found;
        }

        [Fact]
        public void BoresightCentreIsWhereTheTargetDiagonalsCross()
        {
            double[] results = new double[8];
            string error = "";
            Assert.True(DetectBoresight(BoresightTargets(true), results, ref error), error);

            // The diagonals cross at ((9 + 29) / 2, (8 + 28) / 2) = (19, 18), which lies 1 and 2
            // pixels from the 20, 20 centre of the 40×40 image.
            Assert.Equal(new[] { 19.0, 18.0, 1.0, 2.0 }, new[] { results[0], results[1], results[2], results[3] });
            // Each diagonal spans 20 pixels in X and 20 in Y, so both lean at 45 degrees.
            Assert.Equal(45.0, results[4], 9);
            Assert.Equal(45.0, results[5], 9);
            // Width and height are the target spacing: 29 − 9 = 20 and 28 − 8 = 20.
            Assert.Equal(20.0, results[6], 9);
            Assert.Equal(20.0, results[7], 9);
        }

        [Fact]
        public void BoresightNamesTheMissingTarget()
        {
            double[] results = new double[8];
            string error = "";
            Assert.False(DetectBoresight(BoresightTargets(false), results, ref error));
            // Failure returns false and names the target that is missing through the error string.
            Assert.Equal("(LL) Lower Left boresight blob was not found", error);
        }
    }
}

/*
 * Exercises the numeric helpers with small inputs whose answers can be worked by hand: plane
 * fitting, point transforms, vignette correction, the phase-to-distance table, two histogram
 * kinds, automatic limits, per-pixel and scalar statistics, and time- or sample-based trends. Each
 * test builds its own object, feeds a known sequence and checks the results. The expected numbers
 * show each class's rules: when input is refused, when limits move, and which variance divisor is
 * used.
 */
using System;
using System.IO;
using TOF3DLibrary;
using Xunit;

namespace TOF3DLibrary.Tests
{
    public class MeasurementTests
    {
        [Fact]
        public void PlaneFitterRecoversATiltedPlane()
        {
            // z = 2x + 3y + 5
            TOFPlaneFitter fitter = new TOFPlaneFitter();
            // All five points lie on z = 2x + 3y + 5, so the fit is exact. At (3, 2) it gives 6 +
            // 6 + 5 = 17. The normal (2, 3, -1) has length √14, so its angle is acos(1/√14), about
            // 74.5 degrees.
            Assert.True(fitter.Fit3DPlane(new double[] { 0, 1, 0, 1, 2 }, new double[] { 0, 0, 1, 1, 1 }, new double[] { 5, 7, 8, 10, 12 }));

            double z, angle;
            Assert.True(fitter.ComputeFittedZ(3, 2, out z));
            Assert.Equal(17.0, z, 9);
            Assert.True(fitter.ComputePlaneAngleToXYAxis(out angle));
            Assert.Equal(Math.Acos(1 / Math.Sqrt(14)) * 180 / Math.PI, angle, 9);
        }

        [Fact]
        public void PlaneFitterNeedsThreePoints()
        {
            TOFPlaneFitter fitter = new TOFPlaneFitter();
            double z;
            // Two points cannot fix a plane, so Fit3DPlane returns false and ComputeFittedZ then
            // refuses too.
            Assert.False(fitter.Fit3DPlane(new double[] { 0, 1 }, new double[] { 0, 1 }, new double[] { 0, 1 }));
            Assert.False(fitter.ComputeFittedZ(1, 1, out z));
        }

        [Fact]
        public void TransformRotatesAndTranslatesOnlyAfterUpdate()
        {
            // Setting angles and offsets alone changes nothing: TransformPoint leaves the point as
            // given until UpdateTransform runs.
            TOFTransform transform = new TOFTransform { RotateYawDegrees = 90, TranslateX = 10 };
            short x = 100, y = 0, z = 1000;
            transform.TransformPoint(ref x, ref y, ref z);
            Assert.Equal(new short[] { 100, 0, 1000 }, new[] { x, y, z });

            // Yaw 90 turns (x, y) = (100, 0) into (0, 100). The x shift of 10 is added after
            // rotating, giving (10, 100, 1000).
            transform.UpdateTransform();
            Assert.True(transform.IsActive);
            transform.TransformPoint(ref x, ref y, ref z);
            Assert.Equal(new short[] { 10, 100, 1000 }, new[] { x, y, z });

            // ResetTransform also clears the x shift. Pitch 90 then maps (y, z) = (100, 1000) to
            // (-1000, 100) and leaves x at 0.
            transform.ResetTransform();
            transform.RotatePitchDegrees = 90;
            transform.UpdateTransform();
            x = 0; y = 100; z = 1000;
            transform.TransformPoint(ref x, ref y, ref z);
            Assert.Equal(new short[] { 0, -1000, 100 }, new[] { x, y, z });
        }

        [Fact]
        public void VignetteMapGrowsWithTheSquaredRadiusAndSavesAsFixedPoint()
        {
            TOFVignette vignette = new TOFVignette();
            // On a 5 x 3 map centred at column 2, row 1, each factor is 1 + 0.01 r². Index 7 is
            // the centre (1.0); index 0, at offset (-2, -1), has r² = 5 (1.05); index 5, at (-2,
            // 0), has r² = 4 (1.04).
            vignette.Initialize(5, 3, 2, 1, 0.01, 0, 0);
            Assert.Equal(1.0, vignette.CorrectionMap[7], 12);
            Assert.Equal(1.05, vignette.CorrectionMap[0], 12);
            Assert.Equal(1.04, vignette.CorrectionMap[5], 12);

            string fileName = Path.Combine(Path.GetTempPath(), "vignette-test.bin");
            // The file holds one 16-bit value per pixel, 15 x 2 = 30 bytes, scaled by 256. 1.05 x
            // 256 = 268.8 is stored as 269, and the centre as 256.
            Assert.True(vignette.SaveScaledMap(fileName));
            byte[] saved = File.ReadAllBytes(fileName);
            File.Delete(fileName);
            Assert.Equal(30, saved.Length);
            Assert.Equal(269, BitConverter.ToInt16(saved, 0));
            Assert.Equal(256, BitConverter.ToInt16(saved, 14));
        }

        [Fact]
        public void AmplitudeDistanceLookupMatchesThePhaseAngleInEachQuadrant()
        {
            TOFAmpDistLUT lut = new TOFAmpDistLUT();
            short amplitude = 0, distance = 0;
            // Before Initialize, lookups return false.
            Assert.False(lut.LookupAmplitudeAndDistance(120, 50, ref amplitude, ref distance));

            lut.Initialize(20000000, 200);
            // 1.49896229e+08 / 20000000 x 1000 is about 7494.8 per phase cycle, or 1192.8 per
            // radian. Each delta pair has amplitude √(120² + 50²) = 130. The distance must be
            // within 3 of (atan2 + π) times that scale in all four quadrants and on the axis.
            double millimetresPerRadian = 1.49896229e+08 / 20000000 / (2 * Math.PI) * 1000;
            foreach (short[] delta in new[] { new short[] { 120, 50 }, new short[] { 120, -50 }, new short[] { -120, 50 }, new short[] { -120, -50 }, new short[] { 0, 130 } })
            {
                Assert.True(lut.LookupAmplitudeAndDistance(delta[0], delta[1], ref amplitude, ref distance));
                Assert.Equal(130, amplitude);
                Assert.InRange(distance - (Math.Atan2(delta[1], delta[0]) + Math.PI) * millimetresPerRadian, -3.0, 3.0);
            }
        }

        [Fact]
        public void HistogramTracksThePeakBin()
        {
            // Ten bins of width 10 put 55, 56 and 57 together in bin 5, which PeakEntryValue
            // reports as 55. The out-of-range 150 still counts in TotalEntries, so the peak holds
            // 3 of 5, or 60 percent.
            Histogram histogram = new Histogram(0, 100, 10);
            foreach (int value in new[] { 55, 56, 57, 20, 150 })
                histogram.AddEntry(value);

            Assert.Equal(10, histogram.TotalBins);
            Assert.Equal(5, histogram.TotalEntries);
            Assert.Equal(5, histogram.PeakEntryIndex);
            Assert.Equal(60, histogram.PeakEntryPercent);
            Assert.Equal(55, histogram.PeakEntryValue);
        }

        [Fact]
        public void TOFHistogramBinsValuesAndFindsThresholdLimits()
        {
            short[] values = new short[51];
            int n = 0;
            foreach (int[] group in new[] { new[] { 5, 2 }, new[] { 35, 40 }, new[] { 55, 6 }, new[] { 95, 1 }, new[] { 150, 1 }, new[] { -1, 1 } })
                for (int i = 0; i < group[1]; i++)
                    values[n++] = (short)group[0];

            TOFHistogram histogram = new TOFHistogram();
            // Over 0..99 in 10 bins, 5, 35, 55 and 95 land in bins 0, 3, 5 and 9. Unlike in
            // Histogram, 150 and -1 are left out of TotalEntries, which is 49 of 51.
            histogram.ComputeHistogram(112, "Z", "mm", 0, 99, 10, values, n);

            Assert.Equal(10, histogram.TotalBins);
            Assert.Equal(49, histogram.TotalEntries);
            Assert.Equal(new[] { 2, 0, 0, 40, 0, 6, 0, 0, 0, 1 }, histogram.Bins);
            Assert.Equal(3, histogram.PeakBinIndex);
            Assert.Equal(7, histogram.NormalizingBinCount);

            int lower, upper;
            // At 10 percent, bins 3 and 5 (counts 40 and 6) stay in and the sparse end bins 0 and
            // 9 (counts 2 and 1) drop out. The limits are bin 3's lower edge, 30, and bin 5's
            // upper edge, 60, with empty bin 4 inside.
            histogram.ComputeThresholdLimits(10.0, out lower, out upper);
            Assert.Equal(30, lower);
            Assert.Equal(60, upper);
        }

        [Fact]
        public void AutoLimitsWidenSnapAndClamp()
        {
            int floor = 0, ceiling = 0;
            // The range 1234..1290 widens to whole hundreds, 1100..1400, leaving room on both
            // sides within 0..3000.
            AutoLimitsGenerator.GenerateLimits(1234, 1290, 0, 3000, 100, 200, ref floor, ref ceiling);
            Assert.Equal(1100, floor);
            Assert.Equal(1400, ceiling);

            // When widening would pass the given bounds 100 and 2900, the limits clamp to those
            // bounds.
            AutoLimitsGenerator.GenerateLimits(20, 2950, 100, 2900, 100, 200, ref floor, ref ceiling);
            Assert.Equal(100, floor);
            Assert.Equal(2900, ceiling);
        }

        [Fact]
        public void AutoInt32LimitsWidenAtOnceAndNarrowAfterDebounce()
        {
            AutoInt32Limits limits = new AutoInt32Limits(0, 5000, 10);
            Assert.True(limits.SetLimits(1000, 2000, 100, true));

            // Nine raises of the minimum, to 1031..1039, leave it at 1000. The tenth narrower
            // request, matching the 10 given to the constructor, moves it to 1030.
            for (int call = 1; call < 10; call++)
            {
                limits.SetLimits(1030 + call, 2000, 100, false);
                Assert.Equal(1000, limits.Minimum);
            }
            limits.SetLimits(1045, 2000, 100, false);
            Assert.Equal(1030, limits.Minimum);

            // A wider range takes effect on the first call, at both ends.
            limits.SetLimits(900, 2100, 100, false);
            Assert.Equal(900, limits.Minimum);
            Assert.Equal(2100, limits.Maximum);

            // A raise of 300 takes effect on the first call, unlike the small raises of 31 to 45
            // above.
            limits.SetLimits(1200, 2100, 100, false);
            Assert.Equal(1200, limits.Minimum);
        }

        [Fact]
        public void AutoInt32LimitsRejectValuesOutsideTheAllowedRange()
        {
            AutoInt32Limits limits = new AutoInt32Limits(0, 5000, 10);
            // A maximum over 5000 or a minimum above the maximum is refused, and the constructor's
            // 0..5000 limits stay in place.
            Assert.False(limits.SetLimits(100, 6000, 100, true));
            Assert.False(limits.SetLimits(300, 200, 100, true));
            Assert.Equal(0, limits.Minimum);
            Assert.Equal(5000, limits.Maximum);
        }

        [Fact]
        public void ArraySumGivesPerPixelStatisticsAndPoisonsOutOfRangePixels()
        {
            TOFArraySum sum = new TOFArraySum();
            // Pixel 2 receives 200, outside -100..100, so it is poisoned: its average reads 0 and
            // its span -1.
            sum.Restart(3, 0, -100, 100, -32000);
            sum.AddSample(new short[] { 2, 10, 50 });
            sum.AddSample(new short[] { 4, 20, 200 });

            Assert.Equal(2, sum.TotalSamples);
            Assert.Equal(3f, sum.GetAverageValue(0));
            Assert.Equal(2, sum.GetMinimumValue(0));
            Assert.Equal(4, sum.GetMaximumValue(0));
            Assert.Equal(2, sum.GetSpanValue(0));
            // The deviation divides by the sample count, not count minus one. Pixel 0 has 2 and 4
            // around 3, giving √((1 + 1) / 2) = 1; pixel 1, with 10 and 20, gives 5.
            Assert.Equal(1f, sum.GetStdDevValue(0), 5);
            Assert.Equal(5f, sum.GetStdDevValue(1), 5);
            Assert.Equal(0f, sum.GetAverageValue(2));
            Assert.Equal(-1, sum.GetSpanValue(2));
        }

        [Fact]
        public void ArraySumPoisonsAPixelTooBrightForAShortAndCountsTheFrame()
        {
            TOFArraySum sum = new TOFArraySum();
            // 40000 exceeds both the 15000 maximum and the short range, so pixel 1 is poisoned.
            // The frame still counts, and pixel 0 averages (100 + 300) / 2 = 200.
            sum.Restart(2, 0, 1, 15000, 0);
            sum.AddSample(new ushort[] { 100, 40000 });
            sum.AddSample(new ushort[] { 300, 200 });

            Assert.Equal(2, sum.TotalSamples);
            Assert.Equal(200f, sum.GetAverageValue(0));
            Assert.Equal(0f, sum.GetAverageValue(1));
        }

        [Fact]
        public void StatsFromSingleValuesFinishWithTheSampleDeviation()
        {
            TOFStats stats = new TOFStats();
            // Start(4, 1) asks for four values, and the fifth, 100, does not reach Maximum. The
            // mean is 4 and the squared deviations sum to 4 + 0 + 0 + 4 = 8; divided by 4 − 1 this
            // gives √(8/3).
            stats.Start(4, 1);
            foreach (double value in new[] { 2.0, 4.0, 4.0, 6.0, 100.0 })
                stats.AddValue(value);

            Assert.True(stats.IsFinished);
            Assert.Equal(2, stats.Minimum);
            Assert.Equal(6, stats.Maximum);
            Assert.Equal(4, stats.Average);
            Assert.Equal(Math.Sqrt(8.0 / 3.0), stats.StdDev, 9);
        }

        [Fact]
        public void StatsFromIterationsFinishWithTheSampleDeviation()
        {
            TOFStats stats = new TOFStats();
            // This asks for two iterations of three values; after the first, one remains. Over
            // 1..6 the mean is 3.5, the squared deviations sum to 17.5, and the sample deviation
            // divides by 6 − 1 = 5.
            stats.Start(2, 3);
            stats.AddIteration(new short[] { 1, 2, 3 }, 3);
            Assert.Equal(1, stats.ValuesRemaining);
            stats.AddIteration(new short[] { 4, 5, 6 }, 3);

            Assert.True(stats.IsFinished);
            Assert.Equal(5, stats.Span);
            Assert.Equal(3.5, stats.Average);
            Assert.Equal(Math.Sqrt(17.5 / 5), stats.StdDev, 9);
        }

        [Fact]
        public void TimedTrendKeepsSpacedSamplesInsideTheWindow()
        {
            TimedDataTrend trend = new TimedDataTrend();
            // Update before Initialize returns false.
            Assert.False(trend.Update(0, 1));

            // In a 1000 ms window, 50 is refused as too close to 0, while 100 is kept. At 1100 the
            // entry from 0 leaves the window, but 100, exactly 1000 back, stays.
            trend.Initialize(1000, 10, false);
            Assert.True(trend.Update(0, 1));
            Assert.False(trend.Update(50, 2));
            Assert.True(trend.Update(100, 3));
            Assert.True(trend.Update(1100, 4));

            TrendEntry[] entries = new TrendEntry[5];
            int count = 0;
            // One slot cannot hold the two entries, so the call fails. With five slots, count
            // becomes 2.
            Assert.False(trend.GetTrendEntries(new TrendEntry[1], 1, ref count));
            Assert.True(trend.GetTrendEntries(entries, 5, ref count));
            Assert.Equal(2, count);
            Assert.Equal(100, entries[0].ElapsedMsec);
            Assert.Equal(4.0, entries[1].Value);
        }

        [Fact]
        public void SampledTrendKeepsTheLastEntriesWithRunningExtremes()
        {
            SampledDataTrend trend = new SampledDataTrend();
            // With three slots, the first of four entries is dropped. Minimums and Maximums hold
            // running extremes from the start: the first 5 gives way to 3, and the maximum goes
            // 25, 25, 30.
            trend.Initialize(3, false);
            trend.Update(10, 5, 20);
            trend.Update(11, 3, 25);
            trend.Update(12, 7, 15);
            trend.Update(13, 6, 30);

            Assert.Equal(new[] { 11.0, 12.0, 13.0 }, trend.Entries);
            Assert.Equal(new[] { 3.0, 3.0, 3.0 }, trend.Minimums);
            Assert.Equal(new[] { 25.0, 25.0, 30.0 }, trend.Maximums);
            Assert.Equal(3.0, trend.MinimumTrendValue);
            Assert.Equal(30.0, trend.MaximumTrendValue);
        }
    }
}

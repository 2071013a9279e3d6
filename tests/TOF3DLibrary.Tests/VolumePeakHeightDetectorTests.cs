using TOF3DLibrary;
using Xunit;

namespace TOF3DLibrary.Tests
{
    public class VolumePeakHeightDetectorTests
    {
        /// <summary>
        /// A 12 x 10 capture whose pixels lie 50 mm apart (X = (x - 6) * 50, Y = (y - 5) * 50) over a
        /// belt 2000 mm away, with one bump whose nearest point, 1000 mm away, is at pixel (9, 5):
        /// X = 150, Y = 0.
        /// </summary>
        private static TOFCapture CreateBumpCapture()
        {
            TOFParameters parameters = new TOFParameters { ImageWidth = 12, ImageHeight = 10 };
            TOFCapture capture = new TOFCapture();
            capture.Initialize(parameters, 0);
            for (int y = 0; y < 10; y++)
            {
                for (int x = 0; x < 12; x++)
                {
                    int index = y * 12 + x;
                    int distanceFromPeak = System.Math.Abs(x - 9) + System.Math.Abs(y - 5);
                    capture.FilteredXsMM[index] = (short)((x - 6) * 50);
                    capture.FilteredYsMM[index] = (short)((y - 5) * 50);
                    capture.FilteredZsMM[index] = (short)(distanceFromPeak <= 3 ? 1000 + 2 * distanceFromPeak : 2000);
                }
            }
            return capture;
        }

        [Fact]
        public void PeakOfALocatedBinIsZonedInTheBinsOwnFrame()
        {
            // A 600 x 600 bin centred under the sensor, its floor at 1500 mm: 200 mm zones.
            VolumePeakHeightDetector detector = new VolumePeakHeightDetector();

            detector.SetInputs(0, 0, 1500, 600, 600, 1000);
            Assert.True(detector.ComputeResults(CreateBumpCapture()));
            Assert.Equal(5, detector.PeakZoneIndex);
            Assert.Equal(9, detector.PeakZPixelX);
            Assert.Equal(5, detector.PeakZPixelY);

            // The bin was located turned by 90 degrees; the anti-locate transform turns each pixel
            // back, so the peak at X = 150, Y = 0 lies at X = 0, Y = -150 in the bin: zone 1.
            TOFTransform antiLocate = new TOFTransform();
            antiLocate.RotateYawDegrees = -90;
            antiLocate.UpdateTransform();
            detector.SetInputs(0, 0, 1500, 600, 600, 1000, antiLocate);
            Assert.True(detector.ComputeResults(CreateBumpCapture()));
            Assert.Equal(1, detector.PeakZoneIndex);
            Assert.Equal(9, detector.PeakZPixelX);
        }
    }
}

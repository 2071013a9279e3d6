using System.Collections.Generic;
using System.IO;
using TOF3DLibrary;
using Xunit;

namespace TOF3DLibrary.Tests
{
    public class TOFFileTests
    {
        private static TOFCapture CreateCapture(TOFParameters parameters, int frameNumber)
        {
            TOFCapture capture = new TOFCapture();
            capture.Initialize(parameters, frameNumber);
            capture.DataPackageIndexes[0] = TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES;
            capture.DataPackageIndexes[1] = TOFCapture.DATA_SET_RAW_AMPLITUDES;
            for (int i = 0; i < capture.RawDistancesMM.Length; i++)
            {
                capture.RawDistancesMM[i] = (short)(1000 + 10 * frameNumber + i);
                capture.RawAmplitudes[i] = (short)(100 * frameNumber + i);
            }
            return capture;
        }

        [Fact]
        public void SequenceFileOfSeveralCapturesReadsBack()
        {
            TOFParameters parameters = new TOFParameters { ImageWidth = 4, ImageHeight = 3 };
            List<TOFCapture> written = new List<TOFCapture> { CreateCapture(parameters, 0), CreateCapture(parameters, 1), CreateCapture(parameters, 2) };
            string fileName = Path.Combine(Path.GetTempPath(), "sequence-test.t3f");
            string errorInfo = "";

            Assert.True(new TOFFile().WriteSequenceFile(fileName, written, parameters, new DisplayParameters(), ref errorInfo), errorInfo);

            List<TOFCapture> read = new List<TOFCapture>();
            TOFParameters readParameters = new TOFParameters();
            Assert.True(new TOFFile().ReadAnyFile(fileName, read, readParameters, new DisplayParameters()));
            Assert.Equal(3, read.Count);
            Assert.Equal(4u, readParameters.ImageWidth);
            Assert.Equal(written[2].RawDistancesMM, read[2].RawDistancesMM);
            Assert.Equal(written[1].RawAmplitudes, read[1].RawAmplitudes);
        }
    }
}

/*
 * Round-trip tests for TOFFile: captures built by CreateCapture are written as a sequence file or
 * a recording file, then loaded through ReadAnyFile, and the count, the image size and the raw
 * arrays are compared. A third test writes only a bare base header with zero padding and expects
 * ReadAnyFile to return false and add nothing to the list. Files go to fixed names in the temp
 * folder.
 */
using System.Collections.Generic;
using System.IO;
using TOF3DLibrary;
using Xunit;

namespace TOF3DLibrary.Tests
{
    public class TOFFileTests
    {
        /// <summary>
        /// Gives every pixel a value tied to its frame and index, so frames can be told apart after
        /// reading. For example, frame 2, pixel 3 gets distance 1000 + 20 + 3 = 1023 and amplitude
        /// 200 + 3 = 203.
        /// </summary>
        private static TOFCapture CreateCapture(TOFParameters parameters, int frameNumber)
        {
            TOFCapture capture = new TOFCapture();
            // Initialize runs before any array is touched. The loop takes its bound from
            // RawDistancesMM and writes RawAmplitudes at the same indexes.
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

            // errorInfo is filled by reference and becomes the assertion message if the write
            // fails.
            Assert.True(new TOFFile().WriteSequenceFile(fileName, written, parameters, new DisplayParameters(), ref errorInfo), errorInfo);

            List<TOFCapture> read = new List<TOFCapture>();
            TOFParameters readParameters = new TOFParameters();
            // Another reader that lets others only read keeps the file write-protected while it loads.
            using (new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.True(new TOFFile().ReadAnyFile(fileName, read, readParameters, new DisplayParameters()));
            Assert.Equal(3, read.Count);
            Assert.Equal(4u, readParameters.ImageWidth);
            // Comparing the last frame's distances and the middle frame's amplitudes shows that
            // frame order survives the round trip.
            Assert.Equal(written[2].RawDistancesMM, read[2].RawDistancesMM);
            Assert.Equal(written[1].RawAmplitudes, read[1].RawAmplitudes);
        }

        [Fact]
        public void RecordingFileReadsBackThroughReadAnyFile()
        {
            TOFParameters parameters = new TOFParameters { ImageWidth = 4, ImageHeight = 3, ModelID = "TESTMODEL" };
            List<TOFCapture> written = new List<TOFCapture> { CreateCapture(parameters, 1), CreateCapture(parameters, 2) };
            // Frame 2 gets Z values 0, -5, -10, and so on, so the recording must keep negative
            // shorts.
            for (int i = 0; i < written[1].RawZsMM.Length; i++)
                written[1].RawZsMM[i] = (short)(-5 * i);
            // The test expects this negative amplitude to read back as 0, while pixel 4 keeps its
            // written value of 204.
            written[1].RawAmplitudes[3] = -7;
            string fileName = Path.Combine(Path.GetTempPath(), "recording-test.tsf");

            // On reading, 500 is checked as IntegrationTimeUsec and 75 as
            // IlluminationPowerPercent.
            Assert.True(new TOFFile().WriteRecordingFile(written, fileName, 500, 1, 1200, 18, 75));

            List<TOFCapture> read = new List<TOFCapture>();
            TOFParameters readParameters = new TOFParameters();
            Assert.True(new TOFFile().ReadAnyFile(fileName, read, readParameters, new DisplayParameters()));
            // The file is deleted before the assertions, so a failing assertion does not leave it
            // behind.
            File.Delete(fileName);
            Assert.Equal(2, read.Count);
            Assert.Equal(4u, read[0].ImageWidth);
            Assert.Equal(3u, read[0].ImageHeight);
            Assert.Equal(500u, read[1].IntegrationTimeUsec);
            Assert.Equal(75u, read[1].IlluminationPowerPercent);
            Assert.Equal(written[0].RawDistancesMM, read[0].RawDistancesMM);
            Assert.Equal(written[1].RawZsMM, read[1].RawZsMM);
            Assert.Equal(0, read[1].RawAmplitudes[3]);
            Assert.Equal(written[1].RawAmplitudes[4], read[1].RawAmplitudes[4]);
        }

        [Fact]
        public void ReadAnyFileRejectsAFileWithAnotherHeader()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "not-a-capture.t3f");
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                // Version 1 with the standard prefix and size, followed by 64 zero bytes, is
                // content ReadAnyFile must reject.
                new BinaryFileHeader(TOFParameters.FILE_HEADER_PREFIX, 1, TOFParameters.FILE_HEADER_SIZE).WriteBaseHeader(writer);
                writer.Write(new byte[64]);
            }

            List<TOFCapture> read = new List<TOFCapture>();
            Assert.False(new TOFFile().ReadAnyFile(fileName, read, new TOFParameters(), new DisplayParameters()));
            File.Delete(fileName);
            Assert.Empty(read);
        }
    }
}

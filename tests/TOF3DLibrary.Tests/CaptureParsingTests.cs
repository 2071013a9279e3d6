/*
 * Exercises several capture parsers on synthetic frames built in memory. Each builder writes a
 * vendor's header fields and sample planes with BinaryWriter and hands the bytes to the parser
 * through a BinaryReader. The assertions then check the planes, unit scaling, handling of
 * out-of-range values and rejection of malformed input. The EPC and MIDEVIO tests feed raw bytes
 * through ParseCapturedData instead. The HDR test merges hand-filled exposures and round-trips the
 * result through SaveToFile and LoadFromFile; because that round trip changes the process working
 * directory, the class sits in a collection that runs without parallelization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TOF3DLibrary;
using Xunit;

namespace TOF3DLibrary.Tests
{
    /// <summary>
    /// HDRCapture saves to and loads from the working directory, which the HDR test changes, so
    /// this class runs apart from the others.
    /// </summary>
    [CollectionDefinition("WorkingDirectory", DisableParallelization = true)]
    public class WorkingDirectoryCollection
    {
    }

    /// <summary>
    /// Joining the WorkingDirectory collection keeps these tests from running alongside other test
    /// classes while the working directory is switched.
    /// </summary>
    [Collection("WorkingDirectory")]
    public class CaptureParsingTests
    {
        /// <summary>
        /// Copies the written bytes into a fresh stream positioned at 0. The writer leaves its own
        /// stream at the end, and a fresh copy also lets one frame be parsed twice.
        /// </summary>
        private static BinaryReader Reader(MemoryStream stream)
        {
            return new BinaryReader(new MemoryStream(stream.ToArray()));
        }

        /// <summary>
        /// Writes the high byte first, e.g. 750 (0x02EE) as 0x02 then 0xEE. BinaryWriter on its own
        /// writes little-endian, which the sample planes below keep.
        /// </summary>
        private static void WriteBigEndian(BinaryWriter writer, ushort value)
        {
            writer.Write((byte)(value >> 8));
            writer.Write((byte)value);
        }

        /// <summary>
        /// The big-endian header adds up to 64 bytes. It is followed by six little-endian distances
        /// and six amplitudes forming a 3x2 image.
        /// </summary>
        private static MemoryStream MelexisFrame(ushort magic)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            WriteBigEndian(writer, 0xFFFF);
            WriteBigEndian(writer, 3);
            WriteBigEndian(writer, 3);
            WriteBigEndian(writer, 2);
            writer.Write((byte)2);
            writer.Write((byte)2);
            writer.Write(new byte[20]);
            // The magic decides acceptance: 0x3331 parses and 0x3330 is rejected. 750 and 2000
            // come back as integration time 750 µs and modulation frequency 20 MHz.
            WriteBigEndian(writer, magic);
            WriteBigEndian(writer, 750);
            WriteBigEndian(writer, 2000);
            writer.Write(new byte[28]);
            foreach (ushort distance in new ushort[] { 1200, 0xFFFF, 0x8000, 1500, 1600, 1700 })
                writer.Write(distance);
            foreach (short amplitude in new short[] { 50, 0, 60, -3, 70, 80 })
                writer.Write(amplitude);
            return stream;
        }

        [Fact]
        public void MelexisFrameGivesDistancesAmplitudesAndMirroredRows()
        {
            MelexisCapture capture = new MelexisCapture();
            TOFParameters parameters = new TOFParameters();
            MemoryStream frame = MelexisFrame(0x3331);
            Assert.True(capture.ParseFromStream("test", Reader(frame), (int)frame.Length, 9, parameters));

            Assert.Equal(750u, capture.IntegrationTimeUsec);
            Assert.Equal(20000000u, capture.ModulationFrequencyHz);
            // Distances 0xFFFF and 0x8000 become 0. Amplitudes 0 and -3 mark Points[0][1] and
            // Points[1][0] invalid, while 70 at Points[1][1] is valid.
            Assert.Equal(new short[] { 1200, 0, 0, 1500, 1600, 1700 }, capture.RawDistancesMM);
            Assert.False(capture.Points[0][1].IsAmplitudeValid);
            Assert.False(capture.Points[1][0].IsAmplitudeValid);
            Assert.True(capture.Points[1][1].IsAmplitudeValid);

            // Reparsing with FlipHorizontal reverses each row: {1200, 0, 0} becomes {0, 0, 1200},
            // and amplitude -3 moves from column 0 to column 2 of row 1.
            parameters.FlipHorizontal = true;
            Assert.True(capture.ParseFromStream("test", Reader(frame), (int)frame.Length, 10, parameters));
            Assert.Equal(new short[] { 0, 0, 1200, 1700, 1600, 1500 }, capture.RawDistancesMM);
            Assert.Equal(new short[] { 60, 0, 50, 80, 70, -3 }, capture.RawAmplitudes);
            Assert.False(capture.Points[0][1].IsAmplitudeValid);
            Assert.False(capture.Points[1][2].IsAmplitudeValid);
        }

        [Fact]
        public void MelexisFrameWithAnotherMagicVersionIsRejected()
        {
            // Only the magic differs from the accepted frame.
            MemoryStream frame = MelexisFrame(0x3330);
            Assert.False(new MelexisCapture().ParseFromStream("test", Reader(frame), (int)frame.Length, 9, new TOFParameters()));
        }

        /// <summary>
        /// Three planes of 320x24 shorts, each value (plane + 1) * 100 + index mod 50, plus three
        /// trailing bytes: 3 * 7680 * 2 + 3 = 46083 bytes.
        /// </summary>
        private static byte[] BenewakeFrame()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            for (int plane = 0; plane < 3; plane++)
                for (int i = 0; i < 320 * 24; i++)
                    writer.Write((short)((plane + 1) * 100 + i % 50));
            writer.Write(new byte[3]);
            return stream.ToArray();
        }

        [Fact]
        public void BenewakeFrameScalesDistancesToMillimetres()
        {
            byte[] frame = BenewakeFrame();
            BenewakeCapture capture = new BenewakeCapture();
            TOFParameters parameters = new TOFParameters();
            BinaryReader reader = new BinaryReader(new MemoryStream(frame));

            Assert.True(capture.ParseFromStream("test", reader, frame.Length, 3, parameters));
            // The parser must consume the trailing bytes too, leaving the reader at the end of all
            // 46083.
            Assert.Equal(46083, reader.BaseStream.Position);
            Assert.Equal(320u, capture.ImageWidth);
            Assert.Equal(24u, capture.ImageHeight);
            // Distances are scaled by 10: index 7 of plane 0 holds 107 and reads as 1070 mm. The
            // second plane gives raw amplitudes (200 + 7679 mod 50 = 229), and the third gives
            // filtered amplitudes (349 at index 49).
            Assert.Equal((100 + 7) * 10, capture.RawDistancesMM[7]);
            Assert.Equal(200 + 7679 % 50, capture.RawAmplitudes[7679]);
            Assert.Equal(300 + 49, capture.FilteredAmplitudes[49]);
            Assert.True(capture.HasDataPackage(DataPackageType.RAW_RANGE_MATRIX));
            Assert.True(capture.HasDataPackage(DataPackageType.FILTERED_AMPLITUDES));
        }

        [Fact]
        public void BenewakeFrameOfAnotherLengthIsRejected()
        {
            byte[] frame = BenewakeFrame();
            TOFParameters parameters = new TOFParameters();
            // A length one byte short must fail and leave ImageWidth in the parameters at 0.
            Assert.False(new BenewakeCapture().ParseFromStream("test", new BinaryReader(new MemoryStream(frame)), frame.Length - 1, 3, parameters));
            Assert.Equal(0u, parameters.ImageWidth);
        }

        /// <summary>
        /// The header holds a leading 55, eight zero bytes, a 2, frame number 123456 and a 0. Then
        /// come 176x144 (25344) distances, amplitudes and confidences, a zero int and the end frame
        /// number; the frame passes when that number is 55 and fails when it is 56.
        /// </summary>
        private static MemoryStream SickFrame(int endFrameNumber)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(55);
            writer.Write(0UL);
            writer.Write((ushort)2);
            writer.Write(123456u);
            writer.Write((ushort)0);
            for (int i = 0; i < 176 * 144; i++)
                writer.Write((ushort)(i == 3 ? 40000 : 1000 + i % 100));
            for (int i = 0; i < 176 * 144; i++)
                writer.Write((short)(i % 300));
            for (int i = 0; i < 176 * 144; i++)
                writer.Write((ushort)(i % 7));
            writer.Write(0);
            writer.Write(endFrameNumber);
            return stream;
        }

        [Fact]
        public void SickFrameGivesFilteredPlanesAndConfidences()
        {
            SickCapture capture = new SickCapture();
            MemoryStream frame = SickFrame(55);
            Assert.True(capture.ParseFromStream("test", Reader(frame), (int)frame.Length, 1, 17, new TOFParameters()));

            Assert.Equal(176u, capture.ImageWidth);
            Assert.Equal(144u, capture.ImageHeight);
            Assert.Equal(123456, capture.FrameNumber);
            // Distance 40000 at index 3 is expected as 0, while index 2 keeps 1000 + 2. Index
            // 25343 is the last pixel: amplitude 25343 mod 300 = 143, confidence 25343 mod 7 = 3.
            Assert.Equal(1002, capture.FilteredDistancesMM[2]);
            Assert.Equal(0, capture.FilteredDistancesMM[3]);
            Assert.Equal(25343 % 300, capture.FilteredAmplitudes[25343]);
            Assert.Equal(25343 % 7, capture.RawConfidences[25343]);
        }

        [Fact]
        public void SickFrameWithAnotherEndFrameNumberIsRejected()
        {
            MemoryStream frame = SickFrame(56);
            Assert.False(new SickCapture().ParseFromStream("test", Reader(frame), (int)frame.Length, 1, 17, new TOFParameters()));
        }

        [Fact]
        public void ZenneTraFrameReadsTheFiveChunks()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // Each chunk has a 36-byte header (type, total size 48, header size 36, then 1, 3, 2
            // and 12 zero bytes) followed by six shorts. The chunk * 1000 base in each expected
            // value shows types 100, 103, 200, 201 and 202 landing in distances, amplitudes, X, Y
            // and Z.
            uint[] types = { 100, 103, 200, 201, 202 };
            for (int chunk = 0; chunk < types.Length; chunk++)
            {
                writer.Write(types[chunk]);
                writer.Write(36u + 12);
                writer.Write(36u);
                writer.Write(1u);
                writer.Write(3u);
                writer.Write(2u);
                writer.Write(new byte[12]);
                for (int i = 0; i < 6; i++)
                    writer.Write((short)(chunk * 1000 + i - (chunk >= 2 ? 3 : 0)));
            }

            zenneTraCapture capture = new zenneTraCapture();
            Assert.True(capture.ParseFromStream("test", Reader(stream), (int)stream.Length, 4, 5, new TOFParameters()));

            Assert.Equal(3u, capture.ImageWidth);
            Assert.Equal(new short[] { 0, 1, 2, 3, 4, 5 }, capture.FilteredDistancesMM);
            Assert.Equal(1005, capture.FilteredAmplitudes[5]);
            Assert.Equal(1997, capture.FilteredXsMM[0]);
            Assert.Equal(2999, capture.FilteredYsMM[2]);
            Assert.Equal(4002, capture.FilteredZsMM[5]);
        }

        /// <summary>
        /// Writes a 48-byte header of twelve uints, then the values as 32-bit floats. The header
        /// holds type, total size, header size 48, three 2s, two zeros, frame number 812, two zeros
        /// and 2500000000, which the test expects as 2500 ms of up time.
        /// </summary>
        private static void WriteO3XChunk(BinaryWriter writer, uint type, float[] values)
        {
            writer.Write(type);
            writer.Write(48u + 4u * (uint)values.Length);
            writer.Write(48u);
            writer.Write(2u);
            writer.Write(2u);
            writer.Write(2u);
            writer.Write(0u);
            writer.Write(0u);
            writer.Write(812u);
            writer.Write(0u);
            writer.Write(0u);
            writer.Write(2500000000u);
            foreach (float value in values)
                writer.Write(value);
        }

        [Fact]
        public void ZenneTraO3XFrameConvertsMetresAndSkipsConfidence()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            WriteO3XChunk(writer, 100, new[] { 1.5f, 1.25f, 0.5f, 2f });
            WriteO3XChunk(writer, 101, new[] { 10f, 20f, 30f, 40f });
            // Chunk 300 announces no float values, yet the four bytes written after it are
            // expected as the confidence plane: RawConfidences[2] = 9.
            WriteO3XChunk(writer, 300, new float[0]);
            writer.Write(new byte[] { 1, 0, 9, 4 });
            WriteO3XChunk(writer, 202, new[] { -0.25f, 0f, 0.75f, 1f });

            zenneTraO3X1xxCapture capture = new zenneTraO3X1xxCapture();
            TOFParameters parameters = new TOFParameters();
            Assert.True(capture.ParseFromStream("test", Reader(stream), (int)stream.Length, 1, 2, parameters));

            Assert.Equal(812, capture.FrameNumber);
            Assert.Equal(2500u, parameters.UpTimeMsec);
            // Metres become millimetres: 1.5 reads 1500 and -0.25 reads -250.
            Assert.Equal(new short[] { 1500, 1250, 500, 2000 }, capture.FilteredDistancesMM);
            Assert.Equal(30, capture.FilteredAmplitudes[2]);
            Assert.Equal(9, capture.RawConfidences[2]);
            Assert.Equal(new short[] { -250, 0, 750, 1000 }, capture.FilteredZsMM);
            // Only distance, amplitude and Z are listed, as packages 101, 102 and 112; the
            // confidence chunk adds no entry, leaving the fourth slot 0.
            Assert.Equal(new byte[] { 101, 102, 112, 0 }, new[] { capture.DataPackageIndexes[0], capture.DataPackageIndexes[1], capture.DataPackageIndexes[2], capture.DataPackageIndexes[3] });
        }

        [Fact]
        public void TOFGuardFrameFillsTheWholeImage()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // 160x60 distances, then amplitudes, with no header. The 40000 at pixel 0 and the 15
            // at pixel 1 are both expected back as 0, while 502 at pixel 2 passes.
            for (int i = 0; i < 160 * 60; i++)
                writer.Write((ushort)(i == 0 ? 40000 : i == 1 ? 15 : 500 + i % 1000));
            for (int i = 0; i < 160 * 60; i++)
                writer.Write((short)(i % 400));

            TOFGuardCapture capture = new TOFGuardCapture();
            Assert.True(capture.ParseFromStream("test", Reader(stream), (int)stream.Length, 2, new TOFParameters()));

            Assert.Equal(160u, capture.ImageWidth);
            Assert.Equal(60u, capture.ImageHeight);
            Assert.Equal(new short[] { 0, 0, 502 }, new[] { capture.FilteredDistancesMM[0], capture.FilteredDistancesMM[1], capture.FilteredDistancesMM[2] });
            Assert.Equal(500 + 9599 % 1000, capture.FilteredDistancesMM[9599]);
            Assert.Equal(9599 % 400, capture.FilteredAmplitudes[9599]);
        }

        /// <summary>
        /// Stores four DCS frames one after another, each pixel as a little-endian 16-bit value at
        /// byte 2 * (frame * width * height + pixel); rawValue picks each value.
        /// </summary>
        private static byte[] DCSFrames(int width, int height, Func<int, int, ushort> rawValue)
        {
            byte[] raw = new byte[4 * 2 * width * height];
            for (int frame = 0; frame < 4; frame++)
                for (int pixel = 0; pixel < width * height; pixel++)
                {
                    ushort value = rawValue(frame, pixel);
                    raw[2 * (frame * width * height + pixel)] = (byte)value;
                    raw[2 * (frame * width * height + pixel) + 1] = (byte)(value >> 8);
                }
            return raw;
        }

        [Fact]
        public void EPCFramesGiveAmplitudeAndDistance()
        {
            // Pixel 0: DCS 0, 0, 200, 0 after the 0x800 offset. Pixel 1: DCS0 at -2048 is out of range.
            byte[] raw = DCSFrames(2, 1, (frame, pixel) => (ushort)(frame == 2 ? 0x800 + 200 : pixel == 1 && frame == 0 ? 0 : 0x800));

            EPCTOFCapture capture = new EPCTOFCapture(2, 1);
            capture.ParseCapturedData(raw, raw.Length);

            // The 0x800 offset is removed from each sample: 0x800 + 200 reads 200, and a raw 0
            // reads -2048.
            Assert.Equal(new short[] { 200, 200 }, capture.DCSFrames[2]);
            Assert.Equal(-2048, capture.DCSFrames[0][1]);
            // Both expected amplitudes equal half of |DCS2 - DCS0|, since DCS1 and DCS3 are 0: 200
            // / 2 = 100 and (200 + 2048) / 2 = 1124.
            Assert.Equal(100, capture.Amplitudes[0]);
            Assert.Equal(1.1928362898 * (3 * Math.PI - 4), capture.Distances[0], 6);
            Assert.Equal(1124, capture.Amplitudes[1]);
            Assert.Equal(0.0, capture.Distances[1]);
        }

        [Fact]
        public void EPCFramesOfTheWrongSizeThrow()
        {
            // Two pixels times four frames times two bytes need 16 bytes. Only 14 are given, and
            // the test expects ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new EPCTOFCapture(2, 1).ParseCapturedData(new byte[14], 14));
        }

        [Fact]
        public void MIDEVIOGrayscaleFrameIsLittleEndian()
        {
            MIDEVIOGrayscaleCapture capture = new MIDEVIOGrayscaleCapture(2, 2);
            // The low byte comes first: 0x34, 0x12 reads 0x1234, and 0x00, 0x80 reads 0x8000
            // without sign.
            capture.ParseCapturedData(new byte[] { 0x34, 0x12, 0xFF, 0xFF, 0x01, 0x00, 0x00, 0x80 }, 8);
            Assert.Equal(new ushort[] { 0x1234, 0xFFFF, 1, 0x8000 }, capture.GrayscalePixels);
        }

        /// <summary>
        /// Fills a one-row capture directly, bypassing parsing, so the merge tests set amplitude
        /// and distance for each pixel.
        /// </summary>
        private static EPCTOFCapture Exposure(ushort[] amplitudes, double[] distances)
        {
            EPCTOFCapture capture = new EPCTOFCapture(amplitudes.Length, 1);
            amplitudes.CopyTo(capture.Amplitudes, 0);
            distances.CopyTo(capture.Distances, 0);
            return capture;
        }

        [Fact]
        public void HDRMergePicksTheBestExposureAndSurvivesSaveAndLoad()
        {
            HDRCapture pair = new HDRCapture(3, 1);
            // Pixel 0 takes the first exposure's distance (1.0) and pixel 1 the second's (3.0).
            // Pixel 2 ends at 1.002, the mean of 1.000 and 1.004.
            pair.MergeCaptures(Exposure(new ushort[] { 500, 2500, 50 }, new[] { 1.0, 1.0, 1.000 }),
                               Exposure(new ushort[] { 2500, 800, 3000 }, new[] { 2.0, 3.0, 1.004 }));
            Assert.Equal(1.0, pair.Distances[0]);
            Assert.Equal(3.0, pair.Distances[1]);
            Assert.Equal(1.002, pair.Distances[2], 9);

            HDRCapture merged = new HDRCapture(3, 1);
            // With three exposures, pixels 0 and 2 come out with amplitude 1000 and the second
            // exposure's distance; for pixel 2, 2.001 is also the mean of its three distances.
            // Pixel 1, with amplitudes 10, 20 and 24, ends with amplitude and distance 0.
            merged.MergeCaptures(new List<EPCTOFCapture>
            {
                Exposure(new ushort[] { 2600, 10, 1000 }, new[] { 1.0, 4.0, 2.0 }),
                Exposure(new ushort[] { 1000, 20, 1001 }, new[] { 1.1, 4.1, 2.001 }),
                Exposure(new ushort[] { 1500, 24, 1002 }, new[] { 1.2, 4.2, 2.002 }),
            });
            Assert.Equal(new ushort[] { 1000, 0, 1000 }, merged.Amplitudes);
            Assert.Equal(1.1, merged.Distances[0]);
            Assert.Equal(0.0, merged.Distances[1]);
            Assert.Equal(2.001, merged.Distances[2], 9);

            // Save and load use a fixed file name in the working directory.
            string previousDirectory = Environment.CurrentDirectory;
            // A fresh temporary directory for each run keeps the fixed-name file from meeting one
            // left by another run.
            string directory = Path.Combine(Path.GetTempPath(), "hdr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            HDRCapture loaded = new HDRCapture(3, 1);
            try
            {
                Environment.CurrentDirectory = directory;
                merged.SaveToFile();
                loaded.LoadFromFile();
            }
            finally
            {
                // Restoring and deleting in finally means a failed save or load doesn't leave
                // later tests running in the temporary directory.
                Environment.CurrentDirectory = previousDirectory;
                Directory.Delete(directory, true);
            }
            // The loaded arrays must equal the merged ones element for element.
            Assert.Equal(merged.Amplitudes, loaded.Amplitudes);
            Assert.Equal(merged.Distances, loaded.Distances);
        }
    }
}

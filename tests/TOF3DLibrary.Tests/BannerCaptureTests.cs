/*
 * Checks the banner capture parser against two hand-built frames. The first is a legacy layout
 * whose header holds the width, height and plane package codes at fixed offsets. The second is a
 * release layout with a version 23 header, text identity fields and two chained CRCs. Each frame
 * is a 1024-byte header followed by little-endian 16-bit planes. Put writes values at the offsets
 * the parser reads, Parse feeds the whole array through BannerCapture.ParseFromStream with the
 * same arguments each time, and the assertions read back what landed in the capture and in
 * TOFParameters.
 */
using System;
using System.IO;
using System.Text;
using TOF3DLibrary;
using Xunit;

namespace TOF3DLibrary.Tests
{
    public class BannerCaptureTests
    {
        private static void Put(byte[] buffer, int offset, byte[] bytes)
        {
            // Overwrites bytes in place; the offset plus the value's length must stay inside the
            // frame, or Array.Copy throws.
            Array.Copy(bytes, 0, buffer, offset, bytes.Length);
        }

        // CRC-32, reflected polynomial 0xEDB88320, seed 0xFFFFFFFF, no final XOR.
        private static uint Crc(uint crc, byte[] bytes, int count)
        {
            // Works one bit at a time: each byte is XORed into the low bits, then eight shifts
            // apply the polynomial whenever the dropped bit is 1. The result can be passed back in
            // as crc, which is how ReleaseFrame chains the data CRC onto the header CRC.
            for (int i = 0; i < count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return crc;
        }

        /// <summary>
        /// The reader starts at offset 0, and the frame's full length is passed twice, so the
        /// parser is offered exactly this one frame.
        /// </summary>
        private static bool Parse(BannerCapture capture, byte[] frame, TOFParameters parameters, ref bool inputsChanged)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(frame));
            return capture.ParseFromStream(ApplicationConfig.APP_ID_SINGLE_BIN_FILL_200mm_3000mm_DATUMS, "test", reader, frame.Length, 0, 10, (uint)frame.Length, parameters, ref inputsChanged);
        }

        [Fact]
        public void LegacyFrameFillsPaddedRowsAndFlagsDCSSamples()
        {
            // 3x2 image, stored with a row stride of 4: distances, amplitudes, then DCS0.
            byte[] frame = new byte[1024 + 3 * 6 * 2];
            // Width 3 goes at offset 4 and height 2 at offset 6. Bytes 8 to 10 list the package
            // codes of the planes in the order they follow the header.
            Put(frame, 4, BitConverter.GetBytes((ushort)3));
            Put(frame, 6, BitConverter.GetBytes((ushort)2));
            frame[8] = 1; frame[9] = 2; frame[10] = 50;
            // Offsets 156, 160 and 166 are read back as frame number 77, integration time 450 µs
            // and temperature 31. The values at 152 and 232 are not asserted.
            Put(frame, 152, BitConverter.GetBytes((ushort)3));
            Put(frame, 156, BitConverter.GetBytes(77u));
            Put(frame, 160, BitConverter.GetBytes((ushort)450));
            Put(frame, 166, BitConverter.GetBytes((short)31));
            Put(frame, 232, BitConverter.GetBytes(20000000u));
            // Three planes of six samples, stored row by row with width 3; the two samples 0x8123
            // and 0x9123 go into the DCS0 plane.
            short[] samples = { 1000, 1001, 1002, 1100, 1101, 1102, 10, 11, 12, 20, 21, 22, 5, unchecked((short)0x8123), 7, unchecked((short)0x9123), 9, 4 };
            for (int i = 0; i < samples.Length; i++)
                Put(frame, 1024 + 2 * i, BitConverter.GetBytes(samples[i]));

            BannerCapture capture = new BannerCapture();
            TOFParameters parameters = new TOFParameters();
            bool inputsChanged = false;
            Assert.True(Parse(capture, frame, parameters, ref inputsChanged));

            Assert.True(inputsChanged);
            // ImageWidth reads 4, not 3: each stored row of three gains a zero pad, as the
            // distance array below shows.
            Assert.Equal(4u, parameters.ImageWidth);
            Assert.Equal(77, capture.FrameNumber);
            Assert.Equal(450u, capture.IntegrationTimeUsec);
            Assert.Equal(31f, parameters.Temperature1);
            Assert.Equal(new short[] { 1000, 1001, 1002, 0, 1100, 1101, 1102, 0 }, capture.RawDistancesMM);
            // With the stride of 4, index 6 is row 1, column 2 of the amplitude plane, which holds
            // 22.
            Assert.Equal(22, capture.RawAmplitudes[6]);
            // In DCS0 the sample 0x8123 is expected back as -30000, while 0x9123 passes through
            // unchanged; the DCS plane must also be reported as present.
            Assert.Equal(new short[] { 5, -30000, 7, 0, unchecked((short)0x9123), 9, 4, 0 }, capture.DCS0);
            Assert.True(capture.HasDataPackage(TOFCapture.DATA_SET_DCS_0));
        }

        // Release header version 23 for a 4x2 image carrying filtered amplitudes and Z.
        private static byte[] ReleaseFrame()
        {
            // The 1024 header bytes are followed by two planes of 4x2 samples, 32 data bytes in
            // all.
            byte[] frame = new byte[1024 + 2 * 8 * 2];
            Put(frame, 0, Encoding.ASCII.GetBytes("BANNER:VP007: IMG.EXP"));
            // Version 23 and header length 1024. The assertions read model, serial, software
            // version and sensor name from offsets 92, 156, 220 and 972.
            Put(frame, 24, BitConverter.GetBytes((ushort)23));
            Put(frame, 26, BitConverter.GetBytes((ushort)1024));
            Put(frame, 28, Encoding.ASCII.GetBytes("Vendor"));
            Put(frame, 92, Encoding.ASCII.GetBytes("Model-7"));
            Put(frame, 156, Encoding.ASCII.GetBytes("SN123"));
            Put(frame, 220, Encoding.ASCII.GetBytes("2.1.0"));
            Put(frame, 260, BitConverter.GetBytes(4321u));
            Put(frame, 268, BitConverter.GetBytes((ushort)800));
            // Offsets 278 and 280 give width 4 and height 2, and 286 gives FOVRight 3. Offset 294
            // gives the count of package codes that follow at 296: 102 fills FilteredAmplitudes
            // and 112 fills FilteredZsMM.
            Put(frame, 272, BitConverter.GetBytes(30000000u));
            Put(frame, 278, BitConverter.GetBytes((ushort)4));
            Put(frame, 280, BitConverter.GetBytes((ushort)2));
            Put(frame, 286, BitConverter.GetBytes((ushort)3));
            Put(frame, 294, BitConverter.GetBytes((ushort)2));
            frame[296] = 102; frame[297] = 112;
            Put(frame, 624, BitConverter.GetBytes(3.3f));
            // Temperature is stored in hundredths: 2534 is expected back as 25.34.
            Put(frame, 668, BitConverter.GetBytes((short)2534));
            Put(frame, 972, Encoding.ASCII.GetBytes("Line 4"));
            // The first plane holds 100..107 and the second holds 1500 + i for i = 8..15, so Z[7]
            // is 1515.
            for (int i = 0; i < 16; i++)
                Put(frame, 1024 + 2 * i, BitConverter.GetBytes((short)(i < 8 ? 100 + i : 1500 + i)));
            // The header CRC covers bytes 0..1015 and ends before the two CRC fields. The second
            // CRC continues from it over the 32 data bytes. Both are stored only after they are
            // computed, so neither covers itself.
            uint headerCrc = Crc(0xFFFFFFFF, frame, 1016);
            byte[] data = new byte[32];
            Array.Copy(frame, 1024, data, 0, 32);
            Put(frame, 1016, BitConverter.GetBytes(headerCrc));
            Put(frame, 1020, BitConverter.GetBytes(Crc(headerCrc, data, 32)));
            return frame;
        }

        [Fact]
        public void ReleaseFrameParsesHeaderPlanesAndMatchingCRCs()
        {
            BannerCapture capture = new BannerCapture();
            TOFParameters parameters = new TOFParameters();
            bool inputsChanged = false;
            Assert.True(Parse(capture, ReleaseFrame(), parameters, ref inputsChanged));

            Assert.Equal("Model-7", parameters.ModelID);
            Assert.Equal("SN123", parameters.SerialNumber);
            Assert.Equal("Line 4", parameters.SensorName);
            Assert.Equal("2.1.0", parameters.SoftwareVersion);
            Assert.Equal(16, parameters.AppConfig.MaximumDatums);
            Assert.Equal(4321, capture.FrameNumber);
            Assert.Equal(30000000u, capture.ModulationFrequencyHz);
            Assert.Equal(3u, capture.FOVRight);
            Assert.Equal(3.3f, capture.FocalLengthMM);
            // Three decimal places absorb float rounding in the converted temperature.
            Assert.Equal(25.34f, parameters.Temperature1, 3);
            Assert.Equal(new short[] { 100, 101, 102, 103, 104, 105, 106, 107 }, capture.FilteredAmplitudes);
            Assert.Equal(1515, capture.FilteredZsMM[7]);
            // Together these flags say the header carried a CRC, and both the header sum and the
            // header-plus-data sum matched.
            Assert.True(capture.IsCRCExpectedHeaderAssigned);
            Assert.False(capture.IsCRCExpectedHeaderMismatched);
            Assert.False(capture.IsCRCExpectedHeaderAndDataMismatched);
        }
    }
}

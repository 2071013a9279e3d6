/*
 * Exercises the file importers end to end. Each test writes a synthetic file in the layout a
 * reader expects into the temp folder, parses it through the library, deletes it and checks the
 * decoded values. The ADI bin tests cover 24-bit little-endian amplitudes that follow a fixed-size
 * skipped region. The raw phase tests cover four 16-bit phase files mapped into DCS frames. The
 * capture-file tests cover a save and load round trip of a register map with its events, and a
 * save refused for an empty event list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TOF3DLibrary;
using Xunit;

namespace TOF3DLibrary.Tests
{
    public class FileImportTests
    {
        [Fact]
        public void ADIBinFileGivesTheTwentyFourBitAmplitudes()
        {
            const int pixels = 1024 * 1024;
            // Bytes before the amplitudes: 44 + 1024 + 2 * 1048576 * 3 = 6292524. The amplitude
            // block adds 3 bytes per pixel, so the file is 9438252 bytes long.
            const int skipped = 44 + 1024 + 2 * pixels * 3;
            byte[] file = new byte[skipped + 3 * pixels];
            for (int i = 0; i < pixels; i++)
            {
                // Values stay below 32768, so the third byte is always zero and every amplitude
                // fits in a short. Pixel 5 gets 35, and the last pixel gets 1048575 * 7 % 32768 =
                // 32761.
                int value = (i * 7) % 32768;
                // Each pixel is written low byte first, to match a little-endian 24-bit read.
                file[skipped + 3 * i] = (byte)value;
                file[skipped + 3 * i + 1] = (byte)(value >> 8);
                file[skipped + 3 * i + 2] = (byte)(value >> 16);
            }
            string fileName = Path.Combine(Path.GetTempPath(), "adi-test.bin");
            File.WriteAllBytes(fileName, file);

            TOFCapture capture = ADITOFFile.ParseBinFile(fileName);
            File.Delete(fileName);

            Assert.Equal(1024u, capture.ImageWidth);
            Assert.Equal(1024u, capture.ImageHeight);
            Assert.Equal(35, capture.FilteredAmplitudes[5]);
            Assert.Equal((pixels - 1) * 7 % 32768, capture.FilteredAmplitudes[pixels - 1]);
            Assert.True(capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES));
        }

        [Fact]
        public void ADIBinFileAmplitudeAboveInt16IsClamped()
        {
            const int pixels = 1024 * 1024;
            const int skipped = 44 + 1024 + 2 * pixels * 3;
            byte[] file = new byte[skipped + 3 * pixels];
            // Only pixel 5 is non-zero. The assert below shows that an amplitude over 32767 comes
            // back as short.MaxValue rather than wrapping to a negative number.
            file[skipped + 3 * 5] = 0x40; // pixel 5 = 40000
            file[skipped + 3 * 5 + 1] = 0x9C;
            string fileName = Path.Combine(Path.GetTempPath(), "adi-test-high.bin");
            File.WriteAllBytes(fileName, file);

            TOFCapture capture = ADITOFFile.ParseBinFile(fileName);
            File.Delete(fileName);

            Assert.Equal(short.MaxValue, capture.FilteredAmplitudes[5]);
        }

        [Fact]
        public void RawPhaseFilesFillTheFourDCSFrames()
        {
            // The code joins the folder and file name with a backslash, so the files are written
            // under the same joined name (a file beside the folder where '\' is not a separator).
            string folder = Path.Combine(Path.GetTempPath(), "phases-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Each phase file holds 201 rows of 319 shorts with value phase * 1000 + k % 1000, so
            // the thousands digit shows which file a sample came from.
            for (int phase = 1; phase <= 4; phase++)
            {
                using (BinaryWriter writer = new BinaryWriter(File.Create(folder + @"\Phase" + phase + ".BIN")))
                {
                    for (int k = 0; k < 201 * 319; k++)
                        writer.Write((short)(phase * 1000 + k % 1000));
                }
            }

            BannerCapture capture;
            // Phase1 is held open read-only with read sharing during the parse, so the parse must
            // succeed while requesting only read access.
            using (new FileStream(folder + @"\Phase1.BIN", FileMode.Open, FileAccess.Read, FileShare.Read))
                capture = BannerCapture.ParseFromRawFiles(folder);
            for (int phase = 1; phase <= 4; phase++)
                File.Delete(folder + @"\Phase" + phase + ".BIN");
            Directory.Delete(folder);

            Assert.NotNull(capture);
            // The frames are 320 wide and store 4096 minus the raw value. The file order maps
            // Phase1 to DCS0, Phase2 to DCS180, Phase3 to DCS90 and Phase4 to DCS270. Index 320 is
            // row 1, column 0, which is sample k = 319 of Phase2, giving 4096 - 2319.
            Assert.Equal(4096 - 1000, capture.DCS0[0]);
            Assert.Equal(4096 - 2319, capture.DCS180[320]);
            Assert.Equal(4096 - 3000 - 319 * 2 % 1000, capture.DCS90[640]);
            Assert.Equal(4096 - 4000 - (200 * 319 + 318) % 1000, capture.DCS270[200 * 320 + 318]);
            // Column 319 has no sample in the 319-wide files, so it stays zero.
            Assert.Equal(0, capture.DCS270[319]);
        }

        [Fact]
        public void RawPhaseFilesMissingGiveNoCapture()
        {
            // With no phase files present, the parser returns null instead of throwing.
            Assert.Null(BannerCapture.ParseFromRawFiles(Path.Combine(Path.GetTempPath(), "no-such-phase-folder")));
        }

        /// <summary>
        /// Builds a register definition from its five fields, which keeps the map setup below
        /// short.
        /// </summary>
        private static IndustrialProtocolRegisterDefinition Register(string id, string unit, int start, int count, IndustrialProtocolDataType type)
        {
            return new IndustrialProtocolRegisterDefinition { RegisterID = id, UnitID = unit, StartRegister = start, TotalRegisters = count, DataType = type };
        }

        [Fact]
        public void IndustrialProtocolCaptureFileReadsBack()
        {
            // Two inbound values of two registers each, one outbound register, and one inbound
            // coil bit at bit 5 of register 1, with sizes and counts set to match.
            IndustrialProtocolCapture map = new IndustrialProtocolCapture
            {
                HeaderVersion = 3, HeaderSize = 20, InboundBufferSizeBytes = 4, OutboundBufferSizeBytes = 2,
                TotalInboundCoils = 1, TotalOutboundCoils = 0, TotalInboundRegisters = 2, TotalOutboundRegisters = 1, ProtocolType = 2,
                InboundCoilBitDefinitions = new[] { new IndustrialProtocolCoilBitDefinition { CoilBitID = "Trigger", ParentRegisterIndex = 1, BitPosition = 5 } },
                OutboundCoilBitDefinitions = new IndustrialProtocolCoilBitDefinition[0],
                InboundRegisterDefinitions = new[] { Register("Frame Number", "", 0, 2, IndustrialProtocolDataType.UINT32), Register("Up Time", "msec", 2, 2, IndustrialProtocolDataType.INT32) },
                OutboundRegisterDefinitions = new[] { Register("A register name longer than the field", "millimetres", 0, 1, IndustrialProtocolDataType.FLOAT) },
            };
            // The first event uses header version 4 with every field set. The second uses version
            // 1 and leaves the event index, outbound change count and outbound buffer unset, which
            // checks how the older header reads back.
            List<IndustrialProtocolDataCapture> events = new List<IndustrialProtocolDataCapture>
            {
                new IndustrialProtocolDataCapture { HeaderVersion = 4, ClientType = 2, IPAddressBytes = new byte[] { 127, 0, 0, 1 }, UpTimeMsec = 1234, EventIndex = 42,
                    InboundChangeCount = 3, OutboundChangeCount = 4, InboundBufferSizeBytes = 4, OutboundBufferSizeBytes = 2,
                    InboundBuffer = new byte[] { 1, 2, 3, 4 }, OutboundBuffer = new byte[] { 9, 8 } },
                new IndustrialProtocolDataCapture { HeaderVersion = 1, ClientType = 2, IPAddressBytes = new byte[] { 127, 0, 0, 2 }, UpTimeMsec = 99,
                    InboundChangeCount = 7, InboundBufferSizeBytes = 1, OutboundBufferSizeBytes = 0, InboundBuffer = new byte[] { 5 }, OutboundBuffer = new byte[0] },
            };
            string fileName = Path.Combine(Path.GetTempPath(), "capture-test.ipf");

            Assert.True(IndustrialProtocolCaptureFile.SaveCaptureFile(fileName, map, events));

            IndustrialProtocolCapture readMap = new IndustrialProtocolCapture();
            List<IndustrialProtocolDataCapture> readEvents = new List<IndustrialProtocolDataCapture>();
            // The file is again held open read-only with read sharing, so the load must open it
            // with read access only.
            using (new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.True(IndustrialProtocolCaptureFile.LoadCaptureFile(fileName, ref readMap, ref readEvents));
            File.Delete(fileName);

            Assert.True(readMap.Parsed);
            // Protocol type 2 reads back as this identifier string.
            Assert.Equal("EtherNet/IP™", readMap.ProtocolTypeID);
            Assert.Equal(5, readMap.InboundCoilBitDefinitions[0].BitPosition);
            Assert.Equal(1, readMap.InboundCoilBitDefinitions[0].ParentRegisterIndex);
            // These flags follow from the register name Frame Number and the unit msec.
            Assert.True(readMap.InboundRegisterDefinitions[0].IsFrameNumber);
            Assert.True(readMap.InboundRegisterDefinitions[1].IsMilliSeconds);
            Assert.Equal(IndustrialProtocolDataType.INT32, readMap.InboundRegisterDefinitions[1].DataType);
            // The read-back name keeps only its first 23 characters and the unit only its first 7,
            // so over-long strings are cut off, not rejected.
            Assert.Equal("A register name longer ", readMap.OutboundRegisterDefinitions[0].RegisterID);
            Assert.Equal("millime", readMap.OutboundRegisterDefinitions[0].UnitID);

            Assert.Equal(2, readEvents.Count);
            Assert.Equal(42u, readEvents[0].EventIndex);
            Assert.Equal(2u, readEvents[0].ClientType);
            Assert.Equal(new byte[] { 9, 8 }, readEvents[0].OutboundBuffer);
            // For the version 1 event, the event index reads back as 1, the client type as 1
            // instead of the written 2, and the outbound change count as the inbound count 7.
            Assert.Equal(1u, readEvents[1].EventIndex);
            Assert.Equal(1u, readEvents[1].ClientType);
            Assert.Equal(7u, readEvents[1].OutboundChangeCount);
            Assert.Equal(new byte[] { 5 }, readEvents[1].InboundBuffer);
        }

        [Fact]
        public void IndustrialProtocolCaptureFileWithoutEventsIsNotWritten()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "empty-capture-test.ipf");
            // Removes any file left by an earlier run, so File.Exists below reflects only this
            // save. File.Delete does not throw when the file is absent.
            File.Delete(fileName);

            // An empty event list makes the save return false without creating the file.
            Assert.False(IndustrialProtocolCaptureFile.SaveCaptureFile(fileName, new IndustrialProtocolCapture(), new List<IndustrialProtocolDataCapture>()));
            Assert.False(File.Exists(fileName));
        }
    }
}

/*
 * Checks the library's lookups, file checks and wire formats against hand-built inputs:
 * application configs found by legacy id, firmware header acceptance, backup file names,
 * capture-port command and playback buffer layouts, discovery reply parsing with subnet matching,
 * and CRC-16 check values. Private helpers build the byte inputs: a 64-byte firmware header, a
 * discovery reply stream and a 2x2 capture. Words reads results back as 16-bit words, so expected
 * layouts are written as word arrays.
 */
using System;
using System.IO;
using System.Text;
using TOF3DLibrary;
using Xunit;

namespace TOF3DLibrary.Tests
{
    public class ConfigAndProtocolTests
    {
        [Fact]
        public void ApplicationConfigIsFoundFromTheLegacyPartNumberAndProtocol()
        {
            // The legacy id is built from a protocol number, a second argument of 0 and a part
            // number string. The two combinations here select different configs: one with bulk
            // flow and a 2400 ZMM maximum, the other with masks and bin teach-locate enabled.
            ApplicationConfig bulkFlow = ApplicationConfig.LookupAppConfig(ApplicationConfig.GenerateLegacyApplicationID(31, 0, "814473"));
            Assert.True(bulkFlow.IsBulkFlowEnabled);
            Assert.Equal(2400, bulkFlow.ZMM_LIMITS_MAXIMUM);

            ApplicationConfig masks = ApplicationConfig.LookupAppConfig(ApplicationConfig.GenerateLegacyApplicationID(30, 0, "813751"));
            Assert.True(masks.Is3DMasksEnabled);
            Assert.True(masks.IsBinTeachLocateEnabled);

            // An id with no entry, such as 999, yields null rather than a default config, so
            // callers need a null check.
            Assert.Equal(32, ApplicationConfig.LookupAppConfig(ApplicationConfig.APP_ID_DATUMS_32).MaximumDatums);
            Assert.Null(ApplicationConfig.LookupAppConfig(999));
        }

        /// <summary>
        /// Writes six 16-bit words into the first 12 bytes of a zeroed 64-byte block. The last
        /// three words, 7, 12 and 3, come back from the validator as the version "3.12.7", read
        /// last word first.
        /// </summary>
        private static byte[] FirmwareHeader(ushort id, ushort version, ushort size)
        {
            byte[] bytes = new byte[64];
            ushort[] words = { id, version, size, 7, 12, 3 };
            for (int i = 0; i < words.Length; i++)
                BitConverter.GetBytes(words[i]).CopyTo(bytes, 2 * i);
            return bytes;
        }

        [Fact]
        public void FirmwareAndBootloaderFilesAreRecognisedWithTheirVersion()
        {
            string version = "";
            // Each accepted header pairs one id with one version word and a size of 40, and each
            // id expects its own type name.
            Assert.True(TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile(FirmwareHeader(33285, 1, 40), "FWUpdate", ref version));
            Assert.Equal("3.12.7", version);

            version = "";
            Assert.True(TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile(FirmwareHeader(33287, 0, 40), "Bootloader", ref version));
            Assert.Equal("3.12.7", version);
        }

        [Fact]
        public void FirmwareFilesWithAnotherHeaderAreRefused()
        {
            // Each refused header differs from an accepted combination in the version word, the
            // size or both. The sentinel "unchanged" shows that the ref string is left alone on
            // refusal.
            string version = "unchanged";
            Assert.False(TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile(FirmwareHeader(33287, 1, 40), "FWUPDATE", ref version));
            Assert.False(TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile(FirmwareHeader(33285, 2, 40), "FWUPDATE", ref version));
            Assert.False(TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile(FirmwareHeader(33287, 1, 44), "BOOTLOADER", ref version));
            Assert.Equal("unchanged", version);
        }

        [Fact]
        public void BackupFileNameCarriesPaddedAddressPartNumberAndName()
        {
            // Dots, slashes, spaces and colons become underscores. The address with its trailing
            // underscores fills 15 characters before "pn_": "192_168_0_11" plus three, "10_0_0_1"
            // plus seven.
            Assert.Equal(@"C:\backups\grp_ip_192_168_0_11___pn_81_37_name_Line_4_A_b.bak",
                TOFMultiThreadedBackup.GenerateBackupFileName("grp", @"C:\backups", "192.168.0.11", "81/37", "Line 4.A:b"));
            // An empty group drops the "grp_" prefix and an empty name drops the "_name_" part. A
            // directory given with a trailing backslash still gets a single separator.
            Assert.Equal(@"D:\x\ip_10_0_0_1_______pn_PN.bak",
                TOFMultiThreadedBackup.GenerateBackupFileName("", @"D:\x\", "10.0.0.1", "PN", ""));
        }

        /// <summary>
        /// Reads the first count 16-bit words with BitConverter in the machine's byte order, the
        /// same order FirmwareHeader writes them in.
        /// </summary>
        private static ushort[] Words(byte[] buffer, int count)
        {
            ushort[] words = new ushort[count];
            for (int i = 0; i < count; i++)
                words[i] = BitConverter.ToUInt16(buffer, 2 * i);
            return words;
        }

        [Fact]
        public void CapturePortCommandsFillTheHeaderAndArgumentSlots()
        {
            // The one-shot export command is a fixed 72-byte block. After the leading 1, 72, 100
            // come a count and then four-word groups; the count matches the groups that follow,
            // three here and one in the diagnostics command. Everything from byte 32 on stays
            // zero.
            byte[] export = BannerCapturePortCommand.CreateImageExportControlCommand(BannerCapturePortCommand.VALUE_EXPORT_MODE_ONE_SHOT, BannerCapturePortCommand.PAYLOADS_CORRECTED_AXYZ, true);
            Assert.Equal(72, export.Length);
            Assert.Equal(new ushort[] { 1, 72, 100, 3, 30, 22, 2, 0, 50, 22, 30, 0, 1, 22, 1, 0, 0, 0 }, Words(export, 18));
            Assert.All(new ArraySegment<byte>(export, 32, 40), b => Assert.Equal(0, b));

            byte[] diagnostics = BannerCapturePortCommand.CreateIndustrialProtocolExportCommand(true, false);
            Assert.Equal(new ushort[] { 1, 72, 200, 1, 30, 22, 1, 0, 0, 0 }, Words(diagnostics, 10));
        }

        /// <summary>
        /// Builds a 2x2 capture with amplitudes 100..103 and Z values -1000..-1003. It marks
        /// packages 102, 110 and 111 as included, and also 112 when withZ is set.
        /// </summary>
        private static TOFCapture PlaybackCapture(bool withZ)
        {
            TOFCapture capture = new TOFCapture();
            capture.Initialize(new TOFParameters { ImageWidth = 2, ImageHeight = 2 }, 0);
            foreach (byte package in withZ ? new byte[] { 102, 110, 111, 112 } : new byte[] { 102, 110, 111 })
                capture.SetDataPackageIncluded(package);
            for (int i = 0; i < 4; i++)
            {
                capture.FilteredAmplitudes[i] = (short)(100 + i);
                capture.FilteredZsMM[i] = (short)(-1000 - i);
            }
            return capture;
        }

        [Fact]
        public void PlaybackBufferHoldsTheHeaderThenAXYZPlanes()
        {
            TOFPlaybackBuffer playback = new TOFPlaybackBuffer();
            // With the first flag set, the buffer is a 72-byte header followed by four 2x2 planes
            // of 16-bit values, 4 x 4 x 2 = 32 bytes. The second header word gives the header size
            // (72 here, 20 in the other layout), not the buffer length.
            Assert.True(playback.CreateAXYZPlaybackBuffer(PlaybackCapture(true), true, false, false, true, false));
            Assert.Equal(72 + 32, playback.Buffer.Length);
            Assert.Equal(new ushort[] { 1, 72, 1000, 6, 50, 22, 30, 0, 70, 22, 2, 0 }, Words(playback.Buffer, 12));
            Assert.Equal(1u, BitConverter.ToUInt32(playback.Buffer, 36));
            // Byte 52 holds 32, the byte total of the planes after the header.
            Assert.Equal(32u, BitConverter.ToUInt32(playback.Buffer, 52));
            // The amplitude plane starts right after the header, and Z is the fourth plane, 24
            // bytes in. So the last Z value, -1003, sits at 72 + 24 + 6 = 102.
            Assert.Equal(100, BitConverter.ToInt16(playback.Buffer, 72));
            Assert.Equal(-1003, BitConverter.ToInt16(playback.Buffer, 72 + 30));

            // Swapping the first two flags gives a 20-byte header whose words begin 2, 20 and
            // which carries the ASCII tag "fnop" at byte 10. Amplitudes start at byte 20, so byte
            // 22 holds the second one, 101.
            Assert.True(playback.CreateAXYZPlaybackBuffer(PlaybackCapture(true), false, true, false, true, false));
            Assert.Equal(20 + 32, playback.Buffer.Length);
            Assert.Equal(new ushort[] { 2, 20, 2, 2, 4 }, Words(playback.Buffer, 5));
            Assert.Equal("fnop", Encoding.ASCII.GetString(playback.Buffer, 10, 4));
            Assert.Equal(1, BitConverter.ToInt16(playback.Buffer, 18));
            Assert.Equal(101, BitConverter.ToInt16(playback.Buffer, 22));
        }

        [Fact]
        public void PlaybackBufferNeedsAllFourPackages()
        {
            TOFPlaybackBuffer playback = new TOFPlaybackBuffer();
            // Without package 112, creation returns false and Buffer stays null instead of holding
            // a partial buffer.
            Assert.False(playback.CreateAXYZPlaybackBuffer(PlaybackCapture(false), true, false, false, false, false));
            Assert.Null(playback.Buffer);
        }

        /// <summary>
        /// Writes an 8-byte ASCII header ("3foT" plus a four-letter kind), then a 4-byte id, then
        /// the payload followed by a NUL and trailing bytes the parser must not take. The reader is
        /// rewound to position 0.
        /// </summary>
        private static BinaryReader DiscoveryReply(string header, string payload)
        {
            MemoryStream stream = new MemoryStream();
            stream.Write(Encoding.ASCII.GetBytes("3foT" + header), 0, 8);
            stream.Write(new byte[] { 0x01, 0x02, 0x03, 0x04 }, 0, 4);
            byte[] text = Encoding.ASCII.GetBytes(payload + "\0junk");
            stream.Write(text, 0, text.Length);
            stream.Position = 0;
            return new BinaryReader(stream);
        }

        [Fact]
        public void DiscoveryReplyDescribesTheSensorAndItsSubnet()
        {
            string payload = "MAC=00:11:22:33:44:55,SERIAL=ABC123,IP=192.168.0.11,NetMask=255.255.255.0,Name=Line 4,Version=fw_1.2.3b,Protocol=30,UpTimeMsec=-1,DevicePN=813751";
            BinaryReader reader = DiscoveryReply("CSID", payload);
            DiscoveryPacket packet = DiscoveryPacket.ParsePacket(reader, (int)reader.BaseStream.Length);

            // The id bytes 01 02 03 04 read as 0x01020304, most significant byte first, and the
            // payload ends at the NUL. The key joins the MAC and SERIAL values with no separator.
            Assert.Equal(0x01020304u, packet.PacketUniqueID);
            Assert.Equal(payload, packet.PacketData);
            Assert.Equal("00:11:22:33:44:55ABC123", packet.KeyValue);

            // The descriptor reduces "fw_1.2.3b" to "1.2.3" and parses the mask into four bytes.
            // It turns UpTimeMsec=-1 into uint.MaxValue, the 32-bit wrap of -1.
            SensorDescriptor sensor = new SensorDescriptor(packet);
            Assert.Equal("192.168.0.11", sensor.IPAddress);
            Assert.Equal(new byte[] { 255, 255, 255, 0 }, sensor.SubnetMaskBytes);
            Assert.Equal("Line 4", sensor.Name);
            Assert.Equal("1.2.3", sensor.SoftwareVersion);
            Assert.Equal(30, sensor.ProtocolNumber);
            Assert.Equal(uint.MaxValue, sensor.UpTimeMsec);
            Assert.Equal("813751", sensor.DevicePartNumber);

            NetworkInterface adapter = new NetworkInterface("eth0") { IPAddress = "192.168.0.200", SubnetMask = "255.255.255.0" };
            Assert.True(adapter.SupportClientIPAddress(sensor.IPAddressBytes));
            adapter.IPAddress = "192.168.1.200";
            Assert.False(adapter.SupportClientIPAddress(sensor.IPAddressBytes));
            adapter.SubnetMask = "255.255.0.0";
            Assert.True(adapter.SupportClientIPAddress(sensor.IPAddressBytes));
        }

        [Fact]
        public void DiscoveryPacketsOfAnotherKindAreIgnored()
        {
            BinaryReader reader = DiscoveryReply("XSID", "MAC=1");
            // A kind other than CSID yields null, as does a length of 12, which covers only the
            // header and id.
            Assert.Null(DiscoveryPacket.ParsePacket(reader, (int)reader.BaseStream.Length));
            Assert.Null(DiscoveryPacket.ParsePacket(DiscoveryReply("CSID", ""), 12));
        }

        [Fact]
        public void Crc16CcittMatchesTheStandardCheckValues()
        {
            // "123456789" is the usual CRC check string, and the "xx" prefix shows that offset 2
            // and length 9 are honoured.
            byte[] check = Encoding.ASCII.GetBytes("xx123456789");
            Assert.Equal(0x29B1, Crc16Ccitt.GenerateChecksum(check, 2, 9));
            Assert.Equal(0x31C3, new Crc16Ccitt(InitialCrcValue.Zeros).ComputeChecksum(check, 2, 9));
            Assert.Equal(0xE5CC, new Crc16Ccitt(InitialCrcValue.NonZero2).ComputeChecksum(check, 2, 9));
            // The NonZero1 start gives the same 0x29B1 as the static GenerateChecksum, returned as
            // bytes low byte first, B1 29.
            Assert.Equal(new byte[] { 0xB1, 0x29 }, new Crc16Ccitt(InitialCrcValue.NonZero1).ComputeChecksumBytes(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}

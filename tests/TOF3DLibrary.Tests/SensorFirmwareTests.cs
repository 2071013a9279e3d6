/*
 * Tests TOFMultiThreadedFirmwareUpdate, whose entries and counters are static and so are cleared
 * at the start of each test. One test builds a firmware file, validates it, uploads it to a
 * StandInSensor and checks what the sensor received. The other accepts the upload on a bare
 * TcpListener and resets the link partway through, expecting the entry to count as finished but
 * not successful.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SensorStandIn;
using Xunit;

namespace TOF3DLibrary.Tests
{
    /// <summary>
    /// Firmware update of a sensor through the library's threaded uploader. (Backup and restore
    /// can't run under Mono: their workers take a WPF ProgressBar, whose assembly Mono lacks.)
    /// </summary>
    public class SensorFirmwareTests : IDisposable
    {
        private readonly StandInSensor _Sensor = new StandInSensor(31);

        public SensorFirmwareTests()
        {
            _Sensor.Start(0, 0, -1);
        }

        public void Dispose()
        {
            _Sensor.Stop();
        }

        [Fact]
        public void FirmwareFileIsValidatedAndUploadedWithItsCrc()
        {
            // The file is 40 header bytes followed by 3000 payload bytes. BinaryWriter writes the
            // six words little-endian into the first 12 bytes, and bytes 12 to 39 stay zero.
            // Payload byte i is the low byte of i * 31; for example, i = 40 gives 1240 - 1024 =
            // 216.
            byte[] firmware = new byte[40 + 3000];
            BinaryWriter writer = new BinaryWriter(new MemoryStream(firmware));
            foreach (ushort word in new ushort[] { 33285, 1, 40, 3, 2, 1 })
            {
                writer.Write(word);
            }
            for (int i = 40; i < firmware.Length; i++)
            {
                firmware[i] = (byte)(i * 31);
            }
            string version = "";
            // The location "FWUPDATE" passed here is the same one the sensor records for the
            // upload, and the version comes back through ref.
            Assert.True(TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile(firmware, "FWUPDATE", ref version));
            Assert.Equal("1.2.3", version);

            TOFMultiThreadedFirmwareUpdate.ClearAllEntries();
            TOFMultiThreadedFirmwareUpdate.AddFirmwareUpdateEntry("127.0.0.1", _Sensor.CommandPort, firmware);
            TOFMultiThreadedFirmwareUpdate.InitiateFirmwareUpdates();
            // The 20000 ms timeout allows for the threaded upload of the whole file.
            Assert.True(Poll.Until(() => TOFMultiThreadedFirmwareUpdate.TotalEntriesFinished == 1, 20000));

            Assert.Equal(1, TOFMultiThreadedFirmwareUpdate.TotalEntriesSuccessful);
            Assert.Equal("FWUPDATE", _Sensor.LastUpload.Location);
            // The whole file, header included, is expected as the uploaded bytes, and the
            // announced CRC is GetCRC32 over all of those bytes.
            Assert.Equal(firmware, _Sensor.LastUpload.Bytes);
            Assert.Equal(BannerCommandPort.GetCRC32(firmware, (uint)firmware.Length), _Sensor.LastUpload.AnnouncedCRC);
        }

        [Fact]
        public void UploadDroppedByTheSensorMidPayloadFinishesAsFailed()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                TOFMultiThreadedFirmwareUpdate.ClearAllEntries();
                // 32 MiB keeps the payload still being sent when the link is reset.
                TOFMultiThreadedFirmwareUpdate.AddFirmwareUpdateEntry("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, new byte[32 * 1024 * 1024]);
                TOFMultiThreadedFirmwareUpdate.InitiateFirmwareUpdates();
                using (TcpClient sensor = listener.AcceptTcpClient())
                {
                    // Takes the header, accepts it, then resets the link while the payload is sent.
                    NetworkStream stream = sensor.GetStream();
                    // Reads the header line up to its newline, then answers OK with CRLF, the same
                    // reply the command tests get for a good set.
                    while (stream.ReadByte() != '\n')
                    {
                    }
                    stream.Write(new byte[] { (byte)'O', (byte)'K', (byte)'\r', (byte)'\n' }, 0, 4);
                    System.Threading.Thread.Sleep(500);
                    // The 500 ms sleep lets the payload start. A linger time of zero then makes
                    // disposing the client reset the connection instead of closing it gracefully,
                    // so the uploader hits a hard error mid-payload.
                    sensor.LingerState = new LingerOption(true, 0);
                }
                Assert.True(Poll.Until(() => TOFMultiThreadedFirmwareUpdate.TotalEntriesFinished == 1, 20000));
                // The failed entry still counts as finished, but not as successful.
                Assert.Equal(0, TOFMultiThreadedFirmwareUpdate.TotalEntriesSuccessful);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}

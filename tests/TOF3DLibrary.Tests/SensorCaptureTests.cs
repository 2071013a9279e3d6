/*
 * Runs TOFSensor and BannerCapturePort against one StandInSensor that the class fixture shares
 * across all tests in SensorCaptureTests. Settings one test changes on that sensor, such as the
 * integration time, are still there for the next test. Each test loads 8 by 2 amplitude and
 * distance planes into the sensor, connects, and publishes frames until the library's capture
 * state shows the expected result. Values read back are compared with the same Samples sequences
 * that were loaded. Every connection is ended in a finally block so the fixed ports are free for
 * the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using SensorStandIn;
using Xunit;

namespace TOF3DLibrary.Tests
{
    /// <summary>
    /// The stand-in on the sensor's own ports (TOFSensor connects to 32000 and 32200) on 127.0.0.1.
    /// </summary>
    public class StandInOnSensorPorts : IDisposable
    {
        /// <summary>
        /// The constructor argument is the protocol version the sensor reports:
        /// ConnectionReadsProtocolAndPartNumberAndReceivesSentPlanes expects 31 back from
        /// CommandPort.ProtocolVersion.
        /// </summary>
        public readonly StandInSensor Sensor = new StandInSensor(31);

        public StandInOnSensorPorts()
        {
            // Seeded values come back through the library: the part number through the command
            // port, and the serial and name in each capture's SensorParameters.
            Sensor.Parameters.Seed("DevicePN", "PN-3105");
            Sensor.Parameters.Seed("Serial", "SN0042");
            Sensor.Parameters.Seed("SensorName", "Dock 4");
            // The ports are fixed because Connect gives TOFSensor only an address, never a port.
            Sensor.Start(32000, 32200, -1);
        }

        public void Dispose()
        {
            // Runs once, after all tests in the class, and releases ports 32000 and 32200.
            Sensor.Stop();
        }
    }

    /// <summary>
    /// Live captures from the sensor through TOFSensor, and the capture channel's industrial
    /// protocol exports through BannerCapturePort.
    /// </summary>
    public class SensorCaptureTests : IClassFixture<StandInOnSensorPorts>
    {
        /// <summary>
        /// Each plane holds WIDTH * HEIGHT = 16 samples.
        /// </summary>
        private const ushort WIDTH = 8;
        private const ushort HEIGHT = 2;
        private readonly StandInSensor _Sensor;

        public SensorCaptureTests(StandInOnSensorPorts standIn)
        {
            _Sensor = standIn.Sensor;
        }

        private static short[] Samples(int first)
        {
            // Yields first, first + 7, first + 14, up to first + 105; for first = 100 that is 100,
            // 107, ..., 205. Every index has its own value, so a shifted or reordered plane would
            // not compare equal.
            return Enumerable.Range(0, WIDTH * HEIGHT).Select(i => (short)(first + 7 * i)).ToArray();
        }

        private void SetPlanes(int amplitudeBase, int distanceBase)
        {
            // The tests expect the plane tagged 2 back as RawAmplitudes and the one tagged 1 as
            // RawDistancesMM. The planes stay in force for every later publish until SetPlanes is
            // called again, which the temporal and locked tests use to switch to 300/2500 midway.
            _Sensor.SetPlanes(WIDTH, HEIGHT, new[] { new FrameBuilder.Plane(2, Samples(amplitudeBase)), new FrameBuilder.Plane(1, Samples(distanceBase)) });
        }

        /// <summary>
        /// Connects as a program does and waits until the capture channel asked for images.
        /// </summary>
        private TOFSensor Connect()
        {
            // The count is taken before connecting, so an export command left over from an earlier
            // test on the shared sensor can't satisfy the wait. Only a command sent by this
            // connection raises the count above the snapshot.
            int exportCommands = _Sensor.ExportCommandsReceived;
            TOFSensor tofSensor = new TOFSensor("dock");
            tofSensor.BeginConnection(IPAddress.Loopback);
            if (!Poll.Until(() => tofSensor.IsConnected && _Sensor.ExportCommandsReceived > exportCommands))
            {
                // The connection is ended before Assert.Fail throws, so a half-open link doesn't
                // hold the sensor's ports for the other tests.
                tofSensor.EndConnection();
                Assert.Fail("capture channel not set up");
            }
            return tofSensor;
        }

        /// <summary>
        /// Publishes the current planes until the condition holds; a frame that arrives while the
        /// processing thread is busy waits for the next one.
        /// </summary>
        private bool PublishUntil(Func<bool> condition)
        {
            // At most 10 rounds of one frame and a 1000 ms wait, so a condition that never holds
            // gives up after about 10 s and ten frames.
            for (int attempt = 0; attempt < 10; attempt++)
            {
                _Sensor.PublishFrame();
                if (Poll.Until(condition, 1000))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows one frame end to end. It checks the protocol version from the handshake and the
        /// part number, which arrives later and is therefore polled. It then checks the capture's
        /// planes, frame number and parameters against what the sensor holds, and that the CRC was
        /// filled in and matched.
        /// </summary>
        [Fact]
        public void ConnectionReadsProtocolAndPartNumberAndReceivesSentPlanes()
        {
            SetPlanes(100, 1500);
            TOFSensor tofSensor = Connect();
            try
            {
                Assert.Equal(31, tofSensor.CommandPort.ProtocolVersion);
                Assert.True(Poll.Until(() => tofSensor.CommandPort.DevicePartNumber == "PN-3105"));

                Assert.True(PublishUntil(() => tofSensor.LatestCapture != null));
                TOFCapture capture = tofSensor.LatestCapture;
                Assert.Equal(Samples(100), capture.RawAmplitudes);
                Assert.Equal(Samples(1500), capture.RawDistancesMM);
                Assert.Equal((int)_Sensor.FrameNumber, capture.FrameNumber);
                Assert.Equal("SN0042", capture.SensorParameters.SerialNumber);
                Assert.Equal("Dock 4", capture.SensorParameters.SensorName);
                // Compared as text because Parameters.Get returns the stored string. The value is
                // read rather than fixed because another test on the shared sensor may already
                // have changed it.
                Assert.Equal(_Sensor.Parameters.Get("integration"), capture.SensorParameters.IntegrationTimeUsec.ToString());
                Assert.True(capture.IsCRCExpectedHeaderAndDataAssigned);
                Assert.False(capture.IsCRCExpectedHeaderAndDataMismatched);
            }
            finally
            {
                tofSensor.EndConnection();
            }
        }

        /// <summary>
        /// Averages two frames: the first sample uses the 100/1500 planes and the second the
        /// 300/2500 planes. At index 5 that gives (135 + 335) / 2 = 235 = 200 + 7 * 5 for
        /// amplitude, and (1535 + 2535) / 2 = 2035 for distance.
        /// </summary>
        [Fact]
        public void TemporalCaptureAveragesFramesAtItsIntegrationTimeAndListIsSaved()
        {
            SetPlanes(100, 1500);
            TOFSensor tofSensor = Connect();
            // A unique folder name keeps one run from finding another's files.
            string folder = Path.Combine(Path.GetTempPath(), "standin-captures-" + Guid.NewGuid().ToString("N"));
            try
            {
                Assert.True(PublishUntil(() => tofSensor.LatestCapture != null));
                tofSensor.TemporalCaptureTotalSamples = 2;
                tofSensor.TemporalCaptureIntegrationTimeUsec = 500;
                Assert.True(tofSensor.InitiateTemporalCapture(false));
                // Starting the temporal capture pushes its integration time to the sensor, which
                // this line asserts.
                Assert.Equal("500", _Sensor.Parameters.Get("integration"));

                // The planes change only after the first sample is counted, so the two samples are
                // known to come from different planes.
                Assert.True(PublishUntil(() => tofSensor.TemporalCaptureAmplitudeSums.TotalSamples == 1));
                SetPlanes(300, 2500);
                Assert.True(PublishUntil(() => tofSensor.TemporalCaptureFinished));
                Assert.Equal(200f + 7 * 5, tofSensor.TemporalCaptureAmplitudeSums.GetAverageValue(5));
                Assert.Equal(2000f + 7 * 5, tofSensor.TemporalCaptureDistanceSums.GetAverageValue(5));

                // the library names each file <folder>\<serial>_<position>_Frame_<number>.t3f
                Assert.True(tofSensor.SaveCaptureListToDisk(folder));
                string latest = String.Format("{0}\\SN0042_", folder);
                // The directory of latest + "x" is listed rather than folder itself. Where the
                // backslash is a separator, that directory is folder. Where it isn't, the
                // backslash is part of each file name and the files sit in the temp directory.
                // Single then demands exactly one file for the latest frame; frame 42, for
                // example, gives _Frame_000042.t3f.
                string saved = Directory.GetFiles(Path.GetDirectoryName(latest + "x"))
                    .Single(f => f.StartsWith(latest) && f.EndsWith(String.Format("_Frame_{0:D6}.t3f", tofSensor.LatestCapture.FrameNumber)));
                List<TOFCapture> read = new List<TOFCapture>();
                Assert.True(new TOFFile().ReadAnyFile(saved, read, new TOFParameters(), new DisplayParameters()));
                // The latest capture was taken after the switch, so the saved file holds the
                // 300-based amplitudes.
                Assert.Equal(Samples(300), read[0].RawAmplitudes);
            }
            finally
            {
                tofSensor.EndConnection();
                // Files are found the same way they were listed above and filtered on folder plus
                // a backslash, so the cleanup removes only this test's .t3f files wherever the
                // platform put them.
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(folder + "\\x"), "*.t3f").Where(f => f.StartsWith(folder + "\\")))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// With the buffer bounded to 3 entries, six later frames pass the locked capture out of
        /// it. The test then checks that the locked object still has its own frame number and the
        /// 100-based amplitudes, not the 300-based ones the later frames carry.
        /// </summary>
        [Fact]
        public void LockedCaptureKeepsItsFrameAfterLeavingTheBuffer()
        {
            SetPlanes(100, 1500);
            TOFSensor tofSensor = Connect();
            try
            {
                tofSensor.CapturePortListMaximumEntries = 3;
                Assert.True(PublishUntil(() => tofSensor.LatestCapture != null));
                Assert.True(tofSensor.LockLatestCapture());
                TOFCapture locked = tofSensor.LatestCapture;
                int lockedFrame = locked.FrameNumber;

                // Enough new frames to push the locked one out of the buffer and reuse the pool.
                SetPlanes(300, 2500);
                for (int i = 0; i < 6; i++)
                {
                    // Each round waits until PreviousCapture has a higher frame number than before
                    // the publish, so all six frames are known to have been taken in. The value -1
                    // covers the case where no previous capture exists yet.
                    int previous = tofSensor.PreviousCapture == null ? -1 : tofSensor.PreviousCapture.FrameNumber;
                    Assert.True(PublishUntil(() => tofSensor.PreviousCapture != null && tofSensor.PreviousCapture.FrameNumber > previous));
                }
                Assert.Equal(lockedFrame, locked.FrameNumber);
                Assert.Equal(Samples(100), locked.RawAmplitudes);
            }
            finally
            {
                tofSensor.EndConnection();
            }
        }

        /// <summary>
        /// The payload is changed after the CRC was computed. The header CRC still matches but
        /// header-and-data doesn't, and the first amplitude reads 101 instead of the 100 that was
        /// loaded. So the damaged data is still delivered, only flagged.
        /// </summary>
        [Fact]
        public void FrameDamagedAfterItsCrcIsFlaggedAsMismatched()
        {
            SetPlanes(100, 1500);
            TOFSensor tofSensor = Connect();
            try
            {
                // Published only once rather than through PublishUntil, since any extra publish
                // would send an undamaged frame that could replace LatestCapture.
                _Sensor.PublishFrame(damagePayload: true);
                Assert.True(Poll.Until(() => tofSensor.LatestCapture != null));
                TOFCapture capture = tofSensor.LatestCapture;
                Assert.False(capture.IsCRCExpectedHeaderMismatched);
                Assert.True(capture.IsCRCExpectedHeaderAndDataMismatched);
                Assert.Equal(101, capture.RawAmplitudes[0]);
            }
            finally
            {
                tofSensor.EndConnection();
            }
        }

        /// <summary>
        /// Talks to the capture port directly, without TOFSensor: it uploads an export command,
        /// reads and parses the register map, then has the sensor publish one event and parses
        /// that.
        /// </summary>
        [Fact]
        public void IndustrialProtocolMapAndEventsAreReceivedAndParsed()
        {
            _Sensor.Parameters.Set("IndustrialProtocolMode", "1", false);
            _Sensor.SetIndustrialRegisters(new[] { new IndustrialRegister("Frame Number", "", 0, 2, 6) },
                                           new[] { new IndustrialRegister("Trigger", "", 0, 1, 5), new IndustrialRegister("Delay", "MSEC", 1, 1, 5) });
            BannerCapturePort port = new BannerCapturePort();
            // Receiving restarts on connect and after each completed export, which lets the same
            // port take first the map and then the event data.
            port.Updated += (sender, e) =>
            {
                if (e.EventType == CommandPortEventType.CONNECTED || e.EventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
                {
                    port.StartReceiveExportedData();
                }
            };
            port.Connect("127.0.0.1", "", _Sensor.CapturePort);
            try
            {
                byte[] command = BannerCapturePortCommand.CreateIndustrialProtocolExportCommand(true, false);
                // Polled because the upload can only succeed once the asynchronous connect has
                // finished.
                Assert.True(Poll.Until(() => port.IsConnected && port.UploadCommand(command, command.Length)));
                byte[] buffer = new byte[10000];
                int length = 0;
                // The read sets length, and the parse below uses only that many bytes of the
                // 10000-byte buffer.
                Assert.True(Poll.Until(() => port.ReadIndustrialProtocolMap(buffer, ref length)));
                IndustrialProtocolCapture map = new IndustrialProtocolCapture();
                Assert.True(map.ParseFromStream(new BinaryReader(new MemoryStream(buffer, 0, length)), length));
                // ProtocolType matches the IndustrialProtocolMode "1" set at the start.
                Assert.Equal(1, map.ProtocolType);
                Assert.Equal(4, map.OutboundBufferSizeBytes);
                Assert.True(map.InboundRegisterDefinitions[0].IsFrameNumber);
                Assert.True(map.OutboundRegisterDefinitions[1].IsMilliSeconds);
                Assert.Equal(1, map.OutboundRegisterDefinitions[1].StartRegister);

                // The event's source address comes back as its four bytes 127, 0, 0, 9, and the
                // second array comes back as OutboundBuffer. readIndex, filled by the read, is
                // passed on to the parse.
                Assert.Equal(1, _Sensor.PublishIndustrialEvent(IPAddress.Parse("127.0.0.9"), new byte[] { 1, 2, 3, 4 }, new byte[] { 9, 8, 7, 6 }));
                ulong readIndex = 0;
                Assert.True(Poll.Until(() => port.ReadIndustrialProtocolData(buffer, ref length, ref readIndex)));
                IndustrialProtocolDataCapture data = new IndustrialProtocolDataCapture();
                Assert.True(data.ParseFromStream(new BinaryReader(new MemoryStream(buffer, 0, length)), length, readIndex));
                Assert.Equal(new byte[] { 127, 0, 0, 9 }, data.IPAddressBytes);
                Assert.Equal(new byte[] { 9, 8, 7, 6 }, data.OutboundBuffer);
                Assert.Equal(1u, data.InboundChangeCount);
            }
            finally
            {
                port.Disconnect(true);
            }
        }
    }
}

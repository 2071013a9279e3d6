using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DeviceStandIns;
using TOF3DLibrary;
using Xunit;

namespace TOF3DLibrary.Tests
{
    /// <summary>
    /// Records a port's Updated events; on CONNECTED it starts the first receive, as the viewer's
    /// handlers do.
    /// </summary>
    internal sealed class PortEvents
    {
        /// <summary>
        /// BlockingCollection lets events raised on the port's own threads reach the test thread
        /// blocked in WaitFor.
        /// </summary>
        readonly BlockingCollection<CommandPortEventArgs> _Events = new BlockingCollection<CommandPortEventArgs>();
        /// <summary>
        /// Null when a test only waits for a failure and needs no receive started.
        /// </summary>
        readonly Action _OnConnected;

        public PortEvents(Action onConnected = null)
        {
            _OnConnected = onConnected;
        }

        public void OnUpdated(object sender, CommandPortEventArgs e)
        {
            if (e.EventType == CommandPortEventType.CONNECTED)
            {
                // Runs before the event is queued, so by the time WaitFor(CONNECTED) returns the
                // receive has already been started.
                _OnConnected?.Invoke();
            }
            _Events.Add(e);
        }

        public CommandPortEventArgs WaitFor(CommandPortEventType eventType, int timeoutMsec = 10000)
        {
            Stopwatch elapsed = Stopwatch.StartNew();
            CommandPortEventArgs e;
            // The remaining budget shrinks as time passes; Math.Max keeps it at 0 or above,
            // because TryTake reads -1 as wait forever. Events of other types are taken and
            // dropped, so a test must wait for types in the order they arrive.
            while (_Events.TryTake(out e, Math.Max(0, timeoutMsec - (int)elapsed.ElapsedMilliseconds)))
            {
                if (e.EventType == eventType)
                {
                    return e;
                }
            }
            // Runs out of the time budget and fails the test with the event type it was waiting
            // for.
            throw new TimeoutException("No " + eventType + " event within " + timeoutMsec + " ms");
        }

        /// <summary>
        /// Checks the condition first, so a condition that already holds returns with no sleep;
        /// otherwise it checks again every 20 ms until timeoutMsec passes.
        /// </summary>
        public static void Poll(Func<bool> condition, int timeoutMsec = 10000)
        {
            Stopwatch elapsed = Stopwatch.StartNew();
            while (!condition())
            {
                if (elapsed.ElapsedMilliseconds > timeoutMsec)
                {
                    throw new TimeoutException("Condition not met within " + timeoutMsec + " ms");
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// A port on 127.0.0.1 at which nothing listens, so a connection there is refused.
        /// </summary>
        public static int UnusedPort()
        {
            // Port 0 makes the operating system pick a free port; Stop frees it again before the
            // number is returned.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The viewer reads a frame into its 2,000,000-byte buffer and parses it through a reader
        /// over that buffer.
        /// </summary>
        public static BinaryReader ViewerReader(byte[] rawDataBuffer)
        {
            // The stream covers the whole buffer; ParseFromStream is handed the real frame length
            // separately.
            return new BinaryReader(new MemoryStream(rawDataBuffer));
        }

        public static short[] Plane(int pixels, Func<int, int> value)
        {
            // Each int is cast to short, so the values the lambdas give must lie between -32768
            // and 32767.
            return Enumerable.Range(0, pixels).Select(i => (short)value(i)).ToArray();
        }
    }

    public class BenewakeCapturePortTests
    {
        /// <summary>
        /// 320 × 24 = 7680 pixels per plane.
        /// </summary>
        const int Pixels = 320 * 24;

        [Fact]
        public void StreamedFrameArrivesAsCapture()
        {
            // Distances are sent in centimetres; the largest, 2999, becomes 29,990 mm after the ×
            // 10 below and still fits a short.
            short[] distancesCM = PortEvents.Plane(Pixels, i => i % 3000);
            // Spans −15,000 to 14,999, so the signed values must pass through unchanged.
            short[] amplitudes = PortEvents.Plane(Pixels, i => (7 * i) % 30000 - 15000);
            short[] filteredAmplitudes = PortEvents.Plane(Pixels, i => i / 3);
            BenewakeCapturePort port = new BenewakeCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData(30000));
            port.Updated += events.OnUpdated;

            using (BenewakeStandIn sensor = new BenewakeStandIn(0))
            {
                sensor.SendFrame(distancesCM, amplitudes, filteredAmplitudes);
                port.Connect("127.0.0.1", "127.0.0.1", sensor.Port);
                events.WaitFor(CommandPortEventType.DATA_EXPORT_COMPLETED);

                byte[] raw = new byte[2000000];
                int length = 0;
                Assert.True(port.ReadData(raw, ref length));
                BenewakeCapture capture = new BenewakeCapture();
                // ParseFromStream needs the length and frame number that ReadData and the port
                // report.
                Assert.True(capture.ParseFromStream("Benewake CE30-C", PortEvents.ViewerReader(raw), length, port.FrameNumber, new TOFParameters()));
                port.Disconnect();

                Assert.Equal(131072u, sensor.EnabledFeatures);
                Assert.Equal(1, capture.FrameNumber);
                // The capture holds millimetres, ten times the centimetres sent.
                Assert.Equal(distancesCM.Select(d => (short)(d * 10)), capture.RawDistancesMM);
                Assert.Equal(amplitudes, capture.RawAmplitudes);
                Assert.Equal(filteredAmplitudes, capture.FilteredAmplitudes);
            }
        }

        [Fact]
        public void RefusedConnectionIsReported()
        {
            BenewakeCapturePort port = new BenewakeCapturePort();
            PortEvents events = new PortEvents();
            port.Updated += events.OnUpdated;

            // The outcome arrives as an event, so IsConnected is checked only after
            // CONNECTION_FAILED.
            port.Connect("127.0.0.1", "127.0.0.1", PortEvents.UnusedPort());

            events.WaitFor(CommandPortEventType.CONNECTION_FAILED);
            Assert.False(port.IsConnected);
        }

        [Fact]
        public void DroppedStreamIsReported()
        {
            BenewakeCapturePort port = new BenewakeCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData(30000));
            port.Updated += events.OnUpdated;

            using (BenewakeStandIn sensor = new BenewakeStandIn(0))
            {
                port.Connect("127.0.0.1", "127.0.0.1", sensor.Port);
                events.WaitFor(CommandPortEventType.CONNECTED);
                // Breaks the established link while the receive started on CONNECTED is running.
                sensor.ResetClients();

                events.WaitFor(CommandPortEventType.DISCONNECTED);
                port.Disconnect();
            }
        }

        [Fact]
        public void ClosedStreamIsReported()
        {
            BenewakeCapturePort port = new BenewakeCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData(30000));
            port.Updated += events.OnUpdated;

            using (BenewakeStandIn sensor = new BenewakeStandIn(0))
            {
                port.Connect("127.0.0.1", "127.0.0.1", sensor.Port);
                events.WaitFor(CommandPortEventType.CONNECTED);
            }

            events.WaitFor(CommandPortEventType.DISCONNECTED);
            port.Disconnect();
        }

        [Fact]
        public void ShortFrameTimesOut()
        {
            // One row short: 320 x 23 planes.
            short[] plane = PortEvents.Plane(320 * 23, i => i % 100);
            BenewakeCapturePort port = new BenewakeCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData(30000));
            port.Updated += events.OnUpdated;

            using (BenewakeStandIn sensor = new BenewakeStandIn(0))
            {
                sensor.SendFrame(plane, plane, plane);
                port.Connect("127.0.0.1", "127.0.0.1", sensor.Port);

                // The port waits for the missing row until its receive times out; 15 s leaves room
                // beyond the default 10 s wait.
                events.WaitFor(CommandPortEventType.RECEIVE_TIMEOUT, 15000);
                port.Disconnect();

                Assert.Equal("Timeout: Partial Header Received From Sensor", port.PortInfo.ErrorDescription);
                // A frame that never completes is not counted.
                Assert.Equal(0, port.FrameNumber);
            }
        }
    }

    public class ZenneTraCapturePortTests
    {
        [Fact]
        public void StreamedFrameArrivesAsCapture()
        {
            const int width = 176, height = 132;
            short[] distances = PortEvents.Plane(width * height, i => 300 + i % 5000);
            short[] amplitudes = PortEvents.Plane(width * height, i => (3 * i) % 4000);
            // X spans −88 to 87 around the image centre.
            short[] xs = PortEvents.Plane(width * height, i => i % width - width / 2);
            short[] ys = PortEvents.Plane(width * height, i => i / width - height / 2);
            short[] zs = PortEvents.Plane(width * height, i => 2000 - i % 1000);
            zenneTraCapturePort port = new zenneTraCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData());
            port.Updated += events.OnUpdated;

            using (ZenneTraO3DStandIn sensor = new ZenneTraO3DStandIn(0))
            {
                sensor.SendFrame(width, height, 41, distances, amplitudes, xs, ys, zs);
                port.Connect("127.0.0.1", "127.0.0.1", sensor.Port);
                events.WaitFor(CommandPortEventType.DATA_EXPORT_COMPLETED);

                byte[] raw = new byte[2000000];
                int length = 0;
                uint receiveMsec = 0;
                Assert.True(port.ReadData(raw, ref length, ref receiveMsec));
                zenneTraCapture capture = new zenneTraCapture();
                TOFParameters parameters = new TOFParameters();
                // ParseFromStream fills the TOFParameters it is given; the width and height are
                // read back below.
                Assert.True(capture.ParseFromStream("zenneTra 03D302", PortEvents.ViewerReader(raw), length, port.FrameNumber, receiveMsec, parameters));
                port.Disconnect();

                Assert.Equal((uint)width, parameters.ImageWidth);
                Assert.Equal((uint)height, parameters.ImageHeight);
                Assert.Equal(distances, capture.FilteredDistancesMM);
                Assert.Equal(amplitudes, capture.FilteredAmplitudes);
                Assert.Equal(xs, capture.FilteredXsMM);
                Assert.Equal(ys, capture.FilteredYsMM);
                Assert.Equal(zs, capture.FilteredZsMM);
            }
        }

        [Fact]
        public void RefusedConnectionIsReported()
        {
            zenneTraCapturePort port = new zenneTraCapturePort();
            PortEvents events = new PortEvents();
            port.Updated += events.OnUpdated;

            port.Connect("127.0.0.1", "127.0.0.1", PortEvents.UnusedPort());

            events.WaitFor(CommandPortEventType.CONNECTION_FAILED);
            Assert.False(port.IsConnected);
        }

        [Fact]
        public void FrameLongerThanTheBufferDisconnects()
        {
            // 5 planes of 320 x 160 16-bit pixels: over the port's 500,000-byte buffer.
            short[] plane = PortEvents.Plane(320 * 160, i => i % 1000);
            zenneTraCapturePort port = new zenneTraCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData());
            port.Updated += events.OnUpdated;

            using (ZenneTraO3DStandIn sensor = new ZenneTraO3DStandIn(0))
            {
                sensor.SendFrame(320, 160, 1, plane, plane, plane, plane, plane);
                port.Connect("127.0.0.1", "127.0.0.1", sensor.Port);

                // The port drops the link instead of delivering a frame, and FrameNumber stays 0.
                events.WaitFor(CommandPortEventType.DISCONNECTED);
                port.Disconnect();

                Assert.Equal(0, port.FrameNumber);
            }
        }
    }

    public class ZenneTraO3X1xxCapturePortTests
    {
        static float[] Metres(short[] millimetres)
        {
            return millimetres.Select(mm => mm / 1000f).ToArray();
        }

        [Fact]
        public void StreamedFrameArrivesAsCapture()
        {
            const int width = 224, height = 172;
            short[] distances = PortEvents.Plane(width * height, i => 250 + i % 7000);
            short[] amplitudes = PortEvents.Plane(width * height, i => (5 * i) % 3000);
            short[] xs = PortEvents.Plane(width * height, i => 10 * (i % width - width / 2));
            short[] ys = PortEvents.Plane(width * height, i => 10 * (i / width - height / 2));
            short[] zs = PortEvents.Plane(width * height, i => 3000 - i % 2000);
            zenneTraO3X1xxCapturePort port = new zenneTraO3X1xxCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData());
            port.Updated += events.OnUpdated;

            using (ZenneTraO3XStandIn sensor = new ZenneTraO3XStandIn(0))
            {
                // The 812 handed to SendFrame comes back as capture.FrameNumber below.
                sensor.SendFrame(width, height, 812, Metres(distances), amplitudes.Select(a => (float)a).ToArray(), Metres(xs), Metres(ys), Metres(zs));
                port.Connect("127.0.0.1", "127.0.0.1", sensor.Port);
                events.WaitFor(CommandPortEventType.DATA_EXPORT_COMPLETED);

                byte[] raw = new byte[2000000];
                int length = 0;
                uint receiveMsec = 0;
                Assert.True(port.ReadData(raw, ref length, ref receiveMsec));
                zenneTraO3X1xxCapture capture = new zenneTraO3X1xxCapture();
                TOFParameters parameters = new TOFParameters();
                Assert.True(capture.ParseFromStream("zenneTra 03X1xx", PortEvents.ViewerReader(raw), length, port.FrameNumber, receiveMsec, parameters));
                port.Disconnect();

                Assert.Equal(812, capture.FrameNumber);
                Assert.Equal((uint)width, parameters.ImageWidth);
                Assert.Equal(distances, capture.FilteredDistancesMM);
                Assert.Equal(amplitudes, capture.FilteredAmplitudes);
                Assert.Equal(xs, capture.FilteredXsMM);
                Assert.Equal(ys, capture.FilteredYsMM);
                Assert.Equal(zs, capture.FilteredZsMM);
            }
        }

        [Fact]
        public void RefusedConnectionIsReported()
        {
            zenneTraO3X1xxCapturePort port = new zenneTraO3X1xxCapturePort();
            PortEvents events = new PortEvents();
            port.Updated += events.OnUpdated;

            port.Connect("127.0.0.1", "127.0.0.1", PortEvents.UnusedPort());

            events.WaitFor(CommandPortEventType.CONNECTION_FAILED);
            Assert.False(port.IsConnected);
        }

        [Fact]
        public void FrameLongerThanTheBufferDisconnects()
        {
            // 5 planes of 240 x 208 float pixels: over the port's buffer of one 963,456-byte frame.
            float[] plane = Enumerable.Range(0, 240 * 208).Select(i => i / 1000f).ToArray();
            zenneTraO3X1xxCapturePort port = new zenneTraO3X1xxCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData());
            port.Updated += events.OnUpdated;

            using (ZenneTraO3XStandIn sensor = new ZenneTraO3XStandIn(0))
            {
                sensor.SendFrame(240, 208, 1, plane, plane, plane, plane, plane);
                port.Connect("127.0.0.1", "127.0.0.1", sensor.Port);

                events.WaitFor(CommandPortEventType.DISCONNECTED);
                port.Disconnect();

                Assert.Equal(0, port.FrameNumber);
            }
        }
    }

    public class SickVisionaryCapturePortTests
    {
        [Fact]
        public void StreamedFrameArrivesAsCapture()
        {
            const int width = 176, height = 144;
            // Distances 500 to 9499 fit a short, so the cast in the assertion below keeps them
            // unchanged.
            ushort[] distances = Enumerable.Range(0, width * height).Select(i => (ushort)(500 + i % 9000)).ToArray();
            short[] amplitudes = PortEvents.Plane(width * height, i => (11 * i) % 20000 - 10000);
            // Confidences reach 64,999, past the range of a short, and come back as unsigned
            // values.
            ushort[] confidences = Enumerable.Range(0, width * height).Select(i => (ushort)(i % 65000)).ToArray();
            SickVisionaryCapturePort port = new SickVisionaryCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData());
            port.Updated += events.OnUpdated;

            using (SickVisionaryStandIn sensor = new SickVisionaryStandIn(0))
            {
                sensor.SendFrame(width, height, 5077, distances, amplitudes, confidences);
                port.Connect("127.0.0.1", "127.0.0.1", sensor.Port);
                events.WaitFor(CommandPortEventType.DATA_EXPORT_COMPLETED);

                byte[] raw = new byte[2000000];
                int length = 0;
                uint receiveMsec = 0;
                Assert.True(port.ReadData(raw, ref length, ref receiveMsec));
                SickCapture capture = new SickCapture();
                Assert.True(capture.ParseFromStream("Sick Visionary-T", PortEvents.ViewerReader(raw), length, port.FrameNumber, receiveMsec, new TOFParameters()));
                port.Disconnect();

                // port.FrameNumber is 1 for the first frame received, not the 5077 passed to
                // SendFrame.
                Assert.Equal(1, port.FrameNumber);
                Assert.Equal(distances.Select(d => (short)d), capture.FilteredDistancesMM);
                Assert.Equal(amplitudes, capture.FilteredAmplitudes);
                Assert.Equal(confidences, capture.RawConfidences);
            }
        }

        [Fact]
        public void RefusedConnectionIsReported()
        {
            SickVisionaryCapturePort port = new SickVisionaryCapturePort();
            PortEvents events = new PortEvents();
            port.Updated += events.OnUpdated;

            port.Connect("127.0.0.1", "127.0.0.1", PortEvents.UnusedPort());

            events.WaitFor(CommandPortEventType.CONNECTION_FAILED);
            Assert.False(port.IsConnected);
        }

        [Fact]
        public void FrameLongerThanTheBufferDisconnects()
        {
            // Three planes of 320 x 270 16-bit pixels: over the port's 500,000-byte buffer.
            ushort[] plane = Enumerable.Range(0, 320 * 270).Select(i => (ushort)(i % 1000)).ToArray();
            SickVisionaryCapturePort port = new SickVisionaryCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData());
            port.Updated += events.OnUpdated;

            using (SickVisionaryStandIn sensor = new SickVisionaryStandIn(0))
            {
                sensor.SendFrame(320, 270, 1, plane, plane.Select(p => (short)p).ToArray(), plane);
                port.Connect("127.0.0.1", "127.0.0.1", sensor.Port);

                events.WaitFor(CommandPortEventType.DISCONNECTED);
                port.Disconnect();

                Assert.Equal(0, port.FrameNumber);
            }
        }
    }

    /// <summary>
    /// The image port listens on UDP 10002 (fixed in MelexisCapturePort) for the 224.0.0.1 group,
    /// joined on the interface given as the host address; the tests join it on 127.0.0.1.
    /// </summary>
    public class MelexisPortTests
    {
        const string MulticastGroup = "224.0.0.1";
        const int MulticastPort = 10002;
        const int Width = 80, Height = 60;

        /// <summary>
        /// Reads the frame the port holds and parses it as the viewer does, filling the parameters
        /// it is given.
        /// </summary>
        static MelexisCapture ReadCapture(MelexisCapturePort port, TOFParameters parameters)
        {
            byte[] raw = new byte[2000000];
            int length = 0;
            Assert.True(port.ReadData(raw, ref length));
            MelexisCapture capture = new MelexisCapture();
            Assert.True(capture.ParseFromStream("Banner Demo", PortEvents.ViewerReader(raw), length, port.FrameNumber, parameters));
            return capture;
        }

        [Fact]
        public void MulticastFrameArrivesAsCapture()
        {
            ushort[] distances = Enumerable.Range(0, Width * Height).Select(i => (ushort)(100 + i)).ToArray();
            short[] amplitudes = PortEvents.Plane(Width * Height, i => 1 + (13 * i) % 2000);
            MelexisCapturePort port = new MelexisCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData());
            port.Updated += events.OnUpdated;

            using (MelexisImageStandIn kit = new MelexisImageStandIn(MulticastGroup, MulticastPort))
            {
                // The port argument is the one the viewer passes; the listening port is the fixed
                // 10002.
                port.Connect("127.0.0.1", "127.0.0.1", MelexisCapture.TofParameters.PortNumber);
                events.WaitFor(CommandPortEventType.CONNECTED);
                // Sent only after CONNECTED, because UDP datagrams sent before the port has joined
                // the group are not queued for it.
                kit.SendFrame(Width, Height, 420, 20000000, distances, amplitudes);
                events.WaitFor(CommandPortEventType.DATA_EXPORT_COMPLETED);

                TOFParameters parameters = new TOFParameters();
                MelexisCapture capture = ReadCapture(port, parameters);
                port.Disconnect();

                Assert.Equal((uint)Width, parameters.ImageWidth);
                // The 420 and 20,000,000 given to SendFrame come back as the integration time and
                // modulation frequency.
                Assert.Equal(420u, parameters.IntegrationTimeUsec);
                Assert.Equal(20000000u, parameters.ModulationFrequencyHz);
                Assert.Equal(distances.Select(d => (short)d), capture.RawDistancesMM);
                Assert.Equal(amplitudes, capture.RawAmplitudes);
            }
        }

        [Fact]
        public void PacketsLongerThanAllowedAreDropped()
        {
            ushort[] dropped = Enumerable.Range(0, Width * Height).Select(i => (ushort)7).ToArray();
            ushort[] distances = Enumerable.Range(0, Width * Height).Select(i => (ushort)(3000 - i % 500)).ToArray();
            short[] amplitudes = PortEvents.Plane(Width * Height, i => 50 + i % 700);
            MelexisCapturePort port = new MelexisCapturePort();
            PortEvents events = new PortEvents(() => port.StartReceiveExportedData());
            port.Updated += events.OnUpdated;

            using (MelexisImageStandIn kit = new MelexisImageStandIn(MulticastGroup, MulticastPort))
            {
                port.Connect("127.0.0.1", "127.0.0.1", MelexisCapture.TofParameters.PortNumber);
                events.WaitFor(CommandPortEventType.CONNECTED);
                kit.PacketDataBytes = 1500;
                kit.SendFrame(Width, Height, 100, 20000000, dropped, amplitudes);
                kit.PacketDataBytes = MelexisImageStandIn.MAXIMUM_PACKET_DATA;
                kit.SendFrame(Width, Height, 100, 20000000, distances, amplitudes);
                events.WaitFor(CommandPortEventType.DATA_EXPORT_COMPLETED);

                MelexisCapture capture = ReadCapture(port, new TOFParameters());
                port.Disconnect();

                // Only the second frame is counted, and its distances are the ones parsed.
                Assert.Equal(1, capture.FrameNumber);
                Assert.Equal(distances.Select(d => (short)d), capture.RawDistancesMM);
            }
        }

        [Fact]
        public void JoinOnAPortAlreadyHeldIsReported()
        {
            MelexisCapturePort port = new MelexisCapturePort();
            PortEvents events = new PortEvents();
            port.Updated += events.OnUpdated;

            // ExclusiveAddressUse holds UDP 10002 on loopback, so the port's bind there fails.
            using (Socket otherListener = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
            {
                otherListener.Bind(new IPEndPoint(IPAddress.Loopback, MulticastPort));
                port.Connect("127.0.0.1", "127.0.0.1", MelexisCapture.TofParameters.PortNumber);

                events.WaitFor(CommandPortEventType.CONNECTION_FAILED);
                Assert.False(port.IsConnected);
            }
        }

        [Fact]
        public void RegisterSetIsConfirmedByReadBack()
        {
            // 0xFB: sensor clock 9600 (x 10 kHz); 0x1E0 already 0x800, so no register map save.
            Dictionary<int, ushort> registers = new Dictionary<int, ushort> { { 0xFB, 9600 }, { 0x1E0, 0x800 } };
            MelexisCommandPort port = new MelexisCommandPort();
            // The viewer's settings (MelexisSensorInitializer).
            port.ModulationFreq = 20;
            port.Integration_Time = 100;
            port.IlluminationPower = 50;
            port.FPS = 5;
            PortEvents events = new PortEvents();
            port.Updated += events.OnUpdated;

            using (MelexisRegisterStandIn kit = new MelexisRegisterStandIn(0, registers))
            {
                port.Connect("127.0.0.1", "127.0.0.1", kit.Port);
                events.WaitFor(CommandPortEventType.CONNECTED);
                port.SetIlluminationPower(73);

                // IlluminationPower reads 73 only once the set has been confirmed, so the test
                // polls rather than checking at once.
                PortEvents.Poll(() => port.IlluminationPower == 73);
                // The connection pushes the integration time to both register banks: 100 us at
                // 96 MHz / 2 / 12 x 5 = 20 clocks per us gives 2000, and bank select 0x100E flips.
                PortEvents.Poll(() => kit[0x1026] == 2000);
                port.Disconnect();

                // The illumination register holds the value set, and the second bank holds the
                // same integration count as the first.
                Assert.Equal(73, kit[0x0159]);
                Assert.Equal(2000, kit[0x10AA]);
                Assert.Equal(1, kit[0x100E]);
            }
        }

        [Fact]
        public void ModulationFrequencyChangeReachesTheSensor()
        {
            Dictionary<int, ushort> registers = new Dictionary<int, ushort> { { 0xFB, 9600 }, { 0x1E0, 0x800 } };
            MelexisCommandPort port = new MelexisCommandPort();
            port.ModulationFreq = 20;
            port.Integration_Time = 100;
            port.FPS = 5;
            PortEvents events = new PortEvents();
            port.Updated += events.OnUpdated;

            using (MelexisRegisterStandIn kit = new MelexisRegisterStandIn(0, registers))
            {
                port.Connect("127.0.0.1", "127.0.0.1", kit.Port);
                events.WaitFor(CommandPortEventType.CONNECTED);
                // Waits for the integration time pushed on connect to land first, so it can't
                // overwrite the 2400 that SetFMod writes.
                PortEvents.Poll(() => kit[0x1026] == 2000);
                // A confirmed set returns true and updates ModulationFreq.
                Assert.True(port.SetFMod(24));
                Assert.Equal(24, port.ModulationFreq);

                // A sensor that drops the link makes the write fail, and the call says so.
                kit.ResetClients();
                Assert.False(port.SetFMod(20));
                // A failed set leaves ModulationFreq at its last confirmed value.
                Assert.Equal(24, port.ModulationFreq);
                port.Disconnect();

                // 24 / (96 MHz / 2 / 12) - 3 gives divider 3 in bits 6 to 8 (ifactor 9 keeps 0x200),
                // and 100 us at 4 x 6 = 24 clocks per us gives 2400.
                Assert.Equal(0x02C0, kit[0x1016]);
                Assert.Equal(0x02C0, kit[0x109A]);
                Assert.Equal(2400, kit[0x1026]);
            }
        }

        [Fact]
        public void RefusedCommandConnectionIsReported()
        {
            MelexisCommandPort port = new MelexisCommandPort();
            PortEvents events = new PortEvents();
            port.Updated += events.OnUpdated;

            port.Connect("127.0.0.1", "127.0.0.1", PortEvents.UnusedPort());

            events.WaitFor(CommandPortEventType.CONNECTION_FAILED);
            Assert.False(port.IsConnected);
        }
    }

    /// <summary>
    /// Mono's SerialPort can't open a pseudo-terminal (it fails on the modem-line and custom-baud
    /// ioctls), so the 12 Mbaud dialog can't run here; the port's own failure path can.
    /// </summary>
    public class TOFGuardCapturePortTests
    {
        [Fact]
        public void ViewerConnectOpensTheNamedSerialPort()
        {
            // Called through ICapturePort, the interface the viewer uses to connect.
            ICapturePort port = new TOFGuardCapturePort();
            PortEvents events = new PortEvents();
            ((TOFGuardCapturePort)port).Updated += events.OnUpdated;

            // The first argument is a serial device path; the random "N"-format Guid (32 hex
            // digits) makes sure no such device exists.
            port.Connect(Path.Combine(Path.GetTempPath(), "no-such-tty-" + Guid.NewGuid().ToString("N")), "0.0.0.0", TOFGuardCapture.TofParameters.PortNumber);

            events.WaitFor(CommandPortEventType.CONNECTION_FAILED);
            Assert.False(port.IsConnected);
        }
    }

    public class EPCCommandPortTests
    {
        const int Rows = 160, Columns = 60;

        [Fact]
        public void GrayscaleRequestReturnsThePlane()
        {
            // The ushort cast wraps values past 65535: at i = 9599, 40000 + 28,797 = 68,797
            // becomes 3261.
            ushort[] pixels = Enumerable.Range(0, Rows * Columns).Select(i => (ushort)(40000 + 3 * i)).ToArray();
            CommandPort port = new CommandPort();
            // The CONNECTED callback sends the grayscale request for the given rows and columns.
            PortEvents events = new PortEvents(() => port.GetGrayscaleData(Rows, Columns));
            port.Updated += events.OnUpdated;

            using (EpcCameraStandIn camera = new EpcCameraStandIn(0))
            {
                camera.SetGrayscale(pixels);
                port.Connect("127.0.0.1", camera.Port);
                CommandPortEventArgs e = events.WaitFor(CommandPortEventType.GRAYSCALE_IMAGE_RECEIVED);

                MIDEVIOGrayscaleCapture capture = new MIDEVIOGrayscaleCapture(Rows, Columns);
                // The frame comes with the event in RXBuffer and RXBufferLength, not through
                // ReadData.
                capture.ParseCapturedData(e.RXBuffer, e.RXBufferLength);
                port.Disconnect();

                Assert.Equal(pixels, capture.GrayscalePixels);
            }
        }

        [Fact]
        public void DCSRequestReturnsTheFourPlanes()
        {
            // DCS0 = +a and DCS180 = -a around the 0x800 zero, DCS90 = DCS270 = 0: amplitude a.
            int[] a = Enumerable.Range(0, Rows * Columns).Select(i => i % 2000).ToArray();
            ushort[] zero = a.Select(v => (ushort)0x800).ToArray();
            CommandPort port = new CommandPort();
            PortEvents events = new PortEvents(() => port.GetDCSData(Rows, Columns));
            port.Updated += events.OnUpdated;

            using (EpcCameraStandIn camera = new EpcCameraStandIn(0))
            {
                // DCS0 and DCS180 carry +a and −a on top of 0x800; DCS90 and DCS270 sit at 0x800.
                camera.SetDCSFrames(a.Select(v => (ushort)(0x800 + v)).ToArray(), zero, a.Select(v => (ushort)(0x800 - v)).ToArray(), zero);
                port.Connect("127.0.0.1", camera.Port);
                CommandPortEventArgs e = events.WaitFor(CommandPortEventType.DCS_FRAMES_RECEIVED);

                EPCTOFCapture capture = new EPCTOFCapture(Rows, Columns);
                capture.ParseCapturedData(e.RXBuffer, e.RXBufferLength);
                port.Disconnect();

                // Parsing removes the 0x800 offset: for a = 5, 0x805 gives 5 and 0x7FB gives −5.
                Assert.Equal(a.Select(v => (short)v), capture.DCSFrames[0]);
                Assert.Equal(a.Select(v => (short)-v), capture.DCSFrames[2]);
                Assert.Equal(a.Select(v => (ushort)v), capture.Amplitudes);
            }
        }

        [Fact]
        public void ClosedConnectionIsReported()
        {
            CommandPort port = new CommandPort();
            PortEvents events = new PortEvents(() => port.GetGrayscaleData(Rows, Columns));
            port.Updated += events.OnUpdated;

            using (EpcCameraStandIn camera = new EpcCameraStandIn(0))
            {
                port.Connect("127.0.0.1", camera.Port);
                events.WaitFor(CommandPortEventType.CONNECTED);
            }

            events.WaitFor(CommandPortEventType.DISCONNECTED);
            Assert.False(port.IsConnected);
        }

        [Fact]
        public void RefusedConnectionIsReported()
        {
            CommandPort port = new CommandPort();
            PortEvents events = new PortEvents();
            port.Updated += events.OnUpdated;

            // This port's Connect takes only a host and a port.
            port.Connect("127.0.0.1", PortEvents.UnusedPort());

            events.WaitFor(CommandPortEventType.CONNECTION_FAILED);
            Assert.False(port.IsConnected);
        }
    }
}

// Stands in for a networked time-of-flight 3D sensor, which cannot be had here: its text command
// channel (TCP, the sensor's is 32000), its capture channel (TCP, 32200) and its UDP discovery
// reply (30303), on an address and ports that whoever starts it chooses (0 = any free port).
// It keeps a table of parameter values seeded by the starter, sends only the image planes and
// industrial protocol data that the caller hands it, and has no password of its own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace SensorStandIn
{
    public class StandInSensor
    {
        /// <summary>
        /// Values of the sensor: identity, settings and factory settings.
        /// </summary>
        public readonly ParameterTable Parameters = new ParameterTable();

        /// <summary>
        /// The factory password given by the starter; null means factory settings never unlock.
        /// </summary>
        public readonly string FactoryPassword;

        /// <summary>
        /// Milliseconds the sensor takes before it answers a command.
        /// </summary>
        public int ReplyDelayMsec { get; set; }

        public IPAddress Address { get; private set; } = IPAddress.Loopback;
        public int CommandPort { get { return _CommandChannel.Port; } }
        public int CapturePort { get { return _CaptureChannel.Port; } }
        public int DiscoveryPort { get { return _DiscoveryResponder.Port; } }

        /// <summary>
        /// The last upload whose bytes matched the announced CRC, or null.
        /// </summary>
        public Upload LastUpload { get; private set; }

        public int BootCount { get; private set; }

        public class Upload
        {
            public string Location;
            public byte[] Bytes;
            public uint AnnouncedCRC;
        }

        private readonly CommandChannel _CommandChannel;
        private readonly CaptureChannel _CaptureChannel;
        private readonly DiscoveryResponder _DiscoveryResponder;
        private readonly Stopwatch _UpTime = new Stopwatch();
        private readonly object _FrameLock = new object();
        private ushort _Width;
        private ushort _Height;
        private List<FrameBuilder.Plane> _Planes = new List<FrameBuilder.Plane>();
        private uint _FrameNumber;
        private IList<IndustrialRegister> _InboundRegisters = new IndustrialRegister[0];
        private IList<IndustrialRegister> _OutboundRegisters = new IndustrialRegister[0];
        private byte[] _LastInbound = new byte[0];
        private byte[] _LastOutbound = new byte[0];
        private uint _IndustrialEvents;
        private uint _InboundChanges;
        private uint _OutboundChanges;

        public StandInSensor(int protocolVersion, string factoryPassword = null)
        {
            Parameters.Seed("Protocol", protocolVersion.ToString());
            FactoryPassword = factoryPassword;
            _CommandChannel = new CommandChannel(this);
            _CaptureChannel = new CaptureChannel(this);
            _DiscoveryResponder = new DiscoveryResponder(this);
        }

        /// <summary>
        /// Listens on address (127.0.0.1 when null); a port of 0 takes any free port, and a
        /// discovery port below 0 leaves discovery off.
        /// </summary>
        public void Start(int commandPort, int capturePort, int discoveryPort, IPAddress address = null)
        {
            Address = address ?? IPAddress.Loopback;
            _UpTime.Restart();
            _CommandChannel.Start(Address, commandPort);
            _CaptureChannel.Start(Address, capturePort);
            if (discoveryPort >= 0)
            {
                _DiscoveryResponder.Start(Address, discoveryPort);
            }
        }

        public void Stop()
        {
            _CommandChannel.Stop();
            _CaptureChannel.Stop();
            _DiscoveryResponder.Stop();
        }

        public uint UpTimeMsec { get { return (uint)_UpTime.ElapsedMilliseconds; } }

        public uint FrameNumber { get { lock (_FrameLock) { return _FrameNumber; } } }

        /// <summary>
        /// Capture clients that have sent an image export command.
        /// </summary>
        public int ExportCommandsReceived { get { return _CaptureChannel.ExportCommandsReceived; } }

        /// <summary>
        /// The planes that the next frames carry, width x height samples each.
        /// </summary>
        public void SetPlanes(ushort width, ushort height, IEnumerable<FrameBuilder.Plane> planes)
        {
            lock (_FrameLock)
            {
                _Width = width;
                _Height = height;
                _Planes = new List<FrameBuilder.Plane>(planes);
            }
        }

        /// <summary>
        /// Takes a frame of the current planes and sends it to every exporting capture client;
        /// returns the number of clients it went to.
        /// </summary>
        public int PublishFrame(bool damagePayload = false)
        {
            lock (_FrameLock)
            {
                _FrameNumber++;
                return _CaptureChannel.SendFrame(_FrameNumber, _Width, _Height, _Planes, damagePayload);
            }
        }

        public void SetIndustrialRegisters(IList<IndustrialRegister> inbound, IList<IndustrialRegister> outbound)
        {
            lock (_FrameLock)
            {
                _InboundRegisters = inbound;
                _OutboundRegisters = outbound;
            }
        }

        public byte[] IndustrialMap()
        {
            lock (_FrameLock)
            {
                return FrameBuilder.IndustrialMap(Parameters.GetInteger("IndustrialProtocolMode"), _InboundRegisters, _OutboundRegisters);
            }
        }

        /// <summary>
        /// An industrial protocol client (at clientAddress) exchanged these buffers with the
        /// sensor; the event goes to every capture client that asked for industrial data.
        /// </summary>
        public int PublishIndustrialEvent(IPAddress clientAddress, byte[] inbound, byte[] outbound)
        {
            lock (_FrameLock)
            {
                _InboundChanges += Changed(_LastInbound, inbound) ? 1u : 0u;
                _OutboundChanges += Changed(_LastOutbound, outbound) ? 1u : 0u;
                _LastInbound = inbound;
                _LastOutbound = outbound;
                byte[] payload = FrameBuilder.IndustrialEvent(Parameters.GetInteger("IndustrialProtocolMode"), clientAddress.GetAddressBytes(),
                    UpTimeMsec, _IndustrialEvents++, _InboundChanges, _OutboundChanges, inbound, outbound);
                return _CaptureChannel.SendIndustrial(FrameBuilder.PAYLOAD_INDUSTRIAL_DATA, _IndustrialEvents, payload);
            }
        }

        private static bool Changed(byte[] before, byte[] after)
        {
            if (before.Length != after.Length)
            {
                return true;
            }
            for (int i = 0; i < after.Length; i++)
            {
                if (before[i] != after[i])
                {
                    return true;
                }
            }
            return false;
        }

        internal void Reboot()
        {
            BootCount++;
            _UpTime.Restart();
        }

        internal void RecordUpload(string location, byte[] bytes, uint announcedCrc)
        {
            LastUpload = new Upload { Location = location, Bytes = bytes, AnnouncedCRC = announcedCrc };
        }
    }
}

// Stands in for the time-of-flight sensor's UDP discovery service (the sensor's port is 30303)
// that the library's BannerDiscoveryService asks. Packets are a reversed 4-char tag, reversed
// "DISC", a big-endian 32-bit ID and NUL-terminated "key=value," text. A request ("TofQ") gets a
// reply ("TofR") describing this sensor from its parameter table; a settings change ("TofS")
// addressed to this sensor's MAC changes its name and network settings.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SensorStandIn
{
    public class DiscoveryResponder
    {
        private readonly StandInSensor _Sensor;
        private UdpClient _Udp;

        public int Port { get; private set; }

        public DiscoveryResponder(StandInSensor sensor)
        {
            _Sensor = sensor;
        }

        public void Start(IPAddress address, int port)
        {
            _Udp = new UdpClient(new IPEndPoint(address, port));
            Port = ((IPEndPoint)_Udp.Client.LocalEndPoint).Port;
            new Thread(Serve) { IsBackground = true, Name = "StandIn discovery" }.Start();
        }

        public void Stop()
        {
            _Udp?.Close();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] packet = _Udp.Receive(ref sender);
                    if (packet.Length <= 12 || Tag(packet, 4) != "DISC")
                    {
                        continue;
                    }
                    int end = Array.IndexOf(packet, (byte)0, 12);
                    string data = Encoding.ASCII.GetString(packet, 12, (end < 0 ? packet.Length : end) - 12);
                    switch (Tag(packet, 0))
                    {
                        case "TofQ":
                            byte[] reply = Packet("TofR", packet, Describe());
                            _Udp.Send(reply, reply.Length, sender);
                            break;
                        case "TofS":
                            ChangeSettings(data);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // socket closed
            }
        }

        private string Describe()
        {
            ParameterTable p = _Sensor.Parameters;
            return "MAC=" + p.Get("MAC") + ",SERIAL=" + p.Get("Serial") + ",DiscoverVer=1" +
                   ",IP=" + p.Get("ipaddr") + ",NetMask=" + p.Get("Mask") + ",Gateway=" + p.Get("Gateway") +
                   ",Name=" + p.Get("SensorName") + ",DevicePN=" + p.Get("DevicePN") + ",ModelID=" + p.Get("Model") +
                   ",Version=" + p.Get("FWVersionExt") + ",BuildSHA=" + p.Get("BuildSHA") +
                   ",Protocol=" + p.Get("Protocol") + ",PlatformID=" + p.Get("PlatformID") + ",PlatformRevision=" + p.Get("PlatformRev") +
                   ",UpTimeMsec=" + _Sensor.UpTimeMsec + ",FrameNumber=" + _Sensor.FrameNumber;
        }

        private void ChangeSettings(string data)
        {
            if (!string.Equals(Field(data, "MAC"), _Sensor.Parameters.Get("MAC"), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            string[][] changes = { new[] { "Name", "SensorName" }, new[] { "IP", "ipaddr" }, new[] { "NetMask", "Mask" }, new[] { "Gateway", "Gateway" },
                                   new[] { "DHCPMode", "DHCPMode" }, new[] { "IndustrialProtocolMode", "IndustrialProtocolMode" } };
            foreach (string[] change in changes)
            {
                string value = Field(data, change[0]);
                if (value != null)
                {
                    _Sensor.Parameters.Set(change[1], value, false);
                }
            }
        }

        private static string Field(string data, string key)
        {
            foreach (string pair in data.Split(','))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0 && pair.Substring(0, equals).Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Substring(equals + 1);
                }
            }
            return null;
        }

        private static string Tag(byte[] packet, int offset)
        {
            return new string(Encoding.ASCII.GetString(packet, offset, 4).Reverse().ToArray());
        }

        /// <summary>
        /// A packet with the given tag that answers request: same ID, this data.
        /// </summary>
        private static byte[] Packet(string tag, byte[] request, string data)
        {
            byte[] text = Encoding.ASCII.GetBytes(data);
            byte[] packet = new byte[12 + text.Length + 1];
            Encoding.ASCII.GetBytes(new string(tag.Reverse().ToArray())).CopyTo(packet, 0);
            Array.Copy(request, 4, packet, 4, 8);
            text.CopyTo(packet, 12);
            return packet;
        }
    }
}

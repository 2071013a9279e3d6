// Stands in for the Benewake CE30-C depth sensor (TCP, port 50660 on the device): it answers the
// padded "enableFeatures <mask>" command with the mask as 4 bytes, and after the padded
// "getDistanceAndAmplitudeSorted" command streams the frames the caller gives it: three planes
// of 16-bit little-endian values (distance in cm, raw amplitude, filtered amplitude) followed by
// a 3-byte trailer holding the frame's sequence number.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace DeviceStandIns
{
    public class BenewakeStandIn : TcpDeviceStandIn
    {
        /// <summary>
        /// Every command is sent as a fixed 50-character, space-padded string.
        /// </summary>
        const int COMMAND_LENGTH = 50;

        int _SequenceNumber;

        public BenewakeStandIn(int port)
            : base(port)
        {
        }

        /// <summary>
        /// Feature mask of the last enableFeatures command received.
        /// </summary>
        public uint EnabledFeatures { get; private set; }

        /// <summary>
        /// Queues one frame made of the three given planes, in the order the sensor sends them.
        /// </summary>
        public void SendFrame(short[] distancesCM, short[] amplitudes, short[] filteredAmplitudes)
        {
            MemoryStream frame = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(frame);
            foreach (short[] plane in new[] { distancesCM, amplitudes, filteredAmplitudes })
            {
                foreach (short value in plane)
                {
                    writer.Write(value);
                }
            }
            _SequenceNumber++;
            writer.Write((byte)_SequenceNumber);
            writer.Write((byte)(_SequenceNumber >> 8));
            writer.Write((byte)(_SequenceNumber >> 16));
            QueueFrame(frame.ToArray());
        }

        protected override void Serve(NetworkStream stream)
        {
            while (true)
            {
                byte[] command = ReadExactly(stream, COMMAND_LENGTH);
                if (command == null)
                {
                    return;
                }

                string[] words = Encoding.ASCII.GetString(command).Trim().Split(' ');
                if (words[0] == "enableFeatures" && words.Length == 2)
                {
                    EnabledFeatures = Convert.ToUInt32(words[1]);
                    stream.Write(BitConverter.GetBytes(EnabledFeatures), 0, 4);
                }
                else if (words[0] == "getDistanceAndAmplitudeSorted")
                {
                    StreamFrames(stream);
                    return;
                }
                else
                {
                    // Unknown command: the sensor drops the connection.
                    return;
                }
            }
        }
    }
}

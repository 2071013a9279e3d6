// Stands in for the Sick Visionary-T 3D camera (TCP data stream, port 2114 on the device): once a
// client connects it streams the frames the caller gives it. A frame is a big-endian magic
// 0x02020202 and length, then (big-endian) version 1, a byte, a package format, the item count
// and per item a byte offset and time stamp; then the XML description, then the binary part
// (little-endian): frame number, time stamp, version, the distance, amplitude and confidence
// planes, a checksum word and the frame number again. One XOR checksum byte closes the frame.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace DeviceStandIns
{
    public class SickVisionaryStandIn : TcpDeviceStandIn
    {
        public SickVisionaryStandIn(int port)
            : base(port)
        {
        }

        protected override void Serve(NetworkStream stream)
        {
            StreamFrames(stream);
        }

        /// <summary>
        /// Queues one frame built from the given planes, width x height pixels each.
        /// </summary>
        public void SendFrame(int width, int height, int frameNumber, ushort[] distancesMM, short[] amplitudes, ushort[] confidences)
        {
            byte[] xml = Encoding.ASCII.GetBytes(
                "<SickRecord><DataSets><DataSetDepthMap><Width>" + width + "</Width><Height>" + height +
                "</Height></DataSetDepthMap></DataSets></SickRecord>");

            MemoryStream binary = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(binary);
            binaryWriter.Write(frameNumber);
            binaryWriter.Write((ulong)DateTime.UtcNow.Ticks);
            binaryWriter.Write((ushort)1);                              // version: no extra time block
            uint checksum = 0;
            foreach (ushort value in distancesMM)
            {
                binaryWriter.Write(value);
                checksum += value;
            }
            foreach (short value in amplitudes)
            {
                binaryWriter.Write(value);
                checksum += (ushort)value;
            }
            foreach (ushort value in confidences)
            {
                binaryWriter.Write(value);
                checksum += value;
            }
            binaryWriter.Write(checksum);
            binaryWriter.Write(frameNumber);
            byte[] data = binary.ToArray();

            // Item offsets count from the start of the XML part: XML, binary data, end.
            uint[] offsets = { 0, (uint)xml.Length, (uint)(xml.Length + data.Length) };

            MemoryStream payload = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(payload);
            WriteUInt16BigEndian(writer, 1);                            // version
            writer.Write((byte)0);
            WriteUInt16BigEndian(writer, 0);                            // package format
            WriteUInt16BigEndian(writer, offsets.Length);
            foreach (uint offset in offsets)
            {
                WriteUInt32BigEndian(writer, offset);
                WriteUInt32BigEndian(writer, (uint)Environment.TickCount); // time stamp
            }
            writer.Write(xml);
            writer.Write(data);
            byte[] payloadBytes = payload.ToArray();

            byte xor = 0;
            foreach (byte b in payloadBytes)
            {
                xor ^= b;
            }

            MemoryStream frame = new MemoryStream();
            BinaryWriter frameWriter = new BinaryWriter(frame);
            WriteUInt32BigEndian(frameWriter, 0x02020202);
            WriteUInt32BigEndian(frameWriter, (uint)payloadBytes.Length);
            frameWriter.Write(payloadBytes);
            frameWriter.Write(xor);
            QueueFrame(frame.ToArray());
        }
    }
}

// Stands in for the zenneTra O3D and O3X 3D cameras (TCP result output, port 50010 on the device):
// once a client connects they stream the frames the caller gives them, each a 16-byte ASCII prefix
// ("<ticket:4>L<length:9>\r\n") and a payload holding the ticket again, the image chunks and a
// CR LF. An O3D chunk has a 36-byte header and 16-bit pixels; an O3X chunk has a 48-byte header
// and 32-bit float pixels (metres for distance and X/Y/Z), and the O3X payload wraps the chunks in
// "star" ... "stop".
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace DeviceStandIns
{
    public abstract class ZenneTraStandIn : TcpDeviceStandIn
    {
        // Chunk types
        protected const uint DISTANCE = 100;
        protected const uint X = 200;
        protected const uint Y = 201;
        protected const uint Z = 202;

        int _Ticket;

        protected ZenneTraStandIn(int port)
            : base(port)
        {
        }

        protected override void Serve(NetworkStream stream)
        {
            StreamFrames(stream);
        }

        protected static void WriteChunkHeader(BinaryWriter writer, uint type, int headerSize, int width, int height, int bytesPerPixel, uint frameCount)
        {
            writer.Write(type);
            writer.Write((uint)(headerSize + width * height * bytesPerPixel)); // chunk size
            writer.Write((uint)headerSize);
            writer.Write((uint)1);                                          // header version
            writer.Write((uint)width);
            writer.Write((uint)height);
            writer.Write((uint)bytesPerPixel);                              // pixel format
            writer.Write((uint)Environment.TickCount);                      // time stamp
            writer.Write(frameCount);
        }

        /// <summary>
        /// Wraps the chunks in the ticketed, length-prefixed result frame and queues it.
        /// </summary>
        protected void QueueResult(byte[] beforeChunks, byte[] chunks, byte[] afterChunks)
        {
            _Ticket = (_Ticket + 1) % 10000;
            string ticket = _Ticket.ToString("D4");
            int payloadLength = 4 + beforeChunks.Length + chunks.Length + afterChunks.Length + 2;

            MemoryStream frame = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(frame);
            writer.Write(Encoding.ASCII.GetBytes(ticket + "L" + payloadLength.ToString("D9") + "\r\n"));
            writer.Write(Encoding.ASCII.GetBytes(ticket));
            writer.Write(beforeChunks);
            writer.Write(chunks);
            writer.Write(afterChunks);
            writer.Write(Encoding.ASCII.GetBytes("\r\n"));
            QueueFrame(frame.ToArray());
        }
    }

    /// <summary>
    /// O3D: chunks of 36-byte headers and 16-bit little-endian pixels.
    /// </summary>
    public class ZenneTraO3DStandIn : ZenneTraStandIn
    {
        const uint AMPLITUDE = 103;
        const int CHUNK_HEADER_SIZE = 36;

        public ZenneTraO3DStandIn(int port)
            : base(port)
        {
        }

        /// <summary>
        /// Queues one frame with a chunk per plane: distance, amplitude, X, Y and Z, in the
        /// sensor's order.
        /// </summary>
        public void SendFrame(int width, int height, uint frameCount, short[] distancesMM, short[] amplitudes, short[] xsMM, short[] ysMM, short[] zsMM)
        {
            MemoryStream chunks = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(chunks);
            uint[] types = { DISTANCE, AMPLITUDE, X, Y, Z };
            short[][] planes = { distancesMM, amplitudes, xsMM, ysMM, zsMM };
            for (int i = 0; i < types.Length; i++)
            {
                WriteChunkHeader(writer, types[i], CHUNK_HEADER_SIZE, width, height, 2, frameCount);
                foreach (short value in planes[i])
                {
                    writer.Write(value);
                }
            }
            QueueResult(new byte[0], chunks.ToArray(), new byte[0]);
        }
    }

    /// <summary>
    /// O3X: chunks of 48-byte headers (status and a seconds/nanoseconds time stamp added) and
    /// 32-bit float pixels.
    /// </summary>
    public class ZenneTraO3XStandIn : ZenneTraStandIn
    {
        const uint AMPLITUDE = 101;
        const int CHUNK_HEADER_SIZE = 48;

        public ZenneTraO3XStandIn(int port)
            : base(port)
        {
        }

        /// <summary>
        /// Queues one frame with a chunk per plane: distance and X/Y/Z in metres, amplitude as is.
        /// </summary>
        public void SendFrame(int width, int height, uint frameCount, float[] distancesM, float[] amplitudes, float[] xsM, float[] ysM, float[] zsM)
        {
            MemoryStream chunks = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(chunks);
            uint[] types = { DISTANCE, AMPLITUDE, X, Y, Z };
            float[][] planes = { distancesM, amplitudes, xsM, ysM, zsM };
            for (int i = 0; i < types.Length; i++)
            {
                WriteChunkHeader(writer, types[i], CHUNK_HEADER_SIZE, width, height, 4, frameCount);
                long nanoseconds = DateTime.UtcNow.Ticks * 100;
                writer.Write((uint)0);                                       // status
                writer.Write((uint)(nanoseconds / 1000000000));              // seconds
                writer.Write((uint)(nanoseconds % 1000000000));              // nanoseconds
                foreach (float value in planes[i])
                {
                    writer.Write(value);
                }
            }
            QueueResult(Encoding.ASCII.GetBytes("star"), chunks.ToArray(), Encoding.ASCII.GetBytes("stop"));
        }
    }
}

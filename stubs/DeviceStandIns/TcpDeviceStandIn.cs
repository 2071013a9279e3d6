// Stands in for the network side shared by the TCP sensors of this folder (Benewake CE30-C,
// zenneTra O3D/O3X, Sick Visionary-T, Melexis EVK command port, EPC/MIDEVIO camera): it listens
// on 127.0.0.1 at the port the caller chooses (0 = any free port, read back from Port), hands
// each client to the device's own dialog, and sends the frames queued for it, or drops its
// clients with a reset.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIns
{
    public abstract class TcpDeviceStandIn : IDisposable
    {
        readonly TcpListener _Listener;
        readonly List<TcpClient> _Clients = new List<TcpClient>();
        readonly BlockingCollection<byte[]> _Frames = new BlockingCollection<byte[]>();
        readonly CancellationTokenSource _Stop = new CancellationTokenSource();

        protected TcpDeviceStandIn(int port)
        {
            _Listener = new TcpListener(IPAddress.Loopback, port);
            _Listener.Start();
            Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Port on 127.0.0.1 at which the device listens.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// The device's dialog with one connected client; it ends when the client goes.
        /// </summary>
        protected abstract void Serve(NetworkStream stream);

        /// <summary>
        /// Queues a frame; StreamFrames sends it to the connected client.
        /// </summary>
        protected void QueueFrame(byte[] frame)
        {
            _Frames.Add(frame);
        }

        /// <summary>
        /// Sends queued frames, in order, until the stand-in is disposed or the client goes.
        /// </summary>
        protected void StreamFrames(NetworkStream stream)
        {
            foreach (byte[] frame in _Frames.GetConsumingEnumerable(_Stop.Token))
            {
                stream.Write(frame, 0, frame.Length);
            }
        }

        void AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                lock (_Clients)
                {
                    _Clients.Add(client);
                }

                new Thread(() =>
                {
                    try
                    {
                        Serve(client.GetStream());
                    }
                    catch (Exception)
                    {
                        // The client or the test closed the connection.
                    }
                    client.Close();
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Drops the clients with a TCP reset, as a device that restarts mid-stream.
        /// </summary>
        public void ResetClients()
        {
            lock (_Clients)
            {
                foreach (TcpClient client in _Clients)
                {
                    client.Client.LingerState = new LingerOption(true, 0);
                    client.Client.Close();
                }
            }
        }

        public void Dispose()
        {
            _Stop.Cancel();
            _Listener.Stop();
            lock (_Clients)
            {
                foreach (TcpClient client in _Clients)
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Reads exactly count bytes; null when the client closes first.
        /// </summary>
        protected static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int received = 0;
            while (received < count)
            {
                int n = stream.Read(buffer, received, count - received);
                if (n <= 0)
                {
                    return null;
                }
                received += n;
            }
            return buffer;
        }

        /// <summary>
        /// Reads one ASCII line ended by a line feed; null when the client closes first.
        /// </summary>
        protected static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                if (b == '\n')
                {
                    return line.ToString();
                }
                line.Append((char)b);
            }
        }

        internal static void WriteUInt16BigEndian(BinaryWriter writer, int value)
        {
            writer.Write((byte)(value >> 8));
            writer.Write((byte)value);
        }

        internal static void WriteUInt32BigEndian(BinaryWriter writer, uint value)
        {
            writer.Write((byte)(value >> 24));
            writer.Write((byte)(value >> 16));
            writer.Write((byte)(value >> 8));
            writer.Write((byte)value);
        }
    }
}

/*
 * Receives frames that the sensor streams as UDP multicast datagrams and reassembles each one into
 * a single buffer. Connect binds a socket and joins the multicast group; StartReceiveExportedData
 * starts the first asynchronous receive. OnSocketReceiveExportedData handles each datagram and
 * starts the next receive. Counter 0 opens a frame with its 64-byte image header, later datagrams
 * need consecutive counters until the announced size is reached, and any other sequence abandons
 * the frame. A finished frame goes to _RXDataBuffer under _DataLock, and DATA_EXPORT_COMPLETED is
 * raised; ReadData copies it out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace TOF3DLibrary
{
    public class MelexisCapturePort : ICapturePort
    {
        /// <summary>
        /// Our UDP Socket Client.
        /// </summary>
        private Socket _UDPSocket;
        private IPEndPoint _ListenerBindEndPoint = new IPEndPoint(IPAddress.Any, MULTICAST_PORT_NUMBER); // multicast listening port
        EndPoint _RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

        #region Event handling
        public event EventHandler<CommandPortEventArgs> Updated;

        private void FireEvent_StateUpdated(CommandPortEventType eventType)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a null invocation.
            EventHandler<CommandPortEventArgs> handler = Updated;

            switch (eventType)
            {
                case CommandPortEventType.CONNECTED:
                case CommandPortEventType.CONNECTION_FAILED:
                case CommandPortEventType.DISCONNECTED:
                    if (handler != null)
                        handler(this, new CommandPortEventArgs(eventType));
                    break;

                // Hands subscribers the finished frame buffer and its length; event types not
                // listed in this switch raise nothing.
                case CommandPortEventType.DATA_EXPORT_COMPLETED:
                    if (null != handler)
                        handler(this, new CommandPortEventArgs(eventType, _RXDataBuffer, _RXDataLength, 1000));
                    break;
            }
        }
        #endregion
        /// <summary>
        /// Receive buffer
        /// </summary>
        byte[] _RXBuffer = new byte[MAX_RX_BUFFER_LENGTH];

        /// <summary>
        /// accumulated data comes in here
        /// </summary>
        byte[] _RXWorkingBuffer = new byte[MAX_RX_BUFFER_LENGTH]; // 2,000,000
        /// <summary>
        /// Bytes gathered so far for the frame in progress, counting its 64-byte image header.
        /// </summary>
        int _RXWorkingBufferSize = 0;

        /// <summary>
        /// Last complete frame, written by the receive callback and read by ReadData; copies into
        /// it happen under _DataLock.
        /// </summary>
        byte[] _RXDataBuffer = new byte[MAX_RX_BUFFER_LENGTH]; // 2,000,000
        int _RXDataLength = 0;

        readonly MemoryStream _RXBufferStream = null;
        readonly BinaryReader _RXBufferReader = null;

        readonly MemoryStream _RXDataStream = null;
        readonly BinaryReader _RXDataReader = null;

        /// <summary>
        /// Packet counter that the next datagram of the current frame must carry.
        /// </summary>
        int _ExpectedPacketIndex = 0;
        /// <summary>
        /// Payload bytes still missing from the current frame; a continuation datagram is accepted
        /// only while this is above zero.
        /// </summary>
        int _RemainingDataSize = 0;

        readonly MelexisPacketHeader _MelexisPacketHeader = new MelexisPacketHeader();
        readonly MelexisImageHeader _MelexisImageHeader = new MelexisImageHeader();

        public CapturePortInfo _PortInfo = new CapturePortInfo();

        /// <summary>
        /// Restarted by the first datagram that arrives while it is stopped, and stopped when a
        /// frame completes or is abandoned, so it times the arrival of one frame.
        /// </summary>
        Stopwatch _ReceiveStopWatch = new Stopwatch();
        double _PreviousReceiveTimeMsec = 0;
        int _PreviousBytesReceived = 0;

        bool _IsConnected = false;

        int _FrameNumber = 0;

        /// <summary>
        /// Shared between the receive callback thread and the readers of the frame data and
        /// FrameNumber.
        /// </summary>
        readonly object _DataLock = new object();

        public
        MelexisCapturePort()
        {
            // Readers over fixed arrays: _RXBufferReader parses each datagram after a rewind, and
            // _RXDataReader spans the last complete frame.
            _RXBufferStream = new MemoryStream(_RXBuffer, 0, MAX_RX_BUFFER_LENGTH);
            _RXBufferReader = new BinaryReader(_RXBufferStream);

            _RXDataStream = new MemoryStream(_RXDataBuffer, 0, MAX_RX_BUFFER_LENGTH);
            _RXDataReader = new BinaryReader(_RXDataStream);
        }

        public void
        Connect(string sensorIPAddress, string hostIPAddress, int capturePortNumber)
        {
            try
            {
                _PortInfo.Reset();

                _UDPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _UDPSocket.ReceiveBufferSize = MAX_RX_BUFFER_LENGTH;
                // Bound to the multicast port on all interfaces; AddMembership then joins the
                // group through the interface at hostIPAddress, and an address that fails to parse
                // lands in the catch as CONNECTION_FAILED.
                _UDPSocket.Bind(_ListenerBindEndPoint);

                _UDPSocket.SetSocketOption(SocketOptionLevel.IP,
                                  SocketOptionName.AddMembership,
                                  new MulticastOption(IPAddress.Parse(MULTICAST_GROUP_IP_ADDRESS), IPAddress.Parse(hostIPAddress)));


                // Reassembly state starts from scratch on every connect.
                _FrameNumber = 0;
                _ExpectedPacketIndex = 0;
                _RemainingDataSize = 0;
                _IsConnected = true;


                FireEvent_StateUpdated(CommandPortEventType.CONNECTED);
            }
            catch (Exception)
            {
                _IsConnected = false;
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }
        }

        public void StartReceiveExportedData()
        {
            if (false == _IsConnected)
                return;

            try
            {
                // Each receive writes at most MAX_PACKET_RECEIVE_SIZE bytes to the start of
                // _RXBuffer, so the callback must finish with one datagram before re-arming
                // overwrites it.
                _UDPSocket.BeginReceiveFrom(_RXBuffer, 0, MAX_PACKET_RECEIVE_SIZE, SocketFlags.None, ref _RemoteEndPoint, new AsyncCallback(OnSocketReceiveExportedData), _UDPSocket);
            }
            catch (Exception)
            {
                Disconnect();
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }
        }

        /// <summary>
        /// Leaves the socket alone when it is already null, so a repeated call only clears
        /// _IsConnected.
        /// </summary>
        public void Disconnect(bool normalDisconnectRequested = false)
        {
            if (null != _UDPSocket)
            {
                _UDPSocket.Shutdown(SocketShutdown.Both);
                _UDPSocket.Dispose();
                _UDPSocket = null;
            }
            _IsConnected = false;
        }

        void OnSocketReceiveExportedData(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;

                // Throws once the socket has been disposed; the catch below then reports
                // DISCONNECTED.
                int dataLen = client.EndReceiveFrom(ar, ref _RemoteEndPoint);

                // A zero-length datagram starts no further receive, so reception ends there.
                if (dataLen > 0)
                {
                    if (false == _ReceiveStopWatch.IsRunning)
                    {
                        _ReceiveStopWatch.Restart();
                    }
                    // Rewinds so that header parsing starts at byte 0 of this datagram.
                    _RXBufferStream.Position = 0;

                    // Parse 32-byte header of UDP packet
                    if (false == _MelexisPacketHeader.ParseFromStream(_RXBufferReader, dataLen))
                    {
                        // corrupt 
                        _ExpectedPacketIndex = 0;
                        _RemainingDataSize = 0;
                        _PortInfo.AbortFrame();
                    }

                    // handle packet counter
                    else if (0 == _MelexisPacketHeader.PacketCounter)
                    {
                        // ParseFromStream image header, starting after 32-byte packet header
                        if (true == _MelexisImageHeader.ParseFromStream(_RXBufferReader, dataLen - 32) &&
                            dataLen >= 96 &&
                            _MelexisImageHeader.ExpectedDataSize <= _RXWorkingBuffer.Length - 64)
                        {
                            // Reached only when the datagram holds both headers and the announced
                            // data size plus the 64-byte header fits in the working buffer.
                            _PortInfo.OpenFrame();
                            // Payload after the 32-byte packet header and the 64-byte image
                            // header; a 1444-byte first datagram carries 1348 bytes.
                            int thisPacketDataSize = dataLen - 32 - 64; // 64-byte image header
                            // 64-byte image header
                            Array.Copy(_RXBuffer, 32, _RXWorkingBuffer, 0, 64);
                            _RXWorkingBufferSize = 64;
                            // Appnd. Assumes that it's the whole UDP packet we received.
                            Array.Copy(_RXBuffer, 96, _RXWorkingBuffer, _RXWorkingBufferSize, thisPacketDataSize);
                            _RXWorkingBufferSize += thisPacketDataSize;

                            // This many bytes remain
                            _RemainingDataSize = _MelexisImageHeader.ExpectedDataSize - thisPacketDataSize;

                            _ExpectedPacketIndex = 1; // the next one we should see
                        }
                        else
                        {
                            // A counter-0 datagram that fails these checks ends any frame in
                            // progress, and the next frame must start again at counter 0.
                            _ReceiveStopWatch.Stop();
                            _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                            _PreviousBytesReceived = _RXDataLength;
                            _ExpectedPacketIndex = 0;
                            _RemainingDataSize = 0;
                            _PortInfo.AbortFrame();
                        }
                    }
                    else if (_RemainingDataSize > 0 && _MelexisPacketHeader.PacketCounter == _ExpectedPacketIndex &&
                             dataLen >= 32 && dataLen - 32 <= _RXWorkingBuffer.Length - _RXWorkingBufferSize)
                    {
                        // append to working buffer, but skip the packet header
                        int thisPacketDataSize = dataLen - 32;
                        // Continuations must carry exactly the expected counter and fit in the
                        // remaining working space; a gap or repeat goes to the else branch.
                        // Example: with ExpectedDataSize 10000, 8652 bytes remain after a
                        // 1444-byte first datagram; a 1444-byte datagram with counter 1 adds 1412
                        // and leaves 7240.
                        Array.Copy(_RXBuffer, 32, _RXWorkingBuffer, _RXWorkingBufferSize, thisPacketDataSize);
                        _RXWorkingBufferSize += thisPacketDataSize;
                        _ExpectedPacketIndex++;
                        _RemainingDataSize -= thisPacketDataSize;
                        // The last datagram is copied whole, so the frame can run past 64 +
                        // ExpectedDataSize bytes when that datagram carries more than was still
                        // missing.
                        if (_RemainingDataSize <= 0)
                        {
                            _ReceiveStopWatch.Stop();
                            _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                            _PreviousBytesReceived = _RXDataLength;

                            _PortInfo.CloseFrame();
                            // Copying under the lock keeps ReadData and FrameNumber from seeing a
                            // half-copied frame or a frame number out of step with it.
                            lock (_DataLock)
                            {
                                _RXDataLength = _RXWorkingBufferSize;
                                Array.Copy(_RXWorkingBuffer, 0, _RXDataBuffer, 0, _RXDataLength);
                                _RXDataReader.BaseStream.Position = 0;
                                _FrameNumber++;
                            }
                            _ExpectedPacketIndex = 0;
                            // Raised after the lock is released; handlers receive _RXDataBuffer
                            // itself.
                            FireEvent_StateUpdated(CommandPortEventType.DATA_EXPORT_COMPLETED);
                        }
                    }
                    else
                    {
                        // data arrived, but in an unexpected way
                        _ReceiveStopWatch.Stop();
                        _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                        _PreviousBytesReceived = _RXDataLength;

                        _ExpectedPacketIndex = 0;
                        _RemainingDataSize = 0;
                        _PortInfo.AbortFrame();

                    }

                    // Re-armed after every non-empty datagram, whatever the outcome, so reception
                    // continues until an exception or an empty datagram.
                    _UDPSocket.BeginReceiveFrom(_RXBuffer, 0, MAX_PACKET_RECEIVE_SIZE, SocketFlags.None, ref _RemoteEndPoint, new AsyncCallback(OnSocketReceiveExportedData), _UDPSocket);
                }
            }
            catch (Exception)
            {
                _ReceiveStopWatch.Stop();
                _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                _PreviousBytesReceived = _RXDataLength;

                // Any failure in the callback, including a receive on a disposed socket, closes
                // the port and starts no further receive.
                Disconnect();
                FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
            }
        }

        /// <summary>
        /// Copies the last complete frame into dataBuffer, which needs at least _RXDataLength bytes
        /// or Array.Copy throws; returns false with length 0 until the first frame has been
        /// completed.
        /// </summary>
        public bool ReadData(byte[] dataBuffer, ref int dataLength)
        {
            if (_RXDataLength <= 0)
            {
                dataLength = 0;
                return false;
            }
            else
            {
                lock (_DataLock)
                {
                    Array.Copy(_RXDataBuffer, dataBuffer, _RXDataLength);
                    dataLength = _RXDataLength;
                }
            }

            return true;
        }

        public int FrameNumber
        {
            get
            {
                lock (_DataLock)
                {
                    return _FrameNumber;
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
        }

        /// <summary>
        /// Reads the stopwatch while it may still be running, so this grows during a frame;
        /// PreviousReceiveTimeMsec holds the value recorded at the last stop.
        /// </summary>
        public double CurrentReceiveTimeMsec { get { return _ReceiveStopWatch.ElapsedMilliseconds; } }
        public int CurrentBytesReceived { get { return _RXDataLength; } }
        public double PreviousReceiveTimeMsec { get { return _PreviousReceiveTimeMsec; } }
        public int PreviousBytesReceived { get { return _PreviousBytesReceived; } }
        public CapturePortInfo PortInfo { get { return _PortInfo; } }

        private static readonly int MAX_RX_BUFFER_LENGTH = 2000000;

        private static readonly int MAX_PACKET_RECEIVE_SIZE = 10000; // 10000 is plenty enough for 1444 packet size

        private static readonly string MULTICAST_GROUP_IP_ADDRESS = "224.0.0.1";
        private static readonly int MULTICAST_PORT_NUMBER = 10002; // multicast listening port
    }
}

/*
 * Receives frames from the sensor over TCP into 500,000-byte buffers, one frame per request. The
 * caller connects, waits for CONNECTED on Updated, then calls StartReceiveExportedData once for
 * each frame. The receive callback reads a 16-byte text prefix carrying the packet size, then the
 * rest of the packet. It then copies the frame data under _DataLock into _RXDataBuffer and raises
 * DATA_EXPORT_COMPLETED. ReadData and the timing properties report that frame until the next one
 * completes.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using TOF3DLibrary;

namespace TOF3DLibrary
{
    public class zenneTraCapturePort : ICapturePort
    {
        /// <summary>
        /// Both buffers, the MemoryStream and the socket receive buffer use this size, which also
        /// caps the accepted packet size.
        /// </summary>
        static readonly int     MAX_RX_BUFFER_LENGTH        = 500000;//500,000 bytes
        public static readonly int DEFAULT_PORT_NUMBER      = 50010;

        public event EventHandler<CommandPortEventArgs>	Updated;
        /// <summary>
        /// Takes a local copy of the delegate before testing it, so a concurrent unsubscribe cannot
        /// clear it mid-call; only the four listed event types are raised.
        /// </summary>
        void FireEvent_StateUpdated(CommandPortEventType eventType)
        {
            //update the UI with raw data
            EventHandler<CommandPortEventArgs> handler = Updated;
            if (handler != null)
            {
                switch(eventType)
                {
                    case CommandPortEventType.CONNECTED:
                    case CommandPortEventType.CONNECTION_FAILED:
                    case CommandPortEventType.DISCONNECTED:
                        handler(this, new CommandPortEventArgs(eventType));
                        break;
                    case CommandPortEventType.DATA_EXPORT_COMPLETED:
                        // Passes the shared _RXDataBuffer, not a copy; its contents change when
                        // the next frame completes.
                        handler(this, new CommandPortEventArgs(eventType, _RXDataBuffer, _RXDataLength, 1000));
                        break;
                }
            }
        }

        CapturePortInfo             _PortInfo = new CapturePortInfo();

        Socket                      _Socket;
        IPEndPoint                  _RemoteEndPoint;

        /// <summary>
        /// _RXBuffer gathers prefix and payload as received; _RXDataBuffer holds only the extracted
        /// data of the last completed frame.
        /// </summary>
        byte[]                      _RXBuffer               = new byte[MAX_RX_BUFFER_LENGTH];
        byte[]                      _RXDataBuffer           = new byte[MAX_RX_BUFFER_LENGTH];

        /// <summary>
        /// _RXPayloadByteCount is 0 until the prefix is parsed, and that 0 is what tells the
        /// callback it is still in the prefix stage.
        /// </summary>
        Int32                        _RXBufferLength        = 0;
        Int32                        _RXPrefixByteCount     = 0;
        Int32                        _RXPayloadByteCount    = 0;
        Int32                        _RXDataLength          = 0;

        readonly MemoryStream        _RXMemoryStream;
        readonly BinaryReader        _RXByteReader;

        Stopwatch                   _ReceiveStopWatch   = new Stopwatch();
        /// <summary>
        /// Guards the frame copy, timing fields and _FrameNumber shared between the receive
        /// callback and ReadData or FrameNumber.
        /// </summary>
        readonly object             _DataLock           = new object();

        double                      _PreviousReceiveTimeMsec   = 0;
        Int32                       _PreviousBytesReceived     = 0;

        Int32						_FrameNumber			= 0;


        public zenneTraCapturePort()
        {
            _RXMemoryStream = new MemoryStream(_RXDataBuffer, 0, MAX_RX_BUFFER_LENGTH);
            _RXByteReader = new BinaryReader(_RXMemoryStream);
        }

        /// <summary>
        /// Returns immediately; the outcome arrives later as CONNECTED or CONNECTION_FAILED. Each
        /// connect resets the frame counter and port info, and linger lets a close wait up to 3
        /// seconds for unsent data.
        /// </summary>
        public void Connect(string sensorIPAddress, string hostIPAddress, Int32 capturePortNumber)
        {
            _RemoteEndPoint = new IPEndPoint(IPAddress.Parse(sensorIPAddress), capturePortNumber);
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _Socket.ReceiveBufferSize = MAX_RX_BUFFER_LENGTH; 
            _Socket.LingerState = new LingerOption(true, 3);
            _FrameNumber = 0;
            _PortInfo.Reset();
            _Socket.BeginConnect(_RemoteEndPoint, OnSocketConnectCallback, _Socket);
        }

        /// <summary>
        /// Requests one frame. Call it after CONNECTED and again after each DATA_EXPORT_COMPLETED,
        /// since a finished frame starts no new receive. It does nothing when the socket is not
        /// connected, and _Socket is null before Connect and after Disconnect.
        /// </summary>
        public void StartReceiveExportedData()
        {
            if (_Socket.Connected == false)
                return;

                _RXBufferLength = 0;
                _RXPrefixByteCount = 16;
                _RXPayloadByteCount = 0;

                _PortInfo.OpenFrame();
                _Socket.BeginReceive(_RXBuffer, 0, _RXPrefixByteCount, SocketFlags.None, OnSocketReceiveExportedData, _Socket);
        }

        /// <summary>
        /// Clearing _Socket after disposing it makes IsConnected false and a repeated call a no-op.
        /// </summary>
        public void Disconnect(bool normalDisconnectRequested = false)
        {
            if (_Socket != null)
            {
                _Socket.Shutdown( SocketShutdown.Both);

                _Socket.Dispose();
                _Socket = null;
            }
        }
        
        /// <summary>
        /// Runs on a socket callback thread. On a failed connect the socket is released through
        /// Disconnect before CONNECTION_FAILED is raised.
        /// </summary>
        void OnSocketConnectCallback(IAsyncResult ar)
        {
            Socket					s = (Socket)ar.AsyncState;

            try
            {
                if (s.Connected == false)
                {
                    Disconnect(false);
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                    return;
                }

                FireEvent_StateUpdated(CommandPortEventType.CONNECTED);
            }
            catch (Exception e)
            {
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }
        }

        /// <summary>
        /// Each completion adds its bytes to _RXBufferLength and issues at most one new receive:
        /// first for the rest of the 16-byte prefix, then for the rest of prefix plus packet, and
        /// once everything is in, the frame is finished.
        /// </summary>
        void OnSocketReceiveExportedData(IAsyncResult ar)
        {
            Socket					s = (Socket)ar.AsyncState;

            try
            {
                int					rxByteCount;

                    rxByteCount = s.EndReceive(ar);
                if (rxByteCount > 0)
                {
                    _RXBufferLength += rxByteCount;

                    // Timing starts on the frame's first received bytes, excluding the wait for
                    // the sensor, and is stopped when the frame ends so the next frame restarts
                    // it.
                    if (_ReceiveStopWatch.IsRunning == false)
                        _ReceiveStopWatch.Restart();

                    if (_RXBufferLength < _RXPrefixByteCount)
                    {
                        // During the prefix stage, both following conditions are false because
                        // _RXPayloadByteCount is still 0, so no second receive is started.
                        s.BeginReceive(_RXBuffer, _RXBufferLength, _RXPrefixByteCount - _RXBufferLength, SocketFlags.None, OnSocketReceiveExportedData, _Socket);
                    }
                    if (_RXBufferLength >= _RXPrefixByteCount && _RXPayloadByteCount == 0)
                    {
                        // Bytes 0–3 and 5–13 are parsed as ASCII decimal text, and only the
                        // 9-digit packet size is used. Non-numeric text makes Convert.ToInt32
                        // throw FormatException, which ends the frame as DISCONNECTED.
                        Int32   datagramId      = Convert.ToInt32(Encoding.UTF8.GetString(_RXBuffer, 0, 4));
                        char    fragmentIndex   = Convert.ToChar(_RXBuffer[4]);
                        Int32   packetSize      = Convert.ToInt32(Encoding.UTF8.GetString(_RXBuffer, 5, 9));
                        byte    reserved1       = _RXBuffer[14];
                        byte    dataType        = _RXBuffer[15];

                        // The accepted size runs from 6 to 500000 − 16 − 4 = 499980 bytes;
                        // anything else throws and ends the frame as DISCONNECTED.
                        if (packetSize < 6 || packetSize > _RXBuffer.Length - _RXPrefixByteCount - 4)
                            throw new InvalidDataException("Packet size out of range: " + packetSize);

                        _RXPayloadByteCount = packetSize;

                            // Requests exactly the missing bytes; with 16 bytes held and a size of
                            // 1000, that is 1000 more.
                            s.BeginReceive(_RXBuffer, _RXBufferLength, _RXPrefixByteCount + _RXPayloadByteCount - _RXBufferLength, SocketFlags.None, OnSocketReceiveExportedData, _Socket);
                    }
                    else if (_RXPayloadByteCount > 0)
                    {
                        if (_RXBufferLength < _RXPrefixByteCount + _RXPayloadByteCount)
                        {
                                // Short reads continue at the current end of the buffer for just
                                // the remainder.
                                s.BeginReceive(_RXBuffer, _RXBufferLength, _RXPrefixByteCount + _RXPayloadByteCount - _RXBufferLength, SocketFlags.None, OnSocketReceiveExportedData, _Socket);
                        }
                        else	//Frame received
                        {
                            _ReceiveStopWatch.Stop();

                            lock (_DataLock)
                            {
                                // The frame data is the packet size minus 6 bytes, copied from 4
                                // bytes past the prefix; a size of 1000 gives 994 bytes starting
                                // at index 20.
                                _RXDataLength = _RXPayloadByteCount - 6;
                                Array.Copy(_RXBuffer, _RXPrefixByteCount + 4, _RXDataBuffer, 0, _RXDataLength);
                                _RXByteReader.BaseStream.Position = 0;

                                // Saved under the lock together with the data, so ReadData returns
                                // a time that matches the frame it copies.
                                _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                                _PreviousBytesReceived = _RXBufferLength;
                                _FrameNumber++;
                            }

                            // The event is raised outside the lock; handlers calling ReadData take
                            // it themselves.
                            _PortInfo.CloseFrame();
                            FireEvent_StateUpdated(CommandPortEventType.DATA_EXPORT_COMPLETED);
                        }
                    }
                }
                else
                {
                    // The peer closed the connection: the partial timing is kept, the frame is
                    // aborted and DISCONNECTED is raised, with no further receive.
                    _ReceiveStopWatch.Stop();
                    _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                    _PreviousBytesReceived = _RXBufferLength;
                    _PortInfo.AbortFrame();
                    FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
                }
            }
            catch (Exception e)
            {
                // Any exception from EndReceive or prefix parsing is handled like a closed
                // connection.
                _ReceiveStopWatch.Stop();
                _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                _PreviousBytesReceived = _RXBufferLength;
                _PortInfo.AbortFrame();
                FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
            }
        }

        /// <summary>
        /// Copies the last completed frame into dataBuffer, which must be at least that long. The
        /// same frame is returned until another completes, and false with dataLength 0 comes back
        /// when no frame data is held.
        /// </summary>
        public bool ReadData(Byte[] dataBuffer, ref Int32 dataLength, ref UInt32 clientReceiveMsec)
        {
            if (_RXDataLength <= 0)
            {
                dataLength = 0;
                return false;
            }

            lock (_DataLock)
            {
                Array.Copy(_RXDataBuffer, dataBuffer, _RXDataLength);
                dataLength = _RXDataLength;
                clientReceiveMsec = Convert.ToUInt32(_PreviousReceiveTimeMsec);
            }

            return true;
        }

        /// <summary>
        /// FrameNumber counts frames completed since the last Connect; it is read under the lock.
        /// </summary>
        public int FrameNumber              { get { lock (_DataLock) { return _FrameNumber; } } }
        public bool IsConnected             { get { return (_Socket != null && (_Socket.Connected == true)); } }
        /// <summary>
        /// The Current values track the frame in progress without locking; the Previous values
        /// describe the last completed or aborted frame.
        /// </summary>
        public Int32 CurrentBytesReceived   { get { return _RXBufferLength; } }
        public Int32 PreviousBytesReceived  { get { return _PreviousBytesReceived; } }

        public double CurrentReceiveTimeMsec { get { return _ReceiveStopWatch.ElapsedMilliseconds; } }
        public double PreviousReceiveTimeMsec { get { return _PreviousReceiveTimeMsec; } }

        public CapturePortInfo PortInfo { get { return _PortInfo; } }
    }
}

/*
 * Keeps a TCP connection to a sensor and receives exports that each consist of a fixed-size
 * standard header followed by a payload whose type and size that header gives. Connect begins an
 * asynchronous connect and reports the result through the Updated event. StartReceiveExportedData
 * then starts a chain of BeginReceive callbacks: each callback reissues a receive until the
 * header, and then the payload, is complete. While a header or payload is only partly received, a
 * timer runs, and when it elapses it reports the stage stored in _RXState. A finished payload is
 * copied into a buffer for its type, which callers drain with the Read methods. Uploads send a
 * caller's buffer, one upload at a time.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Timers;
using System.IO;
using System.Diagnostics;

namespace TOF3DLibrary
{
    public class BannerCapturePort : ICapturePort
    {
        /// <summary>
        /// Per-type payload limits checked by IsPayloadSizeValid; the TOF3D limit also sizes
        /// _RXBuffer, so any payload that passes the check fits in it.
        /// </summary>
        private static readonly int MAX_RX_TOF3D_BUFFER_LENGTH = 2000000;
        private static readonly int MAX_RX_MODUS_MAP_LENGTH = 10000;
        private static readonly int MAX_RX_MODUS_DATA_LENGTH = 10000;
        /// <summary>
        /// Socket buffer sizes applied in Connect.
        /// </summary>
        private static readonly int MAX_TCP_RX_BUFFER_LENGTH = 1460000;
        private static readonly int MAX_TCP_TX_BUFFER_LENGTH = 600000;

        public static readonly int DEFAULT_PORT_NUMBER = 32200;
        public static readonly uint KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC = 10000; // must be equal or greater than .NET's network receive timeout (10 seconds)
        public static readonly uint KEEP_ALIVE_INTERVAL_MSEC = 6000;

        /// <summary>
        /// Payload type codes compared with the header's PayloadType; any other type is
        /// size-checked against the TOF3D limit.
        /// </summary>
        public const ushort TOF3D_PAYLOAD_TYPE = 1000;
        public const ushort MODBUS_MAP_PAYLOAD_TYPE = 1100;
        public const ushort MODBUS_DATA_PAYLOAD_TYPE = 1101;

        public event EventHandler<CommandPortEventArgs> Updated;
        private CapturePortInfo _PortInfo = new CapturePortInfo();

        private Socket _Socket;
        private IPEndPoint _RemoteEndPoint;

        /// <summary>
        /// Staging buffer for both stages: header bytes land at offset 0, and payload bytes later
        /// overwrite them from offset 0.
        /// </summary>
        private byte[] _RXBuffer = new byte[MAX_RX_TOF3D_BUFFER_LENGTH];
        /// <summary>
        /// Bytes collected so far for the current stage; reset to 0 once the header is parsed.
        /// </summary>
        private int _RXBufferLength;
        private MemoryStream _RXBufferStream;
        private BinaryReader _RXBufferReader;
        /// <summary>
        /// Zero means the receive is still in the header stage; a positive value is the expected
        /// payload size.
        /// </summary>
        private int _RXPayloadByteCount;
        private ushort _RXPayloadType;
        /// <summary>
        /// Type of the most recently stored payload, whatever its type; reported in the completion
        /// event and by ReadTOF3DData.
        /// </summary>
        private ushort _RXDataPayloadType;

        private BannerImageHeader _RXHeader = new BannerImageHeader();
        private StandardExportHeader _StandardExportHeader = new StandardExportHeader();
        /// <summary>
        /// Last completed TOF3D payload, guarded by its lock; a length of 0 means nothing unread.
        /// </summary>
        private byte[] _RXTOF3DCaptureData = new byte[MAX_RX_TOF3D_BUFFER_LENGTH];
        private int _RXTOF3DCaptureDataLength;
        private readonly object _RXTOF3DCaptureDataLock = new object();

        private byte[] _RXModbusMapCaptureData = new byte[MAX_RX_MODUS_MAP_LENGTH];
        private int _RXModbusMapCaptureDataLength;
        private readonly object _RXModbusMapCaptureDataLock = new object();

        private byte[] _RXModbusDataCaptureData = new byte[MAX_RX_MODUS_DATA_LENGTH];
        private int _RXModbusDataCaptureDataLength;
        private readonly object _RXModbusDataCaptureDataLock = new object();
        /// <summary>
        /// Incremented once per Modbus data payload; ReadIndustrialProtocolData returns it as
        /// readIndex.
        /// </summary>
        private ulong _RXModbusDataCapturesReceived;

        /// <summary>
        /// Used as the partial-receive timer interval and, without a debugger, as the send timeout
        /// (300000 ms is five minutes).
        /// </summary>
        private static readonly int RELEASE_MODE_RX_PARTIAL_RX_TIMEOUT_MSEC = 300000; // there can be a very long delay between capture frames
        private System.Timers.Timer _RXTimer = new System.Timers.Timer();
        /// <summary>
        /// Stage code shared by the receive callback and the timer handler; each declares its own
        /// matching constants (2 to 5 are set by the receive path, 0 on reset).
        /// </summary>
        private int _RXState;

        /// <summary>
        /// Non-null while a send is in progress, which makes both upload methods return false.
        /// </summary>
        private byte[] _TXBuffer;
        private int _TXBufferSizeRemaining;

        private int _FrameNumber = 0;

        /// <summary>
        /// Started on the first bytes of a receive and stopped at completion or failure; the
        /// Previous fields snapshot its reading and the byte count.
        /// </summary>
        private Stopwatch _ReceiveStopWatch = new Stopwatch();
        private double _PreviousReceiveTimeMsec;
        private int _PreviousBytesReceived;
        private int _CurrentBytesReceived;

        /// <summary>
        /// When true, the failure paths in the receive callback do not raise DISCONNECTED.
        /// </summary>
        private bool _NormalDisconnectRequested;

        /// <summary>
        /// The reader wraps _RXBuffer once, so header parsing only needs to rewind its position.
        /// </summary>
        public BannerCapturePort()
        {
            _RXBufferStream = new MemoryStream(_RXBuffer, 0, MAX_RX_TOF3D_BUFFER_LENGTH);
            _RXBufferReader = new BinaryReader(_RXBufferStream);
            _RXState = 0;
            _RXTimer.Stop();
            _RXTimer.Elapsed += OnRXTimerElapsed;
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread (a socket callback or timer thread);
        /// only DATA_EXPORT_COMPLETED carries data: the TOF3D capture buffer, its length and the
        /// last payload type.
        /// </summary>
        private void FireEvent_StateUpdated(CommandPortEventType eventType)
        {
            if (Updated != null)
            {
                switch (eventType)
                {
                    case CommandPortEventType.CONNECTED: Updated(this, new CommandPortEventArgs(eventType)); break;
                    case CommandPortEventType.DISCONNECTED: Updated(this, new CommandPortEventArgs(eventType)); break;
                    case CommandPortEventType.CONNECTION_FAILED: Updated(this, new CommandPortEventArgs(eventType)); break;
                    case CommandPortEventType.RECEIVE_TIMEOUT: Updated(this, new CommandPortEventArgs(eventType)); break;
                    case CommandPortEventType.DATA_EXPORT_COMPLETED: Updated(this, new CommandPortEventArgs(eventType, _RXTOF3DCaptureData, _RXTOF3DCaptureDataLength, _RXDataPayloadType)); break;
                    case CommandPortEventType.INVALID_EXPORT_HEADER_RECEIVED: Updated(this, new CommandPortEventArgs(eventType)); break;
                }
            }
        }

        /// <summary>Connect to a Banner 3D Time of Flight camera on the specified port number.</summary>
        public void Connect(string sensorIPAddress, string hostIPAddress, int capturePortNumber)
        {
            // Builds three little-endian uint32 values for IOControlCode.KeepAliveValues: on = 1,
            // idle time 10000 ms, probe interval 6000 ms.
            byte[] rawKeepAliveValues = new byte[12];
            BinaryWriter keepAliveWriter = new BinaryWriter(new MemoryStream(rawKeepAliveValues, 0, 12));
            _RemoteEndPoint = new IPEndPoint(IPAddress.Parse(sensorIPAddress), capturePortNumber);

            keepAliveWriter.Write(Convert.ToUInt32(1));
            keepAliveWriter.Write(KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC);
            keepAliveWriter.Write(KEEP_ALIVE_INTERVAL_MSEC);

            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _Socket.ReceiveBufferSize = MAX_TCP_RX_BUFFER_LENGTH;
            _Socket.LingerState = new LingerOption(false, 0);
            _Socket.SendBufferSize = MAX_TCP_TX_BUFFER_LENGTH;

            // With a debugger attached, keep-alive is off and sends practically never time out;
            // otherwise keep-alive values apply and sends time out after 300000 ms.
            if (Debugger.IsAttached)
            {
                _Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, false);
                _Socket.SendTimeout = 999999999;
            }
            else
            {
                _Socket.IOControl(IOControlCode.KeepAliveValues, rawKeepAliveValues, null);
                _Socket.SendTimeout = RELEASE_MODE_RX_PARTIAL_RX_TIMEOUT_MSEC;
            }

            // Resets per-connection state so a reconnect with the same object starts from frame 0
            // and stage 0.
            _PortInfo.Reset();
            _NormalDisconnectRequested = false;
            _FrameNumber = 0;
            _RXPayloadType = 0;
            _RXDataPayloadType = 0;
            _RXState = 0;
            _RXTimer.Stop();

            // Returns at once; success or failure arrives later as an Updated event from
            // OnSocketConnectCallback.
            _Socket.BeginConnect(_RemoteEndPoint, OnSocketConnectCallback, _Socket);
        }

        /// <summary>
        /// Returns false while disconnected, while a partial-receive timer is running, or while an
        /// earlier upload still holds _TXBuffer; the caller's array is kept until the send callback
        /// clears it.
        /// </summary>
        public bool UploadCommand(byte[] commandBuffer, int totalBytes)
        {
            if (!IsConnected)
                return false;
            if (_RXTimer.Enabled)
                return false;
            if (_TXBuffer != null)
                return false; // prevent multiple uploads from occurring simultaneously

            _TXBuffer = commandBuffer;
            _TXBufferSizeRemaining = totalBytes;
            _Socket.BeginSend(_TXBuffer, 0, _TXBufferSizeRemaining, SocketFlags.None, OnSocketUpdatedDataSent, _Socket);
            return true;
        }

        /// <summary>
        /// Same gating and send path as UploadCommand, for image bytes.
        /// </summary>
        public bool UploadCapturedImage(byte[] capturedImageBytes, int totalBytes)
        {
            if (!IsConnected)
                return false;
            if (_RXTimer.Enabled)
                return false;
            if (_TXBuffer != null)
                return false; // prevent multiple uploads from occurring simultaneously

            _TXBuffer = capturedImageBytes;
            _TXBufferSizeRemaining = totalBytes;
            _Socket.BeginSend(_TXBuffer, 0, _TXBufferSizeRemaining, SocketFlags.None, OnSocketUpdatedDataSent, _Socket);
            return true;
        }

        /// <summary>
        /// Must be called for each export: the completion branch of the receive callback does not
        /// issue another receive. The first receive asks for exactly one header's worth of bytes.
        /// </summary>
        public void StartReceiveExportedData()
        {
            if (!IsConnected)
                return;

            _RXTimer.Stop();
            _CurrentBytesReceived = 0;
            _RXBufferLength = 0;
            _RXPayloadByteCount = 0;
            _RXPayloadType = 0;
            _PortInfo.OpenFrame();
            _Socket.BeginReceive(_RXBuffer, 0, StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES, SocketFlags.None, OnSocketReceiveExportedData, _Socket);
        }

        /// <summary>
        /// Stops the timer first so a pending timeout cannot fire after the socket is gone.
        /// </summary>
        public void Disconnect(bool normalDisconnectRequested)
        {
            _RXTimer.Stop();
            // Set before the socket is closed, because closing makes a pending receive complete
            // with an exception whose handler checks this flag.
            _NormalDisconnectRequested = normalDisconnectRequested;

            if (_Socket != null)
            {
                _Socket.Shutdown(SocketShutdown.Both);
                _Socket.Dispose();
                _Socket = null;
            }
        }

        /// <summary>
        /// Success is judged by the socket's Connected flag; any exception here, including one from
        /// Disconnect, still ends in CONNECTION_FAILED.
        /// </summary>
        private void OnSocketConnectCallback(IAsyncResult ar)
        {
            try
            {
                if (!((Socket)ar.AsyncState).Connected)
                {
                    Disconnect(false);
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                }
                else
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTED);
            }
            catch (Exception)
            {
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }

        }
        /// <summary>
        /// Subtracts the bytes sent and clears _TXBuffer once the count reaches zero or on error,
        /// which lets the next upload through.
        /// </summary>
        private void OnSocketUpdatedDataSent(IAsyncResult ar)
        {
            try
            {
                int bytesSent = ((Socket)ar.AsyncState).EndSend(ar);
                _TXBufferSizeRemaining -= bytesSent;
                if (_TXBufferSizeRemaining <= 0)
                {
                    _TXBuffer = null;
                    _TXBufferSizeRemaining = 0;
                }
            }
            catch (Exception ex)
            {
                _TXBuffer = null;
                _TXBufferSizeRemaining = 0;
                PortInfo.SetPortError(ex.Message);
            }
        }

        /// <summary>
        /// Two-stage receive: collect exactly the header size, parse it to learn the payload type
        /// and size, then collect exactly that many payload bytes. Each incomplete stage rearms the
        /// timer and reissues a receive for only the missing bytes.
        /// </summary>
        private void OnSocketReceiveExportedData(IAsyncResult ar)
        {
            const int HEADER_STATE_RECEIVING_PARTIAL_HEADER = 2;
            const int HEADER_STATE_PAYLOAD = 3;
            const int HEADER_STATE_RECEIVING_PARTIAL_PAYLOAD = 4;
            const int HEADER_STATE_PAYLOAD_COMPLETE = 5;

            try
            {
                _RXTimer.Stop();
                Socket receiveSocket = (Socket)ar.AsyncState;
                int bytesReceived = receiveSocket.EndReceive(ar);
                // Zero bytes means the peer closed the connection; no further receive is issued
                // and it is reported as a disconnection.
                if (bytesReceived > 0)
                {
                    _CurrentBytesReceived += bytesReceived;
                    _RXBufferLength += bytesReceived;

                    // Running only between a frame's first bytes and its end, so each frame is
                    // timed from its own first chunk.
                    if (!_ReceiveStopWatch.IsRunning)
                        _ReceiveStopWatch.Restart();

                    // we must read the header fields to determine how many bytes the payload will contain
                    if (_RXBufferLength < StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES && _RXPayloadByteCount == 0)
                    {
                        // Arms the timeout with the stage code that the timer handler will report.
                        RestartPartialRXTimeout(HEADER_STATE_RECEIVING_PARTIAL_HEADER);
                        // Asks only for the rest of the header, so no payload bytes are read into
                        // the header region.
                        receiveSocket.BeginReceive(_RXBuffer, _RXBufferLength, StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES - _RXBufferLength, SocketFlags.None, OnSocketReceiveExportedData, _Socket);
                    }
                    else if (_RXBufferLength >= StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES && _RXPayloadByteCount == 0)
                    {
                        // Rewinds the reader so the header is parsed from the start of the buffer.
                        _RXBufferReader.BaseStream.Position = 0;
                        // A header that fails to parse, or a size outside its type's limit, ends
                        // the frame with an error; no further receive is issued.
                        if (_StandardExportHeader.FromStream(_RXBufferReader, _RXBufferLength) &&
                            IsPayloadSizeValid(_StandardExportHeader.PayloadType, Convert.ToInt64(_StandardExportHeader.PayloadInfo.SizeBytes)))
                        {
                            _RXPayloadType = _StandardExportHeader.PayloadType;
                            _RXPayloadByteCount = Convert.ToInt32(_StandardExportHeader.PayloadInfo.SizeBytes);
                            // Resetting the length makes the payload land at offset 0.
                            _RXBufferLength = 0;

                            RestartPartialRXTimeout(HEADER_STATE_PAYLOAD);
                            receiveSocket.BeginReceive(_RXBuffer, 0, _RXPayloadByteCount, SocketFlags.None, OnSocketReceiveExportedData, _Socket);
                        }
                        else
                        {
                            _ReceiveStopWatch.Stop();
                            _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                            _PreviousBytesReceived = _CurrentBytesReceived;
                            PortInfo.SetPortError("Invalid export header received");
                            FireEvent_StateUpdated(CommandPortEventType.INVALID_EXPORT_HEADER_RECEIVED);
                            PortInfo.AbortFrame();
                        }
                    }
                    else if (_RXPayloadByteCount > 0)
                    {
                        // Example: for a 5000-byte payload, a first chunk of 1460 leaves the
                        // length at 1460, so the next receive asks for 3540 bytes at offset 1460.
                        if (_RXBufferLength < _RXPayloadByteCount) // data payload has not been received completely
                        {
                            RestartPartialRXTimeout(HEADER_STATE_RECEIVING_PARTIAL_PAYLOAD);
                            receiveSocket.BeginReceive(_RXBuffer, _RXBufferLength, _RXPayloadByteCount - _RXBufferLength, SocketFlags.None, OnSocketReceiveExportedData, _Socket);
                        }
                        else
                        {
                            // Every completion sets the stage to 5, which the timer handler does
                            // not report.
                            _RXState = HEADER_STATE_PAYLOAD_COMPLETE;
                            _ReceiveStopWatch.Stop();

                            // Payloads of other types are not stored, but the frame is still
                            // closed and the completion event still fires.
                            switch (_RXPayloadType)
                            {
                                case TOF3D_PAYLOAD_TYPE:
                                    // Length and data are written under the same lock that the
                                    // readers use; FrameNumber advances only for TOF3D payloads.
                                    lock (_RXTOF3DCaptureDataLock)
                                    {
                                        _RXTOF3DCaptureDataLength = _RXBufferLength;
                                        _RXDataPayloadType = _RXPayloadType;
                                        Array.Copy(_RXBuffer, 0, _RXTOF3DCaptureData, 0, _RXTOF3DCaptureDataLength);
                                        _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                                        _PreviousBytesReceived = _CurrentBytesReceived;
                                        _FrameNumber++;
                                    }
                                    break;
                                case MODBUS_MAP_PAYLOAD_TYPE:
                                    lock (_RXModbusMapCaptureDataLock)
                                    {
                                        _RXModbusMapCaptureDataLength = _RXBufferLength;
                                        _RXDataPayloadType = _RXPayloadType;
                                        Array.Copy(_RXBuffer, 0, _RXModbusMapCaptureData, 0, _RXModbusMapCaptureDataLength);
                                    }
                                    break;
                                case MODBUS_DATA_PAYLOAD_TYPE:
                                    lock (_RXModbusDataCaptureDataLock)
                                    {
                                        _RXModbusDataCaptureDataLength = _RXBufferLength;
                                        _RXDataPayloadType = _RXPayloadType;
                                        Array.Copy(_RXBuffer, 0, _RXModbusDataCaptureData, 0, _RXModbusDataCaptureDataLength);
                                        _RXModbusDataCapturesReceived++;
                                    }
                                    break;
                            }
                            
                            // No receive is issued after completion; the next export needs another
                            // StartReceiveExportedData call.
                            _PortInfo.CloseFrame();
                            FireEvent_StateUpdated(CommandPortEventType.DATA_EXPORT_COMPLETED);
                        }
                    }
                }
                else
                {
                    // Snapshots timing and byte count before reporting, as the other failure paths
                    // do.
                    _ReceiveStopWatch.Stop();
                    _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                    _PreviousBytesReceived = _CurrentBytesReceived;
                    PortInfo.SetPortError("Connection closed by sensor");
                    if (!_NormalDisconnectRequested)
                        FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
                    PortInfo.AbortFrame();
                }
            }
            catch (Exception ex)
            {
                // Also reached when Disconnect disposes the socket during a pending receive; then
                // a normal disconnect suppresses the DISCONNECTED event.
                _ReceiveStopWatch.Stop();
                _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                _PreviousBytesReceived = _CurrentBytesReceived;
                PortInfo.SetPortError(ex.Message);
                if (!_NormalDisconnectRequested)
                    FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
                PortInfo.AbortFrame();
            }

        }

        /// <summary>
        /// Example: a Modbus map of 12000 bytes fails (limit 10000); type 1000 and any unlisted
        /// type pass up to 2000000 bytes, the length of _RXBuffer. Negative sizes always fail.
        /// </summary>
        private static bool IsPayloadSizeValid(ushort payloadType, long sizeBytes)
        {
            switch (payloadType)
            {
                case MODBUS_MAP_PAYLOAD_TYPE: return sizeBytes >= 0 && sizeBytes <= MAX_RX_MODUS_MAP_LENGTH;
                case MODBUS_DATA_PAYLOAD_TYPE: return sizeBytes >= 0 && sizeBytes <= MAX_RX_MODUS_DATA_LENGTH;
                default: return sizeBytes >= 0 && sizeBytes <= MAX_RX_TOF3D_BUFFER_LENGTH;
            }
        }

        /// <summary>
        /// Under a debugger the stage is still recorded but the timer stays stopped, so no timeout
        /// is reported.
        /// </summary>
        private void RestartPartialRXTimeout(int newRXState)
        {
            _RXTimer.Stop();
            _RXState = newRXState;
            if (!System.Diagnostics.Debugger.IsAttached) // if debugger is attached, set receive timeout to practically forever (i.e. time elasped has no meaning)
            {
                _RXTimer.Interval = RELEASE_MODE_RX_PARTIAL_RX_TIMEOUT_MSEC;
                _RXTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a timer thread; the pending receive is not cancelled here, only the error text
        /// and a RECEIVE_TIMEOUT event are produced, and stage 0 produces nothing.
        /// </summary>
        private void OnRXTimerElapsed(object sender, ElapsedEventArgs e)
        {
            const int HEADER_STATE_OPEN = 0;
            const int HEADER_STATE_RECEIVING_HEADER = 1;
            const int HEADER_STATE_RECEIVING_PARTIAL_HEADER = 2;
            const int HEADER_STATE_PAYLOAD = 3;
            const int HEADER_STATE_RECEIVING_PARTIAL_PAYLOAD = 4;

            _RXTimer.Stop();

            switch (_RXState)
            {
                case HEADER_STATE_OPEN: break;
                case HEADER_STATE_RECEIVING_HEADER: PortInfo.SetPortError("Timeout: No Header Received From Sensor"); FireEvent_StateUpdated(CommandPortEventType.RECEIVE_TIMEOUT); break;
                case HEADER_STATE_RECEIVING_PARTIAL_HEADER: PortInfo.SetPortError("Timeout: Partial Header Received From Sensor"); FireEvent_StateUpdated(CommandPortEventType.RECEIVE_TIMEOUT); break;
                case HEADER_STATE_PAYLOAD: PortInfo.SetPortError("Timeout: No Payload Received From Sensor"); FireEvent_StateUpdated(CommandPortEventType.RECEIVE_TIMEOUT); break;
                case HEADER_STATE_RECEIVING_PARTIAL_PAYLOAD: PortInfo.SetPortError("Timeout: Partial Payload Received From Sensor"); FireEvent_StateUpdated(CommandPortEventType.RECEIVE_TIMEOUT); break;
            }
        }

        /// <summary>
        /// Returns false with dataLength 0 when no unread frame exists; otherwise copies the frame
        /// with its timing and clears the length, so each frame is read at most once. dataBuffer
        /// must hold up to 2000000 bytes.
        /// </summary>
        public bool ReadTOF3DData(byte[] dataBuffer, ref int dataLength, ref ushort payloadType, ref uint clientReceiveMsec, ref uint clientReceiveBytes)
        {
            if (_RXTOF3DCaptureDataLength <= 0)
            {
                dataLength = 0;
                return false;
            }

            lock (_RXTOF3DCaptureDataLock)
            {
                Array.Copy(_RXTOF3DCaptureData, dataBuffer, _RXTOF3DCaptureDataLength);
                dataLength = _RXTOF3DCaptureDataLength;
                payloadType = _RXDataPayloadType;
                clientReceiveMsec = Convert.ToUInt32(_PreviousReceiveTimeMsec);
                clientReceiveBytes = Convert.ToUInt32(_PreviousBytesReceived);
                _RXTOF3DCaptureDataLength = 0;
            }
            return true;
        }

        /// <summary>
        /// Same read-once pattern as ReadTOF3DData; dataBuffer must hold up to 10000 bytes.
        /// </summary>
        public bool ReadIndustrialProtocolMap(byte[] dataBuffer, ref int dataLength)
        {
            if (_RXModbusMapCaptureDataLength <= 0)
            {
                dataLength = 0;
                return false;
            }

            lock (_RXModbusMapCaptureDataLock)
            {
                Array.Copy(_RXModbusMapCaptureData, dataBuffer, _RXModbusMapCaptureDataLength);
                dataLength = _RXModbusMapCaptureDataLength;
                _RXModbusMapCaptureDataLength = 0;
            }
            return true;
        }

        /// <summary>
        /// readIndex is the running count of data payloads; a jump of more than one between reads
        /// shows payloads that were overwritten before being read.
        /// </summary>
        public bool ReadIndustrialProtocolData(byte[] dataBuffer, ref int dataLength, ref ulong readIndex)
        {
            if (_RXModbusDataCaptureDataLength <= 0)
            {
                dataLength = 0;
                return false;
            }

            lock (_RXModbusDataCaptureDataLock)
            {
                Array.Copy(_RXModbusDataCaptureData, dataBuffer, _RXModbusDataCaptureDataLength);
                dataLength = _RXModbusDataCaptureDataLength;
                readIndex = _RXModbusDataCapturesReceived;
                _RXModbusDataCaptureDataLength = 0;
            }
            return true;
        }
    
        public ulong ModbusDataCapturesReceived
        {
            get { return _RXModbusDataCapturesReceived; }
        }

        /// <summary>
        /// Read under the same lock as the receive path's increment.
        /// </summary>
        public int FrameNumber
        {
            get
            {
                lock (_RXTOF3DCaptureDataLock)
                {
                    return _FrameNumber;
                }
            }
        }

        public bool IsConnected
        {
            get { return (_Socket != null) && _Socket.Connected; }
        }

        public int CurrentBytesReceived { get { return _CurrentBytesReceived; } }

        public int PreviousBytesReceived { get { return _PreviousBytesReceived; } }

        /// <summary>
        /// Live stopwatch reading; it stops advancing once a frame completes or fails.
        /// </summary>
        public double CurrentReceiveTimeMsec { get { return _ReceiveStopWatch.ElapsedMilliseconds; } }

        public double PreviousReceiveTimeMsec { get { return _PreviousReceiveTimeMsec; } }

        public CapturePortInfo PortInfo { get { return _PortInfo; } }

        public Socket Socket { get { return _Socket; } } // socket pointer is needed to determine which camera should receive a message
    }
}

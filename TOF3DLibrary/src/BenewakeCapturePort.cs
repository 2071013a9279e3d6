namespace TOF3DLibrary
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Diagnostics;

    /// <summary>
    /// Class that provides the interface over which a streamed series of image captures are to be received
    /// </summary>
    public class BenewakeCapturePort : ICapturePort
    {

        #region Private Definitions

        //----------------------
        // Port-related

        private Socket _Socket;
        /// <summary>
        /// Rebuilt on every Connect call from the sensor address and port.
        /// </summary>
        private IPEndPoint _RemoteEndPoint;

        // Note - high-speed streaming capture data may be received in payloads that do not align 1:1 with data captures, so
        // these buffers must be big enough to handle partial data captures in addition to queue buffer allowances.
        // currently set to handle two data captures in the internal buffer
        private static readonly int MAX_RX_BUFFER_LENGTH = (TOF3DLibrary.BenewakeCapture.CAPTURE_SIZE_BYTES * 2);

        /// <summary>
        /// Count of bytes accumulated in _RXBuffer for the frame in progress; reset to 0 by
        /// StartReceiveExportedData.
        /// </summary>
        private int _RXBufferLength;
        /// <summary>
        /// Twice the frame size, 92166 bytes; receives only ever request up to CAPTURE_SIZE_BYTES,
        /// so one frame always fits.
        /// </summary>
        private byte[] _RXBuffer = new byte[MAX_RX_BUFFER_LENGTH];
        /// <summary>
        /// Wraps _RXBuffer directly, so the stream sees bytes as soon as the socket writes them
        /// into the array.
        /// </summary>
        private readonly System.IO.MemoryStream _RXBufferStream;
        private readonly System.IO.BinaryReader _RXBufferReader;

        // Note that the default MAX_RX_BUFFER_LENGTH and therefore this array must both be able to hold at least one full data capture payload
        private byte[] _RXData = new byte[MAX_RX_BUFFER_LENGTH];
        /// <summary>
        /// Guarded by _RXDataLock together with _RXData and _FrameNumber.
        /// </summary>
        private int _RXDataLength;
        /// <summary>
        /// Serializes the copy into _RXData against ReadData and FrameNumber, which run on other
        /// threads than the receive callback.
        /// </summary>
        private readonly object _RXDataLock = new object();
        private int _FrameNumber;

        // Default port number over which data captures are received
        public static readonly int DEFAULT_PORT_NUMBER = 50660;

        //------------------------
        // RX-related

        // _RXState describes the current receive state; it is set to 5 when a data capture completes successfully.
        // A receive timeout is reported according to the state in which it occurs:
        //    0 = Idle state, when no receive data is expected or No Capture Available
        //    1 = Awaiting receipt of expected header content from "Header Begin" to "Payload Type"
        //    2 = Awaiting receipt of partial header prior to pulling full buffer from socket (e.g., "partial header received")
        //    3 = Awaiting receipt of expected payload data between "Payload Begin" to "Payload End" markers
        //    4 = Awaiting receipt of partial payload prior to pulling full buffer from socket ("partial payload received")
        //    5 = Data capture completed
        private int _RXState;

        /// <summary>
        /// Set from the stopwatch when a frame completes or the receive fails.
        /// </summary>
        private double _PreviousReceiveTimeMsec;
        /// <summary>
        /// Holds the byte count of the last completed or failed frame, unlike _RXBufferLength,
        /// which changes while a frame is in progress.
        /// </summary>
        private int _PreviousBytesReceived;

        /// <summary>
        /// Single instance for the port's lifetime; Connect resets its counters rather than
        /// replacing it.
        /// </summary>
        private CapturePortInfo _PortInfo = new CapturePortInfo();

        //------------------------
        // Timeout-related

        private System.Timers.Timer _RXTimer = new System.Timers.Timer();
        /// <summary>
        /// Runs from the first non-empty receive of a frame until the frame completes or fails.
        /// </summary>
        private System.Diagnostics.Stopwatch _ReceiveStopWatch = new System.Diagnostics.Stopwatch();

        #endregion

        #region Public Property, Accessor, and Event Definitions


        /// <summary>
        /// Raised from socket and timer callbacks, so handlers run on thread-pool threads, not the
        /// UI thread.
        /// </summary>
        public event EventHandler<CommandPortEventArgs> Updated;

        private void FireEvent_StateUpdated(CommandPortEventType eventType)
        {
            // Copying the delegate first keeps a handler removed on another thread from being
            // invoked as null.
            EventHandler<CommandPortEventArgs> handler = this.Updated;

            if (eventType == CommandPortEventType.CONNECTED || eventType == CommandPortEventType.DISCONNECTED)
            {
                handler?.Invoke(this, new CommandPortEventArgs(eventType));
                return;
            }

            if (eventType == CommandPortEventType.CONNECTION_FAILED)
            {
                handler?.Invoke(this, new CommandPortEventArgs(eventType));
                return;
            }

            if (eventType == CommandPortEventType.RECEIVE_TIMEOUT)
            {
                handler?.Invoke(this, new CommandPortEventArgs(eventType));
                return;
            }

            if (eventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
            {
                // The event carries _RXData itself, not a copy, so a handler that keeps it can see
                // the next frame's bytes.
                handler?.Invoke(this, new CommandPortEventArgs(eventType, _RXData, _RXDataLength, 1000));
                return;
            }
        }

        #endregion

        #region Private Method Definitions

        /// <summary>
        /// Launches an internal timer used to establish the maximum response time given a particular RX state
        /// </summary>
        /// <param name="newRXState">New state to be associated with the countdown timer</param>
        /// <param name="rxTimeoutMsec">Timeout, in milliseconds</param>
        private void RestartRXTimeout(int newRXState, int rxTimeoutMsec)
        {
            // Stopping before changing the interval and state keeps a pending elapse of the old
            // timeout from being reported under the new state.
            _RXTimer.Stop();
            _RXTimer.Interval = rxTimeoutMsec;
            _RXState = newRXState;
            _RXTimer.Start();
        }

        #endregion

        #region Public Method Definitions

        /// <summary>
        /// Number of data captures received since the connection was established
        /// </summary>
        public int FrameNumber
        {
            get
            {
                lock (_RXDataLock)
                {
                    return _FrameNumber;
                }
            }
        }

        /// <summary>
        /// Indicates whether or not the streaming interface has been properly established with the remote device
        /// </summary>
        public bool IsConnected
        {
            // Socket.Connected reflects the last I/O operation, so this can stay true after the
            // peer has gone until a send or receive fails.
            get { return ((_Socket != null) && (_Socket.Connected)); }
        }

        /// <summary>
        /// Number of bytes currently received from the connected sensor.
        /// </summary>
        public int CurrentBytesReceived { get { return _RXBufferLength; } }

        /// <summary>
        /// Number of bytes received from the connected sensor during the most recent frame capture.
        /// </summary>
        public int PreviousBytesReceived { get { return _PreviousBytesReceived; } }

        /// <summary>
        /// Elapsed time since the beginning of the latest frame capture.
        /// </summary>
        public double CurrentReceiveTimeMsec { get { return _ReceiveStopWatch.ElapsedMilliseconds; } }

        /// <summary>
        /// Elapsed time since the beginning of the most recent frame capture.
        /// </summary>
        public double PreviousReceiveTimeMsec { get { return _PreviousReceiveTimeMsec; } }

        /// <summary>
        /// Framing information used to track number of frames lost or received at the application application interface.
        /// </summary>
        public CapturePortInfo PortInfo { get { return _PortInfo; } }

        /// <summary>
        /// Class constructor
        /// </summary>
        public BenewakeCapturePort()
        {
            // Note - all socket-related definition and initialization is performed in the connect function,
            //        for code robustness in case the Connect() fails or needs to be called more than once.

            // Allocate stream and writer pointers
            _RXBufferStream = new System.IO.MemoryStream(_RXBuffer, 0, MAX_RX_BUFFER_LENGTH);
            // The reader shares _RXBuffer with the socket receives, so reading it during a receive
            // sees partly written data.
            _RXBufferReader = new System.IO.BinaryReader(_RXBufferStream);

            // Initialize the receive state to inactive
            _RXState = 0;

            // Establish timeout timer
            _RXTimer.Stop();
            // The timer is created stopped; it only runs once RestartRXTimeout is called after a
            // partial receive.
            _RXTimer.Elapsed += new ElapsedEventHandler(OnRXTimerElapsed);
        }

        /// <summary>
        /// Establishes a communication link to the tof sensor.
        /// </summary>
        /// <param name="sensorIPAddress">IP address of the sensor (Target of the connection)</param>
        /// <param name="hostIPAddress">IP address of this host (Source of the connection)</param>
        /// <param name="capturePortNumber">Port over which to make the connection</param>
        public void Connect(string sensorIPAddress, string hostIPAddress, int capturePortNumber)
        {
            // Describe the remote endpoint to which this object will connect its internal socket 
            // (must specify the port number of interest)
            _RemoteEndPoint = new IPEndPoint(IPAddress.Parse(sensorIPAddress), capturePortNumber);

            // Establish the local Socket connection object
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Set the default receive buffers to hold at least two data capture sets
            _Socket.ReceiveBufferSize = MAX_RX_BUFFER_LENGTH;

            // Causes a 3 second timeout before closing, in case remaining data must be sent or received
            _Socket.LingerState = new LingerOption(true, 3);

            // Initialize framing monitors
            _PortInfo.Reset();
            // Counters restart at every Connect, so FrameNumber counts frames since the latest
            // connection.
            _FrameNumber = 0;

            // Begin connecting to the remote device
            _Socket.BeginConnect(_RemoteEndPoint, OnSocketConnectCallback, _Socket);
        }

        /// <summary>
        /// Begin operation to receive a ranging data capture from the streaming interface with a timeout to receive the entire capture.
        ///
        /// SocketBegin service should be complete quickly; therefore, no additional communication 
        /// request will be allowed during this pending communication operation.
        /// </summary>
        /// <param name="timeoutMsec">Timeout, in milliseconds</param>
        public void StartReceiveExportedData(int timeoutMsec)
        {
            // _Socket is null after Disconnect or a failed connection, so this returns quietly then.
            if (_Socket == null || !_Socket.Connected)
                return;

            // Each call starts a new frame at offset 0, discarding any partial data still held in
            // _RXBuffer.
            _RXBufferLength = 0;

            // Prepare the port to receive a data capture
            _PortInfo.OpenFrame();

            // Attempt to receive the entire data capture
            _Socket.BeginReceive(_RXBuffer, 0, TOF3DLibrary.BenewakeCapture.CAPTURE_SIZE_BYTES, SocketFlags.None, OnSocketReceiveExportedData, _Socket);
        }

        /// <summary>
        /// Closes the communication link to the sensor.
        /// </summary>
        /// <param name="normalDisconnectRequested">True if the disconnection was requested by the user</param>
        public void Disconnect(bool normalDisconnectRequested = false)
        {


            // stop comm timer
            _RXTimer.Stop();

            // Terminate the local socket connection object
            if (_Socket != null)
            {
                // Shutdown is only valid on a connected socket; Dispose alone is used otherwise.
                if (_Socket.Connected)
                    _Socket.Shutdown(SocketShutdown.Both);
                _Socket.Dispose();

                // Clearing the field makes IsConnected report false and lets Connect build a fresh
                // socket.
                _Socket = null;
            }
        }

        #endregion

        #region Socket Callback Handlers


        /// <summary>
        /// Completion callback to initiate the process of confirming the connection to the device and
        /// requesting the streamed data captures.
        /// </summary>
        /// <param name="ar">Async result object</param>
        private void OnSocketConnectCallback(IAsyncResult ar)
        {
            // The sensor expects a fixed-length command, so both commands are space-padded to the
            // same 50 characters.
            byte[] cmd;
            // Only the first 4 bytes are used, for the enableFeatures reply.
            byte[] recBytes = new byte[10];


            try
            {
                // Complete the connection
                Socket socket = (Socket)ar.AsyncState;
                

                // The socket is taken from AsyncState because _Socket may already have been
                // replaced or cleared by another Connect or Disconnect.
                if (!socket.Connected)
                {
                    // Disconnect before raising the event so handlers see IsConnected as false.
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                    return;
                }

                // Send the preliminary commands to enable the features needed
                cmd = Encoding.UTF8.GetBytes("enableFeatures 131072                             "); // space padding to fix the command string size

                // Send the enableFeatures command and confirm that it is sent
                if (_Socket.Send(cmd, cmd.Length, SocketFlags.None) < cmd.Length)
                {
                    // A short send means the sensor got only part of the padded command, so the
                    // connection is treated as failed.
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                    return;
                }

                // Get the 4-byte response to the enableFeatures request
                if (_Socket.Receive(recBytes, 0, 4, SocketFlags.None) != 4)
                {
                    // A single Receive may return fewer than 4 bytes even on a healthy link; any
                    // short reply is treated as a failed connection here.
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                    return;
                }

                // send the primary command
                cmd = Encoding.UTF8.GetBytes("getDistanceAndAmplitudeSorted                     "); // space padding to fix the command string size


                // Send the command and confirm that it is sent
                if (_Socket.Send(cmd, cmd.Length, SocketFlags.None) < cmd.Length)
                {
                    // Once this command is sent, the sensor streams frames that
                    // StartReceiveExportedData reads.
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                    return;
                }

                FireEvent_StateUpdated(CommandPortEventType.CONNECTED);
            }
            catch (Exception)
            {
                // This path raises CONNECTION_FAILED without calling Disconnect, so the socket is
                // left open.
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }
        }


        /// <summary>
        /// Completion callback to receive a depth capture from the streaming socket
        /// </summary>
        /// <param name="ar">Async result object</param>
        private void OnSocketReceiveExportedData(IAsyncResult ar)
        {
            // Any exception, including ObjectDisposedException after Disconnect, ends in the
            // DISCONNECTED path below.
            try
            {
                // Cancel the rx timeout
                _RXTimer.Stop();

                // Establish a client dialog channel to the Socket connection that returned the request
                Socket socket = (Socket)ar.AsyncState;

                // Complete the receive transaction on this socket
                int byteCount = socket.EndReceive(ar);

                // EndReceive returns 0 when the peer has closed the connection; that case ends the
                // receive chain and is reported as a disconnection.
                if (byteCount > 0)
                {
                    _RXBufferLength += byteCount;

                    // The stopwatch starts on the first bytes of a frame and keeps running across
                    // the partial receives that follow.
                    if (!_ReceiveStopWatch.IsRunning)
                        _ReceiveStopWatch.Restart();

                    // TCP can split a frame across any number of receives, so bytes accumulate
                    // until the full 46083 have arrived.
                    if (_RXBufferLength < TOF3DLibrary.BenewakeCapture.CAPTURE_SIZE_BYTES)
                    {
                        // Restart the expiration timer for time remaining on the capture
                        RestartRXTimeout(2, 5000);

                        // Start reception of the remainder of the data capture , there should be no extra header in benewake datagram
                        socket.BeginReceive(_RXBuffer, _RXBufferLength, TOF3DLibrary.BenewakeCapture.CAPTURE_SIZE_BYTES - _RXBufferLength,
                                            SocketFlags.None, OnSocketReceiveExportedData, _Socket);
                    }
                    else
                    {                        
                        // Stopped before reading elapsed time so the frame time excludes the copy
                        // and event handling below.
                        _ReceiveStopWatch.Stop();

                        // The stopwatch is left stopped, so the next frame's first receive
                        // restarts it from zero.
                        _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                        _PreviousBytesReceived = _RXBufferLength;

                        // Reset the rx timeout service monitor and let user know the capture is available
                        _RXState = 5;

                        // Make our received data available to the caller
                        lock (_RXDataLock)
                        {
                            // The copy into _RXData lets the next frame be received into _RXBuffer
                            // while callers read the completed one.
                            _RXDataLength = _RXBufferLength;
                            Array.Copy(_RXBuffer, 0, _RXData, 0, _RXDataLength);
                            _FrameNumber++;
                        }

                        // Notify received frame event
                        _PortInfo.CloseFrame();

                        // Send the message to the server program with the received data                    
                        FireEvent_StateUpdated(CommandPortEventType.DATA_EXPORT_COMPLETED);
                    }
                }
                else
                {
                    _ReceiveStopWatch.Stop();
                    _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                    _PreviousBytesReceived = _RXBufferLength;
                    FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
                    PortInfo.AbortFrame();
                }

            }
            catch (Exception)
            {
                // Failure records timing and size of the partial frame the same way a completed
                // frame would.
                _ReceiveStopWatch.Stop();
                _PreviousReceiveTimeMsec = _ReceiveStopWatch.ElapsedMilliseconds;
                _PreviousBytesReceived = _RXBufferLength;
                FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
                // Abort leaves the frame counted as started but not completed, which
                // TotalFramesLost reflects.
                PortInfo.AbortFrame();
            }
        }
        #endregion

        #region Timeout Callback Handlers


        /// <summary>
        /// Service timer callback
        /// </summary>
        /// <param name="sender">Object from which the callback is generated</param>
        /// <param name="e">Arguments describing the event that caused the callback, if any</param>
        private void OnRXTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Each timeout reports at most once; the timer is only rearmed by RestartRXTimeout.
            _RXTimer.Stop();

            // The switch reads the state as it was when the timer last started, so it names the
            // stage at which data stopped arriving.
            switch (_RXState)
            {
                // Stray R timeouts allowed - do nothing
                default:
                // Unknown states fall through with idle and completed, which report nothing.
                case 0:
                case 5:
                    break;

                // Any rX timeout caused the comm channel to be lost as frames on it were discarded
                // depending on the stage of receipt
                case 1:
                    // Only RestartRXTimeout sets the state, and it is only ever called with 2, so
                    // this message and the others except state 2 are not reached.
                    PortInfo.SetPortError("Timeout: No Header Received From Sensor");
                    FireEvent_StateUpdated(CommandPortEventType.RECEIVE_TIMEOUT);
                    break;

                case 2:
                    PortInfo.SetPortError("Timeout: Partial Header Received From Sensor");
                    FireEvent_StateUpdated(CommandPortEventType.RECEIVE_TIMEOUT);
                    break;

                case 3:
                    PortInfo.SetPortError("Timeout: No Payload Received From Sensor");
                    FireEvent_StateUpdated(CommandPortEventType.RECEIVE_TIMEOUT);
                    break;

                case 4:
                    PortInfo.SetPortError("Timeout: Partial Payload Received From Sensor");
                    FireEvent_StateUpdated(CommandPortEventType.RECEIVE_TIMEOUT);
                    break;
            }
        }

        #endregion

        #region Public Method Implementations

        /// <summary>
        /// Reads the sensor image data from the port by copying the data buffer
        /// </summary>
        /// <param name="dataBuffer">Buffer to which the raw byte stream is to be copied (minimum size = DataPayloadExpectedBytes)</param>
        /// <param name="dataLength">Length of the buffer into which the data was copied</param>
        /// <returns>True if success</returns>
        public bool ReadData(byte[] dataBuffer, ref int dataLength)
        {
            // This check runs outside the lock, so it reads _RXDataLength without synchronization.
            if (_RXDataLength <= 0)
            {
                dataLength = 0;
                return false;
            }

                // dataBuffer must hold at least _RXDataLength bytes, or Array.Copy throws
                // ArgumentException.
                lock (_RXDataLock)
                {
                    Array.Copy(_RXData, dataBuffer, _RXDataLength);
                    dataLength = _RXDataLength;

                }


                return true;
        }

        #endregion
    }
}

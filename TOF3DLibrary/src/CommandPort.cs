namespace TOF3DLibrary
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Timers;

    /// <summary>
    /// Provides a client command port interface to a remote TOF camera
    /// </summary>
    public class CommandPort
    {
        #region Private Definitions

        //----------------------
        // Port-related

        private Socket _Socket;
        /// <summary>
        /// Kept for the lifetime of the connection attempt that created it.
        /// </summary>
        private IPEndPoint _RemoteEndPoint;


        // Note - high-speed streaming capture data may be received in payloads that do not align 1:1 with data captures, so
        // these buffers must be big enough to handle partial data captures in addition to queue buffer allowances.
        private static readonly int MAX_TX_BUFFER_LENGTH = 10000;
        /// <summary>
        /// 500000 bytes bounds every response; a request whose expected byte count exceeds it makes
        /// BeginReceive throw.
        /// </summary>
        private static readonly int MAX_RX_BUFFER_LENGTH = 500000;

        /// <summary>
        /// Set from the writer's position after each command is serialized.
        /// </summary>
        private int _TXBufferLength;
        private byte[] _TXBuffer = new byte[MAX_TX_BUFFER_LENGTH];
        private readonly System.IO.MemoryStream _TXMemoryStream;
        private readonly System.IO.BinaryWriter _TXByteWriter;



        private int _RXBufferLength;
        /// <summary>
        /// Set by each request before sending and read by its receive callbacks; only one request
        /// can be in flight at a time, since a new request overwrites it and the shared buffer.
        /// </summary>
        private int _RXExpectedByteCount;
        private byte[] _RXBuffer = new byte[MAX_RX_BUFFER_LENGTH];
        private readonly System.IO.MemoryStream _RXMemoryStream;
        private readonly System.IO.BinaryReader _RXByteReader;

        // Default port number over which commands are exchanged
        public static readonly int DEFAULT_PORT_NUMBER = 50660;



        #endregion

        #region Public Property, Accessor, and Event Definitions


        public event EventHandler<CommandPortEventArgs> Updated;

        private void FireEvent_StateUpdated(CommandPortEventType eventType)
        {
            EventHandler<CommandPortEventArgs> handler = this.Updated;

            if (eventType == CommandPortEventType.GRAYSCALE_IMAGE_RECEIVED)
            {
                if (handler != null)
                {
                    // The event carries _RXBuffer itself, so its contents change as soon as the
                    // next request starts clearing and receiving.
                    handler(this, new CommandPortEventArgs(eventType, _RXBuffer, _RXBufferLength, 1000));
                }
                return;
            }

            if (eventType == CommandPortEventType.DCS_FRAMES_RECEIVED)
            {
                if (handler != null)
                {
                    handler(this, new CommandPortEventArgs(eventType, _RXBuffer, _RXBufferLength, 1000));
                }
                return;
            }

            if (handler != null)
            {
                // Every other event type is raised with no data.
                handler(this, new CommandPortEventArgs(eventType, null, 0, 1000));
            }
        }

        #endregion

        #region Class Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        public CommandPort()
        {
            // Note - all socket-related definition and initialization is performed in the connect function,
            //        for code robustness in case the Connect() fails or needs to be called more than once.

            // Allocate stream and writer pointers
            _TXMemoryStream = new System.IO.MemoryStream(_TXBuffer, 0, MAX_TX_BUFFER_LENGTH);
            // Writes go straight into _TXBuffer, so the send uses whatever the writer last put
            // there.
            _TXByteWriter = new System.IO.BinaryWriter(_TXMemoryStream);
            _RXMemoryStream = new System.IO.MemoryStream(_RXBuffer, 0, MAX_RX_BUFFER_LENGTH);
            _RXByteReader = new System.IO.BinaryReader(_RXMemoryStream);


        }

        #endregion


        #region Public Method Implementations

        /// <summary>
        /// Establishes the communication channel over which interface commands are sent to and from the remote host.
        /// The communication must be established prior to any other communication operation.
        /// ConnectBegin service should be complete quickly; therefore, no additional communication 
        /// request will be allowed during this operation.
        /// </summary>
        /// <param name="ipAddress">IP address of the sensor (Target of the connection)</param>
        /// <param name="capturePortNumber">Port over which to make the command connection</param>
        public void Connect(string ipAddress, int capturePortNumber)
        {
            // Describe the remote endpoint to which this object will connect its internal socket 
            // (must specify the port number of interest)
            _RemoteEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), capturePortNumber);

            // Establish the local Socket connection object
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Set the default receive buffers to hold at least two data capture sets
            _Socket.ReceiveBufferSize = MAX_RX_BUFFER_LENGTH;

            // Causes a 3 second timeout before closing, in case remaining data must be sent or received
            _Socket.LingerState = new LingerOption(true, 3);

            // Begin connecting to the remote device
            _Socket.BeginConnect(_RemoteEndPoint, OnSocketConnectCallback, _Socket);
        }

        /// <summary>
        /// The reply is read as 2 bytes and its contents are not checked before
        /// SET_3D_GAIN_VALUE_COMPLETED is raised.
        /// </summary>
        public void Set3DGainValue(string gainValue)
        {
            // _Socket is null before Connect and after Disconnect, so the request returns then.
            if (_Socket == null || !_Socket.Connected)
                return;

            // reset the   buffer
            for (int i = 0; i < _RXBuffer.Length; i++)
                _RXBuffer[i] = 0;

            // Elements of the transfer variables
            _RXBufferLength = 0;
            // Must be set before BeginSend, since the send callback reads it to size the receive.
            _RXExpectedByteCount = 2;


            // serialize; line breaks are stripped so the value cannot start another command
            string safeGainValue = (gainValue ?? "").Replace("\r", "").Replace("\n", "");
            // Despite the method name, the command sent is setIntegrationTime3D.
            byte[] cmdBytesSet3DIntegrationTime = Encoding.ASCII.GetBytes("setIntegrationTime3D " + safeGainValue);
            byte eol = 0x0A;
            // Rewinding overwrites the previous command; each command ends with a single line
            // feed.
            _TXByteWriter.BaseStream.Position = 0;
            _TXByteWriter.Write(cmdBytesSet3DIntegrationTime, 0, cmdBytesSet3DIntegrationTime.Length);
            _TXByteWriter.Write(eol);
            // Position after writing equals the command length plus the line feed, for example 11
            // + 1 = 12 bytes for getBWSorted.
            _TXBufferLength = Convert.ToInt32(_TXByteWriter.BaseStream.Position);


            _Socket.BeginSend(_TXBuffer, 0, _TXBufferLength, SocketFlags.None, OnSocketSendCallbackSet3DGainValue, _Socket);

        }

        public void GetGrayscaleData(int expectedRows, int expectedColumns)
        {
            // Elements of the transfer variables
            if (_Socket == null || !_Socket.Connected)
                return;

            // reset the   buffer
            for (int i = 0; i < _RXBuffer.Length; i++)
                _RXBuffer[i] = 0;


            _RXBufferLength = 0;
            // Two bytes per pixel; for example 24 rows by 320 columns expects 15360 bytes.
            _RXExpectedByteCount = 2 * expectedRows * expectedColumns;


            // serialize
            byte[] cmdBytesGetGrayscaleData = Encoding.ASCII.GetBytes("getBWSorted");
            byte eol = 0x0A;
            _TXByteWriter.BaseStream.Position = 0;
            _TXByteWriter.Write(cmdBytesGetGrayscaleData, 0, cmdBytesGetGrayscaleData.Length);
            _TXByteWriter.Write(eol);
            _TXBufferLength = Convert.ToInt32(_TXByteWriter.BaseStream.Position);

            _Socket.BeginSend(_TXBuffer, 0, _TXBufferLength, SocketFlags.None, OnSocketSendCallbackGetGrayscaleData, _Socket);
        }

        public void GetDCSData(int expectedRows, int expectedColumns)
        {
            // Elements of the transfer variables
            if (_Socket == null || !_Socket.Connected)
                return;

            // reset the   buffer
            for (int i = 0; i < _RXBuffer.Length; i++)
                _RXBuffer[i] = 0;


            _RXBufferLength = 0;
            // Eight bytes per pixel; for example 24 rows by 320 columns expects 61440 bytes,
            // within the 500000-byte buffer.
            _RXExpectedByteCount = 8 * expectedRows * expectedColumns;

            // serialize
            byte[] cmdBytesSet3DGainValue = Encoding.ASCII.GetBytes("getDCSSorted");
            byte eol = 0x0A;
            _TXByteWriter.BaseStream.Position = 0;
            _TXByteWriter.Write(cmdBytesSet3DGainValue, 0, cmdBytesSet3DGainValue.Length);
            _TXByteWriter.Write(eol);
            _TXBufferLength = Convert.ToInt32(_TXByteWriter.BaseStream.Position);


            _Socket.BeginSend(_TXBuffer, 0, _TXBufferLength, SocketFlags.None, OnSocketSendCallbackGetDCSData, _Socket);
        }

        /// <summary>
        /// Closes the communication link to the sensor.
        /// </summary>
        public void Disconnect()
        {

            // Terminate the local socket connection object
            if (_Socket != null)
            {
                // Shutdown is only valid on a connected socket; Dispose alone is used otherwise.
                if (_Socket.Connected)
                    _Socket.Shutdown(SocketShutdown.Both);
                _Socket.Dispose();

                // Clearing the field makes IsConnected false; the public request methods then
                // return without sending.
                _Socket = null;
            }
        }

        #endregion

        #region Socket Callback Handlers

        /// <summary>
        /// Completion callback to confirm the connection to the device.
        /// </summary>
        /// <param name="ar">Async result object</param>
        private void OnSocketConnectCallback(IAsyncResult ar)
        {


            try
            {
                // Complete the connection
                Socket socket = (Socket)ar.AsyncState;

                // The socket is taken from AsyncState because _Socket may have been replaced by a
                // later Connect.
                if (!socket.Connected)
                {
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                    return;
                }

                FireEvent_StateUpdated(CommandPortEventType.CONNECTED);
            }
            catch (Exception)
            {
                // Unlike the capture port, this failure path disconnects before raising
                // CONNECTION_FAILED.
                Disconnect();
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }
        }


        /// <summary>
        /// Only checks Connected; the send result is never completed with EndSend, so a partial
        /// send goes unnoticed.
        /// </summary>
        private void OnSocketSendCallbackSet3DGainValue(IAsyncResult ar)
        {
            try
            {
                // Check to see if the device is connected
                if (!((Socket)ar.AsyncState).Connected)
                {
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                    return;
                }

                // Otherwise, prepare to receive the command response buffer
                _Socket.BeginReceive(_RXBuffer, 0, _RXExpectedByteCount, SocketFlags.None, OnSocketReceiveCallbackSet3DGainValue, _Socket);
            }
            catch (Exception)
            {
                Disconnect();
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }
        }


        private void OnSocketSendCallbackGetGrayscaleData(IAsyncResult ar)
        {
            try
            {
                // Check to see if the device is connected
                if (!((Socket)ar.AsyncState).Connected)
                {
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                    return;
                }
                // Otherwise, prepare to receive the command response buffer
                _Socket.BeginReceive(_RXBuffer, 0, _RXExpectedByteCount, SocketFlags.None, OnSocketReceiveCallbackGetGrayscaleData, _Socket);

            }
            catch (Exception)
            {
                Disconnect();
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }
        }

        private void OnSocketSendCallbackGetDCSData(IAsyncResult ar)
        {
            try
            {
                // Check to see if the device is connected
                if (!((Socket)ar.AsyncState).Connected)
                {
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                    return;
                }

                // Otherwise, prepare to receive the command response buffer
                _Socket.BeginReceive(_RXBuffer, 0, _RXExpectedByteCount, SocketFlags.None, OnSocketReceiveCallbackGetDCSData,
                                     _Socket);
            }
            catch (Exception)
            {
                Disconnect();
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
            }
        }



        private void OnSocketReceiveCallbackSet3DGainValue(IAsyncResult ar)
        {
            try
            {
                // Establish a client dialog channel to the Socket connection that returned the request
                Socket socket = (Socket)ar.AsyncState;

                // Complete the receive transaction on this socket
                int byteCount = socket.EndReceive(ar);

                // A zero-byte receive means the peer closed the connection; the port is then
                // disconnected and DISCONNECTED is raised.
                if (byteCount > 0)
                {
                    _RXBufferLength += byteCount;

                    // TCP may deliver the reply in pieces, so receiving continues until the
                    // expected count is reached.
                    if (_RXBufferLength < _RXExpectedByteCount)
                    {
                        socket.BeginReceive(_RXBuffer, _RXBufferLength, _RXExpectedByteCount - _RXBufferLength,
                                            SocketFlags.None, OnSocketReceiveCallbackSet3DGainValue, _Socket);
                    }
                    else
                    {
                        // Confirm the reader is pointed at the beginning of the data
                        _RXByteReader.BaseStream.Position = 0;

                        // Notify the completion of the image data reception process
                        FireEvent_StateUpdated(CommandPortEventType.SET_3D_GAIN_VALUE_COMPLETED);
                    }
                }
                else
                {
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
                }
            }
            catch (Exception)
            {
                Disconnect();
                FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
            }
        }

        /// <summary>
        /// Same accumulation as the gain reply, but over 2 bytes per pixel.
        /// </summary>
        private void OnSocketReceiveCallbackGetGrayscaleData(IAsyncResult ar)
        {
            try
            {
                // Establish a client dialog channel to the Socket connection that returned the request
                Socket socket = (Socket)ar.AsyncState;

                // Complete the receive transaction on this socket
                int byteCount = socket.EndReceive(ar);

                if (byteCount > 0)
                {
                    _RXBufferLength += byteCount;

                    // The remaining count never exceeds the expected total, so receives cannot
                    // overrun it.
                    if (_RXBufferLength < _RXExpectedByteCount)
                    {
                        socket.BeginReceive(_RXBuffer, _RXBufferLength, _RXExpectedByteCount - _RXBufferLength,
                                            SocketFlags.None, OnSocketReceiveCallbackGetGrayscaleData, _Socket);
                    }
                    else
                    {
                        // Confirm the reader is pointed at the beginning of the data
                        _RXByteReader.BaseStream.Position = 0;

                        // Notify the completion of the image data reception process
                        FireEvent_StateUpdated(CommandPortEventType.GRAYSCALE_IMAGE_RECEIVED);
                    }
                }
                else
                {
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
                }
            }
            catch (Exception)
            {
                Disconnect();
                FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
            }
        }

        /// <summary>
        /// Same accumulation as the grayscale reply, with 8 bytes per pixel.
        /// </summary>
        private void OnSocketReceiveCallbackGetDCSData(IAsyncResult ar)
        {
            try
            {
                // Establish a client dialog channel to the Socket connection that returned the request
                Socket socket = (Socket)ar.AsyncState;

                // Complete the receive transaction on this socket
                int byteCount = socket.EndReceive(ar);

                if (byteCount > 0)
                {
                    _RXBufferLength += byteCount;

                    if (_RXBufferLength < _RXExpectedByteCount)
                    {
                        socket.BeginReceive(_RXBuffer, _RXBufferLength, _RXExpectedByteCount - _RXBufferLength,
                                            SocketFlags.None, OnSocketReceiveCallbackGetDCSData, _Socket);
                    }
                    else
                    {
                        // Confirm the reader is pointed at the beginning of the data
                        _RXByteReader.BaseStream.Position = 0;

                        // Notify the completion of the image data reception process
                        FireEvent_StateUpdated(CommandPortEventType.DCS_FRAMES_RECEIVED);
                    }
                }
                else
                {
                    Disconnect();
                    FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
                }
            }
            catch (Exception)
            {
                Disconnect();
                FireEvent_StateUpdated(CommandPortEventType.DISCONNECTED);
            }
        }

        #endregion

        #region Public Accessor Properties

        /// <summary>
        /// Indicates whether or not the streaming interface has been properly established with the remote device
        /// </summary>
        public bool IsConnected
        {
            // Socket.Connected reflects the last I/O operation, so it can stay true until a later
            // send or receive fails.
            get { return ((_Socket != null) && (_Socket.Connected)); }
        }

        #endregion
    }
}

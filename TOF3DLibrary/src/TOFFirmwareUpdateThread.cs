/*
 * Uploads a firmware image to one device over TCP on a background thread and exposes its progress
 * and outcome for polling. Run starts ThreadBody, which connects, sends a text header with the
 * payload length and a CRC32, waits for an "OK\r\n" reply, sends the raw payload, and waits for a
 * second "OK\r\n". Each stage advances _CompletedSteps toward _TotalSteps so a caller can draw a
 * progress bar. A failure at any stage shuts the socket, sets OperationSuccess false and
 * OperationFinished true, and ends the thread, so OperationFinished marks the result as final.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TOF3DLibrary
{
    public class TOFFirmwareUpdateThread
    {
        #region [ Properties ]

        /// <summary>
        /// Idle time before the first keepalive probe and gap between probes, in milliseconds; the
        /// constructor copies them into keepAliveValues, so changing them later affects only
        /// instances built afterwards.
        /// </summary>
        public static UInt32 KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC = 10000;
        public static UInt32 KEEP_ALIVE_INTERVAL_MSEC = 6000;
        /// <summary>
        /// Sizes both the socket receive buffer and _RxBuffer; only the first four bytes of each
        /// reply are ever checked.
        /// </summary>
        public static int MAXIMUM_BUFFER_LENGTH = 1000;
        private byte[] _RxBuffer = new byte[MAXIMUM_BUFFER_LENGTH];
        /// <summary>
        /// Three 32-bit values in the layout IOControl expects for KeepAliveValues: enable flag,
        /// idle time, probe interval.
        /// </summary>
        private byte[] keepAliveValues = new byte[12];

        // Initialize Socket connection variable and buffer
        public readonly string IPAddress = "";
        public readonly int PortNumber;
        private Thread _Thread;
        private bool _OperationFinished;
        private bool _OperationSuccess;
        private Socket _Socket;
        private SocketError socketErrorCode;
        private int bytesSent;
        private int bytesReceived;
        /// <summary>
        /// Whole firmware image, sent in one Send call; its length and CRC32 also go into the
        /// upload header.
        /// </summary>
        public readonly byte[] FirmwarePayloadBytes;
        /// <summary>
        /// Progress counters read by other threads; ThreadBody sets _TotalSteps to 7 when it
        /// starts, so both read 0 before the thread runs.
        /// </summary>
        private int _CompletedSteps;
        private int _TotalSteps;
        #endregion

        #region [ Initialization ]
        /// <summary>
        /// Only fills keepAliveValues and stores the target and payload; no socket work happens
        /// until Run.
        /// </summary>
        public TOFFirmwareUpdateThread(string threadID, string ipAddress, int portNumber, Byte[] firmwarePayloadBytes)
        {
            // Keepalive timeout
            var bw = new BinaryWriter(new MemoryStream(keepAliveValues, 0, 12));
            // BinaryWriter writes each UInt32 little-endian into the 12-byte array; the first
            // value, 1, turns keepalive on.
            bw.Write(Convert.ToUInt32(1));                            // on or off
            bw.Write(KEEP_ALIVE_ACTIVITY_TIMEOUT_MSEC);               // keepalivetime (in ms)
            bw.Write(KEEP_ALIVE_INTERVAL_MSEC);                       // keepaliveinterval (in ms)

            IPAddress = ipAddress;
            PortNumber = portNumber;
            FirmwarePayloadBytes = firmwarePayloadBytes;
        }
        #endregion

        #region [ Operation ]
        public void Run()
        {
            // Starts ThreadBody on a new foreground thread and returns at once; callers poll
            // OperationFinished, OperationSuccess and the step counters.
            _Thread = new Thread(() => ThreadBody());
            _Thread.Start();
        }

        /// <summary>
        /// Set true on every exit from ThreadBody, always after OperationSuccess has been set, so
        /// once this reads true OperationSuccess holds the final result.
        /// </summary>
        public bool OperationFinished
        {
            get
            {
                return _OperationFinished;
            }
        }

        public bool OperationSuccess
        {
            get
            {
                return _OperationSuccess;
            }
        }

        public int CompletedSteps
        {
            get
            {
                return _CompletedSteps;
            }
        }

        public int TotalSteps
        {
            get
            {
                return _TotalSteps;
            }
        }

        /// <summary>
        /// Runs the upload protocol in order; each step either advances _CompletedSteps or closes
        /// the socket, marks the operation finished and failed, and returns.
        /// </summary>
        private void ThreadBody()
        {
            _CompletedSteps = 0;
            // Seven stages: connect, build header, send header, header acknowledged, send payload,
            // payload acknowledged, close.
            _TotalSteps = 7;

            // Initialize Socket connection variable and buffer
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _Socket.ReceiveBufferSize = MAXIMUM_BUFFER_LENGTH;

            // Set Linger false, else sockets end up in FIN_WAIT2 state & cannot be released even after closing them
            _Socket.LingerState = new System.Net.Sockets.LingerOption(false, 0);

            // Set keepalive parameters
            if (Debugger.IsAttached == true)
            {
                // With a debugger attached keepalive is turned off entirely; otherwise the idle
                // time and interval from keepAliveValues are applied through IOControl.
                _Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, false);
            }
            else
            {
                _Socket.IOControl(IOControlCode.KeepAliveValues, keepAliveValues, null);
            }

            // Set 15 second send and receive timeouts
            _Socket.SendTimeout = 15000;
            // Blocking Send and Receive calls throw after 15 seconds, and the catch blocks below
            // turn that into a failed result.
            _Socket.ReceiveTimeout = 15000;

            try
            {
                // IPAddress.Parse throws on a malformed address string; that is caught here as
                // well and reported as failure.
                _Socket.Connect(System.Net.IPAddress.Parse(IPAddress), PortNumber);
            }
            catch (Exception)
            {
                if (_Socket.Connected == true)
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                }

                _OperationSuccess = false;
                _OperationFinished = true;
                return;
            }

            _CompletedSteps++;

            // Generate CRC32 value

            uint dwCRC = BannerCommandPort.GetCRC32(FirmwarePayloadBytes, (uint)FirmwarePayloadBytes.Length);

            // Header text: a 40000-byte image with CRC 12345 becomes "Upload FWUPDATE 40000 12345"
            // followed by Environment.NewLine, with the CRC printed as an unsigned decimal.
            string szMsg = "Upload ";
            szMsg += "FWUPDATE";
            szMsg += " ";
            szMsg += FirmwarePayloadBytes.Length.ToString();
            szMsg += " ";
            szMsg += dwCRC.ToString();
            szMsg += Environment.NewLine;

            _CompletedSteps++;

            try
            {
                Byte[] bytes = Encoding.UTF8.GetBytes(szMsg);
                // A short send counts as failure; socketErrorCode is captured, but only the byte
                // count decides.
                bytesSent = _Socket.Send(bytes, 0, bytes.Length, SocketFlags.None, out socketErrorCode);

                if (bytesSent != bytes.Length)
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                    _Socket.Close();
                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }
            }
            catch (Exception)
            {
                // Shutdown can throw when the connection is already broken, so it is wrapped on
                // its own to make sure Close and the result flags still run.
                try
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                _Socket.Close();
                _OperationSuccess = false;
                _OperationFinished = true;
                return;
            }

            _CompletedSteps++;

            try
            {
                // A single Receive is taken as the whole reply; its first four bytes must be 'O',
                // 'K', CR, LF and anything after them is ignored.
                bytesReceived = _Socket.Receive(_RxBuffer, SocketFlags.None);

                // Fewer than four bytes, including 0 when the peer closed the connection, counts
                // as failure.
                if (bytesReceived < 4)
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                    _Socket.Close();
                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }

                if ((_RxBuffer[0] != 'O') ||
                    (_RxBuffer[1] != 'K') ||
                    (_RxBuffer[2] != '\r') ||
                    (_RxBuffer[3] != '\n'))
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                    _Socket.Close();
                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }
            }
            catch (Exception)
            {
                try
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                _Socket.Close();
                _OperationSuccess = false;
                _OperationFinished = true;
                return;
            }

            _CompletedSteps++;


            try
            {
                // The header has been acknowledged, so the device now expects the byte count
                // announced in it.
                bytesSent = _Socket.Send(FirmwarePayloadBytes, 0, FirmwarePayloadBytes.Length, SocketFlags.None, out socketErrorCode);

                if (bytesSent != FirmwarePayloadBytes.Length)
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                    _Socket.Close();
                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }
            }
            catch (Exception)
            {
                try
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                _Socket.Close();
                _OperationSuccess = false;
                _OperationFinished = true;
                return;
            }

            _CompletedSteps++;

            try
            {
                // Second acknowledgement, with the same four-byte check as after the header; it is
                // the only confirmation that the device took the payload.
                bytesReceived = _Socket.Receive(_RxBuffer, SocketFlags.None);

                if (bytesReceived < 4)
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                    _Socket.Close();
                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }

                if ((_RxBuffer[0] != 'O') ||
                    (_RxBuffer[1] != 'K') ||
                    (_RxBuffer[2] != '\r') ||
                    (_RxBuffer[3] != '\n'))
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                    _Socket.Close();
                    _OperationSuccess = false;
                    _OperationFinished = true;
                    return;
                }
            }
            catch (Exception)
            {
                try
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                _Socket.Close();
                _OperationSuccess = false;
                _OperationFinished = true;
                return;
            }


            _CompletedSteps++;

            // Gracefully Terminate
            if (_Socket != null)
            {
                // Only a still-connected socket is shut down and closed; _Socket is cleared either
                // way.
                if (_Socket.Connected == true)
                {
                    try
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                        _Socket.Close();
                    }
                    catch (Exception)
                    {
                    }
                }

                _Socket = null;
            }

            // The counter reaches 7 here; the assignment that follows pins it to _TotalSteps so a
            // finished upload shows a full bar.
            _CompletedSteps++;

            // Complete progress bar
            _CompletedSteps = _TotalSteps;

            // Node operation success
            _OperationSuccess = true;
            // Set last, so a poller that sees Finished also sees Success true.
            _OperationFinished = true;
        }

        #endregion
    }
}

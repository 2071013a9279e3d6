using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TOF3DLibrary
{
    /// <summary>
    /// The sensor's text command channel over TCP (port 32000). Each command is one ASCII line
    /// ending in CR LF, and the sensor answers each with one line: the value for a get, "OK" for
    /// a set or do, or one of ERROR_RESPONSES. Binary uploads send "Upload location length crc",
    /// wait for "OK", send the bytes and wait for a second "OK".
    /// </summary>
    public class BannerCommandPort : ICommandPort
    {
        /// <summary>
        /// Replies with which the sensor rejects a command.
        /// </summary>
        public static readonly string[] ERROR_RESPONSES = {
            "INVALID ARGS", "UNKNOWN ERROR", "VALUE OUT OF RANGE", "INVALID COMMAND", "TARGET OBJECT NOT FOUND",
            "SYSTEM BUSY", "NOT SUPPORTED", "FAILED UPLOAD", "FAILED EEPROM SAVE", "COMMAND NOT FOUND" };

        public event EventHandler<CommandPortEventArgs> Updated;
        public event EventHandler<CommandOperationEventArgs> CommandOperationEvent;

        private readonly object _ExchangeLock = new object();
        private readonly System.Collections.Concurrent.ConcurrentQueue<Action> _PendingEvents = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        private Socket _Socket;
        private int _CommandResponseTimeoutMsec = 5000;
        private volatile bool _IsBusy;
        private volatile bool _UploadBytesActive;

        public int ProtocolVersion { get; set; }

        public string DevicePartNumber { get; private set; } = "";

        #region Connection

        /// <summary>
        /// Connects in the background, then reads the protocol version and reports it through
        /// Updated as COMMAND_READ of DEVICE_PROTOCOL. A failed connect raises CONNECTION_FAILED.
        /// </summary>
        public void Connect(string sensorIPAddress, string hostIPAddress, int capturePortNumber)
        {
            Disconnect();
            ThreadPool.QueueUserWorkItem(state =>
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    if (!String.IsNullOrEmpty(hostIPAddress))
                    {
                        socket.Bind(new IPEndPoint(IPAddress.Parse(hostIPAddress), 0));
                    }
                    socket.Connect(IPAddress.Parse(sensorIPAddress), capturePortNumber);
                }
                catch (Exception)
                {
                    socket.Close();
                    FireUpdated(new CommandPortEventArgs(CommandPortEventType.CONNECTION_FAILED));
                    RaisePendingEvents();
                    return;
                }
                lock (_ExchangeLock)
                {
                    _Socket = socket;
                }
                FireUpdated(new CommandPortEventArgs(CommandPortEventType.CONNECTED));
                RaisePendingEvents();

                string response;
                if (ExecuteRawCommand("get protocol", out response))
                {
                    string version = response.TrimEnd('\r', '\n');
                    ProtocolVersion = Convert.ToInt32(version);
                    FireUpdated(new CommandPortEventArgs(CommandPortEventType.COMMAND_READ, new CommandData(CommandOp.READ_OP, CommandObj.DEVICE_PROTOCOL, version)));
                    RaisePendingEvents();
                }
            });
        }

        /// <summary>
        /// Closes the socket; does nothing when the port is not connected.
        /// </summary>
        public void Disconnect()
        {
            Socket socket;
            lock (_ExchangeLock)
            {
                socket = _Socket;
                _Socket = null;
            }
            if (socket == null)
            {
                return;
            }
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            socket.Close();
            FireCommandOperation(CommandOperationType.CLOSED, "", false);
            FireUpdated(new CommandPortEventArgs(CommandPortEventType.DISCONNECTED));
            RaisePendingEvents();
        }

        public bool IsConnected
        {
            get
            {
                Socket socket = _Socket;
                return socket != null && socket.Connected;
            }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
        }

        /// <summary>
        /// Milliseconds to wait for each reply, from 100 to 60000.
        /// </summary>
        public int CommandResponseTimeoutOverrideMsec
        {
            get { return _CommandResponseTimeoutMsec; }
            set { _CommandResponseTimeoutMsec = Math.Max(100, Math.Min(60000, value)); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Sends one command line and waits for its reply line. The reply, with its CR LF, is
        /// handed back even when the sensor rejects the command; false on a rejection, a lost
        /// connection or a timeout.
        /// </summary>
        public bool ExecuteRawCommand(string command, out string response)
        {
            response = "";
            try
            {
                lock (_ExchangeLock)
                {
                    if (!IsConnected)
                    {
                        return false;
                    }
                    _IsBusy = true;
                    try
                    {
                        if (!Send(Encoding.ASCII.GetBytes(command + "\r\n"), command, false))
                        {
                            return false;
                        }
                        string line = ReceiveLine();
                        if (line == null)
                        {
                            return false;
                        }
                        response = line + "\r\n";
                        return Array.IndexOf(ERROR_RESPONSES, line.ToUpper()) < 0;
                    }
                    finally
                    {
                        _IsBusy = false;
                    }
                }
            }
            finally
            {
                RaisePendingEvents();
            }
        }

        /// <summary>
        /// Executes a command and waits for its reply. When data is given, the reply is handed on
        /// in data.CmdRst through Updated as COMMAND_READ.
        /// </summary>
        public bool ExeCmdBlock(string command, CommandData data = null)
        {
            string response;
            bool success = ExecuteRawCommand(command, out response);
            if (success && data != null)
            {
                data.CmdRst = response.TrimEnd('\r', '\n');
                FireUpdated(new CommandPortEventArgs(CommandPortEventType.COMMAND_READ, data));
                RaisePendingEvents();
            }
            return success;
        }

        public bool ExeuteCommand(bool waitForAck, string command, CommandData data = null)
        {
            return waitForAck ? ExeCmdBlock(command, data) : SendCommandWithNoRespose(command);
        }

        /// <summary>
        /// Sends a command line without waiting for a reply.
        /// </summary>
        public bool SendCommandWithNoRespose(string command)
        {
            try
            {
                lock (_ExchangeLock)
                {
                    return IsConnected && Send(Encoding.ASCII.GetBytes(command + "\r\n"), command, false);
                }
            }
            finally
            {
                RaisePendingEvents();
            }
        }

        /// <summary>
        /// Reads the device part number and reports it through Updated as COMMAND_READ of
        /// DEVICE_PART_NUMBER_OBJ; in the background unless waitForResponse is set.
        /// </summary>
        public void GetDevicePartNumber(bool waitForResponse)
        {
            WaitCallback read = state =>
            {
                string response;
                if (ExecuteRawCommand("get devicepn", out response))
                {
                    DevicePartNumber = response.TrimEnd('\r', '\n');
                    FireUpdated(new CommandPortEventArgs(CommandPortEventType.COMMAND_READ, new CommandData(CommandOp.READ_OP, CommandObj.DEVICE_PART_NUMBER_OBJ, DevicePartNumber)));
                    RaisePendingEvents();
                }
            };
            if (waitForResponse)
            {
                read(null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(read);
            }
        }

        #endregion

        #region Uploads

        public bool UploadBytesActive
        {
            get { return _UploadBytesActive; }
        }

        public bool UpdateFirmware(byte[] image)
        {
            return UploadBytesBlocking("FWUPDATE", image, null);
        }

        /// <summary>
        /// A bootloader image goes to the same FWUPDATE location; the sensor tells the two apart by
        /// the image's header.
        /// </summary>
        public bool UpdateBootloader(byte[] image)
        {
            return UploadBytesBlocking("FWUPDATE", image, null);
        }

        /// <summary>
        /// Uploads bytes to a location ("FWUPDATE", "T1" ...) and waits for both acknowledgements.
        /// The progress, when given, receives the number of bytes sent.
        /// </summary>
        public bool UploadBytesBlocking(string location, byte[] bytes, IProgress<int> progress)
        {
            string header = "Upload " + location + " " + bytes.Length.ToString() + " " + GetCRC32(bytes, (uint)bytes.Length).ToString();
            try
            {
                lock (_ExchangeLock)
                {
                    if (!IsConnected)
                    {
                        return false;
                    }
                    _UploadBytesActive = true;
                    try
                    {
                        if (!Send(Encoding.ASCII.GetBytes(header + "\r\n"), header, false) || ReceiveLine() != "OK")
                        {
                            return false;
                        }
                        if (!Send(bytes, "", true))
                        {
                            return false;
                        }
                        if (progress != null)
                        {
                            progress.Report(bytes.Length);
                        }
                        return ReceiveLine() == "OK";
                    }
                    finally
                    {
                        _UploadBytesActive = false;
                    }
                }
            }
            finally
            {
                RaisePendingEvents();
            }
        }

        /// <summary>
        /// CRC-32 of the first length bytes as the sensor checks it: seeded with 0xFFFFFFFF and
        /// with no final XOR.
        /// </summary>
        public static uint GetCRC32(byte[] data, uint length)
        {
            uint crc = 0xFFFFFFFF;
            for (uint index = 0; index < length; index++)
            {
                crc = do_CRC_32(crc, data[index]);
            }
            return crc;
        }

        /// <summary>
        /// Adds one byte to a CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320).
        /// </summary>
        public static uint do_CRC_32(uint crc, byte b)
        {
            crc ^= b;
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return crc;
        }

        #endregion

        #region Supported features by protocol version

        public bool SupportsFeatureFMod { get { return ProtocolVersion >= 2; } }
        public bool SupportsDHCP { get { return ProtocolVersion >= 4; } }
        public bool SupportDevicePartNumber { get { return ProtocolVersion >= 11; } }
        public bool SupportsSensorMountingAngles { get { return ProtocolVersion >= 18; } }
        public bool SupportsSensorName { get { return ProtocolVersion >= 25; } }
        public bool SupportsDeviceUniqueID { get { return ProtocolVersion >= 25; } }
        public bool SupportsApplicationID { get { return ProtocolVersion >= 25; } }
        public bool SupportsDiscreteOutputPolarity { get { return ProtocolVersion >= 25; } }
        public bool SupportsEthernetIP { get { return ProtocolVersion >= 25; } }
        public bool SupportsRebootWithACK { get { return ProtocolVersion >= 25; } }
        public bool SupportsImageExportControl { get { return ProtocolVersion >= 27; } }

        #endregion

        #region ICommandPort settings

        public bool SetIntegrationTimeUsec(int timeUsec) { return SetParameter("integration", timeUsec); }
        public bool SetIlluminationPowerPercent(int percent) { return SetParameter("IlluminationPower", percent); }
        public bool SetIlluminationPreHeat(int value) { return SetParameter("IlluminationPreHeat", value); }
        public bool SetIlluminationPreMix(int value) { return SetParameter("IlluminationPreMix", value); }
        public bool SetIlluminationPower(int percentage) { return SetParameter("IlluminationPower", percentage); }
        public bool SetIlluminationPOT(int value) { return SetParameter("IlluminationPOT", value); }
        public bool SetIlluminationDAC(int value) { return SetParameter("IlluminationDAC", value); }
        public bool SetDutyCycle(int value) { return SetParameter("DutyCycle", value); }
        public bool SetDCSMode(int value) { return SetParameter("DCSMode", value); }
        public bool SetPhaseShift(int value) { return SetParameter("PhaseShift", value); }
        public bool SetGainMode(int value) { return SetParameter("GainMode", value); }
        public bool SetFocalLength(double value) { return SetParameter("FocalLength", value); }
        public bool SetPixelPitchX(double value) { return SetParameter("PixelPitchX", value); }
        public bool SetPixelPitchY(double value) { return SetParameter("PixelPitchY", value); }
        public bool SetPitchDegrees(double value) { return SetParameter("PointCloudPitchDegrees", value); }
        public bool SetRollDegrees(double value) { return SetParameter("PointCloudRollDegrees", value); }
        public bool SetYawDegrees(double value) { return SetParameter("PointCloudYawDegrees", value); }
        public bool SetFOVHeight(int value) { return SetParameter("FOVHeight", value); }
        public bool SendPhaseShiftChange(bool IsDefault) { return SetPhaseShift(IsDefault ? 0 : 1); }
        /// <summary>
        /// Manual is the software trigger (10), otherwise free run (6).
        /// </summary>
        public bool SendTriggerModeChange(bool IsManual) { return SetTriggerMode(IsManual ? 10 : 6); }
        public bool SetTriggerMode(int modeValue) { return SetParameter("TriggerMode", modeValue); }
        public bool SendOutputModeChange(bool IsDefault) { return SetOutputMode(IsDefault ? 0 : 1); }
        public bool SetOutputMode(int modeValue) { return SetParameter("OutputMode", modeValue); }
        public bool SetDiscreteOutputPolarity(int modeValue) { return SetParameter("DiscreteOutputMode", modeValue); }
        public bool SetFlowRoiMode(int modeValue) { return SetParameter("FlowROIMode", modeValue); }
        public bool SetSurfaceFindLength(int modeValue) { return SetParameter("FlowSurfaceFindLength", modeValue); }
        public bool SetSurfaceFindAmplitude(int value) { return SetParameter("FlowSurfaceFindAmplitude", value); }
        public bool SendManualTrigger() { return ExeCmdBlock("do trigger"); }
        public bool SendFlowTeach() { return ExeCmdBlock("do flowteach"); }

        private bool SetParameter(string name, IConvertible value)
        {
            return ExeCmdBlock("set " + name + " " + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        #endregion

        #region Socket exchange (callers hold _ExchangeLock)

        private bool Send(byte[] bytes, string text, bool isBinaryData)
        {
            try
            {
                // drop any stale reply left by a command sent with no response expected
                while (_Socket.Available > 0)
                {
                    _Socket.Receive(new byte[_Socket.Available]);
                }
                _Socket.Send(bytes);
            }
            catch (Exception)
            {
                FireUpdated(new CommandPortEventArgs(CommandPortEventType.CONNECTION_FAILED));
                return false;
            }
            FireCommandOperation(CommandOperationType.TRANSMITTED, text, isBinaryData);
            return true;
        }

        /// <summary>
        /// Reads one reply line without its CR LF; null on a timeout or a closed connection.
        /// </summary>
        private string ReceiveLine()
        {
            StringBuilder line = new StringBuilder();
            byte[] oneByte = new byte[1];
            // the whole reply is due within the timeout, measured here rather than by the socket
            System.Diagnostics.Stopwatch elapsed = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                while (true)
                {
                    int remainingMsec = _CommandResponseTimeoutMsec - (int)elapsed.ElapsedMilliseconds;
                    if (remainingMsec <= 0)
                    {
                        FireCommandOperation(CommandOperationType.TIMEOUT, line.ToString(), false);
                        FireUpdated(new CommandPortEventArgs(CommandPortEventType.RECEIVE_TIMEOUT));
                        return null;
                    }
                    if (!_Socket.Poll(Math.Min(remainingMsec, 50) * 1000, SelectMode.SelectRead))
                    {
                        continue;
                    }
                    if (_Socket.Receive(oneByte) == 0)
                    {
                        FireUpdated(new CommandPortEventArgs(CommandPortEventType.CONNECTION_FAILED));
                        return null;
                    }
                    if (oneByte[0] == '\n')
                    {
                        break;
                    }
                    if (oneByte[0] != '\r')
                    {
                        line.Append((char)oneByte[0]);
                    }
                }
            }
            catch (SocketException)
            {
                FireUpdated(new CommandPortEventArgs(CommandPortEventType.CONNECTION_FAILED));
                return null;
            }
            FireCommandOperation(CommandOperationType.RECEIVED, line.ToString(), false);
            return line.ToString();
        }

        /// <summary>
        /// Events are queued and raised by RaisePendingEvents once the exchange lock is released,
        /// so a handler that waits on another thread which is itself waiting for a command
        /// cannot deadlock.
        /// </summary>
        private void FireUpdated(CommandPortEventArgs e)
        {
            _PendingEvents.Enqueue(() => Updated?.Invoke(this, e));
        }

        private void FireCommandOperation(CommandOperationType operation, string text, bool isBinaryData)
        {
            _PendingEvents.Enqueue(() => CommandOperationEvent?.Invoke(this, new CommandOperationEventArgs(operation, text, isBinaryData)));
        }

        private void RaisePendingEvents()
        {
            Action raise;
            while (_PendingEvents.TryDequeue(out raise))
            {
                raise();
            }
        }

        #endregion
    }
}

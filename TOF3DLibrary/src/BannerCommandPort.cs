using System;
using System.Collections.Generic;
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
        private volatile bool _IsLoggingEnabled = true;
        private string _LastResponseText = "";

        public BannerCommandPort()
        {
            IPAddr = new CInputIP(this, "IP", 4);
            FOV = new CInputFOV(this, "FOV", 8);
        }

        public int ProtocolVersion { get; set; }

        /// <summary>
        /// Set when the part number is read; the application may also store the value it read.
        /// </summary>
        public string DevicePartNumber { get; set; } = "";

        /// <summary>
        /// The sensor's address as the application edits it before connecting.
        /// </summary>
        public CInputIP IPAddr { get; private set; }

        /// <summary>
        /// The sensor's field of view (a factory parameter), read with the other factory parameters.
        /// </summary>
        public CInputFOV FOV { get; private set; }

        /// <summary>
        /// The application and platform the sensor reports; set when they are read, and by the
        /// application.
        /// </summary>
        public UInt16 ApplicationID { get; set; }
        public int PlatformID { get; set; }

        /// <summary>
        /// The last reply line received, without its CR LF.
        /// </summary>
        public string LastResponseText
        {
            get { return _LastResponseText; }
        }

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
                    return;
                }
                lock (_ExchangeLock)
                {
                    _Socket = socket;
                }
                FireUpdated(new CommandPortEventArgs(CommandPortEventType.CONNECTED));

                ReadObject(CommandObj.DEVICE_PROTOCOL);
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
        /// The connected socket; null while not connected.
        /// </summary>
        public Socket Socket
        {
            get { return _Socket; }
        }

        /// <summary>
        /// The sensor's end of the connection; null while not connected.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get
            {
                Socket socket = _Socket;
                try
                {
                    return socket == null ? null : socket.RemoteEndPoint as IPEndPoint;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The sensor's IP address while connected, otherwise "".
        /// </summary>
        public string ConnectionIPAddress
        {
            get
            {
                IPEndPoint remoteEndPoint = RemoteEndPoint;
                return remoteEndPoint == null ? "" : remoteEndPoint.Address.ToString();
            }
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
        /// Executes a command and waits for its reply, then reports it through Updated: as
        /// COMMAND_READ with the reply in data.CmdRst when data is given, otherwise as
        /// COMMAND_COMPLETED; COMMAND_FAILED when the command failed.
        /// </summary>
        public bool ExeCmdBlock(string command, CommandData data = null)
        {
            string response;
            bool success = ExecuteRawCommand(command, out response);
            if (!success)
            {
                FireUpdated(new CommandPortEventArgs(CommandPortEventType.COMMAND_FAILED));
            }
            else if (data != null)
            {
                data.CmdRst = response.TrimEnd('\r', '\n');
                FireUpdated(new CommandPortEventArgs(CommandPortEventType.COMMAND_READ, data));
            }
            else
            {
                FireUpdated(new CommandPortEventArgs(CommandPortEventType.COMMAND_COMPLETED));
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

        /// <summary>
        /// Sends text as it stands (the caller adds the line end) without waiting for a reply.
        /// </summary>
        public bool SendRawPortText(string text)
        {
            bool sent;
            lock (_ExchangeLock)
            {
                sent = IsConnected && Send(Encoding.ASCII.GetBytes(text), text, false);
            }
            RaisePendingEvents();
            return sent;
        }

        /// <summary>
        /// Drops whatever the sensor has sent that no command has read; false when not connected.
        /// </summary>
        public bool FlushRXBuffers()
        {
            lock (_ExchangeLock)
            {
                if (!IsConnected)
                {
                    return false;
                }
                try
                {
                    while (_Socket.Available > 0)
                    {
                        _Socket.Receive(new byte[_Socket.Available]);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Reads the protocol version into ProtocolVersion and reports it through Updated as
        /// COMMAND_READ of DEVICE_PROTOCOL, in the background. Without logging, the exchange
        /// raises no CommandOperationEvent.
        /// </summary>
        public void GetDeviceProtocolVersion(bool loggingEnabled)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                string response;
                ReadObject(CommandObj.DEVICE_PROTOCOL, out response, loggingEnabled);
            });
        }

        /// <summary>
        /// Reads the belt scan length and reports it through Updated as COMMAND_READ of
        /// FLOW_BELT_SCAN_LENGTH_OBJ; in the background unless waitForResponse is set.
        /// </summary>
        public void GetFlowBeltScanLength(bool waitForResponse)
        {
            if (waitForResponse)
            {
                ReadObject(CommandObj.FLOW_BELT_SCAN_LENGTH_OBJ);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(state => ReadObject(CommandObj.FLOW_BELT_SCAN_LENGTH_OBJ));
            }
        }

        /// <summary>
        /// Reads, in the background, the device information and every user setting the sensor's
        /// protocol version and application support, waiting delayBeforeCommandMsec before each
        /// command. Each value is reported through Updated as COMMAND_READ of its object. Ends
        /// with GET_ALL_COMPLETED, or COMMAND_FAILED when the connection is lost on the way.
        /// </summary>
        public void GetAllUserSettings(int delayBeforeCommandMsec)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                // the platform, part number and application come first: the application decides
                // which settings follow
                List<CommandObj> objects = new List<CommandObj>() { CommandObj.PLATFORM_ID_OBJ };
                if (SupportDevicePartNumber)
                {
                    objects.Add(CommandObj.DEVICE_PART_NUMBER_OBJ);
                }
                if (SupportsApplicationID)
                {
                    objects.Add(CommandObj.APPLICATION_ID_OBJ);
                }
                foreach (CommandObj commandObject in objects)
                {
                    if (!ReadObjectAfterDelay(commandObject, delayBeforeCommandMsec))
                    {
                        FireUpdated(new CommandPortEventArgs(CommandPortEventType.COMMAND_FAILED));
                        return;
                    }
                }
                if (!SupportsApplicationID)
                {
                    // before the application ID could be read, a sensor's application followed
                    // from its protocol, platform and part number
                    ApplicationID = ApplicationConfig.GenerateLegacyApplicationID(ProtocolVersion, PlatformID, DevicePartNumber);
                }
                objects.Clear();
                ApplicationConfig applicationConfig = ApplicationConfig.LookupAppConfig(ApplicationID);

                objects.AddRange(new CommandObj[] { CommandObj.MODEL_NAME_OBJ, CommandObj.SERIAL_NUM_OBJ, CommandObj.VENDOR_NAME_OBJ,
                    CommandObj.PLATFORM_REVISION_OBJ, CommandObj.FIRMWARE_VER_OBJ, CommandObj.FIRMWARE_VER_EXT_OBJ,
                    CommandObj.BOOTLOADER_VER_OBJ, CommandObj.CPU_VERSION_OBJ, CommandObj.ILLUMINATION_VERSION_OBJ, CommandObj.TEST_FLAGS_OBJ, CommandObj.SYSTEM_STATUS_OBJ,
                    CommandObj.LASER_SAFETY_LOCK_OBJ, CommandObj.MAC_ADDR_OBJ, CommandObj.IP_ADDR_OBJ, CommandObj.SUBNET_MASK_OBJ,
                    CommandObj.GATEWAY_ADDRESS_OBJ, CommandObj.TRIGGER_MODE_OBJ, CommandObj.TRIGGER_INTERVAL_OBJ, CommandObj.OUTPUTMODE_OBJ,
                    CommandObj.LOWER_LIMIT_OBJ, CommandObj.UPPER_LIMIT_OBJ });
                if (SupportsBuildSHA)
                {
                    objects.Add(CommandObj.BUILD_SHA_OBJ);
                }
                if (SupportDevicePartNumber)
                {
                    objects.AddRange(new CommandObj[] { CommandObj.FIRMWARE_PART_NUMBER_OBJ, CommandObj.BOOTLOADER_PART_NUMBER_OBJ });
                }
                if (SupportsDeviceUniqueID)
                {
                    objects.Add(CommandObj.DEVICE_UNIQUE_ID_OBJ);
                }
                if (SupportsSensorName)
                {
                    objects.Add(CommandObj.DEVICE_NAME_OBJ);
                }
                if (SupportsIlluminationPowerPercent)
                {
                    objects.Add(CommandObj.ILLUMINATION_POW_OBJ);
                }
                if (SupportsTemporalFilter)
                {
                    objects.AddRange(new CommandObj[] { CommandObj.FRAME_AVG_MODE_EN_OBJ, CommandObj.FRAME_AVG_NUM_OBJ });
                }
                if (SupportsDiscreteOutputPolarity)
                {
                    objects.Add(CommandObj.DISCRETE_OUTPUT_POLARITY_OBJ);
                }
                if (SupportsSensorMountingAngles && !applicationConfig.IsBulkFlowEnabled)
                {
                    objects.AddRange(new CommandObj[] { CommandObj.PITCH_DEGREES_OBJ, CommandObj.ROLL_DEGREES_OBJ, CommandObj.YAW_DEGREES_OBJ });
                }
                if (SupportsDHCP)
                {
                    objects.Add(CommandObj.DHCP_MODE_OBJ);
                }
                if (SupportsEthernetIP)
                {
                    objects.Add(CommandObj.INDUSTRIAL_PROTOCOL_MODE_OBJ);
                }
                if (applicationConfig.IsSingleBinFillEnabled)
                {
                    objects.Add(CommandObj.BIN_FILL_INPUTS_OBJ);
                }
                if (applicationConfig.IsBulkFlowEnabled)
                {
                    objects.AddRange(new CommandObj[] { CommandObj.FLOW_BELT_DIRECTION_OBJ, CommandObj.FLOW_BELT_SPEED_OBJ, CommandObj.FLOW_BELT_WIDTH_OBJ,
                        CommandObj.FLOW_BELT_SCAN_LENGTH_OBJ, CommandObj.FLOW_SENSOR_Z_HEIGHT_OBJ, CommandObj.FLOW_SENSOR_LATERAL_OFFSET_OBJ,
                        CommandObj.FLOW_CONTENT_MAXIMUM_HEIGHT_OBJ, CommandObj.FLOW_CONTENT_PEAK_HEIGHT_LIMIT_OBJ, CommandObj.FLOW_CONTENT_LOAD_PERCENT_LIMIT_OBJ,
                        CommandObj.TRIGGER_DELAY_OFFSET_OBJ });
                    if (SupportsFlowSurfaceFind)
                    {
                        objects.AddRange(new CommandObj[] { CommandObj.FLOW_ROI_MODE_OBJ, CommandObj.FLOW_SURFACE_FIND_LENGTH_OBJ, CommandObj.FLOW_SURFACE_FIND_AMPLITUDE_OBJ });
                    }
                }
                if (applicationConfig.IsBinTeachLocateEnabled)
                {
                    objects.AddRange(new CommandObj[] { CommandObj.TEACH_LOCATE_MODE_OBJ, CommandObj.TEACH_LOCATE_LENGTH_X_MARGIN_OBJ, CommandObj.TEACH_LOCATE_WIDTH_Y_MARGIN_OBJ,
                        CommandObj.TEACH_LOCATE_TOLERANCE_X_MM_OBJ, CommandObj.TEACH_LOCATE_TOLERANCE_Y_MM_OBJ, CommandObj.TEACH_LOCATE_TOLERANCE_YAW_ANGLE_DEGREES_OBJ });
                    if (SupportsTeachLocateMaxDistance)
                    {
                        objects.Add(CommandObj.TEACH_LOCATE_MAX_DISTANCE_MM_OBJ);
                    }
                }
                ReadObjects(objects, delayBeforeCommandMsec);
            });
        }

        /// <summary>
        /// Reads, in the background, the factory parameters the sensor's protocol version
        /// supports, as GetAllUserSettings does. A sensor that requires it must have been given the
        /// factory password first ("set password ...").
        /// </summary>
        public void GetAllFactoryParameters(int delayBeforeCommandMsec)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                List<CommandObj> objects = new List<CommandObj>() { CommandObj.INTEGRATION_TIME_OBJ };
                if (SupportsFeatureFMod)
                {
                    objects.Add(CommandObj.FMOD_OBJ);
                }
                if (SupportsIlluminationPot)
                {
                    objects.Add(CommandObj.ILLUMINATION_POT_OBJ);
                }
                if (SupportsIlluminationDAC)
                {
                    objects.Add(CommandObj.ILLUMINATION_DAC_OBJ);
                }
                if (SupportsIlluminationPreMix)
                {
                    objects.AddRange(new CommandObj[] { CommandObj.ILLUMINATION_PREHEAT_OBJ, CommandObj.ILLUMINATION_PREMIX_OBJ });
                }
                if (SupportsDutyCycle)
                {
                    objects.Add(CommandObj.DUTY_CYCLE_OBJ);
                }
                if (SupportsDCSMode)
                {
                    objects.Add(CommandObj.DCS_MODE_OBJ);
                }
                if (SupportsPhaseShift)
                {
                    objects.Add(CommandObj.PHASE_SHIFT_OBJ);
                }
                if (SupportsGainMode)
                {
                    objects.Add(CommandObj.GAIN_MODE_OBJ);
                }
                if (SupportsFocalLength)
                {
                    objects.Add(CommandObj.FOCAL_LENGTH_OBJ);
                }
                if (SupportsPixelPitchX)
                {
                    objects.Add(CommandObj.PIXELPITCH_X_OBJ);
                }
                if (SupportsPixelPitchY)
                {
                    objects.Add(CommandObj.PIXELPITCH_Y_OBJ);
                }
                FOV.GetFromSensor();
                ReadObjects(objects, delayBeforeCommandMsec);
            });
        }

        /// <summary>
        /// The names with which the sensor's text commands address each object ("get TriggerMode",
        /// "set TriggerMode 6").
        /// </summary>
        private static readonly Dictionary<CommandObj, string> OBJECT_NAMES = new Dictionary<CommandObj, string>()
        {
            { CommandObj.INTEGRATION_TIME_OBJ, "integration" },
            { CommandObj.ILLUMINATION_POW_OBJ, "IlluminationPower" },
            { CommandObj.TRIGGER_MODE_OBJ, "TriggerMode" },
            { CommandObj.TRIGGER_INTERVAL_OBJ, "TriggerDelay" },
            { CommandObj.LOWER_LIMIT_OBJ, "LowerLimit" },
            { CommandObj.UPPER_LIMIT_OBJ, "UpperLimit" },
            { CommandObj.OUTPUTMODE_OBJ, "OutputMode" },
            { CommandObj.MAC_ADDR_OBJ, "MAC" },
            { CommandObj.IP_ADDR_OBJ, "ipaddr" },
            { CommandObj.FMOD_OBJ, "FMOD" },
            { CommandObj.ILLUMINATION_POT_OBJ, "IlluminationPOT" },
            { CommandObj.FOV_HEIGHT_OBJ, "FOVHeight" },
            { CommandObj.DUTY_CYCLE_OBJ, "DutyCycle" },
            { CommandObj.ILLUMINATION_DAC_OBJ, "IlluminationDAC" },
            { CommandObj.ILLUMINATION_PREHEAT_OBJ, "IlluminationPreHeat" },
            { CommandObj.ILLUMINATION_PREMIX_OBJ, "IlluminationPreMix" },
            { CommandObj.SERIAL_NUM_OBJ, "Serial" },
            { CommandObj.MODEL_NAME_OBJ, "Model" },
            { CommandObj.VENDOR_NAME_OBJ, "Vendor" },
            { CommandObj.FIRMWARE_VER_OBJ, "FWVersion" },
            { CommandObj.FIRMWARE_VER_EXT_OBJ, "FWVersionExt" },
            { CommandObj.BUILD_SHA_OBJ, "BuildSHA" },
            { CommandObj.BOOTLOADER_VER_OBJ, "BLVersion" },
            { CommandObj.DEVICE_PROTOCOL, "protocol" },
            { CommandObj.FRAME_AVG_MODE_EN_OBJ, "FrameAverageEnable" },
            { CommandObj.FRAME_AVG_NUM_OBJ, "FrameAverageNumber" },
            { CommandObj.DCS_MODE_OBJ, "DCSMode" },
            { CommandObj.GAIN_MODE_OBJ, "GainMode" },
            { CommandObj.PHASE_SHIFT_OBJ, "PhaseShift" },
            { CommandObj.FOCAL_LENGTH_OBJ, "FocalLength" },
            { CommandObj.PIXELPITCH_X_OBJ, "PixelPitchX" },
            { CommandObj.PIXELPITCH_Y_OBJ, "PixelPitchY" },
            { CommandObj.PLATFORM_ID_OBJ, "PlatformID" },
            { CommandObj.PLATFORM_REVISION_OBJ, "PlatformRev" },
            { CommandObj.TEST_FLAGS_OBJ, "TestFlags" },
            { CommandObj.LASER_SAFETY_LOCK_OBJ, "LaserSafetyLock" },
            { CommandObj.CPU_VERSION_OBJ, "CPUVersion" },
            { CommandObj.ILLUMINATION_VERSION_OBJ, "IlluminationVersion" },
            { CommandObj.DEVICE_PART_NUMBER_OBJ, "devicepn" },
            { CommandObj.FIRMWARE_PART_NUMBER_OBJ, "FirmwarePN" },
            { CommandObj.BOOTLOADER_PART_NUMBER_OBJ, "BootloaderPN" },
            { CommandObj.DEVICE_UNIQUE_ID_OBJ, "DeviceUniqueID" },
            { CommandObj.DEVICE_NAME_OBJ, "SensorName" },
            { CommandObj.APPLICATION_ID_OBJ, "ApplicationID" },
            { CommandObj.SYSTEM_STATUS_OBJ, "SystemStatus" },
            { CommandObj.DISCRETE_OUTPUT_POLARITY_OBJ, "DiscreteOutputMode" },
            { CommandObj.BIN_FILL_INPUTS_OBJ, "BinFillInputs" },
            { CommandObj.SUBNET_MASK_OBJ, "Mask" },
            { CommandObj.GATEWAY_ADDRESS_OBJ, "Gateway" },
            { CommandObj.DHCP_MODE_OBJ, "DHCPMode" },
            { CommandObj.INDUSTRIAL_PROTOCOL_MODE_OBJ, "IndustrialProtocolMode" },
            { CommandObj.PITCH_DEGREES_OBJ, "PointCloudPitchDegrees" },
            { CommandObj.ROLL_DEGREES_OBJ, "PointCloudRollDegrees" },
            { CommandObj.YAW_DEGREES_OBJ, "PointCloudYawDegrees" },
            { CommandObj.TEACH_LOCATE_MODE_OBJ, "LocateMode" },
            { CommandObj.TEACH_LOCATE_LENGTH_X_MARGIN_OBJ, "TeachLocateLengthXMargin" },
            { CommandObj.TEACH_LOCATE_WIDTH_Y_MARGIN_OBJ, "TeachLocateWidthYMargin" },
            { CommandObj.TEACH_LOCATE_TOLERANCE_X_MM_OBJ, "TeachLocateToleranceXmm" },
            { CommandObj.TEACH_LOCATE_TOLERANCE_Y_MM_OBJ, "TeachLocateToleranceYmm" },
            { CommandObj.TEACH_LOCATE_MAX_DISTANCE_MM_OBJ, "TeachLocateMaxDistanceMM" },
            { CommandObj.TEACH_LOCATE_TOLERANCE_YAW_ANGLE_DEGREES_OBJ, "TeachLocateToleranceYawAngleDeg" },
            { CommandObj.FLOW_BELT_DIRECTION_OBJ, "FlowBeltDirection" },
            { CommandObj.FLOW_BELT_SPEED_OBJ, "FlowBeltSpeed" },
            { CommandObj.FLOW_BELT_SCAN_LENGTH_OBJ, "FlowBeltScanLength" },
            { CommandObj.FLOW_BELT_WIDTH_OBJ, "FlowBeltWidth" },
            { CommandObj.FLOW_SENSOR_Z_HEIGHT_OBJ, "FlowSensorHeightZ" },
            { CommandObj.FLOW_SENSOR_LATERAL_OFFSET_OBJ, "FlowSensorLateralOffset" },
            { CommandObj.FLOW_CONTENT_MAXIMUM_HEIGHT_OBJ, "FlowContentMaximumHeight" },
            { CommandObj.FLOW_CONTENT_PEAK_HEIGHT_LIMIT_OBJ, "FlowContentPeakHeightLimit" },
            { CommandObj.FLOW_CONTENT_LOAD_PERCENT_LIMIT_OBJ, "FlowContentLoadPercentLimit" },
            { CommandObj.FLOW_ROI_MODE_OBJ, "FlowROIMode" },
            { CommandObj.FLOW_SURFACE_FIND_LENGTH_OBJ, "FlowSurfaceFindLength" },
            { CommandObj.FLOW_SURFACE_FIND_AMPLITUDE_OBJ, "FlowSurfaceFindAmplitude" },
            { CommandObj.TRIGGER_DELAY_OFFSET_OBJ, "TriggerDelayOffset" },
        };

        /// <summary>
        /// Reads one object, keeps what the port itself tracks (protocol version, application and
        /// platform IDs, part number) and reports the value through Updated as COMMAND_READ.
        /// False when the sensor rejects the read or no reply comes.
        /// </summary>
        private bool ReadObject(CommandObj commandObject)
        {
            string response;
            return ReadObject(commandObject, out response, true);
        }

        /// <summary>
        /// As ReadObject, handing back the reply: "" when none came, the sensor's error text when
        /// it rejected the read. Without logging, the exchange raises no CommandOperationEvent.
        /// </summary>
        private bool ReadObject(CommandObj commandObject, out string response, bool loggingEnabled)
        {
            bool success;
            lock (_ExchangeLock)
            {
                _IsLoggingEnabled = loggingEnabled;
                try
                {
                    success = ExecuteRawCommand("get " + OBJECT_NAMES[commandObject], out response);
                }
                finally
                {
                    _IsLoggingEnabled = true;
                }
            }
            RaisePendingEvents();
            if (!success)
            {
                return false;
            }
            string value = response.TrimEnd('\r', '\n');
            int number;
            switch (commandObject)
            {
                case CommandObj.DEVICE_PROTOCOL:
                    if (Int32.TryParse(value, out number))
                    {
                        ProtocolVersion = number;
                    }
                    break;
                case CommandObj.APPLICATION_ID_OBJ:
                    UInt16 applicationID;
                    if (UInt16.TryParse(value, out applicationID))
                    {
                        ApplicationID = applicationID;
                    }
                    break;
                case CommandObj.PLATFORM_ID_OBJ:
                    if (Int32.TryParse(value, out number))
                    {
                        PlatformID = number;
                    }
                    break;
                case CommandObj.DEVICE_PART_NUMBER_OBJ:
                    DevicePartNumber = value;
                    break;
            }
            FireUpdated(new CommandPortEventArgs(CommandPortEventType.COMMAND_READ, new CommandData(CommandOp.READ_OP, commandObject, value)));
            return true;
        }

        /// <summary>
        /// Waits, then reads; false only when the connection is gone, so that a value the sensor
        /// rejects does not stop a list of reads.
        /// </summary>
        private bool ReadObjectAfterDelay(CommandObj commandObject, int delayBeforeCommandMsec)
        {
            if (delayBeforeCommandMsec > 0)
            {
                Thread.Sleep(delayBeforeCommandMsec);
            }
            string response;
            return ReadObject(commandObject, out response, true) || response != "";
        }

        private void ReadObjects(List<CommandObj> objects, int delayBeforeCommandMsec)
        {
            foreach (CommandObj commandObject in objects)
            {
                if (!ReadObjectAfterDelay(commandObject, delayBeforeCommandMsec))
                {
                    FireUpdated(new CommandPortEventArgs(CommandPortEventType.COMMAND_FAILED));
                    return;
                }
            }
            FireUpdated(new CommandPortEventArgs(CommandPortEventType.GET_ALL_COMPLETED));
        }

        #endregion

        #region Uploads

        public bool UploadBytesActive
        {
            get { return _UploadBytesActive; }
        }

        /// <summary>
        /// Uploads a firmware image and reports the sensor's answer ("OK" or its error text)
        /// through Updated as COMMAND_READ of FIRMWARE_UPDATE.
        /// </summary>
        public bool UpdateFirmware(byte[] image)
        {
            return ReportUpdate(CommandObj.FIRMWARE_UPDATE, UploadBytesBlocking("FWUPDATE", image, null));
        }

        /// <summary>
        /// A bootloader image goes to the same FWUPDATE location; the sensor tells the two apart by
        /// the image's header.
        /// </summary>
        public bool UpdateBootloader(byte[] image)
        {
            return ReportUpdate(CommandObj.BOOTLOADER_UPDATE, UploadBytesBlocking("FWUPDATE", image, null));
        }

        private bool ReportUpdate(CommandObj commandObject, bool success)
        {
            string answer = success ? "OK" : (Array.IndexOf(ERROR_RESPONSES, LastResponseText) >= 0 ? LastResponseText : "no reply");
            FireUpdated(new CommandPortEventArgs(CommandPortEventType.COMMAND_READ, new CommandData(CommandOp.READ_OP, commandObject, answer)));
            return success;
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
        /// Uploads bytes to a location in the background; UploadBytesActive is set until it ends,
        /// and Updated then reports COMMAND_COMPLETED or COMMAND_FAILED.
        /// </summary>
        public void UploadBytes(string location, byte[] bytes)
        {
            _UploadBytesActive = true;
            ThreadPool.QueueUserWorkItem(state =>
            {
                bool success = false;
                try
                {
                    success = UploadBytesBlocking(location, bytes, null);
                }
                finally
                {
                    _UploadBytesActive = false;
                }
                FireUpdated(new CommandPortEventArgs(success ? CommandPortEventType.COMMAND_COMPLETED : CommandPortEventType.COMMAND_FAILED));
            });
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
        public bool SupportsIlluminationPowerPercent { get { return ProtocolVersion >= 3; } }
        public bool SupportsIlluminationPot { get { return ProtocolVersion >= 5; } }
        public bool SupportsIlluminationDAC { get { return ProtocolVersion >= 5; } }
        public bool SupportsIlluminationPreMix { get { return ProtocolVersion >= 5; } }
        public bool SupportsDutyCycle { get { return ProtocolVersion >= 5; } }
        public bool SupportsTemporalFilter { get { return ProtocolVersion >= 5; } }
        public bool SupportsDCSMode { get { return ProtocolVersion >= 8; } }
        public bool SupportsGainMode { get { return ProtocolVersion >= 8; } }
        public bool SupportsPhaseShift { get { return ProtocolVersion >= 8; } }
        public bool SupportsFocalLength { get { return ProtocolVersion >= 8; } }
        public bool SupportsPixelPitchX { get { return ProtocolVersion >= 8; } }
        public bool SupportsPixelPitchY { get { return ProtocolVersion >= 8; } }
        public bool SupportsBuildSHA { get { return ProtocolVersion >= 11; } }
        public bool SupportsFactorySaveAll { get { return ProtocolVersion >= 18; } }
        public bool RequiresFactoryParametersPassword { get { return ProtocolVersion >= 18; } }
        public bool SupportsPlaybackTemporalResetOption { get { return ProtocolVersion >= 18; } }
        public bool SupportsPlaybackTransformsOption { get { return ProtocolVersion >= 18; } }
        public bool SupportsCommunicationsExpander { get { return ProtocolVersion >= 25; } }
        public bool SupportsRTOSInfo { get { return ProtocolVersion >= 30; } }
        public bool Supports2DCircleDatums { get { return ProtocolVersion >= 30; } }
        public bool SupportsModbusRTU { get { return ProtocolVersion >= 31; } }
        public bool SupportsMasterSlaveTriggering { get { return ProtocolVersion >= 31; } }
        public bool SupportsFlowSurfaceFind { get { return ProtocolVersion >= 32; } }
        public bool SupportsTeachLocateMaxDistance { get { return ProtocolVersion >= 32; } }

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
        public bool SetTriggerDelay(int value) { return SetParameter("TriggerDelay", value); }
        public bool SetUpperLimit(int value) { return SetParameter("UpperLimit", value); }
        public bool SetLowerLimit(int value) { return SetParameter("LowerLimit", value); }
        public bool SetFMOD(int value) { return SetParameter("FMOD", value); }
        public bool SetFrameAverageEnable(int value) { return SetParameter("FrameAverageEnable", value); }
        public bool SetFrameAverageNumber(int value) { return SetParameter("FrameAverageNumber", value); }
        public bool SetDHCPMode(int value) { return SetParameter("DHCPMode", value); }
        public bool SetIndustrialProtocolMode(int value) { return SetParameter("IndustrialProtocolMode", value); }
        public bool SetFlowBeltDirection(int value) { return SetParameter("FlowBeltDirection", value); }
        /// <summary>
        /// In feet per minute, as the sensor reports it back.
        /// </summary>
        public bool SetFlowBeltSpeed(float value) { return SetParameter("FlowBeltSpeed", value); }
        public bool SetFlowBeltWidth(int value) { return SetParameter("FlowBeltWidth", value); }
        public bool SetFlowScanLength(int value) { return SetParameter("FlowBeltScanLength", value); }
        public bool SetFlowZSensorHeight(int value) { return SetParameter("FlowSensorHeightZ", value); }
        public bool SetFlowSensorLateralOffset(int value) { return SetParameter("FlowSensorLateralOffset", value); }
        public bool SetFlowContentMaximumHeight(int value) { return SetParameter("FlowContentMaximumHeight", value); }
        public bool SetFlowContentPeakHeightLimit(int value) { return SetParameter("FlowContentPeakHeightLimit", value); }
        public bool SetFlowContentLoadPercentLimit(int value) { return SetParameter("FlowContentLoadPercentLimit", value); }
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
            _LastResponseText = line.ToString();
            FireCommandOperation(CommandOperationType.RECEIVED, line.ToString(), false);
            return line.ToString();
        }

        /// <summary>
        /// Events raised while this thread holds the exchange lock wait in a queue until the lock
        /// is released, so a handler that waits on another thread which is itself waiting for a command
        /// cannot deadlock.
        /// </summary>
        private void FireUpdated(CommandPortEventArgs e)
        {
            _PendingEvents.Enqueue(() => Updated?.Invoke(this, e));
            RaisePendingEvents();
        }

        private void FireCommandOperation(CommandOperationType operation, string text, bool isBinaryData)
        {
            if (!_IsLoggingEnabled)
            {
                return;
            }
            _PendingEvents.Enqueue(() => CommandOperationEvent?.Invoke(this, new CommandOperationEventArgs(operation, text, isBinaryData)));
            RaisePendingEvents();
        }

        private void RaisePendingEvents()
        {
            if (Monitor.IsEntered(_ExchangeLock))
            {
                return;
            }
            Action raise;
            while (_PendingEvents.TryDequeue(out raise))
            {
                raise();
            }
        }

        #endregion
    }
}

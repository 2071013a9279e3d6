/*
 * Drives a sensor over a serial link: Connect opens the port and sends a fixed configuration
 * sequence, StartReceiveExportedData requests one distance image, and a 50 ms timer polls the port
 * until the full reply arrives. A well-formed reply is copied into _RXDataBuffer under _DataLock,
 * the frame number increases, and DATA_EXPORT_COMPLETED is raised; ReadData and FrameNumber read
 * from other threads under the same lock. A malformed or late reply just triggers a fresh request.
 * Connection problems are reported through the Updated event rather than by exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System.Timers;

namespace TOF3DLibrary
{
    public class TOFGuardCapturePort : ICapturePort
    {
        #region [ Properties ]
        // Maximum Receive Buffer Size - filter 500000
        private static readonly int MAX_RX_BUFFER_LENGTH = 500000;

        public static readonly int DEFAULT_PORT_NUMBER = 50010;

        /// <summary>
        /// Raised on entry to StartReceiveExportedData and lowered on each of its exits, so it is
        /// zero whenever no call is in progress.
        /// </summary>
        private static int srCount = 0;

        // COM Port object used for receiving distance data from the Camera
        private SerialPort _SerialPort = new SerialPort();

        // Buffer holding the received packets
        private byte[] _RXBuffer = new byte[MAX_RX_BUFFER_LENGTH];
        private int _RXBufferLength;
        private readonly MemoryStream _RXBufferStream;
        private readonly BinaryReader _RXBufferReader;
        private readonly BinaryWriter _RXBufferWriter;

        // Buffer holding the accumulated distance data until the full image frame is received
        private byte[] _RXDataBuffer = new byte[MAX_RX_BUFFER_LENGTH];
        private int _RXDataLength;
        private readonly MemoryStream _RXMemoryStream;
        private readonly BinaryReader _RXByteReader;

        /// <summary>
        /// Command whose reply the timer is waiting for; StartReceiveExportedData sets it to
        /// _GetImageCommand before each request.
        /// </summary>
        private TOFGuardCommand _ActiveCommand;

        // Commands
        TOFGuardCommandSetBaudRate _SetBaudRateCommand = new TOFGuardCommandSetBaudRate();
        TOFGuardCommandStartAutoImage _StartAutoImageCommand = new TOFGuardCommandStartAutoImage();
        TOFGuardCommandStopAutoImage _StopAutoImageCommand = new TOFGuardCommandStopAutoImage();
        TOFGuardCommandSetIntegrationTime _SetIntegrationTimeCommand = new TOFGuardCommandSetIntegrationTime();
        TOFGuardCommandGetImage _GetImageCommand = new TOFGuardCommandGetImage();
        TOFGuardCommandGetAmplitudes _GetAmplitudesCommand = new TOFGuardCommandGetAmplitudes();
        TOFGuardCommandGetImageFull _GetImageFullCommand = new TOFGuardCommandGetImageFull();
        TOFGuardCommandConfigAlgoGeneral _ConfigAlgoGeneral = new TOFGuardCommandConfigAlgoGeneral();
        TOFGuardCommandSetShutterPeriod _SetShutterPeriod = new TOFGuardCommandSetShutterPeriod();

        // Stop watch
        private System.Timers.Timer _Timer = new System.Timers.Timer();
        private Stopwatch _ReceiveStopWatch = new Stopwatch();
        /// <summary>
        /// Time since the last image request; after more than 500 ms without a full reply the
        /// request is sent again.
        /// </summary>
        private Stopwatch _ReceiveTimeoutStopwatch = new Stopwatch();
        private double _PreviousReceiveTimeMsec;
        private int _PreviousBytesReceived;
        private int _FrameNumber;

        public event EventHandler<CommandPortEventArgs> Updated;
        #endregion

        #region [ Capture Port creation & destruction ]
        // Trigger for detecting device connection / disconnection - for logging purposes
        private void FireEvent_StateUpdated(CommandPortEventType eventType)
        {
            // The handler is copied first so an unsubscribe on another thread cannot null it
            // between the check and the call.
            EventHandler<CommandPortEventArgs> eh = Updated;

            if (eh != null)
            {
                // Only CONNECTED, CONNECTION_FAILED and DATA_EXPORT_COMPLETED reach subscribers;
                // any other event type is dropped.
                switch (eventType)
                {
                    case CommandPortEventType.CONNECTED:
                    case CommandPortEventType.CONNECTION_FAILED:
                        eh(this, new CommandPortEventArgs(eventType));
                        break;

                    case CommandPortEventType.DATA_EXPORT_COMPLETED:
                        eh(this, new CommandPortEventArgs(eventType, _RXDataBuffer, _RXDataLength, 1000));
                        break;
                }
            }
        }

        // Constructor
        public TOFGuardCapturePort()
        {
            // Set up the sensors communication port
            _SerialPort.BaudRate = 12000000;
            _SerialPort.DataBits = 8;
            _SerialPort.StopBits = StopBits.One;
            _SerialPort.Parity = Parity.None;
            _SerialPort.Encoding = Encoding.UTF8;
            _SerialPort.WriteBufferSize = 500;
            // ReadTimeout is in milliseconds, so a blocking Read could wait more than a day; in
            // this class reads happen only after BytesToRead shows the bytes are present.
            _SerialPort.ReadTimeout = 99999999;

            _SerialPort.ReadBufferSize = MAX_RX_BUFFER_LENGTH;

            // Each MemoryStream wraps its array at a fixed size, so its reader and writer share
            // the same bytes and cannot grow past MAX_RX_BUFFER_LENGTH.
            _RXBufferStream = new MemoryStream(_RXBuffer, 0, MAX_RX_BUFFER_LENGTH);
            _RXBufferReader = new BinaryReader(_RXBufferStream);
            _RXBufferWriter = new BinaryWriter(_RXBufferStream);

            _RXMemoryStream = new MemoryStream(_RXDataBuffer, 0, MAX_RX_BUFFER_LENGTH);
            _RXByteReader = new BinaryReader(_RXMemoryStream);

            // Set up timer - Set up 50ms timeout
            _Timer.Interval = 50;
            // Setting the interval does not start the timer; StartReceiveExportedData does.
            _Timer.Elapsed += new ElapsedEventHandler(OnTimerTick);
        }


        // Connect to the Sensor Control Port and configure the sensor
        public void Connect(string portID, ushort integrationTimeUsec)
        {
            // An open port is closed first, so Connect can be called again with a different port
            // name.
            if (_SerialPort.IsOpen == true)
            {
                _SerialPort.Close();
            }

            _SerialPort.PortName = portID;

            try
            {
                _SerialPort.Open();
            }
            catch (Exception)
            {
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                return;
            }

            // Frame numbering restarts with each connection.
            _FrameNumber = 0;

            // Temporarily halt the image stream
            _StopAutoImageCommand.OnGenerateCommand();
            // Stopping the automatic stream, waiting 300 ms and discarding input clears image data
            // already in flight, so the replies checked below are only configuration
            // acknowledgements.
            _SerialPort.Write(_StopAutoImageCommand.TXBuffer, 0, _StopAutoImageCommand.TXBufferSendBytes);
            Thread.Sleep(300);

            _SerialPort.DiscardInBuffer();

            //
            // Suppress algorithm noise and report error codes in amplitude reads
            //
            _ConfigAlgoGeneral.Suppress = 1;
            _ConfigAlgoGeneral.Status = 0;
            _ConfigAlgoGeneral.OnGenerateCommand();
            _SerialPort.Write(_ConfigAlgoGeneral.TXBuffer, 0, _ConfigAlgoGeneral.TXBufferSendBytes);
            Thread.Sleep(200);

            // Each configuration step waits a fixed time and then requires exactly the expected
            // reply size; more or fewer bytes fail the connection without reading them.
            if (_SerialPort.BytesToRead != _ConfigAlgoGeneral.RXExpectedSizeBytes)
            {
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                return;
            }
            _SerialPort.Read(_ConfigAlgoGeneral.RXBuffer, 0, _ConfigAlgoGeneral.RXExpectedSizeBytes);

            //
            // Board Interconnect Shutter Period
            //

            _SetShutterPeriod.ShutterPeriodMsec = 200;
            _SetShutterPeriod.OnGenerateCommand();
            _SerialPort.Write(_SetShutterPeriod.TXBuffer, 0, _SetShutterPeriod.TXBufferSendBytes);
            Thread.Sleep(200);

            if (_SerialPort.BytesToRead != _SetShutterPeriod.RXExpectedSizeBytes)
            {
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                return;
            }
            _SerialPort.Read(_SetShutterPeriod.RXBuffer, 0, _SetShutterPeriod.RXExpectedSizeBytes);

            //
            // Set camera integration time
            //

            _SetIntegrationTimeCommand.PrimaryUsec = Convert.ToUInt16(integrationTimeUsec/10);
            _SetIntegrationTimeCommand.SecondaryUsec = 0;
            // PrimaryUsec was set to integrationTimeUsec divided by 10 with integer division, so
            // 1000 sends 100 and 1005 also sends 100.
            _SetIntegrationTimeCommand.OnGenerateCommand();
            _SerialPort.Write(_SetIntegrationTimeCommand.TXBuffer, 0, _SetIntegrationTimeCommand.TXBufferSendBytes);
            Thread.Sleep(300);

            if (_SerialPort.BytesToRead != _SetIntegrationTimeCommand.RXExpectedSizeBytes)
            {
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                return;
            }

            _SerialPort.Read(_SetIntegrationTimeCommand.RXBuffer, 0, _SetIntegrationTimeCommand.RXExpectedSizeBytes);

            // CONNECTED is raised only after all three acknowledgements arrived at full size.
            FireEvent_StateUpdated(CommandPortEventType.CONNECTED);
        }

        // ICapturePort connection: the viewer passes the serial port name (e.g. "COM3") as the sensor
        // address; the integration time is the one last sent, 1000 usec at first.
        public void Connect(string sensorIPAddress, string hostIPAddress, int capturePortNumber)
        {
            // Multiplying PrimaryUsec by 10 reverses the division in the other Connect: 100
            // becomes 1000 again.
            Connect(sensorIPAddress, Convert.ToUInt16(_SetIntegrationTimeCommand.PrimaryUsec * 10));
        }

        // Cycle the board shutter period
        private void GenerateTrigger()
        {

            //
            // Board Interconnect Shutter Period
            //

            _SetShutterPeriod.ShutterPeriodMsec = 100;
            // Sends a 100 ms shutter period and then a 30000 ms one, each followed by a 100 ms
            // wait and an exact-size reply check; a mismatch raises CONNECTION_FAILED and skips
            // the second command.
            _SetShutterPeriod.OnGenerateCommand();
            _SerialPort.Write(_SetShutterPeriod.TXBuffer, 0, _SetShutterPeriod.TXBufferSendBytes);
            Thread.Sleep(100);

            if (_SerialPort.BytesToRead != _SetShutterPeriod.RXExpectedSizeBytes)
            {
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                return;
            }
            _SerialPort.Read(_SetShutterPeriod.RXBuffer, 0, _SetShutterPeriod.RXExpectedSizeBytes);

            // The second period replaces the first, so 100 ms is in force only between the two
            // commands.
            _SetShutterPeriod.ShutterPeriodMsec = 30000;
            _SetShutterPeriod.OnGenerateCommand();
            _SerialPort.Write(_SetShutterPeriod.TXBuffer, 0, _SetShutterPeriod.TXBufferSendBytes);
            Thread.Sleep(100);

            if (_SerialPort.BytesToRead != _SetShutterPeriod.RXExpectedSizeBytes)
            {
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                return;
            }
            _SerialPort.Read(_SetShutterPeriod.RXBuffer, 0, _SetShutterPeriod.RXExpectedSizeBytes);
        }
        #endregion

        #region [ Data exchange methods ]

        // Request the TOF3D Module to stream distance and amplitude data
        public void StartReceiveExportedData()
        {
            srCount++;

            if (_SerialPort.IsOpen == false)
            {
                srCount--;
                return;
            }

            // An enabled timer means a request is already waiting for its reply, so no second
            // request is sent; OnTimerTick disables the timer before calling back here, which lets
            // its retries through.
            if (_Timer.Enabled == true)
            {
                srCount--;
                return;
            }

            _GetImageCommand.OnGenerateCommand();
            _GetAmplitudesCommand.OnGenerateCommand();
            _ActiveCommand = _GetImageCommand;

            try
            {
                // Stale bytes are dropped before the request so the timer's byte count refers to
                // this reply only.
                _SerialPort.DiscardInBuffer();
                _SerialPort.Write(_ActiveCommand.TXBuffer, 0, _ActiveCommand.TXBufferSizeBytes);
            }
            catch (Exception)
            {
                FireEvent_StateUpdated(CommandPortEventType.CONNECTION_FAILED);
                srCount--;
                return;
            }

            // The timeout clock and poll timer start only after the write succeeded; a failed
            // write raises CONNECTION_FAILED and leaves the timer off.
            _ReceiveTimeoutStopwatch.Restart();

            _Timer.Start();
            srCount--;
        }

        // Disconnect and stop receiving data
        public void Disconnect(bool normalDisconnectRequested = false)
        {
            // The timer is stopped before the port closes; a tick already running sees IsOpen
            // false and returns.
            if (_Timer.Enabled == true)
            {
                _Timer.Stop();
            }

            if (_SerialPort.IsOpen == true)
            {
                _SerialPort.Close();
            }
        }
        #endregion

        /// <summary>
        /// Polls for the image reply: on timeout or a bad header it re-requests, on too few bytes
        /// it re-arms the timer, and on a good reply it publishes the frame. After a success
        /// nothing in this class requests the next frame, so the caller must call
        /// StartReceiveExportedData again.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            byte remoteCommand;
            byte localCommand;
            ushort dataLength;

            // Stopping at once keeps ticks from overlapping and makes Timer.Enabled false, which
            // StartReceiveExportedData requires before it will resend.
            _Timer.Stop();
            _Timer.Enabled = false;

            if (_SerialPort.IsOpen == false)
            {
                return;
            }

            int bytesRead = _SerialPort.BytesToRead;

            // Check if data has been too long
            if (_ReceiveTimeoutStopwatch.ElapsedMilliseconds > 500)
            {
                // More than 500 ms since the request: send it again, which also restarts the
                // stopwatch; at 50 ms per poll, about ten polls fit before a retry.
                StartReceiveExportedData();
                return;
            }

            // Check if all data has been read
            if (_SerialPort.BytesToRead < _ActiveCommand.RXExpectedSizeBytes)
            {
                // Not all bytes have arrived yet; poll again in 50 ms.
                _Timer.Start();
                return;
            }

            // Read payload
            _SerialPort.Read(_ActiveCommand.RXBuffer, 0, _ActiveCommand.RXExpectedSizeBytes);
            // Reply header: status byte, echoed command ID, then a big-endian 16-bit length; the
            // stream is rewound because it is reused for every reply.
            _ActiveCommand.RXBufferStream.Position = 0;
            remoteCommand = _ActiveCommand.RXBufferReader.ReadByte();
            localCommand = _ActiveCommand.RXBufferReader.ReadByte();
            dataLength = _ActiveCommand.RXBufferReader.ReadUInt16BigEndian();

            // A status other than 0x06, a different command ID or a wrong length each discard the
            // reply and request a new image.
            if (remoteCommand != 0x06)
            {
                StartReceiveExportedData();
                return;
            }

            if (localCommand != _ActiveCommand.CommandID)
            {
                StartReceiveExportedData();
                return;
            }

            // Expected length is 2 × 60 × 160 + 2 = 19202: 19200 bytes of 16-bit distances for a
            // 160 by 60 image plus 2 more bytes.
            if (dataLength != 2 * 60 * 160 + 2)
            {
                StartReceiveExportedData();
                return;
            }

            // Copy exported image to distance buffer
            lock (_DataLock)
            {
                // Distances start after the 4-byte header; the next 19200 bytes are zeroed, while
                // _RXDataLength reports only the first 19200.
                Array.Copy(_GetImageCommand.RXBuffer, 4, _RXDataBuffer, 0, 19200);
                Array.Clear(_RXDataBuffer, 19200, 19200);
                _RXDataLength = 19200;
                // Incremented inside the lock so FrameNumber and the buffer contents change
                // together for readers.
                _FrameNumber++;
            }

            // Temporarily hold-up until image is copied..
            Thread.Sleep(500);
            // The event is raised 500 ms after the copy, on the timer's thread.
            FireEvent_StateUpdated(CommandPortEventType.DATA_EXPORT_COMPLETED);
        }

        /// <summary>
        /// Copies the latest frame into dataBuffer, which must hold at least _RXDataLength bytes,
        /// 19200 after a frame; returns false with dataLength 0 before the first frame. Nothing
        /// marks a frame as consumed, so the same frame can be read again.
        /// </summary>
        public bool ReadData(byte[] dataBuffer, ref int dataLength)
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
            }

            return true;
        }


        #region [ Utility Methods ]

        public int FrameNumber
        {
            get
            {
                // Locked so the count matches the buffer ReadData copies.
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
                return (_SerialPort.IsOpen == true ? true : false);
            }
        }

        public int CurrentBytesReceived
        {
            get
            {
                return (_RXBufferLength);
            }
        }

        public int PreviousBytesReceived
        {
            get
            {
                return _PreviousBytesReceived;
            }
        }

        public double CurrentReceiveTimeMsec
        {
            get
            {
                return _ReceiveStopWatch.ElapsedMilliseconds;
            }
        }

        public double PreviousReceiveTimeMsec
        {
            get
            {
                return _PreviousReceiveTimeMsec;
            }
        }

        // Returns serial port settings
        public CapturePortInfo PortInfo
        {
            get
            {
                return _PortInfo;
            }
        }
        private CapturePortInfo _PortInfo = new CapturePortInfo();
        private readonly object _DataLock = new object();
        #endregion
    }
}

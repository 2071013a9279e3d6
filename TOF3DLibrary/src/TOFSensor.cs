using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.ComponentModel;

namespace TOF3DLibrary
{
    //
    //  Class which manages multiple connections with a TOF camera.
    //  It uses two ports: one for sending commands, and one for receiving image data.
    //
    public class TOFSensor : INotifyPropertyChanged
    {
        //
        //  constructor
        //
        public TOFSensor(string descriptorID)
        {
            // store ID
            DescriptorID = descriptorID;

            // create streams and readers for parsing camera output
            _RawDataStream = new MemoryStream(_RawDataBuffer);
            // The reader parses whatever ReadTOF3DData writes into _RawDataBuffer. The stream
            // wraps that fixed array, so it cannot grow past 2,000,000 bytes. Only the processing
            // thread uses it.
            _RawDataReader = new BinaryReader(_RawDataStream);

            // configure connection events
            _BannerCapturePort.Updated += OnBannerCapturePortEvent;

            // configure connection events
            _BannerCommandPort.Updated += OnBannerCommandPortEvent;
            _BannerCommandPort.CommandOperationEvent += OnBannerCommandPortCommandOperationEvent;

            // define temperature statistics object
            _TemporalCaptureTemperatureStats[0] = new TOFStats();
            // One statistic per temperature reading, Temperature1 to Temperature4, in index order.
            _TemporalCaptureTemperatureStats[1] = new TOFStats();
            _TemporalCaptureTemperatureStats[2] = new TOFStats();
            _TemporalCaptureTemperatureStats[3] = new TOFStats();

            // default integration times for multi-image temporal captures
            SetDefaultTemporalIntegrationTimes();
        }

        // property changed event handler
        public event PropertyChangedEventHandler PropertyChanged;

        // identification information
        public readonly string DescriptorID;

        // connected device information
        private string _ConnectedDevicePartNumber = "";
        private int _ConnectedDeviceProtocolVersion;
        /// <summary>
        /// Default application ID, kept until a part number response replaces it.
        /// </summary>
        private ushort _ConnectedDeviceApplicationID = ApplicationConfig.APP_ID_NO_APPLICATION;

        // byte buffer of incoming data from image stream
        private readonly byte[] _RawDataBuffer = new byte[2000000];

        // stream and reader used to parse the incoming data
        private readonly MemoryStream _RawDataStream;
        private readonly BinaryReader _RawDataReader;

        // command port
        private readonly BannerCommandPort _BannerCommandPort = new BannerCommandPort();

        // capture port 
        private readonly BannerCapturePort _BannerCapturePort = new BannerCapturePort();

        // sensor parameters
        private TOFParameters _SensorParameters = new TOFParameters();

        // user-defined sensor id
        private string _SensorID = "";

        // timer which tracks how long we've been connected
        private Stopwatch _ConnectionTimeStopWatch = new Stopwatch();

        // capture pools and lists
        private List<TOFCapture> _CapturePool = new List<TOFCapture>();
        private List<TOFCapture> _CaptureList = new List<TOFCapture>();
        private readonly object _CaptureLock = new object();
        /// <summary>
        /// Caps both the buffered list and the recycle pool.
        /// </summary>
        private int _CapturePortListMaximumEntries = 30;

        //
        //  Temporal capture data
        //
        public bool TemporalCaptureIncludeDCSFrames = true;
        public int TemporalCaptureStandbyIntegrationUsec = 100;
        public string TemporalCaptureTargetType = "";
        public int TemporalCaptureTotalSamples = 10;
        private TOFArraySum _TemporalCaptureDCS0Sums = new TOFArraySum();
        private TOFArraySum _TemporalCaptureDCS90Sums = new TOFArraySum();
        private TOFArraySum _TemporalCaptureDCS180Sums = new TOFArraySum();
        private TOFArraySum _TemporalCaptureDCS270Sums = new TOFArraySum();
        private TOFArraySum _TemporalCaptureAmplitudeSums = new TOFArraySum();
        private TOFArraySum _TemporalCaptureDistanceSums = new TOFArraySum();
        private TOFArraySum _TemporalCaptureXSums = new TOFArraySum();
        private TOFArraySum _TemporalCaptureYSums = new TOFArraySum();
        private TOFArraySum _TemporalCaptureZSums = new TOFArraySum();
        private TOFCapture _UserLockedCapture;
        private bool _TemporalCaptureRecording;
        private bool _TemporalCaptureFinished;
        public StreamWriter TemporalCaptureLogFileWriter;
        public int TemporalCaptureLogFileEntries;
        public bool TemporalCaptureSetIsOpen;
        public bool TemporalCaptureGroupActive;
        private TOFStats[] _TemporalCaptureTemperatureStats = new TOFStats[4];
        public int[] TemporalCaptureIntegrationTimes;
        public int TemporalCaptureIntegrationTimeUsec;
        public int TemporalCaptureIntegrationIndex;
        public bool TemporalCaptureStddevRequired;
        public bool TemporalCaptureSpansRequired;
        public bool TemporalCaptureUseSetV;
        public double TemporalCaptureXMM;
        public double TemporalCaptureYMM;
        public double TemporalCaptureZMM;
        public double TemporalCapturePitchDegrees = 0;
        public double TemporalCaptureRollDegrees = 0;
        public double TemporalCaptureYawDegrees = 0;
        public double TemporalCaptureAmbientDegreesC = 0;
        public double TemporalCaptureCaseDegreesC = 0;
        public double TemporalCaptureStartTimeMsec = 0;
        public double TemporalCaptureEndTimeMsec = 0;
        public int TemporalCaptureStartFrameNumber = 0;
        public int TemporalCaptureEndFrameNumber = 0;
        public int TemporalCaptureMissedFrames = 0;

        //
        //  Boresight tuner results
        //
        public bool BoresightDataValid = false;
        public int BoresightCenterX;
        public int BoresightCenterY;
        public int BoresightDX;
        public int BoresightDY;
        public int BoresightAngle1Degrees;
        public int BoresightAngle2Degrees;
        public int BoresightWidth;
        public int BoresightHeight;

        //
        //  Focus tuner results
        //
        public int FocusCenterX = 10;
        public int FocusCenterY = 10;
        public int FocusWidth = 10;
        public int FocusHeight = 10;
        public int FocusStepSize = 2;
        public double InvalidsPercentage;
        public double InteriorGoodPercentage;
        public double ExteriorGoodPercentage;
        public double LargestSlopeAngleDegrees;
        public double LargestStepSize;

        //
        //  Values related to boresight tuner
        //
        public int BoresightROIWidth = 50;           // width of region of interest in the boresight matrix
        public int BoresightROIHeight = 50;          // height of the region of interest in the boresight matrix
        public int BoresightMinimumValue = 1;        // minimum value for a beam match
        public int BoresightMaximumValue = 90;       // maximum value for a beam match
        public int BoresightMinimumArea = 300;
        public int BoresightMaximumArea = 1000;
        public int BoresightULX = 31;
        public int BoresightULY = 38;
        public int BoresightURX = 215;
        public int BoresightURY = 38;
        public int BoresightLLX = 31;
        public int BoresightLLY = 165;
        public int BoresightLRX = 215;
        public int BoresightLRY = 165;

        // processing thread where captures are convered from streams to buffers
        private Thread _ProcessingThread;
        /// <summary>
        /// Read by the capture port handler to skip signalling while a parse is running.
        /// </summary>
        private bool _ProcessingThreadWorking;
        private bool _ProcessingThreadStop;

        // signaler used to wake up the background processing thread
        private AutoResetEvent _ProcessingResetEvent = new AutoResetEvent(false);

        // set to true once we have determined device protocol and are managing streaming
        bool _PointCloudStreamingRequiresEnabled = false;



        //
        //  Populate the default temporal integration times
        //
        public void SetDefaultTemporalIntegrationTimes()
        {
            // A new array replaces the old one, so callers holding the previous reference keep the
            // old values. The eight defaults rise from 50 to 1000.
            TemporalCaptureIntegrationTimes = new int[8];
            TemporalCaptureIntegrationTimes[0] = 50;
            TemporalCaptureIntegrationTimes[1] = 75;
            TemporalCaptureIntegrationTimes[2] = 125;
            TemporalCaptureIntegrationTimes[3] = 200;
            TemporalCaptureIntegrationTimes[4] = 300;
            TemporalCaptureIntegrationTimes[5] = 448;
            TemporalCaptureIntegrationTimes[6] = 675;
            TemporalCaptureIntegrationTimes[7] = 1000;
        }

        //
        //  Begin connection with device.  Once camera is connected 
        //  we will start capturing images
        //
        public bool BeginConnection(IPAddress ipAddress)
        {
            // launch new thread to process images
            _ProcessingThread = new Thread(() => { ThreadBody(); });
            // Started before any port connects, so the thread is already waiting when the first
            // DATA_EXPORT_COMPLETED arrives. IsBackground is not set, so this thread keeps the
            // process alive until it is stopped.
            _ProcessingThread.Start();

            // star timer for how long we are connected
            _ConnectionTimeStopWatch.Restart();

            // save sensor IP address
            _SensorParameters.SensorIPAddress = ipAddress.ToString();

            // launch command port connection
            _BannerCommandPort.Connect(_SensorParameters.SensorIPAddress, "", 32000);

            // we'll report status once we receive a command operation complete event
            return true;
        }

        //
        //  Notify caller of property changed
        //
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //
        //  Method called on background thread to manage the incoming stream of capture data.
        //
        private void ThreadBody()
        {
            BannerCapture newCapture;
            int dataByteCount;
            ushort version = 0;
            uint HAE;
            uint VAE;

            // thread-safe flag to exit thread
            while (true)
            {
                // wait for wake-up notification
                _ProcessingResetEvent.WaitOne();

                // test if we should exit
                if (_ProcessingThreadStop)
                {
                    // The flag is cleared on exit so a thread started by a later BeginConnection
                    // is not stopped at once.
                    _ProcessingThreadStop = false;
                    return;
                }

                // set working flag for external monitoring
                _ProcessingThreadWorking = true;

                // attempt to fetch a capture object from the stream
                newCapture = null;
                dataByteCount = 0;
                version = 0;
                bool spatialFilterEnabled = false;
                HAE = 0;
                VAE = 0;
                if (_BannerCapturePort.ReadTOF3DData(_RawDataBuffer, ref dataByteCount, ref version, ref HAE, ref VAE) == false)
                {
                    // wake up flag and cycle
                    _ProcessingThreadWorking = false;
                    continue;
                }

                lock (_CaptureLock)
                {
                    // attempt to reuse an existing capture object
                    while (_CapturePool.Count > 0)
                    {
                        // The pool is consumed from the front. Entries that are not BannerCapture
                        // are removed and dropped rather than reused.
                        if (_CapturePool[0] is BannerCapture)
                        {
                            newCapture = (BannerCapture)_CapturePool[0];
                            _CapturePool.RemoveRange(0, 1);
                            break;
                        }
                        _CapturePool.RemoveRange(0, 1);
                    }
                }

                // do we require a new capture object to be allocated
                if (newCapture == null)
                {
                    newCapture = new BannerCapture();
                }
                else
                {
                    // Clears the previous frame's data from a recycled object before parsing into
                    // it.
                    newCapture.ResetAll();
                }

                // parse image from stream
                if (newCapture.ParseFromStream(_ConnectedDeviceApplicationID, _SensorID, 
                    _RawDataReader, dataByteCount, _BannerCapturePort.FrameNumber, HAE, VAE, 
                    _SensorParameters, ref spatialFilterEnabled) == false)
                {
                    // A capture that failed to parse goes back to the pool instead of the buffered
                    // list.
                    lock (_CaptureLock)
                    {
                        _CapturePool.Add(newCapture);
                        newCapture = null;
                    }

                    // wake up flag and cycle
                    _ProcessingThreadWorking = false;
                    continue;
                }

                // in case we have per-sensor DCS values, easier to track reflectance when we have all 4 of them
                if (newCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_0) &&
                    newCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_90) &&
                    newCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_180) &&
                    newCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_270))
                {
                    // Statistics need all four DCS packages 50 to 53. Amplitude and distance are
                    // derived only when package 1 or 2 is missing, so camera-supplied values are
                    // never overwritten.
                    newCapture.ComputeDCSStatistics();

                    if (newCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES) == false  ||
                        newCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES) == false)
                    {
                        newCapture.ComputeDCSToAmplitudeAndDistance();
                    }
                }

                // in case we lack confidence images, create them
                if (_TemporalCaptureRecording == false)
                {
                    if (newCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES) &&
                        newCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Xs) &&
                        newCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Ys))
                    {
                        newCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs);
                    }

                    if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES) &&
                        newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) &&
                        newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys))
                    {
                        newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs);
                    }
                }

                // synchronize access to capture buffer before adding
                lock (_CaptureLock)
                {
                    // add latest capture
                    TOFCapture unneededCapture = null;
                    // The newest capture is always last and the oldest is at index 0.
                    _CaptureList.Add(newCapture);
                    
                    // delete excess captures
                    while (_CaptureList.Count > _CapturePortListMaximumEntries)
                    {
                        // identify capture object that we are deleting
                        unneededCapture = _CaptureList[0];

                        // remove from list
                        _CaptureList.RemoveAt(0);

                        // recycle capture object if there is room in cache
                        if (_CapturePool.Count < _CapturePortListMaximumEntries && unneededCapture != _UserLockedCapture)
                        {
                            if (unneededCapture is BannerCapture)
                            {
                                _CapturePool.Add(unneededCapture);
                            }
                        }
                    }
                }


                // check if we have collected the integrations needed for current temporal capture 
                if (_TemporalCaptureRecording && newCapture.SensorParameters.IntegrationTimeUsec == TemporalCaptureIntegrationTimeUsec)
                {
                    // if this is just starting, record start count and time
                    if (_TemporalCaptureAmplitudeSums.TotalSamples == 0)
                    {
                        TemporalCaptureStartFrameNumber = newCapture.FrameNumber;
                        TemporalCaptureStartTimeMsec = _ConnectionTimeStopWatch.ElapsedMilliseconds;
                    }

                    // update sums
                    if (newCapture.HasFilteredDataPackages)
                    {
                        if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES))
                        {
                            _TemporalCaptureAmplitudeSums.AddSample(newCapture.FilteredAmplitudes);
                        }

                        if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES))
                        {
                            _TemporalCaptureDistanceSums.AddSample(newCapture.FilteredDistancesMM);
                        }

                        if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs))
                        {
                            _TemporalCaptureXSums.AddSample(newCapture.FilteredXsMM);
                        }

                        if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys))
                        {
                            _TemporalCaptureYSums.AddSample(newCapture.FilteredYsMM);
                        }

                        if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
                        {
                            _TemporalCaptureZSums.AddSample(newCapture.FilteredZsMM);
                        }
                    }
                    else
                    {
                        _TemporalCaptureAmplitudeSums.AddSample(newCapture.RawAmplitudes);
                        _TemporalCaptureDistanceSums.AddSample(newCapture.RawDistancesMM);
                    }

                    // add dcs, if required
                    if (newCapture.HasDCSFrames && TemporalCaptureIncludeDCSFrames != false)
                    {
                        _TemporalCaptureDCS0Sums.AddSample(newCapture.DCS0, 2222222L);
                        _TemporalCaptureDCS90Sums.AddSample(newCapture.DCS90, 2222222L);
                        _TemporalCaptureDCS180Sums.AddSample(newCapture.DCS180, 2222222L);
                        _TemporalCaptureDCS270Sums.AddSample(newCapture.DCS270, 2222222L);
                    }

                    // update temperature statistics, if temp available
                    _TemporalCaptureTemperatureStats[0].AddValue(newCapture.SensorParameters.Temperature1);
                    _TemporalCaptureTemperatureStats[1].AddValue(newCapture.SensorParameters.Temperature2);
                    _TemporalCaptureTemperatureStats[2].AddValue(newCapture.SensorParameters.Temperature3);
                    _TemporalCaptureTemperatureStats[3].AddValue(newCapture.SensorParameters.Temperature4);

                    // notify caller if we are finished
                    if (_TemporalCaptureAmplitudeSums.TotalSamples >= TemporalCaptureTotalSamples)
                    {
                        _TemporalCaptureRecording = false;
                        TemporalCaptureEndTimeMsec = _ConnectionTimeStopWatch.ElapsedMilliseconds;
                        TemporalCaptureEndFrameNumber = newCapture.FrameNumber;
                        // Frames the camera sent but this loop never counted, assuming frame
                        // numbers rise by one per frame. Example: start 100, end 111, 10 samples
                        // gives (111 - 100 + 1) - 10 = 2 missed.
                        TemporalCaptureMissedFrames = (TemporalCaptureEndFrameNumber - TemporalCaptureStartFrameNumber + 1) - TemporalCaptureTotalSamples;
                        _TemporalCaptureFinished = true;
                        // Raised on the processing thread, so handlers run there and must marshal
                        // to a UI thread themselves. The name passed is not a property of this
                        // class.
                        NotifyPropertyChanged("RecordingFinished");
                    }
                }

                // release working flag
                _ProcessingThreadWorking = false;
            }
        }

        //
        //  Terminate connection to sensor
        //
        private void TerminateSensorConnection()
        {
            // disconnect both ports - do not wait because it may never complete
            if (_BannerCapturePort.IsConnected)            
            {
                _BannerCapturePort.Disconnect(true);
            }

            if (_BannerCommandPort.IsConnected)
            {
                _BannerCommandPort.Disconnect();
            }

            // release latest capture
            ReleaseLatestCapture();

            // recycle memory buffers
            lock (_CaptureLock)
            {
                _CapturePool.Clear();
                _CaptureList.Clear();
            }

            // release connection time stopwatch
            _ConnectionTimeStopWatch.Stop();

            // stop processing thread
            _ProcessingThreadStop = true;
            _ProcessingResetEvent.Set();
        }

        //
        //  Event handler for command port events
        //
        private void OnBannerCommandPortEvent(object sender, CommandPortEventArgs e)
        {
            // port events
            if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
            {
                TerminateSensorConnection();
            }
            else if (e.EventType == CommandPortEventType.RECEIVE_TIMEOUT)
            {
                TerminateSensorConnection();
            }
            else if (e.EventType == CommandPortEventType.COMMAND_READ)
            {
                // read responses to all commands
                if (e.Cmd == null || e.Cmd.CmdOp != CommandOp.READ_OP)
                {
                    // Only responses to READ_OP commands are handled. Everything else is ignored.
                    return;
                }

                // received protocol version
                if (e.Cmd.CmdObj == CommandObj.DEVICE_PROTOCOL)
                {
                    _ConnectedDeviceProtocolVersion = Convert.ToInt32(e.Cmd.CmdRst);
                    // Protocol 27 and above must be sent an export control command once the
                    // capture port connects, or streaming stays at the device default.
                    _PointCloudStreamingRequiresEnabled = (_ConnectedDeviceProtocolVersion >= 27);

                    // The part number is requested only from protocol 11 on. Below that the
                    // application ID stays at its default of 10.
                    if (_ConnectedDeviceProtocolVersion >= 11)
                    {
                        _BannerCommandPort.GetDevicePartNumber(false);
                    }

                    // give the camera time to finish
                    Thread.Sleep(500);

                    // we have a connection to the command port -- let's start the image port
                    _BannerCapturePort.Connect(_SensorParameters.SensorIPAddress, "", 32200);
                }

                // received camera ID
                else if (e.Cmd.CmdObj == CommandObj.DEVICE_PART_NUMBER_OBJ)
                {
                    _ConnectedDevicePartNumber = e.Cmd.CmdRst;
                    // Used by ParseFromStream for every following frame. Frames parsed before this
                    // response use the default of 10.
                    _ConnectedDeviceApplicationID = ApplicationConfig.GenerateLegacyApplicationID(_ConnectedDeviceProtocolVersion, 7010, _ConnectedDevicePartNumber);
                }
            }
        }
        
        //
        //  Event handler for command operations sent to the TOF sensor
        //
        private void OnBannerCommandPortCommandOperationEvent(object sender, CommandOperationEventArgs e)
        {
        }

        //
        //  Event handler for capture port events
        //
        private void OnBannerCapturePortEvent(object sender, CommandPortEventArgs e)
        {
            // connection completed?
            if (e.EventType == CommandPortEventType.CONNECTED)
            {
                // start async read
                _BannerCapturePort.StartReceiveExportedData();

                // go into image capture mode if supported (default HEADER_ONLY)
                if (_PointCloudStreamingRequiresEnabled)
                {
                    byte[] imageModeCmdArray = BannerCapturePortCommand.CreateImageExportControlCommand(_CapturePortExportMode, _CapturePortPayloadType, false);
                    _BannerCapturePort.UploadCommand(imageModeCmdArray, imageModeCmdArray.Length);
                }
            }
            
            // capture port has been disconnected
            else if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
            {
                TerminateSensorConnection();
            }
            else if (e.EventType == CommandPortEventType.DISCONNECTED)
            {
                string msg = _BannerCapturePort.PortInfo.ErrorDescription;
                TerminateSensorConnection();
            }
            else if (e.EventType == CommandPortEventType.RECEIVE_TIMEOUT)
            {
                string msg = _BannerCapturePort.PortInfo.ErrorDescription;
                TerminateSensorConnection();
            }

            // data export completed bytes received, time to process in background
            else if (e.EventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
            {
                // has a new image arrived
                if (_ProcessingThreadWorking == false)
                {
                    _ProcessingResetEvent.Set();
                }

                // launch the next async port read
                if (_BannerCapturePort.IsConnected)
                {
                    // The next read is armed only while connected, so nothing is read after a
                    // disconnect.
                    _BannerCapturePort.StartReceiveExportedData();
                }
            }
        }

        //
        //  Change content in camera
        //
        private bool OverrideCapturePortMode(uint capturePortExportMode, uint capturePortPayloadType)
        {
            // test if capture port is open and connected
            if (_BannerCapturePort.IsConnected == false)
            {
                return false;
            }

            // upload override command
            byte[] imageModeCmdArray = BannerCapturePortCommand.CreateImageExportControlCommand(capturePortExportMode, capturePortPayloadType, false);
            if (_BannerCapturePort.UploadCommand(imageModeCmdArray, imageModeCmdArray.Length) == false)
            {
                return false;
            }

            // success
            return true;
        }

        //
        //  Terminate connection with sensor and release all resources
        //
        public bool EndConnection()
        {
            TerminateSensorConnection();
            return true;
        }

        //
        //  Reset boresight tuning results
        //
        public void ResetBoresightResults()
        {
            BoresightDataValid = false;
            BoresightCenterX = 0;
            BoresightCenterY = 0; 
            BoresightDX = 0;
            BoresightDY = 0;
            BoresightAngle1Degrees = 0;
            BoresightAngle2Degrees = 0;
            BoresightWidth = 0;
            BoresightHeight = 0;

        }
        //
        //  Initiate temporal capture
        //
        public bool InitiateTemporalCapture(bool useMultipleIntegrations)
        {
            string errorMsg;
            TOFCapture latestCapture = null;

            // make sure there is a connected camera
            if (IsConnected == false)
            {
                return false;
            }

            // make sure there is a valid capture available
            if (_CaptureList.Count <= 0)
            {
                return false;
            }

            // access latest capture
            lock (_CaptureLock)
            {
                latestCapture = _CaptureList[_CaptureList.Count - 1];
            }

            // set the camera to the temporal capture integration value
            bool response = false;
            if (TemporalCaptureUseSetV)
            {
                response = _BannerCommandPort.ExecuteRawCommand("SETV integration " + TemporalCaptureIntegrationTimeUsec.ToString(), out errorMsg);
            }
            else
            {
                response = _BannerCommandPort.ExecuteRawCommand("SET integration " + TemporalCaptureIntegrationTimeUsec.ToString(), out errorMsg);
            }

            // On a failed command nothing below has run, so flags and sums from any earlier
            // recording are left as they were.
            if (response == false)
            {
                return false;
            }

            // set recording to false, clear finished flag
            _TemporalCaptureRecording = false;
            _TemporalCaptureFinished = false;
            TemporalCaptureStartFrameNumber = 0;
            TemporalCaptureEndFrameNumber = 0;
            TemporalCaptureMissedFrames = 0;
            TemporalCaptureStartTimeMsec = 0;
            TemporalCaptureEndTimeMsec = 0;

            // initialize sums with defaults based on what was required within most recent image, and invalid value expectations
            if (latestCapture.HasFilteredDataPackages)
            {
                if (latestCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES))
                {
                    _TemporalCaptureAmplitudeSums.Restart(latestCapture.FilteredAmplitudes.Length, 0, 1, 15000, 0);
                }

                if (latestCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES))
                {
                    _TemporalCaptureDistanceSums.Restart(latestCapture.FilteredDistancesMM.Length, 0, 1, 15000, 0);
                }

                if (latestCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs))
                {
                    _TemporalCaptureXSums.Restart(latestCapture.FilteredXsMM.Length, 0, -15000, 15000, -32000);
                }

                if (latestCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys))
                {
                    _TemporalCaptureYSums.Restart(latestCapture.FilteredYsMM.Length, 0, -15000, 15000, -32000);
                }

                if (latestCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
                {
                    _TemporalCaptureZSums.Restart(latestCapture.FilteredZsMM.Length, 0, 1, 15000, 0);
                }
            }
            else
            {
                _TemporalCaptureAmplitudeSums.Restart(latestCapture.RawAmplitudes.Length, 0, 1, 15000, 0);
                _TemporalCaptureDistanceSums.Restart(latestCapture.RawDistancesMM.Length, 0, 1, 15000, 0);
            }

            if (latestCapture.HasDCSFrames && TemporalCaptureIncludeDCSFrames != false)
            {
                _TemporalCaptureDCS0Sums.Restart(latestCapture.DCS0.Length, 0, -4095, 4095, -32000);
                _TemporalCaptureDCS90Sums.Restart(latestCapture.DCS90.Length, 0, -4095, 4095, -32000);
                _TemporalCaptureDCS180Sums.Restart(latestCapture.DCS180.Length, 0, -4095, 4095, -32000);
                _TemporalCaptureDCS270Sums.Restart(latestCapture.DCS270.Length, 0, -4095, 4095, -32000);
            }

            // reset temperature statistics
            _TemporalCaptureTemperatureStats[0].Start(TemporalCaptureTotalSamples, 1);
            _TemporalCaptureTemperatureStats[1].Start(TemporalCaptureTotalSamples, 1);
            _TemporalCaptureTemperatureStats[2].Start(TemporalCaptureTotalSamples, 1);
            _TemporalCaptureTemperatureStats[3].Start(TemporalCaptureTotalSamples, 1);

            // start recording  (if its not already - maybe due to a SET command)
            _TemporalCaptureRecording = true;

            // success
            return true;
        }

        //
        //  Test if there is a valid connection to a TOF camera
        //
        public bool IsConnected
        {
            get
            {
                // Connected only when both ports are up.
                return _BannerCommandPort.IsConnected && _BannerCapturePort.IsConnected;
            }
        }

        //
        //  Compute a time average of a set of captures
        //
        public TOFCapture ComputeTemporalCapture(int temporalDepth)
        {
            // create list of captures
            List<TOFCapture> captureList = new List<TOFCapture>();
            lock (_CaptureLock)
            {
                // A depth larger than the buffer is clamped to it. Zero or a negative depth yields an
                // empty list and a null result.
                if (temporalDepth > _CaptureList.Count)
                {
                    temporalDepth = _CaptureList.Count;
                }

                // begin summing
                for (int i = 0; i < temporalDepth; i++)
                {
                    // Collected newest first, so index 0 is the latest capture.
                    captureList.Add(_CaptureList[_CaptureList.Count - 1 - i]);
                }

                // test if empty list or single-element list exceptions
                if (captureList.Count < 1)
                {
                    return null;
                }
                else if (captureList.Count == 1)
                {
                    // A single capture is returned as the buffered object itself, not an average.
                    return captureList[0];
                }

                // generate average of capture list
                return TOFCapture.CreateAveragedCapture(captureList, captureList[0].FrameNumber);
            }
        }

        //
        //  Lock latest capture so that it isn't overwritten
        //
        public bool LockLatestCapture()
        {
            // test if lock already in place
            if (_UserLockedCapture != null)
            {
                return false;
            }

            // atomic
            lock (_CaptureLock)
            {
                if (_CaptureList.Count <= 0)
                {
                    return false;
                }

                // inserted locked object, which will not be overwritten by streaming system
                TOFCapture latestCapture = _CaptureList[_CaptureList.Count - 1];
                // The locked object stays in the buffered list until trimmed. LatestCapture
                // returns it instead of newer frames.
                _UserLockedCapture = latestCapture;
                return true;
            }
        }

        //
        //  Release latest capture so that system can reclaim memory 
        //
        public bool ReleaseLatestCapture()
        {
            // test if lock already in place
            if (_UserLockedCapture == null)
            {
                return false;
            }

            // atomic
            lock (_CaptureLock)
            {
                // make sure that we have not added the outdated capture to the list.
                for (int i = 0; i < _CaptureList.Count; i++)
                {
                    if (_CaptureList[i] == _UserLockedCapture)
                    {
                        _UserLockedCapture = null;
                        return true;
                    }
                }

                // recycle capture object
                _CapturePool.Add(_UserLockedCapture);
                _UserLockedCapture = null;
                return true;
            }
        }

        //
        //  Fetch the most recent capture from the camera
        //
        public TOFCapture LatestCapture
        {
            get
            {
                // we ignore outdated captures that we have handed to external users
                if (_UserLockedCapture != null)
                {
                    // While a capture is locked, newer frames are hidden from this property.
                    return _UserLockedCapture;
                }

                // are there captures from the TOF stream
                if (_CaptureList.Count <= 0)
                {
                    return null;
                }

                // find the latest capture from the stream
                return _CaptureList[_CaptureList.Count - 1];
            }
        }

        //
        //  Fetch the most recent capture from the camera
        //
        public TOFCapture PreviousCapture
        {
            get
            {
                // are there captures from the TOF stream
                if (_CaptureList.Count <= 1)
                {
                    return null;
                }

                // find the latest capture from the stream
                return _CaptureList[_CaptureList.Count - 2];
            }
        }

        //
        //  Save all captures in list to a destination directory
        //
        public bool SaveCaptureListToDisk(string destinationPath)
        {
            TOFFile captureFile = new TOFFile();
            TOFCapture latestCapture = null;
            string path = "";
            string errorMsg = "";

            // access capture list
            lock (_CaptureLock)
            {
                if (_CaptureList.Count <= 0)
                {
                    return false;
                }

                // save all captures in list
                DisplayParameters displayParameters = new DisplayParameters(-2040, 2048,
                    0, 10000, 1, 10000,
                    -10000, 10000, -10000, 10000,
                    -10000, 10000);
                
                // Files are named by serial number, 1-based position and frame number. Example:
                // serial ABC, position 1, frame 42 gives ABC_000001_Frame_000042.t3f. Writing
                // stops at the first failure and leaves earlier files in place. The lock is held
                // throughout, so the processing thread cannot add captures meanwhile.
                for (int i = 0; i < _CaptureList.Count; i++)
                {
                    latestCapture = _CaptureList[i];
                    path = destinationPath + "\\";
                    path += latestCapture.SensorParameters.SerialNumber + "_";
                    path += String.Format("{0:D6}_", i + 1);
                    path += String.Format("Frame_{0:D6}", latestCapture.FrameNumber);
                    path += ".t3f";

                    // write captures to disk
                    if (captureFile.WriteSequenceFile(path, latestCapture, latestCapture.SensorParameters, displayParameters, ref errorMsg) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        
        //
        //  Command port used to tell camera how to behave
        //
        public BannerCommandPort CommandPort
        {
            get
            {
                return _BannerCommandPort;
            }
        }

        //
        //  Payload type exported to compute node
        //
        private bool _IsImageCaptureEnabled = true;
        private uint _CapturePortExportMode = BannerCapturePortCommand.VALUE_EXPORT_MODE_CONTINUOUS;
        private uint _CapturePortPayloadType = BannerCapturePortCommand.PAYLOADS_DEFAULT;

        //
        //  Override the algorithm that dynamically determines how many
        //  frames should be stored in the internal buffer.
        //
        public int CapturePortListMaximumEntries
        {
            get
            {
                return _CapturePortListMaximumEntries;
            }
            set
            {
                // Values of 2 or less are ignored without error. A new maximum takes effect when
                // the next capture is added.
                if (value <= 2)
                {
                    return;
                }

                if (value == _CapturePortListMaximumEntries)
                {
                    return;
                }

                _CapturePortListMaximumEntries = value;
            }
        }

        //
        //  Access the capture port.  This class computes the capture port export mode
        //  automatically and you should only use this capability when testing and 
        //  debugging.
        //
        public uint CapturePortExportMode
        {
            get
            {
                return _CapturePortExportMode;
            }
            set
            {
                if (value == _CapturePortExportMode)
                {
                    return;
                }

                _CapturePortExportMode = value;
                // The value is always stored. It is sent at once only while connected with capture
                // enabled; on a new connection it goes out only for protocol 27 and above.
                if (_BannerCapturePort.IsConnected && _IsImageCaptureEnabled)
                {
                    OverrideCapturePortMode(_CapturePortExportMode, _CapturePortPayloadType);
                }
            }
        }

        //
        //  Access the capture port.  This class computes the capture port payload type
        //  automatically and you should only use this capability when testing and 
        //  debugging.
        //
        public uint CapturePortPayloadType
        {
            get
            {
                return _CapturePortPayloadType;
            }
            set
            {
                if (value == _CapturePortPayloadType)
                {
                    return;
                }

                _CapturePortPayloadType = value;
                if (_BannerCapturePort.IsConnected && _IsImageCaptureEnabled)
                {
                    OverrideCapturePortMode(_CapturePortExportMode, _CapturePortPayloadType);
                }
            }
        }

        //
        //  Control access to the camera.  This will override the automatic payload
        //  type control that happens when the capture port connection is created.
        //
        public bool IsImageCaptureEnabled
        {
            get
            {
                return _IsImageCaptureEnabled;
            }
            set
            {
                if (value == _IsImageCaptureEnabled)
                {
                    return;
                }

                _IsImageCaptureEnabled = value;
                if (_BannerCapturePort.IsConnected)
                {
                    // send command if changed and connected
                    if (_IsImageCaptureEnabled)
                    {
                        OverrideCapturePortMode(_CapturePortExportMode, _CapturePortPayloadType);
                    }
                    else
                    {
                        // Disabling switches the camera to export off with header-only payload.
                        // Re-enabling restores the stored mode and payload. Upload failures are
                        // not reported.
                        OverrideCapturePortMode(BannerCapturePortCommand.VALUE_EXPORT_MODE_OFF, BannerCapturePortCommand.PAYLOADS_HEADER_ONLY);
                    }
                }
            }
        }

        //
        //  Access the object used to capture data from the TOF sensor
        //
        public BannerCapturePort CapturePort
        {
            get
            {
                return _BannerCapturePort;
            }
        }

        //
        //  Test if temporal capture is still under way
        //
        public bool TemporalCaptureRecording
        {
            get
            {
                return _TemporalCaptureRecording;
            }
        }

        //
        //  Test if temporal capture is finished
        //
        public bool TemporalCaptureFinished
        {
            get
            {
                return _TemporalCaptureFinished;
            }
        }

        //
        //  Access raw DCS 0 frame sum during capture
        //
        public TOFArraySum TemporalCaptureDCS0Sums
        {
            get
            {
                return _TemporalCaptureDCS0Sums;
            }
        }

        //
        //  Access raw DCS90 frame sum during capture
        //
        public TOFArraySum TemporalCaptureDCS90Sums
        {
            get
            {
                return _TemporalCaptureDCS90Sums;
            }
        }

        //
        //  Access raw DCS 180 frame sum during capture
        //
        public TOFArraySum TemporalCaptureDCS180Sums
        {
            get
            {
                return _TemporalCaptureDCS180Sums;
            }
        }

        //
        //  Access raw DCS 270 frame sum during capture
        //
        public TOFArraySum TemporalCaptureDCS270Sums
        {
            get
            {
                return _TemporalCaptureDCS270Sums;
            }
        }

        //
        //  Access amplitude frame sum during capture
        //
        public TOFArraySum TemporalCaptureAmplitudeSums
        {
            get
            {
                return _TemporalCaptureAmplitudeSums;
            }
        }

        //
        //  Access distance frame sum during capture
        //
        public TOFArraySum TemporalCaptureDistanceSums
        {
            get
            {
                return _TemporalCaptureDistanceSums;
            }
        }

        //
        //  Access X frame sum during capture
        //
        public TOFArraySum TemporalCaptureXSums
        {
            get
            {
                return _TemporalCaptureXSums;
            }
        }

        //
        //  Access Y frame sum during capture
        //
        public TOFArraySum TemporalCaptureYSums
        {
            get
            {
                return _TemporalCaptureYSums;
            }
        }

        //
        //  Access Z frame sum during capture
        //
        public TOFArraySum TemporalCaptureZSums
        {
            get
            {
                return _TemporalCaptureZSums;
            }
        }

        //
        //  Access temperature statistics collection during caputure
        // 
        public TOFStats[] TemporalCaptureTemperatureStats
        {
            get
            {
                return _TemporalCaptureTemperatureStats;
            }
        }

        //
        //  Test if FMOD frequency information is available
        //
        public bool SupportsFeatureFMod
        {
            get
            {
                // Before the protocol response arrives the version is 0, so both feature tests
                // return false.
                return _ConnectedDeviceProtocolVersion >= 2;
            }
        }

        //
        //  Test if remote spatial filter update information is available
        //
        public bool SupportsSpatialFilter
        {
            get
            {
                return _ConnectedDeviceProtocolVersion >= 4;
            }
        }
    }
}

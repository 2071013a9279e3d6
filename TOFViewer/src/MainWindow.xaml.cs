/*
 * Declares the main window's shared state and its constructor, which sets the window up in a fixed
 * order. The fields hold per-feature settings and buffers: datums, flow, teach-locate, bin fill,
 * boresight, capture sweeps, cursor statistics and temperature trends. There is also one
 * display-parameter set and one capture port per supported sensor family. The constructor picks
 * engineering or customer mode from two DLL files and a command-line switch, then loads persisted
 * display settings and builds the XAML components. It then runs each feature's initializer and
 * seeds several controls before attaching their change handlers. It ends by entering the
 * disconnected state, starting the one-second discovery timer and launching a separate processing
 * thread running ThreadBody.
 */
using System; // Console.WriteLine
using System.Collections.Generic; // List<T>
using System.Globalization; // CultureInfo
using System.IO; // MemoryStream, BinaryReader, stuff for saving bitmaps
using System.Net; // DNS support 
using System.Net.Sockets; //    TCPListener, TCPClient, IPAddress, etc.
using System.Diagnostics; // Process.Start
using System.Text; // Encodings
using System.Threading; // Threads, yield, sleep
using System.Windows; // MessageBox, etc.
using System.Windows.Controls; // Button
using System.Windows.Forms; // FileDialog, Form
using System.Windows.Input; // KeyEvents
using System.Windows.Media; // colors
using System.Windows.Media.Media3D; // 3D polygon creation/play
using System.Windows.Threading; // DispatcherTimer, etc.
using System.Xml;
using System.Xml.Serialization; // XML
using TOF3DLibrary;
using Point = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;
using WMessageBox = System.Windows.Forms.MessageBox;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Three datum lists kept side by side: inputs, computed results and the ROI user controls,
        /// all empty at construction.
        /// </summary>
        List<DatumInputs> _DatumInputs = new List<DatumInputs>();
        List<DatumResults> _DatumResults = new List<DatumResults>();
        List<DatumROIUserControl> _DatumROIs = new List<DatumROIUserControl>();
        string _DatumsPreviousFileName = "";
        /// <summary>
        /// 160 by 60 matches the MIDEVIO capture size used for _GrayscaleCapture and _TOFCapture.
        /// </summary>
        DisplayImage _DatumImageA = new DisplayImage(160, 60, 0, 0);
        /// <summary>
        /// Built with the same four constructor arguments as _DatumImageA, so the A and Z images
        /// share pixel coordinates.
        /// </summary>
        DisplayImage _DatumImageZ = new DisplayImage(160, 60, 0, 0);
        bool _Datums3DRefresh = true;
        List<RenderedDatum3D> _Rendered3DDatums = new List<RenderedDatum3D>();
        List<GeometryModel3D> _DatumsModel3DList = new List<GeometryModel3D>();
        /// <summary>
        /// -1 lies below every valid index, so no register bit counts as selected until a real
        /// index is stored here.
        /// </summary>
        int _SelectedRegisterBitIndex = -1;

        int DATUM_TREND_QUEUE_MAX_LENGTH = 40;
        List<TOFStreak> _GoodStreaks = new List<TOFStreak>();
        List<TOFStreak> _BadStreaks = new List<TOFStreak>();

        readonly int FLOW_POINT_CLOUD_CLIP_BORDER_Zmm = 25;
        int _FlowInputBeltDirection = 1;
        /// <summary>
        /// Five feet passed through FEET_TO_MILLIMETERS; Convert.ToInt32 on a float rounds to the
        /// nearest integer (ties to even) instead of truncating, so a product of 1523.9 would
        /// become 1524, not 1523.
        /// </summary>
        int _FlowInputBeltWidthMM = Convert.ToInt32(FEET_TO_MILLIMETERS * 5.0f);
        float _FlowInputBeltSpeedFPM = 100.0f;
        int _FlowInputBeltScanLengthMM = 200;
        int _FlowInputSensorZHeightMM = 1080; // user's choice
        int _FlowInputContentMaximumHeightMM = 400;
        int _FlowInputContentLoadPercentLimit = 60; // as percent of belt width in one row (0-100)
        int _FlowInputContentPeakHeightLimitMM = 350;
        int _FlowInputMinimumStreakLength = 4;
        int _FlowInputMinimumStreakOverlapLength = 3;
        int _FlowInputAmplitudeObjectThreshold = 100;
        int _FlowInputAmplitudeHeightOverrideMM = 5; // Assign Z values above this limit "deep" value when amplitude is insufficient.
        int _FlowInputMinimumTouchingPoints = 500;
        bool _FlowInputSplitObjects = true;
        /// <summary>
        /// Volume and peak-height results go into separate queues; Queue&lt;double&gt; has no size
        /// limit of its own, and _FlowTrendHistoryDepth only holds the value 20 as a separate
        /// field.
        /// </summary>
        Queue<double> _FlowResultVolumes = new Queue<double>();
        Queue<double> _FlowResultPeakHeights = new Queue<double>();
        int _FlowTrendHistoryDepth = 20;

        /// <summary>
        /// The flow feature gets its own detector instance, separate from the two bin-fill
        /// detectors declared further down.
        /// </summary>
        VolumePeakHeightDetector _FlowPeakDetector = new VolumePeakHeightDetector();
        ConveyorBelt3D _ConveyorBelt3D = new ConveyorBelt3D();

#pragma warning disable IDE0052 // Remove unread private members
        int _TeachLocateInputCommandID = 0x03F2;
#pragma warning restore IDE0052 // Remove unread private members
        int _TeachLocateInputToleranceLengthXmm = 50;
        int _TeachLocateInputToleranceWidthYmm = 50;
        float _TeachLocateInputToleranceYawAngleDegrees = 15;
        int _TeachLocateInputLengthXMarginMM = 25;
        int _TeachLocateInputWidthYMarginMM = 25;
#pragma warning disable IDE0052 // Remove unread private members
        int _TeachLocateMaxDistanceMM = 950;
#pragma warning restore IDE0052 // Remove unread private members

        /// <summary>
        /// The detected-ROI bounds are centered on zero in X and Y: 500 / 2 and 360 / 2 divide
        /// evenly, giving X from -250 to 250 and Y from -180 to 180, while Z runs from 300 (30 *
        /// 10) to 500 (50 * 10).
        /// </summary>
        int _TeachLocateDetectedROIMinimumX = -500 / 2;
        int _TeachLocateDetectedROIMaximumX = 500 / 2;
        int _TeachLocateDetectedROIMinimumY = -360 / 2;
        int _TeachLocateDetectedROIMaximumY = 360 / 2;
        int _TeachLocateDetectedROIMinimumZ = 30 * 10;
        int _TeachLocateDetectedROIMaximumZ = 50 * 10;

        bool _TeachLocateResultsValid = true;
        /// <summary>
        /// Starts equal to _TeachLocateInputCommandID (0x03F2), but the two are separate fields and
        /// can hold different values later.
        /// </summary>
        short _TeachLocateResultCommandID = 0x03F2;
        /// <summary>
        /// Eight-slot result buffers, one for 16-bit integers and one for single-precision floats;
        /// both start zeroed.
        /// </summary>
        Int16[] _TeachLocateResultInt16Values = new Int16[8];
        Single[] _TeachLocateResultSingleValues = new Single[8];
        TOFTransform _TeachLocate2DViewTransform = new TOFTransform();
        TOFTransform _TeachLocate3DViewTransform = new TOFTransform();
        bool _TeachLocateEnableShowROIs = true;
        RenderedTeachLocateROI3D _TeachLocateROI3D = new RenderedTeachLocateROI3D();
        bool _TeachLocateROI3DRefresh = true;

        /// <summary>
        /// Eight display images share the 160 by 60 size: grayscale, distance, amplitude, an
        /// annotation layer and the four DCS images.
        /// </summary>
        DisplayImage _GrayscaleImage = new DisplayImage(160, 60, 0, 0);
        DisplayImage _DistanceImage = new DisplayImage(160, 60, 0, 0);
        DisplayImage _AmplitudeImage = new DisplayImage(160, 60, 0, 0);
        DisplayImage _AnnotationImage = new DisplayImage(160, 60, 0, 0);
        DisplayImage _DCS0Image = new DisplayImage(160, 60, 0, 0);
        DisplayImage _DCS1Image = new DisplayImage(160, 60, 0, 0);
        DisplayImage _DCS2Image = new DisplayImage(160, 60, 0, 0);
        DisplayImage _DCS3Image = new DisplayImage(160, 60, 0, 0);

        List<TOFBlob> _2DGrayscaleGreenBlobs = new List<TOFBlob>();
        List<TOFBlob> _2DGrayscaleOrangeBlobs = new List<TOFBlob>();
        List<TOFBlob> _2DGrayscaleRedBlobs = new List<TOFBlob>();
        List<XYAnnotationMatrix> _2DAnnotationMatrices = new List<XYAnnotationMatrix>();

        /// <summary>
        /// Besides rendering, this transform seeds the point cloud control's pitch, roll, yaw and
        /// origin in the constructor.
        /// </summary>
        TOFTransform _IncomingOverrideTransform = new TOFTransform();
        Point3D _RenderPointNW = new Point3D();
        Point3D _RenderPointSW = new Point3D();
        Point3D _RenderPointNE = new Point3D();
        Point3D _RenderPointSE = new Point3D();
        Point _RenderGradientPoint = new Point();
        Point _RenderGradientPointNW = new Point();
        Point _RenderGradientPointSW = new Point();
        Point _RenderGradientPointNE = new Point();
        Point _RenderGradientPointSE = new Point();
        Vector3D _RenderNormal3D = new Vector3D();
        Model3DGroup _Model3DGroup = new Model3DGroup();

        List<GeometryModel3D> _SensorModel3DList = new List<GeometryModel3D>();
        TOFTransform _SensorOverrideTransform = new TOFTransform();
        RenderedSensorBody3D _SensorBody3D = new RenderedSensorBody3D();
        RenderedSensorConnector3D _SensorConnector3D = new RenderedSensorConnector3D();
        RenderedSensorFOV3D _SensorFOV3D = new RenderedSensorFOV3D();
        double _SensorFOVXDegrees = 63.0;
        double _SensorFOVYDegrees = 50.0;

        /// <summary>
        /// Each relay is constructed with its own number: 502, the standard Modbus TCP port, for
        /// the raw relay, 32000 for the monitored command relay and 32200 for the simulated capture
        /// relay.
        /// </summary>
        MIMRawPassThruRelayTCP _ModbusTCPPassThruRelay = new MIMRawPassThruRelayTCP(502);
        private MIMMonitoredPassThruRelayTCP _CommandChannelPassThruRelay = new MIMMonitoredPassThruRelayTCP(32000);
        MIMSimulatedRelayTCP _CaptureChannelPassThruRelay = new MIMSimulatedRelayTCP(32200);

        TOFFile _ImagePlaybackTOFFile = new TOFFile();
        List<TOFCapture> _ImagePlaybackCaptureList = new List<TOFCapture>();
        TOFParameters _ImagePlaybackSensorParameters = new TOFParameters();
        DisplayParameters _ImagePlaybackDummyDisplayParameters = new DisplayParameters();
        TOFPlaybackBuffer _ImagePlaybackBuffer = new TOFPlaybackBuffer();

        /// <summary>
        /// The four boresight ROIs sit at the corners of a rectangle: the left pair shares X center
        /// 45, the right pair 210, the upper pair shares Y center 40, the lower pair 165, and every
        /// ROI is 60 wide by 50 high.
        /// </summary>
        int _BoresightULCenterX = 45;
        int _BoresightULCenterY = 40;
        int _BoresightURCenterX = 210;
        int _BoresightURCenterY = 40;
        int _BoresightLLCenterX = 45;
        int _BoresightLLCenterY = 165;
        int _BoresightLRCenterX = 210;
        int _BoresightLRCenterY = 165;
        int _BoresightROIWidth = 60;
        int _BoresightROIHeight = 50;
        int _BoresightMinimumValue = 1;
        int _BoresightMaximumValue = 250;
        int _BoresightMinimumArea = 200;
        /// <summary>
        /// The double 1e6 + 0.5 is cast to int, and the cast truncates, so 1000000.5 becomes
        /// 1000000.
        /// </summary>
        int _BoresightMaximumArea = (int)(1e6 + 0.5);

        /// <summary>
        /// One stopwatch sits alongside four independent trend objects.
        /// </summary>
        Stopwatch _TemperatureTrendStopwatch = new Stopwatch();
        TimedDataTrend _TemperatureTrend1 = new TimedDataTrend();
        TimedDataTrend _TemperatureTrend2 = new TimedDataTrend();
        TimedDataTrend _TemperatureTrend3 = new TimedDataTrend();
        TimedDataTrend _TemperatureTrend4 = new TimedDataTrend();

        /// <summary>
        /// 10 * 60 gives 600 seconds, sampled 200 times, with a display range from 20 to 60.
        /// </summary>
        int _TemperatureProfileTimeSeconds = 10 * 60;
        int _TemperatureProfileSamples = 200;
        int _TemperatureProfileMinimum = 20;
        int _TemperatureProfileMaximum = 60;

        string _SensorID = "";
        TOFParameters _SensorParameters = new TOFParameters();

#pragma warning disable IDE0052 // Remove unread private members
        readonly int _SupportedMaxDeviceProtocolVersion = 0x34;
#pragma warning restore IDE0052 // Remove unread private members
#pragma warning disable IDE0052 // Remove unread private members
        readonly int _SupportedMinDeviceProtocolVersion = 0x03;
#pragma warning restore IDE0052 // Remove unread private members

#pragma warning disable IDE0052 // Remove unread private members
        readonly int BINFILL_BORDER_MARGIN = 5;
#pragma warning restore IDE0052 // Remove unread private members
#pragma warning disable IDE0052 // Remove unread private members
        readonly int BINFILL_BORDER_WIDTH = 45;
#pragma warning restore IDE0052 // Remove unread private members
#pragma warning disable IDE0052 // Remove unread private members
        readonly int BINFILL_POINT_CLOUD_CLIP_BORDER_Zmm = 50; // 5cm
#pragma warning restore IDE0052 // Remove unread private members

        int _BinFillInputBottomCenterZ = 1000;
        int _BinFillInputLengthX = 800;
        int _BinFillInputWidthY = 700;
        int _BinFillInputHeightZ = 600;
        int _BinFillInputWarningFillPercent = 85;
        int _BinFillInputWarningPeakHeight = 550;

        TOFTransform _BinFill2DViewTransform = new TOFTransform();
        TOFTransform _BinFill2DLocateTransform = new TOFTransform();
        TOFTransform _BinFill3DLocateTransform = new TOFTransform();
        TOFTransform _BinFill3DAntiLocateTransform = new TOFTransform();
        RenderedBinFillContainer3D _BinFillContainer3D = new RenderedBinFillContainer3D();
        bool _BinFillVolume3DRefresh = true;

        RenderedBinFillTopFrame3D _BinFillLiveTopFrame3D = new RenderedBinFillTopFrame3D();
        bool _BinFillLiveTopFrame3DRefresh = true;

        RenderedFrame3D _BinFillLiveFrame3D = new RenderedFrame3D();
        bool _BinFillLiveLevel3DRefresh = true;

        VolumePeakHeightDetector _BinFillMultiZonePeakDetector = new VolumePeakHeightDetector();
        VolumePeakHeightDetector _BinFillPeakHeightDetector = new VolumePeakHeightDetector();
        TOFPlaneFitter _BinFillPeak3DPlane = new TOFPlaneFitter();
        Double[] _BinFillPeakFitInputXValues = new Double[(3 * 3)];
        Double[] _BinFillPeakFitInputYValues = new Double[(3 * 3)];
        Double[] _BinFillPeakFitInputzValues = new Double[(3 * 3)];
        bool _BinFillPeakMatrixUnitsMM = true;

        /// <summary>
        /// 3.5 meters converted through M_TO_MM.
        /// </summary>
        double _BackWallZDistanceMM = M_TO_MM * 3.5;

        double _CaptureCaseTemperatureDegreesC = 200.0; // desired temperature to capture
        double _CaptureAmbientTemperatureDegreesC = 200.0; // desired temperature to capture
        private int _CaptureTotalSamples = 50;
        string _CaptureOutputPath = Properties.Settings.Default.CalibrationPath;
        string _CaptureFilePrefix = "TestRun";
        bool _CaptureMultipleIntegrations = true;
        private int _CaptureIntegrationTimeIndex = -1; // the currently selected integration time
        /// <summary>
        /// Eight slots, all zero until filled; the index above starts at -1, which selects none of
        /// them, so it must be set within 0 to 7 before this array is indexed, or the access throws
        /// IndexOutOfRangeException.
        /// </summary>
        private int[] _CaptureIntegratioTimesUsec = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// Sweep from 200 to 2000 in 200 mm steps; if both ends are included, that is (2000 - 200)
        /// / 200 + 1 = 10 distances.
        /// </summary>
        int _CaptureStartDistanceMM = 200;
        int _CaptureEndDistanceMM = 2000;
        int _CaptureStepDistanceMM = 200;
        private int _CaptureActiveDistanceMM = 200;
        /// <summary>
        /// _CaptureStopWatch and _CaptureStopwatch further down differ only in letter case and are
        /// two separate Stopwatch objects.
        /// </summary>
        Stopwatch _CaptureStopWatch = new Stopwatch();
        int _CaptureTargetCardPercentage = 18;
        List<TOFCapture> _CaptureRecordingList = new List<TOFCapture>();
        /// <summary>
        /// One running-sum accumulator per captured quantity: the four DCS planes, amplitude,
        /// distance, X, Y, Z and two DCS delta sums.
        /// </summary>
        TOFArraySum _CaptureDCS0Sums = new TOFArraySum();
        TOFArraySum _CaptureDCS90Sums = new TOFArraySum();
        TOFArraySum _CaptureDCS180Sums = new TOFArraySum();
        TOFArraySum _CaptureDCS270Sums = new TOFArraySum();
        TOFArraySum _CaptureAmplitudeSums = new TOFArraySum();
        TOFArraySum _CaptureDistanceSums = new TOFArraySum();
        TOFArraySum _CaptureXSums = new TOFArraySum();
        TOFArraySum _CaptureYSums = new TOFArraySum();
        TOFArraySum _CaptureZSums = new TOFArraySum();
        TOFArraySum _CapturedDCSDeltaAs = new TOFArraySum();
        TOFArraySum _CapturedDCSDeltaBs = new TOFArraySum();

        /// <summary>
        /// Four slots, matching the four temperature trends in count; creating the array runs no
        /// TOFStats constructor for its elements.
        /// </summary>
        TOFStats[] _CaptureTemperatureStats = new TOFStats[4];
        Stopwatch _CaptureStopwatch = new Stopwatch();
        Stopwatch _WaitingForImageStopwatch = new Stopwatch();

        int _CursorSize = 1;
        int _CursorSamples = 8;
        TOFStats _CursorAmplitudeStats = new TOFStats();
        TOFStats _CursorDistanceStats = new TOFStats();
        TOFStats _CursorZStats = new TOFStats();
        SampledDataTrend _CursorProfileTrend = new SampledDataTrend();
        int _CursorProfileSamples = 60;
        int _CursorProfileMinimum = 1;
        int _CursorProfileMaximum = 1000;

        /// <summary>
        /// One short per pixel of the largest statistics cursor window, so any cursor up to
        /// MAXIMUM_STATISTICS_CURSOR_SIZE_X by MAXIMUM_STATISTICS_CURSOR_SIZE_Y fits without
        /// reallocating.
        /// </summary>
        short[] _CursorStatisticsBufferAmplitude = new short[MAXIMUM_STATISTICS_CURSOR_SIZE_X * MAXIMUM_STATISTICS_CURSOR_SIZE_Y];
        short[] _CursorStatisticsBufferDistance = new short[MAXIMUM_STATISTICS_CURSOR_SIZE_X * MAXIMUM_STATISTICS_CURSOR_SIZE_Y];
        short[] _CursorStatisticsBufferZ = new short[MAXIMUM_STATISTICS_CURSOR_SIZE_X * MAXIMUM_STATISTICS_CURSOR_SIZE_Y];

        int _FocusAreaWidth = 31;
        int _FocusAreaHeight = 31;
        int _FocusAreaStepSize = 2;
        Int32MaxArray _FocusMaxValuesArray = new Int32MaxArray();

        List<TOFCapture> _TemporalList = new List<TOFCapture>();
        /// <summary>
        /// Readonly, so this monitor object can never be replaced while a thread holds it; the same
        /// holds for _CaptureLock and _IndustrialProtocolDataCaptureLock.
        /// </summary>
        readonly object _TemporalLock = new object();
        List<TOFCapture> _TemporalFilteringList = new List<TOFCapture>();

        Integer2DPoint _TOFProfileStartPoint = new Integer2DPoint();
        Integer2DPoint _TOFProfileEndPoint = new Integer2DPoint();
        TOFProfile _TOFProfile = new TOFProfile();
        /// <summary>
        /// The data maximum and the auto-limit maximum both start at 3000, with auto-limiting
        /// enabled.
        /// </summary>
        int _ProfileGraphDataMaxValue = 3000;
        bool _ProfileGraphAutoLimitEnable = true;
        int _ProfileGraphAutoLimitsMaxValue = 3000;

        TOFContourMap _ContourMap = new TOFContourMap();

        /// <summary>
        /// Each sensor family gets its own DisplayParameters built from twelve constructor values
        /// and paired with its port objects below; the constructor makes this first set the active
        /// _DisplayParameters.
        /// </summary>
        DisplayParameters _BannerDisplayParameters = new DisplayParameters
            (-1000, 1000, 1,
            30000, 1,
            10000,
            -10000, 10000,
            -10000, 10000,
            1, 10000
            );

        readonly BannerCapturePort _bannerCapturePort = new BannerCapturePort();
        readonly BannerCommandPort _bannerCommandPort = new BannerCommandPort();

        /// <summary>
        /// Not among the sets passed to GetDisplayParamsFromPersistedSettings in the constructor,
        /// so only its initializer values apply there.
        /// </summary>
        DisplayParameters _BenewakeDisplayParameters = new DisplayParameters
            (-1000, 1000, 1,
            10000, 100,
            10000,
            -10000, 10000,
            -10000, 10000,
            100, 10000
            );

        BenewakeCapturePort _benewakeCapturePort = new BenewakeCapturePort();

        DisplayParameters _zenneTraO3X1xxDisplayParameters = new DisplayParameters
            (1, 2000, 10,
            3000, 100,
            2000,
            -10000, 10000,
            -10000, 10000,
            200, 2000
            );

        zenneTraO3X1xxCapturePort _zenneTraO3X1xxCapturePort = new zenneTraO3X1xxCapturePort();

        DisplayParameters _zenneTraO3D302DisplayParameters = new DisplayParameters
            (1, 2000, 10,
            3000, 100,
            2000,
            -10000, 10000,
            -10000, 10000,
            200, 2000
            );

        zenneTraCapturePort _zenneTraCapturePort = new zenneTraCapturePort();

        DisplayParameters _MelexisDisplayParameters = new DisplayParameters
            (1, 3000, 30,
            3000, 100,
            2000,
            -10000, 10000,
            -10000, 10000,
            200, 2000
            );

        MelexisCommandPort _melexisCommandPort = new MelexisCommandPort();
        MelexisCapturePort _melexisCapturePort = new MelexisCapturePort();

        DisplayParameters _SickVisionaryTDisplayParameters = new DisplayParameters
            (1, 2000, 10,
            3000, 100,
            8000,
            -10000, 10000,
            -10000, 10000,
            200, 8000
            );

        SickVisionaryCapturePort _sickCapturePort = new SickVisionaryCapturePort();

        DisplayParameters _TOFGardDisplayParameters = new DisplayParameters
            (1, 1000, 5,
            200, 50,
            500,
            -2000, 2000,
            -2000, 2000,
            50, 2000
            );

        TOFGuardCapturePort _tofGuardCapturePort = new TOFGuardCapturePort();

        BannerDiscoveryService _DiscoveryService = new BannerDiscoveryService();

        /// <summary>
        /// Starts as ENGINEERING, but the constructor overwrites it with CUSTOMER and returns it to
        /// ENGINEERING only when both the DLL check and the command-line switch succeed.
        /// </summary>
        UserDisplayMode _UserDisplayMode = UserDisplayMode.ENGINEERING;

        /// <summary>
        /// Fixed two-million-byte array; the constructor wraps it in a MemoryStream, which cannot
        /// grow past the array, so writing through that stream beyond 2,000,000 bytes throws
        /// instead of reallocating.
        /// </summary>
        readonly byte[] _RawDataBuffer = new byte[2000000];
        DispatcherTimer _DispatcherTimer = new DispatcherTimer();
        DispatcherTimer _DiscoveryDispatcherTimer = new DispatcherTimer();

        List<TOFCapture> _CapturePool = new List<TOFCapture>();
        List<TOFCapture> _CaptureList = new List<TOFCapture>();
        readonly object _CaptureLock = new object();

        TOFHistogram _DCSHistogram = new TOFHistogram();
        TOFHistogram _AmplitudeHistogram = new TOFHistogram();
        TOFHistogram _DistanceHistogram = new TOFHistogram();
        TOFHistogram _ZHistogram = new TOFHistogram();
        TOFAmpDistLUT _TOFDepthLUT = new TOFAmpDistLUT();
        TOFVignette _TOFAmplitudeVignette = new TOFVignette();

        /// <summary>
        /// The constructor's first lookup of _SensorApplicationConfig uses this no-application ID.
        /// </summary>
        ushort _SensorApplicationID = ApplicationConfig.APP_ID_NO_APPLICATION;
        /// <summary>
        /// -1 puts the cursor outside the image, since valid columns and rows start at 0.
        /// </summary>
        int _CursorX = -1;
        int _CursorY = -1;

        List<TOFCapture> _TeachList = new List<TOFCapture>();
        DataSourceSelectionType _TeachDataSource = DataSourceSelectionType.DATA_SOURCE_LIVE_RAW;

        MIDEVIOGrayscaleCapture _GrayscaleCapture = new MIDEVIOGrayscaleCapture(160, 60);
        EPCTOFCapture _TOFCapture = new EPCTOFCapture(160, 60);

        /// <summary>
        /// Both lists start empty; the constructor adds two gains and one capture per gain.
        /// </summary>
        List<EPCTOFCapture> _HDRCaptures = new List<EPCTOFCapture>();
        List<int> _HDRGains = new List<int>();
        HDRCapture _HDRCapture = new HDRCapture(160, 60);
        CommandPort _CommandPort = new CommandPort();

        bool _IsHDRRunning = true;
        HDRCaptureState _HDRCaptureState = HDRCaptureState.FINISHED;
        int _SensorTemporalFilterDepth = 3;
        int _ObjectSizeCutoffPoints = 20;
        int _BackgroundDistanceThresholdMM = 35;
        RenderSelectionType _RenderSelection = RenderSelectionType.RENDER_AMPLITUDE;
        ValueSelectionType _ValueSelection = ValueSelectionType.NONE;
        bool _FirstDisplayedCapture = true;

        string _PipelineActiveSerialID = "";
        bool _PipelineInputsChanged = true;
        bool _PipelineDistanceCompensation = true;
        bool _PipelineAmplitudeCorrection = true;

        string _SensorMACAddress = "";
        string _SensorSubNetMask = "";
        string _SensorGatewayAddress = "";
        string _SensorDeviceName = "";
        string _SensorDeviceUniqueID = "";
        string _SensorDevicePartNumber = "";

        IndustrialProtocolCapture _IndustrialProtocolCapture = new IndustrialProtocolCapture();

        List<IndustrialProtocolDataCapture> _IndustrialProtocolDataCapturePool = new List<IndustrialProtocolDataCapture>();
        List<IndustrialProtocolDataCapture> _IndustrialProtocolDataCaptureList = new List<IndustrialProtocolDataCapture>();
        readonly object _IndustrialProtocolDataCaptureLock = new object();

        bool _ApplicationClip3DExtents = true;
        int _ApplicationInputsChangeCount = -1;
        /// <summary>
        /// Created unsignaled, so the first WaitOne on it blocks until Set is called, and each Set
        /// releases a single waiter.
        /// </summary>
        AutoResetEvent _ProcessingResetEvent = new AutoResetEvent(false); // thread synchronization
        HelpMenuVM _HelpMenuVM = new HelpMenuVM();

        ContourImage _ContourImage = new ContourImage();
        Stopwatch _DisplayJitterStopwatch = new Stopwatch(); // for diagnostics
        Stopwatch _DisplayRenderStopwatch = new Stopwatch(); // for diagnostics
        Stopwatch _CaptureComputeStopwatch = new Stopwatch(); // for diagnostics

        int _2DZoomSliderValue = 9; // on a scale from 0=50% to 9=200%
        int _3DZoomSliderValue = DEFAULT_3D_CAMERA_POSITION_Z;

        /// <summary>
        /// Order matters throughout: mode and persisted settings come first, InitializeComponent
        /// must precede every control access, and handlers are attached after their controls are
        /// seeded.
        /// </summary>
        public MainWindow()
        {
            // Element 0 of GetCommandLineArgs is the program path, so the loop below also compares
            // that entry against the switch.
            string[] arguments = Environment.GetCommandLineArgs();
            Boolean commandLineEngineeringModeArgSpecified = false;
            _SensorApplicationConfig = ApplicationConfig.LookupAppConfig(_SensorApplicationID);
            // Both start at the most restrictive values; the steps below can only raise them.
            _IsEngineeringModeAllowed = false;
            _UserDisplayMode = UserDisplayMode.CUSTOMER;

            // File.Exists resolves "./" against the process's current directory, which can differ
            // from the executable's folder; any exception from the check leaves engineering mode
            // disallowed.
            try
            {
                // if the expected library files are available, assume Engineering Mode is allowed
                // this may be overriden by a command line arg switch
                if (File.Exists("./Banner_3DTOF_Calibration_dll32.dll")
                    && File.Exists("./MWArray.dll"))
                {
                    _IsEngineeringModeAllowed = true;
                }
            }
            catch (Exception)
            {
                _IsEngineeringModeAllowed = false;
            }
            if (_IsEngineeringModeAllowed)
            {
                // Upper-casing both sides makes the match case-insensitive, so /engineeringmode
                // also counts; the loop stops at the first match and does not run at all when the
                // DLL pair is missing.
                for (int index = 0; index < arguments.Length; index++)
                {
                    if ((arguments[index].ToUpper()) == ("/EngineeringMode".ToUpper()))
                    {
                        commandLineEngineeringModeArgSpecified = true;
                        break;
                    }
                }
            }
            // Needs both the DLL pair and the switch; either one alone leaves the window in
            // CUSTOMER mode.
            if (_IsEngineeringModeAllowed & commandLineEngineeringModeArgSpecified)
            {
                _UserDisplayMode = UserDisplayMode.ENGINEERING;
            }
            else
            {
                _UserDisplayMode = UserDisplayMode.CUSTOMER;
            }
            _appSettingsVM = new AppSettingsVM();
            // Five of the seven display-parameter sets are handed to the persisted-settings load;
            // the set made active later and one other are not passed.
            _appSettingsVM.GetDisplayParamsFromPersistedSettings(
                _TOFGardDisplayParameters,
                _zenneTraO3D302DisplayParameters,
                _zenneTraO3X1xxDisplayParameters,
                _SickVisionaryTDisplayParameters,
                _MelexisDisplayParameters);

            // Creates the XAML-named controls; every statement below that touches a control
            // depends on this call running first.
            InitializeComponent();

            UpdateTitle(null);

            // The reader reads through this stream, so both share one position over the fixed
            // buffer.
            _RawDataStream = new MemoryStream(_RawDataBuffer);
            _RawDataReader = new BinaryReader(_RawDataStream);

            // 50 ms allows up to 20 ticks per second; this timer is subscribed here but not
            // started in the constructor.
            _DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            _DispatcherTimer.Tick += OnDispatcherTimerTick;

            // One-second interval; this timer is started near the end of the constructor, after
            // discovery is enabled.
            _DiscoveryDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            _DiscoveryDispatcherTimer.Tick += OnDiscoveryDispatcherTimerTick;

            // The gains evaluate to 20 and 800; the loop adds one 160 by 60 capture per gain, so
            // _HDRCaptures and _HDRGains end with matching counts and indices.
            _HDRGains.Add((0 * 400) + 20);
            _HDRGains.Add((2 * 400) + 0);
            for (int index = 0; index < _HDRGains.Count; index++)
            {
                _HDRCaptures.Add(new EPCTOFCapture(160, 60));
            }

            _ReturnToFactoryUserControl.Visibility = System.Windows.Visibility.Collapsed;

            // Feature initializers run in this fixed sequence; the 2D and 3D imagery initializers
            // and then MIMInitializer follow all of them.
            SensorDiscoveryInitializer();
            SensorConnectivityInitializer();

            BannerSensorInitializer();
            BenewakeSensorInitializer();
            ZennetraO3DSensorInitializer();
            ZennetraO3XSensorInitializer();
            MelexisSensorInitializer();
            SickVisionaryTSensorInitializer();
            TOFGuardSensorInitializer();
            CalibrationControlsInitializer();
            BackWallInitializer();
            CommandInterfaceInitializer();
            ImageRecorderInitializer();
            ImagePlaybackInitializer();
            IndustrialProtocolViewerInitializer();
            TeachLocateInitializer();
            BinFillInitializer();
            FlowInitializer();
            DatumsInitializer();
            LineProfileInitializer();
            TemperatureProfilesInitializer();
            CursorStatisticsInitializer();
            SurfaceAnalysisInitializer();
            SensorInitializer();
            RTOSInitializer();
            CaptureInfoInitializer();
            FocusAssistInitializer();
            BoresightInitializer();
            ViewSelectorsInitializer();
            BackupRestoreInitializer();
            FactoryAssistantInitializer();
            CommunicationsInitializer();

            Imagery2DInitializer();
            Imagery3DInitializer();

            MIMInitializer();

            _SelectionTabDCS0.Caption = "DCS0";
            _SelectionTabDCS90.Caption = "DCS90";
            _SelectionTabDCS180.Caption = "DCS180";
            _SelectionTabDCS270.Caption = "DCS270";
            _SelectionTabAmplitude.Caption = "Amplitude";
            _SelectionTabDistance.Caption = "R(mm)";
            _SelectionTabZ.Caption = "Z(mm)";
            _SelectionTabCloud.Caption = "Points";
            _SelectionTabSurface.Caption = "Surface";

            // Final states: load ends available and selected; save is made available, selected,
            // then unavailable, so it starts disabled but selected; trigger starts unavailable;
            // disconnect ends selected, unavailable and collapsed.
            _LoadImageButton.Caption = "Load Image";
            _LoadImageButton.IsAvailable = true;
            _LoadImageButton.IsSelected = true;
            _LoadImageButton.IsAvailable = true;

            _SaveImageButton.Caption = "Save Image";
            _SaveImageButton.IsAvailable = true;
            _SaveImageButton.IsSelected = true;
            _SaveImageButton.IsAvailable = false;

            _TriggerButton.Caption = "Trigger";
            _TriggerButton.IsAvailable = false;

            _DisconnectButton.Caption = "Disconnect";
            _DisconnectButton.IsAvailable = true;
            _DisconnectButton.IsSelected = true;
            _DisconnectButton.IsAvailable = false;
            _DisconnectButton.Visibility = System.Windows.Visibility.Collapsed;

            // Only the text boxes are written here; _SensorTemporalFilterDepth,
            // _ObjectSizeCutoffPoints and _BackgroundDistanceThresholdMM keep their own
            // initializer values.
            _TemporalFilterDepthTextBox.Text = "3";
            _ObjectSizeCutoffTextBox.Text = "18";
            _BackgroundDistanceThresholdTextBox.Text = "30";

            // Setting SelectedIndex in code raises the combo box's SelectionChanged event, so any
            // handler wired to it in XAML runs at this point.
            _SensorSelectorComboBox.SelectedIndex = 5;

            // DCS and amplitude limits auto-scale without clipping; distance and Z limits
            // auto-scale and also clip.
            _BannerDisplayParameters.DCSLimits.AutoEnabled = true;
            _BannerDisplayParameters.DCSLimits.ClipEnabled = false;

            _BannerDisplayParameters.AmplitudeLimits.AutoEnabled = true;
            _BannerDisplayParameters.AmplitudeLimits.ClipEnabled = false;

            _BannerDisplayParameters.DistanceMMLimits.AutoEnabled = true;
            _BannerDisplayParameters.DistanceMMLimits.ClipEnabled = true;

            _BannerDisplayParameters.ZMMLimits.AutoEnabled = true;
            _BannerDisplayParameters.ZMMLimits.ClipEnabled = true;

            // The flip, contour, decimation and heat-map settings below are read from
            // _DisplayParameters, so this assignment must come before them.
            _DisplayParameters = _BannerDisplayParameters;

            ShowStatisticsCursor();

            _SourceSelectionComboBox.Visibility = System.Windows.Visibility.Collapsed;
            _SourceSelectionStackPanel.Visibility = System.Windows.Visibility.Collapsed;

            HideImageCenterCrosshairs();
            HideLevelIndicators();


            _ImageViewHistogram.PropertyChanged += OnImageViewHistogramPropertyChanged;

            // Each flip boolean becomes a selector state: true gives the FLIPPED value, false the
            // NORMAL one.
            _2DFlipModeHorizontalSelector.FlipMode = _DisplayParameters.HorizontalFlip ? FlipModeSelectorUserControl.FlipModeType.HORIZONTAL_FLIPPED : FlipModeSelectorUserControl.FlipModeType.HORIZONTAL_NORMAL;
            _2DFlipModeVerticalSelector.FlipMode = _DisplayParameters.VerticalFlip ? FlipModeSelectorUserControl.FlipModeType.VERTICAL_FLIPPED : FlipModeSelectorUserControl.FlipModeType.VERTICAL_NORMAL;


            _2DImageViewCursorStatistics.PropertyChanged += On2DImageViewCursorStatisticsPropertyChanged;

            _2DImageViewContourSettings.PropertyChanged += On2DImageViewContourSettingsPropertyChanged;
            // The overlay flag is 0x01 when contours are shown and 0x00 otherwise.
            _DisplayParameters.ContourOverlay = _2DImageViewContourSettings.ShowContours ? 0x01 : 0x00;

            _DecimationSelector.DecimationLevel = _DisplayParameters.DecimationLevel;

            _HeatMapColorSelector2D.Visibility = System.Windows.Visibility.Collapsed;
            _HeatMapColorSelector2D.IsGrayScaleVisible = true;
            // SelectedStyle is assigned before the PropertyChanged subscription, so the initial
            // style never reaches OnHeatMapColorSelector2DPropertyChanged.
            _HeatMapColorSelector2D.SelectedStyle = (HeatMapColorSelector.StyleType)_DisplayParameters.HeatMapStyle2D;
            _HeatMapColorSelector2D.PropertyChanged += OnHeatMapColorSelector2DPropertyChanged;

            _3DResetViewSelector.ResetState = true;
            _3DShowCameraSelector.SelectionState = false;

            _2DFlipModeHorizontalSelector.MouseLeftButtonDown += On2DFlipModeHorizontalSelectorMouseDown;
            _2DFlipModeVerticalSelector.MouseLeftButtonDown += On2DFlipModeVerticalSelectorMouseDown;

            _BubbleLevelSelector.MouseLeftButtonDown += OnBubbleLevelSelectorMouseDown;
            _CrossHairSelector.MouseLeftButtonDown += OnCrossHairSelectorMouseDown;
            _DecimationSelector.MouseLeftButtonDown += OnDecimationLevelSelectorCursorDown;

            _3DResetViewSelector.MouseLeftButtonDown += On3DResetViewSelectorMouseDown;
            _3DShowCameraSelector.MouseLeftButtonDown += On3DShowCameraSelectorMouseDown;

            _ImageViewZoomSlider.ValueChanged += OnDisplayImageZoomSliderChanged;

            // Forced to true, then copied into the field so the control and
            // _ApplicationClip3DExtents agree from the start.
            _ApplicationClipUserControl.ClipExterior = true;
            _ApplicationClip3DExtents = _ApplicationClipUserControl.ClipExterior;

            ImageFiltersInitializer();

            // The point cloud control is seeded from the incoming override settings before
            // OnPointCloudSettingsPropertyChanged is attached, so seeding does not run that
            // handler.
            _PointCloudUserControl.FilterEnabled = _IncomingOverridePointCloud;
            _PointCloudUserControl.PitchDegrees = _IncomingOverrideTransform.RotatePitchDegrees;
            _PointCloudUserControl.RollDegrees = _IncomingOverrideTransform.RotateRollDegrees;
            _PointCloudUserControl.YawDegrees = _IncomingOverrideTransform.RotateYawDegrees;
            _PointCloudUserControl.OriginX = _IncomingOverrideTransform.RotateOriginX;
            _PointCloudUserControl.OriginY = _IncomingOverrideTransform.RotateOriginY;
            _PointCloudUserControl.OriginZ = _IncomingOverrideTransform.RotateOriginZ;
            _PointCloudUserControl.PropertyChanged += OnPointCloudSettingsPropertyChanged;

            // Default parameters are copied in first, then calibration selections are preloaded,
            // then the parameters are pushed into the pipeline controls; the three check boxes
            // mirror the pipeline flags.
            _SensorParameters.Copy(BannerCapture.TofParameters);

            PreLoadCalibrationSelections();
            PipelineParametersToUserControls(_SensorParameters, true);
            _PipelineComputeCheckBox.IsChecked = _PipelineComputeEnabled;
            _DistanceCompensationCheckBox.IsChecked = _PipelineDistanceCompensation;
            _AmplitudeCorrectionCheckBox.IsChecked = _PipelineAmplitudeCorrection;

            _IndustrialProtocolViewerUserControl._IndustrialProtocolEventSlider.ValueChanged += OnIndustrialProtocolEventSliderValueChanged;
            _IndustrialProtocolViewerUserControl._SaveCaptureButton.Click += OnIndustrialProtocolSaveCaptureButtonClicked;
            _IndustrialProtocolViewerUserControl._LoadCaptureButton.Click += OnIndustrialProtocolLoadCaptureButtonClicked;

            // The returned version is not used here.
            TOF3DInteropLibrary.GetLibraryVersion();

            // XAML bindings resolve against the window's own properties.
            DataContext = this;

            Closed += MainWindow_Closed;

            _ActiveImageTitle.SetTitleAsEmpty();

            _SlimlineScroller.Visibility = System.Windows.Visibility.Hidden;
            _SlimlineScroller.PropertyChanged += OnCaptureScrollerPropertyChanged;

            // Runs once all initial control states above are in place.
            UpdateAllActiveControls();

            _CursorStatistics2Expander.Visibility = System.Windows.Visibility.Collapsed;
            _LineProfileExpander.Visibility = System.Windows.Visibility.Collapsed;
            _ImageFiltersExpander.Visibility = System.Windows.Visibility.Collapsed;
            _TopographyExpander.Visibility = System.Windows.Visibility.Collapsed;
            _SurfaceAnalysisControlsExpander.Visibility = System.Windows.Visibility.Collapsed;

            // The window starts in the disconnected state regardless of any earlier button
            // settings.
            SetPostDisconnectionState(SensorDescriptor.State.Disconnected);

            // Network interfaces are refreshed and discovery enabled before its one-second timer
            // starts ticking.
            _DiscoveryService.RefreshAvailableNetworkInterfaces(true);
            _DiscoveryService.IsEnabled = true;
            _DiscoveryDispatcherTimer.Start();

            // Started from the constructor, so ThreadBody may run before the window is shown;
            // IsBackground is not set here, and a new Thread is a foreground thread by default,
            // keeping the process alive until ThreadBody returns.
            _ProcessingThread = new Thread(() => ThreadBody());
            _ProcessingThread.Start();

            // Subscribed last; ContentRendered fires after the window's first render.
            ContentRendered += OnMainWindowContentRendered;
        }
    }
}

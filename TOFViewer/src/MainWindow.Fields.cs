using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Xml.Serialization;
using TOF3DLibrary;

namespace TOFViewer {
    public partial class MainWindow : Window
    {
        #region APPLICATION_CONSTANTS

        /// <summary>
        /// Public const strings are copied at compile time into any assembly that uses them, so
        /// changing a text also requires rebuilding those callers. These are combo box texts, and
        /// any comparison of a selection against them depends on the exact spelling.
        /// </summary>
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_AMPLITUDE_RECTANGLE_2D = "Amp (Rectangle)";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_AMPLITUDE_CIRCLE_2D = "Amp (Circle)";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_Z_RECTANGLE_2D = "Z (Rectangle)";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_Z_CIRCLE_2D = "Z (Circle)";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_POINT_CLOUD = "Point Cloud";

        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_DISABLED = "Disabled";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_AVERAGE_VALUE = "Average Value";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_INSIDE_RANGE_COUNT = "Inside Range Count";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_OUTSIDE_RANGE_COUNT = "Outside Range Count";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_VALID_PIXEL_COUNT = "Valid Pixel Count";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_INVALID_PIXEL_COUNT = "Invalid Pixel Count";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_EXCLUSION_MASK_2D = "Exclusion Mask (2D)";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_EXCLUSION_MASK_3D = "Exclusion Mask (3D)";
        public const string BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_BOX_DETECTION_3D = "Box Detection (3D)";


        //The sensor shape shown in ROIs when datums are displayed
        private bool _Datums3DModelDisplayed;

        private bool _DatumsShowROIs;

        private DatumInputs _SelectedDatumInputs;

        private DatumResults _SelectedDatumResults;

        private int _DatumInhibitComboBoxEventDepth;

        private bool _DatumsResultsReceived;

        #region FLOW


        //The measured dimensions of the conveyor in the 3D view coordinate system.  As viewed with the +X pointing to the right
        //and +Y going away from you and +Z going up
        private int _FlowConveyor3DLeftX;
        private int _FlowConveyor3DRightX;
        private int _FlowConveyor3DLeftY;
        private int _FlowConveyor3DRightY;
        private int _FlowConveyor3DTopZ;
        private int _FlowConveyor3DBottomZ;

        //The application user configurable inputs
        private int _FlowInputSensorLateralOffsetMM;
        private int _FlowInputHeightObjectThresholdMM;
        private bool _FlowInputProcessBlackObjects;
        private double _FlowInputMaximumVolume;  //operating value, UI units converted to cubic meters

        //The results of the flow computation.
        private float _FlowResultVolume;  //in cubic meters
        private float _FlowResultSurfaceArea; //in square miters
        private int _FlowResultLoadPercent;
        private int _FlowResultPeakHeight;
        private int _FlowResultItemsCounted;
        private int _FlowResultFillPercentWarningExceeded;
        private int _FlowResultPeakHeightWarningExceeded;

        private bool _FlowRunning;
        private bool _FlowChangesOutstanding;


        private int _FlowPreviousPeakMM;
        private int _FlowPreviousLevelPercent;

        //True when changes are being transferred from the UI to the backend and there is a possibility for a combo box
        //auto re-fire event being generated
        private bool _UpdatingFlowApplicationStatus;

        private List<TOFStreak> _FlowResultBlobStreaks;
        private List<TOFBlob> _FlowResultAllBlobs;

        private bool _FlowShowROIs;
        /// <summary>
        /// Written in full because System.IO is also imported, and a bare Path would be ambiguous
        /// between System.IO.Path and System.Windows.Shapes.Path.
        /// </summary>
        private System.Windows.Shapes.Path _Conveyor2DROIPath;
        #endregion

        #region Teach Locate

        //Application Constants
        public const int TEACH_LOCATE_PARAMETER_ERROR_NONE = 0;

        /// <summary>
        /// The with-margins and without-margins forms of the same anchor source differ by 5:
        /// expected is 1010 and 1015, detected is 1011 and 1016.
        /// </summary>
        public const short COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITH_MARGINS = 1010;
        public const short COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITH_MARGINS = 1011;
        public const short COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITHOUT_MARGINS = 1015;
        public const short COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITHOUT_MARGINS = 1016;
        /// <summary>
        /// A teach/locate result command ID of 0 means locate is off (an ID above 0 is active).
        /// </summary>
        public const short COMMAND_LOCATE_OFF = 0;


        private uint _TeachLocateLastFrameNumber;
        private bool _TeachLocateArmed;
        private uint _TeachLocateCount;
        private short _TeachLocateResultStatus;

        private bool _TeachLocateShowROIs;
        private bool _TeachLocateROIModelDisplayed;
        private bool _TeachLocateHoldLastValues;

        private bool _UpdatingTeachLocateApplicationStatus;
        private bool _TeachLocateInhibitSend;

        #endregion

        #region 3D View

        private bool _ShowGrayscaleBlobs;
        private bool _Show2DAnnotations;
        private bool _IncomingOverridePointCloud;

        private Material _TopDistanceMaterialRGB;
        private Material _TopDistanceMaterialBGR;
        private Material _TopDistanceMaterialGrays;
        private Material _MutableShapesMaterial;
        private Material _SafeDetectionShapesMaterial;
        private Material _WarningDetectionShapesMaterial;
        private Material _DangerDetectionShapesMaterial;
        private Material _DetectionFloorMaterial;
        private Material _DetectionBarrierMaterial;

        private GeometryModel3D _ForegroundGeometryModel3D;
        private GeometryModel3D _BackgroundGeometryModel3D;
        private GeometryModel3D _MutableShapesGeometryModel3D;
        private GeometryModel3D _SafeDetectionShapesGeometryModel3D;
        private GeometryModel3D _WarningDetectionShapesGeometryModel3D;
        private GeometryModel3D _DangerDetectionShapesGeometryModel3D;
        private GeometryModel3D _DetectionFloorGeometryModel3D;
        private GeometryModel3D _DetectionBarrierGeometryModel3D;

        private Point _3DMouseCapturePoint;
        private bool _3DMouseDragging;
        private bool _3DMouseDragged;
        private MouseAction _mouseAction;

        private bool _SensorModelDisplayed;
        private bool _SensorOverrideTransformEnabled;

        #endregion

        private bool IndustrialProtocolModeDropDownOpened;
        public bool _SensorDiscoveryUserControlAllowed;
        private TOFCapture _ImagePlaybackTOFCapture;

        #region Boresight

        private double _BoresightULCentroidX;
        private double _BoresightULCentroidY;
        private double _BoresightURCentroidX;
        private double _BoresightURCentroidY;
        private double _BoresightLLCentroidX;
        private double _BoresightLLCentroidY;
        private double _BoresightLRCentroidX;
        private double _BoresightLRCentroidY;
        private double _BoresightBoreSightCenterX;
        private double _BoresightBoreSightCenterY;

        #endregion

        #region Sensor Connection

        private ICapturePort _SensorCapturePort;
        private ICommandPort _SensorCommandPort;
        private int _ConnectedDeviceProtocolVersion;
        private SensorDescriptor _ActiveDescriptor;

        #endregion

        #region Bin Fill

        private int _BinFillInputBottomCenterX;
        private int _BinFillInputBottomCenterY;
        private int _BinFillInputDiscrete1OutputSetup;
        private int _BinFillInputDiscrete2OutputSetup;
        private int _BinFillInputMinimumX;
        private int _BinFillInputMaximumX;
        private int _BinFillInputMinimumY;
        private int _BinFillInputMaximumY;
        private int _BinFillInputMinimumZ;
        private int _BinFillInputMaximumZ;

        private int _BinFillResultUneveness;
        private int _BinFillResultFillPercent;
        private int _BinFillResultPeakHeight;
        private int _BinFillResultItemsCounted;
        private int _BinFillResultFillPercentWarningExceeded;
        private int _BinFillResultPeakHeightWarningExceeded;
        private int _BinFillResultDiscrete1OutputState;
        private int _BinFillResultDiscrete1PFMFrequencyHz;
        private int _BinFillResultDiscrete2OutputState;
        private int _BinFillResultDiscrete2PFMFrequencyHz;
        private int _BinFillResultLevelPercent2;
        private float _BinFillResultVolume;
        private float _BinFillResultSurfaceArea;

        private bool _BinFillRunning;
        private bool _BinFillChangesOutstanding;

        private int _BinFillPreviousPeakMM;
        private int _BinFillPreviousLevelPercent;

        private bool _BinFillLocateActive;
        private bool _BinFillShowROIs;
        private bool _BinFillVolumeModelDisplayed;
        private bool _BinFillLiveTopFrameModelDisplayed;
        private bool _BinFillLiveLevelPercentModelDisplayed;
        /// <summary>
        /// Written in full for the same reason as the flow ROI path: System.IO and
        /// System.Windows.Shapes both define a type named Path.
        /// </summary>
        private System.Windows.Shapes.Path _BinFill2DROIsPath;

        private double _BinFillResultMomentArmX;
        private double _BinFillResultMomentArmY;
        private double _BinFillResultMomentArmZ;

        private bool _UpdatingBinFillApplicationStatus;
        private double _BinFillResultPeakPlaneAngleDegrees;
        private bool _BinFillInhibitSend;

        #endregion

        #region Back Wall

        private Material _BackWallEvenFrontMaterial;
        private Material _BackWallEvenReverseMaterial;
        private Material _BackWallOddFrontMaterial;
        private Material _BackWallOddReverseMaterial;
        private GeometryModel3D _EvenTilesGeometryModel3D;
        private GeometryModel3D _OddTilesGeometryModel3D;
        private bool _BackWallModelDisplayed;

        #endregion

        #region Capture

        private bool _CaptureRecording;
        private bool _CapturePaused;
        private CaptureTargetType _CaptureTargetType;
        private int _CapturePreviousIntegrationTimeUsec;
        private int _CaptureStartFrameNumber;
        private int _CaptureEndFrameNumber;
        private int _CaptureMissedFrames;
        private double _CaptureStartTimeMsec;
        private double _CaptureEndTimeMsec;
        private StreamWriter _CaptureLogFile;
        private int _CaptureLogEntries;
        private CaptureFileType _CaptureFileType;
        private CaptureRecordinMode _CaptureRecordingMode;

        private int _PreviousFrameNumber;
        private int _PreviousFramesLost;
        private int _TotalCRCExpectedHeaderMismatches;
        private int _TotalCRCExpectedHeaderAndDataMismatches;

        #endregion

        private bool _FlowInputsTeachArmed;
        private uint _TeachLocateCountPrev;
        private SolidColorBrush _CommandInterfaceInvalidEntryBackgroundBrush;

        public const int MULTIPLE_RECORDING_INTEGRATIONS = 8;
        public const int COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES = 500;
        /// <summary>
        /// A short goes down to -32768, so the values -32001 through -32768, 768 of them, count as
        /// invalid. -32000 itself is not below the threshold.
        /// </summary>
        public const short INVALID_PROFILE_VALUE = -32000; //lower than this is considered invalid, allowing for small fluctuations
        /// <summary>
        /// This is a relative path, resolved against the process's current working directory, which
        /// is not necessarily the folder holding the executable.
        /// </summary>
        public const string CALIBRATION_FILE_SEARCH_PATH = ".\\Calibrations";

        public const string BANNER_SENSOR_TRIGGER_MODE_EXTERNAL = "External (White Wire)";
        public const string BANNER_SENSOR_TRIGGER_MODE_INTERNAL = "Internal (Periodic)";
        public const string BANNER_SENSOR_TRIGGER_MODE_FREE_RUN = "Free Run";
        public const string BANNER_SENSOR_TRIGGER_MODE_SOFTWARE = "Software (Protocols)";
        public const string BANNER_SENSOR_TRIGGER_MODE_EXTERNAL_WIRED_MASTER = "External Master";
        public const string BANNER_SENSOR_TRIGGER_MODE_EXTERNAL_WIRED_SLAVE_RELAY = "External Slave Relay";
        public const string BANNER_SENSOR_TRIGGER_MODE_EXTERNAL_WIRED_SLAVE_END_POINT = "External Slave End Point";
        public const string BANNER_SENSOR_TRIGGER_MODE_INTERNAL_WIRED_MASTER = "Internal (Periodic) Master";
        public const string BANNER_SENSOR_TRIGGER_MODE_INTERNAL_WIRED_SLAVE_RELAY = "Internal (Periodic) Slave Relay";
        public const string BANNER_SENSOR_TRIGGER_MODE_INTERNAL_WIRED_SLAVE_END_POINT = "Internal (Periodic) Slave End Point";
        public const string BANNER_SENSOR_TRIGGER_MODE_SOFTWARE_WIRED_MASTER = "Software (Protocols) Master";
        public const string BANNER_SENSOR_TRIGGER_MODE_SOFTWARE_WIRED_SLAVE_RELAY = "Software (Protocols) Slave Relay";
        public const string BANNER_SENSOR_TRIGGER_MODE_SOFTWARE_WIRED_SLAVE_END_POINT = "Software (Protocols) Slave End Point";

        //From User Guide
        public const string BANNER_SENSOR_SPATIALFILTER_OFF = "[0] Off";
        public const string BANNER_SENSOR_SPATIALFILTER_BASIC = "[1] Basic";
        public const string BANNER_SENSOR_SPATIALFILTER_ADVANCED = "[2] Advanced";

        //From FT5031-DCL-00120-AA02
        public const string BANNER_SENSOR_OUTPUT_MODE_0000_RAW_HEADER_ONLY = "[0] Raw Header Only";
        public const string BANNER_SENSOR_OUTPUT_MODE_1000_RAW_DCS = "[1000] RAW DCS";
        public const string BANNER_SENSOR_OUTPUT_MODE_1100_RAW_DCSAR = "[1100] RAW DCS+AR";
        public const string BANNER_SENSOR_OUTPUT_MODE_1200_RAW_DCSARXYZ = "[1200] RAW: DCS+ARXYZ";
        public const string BANNER_SENSOR_OUTPUT_MODE_2000_RAW_A = "[2000] RAW: A";
        public const string BANNER_SENSOR_OUTPUT_MODE_2100_RAW_R = "[2100] RAW: R";
        public const string BANNER_SENSOR_OUTPUT_MODE_2200_RAW_AR = "[2200] RAW: AR";
        public const string BANNER_SENSOR_OUTPUT_MODE_0001_CORRECTED_A = "[1] A";
        public const string BANNER_SENSOR_OUTPUT_MODE_0002_CORRECTED_R = "[2] R";
        public const string BANNER_SENSOR_OUTPUT_MODE_0005_CORRECTED_Z = "[5] Z";
        public const string BANNER_SENSOR_OUTPUT_MODE_0020_CORRECTED_AR = "[20] AR";
        public const string BANNER_SENSOR_OUTPUT_MODE_0030_CORRECTED_AXYZ = "[30] AXYZ";
        public const string BANNER_SENSOR_OUTPUT_MODE_0040_CORRECTED_ARXYZ = "[40] ARXYZ";
        public const string BANNER_SENSOR_OUTPUT_MODE_0050_CORRECTED_XYZ = "[50] XYZ";

        public const string DATA_SOURCE_SELECTION_TEXT_LIVE_CORRECTED = "Calibrated";
        public const string DATA_SOURCE_SELECTION_TEXT_LIVE_RAW = "Raw";

        public const string DATA_SOURCE_SELECTION_TEXT_INVALID_CORRECTED = "Invalid (Cal.)";
        public const string DATA_SOURCE_SELECTION_TEXT_INVALID_RAW = "Invalid (Raw)";

        public const string DATA_SOURCE_SELECTION_TEXT_BACKGROUND_ONLY = "Background";
        public const string DATA_SOURCE_SELECTION_TEXT_MOTION_ONLY = "Motion";
        public const string DATA_SOURCE_SELECTION_TEXT_MOTION_OVER_BACKGROUND = "Motion+Back";
        public const string DATA_SOURCE_SELECTION_TEXT_SHAPES_OVER_BACKGROUND = "Shapes+Back";

        #endregion  //application constants

        #region FRAMEWORK_CONSTANTS

        /// <summary>
        /// This matches Math.PI. A double keeps only about 15 to 17 significant digits, so the
        /// trailing digits of this literal are dropped.
        /// </summary>
        public const double M_PI = 3.14159265358979323846;
        public const double SPEED_OF_LIGHT_IN_AIR_M_PER_S = 2.99792448e8;
        /// <summary>
        /// Multiplying meters by this gives millimeters, for example 0.25 m becomes 250.0 mm.
        /// </summary>
        public const double M_TO_MM = 1000.0;
        /// <summary>
        /// Multiplying feet by this gives millimetres (one foot is exactly 304.8 mm).
        /// </summary>
        public const float FEET_TO_MILLIMETERS = 304.8f;
        /// <summary>
        /// This is a double, so integer values divided by it use floating-point division and are
        /// not truncated.
        /// </summary>
        public const double SQUARE_MM_PER_SQUARE_M = 1000000.0;
        #endregion

        #region APPLICATION_VARIABLES

        #region TOF3DC_ACCESS_NATIVE_INTERFACE
        #endregion

        private bool _IsEngineeringModeAllowed;

        private SensorApplicationType _SensorType;
        private bool _IsFullScreenModeActive;


        private DisplayParameters _DisplayParameters;
        private ApplicationConfig _SensorApplicationConfig;
        /// <summary>
        /// This is readonly and created inline, so the stream object is the same one for the whole
        /// life of the window.
        /// </summary>
        private readonly MemoryStream _RawDataStream = new MemoryStream(); //where raw server data is stored
        /// <summary>
        /// This is readonly without an initializer, so only a constructor can assign it, and it
        /// stays null if none does.
        /// </summary>
        private readonly BinaryReader _RawDataReader; //allows easily reading from a memory stream

        private bool _IsCommandInterfaceLoggingEnabled;

        //Previous frame number for recording file
        private int _LastFrameNumber;

        private TOFBackground _TeachBackground;

        private bool _TeachRecording;

        private bool _IsGSRunning;
        private bool _IsDCSRunning;

        private int _HDRIndex;

        AppSettingsVM _appSettingsVM;

        #endregion //appVariables

        #region Performance Profiling Variables

        long _PolarToCartesianExecutionTime;
        long _SpatialFilterExecutionTime;
        #endregion

        #region STATE_VARIABLES

        private DataSourceSelectionType _DataSourceSelection;

        /// <summary>
        /// These are nullable so that "no previous position" stays distinct from the point (0,0).
        /// </summary>
        private Point? lastCenterPositionOnTarget;
        private Point? lastMousePositionOnTarget;

        bool IsLineROIShowing = false;

        private LineROI _lineROI;
        private bool _PipelineComputeEnabled;
        private bool _PipelineUseCaptureValues;
        private bool _PipelineEdgeRemoval;
        private int _PipelineSpatialFilter;
        private int _SensorTriggerMode;
        private int _SensorTriggerIntervalMsec;
        private int _SensorTriggerDelayOffsetMsec;
        private int _SensorDiscreteOutputPolarity;
        private int _SensorDiscrete2OutputMode; //BFLD Calibration Fixture requires a second output to polarity level not throw it.
        private int _SensorPlatformID;
        private int _SensorPlatformRevision;
        private bool _SensorCustomerModeFault;
        private int _SensorIndustrialProtocolMode;
        //The previously retrieved change count for an industrial protocol - when TOF3D device returns the same number between
        //polls, it indicates no new data should be picked up
        //For events, change count is strictly an increasing count value
        //For Assembly I/O test mode, event generation is inhibited, but change count is still monotonic
        //for Discrete I/O, change count is a 32 bit unsigned int representing all 32 bits of the discrete exchange value.
        //The event count is 64 bits.  This program doesn't support actual 64 bit event count, the lower 32bits are simply extended to produce
        //a 64 bit number to be consistent with other protocol interfaces.
        private uint _IndustrialProtocolLastInboundChangeCount;
        //The previously retrieved change count for an industrial protocol - when TOF3D device returns the same number between
        //polls, it indicates no new data should be picked up
        private uint _IndustrialProtocolLastOutboundChangeCount;
        //Used whenever a new captures are requested over protocol, this increments that even when downloaded versus becoming an
        //input exchange data value
        private ulong _IndustrialProtocolDataCaptureEventIndex;

        #region MULTI_THREAD_ACCESS_VARIABLES

        //True when a one time check for existing settings for the selected sensor is complete and changes
        //to the control won't automatically force a sensor configuration update - because a predefined value already
        //exists.
        private bool _TriggerModeComboBoxInitialized;
        private bool _IndustrialProtocolModeComboBoxInitialized;

        private Thread _ProcessingThread;
        private bool _ProcessingThreadWorking;
        private bool _ProcessingThreadStop;
        private ApplicationConfig _DisplayedApplicationConfig;

        //true while the renderer is busy, used to avoid queueing up a bunch of renderer tasks to execute
        private bool _Rendering;

        #endregion

        #region PERFORMANCE_VARIABLES

        private static short[] dummyNormalizedAmplitudes;
        private long _TotalRenders;

        private long _DisplayRenderJitterMsec;
        private long _DisplayRenderTimeMsec;
        private long _CaptureComputeMsec;
        #endregion

        #region CONVENIENCE_FLAGS

        private bool FmodDropDownOpened = false;

        //Reentrancy protection, fill control is being redefined, and direct callback due to the drag, shift, or scroll wheel action
        //should be inhibited
        private bool _ImageViewZoomSliderReDefining;

        #endregion

        #region 2D_PAN_ZOOM

        Point origin;
        Point start;
        bool MousePan;

        #endregion // 2DPanZoom

        #region UI_INPUT_VARIABLES

        private bool TriggerModeDropDownOpened = false;
        private bool OutputDropDownOpened = false;
        private bool DutyCycleDropDownOpened = false;
        private bool DCSModeDropDownOpened = false;
        private bool PhaseShiftDropDownOpened = false;

        private bool _FirstFirmwareUpdateFileBrowsed;
        #endregion

        #region DEFINES

        #endregion

        private bool _InitialZoomLevelsApplied;

        #endregion //StateVariables

        #region UI_INLINE_CALCS

        bool _FocusedControlChanged;
        private object _FocusedControl;
        #endregion

        #region Localized Data


        //The cursor values
        private CursorStatisticsState _CursorStatsState;

        //when true, profile upper and lower limits are automatically computed (updated each frame)
        //when false, manual user enter limits are used.
        private bool _CursorProfileAutoLimits;

        #endregion

        #region Device Detection Variables

        private bool _IsFactoryParametersPasswordSet;
        private bool _IsFactoryParametersLoaded;


        #endregion


        #region Profiling Variables

        //The minimum value in profile
        private int _ProfileGraphDataMinValue;
        private int _ProfileGraphAutoLimitsMinValue;

        //The surface extent data.  Initialized when surface tolerance function is ran.  Reset to 0xFF everytime a new
        //setpoint is specified.  Stores the worst case toleranced error, color tiered with statistics dump on clicks
        private byte[,] _SurfaceErrorMap;
        #endregion

        public static readonly int BANNER_COMMAND_PORT_CONNECTION_MAX_RETRIES = 10;

        //Uniquely identifies connections that are made to the sensor over the TCP command port.
        //On time per session for a human, and undetermined number of times for protocol connections
        private int _BannerCommandPortTotalConnections;

        //true when protocol verification is complete, used to govern when UI is exposed
        private bool BannerProtocolVerification;

        //when a connection is made, it isn't always truely complete
        //periodic probing of the sensor is done to verify it is there and reestablish a link
        //if necessary - typically this number characterizes total number of retries
        private int _BannerCommandPortConnectionRetries;
    }
}

using System;
using System.Linq;

using System.Reflection;
using System.Windows;
using System.Diagnostics;
using System.Windows.Media.Imaging;

using SysColor = System.Windows.Media.Color;
using BitmapEncoder = System.Windows.Media.Imaging.BitmapEncoder;
using BitmapFrame = System.Windows.Media.Imaging.BitmapFrame;
using TiffBitmapEncoder = System.Windows.Media.Imaging.TiffBitmapEncoder;
using System.IO.Pipes;
using System.Security.Principal;
using System.Diagnostics.Eventing.Reader;

namespace TOF3DLibrary
{
    public partial class TOF3DInterface
    {
        #region Common Error Codes
        /// <summary>
        /// Result for success.
        /// </summary>
        public static readonly int COMMAND_SUCCESS = 1;

        /// <summary>
        /// There was an internal error parsing the command.
        /// </summary>
        public static readonly int ERROR_INTERNAL_TOKENIZER_FAILED = -10;

        /// <summary>
        /// There were no arguments dectecd when parsing the command.
        /// </summary>
        public static readonly int ERROR_INTERNAL_TOKENIZER_NO_ARGUMENTS_DETECTED = -11;

        /// <summary>
        /// There is an open parameter but no close during macro command execution.
        /// </summary>
        public static readonly int ERROR_INTERNAL_TOKENIZER_COMMAND_NOT_FINISHED = -15;

        /// <summary>
        /// There were an unexpected amount of arguments while executing a user command.
        /// </summary>
        public static readonly int ERROR_ARGUMENT_COUNT_INVALID = -20;

        /// <summary>
        /// The int32 argument was not specified.
        /// </summary>
        public static readonly int ERROR_PARAMETER_INT32_NOT_FOUND = -40;

        /// <summary>
        /// The int32 argument was expected but the argument specified cannot be parsed into an int32.
        /// </summary>
        public static readonly int ERROR_PARAMETER_INT32_FORMAT_INVALID = -41;

        /// <summary>
        /// The int32 argument is outside the allowed range.
        /// </summary>
        public static readonly int ERROR_PARAMETER_INT32_VALUE_OUT_OF_RANGE = -42;

        /// <summary>
        /// The double argument was not specified.
        /// </summary>
        public static readonly int ERROR_PARAMETER_DOUBLE_NOT_FOUND = -50;

        /// <summary>
        /// The double argument was expected but the argument specified cannot be parsed into a double.
        /// </summary>
        public static readonly int ERROR_PARAMETER_DOUBLE_FORMAT_INVALID = -51;

        /// <summary>
        /// The double argument is outside the allowed range.
        /// </summary>
        public static readonly int ERROR_PARAMETER_DOUBLE_VALUE_OUT_OF_RANGE = -52;

        /// <summary>
        /// The double argument expected a min..max range but the range specified is not numeric.
        /// </summary>
        public static readonly int ERROR_PARAMETER_DOUBLE_RANGE_INVALID = -53;
        
        /// <summary>
        /// The string argument was not specified.
        /// </summary>
        public static readonly int ERROR_PARAMETER_STRING_NOT_FOUND = -60;
        #endregion

        #region Sleep Error Codes
        /// <summary>
        /// The sleep command requires presence of timeout argument.
        /// </summary>
        public static readonly int ERROR_SLEEP_ARGUMENT_COUNT_INVALID = -100;

        /// <summary>
        /// The timeout value is required and must be a valid number.
        /// </summary>
        public static readonly int ERROR_SLEEP_PARAMETER_TIMEOUT_INVALID_FORMAT = -101;
        #endregion

        #region Interface Logger Codes
        /// <summary>
        /// The log operation requires an operation which is either start or close.
        /// </summary>
        public static readonly int ERROR_INTERFACE_LOG_ARGUMENT_COUNT_INVALID = -200;

        /// <summary>
        /// The log operation specified has to be either start or close.
        /// </summary>
        public static readonly int ERROR_INTERFACE_LOG_OPERATION_NOT_RECOGNIZED = -201;

        /// <summary>
        /// The interface logger is already open.
        /// </summary>
        public static readonly int ERROR_INTERFACE_LOG_START_WHEN_ALREADY_OPEN = -2005;

        /// <summary>
        /// The log file name specified is not valid or is not specified.
        /// </summary>
        public static readonly int ERROR_INTERFACE_LOG_START_ARGUMENT_FILENAME_INVALID = -200;

        /// <summary>
        /// The append argument must be specified with the log file name.
        /// </summary>
        public static readonly int ERROR_INTERFACE_LOG_START_ARGUMENT_APPEND_INVALID = -207;

        /// <summary>
        /// Unable to open log file with the provided filename and append setting.
        /// See security privileges of the process or the network path exists.
        /// </summary>
        public static readonly int ERROR_INTERFACE_LOG_START_OPEN_FILE_FAILED = -208;
        #endregion

        #region Data Logger Codes
        /// <summary>
        /// The log operation requires an operation which is either start or close.
        /// </summary>
        public static readonly int ERROR_DATA_LOGGER_ARGUMENT_COUNT_INVALID = -300;

        /// <summary>
        /// The log operation specified has to be either start or close.
        /// </summary>
        public static readonly int ERROR_DATA_LOGGER_OPERATION_NOT_RECOGNIZED = -301;

        /// <summary>
        /// The data logger is already open.
        /// </summary>
        public static readonly int ERROR_DATA_LOGGER_START_WHEN_ALREADY_OPEN = -305;

        /// <summary>
        /// The log file name specified is not valid or is not specified.
        /// </summary>
        public static readonly int ERROR_DATA_LOGGER_START_ARGUMENT_FILE_NAME_INVALID = -306;

        /// <summary>
        /// The append argument must be specified with the log file name.
        /// </summary>
        public static readonly int ERROR_DATA_LOGGER_START_ARGUMENT_APPEND_INVALID = -307;

        /// <summary>
        /// The column headings argument must be specified with the log file name.
        /// </summary>
        public static readonly int ERROR_DATA_LOGGER_START_ARGUMENT_COLUMN_HEADINGS_INVALID = -308;

        /// <summary>
        /// Unable to open log file with the provided filename and append setting.
        /// See security privileges of the process or the network path exists.
        /// </summary>
        public static readonly int ERROR_DATA_LOGGER_START_OPEN_FILE_FAILED = -309;
        #endregion

        #region Metadata Logger Codes
        /// <summary>
        /// The metadata value command has an invalid argument count.
        /// </summary>
        public static readonly int ERROR_DUT_DATALOGGER_VALUE_ARGUMENT_COUNT_INVALID = -352;

        /// <summary>
        /// The metadata message is sent when the logfile is not active.
        /// </summary>
        public static readonly int ERROR_DUT_DATALOGGER_VALUE_FILE_NOT_OPEN = -353;
        #endregion

        #region Define Codes
        /// <summary>
        /// The define command requires an operation.
        /// </summary>
        public static readonly int ERROR_DEFINE_ARGUMENT_COUNT_INVALID = -400;

        /// <summary>
        /// The define command operation was not recognized.
        /// </summary>
        public static readonly int ERROR_DEFINE_OPERATION_NOT_RECOGNIZED = -401;

        /// <summary>
        /// The working path argument was not specified or the path specified was not valid.
        /// </summary>
        public static readonly int ERROR_DEFINE_WORKING_PATH_INVALID_STRING_SPECIFIED = -40;

        /// <summary>
        /// The working path specified does not exist.
        /// </summary>
        public static readonly int ERROR_DEFINE_WORKING_PATH_DOES_NOT_EXIST = 411;

        /// <summary>
        /// The verify argument was not specified or did not evaluate to true.
        /// </summary>
        public static readonly int ERROR_DEFINE_WORKING_PATH_ARGUMENT_VERIFY_EMPTY_INVALID = -420;

        /// <summary>
        /// The directory was required to be empty but existing files were detected.
        /// </summary>
        public static readonly int ERROR_DEFINE_WORKING_PATH_EXISTING_FILES_DETECTED_WHEN_NOT_ALLOWED = -421;
        #endregion

        #region Descriptor Codes
        /// <summary>
        /// The descriptor create command has an invalid argument count.
        /// </summary>
        public static readonly int ERROR_DESCRIPTOR_CREATE_ARGUMENT_COUNT_INVALID = -500;

        /// <summary>
        /// Returned when a descriptor create names an alias that is already present in the lookup
        /// table.
        /// </summary>
        public static readonly int ERROR_DESCRIPTOR_CREATE_ALREADY_EXISTS = -501;

        /// <summary>
        /// The descriptor destroy command has an invalid argument count.
        /// </summary>
        public static readonly int ERROR_DESCRIPTOR_DESTROY_ARGUMENT_COUNT_INVALID = -550;

        /// <summary>
        /// The specified alias does not reference an open connection.
        /// </summary>
        public static readonly int ERROR_DESCRIPTOR_DESTROY_LOOKUP_FAILED = -551;

        /// <summary>
        /// The descriptor could not be removed from the lookup table.
        /// </summary>
        public static readonly int ERROR_DESCRIPTOR_DESTROY_REMOVAL_FAILED = -552;
        #endregion

        #region Discovery Codes
        /// <summary>
        /// The discovery command has an invalid argument count.
        /// </summary>
        public static readonly int ERROR_DISCOVERY_ARGUMENT_COUNT_INVALID = -600;
        
        /// <summary>
        /// The discovery command was specified but the subommand was not recognized.
        /// </summary>
        public static readonly int ERROR_DISCOVERY_OPERATION_NOT_RECOGNIZED = -601;

        /// <summary>
        /// The IP address argument of the discovery find command was missing or could not be read.
        /// </summary>
        public static readonly int ERROR_DISCOVERY_FIND_PARAMETER_IP_ADDRESS_ERROR = -650;

        /// <summary>
        /// The IP address argument of the discovery find command was present but not in a valid
        /// address format.
        /// </summary>
        public static readonly int ERROR_DISCOVERY_FIND_PARAMETER_IP_ADDRESS_INVALID_FORMAT = -651;

        /// <summary>
        /// The timeout argument of the discovery find command was missing or not a valid value.
        /// </summary>
        public static readonly int ERROR_DISCOVERY_FIND_PARAMETER_TIMEOUT_ERROR = -652;

        /// <summary>
        /// The discovery search ran for the full timeout without completing.
        /// </summary>
        public static readonly int ERROR_DISCOVERY_FIND_SEARCH_TIME_OUT = -653;

        /// <summary>
        /// The discovery report command was given arguments it could not accept.
        /// </summary>
        public static readonly int ERROR_DISCOVERY_REPORT_PARAMETERS_INVALID = -680;

        /// <summary>
        /// The discovery report found no sensor to report on.
        /// </summary>
        public static readonly int ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND = -681;
        #endregion

        #region Process Codes
        /// <summary>
        /// Process command has an invalid command line argument.
        /// </summary>
        public static readonly int ERROR_PROCESS_ARGUMENT_COMMAND_LINE_INVALID = -700;

        /// <summary>
        /// Process command has an invalid wait argument.
        /// </summary>
        public static readonly int ERROR_PROCESS_ARGUMENT_WAIT_INVALID = -701;

        /// <summary>
        /// The process output could not be captured.
        /// </summary>
        public static readonly int ERROR_PROCESS_SPAWN_CAPTURE_STDOUT_FAILED = -750;

        /// <summary>
        /// The process failed to start.
        /// </summary>
        public static readonly int ERROR_PROCESS_SPAWN_FAILED = -751;
        #endregion

        #region Sensor Codes
        /// <summary>
        /// The sensor get operation failed.
        /// </summary>
        public static readonly int ERROR_SENSOR_GET_FAILED = -901;

        /// <summary>
        /// The specified parameter was not found at all.
        /// </summary>
        public static readonly int ERROR_SENSOR_GET_PARAMETER_NOT_FOUND = -902;

        /// <summary>
        /// An operation requires an open connection to the DUT board.
        /// </summary>
        public static readonly int ERROR_SENSOR_CONNECTION_REQUIRED = -904;

        /// <summary>
        /// An operation failed because the communications line could not be accessed.
        /// </summary>
        public static readonly int ERROR_SENSOR_CONNECTION_LOST = -905;

        /// <summary>
        /// The perform action command failed.
        /// </summary>
        public static readonly int ERROR_SENSOR_DO_FAILED = -906;

        /// <summary>
        /// The set parameter command failed.
        /// </summary>
        public static readonly int ERROR_SENSOR_SET_FAILED = -907;

        /// <summary>
        /// The set with validation failed.
        /// </summary>
        public static readonly int ERROR_SENSOR_SETV_FAILED = -908;

        /// <summary>
        /// The execute raw command failed.
        /// </summary>
        public static readonly int ERROR_SENSOR_EXECUTE_RAW_COMMAND_FAILED = -910;

        /// <summary>
        /// The restore command failed.
        /// </summary>
        public static readonly int ERROR_SENSOR_RESTORE_FAILED = -911;

        /// <summary>
        /// The upload captured image command failed to complete.
        /// </summary>
        public static readonly int ERROR_SENSOR_UPLOAD_CAPTURED_IMAGE_FAILED = -912;

        /// <summary>
        /// The bootloader upload failed to complete.
        /// </summary>
        public static readonly int ERROR_SENSOR_UPLOAD_BOOTLOADER_FAILED = -930;

        /// <summary>
        /// The firmware upload failed to complete.
        /// </summary>
        public static readonly int ERROR_SENSOR_UPLOAD_FIRMWARE_FAILED = -931;

        /// <summary>
        /// The upload lookup table failed a check.
        /// </summary>
        public static readonly int ERROR_SENSOR_UPLOAD_LUT_FAILED = -932;
        #endregion

        #region Core DUT Codes

        /// <summary>
        /// The command requested does not pertain to the DUT.
        /// </summary>
        public static readonly int ERROR_DUT_COMMAND_NOT_RECOGNIZED = -1000;

        /// <summary>
        /// The command requires a valid ID.
        /// </summary>
        public static readonly int ERROR_DUT_VALID_ID_EXPECTED = 1001;
        
        /// <summary>
        /// The render package specified is not recognized.
        /// </summary>
        public static readonly int ERROR_DUT_RENDER_PACKAGE_NOT_RECOGNIZED = -1010;

        /// <summary>
        /// The save package specified is not recognized.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_PACKAGE_NOT_RECOGNIZED = 1020;

        /// <summary>
        /// An invalid operation was specified for saving a capture sequence.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_CAPTURELIST_NOT_RECOGNIZED = 1030;

        /// <summary>
        /// The attempt to save a capture sequence failed.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_CAPTURELIST_FAILED = 1031;

        /// <summary>
        /// An unlock of the capture was expected before this command could proceed.
        /// </summary>
        public static readonly int ERROR_DUT_UNLOCK_CAPTURE_EXPECTED = 1040;

        /// <summary>
        /// The attempt to unlock the capture did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_UNLOCK_CAPTURE_FAILED = 1041;

        /// <summary>
        /// A lock of the capture was expected before this command could proceed.
        /// </summary>
        public static readonly int ERROR_DUT_LOCK_CAPTURE_EXPECTED = 1052;

        /// <summary>
        /// The attempt to lock the capture did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_LOCK_CAPTURE_FAILED = 1053;

        /// <summary>
        /// The connect command was given an unexpected number of arguments.
        /// </summary>
        public static readonly int ERROR_DUT_CONNECT_ARGUMENT_COUNT_INVALID = -1100;

        /// <summary>
        /// The IP address given to the connect command is not in a valid address format.
        /// </summary>
        public static readonly int ERROR_DUT_CONNECT_ARGUMENT_IP_ADDRESS_INVALID_FORMAT = -1110;

        /// <summary>
        /// The timeout given to the connect command is missing or not a valid value.
        /// </summary>
        public static readonly int ERROR_DUT_CONNECT_ARGUMENT_TIMEOUT_INVALID = -1112;

        /// <summary>
        /// The connection to the device did not complete within the timeout.
        /// </summary>
        public static readonly int ERROR_DUT_CONNECTION_TIMED_OUT = -1150;

        /// <summary>
        /// The disconnect command was given an unexpected number of arguments.
        /// </summary>
        public static readonly int ERROR_DUT_DISCONNECT_ARGUMENT_COUNT_INVALID = -1180;

        /// <summary>
        /// The perform action command was given an unexpected number of arguments.
        /// </summary>
        public static readonly int ERROR_DUT_DO_ARGUMENT_COUNT_INVALID = -1200;

        /// <summary>
        /// The set parameter command was given an unexpected number of arguments.
        /// </summary>
        public static readonly int ERROR_DUT_SET_ARGUMENT_COUNT_INVALID = -1300;

        /// <summary>
        /// The set with validation command was given an unexpected number of arguments.
        /// </summary>
        public static readonly int ERROR_DUT_SETV_ARGUMENT_COUNT_INVALID = -1400;

        /// <summary>
        /// The get command was given an unexpected number of arguments.
        /// </summary>
        public static readonly int ERROR_DUT_GET_ARGUMENT_COUNT_INVALID = -1500;

        /// <summary>
        /// The get command was given fewer arguments than it needs.
        /// </summary>
        public static readonly int ERROR_DUT_GET_ARGUMENT_COUNT_INVALID_LOW = -1501;

        /// <summary>
        /// The subfield named in the get command is not one that is recognized.
        /// </summary>
        public static readonly int ERROR_DUT_GET_SUBFIELD_INVALID = -1510;

        /// <summary>
        /// The temporal argument of the focus contrast get is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_GET_ARGUMENT_FOCUS_CONTRAST_TEMPORAL_INVALID = -1550;

        /// <summary>
        /// The ROI angle argument of the focus get is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_GET_ARGUMENT_FOCUS_ROI_ANGLE_INVALID = -1551;

        /// <summary>
        /// The restore command was given an unexpected number of arguments.
        /// </summary>
        public static readonly int ERROR_DUT_RESTORE_ARGUMENT_COUNT_INVALID = -1600;

        /// <summary>
        /// The wait command was given an unexpected number of arguments.
        /// </summary>
        public static readonly int ERROR_DUT_WAIT_ARGUMENT_COUNT_INVALID = -1700;

        /// <summary>
        /// The operation named in the wait command is not recognized.
        /// </summary>
        public static readonly int ERROR_DUT_WAIT_OPERATION_NOT_RECOGNIZED = -1701;

        /// <summary>
        /// A capture set wait was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_WAIT_CAPTURESET_IMAGE_BUFFER_EMPTY = -1750;

        /// <summary>
        /// The timeout argument for waiting on a capture set recording is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_WAIT_CAPTURESET_RECORDING_ARGUMENT_TIMEOUT_INVALID = -1751;

        /// <summary>
        /// The capture set recording did not finish within the given timeout.
        /// </summary>
        public static readonly int ERROR_DUT_WAIT_CAPTURESET_RECORDING_TIMED_OUT = -1752;

        /// <summary>
        /// The elapsed time argument, in milliseconds, for the uptime wait is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_WAIT_CAPTURESET_UPTIME_ARGUMENT_ELAPSED_TIME_MSEC_INVALID = -1780;

        /// <summary>
        /// A capture set cannot be opened while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_IMAGE_BUFFER_EMPTY = -1800;

        /// <summary>
        /// Opening the capture set failed while starting its log file.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ERROR_STARTING_LOG_FILE = -1810;

        /// <summary>
        /// A capture set is already open, so another cannot be opened.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_IS_OPEN = -1820;

        /// <summary>
        /// A capture set is already running, so another cannot be opened.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_IS_RUNNING = -1821;

        /// <summary>
        /// The use set-with-validation argument of capture set open is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_USE_SET_V_INVALID = -1850;

        /// <summary>
        /// The DCS frames argument of capture set open is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_DCS_FRAMES_INVALID = -1851;

        /// <summary>
        /// The standby integration argument of capture set open is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_STANDBY_INTEGRATION_INVALID = -1852;

        /// <summary>
        /// The samples argument of capture set open is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_SAMPLES_INVALID = -1853;

        /// <summary>
        /// The spans argument of capture set open is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_SPANS_INVALID = -1854;

        /// <summary>
        /// The standard deviation argument of capture set open is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_STDDEV_INVALID = -1855;

        /// <summary>
        /// The target argument of capture set open is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_TARGET_INVALID = -1856;
        /// <summary>
        /// The ambient temperature argument of capture set open is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_T_AMBIENT_INVALID = -1857;

        /// <summary>
        /// The case temperature argument of capture set open is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_T_CASE_INVALID = -1858;


        /// <summary>
        /// The list of integration times for capture set open is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_INTEGRATION_TIMES_INVALID = -1870;

        /// <summary>
        /// One of the integration time values could not be parsed as a number.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_INTEGRATION_TIMES_VALUE_INVALID_FORMAT = -1871;

        /// <summary>
        /// One of the integration time values lies outside the allowed range.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_INTEGRATION_TIMES_VALUE_OUT_OF_RANGE = -1872;

        /// <summary>
        /// A capture set close was requested when no capture set is open.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_CLOSE_NOT_OPEN = -1910;

        /// <summary>
        /// A capture set cannot be closed while it is still running.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_CLOSE_IS_RUNNING = -1911;

        /// <summary>
        /// A capture set recording was requested when no capture set is open.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_RECORD_NOT_OPEN = -1960;

        /// <summary>
        /// A capture set recording was requested while one is already running.
        /// </summary>
        public static readonly int ERROR_DUT_CAPTURE_SET_RECORD_ALREADY_RUNNING = -1961;
        #endregion

        #region Render Image Codes
        /// <summary>
        /// The calibrated argument of the render image command is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_RENDER_IMAGE_ARGUMENT_CALIBRATED_INVALID = 10000;

        /// <summary>
        /// The dark argument of the render image command is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_RENDER_IMAGE_ARGUMENT_DARK_INVALID = 10001;

        /// <summary>
        /// The bright argument of the render image command is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_RENDER_IMAGE_ARGUMENT_BRIGHT_INVALID = 10002;

        /// <summary>
        /// The show focus ROI argument of the render image command is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_RENDER_IMAGE_ARGUMENT_SHOW_FOCUS_ROI_INVALID = 10003;

        /// <summary>
        /// The show center crosshair argument of the render image command is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_RENDER_IMAGE_ARGUMENT_SHOW_CENTER_CROSSHAIR_INVALID = 10004;

        /// <summary>
        /// An image render was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_RENDER_IMAGE_BUFFER_EMPTY = 10005;
        #endregion

        #region Save Image Codes
        /// <summary>
        /// An image save was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_IMAGE_BUFFER_EMPTY = -11000;

        /// <summary>
        /// The file name for saving the capture images is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_CAPTURE_IMAGE_ARGUMENT_FILE_NAME_INVALID = -11010;

        /// <summary>
        /// A capture image save was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_CAPTURE_IMAGE_BUFFER_EMPTY = -11020;

        /// <summary>
        /// Writing the capture image sequence file did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_CAPTURE_IMAGE_WRITE_SEQUENCE_FILE_FAILED = -11030;

        /// <summary>
        /// The file name for saving the image is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_IMAGE_ARGUMENT_FILE_NAME_INVALID = -11110;

        /// <summary>
        /// The calibrated argument of the save image command is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_IMAGE_ARGUMENT_CALIBRATED_INVALID = -11120;

        /// <summary>
        /// The dark argument of the save image command is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_IMAGE_ARGUMENT_DARK_INVALID = -11130;

        /// <summary>
        /// The bright argument of the save image command is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_SAVE_IMAGE_ARGUMENT_BRIGHT_INVALID = -11140;
        #endregion

        #region Get Field Codes
        /// <summary>
        /// A capture field was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_GET_CAPTURE_FIELD_IMAGE_BUFFER_EMPTY = -12000;

        /// <summary>
        /// The capture field named is not one that is recognized.
        /// </summary>
        public static readonly int ERROR_DUT_GET_CAPTURE_FIELD_NOT_RECOGNIZED = -12001;

        /// <summary>
        /// A datum field was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_GET_DATUM_FIELD_IMAGE_BUFFER_EMPTY = -12050;

        /// <summary>
        /// The datum field named is not one that is recognized.
        /// </summary>
        public static readonly int ERROR_DUT_GET_DATUM_FIELD_NOT_RECOGNIZED = -12051;

        /// <summary>
        /// Computing the requested datum field did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_GET_DATUM_FIELD_COMPUTE_FAILED = -12060;
        #endregion

        #region Verify Field Codes
        /// <summary>
        /// The verify command was given an unexpected number of arguments.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_ARGUMENT_COUNT_INVALID = -13000;

        /// <summary>
        /// The range argument of the verify command is not valid.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_ARGUMENT_RANGE_INVALID = -13001;

        /// <summary>
        /// A capture field verify was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_CAPTURE_FIELD_IMAGE_BUFFER_EMPTY = -13100;

        /// <summary>
        /// The capture field named for verification is not recognized.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_CAPTURE_FIELD_NOT_RECOGNIZED = -13101;

        /// <summary>
        /// The capture field value lies below the lower bound of the range.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_CAPTURE_FIELD_FAILED_LOW = -13190;

        /// <summary>
        /// The capture field value lies above the upper bound of the range.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_CAPTURE_FIELD_FAILED_HIGH = -13191;

        /// <summary>
        /// The capture field value does not equal the exact value expected.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_CAPTURE_FIELD_FAILED_EXACT = -13192;

        /// <summary>
        /// A datum verify was requested without the range it needs.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_DATUM_ARGUMENT_RANGE_MISSING = -13200;

        /// <summary>
        /// The datum value lies below the lower bound of the range.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_DATUM_FAILED_LOW = -13290;

        /// <summary>
        /// The datum value lies above the upper bound of the range.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_DATUM_FAILED_HIGH = -13291;

        /// <summary>
        /// The datum value does not equal the exact value expected.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_DATUM_FAILED_EXACT = -13292;

        /// <summary>
        /// A surface verify was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_IMAGE_BUFFER_EMPTY = -13300;

        /// <summary>
        /// The datum size argument of the surface verify is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_ARGUMENT_DATUM_SIZE_INVALID = -13310;

        /// <summary>
        /// The calibrated argument of the surface verify is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_ARGUMENT_CALIBRATED_INVALID = -13311;

        /// <summary>
        /// The border argument of the surface verify is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_ARGUMENT_BORDER_INVALID = -13312;

        /// <summary>
        /// The target argument of the surface verify is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_ARGUMENT_TARGET_INVALID = -13333;

        /// <summary>
        /// The maximum interior error argument of the surface verify is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_ARGUMENT_MAX_ERROR_INTERIOR_INVALID = -13334;

        /// <summary>
        /// The maximum exterior error argument of the surface verify is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_ARGUMENT_MAX_ERROR_EXTERIOR_INVALID = -13335;

        /// <summary>
        /// The source argument of the surface verify is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_ARGUMENT_SOURCE_INVALID = -13336;

        /// <summary>
        /// The source named for the surface verify is not recognized.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_ARGUMENT_SOURCE_NOT_RECOGNIZED = -13337;

        /// <summary>
        /// The surface value lies below the lower bound of the range.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_FAILED_LOW = -13390;

        /// <summary>
        /// The surface value lies above the upper bound of the range.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_FAILED_HIGH = -13391;

        /// <summary>
        /// The surface value does not equal the exact value expected.
        /// </summary>
        public static readonly int ERROR_DUT_VERIFY_SURFACE_FAILED_EXACT = -13392;
        #endregion

        #region Upload Codes
        /// <summary>
        /// The bootloader file name argument is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_BOOTLOADER_ARGUMENT_FILE_NAME_INVALID = -14000;

        /// <summary>
        /// The bootloader file named does not exist.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_BOOTLOADER_SPECIFIED_FILE_NOT_FOUND = -14001;

        /// <summary>
        /// The bootloader file could not be read into memory before upload.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_BOOTLOADER_PRELOAD_FILE_INTO_PC_MEMORY_FAILED = -14010;

        /// <summary>
        /// The bootloader file is not in the expected format.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_BOOTLOADER_FILE_FORMAT_INVALID = -14020;

        /// <summary>
        /// The firmware file name argument is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_FIRMWARE_ARGUMENT_FILE_NAME_INVALID = -14100;

        /// <summary>
        /// The firmware file named does not exist.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_FIRMWARE_SPECIFIED_FILE_NOT_FOUND = -14101;

        /// <summary>
        /// The firmware file could not be read into memory before upload.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_FIRMWARE_PRELOAD_FILE_INTO_PC_MEMORY_FAILED = -14110;

        /// <summary>
        /// The firmware file is not in the expected format.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_FIRMWARE_FILE_FORMAT_INVALID = -14120;

        /// <summary>
        /// The lookup table file name argument is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_LUT_ARGUMENT_FILE_NAME_INVALID = -14200;

        /// <summary>
        /// The lookup table slot argument is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_LUT_ARGUMENT_SLOT_INVALID = -14201;

        /// <summary>
        /// Converting the lookup table from XML to its binary form did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_LUT_MAP_XML_TO_BINARY_FAILED = -14205;

        /// <summary>
        /// The lookup table file named does not exist.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_LUT_SPECIFIED_FILE_NOT_FOUND = -14210;

        /// <summary>
        /// The lookup table file is not in the expected format.
        /// </summary>
        public static readonly int ERROR_DUT_UPLOAD_LUT_FILE_FORMAT_INVALID = -14220;
        #endregion

        /// <summary>
        /// The focus function named is not recognized.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_FUNCTION_NOT_RECOGNIZED = -20000;

        /// <summary>
        /// Too few captures were available to save a focus reference.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_SAVE_REFERENCE_TOO_FEW_CAPTURES = -20001;

        /// <summary>
        /// The center X argument of the focus ROI is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_SET_ROI_ARGUMENT_CENTER_X_INVALID = -20010;

        /// <summary>
        /// The center Y argument of the focus ROI is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_SET_ROI_ARGUMENT_CENTER_Y_INVALID = -20011;

        /// <summary>
        /// The width argument of the focus ROI is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_SET_ROI_ARGUMENT_WIDTH_INVALID = -20020;

        /// <summary>
        /// The height argument of the focus ROI is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_SET_ROI_ARGUMENT_HEIGHT_INVALID = -20021;    

        /// <summary>
        /// The step size argument of the focus ROI is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_SET_ROI_ARGUMENT_STEP_SIZE_INVALID = -20030;
          
        /// <summary>
        /// A focus field was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_GET_FOCUS_FIELD_IMAGE_BUFFER_EMPTY = -20100;

        /// <summary>
        /// The focus field named is not recognized.
        /// </summary>
        public static readonly int ERROR_DUT_GET_FOCUS_FIELD_NOT_RECOGNIZED = -20110;

        /// <summary>
        /// Computing the focus contrast value did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_GET_VALUE_COMPUTE_CONTRAST_FAILED = -20110;

        /// <summary>
        /// Computing the MTF focus value through the MATLAB engine did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_GET_VALUE_COMPUTE_MATLAB_MTF_FAILED = -20110;

        /// <summary>
        /// A focus value was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_GET_VALUE_IMAGE_BUFFER_EMPTY = -20110;

        /// <summary>
        /// The image buffer lacks the raw data the focus value needs.
        /// </summary>
        public static readonly int ERROR_DUT_FOCUS_GET_VALUE_IMAGE_BUFFER_MISSING_RAW_A = -20110;

        #region Boresight Codes
        /// <summary>
        /// The boresight function named is not recognized.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_FUNCTION_NOT_RECOGNIZED = -21000;

        /// <summary>
        /// The shared ROI width argument of the boresight is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_ROI_WIDTH_INVALID = -21100;

        /// <summary>
        /// The shared ROI height argument of the boresight is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_ROI_HEIGHT_INVALID = -21101;

        /// <summary>
        /// The shared dark threshold argument of the boresight is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_DARK_THRESHOLD_INVALID = -21102;

        /// <summary>
        /// The shared minimum area argument of the boresight is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MINIMUM_AREA_INVALID = -21110;

        /// <summary>
        /// The shared maximum area argument of the boresight is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MAXIMUM_AREA_INVALID = -21111;

        /// <summary>
        /// The shared minimum value argument of the boresight is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MINIMUM_VALUE_INVALID = -21120;

        /// <summary>
        /// The shared maximum value argument of the boresight is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MAXIMUM_VALUE_INVALID = -21021;

        /// <summary>
        /// The minimum and maximum values given for the boresight do not form a valid range.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MINIMUM_MAXIMUM_VALUE_RANGE_ERROR = -21130;

        /// <summary>
        /// The minimum and maximum areas given for the boresight do not form a valid range.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MINIMUM_MAXIMUM_AREA_RANGE_ERROR = -21131;

        /// <summary>
        /// The location argument of the boresight ROI is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_ROI_ARGUMENT_LOCATION_INVALID = -21200;

        /// <summary>
        /// The center X argument of the boresight ROI is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_ROI_ARGUMENT_CENTER_X_INVALID = -21201;

        /// <summary>
        /// The center Y argument of the boresight ROI is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_ROI_ARGUMENT_CENTER_Y_INVALID = -21201;

        /// <summary>
        /// The location given for the boresight ROI is not an accepted value.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_SET_ROI_ARGUMENT_LOCATION_INVALID_VALUE_SPECIFIED = -21210;

        /// <summary>
        /// The use calibrated argument of the boresight compute is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_COMPUTE_ARGUMENT_USE_CALIBRATED_INVALID = -21220;

        /// <summary>
        /// Computing the boresight values did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_COMPUTE_VALUES_FAILED = -21500;

        /// <summary>
        /// The boresight center X was requested before it was computed.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_GET_CENTER_X_NOT_COMPUTED = -21610;

        /// <summary>
        /// The boresight center Y was requested before it was computed.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_GET_CENTER_Y_NOT_COMPUTED = -21611;

        /// <summary>
        /// The boresight DX was requested before it was computed.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_GET_DX_NOT_COMPUTED = -21620;

        /// <summary>
        /// The boresight DY was requested before it was computed.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_GET_DY_NOT_COMPUTED = -21621;

        /// <summary>
        /// The boresight width was requested before it was computed.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_GET_WIDTH_NOT_COMPUTED = -21630;

        /// <summary>
        /// The boresight height was requested before it was computed.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_GET_HEIGHT_NOT_COMPUTED = -21631;

        /// <summary>
        /// The first boresight angle was requested before it was computed.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_GET_ANGLE_1_NOT_COMPUTED = -21640;

        /// <summary>
        /// The second boresight angle was requested before it was computed.
        /// </summary>
        public static readonly int ERROR_DUT_BORESIGHT_GET_ANGLE_2_NOT_COMPUTED = -21641;

        
        #endregion

        #region Line Compute Codes
        /// <summary>
        /// A line field was requested while the image buffer holds no images.
        /// </summary>
        public static readonly int ERROR_DUT_GET_LINE_FIELD_IMAGE_BUFFER_EMPTY = -22001;

        /// <summary>
        /// The calibrated argument of the line field is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_GET_LINE_FIELD_ARGUMENT_CALIBRATED_INVALID = -22020;

        /// <summary>
        /// The start X argument of the line is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_GET_LINE_FIELD_ARGUMENT_START_X_INVALID = -22030;

        /// <summary>
        /// The start Y argument of the line is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_GET_LINE_FIELD_ARGUMENT_START_Y_INVALID = -22031;

        /// <summary>
        /// The end X argument of the line is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_GET_LINE_FIELD_ARGUMENT_END_X_INVALID = -22040;

        /// <summary>
        /// The end Y argument of the line is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_GET_LINE_FIELD_ARGUMENT_END_Y_INVALID = -22041;

        /// <summary>
        /// The value named for the line compute is not recognized.
        /// </summary>
        public static readonly int ERROR_DUT_GET_LINE_FIELD_COMPUTE_VALUE_NOT_RECOGNIZED = -22100;

        /// <summary>
        /// Computing the A value along the line did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_GET_LINE_FIELD_COMPUTE_A_FAILED = -22150;

        /// <summary>
        /// Computing the R value along the line did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_GET_LINE_FIELD_COMPUTE_R_FAILED = -22151;

        /// <summary>
        /// Computing the Z value along the line did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_GET_LINE_FIELD_COMPUTE_Z_FAILED = -22152;
        #endregion

        #region Playback Codes
        /// <summary>
        /// The playback function named is not recognized.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_FUNCTION_NOT_RECOGNIZED = -25000;

        /// <summary>
        /// The playback file name argument was not found.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_ARGUMENT_FILE_NAME_NOT_FOUND = -25001;

        /// <summary>
        /// The playback file name argument is invalid.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_ARGUMENT_FILENAME_INVALID = -25010;

        /// <summary>
        /// The load inputs argument of playback is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_ARGUMENT_LOAD_INPUTS_INVALID = -25020;

        /// <summary>
        /// The temporal reset argument of playback is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_ARGUMENT_TEMPORAL_RESET_INVALID = -25030;

        /// <summary>
        /// The apply transforms argument of playback is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_ARGUMENT_APPLY_TRANSFORMS_INVALID = -25040;

        /// <summary>
        /// The fill tolerance argument of playback is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_ARGUMENT_FILL_TOLERANCE_INVALID = -25050;

        /// <summary>
        /// The peak tolerance argument of playback is missing or invalid.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_ARGUMENT_PEAK_TOLERANCE_INVALID = -25060;

        /// <summary>
        /// The playback input file does not exist.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_INPUT_FILE_NOT_FOUND = -25100;

        /// <summary>
        /// Parsing the 3DTOF playback file did not succeed.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_3DTOF_FILE_PARSE_FAILED_A = -25110;

        /// <summary>
        /// Parsing the 3DTOF playback file did not succeed at a second stage.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_3DTOF_FILE_PARSE_FAILED_B = -25111;

        /// <summary>
        /// The upload buffer for playback could not be created.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_CREATE_UPLOAD_BUFFER_FAILED = -25120;

        /// <summary>
        /// Playback timed out waiting for a new capture.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_WAIT_FOR_NEW_CAPTURE_TIMED_OUT_A = -25130;

        /// <summary>
        /// Playback timed out waiting for a new capture at a second point.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_WAIT_FOR_NEW_CAPTURE_TIMED_OUT_B = -25131;

        /// <summary>
        /// The bin fill verification found a value below its tolerance.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_BINFILL_VERIFICATION_FAILED_LOW = -25131;

        /// <summary>
        /// The bin fill verification found a value above its tolerance.
        /// </summary>
        public static readonly int ERROR_DUT_PLAYBACK_BINFILL_VERIFICATION_FAILED_HIGH = -25131;
        #endregion

        #region MATLAB Interface Codes
        /// <summary>
        /// The MATLAB command has an invalid argument count.
        /// </summary>
        public static readonly int ERROR_MATLAB_ARGUMENT_COUNT_INVALID = -30000;

        /// <summary>
        /// The MATLAB command operation was not recognized.
        /// </summary>
        public static readonly int ERROR_MATLAB_OPERATION_NOT_RECOGNIZED = -30001;

        /// <summary>
        /// The MATLAB Compiler Runtime failed to preload. Check to see if it is installed.
        /// </summary>
        public static readonly int ERROR_MATLAB_PRELOAD_FAILED = -30020;

        /// <summary>
        /// The generate luts argument for a file prefix is missing or invalid.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_ARGUMENT_FILE_PREFIX_INVALID = -30010;

        /// <summary>
        /// The output of the LUT generation could not be captured.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_CAPTURE_STDOUT_FAILED = -30011;

        /// <summary>
        /// The LUT generation requires capture data loaded in the playback pool.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_CAPTURE_POOL_EMPTY = -30020;

        /// <summary>
        /// The path to the MATLAB executable was not specified.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_PROCESS_ARGUMENT_EXECUTABLE_INVALID = -30100;

        /// <summary>
        /// The executable does not exist on the file system. Check the location specified and try again.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_PROCESS_EXECUTABLE_FILE_NOT_FOUND = -30101;

        /// <summary>
        /// The wait argument of the process command is invalid.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_PROCESS_ARGUMENT_WAIT_INVALID = -30110;

        /// <summary>
        /// The process failed to start.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_PROCESS_SPAWN__FAILED = -30150;

        /// <summary>
        /// The generation number produced by the executable is missing.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_PROCESS_GENERATION_MISSING = -30170;

        /// <summary>
        /// The generation number produced by the executable is not the one expected.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_PROCESS_GENERATION_INVALID = -30171;

        /// <summary>
        /// The MATLAB DLL could not be loaded dynamically. Check that the file is present and the process has sufficient privileges.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_DLL_LOAD_FAILED = -30200;

        /// <summary>
        /// A call into the MATLAB DLL failed.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_DLL_FUNCTION_CALL_FAILED = -30220;

        /// <summary>
        /// A call into the MATLAB DLL returned an explicit failure.
        /// </summary>
        public static readonly int ERROR_MATLAB_GENLUTS_DLL_FUNCTION_CALL_RETURNED_ERROR = -30230;
        #endregion

        #region Release All Resources
        /// <summary>
        /// The release all resources command was given an unexpected number of arguments.
        /// </summary>
        public static readonly int ERROR_RELEASE_ALL_RESOURCES_ARGUMENT_COUNT_INVALID = -31000;
        #endregion

        #region DLL Private Members for MATLAB Interface
        /// <summary>
        /// Cached copy of the common interface DLL.
        /// </summary>
        private static Assembly _MATLABAssembly = null;

        /// <summary>
        /// Whether the DLL has been loaded into the process.
        /// </summary>
        private static bool _MATLABResourcesLoaded = false;

        /// <summary>
        /// Calibration station class.
        /// </summary>
        private static Type _MATLABCalibrationStationClass = null;

        /// <summary>
        /// Methods from the DLL; note each method is overloaded so this will be an array.
        /// </summary>
        private static MethodInfo[] _MATLABCalibrationStationMethods = null;

        /// <summary>
        /// Specific method for the LUT generation after searching.
        /// </summary>
        private static MethodInfo _MATLABCalibrationStationMethod = null;

        /// <summary>
        /// Static instance of the calibration station object, reused for all subsequent calls.
        /// </summary>
        private static object _MATLABCalibrationStationInstance = null;

        /// <summary>
        /// Focus station class.
        /// </summary>
        private static Type _MATLABFocusStationClass = null;

        /// <summary>
        /// Methods from the DLL; note each method is overloaded so this will be an array.
        /// </summary>
        private static MethodInfo[] _MATLABFocusStationMethods = null;

        /// <summary>
        /// Specific method for the focus after searching.
        /// </summary>
        private static MethodInfo _MATLABFocusMethod = null;

        /// <summary>
        /// Specific method for the MTF single ROI after searching.
        /// </summary>
        private static MethodInfo _MATLABMTFSingleROI = null;

        /// <summary>
        /// Static instance of the focus object instance.
        /// </summary>
        private static object _MATLABFocusStationInstance = null;     
        #endregion
    }
}

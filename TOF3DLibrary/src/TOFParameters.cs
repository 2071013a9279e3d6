/*
 * Holds one sensor's settings, calibration values, diagnostics and application results in public
 * fields, and moves them to and from a fixed-size binary header through a BinaryWriter or
 * BinaryReader. WriteHeader writes the base header through FileHeader and then every serialized
 * field in one layout, filling unused areas with zero bytes. ReadHeader first reads and checks the
 * base header, resets a set of defaults, then reads blocks gated by FileHeader.HeaderVersion, each
 * shrinking a pending pad count that a final skip consumes. After that it decodes and NUL-trims
 * the fixed-width strings and resolves an ApplicationConfig, inferring an application ID when the
 * header gives none. Copy duplicates field values from another instance without touching
 * FileHeader.
 */
using System;
using System.Text;

namespace TOF3DLibrary
{
    /// <summary>
    /// Every field is public and mutable; SensorIPAddress, HostIPAddress, PortNumber,
    /// TotalEthernetLinks, DatumsActive, DatumsInUse, DatumStates and the TeachLocate fields are
    /// never written or read by the header methods, so they hold whatever the caller or Copy put
    /// there.
    /// </summary>
    public class TOFParameters
    {
        /// <summary>
        /// These three values are handed to the BinaryFileHeader below; FILE_HEADER_MAX_VERSION is
        /// also the highest HeaderVersion ReadHeader accepts, and FILE_HEADER_SIZE must equal the
        /// HeaderSize the base header reports or ReadHeader returns false.
        /// </summary>
        public static readonly string FILE_HEADER_PREFIX = "*****TOF SENSOR PARAMETERS*****";
        /// <summary>
        /// The layout WriteHeader emits is the one ReadHeader parses along its version-17 branches,
        /// so a layout change needs a new version here and matching branches in ReadHeader.
        /// </summary>
        public static readonly UInt32 FILE_HEADER_MAX_VERSION = 17;
        public static readonly UInt32 FILE_HEADER_SIZE = 1784;

        /// <summary>
        /// Sizes TimerTicks; WriteHeader, ReadHeader and Copy each move exactly this many UInt32
        /// values, which is 64 bytes in the stream.
        /// </summary>
        private const Int32 TEMPERATURE_COUNT = 16;
        private const Int32 DATUM_STATES_BYTE_COUNT = 16;
        private const Int32 TEACH_LOCATE_DIM_INT16_RESULTS_COUNT = 8;
        private const Int32 TEACH_LOCATE_DIM_FLOAT_RESULTS_COUNT = 3;
        /// <summary>
        /// Fixed byte widths of the string slots; each string takes exactly this many bytes on
        /// write and on read, however long the string is.
        /// </summary>
        private const Int32 VENDOR_ID_CHAR_COUNT = 128;
        private const Int32 MODEL_ID_CHAR_COUNT = 128;
        private const Int32 SERIAL_NUMBER_CHAR_COUNT = 128;
        private const Int32 SOFTWARE_VERSION_CHAR_COUNT = 128;
        private const Int32 CALIBRATION_ID_CHAR_COUNT = 256;
        private const Int32 DEVICE_UNIQUE_ID_CHAR_COUNT = 32;
        private const Int32 SENSOR_NAME_CHAR_COUNT = 32;
        private const Int32 DEVICE_PARTNUMBER_CHAR_COUNT = 32;
        /// <summary>
        /// Length of the buffer used for every pad write and every skip; it must stay at least as
        /// large as the biggest pad count passed to Write or Read, which is 1024.
        /// </summary>
        private const Int32 HEADER_PAD_BYTES_COUNT = 1024;
        /// <summary>
        /// Trailing pad sizes: in ReadHeader each version block replaces the pending pad count with
        /// a smaller one, and the final read skips whatever count the highest matching block left.
        /// </summary>
        private const Int32 HEADER_RESERVED_1024_BYTES = 1024;
        private const Int32 HEADER_RESERVED_788_BYTES = 788;
        private const Int32 HEADER_RESERVED_772_BYTES = 772;
        private const Int32 HEADER_RESERVED_744_BYTES = 744;
        private const Int32 HEADER_RESERVED_736_BYTES = 736;
        private const Int32 HEADER_RESERVED_478_BYTES = 478;
        private const Int32 HEADER_RESERVED_466_BYTES = 466;
        private const Int32 HEADER_RESERVED_454_BYTES = 454;
        private const Int32 HEADER_RESERVED_442_BYTES = 442;
        private const Int32 HEADER_RESERVED_374_BYTES = 374;
        private const Int32 HEADER_RESERVED_370_BYTES = 370;
        private const Int32 HEADER_RESERVED_326_BYTES = 326;
        private const Int32 HEADER_RESERVED_128_BYTES = 128;
        private const Int32 HEADER_RESERVED_124_BYTES = 124;
        private const Int32 HEADER_RESERVED_120_BYTES = 120;
        private const Int32 HEADER_RESERVED_40_BYTES = 40;
        private const Int32 HEADER_RESERVED_38_BYTES = 38;
        private const Int32 HEADER_RESERVED_36_BYTES = 36;
        private const Int32 HEADER_RESERVED_32_BYTES = 32;
        private const Int32 HEADER_RESERVED_24_BYTES = 24;
        private const Int32 HEADER_RESERVED_22_BYTES = 22;
        private const Int32 HEADER_RESERVED_14_BYTES = 14;
        /// <summary>
        /// Compared with BinFillInputEnabled and TeachLocateDimStatus when ReadHeader has to infer
        /// an application ID.
        /// </summary>
        private const Int16 DIGITAL_ON = 1;
        private const Int16 ON_TARGET = 0;
        /// <summary>
        /// Application IDs that the inference at the end of ReadHeader can assign, one per decision
        /// path.
        /// </summary>
        private const UInt32 TOF_INDUSTRIAL_APP_ID = 10;
        private const UInt32 TOF_REFIT_APP_ID = 100;
        private const UInt32 TOF_REFIT_DATUMS_APP_ID = 110;
        private const UInt32 TOF_REFIT_TEACHLOCATE_APP_ID = 120;

        /// <summary>
        /// Shared with the base-header calls: after ReadBaseHeader runs, its HeaderVersion and
        /// HeaderSize drive every version test in ReadHeader. Copy leaves it alone, so each
        /// instance keeps its own.
        /// </summary>
        public BinaryFileHeader FileHeader = new BinaryFileHeader(FILE_HEADER_PREFIX, FILE_HEADER_MAX_VERSION, FILE_HEADER_SIZE);
        public string SensorIPAddress = "";
        public string HostIPAddress = "";
        public Int32 PortNumber;
        public string VendorID = "";
        public string ModelID = "";
        public UInt32 ImageWidth;
        public UInt32 ImageHeight;
        public string CalibrationID = "";
        public string SoftwareVersion = "";
        /// <summary>
        /// These initial values only last until ReadHeader runs, since it overwrites them from the
        /// stream; the constructor with arguments overwrites them too.
        /// </summary>
        public float FocalLengthMM = 3.3f;            // lens
        public float PixelPitchXMM = 0.020f;          // sensor, horizontal
        public UInt32 ModulationFrequencyHz;
        public UInt32 IntegrationTimeUsec;
        public UInt32 IlluminationPowerControl;
        public Int32 DistanceOffsetMM;
        public Int32 DistanceNearMM = 5000;
        public Int32 DCSMinimum = 1;
        public Int32 DCSMaximum = 3000;
        public Int32 AmplitudeMinimum = 7;
        public Int32 AmplitudeMaximum = 1500;
        public Int32 DistanceMinimumMM = 0001;
        public Int32 DistanceMaximumMM = 10000;
        public Int32 XMinimumMM = -10000;
        public Int32 XMaximumMM = 10000;
        public Int32 YMinimumMM = -10000;
        public Int32 YMaximumMM = 10000;
        public Int32 ZMinimumMM = 0001;
        public Int32 ZMaximumMM = 10000;
        public bool FlipHorizontal;
        public bool FlipVertical;
        public string SerialNumber = "";
        public UInt16 TriggerType;
        public float Temperature1;
        public float Temperature2;
        public float Temperature3;
        public float Temperature4;
        /// <summary>
        /// Must hold at least TEMPERATURE_COUNT entries, because Copy, WriteHeader and ReadHeader
        /// index it up to that count.
        /// </summary>
        public UInt32[] TimerTicks = new UInt32[TEMPERATURE_COUNT];
        public float Temperature5;
        public float Temperature6;
        public float Temperature7;
        public float Temperature8;
        public UInt32 TargetDistanceMM;
        public Int16 CenterXOffsetMM;
        public Int16 CenterYOffsetMM;
        public float PitchOffsetRadians;
        public float RollOffsetRadians;
        public float YawOffsetRadians;
        public float VignetteA;
        public float VignetteB;
        public float VignetteC;
        public bool HasDCSFrames;
        public UInt32 FOVLeft;
        public UInt32 FOVTop;
        public UInt32 FOVRight;
        public UInt32 FOVBottom;
        public UInt32 BootCount;
        public UInt32 UpTimeMsec;
        public UInt32 FrameNumber;
        public UInt16 FrameErrorCode;
        public UInt16 SnapRetries;
        public UInt32 MissedTriggers;
        public UInt32 ClientReceiveMsec;
        public UInt32 ClientReceiveBytes;
        public float PixelPitchYMM = 0.020f;
        public UInt16 GainMode;
        public UInt16 DCSMode;
        public Int16 PhaseShiftDegrees;
        public UInt16 DutyCyclePercent;
        public UInt16 PreHeatUsec;
        public UInt16 PreMixUsec;
        public UInt16 LowerThreshold;
        public UInt16 UpperThreshold;
        public UInt32 TargetID;
        public UInt32 BinFillInputChangeCount;
        public Int16 BinFillInputEnabled;
        public Int16 BinFillInputParam1;
        public Int16 BinFillInputParam2;
        public Int16 BinFillInputParam3;
        public Int16 BinFillInputParam4;
        public Int16 BinFillInputParam5;
        public Int16 BinFillInputParam6;
        public Int16 BinFillInputWarningFillPercent;
        public Int16 BinFillInputWarningPeakHeight;
        public Int16 BinFillInputDiscrete1OutputSetup;
        public Int16 BinFillInputDiscrete2OutputSetup;
        public Int16 BinFillInputAlignmentTo4Bytes;
        public Int16 BinFillResultStatus;
        public Int16 BinFillResultFillPercent;
        public Int16 BinFillResultPeakHeight;
        public Int16 BinFillResultItemsCounted;
        public Int16 BinFillResultFillPercentWarningExceeded;
        public Int16 BinFillResultPeakHeightWarningExceeded;
        public Int16 BinFillResultDiscrete1OutputState;
        public Int16 BinFillResultDiscrete1PFMFrequencyHz;
        public Int16 BinFillResultDiscrete2OutputState;
        public Int16 BinFillResultDiscrete2PFMFrequencyHz;
        public Int16 BinFillResultFillPercent2;
        public float BinFillResultVolume;
        public float BinFillResultSurfaceArea;
        public UInt32 LaserSafetyIRQTimerTicksArmed;
        public UInt32 LaserSafetyIRQTimerTicksDetected;
        public UInt32 LaserSafetyIRQTotalDetections;
        public Int16 FOVShiftX;
        public Int16 FOVShiftY;
        public Int16 FocusMTF;
        public Int16 FocusContrast;
        public UInt32 TotalSaturatedPixels;
        public UInt32 TotalDarkPixels;
        public UInt32 TotalInvalidPixels;
        public float PointCloudPitchAngleDegrees;
        public float PointCloudRollAngleDegrees;
        public float PointCloudYawAngleDegrees;
        public string DeviceUniqueID = "";
        public string SensorName = "";
        public Int16 Discrete1OutputMode;
        public Int16 Discrete2OutputMode;
        public Int16 BinFillResultUneveness;
        public UInt32 ApplicationID;
        public UInt32 PlatformID;
        public UInt32 PlatformRevision;
        public float TempCompOffsetMM;
        public string DevicePartNumber = "";
        public UInt32 TotalEthernetLinks;
        public bool DatumsActive;
        public UInt16 DatumsInUse;
        /// <summary>
        /// Copy moves these arrays with Array.Copy using the fixed counts, so replacing any of them
        /// with a shorter array makes Copy throw ArgumentException.
        /// </summary>
        public byte[] DatumStates = new byte[DATUM_STATES_BYTE_COUNT];
        public UInt32 TeachLocateCount;
        public Int16 TeachLocateDimStatus;
        public Int16 TeachLocateDimCommandID;
        public Int16[] TeachLocateDimInt16Results = new Int16[TEACH_LOCATE_DIM_INT16_RESULTS_COUNT];
        public float[] TeachLocateDimFloatResults = new float[TEACH_LOCATE_DIM_FLOAT_RESULTS_COUNT];
        /// <summary>
        /// Set by ReadHeader from ApplicationConfig.LookupAppConfig and left null when the lookup
        /// returns null; Copy shares the same reference instead of duplicating the object.
        /// </summary>
        public ApplicationConfig AppConfig;

        // Get rid of extraneous NULL characters at beginning and/or end of String strings - which normally appear if
        // parameters file was ever saved to an actual disk file. *** Must be called after reading strings from binary
        // header since serial numbers are strings of hex numbers rather than ASCII strings ***
        private string RepairBadString(string original)
        {
            // Only NUL characters are trimmed, from both ends; spaces and other padding stay.
            // Example: "ABC\0\0" becomes "ABC". A null argument throws at the Length test below.
            char[] trimThese = new char[] { '\0' };

            if (original.Length <= 0) return original;
            return original.Trim(trimThese);
        }

        /// <summary>
        /// Fields keep their declared initial values until ReadHeader or Copy replaces them.
        /// </summary>
        public TOFParameters()
        {
        }

        /// <summary>
        /// The single pixelPitchMM fills both X and Y pitch, so an instance built here has square
        /// pixels. ImageWidth, FOV, temperatures and all other fields not listed keep their
        /// declared initial values.
        /// </summary>
        public TOFParameters(
            string sensorIPAddress,
            string hostIPAddress,
            Int32 portNumber,
            string vendorID,
            string modelID,
            float focalLengthMM,
            float pixelPitchMM,
            Int32 distanceOffsetMM,
            Int32 amplitudeMinimum,
            Int32 amplitudeMaximum,
            Int32 distanceMinimumMM,
            Int32 distanceMaximumMM,
            Int32 xMinimumMM,
            Int32 xMaximumMM,
            Int32 yMinimumMM,
            Int32 yMaximumMM,
            Int32 zMinimumMM,
            Int32 zMaximumMM
            )
        {
            SensorIPAddress = sensorIPAddress;
            HostIPAddress = hostIPAddress;
            PortNumber = portNumber;
            VendorID = vendorID;
            ModelID = modelID;
            FocalLengthMM = focalLengthMM;
            PixelPitchXMM = pixelPitchMM;
            PixelPitchYMM = pixelPitchMM;
            DistanceOffsetMM = distanceOffsetMM;
            AmplitudeMinimum = amplitudeMinimum;
            AmplitudeMaximum = amplitudeMaximum;
            DistanceMinimumMM = distanceMinimumMM;
            DistanceMaximumMM = distanceMaximumMM;
            XMinimumMM = xMinimumMM;
            XMaximumMM = xMaximumMM;
            YMinimumMM = yMinimumMM;
            YMaximumMM = yMaximumMM;
            ZMinimumMM = zMinimumMM;
            ZMaximumMM = zMaximumMM;
        }

        // Copy header contents of "other" into this
        public void Copy(
            TOFParameters other
            )
        {
            // Strings and AppConfig are assigned by reference, while the four arrays are copied
            // element by element into this instance's own arrays, so later changes to other's
            // arrays do not reach this one. other must not be null.
            SensorIPAddress = other.SensorIPAddress;
            HostIPAddress = other.HostIPAddress;
            PortNumber = other.PortNumber;
            VendorID = other.VendorID;
            ModelID = other.ModelID;
            ImageWidth = other.ImageWidth;
            ImageHeight = other.ImageHeight;
            FOVLeft = other.FOVLeft;
            FOVTop = other.FOVTop;
            FOVRight = other.FOVRight;
            FOVBottom = other.FOVBottom;
            SoftwareVersion = other.SoftwareVersion;
            CalibrationID = other.CalibrationID;
            FocalLengthMM = other.FocalLengthMM;
            PixelPitchXMM = other.PixelPitchXMM;
            PixelPitchYMM = other.PixelPitchYMM;
            ModulationFrequencyHz = other.ModulationFrequencyHz;
            IntegrationTimeUsec = other.IntegrationTimeUsec;
            IlluminationPowerControl = other.IlluminationPowerControl;
            DistanceOffsetMM = other.DistanceOffsetMM;
            DistanceNearMM = other.DistanceNearMM;
            DCSMinimum = other.DCSMinimum;
            DCSMaximum = other.DCSMaximum;
            AmplitudeMinimum = other.AmplitudeMinimum;
            AmplitudeMaximum = other.AmplitudeMaximum;
            DistanceMinimumMM = other.DistanceMinimumMM;
            DistanceMaximumMM = other.DistanceMaximumMM;
            XMinimumMM = other.XMinimumMM;
            XMaximumMM = other.XMaximumMM;
            YMinimumMM = other.YMinimumMM;
            YMaximumMM = other.YMaximumMM;
            ZMinimumMM = other.ZMinimumMM;
            ZMaximumMM = other.ZMaximumMM;
            FlipHorizontal = other.FlipHorizontal;
            FlipVertical = other.FlipVertical;
            SerialNumber = other.SerialNumber;
            TriggerType = other.TriggerType;
            Temperature1 = other.Temperature1;
            Temperature2 = other.Temperature2;
            Temperature3 = other.Temperature3;
            Temperature4 = other.Temperature4;
            Temperature5 = other.Temperature5;
            Temperature6 = other.Temperature6;
            Temperature7 = other.Temperature7;
            Temperature8 = other.Temperature8;
            TargetDistanceMM = other.TargetDistanceMM;
            FrameNumber = other.FrameNumber;
            FrameErrorCode = other.FrameErrorCode;
            SnapRetries = other.SnapRetries;
            BootCount = other.BootCount;
            UpTimeMsec = other.UpTimeMsec;
            CenterXOffsetMM = other.CenterXOffsetMM;
            CenterYOffsetMM = other.CenterYOffsetMM;
            PitchOffsetRadians = other.PitchOffsetRadians;
            RollOffsetRadians = other.RollOffsetRadians;
            YawOffsetRadians = other.YawOffsetRadians;
            VignetteA = other.VignetteA;
            VignetteB = other.VignetteB;
            VignetteC = other.VignetteC;
            TempCompOffsetMM = other.TempCompOffsetMM;
            HasDCSFrames = other.HasDCSFrames;
            // Copies into the existing TimerTicks array instead of sharing other's, which keeps
            // the two instances independent.
            for (Int32 i = 0; i < TEMPERATURE_COUNT; i++)
            {
                TimerTicks[i] = other.TimerTicks[i];
            }
            MissedTriggers = other.MissedTriggers;
            GainMode = other.GainMode;
            DCSMode = other.DCSMode;
            PhaseShiftDegrees = other.PhaseShiftDegrees;
            DutyCyclePercent = other.DutyCyclePercent;
            PreHeatUsec = other.PreHeatUsec;
            PreMixUsec = other.PreMixUsec;
            LowerThreshold = other.LowerThreshold;
            UpperThreshold = other.UpperThreshold;
            TargetID = other.TargetID;
            ClientReceiveMsec = other.ClientReceiveMsec;
            ClientReceiveBytes = other.ClientReceiveBytes;
            BinFillInputChangeCount = other.BinFillInputChangeCount;
            BinFillInputEnabled = other.BinFillInputEnabled;
            BinFillInputParam1 = other.BinFillInputParam1;
            BinFillInputParam2 = other.BinFillInputParam2;
            BinFillInputParam3 = other.BinFillInputParam3;
            BinFillInputParam4 = other.BinFillInputParam4;
            BinFillInputParam5 = other.BinFillInputParam5;
            BinFillInputParam6 = other.BinFillInputParam6;
            BinFillInputWarningFillPercent = other.BinFillInputWarningFillPercent;
            BinFillInputWarningPeakHeight = other.BinFillInputWarningPeakHeight;
            BinFillInputDiscrete1OutputSetup = other.BinFillInputDiscrete1OutputSetup;
            BinFillInputDiscrete2OutputSetup = other.BinFillInputDiscrete2OutputSetup;
            BinFillInputAlignmentTo4Bytes = other.BinFillInputAlignmentTo4Bytes;
            BinFillResultStatus = other.BinFillResultStatus;
            BinFillResultUneveness = other.BinFillResultUneveness;
            BinFillResultFillPercent = other.BinFillResultFillPercent;
            BinFillResultPeakHeight = other.BinFillResultPeakHeight;
            BinFillResultItemsCounted = other.BinFillResultItemsCounted;
            BinFillResultFillPercentWarningExceeded = other.BinFillResultFillPercentWarningExceeded;
            BinFillResultPeakHeightWarningExceeded = other.BinFillResultPeakHeightWarningExceeded;
            BinFillResultDiscrete1OutputState = other.BinFillResultDiscrete1OutputState;
            BinFillResultDiscrete1PFMFrequencyHz = other.BinFillResultDiscrete1PFMFrequencyHz;
            BinFillResultDiscrete2OutputState = other.BinFillResultDiscrete2OutputState;
            BinFillResultDiscrete2PFMFrequencyHz = other.BinFillResultDiscrete2PFMFrequencyHz;
            BinFillResultFillPercent2 = other.BinFillResultFillPercent2;
            BinFillResultVolume = other.BinFillResultVolume;
            BinFillResultSurfaceArea = other.BinFillResultSurfaceArea;
            LaserSafetyIRQTimerTicksArmed = other.LaserSafetyIRQTimerTicksArmed;
            LaserSafetyIRQTimerTicksDetected = other.LaserSafetyIRQTimerTicksDetected;
            LaserSafetyIRQTotalDetections = other.LaserSafetyIRQTotalDetections;
            TotalEthernetLinks = other.TotalEthernetLinks;
            FOVShiftX = other.FOVShiftX;
            FOVShiftY = other.FOVShiftY;
            FocusMTF = other.FocusMTF;
            FocusContrast = other.FocusContrast;
            TotalSaturatedPixels = other.TotalSaturatedPixels;
            TotalDarkPixels = other.TotalDarkPixels;
            TotalInvalidPixels = other.TotalInvalidPixels;
            PointCloudPitchAngleDegrees = other.PointCloudPitchAngleDegrees;
            PointCloudRollAngleDegrees = other.PointCloudRollAngleDegrees;
            PointCloudYawAngleDegrees = other.PointCloudYawAngleDegrees;
            DeviceUniqueID = other.DeviceUniqueID;
            SensorName = other.SensorName;
            Discrete1OutputMode = other.Discrete1OutputMode;
            Discrete2OutputMode = other.Discrete2OutputMode;
            DatumsActive = other.DatumsActive;
            DatumsInUse = other.DatumsInUse;
            // Lengths are the fixed counts, not the arrays' own lengths, so both source and target
            // arrays must be at least that long.
            Array.Copy(other.DatumStates, DatumStates, DATUM_STATES_BYTE_COUNT);
            TeachLocateDimStatus = other.TeachLocateDimStatus;
            TeachLocateDimCommandID = other.TeachLocateDimCommandID;
            Array.Copy(other.TeachLocateDimInt16Results, TeachLocateDimInt16Results, TEACH_LOCATE_DIM_INT16_RESULTS_COUNT);
            Array.Copy(other.TeachLocateDimFloatResults, TeachLocateDimFloatResults, TEACH_LOCATE_DIM_FLOAT_RESULTS_COUNT);
            DevicePartNumber = other.DevicePartNumber;
            ApplicationID = other.ApplicationID;
            PlatformID = other.PlatformID;
            PlatformRevision = other.PlatformRevision;
            AppConfig = other.AppConfig;
        }

        /// <summary>
        /// Returns false only when WriteBaseHeader fails, and in that case nothing of this class's
        /// own data is written; errors from the BinaryWriter itself surface as exceptions.
        /// </summary>
        public bool WriteHeader(System.IO.BinaryWriter writer)
        {

            UInt32 i;
            // Every buffer starts zero-filled and is loaded by StringToByteArray before anything
            // is written, so all conversion finishes before the first byte reaches the stream.
            Byte[] vendorIDByteArray = new Byte[VENDOR_ID_CHAR_COUNT];
            Byte[] modelIDByteArray = new Byte[MODEL_ID_CHAR_COUNT];
            Byte[] serialNumberByteArray = new Byte[SERIAL_NUMBER_CHAR_COUNT];
            Byte[] softwareVersionByteArray = new Byte[SOFTWARE_VERSION_CHAR_COUNT];
            Byte[] calibrationIDByteArray = new byte[CALIBRATION_ID_CHAR_COUNT];
            Byte[] deviceUniqueIDByteArray = new byte[DEVICE_UNIQUE_ID_CHAR_COUNT];
            Byte[] sensorNameByteArray = new Byte[SENSOR_NAME_CHAR_COUNT];
            Byte[] devicePartNumberByteArray = new Byte[DEVICE_PARTNUMBER_CHAR_COUNT];
            // Never written to, so it stays all zeros and serves as the source for every pad
            // region below.
            Byte[] reservedByteArray = new Byte[HEADER_PAD_BYTES_COUNT];

            BinaryFileHeader.StringToByteArray(VendorID, vendorIDByteArray, VENDOR_ID_CHAR_COUNT);
            BinaryFileHeader.StringToByteArray(ModelID, modelIDByteArray, MODEL_ID_CHAR_COUNT);
            BinaryFileHeader.StringToByteArray(SerialNumber, serialNumberByteArray, SERIAL_NUMBER_CHAR_COUNT);
            BinaryFileHeader.StringToByteArray(SoftwareVersion, softwareVersionByteArray, SOFTWARE_VERSION_CHAR_COUNT);
            BinaryFileHeader.StringToByteArray(CalibrationID, calibrationIDByteArray, CALIBRATION_ID_CHAR_COUNT);
            BinaryFileHeader.StringToByteArray(DeviceUniqueID, deviceUniqueIDByteArray, DEVICE_UNIQUE_ID_CHAR_COUNT);
            BinaryFileHeader.StringToByteArray(SensorName, sensorNameByteArray, SENSOR_NAME_CHAR_COUNT);
            BinaryFileHeader.StringToByteArray(DevicePartNumber, devicePartNumberByteArray, DEVICE_PARTNUMBER_CHAR_COUNT);

            // The base header has to precede all fields because ReadHeader reads it first and
            // takes the version and size from it.
            if (!FileHeader.WriteBaseHeader(writer))
            {
                return false;
            }

            // This order must match ReadHeader's version-17 path byte for byte; the serial number
            // is not with the other strings but after FlipVertical, where the version-2 data
            // begins.
            writer.Write(vendorIDByteArray, 0, VENDOR_ID_CHAR_COUNT);
            writer.Write(modelIDByteArray, 0, MODEL_ID_CHAR_COUNT);
            writer.Write(softwareVersionByteArray, 0, SOFTWARE_VERSION_CHAR_COUNT);
            writer.Write(calibrationIDByteArray, 0, CALIBRATION_ID_CHAR_COUNT);
            writer.Write(ImageWidth);
            writer.Write(ImageHeight);
            writer.Write(FocalLengthMM);
            writer.Write(PixelPitchXMM);
            writer.Write(ModulationFrequencyHz);
            writer.Write(IntegrationTimeUsec);
            writer.Write(IlluminationPowerControl);
            writer.Write(DistanceOffsetMM);
            writer.Write(AmplitudeMinimum);
            writer.Write(AmplitudeMaximum);
            writer.Write(DistanceMinimumMM);
            writer.Write(DistanceMaximumMM);
            writer.Write(XMinimumMM);
            writer.Write(XMaximumMM);
            writer.Write(YMinimumMM);
            writer.Write(YMaximumMM);
            writer.Write(ZMinimumMM);
            writer.Write(ZMaximumMM);
            // Booleans are stored as a UInt32 of 1 or 0; ReadHeader treats only an exact 1 as
            // true.
            writer.Write(Convert.ToUInt32(FlipHorizontal ? 1 : 0));
            writer.Write(Convert.ToUInt32(FlipVertical ? 1 : 0));
            writer.Write(serialNumberByteArray, 0, SERIAL_NUMBER_CHAR_COUNT);
            // TriggerType is followed by a two-byte zero spare that ReadHeader reads and discards.
            writer.Write(TriggerType);
            writer.Write(Convert.ToUInt16(0)); 		// Spare
            // Temperatures are stored as hundredths in an Int16: 25.37 becomes 2537, and
            // ReadHeader divides by 100.0 to get 25.37 back. Convert.ToInt16 rounds to the nearest
            // whole number and throws OverflowException for values outside -327.68 to 327.67.
            writer.Write(Convert.ToInt16(Temperature1 * 100.0));
            writer.Write(Convert.ToInt16(Temperature2 * 100.0));
            writer.Write(Convert.ToInt16(Temperature3 * 100.0));
            writer.Write(Convert.ToInt16(Temperature4 * 100.0));
            writer.Write(CenterXOffsetMM);
            writer.Write(CenterYOffsetMM);
            writer.Write(PitchOffsetRadians);
            writer.Write(RollOffsetRadians);
            writer.Write(YawOffsetRadians);
            writer.Write(VignetteA);
            writer.Write(VignetteB);
            writer.Write(VignetteC);
            // Convert.ToUInt32 on a bool gives 1 for true and 0 for false, matching the == 1 test
            // on read.
            writer.Write(Convert.ToUInt32(HasDCSFrames));
            // Sixteen UInt32 values, 64 bytes, close the version-2 block.
            for (i = 0; i < TEMPERATURE_COUNT; i++)
            {
                writer.Write(TimerTicks[i]);
            }

            // Start of the version-3 block: four UInt32 values, 16 bytes.
            writer.Write(FOVLeft);
            writer.Write(FOVTop);
            writer.Write(FOVRight);
            writer.Write(FOVBottom);
            // Version-4 block: 28 bytes, with the second group of temperatures scaled by 100 like
            // the first.
            writer.Write(BootCount);
            writer.Write(UpTimeMsec);
            writer.Write(FrameNumber);
            writer.Write(FrameErrorCode);
            writer.Write(SnapRetries);
            writer.Write(Convert.ToInt16(Temperature5 * 100.0));
            writer.Write(Convert.ToInt16(Temperature6 * 100.0));
            writer.Write(Convert.ToInt16(Temperature7 * 100.0));
            writer.Write(Convert.ToInt16(Temperature8 * 100.0));
            writer.Write(TargetDistanceMM);
            // Version-5 block: two UInt32 values.
            writer.Write(MissedTriggers);
            writer.Write(ClientReceiveMsec);
            // Version 6 begins with the vertical pixel pitch; ReadHeader copies the horizontal
            // pitch for files older than this.
            writer.Write(Convert.ToSingle(PixelPitchYMM));
            writer.Write(Convert.ToUInt32(ClientReceiveBytes));
            writer.Write(Convert.ToUInt16(GainMode));
            writer.Write(Convert.ToUInt16(DCSMode));
            writer.Write(Convert.ToInt16(PhaseShiftDegrees));
            writer.Write(Convert.ToUInt16(DutyCyclePercent));
            writer.Write(Convert.ToUInt16(PreHeatUsec));
            writer.Write(Convert.ToUInt16(PreMixUsec));
            writer.Write(Convert.ToUInt16(LowerThreshold));
            writer.Write(Convert.ToUInt16(UpperThreshold));
            writer.Write(Convert.ToUInt32(TargetID));
            writer.Write(Convert.ToInt16(FOVShiftX));
            writer.Write(Convert.ToInt16(FOVShiftY));
            writer.Write(Convert.ToInt16(FocusMTF));
            writer.Write(Convert.ToInt16(FocusContrast));
            // The 120 zero bytes complete a 128-byte region after TargetID, since FOVShiftX,
            // FOVShiftY, FocusMTF and FocusContrast take 8 bytes, as in ReadHeader's version-10
            // branch.
            writer.Write(reservedByteArray, 0, HEADER_RESERVED_120_BYTES);
            // BinFill input block: a UInt32 change count and nine Int16 values, 22 bytes, before
            // the variable tail.
            writer.Write(Convert.ToUInt32(BinFillInputChangeCount));
            writer.Write(Convert.ToInt16(BinFillInputEnabled));
            writer.Write(Convert.ToInt16(BinFillInputParam1));
            writer.Write(Convert.ToInt16(BinFillInputParam2));
            writer.Write(Convert.ToInt16(BinFillInputParam3));
            writer.Write(Convert.ToInt16(BinFillInputParam4));
            writer.Write(Convert.ToInt16(BinFillInputParam5));
            writer.Write(Convert.ToInt16(BinFillInputParam6));
            writer.Write(Convert.ToInt16(BinFillInputWarningFillPercent));
            writer.Write(Convert.ToInt16(BinFillInputWarningPeakHeight));
            writer.Write(Convert.ToInt16(BinFillInputDiscrete1OutputSetup));
            writer.Write(Convert.ToInt16(BinFillInputDiscrete2OutputSetup));
            writer.Write(Convert.ToInt16(BinFillInputAlignmentTo4Bytes));
            // Discrete1 setup, Discrete2 setup and the alignment value take 6 bytes, so with these
            // 36 bytes the tail is 42 bytes, the same size every version branch in ReadHeader
            // consumes.
            writer.Write(reservedByteArray, 0, HEADER_RESERVED_36_BYTES);
            // BinFillResultUneveness comes after Discrete1PFMFrequencyHz and before the two
            // floats, the order ReadHeader expects from version 15 on.
            writer.Write(Convert.ToInt16(BinFillResultStatus));
            writer.Write(Convert.ToInt16(BinFillResultFillPercent));
            writer.Write(Convert.ToInt16(BinFillResultPeakHeight));
            writer.Write(Convert.ToInt16(BinFillResultItemsCounted));
            writer.Write(Convert.ToInt16(BinFillResultFillPercentWarningExceeded));
            writer.Write(Convert.ToInt16(BinFillResultPeakHeightWarningExceeded));
            writer.Write(Convert.ToInt16(BinFillResultDiscrete1OutputState));
            writer.Write(Convert.ToInt16(BinFillResultDiscrete1PFMFrequencyHz));
            writer.Write(Convert.ToInt16(BinFillResultUneveness));
            writer.Write(Convert.ToSingle(BinFillResultVolume));
            writer.Write(Convert.ToSingle(BinFillResultSurfaceArea));
            // Fourteen bytes complete the 32-byte results tail: 10 bytes of Int16 values plus 8
            // bytes of floats plus 14 of padding.
            writer.Write(reservedByteArray, 0, HEADER_RESERVED_14_BYTES);
            // Versions 7, 11 and 12 each add three 4-byte values in this order.
            writer.Write(Convert.ToUInt32(LaserSafetyIRQTimerTicksArmed));
            writer.Write(Convert.ToUInt32(LaserSafetyIRQTimerTicksDetected));
            writer.Write(Convert.ToUInt32(LaserSafetyIRQTotalDetections));
            writer.Write(Convert.ToUInt32(TotalSaturatedPixels));
            writer.Write(Convert.ToUInt32(TotalDarkPixels));
            writer.Write(Convert.ToUInt32(TotalInvalidPixels));
            writer.Write(Convert.ToSingle(PointCloudPitchAngleDegrees));
            writer.Write(Convert.ToSingle(PointCloudRollAngleDegrees));
            writer.Write(Convert.ToSingle(PointCloudYawAngleDegrees));
            // Version-13 strings, each exactly 32 bytes, followed by the two output modes.
            writer.Write(deviceUniqueIDByteArray, 0, DEVICE_UNIQUE_ID_CHAR_COUNT);
            writer.Write(sensorNameByteArray, 0, SENSOR_NAME_CHAR_COUNT);
            writer.Write(Convert.ToInt16(Discrete1OutputMode));
            writer.Write(Convert.ToInt16(Discrete2OutputMode));
            // TempCompOffsetMM is the only version-14 value, written as a float.
            writer.Write(TempCompOffsetMM);
            // Platform ID and revision precede ApplicationID, the order ReadHeader uses for
            // version 16, and the 32-byte part number follows.
            writer.Write(Convert.ToUInt32(PlatformID));
            writer.Write(Convert.ToUInt32(PlatformRevision));
            writer.Write(Convert.ToUInt32(ApplicationID));
            writer.Write(devicePartNumberByteArray, 0, DEVICE_PARTNUMBER_CHAR_COUNT);
            // The final 326 zero bytes equal the pad count ReadHeader is left with after its
            // version-16 block.
            writer.Write(reservedByteArray, 0, HEADER_RESERVED_326_BYTES);

            // The writer is not flushed or closed here; that stays with the caller.
            return true;

        }

        /// <summary>
        /// Returns false when the base header fails or its version is not above 0 and at most 17 or
        /// its size differs from FILE_HEADER_SIZE; otherwise returns true. A stream that ends early
        /// makes the BinaryReader typed reads throw EndOfStreamException.
        /// </summary>
        public bool ReadHeader(System.IO.BinaryReader reader)
        {

            UInt32 i;
            // Buffers are allocated at full size for every version; those a given version never
            // fills stay zero.
            Byte[] vendorIDByteArray = new Byte[VENDOR_ID_CHAR_COUNT];
            Byte[] modelIDByteArray = new Byte[MODEL_ID_CHAR_COUNT];
            Byte[] serialNumberByteArray = new Byte[SERIAL_NUMBER_CHAR_COUNT];
            Byte[] deviceUniqueIDByteArray = new Byte[DEVICE_UNIQUE_ID_CHAR_COUNT];
            Byte[] sensorNameByteArray = new Byte[SENSOR_NAME_CHAR_COUNT];
            Byte[] softwareVersionByteArray = new Byte[SOFTWARE_VERSION_CHAR_COUNT];
            Byte[] calibrationIDByteArray = new byte[CALIBRATION_ID_CHAR_COUNT];
            Byte[] devicePartNumberByteArray = new Byte[DEVICE_PARTNUMBER_CHAR_COUNT];
            Byte[] reservedByteArray = new Byte[HEADER_PAD_BYTES_COUNT];
            // Pending pad count; every accepted version is at least 1, so the first block always
            // replaces this 0.
            Int32 reservedBytesCount = 0;

            // Must run before the checks below, since it fills HeaderVersion and HeaderSize; if it
            // fails, no field of this instance has been changed yet.
            if (!FileHeader.ReadBaseHeader(reader))
            {
                return false;
            }
            if (FileHeader.HeaderVersion <= 0)
            {
                return false;
            }
            if (FileHeader.HeaderVersion > FILE_HEADER_MAX_VERSION)
            {
                return false;
            }
            // The size must match exactly, so a header of any other size is rejected even when its
            // version is accepted.
            if (FileHeader.HeaderSize != FILE_HEADER_SIZE)
            {
                return false;
            }

            // Default values for parameters maybe not found in input file, in case these parameters
            // are not present in the file - which will be for older versions of the software, when
            // these were not stored in the header the way newer software now does.
            SerialNumber = "(unknown)";
            // Only the fields listed here are reset; values first stored in version 6 or later,
            // such as GainMode, the BinFill, laser-safety, pixel-count, point-cloud,
            // TempCompOffsetMM and platform fields, are not, so an older file leaves their
            // previous values in place.
            BootCount = 0;
            UpTimeMsec = 0;
            SnapRetries = 0;
            TriggerType = 0;
            // 99.0 marks temperatures the file does not carry; Temperature5 to Temperature8 keep
            // it for files older than version 4.
            Temperature1 = 99.0f;
            Temperature2 = 99.0f;
            Temperature3 = 99.0f;
            Temperature4 = 99.0f;
            Temperature5 = 99.0f;
            Temperature6 = 99.0f;
            Temperature7 = 99.0f;
            Temperature8 = 99.0f;
            TargetDistanceMM = 0;
            CenterXOffsetMM = 0;
            CenterYOffsetMM = 0;
            PitchOffsetRadians = 0.0f;
            RollOffsetRadians = 0.0f;
            YawOffsetRadians = 0.0f;
            VignetteA = 0.0f;
            VignetteB = 0.0f;
            VignetteC = 0.0f;
            HasDCSFrames = false;
            for (i = 0; i < TEMPERATURE_COUNT; i++)
            {
                TimerTicks[i] = 0;
            }
            FrameNumber = 0;
            FrameErrorCode = 0;
            // These values remain only for files older than version 3, which carry no FOV fields.
            FOVLeft = 16;
            FOVTop = 8;
            FOVRight = 303;
            FOVBottom = 231; // Samples of old files so we don't have to assume most 3DToF sensors we've made had 320x240 image but we had IP sensor guts that had 320x232 image
            MissedTriggers = 0;
            ClientReceiveMsec = 0;
            ClientReceiveBytes = 0;
            // Reset to 0 so files older than version 16, which store no application ID, reach the
            // lookup below with 0.
            ApplicationID = 0;
            // Reset here and replaced by PixelPitchXMM near the end for files older than version
            // 6.
            PixelPitchYMM = 0.0f;

            // Raw string bytes are read in stream order now and decoded only after all blocks, so
            // decoding does not depend on which branches ran.
            reader.Read(vendorIDByteArray, 0, VENDOR_ID_CHAR_COUNT);
            reader.Read(modelIDByteArray, 0, MODEL_ID_CHAR_COUNT);
            reader.Read(softwareVersionByteArray, 0, SOFTWARE_VERSION_CHAR_COUNT);
            reader.Read(calibrationIDByteArray, 0, CALIBRATION_ID_CHAR_COUNT);
            ImageWidth = reader.ReadUInt32();
            ImageHeight = reader.ReadUInt32();
            FocalLengthMM = reader.ReadSingle();
            PixelPitchXMM = reader.ReadSingle();
            ModulationFrequencyHz = reader.ReadUInt32();
            IntegrationTimeUsec = reader.ReadUInt32();
            IlluminationPowerControl = reader.ReadUInt32();
            DistanceOffsetMM = reader.ReadInt32();
            AmplitudeMinimum = reader.ReadInt32();
            AmplitudeMaximum = reader.ReadInt32();
            DistanceMinimumMM = reader.ReadInt32();
            DistanceMaximumMM = reader.ReadInt32();
            XMinimumMM = reader.ReadInt32();
            XMaximumMM = reader.ReadInt32();
            YMinimumMM = reader.ReadInt32();
            YMaximumMM = reader.ReadInt32();
            ZMinimumMM = reader.ReadInt32();
            ZMaximumMM = reader.ReadInt32();
            // Only an exact 1 counts as true; any other stored value gives false.
            FlipHorizontal = (reader.ReadUInt32() == 1);
            FlipVertical = (reader.ReadUInt32() == 1);

            // Version 0 contains only items thru FlipVertical, fundamental settings
            // These are independent of deliverable format (radial vs X-Y-Z, point cloud vs image)
            // Remainder contains extended items, including:
            // Version 1: spare space for future params
            if (1 <= FileHeader.HeaderVersion)
            {
                // Version 1 adds no fields, only a 1024-byte area that later versions take their
                // fields from.
                reservedBytesCount = HEADER_RESERVED_1024_BYTES;
            }
            // Version 2: serial number, each device gets a unique 128-byte string describing the device
            // and timer ticks (for FPS display)
            if (2 <= FileHeader.HeaderVersion)
            {
                // This block reads 236 bytes: 128 of serial number, 4 of trigger type and spare, 8
                // of temperatures, 4 of center offsets, 24 of angle and vignette floats, 4 of the
                // DCS flag and 64 of timer ticks, so the pad drops from 1024 to 788.
                reader.Read(serialNumberByteArray, 0, SERIAL_NUMBER_CHAR_COUNT);
                TriggerType = reader.ReadUInt16();
                reader.ReadUInt16(); //Get previous bytes written for bitfields so file remains compatible with old ones on first header read (not yet in version to which this is a bump)
                // Stored hundredths are divided by 100.0; for example -512 becomes -5.12.
                Temperature1 = Convert.ToSingle(reader.ReadInt16() / 100.0);
                Temperature2 = Convert.ToSingle(reader.ReadInt16() / 100.0);
                Temperature3 = Convert.ToSingle(reader.ReadInt16() / 100.0);
                Temperature4 = Convert.ToSingle(reader.ReadInt16() / 100.0);
                CenterXOffsetMM = reader.ReadInt16();
                CenterYOffsetMM = reader.ReadInt16();
                PitchOffsetRadians = reader.ReadSingle();
                RollOffsetRadians = reader.ReadSingle();
                YawOffsetRadians = reader.ReadSingle();
                VignetteA = reader.ReadSingle();
                VignetteB = reader.ReadSingle();
                VignetteC = reader.ReadSingle();
                HasDCSFrames = (reader.ReadUInt32() == 1);
                for (i = 0; i < TEMPERATURE_COUNT; i++)
                {
                    TimerTicks[i] = reader.ReadUInt32();
                }
                reservedBytesCount = HEADER_RESERVED_788_BYTES;
                // Decoded here because it is only read for version 2 and up; the trailing NULs are
                // trimmed at the end of the method.
                SerialNumber = System.Text.Encoding.UTF8.GetString(serialNumberByteArray);
            }
            // Version 3: field of view (FOV = region of pixels returned)
            if (3 <= FileHeader.HeaderVersion)
            {
                FOVLeft = reader.ReadUInt32();
                FOVTop = reader.ReadUInt32();
                FOVRight = reader.ReadUInt32();
                FOVBottom = reader.ReadUInt32();
                // Sixteen bytes of FOV values drop the pad from 788 to 772.
                reservedBytesCount = HEADER_RESERVED_772_BYTES;
            }
            // Version 4: temperatures and capture-diagnostic data
            if (4 <= FileHeader.HeaderVersion)
            {
                BootCount = reader.ReadUInt32();
                UpTimeMsec = reader.ReadUInt32();
                FrameNumber = reader.ReadUInt32();
                FrameErrorCode = reader.ReadUInt16();
                SnapRetries = reader.ReadUInt16();
                Temperature5 = Convert.ToSingle(reader.ReadInt16() / 100.0);
                Temperature6 = Convert.ToSingle(reader.ReadInt16() / 100.0);
                Temperature7 = Convert.ToSingle(reader.ReadInt16() / 100.0);
                Temperature8 = Convert.ToSingle(reader.ReadInt16() / 100.0);
                TargetDistanceMM = reader.ReadUInt32();
                // Twenty-eight bytes drop the pad from 772 to 744.
                reservedBytesCount = HEADER_RESERVED_744_BYTES;
            }
            // Version 5: client diagnostics - how many triggers/frames were missed by the snap agent/frame-grabber, what time frame was received
            //   on the client side in milliseconds (to the time-since-epoch precision of the C# time class)
            if (5 <= FileHeader.HeaderVersion)
            {
                MissedTriggers = reader.ReadUInt32();
                ClientReceiveMsec = reader.ReadUInt32();
                // Eight bytes drop the pad from 744 to 736.
                reservedBytesCount = HEADER_RESERVED_736_BYTES;
            }
            // Version 6: pixel-ratio and other client diagnostics
            if (6 <= FileHeader.HeaderVersion)
            {
                // Version 6 opens with 28 bytes: the Y pitch, received bytes, eight 2-byte mode
                // and timing values and TargetID.
                PixelPitchYMM = reader.ReadSingle();
                ClientReceiveBytes = reader.ReadUInt32();
                GainMode = reader.ReadUInt16();
                DCSMode = reader.ReadUInt16();
                PhaseShiftDegrees = reader.ReadInt16();
                DutyCyclePercent = reader.ReadUInt16();
                PreHeatUsec = reader.ReadUInt16();
                PreMixUsec = reader.ReadUInt16();
                LowerThreshold = reader.ReadUInt16();
                UpperThreshold = reader.ReadUInt16();
                TargetID = reader.ReadUInt32();
                // The region after TargetID is always 128 bytes: 0, 4 or 8 bytes of FOVShift and
                // Focus values plus 128, 124 or 120 bytes of padding, so later fields sit at the
                // same offset whichever branch runs.
                if (9 <= FileHeader.HeaderVersion)
                {
                    FOVShiftX = reader.ReadInt16();
                    FOVShiftY = reader.ReadInt16();
                    if (10 <= FileHeader.HeaderVersion)
                    {
                        FocusMTF = reader.ReadInt16();
                        FocusContrast = reader.ReadInt16();
                        reader.Read(reservedByteArray, 0, HEADER_RESERVED_120_BYTES);
                    }
                    else
                    {
                        reader.Read(reservedByteArray, 0, HEADER_RESERVED_124_BYTES);
                    }
                }
                else
                {
                    reader.Read(reservedByteArray, 0, HEADER_RESERVED_128_BYTES);
                }
                // Nine Int16 values follow the change count in every version from 6 on.
                BinFillInputChangeCount = reader.ReadUInt32();
                BinFillInputEnabled = reader.ReadInt16();
                BinFillInputParam1 = reader.ReadInt16();
                BinFillInputParam2 = reader.ReadInt16();
                BinFillInputParam3 = reader.ReadInt16();
                BinFillInputParam4 = reader.ReadInt16();
                BinFillInputParam5 = reader.ReadInt16();
                BinFillInputParam6 = reader.ReadInt16();
                BinFillInputWarningFillPercent = reader.ReadInt16();
                BinFillInputWarningPeakHeight = reader.ReadInt16();
                // The tail after BinFillInputWarningPeakHeight is always 42 bytes: before 8, a
                // discarded Int16 plus 40; from 8 to 12, Discrete1 plus 40; from 13 to 16, two
                // setup values plus 38; from 17, three values plus 36.
                if (8 <= FileHeader.HeaderVersion)
                {
                    BinFillInputDiscrete1OutputSetup = reader.ReadInt16();
                    if (13 <= FileHeader.HeaderVersion)
                    {
                        BinFillInputDiscrete2OutputSetup = reader.ReadInt16();
                        if (17 <= FileHeader.HeaderVersion)
                        {
                            BinFillInputAlignmentTo4Bytes = reader.ReadInt16();
                            reader.Read(reservedByteArray, 0, HEADER_RESERVED_36_BYTES);
                        }
                        else
                        {
                            reader.Read(reservedByteArray, 0, HEADER_RESERVED_38_BYTES);
                        }
                    }
                    else
                    {
                        reader.Read(reservedByteArray, 0, HEADER_RESERVED_40_BYTES);
                    }
                }
                else
                {
                    BinFillInputDiscrete1OutputSetup = 0;
                    // Skips the two bytes that version 8 and later use for
                    // BinFillInputDiscrete1OutputSetup.
                    reader.ReadInt16();
                    reader.Read(reservedByteArray, 0, HEADER_RESERVED_40_BYTES);
                }
                // The results tail after these four values is always 32 bytes: from 15, 10 bytes
                // of Int16 values plus 8 bytes of floats and 14 of padding, or 22 of padding
                // before 17; from 8 to 14, 8 bytes plus 24; before 8, 32 bytes of padding.
                BinFillResultStatus = reader.ReadInt16();
                BinFillResultFillPercent = reader.ReadInt16();
                BinFillResultPeakHeight = reader.ReadInt16();
                BinFillResultItemsCounted = reader.ReadInt16();
                if (15 <= FileHeader.HeaderVersion)
                {
                    BinFillResultFillPercentWarningExceeded = reader.ReadInt16();
                    BinFillResultPeakHeightWarningExceeded = reader.ReadInt16();
                    BinFillResultDiscrete1OutputState = reader.ReadInt16();
                    BinFillResultDiscrete1PFMFrequencyHz = reader.ReadInt16();
                    BinFillResultUneveness = reader.ReadInt16();
                    if (17 <= FileHeader.HeaderVersion)
                    {
                        BinFillResultVolume = reader.ReadSingle();
                        BinFillResultSurfaceArea = reader.ReadSingle();
                        reader.Read(reservedByteArray, 0, HEADER_RESERVED_14_BYTES);
                    }
                    else
                    {
                        reader.Read(reservedByteArray, 0, HEADER_RESERVED_22_BYTES);
                    }
                }
                else if (8 <= FileHeader.HeaderVersion)
                {
                    BinFillResultFillPercentWarningExceeded = reader.ReadInt16();
                    BinFillResultPeakHeightWarningExceeded = reader.ReadInt16();
                    BinFillResultDiscrete1OutputState = reader.ReadInt16();
                    BinFillResultDiscrete1PFMFrequencyHz = reader.ReadInt16();
                    reader.Read(reservedByteArray, 0, HEADER_RESERVED_24_BYTES);
                    // BinFillResultUneveness is only stored from version 15, so it is zeroed here.
                    BinFillResultUneveness = 0;
                }
                else
                {
                    BinFillResultUneveness = 0;
                    BinFillResultFillPercentWarningExceeded = 0;
                    BinFillResultPeakHeightWarningExceeded = 0;
                    BinFillResultDiscrete1OutputState = 0;
                    BinFillResultDiscrete1PFMFrequencyHz = 0;
                    reader.Read(reservedByteArray, 0, HEADER_RESERVED_32_BYTES);
                }
                // Pad remaining after the version-6 block.
                reservedBytesCount = HEADER_RESERVED_478_BYTES;
            }
            // Version 7: Laser Safety IRQ Ticks
            if (7 <= FileHeader.HeaderVersion)
            {
                LaserSafetyIRQTimerTicksArmed = reader.ReadUInt32();
                LaserSafetyIRQTimerTicksDetected = reader.ReadUInt32();
                LaserSafetyIRQTotalDetections = reader.ReadUInt32();
                // Twelve bytes drop the pad from 478 to 466.
                reservedBytesCount = HEADER_RESERVED_466_BYTES;
            }
            // Version 11: Pixel overexposures and data link issues
            if (11 <= FileHeader.HeaderVersion)
            {
                TotalSaturatedPixels = reader.ReadUInt32();
                TotalDarkPixels = reader.ReadUInt32();
                TotalInvalidPixels = reader.ReadUInt32();
                // Twelve bytes drop the pad from 466 to 454.
                reservedBytesCount = HEADER_RESERVED_454_BYTES;
            }
            // Version 12: Point-cloud-rotation transform angles between device X and Y axes versus world X and Y axes
            if (12 <= FileHeader.HeaderVersion)
            {
                PointCloudPitchAngleDegrees = reader.ReadSingle();
                PointCloudRollAngleDegrees = reader.ReadSingle();
                PointCloudYawAngleDegrees = reader.ReadSingle();
                // Twelve bytes drop the pad from 454 to 442.
                reservedBytesCount = HEADER_RESERVED_442_BYTES;
            }
            // Version 13: Unique Device ID e.g. IP addrtess, string for each device that uniquely identifies that device to a person, Sensor IP, Sensor #, localhost,
            // Sensor name string from ini file (e.g. RoadSensor)
            // Discrete Output modes
            if (13 <= FileHeader.HeaderVersion)
            {
                // These two fixed-width strings are decoded further down only when the version is
                // 13 or higher.
                reader.Read(deviceUniqueIDByteArray, 0, DEVICE_UNIQUE_ID_CHAR_COUNT);
                reader.Read(sensorNameByteArray, 0, SENSOR_NAME_CHAR_COUNT);
                Discrete1OutputMode = reader.ReadInt16();
                Discrete2OutputMode = reader.ReadInt16();
                // Sixty-eight bytes, two 32-byte strings and two Int16 values, drop the pad from
                // 442 to 374.
                reservedBytesCount = HEADER_RESERVED_374_BYTES;
            }
            // Version 14: Temperature Compensation Offset (millimeters)
            if (14 <= FileHeader.HeaderVersion)
            {
                TempCompOffsetMM = reader.ReadSingle();
                // Four bytes drop the pad from 374 to 370.
                reservedBytesCount = HEADER_RESERVED_370_BYTES;
            }
            // Version 16: Platform ID, Platform Revision, Application ID, Part Number
            if (16 <= FileHeader.HeaderVersion)
            {
                PlatformID = reader.ReadUInt32();
                PlatformRevision = reader.ReadUInt32();
                ApplicationID = reader.ReadUInt32();
                reader.Read(devicePartNumberByteArray, 0, DEVICE_PARTNUMBER_CHAR_COUNT);
                // Forty-four bytes, three UInt32 values and the 32-byte part number, drop the pad
                // from 370 to 326.
                reservedBytesCount = HEADER_RESERVED_326_BYTES;
            }
            // Pad to desired size
            reader.Read(reservedByteArray, 0, reservedBytesCount);

            // Before version 6, pixels were square
            if (FileHeader.HeaderVersion < 6)
            {
                // Files older than version 6 store only one pitch, so the vertical pitch copies
                // the horizontal one.
                PixelPitchYMM = PixelPitchXMM;
            }

            // Convert strings - Encoding calls return strings including NULL chars at the end - later calls to String.Trim() take care of most of them, but not all
            VendorID = System.Text.Encoding.UTF8.GetString(vendorIDByteArray);
            // Each call decodes the whole fixed-width array, including any NULs, which
            // RepairBadString removes below.
            ModelID = System.Text.Encoding.UTF8.GetString(modelIDByteArray);
            SoftwareVersion = System.Text.Encoding.UTF8.GetString(softwareVersionByteArray);
            CalibrationID = System.Text.Encoding.UTF8.GetString(calibrationIDByteArray);
            // Files older than version 13 have no device ID or name, so DeviceUniqueID falls back
            // to the serial number, which is "(unknown)" for version-1 files, and SensorName
            // becomes "Sensor".
            if (13 <= FileHeader.HeaderVersion)
            {
                DeviceUniqueID = System.Text.Encoding.UTF8.GetString(deviceUniqueIDByteArray);
                SensorName = System.Text.Encoding.UTF8.GetString(sensorNameByteArray);
            }
            else
            {
                DeviceUniqueID = SerialNumber;
                SensorName = "Sensor";
            }
            // Older files get "0000", which the inference below treats the same as an empty part
            // number.
            if (15 <= FileHeader.HeaderVersion)
            {
                DevicePartNumber = System.Text.Encoding.UTF8.GetString(devicePartNumberByteArray);
            }
            else
            {
                DevicePartNumber = "0000";
            }

            // Repair any bad Strings read-in
            VendorID = RepairBadString(VendorID);
            ModelID = RepairBadString(ModelID);
            SoftwareVersion = RepairBadString(SoftwareVersion);
            CalibrationID = RepairBadString(CalibrationID);
            SerialNumber = RepairBadString(SerialNumber);
            DeviceUniqueID = RepairBadString(DeviceUniqueID);
            SensorName = RepairBadString(SensorName);
            DevicePartNumber = RepairBadString(DevicePartNumber);

            // Establish any Application Configuration items that couldn't be initialized from Header
            AppConfig = ApplicationConfig.LookupAppConfig(Convert.ToUInt16(ApplicationID));

            // Establish any Application Configuration items that couldn't be initialized from Header    
            bool needAppID = false;
            // Inference runs when the lookup returns null or a config whose ApplicationID is 0. It
            // only replaces ApplicationID when the part number is empty or "0000"; otherwise the
            // lookup is repeated with the unchanged ID.
            if (AppConfig == null)
            {
                needAppID = true;
            }
            else
            {
                if (AppConfig.ApplicationID == 0)
                {
                    needAppID = true;
                }
            }
            if (needAppID)
            {
                // With a missing part number, the ID is chosen from BinFillInputEnabled,
                // DatumsActive and the TeachLocate values, checked in that order.
                if ((DevicePartNumber.Length <= 0) || (DevicePartNumber == "0000"))
                {
                    // We know there's TOF data, and no valid DevicePartNumber, so guess the appropriate
                    // TOF-product Part Number string
                    if (BinFillInputEnabled == DIGITAL_ON)
                    {
                        // DatumsActive and the TeachLocate fields are never read from the header,
                        // so these tests see values set by the caller or by Copy; on a new
                        // instance DatumsActive is false, and a BinFillInputEnabled of 1 then
                        // selects 100 while any other value selects 10.
                        if ((DatumsActive) && (TeachLocateDimCommandID > 0) && (TeachLocateDimStatus == ON_TARGET))
                        {
                            // Path.1.(Application with TeachLocate)
                            ApplicationID = TOF_REFIT_TEACHLOCATE_APP_ID;
                        }
                        else
                        {
                            if (DatumsActive)
                            {
                                // Path.2.(Application with Datums)
                                ApplicationID = TOF_REFIT_DATUMS_APP_ID;
                            }
                            else
                            {
                                // Path.3.(Plain TOFRefit app)
                                ApplicationID = TOF_REFIT_APP_ID;
                            }
                        }
                    }
                    else
                    {
                        // Path.4. (Plain TCUPartCount app)
                        ApplicationID = TOF_INDUSTRIAL_APP_ID;
                    }
                }
                // Convert.ToUInt16 throws OverflowException if ApplicationID is above 65535, and
                // the lookup may still return null, which leaves AppConfig null.
                AppConfig = ApplicationConfig.LookupAppConfig(Convert.ToUInt16(ApplicationID));
            }
            // Returns true even when AppConfig is still null, so callers must check AppConfig
            // themselves.
            return true;
        }

    }
}

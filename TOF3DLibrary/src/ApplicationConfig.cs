using System;
using System.Collections.Generic;
using System.Linq;

namespace TOF3DLibrary
{
    /// <summary>
    /// Fixed table of per-application device settings, built once in the static constructor and
    /// found by ApplicationID.
    /// </summary>
    public class ApplicationConfig
    {
        //---------------------------------------------------------------------
        // This section contains single values not shared with the Navigation 1
        // Driver.  For these items, each driver must use the same associated value,
        // but the numeric value does not need to match.  so we'll just use the
        // actual MXS3 version value, to simplify the mapping of version/application
        // number compatibility in the code.

        /// <summary>
        /// Identifies the old-school Bootloader
        /// </summary>
        public const UInt16 APP_ID_BOOTLOADER = 0;

        /// <summary>
        /// Identifies a Sensor that is not associated with a particular device type
        /// </summary>
        public const UInt16 APP_ID_NO_APPLICATION = 10;

        //---------------------------------------------------------------------





        //---------------------------------------------------------------------
        // This section contains values shared directly with the Navigation 1
        // Driver application.  For these items, the values stored in the M5F3
        // for devices need to remain compatible with the
        // "legacy" device database values used for Navigation 1 boxes.  IDs have
        // currently been assigned to match the numbers used by the MXS3 driver to
        // simplify potential confusion.

        /// <summary>
        /// Unique ID for Personality 0 & 1 - AAM, AGM loader
        /// </summary>
        public const UInt16 APP_ID_SINGLE_BIN_FILL_200mm_2500mm = 100;

        /// <summary>
        /// Single bin fill with adjustable PFM frequency
        /// </summary>
        public const UInt16 APP_ID_SINGLE_BIN_FILL_200mm_2500mm_ADJUSTABLE_PFM_FREQUENCY = 101;

        /// <summary>
        /// Unique ID for Personality 2 (814333 APP_ID_SINGLE_BIN_FILL_200mm_3000mm_DATUMS)
        /// </summary>
        public const UInt16 APP_ID_SINGLE_BIN_FILL_200mm_3000mm_DATUMS = 110;

        /// <summary>
        /// Unique ID for Personality 5 (813751, APP_ID_SINGLE_BIN_FILL_200mm_3000mm_LOCATE_MASKS)
        /// </summary>
        public const UInt16 APP_ID_SINGLE_BIN_FILL_200mm_3000mm_LOCATE_MASKS = 120;

        /// <summary>
        /// Unique ID for Personality 3 (814473)
        /// </summary>
        public const UInt16 APP_ID_BULK_FLOW_200mm_2400mm = 200;

        /// <summary>
        /// Reserved ID (300), formerly used for Personality 8 ("Fewer Masks")
        /// </summary>
        public const UInt16 APP_ID_DATUMS_32 = 300;

        //---------------------------------------------------------------------

        #region Private Members
        /// <summary>
        /// List of our uniquely defined ApplicationConfig objects
        /// </summary>
        private static List<ApplicationConfig> _AppConfigs;
        #endregion

        #region Public Members
        // Parameters that are used to define the device.
        public readonly UInt16 ApplicationID;
        /// <summary>
        /// Range limits for Z, in millimetres as the application names suggest.
        /// </summary>
        public readonly Int32 ZMM_LIMITS_MINIMUM;
        public readonly Int32 ZMM_LIMITS_MAXIMUM;

        // Configuration options that are used to enable specific UX features.
        public readonly bool IsSingleBinFillEnabled;
        public readonly bool IsBulkFlowEnabled;
        public readonly bool IsBinTeachLocateEnabled;
        public readonly bool IsDatumsEnabled;
        public readonly bool Is3DMasksEnabled;
        public readonly bool IsAdjustablePFMFrequencyEnabled;

        /// <summary>
        /// MaximumDatums is valid only in cases where IsDatumsEnabled is set
        /// </summary>
        public readonly int MaximumDatums;
        #endregion

        #region Public Methods
        /// <summary>
        /// Method used to locate the static ApplicationConfig from static List of ApplicationConfig objects.
        /// </summary>
        public static ApplicationConfig LookupAppConfig(UInt16 applicationID)
        {
            // Linear search over the eight entries; the first match wins, so IDs must stay unique.
            foreach (ApplicationConfig config in _AppConfigs)
            {
                if (config.ApplicationID == applicationID) return (config);
            } // foreach (ApplicationConfig config in _AppConfigs)

            // Callers get null for any ID not in the table, not the default configuration.
            return null;
        } // public static ApplicationConfig LookupAppConfig(UInt16 applicationID)

        #endregion

        #region Private Methods


        /// <summary>
        /// Constructor used to build, and append, an ApplicationConfig to the list of _AppConfigs.
        /// </summary>
        private ApplicationConfig(UInt16 applicationID)
        {
            // Construction is private, so only the static constructor creates instances.
            this.ApplicationID = applicationID;

            // Each case sets every readonly field; a new ID needs its own case and an entry in the
            // static constructor.
            switch (applicationID)
            {
                case APP_ID_BOOTLOADER:
                    this.ZMM_LIMITS_MINIMUM = 200;
                    this.ZMM_LIMITS_MAXIMUM = 2500;

                    this.IsSingleBinFillEnabled = false;
                    this.IsBulkFlowEnabled = false;
                    this.IsBinTeachLocateEnabled = false;
                    this.IsDatumsEnabled = false;
                    this.Is3DMasksEnabled = false;
                    this.IsAdjustablePFMFrequencyEnabled = false;
                    this.MaximumDatums = 0;
                    break;
                case APP_ID_NO_APPLICATION:
                    this.ZMM_LIMITS_MINIMUM = 200;
                    this.ZMM_LIMITS_MAXIMUM = 2500;

                    this.IsSingleBinFillEnabled = false;
                    this.IsBulkFlowEnabled = false;
                    this.IsBinTeachLocateEnabled = false;
                    this.IsDatumsEnabled = false;
                    this.Is3DMasksEnabled = false;
                    this.IsAdjustablePFMFrequencyEnabled = false;
                    this.MaximumDatums = 0;
                    break;
                case APP_ID_SINGLE_BIN_FILL_200mm_2500mm:
                    this.ZMM_LIMITS_MINIMUM = 200;
                    this.ZMM_LIMITS_MAXIMUM = 2500;

                    this.IsSingleBinFillEnabled = true;
                    this.IsBulkFlowEnabled = false;
                    this.IsBinTeachLocateEnabled = false;
                    this.IsDatumsEnabled = false;
                    this.Is3DMasksEnabled = false;
                    this.IsAdjustablePFMFrequencyEnabled = false;
                    this.MaximumDatums = 0;
                    break;
                case APP_ID_SINGLE_BIN_FILL_200mm_2500mm_ADJUSTABLE_PFM_FREQUENCY:
                    this.ZMM_LIMITS_MINIMUM = 200;
                    this.ZMM_LIMITS_MAXIMUM = 2500;

                    this.IsSingleBinFillEnabled = true;
                    this.IsBulkFlowEnabled = false;
                    this.IsBinTeachLocateEnabled = false;
                    this.IsDatumsEnabled = false;
                    this.Is3DMasksEnabled = false;
                    this.IsAdjustablePFMFrequencyEnabled = true;
                    this.MaximumDatums = 0;
                    break;
                case APP_ID_SINGLE_BIN_FILL_200mm_3000mm_DATUMS:
                    this.ZMM_LIMITS_MINIMUM = 200;
                    this.ZMM_LIMITS_MAXIMUM = 3000;

                    this.IsSingleBinFillEnabled = true;
                    this.IsBulkFlowEnabled = false;
                    this.IsBinTeachLocateEnabled = false;
                    this.IsDatumsEnabled = true;
                    this.Is3DMasksEnabled = false;
                    this.IsAdjustablePFMFrequencyEnabled = false;
                    this.MaximumDatums = 16;
                    break;
                case APP_ID_SINGLE_BIN_FILL_200mm_3000mm_LOCATE_MASKS:
                    this.ZMM_LIMITS_MINIMUM = 200;
                    this.ZMM_LIMITS_MAXIMUM = 3000;
 
                    this.IsSingleBinFillEnabled = true;
                    this.IsBulkFlowEnabled = false;
                    this.IsBinTeachLocateEnabled = true;
                    this.IsDatumsEnabled = false;
                    this.Is3DMasksEnabled = true;
                    this.IsAdjustablePFMFrequencyEnabled = false;
                    // MaximumDatums is 16 here although IsDatumsEnabled is false, so it is not to
                    // be used for this ID.
                    this.MaximumDatums = 16;
                    break;
                case APP_ID_BULK_FLOW_200mm_2400mm:
                    this.ZMM_LIMITS_MINIMUM = 200;
                    this.ZMM_LIMITS_MAXIMUM = 2400;

                    this.IsSingleBinFillEnabled = false;
                    this.IsBulkFlowEnabled = true;
                    this.IsBinTeachLocateEnabled = false;
                    this.IsDatumsEnabled = false;
                    this.Is3DMasksEnabled = false;
                    this.IsAdjustablePFMFrequencyEnabled = false;
                    this.MaximumDatums = 0;
                    break;
                case APP_ID_DATUMS_32:
                    this.ZMM_LIMITS_MINIMUM = 200;
                    this.ZMM_LIMITS_MAXIMUM = 2500;

                    this.IsSingleBinFillEnabled = false;
                    this.IsBulkFlowEnabled = false;
                    this.IsBinTeachLocateEnabled = false;
                    this.IsDatumsEnabled = true;
                    this.Is3DMasksEnabled = false;
                    this.IsAdjustablePFMFrequencyEnabled = false;
                    this.MaximumDatums = 32;
                    break;
                // Only reached by an ID without a case; the static constructor never passes one.
                default:
                    this.ZMM_LIMITS_MINIMUM = 200;
                    this.ZMM_LIMITS_MAXIMUM = 2500;

                    this.IsSingleBinFillEnabled = false;
                    this.IsBulkFlowEnabled = false;
                    this.IsBinTeachLocateEnabled = false;
                    this.IsDatumsEnabled = false;
                    this.Is3DMasksEnabled = false;
                    this.IsAdjustablePFMFrequencyEnabled = false;
                    this.MaximumDatums = 0;
                    break;
            } // switch (applicationID)
        } // private ApplicationConfig(UInt16 applicationID)

        #endregion

        #region TEMPORARY
        /// <summary>
        /// Maps a device part number and protocol number to an application ID; platformID is not
        /// used.
        /// </summary>
        public static UInt16 GenerateLegacyApplicationID(int protocolNumber, int platformID, string devicePartNumber)
        {
            switch (devicePartNumber)
            {
                //AAM
                case "813105":
                    // Protocol 19 and above enables single bin fill; older firmware has no
                    // application.
                    if (protocolNumber >= 19) return APP_ID_SINGLE_BIN_FILL_200mm_2500mm;
                    return APP_ID_NO_APPLICATION;

                //AGM
                case "815030":
                    if (protocolNumber < 19) return APP_ID_NO_APPLICATION;
                    return APP_ID_SINGLE_BIN_FILL_200mm_2500mm;

                //PXL2R2
                case "813751":
                    // The higher protocol check must come first, or protocol 30 and above would
                    // return the 2500 mm ID.
                    if (protocolNumber >= 30) return APP_ID_SINGLE_BIN_FILL_200mm_3000mm_LOCATE_MASKS;
                    if (protocolNumber < 19) return APP_ID_NO_APPLICATION;
                    return APP_ID_SINGLE_BIN_FILL_200mm_2500mm;

                //PXL4
                case "814333":
                    // Protocol 28 and above gets datums; this check must precede the < 19 test.
                    if (protocolNumber >= 28) return APP_ID_SINGLE_BIN_FILL_200mm_3000mm_DATUMS;
                    if (protocolNumber < 19) return APP_ID_NO_APPLICATION;
                    return APP_ID_SINGLE_BIN_FILL_200mm_2500mm;

                //PXL8
                case "814473":
                    // Below protocol 31 this part has no application.
                    if (protocolNumber < 31) return APP_ID_NO_APPLICATION;
                    return APP_ID_BULK_FLOW_200mm_2400mm;
            }

            // Unknown part numbers default to single bin fill, regardless of protocol number.
            return APP_ID_SINGLE_BIN_FILL_200mm_2500mm;
		} // GenerateLegacyApplicationID (TMP)
        #endregion

        #region Static Constructor
        /// <summary>
        /// List of our uniquely defined ApplicationConfig objects
        /// </summary>
        static ApplicationConfig()
        {
            // Runs once before first use of the class, so LookupAppConfig always sees the full
            // list.
            _AppConfigs = new List<ApplicationConfig>();
            _AppConfigs.Add(new ApplicationConfig(APP_ID_BOOTLOADER));
            _AppConfigs.Add(new ApplicationConfig(APP_ID_NO_APPLICATION));
            _AppConfigs.Add(new ApplicationConfig(APP_ID_SINGLE_BIN_FILL_200mm_2500mm));
            _AppConfigs.Add(new ApplicationConfig(APP_ID_SINGLE_BIN_FILL_200mm_2500mm_ADJUSTABLE_PFM_FREQUENCY));
            _AppConfigs.Add(new ApplicationConfig(APP_ID_SINGLE_BIN_FILL_200mm_3000mm_DATUMS));
            _AppConfigs.Add(new ApplicationConfig(APP_ID_SINGLE_BIN_FILL_200mm_3000mm_LOCATE_MASKS));
            _AppConfigs.Add(new ApplicationConfig(APP_ID_BULK_FLOW_200mm_2400mm));
            _AppConfigs.Add(new ApplicationConfig(APP_ID_DATUMS_32));
        } // static ApplicationConfig()
        #endregion
    } // public class ApplicationConfig
} // namespace TOF3DLibrary

namespace TOF3DLibrary
{
    #region Enumerations
    /// <summary>
    /// Object numbers used in sensor commands. Members keep explicit numbers, so reordering them is
    /// harmless, but changing or reusing a number is not.
    /// </summary>
    public enum CommandObj : int
    {
        /// <summary>
        /// 0 is also the default value of an unset CommandObj field.
        /// </summary>
        NONE_OBJ = 0,          // invalid object
        INTEGRATION_TIME_OBJ = 1,         // deprecated. should be using 3001 [integration time]
        ILLUMINATION_POW_OBJ = 2,
        TRIGGER_MODE_OBJ = 3,
        TRIGGER_INTERVAL_OBJ = 4,
        LOWER_LIMIT_OBJ = 5,
        UPPER_LIMIT_OBJ = 6,
        OUTPUTMODE_OBJ = 7,          // distance / amplitude
        MAC_ADDR_OBJ = 10,          // readonly [as per the spec, this is 4]
        IP_ADDR_OBJ = 11,
        FMOD_OBJ = 12,
        SPATIAL_FILTER_OBJ = 13,
        ILLUMINATION_POT_OBJ = 14,
        FOV_HEIGHT_OBJ = 15,
        DUTY_CYCLE_OBJ = 16,
        ILLUMINATION_DAC_OBJ = 17,
        ILLUMINATION_PREHEAT_OBJ = 18,
        ILLUMINATION_PREMIX_OBJ = 19,
        /// <summary>
        /// Marked readonly in their comments; pair them with READ_OP.
        /// </summary>
        SERIAL_NUM_OBJ = 20,          // readonly device info
        MODEL_NAME_OBJ = 21,          // readonly
        VENDOR_NAME_OBJ = 22,          // readonly
        FIRMWARE_VER_OBJ = 23,          // readonly
        FIRMWARE_VER_EXT_OBJ = 24,          // readonly
        BUILD_SHA_OBJ = 25,          // readonly - for release candidate dates, this is newest git SHA
        BOOTLOADER_VER_OBJ = 26,          // readonly
        DEVICE_PROTOCOL = 30,          // referring protocol version info
        /// <summary>
        /// Write-only objects; pair them with WRITE_OP.
        /// </summary>
        FIRMWARE_UPDATE = 40,          // write only
        BOOTLOADER_UPDATE = 41,          // write only
        FRAME_AVG_MODE_EN_OBJ = 60,
        FRAME_AVG_NUM_OBJ = 61,
        HDR_MODE_EN_OBJ = 62,
        HDR_LEVELS_OBJ = 63,
        HDR_LEVEL_1_VAL_OBJ = 64,
        HDR_LEVEL_2_VAL_OBJ = 65,
        HDR_LEVEL_3_VAL_OBJ = 66,
        HDR_LEVEL_4_VAL_OBJ = 67,
        DCS_MODE_OBJ = 68,
        GAIN_MODE_OBJ = 69,
        PHASE_SHIFT_OBJ = 70,
        FOCAL_LENGTH_OBJ = 71,
        PIXELPITCH_X_OBJ = 72,
        PIXELPITCH_Y_OBJ = 73,
        PLATFORM_ID_OBJ = 74,
        /// <summary>
        /// Obsolete and retired entries stay listed; their numbers must not be given to new
        /// settings.
        /// </summary>
        PLATFORM_REVISION_OBJ = 75,          // (---obsolete---)
        TEST_FLAGS_OBJ = 76,          // readonly
        LASER_SAFETY_LOCK_OBJ = 77,
        CPU_VERSION_OBJ = 78,          // readonly
        ILLUMINATION_VERSION_OBJ = 79,          // readonly
        DEVICE_PART_NUMBER_OBJ = 80,
        FIRMWARE_PART_NUMBER_OBJ = 81,
        BOOTLOADER_PART_NUMBER_OBJ = 82,
        DEVICE_UNIQUE_ID_OBJ = 90,
        DEVICE_NAME_OBJ = 91,
        APPLICATION_ID_OBJ = 92,          // read only atm - application selection not implemented
        DISCRETE_OUTPUT_POLARITY_OBJ = 95,
        SYSTEM_STATUS_OBJ = 99,
        BIN_FILL_INPUTS_OBJ = 100,         // bin fill inputs from discrete inputs
        SUBNET_MASK_OBJ = 200,
        GATEWAY_ADDRESS_OBJ = 201,
        DHCP_MODE_OBJ = 500,
        INDUSTRIAL_PROTOCOL_MODE_OBJ = 600,
        /// <summary>
        /// ICommandPort sets these mounting angles as doubles.
        /// </summary>
        PITCH_DEGREES_OBJ = 1000,
        ROLL_DEGREES_OBJ = 1001,
        YAW_DEGREES_OBJ = 1002,
        TEACH_LOCATE_MODE_OBJ = 1100,      // enables off-center capturing
        TEACH_LOCATE_LENGTH_X_MARGIN_OBJ = 1110,      // off-center capturing length margin
        TEACH_LOCATE_WIDTH_Y_MARGIN_OBJ = 1111,      // off-center capturing width margin
        TEACH_LOCATE_TOLERANCE_X_MM_OBJ = 1120,      // off-center capturing offset from capture center in X direction (perpendicular to flow direction)
        TEACH_LOCATE_TOLERANCE_Y_MM_OBJ = 1121,      // off-center capturing offset from capture center in Y direction (perpendicular to flow direction)
        TEACH_LOCATE_MAX_DISTANCE_MM_OBJ = 1122,      // off-center capturing maximum allowable total delta in both X and Y direction
        TEACH_LOCATE_TOLERANCE_YAW_ANGLE_DEGREES_OBJ = 1130,      // off-center capturing offset from capture center in yaw angle degrees
        FLOW_BELT_DIRECTION_OBJ = 4000,         // for flow sensors, defines the direction of flow on the belt, in degrees (per whatever zero convention is in use ==> either horizontal when viewing sensor, or clockwise when viewed from overhead of belt)
        FLOW_BELT_SPEED_OBJ = 4001,         // for flow sensors, defines the flow motion speed in mm/sec (unsigned, direction is separately configurable for FLOW_BELT_DIRECTION
        FLOW_BELT_SCAN_LENGTH_OBJ = 4002,         // <retired> for flow sensors, defines the flow length that will be scanned and UI-regurgitated from camera's perspective (X) - since superceded (see TEACH_LOCATE_LENGTH_X_MARGIN_OBJ
        FLOW_BELT_WIDTH_OBJ = 4003,         // for flow sensors, defines the flow width that will be scanned and UI-regurgitated from camera's perspective (Y)
        FLOW_SENSOR_Z_HEIGHT_OBJ = 4004,         // for flow sensors, the Z distance we can expect from sensor to belt floor (maximum height for packages)
        FLOW_SENSOR_LATERAL_OFFSET_OBJ = 4005,         // for flow sensors, the signed displacement (to left, positive) from sensor to belt center (left to right are with respect to the sensor's field of view)
        FLOW_CONTENT_MAXIMUM_HEIGHT_OBJ = 4006,         // supplies the maximum height that a parcel may reach - all filtered-surface-height exceedances will be flagged, as well as those above bounding box height overall 
        FLOW_CONTENT_PEAK_HEIGHT_LIMIT_OBJ = 4007,         // <retired object> supplies the peak height in millimeters (warning/failure threshold) that if exceeded in any zone, sets warning flag (to be later supersceded?) The cleared flag will come with the warning flagged bin where the warning is in that zone
        FLOW_CONTENT_LOAD_PERCENT_LIMIT_OBJ = 4008,         // supplies a limit in height percentage beyond which it'll set the warning/failure flag 
        /// <summary>
        /// Only 0, 1 and 2 are defined modes.
        /// </summary>
        FLOW_ROI_MODE_OBJ = 4009,         // 0 - fully automatic mode, 1 - manual belt detection mode, 2 - semi-automatic mode
        FLOW_SURFACE_FIND_LENGTH_OBJ = 4010,         // used in determining automatic bottom-surface detection, with adjustable value from 0 to 10 (inclusive on both sides)
        FLOW_SURFACE_FIND_AMPLITUDE_OBJ = 4011,         // specifies minimum amplitude that is acceptable for finding the belt / bottom surface
        TRIGGER_DELAY_OFFSET_OBJ = 5000,         // integer; number of microseconds of offset to apply to the trigge rdelay (clock offset between sender and receiver, overhead of sending command, trigger starting, actual deadzone)
    }
    #endregion
}

/*
 * Defines two enums of fixed choices: sorting options that pair each field with an ascending and a
 * descending value, and three user display modes.
 */
namespace TOFViewer
{
    public enum SensorSortingOptions
    {
        /// <summary>
        /// As the first member, NONE has the value zero and so is the default.
        /// </summary>
        NONE,

        NAME_ASCENDING,
        NAME_DESCENDING,

        STATUS_ASCENDING,
        STATUS_DESCENDING,

        IP_ADDRESS_ASCENDING,
        IP_ADDRESS_DESCENDING,

        MAC_ADDRESS_ASCENDING,
        MAC_ADDRESS_DESCENDING,

        PLC_ADDRESS_ASCENDING,
        PLC_ADDRESS_DESCENDING,

        UP_TIME_ASCENDING,
        UP_TIME_DESCENDING,

        FRAME_NUMBER_ASCENDING,
        FRAME_NUMBER_DESCENDING,

        BUILD_NUMBER_ASCENDING,
        BUILD_NUMBER_DESCENDING,

        MODEL_ID_ASCENDING,
        MODEL_ID_DESCENDING
    };

    public enum UserDisplayMode
    {
        CUSTOMER,
        APPLICATIONS,
        ENGINEERING
    };
}

/*
 * Status codes for command-port events, covering connection state, completed transfers and
 * commands, busy port, socket errors and receive timeouts, each with a fixed explicit integer.
 */
namespace TOF3DLibrary
{
    #region Enumerations
    /// <summary>
    /// Status Indication for the TOF 3D Command Port Communications - deprecated
    /// </summary>
    public enum CommandPortEventType : int
    {
        CONNECTED = 0,
        DISCONNECTED = 1,
        CONNECTION_FAILED = 2,
        GRAYSCALE_IMAGE_RECEIVED = 3,
        DCS_FRAMES_RECEIVED = 4,
        SET_3D_GAIN_VALUE_COMPLETED = 5,
        GET_ALL_COMPLETED = 6,
        DATA_EXPORT_COMPLETED = 7,
        INVALID_EXPORT_HEADER_RECEIVED = 8,
        PORT_BUSY = 9,
        COMMAND_COMPLETED = 10,
        COMMAND_FAILED = 11,
        SOCK_EXCEPTION = 12,
        COMMAND_READ = 13,
        /// <summary>
        /// The codes run 0 through 14 with no gaps.
        /// </summary>
        RECEIVE_TIMEOUT = 14

    }
    #endregion
}

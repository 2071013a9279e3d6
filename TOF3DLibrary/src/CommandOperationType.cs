/*
 * Outcome of a command exchange: transmitted, received, timed out or closed.
 */
namespace TOF3DLibrary
{
    #region Enumerations
    public enum CommandOperationType : int
    {
        TRANSMITTED = 0,
        RECEIVED = 1,
        TIMEOUT = 2,
        CLOSED = 3
    }
    #endregion
}

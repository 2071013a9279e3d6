/*
 * Operation codes for a command: none, read or write, numbered 0 to 2.
 */
namespace TOF3DLibrary
{
    #region Enumerations
    public enum CommandOp : int
    {
        NONE_OP = 0,
        READ_OP = 1,
        WRITE_OP = 2
    }
    #endregion
}

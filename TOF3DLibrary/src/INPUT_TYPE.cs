/*
 * Tags an input as either data or a command.
 */
namespace TOF3DLibrary
{
    public enum INPUT_TYPE : int
    {
        INPUT_DATA = 0,
        INPUT_COMMAND = 1
    };
}

/*
 * Whether a data item can only be read, or both read and written.
 */
namespace TOF3DLibrary
{
    public enum DATA_ACCESSOR_TYPE : int
    {
        ACCESSOR_TYPE_GET = 0,
        ACCESSOR_TYPE_BOTH = 1
    };
}

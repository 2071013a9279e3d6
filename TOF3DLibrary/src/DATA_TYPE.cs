/*
 * Internal tags for a value's type, from boolean and unsigned integers through string, IP and MAC
 * address forms.
 */
namespace TOF3DLibrary
{
    internal enum DATA_TYPE : int
    {
        DATA_BOOL = 0,
        DATA_UINT8 = 1,
        DATA_UINT16 = 2,
        DATA_UINT32 = 3,
        DATA_FLOAT = 4,
        DATA_STRING = 5,
        DATA_IP = 6,
        DATA_MAC_ADDR = 7
    };
}

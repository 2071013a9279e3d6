/*
 * Value encodings for industrial protocol data; zero marks an unknown type.
 */
namespace TOF3DLibrary
{
    public enum IndustrialProtocolDataType : int
    {
        UNKNOWN = 0,
        INT16 = 1,
        INT32 = 2,
        UINT16 = 3,
        UINT32 = 4,
        FLOAT = 5,
        BITS = 6
    };
}

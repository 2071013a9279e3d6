/*
 * Selectable starting values for a CRC register: all zeros or two nonzero seeds.
 */
namespace TOF3DLibrary
{
    public enum InitialCrcValue : int
    {
        Zeros = 0x0000,
        NonZero1 = 0xFFFF,
        NonZero2 = 0x1D0F,
    }
}

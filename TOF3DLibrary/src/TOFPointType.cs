/*
 * Point classifications; RAW is 0 and the rest count up implicitly through 5.
 */
namespace TOF3DLibrary
{
    #region Enumerations

    public enum TOFPointType : int
    {
        RAW = 0,
        IGNORED,
        BACKGROUND,
        MOTION,
        SHADOW,
        SHIFT
    }

    #endregion Enumerations
}

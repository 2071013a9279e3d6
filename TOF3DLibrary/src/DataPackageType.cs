/*
 * Gives the TOFCapture data-set ids second names, so a caller can pick a package by what it holds:
 * raw or corrected radial distances and amplitudes, or the corrected X, Y and Z point coordinates.
 */
namespace TOF3DLibrary
{
    /// <summary>
    /// Names of the data-package ids (the TOFCapture.DATA_SET_* values).
    /// </summary>
    public static class DataPackageType
    {
        public const byte RAW_RANGE_MATRIX = TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES;
        public const byte RAW_AMPLITUDES = TOFCapture.DATA_SET_RAW_AMPLITUDES;
        public const byte FILTERED_DISTANCES_MM = TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES;
        public const byte FILTERED_AMPLITUDES = TOFCapture.DATA_SET_CORRECTED_AMPLITUDES;
        public const byte FILTERED_POINTS_MM_X = TOFCapture.DATA_SET_CORRECTED_Xs;
        public const byte FILTERED_POINTS_MM_Y = TOFCapture.DATA_SET_CORRECTED_Ys;
        public const byte FILTERED_POINTS_MM_Z = TOFCapture.DATA_SET_CORRECTED_Zs;
    }
}

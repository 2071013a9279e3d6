namespace TOF3DLibrary
{
    public enum ValueSelectionType : int
    {
        NONE = 0,
        /// <summary>
        /// Numbered in the order DCS_0, DCS_180, DCS_90, DCS_270, not by the number in each name.
        /// </summary>
        DCS_0 = 1,
        DCS_180 = 2,
        DCS_90 = 3,
        DCS_270 = 4,
        AMPLITUDE = 5,
        DISTANCE_RADIAL = 6,
        POINT_X = 7,
        POINT_Y = 8,
        POINT_Z = 9,
        /// <summary>
        /// Radial distance normalized to 16 and to 12 bits per pixel.
        /// </summary>
        R_NORMALIZED_16BPP = 10,
        R_NORMALIZED_12BPP = 11,
    }
}

namespace TOFViewer
{
    /// <summary>
    /// The image a datum is computed on. Datum.DatumImageSourceTypeToInt gives the codes sent to
    /// the sensor (0x66, 0x70: the capture's corrected amplitude and corrected Z data sets).
    /// </summary>
    public enum ImageSourceType
    {
        CORRECTED_AMPLITUDE,
        CORRECTED_Zmm
    }

    /// <summary>
    /// The shape of a datum's region of interest. Datum.DatumROITypeToInt gives the codes sent to
    /// the sensor (0x64, 0x65, 0xC8).
    /// </summary>
    public enum ROIType
    {
        Rectangle2D,
        Circle2D,
        Rectangle3D
    }

    /// <summary>
    /// What a datum computes over its region. DISABLED is 0, the default. Datum.DatumMethodTypeToInt
    /// gives the codes sent to the sensor.
    /// </summary>
    public enum DatumOperationType
    {
        DISABLED,
        AVERAGE,
        INSIDE_RANGE_COUNT,
        OUTSIDE_RANGE_COUNT,
        VALID_PIXEL_COUNT,
        INVALID_PIXEL_COUNT,
        EXCLUSION_MASK_2D,
        EXCLUSION_MASK_3D,
        BOX_DETECTION_3D
    }

    /// <summary>
    /// Pixel states stored in a datum's XYAnnotationMatrix. 0 marks nothing; DisplayImage draws 1 in
    /// green and 2 in red.
    /// </summary>
    public static class DatumROIAnnotationState
    {
        public const byte STATE_PIXEL_PASSED = 1;
        public const byte STATE_PIXEL_FAILED = 2;
    }
}

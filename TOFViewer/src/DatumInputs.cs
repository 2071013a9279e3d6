/*
 * Holds the user-editable settings of one datum (operation, ROI, image source, thresholds, passing
 * limits, register bit and debounce values) and works out from them the value ranges the viewer
 * needs. GetPossibleValueRange, GetThresholdExtents and GetPassingExtents each fill two ref
 * outputs. Each returns false when the current combination has no defined range, and the outputs
 * then keep the defaults the method assigns first. All three read the mutable public fields at
 * call time, so they must be called again after the operation, ROI or image source changes.
 * Pixel-count ranges assume a 272 by 208 pixel grid, the same bounds the circle pixel count clamps
 * to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TOF3DLibrary;


namespace TOFViewer
{
    /// <summary>
    /// One instance per datum; the fields are public and are read directly by the display controls,
    /// with no change notification.
    /// </summary>
    public class DatumInputs
    {
        /// <summary>
        /// Fixed at construction and exposed only through the read-only Index property.
        /// </summary>
        private readonly int _Index;

        public bool IsEnabled = false;
        public string ID = "";
        public DatumOperationType DatumOperation = DatumOperationType.AVERAGE;

        // ROI detection parameters
        public DatumROI ROI = new DatumROI();
        public ImageSourceType ImageSource = ImageSourceType.CORRECTED_Zmm;
        public bool IncludeInvalidPixels = false;

        // computation of the operation and masking
        public int LowerThreshold = -1;
        public int UpperThreshold = -1;
        public bool InvertResult = false;
        /// <summary>
        /// Passing limits default to -1; DatumLiveStatusUserControl.UpdateInputs raises a lower
        /// limit that is below the lowest passing extent up to that extent, so -1 is drawn at the
        /// meter's low end.
        /// </summary>
        public int MinimumPassingResult = -1;
        public int MaximumPassingResult = -1;

        public int MinimumValidPixelsPercent = -1;

        // output display options
        public int RegisterOffset = 0;
        /// <summary>
        /// A 1-based position in the map panel: DatumMapEntriesPanelUserControl.SetDatum rejects
        /// values below 1 or above its entry count, and the status control shows it as two digits.
        /// </summary>
        public int RegisterBitIndex = 0;

        public int DebounceOFFtoONStart = -1;
        public int DebounceONtoOFFStart = -1;

        public bool ShowROI = true;

        public DatumInputs(int index)
        {
            this._Index = index;
        }

        /// <summary>
        /// Returns the range the raw result can take. Both outputs start at 0 and 60000, and those
        /// values stay when no branch matches, e.g. AVERAGE with a Circle2D ROI or an operation not
        /// listed here, with true returned. False comes only when a count operation meets an
        /// unhandled ROI type or an AVERAGE rectangle uses another image source; the outputs are
        /// then still 0 and 60000.
        /// </summary>
        public bool GetPossibleValueRange(ref int minimumPossibleValue, ref int maximumPossibleValue)
        {
            minimumPossibleValue = 0;
            maximumPossibleValue = 60000;
            #region OP_VALUE 0
            if (this.DatumOperation == DatumOperationType.AVERAGE)
            {
                // For AVERAGE only rectangle ROIs get a source-specific range; other ROI types
                // keep the defaults.
                if (this.ROI.Type == ROIType.Rectangle2D || this.ROI.Type == ROIType.Rectangle3D)
                {
                    if (this.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                    {
                        minimumPossibleValue = 0;
                        maximumPossibleValue = 3000;
                    }
                    else if (this.ImageSource == ImageSourceType.CORRECTED_Zmm)
                    {
                        minimumPossibleValue = 0;
                        maximumPossibleValue = 4500;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            #endregion OP_VALUE 0
            #region OP_VALUE 1
            else if (this.DatumOperation == DatumOperationType.INSIDE_RANGE_COUNT)
            {
                if (this.ROI.Type == ROIType.Circle2D)
                {
                    minimumPossibleValue = 0;
                    // Circle area with the radius padded by 0.49 so that boundary pixels are
                    // covered; SizeX acts as the radius. E.g. SizeX 10: PI × 10.49² ≈ 345.7, which
                    // Convert.ToInt32 rounds to 346.
                    maximumPossibleValue = Convert.ToInt32(Math.PI * (this.ROI.SizeX + 0.49) * (this.ROI.SizeX + 0.49));  
                }
                else if (this.ROI.Type == ROIType.Rectangle2D)
                {
                    minimumPossibleValue = 0;
                    // A rectangle's count is bounded by its full width times height, SizeX by
                    // SizeY.
                    maximumPossibleValue = (this.ROI.SizeX) * this.ROI.SizeY;
                }
                else if (this.ROI.Type == ROIType.Rectangle3D)
                {
                    minimumPossibleValue = 0;
                    // A 3D rectangle can cover the whole grid, 272 × 208 = 56576 pixels.
                    maximumPossibleValue = 272 * 208;
                }
                else
                {
                    return false;
                }
            }
            #endregion OP_VALUE 1
            #region OP_VALUE 2
            else if (this.DatumOperation == DatumOperationType.OUTSIDE_RANGE_COUNT)
            {
                // Same ROI-area bounds as INSIDE_RANGE_COUNT, because this result is also a count
                // of pixels inside the ROI.
                if (this.ROI.Type == ROIType.Circle2D)
                {
                    minimumPossibleValue = 0;
                    maximumPossibleValue = Convert.ToInt32(Math.PI * (this.ROI.SizeX + 0.49) * (this.ROI.SizeX + 0.49));
                }
                else if (this.ROI.Type == ROIType.Rectangle2D)
                {
                    minimumPossibleValue = 0;
                    maximumPossibleValue = (this.ROI.SizeX) * this.ROI.SizeY;
                }
                else if (this.ROI.Type == ROIType.Rectangle3D)
                {
                    minimumPossibleValue = 0;
                    maximumPossibleValue = 272 * 208;
                }
                else
                {
                    return false;
                }
            }
            #endregion OP_VALUE 2
            #region OP_VALUE 3
            else if (this.DatumOperation == DatumOperationType.VALID_PIXEL_COUNT)
            {
                // Valid and invalid pixel counts use the same ROI-area bounds as the range counts.
                if (this.ROI.Type == ROIType.Circle2D)
                {
                    minimumPossibleValue = 0;
                    maximumPossibleValue = Convert.ToInt32(Math.PI * (this.ROI.SizeX + 0.49) * (this.ROI.SizeX + 0.49));
                }
                else if (this.ROI.Type == ROIType.Rectangle2D)
                {
                    minimumPossibleValue = 0;
                    maximumPossibleValue = (this.ROI.SizeX) * this.ROI.SizeY;
                }
                else if (this.ROI.Type == ROIType.Rectangle3D)
                {
                    minimumPossibleValue = 0;
                    maximumPossibleValue = 272 * 208;
                }
                else
                {
                    return false;
                }
            }
            #endregion OP_VALUE 3
            #region OP_VALUE 4
            else if (this.DatumOperation == DatumOperationType.INVALID_PIXEL_COUNT)
            {
                if (this.ROI.Type == ROIType.Circle2D)
                {
                    minimumPossibleValue = 0;
                    maximumPossibleValue = Convert.ToInt32(Math.PI * (this.ROI.SizeX + 0.49) * (this.ROI.SizeX + 0.49));
                }
                else if (this.ROI.Type == ROIType.Rectangle2D)
                {
                    minimumPossibleValue = 0;
                    maximumPossibleValue = (this.ROI.SizeX) * this.ROI.SizeY;
                }
                else if (this.ROI.Type == ROIType.Rectangle3D)
                {
                    minimumPossibleValue = 0;
                    maximumPossibleValue = 272 * 208;
                }
                else
                {
                    return false;
                }
            }
            #endregion OP_VALUE 4
            #region OP_VALUE 5
            else if (this.DatumOperation == DatumOperationType.BOX_DETECTION_3D)
            {
                // Bounded by the whole grid whatever the ROI type.
                minimumPossibleValue = 0;
                maximumPossibleValue = 272 * 208;
            }
            #endregion OP_VALUE 5
            return true;
        }

        /// <summary>
        /// Gives the range of the pixel value being thresholded, from the image source alone:
        /// 0–1600 for corrected amplitude and 0–3000 for corrected Z in mm. Any other source
        /// returns false with both outputs 0.
        /// </summary>
        public bool GetThresholdExtents(ref int minimumExtent, ref int maximumExtent)
        {
            minimumExtent = 0;
            maximumExtent = 0;
            if (this.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
            {
                minimumExtent = 0;
                maximumExtent = 1600;
                return true;
            }
            else if (this.ImageSource == ImageSourceType.CORRECTED_Zmm)
            {
                minimumExtent = 0;
                maximumExtent = 3000;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the span used for the passing limits and the live meter. AVERAGE uses the
        /// image-source range (amplitude 0–1600, Z in mm 0–4500); every other operation uses the
        /// ROI's pixel count. An unhandled source for AVERAGE, or an ROI type outside the three
        /// handled, returns false with both outputs 0.
        /// </summary>
        public bool GetPassingExtents(ref int minimumExtent, ref int maximumExtent)
        {
            minimumExtent = 0;
            maximumExtent = 0;
            if (this.DatumOperation == DatumOperationType.AVERAGE)
            {
                if (this.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                {
                    minimumExtent = 0;
                    maximumExtent = 1600;
                    return true;
                }
                else if (this.ImageSource == ImageSourceType.CORRECTED_Zmm)
                {
                    minimumExtent = 0;
                    maximumExtent = 4500;
                    return true;
                }
                return false;
            }
            else
            {
                if (this.ROI.Type == ROIType.Rectangle2D)
                {
                    minimumExtent = 0;
                    maximumExtent = (this.ROI.SizeX) * this.ROI.SizeY;
                    return true;
                }
                else if (this.ROI.Type == ROIType.Circle2D)
                {
                    minimumExtent = 0;
                    maximumExtent = Convert.ToInt32(Convert.ToSingle(Math.PI) * Convert.ToSingle(this.ROI.SizeX + 0.495) * Convert.ToSingle(this.ROI.SizeX + 0.495));
                    // to be safe, count actual pixels within the circle and override the estimate if this result is larger
                    int startX = this.ROI.CX - this.ROI.SizeX;
                    int startY = this.ROI.CY - this.ROI.SizeX;
                    int endX = startX + ((2 * this.ROI.SizeX) + 1);
                    int endY = startY + ((2 * this.ROI.SizeX) + 1);
                    if (startX < 0)
                    {
                        startX = 0;
                    }
                    if (startY < 0)
                    {
                        startY = 0;
                    }
                    if (endX >= 272)
                    {
                        endX = 271;
                    }
                    if (endY >= 208)
                    {
                        endY = 207;
                    }
                    int numberPixels = 0;
                    // The squared radius is rounded to an integer. E.g. SizeX 1: 1.49² = 2.22
                    // becomes 2, so the 3 × 3 block around the centre (squared distances 0, 1, 2)
                    // counts 9 pixels.
                    int r2 = Convert.ToInt32((Convert.ToSingle(this.ROI.SizeX + 0.49) * Convert.ToSingle(this.ROI.SizeX + 0.49)));
                    for (int x = startX; x <= endX; ++x)
                    {
                        for (int y = startY; y <= endY; ++y)
                        {
                            if (((x - this.ROI.CX) * (x - this.ROI.CX)) + ((y - this.ROI.CY) * (y - this.ROI.CY)) <= r2)
                            {
                                ++numberPixels;
                            }
                        }
                    }
                    maximumExtent = numberPixels;
                    // A circle wholly off the grid counts 0; forcing the maximum to at least 1
                    // keeps the extent range non-empty, so the meter mapping always has a span.
                    if (maximumExtent <= minimumExtent)
                    {
                        maximumExtent = minimumExtent + 1;
                    }
                    return true;
                }
                else if (this.ROI.Type == ROIType.Rectangle3D)
                {
                    minimumExtent = 0;
                    maximumExtent = 272 * 208;
                    return true;
                }
            }
            return false;
        }

        public int Index
        {
            get { return this._Index; }
        }
    }
}

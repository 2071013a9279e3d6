using System;

namespace TOFViewer
{
    /// <summary>
    /// Class with static methods and variables to calculate the datum inputs and results.
    /// </summary>
    public class Datum
    {
        /// <summary>
        /// This is static and shared by every datum. When false, UpdateDatumState latches a new
        /// state on the first call that sees it.
        /// </summary>
        public static bool EnforceDebounce = true; // this is usually false only for testing.

        /// <summary>
        /// Compute the datum result for the specified 2D rectangular ROI.
        /// </summary>
        /// <param name="capture"></param>
        /// <param name="inputs"></param>
        /// <param name="results"></param>
        public static void ComputeDatum2DRectangle(TOF3DLibrary.TOFCapture capture, 
            TOFViewer.DatumInputs inputs, 
            TOFViewer.DatumResults results,
            bool addToHistoryQueue)
        {
            TOF3DLibrary.TOFPoint aPoint = null;

            int startX = 0;
            int startY = 0;
            int validCount = 0;
            int invalidCount = 0;
            int insideRangeCount = 0;
            int requiredValidCount = 0;
            int outsideRangeCount = 0;
            int pixelValue = 0;
            int amplitudeValue = 0;
            int zValue = 0;
            int totalValue = 0;

            // Set a default value.
            results.BaseState = false;

            // CX, CY are the center points of the ROI.
            startX = inputs.ROI.CX - (inputs.ROI.SizeX / 2);
            // Integer halving centres odd sizes exactly: CX = 10 with SizeX = 5 gives columns 8 to
            // 12. For even sizes the extra pixel falls right of and below the centre, so SizeX = 4
            // gives 8 to 11.
            startY = inputs.ROI.CY - (inputs.ROI.SizeY / 2);

            // Start at the upper left of the ROI...
            for(int deltaX = 0; deltaX < inputs.ROI.SizeX; deltaX++)
			{
                // Each ROI position is visited once, so validCount plus invalidCount always equals
                // SizeX * SizeY.
                for(int deltaY = 0; deltaY < inputs.ROI.SizeY; deltaY++)
				{
                    // Get the TOF point from the tof capture...
                    aPoint = capture.GetPoint(startX + deltaX, startY + deltaY, false, false);

                    // See if we got a valid point...
                    if (aPoint != null)
                    {
                        // We have a valid point...
                        amplitudeValue = aPoint.FilteredAmplitude;
                        // Validity needs both amplitude and Z above zero whichever image source is
                        // chosen, so a zero Z also invalidates an amplitude pixel.
                        zValue = aPoint.FilteredZ;

                        // Based on image source decide to use the amplitude or distance data...
                        pixelValue = (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE) ? amplitudeValue : zValue;

                        // Check if either one of the image data is 0, in which case the pixel is invalid.
                        if(amplitudeValue > 0 && zValue > 0)
						{
                            // The point is valid...
                            validCount++;

                            // In-range and out-of-range counts together always equal validCount.
                            // Invalid pixels enter a count only through IncludeInvalidPixels
                            // below.
                            totalValue += pixelValue;

                            // Check to see if the value at this point lies within the lower and upper threshold.
                            if(pixelValue >= inputs.LowerThreshold && pixelValue <= inputs.UpperThreshold)
							{
                                // The value is within the range...
                                insideRangeCount++;
                            }

                            // Its outside the range.
                            else
							{
                                outsideRangeCount++;
                            }
                        }

                        // The point is invalid...
                        else
						{
                            invalidCount++;
                        }
                    }

                    // The point was not valid...
                    else
					{
                        // A null point counts as invalid just like a zero reading, so invalidCount
                        // covers both.
                        invalidCount++;
                    }
                }
            }

            // Perform operation depending on datum operation type...
            switch (inputs.DatumOperation)
            {
                // Calculate the average value of the points within the ROI as the datum result.
                // Note that invalid pixels are not included in the overall average calc.
                case DatumOperationType.AVERAGE:
                    // Math.Round rounds halves to even, so a 5 x 5 ROI at 50 % needs
                    // Math.Round(12.5) = 12 valid pixels. A requirement of 0 still needs at least
                    // one valid pixel. The average truncates, so values 1000 and 1001 give 1000.
                    requiredValidCount = Convert.ToInt32(Math.Round(inputs.ROI.SizeX * inputs.ROI.SizeY * inputs.MinimumValidPixelsPercent / 100.0));
                    // If the total valid pixel count is above the required count, then compute the average...
                    if (validCount > 0 && validCount >= requiredValidCount)
                    {
                        // We have valid pixels.
                        results.Result = totalValue / validCount;

                        // Check to see if the result lies within the min and max passing range.
                        if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                        {
                            // Both passing limits are inclusive; with minimum and maximum both 5,
                            // only a result of exactly 5 passes.
                            results.BaseState = true;

                        }
                    }

                    // We don't have enough valid pixels to calculate the average...
                    else
                    {
                        // -1 marks too few valid pixels, and BaseState stays false without
                        // consulting the passing range.
                        results.Result = -1;
                    }
                    break;

                // Calculate how many pixels are within the threshold range as the datum result.
                case DatumOperationType.INSIDE_RANGE_COUNT:
                    // Datums can optionally decide whether invalid pixels should be counted in the final pixel result count or not.
                    // This datum type counts the invalid pixels.
                    if (inputs.IncludeInvalidPixels)
                    {
                        // Invalid pixels are added to the in-range count after the split, so 90 in
                        // range plus 10 invalid gives 100.
                        insideRangeCount += invalidCount;
                    }

                    results.Result = insideRangeCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate how many pixels are outside the threshold range as the datum result.
                case DatumOperationType.OUTSIDE_RANGE_COUNT:
                    // Datums can optionally decide whether invalid pixels should be counted in the final pixel result count or not.
                    // This datum type counts the invalid pixels.
                    if (inputs.IncludeInvalidPixels)
                    {
                        // Invalid pixels are folded in the same way here, so 5 outside plus 10
                        // invalid gives 15.
                        outsideRangeCount += invalidCount;
                    }

                    results.Result = outsideRangeCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate how many valid pixels are within the ROI as the datum result.
                case DatumOperationType.VALID_PIXEL_COUNT:
                    // Thresholds play no part here; every pixel with amplitude and Z above zero
                    // counts.
                    results.Result = validCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate how many invalid pixels are within the ROI as the datum result.
                case DatumOperationType.INVALID_PIXEL_COUNT:
                    // This includes ROI positions with a null point as well as zero readings.
                    results.Result = invalidCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate the overlap between the master exclusion mask.
                case DatumOperationType.EXCLUSION_MASK_2D:
                    // Datums can optionally decide whether invalid pixels should be counted in the final pixel result count or not.
                    // This datum type counts the invalid pixels.
                    if (inputs.IncludeInvalidPixels)
                    {
                        // In this method EXCLUSION_MASK_2D is computed exactly as
                        // INSIDE_RANGE_COUNT.
                        insideRangeCount += invalidCount;
                    }

                    results.Result = insideRangeCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;


                // Datum type is unknown or disabled.
                case DatumOperationType.DISABLED:
                // EXCLUSION_MASK_3D and BOX_DETECTION_3D land here for a 2D ROI, giving -1 and
                // false.
                default:
                    results.BaseState = false;
                    results.Result = -1;
                    break;
            }

            // Sometimes history need to be updated using this call (bubble, alignment where there's no live banner with history queue manipulations).
            if(addToHistoryQueue)
			{
                // The entry is added after the switch, so the history records the final Result,
                // including the -1 of a disabled datum or of too few valid pixels.
                results.ResultHistoryList.Add(results.Result);
            }
        }

        /// <summary>
        /// Set the results for the various pixels contained inside a bitmap and yellow during editing.
        /// </summary>
        /// <param name="tofCapture"></param>
        /// <param name="inputs"></param>
        /// <param name="results"></param>
        public static void AnnotateDatum2DRectangle(TOF3DLibrary.TOFCapture tofCapture,
            TOFViewer.DatumInputs inputs, TOFViewer.DatumResults results)
        {
            // End coordinates are inclusive: StartX = 8 with WidthX = 5 gives endX = 12, five
            // columns.
            int endX = results.Annotations.StartX + results.Annotations.WidthX - 1;
            int endY = results.Annotations.StartY + results.Annotations.HeightY - 1;

            // ix and iy index the annotation grid from 0 at StartX and StartY, independent of
            // frame coordinates.
            int ix = 0;
            int iy = 0;
            int lowerThreshold = 0;
            int upperThreshold = 0;
            short pixelValue = 0;

            TOF3DLibrary.TOFPoint aPoint = null;

            // If we can't figure out the possible value range of datum inputs then leave...
            if (inputs.GetPossibleValueRange(ref lowerThreshold, ref upperThreshold) == false)
            {
                // Leaving early keeps the pixel states from any earlier marking untouched.
                return;
            }

            iy = 0;
            ix = 0;
            for (int yy = results.Annotations.StartY; yy <= endY; yy++)
            {
                ix = 0;

                for (int xx = results.Annotations.StartX; xx <= endX; ix++, xx++)
                {
                    // Get the TOF point from the tof capture...
                    aPoint = tofCapture.GetPoint(xx, yy, false, false);

                    // Did we get the point...
                    if (aPoint != null)
                    {
                        // Positions with a null point, and DISABLED, exclusion mask and AVERAGE
                        // datums, get no SetPixelState call and keep whatever state they held.
                        switch (inputs.DatumOperation)
                        {
                            case DatumOperationType.DISABLED:
                                break;

                            case DatumOperationType.EXCLUSION_MASK_2D:
                                break;

                            case DatumOperationType.EXCLUSION_MASK_3D:
                                break;

                            case DatumOperationType.AVERAGE:
                                break;

                            // Compute the number of pixels that are within the threshold range as the datum result.
                            case DatumOperationType.INSIDE_RANGE_COUNT:
                                // Based on image source decide to use the amplitude or distance data...
                                if (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                                {
                                    pixelValue = aPoint.FilteredAmplitude;
                                }
                                else if (inputs.ImageSource == ImageSourceType.CORRECTED_Zmm)
                                {
                                    pixelValue = aPoint.FilteredZ;
                                }

                                // Check to see if the value at this point lies within the lower and upper threshold.
                                if (pixelValue >= inputs.LowerThreshold && pixelValue <= inputs.UpperThreshold)
                                {
                                    // Marking uses the user's LowerThreshold and UpperThreshold,
                                    // as the inside range count does, but without the amplitude
                                    // and Z above zero check.
                                    results.Annotations.SetPixelState(ix, iy, DatumROIAnnotationState.STATE_PIXEL_PASSED);
                                }
                                else
                                {
                                    results.Annotations.SetPixelState(ix, iy, DatumROIAnnotationState.STATE_PIXEL_FAILED);
                                }
                                break;

                            // Compute the number of pixels that are outside the threshold range as the datum result.
                            case DatumOperationType.OUTSIDE_RANGE_COUNT:
                                // Based on image source decide to use the amplitude or distance data...
                                if (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                                {
                                    pixelValue = aPoint.FilteredAmplitude;
                                }
                                else if (inputs.ImageSource == ImageSourceType.CORRECTED_Zmm)
                                {
                                    pixelValue = aPoint.FilteredZ;
                                }

                                // Check to see if the value at this point lies within the lower and upper threshold.
                                if (pixelValue < inputs.LowerThreshold || pixelValue > inputs.UpperThreshold)
                                {
                                    // Here PASSED means outside the thresholds, the inverse of the
                                    // inside range marking.
                                    results.Annotations.SetPixelState(ix, iy, DatumROIAnnotationState.STATE_PIXEL_PASSED);
                                }
                                else
                                {
                                    results.Annotations.SetPixelState(ix, iy, DatumROIAnnotationState.STATE_PIXEL_FAILED);
                                }
                                break;

                            // Compute the number of valid pixels that are within the ROI region.
                            case DatumOperationType.VALID_PIXEL_COUNT:
                                // Based on image source decide to use the amplitude or distance data...
                                if (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                                {
                                    pixelValue = aPoint.FilteredAmplitude;
                                }
                                else if (inputs.ImageSource == ImageSourceType.CORRECTED_Zmm)
                                {
                                    pixelValue = aPoint.FilteredZ;
                                }

                                // Check to see if the value at this point lies within the lower and upper threshold.
                                if (pixelValue >= lowerThreshold && pixelValue <= upperThreshold)
                                {
                                    // The valid and invalid pixel cases compare against the range
                                    // from GetPossibleValueRange, not the user thresholds.
                                    results.Annotations.SetPixelState(ix, iy, DatumROIAnnotationState.STATE_PIXEL_PASSED);
                                }
                                else
                                {
                                    results.Annotations.SetPixelState(ix, iy, DatumROIAnnotationState.STATE_PIXEL_FAILED);
                                }
                                break;

                            // Compute the number of invalid pixels that are within the ROI region.
                            case DatumOperationType.INVALID_PIXEL_COUNT:
                                // Based on image source decide to use the amplitude or distance data...
                                if (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                                {
                                    pixelValue = aPoint.FilteredAmplitude;
                                }
                                else if (inputs.ImageSource == ImageSourceType.CORRECTED_Zmm)
                                {
                                    pixelValue = aPoint.FilteredZ;
                                }

                                // Check to see if the value at this point lies within the lower and upper threshold.
                                if (pixelValue < lowerThreshold || pixelValue > upperThreshold)
                                {
                                    // Here PASSED marks values outside the possible range, the
                                    // inverse of the valid pixel marking.
                                    results.Annotations.SetPixelState(ix, iy, DatumROIAnnotationState.STATE_PIXEL_PASSED);
                                }
                                else
                                {
                                    results.Annotations.SetPixelState(ix, iy, DatumROIAnnotationState.STATE_PIXEL_FAILED);
                                }
                                break;
                        }
                    }
                }

                // iy advances once per row whether or not any point in it was found.
                iy++;
            }
        }

        public static void ComputeDatum2DCircle(TOF3DLibrary.TOFCapture capture, DatumInputs inputs, DatumResults results,
            bool addToHistoryQueue)
        {
            TOF3DLibrary.TOFPoint aPoint = null;
            int startX = 0;
            int startY = 0;
            int dx = 0;
            int dy = 0;
            // SizeX is used as the radius here. For example, SizeX = 3 gives 3.49 * 3.49 = 12.18,
            // stored as 12. An offset of (3, 1) with squared distance 10 is then inside, while (3,
            // 2) at 13 is outside. Without the 0.49 the limit would be 9 and (3, 1) would drop
            // out.
            int radiusTimesRadius = Convert.ToInt32((Convert.ToSingle(inputs.ROI.SizeX + 0.49)) * (Convert.ToSingle(inputs.ROI.SizeX + 0.49)));  // "+0.49" to round up...
            int validCount = 0;
            int invalidCount = 0;
            int insideRangeCount = 0;
            int outsideRangeCount = 0;
            int pixelValue = 0;
            int requiredValidCount = 0;
            int amplitudeValue = 0;
            int zValue = 0;
            int totalValue = 0;
            int square = 0;
            int trueCount = 0;

            // Assume initial value of base state is false.
            results.BaseState = false;

            // Compute the upper left corner of the square circumscribing the circle.
            startX = inputs.ROI.CX - inputs.ROI.SizeX;
            // The scanned square runs from CX - SizeX to CX + SizeX in both axes and is 2 * SizeX
            // + 1 pixels wide. CX = 10 with SizeX = 3 scans 7 to 13.
            startY = inputs.ROI.CY - inputs.ROI.SizeX;

            // We should be looking at a square circumscribing the circle.  The square will be 2*radius by 2*radius
            // Essentially plotting a rectangle (2*radius+1) by (2*radius+1) around the square and centered at CX,CY.
            for (int jy = 0; jy < (2 * inputs.ROI.SizeX) + 1; jy++)
            {
                for (int jx = 0; jx < (2 * inputs.ROI.SizeX) + 1; jx++)
                {
                    dx = startX + jx;
                    dy = startY + jy;

                    // Calculate the square distance from the center point...
                    square = (dx - inputs.ROI.CX) * (dx - inputs.ROI.CX) + (dy - inputs.ROI.CY) * (dy - inputs.ROI.CY);

                    // Pixels outside the disc are skipped entirely and are not counted as invalid,
                    // so every count below covers the disc only.
                    if (square <= radiusTimesRadius)
                    {
                        trueCount++;

                        // Get the TOF point from the tof capture...
                        aPoint = capture.GetPoint(dx, dy, false, false);

                        // See if we got a valid point...
                        if (aPoint != null)
                        {
                            // We have a valid point...
                            amplitudeValue = aPoint.FilteredAmplitude;
                            // Validity, folding and pass rules below match the rectangle; only the
                            // set of pixels differs.
                            zValue = aPoint.FilteredZ;

                            // Based on image source decide to use the amplitude or distance data...
                            pixelValue = (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE) ? amplitudeValue : zValue;

                            // Check if either one of the image data is 0, in which case the pixel is invalid.
                            if (amplitudeValue > 0 && zValue > 0)
                            {
                                // The point is valid...
                                validCount++;

                                totalValue += pixelValue;

                                // Check to see if the value at this point lies within the lower and upper threshold.
                                if (pixelValue >= inputs.LowerThreshold && pixelValue <= inputs.UpperThreshold)
                                {
                                    // The value is within the range...
                                    insideRangeCount++;
                                }

                                // Its outside the range.
                                else
                                {
                                    outsideRangeCount++;
                                }
                            }

                            // The point is invalid...
                            else
                            {
                                invalidCount++;
                            }
                        }

                        // The point was not valid...
                        else
                        {
                            // A null point inside the disc counts as invalid.
                            invalidCount++;
                        }
                    }
                }
            }

            // Perform operation depending on datum operation type...
            switch (inputs.DatumOperation)
            {
                // Calculate the average value of the points within the ROI as the datum result.
                // Note that invalid pixels are not included in the overall average calc.
                case DatumOperationType.AVERAGE:
                    requiredValidCount = Convert.ToInt32(Math.Round(trueCount * inputs.MinimumValidPixelsPercent / 100.0));
                    // If the total valid pixel count is above the required count, then compute the average...
                    if (validCount > 0 && validCount >= requiredValidCount)
                    {
                        // We have valid pixels.
                        results.Result = totalValue / validCount;

                        // Check to see if the result lies within the min and max passing range.
                        if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                        {
                                results.BaseState = true;
                        }
                    }

                    // We don't have enough valid pixels to calculate the average...
                    else
                    {
                        results.Result = -1;
                    }
                    break;

                // Calculate how many pixels are within the threshold range as the datum result.
                case DatumOperationType.INSIDE_RANGE_COUNT:
                    // Datums can optionally decide whether invalid pixels should be counted in the final pixel result count or not.
                    // This datum type counts the invalid pixels.
                    if (inputs.IncludeInvalidPixels)
                    {
                        // Invalid pixels inside the disc are added to the in-range count.
                        insideRangeCount += invalidCount;
                    }

                    results.Result = insideRangeCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate how many pixels are outside the threshold range as the datum result.
                case DatumOperationType.OUTSIDE_RANGE_COUNT:
                    // Datums can optionally decide whether invalid pixels should be counted in the final pixel result count or not.
                    // This datum type counts the invalid pixels.
                    if (inputs.IncludeInvalidPixels)
                    {
                        // Invalid pixels inside the disc are added to the out-of-range count.
                        outsideRangeCount += invalidCount;
                    }

                    results.Result = outsideRangeCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate how many valid pixels are within the ROI as the datum result.
                case DatumOperationType.VALID_PIXEL_COUNT:
                    // This counts pixels in the disc with amplitude and Z above zero, with no
                    // threshold test.
                    results.Result = validCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate how many invalid pixels are within the ROI as the datum result.
                case DatumOperationType.INVALID_PIXEL_COUNT:
                    // This count covers null points and zero readings inside the disc only.
                    results.Result = invalidCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate the overlap between the master exclusion mask.
                case DatumOperationType.EXCLUSION_MASK_2D:
                    // Datums can optionally decide whether invalid pixels should be counted in the final pixel result count or not.
                    // This datum type counts the invalid pixels.
                    if (inputs.IncludeInvalidPixels)
                    {
                        // This is computed exactly as INSIDE_RANGE_COUNT.
                        insideRangeCount += invalidCount;
                    }

                    results.Result = insideRangeCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Datum type is unknown or disabled.
                case DatumOperationType.DISABLED:
                // 3D operations land here for a circle and give -1 and false.
                default:
                    results.BaseState = false;
                    results.Result = -1;
                    break;
            }

            // Sometimes history need to be updated using this call (bubble, alignment where there's no live banner with history queue manipulations).
            if(addToHistoryQueue)
			{
                // History gets the final Result, including -1.
                results.ResultHistoryList.Add(results.Result);
            }
        }

        /// <summary>
        /// Set the results for the various pixels contained inside a bitmap and yellow during editing.
        /// </summary>
        /// <param name="tofCapture"></param>
        /// <param name="inputs"></param>
        /// <param name="results"></param>
        public static void AnnotateDatum2DCircle(TOF3DLibrary.TOFCapture tofCapture,
            DatumInputs inputs, DatumResults results)
        {
	        // Columns and rows run from Start to Start + WidthX + 1 inclusive, using WidthX for
	        // both axes since the box is square. StartX = 7 with WidthX = 7 scans 7 to 15.
	        // Positions that fail the radius test are left unmarked.
	        int endX = results.Annotations.StartX + results.Annotations.WidthX + 1;
	        int endY = results.Annotations.StartY + results.Annotations.WidthX + 1;
	        // col and row index the annotation grid from 0 at StartX and StartY. They advance for
	        // every scanned position, including ones outside the disc.
	        int row = 0;
	        int col = 0;
	        int lowerThreshold = 0;
	        int upperThreshold = 0;
            // The radius comes from Annotations.Radius rather than ROI.SizeX, and the product is
            // taken in double. Radius = 3 gives 12.18 rounded to 12, the same limit the compute
            // path uses when SizeX is 3.
            int radiusTimesRadius = Convert.ToInt32((results.Annotations.Radius + 0.49) * (results.Annotations.Radius + 0.49));  // "+0.49" to round up...
            int square = 0;
            int trueCount = 0;
            short pixelValue = 0;

            TOF3DLibrary.TOFPoint aPoint = null;

            // If we can't figure out the possible value range of datum inputs then leave...
            if (inputs.GetPossibleValueRange(ref lowerThreshold, ref upperThreshold) == false)
            {
                // Leaving early keeps the existing pixel states.
                return;
            }

            row = 0;
            col = 0;
            for (int yy = results.Annotations.StartY; yy <= endY; yy++)
            {
                col = 0;
                for (int xx = results.Annotations.StartX; xx <= endX; col++, xx++)
                {
                    // Calculate the square distance from the center point...
                    square = (xx - inputs.ROI.CX) * (xx - inputs.ROI.CX) + (yy - inputs.ROI.CY) * (yy - inputs.ROI.CY);

                    if (square <= radiusTimesRadius)
                    {
                        trueCount++;

                        // Get the TOF point from the tof capture...
                        aPoint = tofCapture.GetPoint(xx, yy, false, false);

                        // Did we get the point...
                        if (aPoint != null)
                        {
                            // Only the four count operations mark pixels; the other operations and
                            // null points leave the state unchanged.
                            switch (inputs.DatumOperation)
                            {
                                case DatumOperationType.DISABLED:
                                    break;

                                case DatumOperationType.EXCLUSION_MASK_2D:
                                    break;

                                case DatumOperationType.EXCLUSION_MASK_3D:
                                    break;

                                case DatumOperationType.AVERAGE:
                                    break;

                                // Compute the number of pixels that are within the threshold range as the datum result.
                                case DatumOperationType.INSIDE_RANGE_COUNT:
                                    // Based on image source decide to use the amplitude or distance data...
                                    if (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                                    {
                                        pixelValue = aPoint.FilteredAmplitude;
                                    }
                                    else if (inputs.ImageSource == ImageSourceType.CORRECTED_Zmm)
                                    {
                                        pixelValue = aPoint.FilteredZ;
                                    }

                                    // Check to see if the value at this point lies within the lower and upper threshold.
                                    if (pixelValue >= inputs.LowerThreshold && pixelValue <= inputs.UpperThreshold)
                                    {
                                        // The test uses the user thresholds, as in the rectangle
                                        // marking.
                                        results.Annotations.SetPixelState(col, row, DatumROIAnnotationState.STATE_PIXEL_PASSED);
                                        trueCount++;
                                    }
                                    else
                                    {
                                        results.Annotations.SetPixelState(col, row, DatumROIAnnotationState.STATE_PIXEL_FAILED);

                                    }
                                    break;

                                // Compute the number of pixels that are outside the threshold range as the datum result.
                                case DatumOperationType.OUTSIDE_RANGE_COUNT:
                                    // Based on image source decide to use the amplitude or distance data...
                                    if (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                                    {
                                        pixelValue = aPoint.FilteredAmplitude;
                                    }
                                    else if (inputs.ImageSource == ImageSourceType.CORRECTED_Zmm)
                                    {
                                        pixelValue = aPoint.FilteredZ;
                                    }

                                    // Check to see if the value at this point lies within the lower and upper threshold.
                                    if(pixelValue < inputs.LowerThreshold || pixelValue > inputs.UpperThreshold)
                                    {
                                        // PASSED means outside the user thresholds.
                                        results.Annotations.SetPixelState(col, row, DatumROIAnnotationState.STATE_PIXEL_PASSED);
                                    }
                                    else
                                    {
                                        results.Annotations.SetPixelState(col, row, DatumROIAnnotationState.STATE_PIXEL_FAILED);

                                    }
                                    break;

                                // Compute the number of valid pixels that are within the ROI region.
                                case DatumOperationType.VALID_PIXEL_COUNT:
                                    // Based on image source decide to use the amplitude or distance data...
                                    if (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                                    {
                                        pixelValue = aPoint.FilteredAmplitude;
                                    }
                                    else if (inputs.ImageSource == ImageSourceType.CORRECTED_Zmm)
                                    {
                                        pixelValue = aPoint.FilteredZ;
                                    }

                                    // Check to see if the value at this point lies within the lower and upper threshold.
                                    if (pixelValue >= lowerThreshold && pixelValue <= upperThreshold)
                                    {
                                        // The test uses the possible value range, not the user
                                        // thresholds.
                                        results.Annotations.SetPixelState(col, row, DatumROIAnnotationState.STATE_PIXEL_PASSED);
                                    }
                                    else
                                    {
                                        results.Annotations.SetPixelState(col, row, DatumROIAnnotationState.STATE_PIXEL_FAILED);
                                    }
                                    break;

                                // Compute the number of invalid pixels that are within the ROI region.
                                case DatumOperationType.INVALID_PIXEL_COUNT:
                                    // Based on image source decide to use the amplitude or distance data...
                                    if (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                                    {
                                        pixelValue = aPoint.FilteredAmplitude;
                                    }
                                    else if (inputs.ImageSource == ImageSourceType.CORRECTED_Zmm)
                                    {
                                        pixelValue = aPoint.FilteredZ;
                                    }

                                    // Check to see if the value at this point lies within the lower and upper threshold.
                                    if (pixelValue < lowerThreshold || pixelValue > upperThreshold)
                                    {
                                        // PASSED means outside the possible value range.
                                        results.Annotations.SetPixelState(col, row, DatumROIAnnotationState.STATE_PIXEL_PASSED);
                                    }
                                    else
                                    {
                                        results.Annotations.SetPixelState(col, row, DatumROIAnnotationState.STATE_PIXEL_FAILED);
                                    }
                                    break;
                            }
                        }
                    }
                }

                // row advances once per scanned row, including rows that lie entirely outside the
                // disc.
                row++;
            }
        }

        /// <summary>
        /// Compute the datum result for the specified 3D rectangular ROI.
        /// </summary>
        /// <param name="capture"></param>
        /// <param name="inputs"></param>
        /// <param name="results"></param>
        public static void ComputeDatum3D(TOF3DLibrary.TOFCapture capture, DatumInputs inputs, DatumResults results,
            bool addToHistoryQueue)
        {
            int validCount = 0;
            int insideRangeCount = 0;
            int outsideRangeBackgroundCount = 0;
            int outsideRangeCount = 0;
            int outsideRangeForegroundCount = 0;
            int requiredValidCount = 0;
            int amplitudeValue = 0;
            int xValue = 0;
            int yValue = 0;
            int zValue = 0;
            int pixelValue = 0;
            int totalValue = 0;

            // Distance, in mm, for which a pixel is considered "background" from the threshold range...
            int validBackgroundMargin = 5;

            // User's perspective box range specified by center and width...
            int minXValue = inputs.ROI.CX - ((inputs.ROI.SizeX / 2));
            int minYValue = inputs.ROI.CY - ((inputs.ROI.SizeY / 2));
            int maxXValue = inputs.ROI.CX + ((inputs.ROI.SizeX / 2));
            // The bounds apply to each point's own X and Y values and are inclusive: CX = 0 with
            // SizeX = 100 accepts -50 to 50. Halving truncates, so SizeX = 101 gives the same
            // bounds.
            int maxYValue = inputs.ROI.CY + ((inputs.ROI.SizeY / 2));

            // Set a default value.
            results.BaseState = false;

            // For each value in the z data array...
            for (int index = 0; index < capture.FilteredZsMM.Length; index++)
            {
                // Get filtered amplitude at pixel...
                amplitudeValue = capture.FilteredAmplitudes[index];

                // Get filtered x,y,z value at pixel...
                xValue = capture.FilteredXsMM[index];
                yValue = capture.FilteredYsMM[index];
                // All four arrays are read at the same index, so each must be at least as long as
                // FilteredZsMM, which sets the loop length.
                zValue = capture.FilteredZsMM[index];

                // Based on image source decide to use the amplitude or distance data...
                pixelValue = (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE) ? amplitudeValue : zValue;

                // Check if either one of the image data is 0, in which case the pixel is invalid...
                // Otherwise its valid.
                if (amplitudeValue > 0 && zValue > 0)
                {
                    // Its within the roi's xy boundary...
                    if ((xValue >= minXValue) && (xValue <= maxXValue) && (yValue >= minYValue) && (yValue <= maxYValue))
                    {
                        // If zvalue is less than the lower threshold then its in the "background" classification..
                        if (zValue < inputs.LowerThreshold)
                        {
                            // Classification always uses Z, even when the image source is
                            // amplitude. pixelValue only feeds the average.
                            outsideRangeBackgroundCount++;
                        }

                        // If zvalue is greater than the upper threshold then its in the "foreground" classification..
                        else if (zValue > inputs.UpperThreshold)
                        {
                            // A valid point inside the XY box falls in exactly one of background,
                            // foreground or inside range.
                            outsideRangeForegroundCount++;
                        }

                        // We matched all the criteria for inside count...
                        else
                        {
                            // The value is within the roi region...
                            validCount++;

                            // The value is within the range...
                            insideRangeCount++;

                            // validCount equals insideRangeCount in this method, because only
                            // in-range points inside the box count as valid.
                            totalValue += pixelValue;
                        }

                    }

                    // Its outside the roi xy boundary...
                    else
                    {
                        // Its outside the roi...
                        outsideRangeCount++;
                    }
                }
                else
                {
                    // The point is invalid (i.e. no photons received), so we don't count it.

                    // This is technically not true.  All points within the ROI boundaries should be considered valid
                    // because we don't really know whether its invalid yet.  There are two cases when valid_point/invalid_point counting
                    // should be done in this datum.
                    // a) Case A: If the user used the X,Y,Z sliders in the UI to specify the ROI to monitor, then obviously
                    // points that lie within the "boundaries" of that ROI specified must be validpoints.  It can't be invalid points.
                    // Why?  Because the UI is representing the coordinates of the "valid" points received by the sensor and
                    // isn't meant to be inaccurate.  The UI mapped the points x=0 to 64, y=0 to 64, z=0 to 255
                    // a) Case B: If the user right clicked on the grayscale image and told the datum to learn the parameters from a specific
                    // point on the screen, then the minx,miny and maxx,maxy values for x and y, will not line up exactly
                    // to some valid points.  But wouldn't it always be "good" for example, if the user clicked on the sensor screen and
                    // received a distance value of 500 mm at point x=30, y=40, then for it to mean that the x and y band ROI validcount
                    // would automatically be met.  If the pixel at x=30,y=40 wasn't receiving any photons returned, then how can it be good?
                    // Using the x and y values as ROI boundaries is thus not very useful in this case.  Its much more simpler to consider
                    // any detected nonreturning pixel as a invalidpixel count that should be keep track of for this datum.
                }
            }

            // Perform operation depending on datum operation type...
            switch (inputs.DatumOperation)
            {
                // Calculate the average value of the points within the ROI as the datum result.
                // Note that invalid pixels are not included in the overall average calc.
                case DatumOperationType.AVERAGE:
                    // This uses the same rounding and truncation as the 2D average, with the
                    // required count taken from SizeX * SizeY.
                    requiredValidCount = Convert.ToInt32(Math.Round(inputs.ROI.SizeX * inputs.ROI.SizeY * inputs.MinimumValidPixelsPercent / 100.0));
                    // If the total valid pixel count is above the required count, then compute the average...
                    if (validCount > 0 && validCount >= requiredValidCount)
                    {
                        // We have valid pixels.
                        results.Result = totalValue/validCount;

                        // Check to see if the result lies within the min and max passing range.
                        if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                        {
                            results.BaseState = true;
                        }
                    }

                    // We don't have enough valid pixels to calculate the average...
                    else
                    {
                        results.Result = -1;
                    }
                    break;

                // Calculate how many pixels are within the threshold range as the datum result.
                case DatumOperationType.INSIDE_RANGE_COUNT:
                    results.Result = insideRangeCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate how many pixels are outside the threshold range as the datum result.
                case DatumOperationType.OUTSIDE_RANGE_COUNT:
                    // This sums valid points outside the XY box with in-box points below and above
                    // the Z thresholds. Points with zero amplitude or Z are in none of these
                    // counts.
                    results.Result = outsideRangeCount + outsideRangeBackgroundCount + outsideRangeForegroundCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate how many valid pixels are within the ROI as the datum result.
                case DatumOperationType.VALID_PIXEL_COUNT:
                    results.Result = validCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate how many invalid pixels are within the ROI as the datum result.
                case DatumOperationType.INVALID_PIXEL_COUNT:
                    // This datum type has not been implemented...
                    results.Result = -1;
                    // Points with zero amplitude or Z are never counted in this method, so this
                    // operation always reports -1 and false.
                    results.BaseState = false;
                    break;

                // Calculate the overlap between the master exclusion mask.
                case DatumOperationType.EXCLUSION_MASK_3D:
                    // EXCLUSION_MASK_3D reports the same count as INSIDE_RANGE_COUNT.
                    results.Result = insideRangeCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;

                // Calculate the total size of front or background objects within the ROI.
                case DatumOperationType.BOX_DETECTION_3D:
                    // This counts in-box points within the Z thresholds plus those below
                    // LowerThreshold, leaving out those above UpperThreshold.
                    results.Result = insideRangeCount + outsideRangeBackgroundCount;

                    // Check to see if the result lies within the min and max passing range.
                    if ((results.Result >= inputs.MinimumPassingResult) && (results.Result <= inputs.MaximumPassingResult))
                    {
                        results.BaseState = true;
                    }

                    // Base state is false.
                    break;


                // Datum type is unknown or disabled.
                case DatumOperationType.DISABLED:
                // EXCLUSION_MASK_2D falls here for a 3D ROI and gives -1 and false.
                default:
                    results.BaseState = false;
                    results.Result = -1;
                    break;
            }

            // Sometimes history need to be updated using this call (bubble, alignment where there's no live banner with history queue manipulations).
            if (addToHistoryQueue)
            {
                // History gets the final Result, including -1.
                results.ResultHistoryList.Add(results.Result);
            }
        }

        /// <summary>
        /// Seperate function in case we want to keep the history save process independent of the ComputeDatum.
        /// </summary>
        public static void UpdateDatumState(DatumInputs inputs, DatumResults results)
        {
            // This turns BaseState into LatchedState with a countdown in each direction.
            // DebounceOFFToON and DebounceONtoOFF hold -1 while idle and the remaining count while
            // a change is pending.
            bool flip = false;      // flip means whether the latched state changes...
            bool newState = false;

            // This reads the BaseState left by the last compute call, so it must run after that
            // call for the same frame. Calling it twice per frame advances a pending countdown
            // twice.
            newState = results.BaseState;

            // Check if the result state is to be inverted...
            if (inputs.InvertResult)
            {
                // Inversion is applied before the comparison, so LatchedState holds the inverted
                // sense and the countdowns run against it.
                newState = !newState;
            }

            // Has the state changed?
            if (newState != results.LatchedState)
            {
                // Its something new.
                flip = true;
            }

            // Continue only if the state changed...
            if (!flip)
            {
                // This early return leaves any running countdown untouched. A sample that agrees
                // with the latch pauses a pending change rather than restarting it, and the next
                // disagreeing sample resumes from where the count stopped.
                return;
            }

            // The new state is ON...
            if (newState)
            {
                // The old state is OFF!
                if (!results.LatchedState)
                {
                    // With EnforceDebounce false the latch follows the new state on the same call
                    // and the countdown is cleared.
                    if (EnforceDebounce == true)
                    {
                        // We're seeing this state for the first time...
                        if (results.DebounceOFFToON < 0)
                        {
                            // Backup the initial value.
                            results.DebounceOFFToON = inputs.DebounceOFFtoONStart;
                        }

                        // Count down the debounce...
                        else
                        {
                            // The first disagreeing call only loads the start value. With
                            // DebounceOFFtoONStart = 3 the calls load 3 and then count 2, 1, 0, so
                            // the latch turns on at the fourth consecutive disagreeing call. A
                            // start of 0 or below never latches: the count drops below zero and is
                            // reloaded on the next call.
                            results.DebounceOFFToON--;

                            // Debounce complete, set the state to on...
                            if (results.DebounceOFFToON == 0)
                            {
                                // Reset countdown for next time...
                                results.LatchedState = true;
                                // Going back to -1 makes the next change in this direction start
                                // with a fresh load of the start value.
                                results.DebounceOFFToON = -1;
                            }
                        }
                    }
                    else
                    {
                        // Decision to change made earlier (above lines)
                        results.LatchedState = true;
                        results.DebounceOFFToON = -1;
                    }
                }
                else
                {
                    // The states and flip don't agree...
                    // This should not happen...
                    results.DebounceOFFToON = -1;
                }
            }

            // The new state is OFF
            else
            {
                // The old state is ON!
                if (results.LatchedState)
                {
                    if (EnforceDebounce)
                    {
                        // We're seeing this state for the first time...
                        if (results.DebounceONtoOFF < 0)
                        {
                            // Backup the initial value.
                            results.DebounceONtoOFF = inputs.DebounceONtoOFFStart;
                        }

                        // Count down the debounce...
                        else
                        {
                            // This is the same countdown as OFF to ON, using DebounceONtoOFFStart.
                            // A start of 2 latches off on the third consecutive disagreeing call.
                            results.DebounceONtoOFF--;

                            // Debounce complete, set the state to off...
                            if (results.DebounceONtoOFF == 0)
                            {
                                // Reset countdown for next time...
                                results.LatchedState = false;
                                results.DebounceONtoOFF = -1;
                            }
                        }
                    }
                    else
                    {
                        // Decision to change made earlier (above lines).
                        results.LatchedState = false;
                        results.DebounceONtoOFF = -1;
                    }
                }
                else
                {
                    // We just cleared the debounce OFF to ON...
                    results.DebounceONtoOFF = -1;
                }
            }
        }

        /// <summary>
        /// Returns a string given a datum type.
        /// </summary>
        public static string DatumTypeToString(ImageSourceType datumType)
        {
            // Unknown values return a placeholder name rather than throwing.
            switch (datumType)
            {
                case ImageSourceType.CORRECTED_AMPLITUDE:
                    {
                        return "CorrectedAmplitude";
                    }
                case ImageSourceType.CORRECTED_Zmm:
                    {
                        return "CorrectedZmm";
                    }
                default:
                    {
                        return "UnknownDatumType";
                    }
            }
        }

        /// <summary>
        /// Returns a string given a datum roi type.
        /// </summary>
        public static string DatumROITypeToString(ROIType roiType)
        {
            // Unknown values return a placeholder name rather than throwing.
            switch (roiType)
            {
                case ROIType.Circle2D:
                    {
                        return "Circle2D";
                    }
                case ROIType.Rectangle2D:
                    {
                        return "Rectangle2D";
                    }
                case ROIType.Rectangle3D:
                    {
                        return "Rectangle3D";
                    }
                default:
                    {
                        return "UnknownROIType";
                    }
            }
        }

        /// <summary>
        /// Returns a string given a datum method type.
        /// </summary>
        public static string DatumMethodTypeToString(DatumOperationType methodType)
        {
            // Unknown values return a placeholder name rather than throwing.
            switch (methodType)
            {
                case DatumOperationType.AVERAGE:
                    {
                        return "Average";
                    }
                case DatumOperationType.INSIDE_RANGE_COUNT:
                    {
                        return "InsideRangeCount";
                    }
                case DatumOperationType.OUTSIDE_RANGE_COUNT:
                    {
                        return "OutsideRangeCount";
                    }
                case DatumOperationType.VALID_PIXEL_COUNT:
                    {
                        return "ValidPixelCount";
                    }
                case DatumOperationType.INVALID_PIXEL_COUNT:
                    {
                        return "InvalidPixelCount";
                    }
                case DatumOperationType.EXCLUSION_MASK_2D:
                    {
                        return "ExclusionMask2D";
                    }
                case DatumOperationType.EXCLUSION_MASK_3D:
                    {
                        return "ExclusionMask3D";
                    }
                case DatumOperationType.BOX_DETECTION_3D:
                    {
                        return "BoxDetection3D";
                    }
                default:
                    {
                        return "UnknownMethodType";
                    }
            }
        }

        /// <summary>
        /// Returns an int given a datum type.
        /// </summary>
        public static int DatumImageSourceTypeToInt(ImageSourceType datumType)
        {
            // These codes must stay paired with DatumImageSourceTypeFromInt. An unknown type gives
            // 0, which reads back as CORRECTED_AMPLITUDE.
            switch (datumType)
            {
                case ImageSourceType.CORRECTED_AMPLITUDE:
                    {
                        return 0x66;
                    }
                case ImageSourceType.CORRECTED_Zmm:
                    {
                        return 0x70;
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Returns an int given a datum roi type.
        /// </summary>
        public static int DatumROITypeToInt(ROIType roiType)
        {
            // These codes are paired with DatumROITypeFromInt, and 0 for an unknown type reads
            // back as Rectangle2D. The same numbers appear in the method table, so a code only has
            // meaning together with the table it came from.
            switch (roiType)
            {
                case ROIType.Rectangle2D:
                    {
                        return 0x64;
                    }
                case ROIType.Circle2D:
                    {
                        return 0x65;
                    }
                case ROIType.Rectangle3D:
                    {
                        return 0xC8;
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Returns an int given a datum method type.
        /// </summary>
        public static int DatumMethodTypeToInt(DatumOperationType methodType)
        {
            // These codes are paired with DatumMethodTypeFromInt. DISABLED and unknown types give
            // 0, which reads back as DISABLED.
            switch (methodType)
            {
                case DatumOperationType.AVERAGE:
                    {
                        return 0x64;
                    }
                case DatumOperationType.INSIDE_RANGE_COUNT:
                    {
                        return 0xA;
                    }
                case DatumOperationType.OUTSIDE_RANGE_COUNT:
                    {
                        return 0xB;
                    }
                case DatumOperationType.VALID_PIXEL_COUNT:
                    {
                        return 0x14;
                    }
                case DatumOperationType.INVALID_PIXEL_COUNT:
                    {
                        return 0x15;
                    }
                case DatumOperationType.EXCLUSION_MASK_2D:
                    {
                        return 0x32;
                    }
                case DatumOperationType.EXCLUSION_MASK_3D:
                    {
                        return 0x3C;
                    }
                case DatumOperationType.BOX_DETECTION_3D:
                    {
                        return 0xC8;
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Returns a datum type given an int.
        /// </summary>
        public static ImageSourceType DatumImageSourceTypeFromInt(int numericValue)
        {
            // Any unlisted number, including 0, becomes CORRECTED_AMPLITUDE rather than an error.
            switch (numericValue)
            {
                case 0x66:
                    {
                        return ImageSourceType.CORRECTED_AMPLITUDE;
                    }
                case 0x70:
                    {
                        return ImageSourceType.CORRECTED_Zmm;
                    }
                default:
                    {
                        return ImageSourceType.CORRECTED_AMPLITUDE;
                    }
            }
        }

        /// <summary>
        /// Returns a datum roi type given an int.
        /// </summary>
        public static ROIType DatumROITypeFromInt(int numericValue)
        {
            // Any unlisted number, including 0, becomes Rectangle2D.
            switch (numericValue)
            {
                case 0x64:
                    {
                        return ROIType.Rectangle2D;
                    }
                case 0x65:
                    {
                        return ROIType.Circle2D;
                    }
                case 0xC8:
                    {
                        return ROIType.Rectangle3D;
                    }
                default:
                    {
                        return ROIType.Rectangle2D;
                    }
            }
        }

        /// <summary>
        /// Returns a datum method type given an int.
        /// </summary>
        public static DatumOperationType DatumMethodTypeFromInt(int numericValue)
        {
            // Any unlisted number becomes DISABLED, which every compute method turns into a Result
            // of -1 and a false BaseState.
            switch (numericValue)
            {
                case 0x64:
                    {
                        return DatumOperationType.AVERAGE;
                    }
                case 0xA:
                    {
                        return DatumOperationType.INSIDE_RANGE_COUNT;
                    }
                case 0xB:
                    {
                        return DatumOperationType.OUTSIDE_RANGE_COUNT;
                    }
                case 0x14:
                    {
                        return DatumOperationType.VALID_PIXEL_COUNT;
                    }
                case 0x15:
                    {
                        return DatumOperationType.INVALID_PIXEL_COUNT;
                    }
                case 0x32:
                    {
                        return DatumOperationType.EXCLUSION_MASK_2D;
                    }
                case 0x3C:
                    {
                        return DatumOperationType.EXCLUSION_MASK_3D;
                    }
                case 0xC8:
                    {
                        return DatumOperationType.BOX_DETECTION_3D;
                    }
                default:
                    {
                        return DatumOperationType.DISABLED;
                    }
            }
        }
    }
}

namespace TOF3DLibrary
{
    public partial class TOF3DInterface
    {
        /// <summary>
        /// These methods provide buffer copies of the requested data arrays in the last TOFCapture acquired.
        /// </summary>
        public short[] GetLiveCaptureRawAmplitudes(string descriptorID)
        {
            TOFSensor tofSensor;
            TOFCapture tofCapture;
            // On any failure a one-element array is returned, not null, so callers must check the
            // length rather than test for null.
            short[] amplitudes = new short[1];


            // synchronize access to the _LiveImage private resources

            if (_ActiveRequest)
            {
                return amplitudes;
            }

            // do a quick lookup of the tofSensor ptr

            tofSensor = LookupSensor(descriptorID);
            if (tofSensor == null)
            {
                return amplitudes; // failed
            }

            tofCapture = tofSensor.LatestCapture;
            if (tofCapture == null)
            {
                return amplitudes; // failed
            }

            // get the values

            amplitudes = new short[tofCapture.RawAmplitudes.Length];
            // The data is copied so the caller's array is not affected when the sensor replaces or
            // changes its latest capture.
            System.Array.Copy(tofCapture.RawAmplitudes, amplitudes, tofCapture.RawAmplitudes.Length);

            return amplitudes;
        }

        /// <summary>
        /// Same contract as the amplitude getter: on failure a one-element array is returned,
        /// otherwise a copy of the latest capture's distances.
        /// </summary>
        public short[] GetLiveCaptureRawDistances(string descriptorID)
        {
            TOFSensor tofSensor;
            TOFCapture tofCapture;
            short[] distances = new short[1];


            // synchronize access to the _LiveImage private resources

            if (_ActiveRequest)
            {
                return distances;
            }

            // do a quick lookup of the tofSensor ptr

            tofSensor = LookupSensor(descriptorID);
            if (tofSensor == null)
            {
                return distances; // failed
            }

            tofCapture = tofSensor.LatestCapture;
            if (tofCapture == null)
            {
                return distances; // failed
            }

            // get the values

            distances = new short[tofCapture.RawDistancesMM.Length];
            System.Array.Copy(tofCapture.RawDistancesMM, distances, tofCapture.RawDistancesMM.Length);

            return distances;
        }

        public short[] GetLiveCaptureFilteredAmplitudes(string descriptorID)
        {
            TOFSensor tofSensor;
            TOFCapture tofCapture;
            short[] amplitudes = new short[1];


            // synchronize access to the _LiveImage private resources

            if (_ActiveRequest)
            {
                return amplitudes;
            }

            // do a quick lookup of the tofSensor ptr

            tofSensor = LookupSensor(descriptorID);
            if (tofSensor == null)
            {
                return amplitudes; // failed
            }

            tofCapture = tofSensor.LatestCapture;
            if (tofCapture == null)
            {
                return amplitudes; // failed
            }

            // get the values

            amplitudes = new short[tofCapture.FilteredAmplitudes.Length];
            System.Array.Copy(tofCapture.FilteredAmplitudes, amplitudes, tofCapture.FilteredAmplitudes.Length);

            return amplitudes;
        }

        /// <summary>
        /// Same one-element-on-failure contract applies to the X, Y and Z getters.
        /// </summary>
        public short[] GetLiveCaptureFilteredX(string descriptorID)
        {
            TOFSensor tofSensor;
            TOFCapture tofCapture;
            short[] xValues = new short[1];


            // synchronize access to the _LiveImage private resources

            if (_ActiveRequest)
            {
                return xValues;
            }

            // do a quick lookup of the tofSensor ptr

            tofSensor = LookupSensor(descriptorID);
            if (tofSensor == null)
            {
                return xValues; // failed
            }

            tofCapture = tofSensor.LatestCapture;
            if (tofCapture == null)
            {
                return xValues; // failed
            }

            // get the values

            xValues = new short[tofCapture.FilteredXsMM.Length];
            System.Array.Copy(tofCapture.FilteredXsMM, xValues, tofCapture.FilteredXsMM.Length);

            return xValues;
        }

        public short[] GetLiveCaptureFilteredY(string descriptorID)
        {
            TOFSensor tofSensor;
            TOFCapture tofCapture;
            short[] yValues = new short[1];


            // synchronize access to the _LiveImage private resources

            if (_ActiveRequest)
            {
                return yValues;
            }

            // do a quick lookup of the tofSensor ptr

            tofSensor = LookupSensor(descriptorID);
            if (tofSensor == null)
            {
                return yValues; // failed
            }

            tofCapture = tofSensor.LatestCapture;
            if (tofCapture == null)
            {
                return yValues; // failed
            }

            // get the values

            yValues = new short[tofCapture.FilteredYsMM.Length];
            System.Array.Copy(tofCapture.FilteredYsMM, yValues, tofCapture.FilteredYsMM.Length);

            return yValues;
        }

        public short[] GetLiveCaptureFilteredZ(string descriptorID)
        {
            TOFSensor tofSensor;
            TOFCapture tofCapture;
            short[] zValues = new short[1];


            // synchronize access to the _LiveImage private resources

            if (_ActiveRequest)
            {
                return zValues;
            }

            // do a quick lookup of the tofSensor ptr

            tofSensor = LookupSensor(descriptorID);
            if (tofSensor == null)
            {
                return zValues; // failed
            }

            tofCapture = tofSensor.LatestCapture;
            if (tofCapture == null)
            {
                return zValues; // failed
            }

            // get the values

            zValues = new short[tofCapture.FilteredZsMM.Length];
            System.Array.Copy(tofCapture.FilteredZsMM, zValues, tofCapture.FilteredZsMM.Length);

            return zValues;
        }

        /// <summary>
        /// Returns an error code and leaves the readable result in _ActiveResponseText: the focus
        /// value formatted to two decimals on success, or an error description otherwise.
        /// </summary>
        private int ParseCommandDUTFOCUSGETVALUE(TOFSensor sensor, bool useMTF, int temporalDepth, int roiAngleDegrees, bool showPlots)
        {
            TOFCapture tofCapture;
            string errorString = "";
            float contrast = 0.0F;

            // A temporal capture built from temporalDepth frames is used here, unlike the Get
            // methods, which read LatestCapture directly.
            tofCapture = sensor.ComputeTemporalCapture(temporalDepth);
            if (tofCapture == null)
            {
                _ActiveResponseText = "Error creating temporal capture";
                return ERROR_DUT_FOCUS_GET_VALUE_IMAGE_BUFFER_EMPTY;
            }

            // verify necessary data packages are available

            if (!tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES))
            {
                _ActiveResponseText = "Requested data package not available";
                return ERROR_DUT_FOCUS_GET_VALUE_IMAGE_BUFFER_MISSING_RAW_A;
            }

            // Compute focus mean using rectangular ROI

            int left = System.Convert.ToInt32(sensor.FocusCenterX - (sensor.FocusWidth / 2.0));
            int top = System.Convert.ToInt32(sensor.FocusCenterY - (sensor.FocusHeight / 2.0));
            int right = left + sensor.FocusWidth;
            int bottom = top + sensor.FocusHeight;

            if (useMTF)
            {
                if (!MATLABComputeMTF(tofCapture,
                                        left,
                                        top,
                                        sensor.FocusWidth,
                                        sensor.FocusHeight,
                                        roiAngleDegrees,
                                        showPlots,
                                        ref contrast,
                                        ref errorString))
                {
                    _ActiveResponseText = "DUT GET FOCUS.MTF Error (" + errorString + ")";
                    return ERROR_DUT_FOCUS_GET_VALUE_COMPUTE_MATLAB_MTF_FAILED;
                }
                _ActiveResponseText = string.Format("{0:F2}", contrast);
            }
            else
            {
                float contrastAmplitude = 0.0F;
                float contrastMean = 0.0F;
                Int32MaxArray mostFrequentValues = new Int32MaxArray();
                if (!tofCapture.ComputeRectangularFocusValue(left,
                                                            top,
                                                            right,
                                                            bottom,
                                                            sensor.FocusStepSize,
                                                            ValueSelectionType.AMPLITUDE, // hardcoded value
                                                            false, // hardcoded value
                                                            mostFrequentValues,
                                                            false, // hardcoded value
                                                            false, // hardcoded value
                                                            ref contrast,
                                                            ref contrastAmplitude,
                                                            ref contrastMean))
                {
                    _ActiveResponseText = "CONTRAST Focus Failed";
                    return ERROR_DUT_FOCUS_GET_VALUE_COMPUTE_CONTRAST_FAILED;
                }

                // for display crosshairs

                _FocusROILeft = left;
                _FocusROITop = top;
                _FocusROIWidth = sensor.FocusWidth;
                _FocusROIHeight = sensor.FocusHeight;

                _ActiveResponseText = string.Format("{0:F2}", contrast);
            }

            return COMMAND_SUCCESS;
        }


        /// <summary>
        /// This method provides new amplitude data with every invocation resulting from the TOF sensor's recent hardware captures.
        /// </summary>
        public bool GetLiveFocusNumber(string descriptorID,
                                                int temporalDepth,
                                                bool showPlots,
                                                ref float focusValue,
                                                ref float focusScaleMinimum,
                                                ref float focusScaleMaximum)
        {
            TOFSensor tofSensor;
            TOFCapture tofCapture;
            string errorString = "";

            // Reset first so a failed call never leaves a stale focus value in the caller's
            // variable.
            focusValue = 0;
            // The scale range depends on which focus measure is used below: 1..40 for the MATLAB
            // MTF result, 50..100 for the contrast value. These are set before any early return,
            // so the caller always gets a range even on failure.
            focusScaleMinimum = _MATLABResourcesLoaded ? 1 : 50;
            focusScaleMaximum = _MATLABResourcesLoaded ? 40 : 100;

            // synchronize access to the _LiveImage private resources

            if (_ActiveRequest)
            {
                return false;
            }


            // do a quick lookup of the tofSensor ptr

            tofSensor = LookupSensor(descriptorID);
            if (tofSensor == null)
            {
                return false; // failed
            }


            // temporal capture generation

            tofCapture = tofSensor.ComputeTemporalCapture(temporalDepth);
            if (tofCapture == null)
            {
                return false; // failed
            }

            // verify necessary data packages are available

            if (!tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES))
            {
                return false; // failed
            }

            // Compute focus mean using rectangular ROI

            int left = System.Convert.ToInt32(tofSensor.FocusCenterX - (tofSensor.FocusWidth / 2.0));
            int top = System.Convert.ToInt32(tofSensor.FocusCenterY - (tofSensor.FocusHeight / 2.0));
            int right = left + tofSensor.FocusWidth;
            int bottom = top + tofSensor.FocusHeight;

            // MTF is used whenever the MATLAB resources are loaded; otherwise the result falls
            // back to the contrast computation.
            if (_MATLABResourcesLoaded)
            {
                if (!MATLABComputeMTF(tofCapture,
                                        left,
                                        top,
                                        tofSensor.FocusWidth,
                                        tofSensor.FocusHeight,
                                        0, // hardcoded value, only support horizontal live focus
                                        showPlots,
                                        ref focusValue,
                                        ref errorString))
                {
                    _ActiveResponseText = "LIVE MTF Focus Error (" + errorString + ")";
                    return false;
                }
            }
            else
            {
                float contrastAmplitude = 0.0F;
                float contrastMean = 0.0F;
                Int32MaxArray mostFrequentValues = new Int32MaxArray();
                if (!tofCapture.ComputeRectangularFocusValue(left,
                                                            top,
                                                            right,
                                                            bottom,
                                                            tofSensor.FocusStepSize,
                                                            ValueSelectionType.AMPLITUDE, // hardcoded value
                                                            false, // hardcoded value
                                                            mostFrequentValues,
                                                            false, // hardcoded value
                                                            false, // hardcoded value
                                                            ref focusValue,
                                                            ref contrastAmplitude,
                                                            ref contrastMean)) // contrast value placed in focusValue
                {
                    return false;
                }
            }

            // for display crosshairs

            _FocusROILeft = left;
            _FocusROITop = top;
            _FocusROIWidth = tofSensor.FocusWidth;
            _FocusROIHeight = tofSensor.FocusHeight;

            // Render the current captured amplitudes from the best capture

            _LiveImageDisplayParameters.AmplitudeLimits.Minimum = 1; // hardcoded value
            _LiveImageDisplayParameters.AmplitudeLimits.Maximum = 750;

            // Update latest FrameNumber
            _FrameNumber = tofCapture.FrameNumber;

            // The live focus render draws both the crosshairs and the focus frame;
            // RenderLiveBitmapImage turns both off.
            RenderAmplitudeImage(tofCapture,
                                        _LiveImageDisplayParameters,
                                        false, // non-filtered amplitudes
                                        true,
                                        true,
                                        true);
            return true;
        }

        /// <summary>
        /// This method initializes the _ImageBuffer and creates a WriteableBitmap resource required in other methods.  Must be called
        /// before the Render methods are used
        /// </summary>
        public void InitializeDisplayImage(int width, int height)
        {
            // Reallocate only when the byte size changes; a new width and height with the same
            // product keep the old buffer, bitmap and stored dimensions.
            bool initRequired = false;

            if (_ImageBuffer == null)
            {
                initRequired = true;
            }
            else if (_ImageBuffer.Length != width * height * 4)
            {
                initRequired = true;
            }

            if (initRequired)
            {
                _LiveImageWidth = width;
                _LiveImageHeight = height;

                // Four bytes per pixel to match the Bgr32 format of the bitmap created next.
                _ImageBuffer = new byte[width * height * 4];
                _LiveImageWriteableBitmap = new System.Windows.Media.Imaging.WriteableBitmap(
                    _LiveImageWidth, _LiveImageHeight, 90, 90, System.Windows.Media.PixelFormats.Bgr32, null);
            }


        }

        /// <summary>
        /// True for pixels on the one-pixel frame drawn just outside the focus ROI: rows top-1 and
        /// top+height, columns left-1 and left+width, including the corners. ROI pixels themselves
        /// are never marked, so the frame does not hide the measured area. For left=10, width=20
        /// the vertical edges are at x=9 and x=30.
        /// </summary>
        private bool IsFocusROIEdgePoint(int x, int y)
        {
            if ((y == _FocusROITop - 1) ||
                (y == _FocusROITop + _FocusROIHeight))
            {
                if ((x >= (_FocusROILeft - 1)) &&
                    (x <= (_FocusROILeft + _FocusROIWidth)))
                {
                    return true;
                }
            }
            if ((x == _FocusROILeft - 1) ||
                (x == _FocusROILeft + _FocusROIWidth))
            {
                if ((y >= (_FocusROITop - 1)) &&
                    (y <= (_FocusROITop + _FocusROIHeight)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks to see if the specified point is on or close to the center (centerX,centerY).  Used to render crosshairs on the live image.
        /// Both lines extend beyond the center by 6 pixels.
        /// </summary>
        private bool IsCenterCrossHairPoint(int centerX, int centerY, int x, int y)
        {
            // Each arm is three pixels thick (offset within 1) and reaches 6 pixels each side of
            // center, so the cross spans 13 pixels.
            if ((System.Math.Abs(x - centerX) <= 1) &&
                (System.Math.Abs(y - centerY) <= 6))
            {
                return true;
            }
            if ((System.Math.Abs(y - centerY) <= 1) &&
                (System.Math.Abs(x - centerX) <= 6))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This method renders a bitmap amplitude image appropriate for displaying in Excel using OLE.  The rendering is based upon
        /// the display parameters which can be modified using subsequent method calls.  However, a raw image is always available at the
        /// LiveImageByteStream.  This and the WriteableBitmap member is initialized in response to the InitializeDisplayImage() call;
        /// The PixelFormat is set to Bgr32 which requires extra computation and processing time but allows us to maintain a byte-oriented
        /// memory buffer.
        /// </summary>
        public void RenderAmplitudeImage(TOFCapture tofCapture,
                                                    DisplayParameters displayParameters,
                                                    bool showFilteredValues,
                                                    bool showInvalidData,
                                                    bool showFocusROI,
                                                    bool showCenterCrossHairs)
        {
            double rangeOfColors = displayParameters.AmplitudeLimits.Maximum - displayParameters.AmplitudeLimits.Minimum;
            double rangeMin = displayParameters.AmplitudeLimits.Minimum;
            double rangeMax = displayParameters.AmplitudeLimits.Maximum;
            double amplitude = 0.0;
            byte g = 0;
            TOFPoint point = null;
            bool isInvalid = false;
            bool isSaturated = false;
            bool isClipped = false;
            // Bgr32 stores each pixel as four bytes; these four indices walk the buffer together,
            // advancing by 4 per pixel in row-major order, so buffer offset = (y*width + x)*4. For
            // a 320-wide image, pixel (2,1) starts at byte (1*320+2)*4 = 1288.
            int Bindex = 3;
            int Gindex = 2;
            int Rindex = 1;
            int Iindex = 0;
            int centerX;
            int centerY;

            if (tofCapture == null)
            {
                return;
            }

            // ImageWidth/2 truncates for odd sizes before the conversion, so a 321-wide image
            // centers at x=160.
            centerX = System.Convert.ToInt32(tofCapture.ImageWidth / 2);
            centerY = System.Convert.ToInt32(tofCapture.ImageHeight / 2);

            // singleton initialization routine that ensures the _ImageBuffer is ready to go; if an error is thrown
            // and caught, then the _LiveImageWriteableBitmap might be in a bad state; ensure error handlers
            // reset the state of the _LiveImageWriteableBitmap and _ImageBuffer variables if the original image is to be restored;
            // otherwise, just clear the remaining problematic frameBuffer.

            InitializeDisplayImage((int)tofCapture.ImageWidth, (int)tofCapture.ImageHeight);

            // Clear only the first width*height*4 bytes; InitializeDisplayImage has just sized
            // _ImageBuffer to exactly that, so the whole buffer is zeroed before every pixel is
            // rewritten below.
            System.Array.Clear(_ImageBuffer, 0, (int)(tofCapture.ImageWidth * tofCapture.ImageHeight * 4));

            // Build the 32-bit bitmap image from the camera's 16-bit amplitude buffer data;  There are two possible views
            // of the camera's data (raw vs filtered).

            for (int y = 0; y < tofCapture.ImageHeight; y++)
            {
                for (int x = 0; x < tofCapture.ImageWidth; x++)
                {
                    point = tofCapture.GetPoint(x,
                                            y,
                                            displayParameters.HorizontalFlip,
                                            displayParameters.VerticalFlip);
                    isInvalid = false;
                    isSaturated = false;
                    isClipped = false;

                    if (showFilteredValues)
                    {
                        amplitude = point.FilteredAmplitude;
                    }
                    else
                    {
                        amplitude = point.Amplitude;
                    }

                    // 2000 is the saturation threshold; any amplitude at or above it is painted as
                    // saturated regardless of the display limits.
                    if (amplitude <= 0)  // Amplitude is less than 0 check
                    {
                        isInvalid = true;
                    }
                    else if (amplitude >= 2000) // Amplitude is saturated check
                    {
                        isSaturated = true;
                    }

                    // Clamping runs after the invalid and saturated checks, so those flags reflect
                    // the unclamped amplitude. A value at or below 0 is also clamped here but is
                    // still painted as invalid because that branch comes before the clipped one.
                    if (amplitude < rangeMin)
                    {
                        amplitude = rangeMin;
                        isClipped = displayParameters.AmplitudeLimits.ClipEnabled;
                    }
                    else
                    {
                        if (amplitude > rangeMax)
                        {
                            amplitude = rangeMax;
                            isClipped = displayParameters.AmplitudeLimits.ClipEnabled;
                        }
                    }

                    // Overlay priority is crosshair, then focus frame, then saturated, invalid,
                    // clipped, and finally the grey ramp; reordering these branches changes which
                    // marker wins where they overlap.
                    if (showCenterCrossHairs &&
                        IsCenterCrossHairPoint(centerX, centerY, x, y))  // In crosshair range
                    {
                        _ImageBuffer[Bindex] = 255;
                        _ImageBuffer[Gindex] = 255;
                        _ImageBuffer[Rindex] = 255;
                        _ImageBuffer[Iindex] = 0;
                    }
                    else if (showFocusROI && IsFocusROIEdgePoint(x, y))  // In edge range
                    {
                        _ImageBuffer[Bindex] = 255;
                        _ImageBuffer[Gindex] = 0;
                        _ImageBuffer[Rindex] = 0;
                        _ImageBuffer[Iindex] = 255;
                    }
                    else if (isSaturated)           // In saturation distance range
                    {
                        _ImageBuffer[Bindex] = 0;
                        _ImageBuffer[Gindex] = 255;
                        _ImageBuffer[Rindex] = 0;
                        _ImageBuffer[Iindex] = 0;
                    }
                    else if (isInvalid)           // In Amplitude less than 0 range
                    {
                        _ImageBuffer[Bindex] = 0;
                        _ImageBuffer[Gindex] = 0;
                        _ImageBuffer[Rindex] = 0;
                        _ImageBuffer[Iindex] = 255;
                    }
                    else if (isClipped)           // In Clipping range
                    {
                        _ImageBuffer[Bindex] = 0;
                        _ImageBuffer[Gindex] = 128;
                        _ImageBuffer[Rindex] = 0;
                        _ImageBuffer[Iindex] = 128;
                    }
                    else
                    {
                        // Map the clamped amplitude linearly onto 15..255 so even the minimum
                        // shows as dark grey rather than black. With limits 1..750, amplitude 1
                        // gives 15, 375.5 gives 135, 750 gives 255. Amplitude is already clamped
                        // into [rangeMin, rangeMax], so the result stays a valid byte;
                        // rangeOfColors must not be zero or the division fails.
                        g = System.Convert.ToByte(15 + ((amplitude - rangeMin) * 240 / rangeOfColors));

                        _ImageBuffer[Bindex] = 255;
                        _ImageBuffer[Gindex] = g;
                        _ImageBuffer[Rindex] = g;
                        _ImageBuffer[Iindex] = g;
                    }

                    Bindex += 4;
                    Gindex += 4;
                    Rindex += 4;
                    Iindex += 4;
                }
            }

            // The stride passed is width*4 bytes, matching the four-byte Bgr32 layout filled in
            // above.
            _LiveImageWriteableBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, (int)tofCapture.ImageWidth, (int)tofCapture.ImageHeight), _ImageBuffer, (int)(tofCapture.ImageWidth * 4), 0);

            // build the PNG encoded image data stream; this will be retrieved by the UI or other clients that need CPU
            // memory buffer access to the bitmap

            _LiveImagePNGEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder(); // this may not be necessary to recreate with every control invocation
            // The encoder gets a frame made from the bitmap's current contents, so it must come
            // after WritePixels.
            _LiveImagePNGEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(_LiveImageWriteableBitmap));
            _LiveImageMemoryStream = new System.IO.MemoryStream();
            _LiveImagePNGEncoder.Save(_LiveImageMemoryStream);

            // Reallocate only when the encoded PNG length changes; otherwise the existing array is
            // overwritten in place, so callers holding the array from LiveImageByteStream see its
            // contents change on the next render.
            if (_LiveImageByteStream == null)
            {
                _LiveImageByteStream = new byte[_LiveImageMemoryStream.Length];
            }
            else if (_LiveImageByteStream.Length != _LiveImageMemoryStream.Length)
            {
                _LiveImageByteStream = new byte[_LiveImageMemoryStream.Length];
            }

            // Saving leaves the stream positioned at its end; rewinding is required or Read
            // returns no bytes.
            _LiveImageMemoryStream.Position = 0;
            _LiveImageMemoryStream.Read(_LiveImageByteStream, 0, (int)_LiveImageMemoryStream.Length);
        }

        /// <summary>
        /// This method provides a shortcut for rendering the latest available sensor capture image.
        /// </summary>
        public bool RenderLiveBitmapImage(string descriptorID)
        {
            TOFSensor tofSensor;
            TOFCapture tofCapture;

            // synchronize access to the _LiveImage private resources

            if (_ActiveRequest)
            {
                return false;
            }

            // do a quick lookup of the tofSensor ptr

            tofSensor = LookupSensor(descriptorID);
            if (tofSensor == null)
            {
                return false; // failed
            }

            tofCapture = tofSensor.LatestCapture;
            if (tofCapture == null)
            {
                return false; // failed
            }

            // verify necessary data packages are available

            if (!tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES))
            {
                return false; // failed
            }

            // Render the current captured amplitudes from the best capture

            _LiveImageDisplayParameters.AmplitudeLimits.Minimum = 1; // hardcoded value
            _LiveImageDisplayParameters.AmplitudeLimits.Maximum = 750;

            // Update latest FrameNumber
            _FrameNumber = tofCapture.FrameNumber;

            RenderAmplitudeImage(tofCapture,
                                        _LiveImageDisplayParameters,
                                        false, // non-filtered amplitudes
                                        true,  // show invalid data
                                        false,  // no FocusROI drawing
                                        false);
            return true;
        }

        public int LiveImageFrameNumber
        {
            get
            {
                return _FrameNumber;
            }
        }

        public int LiveImageWidth
        {
            get
            {
                return _LiveImageWidth;
            }
        }

        public int LiveImageHeight
        {
            get
            {
                return _LiveImageHeight;
            }
        }

        public System.Windows.Media.Imaging.WriteableBitmap LiveImage
        {
            get
            {
                return _LiveImageWriteableBitmap;
            }
        }

        public byte[] LiveImageByteStream
        {
            get
            {
                return _LiveImageByteStream;
            }
        }

        public int FocusROILeft
        {
            get
            {
                return _FocusROILeft;
            }
        }

        public int FocusROITop
        {
            get
            {
                return _FocusROITop;
            }
        }

        public int FocusROIWidth
        {
            get
            {
                return _FocusROIWidth;
            }
        }

        public int FocusROIHeight
        {
            get
            {
                return _FocusROIHeight;
            }
        }

        public bool ActiveRequest
        {
            get
            {
                return _ActiveRequest;
            }
        }

        public string ActiveRequestText
        {
            get
            {
                return _ActiveRequestText;
            }
        }

        public string ActiveResponseText
        {
            get
            {
                return _ActiveResponseText;
            }
        }

        public string LastRequestText
        {
            get
            {
                return _LastRequestText;
            }
        }

        public string LastResponseText
        {
            get
            {
                return _LastResponseText;
            }
        }

        public int LastResponseErrorCode
        {
            get
            {
                return _LastResponseErrorCode;
            }
        }
    }
}

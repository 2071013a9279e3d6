/*
 * Implements the main window's sensor connect, disconnect and reboot commands, uploads a dropped
 * capture file to the sensor, and does the bin-fill calculations and drawing. Each command enables
 * itself from the selected sensor's state and then calls the window's connection or reboot
 * routines. Bin geometry is held in shared fields in two forms: a bottom center with length, width
 * and height, and a minimum and maximum on each axis. The conversion routines keep the two forms
 * in step, and calculation and rendering read only the min/max form, so a conversion must run
 * after the dimensions change. The running and stopped state routines set the ROI switch and the
 * refresh flags. UpdateBinFillVolumeRendering reads them to add three 3D models to the shared
 * model group or take them out, while Render2DBinFillROI projects the bin bottom onto a 2D overlay
 * canvas.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using Microsoft.Win32;
using TOF3DLibrary;

namespace TOFViewer
{
    public partial class MainWindow : Window
    {
        //---------------------------------------------------
		//   Button Command Functions
		//---------------------------------------------------
        public DelegateCommand<SensorDescriptor> SensorConnectCommand
        {
            // Each read builds a new command object; the first lambda is the action and the second
            // decides whether the button is enabled for the bound descriptor.
            get
            {
                return new DelegateCommand<SensorDescriptor>(
                    descriptor =>
                    {
                        if (descriptor == null) { return; }
                        // Stores the chosen sensor and points the command port at its IP address
                        // before the connection starts, so the connection routine reaches this
                        // sensor.
                        _ActiveDescriptor = descriptor;
                        BannerCommandPort.IPAddr.Set(descriptor.IPAddress);
                        InitiateSensorConnection();
                    },
                    arg =>
                    {
                        SensorDescriptor descriptor = arg as SensorDescriptor;
                        // Connect is enabled only for a sensor in the Disconnected state.
                        // Disconnect and reboot require Connected.
                        if ((descriptor == null) || (descriptor.SensorState != SensorDescriptor.State.Disconnected))
                        {
                            return (false);
                        }
                        return (true);
                    }
                );
            }
        }

        /// <summary>
        /// Enabled only while the bound sensor is Connected.
        /// </summary>
        public DelegateCommand<SensorDescriptor> SensorDisconnectCommand
        {
            get
            {
                return new DelegateCommand<SensorDescriptor>(
                    descriptor =>
                    {
                        if (descriptor == null) { return; }
                        // The descriptor only gates the call; the connection closed is the
                        // window's current one, and the sensor is left in the Disconnected state.
                        TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                    },
                    arg =>
                    {
                        SensorDescriptor descriptor = arg as SensorDescriptor;
                        if ((descriptor == null) || (descriptor.SensorState != SensorDescriptor.State.Connected))
                        {
                            return (false);
                        }
                        return (true);
                    }
                );
            }
        }

        public DelegateCommand<SensorDescriptor> SensorRebootCommand
        {
            get
            {
                return new DelegateCommand<SensorDescriptor>(
                    descriptor =>
                    {
                        // The descriptor is not read here; the reboot is offered only while the
                        // command port is connected, and otherwise the click does nothing.
                        if (_bannerCommandPort.IsConnected)
                        {
                            MessageBoxResult answer = System.Windows.MessageBox.Show("A sensor reboot will be initiated. All connected clients including" +
                                System.Environment.NewLine + "this program will be disconnected." + System.Environment.NewLine +
                                "Press 'OK' to continue. Press 'Cancel' to abort.",
                                "CONFIRM SENSOR REBOOT", MessageBoxButton.OKCancel
                            );
                            // Any answer other than OK, including closing the dialog, returns
                            // without rebooting.
                            if (answer != MessageBoxResult.OK)
                            {
                                return;
                            }
                            Reboot();
                        }
                    },
                    arg =>
                    {
                        SensorDescriptor descriptor = arg as SensorDescriptor;
                        // Enabled only while the bound sensor is Connected, the same rule as
                        // disconnect.
                        if ((descriptor == null) || (descriptor.SensorState != SensorDescriptor.State.Connected))
                        {
                            return (false);
                        }
                        return (true);
                    }
                );
            }
        }



		//---------------------------------------------------
		//   Drag and Drop for uploading captured images
		//---------------------------------------------------
        private void OnDropUploadCapturedImages(object sender, DragEventArgs e)
        {
            // An upload needs the capture port; while it is closed the drop is ignored and nothing
            // is shown.
            if (!_bannerCapturePort.IsConnected) { return; }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only the first dropped file is read, and only the first capture in it is
                // uploaded.
                string[] droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                TOFFile tofFile = new TOFFile();
                List<TOFCapture> captureList = new List<TOFCapture>();
                TOFCapture capture = null;
                TOFParameters parameters = new TOFParameters();
                DisplayParameters displayParms = new DisplayParameters();

                try
                {

                    // ReadSequenceFile fills the list and the parameter objects. A false result
                    // skips the upload, and a true result with an empty list throws at the index
                    // below and lands in the catch.
                    if (tofFile.ReadSequenceFile(droppedFiles[0], captureList, parameters, displayParms))
                    {
                        capture = captureList[0];

                        // All four corrected data sets must be present, or nothing is sent.
                        if (capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) &&
                            capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) &&
                            capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) &&
                            capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
                        {
                            // The buffer holds 18 header bytes plus four planes of two-byte
                            // values. 2*W*H times 4 equals 8*W*H, the same as four planes of W*H
                            // two-byte values. For a 4x2 image that is 64 data bytes and 82 bytes
                            // in all.
                            UInt32 pixelCount = 2 * capture.ImageWidth * capture.ImageHeight;
                            UInt32 capturedImageSize = 18 + (pixelCount * 4);
                            Byte[] capturedImage = new Byte[capturedImageSize];
                            // The stream wraps the fixed array and cannot grow. An array longer
                            // than W*H, or a value outside the Int16 range in Convert.ToInt16,
                            // therefore throws and ends in the catch with no upload.
                            MemoryStream memoryStream = new MemoryStream(capturedImage);
                            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

                            // The header is five 16-bit fields, which BinaryWriter writes
                            // little-endian, then four fixed bytes and four zero bytes. That
                            // totals 18 bytes, the same number as the second field.
                            binaryWriter.Write(Convert.ToUInt16(1));
                            binaryWriter.Write(Convert.ToUInt16(18));
                            binaryWriter.Write(Convert.ToUInt16(capture.ImageWidth));
                            binaryWriter.Write(Convert.ToUInt16(capture.ImageHeight));
                            binaryWriter.Write(Convert.ToUInt16(4));
                            binaryWriter.Write(Convert.ToByte((byte)102));
                            binaryWriter.Write(Convert.ToByte((byte)110));
                            binaryWriter.Write(Convert.ToByte((byte)111));
                            binaryWriter.Write(Convert.ToByte((byte)112));
                            binaryWriter.Write(Convert.ToByte(0));
                            binaryWriter.Write(Convert.ToByte(0));
                            binaryWriter.Write(Convert.ToByte(0));
                            binaryWriter.Write(Convert.ToByte(0));
                            // The planes follow in the order amplitude, X, Y, Z, each value
                            // written as Int16, so each plane is complete before the next begins.
                            for (int pix = 0; pix < capture.FilteredAmplitudes.Length; pix++)
                            {
                                binaryWriter.Write(Convert.ToInt16(capture.FilteredAmplitudes[pix]));
                            }
                            for (int pix = 0; pix < capture.FilteredXsMM.Length; pix++)
                            {
                                binaryWriter.Write(Convert.ToInt16(capture.FilteredXsMM[pix]));
                            }
                            for (int pix = 0; pix < capture.FilteredYsMM.Length; pix++)
                            {
                                binaryWriter.Write(Convert.ToInt16(capture.FilteredYsMM[pix]));
                            }
                            for (int pix = 0; pix < capture.FilteredZsMM.Length; pix++)
                            {
                                binaryWriter.Write(Convert.ToInt16(capture.FilteredZsMM[pix]));
                            }

                            // The whole array is sent. Its length matches the bytes written only
                            // when each plane holds exactly W*H values.
                            _bannerCapturePort.UploadCapturedImage(capturedImage, capturedImage.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // do not use UI or application popup to show this error since we don't
                    // want to interrupt the dispatcher thread. just swallow the error.
                }
            }
        }



        //---------------------------------------------------
		//   Computes the moment arm of the fill
		//---------------------------------------------------
        private bool ComputeBinMomentArm(TOFCapture capture)
        {
            // Computes a weighted centroid of the material: each pixel inside the bin footprint
            // adds its X and Y, weighted by how far its surface lies above the bin bottom, so tall
            // piles pull the result toward them. It reads the min/max bounds, so
            // ConvertBinFillLWHtoXYZ must have run first.
            double xValue;
            double yValue;
            double zValue;
            double zFullValue;
            double weightedValue;
            double pixelSum;

            double xFillWeightSum;
            double yFillWeightSum;


            // The sums start at zero on every call, so no value carries over between captures.
            pixelSum = 0;
            xFillWeightSum = 0;
            yFillWeightSum = 0;
            for (int pixel = 0; pixel < capture.FilteredZsMM.Length; pixel++)
            {
                xValue = capture.FilteredXsMM[pixel];
                yValue = capture.FilteredYsMM[pixel];
                zValue = capture.FilteredZsMM[pixel];
                // A pixel counts only inside the XY bounds with Z above zero and no deeper than
                // the bottom plane. Zero-depth pixels and points below the bottom add nothing.
                if ((xValue >= _BinFillInputMinimumX) && (xValue <= _BinFillInputMaximumX) &&
                    (yValue >= _BinFillInputMinimumY) && (yValue <= _BinFillInputMaximumY) &&
                    (zValue > 0.00) && (zValue <= _BinFillInputBottomCenterZ))
                {
                    // The weight is the height of material above the bottom, so a pixel lying on
                    // the floor weighs 0.
                    zFullValue = (_BinFillInputBottomCenterZ - zValue);
                    weightedValue = zFullValue;
                    pixelSum += weightedValue;
                    xFillWeightSum += (xValue * zFullValue);
                    yFillWeightSum += (yValue * zFullValue);
                }
            }

            // Example: a weight of 90 at X=100 and a weight of 30 at X=-50 sum to 120, giving X =
            // (9000 - 1500)/120 = 62.5. A total weight of 100 or less is treated as an empty bin,
            // and X and Y are set to zero.
            if (pixelSum > 100.00)
            {
                _BinFillResultMomentArmX = (xFillWeightSum) / pixelSum;
                _BinFillResultMomentArmY = (yFillWeightSum) / pixelSum;
                // The Z of the arm is always the bin's top plane, not a weighted value.
                _BinFillResultMomentArmZ = _BinFillInputMinimumZ;
            }
            else
            {
                _BinFillResultMomentArmX = 0;
                _BinFillResultMomentArmY = 0;
                _BinFillResultMomentArmZ = _BinFillInputMinimumZ;
            }

            // Always returns true, so callers can only spot the empty-bin case by the zero X and
            // Y.
            return (true);
        }


        //---------------------------------------------------
		//   Converts the dimensions from LWH to XYZ
		//---------------------------------------------------
        private void ConvertBinFillLWHtoXYZ()
        {
            int halfX;
            int halfY;

            // Integer halving drops an odd millimetre: a length of 301 gives a half of 150 and
            // bounds 300 wide, so a later XYZ-to-LWH pass reports 300.
            halfX = _BinFillInputLengthX / 2;
            halfY = _BinFillInputWidthY / 2;
            _BinFillInputMinimumX = _BinFillInputBottomCenterX - halfX;
            _BinFillInputMaximumX = _BinFillInputBottomCenterX + halfX;
            _BinFillInputMinimumY = _BinFillInputBottomCenterY - halfY;
            _BinFillInputMaximumY = _BinFillInputBottomCenterY + halfY;
            // Smaller Z is the top of the bin. The bottom plane is the center Z and the top lies
            // the full height nearer. Example: center Z 2000 and height 1500 give MinimumZ 500 and
            // MaximumZ 2000, which the renderers use as top and bottom.
            _BinFillInputMinimumZ = _BinFillInputBottomCenterZ - _BinFillInputHeightZ;
            _BinFillInputMaximumZ = _BinFillInputBottomCenterZ;
        }


        //---------------------------------------------------
		//   Converts the dimensions from XYZ to LWH
		//---------------------------------------------------
        private void ConvertBinFillXYZtoLWH()
        {
            // The inverse of ConvertBinFillLWHtoXYZ: the center is the midpoint of the bounds, the
            // bottom Z is the larger Z, and each size is the span of its axis. Run it after
            // editing the bounds so the center/size form matches them.
            _BinFillInputBottomCenterX = (_BinFillInputMinimumX + _BinFillInputMaximumX) / 2;
            _BinFillInputBottomCenterY = (_BinFillInputMinimumY + _BinFillInputMaximumY) / 2;
            _BinFillInputBottomCenterZ = _BinFillInputMaximumZ;
            _BinFillInputLengthX = _BinFillInputMaximumX - _BinFillInputMinimumX;
            _BinFillInputWidthY = _BinFillInputMaximumY - _BinFillInputMinimumY;
            _BinFillInputHeightZ = _BinFillInputMaximumZ - _BinFillInputMinimumZ;
        }


        //---------------------------------------------------
		//   Perform initialization for BinFill
		//---------------------------------------------------
        private void BinFillInitializer()
        {
            // Puts the bin-fill panel into its idle look: a hidden overlay and expander, disabled
            // controls, and input boxes filled from the current center/size fields.
            _2DApplicationROIsCanvas.Visibility = Visibility.Hidden;

            _BinfillExpander.IsExpanded = false;
            _BinfillExpander.Visibility = Visibility.Hidden;

            SetBinFillControlsState(false);

            _BinFillBottomCenterXTextBox.Text = _BinFillInputBottomCenterX.ToString();
            _BinFillBottomCenterYTextBox.Text = _BinFillInputBottomCenterY.ToString();
            _BinFillBottomCenterZTextBox.Text = _BinFillInputBottomCenterZ.ToString();
            _BinFillLengthXTextBox.Text = _BinFillInputLengthX.ToString();
            _BinFillWidthYTextBox.Text = _BinFillInputWidthY.ToString();
            _BinFillHeightZTextBox.Text = _BinFillInputHeightZ.ToString();
            _BinFillWarningFillPercentTextBlock.Text = _BinFillInputWarningFillPercent.ToString();
            _BinFillWarningPeakHeightTextBlock.Text = _BinFillInputWarningPeakHeight.ToString();

            _BinFillOutput1ComboBox.SelectedIndex = 0;

            _BinFillInputRegionOfInterestExpander.IsExpanded = true;
            _BinFillInputSensorControlsExpander.IsExpanded = true;

            // Derives the min/max bounds from the center/size values just shown, so later
            // calculation and rendering start from matching geometry.
            ConvertBinFillLWHtoXYZ();

            // The meters get only their captions here; their ranges are set when a run starts.
            _BinFillPercentVerticalMeter.InitializeCaptions("Fill\nLevel", "%");
            _BinFillPeakVerticalMeter.InitializeCaptions("Peak\nHeight", "mm");
            _BinFillConnectedPeakVerticalMeter.InitializeCaptions("Peak2\nHeight", "mm");

            _BinFillResultsExpander.IsExpanded = true;
            // Dashes mark results not yet computed; ShowBinFillRunningState resets the same text
            // blocks when a run starts.
            _BinFillResultFillPercentTextBlock.Text = "-----";
            _BinFillResultPeakHeightTextBlock.Text = "-----";
            _BinFillResultOutput1ValueTextBlock.Text = "-----";
            _BinFillResultOutput2ValueTextBlock.Text = "-----";
            _BinFillResultOutput1Line1TextBlock.Text = "Unused";
            _BinFillResultOutput2Line1TextBlock.Text = "Unused";
            _BinFillResultOutput1Line1TextBlock.Text = "";
            _BinFillResultOutput2Line2TextBlock.Text = "";

            // All warning panels and the peak and zone views start hidden; this method never shows
            // them.
            _BinFillWarningsExpander.Visibility = Visibility.Hidden;
            _BinFillWarningMinimumXStackPanel.Visibility = Visibility.Hidden;
            _BinFillWarningMaximumXStackPanel.Visibility = Visibility.Hidden;
            _BinFillWarningMinimumYStackPanel.Visibility = Visibility.Hidden;
            _BinFillWarningMaximumYStackPanel.Visibility = Visibility.Hidden;
            _PeakHeightUserControl.Visibility = Visibility.Hidden;
            _BinZoneMatrixUserControl.Visibility = Visibility.Hidden;
            _BinZoneMatrixUserControl.SetUnits("mm");
        }



        //---------------------------------------------------
		//   Renders the 3d Container Volume
		//---------------------------------------------------
        private void RenderBinFillVolume()
        {
            // Top corners use MinimumZ and bottom corners use MaximumZ, which gives a box whose
            // footprint is the XY bounds. The points are in bin coordinates, and the locate
            // transform moves them into place before rendering.
            _BinFillContainer3D.SetTopBackLeft(_BinFillInputMinimumX, _BinFillInputMinimumY, _BinFillInputMinimumZ);
            _BinFillContainer3D.SetTopBackRight(_BinFillInputMaximumX, _BinFillInputMinimumY, _BinFillInputMinimumZ);
            _BinFillContainer3D.SetTopFrontRight(_BinFillInputMaximumX, _BinFillInputMaximumY, _BinFillInputMinimumZ);
            _BinFillContainer3D.SetTopFrontLeft(_BinFillInputMinimumX, _BinFillInputMaximumY, _BinFillInputMinimumZ);
            _BinFillContainer3D.SetBottomBackLeft(_BinFillInputMinimumX, _BinFillInputMinimumY, _BinFillInputMaximumZ);
            _BinFillContainer3D.SetBottomBackRight(_BinFillInputMaximumX, _BinFillInputMinimumY, _BinFillInputMaximumZ);
            _BinFillContainer3D.SetBottomFrontRight(_BinFillInputMaximumX, _BinFillInputMaximumY, _BinFillInputMaximumZ);
            _BinFillContainer3D.SetBottomFrontLeft(_BinFillInputMinimumX, _BinFillInputMaximumY, _BinFillInputMaximumZ);

            _BinFillContainer3D.UpdateDimensioningLabels(
                _BinFillInputLengthX, _BinFillInputWidthY, _BinFillInputHeightZ
            );

            _BinFillContainer3D.TransformPoints(_BinFill3DLocateTransform);
            _BinFillContainer3D.Render();

            // The models are added to the shared group and stay listed in ModelList, so
            // UpdateBinFillVolumeRendering can later remove exactly these.
            foreach (GeometryModel3D polyhedron in _BinFillContainer3D.ModelList)
            {
                _Model3DGroup.Children.Add(polyhedron);
            }
        }



        //---------------------------------------------------
		//   Renders the 3d TopFrame Volume
		//---------------------------------------------------
        private void RenderBinFillLiveTopFrame()
        {
            // The colour starts as passing. Either threshold set above zero switches it to failing
            // once the result reaches it, so 80 percent against a warning of 80 fails. A threshold
            // of zero turns that check off.
            _BinFillLiveTopFrame3D.SetPassingMaterials();
            if (_BinFillInputWarningFillPercent > 0)
            {
                if (_BinFillResultFillPercent >= _BinFillInputWarningFillPercent)
                {
                    _BinFillLiveTopFrame3D.SetFailingMaterials();
                }
            }
            if (_BinFillInputWarningPeakHeight > 0)
            {
                if (_BinFillResultPeakHeight >= _BinFillInputWarningPeakHeight)
                {
                    _BinFillLiveTopFrame3D.SetFailingMaterials();
                }
            }

            // Draws a flat ring in the top plane. Its inside edge is the bin outline and its
            // outside edge is BINFILL_BORDER_WIDTH further out on every side.
            _BinFillLiveTopFrame3D.SetOutsideBackLeft(
                _BinFillInputMinimumX - BINFILL_BORDER_WIDTH,
                _BinFillInputMinimumY - BINFILL_BORDER_WIDTH,
                _BinFillInputMinimumZ
            );
            _BinFillLiveTopFrame3D.SetOutsideBackRight(
                _BinFillInputMaximumX + BINFILL_BORDER_WIDTH,
                _BinFillInputMinimumY - BINFILL_BORDER_WIDTH,
                _BinFillInputMinimumZ
            );
            _BinFillLiveTopFrame3D.SetOutsideFrontRight(
                _BinFillInputMaximumX + BINFILL_BORDER_WIDTH,
                _BinFillInputMaximumY + BINFILL_BORDER_WIDTH,
                _BinFillInputMinimumZ
            );
            _BinFillLiveTopFrame3D.SetOutsideFrontLeft(
                _BinFillInputMinimumX - BINFILL_BORDER_WIDTH,
                _BinFillInputMaximumY + BINFILL_BORDER_WIDTH,
                _BinFillInputMinimumZ
            );
            _BinFillLiveTopFrame3D.SetInsideBackLeft(
                _BinFillInputMinimumX,
                _BinFillInputMinimumY,
                _BinFillInputMinimumZ
            );
            _BinFillLiveTopFrame3D.SetInsideBackRight(
                _BinFillInputMaximumX,
                _BinFillInputMinimumY,
                _BinFillInputMinimumZ
            );
            _BinFillLiveTopFrame3D.SetInsideFrontRight(
                _BinFillInputMaximumX,
                _BinFillInputMaximumY,
                _BinFillInputMinimumZ
            );
            _BinFillLiveTopFrame3D.SetInsideFrontLeft(
                _BinFillInputMinimumX,
                _BinFillInputMaximumY,
                _BinFillInputMinimumZ
            );

            _BinFillLiveTopFrame3D.TransformPoints(_BinFill3DLocateTransform);
            _BinFillLiveTopFrame3D.Render();

            foreach (GeometryModel3D polyhedron in _BinFillLiveTopFrame3D.ModelList)
            {
                _Model3DGroup.Children.Add(polyhedron);
            }
        }


        //---------------------------------------------------
		//   Renders the Live 3d Frame
		//---------------------------------------------------
        private void RenderBinFillLiveLevelPercent()
        {
            int pixelMMTop;
            double frameTotalHeightMM;
            double remainingMM;

            // The ring's Z is measured up from the bottom. With MinimumZ 500, MaximumZ 1500 and 25
            // percent, 250 mm of fill puts the ring at Z 1250.
            frameTotalHeightMM = _BinFillInputMaximumZ - _BinFillInputMinimumZ;
            remainingMM = _BinFillResultFillPercent / 100.00 * frameTotalHeightMM;
            // Convert.ToInt32 rounds to the nearest whole millimetre, sending halves to the even
            // value.
            pixelMMTop = Convert.ToInt32(
                (_BinFillInputMaximumZ - remainingMM)
            );

            // The clamp keeps a fill percentage above 100 or below 0 on the bin's top or bottom
            // plane.
            if (pixelMMTop > _BinFillInputMaximumZ)
            {
                pixelMMTop = _BinFillInputMaximumZ;
            }
            else if (pixelMMTop < _BinFillInputMinimumZ)
            {
                pixelMMTop = _BinFillInputMinimumZ;
            }

            // All four sides of the ring are switched on before its corners are set.
            _BinFillLiveFrame3D.ShowUpper = true;
            _BinFillLiveFrame3D.ShowLower = true;
            _BinFillLiveFrame3D.ShowLeft = true;
            _BinFillLiveFrame3D.ShowRight = true;

            // The ring starts BINFILL_BORDER_MARGIN beyond the bin outline and is
            // BINFILL_BORDER_WIDTH wide, all at the level height.
            _BinFillLiveFrame3D.SetOutsideBackLeft(
                (_BinFillInputMinimumX - BINFILL_BORDER_WIDTH - BINFILL_BORDER_MARGIN),
                (_BinFillInputMinimumY - BINFILL_BORDER_WIDTH - BINFILL_BORDER_MARGIN),
                pixelMMTop);
            _BinFillLiveFrame3D.SetOutsideBackRight(
                _BinFillInputMaximumX + BINFILL_BORDER_WIDTH + BINFILL_BORDER_MARGIN,
                _BinFillInputMinimumY - BINFILL_BORDER_WIDTH - BINFILL_BORDER_MARGIN,
                pixelMMTop
            );
            _BinFillLiveFrame3D.SetOutsideFrontRight(
                _BinFillInputMaximumX + BINFILL_BORDER_WIDTH + BINFILL_BORDER_MARGIN,
                _BinFillInputMaximumY + BINFILL_BORDER_WIDTH + BINFILL_BORDER_MARGIN,
                pixelMMTop
            );
            _BinFillLiveFrame3D.SetOutsideFrontLeft(
                _BinFillInputMinimumX - BINFILL_BORDER_WIDTH - BINFILL_BORDER_MARGIN,
                _BinFillInputMaximumY + BINFILL_BORDER_WIDTH + BINFILL_BORDER_MARGIN,
                pixelMMTop
            );
            _BinFillLiveFrame3D.SetInsideBackLeft(
                _BinFillInputMinimumX - BINFILL_BORDER_MARGIN,
                _BinFillInputMinimumY - BINFILL_BORDER_MARGIN,
                pixelMMTop
            );
            _BinFillLiveFrame3D.SetInsideBackRight(
                _BinFillInputMaximumX + BINFILL_BORDER_MARGIN,
                _BinFillInputMinimumY - BINFILL_BORDER_MARGIN,
                pixelMMTop
            );
            _BinFillLiveFrame3D.SetInsideFrontRight(
                _BinFillInputMaximumX + BINFILL_BORDER_MARGIN,
                _BinFillInputMaximumY + BINFILL_BORDER_MARGIN,
                pixelMMTop
            );
            _BinFillLiveFrame3D.SetInsideFrontLeft(
                _BinFillInputMinimumX - BINFILL_BORDER_MARGIN,
                _BinFillInputMaximumY + BINFILL_BORDER_MARGIN,
                pixelMMTop
            );

            _BinFillLiveFrame3D.TransformPoints(_BinFill3DLocateTransform);
            _BinFillLiveFrame3D.Render();

            foreach (GeometryModel3D polyhedron in _BinFillLiveFrame3D.ModelList)
            {
                _Model3DGroup.Children.Add(polyhedron);
            }
        }


        //---------------------------------------------------
		//   Updates the Rendering of the Volume Frames
		//---------------------------------------------------
        private int UpdateBinFillVolumeRendering()
        {
            // Matches three models (the bin box, the top frame and the level ring) to the ROI
            // switch and the refresh flags. It returns how many add or remove steps ran, from 0 to
            // 6. Without a model group nothing can be drawn, so it returns 0.
            int renderings = 0;

            if (_Model3DGroup == null)
            {
                return (renderings);
            }

            // A pending refresh first removes the shown model, so the next block rebuilds it from
            // the current geometry and results. With ROIs on, a refresh therefore counts 2.
            if (_BinFillVolumeModelDisplayed && _BinFillVolume3DRefresh)
            {
                foreach (GeometryModel3D polyhedron in _BinFillContainer3D.ModelList)
                {
                    // A foreach variable is read-only and cannot be passed by ref, so each model
                    // is copied into a local first.
                    GeometryModel3D model = polyhedron;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref model);
                }
                // Emptying ModelList stops later removals from walking models already taken out of
                // the group.
                _BinFillContainer3D.ModelList.Clear();
                _BinFillVolumeModelDisplayed = false;
                _BinFillVolume3DRefresh = false;
                renderings++;
            }

            // Draws when ROIs are on and nothing is shown, and removes when ROIs are off and a
            // model is still shown. When the state already matches, nothing happens.
            if (_BinFillShowROIs && !_BinFillVolumeModelDisplayed)
            {
                RenderBinFillVolume();
                _BinFillVolumeModelDisplayed = true;
                _BinFillVolume3DRefresh = false;
                renderings++;
            }
            else if (!_BinFillShowROIs && _BinFillVolumeModelDisplayed)
            {
                foreach (GeometryModel3D polyhedron in _BinFillContainer3D.ModelList)
                {
                    GeometryModel3D model = polyhedron;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref model);
                }
                _BinFillContainer3D.ModelList.Clear();
                _BinFillVolumeModelDisplayed = false;
                _BinFillVolume3DRefresh = false;
                renderings++;
            }

            // The same sequence runs for the top frame. Its colour depends on the latest results,
            // so a new pass or fail colour appears only when its refresh flag is set.
            if (_BinFillLiveTopFrameModelDisplayed && _BinFillLiveTopFrame3DRefresh)
            {
                foreach (GeometryModel3D polyhedron in _BinFillLiveTopFrame3D.ModelList)
                {
                    GeometryModel3D model = polyhedron;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref model);
                }
                _BinFillLiveTopFrame3D.ModelList.Clear();
                _BinFillLiveTopFrameModelDisplayed = false;
                _BinFillLiveTopFrame3DRefresh = false;
                renderings++;
            }

            if (_BinFillShowROIs && !_BinFillLiveTopFrameModelDisplayed)
            {
                RenderBinFillLiveTopFrame();
                _BinFillLiveTopFrameModelDisplayed = true;
                _BinFillLiveTopFrame3DRefresh = false;
                renderings++;
            }
            else if (!_BinFillShowROIs && _BinFillLiveTopFrameModelDisplayed)
            {
                foreach (GeometryModel3D polyhedron in _BinFillLiveTopFrame3D.ModelList)
                {
                    GeometryModel3D model = polyhedron;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref model);
                }
                _BinFillLiveTopFrame3D.ModelList.Clear();
                _BinFillLiveTopFrameModelDisplayed = false;
                _BinFillLiveTopFrame3DRefresh = false;
                renderings++;
            }

            // The same sequence runs for the level ring, which moves to a new fill percent only
            // when its refresh flag is set.
            if (_BinFillLiveLevelPercentModelDisplayed && _BinFillLiveLevel3DRefresh)
            {
                foreach (GeometryModel3D polyhedron in _BinFillLiveFrame3D.ModelList)
                {
                    GeometryModel3D model = polyhedron;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref model);
                }
                _BinFillLiveFrame3D.ModelList.Clear();
                _BinFillLiveLevelPercentModelDisplayed = false;
                _BinFillLiveLevel3DRefresh = false;
                renderings++;
            }

            if (_BinFillShowROIs && !_BinFillLiveLevelPercentModelDisplayed)
            {
                RenderBinFillLiveLevelPercent();
                _BinFillLiveLevelPercentModelDisplayed = true;
                _BinFillLiveLevel3DRefresh = false;
                renderings++;
            }
            else if (!_BinFillShowROIs && _BinFillLiveLevelPercentModelDisplayed)
            {
                foreach (GeometryModel3D polyhedron in _BinFillLiveFrame3D.ModelList)
                {
                    GeometryModel3D model = polyhedron;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref model);
                }
                _BinFillLiveFrame3D.ModelList.Clear();
                _BinFillLiveLevelPercentModelDisplayed = false;
                _BinFillLiveLevel3DRefresh = false;
                renderings++;
            }

            return (renderings);
        }

        //---------------------------------------------------
		//   Converts from 3d to 2d
		//---------------------------------------------------
        private void Convert3Dto2D(Point3D point3D, ref double x, ref double y)
        {
            // Projects a point through a pinhole model onto a 272 by 208 image. Compression is
            // millimetres per pixel at depth Z, and offsets are measured from the centre pixel
            // (136, 104), half the canvas size set in Render2DBinFillROI.
            double pixelMM;
            double lensMM;
            double compression;
            double xpxl;
            double ypxl;

            pixelMM = 0.015;
            lensMM = 3.3;
            // Example: Z 1000 gives 1000*0.015/3.3 ≈ 4.545 mm per pixel, so X = 100 lands at 136 +
            // 22 = 158. A Z of zero would divide by zero, which is why the caller clamps Z first.
            compression = point3D.Z * pixelMM / lensMM;

            xpxl = 136.00;
            ypxl = 104.00;

            x = xpxl + point3D.X / compression;
            y = ypxl + point3D.Y / compression;
        }


        //---------------------------------------------------
		//   Removes the 2D ROIs
		//---------------------------------------------------
        private void Remove2DBinFillROIs()
        {
            // The null and Contains checks let this run before any path exists, or after the path
            // was already removed.
            if ((_BinFill2DROIsPath != null) &&
                (_2DApplicationROIsCanvas.Children.Contains(_BinFill2DROIsPath)))
            {
                _2DApplicationROIsCanvas.Children.Remove(_BinFill2DROIsPath);
            }
        }

        //---------------------------------------------------
		//   Renders the 2d ROIs
		//---------------------------------------------------
        private void Render2DBinFillROI()
        {
            // Draws the bin bottom outline as a four-cornered shape on the 2D overlay. This canvas
            // size puts the centre at the point assumed in Convert3Dto2D.
            int _2DCanvasWidth = 272;
            int _2DCanvasHeight = 208;
            Point3D point3D = new Point3D(0.00, 0.00, 0.00);
            double x1 = 0.0;
            double y1 = 0.0;
            double x2 = 0.0;
            double y2 = 0.0;
            double x3 = 0.0;
            double y3 = 0.0;
            double x4 = 0.0;
            double y4 = 0.0;

            // Corners go back-left, back-right, front-right, then front-left on the bottom plane.
            // Each passes through the view transform and then the locate transform, in that order.
            point3D.X = _BinFillInputMinimumX;
            point3D.Y = _BinFillInputMinimumY;
            point3D.Z = _BinFillInputBottomCenterZ;
            _BinFill2DViewTransform.TransformPoint(ref point3D);
            _BinFill2DLocateTransform.TransformPoint(ref point3D);
            // Depth is floored at 50 mm, so a point at or behind the sensor cannot cause a
            // division by zero or a sign-flipped position in the projection.
            if (point3D.Z < 50.00)
            {
                point3D.Z = 50.00;
            }
            Convert3Dto2D(point3D, ref x1, ref y1);

            point3D.X = _BinFillInputMaximumX;
            point3D.Y = _BinFillInputMinimumY;
            point3D.Z = _BinFillInputBottomCenterZ;
            _BinFill2DViewTransform.TransformPoint(ref point3D);
            _BinFill2DLocateTransform.TransformPoint(ref point3D);
            if (point3D.Z < 50.00)
            {
                point3D.Z = 50.00;
            }
            Convert3Dto2D(point3D, ref x2, ref y2);

            point3D.X = _BinFillInputMaximumX;
            point3D.Y = _BinFillInputMaximumY;
            point3D.Z = _BinFillInputBottomCenterZ;
            _BinFill2DViewTransform.TransformPoint(ref point3D);
            _BinFill2DLocateTransform.TransformPoint(ref point3D);
            if (point3D.Z < 50.00)
            {
                point3D.Z = 50.00;
            }
            Convert3Dto2D(point3D, ref x3, ref y3);

            point3D.X = _BinFillInputMinimumX;
            point3D.Y = _BinFillInputMaximumY;
            point3D.Z = _BinFillInputBottomCenterZ;
            _BinFill2DViewTransform.TransformPoint(ref point3D);
            _BinFill2DLocateTransform.TransformPoint(ref point3D);
            if (point3D.Z < 50.00)
            {
                point3D.Z = 50.00;
            }
            Convert3Dto2D(point3D, ref x4, ref y4);

            // The canvas is resized only when its size differs from the expected one.
            if ((_2DApplicationROIsCanvas.Width != _2DCanvasWidth) ||
                (_2DApplicationROIsCanvas.Height != _2DCanvasHeight))
            {
                _2DApplicationROIsCanvas.Width = _2DCanvasWidth;
                _2DApplicationROIsCanvas.Height = _2DCanvasHeight;
            }
            // Removing the previous path first leaves one outline on the canvas after each call.
            Remove2DBinFillROIs();

            _BinFill2DROIsPath = Trapezoid2D.Render(
                _Application2DROIEdgeBrush, _Application2DROIEdgeThickness, _Application2DROIFillBrush,
                x1, y1, x2, y2, x3, y3, x4, y4
            );
            _2DApplicationROIsCanvas.Children.Add(_BinFill2DROIsPath);
        }


        //---------------------------------------------------
		//   Shows the Running State of BinFill
		//---------------------------------------------------
        private void ShowBinFillRunningState(bool reRenderCapture)
        {
            // Starts a run: clears the results, the previous peak and level values, and the
            // meters, so nothing from the last run shows.
            SetBinFillControlsState(true);

            _BinFillRunning = true;
            _BinFillResultUneveness = 0;
            _BinFillResultFillPercent = 0;
            _BinFillResultPeakHeight = 0;
            _BinFillResultItemsCounted = 0;
            _BinFillPreviousPeakMM = 0;
            _BinFillPreviousLevelPercent = 0;
            // The percent meter spans 0 to 100 and the peak meters span 0 to the bin height in mm,
            // each given its warning threshold.
            _BinFillPercentVerticalMeter.InitializeMeter(0, 100, _BinFillInputWarningFillPercent);
            _BinFillPeakVerticalMeter.InitializeMeter(0, _BinFillInputHeightZ, _BinFillInputWarningPeakHeight);
            _BinFillConnectedPeakVerticalMeter.InitializeMeter(0, _BinFillInputHeightZ, _BinFillInputWarningPeakHeight);
            _BinFillPercentVerticalMeter.SetMeterValue(0);
            _BinFillPeakVerticalMeter.SetMeterValue(0);
            _BinFillConnectedPeakVerticalMeter.SetMeterValue(0);
            _BinFillResultFillPercentTextBlock.Text = "-----";
            _BinFillResultPeakHeightTextBlock.Text = "-----";
            _BinFillResultOutput1ValueTextBlock.Text = "-----";
            _BinFillResultOutput2ValueTextBlock.Text = "-----";
            _BinFillResultOutput1Line1TextBlock.Text = "Unused";
            _BinFillResultOutput2Line1TextBlock.Text = "Unused";
            _BinFillResultOutput2Line2TextBlock.Text = "";
            _BinFillResultOutput2Line2TextBlock.Text = "";

            // The ROI switch is copied from the ROI control only here, and the 2D overlay follows
            // it. The three refresh flags make UpdateBinFillVolumeRendering rebuild every 3D model
            // on its next call.
            _BinFillShowROIs = _ApplicationROIUserControl.ShowROI;
            if (_BinFillShowROIs)
            {
                _2DApplicationROIsCanvas.Visibility = Visibility.Visible;
            }
            else
            {
                _2DApplicationROIsCanvas.Visibility = Visibility.Hidden;
            }
            _BinFillVolume3DRefresh = true;
            _BinFillLiveTopFrame3DRefresh = true;
            _BinFillLiveLevel3DRefresh = true;

            // The Z display range runs from 100 mm nearer than the bin top to 100 mm past its
            // bottom, with a floor of 50. Bottom 2000 and height 1500 give 400 to 2100, while
            // bottom 1000 and height 980 give -80, raised to 50. Auto range and clipping are
            // turned off so this fixed range holds.
            _DisplayParameters.ZMMLimits.Minimum = _BinFillInputBottomCenterZ - _BinFillInputHeightZ - 100;
            if (_DisplayParameters.ZMMLimits.Minimum < 50)
            {
                _DisplayParameters.ZMMLimits.Minimum = 50;
            }
            _DisplayParameters.ZMMLimits.Maximum = _BinFillInputBottomCenterZ + 100;
            _DisplayParameters.ZMMLimits.AutoEnabled = false;
            _DisplayParameters.ZMMLimits.ClipEnabled = false;

            // Only the Z-based render modes show this range, so the histogram is resynchronised
            // just for them.
            if ((_RenderSelection == RenderSelectionType.RENDER_DISTANCE_Z) ||
                (_RenderSelection == RenderSelectionType.RENDER_VOLUME_POINT_CLOUD) ||
                (_RenderSelection == RenderSelectionType.RENDER_VOLUME_SURFACE))
            {
                _ImageViewHistogram.ReSynch();
            }

            // The capture is redrawn only when the caller asks for it.
            if (reRenderCapture)
            {
                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
            }
        }

        //---------------------------------------------------
		//   Shows the Stopped State of BinFill
		//---------------------------------------------------
        private void ShowBinFillStoppedState()
        {
            // Stops a run. With ROIs off and the overlay path removed, the refresh flags make the
            // next UpdateBinFillVolumeRendering take every shown 3D model out of the group, and
            // the capture is always redrawn.
            _BinFillRunning = false;

            SetBinFillControlsState(true);
            _BinFillShowROIs = false;
            Remove2DBinFillROIs();
            _BinFillVolume3DRefresh = true;
            _BinFillLiveTopFrame3DRefresh = true;
            _BinFillLiveLevel3DRefresh = true;
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }
    }
}

/*
 * Resets the main window after a sensor link ends, re-runs the processing pipeline on a stored
 * capture, and checks values typed into edit boxes before copying them into shared parameter
 * fields. SetPostDisconnectionState clears the live-capture state, keeps stored captures browsable
 * through the scroller, and disables the controls that need a live sensor.
 * OnUserEditFieldLostFocus routes each edit box by sender. It first offers the box to the
 * application-specific handlers, then runs a chain of range checks built on
 * GetValidatedInt32EditFieldValue, which clamps the text and reports whether the stored value
 * changed. Filter edits set _PipelineInputsChanged, which OnReRunPipelineButtonClicked also sets
 * when the native pipeline must reload its calibration. The autorange helpers turn a histogram
 * into display limits for one value type each.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TOF3DLibrary;

namespace TOFViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Takes the state the active descriptor should end in. Afterwards no application is
        /// selected, recording is off, pooled captures are gone, and only offline controls stay
        /// enabled. The capture list itself is kept so earlier frames can still be viewed.
        /// </summary>
        private void SetPostDisconnectionState(SensorDescriptor.State endingState)
        {
            // Drops back to the no-application ID and immediately loads the matching config, so
            // the ID and config fields stay a consistent pair for later lookups.
            _SensorApplicationID = ApplicationConfig.APP_ID_NO_APPLICATION;
            _SensorApplicationConfig = ApplicationConfig.LookupAppConfig(_SensorApplicationID);
            _CaptureRecording = false;
            // Only _CapturePool is cleared here. _CaptureList is kept, and the branch below relies
            // on it to leave the last captured frames on screen.
            _CapturePool.Clear();
            if (_CaptureList.Count > 0)
            {
                // Points the scroller at the last capture. With 5 stored captures this passes a
                // count of 5, index 4, and the frame number of the fifth entry.
                _SlimlineScroller.UpdateScrollerState(_CaptureList.Count, _CaptureList.Count - 1, _CaptureList[_CaptureList.Count - 1].FrameNumber, true);
                // The scroller is only made visible when there are at least two captures to move
                // between.
                if (_CaptureList.Count > 1)
                {
                    _SlimlineScroller.Visibility = Visibility.Visible;
                }
                _SaveImageButton.IsAvailable = true;
                // Pipeline controls are reloaded from the last capture only when more than one
                // capture is stored. With exactly one capture, neither
                // PipelineParametersToUserControls call in this block runs.
                if (_CaptureList.Count > 1)
                {
                    TOFCapture capture = _CaptureList[_CaptureList.Count - 1];
                    // The re-run button is shown for this capture type only when the calibration
                    // combo box lists at least one calibration. This matches the first check in
                    // OnReRunPipelineButtonClicked.
                    if (capture is BannerCapture)
                    {
                        if (_CalibrationSerialNumberComboBox.Items.Count > 0)
                        {
                            _ReRunPipelineButton.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            _ReRunPipelineButton.Visibility = Visibility.Collapsed;
                        }
                    }
                    // _PipelineUseCaptureValues picks whether the controls show the parameters
                    // stored with the capture or the session's _SensorParameters. The second
                    // argument differs between the two calls.
                    if (_PipelineUseCaptureValues)
                    {
                        PipelineParametersToUserControls(capture.SensorParameters, false);
                    }
                    else
                    {
                        PipelineParametersToUserControls(_SensorParameters, true);
                    }
                }
            }
            else
            {
                // With no stored captures at all, the controls fall back to the session
                // parameters.
                PipelineParametersToUserControls(_SensorParameters, true);
            }

            // The customer-mode fault flag and the return-to-factory panel are cleared together,
            // so a later connection starts without that panel showing.
            _SensorCustomerModeFault = false;
            _ReturnToFactoryUserControl.Visibility = Visibility.Collapsed;
            // While offline, files may be dropped on the window itself but not on the sensor
            // settings expander.
            AllowDrop = true;
            _SensorSettingsExpander.AllowDrop = false;       
            _LoadImageButton.IsAvailable = true;
            _DisconnectButton.IsAvailable = false;
            _DisconnectButton.Visibility = Visibility.Collapsed;
            _SensorSelectorComboBox.IsEnabled = true;
            _TriggerButton.IsAvailable = false;
            _TriggerButton.Visibility = Visibility.Hidden;
            _FmodComboBox.IsEnabled = false;
            // The trigger mode combo box is disabled and its initialized flag reset together, so
            // the next connection does not see it as already set up.
            _TriggerModeComboBoxInitialized = false;
            _TriggerModeComboBox.IsEnabled = false;
            _TriggerDelayEditBox.IsEnabled = false;
            _TriggerDelaySlider.IsEnabled = false;
            _FPSEditBox.IsEnabled = false;
            _IlluminationPowerPercentEditBox.IsEnabled = false;
            _IlluminationPowerPercentSlider.IsEnabled = false;
            _IlluminationPowEditBox.IsEnabled = false;
            _IlluminationPowerSlider.IsEnabled = false;
            _VignetteRemovalCheckBox.IsEnabled = false;
            _DCSToAmpDistanceLUTCheckBox.IsEnabled = false;
            _FrameOutputModeComboBox.IsEnabled = false;
            _UploadLocEditBox.IsEnabled = false;
            _UploadButton.IsEnabled = false;
            _LowerLimitEditBox.IsEnabled = false;
            _UpperLimitEditBox.IsEnabled = false;
            // The industrial protocol combo box's initialized flag is reset for the same reason as
            // the trigger mode one above.
            _IndustrialProtocolModeComboBoxInitialized = false;
            _FramesReceivedStackPanel.Visibility = Visibility.Collapsed;
            _FramesLostStackPanel.Visibility = Visibility.Collapsed;
            _FrameLiveReceiveCountStackPanel.Visibility = Visibility.Collapsed;
            _FrameLiveReceiveTimeStackPanel.Visibility = Visibility.Collapsed;
            _DiscoveredSensorsListControl.IsEnabled = true;
            // The discovered-sensors entry is marked disconnected by the session IP address here.
            // The call inside the descriptor block below does the same by MAC address when a
            // descriptor is active.
            _DiscoveredSensorsListControl.SetEntryConnectionState(_SensorParameters.SensorIPAddress, false);
            // Stop followed by Reset leaves the wait timer at zero, so the next Start measures
            // from the next connection only.
            _WaitingForImageStopwatch.Stop();
            _WaitingForImageStopwatch.Reset();
            _CaptureInformationGrid.Visibility = Visibility.Collapsed;
            _CaptureInformationTextBlock.Text = "";
            _ConnectionExpander.IsExpanded = true;
            // The discovery panel reappears only when _SensorDiscoveryUserControlAllowed permits
            // it.
            _SensorDiscoveryUserControl.Visibility = (_SensorDiscoveryUserControlAllowed) ? Visibility.Visible : Visibility.Collapsed;
            _SensorMaintenanceExpander.Visibility = Visibility.Collapsed;
            // The descriptor receives endingState before the reference is dropped. The discovery
            // control's ConnectedDescriptor is cleared with it, so neither keeps pointing at the
            // old sensor.
            if (_ActiveDescriptor != null)
            {
                _DiscoveredSensorsListControl.SetEntryConnectionState(_ActiveDescriptor.MACAddress, false);
                _ActiveDescriptor.SensorState = endingState;
                _ActiveDescriptor = null;
                _SensorDiscoveryUserControl.ConnectedDescriptor = null;
            }
            _ImagePlaybackUserControl.IsConnected = false;
            // Each application view is switched to its offline look first. The active controls,
            // discovery list and title are refreshed last so they read the state set above.
            ShowTeachLocateConnectedState(false);
            ShowBinFillConnectedState(false);
            ShowFlowConnectedState(false);
            ShowDatumsConnectedState(false, false, false);
            ShowIndustrialProtocolViewerOfflineMode(true);
            UpdateAllActiveControls();
            UpdateDiscoveryUserControl(true);
            UpdateTitle(null);
        }

        /// <summary>
        /// Moves the 3D camera along Z to the slider value while keeping its X and Y. Because the
        /// view was changed by hand, it clears the reset-view selector's reset state. Nothing
        /// happens before the camera exists.
        /// </summary>
        private void OnPerspectiveCameraSliderChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            if (_3DPerspectiveCamera != null)
            {
                System.Windows.Media.Media3D.Point3D position = _3DPerspectiveCamera.Position;
                _3DPerspectiveCamera.Position = new System.Windows.Media.Media3D.Point3D(position.X, position.Y, e.NewValue);
                _3DResetViewSelector.ResetState = false;
            }
        }

        /// <summary>
        /// Starts a new teach session by discarding earlier teach samples and the teach background,
        /// then raising _TeachRecording.
        /// </summary>
        private void OnTeachButtonClicked(object sender, RoutedEventArgs e)
        {
            _TeachList.Clear();
            _TeachBackground = null;
            _TeachRecording = true;
        }

        /// <summary>
        /// Acts only while a command port exists. It sends the flow teach command, shows that it is
        /// waiting for the next trigger, and arms _FlowInputsTeachArmed.
        /// </summary>
        private void OnTeachMountingHeightButtonClicked(object sender, RoutedEventArgs e)
        {
            if(_SensorCommandPort != null)
            {
                _SensorCommandPort.SendFlowTeach();
                _FlowInputsTeachStatusTextBlock.Text = "Waiting For Next Trigger...";
                _FlowInputsTeachArmed = true;
            }
        }

        /// <summary>
        /// Re-processes the capture selected by the scroller with the calibration chosen in the
        /// combo box, and then redraws it. It works only offline. The button hides itself when no
        /// calibration is listed or a port is still open.
        /// </summary>
        private void OnReRunPipelineButtonClicked(object sender, RoutedEventArgs e)
        {
            TOFCapture capture = null;

            // If there are no calibrations in the calibration folder we can't re-run the pipeline
            if(_CalibrationSerialNumberComboBox.Items.Count <= 0)
            {
                _ReRunPipelineButton.Visibility = Visibility.Collapsed;
                return;
            }

            // Re-rerunning the pipeline with a live sensor makes no sense...
            if ((_SensorCommandPort != null) || (_SensorCapturePort != null))
            {
                _ReRunPipelineButton.Visibility = Visibility.Collapsed;
                return;
            }

            // Get the current capture...
            lock(_CaptureLock)
            {
                // There should always be at least one capture
                if(_CaptureList.Count <= 0)
                {
                    return;
                }

                // The display index better be valid as well...
                if(_SlimlineScroller.IsDisplayIndexValid == false)
                {
                    return;
                }

                // The count check, the index validity check and the read all happen under
                // _CaptureLock, so the list cannot change between them.
                capture = _CaptureList[_SlimlineScroller.DisplayIndex];
            }

            // If there is no display capture there is nothing to do...
            if (capture == null)
            {
                return;
            }

            // If the pipeline has not been initialized or has been flushed we need to load the strength calibration...
            if (TOF3DInteropLibrary.PipelineIsInitialized() != 1)
            {
                // A result other than 1 means the native pipeline is not set up. The active
                // calibration ID is cleared and inputs are marked changed before the calibration
                // comparison below.
                _PipelineActiveSerialID = "";
                _PipelineInputsChanged = true;
            }

            // If the active calibration id doesn't match the currently selected calibration into the pipeline library...
            if (_PipelineActiveSerialID != (_CalibrationSerialNumberComboBox.SelectedItem as string))
            {
                // The calibration path is relative to the working directory and is handed to the
                // native call as ASCII bytes.
                String fullCalibrationFilePath = @".\Calibrations\" + (_CalibrationSerialNumberComboBox.SelectedItem as string);
                byte[] fullCalibrationFilePathBytes = System.Text.Encoding.ASCII.GetBytes(fullCalibrationFilePath);

                // Strength calibration data for the same path is loaded before the native update,
                // which receives _appSettingsVM.StrengthCalList alongside the path bytes.
                LoadStrengthCalData(fullCalibrationFilePath);

                if (TOF3DInteropLibrary.PipelineUpdateCalibration(ref fullCalibrationFilePathBytes, ref _appSettingsVM.StrengthCalList) != 1)
                {
                    // On failure the active ID is cleared and inputs are marked changed. The next
                    // click then attempts the load again instead of assuming the old calibration
                    // is active.
                    _PipelineActiveSerialID = "";
                    _PipelineInputsChanged = true;
                    return;
                }
                // The selected calibration name is recorded only after a successful update, so a
                // later click with the same selection skips the reload.
                _PipelineActiveSerialID = _CalibrationSerialNumberComboBox.SelectedItem as string;
            }

            // Re-run the pipeline, if it worked, compute the displayed statistics and force a re-render...
            if (RunBannerCapturePipeline(capture, true, _PipelineUseCaptureValues) == false)
            {
                return;
            }

            // Compute the displayed capture statistics and set the current display ranges...
            ComputePipelineStatistics(capture, false, true);

            // Display the captured image...
            RenderTOFCapture(capture, _DisplayParameters, _RenderSelection, _ValueSelection);
        }

        /// <summary>
        /// Parses the box text as an int, clamps it to minimumValue..maximumValue, and writes
        /// clamped text back. Returns true only when actualValue changed. Text that does not parse
        /// returns false and leaves both the box and actualValue untouched. Example with range
        /// 1..300 and actualValue 100: typing 450 sets the text to 300, stores 300 and returns
        /// true; leaving 300 in place afterwards returns false. The minimum is tested first, so if
        /// a caller's bounds cross, a value below the minimum still becomes the minimum.
        /// </summary>
        internal static bool GetValidatedInt32EditFieldValue(TextBox textBox, int minimumValue, int maximumValue, ref int actualValue)
        {
            int tempValue = actualValue;

            // Convert the value to an int, return immediately if no value has been entered...
            try
            {
                tempValue = Convert.ToInt32(textBox.Text);
            }
            catch (Exception)
            {
                return false;
            }

            // Set the value to the minimum value if less than that...
            if (tempValue < minimumValue)
            {
                tempValue = minimumValue;
                textBox.Text = tempValue.ToString();
            }

            // Set the value to the maximum value if greater than that...
            else if (tempValue > maximumValue)
            {
                tempValue = maximumValue;
                textBox.Text = tempValue.ToString();
            }

            // If the value has changed return true so the caller can take any other actions needed...
            if (actualValue != tempValue)
            {
                actualValue = tempValue;
                return true;
            }

            // Otherwise return false since nothing changed...
            return false;
        }

        /// <summary>
        /// Works like the int version for floats, but clamped values are written back with at most
        /// singlePrecision decimals. The format is built as {0:0. plus one # per decimal plus }, so
        /// a precision of 2 gives {0:0.##} and a maximum of 3.14159 shows as 3.14. An in-range
        /// entry keeps the user's own text. Convert.ToSingle parses with the current culture's
        /// decimal separator.
        /// </summary>
        private bool GetValidatedSingleEditFieldValue(TextBox textBox, float minimumValue, float maximumValue, ref float actualValue, int singlePrecision)
        {
            float tempValue = actualValue;

            // Create a formatting string based on the desired single precision...
            String formatString = "{0:0.";
            for (int p = 0; p < singlePrecision; p++)
            {
                formatString += "#";
            }
            formatString += "}";

            // Convert the value to a float, return immediately if no value has been entered...
            try
            {
                tempValue = Convert.ToSingle(textBox.Text);
            }
            catch (Exception)
            {
                return false;
            }

            // Set the value to the minimum value if less than that...
            if (tempValue < minimumValue)
            {
                tempValue = minimumValue;
                textBox.Text = String.Format(formatString, minimumValue);
            }

            // Set the value to the maximum value if greater than that...
            else if (tempValue > maximumValue)
            {
                tempValue = maximumValue;
                textBox.Text = String.Format(formatString, maximumValue);
            }

            // If the value has changed return true so the caller can take any other actions needed...
            if (actualValue != tempValue)
            {
                actualValue = tempValue;
                return true;
            }

            // Otherwise return false since nothing changed...
            return false;
        }

        // autorange DCSs helper function
        private bool AutoRangeSelectedDCSs(TOFCapture capture, TOFHistogram histogram, bool forceValues)
        {
            // A null capture returns false and leaves the DCS display limits as they were.
            int currentMinimum = 0, currentMaximum = 0, rangingLimit = 0, rangingAggressiveness =0;
            int histogramMinimum = 0, histogramMaximum = 0;

            if (capture == null)
            {
                return false;
            }


            // Fetches the ranging aggressiveness for the DCS value type in the current display
            // mode. Only that value is passed on to SetLimits below.
            GetValueSpecificLimits(ValueSelectionType.DCS_0, (_UserDisplayMode == UserDisplayMode.ENGINEERING), ref currentMinimum, ref currentMaximum, ref rangingLimit, ref rangingAggressiveness);

            // The histogram bounds at a 3.0 threshold become the DCS limits. forceValues is handed
            // to SetLimits together with the aggressiveness.
            histogram.ComputeThresholdLimits(3.0, out histogramMinimum, out histogramMaximum);
            _DisplayParameters.DCSLimits.SetLimits(histogramMinimum, histogramMaximum, rangingAggressiveness, forceValues);
            return true;
        }

        // autorange amplitudes helper function
        private bool AutoRangeAmplitudes(TOFCapture capture, TOFHistogram histogram, bool forceValues)
        {
            int currentMinimum = 0, currentMaximum = 0, rangingLimit = 0, rangingAggressiveness = 0;
            int histogramMinimum = 0, histogramMaximum = 0;

            if (capture == null)
            {
                return false;
            }

            // Amplitude limits use the ranging aggressiveness for the amplitude value type in the
            // current display mode.
            GetValueSpecificLimits(ValueSelectionType.AMPLITUDE, (_UserDisplayMode == UserDisplayMode.ENGINEERING), ref currentMinimum, ref currentMaximum, ref rangingLimit, ref rangingAggressiveness);

            histogram.ComputeThresholdLimits(3.0, out histogramMinimum, out histogramMaximum);
            // Bounds above 10 that end in 1 are stepped down by one: 41 becomes 40, 101 becomes
            // 100 and 11 becomes 10. Values of 10 or less are left alone. The same rule is applied
            // to the maximum just below.
            if ((histogramMinimum > 10) && (histogramMinimum % 10 == 1))
            {
                histogramMinimum--;
            }
            if ((histogramMaximum > 10) && (histogramMaximum % 10 == 1))
            {
                histogramMaximum--;
            }
            _DisplayParameters.AmplitudeLimits.SetLimits(histogramMinimum, histogramMaximum, rangingAggressiveness, forceValues);
            return true;
        }

        // autorange distances helper function
        private bool AutoRangeDistances(TOFCapture capture, TOFHistogram histogram, bool forceValues)
        {
            int currentMinimum = 0, currentMaximum = 0, rangingLimit = 0, rangingAggressiveness = 0;
            int histogramMinimum = 0, histogramMaximum = 0;

            if (capture == null)
            {
                return false;
            }

            // Distance limits are keyed to the radial distance value type, and the histogram
            // threshold here is 2.5 instead of the 3.0 used for DCS and amplitudes.
            GetValueSpecificLimits(ValueSelectionType.DISTANCE_RADIAL, (_UserDisplayMode == UserDisplayMode.ENGINEERING), ref currentMinimum, ref currentMaximum, ref rangingLimit, ref rangingAggressiveness);

            histogram.ComputeThresholdLimits(2.5, out histogramMinimum, out histogramMaximum);
            _DisplayParameters.DistanceMMLimits.SetLimits(histogramMinimum, histogramMaximum, rangingAggressiveness, forceValues);
            return true;
        }

        // autorange Zs helper function
        private bool AutoRangeZs(TOFCapture capture, TOFHistogram histogram, bool forceValues)
        {
            int currentMinimum = 0, currentMaximum = 0, rangingLimit = 0, rangingAggressiveness = 0;
            int histogramMinimum = 0, histogramMaximum = 0;

            if (capture == null)
            {
                return false;
            }

            // Z limits are keyed to the point Z value type and also use a 2.5 threshold.
            GetValueSpecificLimits(ValueSelectionType.POINT_Z, (_UserDisplayMode == UserDisplayMode.ENGINEERING), ref currentMinimum, ref currentMaximum, ref rangingLimit, ref rangingAggressiveness);

            histogram.ComputeThresholdLimits(2.5, out histogramMinimum, out histogramMaximum);
            // Unlike the other helpers, the Z range is written straight into ZMMLimits.Minimum and
            // Maximum by AutoLimitsGenerator. It takes the threshold bounds, the histogram's full
            // minimum and maximum, the ranging limit and the aggressiveness, instead of going
            // through SetLimits.
            AutoLimitsGenerator.GenerateLimits(histogramMinimum, histogramMaximum, histogram.MinimumValue, histogram.MaximumValue, rangingLimit, rangingAggressiveness, ref _DisplayParameters.ZMMLimits.Minimum, ref _DisplayParameters.ZMMLimits.Maximum);
 
            // The 3D model's rotation origin is recomputed from the display parameters once the Z
            // range has been rewritten.
            Update3DModelRotationOrigin(_DisplayParameters);
            return true;
        }

        private void OnDisplayAutoButtonClicked(object sender, RoutedEventArgs e)
        {
            TOFCapture capture = GetDisplayedCapture();

            switch (_DataSourceSelection)
            {
                case DataSourceSelectionType.DATA_SOURCE_BACKGROUND:
                case DataSourceSelectionType.DATA_SOURCE_MOTION:
                case DataSourceSelectionType.DATA_SOURCE_MOTION_OVER_BACKGROUND:
                default:
                    break;
            }
        }

        // handler for display parameter editbox lost focus... any editbox, basically meaning updated data by user
        //  we can distinguish them by the sender block
        private void OnUserEditFieldLostFocus(object sender, RoutedEventArgs e)
        {
            // The selected sensor type text decides which capture class and which settings entries
            // receive the IP and filter values below.
            String sensorCustomerMode = (_SensorSelectorComboBox.SelectedItem as ListBoxItem).Content as String;

            // Each application-specific handler sees the sender first. The first one that returns
            // true has taken the box, and this method stops there.
            if (AuthenticateBinFillUserEntries(sender) == true)
            {
                return;
            }

            if (AuthenticateFlowUserEntries(sender) == true)
            {
                return;
            }

            if (AuthenticateTeachLocateUserEntries(sender) == true)
            {
                return;
            }

            if (AuthenticateDatumsUserEntries(sender) == true)
            {
                return;
            }

            if (sender == _CaptureTotalSamplesTextBox)
            {
                // The capture sample count is kept within 1..300. Each of the eight integration
                // boxes below maps in order to one slot, 0 to 7, of _CaptureIntegratioTimesUsec,
                // clamped to 1..10000.
                GetValidatedInt32EditFieldValue(_CaptureTotalSamplesTextBox, 1, 300, ref _CaptureTotalSamples);
            }
            else if (sender == _CaptureIntegration1UsecTextBox)
            {
                GetValidatedInt32EditFieldValue(_CaptureIntegration1UsecTextBox, 1, 10000, ref _CaptureIntegratioTimesUsec[0]);
            }
            else if (sender == _CaptureIntegration2UsecTextBox)
            {
                GetValidatedInt32EditFieldValue(_CaptureIntegration2UsecTextBox, 1, 10000, ref _CaptureIntegratioTimesUsec[1]);
            }
            else if (sender == _CaptureIntegration3UsecTextBox)
            {
                GetValidatedInt32EditFieldValue(_CaptureIntegration3UsecTextBox, 1, 10000, ref _CaptureIntegratioTimesUsec[2]);
            }
            else if (sender == _CaptureIntegration4UsecTextBox)
            {
                GetValidatedInt32EditFieldValue(_CaptureIntegration4UsecTextBox, 1, 10000, ref _CaptureIntegratioTimesUsec[3]);
            }
            else if (sender == _CaptureIntegration5UsecTextBox)
            {
                GetValidatedInt32EditFieldValue(_CaptureIntegration5UsecTextBox, 1, 10000, ref _CaptureIntegratioTimesUsec[4]);
            }
            else if (sender == _CaptureIntegration6UsecTextBox)
            {
                GetValidatedInt32EditFieldValue(_CaptureIntegration6UsecTextBox, 1, 10000, ref _CaptureIntegratioTimesUsec[5]);
            }
            else if (sender == _CaptureIntegration7UsecTextBox)
            {
                GetValidatedInt32EditFieldValue(_CaptureIntegration7UsecTextBox, 1, 10000, ref _CaptureIntegratioTimesUsec[6]);
            }
            else if (sender == _CaptureIntegration8UsecTextBox)
            {
                GetValidatedInt32EditFieldValue(_CaptureIntegration8UsecTextBox, 1, 10000, ref _CaptureIntegratioTimesUsec[7]);
            }
            else if (sender == _HostIPAddressTextBox)
            {
                // The host address is copied only for one sensor type selection, both into that
                // capture class's parameters and into the saved settings.
                if(sensorCustomerMode == "Banner Demo")
                {
                    MelexisCapture.TofParameters.HostIPAddress = _HostIPAddressTextBox.Text;
                    TOFViewer.Properties.Settings.Default.MelexisHostIPAddress = _HostIPAddressTextBox.Text;
                }
            }
            else if (sender == _SensorIPAddress)
            {
                // The sensor address is read from the shared command-port address field,
                // IPAddr.StringVal, rather than from the text box. It is copied into the capture
                // class matching the selection, and every branch except the last also saves it to
                // settings.
                if (sensorCustomerMode == "Banner Demo")
                {
                    MelexisCapture.TofParameters.SensorIPAddress = BannerCommandPort.IPAddr.StringVal;
                    TOFViewer.Properties.Settings.Default.MelexisDevIPAddr = BannerCommandPort.IPAddr.StringVal;
                }
                else if (sensorCustomerMode == "Banner Sensor")
                {
                    BannerCapture.TofParameters.SensorIPAddress = BannerCommandPort.IPAddr.StringVal;
                    TOFViewer.Properties.Settings.Default.BannerIPAddr = BannerCommandPort.IPAddr.StringVal;
                }
                else if (sensorCustomerMode == "zenneTra 03D302")
                {
                    zenneTraCapture.TofParameters.SensorIPAddress = BannerCommandPort.IPAddr.StringVal;
                    TOFViewer.Properties.Settings.Default.zenneTraDevIPAddr = BannerCommandPort.IPAddr.StringVal;
                }
                else if (sensorCustomerMode == "zenneTra 03X1xx")
                {
                    zenneTraO3X1xxCapture.TofParameters.SensorIPAddress = BannerCommandPort.IPAddr.StringVal;
                    TOFViewer.Properties.Settings.Default.zenneTra03X1xxDevIPAddr = BannerCommandPort.IPAddr.StringVal;
                }
                else if (sensorCustomerMode == "Sick Visionary-T")
                {
                    SickCapture.TofParameters.SensorIPAddress = BannerCommandPort.IPAddr.StringVal;
                    TOFViewer.Properties.Settings.Default.SickDevIPAddr = BannerCommandPort.IPAddr.StringVal;
                }
                else if (sensorCustomerMode == "Benewake CE30-C")
                {
                    BenewakeCapture.TofParameters.SensorIPAddress = BannerCommandPort.IPAddr.StringVal;
                }
            }
            else if (sender == _FilteredZMinimumTextBox)
            {
                // Z filter bounds are validated into _SensorParameters, with 1..10000 as the
                // range. Only a real change marks the pipeline inputs changed and is mirrored into
                // the capture parameters, and only for two of the sensor type selections.
                if (GetValidatedInt32EditFieldValue(_FilteredZMinimumTextBox, 1, 10000, ref _SensorParameters.ZMinimumMM))
                {
                    _PipelineInputsChanged = true;
                    if (sensorCustomerMode == "Banner Demo")
                    {
                        MelexisCapture.TofParameters.ZMinimumMM = _SensorParameters.ZMinimumMM;
                    }
                    else if (sensorCustomerMode == "Banner Sensor")
                    {
                        BannerCapture.TofParameters.ZMinimumMM = _SensorParameters.ZMinimumMM;
                    }                    
                }
            }
            else if (sender == _FilteredZMaximumTextBox)
            {
                if (GetValidatedInt32EditFieldValue(_FilteredZMaximumTextBox, 1, 10000, ref _SensorParameters.ZMaximumMM))
                {
                    _PipelineInputsChanged = true;
                    if (sensorCustomerMode == "Banner Demo")
                    {
                        MelexisCapture.TofParameters.ZMaximumMM = _SensorParameters.ZMaximumMM;
                    }
                    else if (sensorCustomerMode == "Banner Sensor")
                    {
                        BannerCapture.TofParameters.ZMaximumMM = _SensorParameters.ZMaximumMM;
                    }
                }
            }
            else if (sender == _FilteredAmplitudeMinimumTextBox)
            {
                // The amplitude and distance bounds are clamped against each other: the minimum
                // must stay below the current maximum, and the maximum above the current minimum.
                // With a maximum of 500, typing 800 as the minimum stores 499. The distance
                // minimum may be 0, while the amplitude minimum starts at 1.
                if (GetValidatedInt32EditFieldValue(_FilteredAmplitudeMinimumTextBox, 1, _SensorParameters.AmplitudeMaximum - 1, ref _SensorParameters.AmplitudeMinimum))
                {
                    _PipelineInputsChanged = true;
                    if (sensorCustomerMode == "Banner Demo")
                    {
                        MelexisCapture.TofParameters.AmplitudeMinimum = _SensorParameters.AmplitudeMinimum;
                        // One selection also saves the amplitude and distance bounds to settings.
                        // The other only updates its capture class parameters.
                        TOFViewer.Properties.Settings.Default.MelexisAmpMin = _SensorParameters.AmplitudeMinimum;
                    }
                    else if (sensorCustomerMode == "Banner Sensor")
                    {
                        BannerCapture.TofParameters.AmplitudeMinimum = _SensorParameters.AmplitudeMinimum;
                    }
                }
            }
            else if (sender == _FilteredAmplitudeMaximumTextBox)
            {
                if (GetValidatedInt32EditFieldValue(_FilteredAmplitudeMaximumTextBox, _SensorParameters.AmplitudeMinimum + 1, 1000000, ref _SensorParameters.AmplitudeMaximum))
                {
                    _PipelineInputsChanged = true;
                    if (sensorCustomerMode == "Banner Demo")
                    {
                        MelexisCapture.TofParameters.AmplitudeMaximum = _SensorParameters.AmplitudeMaximum;
                        TOFViewer.Properties.Settings.Default.MelexisAmpMax = _SensorParameters.AmplitudeMaximum;
                    }
                    else if (sensorCustomerMode == "Banner Sensor")
                    {
                        BannerCapture.TofParameters.AmplitudeMaximum = _SensorParameters.AmplitudeMaximum;
                    }
                }
            }
            else if (sender == _FilteredDistanceMinimumTextBox)
            {
                if (GetValidatedInt32EditFieldValue(_FilteredDistanceMinimumTextBox, 0, _SensorParameters.DistanceMaximumMM - 1, ref _SensorParameters.DistanceMinimumMM))
                {
                    _PipelineInputsChanged = true;
                    if (sensorCustomerMode == "Banner Demo")
                    {
                        MelexisCapture.TofParameters.DistanceMinimumMM = _SensorParameters.DistanceMinimumMM;
                        TOFViewer.Properties.Settings.Default.MelexisDistMin = _SensorParameters.DistanceMinimumMM;
                    }
                    else if (sensorCustomerMode == "Banner Sensor")
                    {
                        BannerCapture.TofParameters.DistanceMinimumMM = _SensorParameters.DistanceMinimumMM;
                    }
                }
            }
            else if (sender == _FilteredDistanceMaximumTextBox)
            {
                if (GetValidatedInt32EditFieldValue(_FilteredDistanceMaximumTextBox, _SensorParameters.DistanceMinimumMM + 1, 10000, ref _SensorParameters.DistanceMaximumMM))
                {
                
                   _PipelineInputsChanged = true;
                    if (sensorCustomerMode == "Banner Demo")
                    {
                        MelexisCapture.TofParameters.DistanceMaximumMM = _SensorParameters.DistanceMaximumMM;
                        TOFViewer.Properties.Settings.Default.MelexisDistMax = _SensorParameters.DistanceMaximumMM;
                    }
                    else if (sensorCustomerMode == "Banner Sensor")
                    {
                        BannerCapture.TofParameters.DistanceMaximumMM = _SensorParameters.DistanceMaximumMM;
                    }
                }
            }
            else if (sender == _FocusAreaWidthTextBox)
            {
                // Focus area width, height (5..200) and step size (1..10) call
                // HandleFocusAreaChanged only when the value actually changed.
                if (GetValidatedInt32EditFieldValue(_FocusAreaWidthTextBox, 5, 200, ref _FocusAreaWidth))
                {
                    HandleFocusAreaChanged();
                }
            }
            else if (sender == _FocusAreaHeightTextBox)
            {
                if (GetValidatedInt32EditFieldValue(_FocusAreaHeightTextBox, 5, 200, ref _FocusAreaHeight))
                {
                    HandleFocusAreaChanged();
                }
            }
            else if (sender == _FocusAreaStepSizeTextBox)
            {
                if (GetValidatedInt32EditFieldValue(_FocusAreaStepSizeTextBox, 1, 10, ref _FocusAreaStepSize))
                {
                    HandleFocusAreaChanged();
                }
            }
            else if (sender == _ObjectSizeCutoffTextBox)
            {
                GetValidatedInt32EditFieldValue(_ObjectSizeCutoffTextBox, 1, 10000, ref _ObjectSizeCutoffPoints);
            }
            else if (sender == _BackgroundDistanceThresholdTextBox)
            {
                GetValidatedInt32EditFieldValue(_BackgroundDistanceThresholdTextBox, 1, 10000, ref _BackgroundDistanceThresholdMM);
            }
            else if (sender == _ProfileGraphDataMinTextBox)
            {
                // The profile graph minimum and maximum are clamped against each other within
                // -10000..10000, like the filter bounds.
                GetValidatedInt32EditFieldValue(_ProfileGraphDataMinTextBox, -10000, (_ProfileGraphDataMaxValue - 1), ref _ProfileGraphDataMinValue);
            }
            else if (sender == _ProfileGraphDataMaxTextBox)
            {
                GetValidatedInt32EditFieldValue(_ProfileGraphDataMaxTextBox, (_ProfileGraphDataMinValue + 1), 10000, ref _ProfileGraphDataMaxValue);
            }
            else if (sender == _TemperatureProfileTimeTextBox)
            {
                GetValidatedInt32EditFieldValue(_TemperatureProfileTimeTextBox, 1, 100000, ref _TemperatureProfileTimeSeconds);
            }
            else if (sender == _TemperatureProfileMinimumTextBox)
            {
                // The temperature bounds are paired within -40..125. The display is redrawn on
                // every focus loss, whether or not the value changed. The same applies to the
                // cursor profile pair below.
                GetValidatedInt32EditFieldValue(_TemperatureProfileMinimumTextBox, -40, (_TemperatureProfileMaximum - 1), ref _TemperatureProfileMinimum);
                RedisplayTemperatureInfo();
            }
            else if (sender == _TemperatureProfileMaximumTextBox)
            {
                GetValidatedInt32EditFieldValue(_TemperatureProfileMaximumTextBox, (_TemperatureProfileMinimum + 1), 125, ref _TemperatureProfileMaximum);
                RedisplayTemperatureInfo();
            }
            else if (sender == _CursorProfileSamplesTextBox)
            {
                GetValidatedInt32EditFieldValue(_CursorProfileSamplesTextBox, 10, 100000, ref _CursorProfileSamples);
            }
            else if (sender == _CursorProfileMinimumTextBox)
            {
                GetValidatedInt32EditFieldValue(_CursorProfileMinimumTextBox, 1, (_CursorProfileMaximum - 1), ref _CursorProfileMinimum);
                ReDisplayCursorProfile(_DataSourceSelection, _ValueSelection);
            }
            else if (sender == _CursorProfileMaximumTextBox)
            {
                GetValidatedInt32EditFieldValue(_CursorProfileMaximumTextBox, (_CursorProfileMinimum + 1), 100000, ref _CursorProfileMaximum);
                ReDisplayCursorProfile(_DataSourceSelection, _ValueSelection);
            }
            else if (sender == _SensorTemporalFilteringTextBox)
            {
                // The temporal filter depth is clamped to 2..5 and sent to the sensor through
                // _bannerCommandPort each time the box loses focus.
                GetValidatedInt32EditFieldValue(_SensorTemporalFilteringTextBox, 2, 5, ref _SensorTemporalFilterDepth);
                _bannerCommandPort.SetFrameAverageNumber(_SensorTemporalFilterDepth);
            }
            else if (sender == _FocusDistanceTextBox)
            {
                int tempActual = 0;
                GetValidatedInt32EditFieldValue(_FocusDistanceTextBox, 1, 10000, ref tempActual);
            }
            else if (sender == _FocusLensIDTextBox)
            {
                // Spaces in the lens ID become underscores, and the box shows the result, so "lens
                // A 1" becomes "lens_A_1". The mount ID box below is treated the same way.
                string inputString = _FocusLensIDTextBox.Text;
 
                // Replace any spaces with underscores...
                while (inputString.Contains(" "))
                {
                    inputString = inputString.Replace(' ', '_');
                    _FocusLensIDTextBox.Text = inputString;
                }
            }
            else if (sender == _FocusMountIDTextBox)
            {
                string inputString = _FocusMountIDTextBox.Text;

                // Replace any spaces with underscores...
                while (inputString.Contains(" "))
                {
                    inputString = inputString.Replace(' ', '_');
                    _FocusMountIDTextBox.Text = inputString;
                }
            }
            else if (sender == _BoresightULCenterXTextBox)
            {
                // Boresight corner centres are clamped: X to 4..268 for every corner, Y to 4..180
                // for the upper-left corner and 4..202 for the other three.
                // HandleBoresightInputsChanged runs after every boresight edit, changed or not.
                GetValidatedInt32EditFieldValue(_BoresightULCenterXTextBox, 4, 268, ref _BoresightULCenterX);
    
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightULCenterYTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightULCenterYTextBox, 4, 180, ref _BoresightULCenterY);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightURCenterXTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightURCenterXTextBox, 4, 268, ref _BoresightURCenterX);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightURCenterYTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightURCenterYTextBox, 4, 202, ref _BoresightURCenterY);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightLLCenterXTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightLLCenterXTextBox, 4, 268, ref _BoresightLLCenterX);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightLLCenterYTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightLLCenterYTextBox, 4, 202, ref _BoresightLLCenterY);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightLRCenterXTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightLRCenterXTextBox, 4, 268, ref _BoresightLRCenterX);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightLRCenterYTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightLRCenterYTextBox, 4, 202, ref _BoresightLRCenterY);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightMinimumValueTextBox)
            {
                // Boresight value bounds are paired like the filter bounds, from 0 up to 10000000.
                // The area bounds start at 10 and go up to 1000000.
                GetValidatedInt32EditFieldValue(_BoresightMinimumValueTextBox, 0, _BoresightMaximumValue - 1, ref _BoresightMinimumValue);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightMaximumValueTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightMaximumValueTextBox, _BoresightMinimumValue + 1, 10000000, ref _BoresightMaximumValue);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightMinimumAreaTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightMinimumAreaTextBox, 10, _BoresightMaximumArea - 1, ref _BoresightMinimumArea);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightMaximumAreaTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightMaximumAreaTextBox, _BoresightMinimumArea + 1, 1000000, ref _BoresightMaximumArea);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightROIWidthTextBox)
            {
                // ROI width and height are each kept within 10..200.
                GetValidatedInt32EditFieldValue(_BoresightROIWidthTextBox, 10, 200, ref _BoresightROIWidth);
                HandleBoresightInputsChanged();
            }
            else if (sender == _BoresightROIHeightTextBox)
            {
                GetValidatedInt32EditFieldValue(_BoresightROIHeightTextBox, 10, 200, ref _BoresightROIHeight);
                HandleBoresightInputsChanged();
            }
        }

        /// <summary>
        /// Copies a parameter set's sensor address into the shared address field and its host
        /// address into the host text box. This is the reverse of the address branches in
        /// OnUserEditFieldLostFocus.
        /// </summary>
        private void SensorParametersToUserControls(TOFParameters sensorParameters)
        {           
            BannerCommandPort.IPAddr.Set(sensorParameters.SensorIPAddress);
            _HostIPAddressTextBox.Text = sensorParameters.HostIPAddress;
        }
    }
}

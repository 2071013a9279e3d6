/*
 * Drives the live view of a time-of-flight sensor and keeps the window's controls in step with the
 * device. A dispatcher timer tick takes the newest capture from the shared list under _CaptureLock
 * and renders it once per new frame number. The same tick feeds the image recorder and refreshes
 * the frame-rate, frame-loss, waiting and recording indicators. Device readbacks are mapped onto
 * combo box selections, and RunBannerCapturePipeline loads capture settings into the interop
 * pipeline before running it. A command-port handler runs grayscale and DCS/HDR capture as a
 * connect, request, disconnect, reconnect loop, and two methods set the window state before and
 * after a connection.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TOFViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Timer handler for the live display; it is the only place in this code that renders
        /// captures arriving in _CaptureList, and it also refreshes the statistics and progress
        /// controls on every tick.
        /// </summary>
        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            TOF3DLibrary.TOFCapture latestCapture = null;
            bool frameRendered = false;

            // The timer is stopped for the whole handler and restarted at the end, so the next
            // interval is counted from the end of this work and a slow render cannot make ticks
            // pile up.
            _DispatcherTimer.Stop();

            // _DisplayJitterStopwatch is restarted as the handler's last step, so the value read
            // here is the time between the end of the previous tick and the start of this one. It
            // reads 0 when the stopwatch was not left running.
            if (_DisplayJitterStopwatch.IsRunning)
            {
                _DisplayJitterStopwatch.Stop();
                _DisplayRenderJitterMsec = _DisplayJitterStopwatch.ElapsedMilliseconds;
            }
            else
            {
                _DisplayRenderJitterMsec = 0;
            }

            // While the 3D view is being dragged, nothing is rendered or updated. The jitter
            // stopwatch stays stopped here, so the next tick reports a jitter of 0.
            if (_3DMouseDragging)
            {
                _DispatcherTimer.Start();
                return;
            }

            // The capture list is shared with the receive side, so the newest entry and the
            // recorder's lead-in are both read under the same lock to get a consistent snapshot.
            lock (_CaptureLock)
            {
                if (_CaptureList.Count > 0)
                {
                    latestCapture = _CaptureList[_CaptureList.Count - 1];
                }

                // The lead-in list is rebuilt on every tick: up to MotionDetectLeadIn captures
                // before the newest one, then the newest. For example, with 10 captures and a
                // lead-in of 3, firstIndex = max(0, 10-1-3) = 6, so indices 6, 7 and 8 are copied,
                // followed by index 9.
                if (_ImageRecorderUserControl.IsRecording)
                {
                    _ImageRecorderUserControl.MotionLeadInList.Clear();
                    if (_ImageRecorderUserControl.MotionDetectIndex > 0 && _ImageRecorderUserControl.MotionDetectLeadIn > 0)
                    {
                        int firstIndex = Math.Max(0, _CaptureList.Count - 1 - _ImageRecorderUserControl.MotionDetectLeadIn);
                        for (int index = firstIndex; index < _CaptureList.Count - 1; index++)
                        {
                            _ImageRecorderUserControl.MotionLeadInList.Add(_CaptureList[index]);
                        }
                    }
                    _ImageRecorderUserControl.MotionLeadInList.Add(latestCapture);
                }
            }

            // A capture is rendered only once. Its FrameNumber must be higher than the last
            // rendered one, and SetPreConnectionState resets _LastFrameNumber to 0 so frames from
            // a new connection pass this test.
            if (latestCapture != null && latestCapture.FrameNumber > _LastFrameNumber)
            {
                _DisplayRenderStopwatch.Restart();
                _LastFrameNumber = latestCapture.FrameNumber;
                RenderTOFCapture(latestCapture, _DisplayParameters, _RenderSelection, _ValueSelection);
                _DisplayRenderStopwatch.Stop();
                _DisplayRenderTimeMsec = _DisplayRenderStopwatch.ElapsedMilliseconds;

                if (!_SaveImageButton.IsAvailable)
                {
                    _SaveImageButton.IsAvailable = true;
                }

                // Each render restarts the waiting timer. The "Waiting For Next Image" message
                // further down appears only after 5000 ms pass with no new frame.
                _WaitingForImageStopwatch.Restart();

                // A new frame hides any waiting message that an earlier tick put up.
                if (_CaptureInformationGrid.Visibility == Visibility.Visible)
                {
                    _CaptureInformationGrid.Visibility = Visibility.Collapsed;
                    _CaptureInformationTextBlock.Text = "";
                }

                frameRendered = true;

                // The recorder gets the lead-in list built under the lock above, not just the
                // single latest capture.
                if (_ImageRecorderUserControl.IsRecording)
                {
                    ImageRecorderSaveImage(_ImageRecorderUserControl.MotionLeadInList, _SensorParameters, _DisplayParameters);
                }

                UpdatePlayBackState();
            }

            // Live statistics are shown only while a capture port exists. The panels are switched
            // to Visible here because other code may have collapsed them.
            if (_SensorCapturePort != null)
            {
                if (_FramesReceivedStackPanel.Visibility == Visibility.Collapsed)
                {
                    _FramesReceivedStackPanel.Visibility = Visibility.Visible;
                }
                if (_FramesLostStackPanel.Visibility == Visibility.Collapsed)
                {
                    _FramesLostStackPanel.Visibility = Visibility.Visible;
                }
                if (_FrameLiveReceiveCountStackPanel.Visibility == Visibility.Collapsed)
                {
                    _FrameLiveReceiveCountStackPanel.Visibility = Visibility.Visible;
                }
                if (_FrameLiveReceiveTimeStackPanel.Visibility == Visibility.Collapsed)
                {
                    _FrameLiveReceiveTimeStackPanel.Visibility = Visibility.Visible;
                }

                UpdateCaptureTimeTextBox(_FrameLiveReceiveTimeTextBox, _SensorCapturePort.CurrentBytesReceived, _SensorCapturePort.CurrentReceiveTimeMsec);

                // A byte count of 0 means no frame is being received right now, so both live
                // fields show dashes instead of numbers.
                if (_SensorCapturePort.CurrentBytesReceived > 0)
                {
                    _FrameLiveReceiveCountTextBox.Text = _SensorCapturePort.CurrentBytesReceived.ToString();
                }
                else
                {
                    _FrameLiveReceiveCountTextBox.Text = "-----";
                    _FrameLiveReceiveTimeTextBox.Text = "-----";
                }

                // Frame rate and loss are measured over windows of at least 2000 ms, as
                // differences from the counters saved when the window began. For example, if
                // FrameNumber goes from 100 to 160, framesReceived is 60, and M_TO_MM /
                // elapsedMsec scales that count into the displayed rate.
                if (_CaptureStopwatch.IsRunning)
                {
                    double elapsedMsec = _CaptureStopwatch.ElapsedMilliseconds;
                    if (elapsedMsec >= 2000.0)
                    {
                        int framesReceived = _SensorCapturePort.FrameNumber - _PreviousFrameNumber;
                        int framesLost = _SensorCapturePort.PortInfo.TotalFramesLost - _PreviousFramesLost;
                        double framesPerSecond = Convert.ToDouble(framesReceived) * M_TO_MM / elapsedMsec;
                        _FramesRateTextBox.Text = string.Format("{0:F1}", framesPerSecond);
                        _FramesLostTextBox.Text = framesLost.ToString();
                        _CaptureStopwatch.Stop();
                    }
                }

                // This runs straight after a finished window, and on the first tick, and saves the
                // baseline counters for the next window.
                if (!_CaptureStopwatch.IsRunning)
                {
                    _PreviousFrameNumber = _SensorCapturePort.FrameNumber;
                    _PreviousFramesLost = _SensorCapturePort.PortInfo.TotalFramesLost;
                    _CaptureStopwatch.Restart();
                }

                if (_WaitingForImageStopwatch.ElapsedMilliseconds > 5000 && _CaptureInformationGrid.Visibility == Visibility.Collapsed)
                {
                    _CaptureInformationTextBlock.Text = "Waiting For Next Image...";
                    _CaptureInformationGrid.Visibility = Visibility.Visible;
                }

                // Makes sure the waiting timer runs even when no frame has been rendered yet since
                // connecting.
                if (!_WaitingForImageStopwatch.IsRunning)
                {
                    _WaitingForImageStopwatch.Restart();
                }

                // The cursor profile and temperature are redrawn only when this tick rendered a
                // new frame.
                if (frameRendered)
                {
                    ReDisplayCursorProfile(_DataSourceSelection, _ValueSelection);
                    RedisplayTemperatureInfo();
                }
            }

            // Progress depends on the recording mode. In RAW_SEQUENCE, samples are counted by the
            // entries in _CaptureRecordingList; in AVERAGED they are counted by TotalSamples in
            // _CaptureAmplitudeSums. The remaining-count text is updated only while samples
            // remain.
            if (_CaptureRecording)
            {
                if (_CaptureRecordingMode == CaptureRecordinMode.RAW_SEQUENCE)
                {
                    int samplesRemaining = _CaptureTotalSamples - _CaptureRecordingList.Count;
                    if (samplesRemaining > 0)
                    {
                        _CaptureTotalSamplesTextBox.Text = samplesRemaining.ToString();
                    }
                    _CalibrationSamplesProgress.Value = _CaptureRecordingList.Count;
                }
                else if (_CaptureRecordingMode == CaptureRecordinMode.AVERAGED)
                {
                    int samplesRemaining = _CaptureTotalSamples - _CaptureAmplitudeSums.TotalSamples;
                    if (samplesRemaining > 0)
                    {
                        _CaptureTotalSamplesTextBox.Text = samplesRemaining.ToString();
                    }
                    _CalibrationSamplesProgress.Value = _CaptureAmplitudeSums.TotalSamples;
                }
                _CalibrationIntegrationsProgress.Value = _CaptureIntegrationTimeIndex;
            }

            // The protocol map is assigned once, on the first tick after the protocol capture has
            // been parsed. SetPreConnectionState resets both the parsed flag and the map so this
            // happens again after reconnecting.
            if (_IndustrialProtocolCapture.Parsed && !_IndustrialProtocolViewerUserControl.IsMapAssigned)
            {
                _IndustrialProtocolViewerUserControl.AssignMap(_IndustrialProtocolCapture);
            }

            // Only the newest protocol data capture is shown, and only when its inbound or
            // outbound change count has gone past the last one shown, so unchanged data is not
            // redrawn every tick.
            if (_IndustrialProtocolViewerUserControl.IsMapAssigned && _IndustrialProtocolViewerUserControl.Visibility == Visibility.Visible)
            {
                if (_IndustrialProtocolDataCaptureList.Count > 0)
                {
                    TOF3DLibrary.IndustrialProtocolDataCapture dataCapture = _IndustrialProtocolDataCaptureList[_IndustrialProtocolDataCaptureList.Count - 1];
                    if (dataCapture.InboundChangeCount > _IndustrialProtocolLastInboundChangeCount || dataCapture.OutboundChangeCount > _IndustrialProtocolLastOutboundChangeCount)
                    {
                        _IndustrialProtocolLastInboundChangeCount = dataCapture.InboundChangeCount;
                        _IndustrialProtocolLastOutboundChangeCount = dataCapture.OutboundChangeCount;
                        _IndustrialProtocolViewerUserControl.ShowDataCapture(dataCapture);
                    }
                }
            }

            UpdateMIMStatus();
            // Starts the interval measured at the top of the next tick as display jitter.
            _DisplayJitterStopwatch.Restart();
            _DispatcherTimer.Start();
        }

        /// <summary>
        /// Runs through Helpers.Invoke. The IsEnabled check means a call while the timer is already
        /// running does not restart it.
        /// </summary>
        private void StartRenderingTimer()
        {
            Helpers.Invoke(new Action(() =>
            {
                if (!_DispatcherTimer.IsEnabled)
                {
                    _DispatcherTimer.Start();
                }
            }));
        }

        private void StopRenderingTimer()
        {
            Helpers.Invoke(new Action(() =>
            {
                _DispatcherTimer.Stop();
            }));
        }

        /// <summary>
        /// Refreshes network interfaces and the discovery list only while neither a command port
        /// nor a capture port exists. The timer is stopped during the refresh and restarted
        /// afterwards, as the display timer is.
        /// </summary>
        private void OnDiscoveryDispatcherTimerTick(object sender, EventArgs e)
        {
            _DiscoveryDispatcherTimer.Stop();
            if (_SensorCommandPort == null && _SensorCapturePort == null)
            {
                _DiscoveryService.RefreshAvailableNetworkInterfaces(false);
                UpdateDiscoveryUserControl(false);
            }
            _DiscoveryDispatcherTimer.Start();
        }

        /// <summary>
        /// Selects the combo box item that matches the device's trigger mode value. Nothing is done
        /// until the combo box has been filled.
        /// </summary>
        private void SetTriggerModeFromDevice(int deviceTriggerModeValue)
        {
            string triggerMode = "";
            bool isInternalTrigger = false;

            if (!_TriggerModeComboBoxInitialized)
            {
                return;
            }

            // Any exception from the lookup, for example a value with no entry, leaves the
            // selection and trigger-delay panel unchanged.
            try
            {
                triggerMode = _BannerSensorTriggerModeIntToString[deviceTriggerModeValue];
                if (triggerMode.ToUpper().Contains("INTERNAL"))
                {
                    isInternalTrigger = true;
                }
            }
            catch (Exception)
            {
                return;
            }

            // Items are compared case-insensitively by converting both sides to upper case. If no
            // item matches, the current selection is kept, but the delay panel is still updated.
            for (int index = 0; index < _TriggerModeComboBox.Items.Count; index++)
            {
                if ((_TriggerModeComboBox.Items[index] as string).ToUpper() == triggerMode.ToUpper())
                {
                    _TriggerModeComboBox.SelectedIndex = index;
                    break;
                }
            }

            // The trigger-delay controls apply only to modes whose name contains "INTERNAL".
            _TriggerDelayStackPanel.Visibility = isInternalTrigger ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Works like SetTriggerModeFromDevice, but without an initialization check or a delay
        /// panel. It returns on the first case-insensitive match and leaves the selection unchanged
        /// when nothing matches.
        /// </summary>
        private void SetOutputModeFromDevice(int outputModeValue)
        {
            string outputMode = "";

            try
            {
                outputMode = _BannerSensorOutputModesIntToString[outputModeValue];
            }
            catch (Exception)
            {
                return;
            }

            for (int index = 0; index < _FrameOutputModeComboBox.Items.Count; index++)
            {
                if (Convert.ToString(_FrameOutputModeComboBox.Items[index]).ToUpper() == outputMode.ToUpper())
                {
                    _FrameOutputModeComboBox.SelectedIndex = index;
                    return;
                }
            }
        }

        private void SetIndustrialProtocolModeFromDevice(int protocolMode)
        {
            if (!_IndustrialProtocolModeComboBoxInitialized)
            {
                return;
            }

            // Device values 1 and 2 map to the same combo indices, value 10 maps to index 3, and
            // every other value selects index 0.
            switch (protocolMode)
            {
                case 1:
                    _IndustrialProtocolModeComboBox.SelectedIndex = 1;
                    break;
                case 2:
                    _IndustrialProtocolModeComboBox.SelectedIndex = 2;
                    break;
                case 10:
                    _IndustrialProtocolModeComboBox.SelectedIndex = 3;
                    break;
                default:
                    _IndustrialProtocolModeComboBox.SelectedIndex = 0;
                    break;
            }
        }

        /// <summary>
        /// Maps a modulation frequency to a combo index. The device value may come in either of two
        /// scales, so 20 and 20000 both select index 3.
        /// </summary>
        private void SetFModFromDevice(int FModValue)
        {
            int selectedIndex;

            switch (FModValue)
            {
                case 8:
                case 8000:
                    selectedIndex = 0;
                    break;
                case 12:
                case 12000:
                    selectedIndex = 1;
                    break;
                case 16:
                case 16000:
                    selectedIndex = 2;
                    break;
                case 20:
                case 20000:
                    selectedIndex = 3;
                    break;
                case 24:
                case 24000:
                    selectedIndex = 4;
                    break;
                case 28:
                case 28000:
                    selectedIndex = 5;
                    break;
                case 32:
                case 32000:
                    selectedIndex = 6;
                    break;
                case 36:
                case 36000:
                    selectedIndex = 7;
                    break;
                case 40:
                case 40000:
                    selectedIndex = 8;
                    break;
                // An unknown value sets SelectedIndex to -1, which clears the combo box selection.
                default:
                    selectedIndex = -1;
                    break;
            }

            _FmodComboBox.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Both bounds are inclusive, so the minimum and maximum versions themselves are accepted.
        /// </summary>
        public bool IsDeviceProtocolSupported(int protocol)
        {
            return protocol >= _SupportedMinDeviceProtocolVersion && protocol <= _SupportedMaxDeviceProtocolVersion;
        }

        /// <summary>
        /// Runs the interop processing pipeline on a capture and marks the corrected data sets as
        /// present. It returns false when the raw inputs are missing or the pipeline inputs are
        /// rejected; the capture is not processed in either case.
        /// </summary>
        private bool RunBannerCapturePipeline(TOF3DLibrary.TOFCapture capture, bool updatePipelineInputs, bool useCaptureValues)
        {
            TOF3DLibrary.TOFParameters parameters = _SensorParameters;

            // The pipeline needs both raw amplitudes and raw radial distances.
            if (!capture.HasDataPackage(TOF3DLibrary.TOFCapture.DATA_SET_RAW_AMPLITUDES) || !capture.HasDataPackage(TOF3DLibrary.TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES))
            {
                return false;
            }

            // Limits come from the capture's own parameters when useCaptureValues is set, and
            // otherwise from the current sensor parameters.
            if (useCaptureValues)
            {
                parameters = capture.SensorParameters;
            }

            // When updatePipelineInputs is false, the pipeline runs with whatever inputs were set
            // by an earlier call.
            if (updatePipelineInputs)
            {
                // The modulation frequency is divided by one million before conversion, and the
                // boolean options are passed as 1 or 0.
                int result = TOF3DInteropLibrary.PipelineUpdateInputs(
                    Convert.ToInt32(capture.ImageWidth),
                    Convert.ToInt32(capture.ImageHeight),
                    Convert.ToInt32(capture.FOVLeft),
                    Convert.ToInt32(capture.FOVTop),
                    Convert.ToInt32(capture.FOVRight),
                    Convert.ToInt32(capture.FOVBottom),
                    Convert.ToInt32(capture.ModulationFrequencyHz / 1000000u),
                    Convert.ToInt32(capture.IlluminationPowerPercent),
                    Convert.ToInt32(capture.IntegrationTimeUsec),
                    capture.FocalLengthMM,
                    capture.PixelPitchXMM,
                    capture.PixelPitchYMM,
                    parameters.AmplitudeMinimum,
                    parameters.AmplitudeMaximum,
                    parameters.DistanceMinimumMM,
                    parameters.DistanceMaximumMM,
                    parameters.ZMinimumMM,
                    parameters.ZMaximumMM,
                    _PipelineDistanceCompensation ? 1 : 0,
                    _PipelineEdgeRemoval ? 1 : 0,
                    _PipelineSpatialFilter,
                    _PipelineAmplitudeCorrection ? 1 : 0);

                // Only a result of 1 counts as success here. Any other value skips the pipeline
                // run.
                if (result != 1)
                {
                    return false;
                }
            }

            // The five corrected data sets are flagged only after ApplyTOFPipeline returns, so
            // readers of the capture see them only once processing has run.
            ApplyTOFPipeline(capture);
            capture.SetDataPackageIncluded(TOF3DLibrary.TOFCapture.DATA_SET_CORRECTED_AMPLITUDES);
            capture.SetDataPackageIncluded(TOF3DLibrary.TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES);
            capture.SetDataPackageIncluded(TOF3DLibrary.TOFCapture.DATA_SET_CORRECTED_Xs);
            capture.SetDataPackageIncluded(TOF3DLibrary.TOFCapture.DATA_SET_CORRECTED_Ys);
            capture.SetDataPackageIncluded(TOF3DLibrary.TOFCapture.DATA_SET_CORRECTED_Zs);
            return true;
        }

        /// <summary>
        /// Ends the grayscale loop. Clearing _IsGSRunning stops _OnCommandPortEvent from issuing
        /// new grayscale requests.
        /// </summary>
        private void StopGrayscaleFrames()
        {
            Helpers.Invoke(new Action(() =>
            {
                StopRenderingTimer();
                _CommandPort.Disconnect();
                _IsGSRunning = false;
            }));
        }

        private void StopDCSFrames()
        {
            Helpers.Invoke(new Action(() =>
            {
                StopRenderingTimer();
                _CommandPort.Disconnect();
                _IsDCSRunning = false;
                // HDR state and index are reset so the next HDR run starts again from the first
                // gain.
                _HDRCaptureState = HDRCaptureState.FINISHED;
                _HDRIndex = 0;
            }));
        }

        /// <summary>
        /// Runs grayscale and DCS capture as a loop over short connections. Each request is sent on
        /// CONNECTED, and the connection is closed once the reply arrives. While the matching
        /// running flag is set, the handler reconnects, and the next CONNECTED event sends the next
        /// request.
        /// </summary>
        private void _OnCommandPortEvent(object sender, TOF3DLibrary.CommandPortEventArgs e)
        {
            if (e.EventType == TOF3DLibrary.CommandPortEventType.CONNECTED)
            {
                if (_IsGSRunning)
                {
                    // Grayscale takes priority: when both flags are set, only a grayscale request
                    // is sent.
                    _CommandPort.GetGrayscaleData(160, 60);
                    return;
                }

                if (_IsDCSRunning)
                {
                    // In HDR mode the state decides the step on each connection: send the current
                    // gain, or request the frames for that gain. Any other state sends nothing.
                    if (_IsHDRRunning)
                    {
                        switch (_HDRCaptureState)
                        {
                            case HDRCaptureState.SENDING_GAIN_VALUE:
                                string gainValue = _HDRGains[_HDRIndex].ToString();
                                _CommandPort.Set3DGainValue(gainValue);
                                break;
                            case HDRCaptureState.GETTING_CAPTURE_DATA:
                                _CommandPort.GetDCSData(160, 60);
                                break;
                        }
                        return;
                    }

                    _CommandPort.GetDCSData(160, 60);
                }
            }
            else if (e.EventType == TOF3DLibrary.CommandPortEventType.SET_3D_GAIN_VALUE_COMPLETED)
            {
                // Each gain change uses its own connection. After it completes, the state moves on
                // and a reconnect triggers the DCS request for that gain.
                _CommandPort.Disconnect();
                if (_IsDCSRunning && _IsHDRRunning && _HDRCaptureState == HDRCaptureState.SENDING_GAIN_VALUE)
                {
                    _HDRCaptureState = HDRCaptureState.GETTING_CAPTURE_DATA;
                    _CommandPort.Connect("192.168.7.2", TOF3DLibrary.CommandPort.DEFAULT_PORT_NUMBER);
                }
            }
            else if (e.EventType == TOF3DLibrary.CommandPortEventType.GRAYSCALE_IMAGE_RECEIVED)
            {
                // Parsing and rendering run through Helpers.Invoke. Exceptions are swallowed, and
                // in that case no reconnect happens.
                Helpers.Invoke(new Action(() =>
                {
                    try
                    {
                        _CommandPort.Disconnect();
                        _GrayscaleCapture.ParseCapturedData(e.RXBuffer, e.RXBufferLength);
                        _GrayscaleImage.RenderGrayscaleImage(_GrayscaleCapture.GrayscalePixels);
                        _2DImageView.Source = _GrayscaleImage.DisplayBitmap;

                        // The loop continues only while _IsGSRunning is still set. Otherwise the
                        // stop routine runs, which also stops the rendering timer.
                        if (_IsGSRunning)
                        {
                            _CommandPort.Connect("192.168.7.2", TOF3DLibrary.CommandPort.DEFAULT_PORT_NUMBER);
                        }
                        else
                        {
                            StopGrayscaleFrames();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
            else if (e.EventType == TOF3DLibrary.CommandPortEventType.DCS_FRAMES_RECEIVED)
            {
                Helpers.Invoke(new Action(() =>
                {
                    try
                    {
                        _CommandPort.Disconnect();

                        // Each HDR capture is stored in the slot for the current gain. After the
                        // last gain the slots are merged and rendered. With three gains, index
                        // goes 0, 1, 2, and reaching 3 triggers the merge and a reset to 0.
                        if (_IsHDRRunning)
                        {
                            if (_HDRCaptureState == HDRCaptureState.GETTING_CAPTURE_DATA)
                            {
                                // A DCS reply that arrives while HDR is in any state other than
                                // GETTING_CAPTURE_DATA is ignored, apart from the disconnect
                                // above.
                                _HDRCaptures[_HDRIndex].ParseCapturedData(e.RXBuffer, e.RXBufferLength);
                                _HDRIndex++;

                                if (_HDRIndex >= _HDRGains.Count)
                                {
                                    _HDRCapture.MergeCaptures(_HDRCaptures);
                                    _AmplitudeImage.RenderAmplitudeImage(_HDRCapture.Amplitudes, _DisplayParameters);
                                    _2DImageView.Source = _AmplitudeImage.DisplayBitmap;
                                    _DistanceImage.RenderDistanceImage(_HDRCapture.Distances, _DisplayParameters);
                                    _2DImageView.Source = _DistanceImage.DisplayBitmap;
                                    _HDRIndex = 0;
                                }

                                // After each capture the state goes back to SENDING_GAIN_VALUE, so
                                // the loop sends the gain at the current index, which is the first
                                // gain again right after a merge.
                                if (_IsDCSRunning)
                                {
                                    _HDRCaptureState = HDRCaptureState.SENDING_GAIN_VALUE;
                                    _CommandPort.Connect("192.168.7.2", TOF3DLibrary.CommandPort.DEFAULT_PORT_NUMBER);
                                }
                                else
                                {
                                    StopDCSFrames();
                                }
                            }
                        }
                        else
                        {
                            // Without HDR, the four DCS frames, the amplitudes and the distances
                            // are each rendered into their own image, and the view source is set
                            // after each one.
                            _TOFCapture.ParseCapturedData(e.RXBuffer, e.RXBufferLength);
                            _DCS0Image.RenderDCSImage(_TOFCapture.DCSFrames[0], _DisplayParameters);
                            _2DImageView.Source = _DCS0Image.DisplayBitmap;
                            _DCS1Image.RenderDCSImage(_TOFCapture.DCSFrames[1], _DisplayParameters);
                            _2DImageView.Source = _DCS1Image.DisplayBitmap;
                            _DCS2Image.RenderDCSImage(_TOFCapture.DCSFrames[2], _DisplayParameters);
                            _2DImageView.Source = _DCS2Image.DisplayBitmap;
                            _DCS3Image.RenderDCSImage(_TOFCapture.DCSFrames[3], _DisplayParameters);
                            _2DImageView.Source = _DCS3Image.DisplayBitmap;
                            _AmplitudeImage.RenderAmplitudeImage(_TOFCapture.Amplitudes, _DisplayParameters);
                            _2DImageView.Source = _AmplitudeImage.DisplayBitmap;
                            _DistanceImage.RenderDistanceImage(_TOFCapture.Distances, _DisplayParameters);
                            _2DImageView.Source = _DistanceImage.DisplayBitmap;

                            // As with grayscale, the DCS loop reconnects only while _IsDCSRunning
                            // is set.
                            if (_IsDCSRunning)
                            {
                                _CommandPort.Connect("192.168.7.2", TOF3DLibrary.CommandPort.DEFAULT_PORT_NUMBER);
                            }
                            else
                            {
                                StopDCSFrames();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
        }

        /// <summary>
        /// Saves the merged HDR capture.
        /// </summary>
        private void OnSaveButtonClicked(object sender, RoutedEventArgs e)
        {
            _HDRCapture.SaveToFile();
        }

        /// <summary>
        /// Loads an HDR capture and renders its amplitudes and distances with the current display
        /// parameters.
        /// </summary>
        private void OnLoadButtonClicked(object sender, RoutedEventArgs e)
        {
            _HDRCapture.LoadFromFile();
            _AmplitudeImage.RenderAmplitudeImage(_HDRCapture.Amplitudes, _DisplayParameters);
            _2DImageView.Source = _AmplitudeImage.DisplayBitmap;
            _DistanceImage.RenderDistanceImage(_HDRCapture.Distances, _DisplayParameters);
        }

        /// <summary>
        /// Clears all per-connection data and controls before a new connection.
        /// </summary>
        private void SetPreConnectionState()
        {
            // Captures and protocol data are cleared under the same locks the receive paths and
            // the display tick use.
            lock (_CaptureLock)
            {
                _CapturePool.Clear();
                _CaptureList.Clear();
            }

            lock (_IndustrialProtocolDataCaptureLock)
            {
                _IndustrialProtocolCapture.Parsed = false;
                _IndustrialProtocolDataCapturePool.Clear();
                _IndustrialProtocolDataCaptureList.Clear();
                _IndustrialProtocolDataCaptureEventIndex = 0;
            }

            _IndustrialProtocolViewerUserControl.ResetMap();
            _IndustrialProtocolLastInboundChangeCount = 0;
            _IndustrialProtocolLastOutboundChangeCount = 0;
            _IndustrialProtocolViewerUserControl.Visibility = Visibility.Collapsed;

            _LoadImageButton.IsAvailable = false;
            _SaveImageButton.IsAvailable = false;
            _TriggerDelayStackPanel.Visibility = Visibility.Collapsed;
            _SensorCustomerModeFault = false;
            _ReturnToFactoryUserControl.Visibility = Visibility.Collapsed;
            _SlimlineScroller.UpdateScrollerState(0, 0, 0, true);

            _CaptureRecording = false;
            _TeachRecording = false;
            _TeachBackground = null;
            _TeachList.Clear();
            _TemporalFilteringList.Clear();
            // Resetting the last frame number lets the first frame of the next session pass the
            // render check in OnDispatcherTimerTick.
            _LastFrameNumber = 0;

            this.AllowDrop = false;
            _SensorSettingsExpander.AllowDrop = true;
            _SensorSelectorComboBox.IsEnabled = false;
            _DiscoveredSensorsListControl.IsEnabled = false;

            _FramesReceivedStackPanel.Visibility = Visibility.Visible;
            _FramesLostStackPanel.Visibility = Visibility.Visible;
            _FrameLiveReceiveCountStackPanel.Visibility = Visibility.Visible;
            _FrameLiveReceiveTimeStackPanel.Visibility = Visibility.Visible;
            _SensorFrameCRCErrorsRectangle.Visibility = Visibility.Collapsed;
            _SensorFrameAndDataCRCErrorsRectangle.Visibility = Visibility.Collapsed;
            _TotalCRCExpectedHeaderMismatches = 0;
            _TotalCRCExpectedHeaderAndDataMismatches = 0;

            // The application ID returns to the no-application value and its config is looked up
            // again, so the application-specific checks in SetConnectionEstablishedState see a
            // fresh config.
            _bannerCommandPort.ApplicationID = 0;
            _SensorApplicationID = TOF3DLibrary.ApplicationConfig.APP_ID_NO_APPLICATION;
            _SensorApplicationConfig = TOF3DLibrary.ApplicationConfig.LookupAppConfig(_SensorApplicationID);
            _SensorPlatformID = 0;

            _2DApplicationROIsCanvas.Visibility = Visibility.Collapsed;
            ClearAllDatums(true);
            _ReRunPipelineButton.Visibility = Visibility.Collapsed;
            ClearAll3DRenderings();
        }

        /// <summary>
        /// Sets up the UI once a connection is up: it enables the sensor controls and registers the
        /// sensor with discovery. It also shows the panels that the application config turns on.
        /// </summary>
        private void SetConnectionEstablishedState()
        {
            // The connection panel stays open only when a customer-mode fault was flagged.
            _ConnectionExpander.IsExpanded = _SensorCustomerModeFault;
            _SensorDiscoveryUserControl.Visibility = Visibility.Collapsed;
            _ActiveImageTitle.SetTitleAsEmpty();
            _SlimlineScroller.Visibility = Visibility.Hidden;

            _TriggerButton.IsAvailable = true;
            _TriggerButton.IsSelected = true;
            _TriggerButton.Visibility = Visibility.Visible;

            _FmodComboBox.IsEnabled = true;
            _TriggerModeComboBox.IsEnabled = true;
            _TriggerDelayEditBox.IsEnabled = true;
            _TriggerDelaySlider.IsEnabled = true;
            _FPSEditBox.IsEnabled = true;
            _IlluminationPowerPercentEditBox.IsEnabled = true;
            _IlluminationPowerPercentSlider.IsEnabled = true;
            _IlluminationPowEditBox.IsEnabled = true;
            _IlluminationPowerSlider.IsEnabled = true;
            _VignetteRemovalCheckBox.IsEnabled = true;
            _DCSToAmpDistanceLUTCheckBox.IsEnabled = true;
            _FrameOutputModeComboBox.IsEnabled = true;
            _IndustrialProtocolModeComboBox.IsEnabled = true;
            _UploadLocEditBox.IsEnabled = true;
            _UploadButton.IsEnabled = true;
            _LowerLimitEditBox.IsEnabled = true;
            _UpperLimitEditBox.IsEnabled = true;

            _DisconnectButton.Visibility = Visibility.Visible;
            _DisconnectButton.IsAvailable = true;

            // A connection made without a discovery entry has no descriptor. One is built from the
            // values read from the device, keyed by MAC address plus serial number, and injected
            // into discovery so the list can show it as connected.
            if (_ActiveDescriptor == null)
            {
                TOF3DLibrary.SensorDescriptor manualDescriptor = new TOF3DLibrary.SensorDescriptor(
                    _SensorMACAddress + _SensorSerialNumberTextBox.Text,
                    _SensorMACAddress,
                    _bannerCommandPort.IPAddr.StringVal,
                    _SensorSubNetMask,
                    _SensorGatewayAddress,
                    _SensorDeviceNameTextBox.Text,
                    _SensorDevicePartNumber,
                    _SensorModelNumberTextBox.Text,
                    _SensorSerialNumberTextBox.Text,
                    "FamilyID",
                    "SeriesID",
                    "ReleaseID",
                    "ReleaseType",
                    _FWUpdateFirmwareVersionTextBlock.Text,
                    0,
                    _FWUpdateBuildSHATextBlock.Text,
                    _bannerCommandPort.ProtocolVersion,
                    _SensorFrameStatusTextBox.Text,
                    _SensorTestFlagsTextBox.Text);

                _ActiveDescriptor = _DiscoveryService.InjectManualSensorDescriptor(manualDescriptor);
                _SensorDiscoveryUserControl.ConnectedDescriptor = _ActiveDescriptor;
            }

            // The check repeats because the injection above may return null.
            if (_ActiveDescriptor != null)
            {
                _DiscoveredSensorsListControl.SetEntryConnectionState(_ActiveDescriptor.MACAddress, true);
                _ActiveDescriptor.SensorState = TOF3DLibrary.SensorDescriptor.State.Connected;
            }

            _ImagePlaybackUserControl.IsConnected = true;

            // Each application feature shows its own connected-state controls, and several can be
            // on at the same time.
            if (_SensorApplicationConfig.IsBinTeachLocateEnabled)
            {
                ShowTeachLocateConnectedState(true);
            }
            if (_SensorApplicationConfig.IsSingleBinFillEnabled)
            {
                ShowBinFillConnectedState(true);
            }
            if (_SensorApplicationConfig.IsBulkFlowEnabled)
            {
                ShowFlowConnectedState(true);
            }
            if (_SensorApplicationConfig.IsDatumsEnabled || _SensorApplicationConfig.Is3DMasksEnabled)
            {
                ShowDatumsConnectedState(true, _SensorApplicationConfig.IsDatumsEnabled, _SensorApplicationConfig.Is3DMasksEnabled);
            }

            ShowIndustrialProtocolViewerLiveMode();
            UpdateAllActiveControls();
            InitializeTriggerModeComboBox();
            InitializeIndustrialProtocolModeComboBox();
            UpdateTriggerSpecificControls();
            UpdateSensorMountingControls();
            UpdateDiscoveryUserControl(true);

            // Single bin fill raises the trigger delay floor to 200 and moves a lower current
            // value up to 200. Other configurations allow values down to 50.
            if (_SensorApplicationConfig.IsSingleBinFillEnabled)
            {
                if (_TriggerDelaySlider.Value < 200.0)
                {
                    _TriggerDelaySlider.Value = 200.0;
                    _TriggerDelayEditBox.Text = "200";
                }
                _TriggerDelaySlider.Minimum = 200.0;
            }
            else
            {
                _TriggerDelaySlider.Minimum = 50.0;
            }

            // The title uses the active descriptor's IP address, whether the descriptor came from
            // discovery or was injected above.
            UpdateTitle(_ActiveDescriptor.IPAddress);
        }
    }
}

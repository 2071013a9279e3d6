/*
 * Drives the line-profile graph and the surface analysis panel of the main window, and reacts to
 * capture-port connection events. UpdateLineProfile recomputes the profile for the displayed
 * capture and draws it with automatic or user-entered limits; it reruns when the graph's display
 * option or size changes. Surface analysis reads targets and tolerances from edit boxes, has the
 * capture build an error map and summary figures, marks each yield indicator passed or failed, and
 * paints the map into the shared 2D distance image. The capture-port handler arms reception and
 * starts trends and rendering on connect, tears down on reported errors, and on each completed
 * export signals idle processing and re-arms reception.
 */
using System;
using System.Windows;
using TOF3DLibrary;

namespace TOFViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read-only access to the command port instance held in _bannerCommandPort.
        /// </summary>
        public BannerCommandPort BannerCommandPort { get { return _bannerCommandPort; } }

        /// <summary>
        /// Recomputes the profile along the stored start and end points and redraws the graph. In
        /// auto-limit mode, the graph's limits and the min/max text boxes come from the profile
        /// statistics; otherwise the stored user limits are used.
        /// </summary>
        private void UpdateLineProfile(TOFCapture tofCapture, DataSourceSelectionType dataSourceSelection, ValueSelectionType valueSelection)
        {
            bool finalValueFilteringEnable;

            // Final-value filtering is enabled only for the cloud views, which select no 2D value.
            finalValueFilteringEnable = (valueSelection == ValueSelectionType.NONE);

            // With no capture, or with the line profile panel collapsed, nothing is computed or
            // redrawn and the graph keeps its last drawing.
            if (tofCapture == null)
                return;

            if (_LineProfileExpander.IsExpanded == false)
                return;

            // Only re-init when profile endpoints change (avoids constant reinit each frame).
            if (_TOFProfile.StartPoint.DoesMatch(_TOFProfileStartPoint) == false ||
                _TOFProfile.EndPoint.DoesMatch(_TOFProfileEndPoint) == false)
            {
                _TOFProfile.Initialize(_TOFProfileStartPoint, _TOFProfileEndPoint);
            }

            // Only the live-filtered data source selects filtered values. The display flips are
            // passed so the profile follows the image as it is shown.
            _TOFProfile.ComputeProfile(tofCapture, valueSelection,
                                       (dataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED),
                                       _DisplayParameters.HorizontalFlip, _DisplayParameters.VerticalFlip,
                                       -32000, 3);

            // If GetValueSpecificLimits returns false in auto mode, neither the graph nor the text
            // boxes are updated for this frame.
            if (_ProfileGraphAutoLimitEnable == true)
            {
                int minSpec = 0;
                int maxSpec = 0;
                int rangeMin = 0;
                int rangeMax = 0;
                if (GetValueSpecificLimits(valueSelection, (_UserDisplayMode == UserDisplayMode.ENGINEERING), ref minSpec, ref maxSpec, ref rangeMin, ref rangeMax) == true)
                {
                    // The range is made symmetric about the average using the larger deviation.
                    // Example: min 100, avg 400, max 500 gives plus 100 and minus 300, so dataMax
                    // becomes 700 and dataMin stays 100. Convert.ToInt32 rounds to the nearest
                    // integer, with ties going to even.
                    double _plus = _TOFProfile.Stats.Maximum - _TOFProfile.Stats.Average;
                    double _minus = _TOFProfile.Stats.Average - _TOFProfile.Stats.Minimum;
                    int dataMin = Convert.ToInt32(_TOFProfile.Stats.Minimum);
                    int dataMax = Convert.ToInt32(_TOFProfile.Stats.Maximum);
                    if (_plus <= _minus)
                        dataMax = Convert.ToInt32(_TOFProfile.Stats.Average + _minus);
                    else
                        dataMin = Convert.ToInt32(_TOFProfile.Stats.Average - _plus);

                    // The generator writes the chosen limits back into the auto-limit fields,
                    // which are then shown in the text boxes and used for drawing.
                    AutoLimitsGenerator.GenerateLimits(dataMin, dataMax,
                        minSpec, maxSpec, rangeMin, rangeMax,
                        ref _ProfileGraphAutoLimitsMinValue, ref _ProfileGraphAutoLimitsMaxValue);
                    _ProfileGraphDataMaxTextBox.Text = _ProfileGraphAutoLimitsMaxValue.ToString();
                    _ProfileGraphDataMinTextBox.Text = _ProfileGraphAutoLimitsMinValue.ToString();
                    _LineProfileGraph.DrawData(_TOFProfile, _ProfileGraphAutoLimitsMinValue, _ProfileGraphAutoLimitsMaxValue, -32000, finalValueFilteringEnable);
                }

            }
            else
            {
                // Manual mode draws with the stored user limits and leaves the limit text boxes
                // untouched.
                _LineProfileGraph.DrawData(_TOFProfile, _ProfileGraphDataMinValue, _ProfileGraphDataMaxValue, -32000, finalValueFilteringEnable);
            }
        }

        private void OnLineProfileGraphPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The comparison ignores case, so any casing of the DisplayOption property name
            // triggers a redraw.
            if (e.PropertyName.ToUpper() == "DISPLAYOPTION")
            {
                UpdateLineProfile(GetDisplayedCapture(), _DataSourceSelection, _ValueSelection);
            }
        }

        private void OnLineProfileGraphSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Guard: the OnProfileGraphSizeChanged event gets triggered in initialization as we as when
            // the profile graph is expanded/collapsed. We don't want to take any action on the expand/collapse
            if (_LineProfileGraph._GraphContentCanvas.ActualHeight > 0.0f)
            {
                UpdateLineProfile(GetDisplayedCapture(), _DataSourceSelection, _ValueSelection);
            }
        }

        /// <summary>
        /// Sets the default surface targets and tolerances as text. These boxes are parsed with
        /// Convert on every surface analysis, so non-numeric text there makes Convert throw a
        /// FormatException. All five yield indicators start in the not-used state.
        /// </summary>
        private void SurfaceAnalysisInitializer()
        {
            _SurfaceTargetValueEditBox.Text = "1000";
            _SurfaceTargetExteriorBorderEditBox.Text = "10";
            _SurfaceTargetInvalidsToleranceEditBox.Text = "2.0";
            _SurfaceTargetInteriorToleranceEditBox.Text = "20";
            _SurfaceTargetExteriorToleranceEditBox.Text = "40";
            _SurfaceTargetSlopeToleranceEditBox.Text = "0.6";
            _SurfaceTargetStepToleranceEditBox.Text = "7";

            _SurfaceTargetInvalidsYieldIndicator.SetNotUsed();
            _SurfaceTargetInteriorYieldIndicator.SetNotUsed();
            _SurfaceTargetExteriorYieldIndicator.SetNotUsed();
            _SurfaceTargetSlopeYieldIndicator.SetNotUsed();
            _SurfaceTargetStepYieldIndicator.SetNotUsed();
        }

        /// <summary>
        /// Expanding and collapsing both trigger the same full re-render with the current display,
        /// render, value and data-source selections.
        /// </summary>
        private void OnSurfaceAnalysisExpanderExpanded(object sender, RoutedEventArgs e)
        {
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        private void OnSurfaceAnalysisExpanderCollapsed(object sender, RoutedEventArgs e)
        {
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        /// <summary>
        /// Reuses one DisplayImage across frames and reallocates it only when none exists or the
        /// capture's dimensions differ. The scroll area is resized to match in both cases, so the
        /// view is always the image's pixel size.
        /// </summary>
        private void RenderSurfaceErrorMapImage(TOFCapture tofCapture, DisplayParameters displayParameters, byte[,] surfaceErrorMap)
        {

            if (_DistanceImage == null)
            {
                _DistanceImage = new DisplayImage(tofCapture.ImageWidth, tofCapture.ImageHeight, 0, 0);
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
            }
            else if ((_DistanceImage.Width != tofCapture.ImageWidth) || (_DistanceImage.Height != tofCapture.ImageHeight))
            {
                _DistanceImage = new DisplayImage(tofCapture.ImageWidth, tofCapture.ImageHeight, 0, 0);
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
            }


            // The error map is drawn into the reused image, and its bitmap then becomes the 2D
            // view's source, replacing whatever was shown there.
            _DistanceImage.RenderSurfaceErrorMapImage(tofCapture, displayParameters, surfaceErrorMap);
            _2DImageView.Source = _DistanceImage.DisplayBitmap;
        }

        /// <summary>
        /// Builds the surface error map into _SurfaceErrorMap and gets back the invalid percentage,
        /// interior and exterior yield percentages, maximum slope and maximum step. It then grades
        /// each result and renders the map.
        /// </summary>
        private void RenderAmplitudeSurfaceErrorMap(TOFCapture tofCapture, ValueSelectionType valueSelectionType, DisplayParameters displayParameters, DataSourceSelectionType dataSourceSelection)
        {
            double invalidPercentage = 0.0f;
            double interiorYieldPercent = 0.0f;
            double exteriorYieldPercent = 0.0f;
            double maxSlope = 0.0f;
            int maxStep = 0;

            // The slope and step tolerance boxes are passed in here and also reused below as pass
            // thresholds. The invalids tolerance box is only used for grading, and the fifth
            // argument is the literal 2.
            tofCapture.GenerateSurfaceErrorMap(Convert.ToInt32(_SurfaceTargetValueEditBox.Text),
                                               Convert.ToInt32(_SurfaceTargetExteriorBorderEditBox.Text),
                                               Convert.ToInt32(_SurfaceTargetInteriorToleranceEditBox.Text),
                                               Convert.ToInt32(_SurfaceTargetExteriorToleranceEditBox.Text),
                                               2,
                                               Convert.ToDouble(_SurfaceTargetSlopeToleranceEditBox.Text),
                                               Convert.ToInt32(_SurfaceTargetStepToleranceEditBox.Text),
                                               valueSelectionType, (dataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED),
                                               displayParameters.HorizontalFlip, displayParameters.VerticalFlip, ref _SurfaceErrorMap,
                                               ref invalidPercentage, ref interiorYieldPercent, ref exteriorYieldPercent, ref maxSlope, ref maxStep);

            // Each result is shown with two decimals, except the integer step. Example: an
            // interior yield of 96.5 shows "96.50" and fails, because it is below 97.
            string resultString = string.Format("{0:F2}", invalidPercentage);
            if (invalidPercentage <= Convert.ToDouble(_SurfaceTargetInvalidsToleranceEditBox.Text))
                _SurfaceTargetInvalidsYieldIndicator.SetPassed(resultString);
            else
                _SurfaceTargetInvalidsYieldIndicator.SetFailed(resultString);

            resultString = string.Format("{0:F2}", interiorYieldPercent);
            // The interior (97%) and exterior (93%) yield thresholds are fixed here, unlike the
            // other checks, which compare against edit-box values.
            if (interiorYieldPercent >= 97.0)
                _SurfaceTargetInteriorYieldIndicator.SetPassed(resultString);
            else
                _SurfaceTargetInteriorYieldIndicator.SetFailed(resultString);

            resultString = string.Format("{0:F2}", exteriorYieldPercent);
            if (exteriorYieldPercent >= 93.0)
                _SurfaceTargetExteriorYieldIndicator.SetPassed(resultString);
            else
                _SurfaceTargetExteriorYieldIndicator.SetFailed(resultString);

            resultString = string.Format("{0:F2}", maxSlope);
            if (maxSlope <= Convert.ToDouble(_SurfaceTargetSlopeToleranceEditBox.Text))
                _SurfaceTargetSlopeYieldIndicator.SetPassed(resultString);
            else
                _SurfaceTargetSlopeYieldIndicator.SetFailed(resultString);

            resultString = string.Format("{0}", maxStep);
            if (maxStep <= Convert.ToInt32(_SurfaceTargetStepToleranceEditBox.Text))
                _SurfaceTargetStepYieldIndicator.SetPassed(resultString);
            else
                _SurfaceTargetStepYieldIndicator.SetFailed(resultString);

            RenderSurfaceErrorMapImage(tofCapture, displayParameters, _SurfaceErrorMap);
        }

        private void TopograhyInitializer()
        {
        }

        /// <summary>
        /// Hides the application grouping rectangle and the clip and ROI controls at startup.
        /// </summary>
        private void ViewSelectorsInitializer()
        {
            _ApplicationGroupVerticalRectangle.Visibility = Visibility.Collapsed;
            _ApplicationClipUserControl.Visibility = Visibility.Collapsed;
            _ApplicationROIUserControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Subscribes the port handlers. Only events raised after this subscription reach them.
        /// </summary>
        private void BannerSensorInitializer()
        {
            _bannerCapturePort.Updated += OnBannerCapturePortEvent;

            _bannerCommandPort.Updated += OnBannerCommandPortEvent;
            _bannerCommandPort.CommandOperationEvent += OnBannerCommandPortCommandOperationEvent;
        }

        /// <summary>
        /// Handles capture-port lifecycle and data events. Port, timer and trend work runs directly
        /// in the handler, while window state changes and message boxes are queued through
        /// Helpers.BeginInvoke.
        /// </summary>
        private void OnBannerCapturePortEvent(object sender, CommandPortEventArgs e)
        {
            if (e.EventType == CommandPortEventType.CONNECTED)
            {
                // On connect, the pipeline inputs are flagged as changed and any armed flow-input
                // teach is cleared.
                _PipelineInputsChanged = true;
                _FlowInputsTeachArmed = false;
                // Receiving of exported data is armed as soon as the port connects. Each
                // DATA_EXPORT_COMPLETED event below re-arms it once.
                _bannerCapturePort.StartReceiveExportedData();

                // Trends restart from zero elapsed time. The temperature window is converted from
                // seconds to milliseconds, so 60 s becomes 60000.
                _TemperatureTrendStopwatch.Restart();
                _TemperatureTrend1.Initialize(_TemperatureProfileTimeSeconds * 1000, _TemperatureProfileSamples, true);
                _TemperatureTrend2.Initialize(_TemperatureProfileTimeSeconds * 1000, _TemperatureProfileSamples, true);
                _TemperatureTrend3.Initialize(_TemperatureProfileTimeSeconds * 1000, _TemperatureProfileSamples, true);
                _TemperatureTrend4.Initialize(_TemperatureProfileTimeSeconds * 1000, _TemperatureProfileSamples, true);
                _CursorProfileTrend.Initialize(_CursorProfileSamples, true);

                StartRenderingTimer();

                // The command port's capability decides whether a continuous-export control
                // command is sent over the capture port.
                if (_bannerCommandPort.SupportsImageExportControl)
                {
                    byte[] imageExportControlCommand = BannerCapturePortCommand.CreateImageExportControlCommand(
                        BannerCapturePortCommand.VALUE_EXPORT_MODE_CONTINUOUS,
                        BannerCapturePortCommand.PAYLOADS_DEFAULT,
                        false);
                    _bannerCapturePort.UploadCommand(imageExportControlCommand, imageExportControlCommand.Length);
                }

                Helpers.BeginInvoke(() => SetConnectionEstablishedState());
            }
            else if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
            {
                Helpers.BeginInvoke(() => {
                    TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                    MessageBox.Show("[Capture Port] The connection to sensor failed");
                });
            }
            else if (e.EventType == CommandPortEventType.DISCONNECTED)
            {
                // Disconnect, timeout and bad-header events all stop rendering and disconnect the
                // capture port. Teardown and the message box happen only when the port reports an
                // error.
                StopRenderingTimer();
                _bannerCapturePort.Disconnect(false);
                if (_bannerCapturePort.PortInfo.ErrorDetected)
                {
                    Helpers.BeginInvoke(() => {
                        TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                        MessageBox.Show("[Capture Port]  " + _bannerCapturePort.PortInfo.ErrorDescription);
                    });
                }
            }
            else if (e.EventType == CommandPortEventType.RECEIVE_TIMEOUT)
            {
                StopRenderingTimer();
                _bannerCapturePort.Disconnect(false);
                if (_bannerCapturePort.PortInfo.ErrorDetected)
                {
                    Helpers.BeginInvoke(() => {
                        TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                        MessageBox.Show("[Captue Port]  " + _bannerCapturePort.PortInfo.ErrorDescription);
                    });
                }
            }
            else if (e.EventType == CommandPortEventType.INVALID_EXPORT_HEADER_RECEIVED)
            {
                StopRenderingTimer();
                _bannerCapturePort.Disconnect(false);
                if (_bannerCapturePort.PortInfo.ErrorDetected)
                {
                    Helpers.BeginInvoke(() => {
                        TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                        MessageBox.Show("[Capture Port]  " + _bannerCapturePort.PortInfo.ErrorDescription);
                    });
                }
            }
            else if (e.EventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
            {
                // The processing thread is signalled only while it is idle, so exports that
                // complete during processing do not set the event.
                if (_ProcessingThreadWorking == false)
                {
                    _ProcessingResetEvent.Set();
                }
                // Reception is re-armed only while the port is still connected.
                if (_bannerCapturePort.IsConnected)
                {
                    _bannerCapturePort.StartReceiveExportedData();
                }
            }
        }
    }
}

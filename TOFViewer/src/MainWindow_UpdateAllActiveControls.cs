/*
 * Recomputes which panels, expanders and combo-box entries of the main window are visible,
 * expanded or enabled, based on whether a sensor is connected, whether captures are loaded and the
 * current user display mode. It first derives a few flags and, under _CaptureLock, takes the
 * application config of the capture shown by _SlimlineScroller; for bulk-flow captures it also
 * converts that capture's flow inputs and results. Full-screen mode collapses the window chrome
 * and returns at once. Otherwise it walks the expanders from the top down, usually choosing
 * between a live-sensor rule and a recorded-capture rule. It ends by rebuilding the source and
 * frame-output combo boxes for the mode and restoring their previous selections by matching text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using TOF3DLibrary;

namespace TOFViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Because it sets WPF element properties, it has to run on the thread that owns the
        /// window. Most controls are rewritten on every call from the flags computed at the top. A
        /// few are left as they were, such as expansion states outside the forced cases, the
        /// playback flags for non-Banner sensors and the datum import button for CUSTOMER.
        /// </summary>
        private void UpdateAllActiveControls()
        {
            // Determine conditions
            Boolean isSensorConnected = (_SensorCapturePort != null);
            // isData is read once here and reused by every later condition. Panels that accept
            // either live or recorded data therefore stay visible with a loaded capture even when
            // no sensor is connected.
            Boolean isData = (_CaptureList.Count > 0);
            Boolean isBannerSensor = false;
            // The Melexis test only checks the capture port type; unlike the Banner case, it does
            // not require a command port.
            Boolean isMelexisSensor = (_SensorCapturePort is MelexisCapturePort);
            // isPlaying is never changed in this method. Every "(isBannerSensor || isPlaying)"
            // test below therefore depends on isBannerSensor alone.
            Boolean isPlaying = false;
            // This is the fallback for when no capture is displayed. It is replaced below by the
            // displayed capture's own config, and it is only consulted in the "(isData) &&
            // appconfig..." halves of the application conditions.
            ApplicationConfig appconfig = ApplicationConfig.LookupAppConfig(ApplicationConfig.APP_ID_NO_APPLICATION); // temporarily assume this until we have data
            // A Banner sensor needs a capture port, that port being a BannerCapturePort, and a
            // non-null _bannerCommandPort. The only later dereferences of _bannerCommandPort sit
            // inside isBannerSensor branches and rely on this null check.
            if (isSensorConnected && ((_SensorCapturePort as BannerCapturePort) != null) && (_bannerCommandPort != null))
            {
                isBannerSensor = true;
            }

            // Sync up the _CaptureIndexControl and the _SlimlineScroller
            if (_SlimlineScroller.IsDisplayIndexValid)
            {
                // The capture list is read, and the flow conversions run, while _CaptureLock is
                // held. Code that takes the same lock therefore cannot remove the indexed capture
                // between the count check and the lookup.
                lock (_CaptureLock)
                {
                    if (_CaptureList.Count > 0)
                    {
                        // The scroller has just reported DisplayIndex as valid, and the Count
                        // check above covers an emptied list.
                        TOFCapture currentCapture = _CaptureList[_SlimlineScroller.DisplayIndex];
                        // From here on, appconfig describes the recorded capture on screen, which
                        // can differ from _SensorApplicationConfig of the connected sensor. For
                        // example, a capture recorded with bulk flow enables the flow panels below
                        // even if the live sensor runs another application.
                        appconfig = currentCapture.SensorParameters.AppConfig;
                        if (appconfig.IsBulkFlowEnabled)
                        {
                            // For bulk-flow captures, inputs are converted before results. Both
                            // conversions run on every refresh while the capture is displayed,
                            // before any panel visibility is changed.
                            ConvertSensorApplicationInputsToFlowInputs(currentCapture);
                            ConvertSensorApplicationResultsToFlowResults(currentCapture);
                        }
                    }
                }
            }

            // do these "globally" to make things consistent

            if (_IsFullScreenModeActive)
            {
                // Full screen collapses the controls column, top bar and footer and shows only the
                // exit grid. The return then skips everything below, so expanders, combo boxes and
                // display parameters keep whatever the previous call set until full screen is
                // left.
                _ControlsDockPanel.Visibility = Visibility.Collapsed;
                _MainGridControlsColumn.Width = new GridLength(0);
                _ActiveImageTopDockPanel.Visibility = Visibility.Collapsed;
                _FooterDockPanel.Visibility = Visibility.Collapsed;
                _ExitFullScreenGrid.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                _ControlsDockPanel.Visibility = Visibility.Visible;
                // A width of 340 restores the controls column that the full-screen branch shrinks
                // to 0.
                _MainGridControlsColumn.Width = new GridLength(340);
                _ActiveImageTopDockPanel.Visibility = Visibility.Visible;
                _FooterDockPanel.Visibility = Visibility.Visible;
                _ExitFullScreenGrid.Visibility = Visibility.Collapsed;
            }

            // The return-to-factory control appears only for the CUSTOMER mode combined with a
            // sensor customer-mode fault. Several later branches hide or close panels under this
            // same pair of conditions.
            if ((_UserDisplayMode == UserDisplayMode.CUSTOMER) && _SensorCustomerModeFault)
            {
                _ReturnToFactoryUserControl.Visibility = Visibility.Visible;
            }
            else
            {
                _ReturnToFactoryUserControl.Visibility = Visibility.Collapsed;
            }

            // Expander groups are at the highest level

            if (isBannerSensor)
            {
                // For a Banner sensor, the settings expander is shown and forced open on every
                // call, so a user's collapse is undone by each refresh. The exception is a
                // CUSTOMER user with a fault, who gets it hidden.
                if (!((UserDisplayMode.CUSTOMER == _UserDisplayMode) && _SensorCustomerModeFault))
                {
                    _SensorSettingsExpander.Visibility = Visibility.Visible;
                    _SensorSettingsExpander.IsExpanded = true;
                }
                else
                {
                    _SensorSettingsExpander.Visibility = Visibility.Collapsed;
                }
            } else
            {
                // Without the full Banner setup, the settings expander is shown only for a Melexis
                // capture port. A Banner capture port lacking a command port therefore hides it.
                _SensorSettingsExpander.Visibility = isMelexisSensor ? Visibility.Visible : Visibility.Collapsed;
            }

            if (isBannerSensor)
            {
                // Whether the communications expander appears depends on a capability reported by
                // the Banner command port, not on the display mode.
                if (_bannerCommandPort.SupportsCommunicationsExpander)
                {
                    _CommunicationsExpander.Visibility = Visibility.Visible;
                }
                else
                {
                    _CommunicationsExpander.Visibility = Visibility.Collapsed;
                }
                
            } else
            {
                _CommunicationsExpander.Visibility = Visibility.Collapsed;
            }

            if (isBannerSensor)
            {
                _SensorMaintenanceExpander.Visibility = Visibility.Visible;
                // In the CUSTOMER fault case, the maintenance expander stays visible but is
                // closed. Outside that case, its expanded state is left untouched.
                if ((_SensorCustomerModeFault) && (_UserDisplayMode == UserDisplayMode.CUSTOMER))
                {
                    _SensorMaintenanceExpander.IsExpanded = false;
                }
            }
            else
            {
                _SensorMaintenanceExpander.Visibility = Visibility.Collapsed;
            }

            // MIM controls need both a Banner sensor and ENGINEERING mode.
            if ((isBannerSensor) && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
            {
                _MIMControlsExpander.Visibility = Visibility.Visible;
            }
            else
            {
                _MIMControlsExpander.Visibility = Visibility.Collapsed;
            }
            // The command interface is offered to every mode except CUSTOMER. When it is hidden,
            // the send button is also disabled and the text box made read-only, so its controls
            // are locked as well as collapsed.
            if ((isBannerSensor) && (_UserDisplayMode != UserDisplayMode.CUSTOMER))
            {
                _CommandInterfaceExpander.Visibility = Visibility.Visible;
                _CommandInterfaceTXButton.IsEnabled = true;
                _CommandInterfaceTXTextBox.IsReadOnly = false;
            }
            else
            {
                _CommandInterfaceTXButton.IsEnabled = false;
                _CommandInterfaceTXTextBox.IsReadOnly = true;
                _CommandInterfaceExpander.Visibility = Visibility.Collapsed;
            }

            // Capture info, line profile, image filters and topography share one rule: a connected
            // sensor or at least one loaded capture, in any mode but CUSTOMER.
            if ((isSensorConnected || isData) && (_UserDisplayMode != UserDisplayMode.CUSTOMER))
            {
                _CaptureInfoExpander.Visibility = Visibility.Visible;
            }
            else
            {
                _CaptureInfoExpander.Visibility = Visibility.Collapsed;
            }

            // Unlike the panels around it, cursor statistics need a connected sensor; loaded
            // captures alone leave it hidden.
            if (isSensorConnected && (_UserDisplayMode != UserDisplayMode.CUSTOMER))
            {
                _CursorStatistics2Expander.Visibility = Visibility.Visible;
            }
            else
            {
                _CursorStatistics2Expander.Visibility = Visibility.Collapsed;
            }

            if ((isData || isSensorConnected) && (_UserDisplayMode != UserDisplayMode.CUSTOMER))
            {
                _LineProfileExpander.Visibility = Visibility.Visible;
            }
            else
            {
                _LineProfileExpander.Visibility = Visibility.Collapsed;
            }

            // Image filters

            if ((isData || isSensorConnected) && (_UserDisplayMode != UserDisplayMode.CUSTOMER))
            {
                _ImageFiltersExpander.Visibility = Visibility.Visible;
            }
            else
            {
                _ImageFiltersExpander.Visibility = Visibility.Collapsed;
            }

            // Topography

            if ((isData || isSensorConnected) && (_UserDisplayMode != UserDisplayMode.CUSTOMER))
            {
                _TopographyExpander.Visibility = Visibility.Visible;
            }
            else
            {
                _TopographyExpander.Visibility = Visibility.Collapsed;
            }

            // TeachLocate shows for either of two sources. The live source needs a connected
            // sensor whose application config enables bin teach-locate, and not the
            // CUSTOMER-with-fault combination. The recorded source needs loaded captures and a
            // displayed capture whose config enables it. Example: CUSTOMER, fault set, sensor
            // enabled and no captures gives false || false, so the panel hides; loading a
            // teach-locate capture makes the second half true and shows it.
            if (((isSensorConnected) && _SensorApplicationConfig.IsBinTeachLocateEnabled && (!_SensorCustomerModeFault || (_UserDisplayMode != UserDisplayMode.CUSTOMER))) ||
                ((isData) && (appconfig.IsBinTeachLocateEnabled)))
            {
                _TeachLocateExpanderGroup.Visibility = Visibility.Visible;
                _TeachLocateExpander.Visibility = Visibility.Visible;

                // The per-application ROI flag copies the shared ROI control's setting on each
                // refresh.
                _TeachLocateShowROIs = _ApplicationROIUserControl.ShowROI;
            }
            else
            {
                // Hiding closes the expander, turns off both ROI flags, re-renders the ROIs and
                // clears the edge overlay, so no teach-locate graphics remain on the image. The
                // flags are reset before UpdateTeachLocateROIRendering so that it renders with
                // them off.
                _TeachLocateExpanderGroup.Visibility = Visibility.Collapsed;
                _TeachLocateExpander.Visibility = Visibility.Collapsed;
                _TeachLocateExpander.IsExpanded = false;
                _TeachLocateShowROIs = false; // disable this indepenently because some sensors don't support ROIs during TeachLocate
                _TeachLocateEnableShowROIs = false;
                UpdateTeachLocateROIRendering();
                _2DTeachLocateEdgesCanvas.Children.Clear();
            }

            // Bin fill follows the same live-or-recorded rule as TeachLocate, keyed on single bin
            // fill.
            if (((isSensorConnected) && _SensorApplicationConfig.IsSingleBinFillEnabled && (!_SensorCustomerModeFault || (_UserDisplayMode != UserDisplayMode.CUSTOMER))) ||
                ((isData) && (appconfig.IsSingleBinFillEnabled)))
            {
                _BinfillExpander.Visibility = Visibility.Visible;

                _BinFillShowROIs = _ApplicationROIUserControl.ShowROI;
            }
            else
            {
                // Unlike TeachLocate, hiding bin fill does not reset _BinFillShowROIs; it keeps
                // the last value copied from the ROI control.
                _BinfillExpander.Visibility = Visibility.Collapsed;
                _BinfillExpander.IsExpanded = false;
            }

            // Bin fill warnings are always hidden for CUSTOMER. In other modes,
            // ShowBinFillInputWarnings decides, regardless of whether the bin fill expander itself
            // is visible.
            if (UserDisplayMode.CUSTOMER == _UserDisplayMode)
            {
                _BinFillWarningsExpander.Visibility = Visibility.Collapsed;
            } else
            {
                ShowBinFillInputWarnings();
            }

            // Bulk flow uses the same two-source rule. Its recorded half tests the same appconfig
            // flag that triggered the flow conversions near the top.
            if (((isSensorConnected) && _SensorApplicationConfig.IsBulkFlowEnabled && (!_SensorCustomerModeFault || (_UserDisplayMode != UserDisplayMode.CUSTOMER))) ||
                 ((isData) && (appconfig.IsBulkFlowEnabled)))
            {
                _FlowExpander.Visibility = Visibility.Visible;
                _FlowDataExpander.Visibility = Visibility.Visible;

                _FlowShowROIs = _ApplicationROIUserControl.ShowROI;
                // The advanced inputs expander is offered only with a live sensor. ENGINEERING,
                // CUSTOMER and APPLICATIONS show it, and any other mode value takes the else
                // branch.
                if (isSensorConnected) {

                    if ((_UserDisplayMode == UserDisplayMode.ENGINEERING) || (_UserDisplayMode == UserDisplayMode.CUSTOMER) || (_UserDisplayMode == UserDisplayMode.APPLICATIONS))                    
                    {
                        _FlowInputsAdvancedExpander.Visibility = Visibility.Visible;
                        // It is made visible but closed on every refresh.
                        _FlowInputsAdvancedExpander.IsExpanded = false;
                    } else
                    {
                        // Whenever advanced inputs are hidden, the three grayscale blob
                        // collections are emptied and the peak-height control collapsed. The same
                        // four steps recur in the data-only branch and the flow-off branch below,
                        // so a change here has to be repeated there.
                        _FlowInputsAdvancedExpander.IsExpanded = false;
                        _FlowInputsAdvancedExpander.Visibility = Visibility.Collapsed;
                        _2DGrayscaleGreenBlobs.Clear();
                        _2DGrayscaleOrangeBlobs.Clear();
                        _2DGrayscaleRedBlobs.Clear();
                        _PeakHeightUserControl.Visibility = Visibility.Collapsed;
                    }
                } else
                {
                    // When flow is shown from recorded data only, advanced inputs are unavailable,
                    // so their blob overlays and the peak-height control are cleared.
                    _FlowInputsAdvancedExpander.IsExpanded = false;
                    _FlowInputsAdvancedExpander.Visibility = Visibility.Collapsed;
                    _2DGrayscaleGreenBlobs.Clear();
                    _2DGrayscaleOrangeBlobs.Clear();
                    _2DGrayscaleRedBlobs.Clear();
                    _PeakHeightUserControl.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // With flow off, both flow expanders and advanced inputs are hidden and closed,
                // and the flow overlays are cleared.
                _FlowExpander.Visibility = Visibility.Collapsed;
                _FlowExpander.IsExpanded = false;
                _FlowDataExpander.Visibility = Visibility.Collapsed;
                _FlowDataExpander.IsExpanded = false;
                _FlowInputsAdvancedExpander.IsExpanded = false;
                _FlowInputsAdvancedExpander.Visibility = Visibility.Collapsed;
                _2DGrayscaleGreenBlobs.Clear();
                _2DGrayscaleOrangeBlobs.Clear();
                _2DGrayscaleRedBlobs.Clear();
                _PeakHeightUserControl.Visibility = Visibility.Collapsed;
            }

            // Datums and 3D masks share one pair of expanders. Either feature enables them, under
            // the same live-or-recorded rule as the other applications.
            if (((isSensorConnected) && ((_SensorApplicationConfig.IsDatumsEnabled || _SensorApplicationConfig.Is3DMasksEnabled) && (!_SensorCustomerModeFault || (_UserDisplayMode != UserDisplayMode.CUSTOMER)))) ||
                ((isData) && (appconfig.IsDatumsEnabled || appconfig.Is3DMasksEnabled)))
            {
                // The Tag labels are chosen from the live sensor config, not from appconfig. With
                // captures loaded and masks off in _SensorApplicationConfig, the "Sensors" labels
                // are used.
                if (_SensorApplicationConfig.Is3DMasksEnabled)
                {
                    _DatumsInputsExpander.Tag = "Masks Setup";
                    _DatumsResultsExpander.Tag = "Masks Status";
                }
                else
                {
                    _DatumsInputsExpander.Tag = "Sensors Inputs";
                    _DatumsResultsExpander.Tag = "Sensors Results";
                }

                _DatumsInputsExpander.Visibility = Visibility.Visible;
                _DatumsResultsExpander.Visibility = Visibility.Visible;

                // Both the datum ROI flag and the 2D annotation flag follow the shared ROI
                // control.
                _DatumsShowROIs = _ApplicationROIUserControl.ShowROI;
                _Show2DAnnotations = _ApplicationROIUserControl.ShowROI;
            }
            else
            {
                // When hidden, the expanders are closed, all datums are cleared and then the 3D
                // datum rendering is refreshed. The clear comes first so that the refresh draws
                // without them.
                _DatumsInputsExpander.Visibility = Visibility.Collapsed;
                _DatumsInputsExpander.IsExpanded = false;
                _DatumsResultsExpander.Visibility = Visibility.Collapsed;
                _DatumsResultsExpander.IsExpanded = false;
                ClearAllDatums(true);
                UpdateUpdateDatums3DRendering();
            }


            // Factory parameters group
            if ((isBannerSensor || isMelexisSensor) && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
            {
                _FactoryParametersExpanderGroup.Visibility = Visibility.Visible;
            }
            else
            {
                _FactoryParametersExpanderGroup.Visibility = Visibility.Collapsed;
            }

            // Timing info, temperature profiling and advanced pipeline parameters need a Banner
            // sensor in ENGINEERING, since isPlaying is always false here.
            if ((isBannerSensor || isPlaying) && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
            {
                _TimingInfoExpander.Visibility = Visibility.Visible;
            }
            else
            {
                _TimingInfoExpander.Visibility = Visibility.Collapsed;
            }

            // Focus assist, boresight and surface analysis accept a connected sensor or loaded
            // captures, but only in ENGINEERING.
            if ((isSensorConnected || isData) && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
            {
                _FocusAssistExpanderGroup.Visibility = Visibility.Visible;
            }
            else
            {
                _FocusAssistExpanderGroup.Visibility = Visibility.Collapsed;
            }

            if ((isSensorConnected || isData) && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
            {
                _BoresightExpander.Visibility = Visibility.Visible;
            }
            else
            {
                _BoresightExpander.Visibility = Visibility.Collapsed;
            }

            if ((isBannerSensor || isPlaying) && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
            {
                _TemperatureProfilingExpander.Visibility = Visibility.Visible;
            }
            else
            {
                _TemperatureProfilingExpander.Visibility = Visibility.Collapsed;
            }

            // Calibration controls group

            if ((isBannerSensor) && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
            {
                _CalibrationControlsExpanderGroup.Visibility = Visibility.Visible;
            }
            else
            {
                _CalibrationControlsExpanderGroup.Visibility = Visibility.Collapsed;
            }

            // Advanced controls group

            if ((isBannerSensor || isPlaying) && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
            {
                _AdvancedPipelineParametersExpander.Visibility = Visibility.Visible;
            }
            else
            {
                _AdvancedPipelineParametersExpander.Visibility = Visibility.Collapsed;
            }

            if ((isSensorConnected || isData) && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
            {
                _SurfaceAnalysisControlsExpander.Visibility = Visibility.Visible;
            }
            else
            {
                _SurfaceAnalysisControlsExpander.Visibility = Visibility.Collapsed;
            }

            // Background isolation needs a connected sensor of any type in ENGINEERING; loaded
            // captures alone are not enough.
            if ((isSensorConnected) && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
            {
                _BackgroundIsolationExpanderGroup.Visibility = Visibility.Visible;
            }
            else
            {
                _BackgroundIsolationExpanderGroup.Visibility = Visibility.Collapsed;
            }

            // Playback option support comes from the Banner command port. For other sensors, the
            // two flags keep whatever values they had before.
            if (isBannerSensor)
            {
                _ImagePlaybackUserControl.IsResetTemporalVariablesSupported = _bannerCommandPort.SupportsPlaybackTemporalResetOption;
                _ImagePlaybackUserControl.IsTransformsEnabledSupported = _bannerCommandPort.SupportsPlaybackTransformsOption;
            }

            // Do Source selection
            String textbefore = "";
            int indexbefore = 0;
            int index;
            switch (_UserDisplayMode)
            {

                case UserDisplayMode.ENGINEERING:
                    _SelectionTabDCS0.Visibility = Visibility.Visible;
                    _SelectionTabDCS90.Visibility = Visibility.Visible;
                    _SelectionTabDCS180.Visibility = Visibility.Visible;
                    _SelectionTabDCS270.Visibility = Visibility.Visible;
                    // The old selection is read only when the list has items. If nothing is
                    // selected, the cast gives null, no item matches, and the fallback index is
                    // used.
                    if (_SourceSelectionComboBox.Items.Count > 0)
                    {
                        textbefore = _SourceSelectionComboBox.SelectedItem as String;
                    }
                    _SourceSelectionComboBox.Items.Clear();
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_LIVE_CORRECTED);
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_LIVE_RAW);
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_INVALID_CORRECTED);
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_INVALID_RAW);
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_BACKGROUND_ONLY);
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_MOTION_ONLY);
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_MOTION_OVER_BACKGROUND);
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_SHAPES_OVER_BACKGROUND);
                    // The fallback is index 1, the live raw entry. Example: arriving from
                    // APPLICATIONS with live corrected selected, the text is found at index 0 and
                    // kept; a text absent from this list leaves index 1.
                    indexbefore = 1;
                    for (index = 0; index < _SourceSelectionComboBox.Items.Count; index++)
                    {
                        if (((_SourceSelectionComboBox.Items[index]) as String) == textbefore)
                        {
                            indexbefore = index;
                            break;
                        }
                    }
                    _SourceSelectionComboBox.SelectedIndex = indexbefore;

                    if (_FrameOutputModeComboBox.Items.Count > 0)
                    {
                        textbefore = _FrameOutputModeComboBox.SelectedItem as String;
                    }
                    _FrameOutputModeComboBox.Items.Clear();
                    // ENGINEERING lists every key of _BannerSensorOutputModesStringToInt in the
                    // dictionary's enumeration order. The other modes add fixed subsets by
                    // constant.
                    foreach (KeyValuePair<String, int> pair in (_BannerSensorOutputModesStringToInt))
                    {
                        _FrameOutputModeComboBox.Items.Add(pair.Key.ToString());
                    }
                    // Frame output falls back to the first entry when the previous text is not in
                    // the new list.
                    indexbefore = 0;
                    for (index = 0; index < _FrameOutputModeComboBox.Items.Count; index++)
                    {
                        if (((_FrameOutputModeComboBox.Items[index]) as String) == textbefore)
                        {
                            indexbefore = index;
                            break;
                        }
                    }
                    _FrameOutputModeComboBox.SelectedIndex = indexbefore;
                    /////////////////  Critical ProtocolVersion Dependent GUI enable/disable logic ///////////////
                    _FrameOutputModeStackPanel.Visibility = Visibility.Visible;
                    _SelectSensorStackPanel.Visibility = Visibility.Visible;
                    // The host box names TOFGard's serial port; otherwise it is collapsed in every mode.
                    _HostIPAddressStackPanel.Visibility = ((_SensorSelectorComboBox.SelectedItem as System.Windows.Controls.ListBoxItem).Content as string == "TOFGard") ? Visibility.Visible : Visibility.Collapsed;
                    _ModuleFrequencyStackPanel.Visibility = Visibility.Visible;
                    _TriggerDelayStackPanel.Visibility = Visibility.Visible;
                    _SpatialFilterStackPanel.Visibility = Visibility.Visible;
                    _SensorTemporalFilteringStackPanel.Visibility = Visibility.Visible;
                    _OutputLimitsStackPanel.Visibility = Visibility.Visible;
                    _LastResponseStackPanel.Visibility = Visibility.Visible;
                    _VignetteRemovalStackPanel.Visibility = Visibility.Visible;
                    _DCSToAmpDistanceLUTStackPanel.Visibility = Visibility.Visible;
                    _UploadStackPanel.Visibility = Visibility.Visible;
                    // In ENGINEERING, the two display corrections follow their checkboxes, and
                    // Convert.ToBoolean turns an unset (null) IsChecked into false. The other
                    // modes force both corrections off whatever the checkboxes show.
                    _DisplayParameters.VignetteRemovalEnabled = Convert.ToBoolean(_VignetteRemovalCheckBox.IsChecked);
                    _DisplayParameters.DCStoAmpDistanceLUTEnabled = Convert.ToBoolean(_DCSToAmpDistanceLUTCheckBox.IsChecked);
                    _SensorBootCountStackPanel.Visibility = Visibility.Visible;
                    _SensorTimeStampStackPanel.Visibility = Visibility.Visible;
                    _SensorIlluminationPowerStackPanel.Visibility = Visibility.Visible;
                    _SensorGainModeStackPanel.Visibility = Visibility.Visible;
                    _SensorDCSModeStackPanel.Visibility = Visibility.Visible;
                    _SensorPhaseShiftStackPanel.Visibility = Visibility.Visible;
                    _SensorDutyCycleStackPanel.Visibility = Visibility.Visible;
                    _SensorPreHeatStackPanel.Visibility = Visibility.Visible;
                    _SensorPreMixStackPanel.Visibility = Visibility.Visible;
                    _SensorLowerThresholdStackPanel.Visibility = Visibility.Visible;
                    _SensorUpperThresholdStackPanel.Visibility = Visibility.Visible;
                    _SensorFOVShiftXStackPanel.Visibility = Visibility.Visible;
                    _SensorFOVShiftYStackPanel.Visibility = Visibility.Visible;
                    _SensorFocusMTFStackPanel.Visibility = Visibility.Visible;
                    _SensorFocusContrastStackPanel.Visibility = Visibility.Visible;
                    _SensorModulationFrequencyStackPanel.Visibility = Visibility.Visible;
                    _SensorPixelPitchXStackPanel.Visibility = Visibility.Visible;
                    _SensorPixelPitchYStackPanel.Visibility = Visibility.Visible;
                    _SensorFocalLengthStackPanel.Visibility = Visibility.Visible;
                    _SensorCPUExternalTempStackPanel.Visibility = Visibility.Visible;
                    _SensorCPUInternalTempStackPanel.Visibility = Visibility.Visible;
                    _SensorIlluminationExternalTempStackPanel.Visibility = Visibility.Visible;
                    _SensorIlluminationInternalTempStackPanel.Visibility = Visibility.Visible;
                    _SensorTRefStackPanel.Visibility = Visibility.Visible;
                    _SensorCaseTempStackPanel.Visibility = Visibility.Visible;
                    _AmbientTempStackPanel.Visibility = Visibility.Visible;
                    _TargetDistanceStackPanel.Visibility = Visibility.Visible;
                    _TargetIDStackPanel.Visibility = Visibility.Visible;
                    _SensorTime1StackPanel.Visibility = Visibility.Visible;
                    _SensorTime2StackPanel.Visibility = Visibility.Visible;
                    _SensorTime3StackPanel.Visibility = Visibility.Visible;
                    _SensorTime4StackPanel.Visibility = Visibility.Visible;
                    _SensorTime5StackPanel.Visibility = Visibility.Visible;
                    _SensorTime6StackPanel.Visibility = Visibility.Visible;
                    _SensorDeviceUniqueIDStackPanel.Visibility = Visibility.Visible;
                    _SensorPlatformIDStackPanel.Visibility = Visibility.Visible;
                    _SensorPlatformRevisionStackPanel.Visibility = Visibility.Visible;
                    _SensorTestFlagsStackPanel.Visibility = Visibility.Visible;
                    _SensorLaserSafetyLockStackPanel.Visibility = Visibility.Visible;
                    _SensorCPUVersionStackPanel.Visibility = Visibility.Visible;
                    _SensorIlluminationVersionStackPanel.Visibility = Visibility.Visible;
                    _SensorDevicePartNumberStackPanel.Visibility = Visibility.Visible;
                    _SensorFirmwarePartNumberStackPanel.Visibility = Visibility.Visible;
                    _SensorBootLoaderPartNumberStackPanel.Visibility = Visibility.Visible;
                    _SensorLaserSafetyIRQTimerTicksArmedStackPanel.Visibility = Visibility.Visible;
                    _SensorLaserSafetyIRQTimerTicksDetectedStackPanel.Visibility = Visibility.Visible;
                    _SensorLaserSafetyIRQTotalDetectionsStackPanel.Visibility = Visibility.Visible;
                    // ENGINEERING shows three bin fill meters at width 40. The other modes hide
                    // the connected-peak meter and widen the remaining two to 48.
                    _BinFillPercentVerticalMeter.Width = 40;
                    _BinFillPeakVerticalMeter.Width = 40;
                    _BinFillConnectedPeakVerticalMeter.Width = 40;
                    _BinFillConnectedPeakVerticalMeter.Visibility = Visibility.Visible;
                    _BootLoaderUpdateStackPanel.Visibility = Visibility.Visible;
                    _DatumsExportButton.Visibility = Visibility.Visible;
                    _DatumsImportButton.Visibility = Visibility.Visible;

                    _DatumInputsTeachExpander.Visibility = Visibility.Visible;
                    _DatumInputsAdvancedExpander.Visibility = Visibility.Visible;

                    break;
                // APPLICATIONS keeps the DCS tabs and the live corrected/raw sources but hides
                // most factory and diagnostic rows.
                case UserDisplayMode.APPLICATIONS:
                    _SelectionTabDCS0.Visibility = Visibility.Visible;
                    _SelectionTabDCS90.Visibility = Visibility.Visible;
                    _SelectionTabDCS180.Visibility = Visibility.Visible;
                    _SelectionTabDCS270.Visibility = Visibility.Visible;
                    if (_SourceSelectionComboBox.Items.Count > 0)
                    {
                        textbefore = _SourceSelectionComboBox.SelectedItem as String;
                    }

                    _SourceSelectionComboBox.Items.Clear();
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_LIVE_CORRECTED);
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_LIVE_RAW);
                    // With only two source entries, an ENGINEERING selection such as motion only
                    // is not found here, so the source drops to index 1, live raw.
                    indexbefore = 1;
                    for (index = 0; index < _SourceSelectionComboBox.Items.Count; index++)
                    {
                        if (((_SourceSelectionComboBox.Items[index]) as String) == textbefore)
                        {
                            indexbefore = index;
                            break;
                        }
                    }
                    _SourceSelectionComboBox.SelectedIndex = indexbefore;

                    if (_FrameOutputModeComboBox.Items.Count > 0)
                    {
                        textbefore = _FrameOutputModeComboBox.SelectedItem as String;
                    }
                    _FrameOutputModeComboBox.Items.Clear();
                    // A fixed list of raw and corrected modes is used here instead of the
                    // engineering dictionary, so the order is set by these calls.
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0000_RAW_HEADER_ONLY);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_1000_RAW_DCS);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_1100_RAW_DCSAR);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_1200_RAW_DCSARXYZ);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_2000_RAW_A);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_2100_RAW_R);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_2200_RAW_AR);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0001_CORRECTED_A);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0002_CORRECTED_R);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0005_CORRECTED_Z);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0020_CORRECTED_AR);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0030_CORRECTED_AXYZ);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0040_CORRECTED_ARXYZ);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0050_CORRECTED_XYZ);
                    indexbefore = 0;
                    for (index = 0; index < _FrameOutputModeComboBox.Items.Count; index++)
                    {
                        if (((_FrameOutputModeComboBox.Items[index]) as String) == textbefore)
                        {
                            indexbefore = index;
                            break;
                        }
                    }
                    _FrameOutputModeComboBox.SelectedIndex = indexbefore;
                    /////////////////  Critical ProtocolVersion Dependent GUI enable/disable logic ///////////////
                    _FrameOutputModeStackPanel.Visibility = Visibility.Collapsed;
                    _SelectSensorStackPanel.Visibility = Visibility.Collapsed;
                    _HostIPAddressStackPanel.Visibility = Visibility.Collapsed;
                    _ModuleFrequencyStackPanel.Visibility = Visibility.Collapsed;
                    // Trigger delay is the one row of this sensor-settings block that is visible
                    // in all three layouts.
                    _TriggerDelayStackPanel.Visibility = Visibility.Visible;
                    _SpatialFilterStackPanel.Visibility = Visibility.Collapsed;
                    _SensorTemporalFilteringStackPanel.Visibility = Visibility.Collapsed;
                    _OutputLimitsStackPanel.Visibility = Visibility.Collapsed;
                    _LastResponseStackPanel.Visibility = Visibility.Collapsed;
                    _VignetteRemovalStackPanel.Visibility = Visibility.Collapsed;
                    _DCSToAmpDistanceLUTStackPanel.Visibility = Visibility.Collapsed;
                    _UploadStackPanel.Visibility = Visibility.Collapsed;
                    _DisplayParameters.VignetteRemovalEnabled = false;
                    _DisplayParameters.DCStoAmpDistanceLUTEnabled = false;
                    // Boot count and timestamp rows stay visible in every mode.
                    _SensorBootCountStackPanel.Visibility = Visibility.Visible;
                    _SensorTimeStampStackPanel.Visibility = Visibility.Visible;
                    _SensorIlluminationPowerStackPanel.Visibility = Visibility.Collapsed;
                    _SensorGainModeStackPanel.Visibility = Visibility.Collapsed;
                    _SensorDCSModeStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPhaseShiftStackPanel.Visibility = Visibility.Collapsed;
                    _SensorDutyCycleStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPreHeatStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPreMixStackPanel.Visibility = Visibility.Collapsed;
                    _SensorLowerThresholdStackPanel.Visibility = Visibility.Collapsed;
                    _SensorUpperThresholdStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFOVShiftXStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFOVShiftYStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFocusMTFStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFocusContrastStackPanel.Visibility = Visibility.Collapsed;
                    _SensorModulationFrequencyStackPanel.Visibility = Visibility.Collapsed;
                    // Pixel pitch, focal length and the CPU and external illumination temperatures
                    // remain visible in this mode but are hidden for CUSTOMER.
                    _SensorPixelPitchXStackPanel.Visibility = Visibility.Visible;
                    _SensorPixelPitchYStackPanel.Visibility = Visibility.Visible;
                    _SensorFocalLengthStackPanel.Visibility = Visibility.Visible;
                    _SensorCPUExternalTempStackPanel.Visibility = Visibility.Visible;
                    _SensorCPUInternalTempStackPanel.Visibility = Visibility.Visible;
                    _SensorIlluminationExternalTempStackPanel.Visibility = Visibility.Visible;
                    _SensorIlluminationInternalTempStackPanel.Visibility = Visibility.Collapsed;
                    _SensorTRefStackPanel.Visibility = Visibility.Collapsed;
                    _SensorCaseTempStackPanel.Visibility = Visibility.Collapsed;
                    _AmbientTempStackPanel.Visibility = Visibility.Collapsed;
                    _TargetDistanceStackPanel.Visibility = Visibility.Collapsed;
                    _TargetIDStackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime1StackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime2StackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime3StackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime4StackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime5StackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime6StackPanel.Visibility = Visibility.Collapsed;
                    _SensorDeviceUniqueIDStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPlatformIDStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPlatformRevisionStackPanel.Visibility = Visibility.Collapsed;
                    _SensorTestFlagsStackPanel.Visibility = Visibility.Collapsed;
                    _SensorLaserSafetyLockStackPanel.Visibility = Visibility.Collapsed;
                    _SensorCPUVersionStackPanel.Visibility = Visibility.Collapsed;
                    _SensorIlluminationVersionStackPanel.Visibility = Visibility.Collapsed;
                    _SensorDevicePartNumberStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFirmwarePartNumberStackPanel.Visibility = Visibility.Collapsed;
                    _SensorBootLoaderPartNumberStackPanel.Visibility = Visibility.Collapsed;
                    _SensorLaserSafetyIRQTimerTicksArmedStackPanel.Visibility = Visibility.Collapsed;
                    _SensorLaserSafetyIRQTimerTicksDetectedStackPanel.Visibility = Visibility.Collapsed;
                    _SensorLaserSafetyIRQTotalDetectionsStackPanel.Visibility = Visibility.Collapsed;
                    _BinFillPercentVerticalMeter.Width = 48;
                    _BinFillPeakVerticalMeter.Width = 48;
                    _BinFillConnectedPeakVerticalMeter.Width = 48;
                    _BinFillConnectedPeakVerticalMeter.Visibility = Visibility.Collapsed;
                    // Boot loader update and both datum import and export buttons stay available
                    // in APPLICATIONS.
                    _BootLoaderUpdateStackPanel.Visibility = Visibility.Visible;
                    _DatumsExportButton.Visibility = Visibility.Visible;
                    _DatumsImportButton.Visibility = Visibility.Visible;

                    _DatumInputsTeachExpander.Visibility = Visibility.Visible;
                    _DatumInputsAdvancedExpander.Visibility = Visibility.Visible;

                    break;
                // CUSTOMER and any mode value not listed above share the most restricted layout.
                case UserDisplayMode.CUSTOMER:
                default:
                    // The source list is rebuilt without reading the old choice, set to live
                    // corrected and hidden. The other branches here never set this combo box back
                    // to Visible.
                    _SourceSelectionComboBox.Items.Clear();
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_LIVE_CORRECTED);
                    _SourceSelectionComboBox.Items.Add(DATA_SOURCE_SELECTION_TEXT_LIVE_RAW);
                    _SourceSelectionComboBox.SelectedIndex = 0;
                    _SourceSelectionComboBox.Visibility = Visibility.Collapsed;

                    _SelectionTabDCS0.Visibility = Visibility.Collapsed;
                    _SelectionTabDCS90.Visibility = Visibility.Collapsed;
                    _SelectionTabDCS180.Visibility = Visibility.Collapsed;
                    _SelectionTabDCS270.Visibility = Visibility.Collapsed;
                    // The distance tab is hidden only when the live sensor runs single bin fill,
                    // and no branch in this method shows it again.
                    if (_SensorApplicationConfig.IsSingleBinFillEnabled) _SelectionTabDistance.Visibility = Visibility.Collapsed;

                    if (_FrameOutputModeComboBox.Items.Count > 0)
                    {
                        textbefore = _FrameOutputModeComboBox.SelectedItem as String;
                    }
                    _FrameOutputModeComboBox.Items.Clear();
                    // Only corrected output modes are offered to this layout.
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0001_CORRECTED_A);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0002_CORRECTED_R);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0005_CORRECTED_Z);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0020_CORRECTED_AR);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0030_CORRECTED_AXYZ);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0040_CORRECTED_ARXYZ);
                    _FrameOutputModeComboBox.Items.Add(BANNER_SENSOR_OUTPUT_MODE_0050_CORRECTED_XYZ);
                    // Index 4 is the fifth entry added, the 0030 corrected AXYZ mode. A previous
                    // selection that is still in this list, such as 0002, keeps its own index
                    // instead.
                    indexbefore = 4; // the now current user default
                    for (index = 0; index < _FrameOutputModeComboBox.Items.Count; index++)
                    {
                        if (((_FrameOutputModeComboBox.Items[index]) as String) == textbefore)
                        {
                            indexbefore = index;
                            break;
                        }
                    }
                    _FrameOutputModeComboBox.SelectedIndex = indexbefore;
                    /////////////////  Critical ProtocolVersion Dependent GUI enable/disable logic ///////////////
                    _FrameOutputModeStackPanel.Visibility = Visibility.Collapsed;
                    _SelectSensorStackPanel.Visibility = Visibility.Collapsed;
                    _HostIPAddressStackPanel.Visibility = Visibility.Collapsed;
                    _ModuleFrequencyStackPanel.Visibility = Visibility.Collapsed;
                    _TriggerDelayStackPanel.Visibility = Visibility.Visible;
                    _SpatialFilterStackPanel.Visibility = Visibility.Collapsed;
                    _SensorTemporalFilteringStackPanel.Visibility = Visibility.Collapsed;
                    _OutputLimitsStackPanel.Visibility = Visibility.Collapsed;
                    _LastResponseStackPanel.Visibility = Visibility.Collapsed;
                    _VignetteRemovalStackPanel.Visibility = Visibility.Collapsed;
                    _DCSToAmpDistanceLUTStackPanel.Visibility = Visibility.Collapsed;
                    _UploadStackPanel.Visibility = Visibility.Collapsed;
                    _DisplayParameters.VignetteRemovalEnabled = false;
                    _DisplayParameters.DCStoAmpDistanceLUTEnabled = false;
                    _SensorBootCountStackPanel.Visibility = Visibility.Visible;
                    _SensorTimeStampStackPanel.Visibility = Visibility.Visible;
                    _SensorIlluminationPowerStackPanel.Visibility = Visibility.Collapsed;
                    _SensorModulationFrequencyStackPanel.Visibility = Visibility.Collapsed;
                    _SensorGainModeStackPanel.Visibility = Visibility.Collapsed;
                    _SensorDCSModeStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPhaseShiftStackPanel.Visibility = Visibility.Collapsed;
                    _SensorDutyCycleStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPreHeatStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPreMixStackPanel.Visibility = Visibility.Collapsed;
                    _SensorLowerThresholdStackPanel.Visibility = Visibility.Collapsed;
                    _SensorUpperThresholdStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFOVShiftXStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFOVShiftYStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFocusMTFStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFocusContrastStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPixelPitchXStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPixelPitchYStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFocalLengthStackPanel.Visibility = Visibility.Collapsed;
                    _SensorCPUExternalTempStackPanel.Visibility = Visibility.Collapsed;
                    _SensorCPUInternalTempStackPanel.Visibility = Visibility.Collapsed;
                    _SensorIlluminationExternalTempStackPanel.Visibility = Visibility.Collapsed;
                    _SensorIlluminationInternalTempStackPanel.Visibility = Visibility.Collapsed;
                    _SensorTRefStackPanel.Visibility = Visibility.Collapsed;
                    _SensorCaseTempStackPanel.Visibility = Visibility.Collapsed;
                    _TargetDistanceStackPanel.Visibility = Visibility.Collapsed;
                    _TargetIDStackPanel.Visibility = Visibility.Collapsed;
                    _AmbientTempStackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime1StackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime2StackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime3StackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime4StackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime5StackPanel.Visibility = Visibility.Collapsed;
                    _SensorTime6StackPanel.Visibility = Visibility.Collapsed;
                    _SensorDeviceUniqueIDStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPlatformIDStackPanel.Visibility = Visibility.Collapsed;
                    _SensorPlatformRevisionStackPanel.Visibility = Visibility.Collapsed;
                    _SensorTestFlagsStackPanel.Visibility = Visibility.Collapsed;
                    _SensorLaserSafetyLockStackPanel.Visibility = Visibility.Collapsed;
                    _SensorCPUVersionStackPanel.Visibility = Visibility.Collapsed;
                    _SensorIlluminationVersionStackPanel.Visibility = Visibility.Collapsed;
                    _SensorDevicePartNumberStackPanel.Visibility = Visibility.Collapsed;
                    _SensorFirmwarePartNumberStackPanel.Visibility = Visibility.Collapsed;
                    _SensorBootLoaderPartNumberStackPanel.Visibility = Visibility.Collapsed;
                    _SensorLaserSafetyIRQTimerTicksArmedStackPanel.Visibility = Visibility.Collapsed;
                    _SensorLaserSafetyIRQTimerTicksDetectedStackPanel.Visibility = Visibility.Collapsed;
                    _SensorLaserSafetyIRQTotalDetectionsStackPanel.Visibility = Visibility.Collapsed;
                    _BinFillPercentVerticalMeter.Width = 48;
                    _BinFillPeakVerticalMeter.Width = 48;
                    _BinFillConnectedPeakVerticalMeter.Width = 48;
                    _BinFillConnectedPeakVerticalMeter.Visibility = Visibility.Collapsed;
                    // Peak height and the bin zone matrix are hidden only in this branch. The
                    // other modes leave the bin zone matrix as it was.
                    _PeakHeightUserControl.Visibility = Visibility.Collapsed;
                    _BinZoneMatrixUserControl.Visibility = Visibility.Collapsed;
                    // Datum export is hidden here, but the import button is not changed, so it
                    // keeps the visibility set by an earlier call.
                    _BootLoaderUpdateStackPanel.Visibility = Visibility.Collapsed;
                    _DatumsExportButton.Visibility = Visibility.Collapsed;

                    // The teach sub-expander is shown in this layout only when
                    // _SensorDevicePartNumber equals that exact string, while advanced datum
                    // inputs stay visible.
                    _DatumInputsTeachExpander.Visibility = _SensorDevicePartNumber == "814333" ? Visibility.Visible : Visibility.Collapsed;
                    _DatumInputsAdvancedExpander.Visibility = Visibility.Visible;
                    break;
            }
        }
    }
}

/*
 * Turns one time-of-flight capture into what the main window shows. It works out which data source
 * and view tabs the capture can support, builds the histograms, auto-ranges the display limits,
 * runs the enabled application panels, and draws the selected 2D or 3D view. It then refreshes the
 * cursor, profile, level and status readouts. ReRenderTOFCapture picks a capture from the shared
 * _CaptureList under _CaptureLock and passes it to RenderTOFCapture, which uses the _Rendering
 * flag to skip overlapping calls and does all of its work inside Helpers.Invoke.
 * UpdateViewSelectors must run before the histogram and render steps, because it can switch
 * _DataSourceSelection and _RenderSelection. ApplyPolarToCartesionTransform fills the Cartesian X,
 * Y and Z arrays from radial distances through a native call, then marks those packages as
 * present.
 */
using System;
using TOF3DLibrary;

namespace TOFViewer
{
    public partial class MainWindow
    {

        /// <summary>
        /// Sets the source combobox, the availability of every view tab and the selected tab from
        /// the packages the capture holds. It also sets the visibility of the cursor-statistics
        /// panel and the application ROI controls. If the selected source has no packages, the
        /// other source is chosen: filtered falls back to raw, and raw falls back to filtered. The
        /// fallback tests only the source being left, so a capture with neither kind still switches
        /// to the other source on each call.
        /// </summary>
        private void UpdateViewSelectors(TOF3DLibrary.TOFCapture capture)
        {
            // Set when the data source is switched. A new default tab is then chosen even if the
            // current render selection is still available under the new source.
            bool renderEnablesChanged = false;
            //
            // Enable or disable the view selectors based on available data. Any raw image will enable the tab, regardless
            // of whether the frame taken was a complete set of four DCSs.
            //
            if (capture.HasDCSDataPackages == true || capture.HasRawDataPackages == true)
            {
                // The combobox is only ever made visible here, never hidden. Once shown, it stays
                // shown for later captures that carry no DCS or raw packages.
                if (_SourceSelectionComboBox.Visibility != System.Windows.Visibility.Visible)
                {
                    _SourceSelectionComboBox.Visibility = System.Windows.Visibility.Visible;
                }
            }

            //
            // Check to see if the data source selection combobox needs to default to a different value.
            //
            if (_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED)
            {
                if (capture.HasFilteredDataPackages == false)
                {
                    // Casts the enum to an index, so the combobox items must stay in the same
                    // order as the DataSourceSelectionType values. The field is updated next, so
                    // the later checks in this method use the new source.
                    _SourceSelectionComboBox.SelectedIndex = (int)DataSourceSelectionType.DATA_SOURCE_LIVE_RAW;
                    _DataSourceSelection = DataSourceSelectionType.DATA_SOURCE_LIVE_RAW;
                    renderEnablesChanged = true;
                }
            }
            else
            {
                if (capture.HasRawDataPackages == false)
                {
                    // Mirror of the filtered-to-raw fallback: a raw selection with no raw packages
                    // moves to filtered, whether or not filtered packages exist.
                    _SourceSelectionComboBox.SelectedIndex = (int)DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED;
                    _DataSourceSelection = DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED;
                    renderEnablesChanged = true;
                }
            }

            //
            // Sync up the render options with the source selection options.
            //
            if (_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED)
            {
                // In filtered mode the DCS tabs get (true, true), while the raw branch passes
                // (true, false). The value tabs get (false, false) in both modes. The flags are
                // interpreted by UpdateViewSelector, so keep these pairs in step if a mode
                // changes.
                UpdateViewSelector(capture, TOFCapture.DATA_SET_DCS_0, _SelectionTabDCS0, true, true); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_DCS_90, _SelectionTabDCS90, true, true); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_DCS_180, _SelectionTabDCS180, true, true); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_DCS_270, _SelectionTabDCS270, true, true); ;
                // Amplitude, distance and Z tabs are tied to the corrected packages here and to
                // the raw packages in the other branch. The same tab therefore shows whichever
                // source is selected.
                UpdateViewSelector(capture, TOFCapture.DATA_SET_CORRECTED_AMPLITUDES, _SelectionTabAmplitude, false, false); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES, _SelectionTabDistance, false, false); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_CORRECTED_Zs, _SelectionTabZ, false, false); ;
                //
                // Perspective views are a special case, enable as long as XZ and YZ are also available.
                //
                if (capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) &&
                    capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) &&
                    capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true)
                {
                    // Both 3D tabs need all three corrected coordinate arrays. Lacking any one of
                    // them disables both tabs together.
                    _SelectionTabCloud.IsAvailable = true;
                    _SelectionTabSurface.IsAvailable = true;
                }
                else
                {
                    _SelectionTabCloud.IsAvailable = false;
                    _SelectionTabSurface.IsAvailable = false;
                }
            }
            else
            {
                // Raw-mode counterpart. The DCS tabs differ from the filtered branch only in the
                // second flag, and the value tabs point at the RAW_ packages.
                UpdateViewSelector(capture, TOFCapture.DATA_SET_DCS_0, _SelectionTabDCS0, true, false); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_DCS_90, _SelectionTabDCS90, true, false); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_DCS_180, _SelectionTabDCS180, true, false); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_DCS_270, _SelectionTabDCS270, true, false); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_RAW_AMPLITUDES, _SelectionTabAmplitude, false, false); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES, _SelectionTabDistance, false, false); ;
                UpdateViewSelector(capture, TOFCapture.DATA_SET_RAW_Zs, _SelectionTabZ, false, false); ;
                //
                // Perspective views are a special case, enable as long as XMM, YMM and ZMM are also available.
                //
                if (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Xs) &&
                    capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Ys) &&
                    capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs) == true)
                {
                    _SelectionTabCloud.IsAvailable = true;
                    _SelectionTabSurface.IsAvailable = true;
                }
                else
                {
                    _SelectionTabCloud.IsAvailable = false;
                    _SelectionTabSurface.IsAvailable = false;
                }
            }

            //
            // Try to default to a valid selection. First make sure the render selection default is for the data source
            // selected. Normally the default will be Z, unless switching from filtered to unfiltered or vice versa. This 
            // function is smart enough to default to the same tab of the SelectedIndex has been set prior to start rendering.
            //
            if ((renderEnablesChanged == true) || (IsRenderSelectionAvailable(capture, _DataSourceSelection, _RenderSelection) == false))
            {
                // If no default is found, the selection is left unchanged and no tab is
                // re-selected in this pass.
                SelectionTab nextTab = LookupDefaultRenderSelection(capture, _DataSourceSelection);
                if (nextTab != null)
                {
                    // The old selection is saved first. _RenderSelection is read again after
                    // SelectionTabChanged, so any change that call makes moves the selection from
                    // the saved tab to the new one.
                    RenderSelectionType previousRenderSelection = _RenderSelection;
                    SelectionTabChanged(nextTab);
                    UpdateSelectedView(previousRenderSelection, _RenderSelection, true);
                }
            }
            else
            {
                // Passing the same selection twice with force set re-asserts IsSelected on the
                // current tab without deselecting anything.
                UpdateSelectedView(_RenderSelection, _RenderSelection, true);
            }

            _SourceSelectionStackPanel.Visibility = System.Windows.Visibility.Visible;

            //
            // Turn the ROI cursor statistics panel off in the 3D mode. The 3D cursor is a line and it does not have statistics.
            //
            if (_RenderSelection == RenderSelectionType.RENDER_VOLUME_POINT_CLOUD ||
                _RenderSelection == RenderSelectionType.RENDER_VOLUME_SURFACE)
            {
                _ImageViewHistogram._CursorInfoAreaStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                _ImageViewHistogram._CursorInfoAreaStackPanel.Visibility = System.Windows.Visibility.Visible;
            }

            //
            // Turn the application ROI region of interest controls and annotation area on and off as needed. Customers
            // don't need to annotation/ROI unless they are running an application, mainly bin fill. None of this is needed
            // at raw DCS modes, also, so don't turn this on unless we are in filtered mode.
            //
            if ((_RenderSelection == RenderSelectionType.RENDER_AMPLITUDE) ||
                (_RenderSelection == RenderSelectionType.RENDER_DISTANCE_Z) ||
                (_RenderSelection == RenderSelectionType.RENDER_VOLUME_POINT_CLOUD) ||
                (_RenderSelection == RenderSelectionType.RENDER_VOLUME_SURFACE))
            {
                // Needs at least one application flag in the capture's AppConfig and all three
                // corrected coordinate packages. This is tested even when the raw source is
                // selected, so a raw-mode capture that also carries corrected XYZ still shows the
                // controls.
                if (((capture.SensorParameters.AppConfig.IsSingleBinFillEnabled == true) ||
                     (capture.SensorParameters.AppConfig.IsBulkFlowEnabled == true) ||
                     (capture.SensorParameters.AppConfig.IsBinTeachLocateEnabled == true) ||
                     (capture.SensorParameters.AppConfig.IsDatumsEnabled == true) ||
                     (capture.SensorParameters.AppConfig.Is3DMasksEnabled == true)) &&
                    (capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) &&
                     capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) &&
                     capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true))
                {
                    // The 2D ROI canvas is not touched on this path. This method only ever hides
                    // it.
                    _ApplicationGroupVerticalRectangle.Visibility = System.Windows.Visibility.Visible;
                    _ApplicationROIUserControl.Visibility = System.Windows.Visibility.Visible;
                    _ApplicationClipUserControl.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    _ApplicationGroupVerticalRectangle.Visibility = System.Windows.Visibility.Hidden;
                    _ApplicationROIUserControl.Visibility = System.Windows.Visibility.Hidden;
                    _ApplicationClipUserControl.Visibility = System.Windows.Visibility.Hidden;
                    _2DApplicationROIsCanvas.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                _ApplicationGroupVerticalRectangle.Visibility = System.Windows.Visibility.Hidden;
                _ApplicationROIUserControl.Visibility = System.Windows.Visibility.Hidden;
                _ApplicationClipUserControl.Visibility = System.Windows.Visibility.Hidden;
                _2DApplicationROIsCanvas.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Maps a render selection to its view tab. Any value not listed, including any future enum
        /// member, returns null.
        /// </summary>
        private SelectionTab LookupViewSelector(RenderSelectionType selectionType)
        {
            switch (selectionType)
            {
                case RenderSelectionType.RENDER_DCS_0:
                    return _SelectionTabDCS0;
                case RenderSelectionType.RENDER_DCS_90:
                    return _SelectionTabDCS90;
                case RenderSelectionType.RENDER_DCS_180:
                    return _SelectionTabDCS180;
                case RenderSelectionType.RENDER_DCS_270:
                    return _SelectionTabDCS270;
                case RenderSelectionType.RENDER_AMPLITUDE:
                    return _SelectionTabAmplitude;
                case RenderSelectionType.RENDER_DISTANCE_RADIAL:
                    return _SelectionTabDistance;
                case RenderSelectionType.RENDER_DISTANCE_Z:
                    return _SelectionTabZ;
                case RenderSelectionType.RENDER_VOLUME_POINT_CLOUD:
                    return _SelectionTabCloud;
                case RenderSelectionType.RENDER_VOLUME_SURFACE:
                    return _SelectionTabSurface;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Moves the IsSelected state from the tab of the previous selection to the tab of the next
        /// one. When the two map to the same tab, it sets IsSelected again only if forced. Every
        /// call in this method's file passes force as true.
        /// </summary>
        private void UpdateSelectedView(RenderSelectionType previousSelection, RenderSelectionType nextSelection, bool forceNewSelection)
        {
            SelectionTab previousTab = LookupViewSelector(previousSelection);
            SelectionTab nextTab = LookupViewSelector(nextSelection);
            // Both tabs are dereferenced when they differ, so both selections must map to a tab
            // through LookupViewSelector.
            if (previousTab != nextTab)
            {
                previousTab.IsSelected = false;
                nextTab.IsSelected = true;
            }
            else
            {
                if (forceNewSelection == true)
                {
                    nextTab.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Measures two 3D angles through the cursor, one along a vertical segment and one along a
        /// horizontal segment. The segments are the height and the width of the level indicator
        /// control. Example: cursor (100, 60) with a control 40 wide and 30 high gives the vertical
        /// segment (100,45)–(100,75) and the horizontal segment (80,60)–(120,60).
        /// </summary>
        private void UpdateLevelIndicators(TOF3DLibrary.TOFCapture capture, bool useFilteredValues)
        {
            double newX = _CursorX;
            double newY = _CursorY;
            // The segment ends are computed before the visibility check, but they are only used
            // when the indicator is visible.
            double deltaX = newX - System.Convert.ToDouble(_LevelIndicatorUserControl.Width / 2.0);
            double deltaY = newY - System.Convert.ToDouble(_LevelIndicatorUserControl.Height / 2.0);
            double deltaX2 = newX + System.Convert.ToDouble(_LevelIndicatorUserControl.Width / 2.0);
            double deltaY2 = newY + System.Convert.ToDouble(_LevelIndicatorUserControl.Height / 2.0);
            double angle1 = 0.0;
            double angle2 = 0.0;

            // While the indicator is not visible, the angles are not computed and the control
            // keeps whatever it last showed.
            if (_LevelIndicatorUserControl.Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }

            // Convert.ToInt16 rounds each coordinate to the nearest short, with ties going to even
            // (60.5 becomes 60), and throws for values outside the short range. Both angles are
            // computed on Z values, mirrored by the current flip settings, from the filtered or
            // raw data as requested.
            if ((capture.ComputeAngle3D(System.Convert.ToInt16(newX), System.Convert.ToInt16(deltaY), System.Convert.ToInt16(newX), System.Convert.ToInt16(deltaY2), 2, _DisplayParameters.HorizontalFlip, _DisplayParameters.VerticalFlip, ValueSelectionType.POINT_Z, useFilteredValues, ref angle1) == true) &&
                (capture.ComputeAngle3D(System.Convert.ToInt16(deltaX), System.Convert.ToInt16(newY), System.Convert.ToInt16(deltaX2), System.Convert.ToInt16(newY), 2, _DisplayParameters.HorizontalFlip, _DisplayParameters.VerticalFlip, ValueSelectionType.POINT_Z, useFilteredValues, ref angle2) == true))
            {
                // angle1 comes from the vertical segment and angle2 from the horizontal one.
                // SetAngles receives them in the order (angle2, angle1).
                _LevelIndicatorUserControl.SetAngles(angle2, angle1);
            }
            else
            {
                // If either angle cannot be computed, both are dropped and the control shows its
                // invalid state instead of a partial reading.
                _LevelIndicatorUserControl.ShowInvalidState();
            }
        }

        /// <summary>
        /// Draws one capture end to end. It updates the selectors, histograms and auto-ranges, then
        /// the application panels and zoom, then the selected view, and finally the cursor and
        /// readouts. Each of these steps reads state left by the one before. A call made while
        /// another render is in progress returns at once, so that capture is dropped rather than
        /// queued.
        /// </summary>
        private void RenderTOFCapture(TOFCapture tofCapture, TOF3DLibrary.DisplayParameters displayParameters,
                                      RenderSelectionType renderSelection, TOF3DLibrary.ValueSelectionType valueSelectionType)
        {
            if (_Rendering == true)
            {
                return;
            }
            // The flag is set before the Invoke and cleared after it. Any call arriving while the
            // body runs is skipped by the check above.
            _Rendering = true;

            Helpers.Invoke(() =>
            {
                double oldCursorAreaWidth = 0;
                double oldCursorAreaHeight = 0;
                bool applicationChanged = false;
                // True when the banner capture port is not connected. The value is passed to the
                // bin fill and flow status updates.
                bool bannerCaptureModeStreaming = !_bannerCapturePort.IsConnected;

                //
                // If the application type changes, make sure to clear out the panels from the last application.
                //
                if (_DisplayedApplicationConfig != null)
                {
                    if (_DisplayedApplicationConfig != tofCapture.SensorParameters.AppConfig)
                    {
                        applicationChanged = true;
                    }
                }
                _DisplayedApplicationConfig = tofCapture.SensorParameters.AppConfig;

                if (applicationChanged == true)
                {
                    // All four application panels are hidden on a config change. Those still
                    // enabled and backed by their packages are shown again later in this same
                    // pass.
                    HideTeachLocateApplication();
                    HideDatumsApplication();
                    HideBinFillApplication();
                    HideFlowApplication();
                }

                //
                // Save current width and height of the overlay marquee.
                //
                if (_2DCursorAreaOverlay != null)
                {
                    // The overlay size is saved so that, after drawing, the line ROI can be
                    // rebuilt if the render changed the overlay's width or height. If there is no
                    // overlay, both stay 0.
                    oldCursorAreaWidth = _2DCursorAreaOverlay.Width;
                    oldCursorAreaHeight = _2DCursorAreaOverlay.Height;
                }

                //
                // Add the frame-number to the histogram.
                //
                if (tofCapture.CaptureDescription.Length > 0)
                {
                    _ActiveImageTitle.SetTitleAsFileName(tofCapture.CaptureDescription);
                }
                else
                {
                    _ActiveImageTitle.SetTitleAsFrameNumber(tofCapture.FrameNumber, false);
                }

                //
                // Compute the histogram based on what is showing.
                //
                UpdateViewSelectors(tofCapture);
                // UpdateViewSelectors may have just switched the data source, so this check sees
                // the source for this capture and not the previous one.
                if (_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED)
                {
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) == true)
                    {
                        // Each histogram is built only when its package exists. Otherwise it keeps
                        // the values from an earlier capture. The numeric arguments differ between
                        // the filtered and raw branches for amplitude, distance and Z, so change
                        // them together with their counterparts.
                        _AmplitudeHistogram.ComputeHistogram(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES, "Amplitude", "", 10, 3000, 10, tofCapture.FilteredAmplitudes, tofCapture.FilteredAmplitudes.Length);
                    }
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES) == true)
                    {
                        _DistanceHistogram.ComputeHistogram(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES, "Radial Distance", "mm", 50, 4500, 25, tofCapture.FilteredDistancesMM, tofCapture.FilteredDistancesMM.Length);
                    }
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true)
                    {
                        _ZHistogram.ComputeHistogram(TOFCapture.DATA_SET_CORRECTED_Zs, "Cartesian Z", "mm", 50, 3500, 25, tofCapture.FilteredZsMM, tofCapture.FilteredZsMM.Length);
                    }

                    // Filtered mode takes fixed Z limits from the application config, and the raw
                    // branch turns them off. This is done on the _DisplayParameters field, while
                    // the auto-range checks below read the displayParameters argument.
                    _DisplayParameters.ZMMLimits.EnableSpecificLimits(tofCapture.SensorParameters.AppConfig.ZMM_LIMITS_MINIMUM,
                                                                       tofCapture.SensorParameters.AppConfig.ZMM_LIMITS_MAXIMUM);
                    UpdateCaptureInfoStatistics(tofCapture, true);
                }
                else
                {
                    // All four DCS views share _DCSHistogram, so only the DCS that is currently
                    // selected is computed. If the selection is not a DCS view, the histogram
                    // keeps its last contents.
                    if (_RenderSelection == RenderSelectionType.RENDER_DCS_0 &&
                        tofCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_0) == true)
                    {
                        _DCSHistogram.ComputeHistogram(TOFCapture.DATA_SET_DCS_0, "DCS0", "", -4096, 4096, 50, tofCapture.DCS0, tofCapture.DCS0.Length);
                    }
                    else if (_RenderSelection == RenderSelectionType.RENDER_DCS_90 &&
                             tofCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_90) == true)
                    {
                        _DCSHistogram.ComputeHistogram(TOFCapture.DATA_SET_DCS_90, "DCS90", "", -4096, 4096, 50, tofCapture.DCS90, tofCapture.DCS90.Length);
                    }
                    else if (_RenderSelection == RenderSelectionType.RENDER_DCS_180 &&
                             tofCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_180) == true)
                    {
                        _DCSHistogram.ComputeHistogram(TOFCapture.DATA_SET_DCS_180, "DCS180", "", -4096, 4096, 50, tofCapture.DCS180, tofCapture.DCS180.Length);
                    }
                    else if (_RenderSelection == RenderSelectionType.RENDER_DCS_270 &&
                             tofCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_270) == true)
                    {
                        _DCSHistogram.ComputeHistogram(TOFCapture.DATA_SET_DCS_270, "DCS270", "", -4096, 4096, 50, tofCapture.DCS270, tofCapture.DCS270.Length);
                    }
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES) == true)
                    {
                        _AmplitudeHistogram.ComputeHistogram(TOFCapture.DATA_SET_RAW_AMPLITUDES, "Amplitude", "", 1, 1600, 10, tofCapture.RawAmplitudes, tofCapture.RawAmplitudes.Length);
                    }
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES) == true)
                    {
                        _DistanceHistogram.ComputeHistogram(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES, "Radial Distance", "mm", 1000, 7500, 25, tofCapture.RawDistancesMM, tofCapture.RawDistancesMM.Length);
                    }
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs) == true)
                    {
                        _ZHistogram.ComputeHistogram(TOFCapture.DATA_SET_RAW_Zs, "Cartesian Z", "mm", 1000, 7500, 25, tofCapture.RawZsMM, tofCapture.RawZsMM.Length);
                    }

                    _DisplayParameters.ZMMLimits.DisableSpecificLimits();
                    UpdateCaptureInfoStatistics(tofCapture, false);
                }

                //
                // Perform the auto range if it is needed.
                //
                if (_FirstDisplayedCapture == true || displayParameters.DCSLimits.AutoEnabled == true)
                {
                    AutoRangeSelectedDCSs(tofCapture, _DCSHistogram, _FirstDisplayedCapture);
                }

                if (_FirstDisplayedCapture == true || displayParameters.AmplitudeLimits.AutoEnabled == true)
                {
                    AutoRangeAmplitudes(tofCapture, _AmplitudeHistogram, _FirstDisplayedCapture);
                }

                if (_FirstDisplayedCapture == true || displayParameters.DistanceMMLimits.AutoEnabled == true)
                {
                    AutoRangeDistances(tofCapture, _DistanceHistogram, _FirstDisplayedCapture);
                }

                if (_FirstDisplayedCapture == true || displayParameters.ZMMLimits.AutoEnabled == true)
                {
                    AutoRangeZs(tofCapture, _ZHistogram, _FirstDisplayedCapture);
                }

                //
                // If the user captured data, it may have included a changed set of parameters. Update the GUI.
                //
                if (_SensorCapturePort == null && _PipelineUseCaptureValues == true)
                {
                    PipelineParametersToUserControls(tofCapture.SensorParameters, false);
                }

                // In engineering mode with no capture port, the re-run button tracks whether any
                // calibration serial numbers are listed. In other modes its visibility is not
                // changed here.
                if (_UserDisplayMode == UserDisplayMode.ENGINEERING && _SensorCapturePort == null)
                {
                    if (_CalibrationSerialNumberComboBox.Items.Count > 0)
                    {
                        _ReRunPipelineButton.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        _ReRunPipelineButton.Visibility = System.Windows.Visibility.Hidden;
                    }
                }

                //
                // If enabled, apply the datum applications.
                //
                if ((tofCapture.SensorParameters.AppConfig.IsDatumsEnabled == true) || 
                    (tofCapture.SensorParameters.AppConfig.Is3DMasksEnabled == true))
                {
                    /* Verify that all necessary data packages are available before processing */
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) &&
                        tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) &&
                        tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) &&
                        tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
                    {
                        // Datums and 3D masks need the corrected amplitudes as well as XYZ. The
                        // other applications need only XYZ, plus BinFillInputEnabled equal to 1.
                        UpdateDatumsApplicationStatus(tofCapture);
                        if (_DatumsInputsExpander.Visibility != System.Windows.Visibility.Visible)
                        {
                            _DatumsInputsExpander.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (_DatumsResultsExpander.Visibility != System.Windows.Visibility.Visible)
                        {
                            _DatumsResultsExpander.Visibility = System.Windows.Visibility.Visible;
                        }

                        // Both flags follow the shared ROI control's ShowROI. _Show2DAnnotations
                        // is set only in this branch, so when datums are off it keeps its previous
                        // value.
                        _DatumsShowROIs = _ApplicationROIUserControl.ShowROI;
                        _Show2DAnnotations = _ApplicationROIUserControl.ShowROI;
                    }
                    else
                    {
                        // A datums or masks config without the needed packages hides the datums
                        // panels, even though the application is enabled.
                        HideDatumsApplication();
                    }
                }

                //
                // If enabled, apply the Bin Location (formerly bin teach) application.
                //
                if (tofCapture.SensorParameters.AppConfig.IsBinTeachLocateEnabled== true)
                {
                    /* Verify that all necessary data packages are available before processing */
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) &&
                        tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) &&
                        tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) &&
                        tofCapture.SensorParameters.BinFillInputEnabled == 1)
                    {
                        // Each application follows the same pattern. When enabled and its inputs
                        // are present, it updates its status, shows its expander and copies
                        // ShowROI. When enabled but missing inputs, it hides its panels. When
                        // disabled, it is left as it was, having been hidden when the config
                        // changed.
                        UpdateTeachLocateApplicationStatus(tofCapture);
                        if (_TeachLocateExpander.Visibility != System.Windows.Visibility.Visible)
                        {
                            _TeachLocateExpander.Visibility = System.Windows.Visibility.Visible;
                        }
                        _TeachLocateShowROIs = _ApplicationROIUserControl.ShowROI;
                    }
                    else
                    {
                        HideTeachLocateApplication();
                    }
                }
                
                //
                // If enabled, apply the single bin fill application.
                //
                if (tofCapture.SensorParameters.AppConfig.IsSingleBinFillEnabled == true)
                {
                    /* Verify that all necessary data packages are available before processing */
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) &&
                        tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) &&
                        tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) &&
                        tofCapture.SensorParameters.BinFillInputEnabled == 1)
                    {
                        // Bin fill and flow receive the streaming flag worked out from the banner
                        // port at the top of this render.
                        UpdateBinFillApplicationStatus(tofCapture, bannerCaptureModeStreaming, false);
                        if (_BinfillExpander.Visibility != System.Windows.Visibility.Visible)
                        {
                            _BinfillExpander.Visibility = System.Windows.Visibility.Visible;
                        }
                        _BinFillShowROIs = _ApplicationROIUserControl.ShowROI;
                    }
                    else
                    {
                        HideBinFillApplication();
                    }
                }
                //Bulkflow
                if (tofCapture.SensorParameters.AppConfig.IsBulkFlowEnabled == true)
                {
                    /* Verify that all necessary data packages are available before processing */
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) &&
                        tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) &&
                        tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) &&
                        tofCapture.SensorParameters.BinFillInputEnabled == 1)
                    {
                        // Flow shows two expanders, where bin fill and teach locate show one each.
                        UpdateFlowApplicationStatus(tofCapture, bannerCaptureModeStreaming, false);
                        if (_FlowExpander.Visibility != System.Windows.Visibility.Visible)
                        {
                            _FlowExpander.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (_FlowDataExpander.Visibility != System.Windows.Visibility.Visible)
                        {
                            _FlowDataExpander.Visibility = System.Windows.Visibility.Visible;
                        }
                        _FlowShowROIs = _ApplicationROIUserControl.ShowROI;
                    }
                    else
                    {
                        HideFlowApplication();
                    }
                }
                //
                // Ensure that the zoom values are loaded into the proper placed before the image is drawn.
                //
                if (_InitialZoomLevelsApplied == false)
                {
                    // The saved 2D and 3D zoom values are applied once, before the first image is
                    // drawn, and the flag stops them from being applied again.
                    UpdateZoomValue(_2DZoomSliderValue);
                    ZoomVolumeViewPortInZ(_3DZoomSliderValue);
                    _InitialZoomLevelsApplied = true;
                }

                // Boresight is updated for every capture, before the view switch, with the current
                // source and the value type passed in.
                UpdateBoresight(tofCapture, _DataSourceSelection, valueSelectionType);

                //
                // Render the image selcted.
                //
                switch (renderSelection)
                {
                    // The DCS views hide the contour canvas and use no overlay. If the capture has
                    // no DCS frames, the histogram and image view are not updated, but the 2D
                    // controls are still shown.
                    case RenderSelectionType.RENDER_DCS_0:
                        _2DContourMapCanvas.Visibility = System.Windows.Visibility.Hidden;
                        // RenderDCSImage receives 0 for DCS0, 2 for DCS90, 1 for DCS180 and 3 for
                        // DCS270. This is not phase order, so keep the mapping when editing these
                        // cases.
                        RenderDCSImage(tofCapture, displayParameters, 0);
                        if (tofCapture.HasDCSFrames == true)
                        {
                            _ImageViewHistogram.UpdateHistogram(_DCSHistogram, displayParameters.DCSLimits);
                            _2DImageView.Visibility = System.Windows.Visibility.Visible;
                        }
                        Show2DControls();
                        break;

                    case RenderSelectionType.RENDER_DCS_90:
                        _2DContourMapCanvas.Visibility = System.Windows.Visibility.Hidden;
                        RenderDCSImage(tofCapture, displayParameters, 2);
                        if (tofCapture.HasDCSFrames == true)
                        {
                            _ImageViewHistogram.UpdateHistogram(_DCSHistogram, displayParameters.DCSLimits);
                            _2DImageView.Visibility = System.Windows.Visibility.Visible;
                        }
                        Show2DControls();
                        break;

                    case RenderSelectionType.RENDER_DCS_180:
                        _2DContourMapCanvas.Visibility = System.Windows.Visibility.Hidden;
                        RenderDCSImage(tofCapture, displayParameters, 1);
                        if (tofCapture.HasDCSFrames == true)
                        {
                            _ImageViewHistogram.UpdateHistogram(_DCSHistogram, displayParameters.DCSLimits);
                            _2DImageView.Visibility = System.Windows.Visibility.Visible;
                        }
                        Show2DControls();
                        break;

                    case RenderSelectionType.RENDER_DCS_270:
                        _2DContourMapCanvas.Visibility = System.Windows.Visibility.Hidden;
                        RenderDCSImage(tofCapture, displayParameters, 3);
                        if (tofCapture.HasDCSFrames == true)
                        {
                            _ImageViewHistogram.UpdateHistogram(_DCSHistogram, displayParameters.DCSLimits);
                            _2DImageView.Visibility = System.Windows.Visibility.Visible;
                        }
                        Show2DControls();
                        break;

                    case RenderSelectionType.RENDER_AMPLITUDE:
                        {
                            // With the surface analysis expander open, the error map replaces the
                            // normal image. The transforms, annotations, contours, histogram
                            // update and Show2DControls are all skipped on that path.
                            if (_SurfaceAnalysisControlsExpander.IsExpanded == true)
                            {
                                RenderAmplitudeSurfaceErrorMap(tofCapture, ValueSelectionType.AMPLITUDE, displayParameters, _DataSourceSelection);
                            }
                            else
                            {
                                // Amplitude syncs both the teach-locate and bin-fill 2D transforms
                                // before drawing. The Z view syncs only bin fill, and the radial
                                // view syncs neither.
                                SynchTeachLocate2DViewToCaptureTransform(tofCapture);
                                SynchBinFill2DViewToCaptureTransform(tofCapture);
                                RenderAmplitudeImage(tofCapture, displayParameters, _DataSourceSelection);
                                RenderAnnotationImage(tofCapture, displayParameters, _DataSourceSelection);
                                // ContourOverlay 1 draws contours over the image, 2 draws contours
                                // with the image hidden, and any other value shows the image alone
                                // with the contour canvas hidden.
                                if (displayParameters.ContourOverlay == 1)
                                {
                                    _2DImageView.Visibility = System.Windows.Visibility.Visible;
                                    RenderAmplitudeContours(tofCapture, displayParameters, _DataSourceSelection, false);
                                    _2DContourMapCanvas.Visibility = System.Windows.Visibility.Visible;
                                }
                                else if (displayParameters.ContourOverlay == 2)
                                {
                                    _2DImageView.Visibility = System.Windows.Visibility.Hidden;
                                    RenderAmplitudeContours(tofCapture, displayParameters, _DataSourceSelection, false);
                                    _2DContourMapCanvas.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    _2DContourMapCanvas.Visibility = System.Windows.Visibility.Hidden;
                                    _2DImageView.Visibility = System.Windows.Visibility.Visible;
                                }
                                _ImageViewHistogram.UpdateHistogram(_AmplitudeHistogram, displayParameters.AmplitudeLimits);
                                Show2DControls();
                            }
                        }
                        break;

                    case RenderSelectionType.RENDER_DISTANCE_RADIAL:
                        {
                            if (_SurfaceAnalysisControlsExpander.IsExpanded == true)
                            {
                                RenderAmplitudeSurfaceErrorMap(tofCapture, ValueSelectionType.DISTANCE_RADIAL, displayParameters, _DataSourceSelection);
                            }
                            else
                            {
                                // Radial distance passes false as the last argument to the
                                // distance image and contour calls, where the Z view passes true.
                                // It also draws no annotation image.
                                RenderDistanceImage(tofCapture, displayParameters, _DataSourceSelection, false);
                                if (displayParameters.ContourOverlay == 1)
                                {
                                    _2DImageView.Visibility = System.Windows.Visibility.Visible;
                                    RenderDistanceContours(tofCapture, displayParameters, _DataSourceSelection, false);
                                    _2DContourMapCanvas.Visibility = System.Windows.Visibility.Visible;
                                }
                                else if (displayParameters.ContourOverlay == 2)
                                {
                                    _2DImageView.Visibility = System.Windows.Visibility.Hidden;
                                    RenderDistanceContours(tofCapture, displayParameters, _DataSourceSelection, false);
                                    _2DContourMapCanvas.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    _2DContourMapCanvas.Visibility = System.Windows.Visibility.Hidden;
                                    _2DImageView.Visibility = System.Windows.Visibility.Visible;
                                }
                                _ImageViewHistogram.UpdateHistogram(_DistanceHistogram, displayParameters.DistanceMMLimits);
                                Show2DControls();
                            }
                        }
                        break;

                    case RenderSelectionType.RENDER_DISTANCE_Z:
                        {
                            if (_SurfaceAnalysisControlsExpander.IsExpanded == true)
                            {
                                RenderAmplitudeSurfaceErrorMap(tofCapture, ValueSelectionType.POINT_Z, displayParameters, _DataSourceSelection);
                            }
                            else
                            {
                                SynchBinFill2DViewToCaptureTransform(tofCapture);
                                // Same routine as the radial view, with the last argument set to
                                // true and an annotation layer drawn on top.
                                RenderDistanceImage(tofCapture, displayParameters, _DataSourceSelection, true);
                                RenderAnnotationImage(tofCapture, displayParameters, _DataSourceSelection);
                                if (displayParameters.ContourOverlay == 1)
                                {
                                    _2DImageView.Visibility = System.Windows.Visibility.Visible;
                                    RenderDistanceContours(tofCapture, displayParameters, _DataSourceSelection, true);
                                    _2DContourMapCanvas.Visibility = System.Windows.Visibility.Visible;
                                }
                                else if (displayParameters.ContourOverlay == 2)
                                {
                                    _2DImageView.Visibility = System.Windows.Visibility.Hidden;
                                    RenderDistanceContours(tofCapture, displayParameters, _DataSourceSelection, true);
                                    _2DContourMapCanvas.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    _2DContourMapCanvas.Visibility = System.Windows.Visibility.Hidden;
                                    _2DImageView.Visibility = System.Windows.Visibility.Visible;
                                }
                                _ImageViewHistogram.UpdateHistogram(_ZHistogram, displayParameters.ZMMLimits);
                                Show2DControls();
                            }
                        }
                        break;

                    case RenderSelectionType.RENDER_VOLUME_POINT_CLOUD:
                        // The 3D views always hide the contour canvas and pick their histogram
                        // before drawing the volume.
                        _2DContourMapCanvas.Visibility = System.Windows.Visibility.Hidden;
                        // The 3D histogram follows the heat map style: amplitude when coloured by
                        // amplitude (style 0, grays), Z otherwise.
                        if (displayParameters.HeatMapStyle3D == 0)
                        {
                            _ImageViewHistogram.UpdateHistogram(_AmplitudeHistogram, displayParameters.AmplitudeLimits);
                        }
                        else
                        {
                            _ImageViewHistogram.UpdateHistogram(_ZHistogram, displayParameters.ZMMLimits);
                        }
                        // true draws the point cloud. The surface case below passes false to the
                        // same routine.
                        RenderVolumeImage(tofCapture, displayParameters, _DataSourceSelection, true);
                        Show3DControls();
                        break;

                    case RenderSelectionType.RENDER_VOLUME_SURFACE:
                        _2DContourMapCanvas.Visibility = System.Windows.Visibility.Hidden;
                        if (displayParameters.HeatMapStyle3D == 0)
                        {
                            _ImageViewHistogram.UpdateHistogram(_AmplitudeHistogram, displayParameters.AmplitudeLimits);
                        }
                        else
                        {
                            _ImageViewHistogram.UpdateHistogram(_ZHistogram, displayParameters.ZMMLimits);
                        }
                        RenderVolumeImage(tofCapture, displayParameters, _DataSourceSelection, false);
                        Show3DControls();
                        break;
                }

                // If there is no overlay, the cursor grid is not moved and the line ROI is not
                // rebuilt.
                if (_2DCursorAreaOverlay != null)
                {
                    if (IsLineROIShowing)
                    {
                        // Exact comparison of the sizes saved before rendering. Any change
                        // rebuilds the line ROI so it matches the new overlay size.
                        if ((_2DCursorAreaOverlay.Width != oldCursorAreaWidth) || (_2DCursorAreaOverlay.Height != oldCursorAreaHeight))
                        {
                            RemoveLineROI();
                            AddLineROI();
                        }
                    }
                    int cursorOffset = _2DImageViewCursorStatistics.CursorOffset;
                    // Places the cursor grid so the cursor point sits cursorOffset inside its
                    // corner, and makes it two units larger than the cursor. Example: _CursorX
                    // 120, _CursorY 80, offset 5 and _CursorSize 11 give a margin of (115, 75) and
                    // a grid 13 by 13.
                    _2DCursorParentGrid.Margin = new System.Windows.Thickness(_CursorX - cursorOffset, _CursorY - cursorOffset, 0.0, 0.0);
                    _2DCursorParentGrid.Width = _CursorSize + 2;
                    _2DCursorParentGrid.Height = _CursorSize + 2;
                }

                //
                // If we are not in a simple user mode, we can show data analyzer controls.
                //
                if (_UserDisplayMode != UserDisplayMode.CUSTOMER && _SensorType == SensorApplicationType.POINT_CLOUD_GENERATOR)
                {
                    _CursorStatistics2Expander.Visibility = System.Windows.Visibility.Visible;
                    _LineProfileExpander.Visibility = System.Windows.Visibility.Visible;
                    _ImageFiltersExpander.Visibility = System.Windows.Visibility.Visible;

                    if (_UserDisplayMode == UserDisplayMode.ENGINEERING)
                    {
                        _CursorProfileTrendPlot.Visibility = System.Windows.Visibility.Visible;
                        _TopographyExpander.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                
                // These updates run after every view type, using the selection passed in, so the
                // readouts always match the capture that was just drawn.
                UpdateCursorInfo(tofCapture, _DataSourceSelection, renderSelection, _CursorX, _CursorY, _CrossHairOverlay.Visibility == System.Windows.Visibility.Visible);
                RenderCursorStatistics();
                UpdateLineProfile(tofCapture, _DataSourceSelection, valueSelectionType);
                UpdateFocusInfo(tofCapture, _DataSourceSelection, valueSelectionType);
                UpdateLevelIndicators(tofCapture, _DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED);
                UpdateCaptureValues(tofCapture);
                UpdateTimerValues(tofCapture);
                UpdateFlowTeachStatus(tofCapture);

                // Cleared at the end of the first pass. From then on, auto-ranging depends only on
                // each AutoEnabled flag.
                _FirstDisplayedCapture = false;
            });
            // Cleared after Invoke returns, so the next capture can render.
            _Rendering = false;
        }

        /// <summary>
        /// Redraws a stored capture. With a command or capture port open, it is the newest capture
        /// in the list. Otherwise it is the one at the scroller's display index, and the scroller
        /// marker and title are refreshed as well. Rendering happens after the lock is released, so
        /// _CaptureLock is not held while drawing.
        /// </summary>
        private void ReRenderTOFCapture(TOF3DLibrary.DisplayParameters displayParameters, RenderSelectionType renderSelection,
                                        TOF3DLibrary.ValueSelectionType valueSelectionType,
                                        DataSourceSelectionType dataSourceSelection)
        {
            TOF3DLibrary.TOFCapture tofCapture = null;

            lock (_CaptureLock)
            {
                // With an empty list there is nothing to draw, and the method returns before
                // touching the scroller or title.
                if (_CaptureList.Count <= 0)
                {
                    return;
                }

                // Either open port counts as live mode, which always shows the last capture and
                // leaves the scroller alone.
                if (_SensorCommandPort != null || _SensorCapturePort != null)
                {
                    tofCapture = _CaptureList[_CaptureList.Count - 1];
                }
                else
                {
                    // If the scroller index is not valid, nothing is drawn and the title is left
                    // as it was.
                    if (_SlimlineScroller.IsDisplayIndexValid == true)
                    {
                        tofCapture = _CaptureList[_SlimlineScroller.DisplayIndex];
                    }
                    else
                    {
                        return;
                    }

                    /* If frame does/not have a file capture description, must be captured by user from camera */
                    if (tofCapture.CaptureDescription.Length > 0)
                    {
                        _SlimlineScroller.SetDisplayedItemAsFileBuffer();
                        _ActiveImageTitle.SetTitleAsFileName(tofCapture.CaptureDescription);
                    }
                    else
                    {
                        _SlimlineScroller.SetDisplayedItemAsFrameBuffer(tofCapture.FrameNumber);
                        _ActiveImageTitle.SetTitleAsFrameNumber(tofCapture.FrameNumber, false);
                    }
                }
            }
            if (tofCapture != null)
            {
                RenderTOFCapture(tofCapture, displayParameters, renderSelection, valueSelectionType);
            }
        }

        /// <summary>
        /// Converts the radial distances of the chosen source into Cartesian X, Y and Z using the
        /// capture's image size, focal length and pixel pitch. It then marks those three packages
        /// as included. Filtered input fills the corrected packages, and raw input fills the raw
        /// ones.
        /// </summary>
        private void ApplyPolarToCartesionTransform(TOFCapture capture, bool useFilteredValues)
        {
            // Reset first, so a failed conversion leaves the reported time at 0 rather than an
            // older value.
            _PolarToCartesianExecutionTime = 0;
            short[] radialDistances = null;
            short[] cartesianXs = null;
            short[] cartesianYs = null;
            short[] cartesianZs = null;

            if (useFilteredValues == true)
            {
                radialDistances = capture.FilteredDistancesMM;
                cartesianXs = capture.FilteredXsMM;
                cartesianYs = capture.FilteredYsMM;
                cartesianZs = capture.FilteredZsMM;
            }
            else
            {
                radialDistances = capture.RawDistancesMM;
                cartesianXs = capture.RawXsMM;
                cartesianYs = capture.RawYsMM;
                cartesianZs = capture.RawZsMM;
            }

            // The stopwatch times only the native conversion call.
            System.Diagnostics.Stopwatch myStopWatch = new System.Diagnostics.Stopwatch();
            myStopWatch.Start();
            // The three output arrays are passed by ref, so the call can write to them and the
            // locals receive any arrays it returns. A return value of 1 means success.
            int returnValue = TOF3DInteropLibrary.PolarToCartesian(capture.ImageWidth, capture.ImageHeight, capture.FocalLengthMM, capture.PixelPitchXMM,
                                                                   capture.PixelPitchYMM, radialDistances, ref cartesianXs, ref cartesianYs, ref cartesianZs);
            // On any other return value, the packages are not marked and the time stays 0.
            if (returnValue != 1)
            {
                return;
            }
            myStopWatch.Stop();
            _PolarToCartesianExecutionTime = myStopWatch.ElapsedMilliseconds;

            /* Update packages in case they are used, however likely to not be enabled by the user anymore */
            if (useFilteredValues == true)
            {
                // Marking the packages makes HasDataPackage report them, which enables the 3D tabs
                // and the applications that check for XYZ.
                capture.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_Xs);
                capture.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_Ys);
                capture.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_Zs);
            }
            else
            {
                capture.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_Xs);
                capture.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_Ys);
                capture.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_Zs);
            }
        }

    }
}

using System;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;
using TOF3DLibrary;
namespace TOFViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Focus is set only on the first render. The counter keeps counting afterwards.
        /// </summary>
        private void OnMainWindowContentRendered(object sender, EventArgs e)
        {
            // Set focus to the controls panel on the first render.
            if (_TotalRenders <= 0)
            {
                _ControlsDockPanel.Focus();
            }
            _TotalRenders++;
        }

        /// <summary>
        /// Removal is allowed only in file mode, with neither port open. The removed capture is not
        /// returned to the pool.
        /// </summary>
        private void ForceRemoveDisplayedItem()
        {
            // Do nothing while a sensor is connected or if there are no rendered items.
            if(_SensorCommandPort != null || _SensorCapturePort != null)
            {
                return;
            }
            if ( _CaptureList.Count < 1 )
            {
                return;
            }
            // The index is read before the validity check and used only if the check passes.
            int CaptureIndex = _SlimlineScroller.DisplayIndex;
            if (!_SlimlineScroller.IsDisplayIndexValid)
            {
                return;
            }
            // The list is shared with AddNewLiveCapture, which also locks _CaptureLock.
            lock (_CaptureLock)
            {
                // Capture item will be removed from the list but not add to the pool since this item was denied by the user.
                _CaptureList.RemoveAt(CaptureIndex);
                // Update UI when removing the last items.
                if(_CaptureList.Count < 2)
                {
                   // With fewer than two captures, there is nothing to scroll between.
                   _SlimlineScroller.Visibility = Visibility.Hidden;
                }
                if ( _CaptureList.Count > 0 )
                {
                    // Adjust the index in case it is not in range after removal.
                    if (CaptureIndex >= _CaptureList.Count)
                    {
                        // The index is clamped after removing the last item. For example, with 5
                        // captures, removing index 4 leaves 4, and the index becomes 3.
                        CaptureIndex = _CaptureList.Count - 1;
                    }
                }
                else
                {
                    // Switch to empty view if there are no more items in the list.
                    _ActiveImageTitle.SetTitleAsEmpty();
                    _SaveImageButton.IsAvailable = true;
                    _SlimlineScroller.UpdateScrollerState(0, 0, 0, true);
                    return;
                }
            }
            // Scroller and render updates happen outside the lock, after the list is consistent.
            _SlimlineScroller.UpdateScrollerState(_CaptureList.Count, CaptureIndex, _CaptureList[CaptureIndex].FrameNumber, true);
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        private void ForceConnectToSelectedSensor()
        {
            // Just invoke the same action than the connect button. This will update the UI and revert to file mode if needed.
            InitiateSensorConnection();
        }

        private void ForceDisconnectFromActiveSensor()
        {
            // Just invoke the same action than the disconnect button. This will update the UI..
            TerminateSensorConnection(SensorDescriptor.State.Disconnected);
        }

        private void OnCaptureScrollerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared in upper case, so the match is case-insensitive.
            if( e.PropertyName.ToUpper() == "DISPLAYINDEXCHANGED" )
            {
                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
            }
        }

        private void SynchTeachLocate2DViewToCaptureTransform(TOFCapture capture)
        {
        }

        private void SynchBinFill2DViewToCaptureTransform(TOFCapture capture)
        {
            // Update 2D original reference now for Bin Fill ROI.
            if(! _BinFillRunning)
            {
                return;
            }
            // The view transform stores the negated sensor angles, so a sensor pitch of 15 is held
            // as -15. The ROI is re-rendered only when an angle actually changes, not on every
            // frame.
            if (capture.SensorParameters.PointCloudPitchAngleDegrees != -_BinFill2DViewTransform.RotatePitchDegrees ||
                capture.SensorParameters.PointCloudRollAngleDegrees != -_BinFill2DViewTransform.RotateRollDegrees ||
                capture.SensorParameters.PointCloudYawAngleDegrees != -_BinFill2DViewTransform.RotateYawDegrees)
            {
                _BinFill2DViewTransform.RotatePitchDegrees = -capture.SensorParameters.PointCloudPitchAngleDegrees;
                _BinFill2DViewTransform.RotateRollDegrees = -capture.SensorParameters.PointCloudRollAngleDegrees;
                _BinFill2DViewTransform.RotateYawDegrees = -capture.SensorParameters.PointCloudYawAngleDegrees;
                _BinFill2DViewTransform.UpdateTransform();
                Render2DBinFillROI();
            }
        }

        private void SynchCameraRenderingToCaptureTransform(TOFCapture capture)
        {
            // Support sensor auto transform position on display for users to see rotations.
            // This will ignore sensor configuration and use the sensor transform to view the sensor.
            // If the orientation changes then update the rendering.
            if (capture.SensorParameters.PointCloudPitchAngleDegrees != -_SensorOverrideTransform.RotatePitchDegrees ||
                capture.SensorParameters.PointCloudRollAngleDegrees != -_SensorOverrideTransform.RotateRollDegrees ||
                capture.SensorParameters.PointCloudYawAngleDegrees != -_SensorOverrideTransform.RotateYawDegrees)
            {
                _SensorOverrideTransform.RotatePitchDegrees = -capture.SensorParameters.PointCloudPitchAngleDegrees;
                _SensorOverrideTransform.RotateRollDegrees = -capture.SensorParameters.PointCloudRollAngleDegrees;
                _SensorOverrideTransform.RotateYawDegrees = -capture.SensorParameters.PointCloudYawAngleDegrees;
                // Support auto sensor positioning, please see comment in event handler for SensorOverrideTransform properties.
                if (_SensorOverrideTransform.RotatePitchDegrees != 0 ||
                    _SensorOverrideTransform.RotateRollDegrees != 0 ||
                    _SensorOverrideTransform.RotateYawDegrees != 0)
                {
                    _SensorOverrideTransformEnabled = true;
                }
                else
                {
                    _SensorOverrideTransformEnabled = false;
                }
                // The model is unrendered before the transform changes and pre-rendered after it,
                // so the model is rebuilt with the new rotation.
                UnRenderSensorModel();
                _SensorOverrideTransform.UpdateTransform();
                PreRenderSensorModel();
                // This will update the sensor position transform.
                UpdateSensorRendering();
            }
        }

        /// <summary>
        /// The incoming transform takes the user's angles as they are, while the sensor override
        /// takes them negated. Angle changes redraw the model only while the override is enabled.
        /// Origin changes only affect the incoming transform and never trigger a redraw here.
        /// </summary>
        private void OnPointCloudSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool PointCloudModified = false;
            if (e.PropertyName.ToUpper() == "FILTERENABLED")
            {
                // Update the override transform for incoming data source files.
                _IncomingOverridePointCloud = _PointCloudUserControl.FilterEnabled;
                // Also update for live sensor view model transitions.
                _SensorOverrideTransformEnabled = _PointCloudUserControl.FilterEnabled;
                PointCloudModified = true;
            }
            if (e.PropertyName.ToUpper() == "PITCHDEGREES")
            {
                _IncomingOverrideTransform.RotatePitchDegrees = _PointCloudUserControl.PitchDegrees;
                // Also update for live sensor view model transitions.
                _SensorOverrideTransform.RotatePitchDegrees = -_PointCloudUserControl.PitchDegrees;
                // Each event carries one property name, so only one of these assignments applies
                // per call.
                PointCloudModified = _SensorOverrideTransformEnabled;
            }
            if (e.PropertyName.ToUpper() == "ROLLDEGREES")
            {
                _IncomingOverrideTransform.RotateRollDegrees = _PointCloudUserControl.RollDegrees;
                // Also update for live sensor view model transitions.
                _SensorOverrideTransform.RotateRollDegrees = -_PointCloudUserControl.RollDegrees;
                PointCloudModified = _SensorOverrideTransformEnabled;
            }
            if (e.PropertyName.ToUpper() == "YAWDEGREES")
            {
                _IncomingOverrideTransform.RotateYawDegrees = _PointCloudUserControl.YawDegrees;
                // Also update for live sensor view model transitions.
                _SensorOverrideTransform.RotateYawDegrees = -_PointCloudUserControl.YawDegrees;
                PointCloudModified = _SensorOverrideTransformEnabled;
            }
            if (e.PropertyName.ToUpper() == "ORIGINX")
            {
                _IncomingOverrideTransform.RotateOriginX = _PointCloudUserControl.OriginX;
            }
            if (e.PropertyName.ToUpper() == "ORIGINY")
            {
                _IncomingOverrideTransform.RotateOriginY = _PointCloudUserControl.OriginY;
            }
            if (e.PropertyName.ToUpper() == "ORIGINZ")
            {
                _IncomingOverrideTransform.RotateOriginZ = _PointCloudUserControl.OriginZ;
            }
            if (PointCloudModified)
            {
                UnRenderSensorModel();
                _SensorOverrideTransform.UpdateTransform();
                PreRenderSensorModel();
                // This will update the sensor position transform.
                UpdateSensorRendering();
            }
        }

        private void On2DImageViewCursorStatisticsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.ToUpper() == "RUNSTATISTICS")
            {
                // Start a statistics run.
                RunCursorStatistics();
                return;
            }
            if (e.PropertyName.ToUpper() == "ABORTSTATISTICS")
            {
                // Abort statistics run, will update when a capture is received.
                _2DImageViewCursorStatistics.SetStatisticsAborted();
                _CursorStatsState = CursorStatisticsState.IDLE;
                return;
            }
            // Update the cursor size depending on the event. If the cursor location has not been initiated, the ignore this event.
            if (e.PropertyName.ToUpper() == "CURSORSIZE")
            {
                // Negative cursor coordinates mean the cursor has not been placed yet, so size
                // changes are ignored until then.
                if (_CursorX < 0 || _CursorY < 0 || _2DCursorParentGrid == null)
                {
                    return;
                }
                _CursorSize = _2DImageViewCursorStatistics.CursorSize;
                int MarginOffset = _2DImageViewCursorStatistics.CursorOffset;
                // The grid is 2 pixels larger than the cursor and shifted by the offset. For a
                // cursor at (100, 50) with offset 3 and size 7, the margin is (97, 47) and the
                // grid is 9 by 9.
                _2DCursorParentGrid.Margin = new Thickness(_CursorX - MarginOffset, _CursorY - MarginOffset, 0, 0);
                _2DCursorParentGrid.Width = _CursorSize + 2;
                _2DCursorParentGrid.Height = _CursorSize + 2;
            }
        }

        private void On2DImageViewContourSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_2DImageViewContourSettings != null)
            {
                // Update the local display parameters for conours and reprocess the loaded scene.
                _DisplayParameters.ContourOverlay = _2DImageViewContourSettings.ShowContours ? 1 : 0;
                _DisplayParameters.ContourDecimationLevel = _2DImageViewContourSettings.DecimationLevel;
                _DisplayParameters.ContourStepSize = _2DImageViewContourSettings.StepSize;
                _DisplayParameters.ContourOffset = _2DImageViewContourSettings.Offset;
                // Reprocess the scene to update the contour information.
                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
            }
        }

        private void OnImageViewHistogramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        private void OnHeatMapColorSelector2DPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // In the 3D volume modes, the 2D style follows the selector only for RGB or BGR. Other
            // choices change only the 3D style.
            if (_RenderSelection == RenderSelectionType.RENDER_VOLUME_POINT_CLOUD ||
                _RenderSelection == RenderSelectionType.RENDER_VOLUME_SURFACE)
            {
                // Update the 3D heat map to 2D choice except for dual mode specific heat maps.
                _DisplayParameters.HeatMapStyle3D = (int)_HeatMapColorSelector2D.SelectedStyle;
                if (_HeatMapColorSelector2D.SelectedStyle == HeatMapColorSelector.StyleType.RGB ||
                    _HeatMapColorSelector2D.SelectedStyle == HeatMapColorSelector.StyleType.BGR)
                {
                    _DisplayParameters.HeatMapStyle2D = (int)_HeatMapColorSelector2D.SelectedStyle;
                }
            }
            else
            {
                _DisplayParameters.HeatMapStyle2D = (int)_HeatMapColorSelector2D.SelectedStyle;
                _DisplayParameters.HeatMapStyle3D = (int)_HeatMapColorSelector2D.SelectedStyle;
            }
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Let the hand off thread quit.
            _ProcessingThreadStop = true;
            // The stop flag must be set before the event is signalled, so the woken thread sees it
            // and exits.
            _ProcessingResetEvent.Set();
            // Sleep for a moment to let the capture port close.
            Thread.Sleep(COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES);
            // Save the persistent settings on application close.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Runs every incoming frame through fixed stages in order: background teaching or
        /// foreground extraction, temporal averaging, calibration recording, then the bounded
        /// display list. The capture shown may be a new averaged object rather than newCapture.
        /// Calibration recording always reads the incoming newCapture, never the temporally
        /// averaged one.
        /// </summary>
        private void AddNewLiveCapture(TOFCapture newCapture)
        {
            TOFCapture ReferenceCapture = null;
            TOFCapture NewCapture = null;

            if (newCapture == null)
            {
                throw new ArgumentNullException("newCapture");
            }
            NewCapture = newCapture;
            // Check for teaching the background.
            if (_TeachRecording && _TeachList.Count < 10)
            {
                // Teaching collects exactly 10 captures. While teaching, frames skip foreground
                // computation, because that branch is an else-if. When the 10th frame arrives, the
                // background is built, transformed, given statistics and a Z histogram, and the
                // list is cleared for the next teach.
                _TeachList.Add(newCapture);
                if (_TeachList.Count >= 10)
                {
                    _TeachRecording = false;
                    // Create the background and compute the histogram, done.
                    _TeachBackground = new TOFBackground(_TeachList, (_TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED));
                    // Apply a unit transform then pipeline statistics.
                    ApplyPolarToCartesionTransform(_TeachBackground, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED);
                    ComputePipelineStatistics(_TeachBackground, true, true);
                    _TeachBackground.ComputeHistogramZMM((_TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED));
                    _TeachList.Clear();
                }
            }
            else if(_TeachBackground != null)
            {
                // Compute the incoming foreground using extended background info.
                newCapture.ComputeForeground(_TeachBackground, _DisplayParameters.TemporalFilteringDepth, _ObjectSizeCutoffPoints, _BackgroundDistanceThresholdMM, (_TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED));
            }
            // Support temporal filtering of frame sequences, this replaces the incoming capture with an averaged capture.
            if (_DisplayParameters.TemporalFilteringEnabled)
            {
                int Remove = 0;
                _TemporalFilteringList.Add(newCapture);
                // Remove any excess items based on the depth of temporal filtering.
                Remove = _TemporalFilteringList.Count - _DisplayParameters.TemporalFilteringDepth;
                if (Remove > 0)
                {
                    _TemporalFilteringList.RemoveRange(0, Remove);
                }
                // Process the sequence if there are enough captures to support the chosen filter depth.
                if (_TemporalFilteringList.Count >= _DisplayParameters.TemporalFilteringDepth)
                {
                    // Until the window is full, the raw incoming capture is displayed. The
                    // averaged capture takes the newest frame's number.
                    ReferenceCapture = TOFCapture.CreateAveragedCapture(_TemporalFilteringList, newCapture.FrameNumber);
                    // Apply outlier detection on each capture and record pipeline statistics.
                    if (ReferenceCapture != null)
                    {
                        // Both the unfiltered (false) and filtered (true) transforms are applied,
                        // so the averaged capture carries both data sets before statistics are
                        // computed.
                        ApplyPolarToCartesionTransform(ReferenceCapture, false);
                        ApplyPolarToCartesionTransform(ReferenceCapture, true);
                        ComputePipelineStatistics(ReferenceCapture, true, true);
                        NewCapture = ReferenceCapture;
                    }
                }
            }
            // If noise filtering is off then discard any items gathered with this filter.
            else if (_TemporalFilteringList.Count > 0)
            {
                // Clearing the window means that re-enabling filtering starts from fresh frames
                // and never averages stale ones.
                _TemporalFilteringList.Clear();
            }
            // Process any calibration capture recordings.
            if (_CaptureRecording)
            {
                // Verify that the capture integration time is correct for this capture when using the sensor capture port. Do not accumulate until this matches.
                // Captures from any other source are always accepted.
                bool ValidIntegration = false;
                if( _SensorCapturePort == _bannerCapturePort )
                {
                    // Frames are counted only once the sensor reports the integration time
                    // selected by _CaptureIntegrationTimeIndex, so frames taken just after a
                    // settings change are ignored.
                    ValidIntegration = newCapture.IntegrationTimeUsec == _CaptureIntegratioTimesUsec[_CaptureIntegrationTimeIndex];
                }
                else
                {
                    ValidIntegration = true;
                }
                // Only add this capture frame if the integration time is correct and there is no error code.
                if (ValidIntegration && newCapture.SensorParameters.FrameErrorCode == 0)
                {
                    // Support sample capture mode.
                    if (_CaptureRecordingMode == CaptureRecordinMode.RAW_SEQUENCE)
                    {
                        _CaptureRecordingList.Add(newCapture);
                        // Add the temperature values to the calibration logging.
                        _CaptureTemperatureStats[0].AddValue(newCapture.SensorParameters.Temperature1);
                        _CaptureTemperatureStats[1].AddValue(newCapture.SensorParameters.Temperature2);
                        _CaptureTemperatureStats[2].AddValue(newCapture.SensorParameters.Temperature3);
                        _CaptureTemperatureStats[3].AddValue(newCapture.SensorParameters.Temperature4);
                       
                        // Capture the temperature and starting frame number from the first capture frame recorded.
                        if (_CaptureRecordingList.Count == 1)
                        {
                            // The start time and frame come from the first accepted frame, not
                            // from when recording was armed.
                            _CaptureStartFrameNumber = newCapture.FrameNumber;
                            _CaptureStartTimeMsec = _CaptureStopWatch.ElapsedMilliseconds;
                        }
                        // Check for record count and save the capture file when ready.
                        if (_CaptureRecordingList.Count >= _CaptureTotalSamples)
                        {
                            // Stopping first means no further frames are added while the file is
                            // written and the next distance is set up.
                            _CaptureRecording = false;
                            // Capture end time, frame number and missing frames.
                            _CaptureEndTimeMsec = _CaptureStopWatch.ElapsedMilliseconds;
                            _CaptureEndFrameNumber = newCapture.FrameNumber;
                            // The frame counter spans more frames than were accepted whenever
                            // frames are dropped or rejected. For example, start 100, end 124 and
                            // 20 samples gives 25 - 20 = 5 missed frames.
                            _CaptureMissedFrames = (_CaptureEndFrameNumber - _CaptureStartFrameNumber + 1) - _CaptureTotalSamples;
                            // Add calibration log data for this capture.
                            AddCalibrationLogEntry(_CaptureStartTimeMsec, _CaptureEndTimeMsec, _CaptureStartFrameNumber, _CaptureEndFrameNumber,
                                _CaptureMissedFrames, newCapture.SensorParameters.MissedTriggers, _CaptureActiveDistanceMM, _CaptureIntegratioTimesUsec[_CaptureIntegrationTimeIndex], Convert.ToInt32(newCapture.SensorParameters.IlluminationPowerControl), _CaptureTemperatureStats);
                            // Write any capture file to disk.
                            TOFFile NewFile = new TOFFile();
                            string OutputFileName = GenerateRecordingFileName(_CaptureOutputPath, _CaptureFilePrefix, _CaptureFileType, _CaptureActiveDistanceMM, _CaptureIntegratioTimesUsec[_CaptureIntegrationTimeIndex], _CaptureTargetCardPercentage, Convert.ToInt32(newCapture.SensorParameters.IlluminationPowerControl));
                            NewFile.WriteRecordingFile(_CaptureRecordingList, OutputFileName, _CaptureIntegratioTimesUsec[_CaptureIntegrationTimeIndex], 1000, _CaptureActiveDistanceMM, _CaptureTargetCardPercentage, Convert.ToInt32(newCapture.SensorParameters.IlluminationPowerControl));
                            // Shift command port to the next distance and rearm for the next capture.
                            TryNextCalibrationDistance(newCapture);
                        }
                    }
                    // Support averaging captures.
                    else if (_CaptureRecordingMode == CaptureRecordinMode.AVERAGED)
                    {
                        // Capture starting frame number and time, support averaging, add to the averaged capture sums.
                        if (_CaptureAmplitudeSums.TotalSamples == 0)
                        {
                            // The start of an averaged run is detected by the amplitude sums being
                            // empty. This only works because the sums are restarted before each
                            // run, as in the restart block below.
                            _CaptureStartFrameNumber = newCapture.FrameNumber;
                            _CaptureStartTimeMsec = _CaptureStopWatch.ElapsedMilliseconds;
                        }
                        // Only add filtered or raw values for amplitude and distance.
                        if (newCapture.HasFilteredDataPackages)
                        {
                            // Filtered amplitude package.
                            if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES))
                            {
                                // Only packages present in this frame are accumulated. The raw
                                // path accumulates amplitude and distance only.
                                _CaptureAmplitudeSums.AddSample(newCapture.FilteredAmplitudes);
                            }
                            // Filtered distance package.
                            if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES))
                            {
                                _CaptureDistanceSums.AddSample(newCapture.FilteredDistancesMM);
                            }
                            // Filtered normalized X, Y and Z packages.
                            if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs))
                            {
                                _CaptureXSums.AddSample(newCapture.FilteredXsMM);
                            }
                            if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys))
                            {
                                _CaptureYSums.AddSample(newCapture.FilteredYsMM);
                            }
                            if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
                            {
                                _CaptureZSums.AddSample(newCapture.FilteredZsMM);
                            }
                        }
                        else
                        {
                            _CaptureAmplitudeSums.AddSample(newCapture.RawAmplitudes);
                            _CaptureDistanceSums.AddSample(newCapture.RawDistancesMM);
                        }
                        // Optional support for missing DCs in the point cloud, 2222222 marks a missing pixel.
                        if (newCapture.HasDCSFrames)
                        {
                            // The marker value is passed so that missing pixels are excluded from
                            // the sums. The delta sums pair DCS0 with DCS180 and DCS270 with
                            // DCS90.
                            _CaptureDCS0Sums.AddSample(newCapture.DCS0, 2222222L);
                            _CaptureDCS90Sums.AddSample(newCapture.DCS90, 2222222L);
                            _CaptureDCS180Sums.AddSample(newCapture.DCS180, 2222222L);
                            _CaptureDCS270Sums.AddSample(newCapture.DCS270, 2222222L);
                            // Support accumulating delta values.
                            _CapturedDCSDeltaAs.AddSample(newCapture.DCS0, newCapture.DCS180, 2222222L);
                            _CapturedDCSDeltaBs.AddSample(newCapture.DCS270, newCapture.DCS90, 2222222L);
                        }
                        // Add the temperature values to the calibration logging.
                        _CaptureTemperatureStats[0].AddValue(newCapture.SensorParameters.Temperature1);
                        _CaptureTemperatureStats[1].AddValue(newCapture.SensorParameters.Temperature2);
                        _CaptureTemperatureStats[2].AddValue(newCapture.SensorParameters.Temperature3);
                        _CaptureTemperatureStats[3].AddValue(newCapture.SensorParameters.Temperature4);
                        // Create an averaged capture from the incoming capture and the sums, write files to disk.
                        if (_CaptureAmplitudeSums.TotalSamples >= _CaptureTotalSamples)
                        {
                            // Completion is judged only by the amplitude sample count.
                            TOFCapture NewAverageCapture = null;
                            _CaptureRecording = false;
                            // Capture ending time and frame number, compute any missed frames based on the sums.
                            _CaptureEndTimeMsec = _CaptureStopWatch.ElapsedMilliseconds;
                            _CaptureEndFrameNumber = newCapture.FrameNumber;
                            // Same missed-frame formula as the raw path. Because frames rejected
                            // for integration time or error code still advance the frame counter,
                            // they are counted as missed.
                            _CaptureMissedFrames = (_CaptureEndFrameNumber - _CaptureStartFrameNumber + 1) - _CaptureTotalSamples;
                            // Add calibration log data for this capture.
                            AddCalibrationLogEntry(_CaptureStartTimeMsec, _CaptureEndTimeMsec, _CaptureStartFrameNumber, _CaptureEndFrameNumber,
                                _CaptureMissedFrames, newCapture.SensorParameters.MissedTriggers, _CaptureActiveDistanceMM, _CaptureIntegratioTimesUsec[_CaptureIntegrationTimeIndex], Convert.ToInt32(newCapture.SensorParameters.IlluminationPowerControl), _CaptureTemperatureStats);
                            // Check for filtered or raw capture support.
                            if (newCapture.HasFilteredDataPackages)
                            {
                                // Filtered sums take priority. A capture that has both filtered
                                // packages and DCS frames is averaged from the filtered sums, and
                                // the DCS sums are used here only when no filtered packages exist.
                                NewAverageCapture = TOFCapture.CreateAveragedCapture(newCapture, _CaptureAmplitudeSums, _CaptureDistanceSums, _CaptureXSums, _CaptureYSums, _CaptureZSums, newCapture.FrameNumber);
                            }
                            // Capture support for optional DCs in the point cloud.
                            else if (newCapture.HasDCSFrames)
                            {
                                NewAverageCapture = TOFCapture.CreateAveragedCapture(newCapture, _CaptureDCS0Sums, _CaptureDCS90Sums, _CaptureDCS180Sums, _CaptureDCS270Sums, 2222222L, _CaptureAmplitudeSums, _CaptureDistanceSums, newCapture.FrameNumber);
                            }
                            else
                            {
                                NewAverageCapture = TOFCapture.CreateAveragedCapture(newCapture, _CaptureAmplitudeSums, _CaptureDistanceSums, newCapture.FrameNumber);
                            }
                            NewAverageCapture.SensorParameters.Temperature7 = Convert.ToSingle(_CaptureCaseTemperatureDegreesC);
                            NewAverageCapture.SensorParameters.Temperature8 = Convert.ToSingle(_CaptureAmbientTemperatureDegreesC);
                            NewAverageCapture.SensorParameters.TargetDistanceMM = Convert.ToUInt32(_CaptureActiveDistanceMM);
                            // The target ID is set from the target type: white targets get 90 and
                            // all others get 1000.
                            NewAverageCapture.SensorParameters.TargetID = Convert.ToUInt32( _CaptureTargetType == CaptureTargetType.WHITE_TARGET ? 90 : 1000 );
                            // Make sure the capture was created.
                            if (NewAverageCapture != null)
                            {
                                // Compute the pipeline statistics.
                                ComputePipelineStatistics(NewAverageCapture, true, false);
                                TOFCapture NewNormSquaredCapture = null;
                                TOFFile NewFile = new TOFFile();
                                string OutputFileName;
                                // The same ChosenFileName is passed by ref to both sequence-file
                                // writes, so the second write receives whatever the first one
                                // stored.
                                string ChosenFileName = "";
                                // Create the mean file name, this also applies to T3F files.
                                OutputFileName = GenerateRecordingFileName(_CaptureOutputPath, _CaptureFilePrefix, _CaptureFileType, _CaptureActiveDistanceMM, _CaptureIntegratioTimesUsec[_CaptureIntegrationTimeIndex], _CaptureTargetCardPercentage, Convert.ToInt32(NewAverageCapture.SensorParameters.IlluminationPowerControl));
                                // Support T3F single file capture to include the std deviation with each file.
                                if (_CaptureFileType == CaptureFileType.T3F)
                                {
                                    // Write the mean T3F file first.
                                    NewFile.WriteSequenceFile(OutputFileName, NewAverageCapture, NewAverageCapture.SensorParameters, _DisplayParameters, ref ChosenFileName);
                                }
                                // Write a recording format file otherwise.
                                else
                                {
                                    NewFile.WriteRecordingFile(NewAverageCapture, OutputFileName, _CaptureIntegratioTimesUsec[_CaptureIntegrationTimeIndex], 1000, _CaptureActiveDistanceMM, _CaptureTargetCardPercentage, Convert.ToInt32(NewAverageCapture.SensorParameters.IlluminationPowerControl));
                                }
                                // Compute the norm and write it to the output path also. Processing is based on the incoming averaged capture.
                                NewNormSquaredCapture = TOFCapture.CreateStdDevCapture(newCapture, _CaptureDCS0Sums, _CaptureDCS90Sums, _CaptureDCS180Sums, _CaptureDCS270Sums, _CaptureAmplitudeSums, _CaptureDistanceSums, newCapture.FrameNumber, ! newCapture.HasDCSFrames);
                                // Write the norm squared T3F file but do not record it into recent history.
                                if (NewNormSquaredCapture != null)
                                {
                                    OutputFileName = GenerateRecordingStdDevFileName(_CaptureOutputPath, _CaptureFilePrefix, _CaptureFileType, _CaptureActiveDistanceMM, _CaptureIntegratioTimesUsec[_CaptureIntegrationTimeIndex], _CaptureTargetCardPercentage, Convert.ToInt32(NewNormSquaredCapture.SensorParameters.IlluminationPowerControl));
                                    // Always write T3F files for norm squared captures.
                                    NewFile.WriteSequenceFile(OutputFileName, NewNormSquaredCapture, NewNormSquaredCapture.SensorParameters, _DisplayParameters, ref ChosenFileName);
                                }
                                // Support multiple integration times at the same distance or continue the next distance setting.
                                if (_CaptureMultipleIntegrations)
                                {
                                    _CaptureIntegrationTimeIndex++;
                                    // Each distance steps through integration time indexes 0 to 7.
                                    // Only after the eighth capture does recording move to the
                                    // next distance; before that, everything restarts at the same
                                    // distance.
                                    if (_CaptureIntegrationTimeIndex >= 8)
                                    {
                                        // Shift command port to the next distance and rearm for the next capture only if this was the last multiple integration capture to be performed.
                                        TryNextCalibrationDistance(newCapture);
                                    }
                                    else
                                    {
                                        // Restart the sums for the next integration time setting.
                                        if (newCapture.HasFilteredDataPackages)
                                        {
                                            if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES))
                                            {
                                                // Sums are re-sized from the current frame's array
                                                // lengths, so each integration time starts from zero
                                                // samples. An empty amplitude sum is also what marks
                                                // the next run's start frame.
                                                _CaptureAmplitudeSums.Restart(newCapture.FilteredAmplitudes.Length, 0, 1, 15000, 0);
                                            }
                                            if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES))
                                            {
                                                _CaptureDistanceSums.Restart(newCapture.FilteredDistancesMM.Length, 0, 1, 15000, 0);
                                            }
                                            if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs))
                                            {
                                                _CaptureXSums.Restart(newCapture.FilteredXsMM.Length, 0, -15000, 15000, -32000);
                                            }
                                            if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys))
                                            {
                                                _CaptureYSums.Restart(newCapture.FilteredYsMM.Length, 0, -15000, 15000, -32000);
                                            }
                                            if (newCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
                                            {
                                                _CaptureZSums.Restart(newCapture.FilteredZsMM.Length, 0, 1, 15000, 0);
                                            }
                                        }
                                        else
                                        {
                                            _CaptureAmplitudeSums.Restart(newCapture.RawAmplitudes.Length, 0, 1, 15000, 0);
                                            _CaptureDistanceSums.Restart(newCapture.RawDistancesMM.Length, 0, 1, 15000, 0);
                                        }
                                        // Optional support for missing DCs in the point cloud.
                                        if (newCapture.HasDCSFrames)
                                        {
                                            // DCS sums and both delta sums are restarted together,
                                            // so all six hold the same number of samples when the
                                            // next average and deviation are built.
                                            _CaptureDCS0Sums.Restart(newCapture.DCS0.Length, 0, -4095, 4095, -32000);
                                            _CaptureDCS90Sums.Restart(newCapture.DCS90.Length, 0, -4095, 4095, -32000);
                                            _CaptureDCS180Sums.Restart(newCapture.DCS180.Length, 0, -4095, 4095, -32000);
                                            _CaptureDCS270Sums.Restart(newCapture.DCS270.Length, 0, -4095, 4095, -32000);
                                            // Also start the delta computations.
                                            _CapturedDCSDeltaAs.Restart(newCapture.DCS0.Length, 0, -4095, 4095, -32000);
                                            _CapturedDCSDeltaBs.Restart(newCapture.DCS270.Length, 0, -4095, 4095, -32000);
                                        }
                                        // Start the capture temperature statistics.
                                        _CaptureTemperatureStats[0].Start(_CaptureTotalSamples, 1);
                                        _CaptureTemperatureStats[1].Start(_CaptureTotalSamples, 1);
                                        _CaptureTemperatureStats[2].Start(_CaptureTotalSamples, 1);
                                        _CaptureTemperatureStats[3].Start(_CaptureTotalSamples, 1);
                                        // Set next integration time on this sensor.
                                        SetNextCaptureIntegrationTime(_CaptureIntegrationTimeIndex);
                                        // Restart capture accumulation.
                                        _CaptureRecording = true;
                                    }
                                }
                                else
                                {
                                    // Shift command port to the next distance and rearm for the next capture.
                                    TryNextCalibrationDistance(newCapture);
                                }
                                // Display this image capture.
                                NewCapture = NewAverageCapture;
                            }
                        }
                    }
                }
            }
            // Add the item to the capture list for display.
            if (NewCapture != null)
            {
                // Update the cursor statistics associated with the newest image frame received.
                UpdateCursorStatistics(NewCapture);
                // Cursor statistics are updated from the capture that will be displayed, before it
                // enters the list.
                UpdateCursorProfileStatistics(NewCapture);
                lock (_CaptureLock)
                {
                    _CaptureList.Add(NewCapture);
                    // Clear excess items from the active capture list and move to the capture free pool if possible.
                    while (_CaptureList.Count > MAXIMUM_TOF3D_CAPTURE_LIST_COUNT)
                    {
                        // The list is capped at MAXIMUM_TOF3D_CAPTURE_LIST_COUNT, oldest first. An
                        // evicted capture goes to the pool only while pool plus list stays within
                        // the cap plus one; otherwise it is dropped. With a cap of 10, a list of
                        // 11 and an empty pool, the oldest is pooled.
                        if (_CapturePool.Count + _CaptureList.Count <= MAXIMUM_TOF3D_CAPTURE_LIST_COUNT + 1)
                        {
                            _CapturePool.Add(_CaptureList[0]);
                        }
                        _CaptureList.RemoveRange(0, 1);
                    }
                }
            }
        }

        private void AddNewLiveCapture(IndustrialProtocolDataCapture dataCapture)
        {
            lock (_IndustrialProtocolDataCaptureLock)
            {
                _IndustrialProtocolDataCaptureList.Add(dataCapture);
                // Clear excess items from the active capture list and move to the capture free pool if possible.
                while (_IndustrialProtocolDataCaptureList.Count > MAXIMUM_INDUSTRIAL_PROTOCOL_CAPTURE_LIST_COUNT)
                {
                    // Same bounding rule as the TOF capture list, applied under its own lock.
                    if (_IndustrialProtocolDataCapturePool.Count + _IndustrialProtocolDataCaptureList.Count <= MAXIMUM_INDUSTRIAL_PROTOCOL_CAPTURE_LIST_COUNT + 1)
                    {
                        _IndustrialProtocolDataCapturePool.Add(_IndustrialProtocolDataCaptureList[0]);
                    }
                    _IndustrialProtocolDataCaptureList.RemoveRange(0, 1);
                }
            }
        }
    }
}

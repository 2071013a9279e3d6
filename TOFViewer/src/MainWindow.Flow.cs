/*
 * Runs the flow panel of the main window. Each typed setting is checked against its own range,
 * sent over the command port when that port is connected, and then used to pull dependent limits
 * down so that sensor height minus 50 stays at or above the maximum content height, which stays at
 * or above the peak height limit. Any accepted change or checkbox click blanks the result text,
 * refills the trend queues with zeros and shows the running state. For each capture,
 * UpdateFlowApplicationStatus reloads the inputs when the capture's change count moves. It then
 * takes the sensor's results, or recomputes them here from streaks and blobs, and hands them to
 * UpdateFlowResultsDisplays for unit conversion and trend plotting.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using TOF3DLibrary;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns false only when sender is none of the flow input fields. For a known field it
        /// returns true even when validation failed, so the result means "handled", not "valid"; b
        /// carries the validation outcome. Each branch passes its field's range to a GetValidated
        /// helper, which writes the value through the ref argument. Only branches with a matching
        /// command-port call push the value to the sensor.
        /// </summary>
        bool AuthenticateFlowUserEntries(object sender)
        {
            bool b = false;
            if (sender == _FlowInputSensorZHeightTextBox)
            {
                // Sensor height is accepted from 200 to 2400.
                b = GetValidatedInt32EditFieldValue(_FlowInputSensorZHeightTextBox, 200, 2400, ref _FlowInputSensorZHeightMM);
                if (b)
                {
                    if (_bannerCommandPort.IsConnected)
                    {
                        // Values go to the port as Int16; every range used in this method fits
                        // within that type.
                        _bannerCommandPort.SetFlowZSensorHeight(Convert.ToInt16(_FlowInputSensorZHeightMM));
                    }
                    // Keeps a 50 gap under the sensor height. For example, a sensor height of 500
                    // with a maximum content height of 600 gives 650 > 500, so the maximum becomes
                    // 450; a peak limit of 470 is then cut to 450 by the next check.
                    if ((_FlowInputContentMaximumHeightMM + 50) > _FlowInputSensorZHeightMM)
                    {
                        _FlowInputContentMaximumHeightMM = _FlowInputSensorZHeightMM - 50;
                        _FlowInputContentMaximumHeightTextBox.Text = _FlowInputContentMaximumHeightMM.ToString();
                        if (_bannerCommandPort.IsConnected)
                        {
                            _bannerCommandPort.SetFlowContentMaximumHeight(Convert.ToInt16(_FlowInputContentMaximumHeightMM));
                        }
                    }
                    // This clamp comes after the maximum-height clamp so that it compares against
                    // the new maximum.
                    if (_FlowInputContentPeakHeightLimitMM > _FlowInputContentMaximumHeightMM)
                    {
                        _FlowInputContentPeakHeightLimitMM = _FlowInputContentMaximumHeightMM;
                        _FlowInputContentPeakHeightTextBlock.Text = _FlowInputContentPeakHeightLimitMM.ToString();
                        if (_bannerCommandPort.IsConnected)
                        {
                            _bannerCommandPort.SetFlowContentPeakHeightLimit(Convert.ToInt16(_FlowInputContentPeakHeightLimitMM));
                        }
                    }
                }
            }
            else if (sender == _FlowInputSensorLateralOffsetTextBox)
            {
                // The lateral offset may be negative, from -1000 to 1000.
                b = GetValidatedInt32EditFieldValue(_FlowInputSensorLateralOffsetTextBox, -1000, 1000, ref _FlowInputSensorLateralOffsetMM);
                if (b)
                {
                    if (_bannerCommandPort.IsConnected)
                    {
                        _bannerCommandPort.SetFlowSensorLateralOffset(Convert.ToInt16(_FlowInputSensorLateralOffsetMM));
                    }
                }

            }
            else if (sender == _FlowInputBeltWidthTextBox)
            {
                b = GetValidatedInt32EditFieldValue(_FlowInputBeltWidthTextBox, 100, 2000, ref _FlowInputBeltWidthMM);
                if (b)
                {
                    if (_bannerCommandPort.IsConnected)
                    {
                        _bannerCommandPort.SetFlowBeltWidth(Convert.ToInt16(_FlowInputBeltWidthMM));
                    }
                }
            }
            else if (sender == _FlowInputBeltSpeedTextBox)
            {
                // Belt speed is the only floating-point input, accepted from 0.5 to 1000.
                b = GetValidatedSingleEditFieldValue(_FlowInputBeltSpeedTextBox, 0.5F, 1000.0F, ref _FlowInputBeltSpeedFPM, 2);
                if (b)
                {
                    if (_bannerCommandPort.IsConnected)
                    {
                        _bannerCommandPort.SetFlowBeltSpeed(Convert.ToSingle(_FlowInputBeltSpeedFPM));
                    }
                }
            }
            else if (sender == _FlowInputBeltScanSizeTextBox)
            {
                b = GetValidatedInt32EditFieldValue(_FlowInputBeltScanSizeTextBox, 50, 2500, ref _FlowInputBeltScanLengthMM);
                if (b)
                {
                    if (_bannerCommandPort.IsConnected)
                    {
                        _bannerCommandPort.SetFlowScanLength(Convert.ToInt16(_FlowInputBeltScanLengthMM));
                    }
                }
            }
            else if (sender == _FlowInputContentMaximumHeightTextBox)
            {
                // The upper bound follows the current sensor height and keeps the same 50 gap the
                // sensor height branch enforces. With a sensor height of 1000, values from 50 to
                // 950 are accepted.
                b = GetValidatedInt32EditFieldValue(_FlowInputContentMaximumHeightTextBox, 50, (_FlowInputSensorZHeightMM - 50), ref _FlowInputContentMaximumHeightMM);
                if (b)
                {
                    if (_bannerCommandPort.IsConnected)
                    {
                        _bannerCommandPort.SetFlowContentMaximumHeight(Convert.ToInt16(_FlowInputContentMaximumHeightMM));
                    }
                    // Only the peak limit depends on the maximum content height, so it is the only
                    // value clamped here.
                    if (_FlowInputContentPeakHeightLimitMM > _FlowInputContentMaximumHeightMM)
                    {
                        _FlowInputContentPeakHeightLimitMM = _FlowInputContentMaximumHeightMM;
                        _FlowInputContentPeakHeightTextBlock.Text = _FlowInputContentPeakHeightLimitMM.ToString();
                        if (BannerCommandPort.IsConnected)
                        {
                            _bannerCommandPort.SetFlowContentPeakHeightLimit(Convert.ToInt16(_FlowInputContentPeakHeightLimitMM));
                        }
                    }
                }
            }
            else if (sender == _FlowInputContentLoadPercentLimitTextBlock)
            {
                b = GetValidatedInt32EditFieldValue(_FlowInputContentLoadPercentLimitTextBlock, 0, 100, ref _FlowInputContentLoadPercentLimit);
                if (b)
                {
                    if (_bannerCommandPort.IsConnected)
                    {
                        _bannerCommandPort.SetFlowContentLoadPercentLimit(Convert.ToInt16(_FlowInputContentLoadPercentLimit));
                    }
                }
            }
            else if (sender == _FlowInputContentPeakHeightTextBlock)
            {
                // The upper bound is the current maximum content height, so this field cannot push
                // the peak limit above it either.
                b = GetValidatedInt32EditFieldValue(_FlowInputContentPeakHeightTextBlock, 0, _FlowInputContentMaximumHeightMM, ref _FlowInputContentPeakHeightLimitMM);
                if (b)
                {
                    if (_bannerCommandPort.IsConnected)
                    {
                        _bannerCommandPort.SetFlowContentPeakHeightLimit(Convert.ToInt16(_FlowInputContentPeakHeightLimitMM));
                    }
                }
            }
            else if (sender == _FlowInputAmplitudeThresholdTextBlock)
            {
                // The amplitude threshold goes to the sensor through the surface-find command. It
                // is also passed to local streak generation.
                b = GetValidatedInt32EditFieldValue(_FlowInputAmplitudeThresholdTextBlock, 0, 1600, ref _FlowInputAmplitudeObjectThreshold);
                if (b)
                {
                    if (_bannerCommandPort.IsConnected)
                    {
                        _bannerCommandPort.SetSurfaceFindAmplitude(Convert.ToInt16(_FlowInputAmplitudeObjectThreshold));
                    }
                }
            }
            else if (sender == _FlowInputMinimumStreakLengthTextBlock)
            {
                // This field and the ones below are stored locally only and are not sent to the
                // port. They feed the streak, blob and size-filter steps in
                // UpdateFlowApplicationStatus.
                b = GetValidatedInt32EditFieldValue(_FlowInputMinimumStreakLengthTextBlock, 1, 100, ref _FlowInputMinimumStreakLength);
            }
            else if (sender == _FlowInputMinimumStreakOverlapLengthTextBlock)
            {
                b = GetValidatedInt32EditFieldValue(_FlowInputMinimumStreakOverlapLengthTextBlock, 1, 100, ref _FlowInputMinimumStreakOverlapLength);
            }
            else if (sender == _FlowInputHeightThresholdMMTextBlock)
            {
                b = GetValidatedInt32EditFieldValue(_FlowInputHeightThresholdMMTextBlock, 0, 1000, ref _FlowInputHeightObjectThresholdMM);
            }
            else if (sender == _FlowInputAmplitudeHeightOverrideTextBlock)
            {
                b = GetValidatedInt32EditFieldValue(_FlowInputAmplitudeHeightOverrideTextBlock, 1, 200, ref _FlowInputAmplitudeHeightOverrideMM);
            }
            else if (sender == _FlowInputMinimumTouchingPointsTextBlock)
            {
                b = GetValidatedInt32EditFieldValue(_FlowInputMinimumTouchingPointsTextBlock, 1, 50000, ref _FlowInputMinimumTouchingPoints);
            }
            else
            {
                // An unknown sender changes nothing and skips the result reset below.
                return false;
            }

            // An accepted value makes the shown results stale. Trends are zeroed and the result
            // text shows dashes until the next results are displayed.
            if (b)
            {
                ResetTrendHistoryPlots();
                _FlowResultPeakHeightTextBlock.Text = "----";
                _FlowResultVolumeTextBlock.Text = "----";
                _FlowResultSurfaceAreaTextBlock.Text = "----";
                ShowFlowRunningState(true);
            }
            // Also reached when b is false, because the sender was still a flow field.
            return true;
        }

        //
        //  Flow = Feed Load
        //
        private void OnFlowInputSplitObjectsCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // A null IsChecked converts to false. The flag is passed to TOFBlob.GenerateBlobs, and
            // a click resets results in the same way as an accepted text input.
            _FlowInputSplitObjects = Convert.ToBoolean(_FlowInputSplitObjectsCheckBox.IsChecked);
            ResetTrendHistoryPlots();
            _FlowResultPeakHeightTextBlock.Text = "----";
            _FlowResultVolumeTextBlock.Text = "----";
            _FlowResultSurfaceAreaTextBlock.Text = "----";
            ShowFlowRunningState(true);
        }

        private void OnFlowInputProcessBlackObjectsCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // This flag is passed to TOFStreak.GenerateStreaksAXYZStreaks on the locally computed
            // path.
            _FlowInputProcessBlackObjects = Convert.ToBoolean(_FlowInputProcessBlackObjectsCheckBox.IsChecked);
            ResetTrendHistoryPlots();
            _FlowResultPeakHeightTextBlock.Text = "----";
            _FlowResultVolumeTextBlock.Text = "----";
            _FlowResultSurfaceAreaTextBlock.Text = "----";
            ShowFlowRunningState(true);
        }

        void ShowFlowConnectedState(bool isConnected)
        {
            if (isConnected)
            {
                // With -1 stored, the comparison in UpdateFlowApplicationStatus sees a change
                // whenever the next capture's count is not -1. That reloads the flow inputs from
                // the capture.
                _ApplicationInputsChangeCount = -1;
                SetFlowControlsState(true);
            }
            else
            {
                SetFlowControlsState(false);
            }
        }

        /// <summary>
        /// Returns 0 when no 3D model group exists yet. Otherwise the belt model's visibility
        /// follows the ROI flag, and the value from its UpdateRendering is returned unchanged.
        /// </summary>
        int UpdateFlowVolumeRendering()
        {
            int metricsSequence = 0;
            if (_Model3DGroup == null)
            {
                return metricsSequence;
            }
            _ConveyorBelt3D.Show = _FlowShowROIs;
            metricsSequence = _ConveyorBelt3D.UpdateRendering(_Model3DGroup);
            return metricsSequence;
        }

        /// <summary>
        /// Removes the path only if it exists and is currently on the canvas, so repeated calls do
        /// nothing.
        /// </summary>
        void Remove2DFlowROIs()
        {
            if ((_Conveyor2DROIPath != null) && _2DApplicationROIsCanvas.Children.Contains(_Conveyor2DROIPath))
            {
                _2DApplicationROIsCanvas.Children.Remove(_Conveyor2DROIPath);
            }
        }

        /// <summary>
        /// Projects the four corners of the belt region at its bottom height into 2D and draws them
        /// as one trapezoid path on the ROI canvas, replacing the previous path.
        /// </summary>
        void Render2DFlowROI()
        {
            // Canvas size applied below when the canvas differs from it.
            double ppX = 272.0;
            double ppY = 208.0;

            Point3D p1 = new Point3D() { X = 0, Y = 0, Z = 0 }; // Origin
            double ppX1 = 0, ppY1 = 0;
            double ppX2 = 0, ppY2 = 0;
            double ppX3 = 0, ppY3 = 0;
            double ppX4 = 0, ppY4 = 0;
            // Diamond points OR Trapezoid points

            p1.X = _FlowConveyor3DLeftX;
            p1.Y = _FlowConveyor3DLeftY;
            p1.Z = _FlowConveyor3DBottomZ;
            // Z is raised to at least 50 before projecting. A bottom Z of 20 is drawn at 50, while
            // 300 stays at 300. The same step is repeated for each corner.
            p1.Z = (p1.Z > 50.0 ? p1.Z : 50.0);
            Convert3Dto2D(p1, ref ppX1, ref ppY1);

            // Corners go around the rectangle (leftX/leftY, rightX/leftY, rightX/rightY,
            // leftX/rightY), so consecutive points are the shape's edges.
            p1.X = _FlowConveyor3DRightX;
            p1.Y = _FlowConveyor3DLeftY;
            p1.Z = _FlowConveyor3DBottomZ;
            p1.Z = (p1.Z > 50.0 ? p1.Z : 50.0);
            Convert3Dto2D(p1,ref ppX2, ref ppY2);

            p1.X = _FlowConveyor3DRightX;
            p1.Y = _FlowConveyor3DRightY;
            p1.Z = _FlowConveyor3DBottomZ;
            p1.Z = (p1.Z > 50.0 ? p1.Z : 50.0);
            Convert3Dto2D(p1, ref ppX3, ref ppY3);

            p1.X = _FlowConveyor3DLeftX;
            p1.Y = _FlowConveyor3DRightY;
            p1.Z = _FlowConveyor3DBottomZ;
            p1.Z = (p1.Z > 50.0 ? p1.Z : 50.0);
            Convert3Dto2D(p1, ref ppX4, ref ppY4);

            if ((_2DApplicationROIsCanvas.Width != ppX) || (_2DApplicationROIsCanvas.Height != ppY))
            {
                _2DApplicationROIsCanvas.Width = ppX;
                _2DApplicationROIsCanvas.Height = ppY;
            }
            // The old path is removed before the new one is added, so the canvas holds a single
            // flow ROI path.
            Remove2DFlowROIs();
            _Conveyor2DROIPath = Trapezoid2D.Render(_Application2DROIEdgeBrush, _Application2DROIEdgeThickness, _Application2DROIFillBrush, ppX1, ppY1, ppX2, ppY2, ppX3, ppY3, ppX4, ppY4);
            _2DApplicationROIsCanvas.Children.Add(_Conveyor2DROIPath);
        }

        private void HideFlowApplication()
        {
            _FlowExpander.IsExpanded = false;
            _FlowExpander.Visibility = Visibility.Hidden;

            _FlowDataExpander.IsExpanded = false;
            _FlowDataExpander.Visibility = Visibility.Hidden;

            Remove2DFlowROIs();
            // Clearing the flag keeps the ROI hidden in later calls that copy it into the 3D
            // belt's Show.
            _FlowShowROIs = false;

            _ConveyorBelt3D.Show = false;
            _ConveyorBelt3D.Refresh = true;
        }

        private void ShowFlowApplication()
        {
            // Only a running flow gets enabled controls, a fresh ROI and a re-render of the
            // current capture. The canvas is made visible when ROIs are shown, but this method
            // does not hide it otherwise.
            if (_FlowRunning)
            {
                SetFlowControlsState(true);
                Render2DFlowROI();
                if (_FlowShowROIs)
                {
                    _2DApplicationROIsCanvas.Visibility = Visibility.Visible;
                }
                _ConveyorBelt3D.Show = _FlowShowROIs;
                _ConveyorBelt3D.Refresh = true;
                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
            }
            else
            {
                SetFlowControlsState(false);
            }
        }

        private void OnFlowExpanderExpanded(object sender, RoutedEventArgs e)
        {
        }

        private void OnFlowExpanderCollapsed(object sender, RoutedEventArgs e)
        {
        }

        private void OnFlowDataExpanderExpanded(object sender, RoutedEventArgs e)
        {
        }

        private void OnFlowDataExpanderCollapsed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Index order is 0 percent, 1 inches, 2 feet, 3 centimetres, 4 metres. The switches in
        /// UpdateFlowApplicationStatus and UpdateFlowResultsDisplays use the same order, so all
        /// three must change together.
        /// </summary>
        private void OnFlowResultsUnitsComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int ix = -1;

            if (_FlowResultsUnitsComboBox == null)
            {
                return;
            }
            ix = _FlowResultsUnitsComboBox.SelectedIndex;
            switch (ix)
            {
                case 0:
                    // In percent mode the maximum is 100. In the other modes it is the scan volume
                    // converted to the chosen unit. Any other index leaves labels and maximum
                    // unchanged.
                    _FlowInputMaximumVolume = 100.0;
                    _FloweResultVolumeUnitsTextBlock.Text = "(%)";
                    _FloweResultSurfaceAreaUnitsTextBlock.Text = "(%)";
                    _FlowResultPeakHeightUnitsTextBlock.Text = "(%)";
                    break;
                case 1:
                    _FlowInputMaximumVolume = ConvertScanVolumeToCubicInches();
                    _FloweResultVolumeUnitsTextBlock.Text = "(in^3)";
                    _FloweResultSurfaceAreaUnitsTextBlock.Text = "(in^2)";
                    _FlowResultPeakHeightUnitsTextBlock.Text = "(in)";
                    break;
                case 2:
                    _FlowInputMaximumVolume = ConvertScanVolumeToCubicFeet();
                    _FloweResultVolumeUnitsTextBlock.Text = "(ft^3)";
                    _FloweResultSurfaceAreaUnitsTextBlock.Text = "(ft^2)";
                    _FlowResultPeakHeightUnitsTextBlock.Text = "(ft)";
                    break;
                case 3:
                    _FlowInputMaximumVolume = ConvertScanVolumeToCubicCentimeters();
                    _FloweResultVolumeUnitsTextBlock.Text = "(cm^3)";
                    _FloweResultSurfaceAreaUnitsTextBlock.Text = "(cm^2)";
                    _FlowResultPeakHeightUnitsTextBlock.Text = "(cm)";
                    break;
                case 4:
                    _FlowInputMaximumVolume = ConvertScanVolumeToCubicMeters();
                    _FloweResultVolumeUnitsTextBlock.Text = "(m^3)";
                    _FloweResultSurfaceAreaUnitsTextBlock.Text = "(m^2)";
                    _FlowResultPeakHeightUnitsTextBlock.Text = "(m)";
                    break;
            }
            // Passing true empties the trend queues back to zeros before the current result is
            // appended.
            UpdateFlowResultsDisplays(true);
        }

        /// <summary>
        /// Does nothing if either chart is null. Otherwise both queues are refilled with exactly
        /// _FlowTrendHistoryDepth zeros, and both charts are reconfigured with that depth and
        /// 100.0, so they start as a full row of zero entries.
        /// </summary>
        private void ResetTrendHistoryPlots()
        {
            if ((_FlowLiveTrendLoadingBarGraph == null) || (_FlowLiveTrendPeakHeightBarGraph == null))
            {
                return;
            }
            _FlowResultVolumes.Clear();
            _FlowResultPeakHeights.Clear();
            for (int t = 0; t < _FlowTrendHistoryDepth; t++)
            {
                _FlowResultVolumes.Enqueue(0);
                _FlowResultPeakHeights.Enqueue(0);
            }
            _FlowLiveTrendLoadingBarGraph.ConfigureChart("Volume", "Scan History", "scans", _FlowTrendHistoryDepth.ToString(), 100.0, _FlowTrendHistoryDepth);
            _FlowLiveTrendPeakHeightBarGraph.ConfigureChart("Peak Height", "Scan History", "scans", _FlowTrendHistoryDepth.ToString(), 100.0, _FlowTrendHistoryDepth);
        }

        private void OnFlowResultHistoryComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int ix = -1;

            if (_FlowResultsHistoryComboBox == null)
            {
                return;
            }
            if (_FlowLiveTrendLoadingBarGraph == null)
            {
                return;
            }
            if (_FlowLiveTrendPeakHeightBarGraph == null)
            {
                return;
            }
            ix = _FlowResultsHistoryComboBox.SelectedIndex;
            // Index 0, or -1 for no selection, hides both trends and sets the depth to 10 without
            // resetting the queues. Index n shows them with depth n*10, so index 3 keeps 30 scans.
            if (ix <= 0)
            {
                _FlowLiveTrendLoadingBarGraph.Visibility = Visibility.Hidden;
                _FlowLiveTrendPeakHeightBarGraph.Visibility = Visibility.Hidden;
                _FlowTrendHistoryDepth = 10;
            }
            else
            {
                _FlowTrendHistoryDepth = ix * 10;
                ResetTrendHistoryPlots();
                _FlowLiveTrendLoadingBarGraph.Visibility = Visibility.Visible;
                _FlowLiveTrendPeakHeightBarGraph.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Called with each capture. The _UpdatingFlowApplicationStatus flag makes nested calls
        /// return at once until the outer call clears it at the end.
        /// </summary>
        private void UpdateFlowApplicationStatus (TOFCapture tofCapture, bool forceResultsUpdate, bool reRenderCapture)
        {
            bool updateFlow = false;

            if (_UpdatingFlowApplicationStatus)
            {
                return;
            }
            _UpdatingFlowApplicationStatus = true;
            // When the capture's change count differs from the stored one, the count is stored and
            // the flow inputs are reloaded from the capture. The ROI is then redrawn, and the
            // controls are disabled if the capture port is disconnected.
            if (tofCapture.SensorParameters.BinFillInputChangeCount != _ApplicationInputsChangeCount)
            {
                _ApplicationInputsChangeCount = Convert.ToInt32(tofCapture.SensorParameters.BinFillInputChangeCount);
                updateFlow = true;
            }
            if (updateFlow)
            {
                // Clearing outstanding changes lets results be taken later in this same call,
                // since the stored and captured counts now match.
                _FlowChangesOutstanding = false;
                ConvertSensorApplicationInputsToFlowInputs(tofCapture);
                ShowFlowRunningState(reRenderCapture);
                if (!_bannerCapturePort.IsConnected)
                {
                    SetFlowControlsState(false);
                }
                Render2DFlowROI();
                if (_FlowShowROIs)
                {
                    _2DApplicationROIsCanvas.Visibility = Visibility.Visible;
                }
            }
            if (tofCapture.SensorParameters.BinFillInputEnabled == 1)
            {
                // Results are taken only while the capture reports the input enabled (value 1),
                // and only when forced or when there are no outstanding changes and the counts
                // match.
                if ((forceResultsUpdate) || ((_FlowChangesOutstanding == false) && (tofCapture.SensorParameters.BinFillInputChangeCount == _ApplicationInputsChangeCount)))
                {
                    // The BinFill instance on the SENSOR will deliver results immediately but not as fast as the fxGui can potentially render the results into the 3D view
                    _FlowResultPeakHeight = tofCapture.SensorParameters.BinFillResultPeakHeight;
                    _FlowResultLoadPercent = tofCapture.SensorParameters.BinFillResultFillPercent;
                    _FlowResultItemsCounted = tofCapture.SensorParameters.BinFillResultItemsCounted;
                    _FlowResultVolume = tofCapture.SensorParameters.BinFillResultVolume;
                    _FlowResultSurfaceArea = tofCapture.SensorParameters.BinFillResultSurfaceArea;
                    _FlowResultFillPercentWarningExceeded = tofCapture.SensorParameters.BinFillResultFillPercentWarningExceeded;
                    _FlowResultPeakHeightWarningExceeded = tofCapture.SensorParameters.BinFillResultPeakHeightWarningExceeded;
                    // Uses the same index mapping as the units combo box handler, refreshing the
                    // maximum volume for every result.
                    int ix = _FlowResultsUnitsComboBox.SelectedIndex;
                    switch (ix)
                    {
                        case 0:
                            _FlowInputMaximumVolume = 100.0;
                            break;
                        case 1:
                            _FlowInputMaximumVolume = ConvertScanVolumeToCubicInches();
                            break;
                        case 2:
                            _FlowInputMaximumVolume = ConvertScanVolumeToCubicFeet();
                            break;
                        case 3:
                            _FlowInputMaximumVolume = ConvertScanVolumeToCubicCentimeters();
                            break;
                        case 4:
                            _FlowInputMaximumVolume = ConvertScanVolumeToCubicMeters();
                            break;
                    }
                    // With the demo allowed and engineering mode on, the sensor's results just
                    // copied are overwritten by values computed here from the filtered point
                    // arrays. Otherwise the sensor's values are shown and the three blob lists are
                    // emptied.
                    if (_IS_FLOW_VIA_BLOB_DEMO_ALLOWED && (_UserDisplayMode == UserDisplayMode.ENGINEERING))
                    {
                        System.Diagnostics.Stopwatch sw1 = new System.Diagnostics.Stopwatch();
                        System.Diagnostics.Stopwatch sw2 = new System.Diagnostics.Stopwatch();

                        _2DGrayscaleGreenBlobs.Clear();
                        _2DGrayscaleOrangeBlobs.Clear();
                        _2DGrayscaleRedBlobs.Clear();
                        int areaMinimumX = _FlowConveyor3DLeftX;
                        int areaMaximumX = _FlowConveyor3DRightX;
                        int areaMinimumY = _FlowConveyor3DLeftY;
                        int areaMaximumY = _FlowConveyor3DRightY;
                        int areaMaximumZ = _FlowConveyor3DTopZ;
                        int areaMinimumZ = _FlowConveyor3DBottomZ;
                        // The top Z is raised to at least 100; a value of 60 becomes 100.
                        if (areaMaximumZ < 100)
                        {
                            areaMaximumZ = 100;
                        }
                        sw1.Restart();
                        // Streaks are built from the filtered amplitude and X, Y, Z arrays,
                        // limited to the belt region and the bottom Z. The height and amplitude
                        // thresholds, minimum streak length and black-object flag are also
                        // applied.
                        _FlowResultBlobStreaks = TOFStreak.GenerateStreaksAXYZStreaks(
                            tofCapture.FilteredAmplitudes, tofCapture.FilteredXsMM, tofCapture.FilteredYsMM, tofCapture.FilteredZsMM,
                            tofCapture.ImageWidth, tofCapture.ImageHeight,
                            areaMinimumX, areaMaximumX, areaMinimumY, areaMaximumY, areaMinimumZ,
                            _FlowInputHeightObjectThresholdMM, _FlowInputAmplitudeObjectThreshold, _FlowInputMinimumStreakLength, _FlowInputProcessBlackObjects);
                        sw1.Stop();
                        sw2.Restart();
                        _FlowResultAllBlobs = TOFBlob.GenerateBlobs(_FlowResultBlobStreaks, _FlowInputMinimumStreakOverlapLength, _FlowInputSplitObjects);
                        sw2.Stop();
                        int bx = 0;
                        // Blobs with TotalArea below the minimum touching points move to the red
                        // list. The index advances only when nothing was removed, because RemoveAt
                        // shifts the next blob into position bx.
                        while (bx < _FlowResultAllBlobs.Count)
                        {
                            if (_FlowResultAllBlobs[bx].TotalArea < _FlowInputMinimumTouchingPoints)
                            {
                                _2DGrayscaleRedBlobs.Add(_FlowResultAllBlobs[bx]);
                                _FlowResultAllBlobs.RemoveAt(bx);
                            }
                            else
                            {
                                bx++;
                            }
                        }
                        double blobArea = 0, blobVolume = 0;
                        Int16 peakHeight = 0, atX = 0, atY = 0;
                        Int16 combinedPeakHeight = 0, combinedAtX = 0, combinedAtY = 0;
                        double combinedArea = 0, combinedVolume = 0;
                        // Sums area and volume over the remaining blobs and keeps the highest peak
                        // with its X and Y. Ties keep the earlier blob, and with no blobs the peak
                        // stays 0. The by-ref outputs are shared across calls and summed right
                        // after each call.
                        foreach (TOFBlob blob in _FlowResultAllBlobs)
                        {
                             blob.ComputeCartesianExtents(tofCapture.Points, tofCapture.ImageWidth, tofCapture.ImageHeight);
                             blob.ComputeAreaVolumePeak(tofCapture.FilteredAmplitudes, tofCapture.FilteredXsMM, tofCapture.FilteredYsMM, tofCapture.FilteredZsMM,
                                Convert.ToInt16(tofCapture.ImageWidth), Convert.ToInt16(tofCapture.ImageHeight), Convert.ToInt16(areaMinimumZ), Convert.ToInt16(_FlowInputAmplitudeHeightOverrideMM), tofCapture.FocalLengthMM, tofCapture.PixelPitchXMM, 
                                ref blobArea, ref blobVolume, ref peakHeight, ref atX, ref atY);
                             combinedArea += blobArea;
                             combinedVolume += blobVolume;
                            if (peakHeight > combinedPeakHeight)
                            {
                                combinedPeakHeight = peakHeight;
                                combinedAtX = atX;
                                combinedAtY = atY;

                            }
                        }
                        // A blob is within limits when its leading edge for the belt direction
                        // lies strictly inside the region on that axis. Direction 2 tests minimum
                        // X, 1 maximum X, 4 maximum Y and 3 minimum Y; any other value marks every
                        // blob out of limits. For example, with X from -300 to 300 and direction
                        // 2, a blob whose minimum X is -320 goes red.
                        bool withinLimits = false;
                        foreach (TOFBlob blob in _FlowResultAllBlobs)
                        {
                            withinLimits = false;
                            switch (_FlowInputBeltDirection)
                            {
                                case 2: // right
                                    if ((blob.MinimumXExtentMM < areaMaximumX) && (blob.MinimumXExtentMM > areaMinimumX))
                                    {
                                        withinLimits = true;
                                    }
                                    break;
                                case 1: // Left
                                    if ((blob.MaximumXExtentMM > areaMinimumX) && (blob.MaximumXExtentMM < areaMaximumX))
                                    {
                                        withinLimits = true;
                                    }
                                    break;
                                case 4: // Down
                                    if ((blob.MaximumYExtentMM > areaMinimumY) && (blob.MaximumYExtentMM < areaMaximumY))
                                    {
                                        withinLimits = true;
                                    }
                                    break;
                                case 3: // Up ... Forward
                                    if ((blob.MinimumYExtentMM < areaMaximumY) && (blob.MinimumYExtentMM > areaMinimumY))
                                    {
                                        withinLimits = true;
                                    }
                                    break;
                            }
                            if (withinLimits)
                            {
                                // In-limit blobs of streak type Z go green and other types go
                                // orange. Only green and orange blobs are counted as items below.
                                if (blob.Type == TOFStreak.StreakType.Z)
                                {
                                    _2DGrayscaleGreenBlobs.Add(blob);
                                }
                                else
                                {
                                    _2DGrayscaleOrangeBlobs.Add(blob);
                                }
                            }
                            else
                            {
                                _2DGrayscaleRedBlobs.Add(blob);
                            }
                            _Show2DAnnotations = true;
                            _ShowGrayscaleBlobs = true;
                        }
                        _FlowResultPeakHeight = combinedPeakHeight;
                        // Area is divided by SQUARE_MM_PER_SQUARE_M and volume by 1e9, giving
                        // square and cubic metres that the display method converts.
                        _FlowResultSurfaceArea = Convert.ToSingle(combinedArea / SQUARE_MM_PER_SQUARE_M);
                        _FlowResultVolume = Convert.ToSingle(combinedVolume / ((1000.0 * 1000.0 * 1000.0)));
                        // Load percent is 100 times the combined volume over the product of the X
                        // span, the Y span and (bottom Z minus top Z).
                        _FlowResultLoadPercent = Convert.ToInt32(100.0 * combinedVolume / ((areaMaximumX - areaMinimumX) * (areaMaximumY - areaMinimumY) * (areaMinimumZ - areaMaximumZ)));
                        _FlowResultItemsCounted = _2DGrayscaleGreenBlobs.Count + _2DGrayscaleOrangeBlobs.Count;
                        if (_FlowResultPeakHeight > 0)
                        {
                            // Offsets of minus half the control's width and height centre the peak
                            // marker on the peak's X and Y. The marker is hidden when no positive
                            // peak was found.
                            UpdateControlPositionViaOffsets(_PeakHeightUserControl, combinedAtX, combinedAtY, -Convert.ToInt32(_PeakHeightUserControl.Width / 2.0), -Convert.ToInt32(_PeakHeightUserControl.Height / 2.0));
                            _PeakHeightUserControl.SetPeakHeight(1, combinedPeakHeight);
                            _PeakHeightUserControl.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            _PeakHeightUserControl.Visibility = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        _2DGrayscaleGreenBlobs.Clear();
                        _2DGrayscaleOrangeBlobs.Clear();
                        _2DGrayscaleRedBlobs.Clear();
                    }
                    // false keeps the existing trend history and appends this result to it.
                    UpdateFlowResultsDisplays(false);
                }
            }
            _UpdatingFlowApplicationStatus = false;
        }


        /// <summary>
        /// Peak height is in millimetres here, while volume and surface area are in cubic and
        /// square metres, as the conversions in each case show. Any index other than 0 to 4 leaves
        /// the text unchanged but still updates the trends.
        /// </summary>
        private void UpdateFlowResultsDisplays(bool resetTrends)
        {
            switch (_FlowResultsUnitsComboBox.SelectedIndex)
            {
                case 0: // Percent
                    // Peak height is shown as a percent of the maximum content height, so 300
                    // against 600 shows 50. The volume shows the load percent, and the area is
                    // compared with the scan length times belt width: 0.25 m² over 1000 by 500
                    // shows 50.
                    _FlowResultPeakHeightTextBlock.Text = Convert.ToInt32(_FlowResultPeakHeight * 100 / _FlowInputContentMaximumHeightMM).ToString();
                    _FlowResultVolumeTextBlock.Text = _FlowResultLoadPercent.ToString();
                    _FlowResultSurfaceAreaTextBlock.Text = Convert.ToInt32(100.0 * (_FlowResultSurfaceArea * M_TO_MM * M_TO_MM) / (_FlowInputBeltScanLengthMM * _FlowInputBeltWidthMM)).ToString();
                    break;
                case 1: // Inches
                    // Formats built only from # drop a leading zero, so 0.5 shows as ".5" and zero
                    // shows as an empty string. The factors are the usual ones for millimetres per
                    // inch, cubic inches per cubic metre and square inches per square metre.
                    _FlowResultPeakHeightTextBlock.Text = (_FlowResultPeakHeight / 25.4).ToString("#.##");
                    _FlowResultVolumeTextBlock.Text = (_FlowResultVolume * 61023.7).ToString("######.#");
                    _FlowResultSurfaceAreaTextBlock.Text = Convert.ToInt32(_FlowResultSurfaceArea * 1550.003).ToString();
                    break;
                case 2: // Feet
                    // Feet use 12 times 25.4 millimetres per foot, with the usual cubic and square
                    // feet per metre factors.
                    _FlowResultPeakHeightTextBlock.Text = (_FlowResultPeakHeight / (12.0 * 25.4)).ToString("#.###");
                    _FlowResultVolumeTextBlock.Text = (_FlowResultVolume * 35.3147).ToString("#.####");
                    _FlowResultSurfaceAreaTextBlock.Text = (_FlowResultSurfaceArea * 10.7639).ToString("#.####");
                    break;
                case 3: // Centimeters
                    _FlowResultPeakHeightTextBlock.Text = (_FlowResultPeakHeight / 10.0).ToString("###.##");
                    _FlowResultVolumeTextBlock.Text = (_FlowResultVolume * 100.0 * 100.0 * 100.0).ToString("###.###");
                    _FlowResultSurfaceAreaTextBlock.Text = (_FlowResultSurfaceArea * 100.0 * 100.0).ToString("#.##");
                    break;
                case 4: // Meters
                    _FlowResultPeakHeightTextBlock.Text = (_FlowResultPeakHeight / M_TO_MM).ToString("#.###");
                    _FlowResultVolumeTextBlock.Text = (_FlowResultVolume).ToString("#.####");
                    _FlowResultSurfaceAreaTextBlock.Text = (_FlowResultSurfaceArea).ToString("#.####");
                    break;
            }

            if (resetTrends)
            {
                ResetTrendHistoryPlots();
            }

            // The peak becomes a percent of the maximum content height clamped to 0..100. 700
            // against 600 gives 116.67, which rounds to 117 and is stored as 100.
            int tallestHeight = Convert.ToInt32(_FlowResultPeakHeight * 100.0 / _FlowInputContentMaximumHeightMM);
            if (tallestHeight > 100)
            {
                tallestHeight = 100;
            }
            else if (tallestHeight < 0)
            {
                 tallestHeight = 0;
            }

            // Trims to one below the depth before enqueueing, so each queue holds at most
            // _FlowTrendHistoryDepth entries, also after the depth shrinks. A queue of 30 with
            // depth 10 drops 21 and then gains one.
            while (_FlowResultVolumes.Count >= _FlowTrendHistoryDepth)
            {
                _FlowResultVolumes.Dequeue();
            }
            _FlowResultVolumes.Enqueue(_FlowResultLoadPercent);

            while (_FlowResultPeakHeights.Count >= _FlowTrendHistoryDepth)
            {
                _FlowResultPeakHeights.Dequeue();
            }
            _FlowResultPeakHeights.Enqueue(tallestHeight);

            // Each chart is updated only if it exists, while the queues above are updated either
            // way.
            if (_FlowLiveTrendLoadingBarGraph != null)
            {
                _FlowLiveTrendLoadingBarGraph.UpdateEntries(_FlowResultVolumes);
            }
            if (_FlowLiveTrendPeakHeightBarGraph != null)
            {
                _FlowLiveTrendPeakHeightBarGraph.UpdateEntries(_FlowResultPeakHeights);
            }

            // Records the values just displayed as the previous peak and level.
            _FlowPreviousPeakMM = _FlowResultPeakHeight;
            _FlowPreviousLevelPercent = _FlowResultLoadPercent;
        }
    }
}

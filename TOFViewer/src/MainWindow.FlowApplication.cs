/*
 * Applies user edits to the selected datum and holds the state of the flow (bin fill) application
 * in the main window. The datum combo boxes and text boxes write into _SelectedDatumInputs, and
 * SendSelectedDatumParameters then sends those inputs as one "Set Datum {...}" command over the
 * command port. When a text-box or mouse edit is sent, the 2D annotation image is cleared, the
 * rectangle or circle annotation is rebuilt from the ROI, and the ROI placement and the live
 * status panel are refreshed. Every datum combo-box handler returns at once while
 * _DatumInhibitComboBoxEventDepth is above zero, so code that fills those controls can stop its
 * own changes from being sent. The flow code copies sensor parameters from a TOFCapture into the
 * _Flow fields and derives a conveyor 3D box and scan volumes from them. FlowInitializer pushes
 * whatever those fields hold at call time into the controls and the 3D belt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using TOF3DLibrary;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Maps the chosen combo-box string to a pair of image source and ROI shape. Each
        /// recognised entry runs the same three steps in this order: auto-adjust, synchronize, then
        /// send. The device therefore receives the values after they have been adjusted, not the
        /// bare type change.
        /// </summary>
        void OnDatumInputImageSourceComboBoxSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            string Selection = "";


            // A positive depth means the selection is being changed by code rather than by the
            // user, so nothing is applied or sent.
            if (_DatumInhibitComboBoxEventDepth > 0)
            {
                return;
            }

            if (_DatumInputImageSourceComboBox == null)
            {
                return;
            }

            if (_SelectedDatumInputs == null)
            {
                return;
            }

            // A register bit index of zero or below stops the handler, and the selected datum is
            // left unchanged.
            if (_SelectedRegisterBitIndex <= 0)
            {
                return;
            }

            if (_DatumInputImageSourceComboBox.SelectedItem == null)
            {
                return;
            }

            // "as string" yields null for a non-string item, and a null selection falls through to
            // the default case.
            Selection = _DatumInputImageSourceComboBox.SelectedItem as string;
            switch (Selection)
            {
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_AMPLITUDE_RECTANGLE_2D:
                        _SelectedDatumInputs.ImageSource = ImageSourceType.CORRECTED_AMPLITUDE;
                        _SelectedDatumInputs.ROI.Type = ROIType.Rectangle2D;
                        RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                        SynchronizeDatumInputs(_SelectedDatumInputs);
                        SendSelectedDatumParameters();
                        break;

                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_AMPLITUDE_CIRCLE_2D:
                        _SelectedDatumInputs.ImageSource = ImageSourceType.CORRECTED_AMPLITUDE;
                        _SelectedDatumInputs.ROI.Type = ROIType.Circle2D;
                        RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                        SynchronizeDatumInputs(_SelectedDatumInputs);
                        SendSelectedDatumParameters();
                        break;

                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_Z_RECTANGLE_2D:
                        _SelectedDatumInputs.ImageSource = ImageSourceType.CORRECTED_Zmm;
                        _SelectedDatumInputs.ROI.Type = ROIType.Rectangle2D;
                        RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                        SynchronizeDatumInputs(_SelectedDatumInputs);
                        SendSelectedDatumParameters();
                        break;

                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_Z_CIRCLE_2D:
                        _SelectedDatumInputs.ImageSource = ImageSourceType.CORRECTED_Zmm;
                        _SelectedDatumInputs.ROI.Type = ROIType.Circle2D;
                        RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                        SynchronizeDatumInputs(_SelectedDatumInputs);
                        SendSelectedDatumParameters();
                        break;

                // The point-cloud choice uses the Z image, like the two Z entries above, but pairs
                // it with a 3D rectangle ROI instead of a 2D shape.
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_POINT_CLOUD:
                        _SelectedDatumInputs.ImageSource = ImageSourceType.CORRECTED_Zmm;
                        _SelectedDatumInputs.ROI.Type = ROIType.Rectangle3D;
                        RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                        SynchronizeDatumInputs(_SelectedDatumInputs);
                        SendSelectedDatumParameters();
                        break;

                // An unrecognised selection leaves the inputs untouched and sends nothing.
                default:
                        break;
            }
        }

        /// <summary>
        /// Index 0 excludes invalid pixels and any other index includes them. The same inhibit and
        /// null guards apply as in the image-source handler.
        /// </summary>
        private void OnDatumInputIncludeInvalidsComboBoxSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (_DatumInhibitComboBoxEventDepth > 0)
            {
                return;
            }
            else if (_DatumInputIncludeInvalidsStateComboBox == null)
            {
                return;
            }
            else if (_SelectedDatumInputs == null)
            {
                return;
            }

            if (_DatumInputIncludeInvalidsStateComboBox.SelectedIndex == 0)
            {
                _SelectedDatumInputs.IncludeInvalidPixels = false;
            }
            else
            {
                _SelectedDatumInputs.IncludeInvalidPixels = true;
            }

            // The panel is refreshed before the send, and the send result is ignored, so the panel
            // shows the new setting even if the device never received it.
            _DatumLiveStatusPanelUserControl.UpdateSelectedEntryInputs();
            SendSelectedDatumParameters();
        }

        private void OnDatumInputOutputControlComboBoxSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (_DatumInhibitComboBoxEventDepth > 0)
            {
                return;
            }
            else if (_DatumInputOutputLogicStateComboBox == null)
            {
                return;
            }
            else if (_SelectedDatumInputs == null)
            {
                return;
            }

            if (_DatumInputOutputLogicStateComboBox.SelectedIndex == 0)
            {
                // input is set high when selected condition is true
                _SelectedDatumInputs.InvertResult = false;
            }
            else
            {
                // input is set low when the selected condition is true
                _SelectedDatumInputs.InvertResult = true;
            }
            _DatumLiveStatusPanelUserControl.UpdateSelectedEntryInputs();
            SendSelectedDatumParameters();
        }

        /// <summary>
        /// Validates the text box named by sender against a range that depends on the ROI type, and
        /// writes the value straight into the selected inputs through a ref. Returns false only
        /// when no datum is selected or the sender is not one of the datum text boxes; otherwise it
        /// returns true, even when the entry was rejected. Parameters are sent, and the annotations
        /// refreshed, only when Changed ends up true.
        /// </summary>
        private bool AuthenticateDatumsUserEntries(Object sender)
        {
            // MinX and MaxX are reused as the output pair of GetThresholdExtents or
            // GetPassingExtents in the threshold and passing-value branches.
            int MinX = 0;
            int MaxX = 0;
            bool Changed = false;


            if (_SelectedDatumInputs == null)
            {
                return (false);
            }

            // Both 2D shapes accept an anchor X of 1 to 270, while the 3D rectangle accepts -2500
            // to 2500. Any other ROI type leaves Changed false.
            if (sender == _DatumInputAnchorPointXTextBox)
            {
                if (_SelectedDatumInputs.ROI.Type == ROIType.Circle2D)
                {
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputAnchorPointXTextBox, 1, 270, ref _SelectedDatumInputs.ROI.CX);
                }
                else if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle2D)
                {
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputAnchorPointXTextBox, 1, 270, ref _SelectedDatumInputs.ROI.CX);

                }
                else if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle3D)
                {
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputAnchorPointXTextBox, -2500, 2500, ref _SelectedDatumInputs.ROI.CX);

                }
            }
            else if (sender == _DatumInputAnchorPointYTextBox)
            {
                // Both 2D shapes accept an anchor Y of 1 to 206, while the 3D rectangle uses the
                // same -2500 to 2500 range as X.
                if (_SelectedDatumInputs.ROI.Type == ROIType.Circle2D)
                {
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputAnchorPointYTextBox, 1, 206, ref _SelectedDatumInputs.ROI.CY);

                }
                else if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle2D)
                {
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputAnchorPointYTextBox, 1, 206, ref _SelectedDatumInputs.ROI.CY);

                }
                else if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle3D)
                {
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputAnchorPointYTextBox, -2500, 2500, ref _SelectedDatumInputs.ROI.CY);

                }
            }
            else if (sender == _DatumInputAnchorPointZTextBox)
            {
                // Z is only editable for a 3D rectangle; for other types the entry is ignored.
                if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle3D)
                {
                    // The old Z is kept so both thresholds can be shifted by the same amount. For
                    // example, if CZ moves from 1000 to 1200, thresholds of 900 and 1100 become
                    // 1100 and 1300, so the band keeps its offset from CZ.
                    int PreviousZ = _SelectedDatumInputs.ROI.CZ;

                    Changed = GetValidatedInt32EditFieldValue(_DatumInputAnchorPointZTextBox, 100, 2500, ref _SelectedDatumInputs.ROI.CZ);
                    if (Changed)
                    {
                        _SelectedDatumInputs.LowerThreshold += (_SelectedDatumInputs.ROI.CZ - PreviousZ);
                        _SelectedDatumInputs.UpperThreshold += (_SelectedDatumInputs.ROI.CZ - PreviousZ);
                    }
                }
            }
            else if (sender == _DatumInputROILengthXTextBox)
            {
                if (_SelectedDatumInputs.ROI.Type == ROIType.Circle2D)
                {
                    int MinY = 0;
                    int MaxY = 0;

                    // SizeY is copied from SizeX so the circle keeps a single size. The copy
                    // happens whether or not the new entry was accepted.
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputROILengthXTextBox, 1, 102, ref _SelectedDatumInputs.ROI.SizeX);
                    _SelectedDatumInputs.ROI.SizeY = _SelectedDatumInputs.ROI.SizeX;
                    // A new ROI size can change the passing extents, so both passing-value boxes
                    // are validated again. The maximum is checked first, against the current
                    // minimum + 1, and then the minimum against the new maximum - 1. Their return
                    // values are ignored and do not set Changed.
                    if (_SelectedDatumInputs.GetPassingExtents(ref MinY, ref MaxY))
                    {
                        GetValidatedInt32EditFieldValue(_DatumInputMaximumPassingValueTextBox, _SelectedDatumInputs.MinimumPassingResult + 1, MaxY, ref _SelectedDatumInputs.MaximumPassingResult);
                        GetValidatedInt32EditFieldValue(_DatumInputMinimumPassingValueTextBox, MinY, _SelectedDatumInputs.MaximumPassingResult - 1, ref _SelectedDatumInputs.MinimumPassingResult);
                    }

                }
                else if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle2D)
                {
                    int LowEst = 0;
                    int HighEst = 0;

                    // A 2D rectangle accepts a length of 3 to 260. The passing values are then
                    // checked again in the same maximum-then-minimum order as for the circle.
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputROILengthXTextBox, 3, 260, ref _SelectedDatumInputs.ROI.SizeX);
                    if (_SelectedDatumInputs.GetPassingExtents(ref LowEst, ref HighEst))
                    {
                        GetValidatedInt32EditFieldValue(_DatumInputMaximumPassingValueTextBox, _SelectedDatumInputs.MinimumPassingResult + 1, HighEst, ref _SelectedDatumInputs.MaximumPassingResult);
                        GetValidatedInt32EditFieldValue(_DatumInputMinimumPassingValueTextBox, LowEst, _SelectedDatumInputs.MaximumPassingResult - 1, ref _SelectedDatumInputs.MinimumPassingResult);
                    }
                }
                else if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle3D)
                {
                    // A 3D rectangle accepts a length of 50 to 3000, and no passing values are
                    // checked again.
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputROILengthXTextBox, 50, 3000, ref _SelectedDatumInputs.ROI.SizeX);
                }
            }
            else if (sender == _DatumInputROIWidthYTextBox)
            {
                if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle2D)
                {
                    int MinimumValue = 0;
                    int MaximumValue = 0;

                    // Only rectangles have a separate Y width. A 2D rectangle accepts 3 to 200 and
                    // checks the passing values again, as for X.
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputROIWidthYTextBox, 3, 200, ref _SelectedDatumInputs.ROI.SizeY);
                    if (_SelectedDatumInputs.GetPassingExtents(ref MinimumValue, ref MaximumValue))
                    {
                        GetValidatedInt32EditFieldValue(_DatumInputMaximumPassingValueTextBox, _SelectedDatumInputs.MinimumPassingResult + 1, MaximumValue, ref _SelectedDatumInputs.MaximumPassingResult);
                        GetValidatedInt32EditFieldValue(_DatumInputMinimumPassingValueTextBox, MinimumValue, _SelectedDatumInputs.MaximumPassingResult - 1, ref _SelectedDatumInputs.MinimumPassingResult);
                    }

                }
                else if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle3D)
                {
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputROIWidthYTextBox, 50, 2500, ref _SelectedDatumInputs.ROI.SizeY);
                }
            }
            else if (sender == _DatumInputROIHeightZTextBox)
            {
                if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle3D)
                {
                    // The 3D height is not stored in the ROI; it is the span between the two
                    // thresholds, and it is rebuilt into them below.
                    int ROIHeight = _SelectedDatumInputs.UpperThreshold - _SelectedDatumInputs.LowerThreshold;

                    Changed = GetValidatedInt32EditFieldValue(_DatumInputROIHeightZTextBox, 50, 2500, ref ROIHeight);
                    if (Changed)
                    {
                        // The thresholds are centred again on CZ. For example, with CZ 1000 and
                        // height 300 the thresholds become 850 and 1150. With a height of 301,
                        // integer division gives 150, so they become 850 and 1151 and the span is
                        // still exact.
                        _SelectedDatumInputs.LowerThreshold = _SelectedDatumInputs.ROI.CZ - (ROIHeight / 2);
                        _SelectedDatumInputs.UpperThreshold = _SelectedDatumInputs.LowerThreshold + ROIHeight;
                        // The threshold text boxes are not the sender here, so they are rewritten
                        // by hand to show the recomputed values.
                        _DatumInputLowerThresholdTextBox.Text = _SelectedDatumInputs.LowerThreshold.ToString();
                        _DatumInputUpperThresholdTextBox.Text = _SelectedDatumInputs.UpperThreshold.ToString();
                    }
                }
            }
            else if (sender == _DatumInputLowerThresholdTextBox)
            {
                // If GetThresholdExtents fails, no validation takes place and Changed stays false.
                // The upper bound is UpperThreshold - 1, so lower always stays strictly below
                // upper.
                if (_SelectedDatumInputs.GetThresholdExtents(ref MinX, ref MaxX))
                {
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputLowerThresholdTextBox, MinX, _SelectedDatumInputs.UpperThreshold - 1, ref _SelectedDatumInputs.LowerThreshold);
                }
            }
            else if (sender == _DatumInputUpperThresholdTextBox)
            {
                if (_SelectedDatumInputs.GetThresholdExtents(ref MinX, ref MaxX))
                {
                    // The upper threshold must be at least LowerThreshold + 1 and at most the
                    // extent maximum.
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputUpperThresholdTextBox, _SelectedDatumInputs.LowerThreshold + 1, MaxX, ref _SelectedDatumInputs.UpperThreshold);
                }
            }
            else if (sender == _DatumInputMinimumPassingValueTextBox)
            {
                if (_SelectedDatumInputs.GetPassingExtents(ref MinX, ref MaxX))
                {
                    // The minimum passing value is kept at least one below the maximum, and the
                    // maximum below is kept at least one above the minimum.
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputMinimumPassingValueTextBox, MinX, _SelectedDatumInputs.MaximumPassingResult - 1, ref _SelectedDatumInputs.MinimumPassingResult);
                }
            }
            else if (sender == _DatumInputMaximumPassingValueTextBox)
            {
                if (_SelectedDatumInputs.GetPassingExtents(ref MinX, ref MaxX))
                {
                    Changed = GetValidatedInt32EditFieldValue(_DatumInputMaximumPassingValueTextBox, _SelectedDatumInputs.MinimumPassingResult + 1, MaxX, ref _SelectedDatumInputs.MaximumPassingResult);
                }
            }
            else if (sender == _DatumInputTextIDTextBox)
            {
                // An ID of 1 to 22 characters is accepted. Otherwise the box is reset to the
                // current ID and nothing is sent.
                if ((_DatumInputTextIDTextBox.Text.Length < 1) || (_DatumInputTextIDTextBox.Text.Length > 22))
                {
                    _DatumInputTextIDTextBox.Text = _SelectedDatumInputs.ID;
                }
                else
                {
                    _SelectedDatumInputs.ID = _DatumInputTextIDTextBox.Text;
                    Changed = true;
                }
            }
            else
            {
                // An unknown sender returns false without touching the inputs.
                return (false);
            }

            if (Changed)
            {
                // The annotations are only rebuilt after a send succeeds. A failed send leaves the
                // new values in _SelectedDatumInputs, but the display is not refreshed.
                if (SendSelectedDatumParameters())
                {
                    // sent the datum parameters okeh, so any prior results are obsolete and will be refreshed
                    _2DAnnotationView.Source = null;

                    if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle2D)
                    {
                        // The rectangle annotation takes its top-left corner, so the half sizes
                        // are subtracted from the centre. For example, CX 100 with SizeX 41 gives
                        // a left edge of 100 - 20 = 80.
                        _SelectedDatumResults.Annotations.InitializeRectangle(
                                                                                _SelectedDatumInputs.ROI.CX - (_SelectedDatumInputs.ROI.SizeX / 2),
                                                                                _SelectedDatumInputs.ROI.CY - (_SelectedDatumInputs.ROI.SizeY / 2),
                                                                                _SelectedDatumInputs.ROI.SizeX,
                                                                                _SelectedDatumInputs.ROI.SizeY
                                                                             );
                        _SelectedDatumResults.Annotations.Reset();

                    }
                    else if (_SelectedDatumInputs.ROI.Type == ROIType.Circle2D)
                    {
                        // The circle annotation takes the centre as it is, with SizeX as its size.
                        _SelectedDatumResults.Annotations.InitializeCircle(
                                                                                _SelectedDatumInputs.ROI.CX,
                                                                                _SelectedDatumInputs.ROI.CY,
                                                                                _SelectedDatumInputs.ROI.SizeX
                                                                          );
                        _SelectedDatumResults.Annotations.Reset();
                    }

                    UpdateSelectedDatumROIPlacement();
                    _DatumLiveStatusPanelUserControl.UpdateSelectedEntryInputs();
                }
            }

            return (true);
        }

        /// <summary>
        /// Returns false if the port is not connected, no datum is selected, or the command fails;
        /// otherwise it returns true. The text returned by the command is read into RawCommand and
        /// then discarded.
        /// </summary>
        private bool SendSelectedDatumParameters()
        {
            string RawCommand;
            string Parameters = "";

            if (_bannerCommandPort.IsConnected == false)
            {
                return (false);
            }

            if (_SelectedDatumInputs == null)
            {
                return (false);
            }

            // The command is the fixed prefix, then the datum's serialised parameters from
            // DatumToCommandString, then a closing brace.
            Parameters = "Set Datum {";
            Parameters += DatumToCommandString(_SelectedDatumInputs);
            Parameters += "}";

            if (_bannerCommandPort.ExecuteRawCommand(Parameters, out RawCommand) == false)
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Collapses both datum expanders and every ROI control, then clears the flags for showing
        /// annotations and ROIs and sets _Datums3DRefresh.
        /// </summary>
        private void HideDatumsApplication()
        {
            _DatumsInputsExpander.IsExpanded = false;
            _DatumsInputsExpander.Visibility = Visibility.Collapsed;
            _DatumsResultsExpander.IsExpanded = false;
            _DatumsResultsExpander.Visibility = Visibility.Collapsed;

            foreach (DatumROIUserControl DatumROI in _DatumROIs)
            {
                DatumROI.Visibility = Visibility.Collapsed;
            }

            // by default, terminate any ongoing views of the application
            _Show2DAnnotations = false;
            _DatumsShowROIs = false;
            _Datums3DRefresh = true;
        }


        private void SetDatumROIVisibility(Visibility newVisibility)
        {
            foreach (DatumROIUserControl DatumROI in _DatumROIs)
            {
                DatumROI.Visibility = newVisibility;
            }
        }

        /// <summary>
        /// A left click on the hit-test rectangle moves the anchor to the current cursor position.
        /// It skips the range helper used for typed entries and writes the text boxes directly.
        /// </summary>
        void OnDatumInputAnchorPointHitTestRectangleLeftMouseDown(Object sender, MouseButtonEventArgs e)
        {
            if (_SelectedDatumInputs == null)
            {
                return;
            }

            // Cursor X is accepted from 0 to 270 and cursor Y from 0 to 207, inclusive. A click
            // outside that range does nothing.
            if ((_CursorX < 0) || (_CursorX >= 271) || (_CursorY < 0) || (_CursorY > 207))
            {
                return;
            }

            _SelectedDatumInputs.ROI.CX = _CursorX;
            _SelectedDatumInputs.ROI.CY = _CursorY;

            _DatumInputAnchorPointXTextBox.Text = _CursorX.ToString();
            _DatumInputAnchorPointYTextBox.Text = _CursorY.ToString();

            // After a successful send, the same annotation and placement refresh runs as at the
            // end of AuthenticateDatumsUserEntries.
            if (SendSelectedDatumParameters())
            {
                // sent the datum parameters okeh, so any prior results are obsolete and will be refreshed
                _2DAnnotationView.Source = null;

                if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle2D)
                {
                    _SelectedDatumResults.Annotations.InitializeRectangle(
                                                                            _SelectedDatumInputs.ROI.CX - (_SelectedDatumInputs.ROI.SizeX / 2),
                                                                            _SelectedDatumInputs.ROI.CY - (_SelectedDatumInputs.ROI.SizeY / 2),
                                                                            _SelectedDatumInputs.ROI.SizeX,
                                                                            _SelectedDatumInputs.ROI.SizeY
                                                                         );
                    _SelectedDatumResults.Annotations.Reset();

                }
                else if (_SelectedDatumInputs.ROI.Type == ROIType.Circle2D)
                {
                    _SelectedDatumResults.Annotations.InitializeCircle(
                                                                            _SelectedDatumInputs.ROI.CX,
                                                                            _SelectedDatumInputs.ROI.CY,
                                                                            _SelectedDatumInputs.ROI.SizeX
                                                                      );
                    _SelectedDatumResults.Annotations.Reset();
                }

                UpdateSelectedDatumROIPlacement();
                _DatumLiveStatusPanelUserControl.UpdateSelectedEntryInputs();
            }
        }

        /// <summary>
        /// Copies the bin-fill input parameters from the capture into the _Flow fields.
        /// _FlowRunning is true only when the enabled value is exactly 1.
        /// </summary>
        void ConvertSensorApplicationInputsToFlowInputs(TOFCapture capture)
        {
            _FlowRunning = (capture.SensorParameters.BinFillInputEnabled == 1);
            _FlowInputBeltDirection = capture.SensorParameters.BinFillInputParam1;
            _FlowInputBeltWidthMM = capture.SensorParameters.BinFillInputParam2;
            _FlowInputBeltSpeedFPM = Convert.ToSingle(capture.SensorParameters.BinFillInputParam3);
            _FlowInputBeltScanLengthMM = capture.SensorParameters.BinFillInputParam4;
            _FlowInputSensorZHeightMM = capture.SensorParameters.BinFillInputParam5;
            _FlowInputSensorLateralOffsetMM = capture.SensorParameters.BinFillInputParam6;
            _FlowInputContentLoadPercentLimit = capture.SensorParameters.BinFillInputWarningFillPercent;
            _FlowInputContentPeakHeightLimitMM = capture.SensorParameters.BinFillInputWarningPeakHeight;
            // The maximum content height is read from BinFillInputAlignmentTo4Bytes.
            _FlowInputContentMaximumHeightMM = capture.SensorParameters.BinFillInputAlignmentTo4Bytes;

            // A maximum height below 50 is replaced by 125% of the peak-height warning, computed
            // in integer steps. That value is then capped at 50 below the sensor height. For
            // example, a peak of 400 gives 500, which stays 500 with a sensor height of 600 but
            // becomes 470 with a sensor height of 520.
            if (_FlowInputContentMaximumHeightMM < 50)
            {
                // the user did not specify a maximum height, therefore auto calculate a factor higher than the
                // set warning peak height, but limit this calculated factor to the sensor height
                _FlowInputContentMaximumHeightMM = (_FlowInputContentPeakHeightLimitMM * 125) / 100;
                if ((_FlowInputContentMaximumHeightMM + 50) > _FlowInputSensorZHeightMM)
                {
                    _FlowInputContentMaximumHeightMM = _FlowInputSensorZHeightMM - 50;
                }
            }
        }

        /// <summary>
        /// Copies the bin-fill result values from the capture into the flow result fields, one to
        /// one.
        /// </summary>
        void ConvertSensorApplicationResultsToFlowResults(TOFCapture capture)
        {
            _FlowResultPeakHeight = capture.SensorParameters.BinFillResultPeakHeight;
            _FlowResultLoadPercent = capture.SensorParameters.BinFillResultFillPercent;
            _FlowResultItemsCounted = capture.SensorParameters.BinFillResultItemsCounted;
            _FlowResultVolume = capture.SensorParameters.BinFillResultVolume;
            _FlowResultSurfaceArea = capture.SensorParameters.BinFillResultSurfaceArea;
            _FlowResultFillPercentWarningExceeded = capture.SensorParameters.BinFillResultFillPercentWarningExceeded;
            _FlowResultPeakHeightWarningExceeded = capture.SensorParameters.BinFillResultPeakHeightWarningExceeded;
        }

        /// <summary>
        /// Builds the conveyor's 3D box from the flow inputs, so it must run after the inputs are
        /// set.
        /// </summary>
        void ConvertFlowInputsToConveyor3DROI()
        {
            // flow belly transform for the sensor is the conveyor's upper Z coordinates
            _FlowConveyor3DTopZ = _FlowInputSensorZHeightMM - _FlowInputContentMaximumHeightMM;
            // Z runs from the sensor height minus the maximum content height up to the sensor
            // height. For example, a sensor at 1000 with a maximum of 300 gives 700 to 1000.
            _FlowConveyor3DBottomZ = _FlowInputSensorZHeightMM;


            // Belt directions 1 and 2 put the scan length on X and the belt width on Y; every
            // other value swaps the two axes. The lateral offset always shifts the width axis. For
            // example, a width of 600 with an offset of 50 spans -250 to 350.
            if (_FlowInputBeltDirection == 2 || _FlowInputBeltDirection == 1)
            {
                //Conveyor is transverse with respect to sensor location
                _FlowConveyor3DLeftX = 0 - (_FlowInputBeltScanLengthMM / 2);
                _FlowConveyor3DRightX = _FlowInputBeltScanLengthMM / 2;
                _FlowConveyor3DLeftY = 0 - (_FlowInputBeltWidthMM / 2) + _FlowInputSensorLateralOffsetMM;
                _FlowConveyor3DRightY = (_FlowInputBeltWidthMM / 2) + _FlowInputSensorLateralOffsetMM;
            }
            else
            {
                // Conveyor is vertical with respect to the sensor location
                _FlowConveyor3DLeftX = 0 - (_FlowInputBeltWidthMM / 2) + _FlowInputSensorLateralOffsetMM;
                _FlowConveyor3DRightX = (_FlowInputBeltWidthMM / 2) + _FlowInputSensorLateralOffsetMM;
                _FlowConveyor3DLeftY = 0 - (_FlowInputBeltScanLengthMM / 2);
                _FlowConveyor3DRightY = _FlowInputBeltScanLengthMM / 2;
            }
        }

        /// <summary>
        /// Multiplies belt width, scan length and maximum content height after converting each from
        /// millimetres. For example, 254 × 508 × 254 mm gives 10 × 20 × 10 = 2000 cubic inches.
        /// </summary>
        double ConvertScanVolumeToCubicInches()
        {
            return ((_FlowInputBeltWidthMM / (double)25.4) *
                    (_FlowInputBeltScanLengthMM / (double)25.4) *
                    (_FlowInputContentMaximumHeightMM / (double)25.4)
                   );
        }

        /// <summary>
        /// Each dimension is divided by 12 × 25.4 = 304.8 millimetres per foot before the three are
        /// multiplied.
        /// </summary>
        double ConvertScanVolumeToCubicFeet()
        {
            return ((_FlowInputBeltWidthMM / (12 * (double)25.4)) *
                    (_FlowInputBeltScanLengthMM / (12 * (double)25.4)) *
                    (_FlowInputContentMaximumHeightMM / (12 * (double)25.4))
                   );
        }

        /// <summary>
        /// Each dimension is divided by 10 to turn millimetres into centimetres before the product
        /// is taken.
        /// </summary>
        double ConvertScanVolumeToCubicCentimeters()
        {
            return ((_FlowInputBeltWidthMM / (double)10) *
                    (_FlowInputBeltScanLengthMM / (double)10) *
                    (_FlowInputContentMaximumHeightMM / (double)10)
                   );
        }

        /// <summary>
        /// The same product is taken with each dimension divided by M_TO_MM.
        /// </summary>
        double ConvertScanVolumeToCubicMeters()
        {
            return ((_FlowInputBeltWidthMM / M_TO_MM) *
                    (_FlowInputBeltScanLengthMM / M_TO_MM) *
                    (_FlowInputContentMaximumHeightMM / M_TO_MM)
                   );
        }

        /// <summary>
        /// Hides the flow expanders, the 2D ROI canvas and the flow controls, then writes the
        /// current _Flow field values into their text boxes, check boxes and combo boxes. It then
        /// derives the maximum volume and the conveyor box, sets up the belt selector and 3D belt,
        /// and attaches the mouse and property-changed handlers.
        /// </summary>
        void FlowInitializer()
        {
            _2DApplicationROIsCanvas.Visibility = Visibility.Collapsed;
            _FlowExpander.IsExpanded = false;
            _FlowExpander.Visibility = Visibility.Collapsed;
            _FlowDataExpander.IsExpanded = false;
            _FlowDataExpander.Visibility = Visibility.Collapsed;
            SetFlowControlsState(false);

            _FlowInputBeltWidthTextBox.Text = _FlowInputBeltWidthMM.ToString();
            _FlowInputBeltSpeedTextBox.Text = _FlowInputBeltSpeedFPM.ToString();
            _FlowInputBeltScanSizeTextBox.Text = _FlowInputBeltScanLengthMM.ToString();
            _FlowInputSensorZHeightTextBox.Text = _FlowInputSensorZHeightMM.ToString();
            _FlowInputSensorLateralOffsetTextBox.Text = _FlowInputSensorLateralOffsetMM.ToString();
            _FlowInputContentMaximumHeightTextBox.Text = _FlowInputContentMaximumHeightMM.ToString();
            _FlowInputContentLoadPercentLimitTextBlock.Text = _FlowInputContentLoadPercentLimit.ToString();
            _FlowInputContentPeakHeightTextBlock.Text = _FlowInputContentPeakHeightLimitMM.ToString();
            // Both output combo boxes are always reset to their first entry, whatever the stored
            // flow inputs hold.
            _FlowInputOutput1ComboBox.SelectedIndex = 0;
            _FlowInputOutput2ComboBox.SelectedIndex = 0;
            _FlowInputMinimumStreakLengthTextBlock.Text = _FlowInputMinimumStreakLength.ToString();
            _FlowInputMinimumStreakOverlapLengthTextBlock.Text = _FlowInputMinimumStreakOverlapLength.ToString();
            _FlowInputHeightThresholdMMTextBlock.Text = _FlowInputHeightObjectThresholdMM.ToString();
            _FlowInputAmplitudeThresholdTextBlock.Text = _FlowInputAmplitudeObjectThreshold.ToString();
            _FlowInputAmplitudeHeightOverrideTextBlock.Text = _FlowInputAmplitudeHeightOverrideMM.ToString();
            _FlowInputMinimumTouchingPointsTextBlock.Text = _FlowInputMinimumTouchingPoints.ToString();
            _FlowInputSplitObjectsCheckBox.IsChecked = _FlowInputSplitObjects;
            _FlowInputProcessBlackObjectsCheckBox.IsChecked = _FlowInputProcessBlackObjects;
            // The maximum volume is stored in cubic metres, computed from the width, scan length
            // and maximum height loaded above.
            _FlowInputMaximumVolume = ConvertScanVolumeToCubicMeters();
            _FlowInputsAdvancedExpander.Visibility = Visibility.Collapsed;
            _FlowInputsAdvancedExpander.IsExpanded = false;

            // The advanced input rows all start collapsed, together with the advanced expander
            // above.
            _FlowInputMinimumStreakLengthStackPanel.Visibility = Visibility.Collapsed;
            _FlowInputMinimumStreakOverlapLengthStackPanel.Visibility = Visibility.Collapsed;
            _FlowInputHeightThresholdMMStackPanel.Visibility = Visibility.Collapsed;
            _FlowInputAmplitudeHeightOverrideStackPanel.Visibility = Visibility.Collapsed;
            _FlowInputMinimumTouchingPointsStackPanel.Visibility = Visibility.Collapsed;
            _FlowInputSplitObjectsStackPanel.Visibility = Visibility.Collapsed;
            _FlowInputProcessBlackObjectsStackPanel.Visibility = Visibility.Collapsed;

            // The conveyor box is derived before the belt selector and 3D belt are set up, from
            // the same input fields.
            ConvertFlowInputsToConveyor3DROI();

            _FlowInputBeltSelector.FlowDirectionSelection = _FlowInputBeltDirection;
            // The handler is attached after FlowDirectionSelection is set on the line above, so
            // that initial assignment does not run it.
            _FlowInputBeltSelector.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnFlowInputBeltSelectorPropertyChanged);
            // The 3D belt is given the same direction, scan length, maximum content height and
            // lateral offset used for the conveyor box.
            _ConveyorBelt3D.DefineBelt(_FlowInputBeltDirection, _FlowInputBeltWidthMM * 4, _FlowInputBeltWidthMM + 6, 10, 30, _FlowInputSensorZHeightMM + 5, _FlowInputBeltScanLengthMM, _FlowInputContentMaximumHeightMM, _FlowInputSensorLateralOffsetMM);
            _ConveyorBelt3D.Show = _FlowShowROIs;

            _FlowLiveTrendLoadingBarGraph.MouseLeftButtonDown += new MouseButtonEventHandler(OnFlowLiveTrendLoadingBarGraphMouseLeftButtonDown);
            _FlowLiveTrendPeakHeightBarGraph.MouseLeftButtonDown += new MouseButtonEventHandler(OnFlowLiveTrendPeakHeightBarGraphMouseLeftButtonDown);
        }

        private void OnFlowLiveTrendLoadingBarGraphMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void OnFlowLiveTrendPeakHeightBarGraphMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The property name is compared in upper case, so any casing of FlowDirectionSelection
        /// matches. The new direction is always stored locally, but it is only sent to the device
        /// while the port is connected.
        /// </summary>
        private void OnFlowInputBeltSelectorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if (e.PropertyName.ToUpper() == "FLOWDIRECTIONSELECTION")
            {
                _FlowInputBeltDirection = _FlowInputBeltSelector.FlowDirectionSelection;
                if (_bannerCommandPort.IsConnected)
                {
                    _bannerCommandPort.SetFlowBeltDirection(Convert.ToInt16(_FlowInputBeltDirection));
                }

                // The running state is shown as active after every direction change, whether or
                // not anything was sent.
                ShowFlowRunningState(true);
            }
        }

        void OnFlowOutput1ControlComboBoxSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (_FlowInputOutput1ComboBox == null)
            {
                return;
            }

            // Not yet supported
        }

        void OnFlowOutput2ControlComboBoxSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (_FlowInputOutput2ComboBox == null)
            {
                return;
            }

            // Not yet supported
        }

        /// <summary>
        /// Only the Return key validates a flow entry; every other key-up is ignored.
        /// </summary>
        private void OnFlowTextBoxKeyUpEvent(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // handle output level logic value setting
                AuthenticateFlowUserEntries(sender);
            }
        }
    }
}

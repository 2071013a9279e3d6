/*
 * Runs the bin fill panel of the main window. It copies the bin fill inputs and results carried by
 * each TOF capture into text boxes, combo boxes, meters and warning panels, and sends user edits
 * back to the sensor as a "set binfillinputs" command. UpdateBinFillApplicationStatus is the
 * per-capture entry point: it reloads inputs only when the capture's input change count differs
 * from the stored one, and it refreshes results only while no locally sent change is still waiting
 * to be applied. _BinFillInhibitSend is raised while controls are filled in code, so their change
 * events do not send those values straight back. Several methods set the _BinFill...3DRefresh
 * flags to ask the 3D views to rebuild.
 */
#pragma warning restore 0169
using System;
using System.Windows.Controls;
using TOF3DLibrary;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace TOFViewer {
    public partial class MainWindow : Window {
        /// <summary>
        /// Checks whether the bin footprint fits inside the sensor's field of view at the height of
        /// the bin fill top. It shows one warning panel per violated edge, and shows the summary
        /// expander only outside CUSTOMER mode. For example, with bottom Z 1000 and height 400 the
        /// top plane lies 600 from the sensor, so X may span about ±346.4 and Y about ±267.1. A bin
        /// centred at X 0 with length 800 has its left edge at -400, which shows the minimum X
        /// warning.
        /// </summary>
        private void ShowBinFillInputWarnings() {
            int BinBottomCenterZ;
            int BinFillHeight;
            double BinFillTopYZ;
            double BinTopSensorFOVAngleX;
            double BinTopSensorFOVAngleY;
            double BinTopSensorFOVAngleHalfX;
            double BinTopSensorFOVAngleHalfY;
            double BinTopSensorFOVMaximumXatYZ;
            double BinTopSensorFOVMaximumYatYZ;
            double BinTopSensorFOVMinimumXatYZ;
            double BinTopSensorFOVMinimumYatYZ;
            bool InputError;

            // Fixed full field-of-view angles in degrees; each half angle's tangent scales
            // distance into the lateral half extent.
            BinTopSensorFOVAngleX = 60;
            BinTopSensorFOVAngleY = 48;
            // The constant converts degrees to radians before Math.Tan, and the angle is halved
            // because the view is symmetric about the sensor axis.
            BinTopSensorFOVAngleHalfX = Math.Tan((BinTopSensorFOVAngleX / 2) * 0.017453292519943295);
            BinTopSensorFOVAngleHalfY = Math.Tan((BinTopSensorFOVAngleY / 2) * 0.017453292519943295);
            BinBottomCenterZ = _BinFillInputBottomCenterZ;
            BinFillHeight = _BinFillInputHeightZ;
            // Distance from the sensor down to the top of the fill volume, because Z is measured
            // from the sensor to the bin bottom; with Z 1000 and height 400 this gives 600.
            BinFillTopYZ = BinBottomCenterZ - BinFillHeight;
            // The limits are symmetric about zero, so a negative minimum and a positive maximum
            // bound the visible area at that distance.
            BinTopSensorFOVMinimumXatYZ = -(BinFillTopYZ * BinTopSensorFOVAngleHalfX);
            BinTopSensorFOVMaximumXatYZ = +(BinFillTopYZ * BinTopSensorFOVAngleHalfX);
            BinTopSensorFOVMinimumYatYZ = -(BinFillTopYZ * BinTopSensorFOVAngleHalfY);
            BinTopSensorFOVMaximumYatYZ = +(BinFillTopYZ * BinTopSensorFOVAngleHalfY);
            // Any one of the four edge checks below can set this, and each check also collapses
            // its own panel when it passes, so stale warnings are cleared.
            InputError = false;
            // Divides by 2.0 so odd lengths keep their half millimetre instead of truncating; the
            // left bin edge is compared against the left view limit.
            if((_BinFillInputBottomCenterX - (_BinFillInputLengthX / 2.0)) < BinTopSensorFOVMinimumXatYZ) {
                _BinFillWarningMinimumXStackPanel.Visibility = System.Windows.Visibility.Visible;
                InputError = true;
            }
            else {
                _BinFillWarningMinimumXStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            if((_BinFillInputBottomCenterX + (_BinFillInputLengthX / 2.0)) > BinTopSensorFOVMaximumXatYZ) {
                _BinFillWarningMaximumXStackPanel.Visibility = System.Windows.Visibility.Visible;
                InputError = true;
            }
            else {
                _BinFillWarningMaximumXStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            if((_BinFillInputBottomCenterY - (_BinFillInputWidthY / 2.0)) < BinTopSensorFOVMinimumYatYZ) {
                _BinFillWarningMinimumYStackPanel.Visibility = System.Windows.Visibility.Visible;
                InputError = true;
            }
            else {
                _BinFillWarningMinimumYStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            if((_BinFillInputBottomCenterY + (_BinFillInputWidthY / 2.0)) > BinTopSensorFOVMaximumYatYZ) {
                _BinFillWarningMaximumYStackPanel.Visibility = System.Windows.Visibility.Visible;
                InputError = true;
            }
            else {
                _BinFillWarningMaximumYStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            // In CUSTOMER mode the expander's visibility is left as it is, although the individual
            // edge panels are still updated above.
            if(_UserDisplayMode != UserDisplayMode.CUSTOMER) {
                if(InputError == true)
                    _BinFillWarningsExpander.Visibility = System.Windows.Visibility.Visible;
                else
                    _BinFillWarningsExpander.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clears any bin locate result by returning all three locate transforms to their reset
        /// state, then flags every bin fill 3D layer for rebuild so no view keeps drawing the old
        /// located bin.
        /// </summary>
        private void ResetBinFillLocateInputs() {
            _BinFillLocateActive = false;

            _BinFill2DLocateTransform.ResetTransform();
            _BinFill3DLocateTransform.ResetTransform();
            _BinFill3DAntiLocateTransform.ResetTransform();

            // Without these flags the 3D level, top frame and volume models would keep showing the
            // previous transform until some other change triggered a refresh.
            _BinFillLiveLevel3DRefresh = true;
            _BinFillLiveTopFrame3DRefresh = true;
            _BinFillVolume3DRefresh = true;
        }

        /// <summary>
        /// Stores a located bin position and yaw in three transforms. The 2D one rotates about the
        /// positive bottom centre, the two 3D ones use the negated centre, and the anti-locate
        /// transform applies the opposite yaw, so together they map between located and unlocated
        /// coordinates. Each transform is reset before its properties are set, so nothing from an
        /// earlier locate carries over, and UpdateTransform is called after all properties are
        /// assigned.
        /// </summary>
        private void SetBinFillLocateInputs(double bottomCenterXmm, double bottomCenterYmm, double yawAngleDegrees) {
            _BinFillLocateActive = true;

            _BinFill2DLocateTransform.ResetTransform();
            _BinFill2DLocateTransform.RotateOriginX = bottomCenterXmm;
            _BinFill2DLocateTransform.RotateOriginY = bottomCenterYmm;
            _BinFill2DLocateTransform.RotateOriginZ = 0;
            _BinFill2DLocateTransform.RotateYawDegrees = yawAngleDegrees;
            _BinFill2DLocateTransform.UpdateTransform();

            _BinFill3DLocateTransform.ResetTransform();
            // The 3D transform uses the negated origin, unlike the 2D one above, so the two spaces
            // handle the bin centre with opposite signs.
            _BinFill3DLocateTransform.RotateOriginX = -(bottomCenterXmm);
            _BinFill3DLocateTransform.RotateOriginY = -(bottomCenterYmm);
            _BinFill3DLocateTransform.RotateOriginZ = 0;
            _BinFill3DLocateTransform.RotateYawDegrees = yawAngleDegrees;
            _BinFill3DLocateTransform.UpdateTransform();

            _BinFill3DAntiLocateTransform.ResetTransform();
            _BinFill3DAntiLocateTransform.RotateOriginX = -(bottomCenterXmm);
            _BinFill3DAntiLocateTransform.RotateOriginY = -(bottomCenterYmm);
            _BinFill3DAntiLocateTransform.RotateOriginZ = 0;
            // Negated yaw makes this the reverse rotation of the 3D locate transform; it is the
            // one passed to the peak height detector in UpdateBinFillApplicationStatus.
            _BinFill3DAntiLocateTransform.RotateYawDegrees = -(yawAngleDegrees);
            _BinFill3DAntiLocateTransform.UpdateTransform();

            _BinFillLiveLevel3DRefresh = true;
            _BinFillLiveTopFrame3DRefresh = true;
            _BinFillVolume3DRefresh = true;
        }

        /// <summary>
        /// Called with each capture to sync the panel with the sensor. It has two stages: reload
        /// inputs and control states when the capture's change count is new, then, while bin fill
        /// is enabled, copy results into labels, meters and the peak marker. The boolean guard
        /// makes a nested call return at once while an update is running.
        /// </summary>
        private void UpdateBinFillApplicationStatus(TOFCapture tofCapture, bool forceResultsUpdate, bool reRenderCapture) {
            bool InputsChanged = false;
            SensorTriggerTypes SensorTriggerType;

            // Re-entry guard: updating controls can raise events that lead back here, and those
            // nested calls are ignored until the flag is cleared at the end.
            if(_UpdatingBinFillApplicationStatus == true)
                return;
            _UpdatingBinFillApplicationStatus = true;

            // first check if control window values need to be updated
            if(tofCapture.SensorParameters.BinFillInputChangeCount != _ApplicationInputsChangeCount) {
                // Storing the new count here means the reload below runs once per change on the
                // sensor, not once per capture.
                _ApplicationInputsChangeCount = Convert.ToInt32(tofCapture.SensorParameters.BinFillInputChangeCount);
                InputsChanged = true;
            }

            if(InputsChanged == true) {
                // A capture with a new change count shows the sensor has applied inputs, so any
                // change sent earlier by SendNewBinfFillParameters is no longer outstanding and
                // results may be shown again.
                _BinFillChangesOutstanding = false;

                if(tofCapture.SensorParameters.BinFillInputEnabled == 1)
                    _BinFillRunning = true;
                else
                    _BinFillRunning = false;

                // The six generic capture parameters are taken in this order as bottom centre X,
                // Y, Z, then length, width and height, matching the field order of the set command
                // built in SendNewBinfFillParameters.
                _BinFillInputBottomCenterX = tofCapture.SensorParameters.BinFillInputParam1;
                _BinFillInputBottomCenterY = tofCapture.SensorParameters.BinFillInputParam2;
                _BinFillInputBottomCenterZ = tofCapture.SensorParameters.BinFillInputParam3;
                _BinFillInputLengthX = tofCapture.SensorParameters.BinFillInputParam4;
                _BinFillInputWidthY = tofCapture.SensorParameters.BinFillInputParam5;
                _BinFillInputHeightZ = tofCapture.SensorParameters.BinFillInputParam6;

                ConvertBinFillLWHtoXYZ();
                // The bin dimensions may have changed, so the 3D volume model is rebuilt.
                _BinFillVolume3DRefresh = true;

                _BinFillInputWarningFillPercent = tofCapture.SensorParameters.BinFillInputWarningFillPercent;
                _BinFillInputWarningPeakHeight = tofCapture.SensorParameters.BinFillInputWarningPeakHeight;

                _BinFillInputDiscrete1OutputSetup = tofCapture.SensorParameters.BinFillInputDiscrete1OutputSetup;
                _BinFillInputDiscrete2OutputSetup = tofCapture.SensorParameters.BinFillInputDiscrete2OutputSetup;

                _BinFillBottomCenterXTextBox.Text = _BinFillInputBottomCenterX.ToString();
                _BinFillBottomCenterYTextBox.Text = _BinFillInputBottomCenterY.ToString();
                _BinFillBottomCenterZTextBox.Text = _BinFillInputBottomCenterZ.ToString();

                _BinFillLengthXTextBox.Text = _BinFillInputLengthX.ToString();
                _BinFillWidthYTextBox.Text = _BinFillInputWidthY.ToString();
                _BinFillHeightZTextBox.Text = _BinFillInputHeightZ.ToString();

                _BinFillWarningFillPercentTextBlock.Text = _BinFillInputWarningFillPercent.ToString();
                _BinFillWarningPeakHeightTextBlock.Text = _BinFillInputWarningPeakHeight.ToString();

                // Setting SelectedIndex raises SelectionChanged, whose handlers call
                // SendNewBinfFillParameters. This flag makes those calls return early, so values
                // read from the sensor are not sent back to it.
                _BinFillInhibitSend = true;
                // Maps the sensor's output setup codes 0, 1, 2, 9, 10 and 11 to combo indexes 0 to
                // 5, the reverse of the mapping in SendNewBinfFillParameters; any other code
                // selects index 0.
                switch (tofCapture.SensorParameters.BinFillInputDiscrete1OutputSetup) {
                    case(0):
                        _BinFillOutput1ComboBox.SelectedIndex = 0;
                    break;
                    case(1):
                        _BinFillOutput1ComboBox.SelectedIndex = 1;
                    break;
                    case(2):
                        _BinFillOutput1ComboBox.SelectedIndex = 2;
                    break;
                    case(9):
                        _BinFillOutput1ComboBox.SelectedIndex = 3;
                    break;
                    case(10):
                        _BinFillOutput1ComboBox.SelectedIndex = 4;
                    break;
                    case(11):
                        _BinFillOutput1ComboBox.SelectedIndex = 5;
                    break;
                    default:
                        _BinFillOutput1ComboBox.SelectedIndex = 0;
                    break;
                }

                switch (tofCapture.SensorParameters.BinFillInputDiscrete2OutputSetup) {
                    case(0):
                        _BinFillOutput2ComboBox.SelectedIndex = 0;
                    break;
                    case(1):
                        _BinFillOutput2ComboBox.SelectedIndex = 1;
                    break;
                    case(2):
                        _BinFillOutput2ComboBox.SelectedIndex = 2;
                    break;
                    case(9):
                        _BinFillOutput2ComboBox.SelectedIndex = 3;
                    break;
                    case(10):
                        _BinFillOutput2ComboBox.SelectedIndex = 4;
                    break;
                    case(11):
                        _BinFillOutput2ComboBox.SelectedIndex = 5;
                    break;
                    // Codes 30 and 40 do not change the selected index. They disable the combo box
                    // and swap its panel for a bordered text that shows why output 2 is
                    // unavailable.
                    case(30):
                        _BinFillOutput2ComboBox.IsEnabled = false;
                        _BinFillOutput2StackPanel.Visibility = System.Windows.Visibility.Collapsed;
                        _BinFillOutput2Border.Visibility = System.Windows.Visibility.Visible;
                        _BinFillOutput2DisabledText.Text = "Disabled (External Trigger)";
                        _BinFillResultOutput2Line1TextBlock.Text = BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_DISABLED;
                    break;
                    case(40):
                        _BinFillOutput2ComboBox.IsEnabled = false;
                        _BinFillOutput2StackPanel.Visibility = System.Windows.Visibility.Collapsed;
                        _BinFillOutput2Border.Visibility = System.Windows.Visibility.Visible;
                        _BinFillOutput2DisabledText.Text = "Disabled (ModbusRTU)";
                        _BinFillResultOutput2Line1TextBlock.Text = BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_DISABLED;
                    break;
                    default:
                        _BinFillOutput2ComboBox.SelectedIndex = 0;
                    break;
                }

                _BinFillInhibitSend = false;

                Render2DBinFillROI();
                if(_BinFillShowROIs == true) {
                    _2DApplicationROIsCanvas.Visibility = System.Windows.Visibility.Visible;
                }

                // When bin fill is running but the capture port is disconnected, the input
                // controls are disabled after the running state is shown, so they cannot be
                // edited.
                if(_BinFillRunning == true) {
                    ShowBinFillRunningState(reRenderCapture);
                    if(_bannerCapturePort.IsConnected != true) {
                        SetBinFillControlsState(false);
                    }
                }
                else {
                    ShowBinFillStoppedState();
                }

                ShowBinFillInputWarnings();
                // Keeps the zone matrix proportions in step with the bin's length and width.
                _BinZoneMatrixUserControl.UpdateAspectRatio(_BinFillInputLengthX, _BinFillInputWidthY);
            }

            if(tofCapture.SensorParameters.BinFillInputEnabled == 1) {
                // Results are copied only if forced, or if no sent change is waiting and this
                // capture carries the change count already stored. Captures taken before the
                // sensor applied new inputs would otherwise show results for the old bin.
                if(forceResultsUpdate || ((_BinFillChangesOutstanding == false) && (tofCapture.SensorParameters.BinFillInputChangeCount == _ApplicationInputsChangeCount))) {
                    _BinFillResultUneveness = tofCapture.SensorParameters.BinFillResultUneveness;
                    _BinFillResultPeakHeight = tofCapture.SensorParameters.BinFillResultPeakHeight;
                    _BinFillResultFillPercent = tofCapture.SensorParameters.BinFillResultFillPercent;
                    _BinFillResultItemsCounted = tofCapture.SensorParameters.BinFillResultItemsCounted;
                    _BinFillResultFillPercentWarningExceeded = tofCapture.SensorParameters.BinFillResultFillPercentWarningExceeded;
                    _BinFillResultPeakHeightWarningExceeded = tofCapture.SensorParameters.BinFillResultPeakHeightWarningExceeded;
                    _BinFillResultDiscrete1OutputState = tofCapture.SensorParameters.BinFillResultDiscrete1OutputState;
                    _BinFillResultDiscrete1PFMFrequencyHz = tofCapture.SensorParameters.BinFillResultDiscrete1PFMFrequencyHz;
                    _BinFillResultDiscrete2OutputState = tofCapture.SensorParameters.BinFillResultDiscrete2OutputState;
                    _BinFillResultDiscrete2PFMFrequencyHz = tofCapture.SensorParameters.BinFillResultDiscrete2PFMFrequencyHz;
                    _BinFillResultLevelPercent2 = tofCapture.SensorParameters.BinFillResultFillPercent2;
                    _BinFillResultVolume = tofCapture.SensorParameters.BinFillResultVolume;
                    _BinFillResultSurfaceArea = tofCapture.SensorParameters.BinFillResultSurfaceArea;

                    // Combo indexes 1 to 3 show the discrete on/off state, indexes 4 and 5 show
                    // the pulse frequency in Hz, and any other index shows "Not Used".
                    if((_BinFillOutput1ComboBox.SelectedIndex == 1) || (_BinFillOutput1ComboBox.SelectedIndex == 2) || (_BinFillOutput1ComboBox.SelectedIndex == 3)) {
                        _BinFillResultOutput1Line1TextBlock.Text = "Discrete";
                        _BinFillResultOutput1Line2TextBlock.Text = "(State)";
                        if(_BinFillResultDiscrete1OutputState == 1)
                            _BinFillResultOutput1ValueTextBlock.Text = "ON";
                        else
                            _BinFillResultOutput1ValueTextBlock.Text = "OFF";
                    }
                    else if((_BinFillOutput1ComboBox.SelectedIndex == 4) || (_BinFillOutput1ComboBox.SelectedIndex == 5)) {
                        _BinFillResultOutput1Line1TextBlock.Text = "Pulse Pro";
                        _BinFillResultOutput1Line2TextBlock.Text = "(Hz)";
                        _BinFillResultOutput1ValueTextBlock.Text = _BinFillResultDiscrete1PFMFrequencyHz.ToString();
                    }
                    else {
                        _BinFillResultOutput1Line1TextBlock.Text = "Not Used";
                        _BinFillResultOutput1Line2TextBlock.Text = "";
                        _BinFillResultOutput1ValueTextBlock.Text = "-----";
                    }

                    if((_BinFillOutput2ComboBox.SelectedIndex == 1) || (_BinFillOutput2ComboBox.SelectedIndex == 2) || (_BinFillOutput2ComboBox.SelectedIndex == 3)) {
                        _BinFillResultOutput2Line1TextBlock.Text = "Discrete";
                        _BinFillResultOutput2Line2TextBlock.Text = "(State)";
                        if(_BinFillResultDiscrete2OutputState == 1)
                            _BinFillResultOutput2ValueTextBlock.Text = "ON";
                        else
                            _BinFillResultOutput2ValueTextBlock.Text = "OFF";
                    }
                    else if((_BinFillOutput2ComboBox.SelectedIndex == 4) || (_BinFillOutput2ComboBox.SelectedIndex == 5)) {
                        _BinFillResultOutput2Line1TextBlock.Text = "Pulse Pro";
                        _BinFillResultOutput2Line2TextBlock.Text = "(Hz)";
                        _BinFillResultOutput2ValueTextBlock.Text = _BinFillResultDiscrete2PFMFrequencyHz.ToString();
                    }
                    else {
                        // For output 2 the "not used" case also depends on the trigger type: with
                        // an external trigger the label shows the disabled text set for codes 30
                        // and 40 above.
                        SensorTriggerType = (SensorTriggerTypes)tofCapture.SensorParameters.TriggerType;
                        if(SensorTriggerType == SensorTriggerTypes.External) {
                            _BinFillResultOutput2Line1TextBlock.Text = BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_DISABLED;
                        }
                        else {
                            _BinFillResultOutput2Line1TextBlock.Text = "Not Used";
                        }
                        _BinFillResultOutput2Line2TextBlock.Text = "";
                        _BinFillResultOutput2ValueTextBlock.Text = "-----";
                    }

                    // The peak marker is computed and placed only outside CUSTOMER mode. The
                    // detector gets the current bin inputs and the anti-locate transform, so a
                    // located bin is mapped back before the peak is searched.
                    if(_UserDisplayMode != UserDisplayMode.CUSTOMER) {
                        _BinFillPeakHeightDetector.SetInputs(
                            _BinFillInputBottomCenterX,
                            _BinFillInputBottomCenterY,
                            _BinFillInputBottomCenterZ,
                            _BinFillInputLengthX,
                            _BinFillInputWidthY,
                            _BinFillInputHeightZ,
                            _BinFill3DAntiLocateTransform
                            );
                        if(_BinFillPeakHeightDetector.ComputeResults(tofCapture) == true) {
                            // The negative half width and half height offsets centre the peak
                            // control on the detector's peak pixel rather than putting its
                            // top-left corner there.
                            UpdateControlPositionViaOffsets(_PeakHeightUserControl, _BinFillPeakHeightDetector.PeakZPixelX, _BinFillPeakHeightDetector.PeakZPixelY, -Convert.ToInt32(_PeakHeightUserControl.Width / 2.0), -Convert.ToInt32(_PeakHeightUserControl.Height / 2.0));
                            _PeakHeightUserControl.SetPeakHeight(1, _BinFillPeakHeightDetector.PeakZHeightMM);
                            _PeakHeightUserControl.Visibility = System.Windows.Visibility.Visible;
                        }
                        else {
                            _PeakHeightUserControl.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }

                    _BinFillPercentVerticalMeter.SetMeterValue(_BinFillResultFillPercent);
                    _BinFillPeakVerticalMeter.SetMeterValue(_BinFillResultPeakHeight);

                    _BinFillResultFillPercentTextBlock.Text = _BinFillResultFillPercent.ToString();
                    _BinFillResultPeakHeightTextBlock.Text = _BinFillResultPeakHeight.ToString();

                    // The four checks below rebuild the volume and top frame only when a value
                    // crosses its warning threshold in either direction. With a fill warning of
                    // 80, a change from 79 to 80 rebuilds, while 80 to 85 does not.
                    if((_BinFillPreviousLevelPercent < _BinFillInputWarningFillPercent) && (_BinFillResultFillPercent >= _BinFillInputWarningFillPercent)) {
                        _BinFillVolume3DRefresh = true;
                        _BinFillLiveTopFrame3DRefresh = true;
                    }

                    if((_BinFillPreviousLevelPercent >= _BinFillInputWarningFillPercent) && (_BinFillResultFillPercent < _BinFillInputWarningFillPercent)) {
                        _BinFillVolume3DRefresh = true;
                        _BinFillLiveTopFrame3DRefresh = true;
                    }

                    if((_BinFillPreviousPeakMM < _BinFillInputWarningPeakHeight) && (_BinFillResultPeakHeight >= _BinFillInputWarningPeakHeight)) {
                        _BinFillVolume3DRefresh = true;
                        _BinFillLiveTopFrame3DRefresh = true;
                    }

                    if((_BinFillPreviousPeakMM >= _BinFillInputWarningPeakHeight) && (_BinFillResultPeakHeight < _BinFillInputWarningPeakHeight)) {
                        _BinFillVolume3DRefresh = true;
                        _BinFillLiveTopFrame3DRefresh = true;
                    }

                    // The level model rebuilds on any change of fill percent, not only on
                    // threshold crossings.
                    if(_BinFillPreviousLevelPercent != _BinFillResultFillPercent) {
                        _BinFillLiveLevel3DRefresh = true;
                    }

                    // The previous values must be stored after all the crossing checks, because
                    // those checks compare against the last capture's values.
                    _BinFillPreviousPeakMM = _BinFillResultPeakHeight;
                    _BinFillPreviousLevelPercent = _BinFillResultFillPercent;
                }
            }

            _UpdatingBinFillApplicationStatus = false;
        }

        /// <summary>
        /// Turns the bin input fields and the output 1 combo box on or off together. The output 2
        /// combo box is not set here; only the output setup codes in UpdateBinFillApplicationStatus
        /// change it.
        /// </summary>
        private void SetBinFillControlsState(bool isEnabled) {
            _BinFillBottomCenterXTextBox.IsEnabled = isEnabled;
            _BinFillBottomCenterYTextBox.IsEnabled = isEnabled;
            _BinFillBottomCenterZTextBox.IsEnabled = isEnabled;

            _BinFillLengthXTextBox.IsEnabled = isEnabled;
            _BinFillWidthYTextBox.IsEnabled = isEnabled;
            _BinFillHeightZTextBox.IsEnabled = isEnabled;

            _BinFillWarningFillPercentTextBlock.IsEnabled = isEnabled;
            _BinFillWarningPeakHeightTextBlock.IsEnabled = isEnabled;

            _BinFillOutput1ComboBox.IsEnabled = isEnabled;
        }

        /// <summary>
        /// On connect the stored change count is set to -1, so the next capture's count differs
        /// from it, unless the sensor reports -1, and forces a full reload of the inputs before the
        /// controls are enabled.
        /// </summary>
        private void ShowBinFillConnectedState(bool isConnected) {
            if(isConnected == true) {
                _ApplicationInputsChangeCount = -1;
                SetBinFillControlsState(true);
            }
            else {
                SetBinFillControlsState(false);
            }
        }

        /// <summary>
        /// Collapses and hides the bin fill expander, removes its 2D regions of interest and turns
        /// off ROI display. It then flags all bin fill 3D layers for rebuild so the views stop
        /// showing the bin.
        /// </summary>
        private void HideBinFillApplication() {
            _BinfillExpander.IsExpanded = false;
            _BinfillExpander.Visibility = System.Windows.Visibility.Collapsed;
            Remove2DBinFillROIs();
            _BinFillShowROIs = false;

            _BinFillVolume3DRefresh = true;
            _BinFillLiveTopFrame3DRefresh = true;
            _BinFillLiveLevel3DRefresh = true;
        }

        private void OnBinfillExpanderExpanded(object sender, RoutedEventArgs e) {
        }

        private void OnBinfillExpanderCollapsed(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Reads and validates every bin input field, maps the combo indexes to output setup codes
        /// and sends one set command with all values. It returns without sending while sending is
        /// inhibited, while the command port is disconnected, or when the device protocol version
        /// is below 18.
        /// </summary>
        private void SendNewBinfFillParameters() {
            string commandToExecute = "";
            string responseString;

            if(_BinFillInhibitSend == true)
                return;

            if(_bannerCommandPort.IsConnected != true)
                return;

            // Ranges in millimetres: centre X and Y ±2500, bottom Z 200 to 3000, length and width
            // 50 to 5000, height 50 to 2950, the same bounds used in
            // AuthenticateBinFillUserEntries.
            GetValidatedInt32EditFieldValue(_BinFillBottomCenterXTextBox, -2500, +2500, ref _BinFillInputBottomCenterX);
            GetValidatedInt32EditFieldValue(_BinFillBottomCenterYTextBox, -2500, +2500, ref _BinFillInputBottomCenterY);
            GetValidatedInt32EditFieldValue(_BinFillBottomCenterZTextBox, 200, 3000, ref _BinFillInputBottomCenterZ);
            GetValidatedInt32EditFieldValue(_BinFillLengthXTextBox, 50, 5000, ref _BinFillInputLengthX);
            GetValidatedInt32EditFieldValue(_BinFillWidthYTextBox, 50, 5000, ref _BinFillInputWidthY);
            GetValidatedInt32EditFieldValue(_BinFillHeightZTextBox, 50, 2950, ref _BinFillInputHeightZ);

            GetValidatedInt32EditFieldValue(_BinFillWarningFillPercentTextBlock, 0, 100, ref _BinFillInputWarningFillPercent);
            // The peak warning's upper bound is the height just validated on the line above, so
            // height must be read first or the old height would bound it.
            GetValidatedInt32EditFieldValue(_BinFillWarningPeakHeightTextBlock, 0, _BinFillInputHeightZ, ref _BinFillInputWarningPeakHeight);
            ConvertBinFillLWHtoXYZ();

            // Reverse of the mapping in UpdateBinFillApplicationStatus: indexes 0 to 5 become
            // codes 0, 1, 2, 9, 10 and 11, and any other index sends 0.
            switch(_BinFillOutput1ComboBox.SelectedIndex) {
                case(0):
                    _BinFillInputDiscrete1OutputSetup = 0;
                break;
                case(1):
                    _BinFillInputDiscrete1OutputSetup = 1;
                break;
                case(2):
                    _BinFillInputDiscrete1OutputSetup = 2;
                break;
                case(3):
                    _BinFillInputDiscrete1OutputSetup = 9;
                break;
                case(4):
                    _BinFillInputDiscrete1OutputSetup = 10;
                break;
                case(5):
                    _BinFillInputDiscrete1OutputSetup = 11;
                break;
                default:
                    _BinFillInputDiscrete1OutputSetup = 0;
                break;
            }

            switch(_BinFillOutput2ComboBox.SelectedIndex) {
                case(0):
                    _BinFillInputDiscrete2OutputSetup = 0;
                break;
                case(1):
                    _BinFillInputDiscrete2OutputSetup = 1;
                break;
                case(2):
                    _BinFillInputDiscrete2OutputSetup = 2;
                break;
                case(3):
                    _BinFillInputDiscrete2OutputSetup = 9;
                break;
                case(4):
                    _BinFillInputDiscrete2OutputSetup = 10;
                break;
                case(5):
                    _BinFillInputDiscrete2OutputSetup = 11;
                break;
                default:
                    _BinFillInputDiscrete2OutputSetup = 0;
                break;
            }

            if(_ConnectedDeviceProtocolVersion >= 18) {
                // Fields are joined by colons inside braces after a literal 1. For example X 0, Y
                // 0, Z 1500, L 800, W 600, H 1000, fill 80, peak 900, output 1 index 3 and output
                // 2 index 0 give "set binfillinputs {1:0:0:1500:800:600:1000:80:900:9:0}".
                commandToExecute = "set binfillinputs {" + 1 + ":" + _BinFillInputBottomCenterX.ToString() + ":" + _BinFillInputBottomCenterY.ToString() + ":" + _BinFillInputBottomCenterZ.ToString() + ":" + _BinFillInputLengthX.ToString() + ":" + _BinFillInputWidthY.ToString() + ":" + _BinFillInputHeightZ.ToString() + ":" + _BinFillInputWarningFillPercent.ToString() + ":" + _BinFillInputWarningPeakHeight.ToString() + ":" + _BinFillInputDiscrete1OutputSetup.ToString() + ":" + _BinFillInputDiscrete2OutputSetup.ToString() + "}";
            }
            else {
                return;
            }

            // If the command fails, nothing below runs: results are not held back and the locate
            // state is kept.
            if(_bannerCommandPort.ExecuteRawCommand(commandToExecute, out responseString) != true)
                return;

            // Holds back result updates until a capture reports a new change count, so results for
            // the old bin are not shown against the new inputs.
            _BinFillChangesOutstanding = true;
            // A changed bin makes any earlier locate result invalid, so the transforms are cleared
            // and, when teach locate is enabled, it is disarmed.
            ResetBinFillLocateInputs();
            if(_SensorApplicationConfig.IsBinTeachLocateEnabled == true) {
                ShowTeachLocateDisarmedState();
            }
            ShowBinFillRunningState(true);
        }

        /// <summary>
        /// Parses a bin fill input string received on the command channel and loads it into the
        /// fields and controls without sending it back. The leading '{' and trailing '}' are
        /// trimmed and the rest is split on ':'. Index 0 is skipped, and indexes 1 to 10 follow the
        /// field order of the set command. Fewer than 11 fields throws IndexOutOfRangeException,
        /// and a non-numeric field makes Convert.ToInt32 throw FormatException.
        /// </summary>
        private void UpdateBinFillParametersViaCommandChannel(string text) {
            char[] charsToTrim1 = { '{' };
            char[] charsToTrim2 = { '}' };
            char[] charsToTrim3 = { ':' };
            string[] parameters;

            // Raised before any control changes, so the combo SelectionChanged handlers return
            // without sending.
            _BinFillInhibitSend = true;

            text = text.TrimStart(charsToTrim1);
            text = text.TrimEnd(charsToTrim2);
            parameters = text.Split(charsToTrim3);

            _BinFillInputBottomCenterX = Convert.ToInt32(parameters[1]);
            _BinFillInputBottomCenterY = Convert.ToInt32(parameters[2]);
            _BinFillInputBottomCenterZ = Convert.ToInt32(parameters[3]);

            _BinFillInputLengthX = Convert.ToInt32(parameters[4]);
            _BinFillInputWidthY = Convert.ToInt32(parameters[5]);
            _BinFillInputHeightZ = Convert.ToInt32(parameters[6]);
            ConvertBinFillLWHtoXYZ();

            _BinFillInputWarningFillPercent = Convert.ToInt32(parameters[7]);
            _BinFillInputWarningPeakHeight = Convert.ToInt32(parameters[8]);

            _BinFillInputDiscrete1OutputSetup = Convert.ToInt32(parameters[9]);
            _BinFillInputDiscrete2OutputSetup = Convert.ToInt32(parameters[10]);

            _BinFillBottomCenterXTextBox.Text = _BinFillInputBottomCenterX.ToString();
            _BinFillBottomCenterYTextBox.Text = _BinFillInputBottomCenterY.ToString();
            _BinFillBottomCenterZTextBox.Text = _BinFillInputBottomCenterZ.ToString();

            _BinFillLengthXTextBox.Text = _BinFillInputLengthX.ToString();
            _BinFillWidthYTextBox.Text = _BinFillInputWidthY.ToString();
            _BinFillHeightZTextBox.Text = _BinFillInputHeightZ.ToString();

            _BinFillWarningFillPercentTextBlock.Text = _BinFillInputWarningFillPercent.ToString();
            _BinFillWarningPeakHeightTextBlock.Text = _BinFillInputWarningPeakHeight.ToString();

            // Same code-to-index mapping as in UpdateBinFillApplicationStatus, except that codes
            // 30 and 40 are not special here and select index 0.
            switch(_BinFillInputDiscrete1OutputSetup) {
                case(0):
                    _BinFillOutput1ComboBox.SelectedIndex = 0;
                break;
                case(1):
                    _BinFillOutput1ComboBox.SelectedIndex = 1;
                break;
                case(2):
                    _BinFillOutput1ComboBox.SelectedIndex = 2;
                break;
                case(9):
                    _BinFillOutput1ComboBox.SelectedIndex = 3;
                break;
                case(10):
                    _BinFillOutput1ComboBox.SelectedIndex = 4;
                break;
                case(11):
                    _BinFillOutput1ComboBox.SelectedIndex = 5;
                break;
                default:
                    _BinFillOutput1ComboBox.SelectedIndex = 0;
                break;
            }

            switch(_BinFillInputDiscrete2OutputSetup) {
                case(0):
                    _BinFillOutput2ComboBox.SelectedIndex = 0;
                break;
                case(1):
                    _BinFillOutput2ComboBox.SelectedIndex = 1;
                break;
                case(2):
                    _BinFillOutput2ComboBox.SelectedIndex = 2;
                break;
                case(9):
                    _BinFillOutput2ComboBox.SelectedIndex = 3;
                break;
                case(10):
                    _BinFillOutput2ComboBox.SelectedIndex = 4;
                break;
                case(11):
                    _BinFillOutput2ComboBox.SelectedIndex = 5;
                break;
                default:
                    _BinFillOutput2ComboBox.SelectedIndex = 0;
                break;
            }

            _BinFillInhibitSend = false;
        }

        private void OnBinFillUpdateButtonClicked(object sender, RoutedEventArgs e) {
            SendNewBinfFillParameters();
        }

        /// <summary>
        /// The null check covers SelectionChanged firing before the combo box field has been
        /// assigned during window set-up.
        /// </summary>
        private void OnBinFillOutput1ControlComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(_BinFillOutput1ComboBox == null)
                return;

            SendNewBinfFillParameters();
        }

        private void OnBinFillOutput2ControlComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(_BinFillOutput2ComboBox == null)
                return;

            SendNewBinfFillParameters();
        }

        /// <summary>
        /// Only the Return key commits an entry; other keys leave the field unvalidated.
        /// </summary>
        private void OnBinFillTextBoxKeyUpEvent(object sender, System.Windows.Input.KeyEventArgs e) {
            if(e.Key == Key.Return) {
                AuthenticateBinFillUserEntries(sender);
            }
        }

        /// <summary>
        /// Validates only the text box that raised the event and sends all parameters if its value
        /// changed. Returns false for a sender that is not a bin fill field; otherwise returns true
        /// even when nothing was sent.
        /// </summary>
        private bool AuthenticateBinFillUserEntries(object sender) {
            bool SettingsChanged = false;

            if(sender == _BinFillBottomCenterXTextBox) {
                SettingsChanged = GetValidatedInt32EditFieldValue(_BinFillBottomCenterXTextBox, -2500, +2500, ref _BinFillInputBottomCenterX);
            }
            else if(sender == _BinFillBottomCenterYTextBox) {
                SettingsChanged = GetValidatedInt32EditFieldValue(_BinFillBottomCenterYTextBox, -2500, +2500, ref _BinFillInputBottomCenterY);
            }
            else if(sender == _BinFillBottomCenterZTextBox) {
                SettingsChanged = GetValidatedInt32EditFieldValue(_BinFillBottomCenterZTextBox, 200, 3000, ref _BinFillInputBottomCenterZ);
                if(SettingsChanged == true) {
                    // Keeps at least 50 between the bin bottom and the fill top. For example, Z
                    // 300 with height 400 gives -100, so height is set to 50, not reduced by the
                    // shortfall.
                    if((_BinFillInputBottomCenterZ - _BinFillInputHeightZ) < 50) {
                        _BinFillInputHeightZ = 50;
                        _BinFillHeightZTextBox.Text = _BinFillInputHeightZ.ToString();
                    }
                }
            }
            else if(sender == _BinFillLengthXTextBox) {
                SettingsChanged = GetValidatedInt32EditFieldValue(_BinFillLengthXTextBox, 50, 5000, ref _BinFillInputLengthX);
            }
            else if(sender == _BinFillWidthYTextBox) {
                SettingsChanged = GetValidatedInt32EditFieldValue(_BinFillWidthYTextBox, 50, 5000, ref _BinFillInputWidthY);
            }
            else if(sender == _BinFillHeightZTextBox) {
                SettingsChanged = GetValidatedInt32EditFieldValue(_BinFillHeightZTextBox, 50, 2950, ref _BinFillInputHeightZ);
                if(SettingsChanged == true) {
                    // A new height pushes the bottom Z down to height plus 50 when needed. For
                    // example, height 1500 with Z 1200 sets Z to 1550.
                    if((_BinFillInputHeightZ + 50) > _BinFillInputBottomCenterZ) {
                        _BinFillInputBottomCenterZ = _BinFillInputHeightZ + 50;
                        _BinFillBottomCenterZTextBox.Text = _BinFillInputBottomCenterZ.ToString();
                    }
                    // The peak warning may not exceed the bin height, matching the upper bound
                    // used when the peak field itself is validated.
                    if(_BinFillInputWarningPeakHeight > _BinFillInputHeightZ) {
                        _BinFillInputWarningPeakHeight = _BinFillInputHeightZ;
                        _BinFillWarningPeakHeightTextBlock.Text = _BinFillInputWarningPeakHeight.ToString();
                    }
                }
            }
            else if(sender == _BinFillWarningFillPercentTextBlock) {
                SettingsChanged = GetValidatedInt32EditFieldValue(_BinFillWarningFillPercentTextBlock, 0, 100, ref _BinFillInputWarningFillPercent);
            }
            else if(sender == _BinFillWarningPeakHeightTextBlock) {
                SettingsChanged = GetValidatedInt32EditFieldValue(_BinFillWarningPeakHeightTextBlock, 0, _BinFillInputHeightZ, ref _BinFillInputWarningPeakHeight);
            }
            else {
                return false;
            }

            if(SettingsChanged == true)
                SendNewBinfFillParameters();

            return true;
        }

        /// <summary>
        /// Sends the bin fill inputs stored in a capture's raw parameters to the connected sensor,
        /// with the same field order as SendNewBinfFillParameters. No fields are validated. It
        /// returns false only if the command fails; when the protocol version is below 18 nothing
        /// is sent and it still returns true.
        /// </summary>
        public bool InjectBinFillInputsFromCapture(TOFCapture capture) {
            string commandToExecute = "";
            string responseString;

            if(_ConnectedDeviceProtocolVersion >= 18) {
                commandToExecute = "set binfillinputs {" + 1 + ":" + capture.SensorParameters.BinFillInputParam1.ToString() + ":" + capture.SensorParameters.BinFillInputParam2.ToString() + ":" + capture.SensorParameters.BinFillInputParam3.ToString() + ":" + capture.SensorParameters.BinFillInputParam4.ToString() + ":" + capture.SensorParameters.BinFillInputParam5.ToString() + ":" + capture.SensorParameters.BinFillInputParam6.ToString() + ":" + capture.SensorParameters.BinFillInputWarningFillPercent.ToString() + ":" + capture.SensorParameters.BinFillInputWarningPeakHeight.ToString() + ":" + capture.SensorParameters.BinFillInputDiscrete1OutputSetup.ToString() + ":" + capture.SensorParameters.BinFillInputDiscrete2OutputSetup.ToString() + "}";
                if(_bannerCommandPort.ExecuteRawCommand(commandToExecute, out responseString) != true) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each left click toggles the zone matrix units between millimetres and percent.
        /// </summary>
        private void OnPeakHeightMatrixLeftMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if(_BinFillPeakMatrixUnitsMM == false) {
                _BinFillPeakMatrixUnitsMM = true;
                _BinZoneMatrixUserControl.SetUnits("mm");
            }
            else {
                _BinFillPeakMatrixUnitsMM = false;
                _BinZoneMatrixUserControl.SetUnits("%");
            }
        }
    }
}

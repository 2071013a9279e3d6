/*
 * Drives the teach/locate panel of the main window from sensor results and user input, and draws a
 * DCS image into the 2D view. Each new capture goes through UpdateTeachLocateApplicationStatus,
 * which skips repeated frames and compares the sensor's locate status, command ID, eight Int16
 * results and three float results against cached copies. When something changed, or after arming,
 * it refreshes the summary table, the ROI bounds, the 2D and 3D view transforms and the bin-fill
 * inputs. User actions run the other way: arming and edited text boxes send commands over the
 * command port and then enter the armed or disarmed state. Those state methods share the flags
 * _TeachLocateArmed, _TeachLocateHoldLastValues, _TeachLocateResultsValid and
 * _TeachLocateROI3DRefresh with the update method.
 */
namespace TOFViewer
{
    using Microsoft.Win32;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TOF3DLibrary;
    using System.Runtime.CompilerServices;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Effects;
    using System.Diagnostics.Contracts;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Applies one capture's teach/locate results to the panel. Once a call gets past the frame
        /// check, it always ends at the bottom by clearing _TeachLocateArmed and the re-entrancy
        /// flag. An armed request is therefore used up by the first newer frame, whether or not
        /// anything changed. An update that is due ends in one of three outcomes: locate off, a
        /// successful locate with status 0, or a failed or unrecognised result shown with red and
        /// green deviation cues.
        /// </summary>
        void UpdateTeachLocateApplicationStatus(TOFCapture tofCapture)
        {
            int changedCount = 0;
            string textValue = "";
            int lengthXdeviation = 0;
            int widthYdeviation = 0;
            float yawAngleDegrees;
            int index;

            // Re-entrancy guard: a call that arrives while another is still running is dropped
            // rather than nested.
            if (_UpdatingTeachLocateApplicationStatus)
            {
                return;
            }

            _UpdatingTeachLocateApplicationStatus = true;

            // Only strictly newer frames are processed. A repeated or older frame number returns
            // at once, and the guard flag must be cleared here because the reset at the end is
            // skipped. ShowTeachLocateConnectedState sets the last number back to 0 on connect, so
            // a fresh frame sequence is accepted.
            if (tofCapture.FrameNumber <= _TeachLocateLastFrameNumber)
            {
                _UpdatingTeachLocateApplicationStatus = false;
                return;
            }

            _TeachLocateLastFrameNumber = Convert.ToUInt32(tofCapture.FrameNumber);

            // Counts how many of the 13 tracked values (status, command ID, eight Int16 results
            // and three float results) differ from the cached copies. Only whether the count is
            // nonzero matters.
            changedCount += ((tofCapture.SensorParameters.TeachLocateDimStatus != _TeachLocateResultStatus) ? 1 : 0);
            changedCount += ((tofCapture.SensorParameters.TeachLocateDimCommandID != _TeachLocateResultCommandID) ? 1 : 0);

            for (index = 0; index < 8; ++index)
            {
                changedCount += ((tofCapture.SensorParameters.TeachLocateDimInt16Results[index] != _TeachLocateResultInt16Values[index]) ? 1 : 0);
            }

            for (index = 0; index < 3; ++index)
            {
                changedCount += ((tofCapture.SensorParameters.TeachLocateDimFloatResults[index] != _TeachLocateResultSingleValues[index]) ? 1 : 0);
            }

            // The panel is rebuilt when any value changed, or when armed, so a result identical to
            // the previous one still shows after re-arming.
            if ((changedCount > 0) || _TeachLocateArmed)
            {
                _TeachLocateCount = tofCapture.SensorParameters.TeachLocateCount;
                _TeachLocateResultStatus = tofCapture.SensorParameters.TeachLocateDimStatus;
                _TeachLocateResultCommandID = tofCapture.SensorParameters.TeachLocateDimCommandID;

                // Keeps the mode combo box in step with the command the sensor reports. If this
                // changes the selected index, WPF raises SelectionChanged. Its handler runs
                // ShowTeachLocateDisarmedState before the branches below are chosen, which clears
                // _TeachLocateHoldLastValues and the armed flag.
                CommandIDToTeachLocateModeComboSelection(_TeachLocateResultCommandID);

                // Array.Copy copies the element values, so these caches become the baseline for
                // the next frame's comparison, independent of the capture's arrays.
                Array.Copy(tofCapture.SensorParameters.TeachLocateDimInt16Results, _TeachLocateResultInt16Values, 8);
                Array.Copy(tofCapture.SensorParameters.TeachLocateDimFloatResults, _TeachLocateResultSingleValues, 3);

                // Height Z has no detected or deviation value in any path; both expected and final
                // show the bin-fill input height.
                _TeachLocateDetectedHeightZTextBlock.Text = "n/a";
                _TeachLocateExpectedHeightZTextBlock.Text = _BinFillInputHeightZ.ToString();
                _TeachLocateDeviationHeightZTextBlock.Text = "n/a";
                _TeachLocateFinalHeightZTextBlock.Text = _BinFillInputHeightZ.ToString();

                // Locate off with no error dims and clears the table. If a failed result is being
                // held, this frame leaves the panel as it is.
                if ((_TeachLocateResultStatus == 0) && (_TeachLocateResultCommandID == COMMAND_LOCATE_OFF))
                {
                    if (_TeachLocateHoldLastValues == false)
                    {
                        _TeachLocateLockedGrid.Opacity = TEACH_LOCATE_NOT_ACTIVE_OPACITY;
                        _TeachLocateLockedGrid.Visibility = Visibility.Visible;
                        ResetSummaryTableResults();
                        _TeachLocateStatusTextBlock.Text = "Locate off";
                        _TeachLocateROI3DRefresh = true;
                        _TeachLocateResultsValid = false;
                        _TeachLocateHoldLastValues = false;
                        ResetBinFillLocateInputs();
                    }
                }
                else if ((_TeachLocateResultStatus == 0) && IsValidTeachLocateCommandID(_TeachLocateResultCommandID))
                {
                    // The ROI is centered on zero in X and Y, with half the length or width on
                    // each side. Integer division truncates, so a length of 301 gives -150..150.
                    // In Z the ROI spans down from [2] by [5], so [2]=800 and [5]=200 gives
                    // 600..800.
                    _TeachLocateDetectedROIMinimumX = -(_TeachLocateResultInt16Values[3] / 2);
                    _TeachLocateDetectedROIMaximumX = _TeachLocateResultInt16Values[3] / 2;
                    _TeachLocateDetectedROIMinimumY = -(_TeachLocateResultInt16Values[4] / 2);
                    _TeachLocateDetectedROIMaximumY = _TeachLocateResultInt16Values[4] / 2;
                    _TeachLocateDetectedROIMinimumZ = _TeachLocateResultInt16Values[2] - _TeachLocateResultInt16Values[5];
                    _TeachLocateDetectedROIMaximumZ = _TeachLocateResultInt16Values[2];
                    yawAngleDegrees = _TeachLocateResultSingleValues[0];
                    // The 2D transform moves by the detected center and the 3D transform by its
                    // negation. Both rotate by the same yaw about the origin, and UpdateTransform
                    // is called only after all properties are set.
                    _TeachLocate2DViewTransform.RotateOriginX = 0;
                    _TeachLocate2DViewTransform.RotateOriginY = 0;
                    _TeachLocate2DViewTransform.RotateOriginZ = 0;
                    _TeachLocate2DViewTransform.TranslateX = _TeachLocateResultInt16Values[0];
                    _TeachLocate2DViewTransform.TranslateY = _TeachLocateResultInt16Values[1];
                    _TeachLocate2DViewTransform.RotatePitchDegrees = 0;
                    _TeachLocate2DViewTransform.RotateRollDegrees = 0;
                    _TeachLocate2DViewTransform.RotateYawDegrees = (double)yawAngleDegrees;
                    _TeachLocate2DViewTransform.UpdateTransform();
                    _TeachLocate3DViewTransform.RotateOriginX = 0;
                    _TeachLocate3DViewTransform.RotateOriginY = 0;
                    _TeachLocate3DViewTransform.RotateOriginZ = 0;
                    _TeachLocate3DViewTransform.TranslateX = -_TeachLocateResultInt16Values[0];
                    _TeachLocate3DViewTransform.TranslateY = -_TeachLocateResultInt16Values[1];
                    _TeachLocate3DViewTransform.RotatePitchDegrees = 0;
                    _TeachLocate3DViewTransform.RotateRollDegrees = 0;
                    _TeachLocate3DViewTransform.RotateYawDegrees = (double)yawAngleDegrees;
                    _TeachLocate3DViewTransform.UpdateTransform();
                    _TeachLocateLockedGrid.Opacity = 1;
                    _TeachLocateLockedGrid.Visibility = Visibility.Visible;
                    _TeachLocateDetectedCenterXTextBlock.Text = _TeachLocateResultInt16Values[0].ToString();
                    _TeachLocateDetectedCenterYTextBlock.Text = _TeachLocateResultInt16Values[1].ToString();
                    _TeachLocateDetectedCenterZTextBlock.Text = _TeachLocateResultInt16Values[2].ToString();
                    // In this path the three deviation cells are painted green without comparing
                    // against the tolerances. The yaw deviation and final yaw both show the
                    // detected yaw itself.
                    lengthXdeviation = _TeachLocateResultInt16Values[3] - _BinFillInputLengthX;
                    widthYdeviation = _TeachLocateResultInt16Values[4] - _BinFillInputWidthY;
                    _TeachLocateDetectedLengthXTextBlock.Text = _TeachLocateResultInt16Values[3].ToString();
                    _TeachLocateDetectedWidthYTextBlock.Text = _TeachLocateResultInt16Values[4].ToString();
                    _TeachLocateDetectedYawAngleTextBlock.Text = string.Format("{0:0.##}", _TeachLocateResultSingleValues[0]);
                    _TeachLocateExpectedLengthXTextBlock.Text = _BinFillInputLengthX.ToString();
                    _TeachLocateExpectedWidthYTextBlock.Text = _BinFillInputWidthY.ToString();
                    _TeachLocateExpectedYawAngleTextBlock.Text = string.Format("±{0:0.##}", _TeachLocateInputToleranceYawAngleDegrees);
                    _TeachLocateDeviationLengthXTextBlock.Text = (_TeachLocateResultInt16Values[3] - _BinFillInputLengthX).ToString();
                    _TeachLocateDeviationWidthYTextBlock.Text = (_TeachLocateResultInt16Values[4] - _BinFillInputWidthY).ToString();
                    _TeachLocateDeviationYawAngleTextBlock.Text = string.Format("{0:0.##}", yawAngleDegrees);
                    // Final length and width show the expected bin-fill inputs, not the detected
                    // sizes.
                    _TeachLocateFinalLengthXTextBlock.Text = _BinFillInputLengthX.ToString();
                    _TeachLocateFinalWidthYTextBlock.Text = _BinFillInputWidthY.ToString();
                    _TeachLocateFinalYawAngleTextBlock.Text = string.Format("{0:0.##}", yawAngleDegrees);
                    _TeachLocateDeviationLengthXTextBlock.Background = Brushes.Green;
                    _TeachLocateDeviationWidthYTextBlock.Background = Brushes.Green;
                    _TeachLocateDeviationYawAngleTextBlock.Background = Brushes.Green;
                    _TeachLocateResultsValid = true;
                    _TeachLocateStatusTextBlock.Text = "Success";
                    // RenderTeachLocate2DEdges draws onto the edges canvas, whose visibility
                    // follows the user's show/hide toggle. The refresh flag asks the 3D view to
                    // redraw its ROI.
                    RenderTeachLocate2DEdges();
                    _2DTeachLocateEdgesCanvas.Visibility = _TeachLocateEnableShowROIs ? Visibility.Visible : Visibility.Collapsed;
                    _TeachLocateROI3DRefresh = true;
                    // Passes the detected center X/Y and the yaw on to the bin-fill inputs.
                    SetBinFillLocateInputs(_TeachLocateResultInt16Values[0], _TeachLocateResultInt16Values[1], yawAngleDegrees);
                }
                else if ((_TeachLocateResultStatus != 0) || (!IsValidTeachLocateCommandID(_TeachLocateResultCommandID) && (_TeachLocateHoldLastValues == false)))
                {
                    _TeachLocateHoldLastValues = true;
                    // Same X/Y ROI as the success path, but Z takes the bin-fill minimum and
                    // maximum instead of the detected values.
                    _TeachLocateDetectedROIMinimumX = -(_TeachLocateResultInt16Values[3] / 2);
                    _TeachLocateDetectedROIMaximumX = _TeachLocateResultInt16Values[3] / 2;
                    _TeachLocateDetectedROIMinimumY = -(_TeachLocateResultInt16Values[4] / 2);
                    _TeachLocateDetectedROIMaximumY = _TeachLocateResultInt16Values[4] / 2;
                    _TeachLocateDetectedROIMinimumZ = _BinFillInputMinimumZ;
                    _TeachLocateDetectedROIMaximumZ = _BinFillInputMaximumZ;
                    // Keeps each ROI span positive. A length of 0 or 1 gives min 0 and max 0,
                    // which becomes 0..10. A length of -4 gives 2..-2, which becomes 2..12.
                    if (_TeachLocateDetectedROIMinimumX >= _TeachLocateDetectedROIMaximumX)
                    {
                        _TeachLocateDetectedROIMaximumX = _TeachLocateDetectedROIMinimumX + 10;
                    }
                    if (_TeachLocateDetectedROIMinimumY >= _TeachLocateDetectedROIMaximumY)
                    {
                        _TeachLocateDetectedROIMaximumY = _TeachLocateDetectedROIMinimumY + 10;
                    }
                    lengthXdeviation = _TeachLocateResultInt16Values[3] - _BinFillInputLengthX;
                    widthYdeviation = _TeachLocateResultInt16Values[4] - _BinFillInputWidthY;
                    yawAngleDegrees = _TeachLocateResultSingleValues[0];
                    _TeachLocateLockedGrid.Opacity = TEACH_LOCATE_NOT_ACTIVE_OPACITY;
                    _TeachLocateLockedGrid.Visibility = Visibility.Visible;
                    _TeachLocateDetectedCenterZTextBlock.Text = _TeachLocateResultInt16Values[2].ToString();
                    // A positive length means X was measured, so the cells show detected, expected
                    // and deviation. The deviation is green when its magnitude is within
                    // tolerance: detected 310 against expected 300 gives 10, green with tolerance
                    // 15 and red with tolerance 5. Otherwise the X cells show "----" and the
                    // detected cell turns red.
                    if (_TeachLocateResultInt16Values[3] > 0)
                    {
                        _TeachLocateDetectedLengthXTextBlock.Text = _TeachLocateResultInt16Values[3].ToString();
                        _TeachLocateExpectedLengthXTextBlock.Text = _BinFillInputLengthX.ToString();
                        _TeachLocateDeviationLengthXTextBlock.Text = lengthXdeviation.ToString();
                        _TeachLocateFinalLengthXTextBlock.Text = "n/a";
                        _TeachLocateDetectedCenterXTextBlock.Text = _TeachLocateResultInt16Values[0].ToString();
                        if (Math.Abs(lengthXdeviation) <= _TeachLocateInputToleranceLengthXmm)
                        {
                            _TeachLocateDeviationLengthXTextBlock.Background = Brushes.Green;
                        }
                        else
                        {
                            _TeachLocateDeviationLengthXTextBlock.Background = Brushes.Red;
                        }
                    }
                    else
                    {
                        _TeachLocateDetectedLengthXTextBlock.Background = Brushes.Red;
                        _TeachLocateDetectedLengthXTextBlock.Text = "----";
                        _TeachLocateExpectedLengthXTextBlock.Text = _BinFillInputLengthX.ToString();
                        _TeachLocateDeviationLengthXTextBlock.Text = "----";
                        _TeachLocateFinalLengthXTextBlock.Text = "----";
                        _TeachLocateDetectedCenterXTextBlock.Text = "----";
                    }
                    // Same rule for width Y, checked against the width tolerance.
                    if (_TeachLocateResultInt16Values[4] > 0)
                    {
                        _TeachLocateDetectedWidthYTextBlock.Text = _TeachLocateResultInt16Values[4].ToString();
                        _TeachLocateExpectedWidthYTextBlock.Text = _BinFillInputWidthY.ToString();
                        _TeachLocateDeviationWidthYTextBlock.Text = widthYdeviation.ToString();
                        _TeachLocateFinalWidthYTextBlock.Text = "n/a";
                        _TeachLocateDetectedCenterYTextBlock.Text = _TeachLocateResultInt16Values[1].ToString();
                        if (Math.Abs(widthYdeviation) <= _TeachLocateInputToleranceWidthYmm)
                        {
                            _TeachLocateDeviationWidthYTextBlock.Background = Brushes.Green;
                        }
                        else
                        {
                            _TeachLocateDeviationWidthYTextBlock.Background = Brushes.Red;
                        }
                    }
                    else
                    {
                        _TeachLocateDetectedWidthYTextBlock.Background = Brushes.Red;
                        _TeachLocateDetectedWidthYTextBlock.Text = "----";
                        _TeachLocateExpectedWidthYTextBlock.Text = _BinFillInputWidthY.ToString();
                        _TeachLocateDeviationWidthYTextBlock.Text = "----";
                        _TeachLocateFinalWidthYTextBlock.Text = "----";
                        _TeachLocateDetectedCenterYTextBlock.Text = "----";
                    }
                    // Yaw is judged only when both length and width are positive. Its own
                    // magnitude is compared with the yaw tolerance, so 3.5 degrees against ±2 is
                    // red.
                    if ((_TeachLocateResultInt16Values[3] > 0) && (_TeachLocateResultInt16Values[4] > 0))
                    {
                        _TeachLocateDetectedYawAngleTextBlock.Text = string.Format("{0:0.##}", _TeachLocateResultSingleValues[0]);
                        _TeachLocateExpectedYawAngleTextBlock.Text = string.Format("±{0:0.##}", _TeachLocateInputToleranceYawAngleDegrees);
                        _TeachLocateDeviationYawAngleTextBlock.Text = string.Format("{0:0.##}", yawAngleDegrees);
                        _TeachLocateFinalYawAngleTextBlock.Text = "n/a";
                        if (Math.Abs(yawAngleDegrees) <= _TeachLocateInputToleranceYawAngleDegrees)
                        {
                            _TeachLocateDeviationYawAngleTextBlock.Background = Brushes.Green;
                        }
                        else
                        {
                            _TeachLocateDeviationYawAngleTextBlock.Background = Brushes.Red;
                        }
                    }
                    else
                    {
                        // Missing dimensions mark the detected yaw cell red.
                        _TeachLocateDetectedYawAngleTextBlock.Background = Brushes.Red;
                        _TeachLocateDetectedYawAngleTextBlock.Text = "----";
                        _TeachLocateExpectedYawAngleTextBlock.Text = string.Format("±{0:0.##}", _TeachLocateInputToleranceYawAngleDegrees);
                        _TeachLocateDeviationYawAngleTextBlock.Text = "----";
                        _TeachLocateDeviationYawAngleTextBlock.Text = string.Format("{0:0.##}", yawAngleDegrees);
                        _TeachLocateFinalYawAngleTextBlock.Text = "----";
                    }
                    // The transforms are set as in the success path, using the reported center and
                    // yaw even when a dimension was missing.
                    _TeachLocate2DViewTransform.RotateOriginX = 0;
                    _TeachLocate2DViewTransform.RotateOriginY = 0;
                    _TeachLocate2DViewTransform.RotateOriginZ = 0;
                    _TeachLocate2DViewTransform.TranslateX = _TeachLocateResultInt16Values[0];
                    _TeachLocate2DViewTransform.TranslateY = _TeachLocateResultInt16Values[1];
                    _TeachLocate2DViewTransform.RotatePitchDegrees = 0;
                    _TeachLocate2DViewTransform.RotateRollDegrees = 0;
                    _TeachLocate2DViewTransform.RotateYawDegrees = (double)yawAngleDegrees;
                    _TeachLocate2DViewTransform.UpdateTransform();
                    _TeachLocate3DViewTransform.RotateOriginX = 0;
                    _TeachLocate3DViewTransform.RotateOriginY = 0;
                    _TeachLocate3DViewTransform.RotateOriginZ = 0;
                    _TeachLocate3DViewTransform.TranslateX = -_TeachLocateResultInt16Values[0];
                    _TeachLocate3DViewTransform.TranslateY = -_TeachLocateResultInt16Values[1];
                    _TeachLocate3DViewTransform.RotatePitchDegrees = 0;
                    _TeachLocate3DViewTransform.RotateRollDegrees = 0;
                    _TeachLocate3DViewTransform.RotateYawDegrees = (double)yawAngleDegrees;
                    _TeachLocate3DViewTransform.UpdateTransform();
                    // Looks up the status in TEACH_LOCATE_ERROR_CODES for its message. A missing
                    // code, or any exception during the lookup, gives text such as "Unknown error
                    // code [7]" for status 7.
                    try
                    {
                        if (!TEACH_LOCATE_ERROR_CODES.TryGetValue(_TeachLocateResultStatus, out textValue))
                        {
                            textValue = "Unknown error code [" + _TeachLocateResultStatus.ToString() + "]";
                        }
                    }
                    catch (Exception)
                    {
                        textValue = "Unknown error code [" + _TeachLocateResultStatus.ToString() + "]";
                    }
                    _TeachLocateStatusTextBlock.Text = textValue;
                    RenderTeachLocate2DEdges();
                    _2DTeachLocateEdgesCanvas.Visibility = _TeachLocateEnableShowROIs ? Visibility.Visible : Visibility.Collapsed;
                    _TeachLocateROI3DRefresh = true;
                    // The failed result is drawn but marked invalid; only the success path sets
                    // this flag true.
                    _TeachLocateResultsValid = false;
                }
            }

            // Cleared on every path that passed the frame check, whether or not the panel was
            // rebuilt.
            _TeachLocateArmed = false;
            _UpdatingTeachLocateApplicationStatus = false;
        }

        /// <summary>
        /// When enabled, the arm button is made available, selected and visible. When disabled, it
        /// is made unavailable and collapsed, and IsSelected is left as it was.
        /// </summary>
        void SetTeachLocateControlsState(bool isEnabled)
        {
            if (isEnabled)
            {
                _TeachLocateArmButton.IsAvailable = true;
                _TeachLocateArmButton.IsSelected = true;
                _TeachLocateArmButton.Visibility = Visibility.Visible;
            }
            else
            {
                _TeachLocateArmButton.IsAvailable = false;
                _TeachLocateArmButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// On connect, the last frame number goes back to 0 so the new connection's frames pass the
        /// newer-frame check, and any earlier armed request is dropped.
        /// </summary>
        void ShowTeachLocateConnectedState(bool isConnected)
        {
            if (isConnected)
            {
                _TeachLocateLastFrameNumber = 0;
                _TeachLocateArmed = false;
                SetTeachLocateControlsState(true);
            }
            else
            {
                SetTeachLocateControlsState(false);
            }
        }

        void OnTeachLocateExpanderExpanded(object sender, RoutedEventArgs e)
        {
        }

        void OnTeachLocateExpanderCollapsed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only the Return key commits an edit; other keys leave the stored value unchanged.
        /// </summary>
        private void OnTeachLocateTextBoxKeyUpEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AuthenticateTeachLocateUserEntries(sender);
            }

        }

        /// <summary>
        /// Validates the edited text box against its range and stores the parsed value in the
        /// matching field through ref. When the port is connected, it also sends the box's raw text
        /// to the sensor with the matching set command. A failed send returns false without
        /// disarming, while a successful send disarms and clears the result table. When the port is
        /// not connected, a valid entry is kept locally and true is returned. An unrecognised
        /// sender returns false.
        /// </summary>
        bool AuthenticateTeachLocateUserEntries(object sender)
        {
            bool validEntry = false;
            bool ignoreEntry = false;
            string responseCode = string.Empty;

            // ignoreEntry is true exactly when the command port is connected, and only then are
            // values sent.
            if (_bannerCommandPort.IsConnected)
            {
                ignoreEntry = true;
            }

            if (sender == _TeachLocateLengthXMarginTextBox)
            {
                // Margins accept -500 up to COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES; the
                // tolerance fields below start at 1 instead.
                validEntry = GetValidatedInt32EditFieldValue(_TeachLocateLengthXMarginTextBox, -500, COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES, ref _TeachLocateInputLengthXMarginMM);

                if (validEntry && ignoreEntry)
                {
                    if (!_bannerCommandPort.ExecuteRawCommand("set teachLocateLengthXMargin " + _TeachLocateLengthXMarginTextBox.Text, out responseCode))
                    {
                        return false;
                    }

                    ShowTeachLocateDisarmedState();
                }
            }
            else if (sender == _TeachLocateWidthYMarginTextBox)
            {
                validEntry = GetValidatedInt32EditFieldValue(_TeachLocateWidthYMarginTextBox, -500, COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES, ref _TeachLocateInputWidthYMarginMM);

                if (validEntry && ignoreEntry)
                {
                    if (!_bannerCommandPort.ExecuteRawCommand("set teachLocateWidthYMargin " + _TeachLocateWidthYMarginTextBox.Text, out responseCode))
                    {
                        return false;
                    }

                    ShowTeachLocateDisarmedState();
                }
            }
            else if (sender == _TeachLocateToleranceLengthXTextBox)
            {
                validEntry = GetValidatedInt32EditFieldValue(_TeachLocateToleranceLengthXTextBox, 1, COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES, ref _TeachLocateInputToleranceLengthXmm);

                if (validEntry && ignoreEntry)
                {
                    if (!_bannerCommandPort.ExecuteRawCommand("set teachLocateToleranceXmm " + _TeachLocateToleranceLengthXTextBox.Text, out responseCode))
                    {
                        return false;
                    }

                    ShowTeachLocateDisarmedState();
                }
            }
            else if (sender == _TeachLocateToleranceWidthYTextBox)
            {
                validEntry = GetValidatedInt32EditFieldValue(_TeachLocateToleranceWidthYTextBox, 1, COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES, ref _TeachLocateInputToleranceWidthYmm);

                if (validEntry && ignoreEntry)
                {
                    if (!_bannerCommandPort.ExecuteRawCommand("set teachLocateToleranceYmm " + _TeachLocateToleranceWidthYTextBox.Text, out responseCode))
                    {
                        return false;
                    }

                    ShowTeachLocateDisarmedState();
                }
            }
            else if (sender == _TeachLocateToleranceYawAngleTextBox)
            {
                // The yaw tolerance is a float limited to 0.1..90; the trailing 2 is passed
                // through to GetValidatedSingleEditFieldValue.
                validEntry = GetValidatedSingleEditFieldValue(_TeachLocateToleranceYawAngleTextBox, 0.1F, 90.0F, ref _TeachLocateInputToleranceYawAngleDegrees, 2);

                if (validEntry && ignoreEntry)
                {
                    if (!_bannerCommandPort.ExecuteRawCommand("set teachLocateToleranceYawAngleDeg " + _TeachLocateToleranceYawAngleTextBox.Text, out responseCode))
                    {
                        return false;
                    }

                    ShowTeachLocateDisarmedState();
                }
            }
            else if (sender == _TeachLocateMaxDistanceTextBox)
            {
                // Maximum distance accepts 0..5000.
                validEntry = GetValidatedInt32EditFieldValue(_TeachLocateMaxDistanceTextBox, 0, 5000, ref _TeachLocateMaxDistanceMM);

                if (validEntry && ignoreEntry)
                {
                    if (!_bannerCommandPort.ExecuteRawCommand("set TeachLocateMaxDistanceMM " + _TeachLocateMaxDistanceTextBox.Text, out responseCode))
                    {
                        return false;
                    }

                    ShowTeachLocateDisarmedState();
                }
            }

            return validEntry;
        }

        /// <summary>
        /// Sends two commands in order: set locatemode with the combo box's command ID, then do
        /// binlocate. If either fails, it returns false and the panel is not armed. If the port is
        /// not connected, nothing is sent and it still returns true.
        /// </summary>
        bool TeachLocateArm()
        {
            string responseCode = string.Empty;
            int locateModeCommandID = 0;

            if (BannerCommandPort.IsConnected)
            {
                locateModeCommandID = TeachLocateModeComboSelectionToCommandID();

                if (!_bannerCommandPort.ExecuteRawCommand("set locatemode " + locateModeCommandID.ToString(), out responseCode))
                {
                    return false;
                }

                if (!_bannerCommandPort.ExecuteRawCommand("do binlocate", out responseCode))
                {
                    return false;
                }

                // The armed flag makes the next newer frame refresh the panel even when the
                // results are unchanged.
                ShowArmedState();
            }

            return true;
        }

        void OnTeachLocateArmButtonClicked(object sender, MouseButtonEventArgs e)
        {
            // The result is not checked; a failed arm leaves the panel in its current state.
            TeachLocateArm();
        }

        /// <summary>
        /// Toggles the ROI overlay and updates the link text and the 2D canvas visibility. It also
        /// flags a 3D ROI refresh and re-renders the current capture with the current selections,
        /// so the change shows without waiting for a new frame.
        /// </summary>
        void OnTeachLocateShowHideROIMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _TeachLocateEnableShowROIs = _TeachLocateEnableShowROIs ? false : true;
            _TeachLocateShowHideROITextBlock.Text = (_TeachLocateEnableShowROIs == true) ? "[Hide]" : "[Show]";
            _2DTeachLocateEdgesCanvas.Visibility = _TeachLocateEnableShowROIs ? Visibility.Visible : Visibility.Collapsed;
            _TeachLocateROI3DRefresh = true;
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        /// <summary>
        /// Maps combo index 0 to 3 onto the four locate command IDs. A null combo box or any other
        /// index falls back to the index 0 command.
        /// </summary>
        Int16 TeachLocateModeComboSelectionToCommandID()
        {
            if (_TeachLocateModeComboBox == null)
            {
                return COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITH_MARGINS;
            }

            switch (_TeachLocateModeComboBox.SelectedIndex)
            {
                case 0:
                    return COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITH_MARGINS;
                case 1:
                    return COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITH_MARGINS;
                case 2:
                    return COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITHOUT_MARGINS;
                case 3:
                    return COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITHOUT_MARGINS;
                default:
                    return COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITH_MARGINS;
            }
        }

        /// <summary>
        /// Inverse of the mapping above; an unrecognised ID leaves the selection unchanged.
        /// </summary>
        void CommandIDToTeachLocateModeComboSelection(Int16 commandID)
        {
            if (_TeachLocateModeComboBox == null)
            {
                return;
            }

            switch (commandID)
            {
                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITH_MARGINS:
                    _TeachLocateModeComboBox.SelectedIndex = 0;
                    break;
                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITH_MARGINS:
                    _TeachLocateModeComboBox.SelectedIndex = 1;
                    break;
                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITHOUT_MARGINS:
                    _TeachLocateModeComboBox.SelectedIndex = 2;
                    break;
                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITHOUT_MARGINS:
                    _TeachLocateModeComboBox.SelectedIndex = 3;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns early if either control is null. Indices 0 and 1 are the with-margins commands
        /// and show the resizing panel; indices 2, 3 and any other hide it. Any mode change
        /// disarms.
        /// </summary>
        private void OnTeachLocateModeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_TeachLocateModeComboBox == null)
            {
                return;
            }

            if (_TeachLocateResizingStackPanel == null)
            {
                return;
            }

            switch (_TeachLocateModeComboBox.SelectedIndex)
            {
                case 0:
                    _TeachLocateResizingStackPanel.Visibility = Visibility.Visible;
                    break;
                case 1:
                    _TeachLocateResizingStackPanel.Visibility = Visibility.Visible;
                    break;
                case 2:
                    _TeachLocateResizingStackPanel.Visibility = Visibility.Collapsed;
                    break;
                case 3:
                    _TeachLocateResizingStackPanel.Visibility = Visibility.Collapsed;
                    break;
                default:
                    _TeachLocateResizingStackPanel.Visibility = Visibility.Collapsed;
                    break;
            }

            ShowTeachLocateDisarmedState();
        }

        /// <summary>
        /// Returns the panel to idle. The arm button is enabled, the table dimmed and cleared,
        /// results marked invalid, and the armed and hold flags cleared. The 2D edge drawing is
        /// removed and a 3D ROI refresh is requested. Unlike ShowArmedState, it leaves the bin-fill
        /// locate inputs as they are.
        /// </summary>
        void ShowTeachLocateDisarmedState()
        {
            _TeachLocateArmButton.IsEnabled = true;
            _TeachLocateLockedGrid.Opacity = TEACH_LOCATE_NOT_ACTIVE_OPACITY;
            _TeachLocateStatusTextBlock.Text = "Locate off.";
            ResetSummaryTableResults();
            _TeachLocateResultsValid = false;
            _TeachLocateArmed = false;
            _2DTeachLocateEdgesCanvas.Visibility = _TeachLocateShowROIs ? Visibility.Visible : Visibility.Collapsed;
            _2DTeachLocateEdgesCanvas.Children.Clear();
            _TeachLocateROI3DRefresh = true;
            _TeachLocateHoldLastValues = false;
        }

        /// <summary>
        /// Same reset as disarming, but it sets the armed flag and resets the bin-fill locate
        /// inputs. A following successful locate fills those inputs again through
        /// SetBinFillLocateInputs.
        /// </summary>
        void ShowArmedState()
        {
            _TeachLocateLockedGrid.Opacity = TEACH_LOCATE_NOT_ACTIVE_OPACITY;
            _TeachLocateStatusTextBlock.Text = "Armed and waiting for next trigger...";
            ResetSummaryTableResults();
            _TeachLocateResultsValid = false;
            _TeachLocateArmed = true;
            _TeachLocateROI3DRefresh = true;
            _2DTeachLocateEdgesCanvas.Visibility = _TeachLocateShowROIs ? Visibility.Visible : Visibility.Collapsed;
            _2DTeachLocateEdgesCanvas.Children.Clear();
            _TeachLocateHoldLastValues = false;
            ResetBinFillLocateInputs();
        }

        /// <summary>
        /// Collapses and hides the expander, disables arming and clears the state flags. Both ROI
        /// flags are turned off, so the overlay stays hidden until the user shows it again.
        /// </summary>
        void HideTeachLocateApplication()
        {
            _TeachLocateExpander.IsExpanded = false;
            _TeachLocateExpander.Visibility = Visibility.Collapsed;
            _TeachLocateArmButton.IsEnabled = false;
            _TeachLocateLockedGrid.Opacity = TEACH_LOCATE_NOT_ACTIVE_OPACITY;
            _TeachLocateStatusTextBlock.Text = "Locate off.";
            _TeachLocateResultsValid = false;
            _TeachLocateArmed = false;
            _TeachLocateHoldLastValues = false;
            _2DTeachLocateEdgesCanvas.Visibility = Visibility.Collapsed;
            _2DTeachLocateEdgesCanvas.Children.Clear();
            _TeachLocateShowROIs = false;
            _TeachLocateEnableShowROIs = false;
            _TeachLocateROI3DRefresh = true;
        }
        void Imagery2DInitializer()
        {
        }

        /// <summary>
        /// Keeps one DisplayImage sized to the capture. It is created on the first call and
        /// recreated whenever the width or height changes. Each time, the scroll area and the focus
        /// and cursor overlays are set to the same pixel size so they line up with the image.
        /// </summary>
        void RenderDCSImage(TOFCapture tofCapture, DisplayParameters displayParameters, int dcsIndex)
        {
            if (_AmplitudeImage == null)
            {
                _AmplitudeImage = new DisplayImage(tofCapture.ImageWidth, tofCapture.ImageHeight, 0, 0);
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
                _2DFocusAreaOverlay.Width = tofCapture.ImageWidth;
                _2DFocusAreaOverlay.Height = tofCapture.ImageHeight;
                _2DCursorAreaOverlay.Width = tofCapture.ImageWidth;
                _2DCursorAreaOverlay.Height = tofCapture.ImageHeight;
            }
            else if ((_AmplitudeImage.Width != tofCapture.ImageWidth) ||
                     (_AmplitudeImage.Height != tofCapture.ImageHeight))
            {
                _AmplitudeImage = new DisplayImage(tofCapture.ImageWidth, tofCapture.ImageHeight, 0, 0);
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
                _2DFocusAreaOverlay.Width = tofCapture.ImageWidth;
                _2DFocusAreaOverlay.Height = tofCapture.ImageHeight;
                _2DCursorAreaOverlay.Width = tofCapture.ImageWidth;
                _2DCursorAreaOverlay.Height = tofCapture.ImageHeight;
            }

            // Renders the chosen DCS index on every call and reassigns the bitmap as the image
            // source, which also picks up a newly created DisplayImage.
            _AmplitudeImage.RenderDSCImage(tofCapture, displayParameters, dcsIndex);
            _2DImageView.Source = _AmplitudeImage.DisplayBitmap;
        }
    }
}

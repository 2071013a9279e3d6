/*
 * Runs the main window's calibration and capture workflow and fills its capture-information panels
 * from each received frame. Calibration steps through a range of distances.
 * TryNextCalibrationDistance advances the distance, resets the averaging sums and temperature
 * statistics to the size of the last capture, selects the first integration time through
 * SetNextCaptureIntegrationTime, and then pauses until the user confirms. AddCalibrationLogEntry
 * appends one CSV row to the shared log writer. UpdateCaptureValues, UpdateCaptureInfoStatistics,
 * UpdateFlowTeachStatus and UpdateCaptureTimeTextBox split the per-frame display between them, and
 * ShowCaptureInfoSelection shows one of five info panels chosen in a combo box. The
 * command-interface handlers send typed text to the Banner command port and close the connection
 * after a reboot command.
 */
namespace TOFViewer
{
  using System;
  using System.Linq;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Runtime.InteropServices;
  using TOF3DLibrary;

  /// <summary>
  /// Interaction logic for MainWindow.xaml.
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Shows or hides integration time boxes 2 through 8 to match the multiple-integrations check
    /// box. Box 1 is never touched here, so a single integration time stays editable.
    /// </summary>
    private void OnCaptureMultipleSamplesCheckBoxClicked(object sender, RoutedEventArgs e)
    {
      // IsChecked is a nullable bool. Convert.ToBoolean turns a null (indeterminate) value into
      // false, so an indeterminate box behaves like an unchecked one.
      _CaptureMultipleIntegrations = Convert.ToBoolean(_CaptureMultipleIntegrationsCheckBox.IsChecked);

      if (_CaptureMultipleIntegrations == false)
      {
        // The extra boxes are both disabled and hidden. Hidden, unlike Collapsed, keeps their
        // layout space, so the surrounding controls do not shift when the check box is toggled.
        _CaptureIntegration2UsecTextBox.IsEnabled = false;
        _CaptureIntegration3UsecTextBox.IsEnabled = false;
        _CaptureIntegration4UsecTextBox.IsEnabled = false;
        _CaptureIntegration5UsecTextBox.IsEnabled = false;
        _CaptureIntegration6UsecTextBox.IsEnabled = false;
        _CaptureIntegration7UsecTextBox.IsEnabled = false;
        _CaptureIntegration8UsecTextBox.IsEnabled = false;

        _CaptureIntegration2UsecTextBox.Visibility = Visibility.Hidden;
        _CaptureIntegration3UsecTextBox.Visibility = Visibility.Hidden;
        _CaptureIntegration4UsecTextBox.Visibility = Visibility.Hidden;
        _CaptureIntegration5UsecTextBox.Visibility = Visibility.Hidden;
        _CaptureIntegration6UsecTextBox.Visibility = Visibility.Hidden;
        _CaptureIntegration7UsecTextBox.Visibility = Visibility.Hidden;
        _CaptureIntegration8UsecTextBox.Visibility = Visibility.Hidden;

      }
      else
      {
        _CaptureIntegration2UsecTextBox.IsEnabled = true;
        _CaptureIntegration3UsecTextBox.IsEnabled = true;
        _CaptureIntegration4UsecTextBox.IsEnabled = true;
        _CaptureIntegration5UsecTextBox.IsEnabled = true;
        _CaptureIntegration6UsecTextBox.IsEnabled = true;
        _CaptureIntegration7UsecTextBox.IsEnabled = true;
        _CaptureIntegration8UsecTextBox.IsEnabled = true;

        _CaptureIntegration2UsecTextBox.Visibility = Visibility.Visible;
        _CaptureIntegration3UsecTextBox.Visibility = Visibility.Visible;
        _CaptureIntegration4UsecTextBox.Visibility = Visibility.Visible;
        _CaptureIntegration5UsecTextBox.Visibility = Visibility.Visible;
        _CaptureIntegration6UsecTextBox.Visibility = Visibility.Visible;
        _CaptureIntegration7UsecTextBox.Visibility = Visibility.Visible;
        _CaptureIntegration8UsecTextBox.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Builds a recording path from the path, prefix and zero-padded capture settings, and picks
    /// the extension from the file type. For example, path C:\cap, prefix run, 500 mm, 250 usec and
    /// 80 % with T3F give C:\cap\run_dist_00500_int_0250_illum_080_.t3f. Every field keeps its
    /// trailing underscore, so the name ends in an underscore before the extension.
    /// </summary>
    private string GenerateRecordingFileName(string path,
                                             string prefix,
                                             CaptureFileType fileType,
                                             int distanceMM,
                                             int integrationUsec,
                                             int targetPercentage,
                                             int illuminationPercentage)
    {
      var fileName = path + @"\";

      fileName += prefix + @"_";

      // D5, D4 and D3 pad with leading zeros but never truncate. So 123456 mm stays six digits,
      // and -5 becomes -00005.
      fileName += @"dist_" + distanceMM.ToString("D5") + @"_";
      fileName += @"int_" + integrationUsec.ToString("D4") + @"_";
      fileName += @"illum_" + illuminationPercentage.ToString("D3") + @"_";

      // Any file type other than T3F, including values this method does not list, gets the .tsf
      // extension.
      if (fileType == CaptureFileType.T3F)
      {
        fileName += ".t3f";
      }
      else
      {
        fileName += ".tsf";
      }

      return (fileName);
    }

    /// <summary>
    /// Same layout as GenerateRecordingFileName with the word stddev inserted after the last
    /// underscore. For example, the same inputs with a non-T3F type give
    /// C:\cap\run_dist_00500_int_0250_illum_080_stddev.tsf.
    /// </summary>
    private string GenerateRecordingStdDevFileName(string path,
                                                   string prefix,
                                                   CaptureFileType fileType,
                                                   int distanceMM,
                                                   int integrationUsec,
                                                   int targetPercentage,
                                                   int illuminationPercentage)
    {
      var fileName = path + @"\";

      fileName += prefix + @"_";

      fileName += @"dist_" + distanceMM.ToString("D5") + @"_";
      fileName += @"int_" + integrationUsec.ToString("D4") + @"_";
      fileName += @"illum_" + illuminationPercentage.ToString("D3") + @"_";

      fileName += "stddev";

      if (fileType == CaptureFileType.T3F)
      {
        fileName += ".t3f";
      }
      else
      {
        fileName += ".tsf";
      }

      return (fileName);
    }

    /// <summary>
    /// Sends the integration time stored at the given index of _CaptureIntegratioTimesUsec to
    /// whichever sensor the selector names. If the selection matches neither name, or that port is
    /// not connected, nothing is sent.
    /// </summary>
    private void SetNextCaptureIntegrationTime(int index)
    {
      string sensorSelectionText = "";

      // The combo box is read through Helpers.Invoke. The comparisons below use whatever text that
      // call has assigned, and they stay empty if it has not run yet.
      Helpers.Invoke(() =>
      {
        sensorSelectionText = (_SensorSelectorComboBox.SelectedItem as ListBoxItem).Content as string;
      });

      if (sensorSelectionText == "Banner Demo")
      {
        // For the demo sensor the method blocks, polling every 50 ms until the port's reported
        // Integration_Time equals the requested value. There is no timeout, so the call returns
        // only once the values match.
        if (_melexisCommandPort.IsConnected)
        {
          _melexisCommandPort.SetIntegrationTimeUsec(_CaptureIntegratioTimesUsec[index]);
          // loop until value been applied
          do
          {
            Thread.Sleep(50);
          }
          while (_melexisCommandPort.Integration_Time != _CaptureIntegratioTimesUsec[index]);
        }
      }
      else if (sensorSelectionText == "Banner Sensor")
      {
        // The Banner sensor path sends the value and returns at once, without waiting for it to be
        // applied.
        if (_bannerCommandPort.IsConnected)
        {
          _bannerCommandPort.SetIntegrationTimeUsec(_CaptureIntegratioTimesUsec[index]);
        }
      }
    }

    /// <summary>
    /// Appends one comma-separated row to _CaptureLogFile and numbers it with _CaptureLogEntries.
    /// The row has 19 fields, each followed by a comma, so every line ends with a trailing comma.
    /// captureTemperatureStats must hold at least four entries, matching the four channels
    /// restarted in TryNextCalibrationDistance.
    /// </summary>
    private void AddCalibrationLogEntry(double startTimeMsec,
                                        double endTimeMsec,
                                        int startFrame,
                                        int endFrame,
                                        int missedFrames,
                                        uint missedTriggers,
                                        int distanceMM,
                                        int integrationTimeUsec,
                                        int illuminationPowerPercent,
                                        TOFStats[] captureTemperatureStats)
    {
      // With no open log file the row is skipped and the entry counter is not advanced, so row
      // numbers count only rows actually written.
      if (_CaptureLogFile != null)
      {
        _CaptureLogEntries++;
        _CaptureLogFile.Write(_CaptureLogEntries.ToString() + ",");
        _CaptureLogFile.Write(String.Format("{0:F2}", startTimeMsec) + ",");
        _CaptureLogFile.Write(String.Format("{0:F2}", endTimeMsec) + ",");
        // The duration column is computed here rather than logged. For example, start 100.0 and
        // end 350.456 write 100.00,350.46,250.46 with two decimals.
        _CaptureLogFile.Write(String.Format("{0:F2}", endTimeMsec - startTimeMsec) + ",");
        _CaptureLogFile.Write(startFrame.ToString() + ",");
        _CaptureLogFile.Write(endFrame.ToString() + ",");
        _CaptureLogFile.Write(missedFrames.ToString() + ",");
        _CaptureLogFile.Write(missedTriggers.ToString() + ",");
        _CaptureLogFile.Write(distanceMM.ToString() + ",");
        _CaptureLogFile.Write(integrationTimeUsec.ToString() + ",");
        _CaptureLogFile.Write(illuminationPowerPercent.ToString() + ",");

        _CaptureLogFile.Write(String.Format("{0:F2}", captureTemperatureStats[0].Minimum) + ",");
        _CaptureLogFile.Write(String.Format("{0:F2}", captureTemperatureStats[0].Maximum) + ",");
        _CaptureLogFile.Write(String.Format("{0:F2}", captureTemperatureStats[1].Minimum) + ",");
        _CaptureLogFile.Write(String.Format("{0:F2}", captureTemperatureStats[1].Maximum) + ",");
        _CaptureLogFile.Write(String.Format("{0:F2}", captureTemperatureStats[2].Minimum) + ",");
        _CaptureLogFile.Write(String.Format("{0:F2}", captureTemperatureStats[2].Maximum) + ",");
        _CaptureLogFile.Write(String.Format("{0:F2}", captureTemperatureStats[3].Minimum) + ",");
        _CaptureLogFile.Write(String.Format("{0:F2}", captureTemperatureStats[3].Maximum) + ",");

        _CaptureLogFile.WriteLine();
        // Flushing after every row keeps the file complete up to the last recording even if the
        // application stops mid-calibration.
        _CaptureLogFile.Flush();
      }
    }

    /// <summary>
    /// Moves calibration to the next distance, or finishes it. previousCapture supplies the array
    /// sizes used to restart the averaging sums for the next distance.
    /// </summary>
    private void TryNextCalibrationDistance(TOFCapture previousCapture)
    {
      // queue this acttion with the UI thread, doesn't have to be immediate!
      Helpers.Invoke(() =>
      {
        // The list is cleared before the port check, so recordings from the finished distance are
        // dropped even when calibration is abandoned.
        _CaptureRecordingList.Clear();

        // Without a capture port there is nothing to continue. Recording returns to idle with
        // false, and neither the distance nor the progress advance.
        if (_SensorCapturePort == null)
        {
          SetRecordingIdleState(false);
          return;
        }

        _CalibrationDistancesProgress.Value += 1;
        // The step is added before the range check. For example, with active 500, step 250 and end
        // 1000, the user is prompted at 750 and 1000, and the next call reaches 1250 and ends
        // calibration.
        _CaptureActiveDistanceMM += _CaptureStepDistanceMM;

        // if we have exceeded the last capture distance, end calibration, otherwise move to begin calibration
        // state at the current calibration distance.
        if (_CaptureActiveDistanceMM > _CaptureEndDistanceMM)
        {
          // On completion the index is set to -1 and the integration time that was active before
          // calibration is restored, when a command port exists.
          SetRecordingIdleState(true);
          _CaptureIntegrationTimeIndex = -1;
          if (_SensorCommandPort != null)
          {
            _SensorCommandPort.SetIntegrationTimeUsec(_CapturePreviousIntegrationTimeUsec);
          }
        }
        else
        {
          // configure and wait for user confirmation to proceed with calibration.
          _CalibrationStatusTextBlock.Text = "Move Sensor To " + _CaptureActiveDistanceMM.ToString() + " mm...";
          // The resume button becomes a Confirm prompt. Calibration at the new distance waits for
          // the user because _CapturePaused is set at the end of this branch.
          _CalibrationResumeButton.Content = "Confirm";
          _CalibrationResumeButton.Visibility = Visibility.Visible;

          _CalibrationIntegrationsProgress.Value = 0;

          // The integration time sequence starts again from its first entry at every distance.
          _CaptureIntegrationTimeIndex = 0;
          SetNextCaptureIntegrationTime(_CaptureIntegrationTimeIndex);

          if (_CaptureRecordingMode == CaptureRecordinMode.AVERAGED)
          {
            // if filtered data has been generated then use the filtered datasets for averaging.
            if (previousCapture.HasFilteredDataPackages)
            {
              // determine how to restart the averaging structers based on retrieved information from jet capture
              if (previousCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES))
              {
                // Each sum structure is restarted with the length of the matching filtered array,
                // which ties the averaging size to the previous capture's dimensions. Amplitudes,
                // distances and Z share one set of bounds, while X and Y are restarted with signed
                // bounds.
                _CaptureAmplitudeSums.Restart(previousCapture.FilteredAmplitudes.Length, 0, 1, 15000, 0);
              }

              if (previousCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES))
              {
                _CaptureDistanceSums.Restart(previousCapture.FilteredDistancesMM.Length, 0, 1, 15000, 0);
              }

              if (previousCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs))
              {
                _CaptureXSums.Restart(previousCapture.FilteredXsMM.Length, 0, -15000, 15000, -32000);
              }

              if (previousCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys))
              {
                _CaptureYSums.Restart(previousCapture.FilteredYsMM.Length, 0, -15000, 15000, -32000);
              }

              if (previousCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
              {
                _CaptureZSums.Restart(previousCapture.FilteredZsMM.Length, 0, 1, 15000, 0);
              }
            }
            else
            {
              // base averaging on raw amplitude and raw distance data, asume the point cloud has the same dimensions.
              _CaptureAmplitudeSums.Restart(previousCapture.RawAmplitudes.Length, 0, 1, 15000, 0);
              // Only amplitude and distance sums are restarted here. The X, Y and Z sums are left
              // as they were.
              _CaptureDistanceSums.Restart(previousCapture.RawDistancesMM.Length, 0, 1, 15000, 0);
            }

            // if DCS frames are available reset capture sums accordingly
            if (previousCapture.HasDCSFrames)
            {
              _CaptureDCS0Sums.Restart(previousCapture.DCS0.Length, 0, -4095, 4095, -32000);
              _CaptureDCS90Sums.Restart(previousCapture.DCS90.Length, 0, -4095, 4095, -32000);
              _CaptureDCS180Sums.Restart(previousCapture.DCS180.Length, 0, -4095, 4095, -32000);
              _CaptureDCS270Sums.Restart(previousCapture.DCS270.Length, 0, -4095, 4095, -32000);

              // The two delta structures are sized from DCS0 and DCS270 respectively. This assumes
              // all four DCS arrays have the same length.
              _CapturedDCSDeltaAs.Restart(previousCapture.DCS0.Length, 0, -4095, 4095, -32000);
              _CapturedDCSDeltaBs.Restart(previousCapture.DCS270.Length, 0, -4095, 4095, -32000);
            }
          }

          // restart temperature statistics
          _CaptureTemperatureStats[0].Start(_CaptureTotalSamples, 1);
          // All four temperature channels are restarted for _CaptureTotalSamples samples. These
          // are the four entries that AddCalibrationLogEntry later reads for the minimum and
          // maximum columns.
          _CaptureTemperatureStats[1].Start(_CaptureTotalSamples, 1);
          _CaptureTemperatureStats[2].Start(_CaptureTotalSamples, 1);
          _CaptureTemperatureStats[3].Start(_CaptureTotalSamples, 1);

          // A restart has occurred, set pause state
          _CapturePaused = true;
        }
      });
    }

    /// <summary>
    /// Selects the second combo box entry and hides the frame receive panels until something makes
    /// them visible. In WPF, changing SelectedIndex raises SelectionChanged, so any attached
    /// handler runs during this call.
    /// </summary>
    private void CaptureInfoInitializer()
    {
      // by default give user a summary of device
      _CaptureInfoComboBox.SelectedIndex = 1;

      // hide a bunch of panels that can be made visible as needed
      _FramesReceivedStackPanel.Visibility = Visibility.Hidden;
      _FramesLostStackPanel.Visibility = Visibility.Hidden;
      _FrameLiveReceiveCountStackPanel.Visibility = Visibility.Hidden;
      _FrameLiveReceiveTimeStackPanel.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Hides all five info panels, then shows only the one named by the combo box's selected item.
    /// The early returns cover calls made before these named elements are assigned, for example
    /// while the window is still loading.
    /// </summary>
    private void ShowCaptureInfoSelection()
    {
      if (_CaptureInfoComboBox == null)
      {
        return;
      }

      if (_CaptureInfoDeviceStackPanel == null)
      {
        return;
      }

      // Each combo item must be a ListBoxItem with string content. A different item type makes
      // this expression null, and the ToUpper call below would then fail.
      var captureInfoPanelSelection = (_CaptureInfoComboBox.SelectedItem as ListBoxItem).Content as string;

      // configure capture info box
      _CaptureInfoDeviceStackPanel.Visibility = Visibility.Hidden;
      _CaptureInfoFramingStackPanel.Visibility = Visibility.Hidden;
      _CaptureInfoSettingsStackPanel.Visibility = Visibility.Hidden;
      _CaptureInfoStatisticsStackPanel.Visibility = Visibility.Hidden;
      _CaptureInfoTemperaturesStackPanel.Visibility = Visibility.Hidden;

      // Matching is case-insensitive because of ToUpper. Any text not listed falls through the
      // default label to the Device panel, so exactly one panel ends up visible.
      switch (captureInfoPanelSelection.ToUpper())
      {
        default:
        case "DEVICE":
          {
            // Device is selected by default.
            _CaptureInfoDeviceStackPanel.Visibility = Visibility.Visible;

            break;
          }
        case "FRAMING":
          {
            _CaptureInfoFramingStackPanel.Visibility = Visibility.Visible;

            break;
          }
        case "SETTINGS":
          {
            _CaptureInfoSettingsStackPanel.Visibility = Visibility.Visible;

            break;
          }
        case "STATISTICS":
          {
            _CaptureInfoStatisticsStackPanel.Visibility = Visibility.Visible;

            break;
          }
        case "TEMPERATURES":
          {
            _CaptureInfoTemperaturesStackPanel.Visibility = Visibility.Visible;

            break;
          }
      }
    }

    /// <summary>
    /// Shows the rounded receive time in the text box and colors its background by throughput:
    /// white for normal, yellow or light salmon for slower rates. With elapsedMsec of zero or less,
    /// no rate is computed and the box stays white.
    /// </summary>
    private void UpdateCaptureTimeTextBox(TextBox textBox,
                                          int captureBytes,
                                          double elapsedMsec)
    {
      double bytesPerSec = 0;
      int colorCode = 0;

      if (elapsedMsec > 0)
      {
        // The rate is captureBytes divided by elapsedMsec scaled by M_TO_MM. The thresholds below
        // are compared against this value.
        bytesPerSec = (Convert.ToDouble(captureBytes) / (elapsedMsec / M_TO_MM));

        if ((bytesPerSec > 0) && (bytesPerSec < 7.5e+6))
        {
          // yellow - slower than ETH rate but faster than UART @ 5 Mbs
          colorCode = 1;

          // red - slower than UART @ 5 Mbs but faster than UART @ 4 Mbs
          if (bytesPerSec < 5.5e+6)
          {
            colorCode = 2;
          }

          // if a tiny frame (all 0s for data length with just a header) and time is under 10 millisecond assume no error reading
          if ((captureBytes < 1500) && (elapsedMsec < 10))
          {
            colorCode = 0;
          }
        }
      }

      // Math.Round uses banker's rounding by default, so 2.5 ms shows as 2 and 3.5 ms shows as 4.
      textBox.Text = Math.Round(elapsedMsec).ToString();
      switch (colorCode)
      {
        default:
        case 0:
          textBox.Background = Brushes.White;
          break;
        case 1:
          textBox.Background = Brushes.Yellow;
          break;
        case 2:
          textBox.Background = Brushes.LightSalmon;
          break;
      }
    }

    /// <summary>
    /// Reports the outcome of a pending teach request, and only for Banner captures. Other capture
    /// types leave the status text and the stored locate count untouched.
    /// </summary>
    private void UpdateFlowTeachStatus(TOFCapture capture)
    {
      var bannerCapture = capture as BannerCapture;

      if (bannerCapture != null)
      {
        // if teach was assigned, check if teach value chanted since last frame (sensors report last taught value until
        // a new TEACH is assigned
        if ((_FlowInputsTeachArmed == true) && (_TeachLocateCountPrev != bannerCapture.CaptureHeader.TeachLocateCount))
        {
          var teachedValue = bannerCapture.CaptureHeader.TeachLocateDimInt16Results[0];

          // Either a taught value of zero or a non-zero status counts as failure. With status 0
          // and value 0, the text becomes "Teach Failed. " with an empty reason.
          if ((teachedValue == 0) ||
              (bannerCapture.CaptureHeader.TeachLocateDimStatus != 0))
          {
            _FlowInputsTeachStatusTextBlock.Text = "Teach Failed.";

            var errorReason = "";
            // add error reason if available
            if (bannerCapture.CaptureHeader.TeachLocateDimStatus != 0)
            {
              switch (bannerCapture.CaptureHeader.TeachLocateDimStatus)
              {
                case 3040:
                  {
                    errorReason = "Sensor mount height too low";
                    break;
                  }
                case 3041:
                  {
                    errorReason = "Sensor mount height too high";
                    break;
                  }
                case 3060:
                  {
                    errorReason = "Belt height too low";
                    break;
                  }
                case 3061:
                  {
                    errorReason = "Belt height too high";
                    break;
                  }
                case 6210:
                  {
                    errorReason = "Surface not found";
                    break;
                  }
                // Unlisted status codes are shown numerically. For example, status 1234 yields
                // "Teach Failed. Error code[1234]".
                default:
                  {
                    errorReason = "Error code["+ bannerCapture.CaptureHeader.TeachLocateDimStatus.ToString() + "]";
                    break;
                  }
              }
            }
            _FlowInputsTeachStatusTextBlock.Text += " " + errorReason;
          }
          else
          {
            _FlowInputsTeachStatusTextBlock.Text = "Teach Successful. Taught value = " + teachedValue.ToString();
          }

          // arm disarmed
          _FlowInputsTeachArmed = false;

          // establish locate count to track results only if the next frame has new teach data
          _TeachLocateCountPrev = bannerCapture.CaptureHeader.TeachLocateCount;
        }
        else
        {
          // keep track only with valid (armed) requests.
          _TeachLocateCountPrev = bannerCapture.CaptureHeader.TeachLocateCount;
        }
      }
    }

    /// <summary>
    /// Copies the frame's sensor parameters into the device, framing, settings and temperature text
    /// boxes, and updates the two CRC indicators. The mismatch totals are only ever incremented
    /// here, so they accumulate across frames.
    /// </summary>
    private void UpdateCaptureValues(TOFCapture capture)
    {
      _SensorVendorIDTextBox.Text = capture.SensorParameters.VendorID;
      _SensorModelNumberTextBox.Text = capture.SensorParameters.ModelID;
      _SensorSerialNumberTextBox.Text = capture.SensorParameters.SerialNumber;
      _SensorSoftwareVersionTextBox.Text = capture.SensorParameters.SoftwareVersion;
      _SensorDeviceNameTextBox.Text = capture.SensorParameters.SensorName;
      _SensorDeviceUniqueIDTextBox.Text = capture.SensorParameters.DeviceUniqueID;

      _SensorBootCountTextBox.Text = capture.SensorParameters.BootCount.ToString();

      var timeSpan = TimeSpan.FromMilliseconds(capture.SensorParameters.UpTimeMsec);
      // Adding Days * 24 shows total hours rather than hour-of-day. For example, 90061001 ms gives
      // 0025h:01m:01s:001ms.
      var timeStamp = string.Format("{0:D4}h:{1:D2}m:{2:D2}s:{3:D3}ms",
                                    timeSpan.Hours + (timeSpan.Days * 24),
                                    timeSpan.Minutes,
                                    timeSpan.Seconds,
                                    timeSpan.Milliseconds);
      _SensorTimeStampTextBox.Text = timeStamp;
      
      _SensorFrameNumberTextBox.Text = capture.SensorParameters.FrameNumber.ToString();

      // update information about frame CRC
      if (capture.IsCRCExpectedHeaderAssigned == true)
      {
        // When a header CRC is supplied, its value is shown in hex. The indicator turns light
        // salmon and increments the running total on a mismatch, and turns green otherwise.
        _SensorFrameCRCTextBox.Text = string.Format("0x{0:X8}", capture.CRCExpectedHeader);
        _SensorFrameCRCStackPanel.Visibility = Visibility.Visible;

        // check for CRC error and provide on screen feedback.
        if (capture.IsCRCExpectedHeaderMismatched == true)
        {
          _SensorFrameCRCErrorsRectangle.Fill = Brushes.LightSalmon;
          ++_TotalCRCExpectedHeaderMismatches;
          _SensorFrameCRCErrorsRectangle.ToolTip = string.Format("Expected: 0x{0:X8}", capture.CRCExpectedHeader) + Environment.NewLine +
                                                   string.Format("Detected: 0x{0:X8}", capture.CRCDetectedHeader) + Environment.NewLine +
                                                   string.Format("Total Mismatches: {0:D}", _TotalCRCExpectedHeaderMismatches);
        }
        else
        {
          _SensorFrameCRCErrorsRectangle.Fill = Brushes.Green;
          _SensorFrameCRCErrorsRectangle.ToolTip = string.Format("Total Mismatches: {0:D}", _TotalCRCExpectedHeaderMismatches);
        }

        _SensorFrameCRCErrorsRectangle.Visibility = Visibility.Visible;
      }
      else
      {
        // Without a header CRC, only the panel is hidden and the tooltip refreshed. The
        // rectangle's fill and visibility are left as they were.
        _SensorFrameCRCTextBox.Text = "--------";
        _SensorFrameCRCStackPanel.Visibility = Visibility.Hidden;
        _SensorFrameCRCErrorsRectangle.ToolTip = string.Format("Total Mismatches: {0:D}", _TotalCRCExpectedHeaderMismatches);
      }

      if (capture.IsCRCExpectedHeaderAndDataAssigned == true)
      {
        _SensorFrameAndDataCRCTextBox.Text = string.Format("0x{0:X8}", capture.CRCExpectedHeaderAndData);
        _SensorFrameAndDataCRCStackPanel.Visibility = Visibility.Visible;

        // check for CRC error and provide on screen feedback.
        if (capture.IsCRCExpectedHeaderAndDataMismatched == true)
        {
          _SensorFrameAndDataCRCErrorsRectangle.Fill = Brushes.LightSalmon;
          ++_TotalCRCExpectedHeaderAndDataMismatches;
          _SensorFrameAndDataCRCErrorsRectangle.ToolTip = string.Format("Expected: 0x{0:X8}", capture.CRCExpectedHeaderAndData) + Environment.NewLine +
                                                          string.Format("Detected: 0x{0:X8}", capture.CRCDetectedHeaderAndData) + Environment.NewLine +
                                                          string.Format("Total Mismatches: {0:D}", _TotalCRCExpectedHeaderAndDataMismatches);
        }
        else
        {
          _SensorFrameAndDataCRCErrorsRectangle.Fill = Brushes.Green;
          _SensorFrameAndDataCRCErrorsRectangle.ToolTip = string.Format("Total Mismatches: {0:D}", _TotalCRCExpectedHeaderAndDataMismatches);
        }

        _SensorFrameAndDataCRCErrorsRectangle.Visibility = Visibility.Visible;
      }
      else
      {
        _SensorFrameAndDataCRCTextBox.Text = "--------";
        _SensorFrameAndDataCRCStackPanel.Visibility = Visibility.Hidden;
        // The combined CRC panel is hidden and its text box background reset to white when no
        // header-and-data CRC is supplied.
        _SensorFrameAndDataCRCTextBox.Background = Brushes.White;
        _SensorFrameAndDataCRCErrorsRectangle.ToolTip = string.Format("Total Mismatches: {0:D}", _TotalCRCExpectedHeaderAndDataMismatches);
      }

      // update receive kpis
      UpdateCaptureTimeTextBox(_FrameReceiveTimeTextBox, Convert.ToInt32(capture.SensorParameters.ClientReceiveBytes), capture.SensorParameters.ClientReceiveMsec);
      _FrameReceiveCountTextBox.Text = capture.SensorParameters.ClientReceiveBytes.ToString();

      // update information about other areas (device etc...)
      _SensorMissedTriggersTextBox.Text = capture.SensorParameters.MissedTriggers.ToString();
      _SensorLaserSafetyIRQTotalDetectionsTextBox.Text = capture.SensorParameters.LaserSafetyIRQTotalDetections.ToString();

      // These two timers use only the Hours component, without days. Spans of a day or more
      // therefore show hours modulo 24.
      timeSpan = TimeSpan.FromMilliseconds(capture.SensorParameters.LaserSafetyIRQTimerTicksArmed);
      timeStamp = string.Format("{0:D4}h:{1:D2}m:{2:D2}s:{3:D3}ms",
                                timeSpan.Hours,
                                timeSpan.Minutes,
                                timeSpan.Seconds,
                                timeSpan.Milliseconds);
      _SensorLaserSafetyIRQTimerTicksArmedTextBox.Text = timeStamp;

      timeSpan = TimeSpan.FromMilliseconds(capture.SensorParameters.LaserSafetyIRQTimerTicksDetected);
      timeStamp = string.Format("{0:D4}h:{1:D2}m:{2:D2}s:{3:D3}ms",
                                timeSpan.Hours,
                                timeSpan.Minutes,
                                timeSpan.Seconds,
                                timeSpan.Milliseconds);
      _SensorLaserSafetyIRQTimerTicksDetectedTextBox.Text = timeStamp;

      // A frame error code of zero shows as OK, and any other code is shown as its number.
      _SensorFrameStatusTextBox.Text = capture.SensorParameters.FrameErrorCode == 0 ? "OK" : capture.SensorParameters.FrameErrorCode.ToString();
      _SensorFrameRetriesTextBox.Text = capture.SensorParameters.SnapRetries.ToString();

      _SensorIntegrationTimeTextBox.Text = capture.SensorParameters.IntegrationTimeUsec.ToString();
      _SensorIlluminationPowerTextBox.Text = capture.SensorParameters.IlluminationPowerControl.ToString();
      _SensorTriggerTypeTextBox.Text = capture.SensorParameters.TriggerType.ToString();
      _SensorModulationFrequencyTextBox.Text = capture.SensorParameters.ModulationFrequencyHz.ToString();

      _SensorFocalLengthTextBox.Text = string.Format("{0:N3}", capture.SensorParameters.FocalLengthMM);
      _SensorPixelPitchXTextBox.Text = string.Format("{0:N3}", capture.SensorParameters.PixelPitchXMM);
      _SensorPixelPitchYTextBox.Text = string.Format("{0:N3}", capture.SensorParameters.PixelPitchYMM);

      _SensorCPUExternalTempTextBox.Text = string.Format("{0:F2}", capture.SensorParameters.Temperature1);
      _SensorCPUInternalTempTextBox.Text = string.Format("{0:F2}", capture.SensorParameters.Temperature2);
      _SensorIlluminationExternalTempTextBox.Text = string.Format("{0:F2}", capture.SensorParameters.Temperature3);
      _SensorIlluminationInternalTempTextBox.Text = string.Format("{0:F2}", capture.SensorParameters.Temperature4);
      _SensorTRefTextBox.Text = string.Format("{0:F2}", capture.SensorParameters.Temperature5);
      _SensorCaseTempTextBox.Text = string.Format("{0:F2}", capture.SensorParameters.Temperature7);
      _AmbientTempTextBox.Text = string.Format("{0:F2}", capture.SensorParameters.Temperature8);

      _SensorTempCompOffsetTextBox.Text = string.Format("{0:F2}", capture.SensorParameters.TempCompOffsetMM);
      _TargetDistanceTextBox.Text = capture.SensorParameters.TargetDistanceMM.ToString();
      _TargetIDTextBox.Text = capture.SensorParameters.TargetID.ToString();
      _SensorGainModeTextBox.Text = capture.SensorParameters.GainMode.ToString();

      _SensorDCSModeTextBox.Text = capture.SensorParameters.DCSMode.ToString();
      _SensorPhaseShiftDegreesTextBox.Text = capture.SensorParameters.PhaseShiftDegrees.ToString();
      _SensorDutyCyclePercentTextBox.Text = capture.SensorParameters.DutyCyclePercent.ToString();

      _SensorPreHeatUsecTextBox.Text = capture.SensorParameters.PreHeatUsec.ToString();
      _SensorPreMixUsecTextBox.Text = capture.SensorParameters.PreMixUsec.ToString();

      _SensorLowerThresholdTextBox.Text = capture.SensorParameters.LowerThreshold.ToString();
      _SensorUpperThresholdTextBox.Text = capture.SensorParameters.UpperThreshold.ToString();
      _SensorFOVShiftXTextBox.Text = capture.SensorParameters.FOVShiftX.ToString();
      _SensorFOVShiftYTextBox.Text = capture.SensorParameters.FOVShiftY.ToString();

      _SensorFocusMTFTextBox.Text = capture.SensorParameters.FocusMTF.ToString();
      _SensorFocusContrastTextBox.Text = capture.SensorParameters.FocusContrast.ToString();

      // hide/show total ethernet links based on capture data
      if (capture.SensorParameters.TotalEthernetLinks > 0)
      {
        _TotalEthernetLinksTextBox.Text = capture.SensorParameters.TotalEthernetLinks.ToString();

        if (_TotalEthernetLinksStackPanel.Visibility != Visibility.Visible)
        {
          _TotalEthernetLinksStackPanel.Visibility = Visibility.Visible;
        }
      }
      else
      {
        if (_TotalEthernetLinksStackPanel.Visibility == Visibility.Visible)
        {
          _TotalEthernetLinksStackPanel.Visibility = Visibility.Hidden;
        }
      }
    }

    /// <summary>
    /// Pixel counts always come from the sensor parameters. The amplitude, distance and Z ranges
    /// come from the filtered or the raw values depending on useFilteredValues.
    /// </summary>
    private void UpdateCaptureInfoStatistics(TOFCapture tofCapture,
                                             bool useFilteredValues)
    {
      _TotalSaturatedPixelsTextBox.Text = tofCapture.SensorParameters.TotalSaturatedPixels.ToString();
      _TotalDarkPixelsTextBox.Text = tofCapture.SensorParameters.TotalDarkPixels.ToString();
      _TotalInvalidPixelsTextBox.Text = tofCapture.SensorParameters.TotalInvalidPixels.ToString();

      if (useFilteredValues == true)
      {
        _AmplitudeRangeMinimumTextBox.Text = tofCapture.MinimumFilteredAmplitude.ToString();
        _AmplitudeRangeMaximumTextBox.Text = tofCapture.MaximumFilteredAmplitude.ToString();

        _DistanceMMRangeMinimumTextBox.Text = tofCapture.MinimumFilteredDistanceMM.ToString();
        _DistanceMMRangeMaximumTextBox.Text = tofCapture.MaximumFilteredDistanceMM.ToString();

        _ZMMRangeMinimumTextBox.Text = tofCapture.MinimumFilteredZMM.ToString();
        _ZMMRangeMaximumTextBox.Text = tofCapture.MaximumFilteredZMM.ToString();
      }
      else
      {
        _AmplitudeRangeMinimumTextBox.Text = tofCapture.MinimumAmplitude.ToString();
        _AmplitudeRangeMaximumTextBox.Text = tofCapture.MaximumAmplitude.ToString();

        _DistanceMMRangeMinimumTextBox.Text = tofCapture.MinimumDistanceMM.ToString();
        _DistanceMMRangeMaximumTextBox.Text = tofCapture.MaximumDistanceMM.ToString();

        _ZMMRangeMinimumTextBox.Text = tofCapture.MinimumZMM.ToString();
        _ZMMRangeMaximumTextBox.Text = tofCapture.MaximumZMM.ToString();
      }
    }

    private void OnCaptureInfoComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ShowCaptureInfoSelection();
    }

    /// <summary>
    /// Creates the brush used to highlight invalid entries: pure red with alpha 0x66, about 40
    /// percent opacity.
    /// </summary>
    private void CommandInterfaceInitializer()
    {
      // generate brushes for entry highlighting
      _CommandInterfaceInvalidEntryBackgroundBrush = new SolidColorBrush
      {
        Color = new Color
        {
          A = 0x66,
          R = 0xFF,
          G = 0,
          B = 0
        }
      };
    }

    /// <summary>
    /// Does nothing without a command port. Otherwise it expands the command interface, clears the
    /// transmit box and gives it keyboard focus so the user can type at once.
    /// </summary>
    private void ForceCommandInterfaceReadyForText()
    {
      if (_SensorCommandPort == null)
      {
        return;
      }

      _CommandInterfaceExpander.IsExpanded = true;
      _CommandInterfaceTXTextBox.Text = "";
      _CommandInterfaceTXTextBox.Focus();
    }

    /// <summary>
    /// Sends the transmit text when Enter is released. It requires both a command port and a
    /// connected Banner port, and the text must not be empty. The text is not cleared after
    /// sending.
    /// </summary>
    private void OnCommandInterfaceTxTextBoxKeyUp(object sender, KeyEventArgs e)
    {
      if (_SensorCommandPort == null)
      {
        return;
      }

      if (_bannerCommandPort.IsConnected == false)
      {
        return;
      }

      if (_CommandInterfaceTXTextBox.Text.Length <= 0)
      {
        return;
      }

      if ((e.Key != Key.Enter) && (e.Key != Key.Return))
      {
        return;
      }

      _bannerCommandPort.ExeuteCommand(true, _CommandInterfaceTXTextBox.Text, null);
    }

    /// <summary>
    /// Sends the transmit text through the Banner port under the same preconditions as the key
    /// handler. A reboot command additionally closes the connection.
    /// </summary>
    private void OnCommandInterfaceTXButtonClicked(object sender, RoutedEventArgs e)
    {
      if (_SensorCommandPort == null)
      {
        return;
      }

      if (_bannerCommandPort.IsConnected == false)
      {
        return;
      }

      if (_CommandInterfaceTXTextBox.Text.Length <= 0)
      {
        return;
      }

      // handle special cases
      if (_CommandInterfaceTXTextBox.Text.ToUpper().Contains("DO REBOOT"))
      {
        // Ports that acknowledge a reboot go through ExeuteCommand. Others are sent the command
        // without waiting for a response, since no reply is expected.
        if (_bannerCommandPort.SupportsRebootWithACK == true)
        {
          _bannerCommandPort.ExeuteCommand(true, _CommandInterfaceTXTextBox.Text, null);
        }
        else
        {
          _bannerCommandPort.SendCommandWithNoRespose(_CommandInterfaceTXTextBox.Text);
        }

        // give some time to allow for processing of the command so that it can at least begin execution.
        Thread.Sleep(COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES);

        // The sensor goes away after a reboot, so the connection is closed here with the
        // Rebooting state instead of waiting for the link to fail.
        TerminateSensorConnection(SensorDescriptor.State.Rebooting, false);
      }
      else
      {
        _bannerCommandPort.ExeuteCommand(true, _CommandInterfaceTXTextBox.Text, null);
      }
    }
  }
}

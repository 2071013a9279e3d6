/*
 * Partial code of the main window that backs several viewer tools: it copies logged commands back
 * for sending, keeps cursor statistics and a cursor profile trend, loads and saves factory
 * parameters, computes focus numbers, keeps temporal filter settings in sync, records captures to
 * files with optional motion gating, and sets up and exports a line profile. Many of these tools
 * read the same cursor fields (_CursorX, _CursorY, _CursorSize) and the same focus-area sizes, and
 * most take their data from GetDisplayedCapture or a TOFCapture passed in. Cursor statistics must
 * be started by RunCursorStatistics before UpdateCursorStatistics feeds frames into them, and
 * DisplayCursorStatistics then reads those same statistics objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Microsoft.Win32;
using WinForms = System.Windows.Forms;
using TOF3DLibrary;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Command_Interface_App_Support

        /// <summary>
        /// Double-clicking a logged line copies a transmitted command into the TX text box for
        /// editing, so "TX=&gt; get x&lt;CR&gt;&lt;LF&gt;" becomes "get x"; lines without the TX
        /// prefix are ignored.
        /// </summary>
        private void OnCommandInterfaceListBoxDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            int selectedItemIndex;
            string commandString;

            selectedItemIndex = _CommandInterfaceListBox.SelectedIndex;
            // SelectedIndex is -1 when no row is selected, which is also the state when the list
            // is empty.
            if (selectedItemIndex == -1)
            {
                //Nothing Selected
                return;
            }
            // Each list item is expected to be a TextBlock whose Text holds the logged line
            // exactly as shown.
            commandString = (_CommandInterfaceListBox.Items[selectedItemIndex] as TextBlock).Text;

            //Check if the string is a TX command
            if (commandString.StartsWith("TX=> ") == false)
            {
                //Not a TX command. Ignore.
                return;
            }

            // Replace removes every occurrence, not only the leading prefix or trailing markers,
            // so the same text inside the command body would also be removed.
            commandString = commandString.Replace("TX=> ", "");   //Strip beginning
            commandString = commandString.Replace("<CR>", "");    //Strip enging
            commandString = commandString.Replace("<LF>", "");    //Strip enging

            _CommandInterfaceTXTextBox.Text = commandString;
        }

        #endregion

        #region Cursor_Statistics_App_Support

        /// <summary>
        /// Pushes the stored profile settings into their controls; the unchecked handler later
        /// parses these text boxes back into the fields, so they must hold integer text.
        /// </summary>
        private void CursorStatisticsInitializer()
        {
            _CursorProfileAutoLimitsCheckBox.IsChecked = _CursorProfileAutoLimits;
            _CursorProfileSamplesTextBox.Text = _CursorProfileSamples.ToString();
            _CursorProfileMinimumTextBox.Text = _CursorProfileMinimum.ToString();
            _CursorProfileMaximumTextBox.Text = _CursorProfileMaximum.ToString();
        }

        /// <summary>
        /// Redraws the cursor profile graph from the shared _CursorProfileTrend, recomputing the
        /// vertical limits first when auto limits are on; with auto limits off the user's
        /// _CursorProfileMinimum and _CursorProfileMaximum are used unchanged.
        /// </summary>
        private void ReDisplayCursorProfile(DataSourceSelectionType dataSourceSelection, ValueSelectionType valueSelection)
        {
            bool shouldVerticalLineBeDisplayed;

            // Only radial distance and Z selections draw the vertical line; amplitude and any
            // other selection draw without it.
            shouldVerticalLineBeDisplayed = ((valueSelection == ValueSelectionType.DISTANCE_RADIAL) || (valueSelection == ValueSelectionType.POINT_Z));

            if (_CursorProfileAutoLimits == true)
            {
                int minLimit = 0;
                int maxLimit = 0;
                int scaleTo = 0;
                int profileBehavior = 0;

                // GetValueSpecificLimits supplies the allowed range, a scale target and a
                // behaviour code for the selected value, in engineering units when that display
                // mode is active; when it returns false the previous limits are kept and only the
                // redraw happens.
                if (GetValueSpecificLimits(valueSelection, (_UserDisplayMode == UserDisplayMode.ENGINEERING), ref minLimit, ref maxLimit, ref scaleTo, ref profileBehavior) == true)
                {
                    // The trend's observed minimum and maximum are fitted into the value-specific
                    // limits, and the results are written by ref straight into the shared profile
                    // limit fields.
                    AutoLimitsGenerator.GenerateLimits(Convert.ToInt32(_CursorProfileTrend.MinimumTrendValue), Convert.ToInt32(_CursorProfileTrend.MaximumTrendValue), minLimit, maxLimit, scaleTo, profileBehavior, ref _CursorProfileMinimum, ref _CursorProfileMaximum);
                    // The text boxes are refreshed so that, if auto limits are later switched off,
                    // the manual limits start from these values.
                    _CursorProfileMinimumTextBox.Text = _CursorProfileMinimum.ToString();
                    _CursorProfileMaximumTextBox.Text = _CursorProfileMaximum.ToString();
                }
            }

            _CursorProfileGraph.DrawData(_CursorProfileMinimum, _CursorProfileMaximum, _CursorProfileTrend, shouldVerticalLineBeDisplayed);
        }

        /// <summary>
        /// Gathers every valid pixel in a square window around the cursor into scratch buffers and
        /// adds them as one iteration to the amplitude, radial distance and Z statistics. The
        /// half-width is _CursorSize / 2 with integer division, so sizes 5 and 4 both give a
        /// half-width of 2 and a 5x5 window. Pixels outside the image are skipped, so a 5x5 window
        /// at cursor (0,0) has only 9 candidates.
        /// </summary>
        private void UpdateCursorStatistics(TOFCapture capture)
        {
            TOFPoint tofPoint = null;
            int sampleSize;

            // A cursor outside the image, including negative coordinates, adds nothing to any
            // statistics object for this frame.
            if ((_CursorX < 0) ||
                (_CursorX >= capture.ImageWidth))
            {
                return;
            }

            if ((_CursorY < 0) ||
                (_CursorY >= capture.ImageHeight))
            {
                return;
            }

            sampleSize = _CursorSize / 2;

            int ampIndex = 0;
            int distIndex = 0;
            int statsIndex = 0;

            // The buffers are reused for every frame and must be at least as long as the window
            // area; only the first ampIndex, distIndex or statsIndex entries are passed on.
            Array.Clear(_CursorStatisticsBufferAmplitude, 0, _CursorStatisticsBufferAmplitude.Length);
            Array.Clear(_CursorStatisticsBufferDistance, 0, _CursorStatisticsBufferDistance.Length);
            Array.Clear(_CursorStatisticsBufferZ, 0, _CursorStatisticsBufferZ.Length);

            for (int y = _CursorY - sampleSize; y <= (_CursorY + sampleSize); y++)
            {
                if ((y < 0) || (y >= capture.ImageHeight))
                {
                    //This sample is out of bounds. Skip it for the next
                    continue;
                }

                for (int x = _CursorX - sampleSize; x <= (_CursorX + sampleSize); x++)
                {
                    if ((x < 0) || (x >= capture.ImageWidth))
                    {
                        //This sample is out of bounds. Skip it for the next
                        continue;
                    }                    

                    // Points is indexed by row first and then by column.
                    tofPoint = capture.Points[y][x];

                    // Only the live raw and live filtered sources fill the buffers; any other
                    // source selection leaves every count at zero, so no iteration is added.
                    if (_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_RAW)
                    {
                        if (tofPoint.IsAmplitudeValid == true)
                        {
                            _CursorStatisticsBufferAmplitude[ampIndex] = tofPoint.Amplitude;
                            ampIndex++;
                        }

                        // Distance and Z share one validity flag, so distIndex and statsIndex
                        // always advance together and end with the same count.
                        if (tofPoint.IsDistanceValid == true)
                        {
                            _CursorStatisticsBufferDistance[distIndex] = tofPoint.Distance;
                            _CursorStatisticsBufferZ[statsIndex] = tofPoint.Z;
                            distIndex++;
                            statsIndex++;
                        }
                    }
                    else if (_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED)
                    {
                        if (tofPoint.IsFilteredAmplitudeValid == true)
                        {
                            _CursorStatisticsBufferAmplitude[ampIndex] = tofPoint.FilteredAmplitude;
                            ampIndex++;
                        }
                        
                        if (tofPoint.IsFilteredDistanceValid == true)
                        {
                            _CursorStatisticsBufferDistance[distIndex] = tofPoint.FilteredDistance;
                            _CursorStatisticsBufferZ[statsIndex] = tofPoint.FilteredZ;
                            distIndex++;
                            statsIndex++;
                        }
                    }
                }
            }

            // A window with no valid pixels for a value adds no iteration for that value, so fully
            // invalid frames do not use up samples.
            if (ampIndex > 0)
            {
                _CursorAmplitudeStats.AddIteration(_CursorStatisticsBufferAmplitude, ampIndex);
            }
            if (distIndex > 0)
            {
                _CursorDistanceStats.AddIteration(_CursorStatisticsBufferDistance, distIndex);
            }
            if (statsIndex > 0)
            {
                _CursorZStats.AddIteration(_CursorStatisticsBufferZ, statsIndex);
            }

            // Completion is judged from the amplitude statistics alone, and only a RUNNING state
            // moves to FINISHED; an IDLE state set by hiding the cursor stays IDLE.
            if ((_CursorAmplitudeStats.IsFinished == true) &&
                (_CursorStatsState == CursorStatisticsState.RUNNING))
            {
                _CursorStatsState = CursorStatisticsState.FINISHED;
            }
        }

        /// <summary>
        /// Computes the mean, minimum and maximum of the single value chosen by _ValueSelection
        /// over the same cursor window and pushes them into the profile trend. For included values
        /// 10, 20 and 30 the trend receives average 20, minimum 10 and maximum 30.
        /// </summary>
        private void UpdateCursorProfileStatistics(TOFCapture capture)
        {
            TOFPoint tofPoint = null;
            int sampleSize;
            double doubleValue;
            double doubleSum = 0;
            double profileMinimum = 0;
            double profileMaximum = 0;
            int samplesCounted = 0;
            double averageValue;
            bool doInclude;

            if ((_CursorX < 0) ||
                (_CursorX >= capture.ImageWidth))
            {
                return;
            }

            if ((_CursorY < 0) ||
                (_CursorY >= capture.ImageHeight))
            {
                return;
            }

            // The window uses the same half-width rule and edge clipping as
            // UpdateCursorStatistics, so both tools sample the same pixels.
            sampleSize = _CursorSize / 2;

            for (int y = _CursorY - sampleSize; y <= (_CursorY + sampleSize); y++)
            {
                if ((y < 0) || (y >= capture.ImageHeight))
                {
                    //This sample is out of bounds. Skip it for the next
                    continue;
                }

                for (int x = _CursorX - sampleSize; x <= (_CursorX + sampleSize); x++)
                {
                    if ((x < 0) || (x >= capture.ImageWidth))
                    {
                        //This sample is out of bounds. Skip it for the next
                        continue;
                    }

                    tofPoint = capture.Points[y][x];
                    // Both are reset for every pixel, so a pixel with no valid value for the
                    // current selection is left out rather than counted as zero.
                    doubleValue = 0;
                    doInclude = false;

                    // Raw selections use the unfiltered fields and validity flags; filtered
                    // selections use the filtered ones.
                    if (_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_RAW)
                    {
                        if (_ValueSelection == ValueSelectionType.AMPLITUDE)
                        {
                            if (tofPoint.IsAmplitudeValid == true)
                            {
                                doubleValue = tofPoint.Amplitude;
                                doInclude = true;
                            }
                        }
                        else if (_ValueSelection == ValueSelectionType.DISTANCE_RADIAL)
                        {
                            if (tofPoint.IsDistanceValid == true)
                            {
                                doubleValue = tofPoint.Distance;
                                doInclude = true;
                            }
                        }
                        else if (_ValueSelection == ValueSelectionType.POINT_Z)
                        {
                            if (tofPoint.IsDistanceValid == true)
                            {
                                doubleValue = tofPoint.Z;
                                doInclude = true;
                            }
                        }
                    }
                    else if (_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED)
                    {
                        if (_ValueSelection == ValueSelectionType.AMPLITUDE)
                        {
                            if (tofPoint.IsFilteredAmplitudeValid == true)
                            {
                                doubleValue = tofPoint.FilteredAmplitude;
                                doInclude = true;
                            }
                        }
                        // These checks are separate ifs rather than else-ifs, but the three
                        // selection values are distinct, so at most one of them matches.
                        if (_ValueSelection == ValueSelectionType.DISTANCE_RADIAL)
                        {
                            if (tofPoint.IsFilteredDistanceValid == true)
                            {
                                doubleValue = tofPoint.FilteredDistance;
                                doInclude = true;
                            }
                        }
                        if (_ValueSelection == ValueSelectionType.POINT_Z)
                        {
                            if (tofPoint.IsFilteredDistanceValid == true)
                            {
                                doubleValue = tofPoint.FilteredZ;
                                doInclude = true;
                            }
                        }
                    }

                    if (doInclude == true)
                    {
                        // The first included value seeds both extremes, so the initial zeros never
                        // take part in the minimum or maximum.
                        if (samplesCounted == 0)
                        {
                            profileMinimum = doubleValue;
                            profileMaximum = doubleValue;
                        }
                        else
                        {
                            if (doubleValue < profileMinimum)
                            {
                                profileMinimum = doubleValue;
                            }
                            if (doubleValue > profileMaximum)
                            {
                                profileMaximum = doubleValue;
                            }
                        }

                        doubleSum += doubleValue;
                        samplesCounted++;
                    }
                }
            }

            // When no pixel qualifies the trend is not updated, so it keeps its previous state
            // instead of receiving a zero.
            if (samplesCounted > 0)
            {
                averageValue = Convert.ToDouble(doubleSum) / Convert.ToDouble(samplesCounted);
                _CursorProfileTrend.Update(averageValue, profileMinimum, profileMaximum);
            }
        }

        /// <summary>
        /// Shows the statistics that match the current render mode: amplitude, radial distance or
        /// Z. Any other render mode leaves the displayed statistics as they were.
        /// </summary>
        private void DisplayCursorStatistics()
        {
            TOFStats cursorStatisticsObject = null;

            switch (_RenderSelection)
            {
                case RenderSelectionType.RENDER_AMPLITUDE:
                    cursorStatisticsObject = _CursorAmplitudeStats;
                    break;
                case RenderSelectionType.RENDER_DISTANCE_RADIAL:
                    cursorStatisticsObject = _CursorDistanceStats;
                    break;
                case RenderSelectionType.RENDER_DISTANCE_Z:
                    cursorStatisticsObject = _CursorZStats;
                    break;
                default:
                    return;     //Do not update the statistics
            }

            // While a run is in progress the display shows partial results with the count still
            // remaining; the standard deviation is only written once the run has finished.
            if (cursorStatisticsObject.IsRunning == true)
            {
                _2DImageViewCursorStatistics.SamplesRemaining = cursorStatisticsObject.ValuesRemaining;
                _2DImageViewCursorStatistics.Minimum = Convert.ToInt32(cursorStatisticsObject.Minimum);
                _2DImageViewCursorStatistics.Average = cursorStatisticsObject.Average;
                _2DImageViewCursorStatistics.Maximum = Convert.ToInt32(cursorStatisticsObject.Maximum);
                _2DImageViewCursorStatistics.Span = Convert.ToInt32(cursorStatisticsObject.Span);
                return;
            }
            
            // Statistics that are neither running nor finished leave the display untouched.
            if (cursorStatisticsObject.IsFinished == true)
            {
                _2DImageViewCursorStatistics.SamplesRemaining = 0;
                _2DImageViewCursorStatistics.Minimum = Convert.ToInt32(cursorStatisticsObject.Minimum);
                _2DImageViewCursorStatistics.Maximum = Convert.ToInt32(cursorStatisticsObject.Maximum);
                _2DImageViewCursorStatistics.Span = Convert.ToInt32(cursorStatisticsObject.Span);
                _2DImageViewCursorStatistics.Average = cursorStatisticsObject.Average;
                _2DImageViewCursorStatistics.StdDev = cursorStatisticsObject.StdDev;
            }
        }

        /// <summary>
        /// Starts a new statistics run with the sample count taken from the statistics control and
        /// a window area of _CursorSize squared, so a cursor size of 5 passes 25 to each object.
        /// All three objects start together, and the RUNNING state lets UpdateCursorStatistics mark
        /// the run finished later.
        /// </summary>
        private void RunCursorStatistics()
        {
            // Only negative coordinates are rejected here; positions past the image edge are
            // checked frame by frame in UpdateCursorStatistics.
            if ((_CursorX < 0) ||
                (_CursorY < 0))
            {
                return;
            }

            _CursorSamples = _2DImageViewCursorStatistics.SampleSize;
            _2DImageViewCursorStatistics.SetStatisticsStarted();
            _CursorAmplitudeStats.Start(_CursorSamples, _CursorSize * _CursorSize);
            _CursorDistanceStats.Start(_CursorSamples, _CursorSize * _CursorSize);
            _CursorZStats.Start(_CursorSamples, _CursorSize * _CursorSize);
            _CursorStatsState = CursorStatisticsState.RUNNING;
        }

        /// <summary>
        /// Hiding the cursor also sets the state to IDLE, so a run still in progress will not be
        /// marked FINISHED afterwards.
        /// </summary>
        private void HideStatisticsCursor()
        {
            _2DCursorParentGrid.Visibility = Visibility.Collapsed;
            _CursorStatsState = CursorStatisticsState.IDLE;
        }

        private void ShowStatisticsCursor()
        {
            _2DCursorParentGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Expanding the statistics panel makes the cursor visible; collapsing it leaves the cursor
        /// as it is.
        /// </summary>
        private void OnCursorStatisticsExpanderExpanded(object sender, RoutedEventArgs e)
        {
            ShowStatisticsCursor();
        }

        private void OnCursorStatisticsExpanderCollapsed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Turning auto limits on disables the limit boxes, since ReDisplayCursorProfile now writes
        /// them, and redraws at once with computed limits.
        /// </summary>
        private void OnCursorProfileAutoLimitsCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            _CursorProfileAutoLimits = true;
            _CursorProfileMaximumTextBox.IsEnabled = false;
            _CursorProfileMinimumTextBox.IsEnabled = false;
            ReDisplayCursorProfile(_DataSourceSelection, _ValueSelection);
        }

        /// <summary>
        /// Turning auto limits off takes the manual limits from whatever the boxes show at that
        /// moment, usually the last auto values; int.Parse throws a FormatException on text that is
        /// not an integer. No redraw happens here, so the next ReDisplayCursorProfile call applies
        /// them.
        /// </summary>
        private void OnCursorProfileAutoLimitsCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            _CursorProfileAutoLimits = false;
            _CursorProfileMaximumTextBox.IsEnabled = true;
            _CursorProfileMinimumTextBox.IsEnabled = true;
            _CursorProfileMinimum = int.Parse(_CursorProfileMinimumTextBox.Text);
            _CursorProfileMaximum = int.Parse(_CursorProfileMaximumTextBox.Text);
        }

        #endregion

        #region Fatory_App_Support

        private void FactoryParametersInitializer()
        {

        }

        /// <summary>
        /// The save command is sent only while the command port is connected; its boolean result is
        /// not used here.
        /// </summary>
        private void OnSaveFactorySettingsButtonClicked(object sender, RoutedEventArgs e)
        {
            if (_bannerCommandPort.IsConnected == true)
            {
                _bannerCommandPort.ExeuteCommand(true, "do savefactory", null);
            }
        }

        /// <summary>
        /// Loads the factory parameters at most once, first sending the password command when the
        /// port requires one. It returns true when the parameters were already loaded or the load
        /// was issued, and false only when the password command fails. The logging flag held on
        /// entry is put back on both exit paths after the commands have run.
        /// </summary>
        private bool AutoLoadFactoryParameters()
        {
            bool loggingInitState = _IsCommandInterfaceLoggingEnabled;
            
            if (_IsFactoryParametersLoaded == true)
            {
                //Already loaded. Just return;
                return true;
            }

            if (_bannerCommandPort.RequiresFactoryParametersPassword == true)
            {
                // A successful password command is remembered, so later calls skip it; a failed
                // one is retried on the next call.
                if (_IsFactoryParametersPasswordSet == false)
                {
                    _IsFactoryParametersPasswordSet = _bannerCommandPort.ExeuteCommand(true, "set password FACTORY_PASSWORD", null);
                    if (_IsFactoryParametersPasswordSet == false)
                    {
                        _IsCommandInterfaceLoggingEnabled = loggingInitState;
                        return false;
                    }
                }
            }

            //Auto load all factory parameters
            BannerCommandPort.GetAllFactoryParameters(60);
            _IsFactoryParametersLoaded = true;

            _IsCommandInterfaceLoggingEnabled = loggingInitState;
            return true;
        }

        #endregion

        #region Focus_Assist_Control_App_Support

        /// <summary>
        /// Shows the stored focus area sizes in their boxes, hides the MTF panel so the contrast
        /// panel is the one visible, and hides the focus overlay.
        /// </summary>
        private void FocusAssistInitializer()
        {
            //Populate box sizes
            _FocusAreaWidthTextBox.Text = _FocusAreaWidth.ToString();
            _FocusAreaHeightTextBox.Text = _FocusAreaHeight.ToString();
            _FocusAreaStepSizeTextBox.Text = _FocusAreaStepSize.ToString();

            _MTFFocusStackPanel.Visibility = Visibility.Collapsed;

            HideFocusAids();
        }

        /// <summary>
        /// "----" is the placeholder used throughout the focus tools for no value.
        /// </summary>
        private void HideFocusAids()
        {
            _FocusNumberTextBlock.Text = "----";
            _2DFocusAreaGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Draws the focus rectangle centred on the cursor with a 2-pixel border, so it is offset
        /// by 2 and grown by 4. For cursor (100,60) with a 20x10 area, x is 90 and y is 55, giving
        /// margin (88,53) and a 24x14 grid. It then recomputes the focus number.
        /// </summary>
        private void ShowFocusAids()
        {
            int x;
            int y;

            x = _CursorX - (_FocusAreaWidth / 2);
            y = _CursorY - (_FocusAreaHeight / 2);

            _2DFocusAreaGrid.Margin = new Thickness(x - 2, y - 2, 0, 0);
            _2DFocusAreaGrid.Width = _FocusAreaWidth + 4;
            _2DFocusAreaGrid.Height = _FocusAreaHeight + 4;
            _2DFocusAreaGrid.Visibility = Visibility.Visible;

            HandleFocusAreaChanged();
        }

        /// <summary>
        /// Saves the displayed capture as a .t3f file in a chosen folder, with a name built from
        /// the device ID and the distance, lens and mount text, all upper-cased. Device ID "ab12",
        /// distance "500", lens "l1" and mount "m2" give
        /// "AB12_FOCUS_DIST_500_LENS_L1_MOUNT_M2.t3f".
        /// </summary>
        private void OnSaveFocusImageButtonClicked(object sender, RoutedEventArgs e)
        {
            TOFCapture deleteMe = null;
            TOFFile tofFile = new TOFFile();
            string fileSelection = "";
            string fileName = "";
            string errorString = "";

            deleteMe = GetDisplayedCapture();
            // Without a displayed capture no folder dialog is shown.
            if (deleteMe == null)
            {
                return;
            }

            WinForms.FolderBrowserDialog dialog = new WinForms.FolderBrowserDialog();
            if (dialog.ShowDialog() != WinForms.DialogResult.OK)
            {
                return;
            }

            if (String.IsNullOrWhiteSpace(dialog.SelectedPath) == true)
            {
                return;
            }

            // The folder and file name are joined by string concatenation with a backslash, not by
            // Path.Combine.
            fileSelection = dialog.SelectedPath + "\\";

            fileName = fileSelection + deleteMe.SensorParameters.DeviceUniqueID.ToUpper() + "_";

            fileName = fileName + "FOCUS_";

            fileName = fileName + "DIST_" + _FocusDistanceTextBox.Text.ToUpper() + "_";

            fileName = fileName + "LENS_" + _FocusLensIDTextBox.Text.ToUpper() + "_";

            fileName = fileName + "MOUNT_" + _FocusMountIDTextBox.Text.ToUpper();

            fileName = fileName + ".t3f";

            tofFile.WriteSequenceFile(fileName, deleteMe, deleteMe.SensorParameters, _DisplayParameters, ref errorString);
        }

        /// <summary>
        /// Computes an MTF focus number over the focus rectangle through
        /// TOF3DInterface.MATLABComputeMTF and shows it to two decimals, or "----" when the call
        /// fails. Combo index 0 to 3 maps to 0, 90, 180 or 270 degrees, and any other index,
        /// including -1 for no selection, maps to 0.
        /// </summary>
        private void UpdateMTFFocusInfo(TOFCapture tofCapture, DataSourceSelectionType dataSourceSelection, ValueSelectionType valueSelectionType)
        {
            string errorString = "";
            float mtfValue = 0;
            // The plot choice is read before the checkbox is cleared below, so a requested plot
            // applies to this one computation only.
            bool displayPlot = Convert.ToBoolean(_MTFShowPlotsCheckBox.IsChecked);
            int direction = 0;

            switch (_MTFFocusDirectionComboBox.SelectedIndex)
            {
                case 0:
                    {
                        direction = 0;
                        break;
                    }
                case 1:
                    {
                        direction = 90;
                        break;
                    }
                case 2:
                    {
                        direction = 180;
                        break;
                    }
                case 3:
                    {
                        direction = 270;
                        break;
                    }
                default:
                    {
                        direction = 0;
                        break;
                    }
            }

            //Always disable plot display for the continuous update task
            _MTFShowPlotsCheckBox.IsChecked = false;

            int x;
            int y;
            // This is the top-left corner of the area, matching the overlay position in
            // ShowFocusAids, and it is passed along with the area's full width and height.
            x = _CursorX - (_FocusAreaWidth / 2);
            y = _CursorY - (_FocusAreaHeight / 2);

            if (TOF3DInterface.MATLABComputeMTF(tofCapture, x, y, _FocusAreaWidth, _FocusAreaHeight, direction, displayPlot, ref mtfValue, ref errorString) == true)
            {
                _FocusNumberTextBlock.Text = string.Format("{0:F2}", mtfValue);
            }
            else
            {
                _FocusNumberTextBlock.Text = "----";
            }
        }

        /// <summary>
        /// Computes a contrast focus value over the rectangle around the cursor and shows it with
        /// its minimum and maximum to one decimal, or "----" in all three boxes on failure. Integer
        /// halving means a width of 21 spans cursor-10 to cursor+10, and a width of 20 spans the
        /// same 21 columns.
        /// </summary>
        private void UpdateLinearFocusInfo(TOFCapture tofCapture, DataSourceSelectionType dataSourceSelection, ValueSelectionType valueSelectionType)
        {
            Single contrast = 0;
            Single contrastMinimum = 0;
            Single contrastMaximum = 0;

            int x0;
            int x1;
            int y0;
            int y1;
            x0 = _CursorX - (_FocusAreaWidth / 2);
            x1 = _CursorX + (_FocusAreaWidth / 2);
            y0 = _CursorY - (_FocusAreaHeight / 2);
            y1 = _CursorY + (_FocusAreaHeight / 2);

            // The filtered flag, the stored maximum values array and the current display flips are
            // all passed through, so the result follows the selected data source and the image
            // orientation.
            if (tofCapture.ComputeRectangularFocusValue(x0, y0, x1, y1, _FocusAreaStepSize, valueSelectionType, (dataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED), _FocusMaxValuesArray,
                                                        _DisplayParameters.HorizontalFlip,
                                                        _DisplayParameters.VerticalFlip,
                                                        ref contrast,
                                                        ref contrastMinimum,
                                                        ref contrastMaximum) == true)
            {
                _FocusNumberTextBlock.Text = string.Format("{0:F1}", contrast);
                _FocusContrastMinimumTextBox.Text = string.Format("{0:F1}", contrastMinimum);
                _FocusContrastMaximumTextBox.Text = string.Format("{0:F1}", contrastMaximum);
            }
            else
            {
                _FocusNumberTextBlock.Text = "----";
                _FocusContrastMinimumTextBox.Text = "----";
                _FocusContrastMaximumTextBox.Text = "----";
            }                
        }

        /// <summary>
        /// Selector index 0 runs the contrast method and index 1 runs MTF; any other index leaves
        /// the focus text unchanged.
        /// </summary>
        private void UpdateFocusInfo(TOFCapture tofCapture, DataSourceSelectionType dataSourceSelection, ValueSelectionType valueSelectionType)
        {
            if (_FocusAssistSelectorComboBox.SelectedIndex == 0)
            {
                UpdateLinearFocusInfo(tofCapture, dataSourceSelection, valueSelectionType);
            }
            else if (_FocusAssistSelectorComboBox.SelectedIndex == 1)
            {
                UpdateMTFFocusInfo(tofCapture, dataSourceSelection, valueSelectionType);
            }
        }

        /// <summary>
        /// Repositions the focus overlay the same way ShowFocusAids does and recomputes the focus
        /// value for the displayed capture. It does nothing while _CaptureList is empty and never
        /// changes the overlay's visibility.
        /// </summary>
        private void HandleFocusAreaChanged()
        {
            TOFCapture capture;
            int x;
            int y;

            if (_CaptureList.Count <= 0)
            {
                return;
            }

            x = _CursorX - (_FocusAreaWidth / 2);
            y = _CursorY - (_FocusAreaHeight / 2);

            _2DFocusAreaGrid.Margin = new Thickness(x - 2, y - 2, 0, 0);
            _2DFocusAreaGrid.Width = _FocusAreaWidth + 4;
            _2DFocusAreaGrid.Height = _FocusAreaHeight + 4;

            capture = GetDisplayedCapture();
            if (capture != null)
            {
                UpdateFocusInfo(capture, _DataSourceSelection, _ValueSelection);
            }
        }

        private void OnFocusAreaExpanderExpanded(object sender, RoutedEventArgs e)
        {
            ShowFocusAids();
        }

        private void OnFocusAreaExpanderCollapsed(object sender, RoutedEventArgs e)
        {
            HideFocusAids();
        }

        /// <summary>
        /// The null checks cover calls made before the named controls are assigned, which can
        /// happen while the window is still being built.
        /// </summary>
        private void OnFocusAssistSelectorComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_FocusAssistSelectorComboBox == null)
            {
                return;
            }

            if (_ContrastFocusStackPanel == null)
            {
                return;
            }

            if (_FocusAssistSelectorComboBox.SelectedIndex == 0)
            {
                _MTFFocusStackPanel.Visibility = Visibility.Collapsed;
                _ContrastFocusStackPanel.Visibility = Visibility.Visible;
            }
            else if (_FocusAssistSelectorComboBox.SelectedIndex == 1)
            {
                _ContrastFocusStackPanel.Visibility = Visibility.Collapsed;
                _MTFFocusStackPanel.Visibility = Visibility.Visible;
            }

            // Any change of method makes the overlay visible and recomputes the focus value, even
            // if the focus expander is collapsed.
            ShowFocusAids();
        }

        #endregion

        #region Image_Filters_App_Support

        /// <summary>
        /// Seeds the temporal filter control from the display parameters, then subscribes so that
        /// later edits flow back; because the handler is attached after the depth is assigned, that
        /// first assignment is not handled.
        /// </summary>
        private void ImageFiltersInitializer()
        {
            _2DTemporalFilterSettings.FilterDepth = _DisplayParameters.TemporalFilteringDepth;

            _2DTemporalFilterSettings.PropertyChanged += On2DTemporalFilterSettingsPropertyChanged;
        }

        /// <summary>
        /// Copies the changed filter depth or enabled flag into the shared display parameters;
        /// other property names are ignored.
        /// </summary>
        private void On2DTemporalFilterSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared case-insensitively.
            if (e.PropertyName.ToUpper() == "FILTERDEPTH")
            {
                _DisplayParameters.TemporalFilteringDepth = _2DTemporalFilterSettings.FilterDepth;
            }
            else if (e.PropertyName.ToUpper() == "FILTERENABLED")
            {
                _DisplayParameters.TemporalFilteringEnabled = _2DTemporalFilterSettings.FilterEnabled;
            }
        }

        #endregion

        #region Image_Recorder_App_Support

        /// <summary>
        /// Hides the recorder and wires its two buttons; each call adds another handler to each
        /// button, so this should run only once.
        /// </summary>
        private void ImageRecorderInitializer()
        {
            _ImageRecorderUserControl.Visibility = Visibility.Collapsed;

            _ImageRecorderUserControl._ImageRecorderSelectPathButton.Click += OnImageRecorderSelectPathButtonClick;
            _ImageRecorderUserControl._ImageRecorderStartStopButton.Click += OnImageRecorderStartStopButtonClick;
        }

        /// <summary>
        /// Toggles recording: a running recorder goes idle, and an idle one goes active.
        /// </summary>
        private void OnImageRecorderStartStopButtonClick(object sender, RoutedEventArgs e)
        {
            if (_ImageRecorderUserControl.IsRecording == true)
            {
                _ImageRecorderUserControl.SetIdleState();
                return;
            }

            _ImageRecorderUserControl.SetActiveState();
        }

        /// <summary>
        /// The dialog opens at the capture output path, and the chosen folder goes into the
        /// recorder's own path box; a cancelled dialog or a blank path changes nothing.
        /// </summary>
        private void OnImageRecorderSelectPathButtonClick(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog folderDialog = new WinForms.FolderBrowserDialog();
            folderDialog.SelectedPath = _CaptureOutputPathTextBox.Text;
            if (folderDialog.ShowDialog() == WinForms.DialogResult.OK)
            {
                if (String.IsNullOrWhiteSpace(folderDialog.SelectedPath) == false)
                {
                   _ImageRecorderUserControl._ImageRecorderPathTextBox.Text = folderDialog.SelectedPath; 
                }
            }
        }

        /// <summary>
        /// Called with a list whose last entry is the newest frame; earlier entries are lead-in
        /// frames. The method writes either the newest frame alone or the whole list, after
        /// optional motion gating, numbering files from RecordingIndex. It returns false only when
        /// a file write fails, and true otherwise, including when a frame is skipped or recording
        /// has ended.
        /// </summary>
        private bool ImageRecorderSaveImage(List<TOFCapture> leadInList, TOFParameters sensorParameters, DisplayParameters displayParameters)
        {
            // The list must hold at least one capture, because the newest one is read before any
            // other check.
            TOFCapture projectedTOFCapture = leadInList[leadInList.Count - 1];
            string filenameWithPath;
            string errorString = "";
            int leadInListStart;
            bool useImpliedImage = false;

            // Recording that is off, or already past its ending number, is put into the idle state
            // and reported as a success.
            if ((_ImageRecorderUserControl.IsRecording == false) ||
                (_ImageRecorderUserControl.RecordingIndex > _ImageRecorderUserControl.EndingNumber))
            {
                _ImageRecorderUserControl.SetIdleState();
                return true;
            }

            // A motion detect index of 0 turns gating off; 1, 2 and 3 compare amplitude, radial
            // distance or Z, preferring corrected data over raw data.
            if (_ImageRecorderUserControl.MotionDetectIndex > 0)
            {
                short[] motionChannel = null;
                int motionCount = 0;
                short motionObjX = 0;
                short motionObjY = 0;

                // The reference array is resized to width times height, and a new array is
                // zero-filled, so on the first comparison every pixel with a positive value counts
                // as changed.
                if (_ImageRecorderUserControl.MotionDetectionArray == null)
                {
                    _ImageRecorderUserControl.MotionDetectionArray = new Int16[(int)(projectedTOFCapture.ImageWidth * projectedTOFCapture.ImageHeight)];
                }
                else if (_ImageRecorderUserControl.MotionDetectionArray.Length != (projectedTOFCapture.ImageWidth * projectedTOFCapture.ImageHeight))
                {
                    _ImageRecorderUserControl.MotionDetectionArray = new Int16[(int)(projectedTOFCapture.ImageWidth * projectedTOFCapture.ImageHeight)];
                }

                if (_ImageRecorderUserControl.MotionDetectIndex == 1)
                {
                    //Amplitude

                    if (projectedTOFCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) == true)
                    {
                        motionChannel = projectedTOFCapture.FilteredAmplitudes;
                    }
                    else if (projectedTOFCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES) == true)
                    {
                        motionChannel = projectedTOFCapture.RawAmplitudes;
                    }
                }
                else if (_ImageRecorderUserControl.MotionDetectIndex == 2)
                {
                    //Distance

                    if (projectedTOFCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES) == true)
                    {
                        motionChannel = projectedTOFCapture.FilteredDistancesMM;
                    }
                    else if (projectedTOFCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES) == true)
                    {
                        motionChannel = projectedTOFCapture.RawDistancesMM;
                    }
                }
                else if (_ImageRecorderUserControl.MotionDetectIndex == 3)
                {
                    //Z

                    if (projectedTOFCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true)
                    {
                        motionChannel = projectedTOFCapture.FilteredZsMM;
                    }
                    else if (projectedTOFCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs) == true)
                    {
                        motionChannel = projectedTOFCapture.RawZsMM;
                    }
                }

                // When none of the wanted data sets is present, motionChannel stays null and the
                // frame is saved without a motion test.
                if (motionChannel != null)
                {
                    // During the lead-out count every frame is saved, and the reference follows
                    // each one, so the next comparison is against the latest frame.
                    if (_ImageRecorderUserControl.MotionDetectLeadOutRemaining > 0)
                    {
                        _ImageRecorderUserControl.MotionDetectLeadOutRemaining--;

                        //Current data is currently defined as adequately interesting
                        //Lead Out Mode is enabled. Track this data so the subsequent frames
                        //can be compare in the next check.
                        Array.Copy(motionChannel, _ImageRecorderUserControl.MotionDetectionArray, motionChannel.Length);
                    }
                    else
                    {
                        // A pixel counts as changed when it is valid, meaning above zero, in only
                        // one of the two frames, or valid in both with a difference above the
                        // threshold. With a threshold of 50, 1000 against 1040 does not count,
                        // 1000 against 1060 does, and 0 against 300 does.
                        for (int offset = 0; offset < motionChannel.Length; offset++)
                        {
                            motionObjX = motionChannel[offset];
                            motionObjY = _ImageRecorderUserControl.MotionDetectionArray[offset];

                            //Assume for now the object is the same in both frames.
                            //Find if there is a delta between the two objects.
                            if (motionObjX > 0)
                            {
                                if (motionObjY <= 0)
                                {
                                    //Found invalid pixel.  Pixel invalidated between the
                                    //last saved and current frame.
                                    motionCount++;
                                }
                                else if (Math.Abs(motionObjX - motionObjY) > _ImageRecorderUserControl.MotionDetectThreshold)
                                {
                                    //Found a single pixel jump greater than threshold                            
                                    motionCount++;
                                }
                            }
                            else if (motionObjY > 0)
                            {
                                //Found invalid pixel.  Pixel validated between the
                                //last saved and current frame.
                                motionCount++;
                            }
                        }
                        
                        // The frame is skipped unless the changed count exceeds the given
                        // percentage of all pixels. For 76800 pixels at 1 percent the limit is
                        // 768, so 768 changed pixels are skipped and 769 are saved.
                        if (motionCount <= Convert.ToInt32(motionChannel.Length * _ImageRecorderUserControl.MotionDetectPercentage / 100.0))
                        {
                            //This is not a saveable frame.
                            return true;
                        }

                        //This is a savable frame. Store this frame for comparsion
                        //against the subsequent frames
                        Array.Copy(motionChannel, _ImageRecorderUserControl.MotionDetectionArray, motionChannel.Length);

                        //Prepare to start the Lead Out countdown
                        _ImageRecorderUserControl.MotionDetectLeadOutRemaining = _ImageRecorderUserControl.MotionDetectLeadOut;

                        //Prepare to include the lead in frames
                        if (_ImageRecorderUserControl.MotionDetectLeadIn > 0)
                        {
                            // A motion trigger with lead-in enabled makes the whole list be
                            // written, so the frames leading up to the motion are kept.
                            useImpliedImage = true;
                        }
                    }
                }
            }

            //Output as many files back as requested. We don't need to re-apply the motion filters.
            leadInListStart = leadInList.Count - 1;
            if (useImpliedImage == true)
            {
                //Save the total buffer of images we have starting
                //at the earliest entry we have
                leadInListStart = 0;
            }

            // Every file written advances RecordingIndex by StepNumberBy, so lead-in frames and
            // the newest frame take consecutive indexes.
            for (int index = leadInListStart; index < leadInList.Count; index++)
            {
                projectedTOFCapture = leadInList[index];

                // Names follow [serial_]prefix[Fframe_]index.t3f; with serial "S1", prefix "run",
                // frame 123, a padding format of "{0:D4}" and index 7, the name is
                // "S1_runF000123_0007.t3f".
                filenameWithPath = _ImageRecorderUserControl.TargetPath + "\\";

                if (_ImageRecorderUserControl.IncludeSerialNumbers == true)
                {
                    filenameWithPath = filenameWithPath + projectedTOFCapture.SensorParameters.SerialNumber;
                    filenameWithPath = filenameWithPath + "_";
                }

                filenameWithPath = filenameWithPath + _ImageRecorderUserControl.TargetFilePrefix;

                if (_ImageRecorderUserControl.IncludeFrameNumbers == true)
                {
                    filenameWithPath = filenameWithPath + String.Format("F{0:D06}", projectedTOFCapture.FrameNumber);
                    filenameWithPath = filenameWithPath + "_";
                }

                filenameWithPath = filenameWithPath + String.Format(_ImageRecorderUserControl.NumberPaddingFormater, _ImageRecorderUserControl.RecordingIndex);

                filenameWithPath = filenameWithPath + ".t3f";

                //Circular enforcement
                if (_ImageRecorderUserControl.Circular == true)
                {
                    // Circular mode first deletes any file in the target folder with the same
                    // serial, prefix and index, with the frame number replaced by a wildcard, so a
                    // file from an earlier lap at this index is removed even though its frame
                    // number differs.
                    string deleteFilesList;

                    deleteFilesList = "";

                    if (_ImageRecorderUserControl.IncludeSerialNumbers == true)
                    {
                        deleteFilesList += projectedTOFCapture.SensorParameters.SerialNumber;
                        deleteFilesList += "_";
                    }

                    deleteFilesList += _ImageRecorderUserControl.TargetFilePrefix;

                    if (_ImageRecorderUserControl.IncludeFrameNumbers == true)
                    {
                        deleteFilesList += "*";
                        deleteFilesList += "_";
                    }

                    deleteFilesList += String.Format(_ImageRecorderUserControl.NumberPaddingFormater, _ImageRecorderUserControl.RecordingIndex);

                    deleteFilesList += ".t3f";

                    //Implicit delete any files in the target path matching the current request
                    System.IO.Directory.GetFiles(_ImageRecorderUserControl.TargetPath, deleteFilesList, System.IO.SearchOption.TopDirectoryOnly).ToList().ForEach(System.IO.File.Delete);
                }

                // A failed write stops recording and returns false at once, so later frames in the
                // list are not written.
                if (_ImageRecorderUserControl.TOFFileWriter.WriteSequenceFile(filenameWithPath, projectedTOFCapture, sensorParameters, displayParameters, ref errorString) == false)
                {
                    _ImageRecorderUserControl.SetIdleState();
                    return false;
                }

                _ImageRecorderUserControl.RecordedEntries++;

                //Record the additional data if a file is provided
                if (_ImageRecorderUserControl.DataFileStreamWriter != null)
                {
                    // Each CSV row holds the entry count, the recording index, five empty fields,
                    // the focus number text and the boresight DX and DY text, ending with a comma.
                    string recordLine = 
                        (_ImageRecorderUserControl.RecordedEntries).ToString() + "," +
                        (_ImageRecorderUserControl.RecordingIndex).ToString() + "," +
                        ",,,,," +
                        _FocusNumberTextBlock.Text + "," +
                        _BoresightCentroidDXTextBox.Text + "," +
                        _BoresightCentroidDYTextBox.Text + ",";

                    // The writer is flushed after every row, so the data file stays current while
                    // recording runs.
                    _ImageRecorderUserControl.DataFileStreamWriter.WriteLine(recordLine);
                    _ImageRecorderUserControl.DataFileStreamWriter.Flush();
                }

                //Update Progress Bar
                _ImageRecorderUserControl._ImageRecorderProgressBar.Value = _ImageRecorderUserControl.RecordingIndex;

                //Prepare for the next index (if possible)
                _ImageRecorderUserControl.RecordingIndex += _ImageRecorderUserControl.StepNumberBy;
                // Past the ending number, circular mode wraps to the starting number, and
                // otherwise the recorder shows the end value and goes idle; either way it returns
                // at once, leaving the rest of the list unwritten. With start 1, end 10 and step 3
                // the indexes run 1, 4, 7, 10 and then wrap from 13 back to 1.
                if (_ImageRecorderUserControl.RecordingIndex > _ImageRecorderUserControl.EndingNumber)
                {
                    if (_ImageRecorderUserControl.Circular == true)
                    {
                        _ImageRecorderUserControl.RecordingIndex = _ImageRecorderUserControl.StartingNumber;
                    }
                    else
                    {
                        _ImageRecorderUserControl._ImageRecorderProgressBar.Value = _ImageRecorderUserControl.EndingNumber;     //Final Update
                        _ImageRecorderUserControl.SetIdleState(); //Stop capturing the stream
                    }

                    return true;
                }
            }

            return true;
        }

        #endregion

        #region Line_Profile_App_Support

        /// <summary>
        /// Sets default line profile end points at (80,120) and (160,90), loads the graph limits
        /// from saved settings into the boxes, and subscribes to the graph's property and canvas
        /// size changes.
        /// </summary>
        private void LineProfileInitializer()
        {
            _TOFProfileStartPoint.X = 80;
            _TOFProfileStartPoint.Y = 120;
            _TOFProfileEndPoint.X = 160;
            _TOFProfileEndPoint.Y = 90;

            _TOFProfile.Initialize(_TOFProfileStartPoint, _TOFProfileEndPoint);

            _AutoRangeCheckBox.IsChecked = _ProfileGraphAutoLimitEnable;

            _ProfileGraphDataMinValue = Properties.Settings.Default.LineProfileGraphMin;
            _ProfileGraphDataMaxValue = Properties.Settings.Default.LineProfileGraphMax;

            _ProfileGraphDataMinTextBox.Text = _ProfileGraphDataMinValue.ToString();
            _ProfileGraphDataMaxTextBox.Text = _ProfileGraphDataMaxValue.ToString();

            _LineProfileGraph.PropertyChanged += OnLineProfileGraphPropertyChanged;
            _LineProfileGraph._GraphContentCanvas.SizeChanged += OnLineProfileGraphSizeChanged;
        }

        /// <summary>
        /// Asks for a CSV path and exports the line profile of the displayed capture, passing the
        /// filtered-source choice, the display flips, the value -32000 and whether the capture has
        /// DCS frames.
        /// </summary>
        private void _ExportProfileButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = null;
            TOFCapture tofCapture = null;

            //Shouldn't be possible to click this button when data is unavailable... but just in case.
            tofCapture = GetDisplayedCapture();
            if (tofCapture == null)
            {
                return;
            }

            saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = "bin"; //Dummy extension because the file types are mutually exclusive <_<
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.CheckFileExists = false;
            saveFileDialog.CheckPathExists = false;
            saveFileDialog.Filter = "CSV File|*.csv";
            // ShowDialog returns false when the dialog is cancelled, and nothing is exported.
            if (saveFileDialog.ShowDialog() == false)
            {
                return;
            }

            _TOFProfile.ExportProfile(saveFileDialog.FileName, tofCapture, (_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED), _DisplayParameters.HorizontalFlip, _DisplayParameters.VerticalFlip, -32000, tofCapture.HasDCSFrames);
        }

        #endregion
    }
}

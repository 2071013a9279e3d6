/*
 * Keeps the window's parameter controls and its 2D image view in step with user input. Choosing a
 * sensor swaps the display parameters, copies that sensor's parameters into the text boxes, and
 * shows or collapses the panels it supports. Choosing a data source updates _DataSourceSelection
 * and re-renders the view. The Send methods each read one slider and pass its value to a command
 * port, and the preview-input handlers check, before a keystroke's text lands, whether the
 * resulting text still parses. Zooming runs from the mouse wheel through the zoom slider to
 * UpdateZoomValue; the scroll-changed handler then shifts the offsets so the point under the
 * mouse, or the old viewport centre, stays put, and clicks on the image move the crosshair cursor
 * and its statistics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TOFViewer
{
  public partial class MainWindow : Window
    {

        /// <summary>
        /// Copies the six depth-filter limits from the given parameters into their text boxes and
        /// sets whether the user may edit them. It raises _PipelineInputsChanged on every call,
        /// even when no value differs from what the boxes already held.
        /// </summary>
        private void PipelineParametersToUserControls(TOF3DLibrary.TOFParameters sensorParameters, bool isEnabled)
        {
            _FilteredAmplitudeMinimumTextBox.Text = sensorParameters.AmplitudeMinimum.ToString();
            _FilteredAmplitudeMaximumTextBox.Text = sensorParameters.AmplitudeMaximum.ToString();
            _FilteredDistanceMinimumTextBox.Text = sensorParameters.DistanceMinimumMM.ToString();
            _FilteredDistanceMaximumTextBox.Text = sensorParameters.DistanceMaximumMM.ToString();
            _FilteredZMinimumTextBox.Text = sensorParameters.ZMinimumMM.ToString();
            _FilteredZMaximumTextBox.Text = sensorParameters.ZMaximumMM.ToString();
            // Editing is all or nothing: either all six boxes are enabled or none of them are.
            _FilteredAmplitudeMinimumTextBox.IsEnabled = isEnabled;
            _FilteredAmplitudeMaximumTextBox.IsEnabled = isEnabled;
            _FilteredDistanceMinimumTextBox.IsEnabled = isEnabled;
            _FilteredDistanceMaximumTextBox.IsEnabled = isEnabled;
            _FilteredZMinimumTextBox.IsEnabled = isEnabled;
            _FilteredZMaximumTextBox.IsEnabled = isEnabled;
            _PipelineInputsChanged = true;
        }

        /// <summary>
        /// Event Handler for New Sensor Selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSensorSelectorComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With nothing selected there is no sensor name to switch on, so the panels keep their
            // current state.
            if (_SensorSelectorComboBox.SelectedItem == null)
            {
                return;
            }

            // The panels below are named elements of the window. Returning while the host-address
            // panel is still null keeps the handler from touching them before they exist, which
            // can happen while the window's controls are still being created.
            if (_HostIPAddressStackPanel == null)
            {
                return;
            }

            // Each item is a ListBoxItem whose Content is the sensor name, and that exact string
            // picks one case below. A name that matches no case falls to default and changes
            // nothing, so the previous display parameters and panel layout remain.
            string sensorName = (_SensorSelectorComboBox.SelectedItem as ListBoxItem).Content as string;
            switch (sensorName)
            {
                case "TOFGard":
                    {
                        // Each case follows the same order: swap in that sensor's display
                        // parameters, load its static TofParameters into the general controls,
                        // fill the depth-filter boxes, then set panel visibility.
                        _DisplayParameters = _TOFGardDisplayParameters;

                        SensorParametersToUserControls(TOF3DLibrary.TOFGuardCapture.TofParameters);
                        // Depth Filter
                        PipelineParametersToUserControls(TOF3DLibrary.TOFGuardCapture.TofParameters, false);
                        // Disable some controls for this particular sensor
                        // (not all controls have parameters supported on all camera models)
                        _HostIPAddressStackPanel.Visibility = Visibility.Visible;
                        // Of the cases that set the host-address panel, this is the only one that
                        // makes it visible; every other optional panel listed here is collapsed.
                        _ModuleFrequencyStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerModeStackPanel.Visibility = Visibility.Collapsed;
                        _FPSStackPanel.Visibility = Visibility.Collapsed;
                        _IlluminationPowerPercentStackPanel.Visibility = Visibility.Collapsed;
                        _IlluminationPowerStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerDelayStackPanel.Visibility = Visibility.Collapsed;
                        _AdvancedPipelineParametersExpander.Visibility = Visibility.Collapsed;
                        _FrameOutputModeStackPanel.Visibility = Visibility.Collapsed;
                        _LastResponseStackPanel.Visibility = Visibility.Collapsed;
                        _SensorMountingStackPanel.Visibility = Visibility.Collapsed;
                        _DiscreteOutputPolarityStackPanel.Visibility = Visibility.Collapsed;

                        break;
                    }
                case "zenneTra 03D302":
                    {
                        // This case keeps the filter boxes locked and collapses every optional
                        // panel, including the host-address panel.
                        _DisplayParameters = _zenneTraO3D302DisplayParameters;

                        SensorParametersToUserControls(TOF3DLibrary.zenneTraCapture.TofParameters);
                        // Depth Filter
                        PipelineParametersToUserControls(TOF3DLibrary.zenneTraCapture.TofParameters, false);
                        // Disable some controls for this particular sensor
                        // (not all controls have parameters supported on all camera models)
                        _HostIPAddressStackPanel.Visibility = Visibility.Collapsed;
                        _ModuleFrequencyStackPanel.Visibility = Visibility.Collapsed;
                        _FPSStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerModeStackPanel.Visibility = Visibility.Collapsed;
                        _IlluminationPowerPercentStackPanel.Visibility = Visibility.Collapsed;
                        _IlluminationPowerStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerDelayStackPanel.Visibility = Visibility.Collapsed;
                        _FrameOutputModeStackPanel.Visibility = Visibility.Collapsed;
                        _LastResponseStackPanel.Visibility = Visibility.Collapsed;
                        _AdvancedPipelineParametersExpander.Visibility = Visibility.Collapsed;
                        _SensorMountingStackPanel.Visibility = Visibility.Collapsed;
                        _DiscreteOutputPolarityStackPanel.Visibility = Visibility.Collapsed;

                        break;
                    }
                case "zenneTra 03X1xx":
                    {
                        // The panel layout is identical to the previous case; only the display
                        // parameters and the parameter source differ.
                        _DisplayParameters = _zenneTraO3X1xxDisplayParameters;

                        SensorParametersToUserControls(TOF3DLibrary.zenneTraO3X1xxCapture.TofParameters);
                        // Depth Filter
                        PipelineParametersToUserControls(TOF3DLibrary.zenneTraO3X1xxCapture.TofParameters, false);
                        // Disable some controls for this particular sensor
                        // (not all controls have parameters supported on all camera models)
                        _HostIPAddressStackPanel.Visibility = Visibility.Collapsed;
                        _ModuleFrequencyStackPanel.Visibility = Visibility.Collapsed;
                        _FPSStackPanel.Visibility = Visibility.Collapsed;
                        _IlluminationPowerPercentStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerModeStackPanel.Visibility = Visibility.Collapsed;
                        _IlluminationPowerStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerDelayStackPanel.Visibility = Visibility.Collapsed;
                        _FrameOutputModeStackPanel.Visibility = Visibility.Collapsed;
                        _LastResponseStackPanel.Visibility = Visibility.Collapsed;
                        _AdvancedPipelineParametersExpander.Visibility = Visibility.Collapsed;
                        _SensorMountingStackPanel.Visibility = Visibility.Collapsed;
                        _DiscreteOutputPolarityStackPanel.Visibility = Visibility.Collapsed;

                        break;
                    }
                case "Sick Visionary-T":
                    {
                        // Again every optional panel is collapsed and the filter boxes are
                        // read-only.
                        _DisplayParameters = _SickVisionaryTDisplayParameters;

                        SensorParametersToUserControls(TOF3DLibrary.SickCapture.TofParameters);
                        // Depth Filter
                        PipelineParametersToUserControls(TOF3DLibrary.SickCapture.TofParameters, false);

                        // Disable some controls for this particular sensor
                        // (not all controls have parameters supported on all camera models)
                        _HostIPAddressStackPanel.Visibility = Visibility.Collapsed;
                        _ModuleFrequencyStackPanel.Visibility = Visibility.Collapsed;
                        _FPSStackPanel.Visibility = Visibility.Collapsed;
                        _IlluminationPowerPercentStackPanel.Visibility = Visibility.Collapsed;
                        _IlluminationPowerStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerDelayStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerModeStackPanel.Visibility = Visibility.Collapsed;
                        _FrameOutputModeStackPanel.Visibility = Visibility.Collapsed;
                        _LastResponseStackPanel.Visibility = Visibility.Collapsed;
                        _AdvancedPipelineParametersExpander.Visibility = Visibility.Collapsed;
                        _SensorMountingStackPanel.Visibility = Visibility.Collapsed;
                        _DiscreteOutputPolarityStackPanel.Visibility = Visibility.Collapsed;

                        break;
                    }
                case "Banner Demo":
                    {
                        // This is the only case that passes true to
                        // PipelineParametersToUserControls, so the six depth-filter boxes are
                        // editable only for this selection.
                        _DisplayParameters = _MelexisDisplayParameters;

                        SensorParametersToUserControls(TOF3DLibrary.MelexisCapture.TofParameters);
                        // Depth Filter
                        PipelineParametersToUserControls(TOF3DLibrary.MelexisCapture.TofParameters, true);
                        // Shows the frequency, frame rate, both illumination power panels and
                        // trigger mode. This case does not set the host-address panel, so it keeps
                        // whatever visibility the previous selection gave it.
                        _ModuleFrequencyStackPanel.Visibility = Visibility.Visible;
                        _FPSStackPanel.Visibility = Visibility.Visible;
                        _IlluminationPowerPercentStackPanel.Visibility = Visibility.Visible;
                        _IlluminationPowerStackPanel.Visibility = Visibility.Visible;
                        _TriggerDelayStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerModeStackPanel.Visibility = Visibility.Visible;
                        _FrameOutputModeStackPanel.Visibility = Visibility.Collapsed;
                        _LastResponseStackPanel.Visibility = Visibility.Collapsed;
                        _AdvancedPipelineParametersExpander.Visibility = Visibility.Collapsed;
                        _SensorMountingStackPanel.Visibility = Visibility.Collapsed;
                        _DiscreteOutputPolarityStackPanel.Visibility = Visibility.Collapsed;

                        break;
                    }
                case "Banner Sensor":
                    {
                        // Shows the frequency, power percent, trigger delay, trigger mode, frame
                        // output mode and last-response panels.
                        _DisplayParameters = _BannerDisplayParameters;

                        SensorParametersToUserControls(TOF3DLibrary.BannerCapture.TofParameters);
                        // Depth Filter
                        PipelineParametersToUserControls(TOF3DLibrary.BannerCapture.TofParameters, false);

                        // Disable some controls for this particular sensor
                        // (not all controls have parameters supported on all camera models)
                        _HostIPAddressStackPanel.Visibility = Visibility.Collapsed;
                        _ModuleFrequencyStackPanel.Visibility = Visibility.Visible;
                        _FPSStackPanel.Visibility = Visibility.Collapsed;
                        _IlluminationPowerPercentStackPanel.Visibility = Visibility.Visible;
                        _IlluminationPowerStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerDelayStackPanel.Visibility = Visibility.Visible;
                        _TriggerModeStackPanel.Visibility = Visibility.Visible;
                        _FrameOutputModeStackPanel.Visibility = Visibility.Visible;
                        _LastResponseStackPanel.Visibility = Visibility.Visible;
                        _AdvancedPipelineParametersExpander.Visibility = Visibility.Collapsed;
                        // Only this case changes the maintenance expander, so once it is collapsed
                        // here, choosing another sensor leaves it collapsed.
                        _SensorMaintenanceExpander.Visibility = Visibility.Collapsed;
                        _SensorMountingStackPanel.Visibility = Visibility.Collapsed;
                        _DiscreteOutputPolarityStackPanel.Visibility = Visibility.Collapsed;

                        break;
                    }
                case "Benewake CE30-C":
                    {
                        // Shows the frequency, power percent, frame output mode and last-response
                        // panels, but unlike the previous case keeps trigger delay and trigger
                        // mode collapsed.
                        _DisplayParameters = _BenewakeDisplayParameters;

                        SensorParametersToUserControls(TOF3DLibrary.BenewakeCapture.TofParameters);
                        // Depth Filter
                        PipelineParametersToUserControls(TOF3DLibrary.BenewakeCapture.TofParameters, false);

                        // Disable some controls for this particular sensor
                        // (not all controls have parameters supported on all camera models)
                        _HostIPAddressStackPanel.Visibility = Visibility.Collapsed;
                        _ModuleFrequencyStackPanel.Visibility = Visibility.Visible;
                        _FPSStackPanel.Visibility = Visibility.Collapsed;
                        _IlluminationPowerPercentStackPanel.Visibility = Visibility.Visible;
                        _IlluminationPowerStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerDelayStackPanel.Visibility = Visibility.Collapsed;
                        _TriggerModeStackPanel.Visibility = Visibility.Collapsed;
                        _FrameOutputModeStackPanel.Visibility = Visibility.Visible;
                        _LastResponseStackPanel.Visibility = Visibility.Visible;
                        _AdvancedPipelineParametersExpander.Visibility = Visibility.Collapsed;
                        _SensorMountingStackPanel.Visibility = Visibility.Collapsed;
                        _DiscreteOutputPolarityStackPanel.Visibility = Visibility.Collapsed;

                        break;
                    }

                // An unrecognised sensor name is ignored.
                default:
                    break;
            }
        }

        /// <summary>
        /// Event Handler for New Accumulation Source Selected
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void OnTeachDataSourceComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Discards the accumulated teach background on every selection change, so background
            // gathered from the old source is not kept once the source changes.
            _TeachBackground = null; // force

            // Index 0 selects raw live data and index 1 filtered live data. Any other index,
            // including -1 when nothing is selected, falls back to raw.
            switch (_TeachDataSourceComboBox.SelectedIndex)
            {
                case 0:
                    {
                        _TeachDataSource = DataSourceSelectionType.DATA_SOURCE_LIVE_RAW;
                        break;
                    }
                case 1:
                    {
                        _TeachDataSource = DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED;
                        break;
                    }
                default:
                    {
                        _TeachDataSource = DataSourceSelectionType.DATA_SOURCE_LIVE_RAW;
                        break;
                    }
            }
        }

        /// <summary>
        /// Event Listener for Source Selection Combo Box
        /// </summary>
        /// <param name="sender">Combo Box that responds to Source Selection</param>
        /// <param name="e">Event arguments (unused here)</param>
        private void OnSourceControlComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This guard, the null-selection check and the grid check below all stop the handler
            // when it fires before the window's named elements exist or while nothing is selected.
            if (_SourceSelectionComboBox == null)
            {
                return;
            }

            if (_SourceSelectionComboBox.SelectedItem == null)
            {
                return;
            }

            // Items are plain strings compared against the DATA_SOURCE_SELECTION_TEXT constants;
            // an item that is not a string yields null here.
            string inputText = (_SourceSelectionComboBox.SelectedItem as string);

            if (_VolumeDisplayGrid == null || _2DDisplayGrid == null)
            {
                return;
            }

            // Text that matches no constant leaves _DataSourceSelection as it was, but the view is
            // still re-rendered below.
            switch (inputText)
            {
                case DATA_SOURCE_SELECTION_TEXT_LIVE_CORRECTED:
                    {
                        _DataSourceSelection = DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED;
                        break;
                    }
                case DATA_SOURCE_SELECTION_TEXT_LIVE_RAW:
                    {
                        _DataSourceSelection = DataSourceSelectionType.DATA_SOURCE_LIVE_RAW;
                        break;
                    }
                case DATA_SOURCE_SELECTION_TEXT_INVALID_CORRECTED:
                    {
                        _DataSourceSelection = DataSourceSelectionType.DATA_SOURCE_INVALID_FILTERED;
                        break;
                    }
                case DATA_SOURCE_SELECTION_TEXT_INVALID_RAW:
                    {
                        _DataSourceSelection = DataSourceSelectionType.DATA_SOURCE_INVALID_RAW;
                        break;
                    }
                case DATA_SOURCE_SELECTION_TEXT_BACKGROUND_ONLY:
                    {
                        _DataSourceSelection = DataSourceSelectionType.DATA_SOURCE_BACKGROUND;
                        break;
                    }
                case DATA_SOURCE_SELECTION_TEXT_MOTION_ONLY:
                    {
                        _DataSourceSelection = DataSourceSelectionType.DATA_SOURCE_MOTION;
                        break;
                    }
                case DATA_SOURCE_SELECTION_TEXT_MOTION_OVER_BACKGROUND:
                    {
                        _DataSourceSelection = DataSourceSelectionType.DATA_SOURCE_MOTION_OVER_BACKGROUND;
                        break;
                    }
                case DATA_SOURCE_SELECTION_TEXT_SHAPES_OVER_BACKGROUND:
                    {
                        _DataSourceSelection = DataSourceSelectionType.DATA_SOURCE_SHAPES_OVER_BACKGROUND;
                        break;
                    }
            }
           

            // Re-renders from the current display, render and value selections together with the
            // newly chosen source.
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        /// <summary>
        /// Every Send method follows one pattern: read a slider, convert its value, and, only when
        /// a command port exists, clear the last-response box and send the value. With no port,
        /// nothing is sent and the slider keeps its value.
        /// </summary>
        private void SendIlluminationPreHeat()
        {
            // Convert.ToInt32 rounds a fractional slider value to the nearest integer, with halves
            // going to the even neighbour, so 2.5 sends 2 and 3.5 sends 4.
            int illuminationPreHeat = Convert.ToInt32(_IlluminationPreHeatSlider.Value);
            if (_SensorCommandPort != null)
            {
                // Cleared before sending, so the box no longer shows the reply to an earlier
                // command.
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetIlluminationPreHeat(illuminationPreHeat);
            }
        }

        private void SendIlluminationPreMix()
        {
            int illuminationPreMix = Convert.ToInt32(_IlluminationPreMixSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetIlluminationPreMix(illuminationPreMix);
            }
        }

        private void SendIlluminationPower()
        {
            int illuminationPower = Convert.ToInt32(_IlluminationPowerSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetIlluminationPower(illuminationPower);
            }
        }

        private void SendGainMode()
        {
            // Gain mode is sent as the slider's value rounded to a whole number.
            int gainMode = Convert.ToInt32(_GainModeSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetGainMode(gainMode);
            }
        }

        private void SendFocalLength()
        {
            double focalLength = Convert.ToDouble(_FocalLengthSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetFocalLength(focalLength);
            }
        }

        private void SendPixelPitchX()
        {
            double pitchX = Convert.ToDouble(_PixelPitchXSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetPixelPitchX(pitchX);
            }
        }

        private void SendPixelPitchY()
        {
            double pitchY = Convert.ToDouble(_PixelPitchYSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetPixelPitchY(pitchY);
            }
        }

        private void SendPitchDegrees()
        {
            // The three orientation angles are each sent on their own, through separate calls
            // driven by separate sliders.
            double pitch = Convert.ToDouble(_PitchDegreesSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetPitchDegrees(pitch);
            }
        }

        private void SendRollDegrees()
        {
            double roll = Convert.ToDouble(_RollDegreesSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetRollDegrees(roll);
            }
        }

        private void SendYawDegrees()
        {
            double yaw = Convert.ToDouble(_YawDegreesSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetYawDegrees(yaw);
            }
        }

        private void SendIlluminationPOT()
        {
            int illuminationPOT = Convert.ToInt32(_IlluminationPOTSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetIlluminationPOT(illuminationPOT);
            }
        }

        private void SendIlluminationDAC()
        {
            int illuminationDAC = Convert.ToInt32(_IlluminationDACSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetIlluminationDAC(illuminationDAC);
            }
        }

        private void SendIntegrationTime()
        {
            // Reads the illumination-power-percent slider and sends that value with
            // SetIlluminationPowerPercent.
            int illuminationPowerPercent = Convert.ToInt32(_IlluminationPowerPercentSlider.Value);
            if (_SensorCommandPort != null)
            {
                _LastResponseEditBox.Text = "";
                _SensorCommandPort.SetIlluminationPowerPercent(illuminationPowerPercent);
            }
        }

        private void SendTriggerDelay()
        {
            int triggerDelay = Convert.ToInt32(_TriggerDelaySlider.Value);
            // Unlike the other senders, this one uses the dedicated command port and tests
            // IsConnected instead of checking the shared port for null.
            if (_bannerCommandPort.IsConnected)
            {
                _LastResponseEditBox.Text = "";
                _bannerCommandPort.SetTriggerDelay(triggerDelay);
            }
        }

        /// <summary>
        /// Records that the user opened the frequency drop-down; the selection handler acts only
        /// after this.
        /// </summary>
        private void _FmodComboBox_DropDownOpened(object sender, EventArgs e)
        {
            FmodDropDownOpened = true;
        }

        /// <summary>
        /// Selection changes made without first opening the drop-down, such as setting the item
        /// from code, are ignored. The flag is cleared so each opening allows one send.
        /// </summary>
        private void _FmodComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FmodDropDownOpened == false)
            {
                return;
            }

            FmodDropDownOpened = false;

            string selectionText = "";
            // The current sensor name is read through Helpers.Invoke, and it decides which command
            // port receives the new frequency.
            Helpers.Invoke(() =>
            {
                selectionText = (_SensorSelectorComboBox.SelectedItem as ListBoxItem).Content as string;
            });

            ComboBox selectordropdown = (ComboBox)sender;
            if (selectordropdown.SelectedItem != null)
            {
                // int.Parse throws if the item text is not a whole number, so every item in this
                // combo box must be plain integer text. Sensor names other than the two cases
                // below send nothing.
                int selectedModulationFreq = int.Parse(selectordropdown.SelectedItem.ToString());
                switch (selectionText)
                {
                    case "Banner Sensor":
                        // The frequency is sent only while the dedicated port reports a
                        // connection.
                        if (_bannerCommandPort.IsConnected)
                        {
                            _LastResponseEditBox.Text = "";
                            _bannerCommandPort.SetFMOD(selectedModulationFreq);
                        }
                        break;
                    case "Banner Demo":
                        {
                            // The as-cast yields null when the shared port is some other command
                            // port type, and then nothing is sent.
                            TOF3DLibrary.MelexisCommandPort mdc = _SensorCommandPort as TOF3DLibrary.MelexisCommandPort;
                            if (mdc != null)
                            {
                                // Skips the command when the chosen frequency already equals the
                                // port's current ModulationFreq.
                                if (selectedModulationFreq != mdc.ModulationFreq)
                                {
                                    mdc.SetFMod(selectedModulationFreq);
                                }
                            }
                        }
                        break;
                }
            }
        }


        private bool TextIsNumeric(string input)
        {
            // Returns true when every character is a digit or a control character such as
            // backspace. An empty string also returns true, because All holds over no elements,
            // and Char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
            return input.All(c => Char.IsDigit(c) || Char.IsControl(c));
        }

        private void OnPreviewTextBoxInvalidNumerics(object sender, KeyEventArgs e)
        {
            // Marks only the space key as handled so it never reaches the text box; every other
            // key passes on to the text-input checks.
            e.Handled = (e.Key == Key.Space);  // The spacebar shows up as 'Not numeric'
        }

        private void OnPreviewTextBoxInvalidASCII(object sender, KeyEventArgs e)
        {
            // Never blocks a key.
            e.Handled = false;
        }

        /// <summary>
        /// Builds the text the box would hold if insertionText replaced the current selection,
        /// without changing the box. Example: text 123 with selection start 1 and length 1,
        /// inserting 9, first removes the 2 to give 13, then inserts at index 1 to give 193.
        /// </summary>
        private void PreviewTextBoxChanges(TextBox textBox, string insertionText, out string newText)
        {
            var selectionStart = textBox.SelectionStart;
            var selectionLength = textBox.SelectionLength;

            newText = textBox.Text;
            // With no selection nothing is removed, and the text goes in at the caret.
            if (selectionLength > 0)
                newText = newText.Remove(selectionStart, selectionLength);

            newText = newText.Insert(selectionStart, insertionText);
        }

        /// <summary>
        /// Rejects a typed character when the resulting text would not parse as an int; setting
        /// Handled stops the character from reaching the box.
        /// </summary>
        private void IsSignedIntegerPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!(sender is TextBox))
            {
                return;
            }

            int previewInt = 0;
            string newText = "";
            // Checks the whole text as it would look after the keystroke, not just the typed
            // character, so a selection being overwritten is taken into account.
            PreviewTextBoxChanges(sender as TextBox, e.Text, out newText);

            if (newText == "-") // don't bail on ONLY the minus, this makes code easier: they just need to keep typing numbers
            {
                return;
            }

            // Only a leading sign is allowed, with invariant digits, so spaces, separators and
            // decimal points are refused. Values outside the int range fail too: appending 8 to
            // 214748364 gives 2147483648, which does not fit and is rejected.
            e.Handled = !(int.TryParse(newText, NumberStyles.AllowLeadingSign, NumberFormatInfo.InvariantInfo, out previewInt));
        }

        private void IsUnsignedIntegerPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!(sender is TextBox))
            {
                return;
            }

            uint previewInt = 0;
            string newText = "";
            PreviewTextBoxChanges(sender as TextBox, e.Text, out newText);

            // Unlike the signed and float checks, this uses uint.TryParse's default style and the
            // current culture, and it has no lone-minus exception, so a minus typed into an empty
            // box is refused. Values above uint.MaxValue are refused as well.
            e.Handled = !(uint.TryParse(newText, out previewInt));
        }


        /// <summary>
        /// Same pattern as the signed check, but it also accepts a decimal point and an exponent.
        /// </summary>
        private void IsFloatPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!(sender is TextBox))
            {
                return;
            }

            float previewFloat = 0;
            string newText = "";
            PreviewTextBoxChanges(sender as TextBox, e.Text, out newText);

            if (newText == "-") // don't bail on ONLY the minus, this makes code easier: they just need to keep typing numbers
            {
                return;
            }

            // The invariant culture fixes the decimal separator as a period, so 1.5 is accepted
            // while 1,5 is refused, since thousands separators are not allowed.
            e.Handled = !(float.TryParse(newText, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out previewFloat));
        }

        /// <summary>
        /// Accepts any text typed into a TextBox.
        /// </summary>
        private void IsASCIIPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!(sender is TextBox))
            {
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Sends zoom slider changes either to the 3D viewport or to the 2D image, depending on the
        /// render selection, and remembers the value for each separately.
        /// </summary>
        private void OnDisplayImageZoomSliderChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            if (_ImageViewZoomSliderReDefining == true)
            {
                // Don't respond to the slider if it's changing
                // because a range change is in progress.
                return;
            }

            // Both volume render modes use the slider for the 3D viewport's Z zoom and leave the
            // 2D zoom value untouched.
            if (_RenderSelection == RenderSelectionType.RENDER_VOLUME_POINT_CLOUD ||
                _RenderSelection == RenderSelectionType.RENDER_VOLUME_SURFACE)                
            {
                _3DZoomSliderValue = Convert.ToInt32(e.NewValue);
                ZoomVolumeViewPortInZ(_3DZoomSliderValue);
                return;
            }

            // Other render modes treat the value as an index into _ZoomLevels. Convert.ToInt32
            // rounds it to the nearest integer, with halves going to even.
            _2DZoomSliderValue = Convert.ToInt32(e.NewValue);
            UpdateZoomValue(Convert.ToInt32(_2DZoomSliderValue));

        }

        /// <summary>
        /// Saves the mouse position in scroll-area coordinates before zooming, so the
        /// scroll-changed handler can keep that point under the cursor.
        /// </summary>
        private void _DistanceImageView_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            lastMousePositionOnTarget = Mouse.GetPosition(_2DImageScrollArea);


            // Each wheel event moves the zoom slider by exactly one step, however large Delta is;
            // a zero Delta changes nothing.
            if (e.Delta > 0)
            {
                _ImageViewZoomSlider.Value += 1.0;
            }
            if (e.Delta < 0)
            {
                _ImageViewZoomSlider.Value -= 1.0;
            }
            // Marked handled so the scroll viewer does not also scroll on the same wheel event.
            e.Handled = true;

        }

        /// <summary>
        /// Behaves like the distance-image handler: it saves the mouse position and steps the zoom
        /// slider by one.
        /// </summary>
        private void _AmplitudeImageView_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {

            lastMousePositionOnTarget = Mouse.GetPosition(_2DImageScrollArea);


            if (e.Delta > 0)
            {
                _ImageViewZoomSlider.Value += 1.0;
            }
            if (e.Delta < 0)
            {
                _ImageViewZoomSlider.Value -= 1.0;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Applies one of the _ZoomLevels scale factors to the 2D image and picks a matching bitmap
        /// scaling mode. An index outside the table, or a missing transform, leaves the view
        /// unchanged.
        /// </summary>
        private void UpdateZoomValue(int zoomIndex)
        {
            if (zoomIndex < 0 || zoomIndex >= _ZoomLevels.Length)
            {
                return;
            }

            if (_2DImageScaleTransform == null)
            {
                return;
            }

            // Both axes get the same factor, so the image keeps its aspect ratio.
            _2DImageScaleTransform.ScaleX = _ZoomLevels[zoomIndex];
            _2DImageScaleTransform.ScaleY = _ZoomLevels[zoomIndex];

            // Adjust the scroll position of the scroll viewer to zoom around
            // the mouse cursor
            Point middleOfScrollViewer = new Point(_2DImageScrollViewer.ViewportWidth / 2, _2DImageScrollViewer.ViewportHeight / 2);
            // The viewport centre is stored in scroll-area coordinates; the scroll-changed handler
            // uses it as the fixed point when no saved mouse position is waiting.
            lastCenterPositionOnTarget = _2DImageScrollViewer.TranslatePoint(middleOfScrollViewer, _2DImageScrollArea);


            // Nearest Neighbor is a better visualization
            // method when zooming into an image.  Nothing
            // is improved when the image is down-sampled
            // by the zoom action, however.
            BitmapScalingMode newBitmapScalingMode;
            // Example: a level of 2.0 draws with nearest neighbour so enlarged pixels stay sharp
            // blocks, while levels of 1.0 or less use high quality.
            if (_ZoomLevels[zoomIndex] > 1.0)
            {
                newBitmapScalingMode = BitmapScalingMode.NearestNeighbor;
            }
            else
            {
                newBitmapScalingMode = BitmapScalingMode.HighQuality;
            }

            // The property is written only when the mode actually changes.
            if ((BitmapScalingMode)_2DImageView.GetValue(RenderOptions.BitmapScalingModeProperty) != newBitmapScalingMode)
            {
                _2DImageView.SetValue(RenderOptions.BitmapScalingModeProperty, newBitmapScalingMode);
            }
            
        }

        /// <summary>
        /// Keeps a chosen point of the image still while its size changes. That point is the mouse
        /// position saved by the wheel handlers if there is one, otherwise the viewport centre
        /// saved by UpdateZoomValue.
        /// </summary>
        private void _DistanceImageScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

            // Only changes of the scrollable extent are handled; a plain scroll leaves the extent
            // alone and falls through.
            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
            {
                Point? targetBefore = null;
                Point? targetNow = null;

                // if mouse was initially used to zoom
                if (!lastMousePositionOnTarget.HasValue)
                {
                    // otherwise use previously saved center
                    if (lastCenterPositionOnTarget.HasValue)
                    {
                        Point middleOfScrollViewer = new Point(_2DImageScrollViewer.ViewportWidth / 2, _2DImageScrollViewer.ViewportHeight / 2);
                        Point centerOfScrollViewer = _2DImageScrollViewer.TranslatePoint(middleOfScrollViewer, _2DImageScrollArea);

                        targetBefore = lastCenterPositionOnTarget;
                        targetNow = centerOfScrollViewer;
                    }
                }
                else
                {
                    targetBefore = lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(_2DImageScrollArea);

                    // The saved mouse point is used once and then cleared, so a later zoom from
                    // the slider falls back to the saved viewport centre.
                    lastMousePositionOnTarget = null;
                }

                if (targetBefore.HasValue)
                {
                    // dX and dY measure, in scroll-area units, how far the fixed point has
                    // drifted.
                    double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                    double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                    // Scroll offsets are in extent units, so the drift is scaled by extent over
                    // area size. Example: extent width 2000 and area width 500 give a factor of 4,
                    // so a point that was at 100 and is now at 90 gives dX of -10 and the
                    // horizontal offset grows by 40.
                    double multiplicatorX = e.ExtentWidth / _2DImageScrollArea.Width;
                    double multiplicatorY = e.ExtentHeight / _2DImageScrollArea.Height;

                    double newOffsetX = _2DImageScrollViewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                    double newOffsetY = _2DImageScrollViewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                    // An unset Width or Height on the area is NaN in WPF, which makes the factor
                    // NaN, and the scroll is then skipped.
                    if (Double.IsNaN(newOffsetX) || Double.IsNaN(newOffsetY))
                    {
                        return;
                    }

                    _2DImageScrollViewer.ScrollToHorizontalOffset(newOffsetX);
                    _2DImageScrollViewer.ScrollToVerticalOffset(newOffsetY);
                }
            }
        }

        /// <summary>
        /// Moves the crosshair to the pixel under cursorPoint. Once any capture exists, it also
        /// refreshes the focus area, the level indicator, the cursor readout and the profile trend.
        /// </summary>
        private void HandleCursorChanged(Point cursorPoint, Image imageView, DisplayImage displayImage)
        {
            // Floors to whole pixels, so 12.7, 5.2 becomes 12, 5; a point inside the same pixel as
            // before returns early and nothing is redrawn.
            int newCursorX = Convert.ToInt32(Math.Floor(cursorPoint.X));
            int newCursorY = Convert.ToInt32(Math.Floor(cursorPoint.Y));

            if (newCursorX == _CursorX && newCursorY == _CursorY)
            {
                return;
            }

            _CursorX = newCursorX;
            _CursorY = newCursorY;

            // The cursor is a crosshair, so it should be centered around
            // the cursor position but shifted by
            // the amount specified in this member of CursorStatistics
            int cursorOffset = _2DImageViewCursorStatistics.CursorOffset;
            // Example: a cursor at 50, 30 with an offset of 5 puts the grid's top-left corner at
            // 45, 25.
            _2DCursorParentGrid.Margin = new Thickness(_CursorX - cursorOffset, _CursorY - cursorOffset, 0, 0);

            _2DCursorParentGrid.Width = _CursorSize + 2 /* 1 extra pixel on each side for visibility */;
            _2DCursorParentGrid.Height = _CursorSize + 2 /* 1 extra pixel on each side for visibility */;

            // Need to have captured something before the following code executes
            if (_CaptureList.Count > 0)
            {
                // The focus area and level indicator are updated first. UpdateCursorInfo then
                // receives the displayed capture, the source, the render mode, the new cursor
                // position and whether the crosshair overlay is showing.
                HandleFocusAreaChanged();
                HandleLevelIndicatorChanged();
                UpdateCursorInfo(GetDisplayedCapture(),
                                            _DataSourceSelection,
                                            _RenderSelection,
                                            _CursorX,
                                            _CursorY,
                                            (_CrossHairOverlay.Visibility == Visibility.Visible)
                                          );


                // The trend is re-initialised from the current _CursorProfileSamples after the
                // cursor info has been updated.
                _CursorProfileTrend.Initialize(_CursorProfileSamples, true);

            }
        }

        /// <summary>
        /// Centres the level indicator on the cursor and updates it from the displayed capture; it
        /// does nothing until a capture exists.
        /// </summary>
        private void HandleLevelIndicatorChanged()
        {
            if (_CaptureList.Count > 0)
            {

                TOF3DLibrary.TOFCapture displayCapture;
                // Example: a cursor X of 100 and a width of 40 give a left margin of 80, which
                // puts the control's centre on the cursor.
                int targetViewXToCenterLevelImage = _CursorX - (Convert.ToInt32(_LevelIndicatorUserControl.Width / 2));
                int targetViewYToCenterLevelImage = _CursorY - (Convert.ToInt32(_LevelIndicatorUserControl.Height / 2));

                _LevelIndicatorUserControl.Margin = new Thickness(targetViewXToCenterLevelImage, targetViewYToCenterLevelImage, 0, 0);

                displayCapture = GetDisplayedCapture();
                // When no capture is displayed the margin still moves, but the indicator contents
                // are left as they were.
                if (displayCapture != null)
                {
                    // The flag passed is true only when the live filtered source is selected.
                    UpdateLevelIndicators(displayCapture, (_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED));
                }
            }
        }

        private void OnDistanceImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The click point is taken in the image view's own coordinates, the same space the
            // crosshair margin uses.
            Point imageViewPoint = e.GetPosition(_2DImageView);

            HandleCursorChanged(imageViewPoint, _2DImageView, _DistanceImage);
        }

        /// <summary>
        /// Starts a pan: it sets MousePan, captures the mouse so moves outside the image still
        /// reach it, and records the start point in scroll-area coordinates.
        /// </summary>
        private void _2DImageView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            MousePan = true;
            _2DImageView.CaptureMouse();
            start = e.GetPosition(_2DImageScrollArea);
        }

    }
}

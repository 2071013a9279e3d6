/*
 * Handles the main window's sensor settings drop-downs, full-screen switching, keyboard shortcuts,
 * firmware, bootloader and calibration uploads, factory reset and window shutdown. Each settings
 * combo box has a DropDownOpened handler that sets a flag, and its SelectionChanged handler sends
 * a command to _SensorCommandPort only when that flag is set, then clears it. OnKeyUp reads the
 * released key and the held Ctrl, Alt or Shift keys, then changes the shared state
 * (_UserDisplayMode, _SensorType, _IsFullScreenModeActive, control visibility) and calls
 * UpdateAllActiveControls so the controls match it. The upload, firmware and bootloader handlers
 * follow the same path: check the selected sensor type, pick a file, read its bytes, validate them
 * with TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile, then pass them to _bannerCommandPort.
 */
using TOF3DLibrary;

using Microsoft.Win32;

using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TOFViewer
{
    public partial class MainWindow : System.Windows.Window
    {
        private void _DutyCycleComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Acts only when the user opened the drop-down first, so a change to the selection
            // made from code sends no duty-cycle command.
            if (DutyCycleDropDownOpened == false){
                return;
            }
            // Clears the flag at once so the next change needs another drop-down opening.
            DutyCycleDropDownOpened = false;

            if (_SensorCommandPort == null)
            {
                return;
            }

            // The selected position in the list is sent as the duty-cycle value, so the item order
            // must match what SetDutyCycle expects.
            int index = (sender as ComboBox).SelectedIndex;

            // Clears the previous reply so the edit box shows only the answer to this command.
            _LastResponseEditBox.Text = "";
            _SensorCommandPort.SetDutyCycle(index);
        }

        private void _DCSModeComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            // Arms _DCSModeComboBox_SelectionChanged so that only a change the user makes through
            // the open list sends a command.
            DCSModeDropDownOpened = true;
        }

        private void _DCSModeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Same gating as the duty-cycle handler: selection changes made from code, with no
            // drop-down opened, are ignored.
            if (DCSModeDropDownOpened == false)
            {
                return;
            }
            DCSModeDropDownOpened = false;

            if (_SensorCommandPort == null)
            {
                return;
            }

            // As with duty cycle, the position in the list is the mode number sent to the sensor.
            int index = (sender as ComboBox).SelectedIndex;

            _LastResponseEditBox.Text = "";
            _SensorCommandPort.SetDCSMode(index);
        }

        private void _PhaseShiftComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            // Arms _PhaseShiftComboBox_SelectionChanged for the next user selection.
            PhaseShiftDropDownOpened = true;
        }

        private void _PhaseShiftComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (PhaseShiftDropDownOpened == false)
            {
                return;
            }
            PhaseShiftDropDownOpened = false;

            if (_SensorCommandPort == null)
            {
                return;
            }

            // Unlike the other two combo boxes, this sends the item's SelectedValue converted to
            // an integer rather than its position, so reordering the items does not change the
            // value sent.
            int value = Convert.ToInt32((sender as ComboBox).SelectedValue);

            _LastResponseEditBox.Text = "";
            _SensorCommandPort.SetPhaseShift(value);
        }

        private void EnterFullScreenMode()
        {
            // The flag is set before UpdateAllActiveControls runs, so the refresh sees the
            // full-screen state.
            _IsFullScreenModeActive = true;
            // With no border, a maximized window and no resizing, the window fills the screen with
            // no title bar.
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            this.ResizeMode = ResizeMode.NoResize;

            UpdateAllActiveControls();

            // The multi-view control is told last, after the window style and the other controls
            // have been updated.
            _MultiViewParentUserControl.IsFullScreenMode = true;
        }

        private void ExitFullScreenMode()
        {
            // Reverses EnterFullScreenMode step for step, returning to a normal resizable bordered
            // window.
            _IsFullScreenModeActive = false;
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.WindowState = WindowState.Normal;
            this.ResizeMode = ResizeMode.CanResize;

            UpdateAllActiveControls();

            _MultiViewParentUserControl.IsFullScreenMode = false;
        }

        private void OnExitFullScreenHitTestRectangleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets a mouse click leave full screen, since the window has no title bar while full
            // screen is active.
            ExitFullScreenMode();
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // F11 toggles full screen, using _IsFullScreenModeActive to pick the direction.
            if (e.Key == System.Windows.Input.Key.F11)
            {
                if (_IsFullScreenModeActive)
                {
                    ExitFullScreenMode();
                }
                else
                {
                    EnterFullScreenMode();
                }
            }

            if (e.Key == System.Windows.Input.Key.F12)
            {
                // A manual trigger goes out only while the recorder is recording and the command
                // port is connected; otherwise F12 does nothing.
                if (_ImageRecorderUserControl.IsRecording && _bannerCommandPort.IsConnected)
                {
                    BannerCommandPort.SendManualTrigger();
                }
            }

            if (e.Key == System.Windows.Input.Key.A)
            {
                // Each shortcut below checks for either the left or the right modifier key, so
                // both sides of the keyboard work.
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    // Ctrl+A steps the sensor type from RANGE to OVERFLOW and from OVERFLOW to
                    // POINT_CLOUD_GENERATOR; any other type is left as it is.
                    if (_SensorType == SensorApplicationType.RANGE)
                    {
                        _SensorType = SensorApplicationType.OVERFLOW;
                    }
                    else if (_SensorType == SensorApplicationType.OVERFLOW)
                    {
                        _SensorType = SensorApplicationType.POINT_CLOUD_GENERATOR;
                    }

                    // Whatever the sensor type, Ctrl+A also forces the customer display mode and
                    // gives it to the discovery control before the refresh.
                    _UserDisplayMode = UserDisplayMode.CUSTOMER;
                    _SensorDiscoveryUserControl.UserDisplayMode = _UserDisplayMode;

                    UpdateAllActiveControls();
                    UpdateTriggerSpecificControls();
                }
            }

            if (e.Key == System.Windows.Input.Key.F4)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    // Ctrl+F4 moves CUSTOMER to APPLICATIONS; APPLICATIONS, ENGINEERING and any
                    // other mode all go back to CUSTOMER.
                    switch (_UserDisplayMode)
                    {
                        case UserDisplayMode.CUSTOMER:
                            _UserDisplayMode = UserDisplayMode.APPLICATIONS;
                            // Every branch gives the new mode to the discovery control before
                            // UpdateAllActiveControls, so both show the same mode.
                            _SensorDiscoveryUserControl.UserDisplayMode = _UserDisplayMode;
                            UpdateAllActiveControls();
                            break;
                        case UserDisplayMode.APPLICATIONS:
                            _UserDisplayMode = UserDisplayMode.CUSTOMER;
                            _SensorDiscoveryUserControl.UserDisplayMode = _UserDisplayMode;
                            UpdateAllActiveControls();
                            break;
                        case UserDisplayMode.ENGINEERING:
                            _UserDisplayMode = UserDisplayMode.CUSTOMER;
                            _SensorDiscoveryUserControl.UserDisplayMode = _UserDisplayMode;
                            UpdateAllActiveControls();
                            break;
                        default:
                            _UserDisplayMode = UserDisplayMode.CUSTOMER;
                            _SensorDiscoveryUserControl.UserDisplayMode = _UserDisplayMode;
                            UpdateAllActiveControls();
                            break;
                    }

                    // The trigger controls are refreshed only while the command port is connected.
                    if (_bannerCommandPort.IsConnected)
                    {
                        UpdateTriggerSpecificControls();
                    }
                }
            }

            // The engineering shortcut works only when _IsEngineeringModeAllowed is set; otherwise
            // Ctrl+Alt+E is ignored.
            if (_IsEngineeringModeAllowed)
            {
                if (e.Key == System.Windows.Input.Key.E)
                {
                    if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                    {
                        // Both Ctrl and Alt must be held; Ctrl+E alone does nothing.
                        if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt)))
                        {
                            // Ctrl+Alt+E moves CUSTOMER or APPLICATIONS to ENGINEERING and
                            // ENGINEERING back to APPLICATIONS; an unknown mode falls back to
                            // CUSTOMER.
                            switch (_UserDisplayMode)
                            {
                                case UserDisplayMode.CUSTOMER:
                                    _UserDisplayMode = UserDisplayMode.ENGINEERING;
                                    _SensorDiscoveryUserControl.UserDisplayMode = _UserDisplayMode;
                                    UpdateAllActiveControls();
                                    break;
                                case UserDisplayMode.APPLICATIONS:
                                    _UserDisplayMode = UserDisplayMode.ENGINEERING;
                                    _SensorDiscoveryUserControl.UserDisplayMode = _UserDisplayMode;
                                    UpdateAllActiveControls();
                                    break;
                                case UserDisplayMode.ENGINEERING:
                                    _UserDisplayMode = UserDisplayMode.APPLICATIONS;
                                    _SensorDiscoveryUserControl.UserDisplayMode = _UserDisplayMode;
                                    UpdateAllActiveControls();
                                    break;
                                default:
                                    _UserDisplayMode = UserDisplayMode.CUSTOMER;
                                    _SensorDiscoveryUserControl.UserDisplayMode = _UserDisplayMode;
                                    UpdateAllActiveControls();
                                    break;
                            }

                            if (_bannerCommandPort.IsConnected)
                            {
                                UpdateTriggerSpecificControls();
                            }
                        }
                    }
                }
            }

            if (e.Key == System.Windows.Input.Key.V)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt)))
                    {
                        // Ctrl+Alt+V saves the scaled amplitude map, but only once
                        // _TOFAmplitudeVignette has been initialized.
                        if (_TOFAmplitudeVignette.IsInitialized)
                        {
                            SaveFileDialog dlg=null;
                            dlg = new SaveFileDialog();
                            dlg.DefaultExt = "bin";
                            dlg.OverwritePrompt = true;
                            dlg.CheckFileExists = false;
                            dlg.CheckPathExists = false;
                            // Proposes a default file name; the user can change it in the dialog,
                            // and an existing file prompts before it is overwritten.
                            dlg.FileName = "T4_lenscal2.AmplitudeEqualization.bin";
                            dlg.Filter = "Binary File|*.bin";
                            if (dlg.ShowDialog() == false)
                            {
                                // Cancelling leaves the whole handler, which skips nothing, since
                                // the later checks are for other keys.
                                return;
                            }

                            _TOFAmplitudeVignette.SaveScaledMap(dlg.FileName);
                        }
                    }
                }
            }

            if (e.Key == System.Windows.Input.Key.Delete)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    // Ctrl+Delete calls ForceRemoveDisplayedItem.
                    ForceRemoveDisplayedItem();
                }
            }

            if (e.Key == System.Windows.Input.Key.F7)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift)))
                {
                    // Shift+F7 calls ForceCommandInterfaceReadyForText.
                    ForceCommandInterfaceReadyForText();
                }
            }

            if (e.Key == System.Windows.Input.Key.F9)
            {
                // Ctrl+F9 connects to the selected sensor and Shift+F9 disconnects; if both are
                // held, Ctrl wins and only the connect runs.
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    ForceConnectToSelectedSensor();
                }
                else if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift)))
                {
                    ForceDisconnectFromActiveSensor();
                }
            }

            if (e.Key == System.Windows.Input.Key.D)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    // Ctrl+D needs at least two captures, because it takes the difference of the
                    // last two.
                    if (_CaptureList.Count >= 2)
                    {
                        // Reads the count before the add, so after the add it is the index of the
                        // new entry; with 3 captures, entries 1 and 2 are combined and the result
                        // lands at index 3.
                        int newEntryIndex = _CaptureList.Count;
                        TOFCapture differenceEntry = TOFCapture.CreateDifferenceCapture(_CaptureList[_CaptureList.Count - 2], _CaptureList[_CaptureList.Count - 1], 1000, true);
                        // CreateDifferenceCapture can return null, and then the list and the
                        // display are left unchanged.
                        if (differenceEntry != null)
                        {
                            _CaptureList.Add(differenceEntry);
                            // Moves the scroller to the new difference entry and gives it the
                            // entry's frame number.
                            _SlimlineScroller.UpdateScrollerState(_CaptureList.Count, newEntryIndex, _CaptureList[newEntryIndex].FrameNumber, true);
                            if (_CaptureList.Count > 1)
                            {
                                _SlimlineScroller.Visibility = Visibility.Visible;
                            }
                            if (_CaptureList.Count > 0)
                            {
                                _SaveImageButton.IsAvailable = true;
                            }

                            UpdateAllActiveControls();

                            // Redraws using the current display, render, value and data source
                            // choices, so the new entry is shown in the same way.
                            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
                        }
                    }
                }
            }

            if (e.Key == System.Windows.Input.Key.Q)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    // Ctrl+Q toggles the factory assistant between Visible and Hidden, so it keeps
                    // its layout space while hidden.
                    if (_FactoryAssistantUserControl.Visibility == Visibility.Visible)
                    {
                        _FactoryAssistantUserControl.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        _FactoryAssistantUserControl.Visibility = Visibility.Visible;
                    }
                }
            }

            if (e.Key == System.Windows.Input.Key.R)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    // Ctrl+R toggles the recorder between Collapsed and Visible.
                    if (_ImageRecorderUserControl.Visibility == Visibility.Collapsed)
                    {
                        _ImageRecorderUserControl.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _ImageRecorderUserControl.Visibility = Visibility.Collapsed;
                    }
                }
            }

            if (e.Key == System.Windows.Input.Key.P)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    // Ctrl+P toggles playback; the playback controls are turned on only when the
                    // panel is being shown.
                    if (_ImagePlaybackUserControl.Visibility == Visibility.Collapsed)
                    {
                        _ImagePlaybackUserControl.Visibility = Visibility.Visible;
                        _ImagePlaybackUserControl.ShowPlaybackControls(true);
                    }
                    else
                    {
                        _ImagePlaybackUserControl.Visibility = Visibility.Collapsed;
                    }
                }
            }

            if (e.Key == System.Windows.Input.Key.T)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    // Ctrl+T has an effect only in ENGINEERING display mode.
                    if (_UserDisplayMode == UserDisplayMode.ENGINEERING)
                    {
                        if (_RTOSViewerUserControl.Visibility != Visibility.Visible)
                        {
                            ShowRTOSLiveViewer();
                        }
                        else
                        {
                            HideRTOSLiveViewer();
                        }
                    }
                }
            }

            if (e.Key == System.Windows.Input.Key.I)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    if (_IndustrialProtocolViewerUserControl.Visibility != Visibility.Visible)
                    {
                        ShowIndustrialProtocolLiveViewer();
                    }
                    else
                    {
                        _IndustrialProtocolViewerUserControl.Visibility = Visibility.Hidden;
                    }
                }
            }

            if (e.Key == System.Windows.Input.Key.S)
            {
                if ((Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || (Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
                {
                    // Ctrl+S toggles whether sensor discovery is allowed; turning it off hides the
                    // control at once.
                    if (_SensorDiscoveryUserControlAllowed)
                    {
                        _SensorDiscoveryUserControlAllowed = false;
                        _SensorDiscoveryUserControl.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        _SensorDiscoveryUserControlAllowed = true;
                        // Turning it back on shows the discovery control only if the connection
                        // expander is open, after checking firewall rules and giving it the
                        // current display mode.
                        if (_ConnectionExpander.IsExpanded == true)
                        {
                            _SensorDiscoveryUserControl.VerifyFirewallRules();
                            _SensorDiscoveryUserControl.Visibility = Visibility.Visible;
                            _SensorDiscoveryUserControl.UserDisplayMode = _UserDisplayMode;
                        }
                    }
                }
            }
        }

        private void _UploadButton_Click(object sender, RoutedEventArgs e)
        {
            string selectionText = "";
            // The selected item's text is read through Helpers.Invoke; the variable keeps its
            // empty default if the lambda does not set it.
            Helpers.Invoke(() => { selectionText = (_SensorSelectorComboBox.SelectedItem as ListBoxItem).Content as string; });

            // The upload runs only when one particular sensor type is selected and its command
            // port is connected.
            if (selectionText == "Banner Sensor")
            {
                if (_bannerCommandPort.IsConnected)
                {
                    string _uploadFileName = "";

                    OpenFileDialog uploadFileDialog = new OpenFileDialog();
                    uploadFileDialog.DefaultExt = ".bin";
                    uploadFileDialog.Filter = "binary or XML files|*.bin;*.xml;|All files (*.*)|*.*";
                    bool? result = uploadFileDialog.ShowDialog();
                    // The extension is read again after a successful dialog; if the dialog is
                    // cancelled, the file name stays empty and nothing is uploaded.
                    string fileExtension = Path.GetExtension(uploadFileDialog.FileName);

                    if (result == true)
                    {
                        _uploadFileName = uploadFileDialog.FileName;
                        fileExtension = Path.GetExtension(uploadFileDialog.FileName);
                    }

                    if (_uploadFileName.Length > 0)
                    {
                        byte[] uploadData = null;

                        // An XML file is turned into a float table; any other extension is
                        // uploaded byte for byte.
                        if (fileExtension == ".xml")
                        {
                            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                            doc.Load(_uploadFileName);

                            // Only the children of the first StrengthCal element are read, because
                            // the outer loop always breaks after one pass.
                            System.Xml.XmlNodeList strengthCalList = doc.GetElementsByTagName("StrengthCal");

                            // The table always holds 100 floats; slots with no matching child keep
                            // the default 0, so 3 children give 3 values followed by 97 zeros.
                            float[] XMLToBinFloatArray = new float[100];
                            int max = XMLToBinFloatArray.Length;
                            int idx = 0;

                            foreach (System.Xml.XmlNode element in strengthCalList)
                            {
                                foreach (System.Xml.XmlNode child in element.ChildNodes)
                                {
                                    XMLToBinFloatArray[idx] = System.Xml.XmlConvert.ToSingle(child.InnerText);
                                    idx++;

                                    // Stops at 100 values, so extra children are ignored instead
                                    // of writing past the end of the array.
                                    if (idx >= max)
                                        break;
                                }
                                break;
                            }

                            // 100 floats of 4 bytes each make a 400-byte buffer, whatever the
                            // number of values read.
                            uploadData = new byte[XMLToBinFloatArray.Length * sizeof(float)];

                            // BlockCopy copies the raw float bytes in the machine's byte order,
                            // with no conversion.
                            Buffer.BlockCopy(XMLToBinFloatArray, 0, uploadData, 0, uploadData.Length);
                        }
                        else
                        {
                            uploadData = File.ReadAllBytes(_uploadFileName);
                        }

                        if (uploadData != null)
                        {
                            _LastResponseEditBox.Text = "";
                            // The text in _UploadLocEditBox is used both as the validation key and
                            // as the first argument to UploadBytes.
                            string checksum = _UploadLocEditBox.Text;
                            string fileNotFoundDetailsOut = "";
                            // Only data that passes validation is uploaded; a failed check returns
                            // with no message to the user.
                            if( TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile(uploadData, checksum, ref fileNotFoundDetailsOut) ){
                                _bannerCommandPort.UploadBytes(checksum, uploadData);
                            }
                        }
                    }
                }
            }
        }

        private void OnFirmwareUpdateButtonClicked(object sender, MouseButtonEventArgs e)
        {
            string selectionText = "";
            Helpers.Invoke(() => { selectionText = (_SensorSelectorComboBox.SelectedItem as ListBoxItem).Content as string; });

            if (selectionText == "Banner Sensor")
            {
                // Unlike the calibration upload, this checks only that the port object exists; the
                // connection is checked after the user confirms.
                if (_bannerCommandPort != null)
                {
                    string _uploadFileName = "";

                    OpenFileDialog uploadFileDialog = new OpenFileDialog();
                    uploadFileDialog.DefaultExt = ".bin";
                    uploadFileDialog.Filter = "binary| *.bin";

                    // Until the first file is picked, the dialog opens in a Firmware folder beside
                    // the running executable; after that the dialog chooses its own starting
                    // folder.
                    if (_FirstFirmwareUpdateFileBrowsed == false)
                    {
                        string exeLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                        uploadFileDialog.InitialDirectory = exeLocation + "\\Firmware";
                    }

                    bool? result = uploadFileDialog.ShowDialog();
                    string fileExtension = Path.GetExtension(uploadFileDialog.FileName);

                    if (result == true)
                    {
                        // Set only on a successful pick, so cancelling keeps the Firmware folder
                        // as the start for the next attempt.
                        _FirstFirmwareUpdateFileBrowsed = true;
                        _uploadFileName = uploadFileDialog.FileName;
                        fileExtension = Path.GetExtension(uploadFileDialog.FileName);
                    }

                    if (_uploadFileName.Length > 0)
                    {
                        byte[] uploadData = null;

                        uploadData = File.ReadAllBytes(_uploadFileName);

                        if (uploadData != null)
                        {
                           _LastResponseEditBox.Text = "";

                            string fileNotFoundDetailsOut = "";
                            // Validation with the firmware key also fills fileNotFoundDetailsOut,
                            // whose text is then shown in the confirmation prompt.
                            if( TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile(uploadData, "FWUpdate", ref fileNotFoundDetailsOut) ){
                                if (MessageBox.Show("Contoso Tof Firmware File Found: " + fileNotFoundDetailsOut + "\n Click Ok to install the new firmware.", "Firmware Found", System.Windows.MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                {
                                    if (_bannerCommandPort.IsConnected)
                                    {
                                        // The capture connection is closed before the firmware is
                                        // sent, so no image stream runs during the update.
                                        if (_bannerCapturePort.IsConnected)
                                        {
                                            _bannerCapturePort.Disconnect(true);
                                        }
                                        _bannerCommandPort.UpdateFirmware(uploadData);
                                    }
                                    else
                                    {
                                        // The file is checked and confirmed before connection is
                                        // tested, so the user can be told only at this point that
                                        // the sensor is not connected.
                                        MessageBox.Show("Sensor must be connected to perform firmware update.");
                                    }
                                }
                            }else{
                                // Shown when validation fails, so a wrong file is reported instead
                                // of ignored.
                                MessageBox.Show("Invalid Contoso Tof firmware update file.");
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same steps as OnFirmwareUpdateButtonClicked, but with the bootloader
        /// validation key, no default folder, and UpdateBootloader as the final call.
        /// </summary>
        private void OnBootloaderUpdateButtonClicked(object sender, MouseButtonEventArgs e)
        {
            string selectionText = "";
            Helpers.Invoke(() => { selectionText = (_SensorSelectorComboBox.SelectedItem as ListBoxItem).Content as string; });

            if (selectionText == "Banner Sensor")
            {
                if (_bannerCommandPort != null)
                {
                    string _uploadFileName = "";

                    OpenFileDialog uploadFileDialog = new OpenFileDialog();
                    uploadFileDialog.DefaultExt = ".bin";
                    uploadFileDialog.Filter = "binary| *.bin";

                    bool? result = uploadFileDialog.ShowDialog();
                    string fileExtension = Path.GetExtension(uploadFileDialog.FileName);

                    if (result == true)
                    {
                        _uploadFileName = uploadFileDialog.FileName;
                        fileExtension = Path.GetExtension(uploadFileDialog.FileName);
                    }

                    if (_uploadFileName.Length > 0)
                    {
                        byte[] uploadData = null;

                        uploadData = File.ReadAllBytes(_uploadFileName);

                        if (uploadData != null)
                        {
                            _LastResponseEditBox.Text = "";
                            string fileNotFoundDetailsOut = "";
                            // The details filled in by validation are not shown here; the prompt
                            // uses fixed text.
                            if( TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile(uploadData, "Bootloader", ref fileNotFoundDetailsOut) ){
                                if (MessageBox.Show("Contoso ZMX Bootloader File Found \n Click Ok to install the new bootloader.", "Bootloader Found", System.Windows.MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                {
                                    if (_bannerCommandPort.IsConnected)
                                    {
                                        if (_bannerCapturePort.IsConnected)
                                        {
                                            // As with firmware, the capture port is disconnected
                                            // before the bootloader data is sent.
                                            _bannerCapturePort.Disconnect(true);
                                        }
                                        _bannerCommandPort.UpdateBootloader(uploadData);
                                    }
                                    else
                                    {
                                        MessageBox.Show("Sensor must be connected to perform bootloader update.");
                                    }
                                }
                            }else{
                                MessageBox.Show("Invalid Contoso ZMX bootloader update file.");
                            }
                        }
                    }
                }
            }
        }

        private void OnResetToDefaultsButtonClicked(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when the command port is not connected, and shows no message in that
            // case.
            if (_bannerCommandPort.IsConnected)
            {
                // The prompt lists what the reset erases; Cancel leaves the sensor untouched.
                if (MessageBox.Show(
                    "The sensor will be reset to factory defaults." + System.Environment.NewLine +
                    "Ethernet setting, image controls and output modes will be reset." + System.Environment.NewLine +
                    "All connected clients including this program will be disconnected." + System.Environment.NewLine +
                    "The sensor will reboot after all settings have been reset." + System.Environment.NewLine +
                    "Press 'OK' to continue. Press 'Cancel' to abort.",
                    "CONFIRM SENSOR RESET TO FACTORY SETTINGS",
                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The command is sent only after confirmation; a true result means the erase
                    // succeeded, and then a reboot follows.
                    if (_bannerCommandPort.ExeuteCommand(true, "set eraseusersettings 3"))
                    {
                        MessageBox.Show(
                            "The sensor has been reset to factory defaults." + System.Environment.NewLine +
                            "Reboot is required - press 'OK' to continue.",
                            "SENSOR REBOOT REQUIRED",
                            MessageBoxButton.OK);

                        // Reboot is called only after the user closes the success message, since
                        // that MessageBox blocks until it is dismissed.
                        Reboot();
                    }
                    else
                    {
                        MessageBox.Show(
                            "There was an error reseting to factory defaults.",
                            "RESET TO FACTORY DEFAULTS FAILED",
                            MessageBoxButton.OK);
                    }
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // disable banner discovery refresh
            _DiscoveryService.IsEnabled = false;
            // Blocks the UI thread for one second between turning off discovery and closing the
            // sensor connection.
            Thread.Sleep(1000);

            // Closes the sensor link with the Disconnected state before the view entries are
            // destroyed; e.Cancel is never set, so the window always closes.
            TerminateSensorConnection(SensorDescriptor.State.Disconnected, true);
            _MultiViewParentUserControl.DestroyAllEntries();
        }
    }
}

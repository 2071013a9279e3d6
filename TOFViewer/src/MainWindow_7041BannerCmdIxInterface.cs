/*
 * Routes events from the sensor's command port into the main window. This covers connection
 * bookkeeping, error reporting, a protocol verification handshake, and copying read replies into
 * fields and controls. While BannerProtocolVerification is set, a DEVICE_PROTOCOL reply is parsed
 * and then either re-requested under a retry counter bounded by
 * BANNER_COMMAND_PORT_CONNECTION_MAX_RETRIES, rejected, or accepted; on acceptance the feature
 * panels are shown or hidden and all user settings are requested. A GET_ALL_COMPLETED event that
 * arrives while the flag is still set clears it, saves the sensor address, optionally reads datums
 * and connects the capture port. Supports flags on _bannerCommandPort gate both panel visibility
 * and whether a reply may touch its control, and the port's ApplicationID, PlatformID and
 * DevicePartNumber are kept in step with the replies.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using TOF3DLibrary;
using System.Net.Sockets;

namespace TOFViewer
{
    // 7041 Command Interface
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handles every command port event. Connection failures and timeouts close the connection.
        /// GET_ALL_COMPLETED starts the capture port once verification is pending. COMMAND_READ copies
        /// sensor replies into fields and controls. Control updates are queued through
        /// Helpers.BeginInvoke rather than made inline.
        /// </summary>
        private void OnBannerCommandPortEvent(object sender, CommandPortEventArgs e)
        {
            // CONNECTED is the only branch that changes state without queuing. It increments the
            // connection counter directly on the thread that raised the event and changes no
            // control.
            if (e.EventType == CommandPortEventType.CONNECTED)
            {
                // The counter only grows here; no branch of this handler lowers or resets it.
                _BannerCommandPortTotalConnections++;
            }
            else if (e.EventType == CommandPortEventType.COMMAND_COMPLETED)
            {
                // The response text is read from the port when the queued action runs, not when
                // the event fires, so if another command completes in between, the box shows the
                // newer text.
                Helpers.BeginInvoke(() =>
                {
                    _LastResponseEditBox.Text = _bannerCommandPort.LastResponseText;
                });                        
        
            }
            else if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
            {
                // The connection is closed as Disconnected before the modal message box is shown,
                // so the session is already torn down while the box waits for the user.
                Helpers.BeginInvoke(() =>
                {
                    this.TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                    System.Windows.MessageBox.Show("[Command Port] The connection to the sensor failed");
                });
            }
            else if (e.EventType == CommandPortEventType.RECEIVE_TIMEOUT)
            {
                // A receive timeout is handled exactly like a connection failure apart from the
                // message text.
                Helpers.BeginInvoke(() =>
                {
                    // As with a connection failure, the connection is terminated as Disconnected
                    // before the blocking message box appears.
                    this.TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                    System.Windows.MessageBox.Show("[Command Port] A Command port timeout was detected.");
                });
            }
            else if (e.EventType == CommandPortEventType.COMMAND_FAILED)
            {
                // A failed command does not close the connection; only the response box changes,
                // and it overwrites whatever the last successful response left there.
                Helpers.BeginInvoke(() =>
                {
                    _LastResponseEditBox.Text = "[Command Port] The most recent Command Failed";
                });
            }
            else if (e.EventType == CommandPortEventType.SOCK_EXCEPTION)
            {
                // Socket exceptions also leave the connection open here; the error text is written
                // into the response box and shown in a modal box.
                Helpers.BeginInvoke(() =>
                {
                    // A SOCK_EXCEPTION event with a null ErrString produces no output at all.
                    if (e.ErrString != null)
                    {
                        // string.Copy gives the box its own string instance holding the same text
                        // as ErrString.
                        _LastResponseEditBox.Text = string.Copy(e.ErrString);
                        // The message box shows the same text as the response box, with a command
                        // port prefix added in front.
                        System.Windows.MessageBox.Show("[Command Port] " + e.ErrString);
                    }
                });
            }

            //Command Port Channel Verification
            else if (e.EventType == CommandPortEventType.GET_ALL_COMPLETED)
            {
                // These fields are refreshed on every GET_ALL_COMPLETED event, even when no verification
                // is in progress, so the application ID and config always follow the latest one
                // the command port reports.
                _IsCommandInterfaceLoggingEnabled = true;
                // These writes run on the event's thread, outside Helpers.BeginInvoke, so the
                // application ID and config are already updated when the queued capture-port step
                // below reads _SensorApplicationConfig.
                _SensorApplicationID = _bannerCommandPort.ApplicationID;
                // LookupAppConfig maps the ID reported by the port to a configuration object. The
                // IsDatumsEnabled and Is3DMasksEnabled flags read further down come from this
                // object.
                _SensorApplicationConfig = ApplicationConfig.LookupAppConfig(_SensorApplicationID);
                // Only the capture-port handoff depends on verification being pending; without the
                // flag the event just refreshes the fields above.
                if (BannerProtocolVerification == true)
                {
                    // The handoff itself is queued, so the capture-port null check and the connect
                    // use the value _SensorCapturePort has when the queued action runs.
                    Helpers.BeginInvoke(() =>
                    {
                        // With no capture port, BannerProtocolVerification stays true and nothing
                        // is saved, so a later GET_ALL_COMPLETED can still complete the connection.
                        if (_SensorCapturePort == null)
                        {
                            System.Windows.MessageBox.Show("[Command Port] Connection port is busy, please try again.");
                        }
                        else
                        {

                            // Verified on port 32000, start port 32200 and continue sensor connection
                            BannerProtocolVerification = false;
                            // The flag is already cleared above, so a repeat GET_ALL_COMPLETED
                            // event skips this handoff. The verified address is written to user
                            // settings and saved before the datum read and capture connect are
                            // attempted.
                            TOFViewer.Properties.Settings.Default.BannerIPAddr = _SensorParameters.SensorIPAddress;
                            TOFViewer.Properties.Settings.Default.Save();

                            // Datums are read only when the looked-up config enables datums or 3D
                            // masks; either flag alone is enough.
                            if ((_SensorApplicationConfig.IsDatumsEnabled) || (_SensorApplicationConfig.Is3DMasksEnabled))
                            {
                                // The datum read is issued before the capture port is connected,
                                // with false as its first argument and a local string passed by
                                // reference.
                                string datum_config_string = "";
                                ReadDatumsFromSensor(false, ref datum_config_string);
                            }

                            // Connecting the capture port is the last step of the handshake. The
                            // sensor address, host address and port number all come from
                            // _SensorParameters, the same source as the saved IP.
                            _SensorCapturePort.Connect(_SensorParameters.SensorIPAddress, _SensorParameters.HostIPAddress, _SensorParameters.PortNumber);
                        }
                    });
                }
            }

            // Handle a read reply (COMMAND_READ) event from the Command Port
            else if (e.EventType == CommandPortEventType.COMMAND_READ)
            {
                // Every read reply is processed inside one queued action, so the field writes in
                // the switch below happen when the action runs, not when the event is raised. This
                // is the only branch that reads e.Cmd.
                Helpers.BeginInvoke(() =>
                {
                    if (e.Cmd != null)
                    {

                       // Only READ_OP replies are handled. Other CmdOp values and a null Cmd are
                       // dropped without any UI change.
                       if (e.Cmd.CmdOp == TOF3DLibrary.CommandOp.READ_OP)
                       {
                            // A reply whose command carries an input object bypasses the object
                            // switch entirely. CmdObj is not examined, and the result goes only to
                            // that object.
                            if (e.Cmd.CmdInput != null)
                            {
                                // The as cast yields null for an input of another type, and the
                                // null-conditional call then skips Set, so such a reply changes
                                // nothing.
                                var input = e.Cmd.CmdInput as CInputData;
                                input?.Set(e.Cmd.CmdRst);
                            }
                            else
                            {
                                // Each case below matches one sensor object and copies CmdRst, the
                                // reply text, into a field, a control or both. Objects without a
                                // case fall to the default and are dropped.
                                switch (e.Cmd.CmdObj)
                                {
                                    case CommandObj.MAC_ADDR_OBJ:
                                        // The MAC, subnet and gateway replies update fields only;
                                        // no control is set from them in this handler.
                                        _SensorMACAddress = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.SUBNET_MASK_OBJ:
                                        _SensorSubNetMask = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.GATEWAY_ADDRESS_OBJ:
                                        _SensorGatewayAddress = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.SERIAL_NUM_OBJ:
                                        // The serial number goes to its text box only and is not
                                        // kept in a field.
                                        _SensorSerialNumberTextBox.Text = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.MODEL_NAME_OBJ:
                                        // The model name fills both the sensor info box and the
                                        // firmware-update panel from the same reply text.
                                        _SensorModelNumberTextBox.Text = e.Cmd.CmdRst;
                                        _FWUpdateModelTextBlock.Text = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.VENDOR_NAME_OBJ:
                                        // The vendor name appears only in the firmware-update
                                        // panel.
                                        _FWUpdateVendorNameTextBlock.Text = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.BOOTLOADER_VER_OBJ:
                                        _BootloaderVersionTextBlock.Text = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.FIRMWARE_VER_OBJ:
                                        // The plain and extended firmware versions both write the
                                        // same text block, so the block shows whichever reply is
                                        // processed last.
                                        _FWUpdateFirmwareVersionTextBlock.Text = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.FIRMWARE_VER_EXT_OBJ:
                                        _FWUpdateFirmwareVersionTextBlock.Text = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.BUILD_SHA_OBJ:
                                        _FWUpdateBuildSHATextBlock.Text = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.DISCRETE_OUTPUT_POLARITY_OBJ:
                                        // Convert.ToInt16 parses the reply as a 16-bit integer.
                                        // Values 0, 1 and 2 select the combo item at the same
                                        // index; any other value is stored in the field but leaves
                                        // the combo box's selection as it was.
                                        _SensorDiscreteOutputPolarity = Convert.ToInt16(e.Cmd.CmdRst);
                                        switch (_SensorDiscreteOutputPolarity)
                                        {
                                            case 0 /* SENSOR_DISCRETE_OUTPUT_ACTIVE_LOW */:
                                                _DiscreteOutputPolarityComboBox.SelectedIndex = 0;
                                                break;

                                            case 1 /* SENSOR_DISCRETE_OUTPUT_ACTIVE_HIGH */:
                                                _DiscreteOutputPolarityComboBox.SelectedIndex = 1;
                                                break;

                                            case 2 /* SENSOR_DISCRETE_OUTPUT_DISABLED */:
                                                _DiscreteOutputPolarityComboBox.SelectedIndex = 2;
                                                break;
                                        }
                                        break;
                                    case CommandObj.DEVICE_NAME_OBJ:
                                        // The device name and unique ID are each kept in both a
                                        // text box and a field, both taking the identical reply
                                        // text.
                                        _SensorDeviceNameTextBox.Text = e.Cmd.CmdRst;
                                        _SensorDeviceName = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.DEVICE_UNIQUE_ID_OBJ:
                                        _SensorDeviceUniqueIDTextBox.Text = e.Cmd.CmdRst;
                                        _SensorDeviceUniqueID = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.APPLICATION_ID_OBJ:
                                        // Convert.ToUInt16 accepts 0 to 65535 and throws for text
                                        // outside that range or not an integer. The config is then
                                        // looked up again from the new ID, matching what the
                                        // GET_ALL_COMPLETED branch does with the port's own
                                        // ApplicationID.
                                        _SensorApplicationID = Convert.ToUInt16(e.Cmd.CmdRst);
                                        _SensorApplicationConfig = ApplicationConfig.LookupAppConfig(_SensorApplicationID);

                                        // Update the global device application ID for th app
                                        _bannerCommandPort.ApplicationID = _SensorApplicationID;
                                        // These visibility checks read Supports flags on the port
                                        // only after its ApplicationID was assigned above. The
                                        // flow teach expander and the background suppression panel
                                        // share the SupportsFlowSurfaceFind flag.
                                        _FlowInputsTeachExpander.Visibility = _bannerCommandPort.SupportsFlowSurfaceFind ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                        _BackgroundSuppressionModeStackPanel.Visibility = _bannerCommandPort.SupportsFlowSurfaceFind ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                        _TeachLocateMaxDistanceStackPanel.Visibility = _bannerCommandPort.SupportsTeachLocateMaxDistance ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                        break;
                                    case CommandObj.PLATFORM_ID_OBJ:
                                        // The platform ID is shown as received text but stored as
                                        // Int32 and copied onto the command port, the same way the
                                        // application ID is.
                                        _SensorPlatformIDTextBox.Text = e.Cmd.CmdRst;
                                        _SensorPlatformID = Convert.ToInt32(e.Cmd.CmdRst);

                                        _bannerCommandPort.PlatformID = _SensorPlatformID;
                                        break;
                                    case CommandObj.PLATFORM_REVISION_OBJ:
                                        // The platform revision is shown and stored as Int32 but,
                                        // unlike the platform ID, is not copied onto the port.
                                        _SensorPlatformRevisionTextBox.Text = e.Cmd.CmdRst;
                                        _SensorPlatformRevision = Convert.ToInt32(e.Cmd.CmdRst);
                                        break;
                                    case CommandObj.TEST_FLAGS_OBJ:
                                        // Test flags are parsed as UInt32 and shown as eight
                                        // upper-case hex digits. A reply of "255" displays as
                                        // 0x000000FF, and "0" as 0x00000000.
                                        _SensorTestFlagsTextBox.Text = String.Format("0x{0:X8}", Convert.ToUInt32(e.Cmd.CmdRst));
                                        break;
                                    case CommandObj.LASER_SAFETY_LOCK_OBJ:
                                        // The laser safety lock reply is shown as raw text with no
                                        // parsing.
                                        _SensorLaserSafetyLockTextBox.Text = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.SYSTEM_STATUS_OBJ:
                                        {
                                            // Only the two codes 1100 and 1101 switch the window
                                            // into the fault view, and only outside ENGINEERING
                                            // display mode. Any other code, or any code in
                                            // ENGINEERING mode, changes nothing.
                                            int error_code = Convert.ToInt32(e.Cmd.CmdRst);
                                            if ( (error_code == 1100 || error_code == 1101) && (_UserDisplayMode != UserDisplayMode.ENGINEERING) )
                                            {
                                                // The "0000" format pads to at least four digits;
                                                // both codes that reach here already have four, so
                                                // the text is the code itself.
                                                _ReturnToFactoryUserControl._ErrorCodeTextBlock.Text = String.Format("{0:0000}",error_code);
                                                _ReturnToFactoryUserControl._TitleTextBlock.Text = "Sensor Problem Detected";
                                                _ReturnToFactoryUserControl._MessageTextBlock.Text = "The sensor detected a problem and has stopped processing data." + System.Environment.NewLine +
                                                                                                     "Some services may still be functioning such as communications & status indicators." + System.Environment.NewLine +
                                                                                                     "Note the error code (see above) and onboard status indicators if possible." + System.Environment.NewLine +
                                                                                                     "Please contact Contoso sales support for warranty repair/replacement if the problem persists.";
                                                // Each feature expander is both hidden from layout
                                                // and folded; nothing in this handler makes them
                                                // visible again.
                                                _SensorSettingsExpander.Visibility = System.Windows.Visibility.Collapsed;
                                                _SensorSettingsExpander.IsExpanded = false;

                                                _TeachLocateExpander.Visibility = System.Windows.Visibility.Collapsed;
                                                _TeachLocateExpander.IsExpanded = false;

                                                _BinfillExpander.Visibility = System.Windows.Visibility.Collapsed;
                                                _BinfillExpander.IsExpanded = false;

                                                _FlowExpander.Visibility = System.Windows.Visibility.Collapsed;
                                                _FlowExpander.IsExpanded = false;

                                                _FlowDataExpander.Visibility = System.Windows.Visibility.Collapsed;
                                                _FlowDataExpander.IsExpanded = false;

                                                _DatumsInputsExpander.Visibility = System.Windows.Visibility.Collapsed;
                                                _DatumsInputsExpander.IsExpanded = false;

                                                _DatumsResultsExpander.Visibility = System.Windows.Visibility.Collapsed;
                                                _DatumsResultsExpander.IsExpanded = false;

                                                // The maintenance expander is only folded, not
                                                // hidden, so it stays on screen in the fault view.
                                                _SensorMaintenanceExpander.IsExpanded = false;

                                                // The fault flag is set here and nothing in this
                                                // handler clears it.
                                                _SensorCustomerModeFault = true;

                                                // The overlay is made visible last, after its texts
                                                // are filled and the feature panels are hidden.
                                                this._ReturnToFactoryUserControl.Visibility = System.Windows.Visibility.Visible;
                                            }
                                        }
                                        break;

                                    case CommandObj.CPU_VERSION_OBJ:
                                        // The CPU and illumination versions are shown as raw reply
                                        // text and are not stored in fields.
                                        _SensorCPUVersionTextBox.Text = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.ILLUMINATION_VERSION_OBJ:
                                        _SensorIlluminationVersionTextBox.Text = e.Cmd.CmdRst;
                                        break;
                                    case CommandObj.DEVICE_PART_NUMBER_OBJ:
                                        // The part number is stored in the field first and the
                                        // text box is filled from that field, so both hold the
                                        // same text.
                                        _SensorDevicePartNumber = e.Cmd.CmdRst;
                                        _SensorDevicePartNumberTextBox.Text = _SensorDevicePartNumber;

                                        // Update the global device part number for use w/ Port 5000
                                        _bannerCommandPort.DevicePartNumber = _SensorDevicePartNumber;
                                        break;

                                    // Firmware version
                                    case CommandObj.FIRMWARE_PART_NUMBER_OBJ:
                                        // The firmware and bootloader part numbers only fill their
                                        // text boxes.
                                        _SensorFirmwarePartNumberTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    // Bootloader version
                                    case CommandObj.BOOTLOADER_PART_NUMBER_OBJ:
                                        _SensorBootLoaderPartNumberTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.ILLUMINATION_POW_OBJ:
                                        try
                                        {
                                            // The first attempt parses the reply as an integer. A
                                            // reply such as "42.6" makes Convert.ToInt32 throw and
                                            // drops to the float fallback.
                                            int value = Convert.ToInt32(e.Cmd.CmdRst);
                                           // The percent controls and the plain power controls are
                                           // both set from the one value, so the two slider and
                                           // box pairs show the same number after each reply.
                                           _IlluminationPowerPercentSlider.Value = value;
                                           _IlluminationPowerPercentEditBox.Text = value.ToString();
                                           _IlluminationPowerSlider.Value = value;
                                           _IlluminationPowEditBox.Text = value.ToString();
                                        }
                                        catch (Exception)
                                        {
                                            // Fallback as float to be rounded (for now, better to make "SensorParameters" purely in float)
                                            try
                                            {
                                                // Convert.ToSingle parses with the current culture.
                                                // Math.Round rounds halves to even, so "42.6" gives
                                                // 43, "42.5" gives 42 and "43.5" gives 44.
                                                Single ValueSingle = Convert.ToSingle(e.Cmd.CmdRst);
                                                Int32 Value = Convert.ToInt32( Math.Round(ValueSingle) );
                                                _IlluminationPowerPercentSlider.Value = Value;
                                                _IlluminationPowerPercentEditBox.Text = Value.ToString();
                                                _IlluminationPowerSlider.Value = Value;
                                                _IlluminationPowEditBox.Text = Value.ToString();
                                            }
                                            catch (Exception)
                                            {
                                                // Do Nothing
                                            }
                                        }
                                        // When both parses fail, the four controls keep their
                                        // previous values and the reply is dropped without a
                                        // message.
                                        break;

                                    case CommandObj.ILLUMINATION_PREHEAT_OBJ:
                                        {
                                            // Preheat and premix replies are parsed as Int32 and
                                            // copied to their slider and box without any Supports
                                            // check, unlike the cases that follow.
                                            int value = Convert.ToInt32(e.Cmd.CmdRst);
                                            _IlluminationPreHeatSlider.Value = value;
                                            _IlluminationPreHeatEditBox.Text = value.ToString();
                                        }
                                        break;

                                    case CommandObj.ILLUMINATION_PREMIX_OBJ:
                                        {
                                            int value = Convert.ToInt32(e.Cmd.CmdRst);
                                            _IlluminationPreMixSlider.Value = value;
                                            _IlluminationPreMixEditBox.Text = value.ToString();
                                        }
                                        break;

                                    case CommandObj.ILLUMINATION_POT_OBJ:
                                        {
                                            // POT, DAC, duty cycle, DCS mode, phase shift and gain
                                            // mode replies are applied only when the port reports
                                            // support for that feature. Otherwise the reply is
                                            // ignored and the controls keep their values.
                                            if (_bannerCommandPort.SupportsIlluminationPot)
                                            {
                                                int value = Convert.ToInt32(e.Cmd.CmdRst);
                                                _IlluminationPOTSlider.Value = value;
                                                _IlluminationPOTEditBox.Text = value.ToString();
                                            }
                                        }
                                        break;

                                    case CommandObj.ILLUMINATION_DAC_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsIlluminationDAC)
                                            {
                                                int value = Convert.ToInt32(e.Cmd.CmdRst);
                                                _IlluminationDACSlider.Value = value;
                                                _IlluminationDACEditBox.Text = value.ToString();
                                            }
                                        }
                                        break;

                                    case CommandObj.DUTY_CYCLE_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsDutyCycle)
                                            {
                                                int value = Convert.ToInt32(e.Cmd.CmdRst);
                                                // The reply is used directly as the combo box
                                                // position, so a reply of n selects the item at
                                                // zero-based index n.
                                                _DutyCycleComboBox.SelectedIndex = value;
                                            }
                                        }
                                        break;

                                    case CommandObj.DCS_MODE_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsDCSMode)
                                            {
                                                int value = Convert.ToInt32(e.Cmd.CmdRst);
                                                // DCS mode follows the same rule as duty cycle: the
                                                // parsed number is the zero-based item index.
                                                _DCSModeComboBox.SelectedIndex = value;
                                            }
                                        }
                                        break;

                                    case CommandObj.PHASE_SHIFT_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsPhaseShift)
                                            {
                                                int value = Convert.ToInt32(e.Cmd.CmdRst);
                                                // Phase shift is set through SelectedValue, so the
                                                // reply is matched against the items' values rather
                                                // than their positions, unlike duty cycle and DCS
                                                // mode.
                                                _PhaseShiftComboBox.SelectedValue = value;
                                            }
                                        }
                                        break;

                                    case CommandObj.GAIN_MODE_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsGainMode)
                                            {
                                                int value = Convert.ToInt32(e.Cmd.CmdRst);
                                                // Gain mode drives a slider and its text box from
                                                // the same parsed integer.
                                                _GainModeSlider.Value = value;
                                                _GainModeEditBox.Text = value.ToString();
                                            }
                                        }
                                        break;

                                    case CommandObj.FOCAL_LENGTH_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsFocalLength)
                                            {
                                                // Focal length, pixel pitch and mounting angles are
                                                // parsed as doubles for the sliders, while the text
                                                // boxes get the reply text unchanged. A reply of
                                                // "4.50" therefore shows as typed while the slider
                                                // holds 4.5.
                                                _FocalLengthSlider.Value = Convert.ToDouble(e.Cmd.CmdRst);
                                                _FocalLengthEditBox.Text = e.Cmd.CmdRst;
                                            }
                                        }
                                        break;

                                    case CommandObj.PIXELPITCH_X_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsPixelPitchX)
                                            {
                                                // Pixel pitch X and Y are gated by separate Supports
                                                // flags, so one can be applied while the other is
                                                // ignored.
                                                _PixelPitchXSlider.Value = Convert.ToDouble(e.Cmd.CmdRst);
                                                _PixelPitchXEditBox.Text = e.Cmd.CmdRst;
                                            }
                                        }
                                        break;

                                    case CommandObj.PIXELPITCH_Y_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsPixelPitchY)
                                            {
                                                _PixelPitchYSlider.Value = Convert.ToDouble(e.Cmd.CmdRst);
                                                _PixelPitchYEditBox.Text = e.Cmd.CmdRst;
                                            }
                                        }
                                        break;

                                    case CommandObj.PITCH_DEGREES_OBJ:
                                        {
                                            // Pitch, roll and yaw share the single
                                            // SupportsSensorMountingAngles flag, so all three are
                                            // applied or all three are ignored.
                                            if (_bannerCommandPort.SupportsSensorMountingAngles)
                                            {
                                                _PitchDegreesSlider.Value = Convert.ToDouble(e.Cmd.CmdRst);
                                                _PitchDegreesTextBox.Text = e.Cmd.CmdRst;
                                            }
                                        }
                                        break;
                                    case CommandObj.ROLL_DEGREES_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsSensorMountingAngles)
                                            {                 
                                                _RollDegreesSlider.Value = Convert.ToDouble(e.Cmd.CmdRst);
                                                _RollDegreesTextBox.Text = e.Cmd.CmdRst;
                                            }
                                        }
                                        break;
                                    case CommandObj.YAW_DEGREES_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsSensorMountingAngles)
                                            {
                                                _YawDegreesSlider.Value = Convert.ToDouble(e.Cmd.CmdRst);
                                                _YawDegreesTextBox.Text = e.Cmd.CmdRst;
                                            }
                                        }
                                        break;
                                    case CommandObj.DHCP_MODE_OBJ:
                                        // Only the exact text "1" checks the box; "0", "true", "
                                        // 1" or any other reply unchecks it.
                                        _DHCPCheckBox.IsChecked = (e.Cmd.CmdRst == "1");
                                        break;
                                    case CommandObj.INDUSTRIAL_PROTOCOL_MODE_OBJ:
                                        // Industrial protocol and trigger mode are stored as Int32
                                        // fields first and then handed to their SetXFromDevice
                                        // helpers, which receive the stored value.
                                        _SensorIndustrialProtocolMode = Convert.ToInt32(e.Cmd.CmdRst);
                                        SetIndustrialProtocolModeFromDevice(_SensorIndustrialProtocolMode);
                                        break;
                                    case CommandObj.TRIGGER_MODE_OBJ:
                                        _SensorTriggerMode = Convert.ToInt32(e.Cmd.CmdRst);
                                        SetTriggerModeFromDevice(_SensorTriggerMode);
                                        break;
                                    case CommandObj.TRIGGER_INTERVAL_OBJ:
                                        _SensorTriggerIntervalMsec = Convert.ToInt32(e.Cmd.CmdRst);
                                        // The trigger interval drives the _TriggerDelaySlider and
                                        // _TriggerDelayEditBox controls and is also kept in
                                        // _SensorTriggerIntervalMsec.
                                        _TriggerDelaySlider.Value = _SensorTriggerIntervalMsec;
                                        _TriggerDelayEditBox.Text = _SensorTriggerIntervalMsec.ToString();
                                        break;
                                    case CommandObj.LOWER_LIMIT_OBJ:
                                        {
                                            int value = Convert.ToInt32(e.Cmd.CmdRst);
                                            // Parsing and reformatting normalizes the text, so
                                            // "+0050" is shown as "50". The upper limit case does
                                            // the same.
                                            _LowerLimitEditBox.Text = value.ToString();
                                        }
                                        break;
                                    case CommandObj.UPPER_LIMIT_OBJ:
                                        {
                                            int value = Convert.ToInt32(e.Cmd.CmdRst);
                                            _UpperLimitEditBox.Text = value.ToString();
                                        }
                                        break;
                                    case CommandObj.FRAME_AVG_MODE_EN_OBJ:
                                        { 
                                            if (_bannerCommandPort.SupportsTemporalFilter)
                                            {
                                            // Capture and Set State without generating an change event if same
                                                bool enable_state = Convert.ToBoolean(Convert.ToInt32(e.Cmd.CmdRst));
                                                if (Convert.ToBoolean(_SensorTemporalFilteringCheckBox.IsChecked) != enable_state)
                                                    _SensorTemporalFilteringCheckBox.IsChecked = enable_state;
                                            }
                                        }
                                        break;
                                    case CommandObj.FRAME_AVG_NUM_OBJ: 
                                        {
                                            if (_bannerCommandPort.SupportsTemporalFilter)
                                            {
                                                int value = Convert.ToInt32(e.Cmd.CmdRst);
                                                // The comparison is on the formatted integer, so a
                                                // box holding "05" is rewritten to "5" even though
                                                // the numbers match.
                                                if (_SensorTemporalFilteringTextBox.Text != value.ToString())
                                                    _SensorTemporalFilteringTextBox.Text = value.ToString();
                                            }
                                        }
                                        break;
                                    case CommandObj.OUTPUTMODE_OBJ:
                                        // Output mode has no Supports check and no field here; the
                                        // parsed value goes straight to SetOutputModeFromDevice.
                                        SetOutputModeFromDevice(Convert.ToInt32(e.Cmd.CmdRst));
                                        break;

                                    case CommandObj.FMOD_OBJ:
                                        {
                                            if (_bannerCommandPort.SupportsFeatureFMod)
                                            {
                                                // FMod is handed to SetFModFromDevice only when
                                                // SupportsFeatureFMod is true; otherwise the reply
                                                // is dropped.
                                                SetFModFromDevice(Convert.ToInt32(e.Cmd.CmdRst));
                                            }
                                        }
                                        break;
        
                                    case CommandObj.BIN_FILL_INPUTS_OBJ:
                                        // Special Handling
                                        UpdateBinFillParametersViaCommandChannel(e.Cmd.CmdRst);
                                        break;

                                    case CommandObj.DEVICE_PROTOCOL:
                                        {
                                            // Version replies are acted on only while
                                            // BannerProtocolVerification is true. Once the
                                            // GET_ALL_COMPLETED path or a failure clears the flag, later
                                            // replies for this object are ignored.
                                            if (BannerProtocolVerification == false)
                                                break;

                                            //Command Port Application Protocol
                                            int value = -1;
                                            // value starts at -1, so a reply that fails to parse
                                            // falls into the invalid branch below, just as a
                                            // reported zero or negative version does.
                                            try
                                            {
                                                value = Convert.ToInt32(e.Cmd.CmdRst);
                                            }
                                            catch (Exception)
                                            {
                                                // Do Nothing
                                            }

                                            // The parsed result, valid or not, is stored on the
                                            // port before the check, so the port's ProtocolVersion
                                            // holds -1 after an unparseable reply.
                                            _bannerCommandPort.ProtocolVersion = value;
                                            if (_bannerCommandPort.ProtocolVersion <= 0)
                                            {
                                                // NOTE: Protocol Verificaion did not complete and it looks like sensor protocol is wrong
                                                //       Close the port and try reconnecting again
                                                _BannerCommandPortConnectionRetries++;
                                                // Each invalid reply raises the counter by one and
                                                // re-requests the version while the counter is at or
                                                // below BANNER_COMMAND_PORT_CONNECTION_MAX_RETRIES.
                                                // The first invalid reply that pushes it past the
                                                // maximum ends the connection instead. This handler
                                                // never resets the counter.
                                                if (_BannerCommandPortConnectionRetries <= MainWindow.BANNER_COMMAND_PORT_CONNECTION_MAX_RETRIES)
                                                {
                                                    // The re-request is sent with logging turned off. If
                                                    // its reply arrives as another DEVICE_PROTOCOL read,
                                                    // it passes through this case again while the flag
                                                    // is still true.
                                                    _bannerCommandPort.GetDeviceProtocolVersion(/* logging_enabled = */ false);
                                                }
                                                else
                                                {
                                                    // The teardown is queued as a further action rather
                                                    // than run inline inside the action already
                                                    // executing.
                                                    Helpers.BeginInvoke(() =>
                                                    {
                                                        TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                                                        // Clearing the flag after termination makes any
                                                        // later DEVICE_PROTOCOL reply take the early break
                                                        // above.
                                                        BannerProtocolVerification = false;

                                                        System.Windows.MessageBox.Show("[Command Port] Sensor Protocol invalid, Please power cycle sensor and try again.", "Protocol Invalid", System.Windows.MessageBoxButton.OK);
                                                    });
                                                }
                                            }
                                            else 
                                            {
                                                // A positive version must still pass
                                                // IsDeviceProtocolSupported. Only then is it copied
                                                // to _ConnectedDeviceProtocolVersion and the panels
                                                // configured.
                                                if (IsDeviceProtocolSupported(_bannerCommandPort.ProtocolVersion) == true)
                                                {
                                                    // Update global variable
                                                    _ConnectedDeviceProtocolVersion = _bannerCommandPort.ProtocolVersion;

                                                    // The cutoff is strictly greater than 4: version 5
                                                    // shows the three panels and version 4 hides them.
                                                    // The POT panel's setting here is replaced a few
                                                    // statements later by the SupportsIlluminationPot
                                                    // check.
                                                    if (_bannerCommandPort.ProtocolVersion > 4)
                                                    { 
                                                        _SensorTemporalFilteringStackPanel.Visibility = System.Windows.Visibility.Visible;
                                                        _DutyCycleStackPanel.Visibility = System.Windows.Visibility.Visible;
                                                        _IlluminationPOTStackPanel.Visibility = System.Windows.Visibility.Visible;
                                                    }
                                                    else
                                                    { 
                                                        _SensorTemporalFilteringStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                                                        _DutyCycleStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                                                        _IlluminationPOTStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                                                    }

                                                    // Each remaining panel's visibility follows one
                                                    // Supports flag on the port, evaluated after the
                                                    // port's ProtocolVersion has been set above.
                                                    _DiscreteOutputPolarityStackPanel.Visibility = _bannerCommandPort.SupportsDiscreteOutputPolarity ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                                    _IlluminationPowerStackPanel.Visibility = _bannerCommandPort.SupportsIlluminationPowerPercent ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                                    _IlluminationPOTStackPanel.Visibility = _bannerCommandPort.SupportsIlluminationPot ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                                    _IlluminationDACStackPanel.Visibility = _bannerCommandPort.SupportsIlluminationDAC ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                                    _IlluminationPreMixStackPanel.Visibility = _bannerCommandPort.SupportsIlluminationPreMix ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                                    _DCSModeStackPanel.Visibility = _bannerCommandPort.SupportsDCSMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                                    _GainModeStackPanel.Visibility = _bannerCommandPort.SupportsGainMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                                    _FocalLengthStackPanel.Visibility = _bannerCommandPort.SupportsFocalLength ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                                    _PixelPitchXStackPanel.Visibility = _bannerCommandPort.SupportsPixelPitchX ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                                    _PixelPitchYStackPanel.Visibility = _bannerCommandPort.SupportsPixelPitchY ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                                    _PhaseShiftStackPanel.Visibility  = _bannerCommandPort.SupportsPhaseShift  ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                                                    // The build SHA row in the firmware-update panel and
                                                    // the factory save button are gated the same way, by
                                                    // SupportsBuildSHA and SupportsFactorySaveAll.
                                                    _FWUpdateBuildSHAStackPanel.Visibility = _bannerCommandPort.SupportsBuildSHA ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        
                                                    _SaveFactorySettingsButton.Visibility = _bannerCommandPort.SupportsFactorySaveAll ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                                                    // All user settings are requested only after the
                                                    // panel visibility above is set. Their replies come
                                                    // back through COMMAND_READ and fill the controls
                                                    // gated by the same Supports flags.
                                                    _bannerCommandPort.GetAllUserSettings(/* delayBeforeCommand */ 60);
                                                }
                                                else
                                                {
                                                    // An unsupported positive version ends the session
                                                    // at once with no retry, unlike the zero or negative
                                                    // case.
                                                    Helpers.BeginInvoke(() =>
                                                    {
                                                        TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                                                        BannerProtocolVerification = false;

                                                        System.Windows.MessageBox.Show("[Command Port] Sensor Protocol not supported, Please update TOFViewer to the latest version and try again.", "Protocol Mismatch", System.Windows.MessageBoxButton.OK);
                                                    });
                                                }
                                            }
                                        }
                                        break;

                                    case CommandObj.FIRMWARE_UPDATE:
                                        {
                                            // The update result is handled in a further queued
                                            // action, which reads e.Cmd.CmdRst when that action
                                            // runs.
                                            Helpers.BeginInvoke(() =>
                                            {
                                                // Success is any reply that contains "OK" anywhere.
                                                // On success the connection is closed in the
                                                // Rebooting state. On failure the connection is
                                                // left open and only the reply is shown.
                                                if (e.Cmd.CmdRst.Contains("OK"))
                                                {
                                                    System.Windows.MessageBox.Show("Firmware has been installed, connection to the device will now be closed.", "Firmware Update", System.Windows.MessageBoxButton.OK);
                                                    // The message box is shown first, and the connection
                                                    // is closed only after the user dismisses it.
                                                    TerminateSensorConnection(SensorDescriptor.State.Rebooting, false);
                                                }
                                                else
                                                {
                                                    System.Windows.MessageBox.Show("[Command Port] Firmware update failed: " + e.Cmd.CmdRst.ToString(), "Firmware Update", System.Windows.MessageBoxButton.OK);
                                                }
                                            });
                                        }
                                        break;

                                    case CommandObj.BOOTLOADER_UPDATE:
                                        {
                                            Helpers.BeginInvoke(() =>
                                            {
                                                // Same rule as the firmware reply: any "OK"
                                                // substring counts as success and closes the
                                                // connection as Rebooting. Anything else leaves
                                                // the connection open.
                                                if (e.Cmd.CmdRst.Contains("OK"))
                                                {
                                                    System.Windows.MessageBox.Show("Bootloader has been installed, connection to the device will now be closed.", "Bootloader Update", System.Windows.MessageBoxButton.OK);
                                                    // As with firmware, the connection is closed only
                                                    // after the user dismisses the message box.
                                                    TerminateSensorConnection(SensorDescriptor.State.Rebooting, false);
                                                }
                                                else
                                                {
                                                    System.Windows.MessageBox.Show("[Command Port] Bootloader update failed: " + e.Cmd.CmdRst.ToString(), "Bootloader Update", System.Windows.MessageBoxButton.OK);
                                                }
                                            });
                                        }
                                        break;

                                    case CommandObj.TEACH_LOCATE_MODE_OBJ:
                                        // The reply is stored as the command ID. The values 1010,
                                        // 1011, 1015 and 1016 select combo positions 0 to 3 in
                                        // that order; any other value is still stored but leaves
                                        // the selection unchanged.
                                        _TeachLocateInputCommandID = Convert.ToInt32(e.Cmd.CmdRst);
                                        switch (_TeachLocateInputCommandID)
                                        {
                                            case 1010:
                                                _TeachLocateModeComboBox.SelectedIndex = 0;
                                                break;

                                            case 1011:
                                                _TeachLocateModeComboBox.SelectedIndex = 1;
                                                break;

                                            case 1015:
                                                _TeachLocateModeComboBox.SelectedIndex = 2;
                                                break;

                                            case 1016:
                                                _TeachLocateModeComboBox.SelectedIndex = 3;
                                                break;
                                        }
                                        break;

                                    case CommandObj.TEACH_LOCATE_TOLERANCE_X_MM_OBJ:
                                        // The tolerances, margins and max distance are stored as
                                        // Int32, and their text boxes show the reply text as
                                        // received.
                                        _TeachLocateInputToleranceLengthXmm = Convert.ToInt32(e.Cmd.CmdRst);
                                        _TeachLocateToleranceLengthXTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.TEACH_LOCATE_TOLERANCE_Y_MM_OBJ:
                                        _TeachLocateInputToleranceWidthYmm = Convert.ToInt32(e.Cmd.CmdRst);
                                        _TeachLocateToleranceWidthYTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.TEACH_LOCATE_TOLERANCE_YAW_ANGLE_DEGREES_OBJ:
                                        // The yaw tolerance is parsed as Single and redisplayed
                                        // with at most two decimals, so 1.257 shows as "1.26", 3.0
                                        // as "3" and 2.5 as "2.5".
                                        _TeachLocateInputToleranceYawAngleDegrees = Convert.ToSingle(e.Cmd.CmdRst);
                                        _TeachLocateToleranceYawAngleTextBox.Text = String.Format("{0:0.##}", _TeachLocateInputToleranceYawAngleDegrees);
                                        break;

                                    case CommandObj.TEACH_LOCATE_LENGTH_X_MARGIN_OBJ:
                                        _TeachLocateInputLengthXMarginMM = Convert.ToInt32(e.Cmd.CmdRst);
                                        _TeachLocateLengthXMarginTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.TEACH_LOCATE_WIDTH_Y_MARGIN_OBJ:
                                        _TeachLocateInputWidthYMarginMM = Convert.ToInt32(e.Cmd.CmdRst);
                                        _TeachLocateWidthYMarginTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.TEACH_LOCATE_MAX_DISTANCE_MM_OBJ:
                                        // The max distance is kept as Int32 in the field, while
                                        // the text box gets the raw reply.
                                        _TeachLocateMaxDistanceMM = Convert.ToInt32(e.Cmd.CmdRst);
                                        _TeachLocateMaxDistanceTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.TRIGGER_DELAY_OFFSET_OBJ:
                                        // The trigger delay offset is stored only; no control is
                                        // set from it.
                                        _SensorTriggerDelayOffsetMsec = Convert.ToInt32(e.Cmd.CmdRst);
                                        break;

                                    case CommandObj.FLOW_BELT_DIRECTION_OBJ:
                                        _FlowInputBeltDirection = Convert.ToInt32(e.Cmd.CmdRst);
                                        // Belt direction is passed to the selector control as an
                                        // integer property rather than a text box.
                                        _FlowInputBeltSelector.FlowDirectionSelection = _FlowInputBeltDirection;
                                        break;

                                    case CommandObj.FLOW_BELT_SPEED_OBJ:
                                        // Belt speed is the only flow input parsed as Single; the
                                        // other flow inputs are parsed as Int32.
                                        _FlowInputBeltSpeedFPM = Convert.ToSingle(e.Cmd.CmdRst);
                                        _FlowInputBeltSpeedTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.FLOW_BELT_SCAN_LENGTH_OBJ:
                                        _FlowInputBeltScanLengthMM = Convert.ToInt32(e.Cmd.CmdRst);
                                        _FlowInputBeltScanSizeTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.FLOW_BELT_WIDTH_OBJ:
                                        _FlowInputBeltWidthMM = Convert.ToInt32(e.Cmd.CmdRst);
                                        _FlowInputBeltWidthTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.FLOW_SENSOR_Z_HEIGHT_OBJ:
                                        _FlowInputSensorZHeightMM = Convert.ToInt32(e.Cmd.CmdRst);
                                        _FlowInputSensorZHeightTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.FLOW_SENSOR_LATERAL_OFFSET_OBJ:
                                        _FlowInputSensorLateralOffsetMM = Convert.ToInt32(e.Cmd.CmdRst);
                                        _FlowInputSensorLateralOffsetTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.FLOW_CONTENT_MAXIMUM_HEIGHT_OBJ:
                                        _FlowInputContentMaximumHeightMM = Convert.ToInt32(e.Cmd.CmdRst);
                                        _FlowInputContentMaximumHeightTextBox.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.FLOW_CONTENT_PEAK_HEIGHT_LIMIT_OBJ:
                                        _FlowInputContentPeakHeightLimitMM = Convert.ToInt32(e.Cmd.CmdRst);
                                        // The peak height and load percent limits go to text
                                        // blocks rather than editable boxes.
                                        _FlowInputContentPeakHeightTextBlock.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.FLOW_CONTENT_LOAD_PERCENT_LIMIT_OBJ:
                                        _FlowInputContentLoadPercentLimit = Convert.ToInt32(e.Cmd.CmdRst);
                                        _FlowInputContentLoadPercentLimitTextBlock.Text = e.Cmd.CmdRst;
                                        break;

                                    case CommandObj.FLOW_ROI_MODE_OBJ:
                                        // The flow ROI mode reply is used directly as the combo
                                        // box's zero-based index.
                                        _FlowRoiModeComboBox.SelectedIndex = Convert.ToInt32(e.Cmd.CmdRst);
                                        break;

                                    case CommandObj.FLOW_SURFACE_FIND_LENGTH_OBJ:
                                        // The surface find length reply selects a zero-based
                                        // position in the background suppression combo box.
                                        _BackgroundSuppressionModeComboBox.SelectedIndex = Convert.ToInt32(e.Cmd.CmdRst);
                                        break;

                                    case CommandObj.FLOW_SURFACE_FIND_AMPLITUDE_OBJ:
                                        // The amplitude threshold is stored as Int32 and shown as
                                        // raw text in a text block.
                                        _FlowInputAmplitudeObjectThreshold = Convert.ToInt32(e.Cmd.CmdRst);
                                        _FlowInputAmplitudeThresholdTextBlock.Text = e.Cmd.CmdRst;
                                        break;

                                    // Objects with no case here are ignored and leave all fields
                                    // and controls unchanged.
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                });
            }                
        }
    }
}

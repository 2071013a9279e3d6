/*
 * Edits a sensor's name, IP address, subnet mask and gateway, through four input objects bound to
 * the command port, each with a minimum protocol number. The constructor fills them either from
 * the live session, when the connected sensor is the one being edited, or from the discovered
 * descriptor. SetIPWarning is handed to the IP input as a callback, and it caches its result in
 * _warning. SaveCommand reads _warning, asks for confirmation, then sends the changed values over
 * the command port (and reboots if it can), or, with no session, sends all values through the UDP
 * discovery service. The command's can-execute check also refreshes the name validation message.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using TOF3DLibrary;
using System.Threading;
using System.Windows;
using System.Net;
using System.Dynamic;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TOFViewer
{
    public class SensorEditDialogVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Null when the dialog was opened to add a new sensor rather than from a discovered peer.
        /// </summary>
        private readonly SensorDescriptor _descriptor;
        private BannerDiscoveryService _bannerDiscoveryService;
        private bool _isConnected;
        private SensorEditDialog _window;
        /// <summary>
        /// Only the descriptor branch of the constructor can set this; on the live-session path it
        /// stays false and is not read.
        /// </summary>
        private bool _supportsIPSettingsChangeWithoutReboot;
        private string _warning;
        private NetworkInterface _networkInterface;
        private List<NetworkInterfaceUserControl> _AllNetworkInterfaceUserControls;
        private List<DiscoveredSensor> _AllDiscoveredSensors;
        /// <summary>
        /// IP address as loaded by the constructor, so SetIPWarning does not report the sensor's
        /// own unchanged address as taken by a discovered sensor.
        /// </summary>
        private string IPAddrInitString;

        /// <summary>
        /// Sensor Name is only supported in protocol >=25
        /// </summary>
        public CInputString SensorName { get; private set; }
        public CInputIP IPAddr { get; private set; }
        public CInputIP IPSubnet { get; private set; }
        public CInputIP IPGateway { get; private set; }
        public CDoCommand Reboot { get; private set; }
        /// <summary>
        /// Minimum protocol numbers handed to the inputs; the sensor-name value is also compared
        /// directly in IsSensorNameSupported.
        /// </summary>
        private int _supportedProtocolForIPAddress = 4;
        private int _supportedProtocolForSensorName = 25;


        public SensorEditDialogVM(SensorEditDialog window, SensorDescriptor descriptor, 
            BannerCommandPort bannerCommandPort, BannerDiscoveryService bannerDiscoveryService, 
            NetworkInterface networkInterface, List<NetworkInterfaceUserControl> allNetworkInterfaceUserControls, List<DiscoveredSensor> allDiscoveredSensors)
        {
            // window is used for reporting dialog results and/or determining Owner reference.
            _window = window;
            _descriptor = descriptor;
            _bannerDiscoveryService = bannerDiscoveryService;
            _supportsIPSettingsChangeWithoutReboot = false;
            _networkInterface = networkInterface;
            _AllNetworkInterfaceUserControls = allNetworkInterfaceUserControls;
            _AllDiscoveredSensors = allDiscoveredSensors;

            SensorName = new CInputString(bannerCommandPort, "SENSORNAME", _supportedProtocolForSensorName);
            IPAddr = new CInputIP(bannerCommandPort, "IP", _supportedProtocolForIPAddress, SetIPWarning);
            IPSubnet = new CInputIP(bannerCommandPort, "SUBNET", _supportedProtocolForIPAddress, null);
            IPGateway = new CInputIP(bannerCommandPort, "GATEWAY", _supportedProtocolForIPAddress, null);

            if (bannerCommandPort.IsConnected && (descriptor == null ||
                (descriptor.IPAddress == bannerCommandPort.RemoteEndPoint.Address.ToString())))
            {
                // Get all from sensor, but don't upate.
                SensorName.GetFromSensor(false);
                IPAddr.GetFromSensor(false);
                IPSubnet.GetFromSensor(false);
                IPGateway.GetFromSensor(false);
                _isConnected = true;
            }
            else
            {
                SensorName.Set(descriptor.Name);
                IPAddr.Set(descriptor.IPAddress);
                IPSubnet.Set(descriptor.SubNetMask);
                IPGateway.Set(descriptor.GatewayAddress);
                // A sensor reporting protocol 26 gets false here, so SaveCommand shows the reboot
                // wording; 27 or higher gets the "applied immediately" wording.
                _supportsIPSettingsChangeWithoutReboot = (descriptor.ProtocolNumber >= 27);
                _isConnected = false;
            }

            // Taken after both branches so it holds whatever value the dialog started with.
            IPAddrInitString = IPAddr.StringVal;
            // Its IsAvailable later decides both the connected-path confirmation text and whether
            // a reboot is sent after saving.
            Reboot = new CDoCommand(bannerCommandPort, "REBOOT", 7);
        }

        // Utility for pasting network text for quick entry.
        private void OnClickToInsertBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Clipboard.ContainsText(System.Windows.TextDataFormat.Text))
            {
                string[] sensorParams = Clipboard.GetText(System.Windows.TextDataFormat.Text).Split('{', '}', '|');

                if (sensorParams.Length == 6)
                {
                    // replace impossible name
                    if (sensorParams[1].Length < 1) sensorParams[1] = "ZMX Sensor";

                    // All three addresses are parsed before any field is set, so one bad address
                    // throws before anything changes and the paste is dropped silently.
                    try
                    {
                        IPAddress.Parse(sensorParams[2]);
                        IPAddress.Parse(sensorParams[3]);
                        IPAddress.Parse(sensorParams[4]);

                        SensorName.Set(sensorParams[1]);
                        IPAddr.Set(sensorParams[2]);
                        IPSubnet.Set(sensorParams[3]);
                        IPGateway.Set(sensorParams[4]);
                    }
                    catch (Exception) { }
                }
            }
        }

        public SensorDescriptor Descriptor
        {
            get { return _descriptor; }
        }

        public uint RequestIdUDP { get; internal set; }
        public uint RequestTokenUDP { get; internal set; }

        /// <summary>
        /// Checks run in order and the first match wins: another local adapter with this address,
        /// then a discovered sensor with it (only if the address was edited), then a 169.254
        /// link-local address; an empty string means no warning.
        /// </summary>
        public string SetIPWarning()
        {
            {
                // loop thru network interface controls IP addresses
                foreach (var addrCtrl in _AllNetworkInterfaceUserControls)
                {
                    // if not own IP address of interface
                    if (addrCtrl.Interface.IPAddress != _networkInterface.IPAddress)
                    {
                        if (addrCtrl.Interface.IPAddress == IPAddr.StringVal)
                        {
                            _warning = IPAddr.StringVal + " IP address already in use by another network adapter";
                            return _warning;
                        }
                    }
                }

                // loop thru all discovered sensors IP address
                foreach (var discSensor in _AllDiscoveredSensors)
                {
                    // Without the first test, an unedited address would always match the edited
                    // sensor's own entry in the discovered list.
                    if ((IPAddrInitString != IPAddr.StringVal) &&
                            (discSensor.Descriptor.IPAddress == IPAddr.StringVal))
                    {
                        _warning = IPAddr.StringVal + " IP address already in use by a sensor";
                        return _warning;
                    }
                }

                // Restrict to specific types of IP address (only auto-ip detected for now
                if (IPAddr.StringVal.StartsWith("169.254."))
                {
                    _warning = "DHCP auto - ip address (starts with 169.254.*.*) not recommended";
                    return _warning;
                }
            }

            _warning = "";
            return _warning;
        }

        /// <summary>
        /// A new DelegateCommand is built on every read of the property.
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        // Any warning gets a Yes/No prompt before anything else; No leaves the
                        // dialog open with no changes sent.
                        if (_warning != "")
                        {
                            var resultWarning = System.Windows.MessageBox.Show(_warning + "\nAre you sure to continue?", "Warning",
                                        System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
                            if (resultWarning == MessageBoxResult.No) return;
                        }

                        var owner = _window.Owner;
                        MainWindow mainWindow = owner as MainWindow;

                        // The owner must be a MainWindow, which the connected path uses to end the
                        // session; the check runs on both paths.
                        if (mainWindow == null) throw new Exception("No parent window for SensorEditDialogVM.SaveCommand");

                        if (_isConnected)
                        {
                            MessageBoxResult result = MessageBoxResult.OK;
                            // Only edits to the address, gateway or subnet need confirmation; a
                            // name-only change keeps result at OK and is sent without a prompt.
                            if (IPAddr.IsChanged || IPGateway.IsChanged || IPSubnet.IsChanged)
                            {
                                if (Reboot.IsAvailable)
                                {
                                    // protocol 8+
                                    result = MessageBox.Show(_window, "The sensor's ethernet settings will be changed." +
                                        Environment.NewLine + "A automatic reboot will be initiated and the session will be disconected." +
                                        Environment.NewLine + "Do you want to continue?",
                                        "CONFIRM OPERATION", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                                }
                                else
                                {
                                    // protocol 4,5,6,7
                                    result = MessageBox.Show(_window, "The sensor's ethernet settings will be changed." +
                                        Environment.NewLine + "Changes will not take affect until the sensor has been power cycled." +
                                        Environment.NewLine + "Do you want to continue?",
                                        "CONFIRM OPERATION", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                                }
                            }
                            // Cancel keeps the dialog open with the edits still in place.
                            if (result == MessageBoxResult.Cancel)
                            {
                                // do nothing
                            }
                            else
                            {
                                // Only values that differ from what was loaded are sent, one
                                // command each.
                                if (SensorName.IsChanged) SensorName.SendToSensor();
                                if (IPAddr.IsChanged) IPAddr.SendToSensor();
                                if (IPSubnet.IsChanged) IPSubnet.SendToSensor();
                                if (IPGateway.IsChanged) IPGateway.SendToSensor();

                                // this is only valid for sensor from a discovered peer (<null> if invoked via 'AddNewSensor')
                                if (_descriptor != null) _descriptor.SensorState = SensorDescriptor.State.ChangingIPAddress;

                                // Without reboot support the dialog closes without ending the
                                // session, and the new settings wait for a power cycle, as the
                                // prompt says.
                                if (Reboot.IsAvailable)
                                {
                                    Reboot.SendToSensor();

                                    // close out the session gracefully
                                    mainWindow.TerminateSensorConnection(SensorDescriptor.State.Rebooting, false);
                                }

                                // regardless of result the edit on this sensor concludes.
                                _window.Close();
                            }
                        }
                        else
                        {
                            // No matching live session, so the change goes out through the
                            // discovery service over UDP.
                            MessageBoxResult result = MessageBoxResult.OK;
                            if (IPAddr.IsChanged || IPGateway.IsChanged || IPSubnet.IsChanged)
                            {
                                if (_supportsIPSettingsChangeWithoutReboot)
                                {
                                    result = MessageBox.Show(_window, "Ethernet settings are ready to be applied." +
                                        Environment.NewLine + "These changes may affect other network devices + (eg.PLC's)" +
                                        Environment.NewLine + "These changes are applied immediately (reboot not required)." +
                                        Environment.NewLine + "Are you sure you want to continue?",
                                        "CONFIRM OPERATION", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                                }
                                else
                                {
                                    result = MessageBox.Show(_window, "Ethernet settings are ready to be applied." +
                                        Environment.NewLine + "These changes may affect other network devices (eg. PLC's)." +
                                        Environment.NewLine + "The sensor will reboot automatically as part of this proceed." +
                                        Environment.NewLine + "Are you sure you want to continue?",
                                        "CONFIRM OPERATION", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                                }
                            }

                            // OK here is either the confirmed answer or the default when only the
                            // name changed.
                            if (result == MessageBoxResult.OK)
                            {
                                // this is only valid for sensor from a discovered peer (<null> if invoked via 'AddNewSensor')
                                if (_descriptor != null) _descriptor.SensorState = SensorDescriptor.State.ChangingIPAddress;

                                // All four values are sent whether or not they changed, and the
                                // same request is sent three times because UDP does not confirm
                                // delivery.
                                _bannerDiscoveryService.ChangeSensorPropertiesViaUDP(
                                    _descriptor, SensorName.Value, IPAddr.StringVal, IPSubnet.StringVal, IPGateway.StringVal, 0, 0);
                                // Sleeps on the UI thread, so the dialog stays frozen for about
                                // two seconds across the three sends.
                                Thread.Sleep(1000);

                                _bannerDiscoveryService.ChangeSensorPropertiesViaUDP(
                                    _descriptor, SensorName.Value, IPAddr.StringVal, IPSubnet.StringVal, IPGateway.StringVal, 0, 0);
                                Thread.Sleep(1000);

                                _bannerDiscoveryService.ChangeSensorPropertiesViaUDP(
                                    _descriptor, SensorName.Value, IPAddr.StringVal, IPSubnet.StringVal, IPGateway.StringVal, 0, 0);

                                _window.Close();
                            }
                        }
                    },
                    () =>
                    {
                        // *** Important note ***
                        // - very important to include call here to update IsSensorNameValid
                        NotifyPropertyChanged("IsSensorNameValid");

                        // When something changed - return true if valid.
                        if (SensorName.IsChanged || IPAddr.IsChanged || IPSubnet.IsChanged || IPGateway.IsChanged)
                        {
                            // E.g. with only the subnet edited to a value the input accepts and a
                            // valid name, the command is enabled; an edit with any invalid field,
                            // or no edit at all, disables it.
                            if (IsSensorNameValid && IPAddr.IsValid && IPSubnet.IsValid && IPGateway.IsValid)
                                return true;
                        }
                        return false;
                    });
            }
        }

        /// <summary>
        /// Always enabled; closing this way sends nothing to the sensor.
        /// </summary>
        public DelegateCommand CloseWindowCommand
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        _window.Close();
                    },
                    () =>
                    {
                        return true;
                    });
            }
        }

        public bool IsSensorNameSupported
        {
            // Reads the descriptor's protocol number, even when a live session supplied the
            // values. Without a descriptor the live session's protocol decides.
            get { return (_descriptor == null) ? SensorName.IsAvailable : _descriptor.ProtocolNumber >= _supportedProtocolForSensorName; }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the name error message setter and by the save command's can-execute check.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Input validation calls and updates...
        /// <summary>
        /// init's the property bound to the message.
        /// </summary>
        private string _NameErrorMessage;
        /// <summary>
        /// The setter raises a change notification, so the bound message updates each time
        /// IsSensorNameValid runs.
        /// </summary>
        public string NameErrorMessage
        {
            get { return _NameErrorMessage; }
            private set // Private since should never need to be called from outside.
            {
                _NameErrorMessage = value;
                NotifyPropertyChanged("NameErrorMessage");
            }
        }

        ///<summary>If sensor supports the sensor name, then check for a character match.
        ///</summary>
        public bool IsSensorNameValid
        {
            // Reading this property changes state: it clears NameErrorMessage and sets a new
            // message on failure, which is why SaveCommand's can-execute check raises its change
            // notification.
            get
            {
                NameErrorMessage = "";
                // When the sensor cannot store a name, any text passes.
                if (!IsSensorNameSupported) return true;

                if (SensorName.Value.Length == 0)
                {
                    NameErrorMessage = "No name";
                    return false;
                }
                else if (SensorName.Value.Length == 1)
                {
                    // A one-character name must be a letter, digit or underscore; "-" fails with
                    // the start-character message.
                    if (false == Regex.IsMatch(SensorName.Value, "^[a-zA-Z0-9_]$"))
                    {
                        NameErrorMessage = "Must start with alpha, numeric or _";
                        return false;
                    }
                }
                else
                {
                    // Two or more characters: the first must be a letter, digit or underscore, the
                    // rest may also be a space or the listed punctuation; "Cam-1 (A)" passes,
                    // "Cam.1" fails since '.' is not listed, and "-x" fails on its first
                    // character.
                    if (false == Regex.IsMatch(SensorName.Value, @"^[a-zA-Z0-9_][a-zA-Z0-9_ \(\)\-\:\;\,\*\&\^\$\#\@\!\]\[\>\<\=\+]+$"))
                    {
                        NameErrorMessage = "Illegal character";
                        return false;
                    }
                }
                return true;
            }
        }
        #endregion
    }
}

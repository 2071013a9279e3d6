/*
 * Shows the host's network adapters and the sensors found on them, and lets the user select
 * sensors, connect, change an IP address, or run backup, restore, firmware update and live view on
 * several sensors at once. The owner passes snapshots to UpdateAllInterfaces, which first
 * reconciles the adapter tiles, then merges sensor entries and flags duplicate IPs and lost
 * discovery, and finally calls RefreshDisplayedSensors to filter by the selected adapter, sort,
 * and lay out entries as icons or list rows. Requests go back out through its public events.
 * Multi-sensor jobs are queued in TOF3DLibrary classes and polled by a 100 ms DispatcherTimer
 * until they finish. A one-time Windows Firewall scan, run by VerifyFirewallRules, sets the state
 * behind the blocked or open indicator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TOF3DLibrary;
using NetworkInterface = TOF3DLibrary.NetworkInterface;

namespace TOFViewer
{
    public partial class SensorDiscoveryUserControl : UserControl
    {
        /// <summary>
        /// Raised with the descriptor of the sensor to connect. It comes from a double-click on an
        /// entry while nothing is connected, or from the Connect button while _ConnectedDescriptor
        /// is null.
        /// </summary>
        public event EventHandler<DescriptorEventArgs> ConnectionRequestedEvent;
        public event EventHandler<DescriptorEventArgs> DisconnectionRequestedEvent;
        /// <summary>
        /// Raised by the Change IP button with the descriptor of the one selected sensor. The
        /// button does nothing unless exactly one sensor is selected.
        /// </summary>
        public event EventHandler<DescriptorEventArgs> ChangeIPRequestedEvent;
        /// <summary>
        /// Raised at the end of RefreshAllDiscovery, after every adapter tile except Show All and
        /// every sensor entry has been discarded. They come back only when UpdateAllInterfaces is
        /// called again.
        /// </summary>
        public event EventHandler<DiscoveryEventArgs> RefreshDiscoveryEvent;

        /// <summary>
        /// Returns the member list itself, not a copy, so callers see tiles added or removed later.
        /// After the constructor and after RefreshAllDiscovery, its first item is the Show All
        /// tile.
        /// </summary>
        public List<NetworkInterfaceUserControl> AllNetworkInterfaceUserControls
        {
            get { return _AllNetworkInterfaceUserControls; }
        }

        /// <summary>
        /// The pseudo-adapter behind the Show All tile. Its fields are filled in the constructor,
        /// and RefreshAllDiscovery reuses the same instance to rebuild the tile.
        /// </summary>
        public NetworkInterface ShowAllSensorsNetworkInterface
        {
            get { return _ShowAllSensorsNetworkInterface; }
        }

        /// <summary>
        /// Result of VerifyFirewallRules. IsFirewallBlocking counts every value as blocking except
        /// CHECKED_FIREWALL_DISABLED and CHECKED_FOUND_APPLICATION_BOTH_ENTRIES_THIS_LOCATION, so
        /// both NOT_CHECKED and a failed check read as blocked.
        /// </summary>
        public enum FirewallRuleCheckState
        {
            NOT_CHECKED,CHECKED_THREW_EXCEPTION,CHECKED_FIREWALL_DISABLED, CHECKED_NO_APPLICATION_ENTRIES, CHECKED_NO_APPLICATION_ENTRIES_THIS_LOCATION,
            CHECKED_FOUND_APPLICATION_TCP_ENTRY_ONLY_THIS_LOCATION, CHECKED_FOUND_APPLICATION_UDP_ENTRY_ONLY_THIS_LOCATION,
            CHECKED_FOUND_APPLICATION_BLOCKING_PROFILE_THIS_LOCATION, CHECKED_FOUND_APPLICATION_BOTH_ENTRIES_THIS_LOCATION
        }

        /// <summary>
        /// Sort order applied by RefreshDisplayedSensors. The icon-mode sort button cycles it
        /// through eight values, and the list header can set any value directly.
        /// </summary>
        private SensorSortingOptions _SortOption = SensorSortingOptions.IP_ADDRESS_ASCENDING;
        /// <summary>
        /// Tile and entry sizes in device-independent pixels. One icon slot in the wrap panel is a
        /// sensor's left margin, width and right margin plus the connector width: 3 + 90 + 0 + 10 =
        /// 103. RefreshDisplayedSensors divides the panel width by this to get sensors per row.
        /// </summary>
        private static readonly int NETWORK_INTERFACE_USER_CONTROL_WIDTH = 90;
        private static readonly int NETWORK_INTERFACE_USER_CONTROL_HEIGHT = 75;
        private static readonly int DISCOVERED_SENSOR_USER_CONTROL_WIDTH = 90;
        private static readonly int DISCOVERED_SENSOR_USER_CONTROL_HEIGHT = 90;
        private static readonly int DISCOVERED_SENSOR_USER_CONTROL_MARGIN_LEFT = 3;
        private static readonly int DISCOVERED_SENSOR_USER_CONTROL_MARGIN_RIGHT = 0;

        /// <summary>
        /// Width of the bus connector placed after every icon entry. Because it is part of the
        /// 103-pixel slot, changing it changes how many icons per row RefreshDisplayedSensors
        /// counts.
        /// </summary>
        private static readonly int SENSOR_CONNECTOR_USER_CONTROL_WIDTH = 10;

        /// <summary>
        /// Adapter tiles in creation order. SelectFirstAvailableNetworkInterface always takes the
        /// one at index 0.
        /// </summary>
        private List<NetworkInterfaceUserControl> _AllNetworkInterfaceUserControls = new List<NetworkInterfaceUserControl>();
        /// <summary>
        /// One DiscoveredSensor per descriptor seen. Only RefreshAllDiscovery removes them. Icon
        /// and list entries share these objects, and the adapter edit dialog receives this list.
        /// </summary>
        private List<DiscoveredSensor> _AllDiscoveredSensors = new List<DiscoveredSensor>();
        /// <summary>
        /// One displayed entry per discovered sensor, all of the type that matches
        /// _ShowSensorsMode. RefreshDisplayedSensors sorts this list in place and decides which
        /// entries go on screen.
        /// </summary>
        private List<IDisplayedSensorEntry> _AllDisplayedSensors = new List<IDisplayedSensorEntry>();
        /// <summary>
        /// Entries the user has selected, a subset of _AllDisplayedSensors. Its count (none, one,
        /// or more) decides whether the single-sensor or multi-sensor operation panel shows. The
        /// multi operations act on every entry in it.
        /// </summary>
        private List<IDisplayedSensorEntry> _SelectedDisplayedSensors = new List<IDisplayedSensorEntry>();
        /// <summary>
        /// The same entry controls held as UIElement, so RemoveAllDisplayedUserControlEventHandlers
        /// can find them and unhook them by concrete type.
        /// </summary>
        private List<UIElement> _AllDisplayedUserControls = new List<UIElement>();

        /// <summary>
        /// ICONS fills _DiscoveredSensorsWrapPanel with icon entries and connectors; LIST fills
        /// _DiscoveredSensorsListStackPanel with row entries. An entry built in one mode is only
        /// used while that mode is active.
        /// </summary>
        private ShowSensorsMode _ShowSensorsMode;

        /// <summary>
        /// Inclusive protocol range checked by DetectConnectionWarnings. Both values stay 0 until
        /// SetProtocolLimits is called. Until then, any reachable sensor that is not discovery-lost
        /// and reports protocol 1 or higher gets FIRMWARE_PROTOCOL_TOO_HIGH.
        /// </summary>
        private int _MinimumSupportedProtocol;
        private int _MaximumSupportedProtocol;
        /// <summary>
        /// The Show All tile. RefreshDisplayedSensors compares _SelectedNetworkInterface with it by
        /// reference and, on a match, lets every sensor through without the adapter test.
        /// </summary>
        private NetworkInterfaceUserControl _ShowAllSensorsNetworkInterfaceUserControl;
        /// <summary>
        /// The highlighted tile. It is null while selection is being reset or when no tiles exist;
        /// RefreshDisplayedSensors reselects the first tile when it finds null.
        /// </summary>
        private NetworkInterfaceUserControl _SelectedNetworkInterface;
        private NetworkInterface _ShowAllSensorsNetworkInterface = new NetworkInterface("Show All");
        /// <summary>
        /// The descriptor the owner reports as connected through ConnectedDescriptor. It is
        /// compared by reference to choose the Connect button's caption and to decide whether a
        /// double-click may request a connection.
        /// </summary>
        private SensorDescriptor _ConnectedDescriptor;
        /// <summary>
        /// Multi-view control assigned from outside. Multi Live View loads the selected descriptors
        /// into it and swaps its visibility with this control's.
        /// </summary>
        public MultiViewAllInstancesUserControl _MultiViewParentUserControl;
        /// <summary>
        /// Tells OnMultiThreadedServicesTimerTick which library to poll. It is set just before a
        /// job starts and returns to NONE when the job finishes.
        /// </summary>
        private MultiThreadedOperationType _MultiThreadedOperation;
        /// <summary>
        /// Last backup folder chosen. The next Multi Backup offers it as the folder browser's
        /// starting path.
        /// </summary>
        private string _MultiThreadedBackupPath = "";
        /// <summary>
        /// Backup file chosen for Multi Restore, kept from the file dialog until the confirmation
        /// click queues the restores.
        /// </summary>
        private string _MultiThreadedRestoreFileName = "";
        private string _MultiThreadedRestorePath = "";
        /// <summary>
        /// Firmware image read into memory and validated when the file is chosen. After
        /// confirmation it goes to every firmware update entry; OnAbortMultiThreadedOperation drops
        /// it.
        /// </summary>
        private byte[] _MultiThreadedFirwmareFileBuffer;

        /// <summary>
        /// Polls the running multi-sensor job. A DispatcherTimer ticks on the UI thread, so the
        /// tick handler can update controls directly.
        /// </summary>
        private DispatcherTimer _MultiThreadedServicesTimer = new DispatcherTimer();

        /// <summary>
        /// Set by the owner. Only the restore flow reads it: the last AddEntry argument is true in
        /// ENGINEERING and APPLICATIONS modes.
        /// </summary>
        private UserDisplayMode _UserDisplayMode;

        private int _TotalClickHandlers;

        /// <summary>
        /// Starts at NOT_CHECKED, the enum's default value. Only VerifyFirewallRules changes it, so
        /// that method's scan runs once.
        /// </summary>
        private FirewallRuleCheckState _FirewallRuleCheckState;

        /// <summary>
        /// Builds the Show All pseudo-adapter and its tile first, so the tile sits at index 0 and
        /// SelectFirstAvailableNetworkInterface highlights it. It then hides the sensor areas until
        /// data arrives, wires the three clickable text blocks and the six operation buttons,
        /// starts in icon mode sorted by ascending IP, and sets up the 100 ms job timer without
        /// starting it.
        /// </summary>
        public SensorDiscoveryUserControl()
        {
            // AddNewNetworkInterfaceUserControl needs a ref flag for detected changes; the
            // constructor does not use the result.
            bool notUsed = false;

            InitializeComponent();

            _ShowAllSensorsNetworkInterface.IPAddress = "1.1.1.1";
            _ShowAllSensorsNetworkInterface.Gateway = "0.0.0.0";
            _ShowAllSensorsNetworkInterface.SubnetMask = "0.0.0.0";
            _ShowAllSensorsNetworkInterface.SubnetMaskBytes[0] = 0;
            _ShowAllSensorsNetworkInterface.Dns = "LAN";
            _ShowAllSensorsNetworkInterface.Description = "Show All Sensors";
            // The name is what marks this adapter. AddNewNetworkInterfaceUserControl sets
            // IsShowAllEntry on a case-insensitive match with "SHOW ALL SENSORS", and the
            // double-click handler skips the edit dialog on an exact match, so both checks depend
            // on this string.
            _ShowAllSensorsNetworkInterface.Name = "Show All Sensors";
            _ShowAllSensorsNetworkInterface.Type = System.Net.NetworkInformation.NetworkInterfaceType.Ethernet;
            // Marked Up so that, with Show All selected, RefreshDisplayedSensors gets past its
            // check for a disabled adapter instead of returning early with the "disabled" message.
            _ShowAllSensorsNetworkInterface.OperationalStatus = System.Net.NetworkInformation.OperationalStatus.Up;

            _ShowAllSensorsNetworkInterfaceUserControl = AddNewNetworkInterfaceUserControl(_ShowAllSensorsNetworkInterface, ref notUsed);
            // Selection happens before any sensor exists. _FirewallRuleCheckState is still
            // NOT_CHECKED here, so the tile receives true as the firewall argument of
            // ShowSelectedState.
            SelectFirstAvailableNetworkInterface();

            _DiscoveredSensorsWrapPanel.MinHeight = DISCOVERED_SENSOR_USER_CONTROL_HEIGHT;
            // Hidden, unlike Collapsed, keeps the panel's layout space. MinHeight leaves room for
            // one row of 90-pixel icons.
            _DiscoveredSensorsWrapPanel.Visibility = Visibility.Hidden;
            _DiscoveredSensorsListDockPanel.Visibility = Visibility.Collapsed;
            _DiscoveredSensorsListStackPanel.Children.Clear();

            _ConnectionHelpExpander.IsExpanded = false;

            _GotoNetworkConnectionsTextBlock.MouseLeftButtonDown += new MouseButtonEventHandler(OnCursorHitTestGotoNetworkConnectionsMouseLeftButtonDown);
            _ShowLiveStatusTextBlock.MouseLeftButtonDown += new MouseButtonEventHandler(OnShowLiveSensorStatusMouseLeftButtonDown);
            _RefreshTextBlock.MouseLeftButtonDown += new MouseButtonEventHandler(OnRefreshMouseLeftButtonDown);

            // All six operation buttons get the same setup; only the caption and click handler
            // differ. The Connect caption is later switched to "Disconnect" when the one selected
            // sensor is the connected one.
            InitializeOperationButton(_ConnectButton, "Connect", OnConnectButtonMouseLeftButtonDown);
            InitializeOperationButton(_ChangeIPAddressButton, "Change IP", OnChangeIPAddressButtonMouseLeftButtonDown);
            InitializeOperationButton(_BackupAllButton, "Multi Backup", OnBackupAllButtonMouseLeftButtonDown);
            InitializeOperationButton(_RestoreAllButton, "Multi Restore", OnRestoreAllButtonMouseLeftButtonDown);
            InitializeOperationButton(_FirmwareUpdateAllButton, "Multi Firmware Update", OnFirmwareUpdateAllButtonMouseLeftButtonDown);
            InitializeOperationButton(_LiveViewAllButton, "Multi Live View", OnLiveViewAllButtonMouseLeftButtonDown);

            _SensorWarningStackPanel.Visibility = Visibility.Hidden;
            _SingleSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
            _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
            _MultiSensorProgressBar.Visibility = Visibility.Collapsed;

            _ShowSensorsMode = ShowSensorsMode.ICONS;
            _ShowSensorsAsIconsBackgroundRectangle.Fill = Brushes.Blue;
            _ShowSensorsAsListBackgroundRectangle.Fill = Brushes.Black;

            _SortOption = SensorSortingOptions.IP_ADDRESS_ASCENDING;
            _SortTypeTextBlock.Text = "IP Address";
            _SortUpArrowPolygon.Visibility = Visibility.Visible;
            _SortDownArrowPolygon.Visibility = Visibility.Collapsed;

            // 100 ms between polls of a running job. Only the three job-start paths start the
            // timer, and the tick handler stops it on every tick.
            _MultiThreadedServicesTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _MultiThreadedServicesTimer.Tick += new EventHandler(OnMultiThreadedServicesTimerTick);

            // Keeps the list header's sort indicator in step with _SortOption. Later header clicks
            // come back through OnSensorListSortEvent.
            _DiscoveredSensorsListHeader.ForceSortMode(_SortOption);
            _DiscoveredSensorsListHeader.SortEvent += new EventHandler<SortEventArgs>(OnSensorListSortEvent);
            _DiscoveredSensorsListHeader.SelectAllEvent += new EventHandler<SelectAllEventArgs>(OnSensorListSelectAllEvent);
        }

        /// <summary>
        /// Shared setup for a SelectionTab used as an operation button: caption, available and
        /// selected flags, and the left-click handler, attached with +=.
        /// </summary>
        private void InitializeOperationButton(SelectionTab button, string caption, MouseButtonEventHandler handler)
        {
            button.Caption = caption;
            button.IsAvailable = true;
            button.IsSelected = true;
            button.IsAvailable = true;
            button.MouseLeftButtonDown += handler;
        }

        private static uint IPAddressToNumber(string ipAddress)
        {
            byte[] addr = IPAddress.Parse(ipAddress).GetAddressBytes();
            return ((uint)addr[0] << 24) + (((uint)addr[1]) << 16) + (((uint)addr[2]) << 8) + addr[3];
        }

        /// <summary>
        /// Removes the colons and parses the remaining twelve characters as hexadecimal, so
        /// "00:1A:2B:3C:4D:5E" becomes 0x001A2B3C4D5E. Six bytes fit easily in 64 bits. Any non-hex
        /// character makes Convert.ToUInt64 throw FormatException.
        /// </summary>
        private static UInt64 MACAddressToNumber(string macAddress)
        {
            UInt64 number = Convert.ToUInt64(macAddress.Replace(":", ""), 16);
            return number;
        }

        /// <summary>
        /// The null check skips raising the event when there are no subscribers, which would
        /// otherwise throw NullReferenceException. The descriptor is passed unchanged in a new
        /// DescriptorEventArgs.
        /// </summary>
        private void FireConnectionRequestedEvent(SensorDescriptor sensorDescriptor)
        {
            if (ConnectionRequestedEvent != null)
            {
                ConnectionRequestedEvent(this, new DescriptorEventArgs(sensorDescriptor));
            }
        }

        /// <summary>
        /// Called by the Connect button when _ConnectedDescriptor is already set.
        /// </summary>
        private void FireDisconnectionRequestedEvent(SensorDescriptor sensorDescriptor)
        {
            if (ConnectionRequestedEvent != null)
            {
                ConnectionRequestedEvent(this, new DescriptorEventArgs(sensorDescriptor));
            }
        }

        /// <summary>
        /// Same subscriber guard as the other raisers; only the Change IP button calls it.
        /// </summary>
        private void FireChangeIPRequestedEvent(SensorDescriptor sensorDescriptor)
        {
            if (ChangeIPRequestedEvent != null)
            {
                ChangeIPRequestedEvent(this, new DescriptorEventArgs(sensorDescriptor));
            }
        }

        /// <summary>
        /// The event carries no data; subscribers learn only that a full refresh took place.
        /// </summary>
        private void FireRefreshDiscoveryEvent()
        {
            if (RefreshDiscoveryEvent != null)
            {
                RefreshDiscoveryEvent(this, new DiscoveryEventArgs());
            }
        }

        /// <summary>
        /// Picks one warning for a sensor, in priority order. First comes a duplicate IP among
        /// discovered sensors. Next, the first enabled real adapter that either has the sensor's IP
        /// or accepts it in SupportClientIPAddress decides. After that come a link-local address, a
        /// manual entry, and finally unreachable. Example: with limits 5 to 6, a sensor reporting
        /// protocol 7 on an accepting adapter returns FIRMWARE_PROTOCOL_TOO_HIGH, unless its
        /// discovery has lapsed, in which case DISCOVERY_LOST wins.
        /// </summary>
        private ConnectionWarningType DetectConnectionWarnings(DiscoveredSensor sensor)
        {
            NetworkInterfaceUserControl iface = null;

            // UpdateDiscoveredSensors sets HasDuplicateIPAddress by comparing every pair of IPs,
            // and this flag outranks every adapter-related warning.
            if (sensor.HasDuplicateIPAddress)
            {
                return ConnectionWarningType.DUPLICATE_ADDRESS_WITH_SENSOR;
            }

            // Only adapters that are Up and are neither the Show All tile nor the DHCP auto IP
            // tile count. List order matters because the loop returns on the first adapter that
            // matches.
            for (int index = 0; index < _AllNetworkInterfaceUserControls.Count; index++)
            {
                iface = _AllNetworkInterfaceUserControls[index];
                if (iface.Interface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && !iface.IsShowAllEntry && !iface.IsDHCPAutoIP)
                {
                    // Plain string equality: the two addresses clash only if they are written
                    // identically.
                    if (sensor.Descriptor.IPAddress == iface.Interface.IPAddress)
                    {
                        return ConnectionWarningType.DUPLICATE_ADDRESS_WITH_NETWORK_INTERFACE;
                    }

                    if (iface.Interface.SupportClientIPAddress(sensor.Descriptor.IPAddressBytes))
                    {
                        // Discovery-lost is reported only for sensors some adapter accepts. It
                        // outranks the protocol checks, so a silent sensor shows as lost even if
                        // its last reported protocol is out of range.
                        if(sensor.DiscoveryLost)
                        {
                            return ConnectionWarningType.DISCOVERY_LOST;
                        }

                        // Both bounds are inclusive. With limits 3 to 5, protocols 3 and 5 give
                        // NO_WARNING, 2 is too low and 6 is too high.
                        if (sensor.Descriptor.ProtocolNumber < _MinimumSupportedProtocol)
                        {
                            return ConnectionWarningType.FIRMWARE_PROTOCOL_TOO_LOW;
                        }
                        else
                        if (sensor.Descriptor.ProtocolNumber > _MaximumSupportedProtocol)
                        {
                            return ConnectionWarningType.FIRMWARE_PROTOCOL_TOO_HIGH;
                        }
                        else
                        {
                            return ConnectionWarningType.NO_WARNING;
                        }
                    }
                }
            }

            // IP addresses in the range 169.254.x.x are reserved for addresses that sensors
            // may "steal" if they power-up and warmup but do not receive a DHCP address.
            if (sensor.Descriptor.IPAddress.StartsWith("169.254."))
            {
                return ConnectionWarningType.DHCP_ADDRESS_NOT_SERVED;
            }

            // If this a manual entry then its communication media path may be wireless
            // or require a router to access. For this reason we will not call it out 
            // as a warning (like we will call out local ethernet path issues).
            if(sensor.Descriptor.IsManualEntry)
            {
                return ConnectionWarningType.NO_WARNING;
            }

            // Reached when no enabled real adapter accepts the address, the address is not
            // link-local, and the sensor came from discovery rather than manual entry.
            return ConnectionWarningType.NOT_REACHABLE_ON_ENABLED_ADAPTERS;
        }

        /// <summary>
        /// Rebuilds the sensor area from _AllDisplayedSensors. It makes sure a tile is selected,
        /// empties both panels, and stops with a message if that adapter is down. Otherwise it
        /// recomputes warnings for sensors the adapter accepts, sorts the whole list in place by
        /// _SortOption, and adds the entries that pass the adapter filter (all of them for Show
        /// All). Finally it sets panel and operation-panel visibility from what was added and how
        /// many entries are selected.
        /// </summary>
        private void RefreshDisplayedSensors()
        {
            int sensorSetWidth = DISCOVERED_SENSOR_USER_CONTROL_MARGIN_LEFT +
                                 DISCOVERED_SENSOR_USER_CONTROL_WIDTH +
                                 DISCOVERED_SENSOR_USER_CONTROL_MARGIN_RIGHT + 
                                 SENSOR_CONNECTOR_USER_CONTROL_WIDTH;

            // Integer division drops the remainder, so 520 pixels / 103 = 5 icons per row. Before
            // layout ActualWidth is 0, giving 0 per row; every connector is then drawn full
            // height, because index + 0 is always below the count.
            int totalSensorsPerRow = Convert.ToInt32(_DiscoveredSensorDockPanel.ActualWidth) / sensorSetWidth;

            ConnectionWarningType warningType = ConnectionWarningType.NO_WARNING;

            // Tiles can be removed or rebuilt, so the selection is restored here. If no tiles
            // exist, the method stops before touching the panels.
            if(_SelectedNetworkInterface == null)
            {
                SelectFirstAvailableNetworkInterface();
            }

            if (_SelectedNetworkInterface == null)
            {
                return;
            }

            // Both panels are emptied and refilled on every call; the entries themselves are
            // reused and only their parent changes. They must be removed first because a WPF
            // element can have only one visual parent.
            _DiscoveredSensorsWrapPanel.Children.Clear();
            _DiscoveredSensorsWrapPanel.Visibility = Visibility.Collapsed;

            _DiscoveredSensorsListStackPanel.Children.Clear();
            _DiscoveredSensorsListDockPanel.Visibility = Visibility.Collapsed;

            _SearchingForSensorTextBlock.Visibility = Visibility.Visible;

            // A disabled adapter shows a fixed message in place of sensors and skips sorting,
            // placement and the operation-panel update.
            if (_SelectedNetworkInterface.Interface.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
            {
                _DiscoveredSensorsWrapPanel.Visibility = Visibility.Collapsed;
                _DiscoveredSensorsListDockPanel.Visibility = Visibility.Collapsed;
                _SearchingForSensorTextBlock.Visibility = Visibility.Visible;
                _SearchingForSensorTextBlock.Text = "(Network Interface is disabled - no sensors can be found)";
                return;
            }

            // Warnings are recomputed only for sensors the selected adapter accepts; other entries
            // keep the warning from their last check. With Show All selected, this loop still asks
            // the pseudo-adapter's SupportClientIPAddress.
            foreach (IDisplayedSensorEntry discoveredSensor in _AllDisplayedSensors)
            {
                if (_SelectedNetworkInterface.Interface.SupportClientIPAddress(discoveredSensor.Sensor.Descriptor.IPAddressBytes))
                {
                    warningType = DetectConnectionWarnings(discoveredSensor.Sensor);
                    if (warningType == ConnectionWarningType.NO_WARNING)
                    {
                        discoveredSensor.HideWarnings();
                    }
                    else
                    {
                        discoveredSensor.ShowWarning(warningType);
                    }
                }
            }

            // Descending orders sort ascending and then call Reverse. List.Sort is not stable, so
            // entries with equal keys can swap places between refreshes. The name, IP, MAC and
            // build sorts also rewrite each entry's titles, passing the sort key as the first
            // title. The status, up-time, frame, PLC and model sorts leave titles as they were.
            switch (_SortOption)
            {
                case  SensorSortingOptions.STATUS_ASCENDING:
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y)
                    {
                        // Case-insensitive because both sides are upper-cased; string.CompareTo
                        // compares using the current culture.
                        return x.Sensor.StatusAsShortText.ToUpper().CompareTo(y.Sensor.StatusAsShortText.ToUpper()); 
                    });
                    break;

                case SensorSortingOptions.STATUS_DESCENDING:
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) 
                    { 
                        return x.Sensor.StatusAsShortText.ToUpper().CompareTo(y.Sensor.StatusAsShortText.ToUpper()); 
                    });

                    _AllDisplayedSensors.Reverse();
                    break;

                case SensorSortingOptions.NAME_ASCENDING:
                    foreach (IDisplayedSensorEntry sensor in _AllDisplayedSensors)
                    {
                        sensor.Sensor.UpdateTitles(sensor.Sensor.Descriptor.Name, sensor.Sensor.Descriptor.IPAddress);
                        sensor.UpdateTitles();
                    }

                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) { return x.Sensor.Descriptor.Name.ToUpper().CompareTo(y.Sensor.Descriptor.Name.ToUpper()); });
                    break;

                case SensorSortingOptions.NAME_DESCENDING:
                    foreach (IDisplayedSensorEntry sensor in _AllDisplayedSensors)
                    {
                        sensor.Sensor.UpdateTitles(sensor.Sensor.Descriptor.Name, sensor.Sensor.Descriptor.IPAddress);
                        sensor.UpdateTitles();
                    }
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) { return x.Sensor.Descriptor.Name.ToUpper().CompareTo(y.Sensor.Descriptor.Name.ToUpper()); });
                    _AllDisplayedSensors.Reverse();
                    break;

                case SensorSortingOptions.IP_ADDRESS_ASCENDING:
                    foreach (IDisplayedSensorEntry sensor in _AllDisplayedSensors)
                    {
                        sensor.Sensor.UpdateTitles(sensor.Sensor.Descriptor.IPAddress, sensor.Sensor.Descriptor.Name);
                        sensor.UpdateTitles();
                    }

                    // Compared as 32-bit numbers through IPAddressToNumber; ToUpper leaves dotted
                    // digits unchanged.
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) {
                        return (IPAddressToNumber(x.Sensor.Descriptor.IPAddress.ToUpper())).CompareTo(IPAddressToNumber(y.Sensor.Descriptor.IPAddress.ToUpper())); });
                    break;

                case SensorSortingOptions.IP_ADDRESS_DESCENDING:
                    foreach (IDisplayedSensorEntry sensor in _AllDisplayedSensors)
                    {
                        sensor.Sensor.UpdateTitles(sensor.Sensor.Descriptor.IPAddress, sensor.Sensor.Descriptor.Name);
                        sensor.UpdateTitles();
                    }
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) {
                        return (IPAddressToNumber(x.Sensor.Descriptor.IPAddress.ToUpper())).CompareTo(IPAddressToNumber(y.Sensor.Descriptor.IPAddress.ToUpper())); });
                    _AllDisplayedSensors.Reverse();

                    break;

                case SensorSortingOptions.UP_TIME_ASCENDING:
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) 
                    { return x.Sensor.Descriptor.UpTimeMsec.CompareTo(y.Sensor.Descriptor.UpTimeMsec); });
                    break;

                case SensorSortingOptions.UP_TIME_DESCENDING:
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) 
                    { return x.Sensor.Descriptor.UpTimeMsec.CompareTo(y.Sensor.Descriptor.UpTimeMsec); });
                    _AllDisplayedSensors.Reverse();
                    break;

                case SensorSortingOptions.FRAME_NUMBER_ASCENDING:
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) 
                    { return x.Sensor.Descriptor.FrameNumber.CompareTo(y.Sensor.Descriptor.FrameNumber); });
                    break;

                case SensorSortingOptions.FRAME_NUMBER_DESCENDING:
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) 
                    { return x.Sensor.Descriptor.FrameNumber.CompareTo(y.Sensor.Descriptor.FrameNumber); });
                    _AllDisplayedSensors.Reverse();
                    break;

                case SensorSortingOptions.MAC_ADDRESS_ASCENDING:
                    foreach (IDisplayedSensorEntry sensor in _AllDisplayedSensors)
                    {
                        // Splits a 17-character MAC such as "00:1A:2B:3C:4D:5E" into "00:1A:2B"
                        // and "3C:4D:5E", dropping the colon at index 8, and joins them with a
                        // line break for a two-line title. Substring throws
                        // ArgumentOutOfRangeException for a string shorter than 17 characters.
                        string macAddrLeft = sensor.Sensor.Descriptor.MACAddress.Substring(0, 8);
                        string macAddrRight = sensor.Sensor.Descriptor.MACAddress.Substring(9, 8);
                        sensor.Sensor.UpdateTitles(macAddrLeft + Environment.NewLine + macAddrRight, sensor.Sensor.Descriptor.IPAddress);
                        sensor.UpdateTitles();
                    }
                    // Numeric MAC order through MACAddressToNumber, so upper- and lower-case hex
                    // digits give the same value and the ToUpper call does not change the result.
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) {
                        return MACAddressToNumber(x.Sensor.Descriptor.MACAddress.ToUpper()).CompareTo(MACAddressToNumber(y.Sensor.Descriptor.MACAddress.ToUpper())); });
                    break;

                case SensorSortingOptions.MAC_ADDRESS_DESCENDING:
                    foreach (IDisplayedSensorEntry sensor in _AllDisplayedSensors)
                    {
                        string macAddrLeft = sensor.Sensor.Descriptor.MACAddress.Substring(0, 8);
                        string macAddrRight = sensor.Sensor.Descriptor.MACAddress.Substring(9, 8);
                        sensor.Sensor.UpdateTitles(macAddrLeft + Environment.NewLine + macAddrRight, sensor.Sensor.Descriptor.IPAddress);
                        sensor.UpdateTitles();
                    }
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) {
                        return MACAddressToNumber(x.Sensor.Descriptor.MACAddress.ToUpper()).CompareTo(MACAddressToNumber(y.Sensor.Descriptor.MACAddress.ToUpper())); });
                    _AllDisplayedSensors.Reverse();
                    break;

                case SensorSortingOptions.BUILD_NUMBER_ASCENDING:
                    foreach (IDisplayedSensorEntry sensor in _AllDisplayedSensors)
                    {
                        // The build number appears as text in the title, but the sort uses the
                        // BuildNumber value's own CompareTo, not its text.
                        sensor.Sensor.UpdateTitles(sensor.Sensor.Descriptor.BuildNumber.ToString(), sensor.Sensor.Descriptor.IPAddress);
                        sensor.UpdateTitles();
                    }
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) { return x.Sensor.Descriptor.BuildNumber.CompareTo(y.Sensor.Descriptor.BuildNumber); });
                    break;

                case SensorSortingOptions.BUILD_NUMBER_DESCENDING:
                    foreach (IDisplayedSensorEntry sensor in _AllDisplayedSensors)
                    {
                        sensor.Sensor.UpdateTitles(sensor.Sensor.Descriptor.BuildNumber.ToString(), sensor.Sensor.Descriptor.IPAddress);
                        sensor.UpdateTitles();
                    }
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) { return x.Sensor.Descriptor.BuildNumber.CompareTo(y.Sensor.Descriptor.BuildNumber); });
                    _AllDisplayedSensors.Reverse();
                    break;

                case SensorSortingOptions.PLC_ADDRESS_ASCENDING:
                    // PLC addresses also go through IPAddressToNumber, so each sensor needs a
                    // parsable PLC address or the comparer throws.
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) { return IPAddressToNumber(x.Sensor.Descriptor.PLCIPAddress.ToUpper()).CompareTo(IPAddressToNumber(y.Sensor.Descriptor.PLCIPAddress.ToUpper())); });
                    break;

                case SensorSortingOptions.PLC_ADDRESS_DESCENDING:
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) { return IPAddressToNumber(x.Sensor.Descriptor.PLCIPAddress.ToUpper()).CompareTo(IPAddressToNumber(y.Sensor.Descriptor.PLCIPAddress.ToUpper())); });
                    _AllDisplayedSensors.Reverse();
                    break;

                case SensorSortingOptions.MODEL_ID_ASCENDING:
                    // Model IDs are compared as upper-cased strings, using the current culture
                    // like the status sort.
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) { return x.Sensor.Descriptor.ModelID.ToUpper().CompareTo(y.Sensor.Descriptor.ModelID.ToUpper()); });
                    break;

                case SensorSortingOptions.MODEL_ID_DESCENDING:
                    _AllDisplayedSensors.Sort(delegate(IDisplayedSensorEntry x, IDisplayedSensorEntry y) { return x.Sensor.Descriptor.ModelID.ToUpper().CompareTo(y.Sensor.Descriptor.ModelID.ToUpper()); });

                    _AllDisplayedSensors.Reverse();
                    break;
            }           

            // index runs over the whole sorted list, including entries the filter then skips, and
            // the connector choice uses that index. An entry gets the full-height bus segment when
            // a position exists one row further on, otherwise the half segment that ends the bus.
            // With 5 per row and 12 entries, positions 0 to 6 get full segments and 7 to 11 get
            // half.
            for (int index = 0; index < _AllDisplayedSensors.Count; index++)
            {
                IDisplayedSensorEntry displayedSensorUserControl = _AllDisplayedSensors[index];
                // The Show All tile skips the adapter test through a reference comparison.
                if (_SelectedNetworkInterface == _ShowAllSensorsNetworkInterfaceUserControl ||
                    _SelectedNetworkInterface.Interface.SupportClientIPAddress(displayedSensorUserControl.Sensor.Descriptor.IPAddressBytes))
                {
                    try
                    {
                        // The as casts depend on _AllDisplayedSensors holding only entries of the
                        // current mode's type; the two mode-switch handlers rebuild the list to
                        // keep that true. An exception while placing an entry is caught here, and
                        // that entry is left out of the panel.
                        if (_ShowSensorsMode == ShowSensorsMode.ICONS)
                        {
                            SensorIconEntryUserControl iconSensor = displayedSensorUserControl as SensorIconEntryUserControl;

                            SensorConnectorUserControl connector = new SensorConnectorUserControl();
                            connector.Width = SENSOR_CONNECTOR_USER_CONTROL_WIDTH;
                            connector.Height = DISCOVERED_SENSOR_USER_CONTROL_HEIGHT;

                            if (index + totalSensorsPerRow < _AllDisplayedSensors.Count)
                            {
                                connector._FullVerticalBusConnectorRectangle.Visibility = Visibility.Visible;
                                connector._HalfVerticalBusConnectorRectangle.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                connector._FullVerticalBusConnectorRectangle.Visibility = Visibility.Collapsed;
                                connector._HalfVerticalBusConnectorRectangle.Visibility = Visibility.Visible;
                            }

                            // Each icon is followed by its own connector, so the wrap panel holds
                            // two children per sensor. Children.Count > 0 below still means at
                            // least one sensor was placed.
                            _DiscoveredSensorsWrapPanel.Children.Add(iconSensor);
                            _DiscoveredSensorsWrapPanel.Children.Add(connector);
                        }
                        else
                        if (_ShowSensorsMode == ShowSensorsMode.LIST)
                        {
                            SensorListEntryUserControl descriptor = displayedSensorUserControl as SensorListEntryUserControl;
                            _DiscoveredSensorsListStackPanel.Children.Add(descriptor);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // The panels become visible only when something was added; otherwise the "searching"
            // text stays up.
            if (_ShowSensorsMode == ShowSensorsMode.ICONS)
            {
                _DiscoveredSensorsListDockPanel.Visibility = Visibility.Collapsed;

                if (_DiscoveredSensorsWrapPanel.Children.Count > 0)
                {
                    _DiscoveredSensorsWrapPanel.Visibility = Visibility.Visible;
                    _SearchingForSensorTextBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _SearchingForSensorTextBlock.Visibility = Visibility.Visible;
                }
            }
            else
            if (_ShowSensorsMode == ShowSensorsMode.LIST)
            {
                _DiscoveredSensorsWrapPanel.Visibility = Visibility.Collapsed;
                if (_DiscoveredSensorsListStackPanel.Children.Count > 0)
                {
                    _DiscoveredSensorsListStackPanel.Visibility = Visibility.Visible;
                    _DiscoveredSensorsListDockPanel.Visibility = Visibility.Visible;
                    _SearchingForSensorTextBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _SearchingForSensorTextBlock.Visibility = Visibility.Visible;
                }

                // The header's select-all box is checked only when every listed row is selected
                // and there are at least two. One selected row out of one leaves it unchecked.
                if (_SelectedDisplayedSensors.Count == _DiscoveredSensorsListStackPanel.Children.Count)
                {
                    if (_SelectedDisplayedSensors.Count > 1)
                    {
                        _DiscoveredSensorsListHeader.ForceSelectAllCheckbox(true);
                    }
                    else
                    {
                        _DiscoveredSensorsListHeader.ForceSelectAllCheckbox(false);
                    }
                }
                else
                {
                    _DiscoveredSensorsListHeader.ForceSelectAllCheckbox(false);
                }
            }

            // The operation panels are reset, then reopened from the current selection. Exactly
            // one selected shows single-sensor operations, plus its warning text if it has a
            // warning. Two or more show multi-sensor operations, and none leaves both hidden.
            // Selected entries the filter did not place on screen still count.
            _SensorWarningStackPanel.Visibility = Visibility.Hidden;
            _SingleSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
            _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
            _MultiSensorProgressBar.Visibility = Visibility.Collapsed;

            if (_SelectedDisplayedSensors.Count == 1)
            {
                if (_SelectedDisplayedSensors[0] != null)
                {
                    _SingleSensorOperationsStackPanel.Visibility = Visibility.Visible;
                    if (_SelectedDisplayedSensors[0].Sensor.HasWarning)
                    {
                        _SensorWarningTextBlock.Text = _SelectedDisplayedSensors[0].Sensor.WarningAsText;
                        _SensorWarningStackPanel.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            if (_SelectedDisplayedSensors.Count > 1)
            {
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears the current highlight and selected sensors, then highlights the first tile,
        /// passing IsFirewallBlocking as the second argument. The first tile is Show All when the
        /// list was built by the constructor or RefreshAllDiscovery. With no tiles,
        /// _SelectedNetworkInterface ends up null.
        /// </summary>
        private void SelectFirstAvailableNetworkInterface()
        {
            if (_SelectedNetworkInterface != null)
            {
                _SelectedNetworkInterface.ShowSelectedState(false, false);
                DeselectAllSelectedSensors();
                _SelectedNetworkInterface = null;
            }

            if (_AllNetworkInterfaceUserControls.Count > 0)
            {
                _SelectedNetworkInterface = _AllNetworkInterfaceUserControls[0];
                _SelectedNetworkInterface.ShowSelectedState(true, IsFirewallBlocking);
            }
        }

        /// <summary>
        /// Recomputes each tile's sensor count. The Show All tile gets the total number of
        /// discovered sensors. Each enabled real adapter gets the number of discovered sensors its
        /// SupportClientIPAddress accepts. Down adapters and the DHCP auto IP tile keep their old
        /// counts. The Show All tile is excluded from the loop so its total is not overwritten, and
        /// a sensor accepted by two adapters counts on both.
        /// </summary>
        private void UpdateAllNetworkInterfaceDetectedSensors()
        {
            NetworkInterfaceUserControl iface = null;
            DiscoveredSensor sensor = null;
            int count;

            _ShowAllSensorsNetworkInterfaceUserControl.TotalDetectedSensors = _AllDiscoveredSensors.Count;

            for (int index = 0; index < _AllNetworkInterfaceUserControls.Count; index++)
            {
                iface = _AllNetworkInterfaceUserControls[index];
                // Same adapter filter as DetectConnectionWarnings, so counts and warnings agree on
                // which adapters take part.
                if (iface.Interface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && !iface.IsShowAllEntry && !iface.IsDHCPAutoIP)
                {
                    count = 0;
                    for (int index2 = 0; index2 < _AllDiscoveredSensors.Count; index2++)
                    {
                        sensor = _AllDiscoveredSensors[index2];
                        if (iface.Interface.SupportClientIPAddress(sensor.Descriptor.IPAddressBytes))
                        {
                            count++;
                        }
                    }

                    iface.TotalDetectedSensors = count;
                }
            }
        }

        /// <summary>
        /// Removes the tile whose Interface is this exact object (reference equality) from both the
        /// wrap panel and _AllNetworkInterfaceUserControls. If it was the selected tile, selection
        /// moves to the first remaining tile, and counts, sensor selection and the display are all
        /// refreshed.
        /// </summary>
        private void RemoveExistingNetworkInterfaceUserControl(NetworkInterface networkInterface)
        {
            NetworkInterfaceUserControl iface = null;
            for (int index = 0; index < _AllNetworkInterfaceUserControls.Count; index++)
            {
                iface = _AllNetworkInterfaceUserControls[index];
                if (iface.Interface == networkInterface)
                {
                    // If the panel is empty after the removal, the "searching for adapters" text
                    // is shown again.
                    for (int index2 = 0; index2 < _NetworkConnectionsWrapPanel.Children.Count; index2++)
                    {
                        if (_NetworkConnectionsWrapPanel.Children[index2] == iface)
                        {
                            _NetworkConnectionsWrapPanel.Children.RemoveAt(index2);
                            if (_NetworkConnectionsWrapPanel.Children.Count > 0)
                            {
                                break;
                            }
                            else
                            {
                                _SearchingForNetworkAdaptersTextBlock.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    _AllNetworkInterfaceUserControls.RemoveAt(index);

                    if (iface == _SelectedNetworkInterface)
                    {
                        // Set to null first, so SelectFirstAvailableNetworkInterface does not try
                        // to un-highlight a tile that is already gone; selected sensors are then
                        // cleared explicitly.
                        _SelectedNetworkInterface = null;
                        SelectFirstAvailableNetworkInterface();
                        UpdateAllNetworkInterfaceDetectedSensors();
                        DeselectAllSelectedSensors();
                        RefreshDisplayedSensors();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Creates a 90 x 75 tile for an adapter and marks it as the Show All or DHCP auto IP tile
        /// by a case-insensitive name match. The tile loads its settings; changesDetected is set
        /// when it reports a change, and is never cleared here. The tile is appended to both the
        /// list and the wrap panel, unselected and with a count of 0, and click and double-click
        /// handlers are attached. The caller decides selection and counts.
        /// </summary>
        private NetworkInterfaceUserControl AddNewNetworkInterfaceUserControl(NetworkInterface newNetworkInterface, ref bool changesDetected)
        {
            NetworkInterfaceUserControl iface = null;
            iface = new NetworkInterfaceUserControl();
            iface.Width = NETWORK_INTERFACE_USER_CONTROL_WIDTH;
            iface.Height = NETWORK_INTERFACE_USER_CONTROL_HEIGHT;
            iface.Margin = new Thickness(2, 0, 2, 0);
            iface.SetNetworkInterface(newNetworkInterface);

            // Both special tiles are recognised only by name, so any adapter with one of these
            // names is treated the same way.
            if (newNetworkInterface.Name.ToUpper() == "SHOW ALL SENSORS")
            {
                iface.IsShowAllEntry = true;
            }
            else
            if (newNetworkInterface.Name.ToUpper() == "DHCP AUTO IP")
            {
                iface.IsDHCPAutoIP = true;
            }
            if (iface.UpdateSettings())
            {
                changesDetected = true;
            }

            iface.TotalDetectedSensors = 0;
            iface.ShowSelectedState(false, false);

            _AllNetworkInterfaceUserControls.Add(iface);
            _NetworkConnectionsWrapPanel.Children.Add(iface);
            // Always true right after an Add, so the "searching for adapters" text is hidden as
            // soon as one tile exists.
            if (_NetworkConnectionsWrapPanel.Children.Count > 0)
            {
                _SearchingForNetworkAdaptersTextBlock.Visibility = Visibility.Collapsed;
            }
            iface.MouseLeftButtonDown += new MouseButtonEventHandler(OnNetworkInterfaceUserControlMouseLeftButtonDown);
            iface.MouseDoubleClick += new MouseButtonEventHandler(OnNetworkInterfaceUserControlMouseDoubleClick);

            return iface;
        }

        /// <summary>
        /// Opens the adapter edit dialog for a real adapter. The Show All tile (exact name match)
        /// and adapters whose status is Down are ignored. The view model receives the live tile and
        /// sensor lists. A true dialog result discards everything through RefreshAllDiscovery,
        /// which also raises RefreshDiscoveryEvent.
        /// </summary>
        private void OnNetworkInterfaceUserControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            NetworkInterfaceUserControl selectedUserControl = null;
            if (!(sender is NetworkInterfaceUserControl))
            {
                return;
            }

            selectedUserControl = sender as NetworkInterfaceUserControl;

            string interfaceName;

            interfaceName = selectedUserControl.Interface.Name;

            // Only Down is excluded; other non-Up statuses still open the dialog.
            if ((interfaceName == "Show All Sensors") ||
            (selectedUserControl.Interface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Down))
            {
                return;
            }

            AdapterEditDialog adapterEdit = new AdapterEditDialog();

            AdapterEditDialogVM viewModel = new AdapterEditDialogVM(adapterEdit, selectedUserControl.Interface, _AllNetworkInterfaceUserControls, _AllDiscoveredSensors);
            adapterEdit.DataContext = viewModel;

            adapterEdit.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ShowDialog blocks until the dialog closes. Only a result of true triggers the
            // refresh; false and null do nothing.
            bool? result = adapterEdit.ShowDialog();
            if(result == true)
            {
                RefreshAllDiscovery();
            }
        }

        /// <summary>
        /// Unselects every selected entry and forces UpdateData and UpdateSettings so each one
        /// redraws unselected, then empties the selection and hides the warning and operation
        /// panels. With nothing selected it returns without touching the panels.
        /// </summary>
        private void DeselectAllSelectedSensors()
        {
            if (_SelectedDisplayedSensors.Count > 0)
            {
                for (int index = 0; index < _SelectedDisplayedSensors.Count; index++)
                {
                    IDisplayedSensorEntry selectedUserControl = _SelectedDisplayedSensors[index];
                    selectedUserControl.IsSelected = false;
                    selectedUserControl.UpdateData(true);
                    selectedUserControl.UpdateSettings(true);
                }
                _SelectedDisplayedSensors.Clear();

                _SensorWarningTextBlock.Text = "";
                _SensorWarningStackPanel.Visibility = Visibility.Hidden;
                _SingleSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Used by the list header's select-all. In list mode it adds every row in the list panel
        /// that is not yet selected, forcing a redraw of each, then shows the operation panel that
        /// matches the new count. Only entries currently in a panel are considered, so sensors the
        /// adapter filter hides stay unselected.
        /// </summary>
        private void SelectAllUnSelectedSensors()
        {
            if (_ShowSensorsMode == ShowSensorsMode.ICONS)
            {
                SensorIconEntryUserControl selectedUserControl = null;
                foreach (UIElement uiElement in _DiscoveredSensorsWrapPanel.Children)
                {
                    if (uiElement is SensorListEntryUserControl)
                    {
                        selectedUserControl = uiElement as SensorIconEntryUserControl;
                        if ((selectedUserControl.IsSelected == false) && (_SelectedDisplayedSensors.Contains(selectedUserControl) == false))
                        {
                            selectedUserControl.IsSelected = true;
                            selectedUserControl.UpdateData(true);
                            selectedUserControl.UpdateSettings(true);

                            _SelectedDisplayedSensors.Add(selectedUserControl);
                        }
                    }
                }
            }
            else
            if (_ShowSensorsMode == ShowSensorsMode.LIST)
            {
                SensorListEntryUserControl selectedUserControl = null;
                // Checking both IsSelected and the selection list keeps an entry from being added
                // twice.
                foreach (UIElement uiElement in _DiscoveredSensorsListStackPanel.Children)
                {
                    if (uiElement is SensorListEntryUserControl)
                    {
                        selectedUserControl = uiElement as SensorListEntryUserControl;
                        if ((selectedUserControl.IsSelected == false) && (_SelectedDisplayedSensors.Contains(selectedUserControl) == false))
                        {
                            selectedUserControl.IsSelected = true;
                            selectedUserControl.UpdateData(true);
                            selectedUserControl.UpdateSettings(true);

                            _SelectedDisplayedSensors.Add(selectedUserControl);
                        }
                    }
                }
            }

            // The three branches differ only in which operation panel is visible. The warning text
            // is always cleared because it belongs to a single selection.
            if (_SelectedDisplayedSensors.Count > 1)
            {
                _SensorWarningTextBlock.Text = "";
                _SensorWarningStackPanel.Visibility = Visibility.Hidden;
                _SingleSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Visible;
                _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
            }
            else
            if (_SelectedDisplayedSensors.Count == 1)
            {
                _SensorWarningTextBlock.Text = "";
                _SensorWarningStackPanel.Visibility = Visibility.Hidden;
                _SingleSensorOperationsStackPanel.Visibility = Visibility.Visible;
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
            }
            else
            {
                _SensorWarningTextBlock.Text = "";
                _SensorWarningStackPanel.Visibility = Visibility.Hidden;
                _SingleSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Switches the highlighted adapter tile. Clicks on the tile already selected, or on a tile
        /// no longer in _AllNetworkInterfaceUserControls, are ignored. Selected sensors are cleared
        /// before the switch, because RefreshDisplayedSensors counts selected entries even when the
        /// new adapter filters them off screen.
        /// </summary>
        private void OnNetworkInterfaceUserControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NetworkInterfaceUserControl clickedNetowrkInterfaceUserControl = null;
            if (!(sender is NetworkInterfaceUserControl))
            {
                return;
            }

            clickedNetowrkInterfaceUserControl = sender as NetworkInterfaceUserControl;
            if (clickedNetowrkInterfaceUserControl == _SelectedNetworkInterface)
            {
                return;
            }
            if (_AllNetworkInterfaceUserControls.Contains(clickedNetowrkInterfaceUserControl) == false)
            {
                return;
            }

            if (_SelectedNetworkInterface != null)
            {
                _SelectedNetworkInterface.ShowSelectedState(false, false);
            }
            DeselectAllSelectedSensors();

            _SelectedNetworkInterface = clickedNetowrkInterfaceUserControl;
            _SelectedNetworkInterface.ShowSelectedState(true, IsFirewallBlocking);
            RefreshDisplayedSensors();
        }

        /// <summary>
        /// Handles a single click on an entry; entries are matched by MAC address, ignoring case.
        /// With Ctrl held (isMultiSelecteEnabled) the click toggles the entry in or out of the
        /// selection; without Ctrl the selection becomes just this entry. Example: with A and B
        /// selected, Ctrl-clicking B leaves [A], while a plain click on C leaves [C] with A and B
        /// unselected. The Connect caption, warning text and operation panels then follow the new
        /// count.
        /// </summary>
        private void UpdateSelectedIconEntry(IDisplayedSensorEntry selectedEntry, bool isMultiSelecteEnabled)
        {
            if (_SelectedDisplayedSensors.Count > 0)
            {
                // Linear scan comparing upper-cased MAC strings rather than control references.
                bool alreadyExistsAsSelected = false;
                for (int index = 0; index < _SelectedDisplayedSensors.Count; index++)
                {
                    if(_SelectedDisplayedSensors[index].Sensor.Descriptor.MACAddress.ToUpper() == selectedEntry.Sensor.Descriptor.MACAddress.ToUpper())
                    {
                        alreadyExistsAsSelected = true;
                        break;
                    }
                }

                if (alreadyExistsAsSelected)
                {
                    if (isMultiSelecteEnabled)
                    {
                        selectedEntry.IsSelected = false;
                        for (int index = 0; index < _SelectedDisplayedSensors.Count; index++)
                        {
                            if (selectedEntry.Sensor.Descriptor.MACAddress.ToUpper() == _SelectedDisplayedSensors[index].Sensor.Descriptor.MACAddress.ToUpper())
                            {
                                _SelectedDisplayedSensors.RemoveAt(index);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The clicked entry was already selected. Every other selected entry is
                        // unselected, and the clicked one remains as the only selection.
                        foreach (IDisplayedSensorEntry control in _SelectedDisplayedSensors)
                        {
                            if (control != selectedEntry)
                            {
                                control.IsSelected = false;
                            }
                        }
                        _SelectedDisplayedSensors.Clear();
                        _SelectedDisplayedSensors.Add(selectedEntry);
                        selectedEntry.IsSelected = true;
                    }
                }
                else
                {
                    if (isMultiSelecteEnabled)
                    {
                        selectedEntry.IsSelected = true;
                        _SelectedDisplayedSensors.Add(selectedEntry);
                    }
                    else
                    {
                        // The clicked entry was not selected. Entries with a different MAC are
                        // unselected, then the selection is replaced by the clicked entry alone.
                        foreach (IDisplayedSensorEntry control in _SelectedDisplayedSensors)
                        {
                            if (control.Sensor.Descriptor.MACAddress.ToUpper() != selectedEntry.Sensor.Descriptor.MACAddress.ToUpper())
                            {
                                control.IsSelected = false;
                            }
                        }
                        _SelectedDisplayedSensors.Clear();
                        _SelectedDisplayedSensors.Add(selectedEntry);
                        selectedEntry.IsSelected = true;
                    }
                }
            }
            else
            {
                _SelectedDisplayedSensors.Add(selectedEntry);
                selectedEntry.IsSelected = true;
            }

            if (_SelectedDisplayedSensors.Count <= 0)
            {
                _SensorWarningTextBlock.Text = "";
                _SensorWarningStackPanel.Visibility = Visibility.Hidden;
                _SingleSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
            }
            else
            if(_SelectedDisplayedSensors.Count == 1)
            {
                // A reference comparison with the connected descriptor sets the caption, so the
                // same button serves for both connecting and disconnecting.
                if (selectedEntry.Sensor.Descriptor == _ConnectedDescriptor)
                {
                    _ConnectButton.Caption = "Disconnect";
                }
                else
                {
                    _ConnectButton.Caption = "Connect";
                }

                if (selectedEntry.Sensor.HasWarning)
                {
                    _SensorWarningTextBlock.Text = selectedEntry.Sensor.WarningAsText;
                    _SensorWarningStackPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    _SensorWarningTextBlock.Text = "";
                    _SensorWarningStackPanel.Visibility = Visibility.Hidden;
                }
                _SingleSensorOperationsStackPanel.Visibility = Visibility.Visible;
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
            }
            else
            if (_SelectedDisplayedSensors.Count > 1)
            {
                _SensorWarningTextBlock.Text = "";
                _SensorWarningStackPanel.Visibility = Visibility.Hidden;
                _SingleSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Visible;
                _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles a list row's checkbox. A checked row is appended with no duplicate check; an
        /// unchecked one is removed by a case-insensitive MAC match. The operation panels then
        /// follow the count. The header's select-all box is checked only when two or more rows are
        /// selected and that number equals the rows in the list panel.
        /// </summary>
        private void OnListEntrySelectionEvent(object sender, SelectionEventArgs e)
        {
            if (e.NewSelectionState)
            {
                _SelectedDisplayedSensors.Add(e.SelectionSensor);
                e.SelectionSensor.IsSelected = true;
            }
            else
            {
                for (int index = 0; index < _SelectedDisplayedSensors.Count; index++)
                {
                    if(_SelectedDisplayedSensors[index].Sensor.Descriptor.MACAddress.ToUpper() == e.SelectionSensor.Sensor.Descriptor.MACAddress.ToUpper())
                    {
                        e.SelectionSensor.IsSelected = false;
                        _SelectedDisplayedSensors.RemoveAt(index);
                        break;
                    }
                }
            }

            if (_SelectedDisplayedSensors.Count <= 0)
            {
                _SensorWarningTextBlock.Text = "";
                _SensorWarningStackPanel.Visibility = Visibility.Hidden;
                _SingleSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
                _DiscoveredSensorsListHeader.ForceSelectAllCheckbox(false);
            }
            else
           if (_SelectedDisplayedSensors.Count == 1)
           {
               if (e.SelectionSensor.Sensor.Descriptor == _ConnectedDescriptor)
               {
                    _ConnectButton.Caption = "Disconnect";
                }
                else
                {
                    _ConnectButton.Caption = "Connect";
                }
                _SingleSensorOperationsStackPanel.Visibility = Visibility.Visible;
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
                _DiscoveredSensorsListHeader.ForceSelectAllCheckbox(false);
            }
            else
            if (_SelectedDisplayedSensors.Count > 1)
            {
                _SensorWarningTextBlock.Text = "";
                _SensorWarningStackPanel.Visibility = Visibility.Hidden;
                _SingleSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
                _MultiSensorOperationsStackPanel.Visibility = Visibility.Visible;
                _MultiSensorProgressBar.Visibility = Visibility.Collapsed;

                if (_SelectedDisplayedSensors.Count == _DiscoveredSensorsListStackPanel.Children.Count)
                {
                    _DiscoveredSensorsListHeader.ForceSelectAllCheckbox(true);
                }
                else
                {
                    _DiscoveredSensorsListHeader.ForceSelectAllCheckbox(false);
                }
            }
        }

        /// <summary>
        /// A double-click makes the entry the only selection, updates the Connect caption and the
        /// warning text, and raises ConnectionRequestedEvent for it if nothing is connected yet.
        /// With a sensor already connected, the double-click only changes the selection.
        /// </summary>
        private void OnSensorUserControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _TotalClickHandlers++;

            IDisplayedSensorEntry iconUserControl = null;
            if (!(sender is IDisplayedSensorEntry))
            {
                return;
            }

            iconUserControl = sender as IDisplayedSensorEntry;

            foreach (IDisplayedSensorEntry entry in _SelectedDisplayedSensors)
            {
                if (entry != iconUserControl)
                {
                    entry.IsSelected = false;
                }
            }

            _SelectedDisplayedSensors.Clear();
            _SelectedDisplayedSensors.Add(iconUserControl);
            iconUserControl.IsSelected = true;
            if (iconUserControl.Sensor.Descriptor == _ConnectedDescriptor)
            {
                _ConnectButton.Caption = "Disconnect";
            }
            else
            {
                _ConnectButton.Caption = "Connect";
            }

            if (iconUserControl.Sensor.HasWarning)
            {
                _SensorWarningTextBlock.Text = iconUserControl.Sensor.WarningAsText;
                _SensorWarningStackPanel.Visibility = Visibility.Visible;
            }
            else
            {
                _SensorWarningTextBlock.Text = "";
                _SensorWarningStackPanel.Visibility = Visibility.Hidden;
            }

            if (_ConnectedDescriptor == null)
            {
                FireConnectionRequestedEvent(iconUserControl.Sensor.Descriptor);
            }
        }

        /// <summary>
        /// Single-click path. A press whose ClickCount is above 1 is the second half of a
        /// double-click; it is left to OnSensorUserControlMouseDoubleClick so the selection is not
        /// toggled a second time. Either Ctrl key turns on multi-select.
        /// </summary>
        private void OnSensorUserControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            _TotalClickHandlers++;

            if (e.ClickCount > 1)
            {
                return;
            }

            IDisplayedSensorEntry iconUserControl = null;
            if (!(sender is IDisplayedSensorEntry))
            {
                return;
            }

            iconUserControl = sender as IDisplayedSensorEntry;

            UpdateSelectedIconEntry(iconUserControl, (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)));
        }

        /// <summary>
        /// Acts only when exactly one sensor is selected. Whether it requests a connection or a
        /// disconnection depends on whether any descriptor is connected, not on which one.
        /// </summary>
        private void OnConnectButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_SelectedDisplayedSensors.Count != 1)
            {
                return;
            }

            if (_ConnectedDescriptor == null)
            {
                FireConnectionRequestedEvent(_SelectedDisplayedSensors[0].Sensor.Descriptor);
            }
            else
            {
                FireDisconnectionRequestedEvent(_SelectedDisplayedSensors[0].Sensor.Descriptor);
            }
        }
        private void OnChangeIPAddressButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_SelectedDisplayedSensors.Count != 1)
            {
                return;
            }

            FireChangeIPRequestedEvent(_SelectedDisplayedSensors[0].Sensor.Descriptor);
        }

        /// <summary>
        /// Abort button of the confirmation overlay. It unhooks both possible confirm handlers,
        /// because it does not track whether a restore or a firmware update was pending; removing a
        /// handler that is not attached has no effect. It also drops the pending file data, hides
        /// the overlay and re-enables the main panel. No job has been queued at this point.
        /// </summary>
        private void OnAbortMultiThreadedOperation(object sender, RoutedEventArgs e)
        { 
            _MultiThreadedBackupPath = null;
            _MultiThreadedFirwmareFileBuffer = null;
            _MultiThreadedRestoreFileName = "";
            _MultiThreadedRestorePath = "";

            // A new delegate for the same method on the same instance compares equal to the
            // earlier one, so -= removes the handler previously attached with +=.
            _MultiSensorConfirmationCOntrol._ConfirmAndProceedButton.Click -= new RoutedEventHandler(OnConfirmAndProceedMultiThreadedRestore);
            _MultiSensorConfirmationCOntrol._ConfirmAndProceedButton.Click -= new RoutedEventHandler(OnConfirmAndProceedMultiThreadedFirmwareUpdate);
            _MultiSensorConfirmationCOntrol._AborOperationButton.Click -= new RoutedEventHandler(OnAbortMultiThreadedOperation);

            _MultiSensorConfirmationCOntrol.Hide();
            _SensorDiscoverMainDockPanel.IsEnabled = true;
        }

        /// <summary>
        /// Multi Backup needs at least two selected sensors. The user picks a folder, starting from
        /// the last one used, and confirms an overwrite warning. Every selected sensor is then
        /// queued with port 32000, a base name built from the current time, and that folder, and
        /// marked BackupSettings. Finally the backup library is started, with the 100 ms timer
        /// polling its progress. Cancelling either dialog, or choosing a blank path, stops before
        /// anything is queued.
        /// </summary>
        private void OnBackupAllButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            string outputFolderBaseName = "";
            DateTime timestamp = DateTime.Now;

            if (_SelectedDisplayedSensors.Count <= 1)
            {
                MessageBox.Show("ERROR: This operation requires 2 or more selected sensors.");
                return;
            }
            
            folderBrowser.SelectedPath = _MultiThreadedBackupPath;
            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!string.IsNullOrWhiteSpace(folderBrowser.SelectedPath))
                {
                    _MultiThreadedBackupPath = folderBrowser.SelectedPath;
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // Only Yes proceeds; No returns with nothing queued.
            MessageBoxResult warningResult = MessageBox.Show(
           "WARNING:" + Environment.NewLine +
           "Backing up multiple sensors may overwrite existing files in the selected output folder." + Environment.NewLine +
           "Press YES to continue backup operations." + Environment.NewLine +
           "Press NO to abort the backup operation.", "CONFIRM BACK UP OF MULTIPLE SENSORS TO SAME PATH", MessageBoxButton.YesNo);

          if (warningResult != MessageBoxResult.Yes)
            {
                return;
            }

            // Entries left from an earlier job are cleared before new ones are added.
            TOF3DLibrary.TOFMultiThreadedBackup.ClearAllEntries();

            // The base name is a fixed prefix followed by the four-digit year and the two-digit
            // month, day, hour and minute, so two backups started in the same minute get the same
            // base name.
            outputFolderBaseName = "zmx_backup_" + String.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}",
                timestamp.Year, timestamp.Month, timestamp.Day, timestamp.Hour, timestamp.Minute);

            TOF3DLibrary.TOFMultiThreadedBackup.ClearAllEntries();
            foreach (IDisplayedSensorEntry sensor in _SelectedDisplayedSensors)
            {
                // Every sensor gets the same port 32000, base name and folder. Setting BackupSettings
                // and calling UpdateData(true) shows the new state on the entry at once.
                TOF3DLibrary.TOFMultiThreadedBackup.AddEntry(sensor.Sensor.Descriptor.IPAddress, "", 32000, outputFolderBaseName, _MultiThreadedBackupPath);
                sensor.Sensor.Descriptor.SensorState = SensorDescriptor.State.BackupSettings;
                sensor.UpdateData(true);
            }

            // The progress bar replaces the operation panel while the job runs. Its maximum starts
            // at the library's entry count and is refreshed on every tick.
            _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
            _MultiSensorProgressBar.Minimum = 0;
            _MultiSensorProgressBar.Maximum = TOFMultiThreadedBackup.TotalEntries;
            _MultiSensorProgressBar.Value = 0;
            _MultiSensorProgressBar.Visibility = Visibility.Visible;

            // Must be set before the timer starts, because the tick handler picks what to poll
            // from this value.
            _MultiThreadedOperation = MultiThreadedOperationType.BACKUP;
            TOFMultiThreadedBackup.InitiateBackups();
            _MultiThreadedServicesTimer.Start();
        }

        /// <summary>
        /// Multi Restore needs at least two selected sensors. Once a .bak file is picked, the main
        /// panel is disabled and the confirmation overlay is shown with restore-specific handlers.
        /// OnConfirmAndProceedMultiThreadedRestore does the actual queuing;
        /// OnAbortMultiThreadedOperation drops the request.
        /// </summary>
        private void OnRestoreAllButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int pos = 0;

            if (_SelectedDisplayedSensors.Count <= 1)
            {
                MessageBox.Show("ERROR: This operation requires 2 or more selected sensors.");
                return;
            }

            _MultiThreadedRestoreFileName = "";
            _MultiThreadedRestorePath = "";

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".bak";
            dlg.Filter = "backup| *.bak";
            dlg.InitialDirectory = _MultiThreadedRestorePath;
            dlg.CheckFileExists = true;
            dlg.Multiselect = false;

            Nullable<bool> result = dlg.ShowDialog();

            if (result != true)
            {
                return;
            }

            _MultiThreadedRestoreFileName = dlg.FileName;
            // Cuts the path at the first '.' in the full file name, so "C:\cfg\s1.bak" gives
            // "C:\cfg\s1".
            pos = _MultiThreadedRestoreFileName.IndexOf('.');

            _MultiThreadedRestorePath = _MultiThreadedRestoreFileName.Substring(0, pos);

            // Disabling the dock panel blocks other input while the overlay waits for Confirm or
            // Abort.
            _SensorDiscoverMainDockPanel.IsEnabled = false;
            _MultiSensorConfirmationCOntrol._ConfirmAndProceedButton.Click += new RoutedEventHandler(OnConfirmAndProceedMultiThreadedRestore);
            _MultiSensorConfirmationCOntrol._AborOperationButton.Click += new RoutedEventHandler(OnAbortMultiThreadedOperation);
            _MultiSensorConfirmationCOntrol.Show();
        }

        /// <summary>
        /// Confirm handler for restore. It unhooks itself and the abort handler so the overlay
        /// starts clean next time, hides the overlay and re-enables the panel. It then queues every
        /// selected sensor with the chosen backup file on port 32000, marks each RestoreSettings,
        /// and starts the restores and the polling timer. The last AddEntry argument is true only
        /// in ENGINEERING or APPLICATIONS display mode.
        /// </summary>
        private void OnConfirmAndProceedMultiThreadedRestore(object sender, RoutedEventArgs e)
        {
            _MultiSensorConfirmationCOntrol._ConfirmAndProceedButton.Click -= new RoutedEventHandler(OnConfirmAndProceedMultiThreadedRestore);
            _MultiSensorConfirmationCOntrol._AborOperationButton.Click -= new RoutedEventHandler(OnAbortMultiThreadedOperation);
            _MultiSensorConfirmationCOntrol.Hide();
            _SensorDiscoverMainDockPanel.IsEnabled = true;

            TOF3DLibrary.TOFMultiThreadedRestore.ClearAllEntries();
            foreach (IDisplayedSensorEntry sensor in _SelectedDisplayedSensors)
            {
                TOF3DLibrary.TOFMultiThreadedRestore.AddEntry(sensor.Sensor.Descriptor.IPAddress, "", 32000, _MultiThreadedRestoreFileName,
                false, false, ((_UserDisplayMode == UserDisplayMode.ENGINEERING) || (_UserDisplayMode == UserDisplayMode.APPLICATIONS)));

                sensor.Sensor.Descriptor.SensorState = SensorDescriptor.State.RestoreSettings;
                sensor.UpdateData(true);
            }

            _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
            _MultiSensorProgressBar.Minimum = 0;
            _MultiSensorProgressBar.Maximum = TOFMultiThreadedRestore.TotalEntries;
            _MultiSensorProgressBar.Value = 0;
            _MultiSensorProgressBar.Visibility = Visibility.Visible;

            _MultiThreadedOperation = MultiThreadedOperationType.RESTORE;
            TOFMultiThreadedRestore.InitiateRestores();
            _MultiThreadedServicesTimer.Start();
        }

        /// <summary>
        /// Multi Firmware Update needs at least two selected sensors. The file dialog opens in the
        /// Firmware folder beside the running executable. The chosen file is read whole into memory
        /// and checked by ValidateFirmwareFile with the tag "FWUpdate", which also fills
        /// firmwareFileDescription through ref. A file that fails the check stops here with an
        /// error message, before the confirmation overlay appears.
        /// </summary>
        private void OnFirmwareUpdateAllButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string applicationPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string firmwareFileName = "";
            string firmwareFileDescription = "";

            if (_SelectedDisplayedSensors.Count <= 1)
            {
                MessageBox.Show("ERROR: This operation requires 2 or more selected sensors.");
                return;
            }

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".bin";
            dlg.Filter = "binary| *.bin";
            dlg.InitialDirectory = applicationPath + @"\Firmware";

            Nullable<bool> result = dlg.ShowDialog();

            if (result != true)
            {
                return;
            }

            firmwareFileName = dlg.FileName;
            _MultiThreadedFirwmareFileBuffer = System.IO.File.ReadAllBytes(firmwareFileName);
            if (_MultiThreadedFirwmareFileBuffer == null)
            {
                 MessageBox.Show("ERROR: Loading firmware file into memory.");
                return;
            }

            if (TOFMultiThreadedFirmwareUpdate.ValidateFirmwareFile(_MultiThreadedFirwmareFileBuffer, "FWUpdate", ref firmwareFileDescription) == false)
            {
                MessageBox.Show("ERROR: Invalid Northwind ZMX firmware update file detected.");
                return;
            }

            _SensorDiscoverMainDockPanel.IsEnabled = false;
            _MultiSensorConfirmationCOntrol._ConfirmAndProceedButton.Click += new RoutedEventHandler(OnConfirmAndProceedMultiThreadedFirmwareUpdate);
            _MultiSensorConfirmationCOntrol._AborOperationButton.Click += new RoutedEventHandler(OnAbortMultiThreadedOperation);
            _MultiSensorConfirmationCOntrol.Show();
        }

        /// <summary>
        /// Confirm handler for firmware update. It hides and unhooks the overlay and re-enables the
        /// panel. It then queues the same in-memory image for every selected sensor on port 32000,
        /// marks each UpdatingFirmware, and starts the updates, with the timer polling progress.
        /// </summary>
        private void OnConfirmAndProceedMultiThreadedFirmwareUpdate(object sender, RoutedEventArgs e)
        {
            _MultiSensorConfirmationCOntrol.Hide();
            _MultiSensorConfirmationCOntrol._ConfirmAndProceedButton.Click -= new RoutedEventHandler(OnConfirmAndProceedMultiThreadedFirmwareUpdate);
            _MultiSensorConfirmationCOntrol._AborOperationButton.Click -= new RoutedEventHandler(OnAbortMultiThreadedOperation);
            _SensorDiscoverMainDockPanel.IsEnabled = true;

            TOF3DLibrary.TOFMultiThreadedFirmwareUpdate.ClearAllEntries();
            foreach (IDisplayedSensorEntry sensor in _SelectedDisplayedSensors)
            {
                TOF3DLibrary.TOFMultiThreadedFirmwareUpdate.AddFirmwareUpdateEntry(sensor.Sensor.Descriptor.IPAddress, 32000, _MultiThreadedFirwmareFileBuffer);
                sensor.Sensor.Descriptor.SensorState = SensorDescriptor.State.UpdatingFirmware;
                sensor.UpdateData(true);
            }

            _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
            _MultiSensorProgressBar.Minimum = 0;
            _MultiSensorProgressBar.Maximum = TOFMultiThreadedFirmwareUpdate.TotalEntries;
            _MultiSensorProgressBar.Value = 0;
            _MultiSensorProgressBar.Visibility = Visibility.Visible;

            _MultiThreadedOperation = MultiThreadedOperationType.FIRMWARE_UPDATE;
            TOFMultiThreadedFirmwareUpdate.InitiateFirmwareUpdates();
            _MultiThreadedServicesTimer.Start();
        }

        /// <summary>
        /// Clears the multi-view control and hands it every selected descriptor, then hides this
        /// control, shows the multi view and asks it to connect. Unlike the other multi operations,
        /// it has no minimum selection count.
        /// </summary>
        private void OnLiveViewAllButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _MultiViewParentUserControl.DestroyAllEntries();
            foreach (IDisplayedSensorEntry sensor in _SelectedDisplayedSensors)
            {
                _MultiViewParentUserControl.AddSensor(sensor.Sensor.Descriptor);
            }
            this.Visibility = Visibility.Collapsed;
            _MultiViewParentUserControl.Visibility = Visibility.Visible;
            _MultiViewParentUserControl.InitiateConnections();
        }

        /// <summary>
        /// Reconciles adapter tiles with the owner's adapter list by object reference. Known
        /// adapters refresh their settings; unknown ones get new tiles. changesDetected is reset to
        /// false, then set when any tile reports a settings change. If any tile was added,
        /// selection returns to the first tile and counts are recomputed. Tiles whose adapter is
        /// missing from the list are kept.
        /// </summary>
        private void UpdateDiscoveredNetworkInterfaces(ObservableCollection<NetworkInterface> networkInterfaces, ref bool changesDetected)
        {
            NetworkInterfaceUserControl iface = null;
            NetworkInterface networkInterface = null;
            bool alreadyExists = false;
            int totalNewInterfaces = 0;

            changesDetected = false;

            for (int index2 = 0; index2 < networkInterfaces.Count; index2++)
            {
                alreadyExists = false;
                networkInterface = networkInterfaces[index2];

                for(int index = 0; index < _NetworkConnectionsWrapPanel.Children.Count; index++)
                {
                    // Only AddNewNetworkInterfaceUserControl adds children to this panel, so the
                    // cast yields a tile. The inner loop keeps scanning after a match.
                    iface = _NetworkConnectionsWrapPanel.Children[index] as NetworkInterfaceUserControl;
                    if (iface.Interface == networkInterface)
                    {
                        if(iface.UpdateSettings())
                        {
                            changesDetected = true;
                        }
                        alreadyExists = true;
                    }
                }

                if(alreadyExists == false)
                {
                    AddNewNetworkInterfaceUserControl(networkInterface, ref changesDetected);
                    totalNewInterfaces++;
                }
            }

            if (totalNewInterfaces > 0)
            {
                SelectFirstAvailableNetworkInterface();
                UpdateAllNetworkInterfaceDetectedSensors();
            }
        }

        /// <summary>
        /// Merges the owner's descriptor list into the display. Existing entries, matched by
        /// descriptor reference, get fresh warnings and an UpdateSettings and UpdateData pass. New
        /// descriptors get a new DiscoveredSensor and an entry of the current mode, with warnings,
        /// the live-status flag and a tooltip. The method then flags lost or regained discovery by
        /// packet age and flags duplicate IPs. It recomputes tile counts if any entry reported a
        /// settings change, and redraws only when entries were added or a lost or duplicate flag
        /// changed.
        /// </summary>
        private void UpdateDiscoveredSensors(ObservableCollection<SensorDescriptor> discoveredSensors, bool forceUpdates)
        {
            DiscoveredSensor sensor = null;
            IDisplayedSensorEntry displayedSensorEntry = null;
            IDisplayedSensorEntry displayedSensorEntry2 = null;
            IDisplayedSensorEntry existingDisplayedSensorEntry = null;
            SensorDescriptor descriptor = null;

            bool duplicateIPAddressFound;
            bool displayedSensorEntryFound;
            bool applyDisplayChanges = false;
            bool applyNetworkInterfaceDetectedCounts = false;
            bool dataChangesOccurred = false;

            DateTime timestamp;
            TimeSpan span;

            ConnectionWarningType warningType = ConnectionWarningType.NO_WARNING;


            // The nested scan costs descriptors × entries per call. Descriptors missing from this
            // list are not removed from the display.
            for (int index = 0; index < discoveredSensors.Count; index++)
            {
                sensor = null;
                displayedSensorEntry = null;
                displayedSensorEntryFound = false;
                descriptor = discoveredSensors[index];

                for (int index2 = 0; index2 < _AllDisplayedSensors.Count; index2++)
                {
                    existingDisplayedSensorEntry = _AllDisplayedSensors[index2];
                    if (existingDisplayedSensorEntry.Sensor.Descriptor == descriptor)
                    {
                        warningType = DetectConnectionWarnings(existingDisplayedSensorEntry.Sensor);
                        if (warningType == ConnectionWarningType.NO_WARNING)
                        {
                            existingDisplayedSensorEntry.HideWarnings();
                        }                        
                        else
                        {
                            existingDisplayedSensorEntry.ShowWarning(warningType);
                        }

                        // A true result from UpdateSettings only leads to recomputed tile counts;
                        // it does not trigger a redraw by itself.
                        if (existingDisplayedSensorEntry.UpdateSettings(forceUpdates))
                        {
                            applyNetworkInterfaceDetectedCounts = true;
                        }
                        existingDisplayedSensorEntry.UpdateData(forceUpdates);
                        displayedSensorEntryFound = true;
                    }
                }

                if (displayedSensorEntryFound == false)
                {
                    sensor = new DiscoveredSensor(descriptor);
                    _AllDiscoveredSensors.Add(sensor);

                    if (_ShowSensorsMode == ShowSensorsMode.ICONS)
                    {
                        SensorIconEntryUserControl iconUserControl = new SensorIconEntryUserControl(sensor);
                        iconUserControl.Width = DISCOVERED_SENSOR_USER_CONTROL_WIDTH;
                        iconUserControl.Height = DISCOVERED_SENSOR_USER_CONTROL_HEIGHT;
                        iconUserControl.Margin = new Thickness(DISCOVERED_SENSOR_USER_CONTROL_MARGIN_LEFT, 0, DISCOVERED_SENSOR_USER_CONTROL_MARGIN_RIGHT, 0);
                        iconUserControl.MouseDown += new MouseButtonEventHandler(OnSensorUserControlMouseDown);
                        iconUserControl.MouseDoubleClick += new MouseButtonEventHandler(OnSensorUserControlMouseDoubleClick);

                        _AllDisplayedUserControls.Add(iconUserControl);
                        displayedSensorEntry = iconUserControl;
                    }
                    else
                    if (_ShowSensorsMode == ShowSensorsMode.LIST)
                    {
                        SensorListEntryUserControl listUserControl = new SensorListEntryUserControl(sensor);
                        // List rows are fixed at 20 pixels high and stretch across the panel.
                        // Initialize runs before the selection handler is attached; the list-mode
                        // switch uses the same settings.
                        listUserControl.Height = 20;
                        listUserControl.HorizontalAlignment = HorizontalAlignment.Stretch;
                        listUserControl.VerticalAlignment = VerticalAlignment.Top;
                        listUserControl.Initialize();

                        listUserControl.SelectionEvent += new EventHandler<SelectionEventArgs>(OnListEntrySelectionEvent);

                        _AllDisplayedUserControls.Add(listUserControl);
                        displayedSensorEntry = listUserControl;
                    }

                    if (displayedSensorEntry != null)
                    {
                        _AllDisplayedSensors.Add(displayedSensorEntry);

                        warningType = DetectConnectionWarnings(displayedSensorEntry.Sensor);
                        if (warningType == ConnectionWarningType.NO_WARNING)
                        {
                            displayedSensorEntry.HideWarnings();
                        }
                        else
                        {
                            displayedSensorEntry.ShowWarning(warningType);
                        }

                        // Manual entries always get a forced settings update when their entry is
                        // created.
                        if (displayedSensorEntry.UpdateSettings(forceUpdates || descriptor.IsManualEntry))
                        {
                            applyNetworkInterfaceDetectedCounts = true;
                        }
                        // The new entry copies the current live-status toggle so it matches
                        // entries already shown.
                        displayedSensorEntry.Sensor.ShowLiveStatus = ShowLiveStatus;
                        displayedSensorEntry.UpdateData(forceUpdates);

                        // Manual entries show SoftwareVersion as the firmware line. Discovered
                        // ones show family, release, release type, software version and build
                        // number joined by underscores, so values 1, 2, 3, 4, 5 become
                        // "1_2_3_4_5".
                        if (descriptor.IsManualEntry)
                        {
                            displayedSensorEntry.InfoToolTip = "Model: " + descriptor.ModelID + Environment.NewLine +
                                "SN: " + descriptor.SerialNumber + Environment.NewLine +
                                "MAC: " + descriptor.MACAddress.ToUpper() + Environment.NewLine +
                                "Subnet: " + descriptor.SubNetMask + Environment.NewLine +
                                "Gatewy: " + descriptor.GatewayAddress + Environment.NewLine +
                                "Firmware: " + descriptor.SoftwareVersion + Environment.NewLine + 
                                "SHA: " + descriptor.BuildSHA.ToUpper();
                        }
                        else
                        {
                            displayedSensorEntry.InfoToolTip = "Model: " + descriptor.ModelID + Environment.NewLine +
                                "SN: " + descriptor.SerialNumber + Environment.NewLine +
                                "MAC: " + descriptor.MACAddress.ToUpper() + Environment.NewLine +
                                "Subnet: " + descriptor.SubNetMask + Environment.NewLine +
                                "Gatewy: " + descriptor.GatewayAddress + Environment.NewLine +
                                "Firmware: " + String.Format("{0}_{1}_{2}_{3}_{4}", descriptor.FamilyID, descriptor.ReleaseID, descriptor.ReleaseType, descriptor.SoftwareVersion, descriptor.BuildNumber) + Environment.NewLine +
                                "SHA: " + descriptor.BuildSHA.ToUpper();
                        }

                        applyDisplayChanges = true;
                    }
                }
            }

            // A discovered sensor becomes lost once more than 15 seconds have passed since its
            // last packet, and recovers on a later pass after a newer packet. A packet 16 s old
            // sets DiscoveryLost; one 3 s old clears it. Manual entries are never aged. Only a
            // change in the flag counts as a data change.
            timestamp = DateTime.Now;
            foreach(DiscoveredSensor discoveredSensor in _AllDiscoveredSensors)
            {
                if(!discoveredSensor.Descriptor.IsManualEntry)
                {
                    span = timestamp - discoveredSensor.Descriptor.PacketReceivedTimeStamp;
                    if (span.TotalSeconds > 15)
                    {
                        if (discoveredSensor.DiscoveryLost == false)
                        {
                            discoveredSensor.DiscoveryLost = true;
                            dataChangesOccurred = true;
                        }
                    }
                    else
                    if (discoveredSensor.DiscoveryLost == true)
                    {
                        discoveredSensor.DiscoveryLost = false;
                        dataChangesOccurred = true;
                    }
                }
            }

            // Compares every pair of IPs across all entries (n² string compares). With two sensors
            // at the same address, both get HasDuplicateIPAddress, and both are cleared on the
            // pass after one of them moves. Warnings computed earlier in this call do not yet see
            // the new flag; the redraw that dataChangesOccurred triggers recomputes them for
            // sensors the selected adapter accepts.
            for (int index = 0; index < _AllDisplayedSensors.Count; index++)
            {
                displayedSensorEntry = _AllDisplayedSensors[index];

                duplicateIPAddressFound = false;
                for (int index2 = 0; index2 < _AllDisplayedSensors.Count; index2++)
                {
                    if (index2 != index)
                    {
                        displayedSensorEntry2 = _AllDisplayedSensors[index2];

                        if (displayedSensorEntry.Sensor.Descriptor.IPAddress == displayedSensorEntry2.Sensor.Descriptor.IPAddress)
                        {
                            duplicateIPAddressFound = true;
                            break;
                        }
                    }
                }

                if ((duplicateIPAddressFound) && (displayedSensorEntry.Sensor.HasDuplicateIPAddress == false))
                {
                    displayedSensorEntry.Sensor.HasDuplicateIPAddress = true;
                    displayedSensorEntry.UpdateSettings(true);
                    dataChangesOccurred = true;
                }
                else
                if (!duplicateIPAddressFound && (displayedSensorEntry.Sensor.HasDuplicateIPAddress == true))
                {
                    displayedSensorEntry.Sensor.HasDuplicateIPAddress = false;
                    displayedSensorEntry.UpdateSettings(true);
                    dataChangesOccurred = true;
                }
            }

            if (applyNetworkInterfaceDetectedCounts)
            {
                UpdateAllNetworkInterfaceDetectedSensors();
            }

            // The display is redrawn only when an entry was added or a lost or duplicate flag
            // changed, so a routine poll with no change leaves the panels alone.
            if (applyDisplayChanges || dataChangesOccurred)
            {
                RefreshDisplayedSensors();
            }
        }

        /// <summary>
        /// Opens the Windows Network Connections control panel applet through the shell; any
        /// failure is shown in a message box.
        /// </summary>
        private void OnCursorHitTestGotoNetworkConnectionsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("NCPA.cpl");
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "Error Opening Network Connections Control Panel");
            }
        }

        /// <summary>
        /// The text block doubles as the toggle state: ShowLiveStatus is true while it reads "Show
        /// Icons". The click flips the text first, so the value pushed to every entry is the new
        /// state. For example, text "Show Live Status" means off; the click changes it to "Show
        /// Icons", and every entry receives true with a forced redraw.
        /// </summary>
        private void OnShowLiveSensorStatusMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _ShowLiveStatusTextBlock.Text = (ShowLiveStatus) ? "Show Live Status" : "Show Icons";

            for (int index = 0; index < _AllDisplayedSensors.Count; index++)
            {
                IDisplayedSensorEntry displayedSensorEntry = _AllDisplayedSensors[index];
                displayedSensorEntry.Sensor.ShowLiveStatus = ShowLiveStatus;
                displayedSensorEntry.UpdateData(true);
            }
        }

        /// <summary>
        /// Unhooks this control's handlers, matched by concrete type, from every entry in
        /// _AllDisplayedUserControls, so entries being replaced stop calling back into the
        /// selection logic.
        /// </summary>
        private void RemoveAllDisplayedUserControlEventHandlers()
        {
            foreach (UIElement control in _AllDisplayedUserControls)
            {
                if (control is SensorIconEntryUserControl)
                {
                    (control as SensorIconEntryUserControl).MouseDown -= new MouseButtonEventHandler(OnSensorUserControlMouseDown);
                    (control as SensorIconEntryUserControl).MouseDoubleClick -= new MouseButtonEventHandler(OnSensorUserControlMouseDoubleClick);
                }
                else
                if (control is SensorListEntryUserControl)
                {
                    (control as SensorListEntryUserControl).SelectionEvent -= new EventHandler<SelectionEventArgs>(OnListEntrySelectionEvent);
                }
            }
        }

        /// <summary>
        /// Discards all tiles, sensors, entries and selection, empties both sensor panels and hides
        /// the operation panels. It then re-adds only the Show All tile, reusing the same
        /// pseudo-adapter, and raises RefreshDiscoveryEvent. Nothing is selected on return;
        /// RefreshDisplayedSensors picks the first tile the next time it runs.
        /// </summary>
        private void RefreshAllDiscovery()
        {
            bool notUsed = false;

            _AllNetworkInterfaceUserControls.Clear();
            _SelectedNetworkInterface = null;
            _NetworkConnectionsWrapPanel.Children.Clear();

            _AllDiscoveredSensors.Clear();
            _AllDisplayedSensors.Clear();
            _AllDisplayedUserControls.Clear();
            _SelectedDisplayedSensors.Clear();
            RemoveAllDisplayedUserControlEventHandlers();

            _DiscoveredSensorsWrapPanel.Children.Clear();
            _DiscoveredSensorsWrapPanel.Visibility = Visibility.Collapsed;

            _DiscoveredSensorsListStackPanel.Children.Clear();
            _DiscoveredSensorsListStackPanel.Visibility = Visibility.Collapsed;
            _DiscoveredSensorsListDockPanel.Visibility = Visibility.Collapsed;

            _SensorWarningStackPanel.Visibility = Visibility.Hidden;
            _SingleSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
            _MultiSensorOperationsStackPanel.Visibility = Visibility.Collapsed;
            _MultiSensorProgressBar.Visibility = Visibility.Collapsed;

            _ShowAllSensorsNetworkInterfaceUserControl = AddNewNetworkInterfaceUserControl(_ShowAllSensorsNetworkInterface, ref notUsed);
            _SearchingForSensorTextBlock.Visibility = Visibility.Visible;

            FireRefreshDiscoveryEvent();
        }

        private void OnRefreshMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RefreshAllDiscovery();
        }

        /// <summary>
        /// Switches to icon mode. It removes the old handlers, then builds a new icon entry around
        /// each existing DiscoveredSensor, copying the tooltip and selection state and forcing each
        /// to redraw. The new entries replace the old ones in all three member lists.
        /// </summary>
        private void OnShowSensorsAsIconsHitTestMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_ShowSensorsMode != ShowSensorsMode.ICONS)
            {
                List<IDisplayedSensorEntry> hack1 = new List<IDisplayedSensorEntry>();
                List<IDisplayedSensorEntry> hack2 = new List<IDisplayedSensorEntry>();
                List<SensorIconEntryUserControl> hack3 = new List<SensorIconEntryUserControl>();
                RemoveAllDisplayedUserControlEventHandlers();

                _DiscoveredSensorsWrapPanel.Children.Clear();
                _DiscoveredSensorsWrapPanel.Visibility = Visibility.Collapsed;

                _DiscoveredSensorsListStackPanel.Children.Clear();
                _DiscoveredSensorsListStackPanel.Visibility = Visibility.Collapsed;
                _DiscoveredSensorsListDockPanel.Visibility = Visibility.Collapsed;

                foreach (IDisplayedSensorEntry entry in _AllDisplayedSensors)
                {
                    SensorIconEntryUserControl iconUserControl = new SensorIconEntryUserControl(entry.Sensor);
                    IDisplayedSensorEntry displayedSensorEntry = iconUserControl;
                    iconUserControl.Width = DISCOVERED_SENSOR_USER_CONTROL_WIDTH;
                    iconUserControl.Height = DISCOVERED_SENSOR_USER_CONTROL_HEIGHT;
                    iconUserControl.Margin = new Thickness(DISCOVERED_SENSOR_USER_CONTROL_MARGIN_LEFT, 0, DISCOVERED_SENSOR_USER_CONTROL_MARGIN_RIGHT, 0);
                    iconUserControl.MouseDown += new MouseButtonEventHandler(OnSensorUserControlMouseDown);
                    iconUserControl.MouseDoubleClick += new MouseButtonEventHandler(OnSensorUserControlMouseDoubleClick);

                    iconUserControl.InfoToolTip = entry.InfoToolTip;
                    iconUserControl.IsSelected = entry.IsSelected;
                    iconUserControl.UpdateData(true);
                    iconUserControl.UpdateSettings(true);

                    hack3.Add(iconUserControl);
                    hack2.Add(displayedSensorEntry);

                    if (iconUserControl.IsSelected)
                    {
                        hack1.Add(iconUserControl);
                    }
                }

                // The lists are swapped only after the loop, because _AllDisplayedSensors is
                // enumerated above and changing it inside foreach would throw
                // InvalidOperationException. hack1 holds the new selected entries, hack2 all new
                // entries, and hack3 the same controls for later handler removal.
                _SelectedDisplayedSensors.Clear();
                _AllDisplayedSensors.Clear();
                _AllDisplayedUserControls.Clear();

                _SelectedDisplayedSensors.AddRange(hack1);
                _AllDisplayedSensors.AddRange(hack2);
                _AllDisplayedUserControls.AddRange(hack3);

                _ShowSensorsAsListBackgroundRectangle.Fill = Brushes.Black;
                _ShowSensorsAsIconsBackgroundRectangle.Fill = Brushes.Blue;
                _ShowSensorsMode = ShowSensorsMode.ICONS;

                // The icon-mode sort button is shown only in icon mode; list mode hides it and
                // sorts from the list header.
                _IconSortModeParentGrid.Visibility = Visibility.Visible;
                RefreshDisplayedSensors();
            }
        }

        /// <summary>
        /// Mirror of the icon switch. Each sensor gets a new 20-pixel list row with the old tooltip
        /// and selection state, and the selection handler is attached.
        /// </summary>
        private void OnShowSensorsAsListHitTestMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_ShowSensorsMode != ShowSensorsMode.LIST)
            {
                List<IDisplayedSensorEntry> hack1 = new List<IDisplayedSensorEntry>();
                List<IDisplayedSensorEntry> hack2 = new List<IDisplayedSensorEntry>();
                List<SensorListEntryUserControl> hack3 = new List<SensorListEntryUserControl>();
                RemoveAllDisplayedUserControlEventHandlers();

                _DiscoveredSensorsWrapPanel.Children.Clear();
                _DiscoveredSensorsWrapPanel.Visibility = Visibility.Collapsed;

                _DiscoveredSensorsListStackPanel.Children.Clear();
                _DiscoveredSensorsListStackPanel.Visibility = Visibility.Collapsed;
                _DiscoveredSensorsListDockPanel.Visibility = Visibility.Collapsed;

                foreach (IDisplayedSensorEntry entry in _AllDisplayedSensors)
                {
                    SensorListEntryUserControl listUserControl = new SensorListEntryUserControl(entry.Sensor);
                    IDisplayedSensorEntry displayedSensorEntry = listUserControl;

                    listUserControl.Height = 20;
                    listUserControl.HorizontalAlignment = HorizontalAlignment.Stretch;
                    listUserControl.VerticalAlignment = VerticalAlignment.Top;
                    listUserControl.Initialize();
                     
                    listUserControl.InfoToolTip = entry.InfoToolTip;
                    listUserControl.IsSelected = entry.IsSelected;
                    listUserControl.UpdateData(true);
                    listUserControl.UpdateSettings(true);

                    listUserControl.SelectionEvent += new EventHandler<SelectionEventArgs>(OnListEntrySelectionEvent);

                    hack3.Add(listUserControl);
                    hack2.Add(displayedSensorEntry);

                    if (listUserControl.IsSelected)
                    {
                        hack1.Add(listUserControl);
                    }
                }

                // Swapped after the loop for the same reason as in the icon switch.
                _SelectedDisplayedSensors.Clear();
                _AllDisplayedSensors.Clear();
                _AllDisplayedUserControls.Clear();

                _SelectedDisplayedSensors.AddRange(hack1);
                _AllDisplayedSensors.AddRange(hack2);
                _AllDisplayedUserControls.AddRange(hack3);

                _ShowSensorsAsIconsBackgroundRectangle.Fill = Brushes.Black;
                _ShowSensorsAsListBackgroundRectangle.Fill = Brushes.Blue;
                _ShowSensorsMode = ShowSensorsMode.LIST;
                _IconSortModeParentGrid.Visibility = Visibility.Collapsed;

                RefreshDisplayedSensors();
            }
        }

        /// <summary>
        /// Icon-mode sort button. Each click advances one step through name ascending, name
        /// descending, IP ascending, IP descending, MAC ascending, MAC descending, build ascending,
        /// build descending, and back to name ascending, updating the caption and arrows and
        /// redrawing. A click leaves unchanged any order set from the list header that is outside
        /// this cycle: status, up time, frame number, PLC address or model.
        /// </summary>
        private void OnSortSensorHitTestMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (_SortOption)
            {

                case SensorSortingOptions.NAME_ASCENDING:
                    _SortOption = SensorSortingOptions.NAME_DESCENDING;
                    _SortTypeTextBlock.Text = "Sensor Name";
                    _SortUpArrowPolygon.Visibility = Visibility.Collapsed;
                    _SortDownArrowPolygon.Visibility = Visibility.Visible;
                    RefreshDisplayedSensors();
                    break;

                case SensorSortingOptions.NAME_DESCENDING:
                    _SortOption = SensorSortingOptions.IP_ADDRESS_ASCENDING;
                    _SortTypeTextBlock.Text = "IP Address";
                    _SortUpArrowPolygon.Visibility = Visibility.Visible;
                    _SortDownArrowPolygon.Visibility = Visibility.Collapsed;
                    RefreshDisplayedSensors();
                    break;

                case SensorSortingOptions.IP_ADDRESS_ASCENDING:
                    _SortOption = SensorSortingOptions.IP_ADDRESS_DESCENDING;
                    _SortTypeTextBlock.Text = "IP Address";
                    _SortUpArrowPolygon.Visibility = Visibility.Collapsed;
                    _SortDownArrowPolygon.Visibility = Visibility.Visible;
                    RefreshDisplayedSensors();
                    break;

                case SensorSortingOptions.IP_ADDRESS_DESCENDING:
                    _SortOption = SensorSortingOptions.MAC_ADDRESS_ASCENDING;
                    _SortTypeTextBlock.Text = "MAC Address";
                    _SortUpArrowPolygon.Visibility = Visibility.Visible;
                    _SortDownArrowPolygon.Visibility = Visibility.Collapsed;
                    RefreshDisplayedSensors();
                    break;

                case SensorSortingOptions.MAC_ADDRESS_ASCENDING:
                    _SortOption = SensorSortingOptions.MAC_ADDRESS_DESCENDING;
                    _SortTypeTextBlock.Text = "MAC Address";
                    _SortUpArrowPolygon.Visibility = Visibility.Collapsed;
                    _SortDownArrowPolygon.Visibility = Visibility.Visible;
                    RefreshDisplayedSensors();
                    break;

                case SensorSortingOptions.MAC_ADDRESS_DESCENDING:
                    _SortOption = SensorSortingOptions.BUILD_NUMBER_ASCENDING;
                    _SortTypeTextBlock.Text = "Build #";
                    _SortUpArrowPolygon.Visibility = Visibility.Collapsed;
                    _SortDownArrowPolygon.Visibility = Visibility.Visible;
                    RefreshDisplayedSensors();
                    break;

                case SensorSortingOptions.BUILD_NUMBER_ASCENDING:
                    _SortOption = SensorSortingOptions.BUILD_NUMBER_DESCENDING;
                    _SortTypeTextBlock.Text = "Build #";
                    _SortUpArrowPolygon.Visibility = Visibility.Collapsed;
                    _SortDownArrowPolygon.Visibility = Visibility.Visible;
                    RefreshDisplayedSensors();
                    break;

                case SensorSortingOptions.BUILD_NUMBER_DESCENDING:
                    _SortOption = SensorSortingOptions.NAME_ASCENDING;
                    _SortTypeTextBlock.Text = "Sensor Name";
                    _SortUpArrowPolygon.Visibility = Visibility.Visible;
                    _SortDownArrowPolygon.Visibility = Visibility.Collapsed;
                    RefreshDisplayedSensors();
                    break;

                case SensorSortingOptions.STATUS_ASCENDING:
                case SensorSortingOptions.STATUS_DESCENDING:
                    break;
            }
        }

        /// <summary>
        /// The list header supplies a sort order directly, including orders the icon-mode button
        /// cannot reach.
        /// </summary>
        private void OnSensorListSortEvent(object sender, SortEventArgs e)
        {
            _SortOption = e.SortOption;
            RefreshDisplayedSensors();
        }

        /// <summary>
        /// Header checkbox: checking it selects every unselected row; unchecking it clears the
        /// whole selection.
        /// </summary>
        private void OnSensorListSelectAllEvent(object sender, SelectAllEventArgs e)
        {
            if (e.AllSelected)
            {
                SelectAllUnSelectedSensors();
            }
            else
            {
                DeselectAllSelectedSensors();
            }
        }

        /// <summary>
        /// Main entry point for the owner's discovery snapshots. Adapters are reconciled first, so
        /// warnings and counts use the current tiles. The adapters' change flag is then passed as
        /// forceUpdates, so sensor entries redraw fully when adapter settings changed; it also
        /// triggers one more RefreshDisplayedSensors.
        /// </summary>
        public void UpdateAllInterfaces(ObservableCollection<NetworkInterface> networkInterfaces, ObservableCollection<SensorDescriptor> discoveredSensors)
        {
            bool notUsed = false;

            UpdateDiscoveredNetworkInterfaces(networkInterfaces, ref notUsed);
            UpdateDiscoveredSensors(discoveredSensors, notUsed);

            if (notUsed)
            {
                RefreshDisplayedSensors();
            }
        }

        /// <summary>
        /// Read from the toggle text, not a field: true exactly when the upper-cased text is "SHOW
        /// ICONS".
        /// </summary>
        public bool ShowLiveStatus
        {
            get { return (_ShowLiveStatusTextBlock.Text.ToUpper() == "SHOW ICONS"); }
        }

        /// <summary>
        /// True for seven of the nine check states. It is false only when the firewall is off, or
        /// when both a TCP and a UDP rule for this exact executable path were found without a
        /// profile problem. NOT_CHECKED and a failed check both count as blocking.
        /// </summary>
        public bool IsFirewallBlocking
        {
            get {

                if ((_FirewallRuleCheckState == FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_BLOCKING_PROFILE_THIS_LOCATION) ||
                    (_FirewallRuleCheckState == FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_TCP_ENTRY_ONLY_THIS_LOCATION) ||
                    (_FirewallRuleCheckState == FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_UDP_ENTRY_ONLY_THIS_LOCATION) ||
                    (_FirewallRuleCheckState == FirewallRuleCheckState.CHECKED_NO_APPLICATION_ENTRIES_THIS_LOCATION) ||
                    (_FirewallRuleCheckState == FirewallRuleCheckState.CHECKED_NO_APPLICATION_ENTRIES) ||
                    (_FirewallRuleCheckState == FirewallRuleCheckState.CHECKED_THREW_EXCEPTION) ||
                    (_FirewallRuleCheckState == FirewallRuleCheckState.NOT_CHECKED))
                {
                    return true;
                }
                return false; 

            }
        }


        /// <summary>
        /// The setter adjusts the Connect button only when the value changes between null and
        /// non-null. Becoming connected while that sensor is the one selected entry sets
        /// "Disconnect" and redraws the entry; becoming null sets "Connect". Changing directly from
        /// one descriptor to another only stores the new one.
        /// </summary>
        public SensorDescriptor ConnectedDescriptor
        {
            get
            {
                return _ConnectedDescriptor;
            }
            set
            {
                if ((value != null) && (_ConnectedDescriptor == null))
                {
                    if (_SelectedDisplayedSensors.Count == 1)
                    {
                        if(_SelectedDisplayedSensors[0].Sensor.Descriptor == value)
                        {
                            _ConnectButton.Caption = "Disconnect";
                            _SelectedDisplayedSensors[0].UpdateData(true);
                        }
                    }
                }
                else
                if((value == null) && (_ConnectedDescriptor != null))
                {
                    _ConnectButton.Caption = "Connect";
                }

                _ConnectedDescriptor = value;
            }
        }

        /// <summary>
        /// Read when restores are queued; changing it during a job does not affect entries already
        /// queued.
        /// </summary>
        public UserDisplayMode UserDisplayMode
        {
            get { return _UserDisplayMode; }
            set { _UserDisplayMode = value; }
        }
        /// <summary>
        /// Returns the member list itself, so callers see every later addition and the clear done
        /// by RefreshAllDiscovery.
        /// </summary>
        public List<DiscoveredSensor> AllDiscoveredSensors { get { return _AllDiscoveredSensors; } }

        /// <summary>
        /// Stores the inclusive protocol range. It takes effect the next time
        /// DetectConnectionWarnings runs, in UpdateDiscoveredSensors or RefreshDisplayedSensors.
        /// </summary>
        public void SetProtocolLimits(int minimumSupportedProtocol, int maximumSupportedProtocol)
        {
            _MinimumSupportedProtocol = minimumSupportedProtocol;
            _MaximumSupportedProtocol = maximumSupportedProtocol;
        }

        private enum ShowSensorsMode
        {
            ICONS, LIST
        }

        /// <summary>
        /// NONE is the idle value the tick handler ignores; the other three choose which library it
        /// polls.
        /// </summary>
        private enum MultiThreadedOperationType
        {
            NONE, BACKUP, RESTORE, FIRMWARE_UPDATE
        }

        /// <summary>
        /// Carries the descriptor of the sensor a request concerns; the constructor sets the public
        /// field.
        /// </summary>
        public class DescriptorEventArgs : EventArgs
        {
            public SensorDescriptor Descriptor;
            public DescriptorEventArgs(SensorDescriptor sensorDescriptor)
            {
                Descriptor = sensorDescriptor;
            }
        }

        public class DiscoveryEventArgs : EventArgs
        {
            public DiscoveryEventArgs()
            {}
        }

        /// <summary>
        /// Maps a check state to the tooltip text on the firewall indicator. A value outside the
        /// enum falls through to the generic text at the end.
        /// </summary>
        private string FirewallRuleCheckToText(FirewallRuleCheckState state)
        {
            switch (state)
            {
                case FirewallRuleCheckState.NOT_CHECKED:
                    return "Firewall rules not checked yet.";

                case FirewallRuleCheckState.CHECKED_THREW_EXCEPTION:
                    return "Firewall rules check threw internal exception (status not determined)";

                case FirewallRuleCheckState.CHECKED_FIREWALL_DISABLED:
                    return "Firewall is disabled (sensors should be discoverable)";

                case FirewallRuleCheckState.CHECKED_NO_APPLICATION_ENTRIES:
                    return "Firewall contains entry rules for this application";

                case FirewallRuleCheckState.CHECKED_NO_APPLICATION_ENTRIES_THIS_LOCATION:
                    return "Firewall contains rules for this application but not for this specific location";

                case FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_TCP_ENTRY_ONLY_THIS_LOCATION:
                    return "Firewall contains TCP rule for this specific application location (missing UDP rule)";

                case FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_UDP_ENTRY_ONLY_THIS_LOCATION:
                    return "Firewall contains UDP rule for this specific application location (missing TCP rule)";

                case FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_BLOCKING_PROFILE_THIS_LOCATION:
                    return "Firewall contains rules for this specific application location (blocking profile detected)";

                case FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_BOTH_ENTRIES_THIS_LOCATION:
                    return "Firewall contains TCP and UDP rules for this specific application installation location";
            }

            return "Firewalls rules check is unknown";
        }

        /// <summary>
        /// Scans the Windows Firewall rules once through the HNetCfg COM objects. It records the
        /// result in _FirewallRuleCheckState, the open or blocked indicator, and the indicator's
        /// tooltip. Any state other than NOT_CHECKED returns at once, so a failed scan is not
        /// retried. Any exception, including the null type returned for an unregistered ProgID,
        /// ends in CHECKED_THREW_EXCEPTION with the blocked indicator shown.
        /// </summary>
        public void VerifyFirewallRules()
        {
            string appPath;
            string StatusString;

            if (_FirewallRuleCheckState != FirewallRuleCheckState.NOT_CHECKED)
            {
                return;
            }

            // This method of checking the Window's firewall configuration has
            // been observed to have a very long first-time execution as it
            // attaches to and query's the firewall populated this device.
            try
            {
                bool tcpRulePass_localEXE = false;
                bool udpRulePass_localEXE = false;
                bool profileBlock = false;

                int totalUDPRules = 0;
                int totalTCPRules = 0;

                appPath = System.Reflection.Assembly.GetEntryAssembly().GetName().CodeBase;
                if (appPath.ToUpper().StartsWith("FILE:///"))
                {
                    appPath = appPath.Remove(0, 8);
                }
                appPath = appPath.Replace('/', '\\');

                dynamic netFwMgr = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr", false));
                // With the firewall off, the state becomes CHECKED_FIREWALL_DISABLED and both
                // indicators are hidden.
                if (netFwMgr.LocalPolicy.CurrentProfile.FirewallEnabled)
                {
                    dynamic fwPolicy2 = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                    // Counts only rules whose application name ends with the fixed executable name
                    // and whose Action equals 1. Protocol 6 adds to the TCP count and 17 to the
                    // UDP count, as the counters are named. Only a rule whose full path equals
                    // appPath sets a pass flag, and such a rule without bit 4 in Profiles sets
                    // profileBlock.
                    foreach (dynamic rule in fwPolicy2.Rules as System.Collections.IEnumerable)
                    {
                        if (rule.ApplicationName != null)
                        {
                            if (rule.ApplicationName.ToUpper().EndsWith("OBLALIA.EXE") && (rule.Action == 1))
                            {
                                if (rule.Protocol == 6)
                                {
                                    totalTCPRules++;
                                    if (tcpRulePass_localEXE == false)
                                    {
                                        if (rule.ApplicationName.ToUpper() == appPath.ToUpper())
                                        {
                                            tcpRulePass_localEXE = true;
                                            if ((rule.Profiles & 4) != 4)
                                            {
                                                profileBlock = true;
                                            }
                                        }
                                    }
                                }
                                else
                                if (rule.Protocol == 17)
                                {
                                    totalUDPRules++;
                                    if (udpRulePass_localEXE == false)
                                    {
                                        if (rule.ApplicationName.ToUpper() == appPath.ToUpper())
                                        {
                                            udpRulePass_localEXE = true;
                                            if ((rule.Profiles & 4) != 4)
                                            {
                                                profileBlock = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Outcomes are tested in order, so a profile problem outranks a partial match.
                    // Any pass flag together with profileBlock gives BLOCKING_PROFILE. Otherwise
                    // TCP alone gives TCP_ENTRY_ONLY and UDP alone gives UDP_ENTRY_ONLY. No pass
                    // flag but rules for the executable elsewhere gives
                    // NO_APPLICATION_ENTRIES_THIS_LOCATION, and no such rules at all gives
                    // NO_APPLICATION_ENTRIES. Only the first outcome shows the open indicator.
                    if (tcpRulePass_localEXE && udpRulePass_localEXE && (profileBlock == false))
                    {
                        _FirewallRuleCheckState = FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_BOTH_ENTRIES_THIS_LOCATION;
                        _FirewallBlockedRectangle.Visibility = Visibility.Collapsed;
                        _FirewallOpenRectangle.Visibility = Visibility.Visible;
                    }
                    else
                    if ((tcpRulePass_localEXE || udpRulePass_localEXE) && profileBlock)
                    {
                        _FirewallRuleCheckState = FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_BLOCKING_PROFILE_THIS_LOCATION;
                        _FirewallOpenRectangle.Visibility = Visibility.Collapsed;
                        _FirewallBlockedRectangle.Visibility = Visibility.Visible;
                    }
                    else
                    if (tcpRulePass_localEXE && (udpRulePass_localEXE == false))
                    {
                        _FirewallRuleCheckState = FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_TCP_ENTRY_ONLY_THIS_LOCATION;
                        _FirewallOpenRectangle.Visibility = Visibility.Collapsed;
                        _FirewallBlockedRectangle.Visibility = Visibility.Visible;
                    }
                    else
                    if ((tcpRulePass_localEXE == false) && udpRulePass_localEXE)
                    {
                        _FirewallRuleCheckState = FirewallRuleCheckState.CHECKED_FOUND_APPLICATION_UDP_ENTRY_ONLY_THIS_LOCATION;
                        _FirewallOpenRectangle.Visibility = Visibility.Collapsed;
                        _FirewallBlockedRectangle.Visibility = Visibility.Visible;
                    }
                    else
                    if ((totalUDPRules + totalTCPRules) > 0)
                    {
                        _FirewallRuleCheckState = FirewallRuleCheckState.CHECKED_NO_APPLICATION_ENTRIES_THIS_LOCATION;
                        _FirewallOpenRectangle.Visibility = Visibility.Collapsed;
                        _FirewallBlockedRectangle.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _FirewallRuleCheckState = FirewallRuleCheckState.CHECKED_NO_APPLICATION_ENTRIES;
                        _FirewallOpenRectangle.Visibility = Visibility.Collapsed;
                        _FirewallBlockedRectangle.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    _FirewallRuleCheckState = FirewallRuleCheckState.CHECKED_FIREWALL_DISABLED;
                    _FirewallOpenRectangle.Visibility = Visibility.Collapsed;
                    _FirewallBlockedRectangle.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
                _FirewallOpenRectangle.Visibility = Visibility.Collapsed;
                _FirewallBlockedRectangle.Visibility = Visibility.Visible;
                _FirewallRuleCheckState = FirewallRuleCheckState.CHECKED_THREW_EXCEPTION;
            }

            // The tooltip is set on every path, including after an exception.
            StatusString = FirewallRuleCheckToText(_FirewallRuleCheckState);
            _FirewallAnchorGrid.ToolTip = StatusString;
        }

        /// <summary>
        /// Polls the job named by _MultiThreadedOperation. The timer is stopped on entry and
        /// restarted only while the job is unfinished, so ticks never overlap and polling ends by
        /// itself. Each tick copies the processed and total counts into the progress bar. When
        /// TotalEntriesFinished reaches TotalEntries, the operation panel replaces the bar, the
        /// library's entries are cleared, the selected sensors get their final state, and the
        /// operation returns to NONE.
        /// </summary>
        private void OnMultiThreadedServicesTimerTick(object sender, EventArgs e)
        {
            bool reArmTimer = false;
            int totalEntriesProcessed = 0;
            int totalEntriesToProcess = 0;

            _MultiThreadedServicesTimer.Stop();

            switch (_MultiThreadedOperation)
            {
                // With no job, reArmTimer stays false, so the timer stops after this tick.
                case MultiThreadedOperationType.NONE:
                    break;

                case MultiThreadedOperationType.BACKUP:
                    TOFMultiThreadedBackup.GetTotalEntriesProgress(ref totalEntriesProcessed, ref totalEntriesToProcess);
                    _MultiSensorProgressBar.Maximum = totalEntriesToProcess;
                    _MultiSensorProgressBar.Value = totalEntriesProcessed;

                    if (TOFMultiThreadedBackup.TotalEntriesFinished >= TOFMultiThreadedBackup.TotalEntries)
                    {
                        _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
                        _MultiSensorOperationsStackPanel.Visibility = Visibility.Visible;

                        TOFMultiThreadedBackup.ClearAllEntries();
                        // Final states go to whatever entries are in _SelectedDisplayedSensors
                        // when the job completes.
                        foreach (IDisplayedSensorEntry sensor in _SelectedDisplayedSensors)
                        {
                            sensor.Sensor.Descriptor.SensorState = SensorDescriptor.State.Disconnected;
                        }
                        _MultiThreadedOperation = MultiThreadedOperationType.NONE;
                    }
                    else
                    {
                        reArmTimer = true;
                    }
                    break;

                case MultiThreadedOperationType.RESTORE:
                    TOFMultiThreadedRestore.GetTotalEntriesProgress(ref totalEntriesProcessed, ref totalEntriesToProcess);
                    _MultiSensorProgressBar.Maximum = totalEntriesToProcess;
                    _MultiSensorProgressBar.Value = totalEntriesProcessed;

                    if (TOFMultiThreadedRestore.TotalEntriesFinished >= TOFMultiThreadedRestore.TotalEntries)
                    {
                        _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
                        _MultiSensorOperationsStackPanel.Visibility = Visibility.Visible;

                        foreach (IDisplayedSensorEntry sensor in _SelectedDisplayedSensors)
                        {

                            bool rebooting = false;
                            // The rebooting flag is queried for each IP before ClearAllEntries
                            // runs below.
                            TOFMultiThreadedRestore.IsEntryRebooting(sensor.Sensor.Descriptor.IPAddress, ref rebooting);
                            // Each restored sensor ends as Rebooting or Disconnected, according to the
                            // flag IsEntryRebooting returns for its IP address.
                            sensor.Sensor.Descriptor.SensorState = (rebooting) ? (SensorDescriptor.State.Rebooting) : (SensorDescriptor.State.Disconnected);
                        }
                        TOFMultiThreadedRestore.ClearAllEntries();
                        _MultiThreadedOperation = MultiThreadedOperationType.NONE;
                    }
                    else
                    {
                        reArmTimer = true;
                    }
                    break;

                case MultiThreadedOperationType.FIRMWARE_UPDATE:
                    TOFMultiThreadedFirmwareUpdate.GetTotalEntriesProgress(ref totalEntriesProcessed, ref totalEntriesToProcess);
                    _MultiSensorProgressBar.Maximum = totalEntriesToProcess;
                    _MultiSensorProgressBar.Value = totalEntriesProcessed;

                    if (TOFMultiThreadedFirmwareUpdate.TotalEntriesFinished >= TOFMultiThreadedFirmwareUpdate.TotalEntries)
                    {
                        _MultiSensorProgressBar.Visibility = Visibility.Collapsed;
                        _MultiSensorOperationsStackPanel.Visibility = Visibility.Visible;

                        TOFMultiThreadedFirmwareUpdate.ClearAllEntries();
                        foreach (IDisplayedSensorEntry sensor in _SelectedDisplayedSensors)
                        {
                            // After a firmware update every selected sensor is marked Rebooting.
                            // Nothing in this handler sets it back to Disconnected.
                            sensor.Sensor.Descriptor.SensorState = SensorDescriptor.State.Rebooting;
                        }
                        _MultiThreadedOperation = MultiThreadedOperationType.NONE;
                    }
                    else
                    {
                        reArmTimer = true;
                    }
                    break;
            }

            if (reArmTimer)
            {
                _MultiThreadedServicesTimer.Start();
            }
        }
    }
}

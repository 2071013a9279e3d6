/*
 * A WPF tile that shows one network interface: its name, its DNS suffix or "LAN", its IP address,
 * an adapter icon, a sensor count and a selection highlight. A caller binds an interface with
 * SetNetworkInterface and then calls UpdateSettings repeatedly. The tile redraws only when the
 * interface's SettingUpdated timestamp is newer than the one it last drew. ShowSelectedState
 * toggles a white outline and a vertical connector rectangle, and the IsShowAllEntry and
 * IsDHCPAutoIP flags replace the interface text with fixed captions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for NetworkInterfaceUserControl.xaml
    /// </summary>
    public partial class NetworkInterfaceUserControl : UserControl
    {
        #region Constructor(s)

        /// <summary>
        /// Each border's brush is set to its own background, so the outline is invisible until
        /// selection. The connector is hidden by zero opacity, which IsBusSelectorVisible reads.
        /// </summary>
        public NetworkInterfaceUserControl()
        {
            InitializeComponent();

            _SensorCountTextBlock.Text = "0";

            _ParentBorder.BorderBrush = _ParentBorder.Background;
            _SensorCountBorder.BorderBrush = _SensorCountBorder.Background;
            _VerticalBusConnectorRectangle.Opacity = 0.0;
        }

        #endregion

        #region Public Method (s)

        public bool SetNetworkInterface(TOF3DLibrary.NetworkInterface networkInterface)
        {
            // A null argument returns false and keeps the previously bound interface.
            if(networkInterface == null)
            {
                return (false);
            }

            // _LastUpdate is reset for a different interface, so the next UpdateSettings call
            // refreshes the tile.
            if (!ReferenceEquals(networkInterface, _NetworkInterface))
            {
                _LastUpdate = new DateTime(0);
            }
            _NetworkInterface = networkInterface;

            return (true);
        }

        public bool UpdateSettings()
        {
            if (_NetworkInterface == null)
            {
                return (false);
            }

            // The comparison is strict, so an equal timestamp means nothing changed and the UI is
            // left untouched. After a reset to DateTime(0), any later SettingUpdated passes.
            if (_NetworkInterface.SettingUpdated.CompareTo(_LastUpdate) <= 0)
            {
                return (false);
            }

            _LastUpdate = _NetworkInterface.SettingUpdated;

            _Line1TextBlock.Text = _NetworkInterface.Name;

            // An empty DNS string shows "LAN" instead.
            if (_NetworkInterface.Dns.Length > 0)
            {
                _Line2TextBlock.Text = _NetworkInterface.Dns;
            }
            else
            {
                _Line2TextBlock.Text = "LAN";
            }

            _Line3TextBlock.Text = _NetworkInterface.IPAddress;

            // Adapter Icon
            _WiredAdapterImage.Visibility = Visibility.Collapsed;
            // All icons are collapsed first, and each branch below then sets all three explicitly.
            _WirelessAdapterImage.Visibility = Visibility.Collapsed;
            _USBAdapterImage.Visibility = Visibility.Collapsed;

            if(_NetworkInterface.Type == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
            {
                _WirelessAdapterImage.Visibility = Visibility.Visible;
                _WiredAdapterImage.Visibility = Visibility.Collapsed;
                _USBAdapterImage.Visibility = Visibility.Collapsed;
            }
            else if (_NetworkInterface.Description.ToUpper().Contains(" USB "))
            {
                _USBAdapterImage.Visibility = Visibility.Visible;
                _WiredAdapterImage.Visibility = Visibility.Collapsed;
                _WirelessAdapterImage.Visibility = Visibility.Collapsed;
            }
            else if (_IsShowAllEntry == true)
            {
                _WiredAdapterImage.Visibility = Visibility.Hidden;
                _WirelessAdapterImage.Visibility = Visibility.Collapsed;
                _USBAdapterImage.Visibility = Visibility.Collapsed;
                _Line1TextBlock.Text = "All";
                _Line2TextBlock.Text = "Sensors";
                _Line3TextBlock.Text = "";
            }
            else if (_IsDHCPAutoIP == true)
            {
                _WiredAdapterImage.Visibility = Visibility.Hidden;
                _WirelessAdapterImage.Visibility = Visibility.Collapsed;
                _USBAdapterImage.Visibility = Visibility.Collapsed;
                _Line1TextBlock.Text = "DHCP";
                _Line2TextBlock.Text = "Auto IP";
                _Line3TextBlock.Text = "169.254.*.*";
            }
            else
            {
                _WiredAdapterImage.Visibility = Visibility.Visible;
                _WirelessAdapterImage.Visibility = Visibility.Collapsed;
                _USBAdapterImage.Visibility = Visibility.Collapsed;
            }

            // Check if interface is disabled
            if(_NetworkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Down)
            {
                _Line2TextBlock.Text = "Disabled";
                _ParentBorder.Opacity = 0.4;
            }
            else
            {
                _ParentBorder.Opacity = 1.0;
            }

            return (true);
        }

        /// <summary>
        /// Acts only when the requested state differs from _IsSelected, so repeated calls do
        /// nothing. While the tile stays selected, a changed isFirewallBlocking does not resize the
        /// connector.
        /// </summary>
        public void ShowSelectedState(bool isSelected, bool isFirewallBlocking)
        {
            if ((isSelected == true) && (_IsSelected == false))
            {
                // Highlight the selection by adding a border around the parent button and the sensor count
                _ParentBorder.BorderBrush = new SolidColorBrush(Colors.White);
                _SensorCountBorder.BorderBrush = _ParentBorder.BorderBrush;

                // Display a lesser region for buses if the firewall blocking is in use
                // on this network interface
                if (isFirewallBlocking == true)
                {
                    // A negative bottom margin equal to the height pushes the rectangle its full
                    // height, 10 or 38 units, below the tile.
                    _VerticalBusConnectorRectangle.Height = 10.0;
                    _VerticalBusConnectorRectangle.Margin = new Thickness(0, 0, 0, -10.0);
                }
                else
                {
                    _VerticalBusConnectorRectangle.Height = 38.0;
                    _VerticalBusConnectorRectangle.Margin = new Thickness(0, 0, 0, -38.0);
                }

                _VerticalBusConnectorRectangle.Opacity = 1.0;

                _IsSelected = true;
            }
            else if ((isSelected == false) && (_IsSelected == true))
            {
                // Remove the selection border
                _ParentBorder.BorderBrush = _ParentBorder.Background;
                _SensorCountBorder.BorderBrush = _SensorCountBorder.Background;

                // Hide the , extends behind button, connection line
                _VerticalBusConnectorRectangle.Opacity = 0.0;

                _IsSelected = false;
            }
        }

        #endregion

        #region Public Properties

        public bool IsSelected
        {
            get { return (_IsSelected); }
        }

        public Int32 TotalDetectedSensors
        {
            get
            {
                return (_TotalDetectedSensors);
            }
            set
            {
                // Zero and negative values both reset the count to 0. The text is rewritten only
                // when the stored count was positive.
                if (value > 0)
                {
                    _SensorCountTextBlock.Text = value.ToString();
                    _TotalDetectedSensors = value;
                }
                else
                {
                    // Reset the sensor count if needed
                    if (_TotalDetectedSensors > 0)
                    {
                        _SensorCountTextBlock.Text = "0";
                        _TotalDetectedSensors = 0;
                    }
                }
            }
        }

        public bool IsBusSelectorVisible
        {
            get
            {
                // Opacity is raised above zero only while the tile is selected.
                return (_VerticalBusConnectorRectangle.Opacity > 0.0);
            }
        }

        public TOF3DLibrary.NetworkInterface Interface
        {
            get { return (_NetworkInterface); }
        }

        /// <summary>
        /// This flag and IsDHCPAutoIP are read only inside UpdateSettings, after the timestamp
        /// check. Setting them alone does not redraw the tile.
        /// </summary>
        public bool IsShowAllEntry
        {
            get { return (_IsShowAllEntry); }
            set { _IsShowAllEntry = value; }
        }

        public bool IsDHCPAutoIP
        {
            get { return (_IsDHCPAutoIP); }
            set { _IsDHCPAutoIP = value; }
        }

        #endregion

        #region Private Members

        private TOF3DLibrary.NetworkInterface _NetworkInterface = null;

        /// <summary>
        /// Starts at the smallest DateTime, so the first SettingUpdated later than it draws the
        /// tile.
        /// </summary>
        private DateTime _LastUpdate = new DateTime(0);

        private bool _IsShowAllEntry = false;
        private bool _IsDHCPAutoIP = false;

        private Int32 _TotalDetectedSensors = 0;

        private bool _IsSelected = false;

        #endregion
    }
}

/*
 * A WPF user control that shows discovered sensors as tiles in a wrap panel, with each tile keyed
 * by its MAC address. AddEntry either refreshes an existing tile or creates a new one and hooks up
 * its mouse handlers. It also auto-selects the first tile and swaps the "searching" text for the
 * list once anything appears. Clicks and double-clicks move the single selection and raise
 * PropertyChanged with a tag naming the gesture, so listeners tell the two apart by that string.
 * The panel's children are the only store of entries, and every lookup scans them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TOF3DLibrary;


using System.ComponentModel;

namespace TOFViewer
{
    public partial class DiscoveredSensorsList : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The one selected tile, which stays null until the first entry is added; the
        /// SelectedItem* properties below return "" or false while it is null.
        /// </summary>
        private DiscoveredSensorItem _SelectedItem = null;
        public DiscoveredSensorItem SelectedItem
        {
            get
            {
                return _SelectedItem;
            }   
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The click handlers pass a gesture tag such as "DiscoveryEntrySelected" rather than a
        /// real property name, so subscribers must switch on that string.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Starts in the searching state: the list and the double-click hint stay hidden until
        /// AddEntry adds the first tile.
        /// </summary>
        public DiscoveredSensorsList()
        {
            InitializeComponent();

            _WrapPanel.Visibility = System.Windows.Visibility.Collapsed;
            _SearchingTextBlock.Visibility = System.Windows.Visibility.Visible;
            _DoubleClickInfoTextBlock.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// A sensor is matched by MAC address, ignoring case, so a repeated announcement updates
        /// its tile instead of adding a duplicate. The early return skips the selection and
        /// visibility steps, which already ran when the tile was created.
        /// </summary>
        public void AddEntry(TOF3DLibrary.SensorDescriptor descriptor)
        {
            DiscoveredSensorItem newItem = null;

            // First, check if an entry for this exists already
            newItem = LookupItemByMACAddress(descriptor.MACAddress);

            // if does, update it
            if (newItem != null)
            {
                newItem.UpdateInfo(descriptor);

                return;
            }
            else // if not, make a new one
            {
                newItem = new DiscoveredSensorItem(descriptor);

                // Every tile gets the same fixed size, and the -3 left margin draws each tile 3
                // pixels further left, overlapping its neighbour.
                newItem.Width = 85;
                newItem.Height = 66;
                newItem.Margin = new Thickness(-3, 0, 0, 0);

                newItem.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnItemMouseLeftButtonDown);
                newItem.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(OnItemMouseDoubleClick);
                _WrapPanel.Children.Add(newItem);
            }

            // If this is the first entry newly created, then select it
            if (this._SelectedItem == null)
            {
                _SelectedItem = newItem;
                _SelectedItem.IsSelected = true;
                _MacAddressTextBlock.Text = _SelectedItem.MACAddress;
            }

            // And off the "searching" text to show the info
            if (_WrapPanel.Visibility == Visibility.Collapsed)
            {
                _WrapPanel.Visibility = System.Windows.Visibility.Visible;
                _SearchingTextBlock.Visibility = System.Windows.Visibility.Collapsed;
                _DoubleClickInfoTextBlock.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns false when no tile has that MAC, telling the caller the state was not applied.
        /// </summary>
        public bool SetEntryConnectionState(string macAddress, bool isConnected)
        {
            DiscoveredSensorItem item = LookupItemByMACAddress(macAddress);

            // if not found, just return
            if (item == null)
                return false;

            item.IsConnected = isConnected;

            return true;
        }

        /// <summary>
        /// Clears the old tile's highlight and MAC text before selecting the clicked one; clicking
        /// the tile that is already selected skips the clearing but still notifies again.
        /// </summary>
        private void OnItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DiscoveredSensorItem item = null;

            if (sender is DiscoveredSensorItem)
            {
                item = sender as DiscoveredSensorItem;
                
                // Turn off the old one
                if (_SelectedItem != item && _SelectedItem != null)
                {
                    _SelectedItem.IsSelected = false;
                    _MacAddressTextBlock.Text = "";
                }

                _SelectedItem = item;
                _SelectedItem.IsSelected = true;
                _MacAddressTextBlock.Text = _SelectedItem.MACAddress;

                // fire change notification
                NotifyPropertyChanged("DiscoveryEntrySelected");
            }
        }

        /// <summary>
        /// Runs the same selection steps as a single click with a different tag. In WPF the clicks
        /// of a double-click also raise MouseLeftButtonDown, so listeners normally receive
        /// DiscoveryEntrySelected before this tag.
        /// </summary>
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DiscoveredSensorItem item = null;

            if (sender is DiscoveredSensorItem)
            {
                item = sender as DiscoveredSensorItem;

                // Turn off the old one
                if (_SelectedItem != item && _SelectedItem != null)
                {
                    _SelectedItem.IsSelected = false;
                    _MacAddressTextBlock.Text = "";
                }

                _SelectedItem = item;
                _SelectedItem.IsSelected = true;
                _MacAddressTextBlock.Text = _SelectedItem.MACAddress;

                // fire change notification
                NotifyPropertyChanged("DiscoveryEntryDoubleClicked");
            }
        }

        public bool HasIPAddress(string searchIPAddress)
        {
            if (LookupItemByIPAddress(searchIPAddress) != null)
                return true;

            return false;
        }

        /// <summary>
        /// Returns false both when no tile has that IP and when the tile is unreachable; call
        /// HasIPAddress first to tell these cases apart.
        /// </summary>
        public bool IsIPAddressReachable(string searchIPAddress)
        {
            DiscoveredSensorItem entry = null;

            // lookup the IP address beingm searched for
            entry = LookupItemByIPAddress(searchIPAddress);
            
            if (entry != null)
                return entry.IsReachable;

            return false;
            
        }

        /// <summary>
        /// Like the accessors after it, this returns an empty value instead of throwing when
        /// nothing is selected.
        /// </summary>
        public string SelectedItemIPAddress
        {
            get 
            {
                if (_SelectedItem == null)
                    return "";

                return _SelectedItem.IPAddress; 
            }
        }
        public string SelectedItemSubnetMask
        {
            get
            {
                if (_SelectedItem == null)
                    return "";

                return _SelectedItem.SubnetMask;
            }
        }
        public string SelectedItemGatewayAddress
        {
            get
            {
                if (_SelectedItem == null)
                    return "";

                return _SelectedItem.GatewayAddress;
            }
        }
        public string SelectedItemMACAddress
        {
            get
            {
                if (_SelectedItem == null)
                    return "";

                return _SelectedItem.MACAddress;
            }
        }

        public bool IsSelectedItemReachable
        {
            get
            {
                if (_SelectedItem == null)
                    return false;

                return _SelectedItem.IsReachable;
            }
        }

        /// <summary>
        /// Scans the panel in order and compares upper-cased strings, so the first tile matching
        /// the MAC regardless of case wins; returns null when none matches. Every child is added by
        /// AddEntry as a DiscoveredSensorItem.
        /// </summary>
        public DiscoveredSensorItem LookupItemByMACAddress(string searchMACAddress)
        {
            DiscoveredSensorItem entry = null;

            for (int index = 0; index < _WrapPanel.Children.Count; index++)
            {
                entry = _WrapPanel.Children[index] as DiscoveredSensorItem;

                if (entry.MACAddress.ToUpper() == searchMACAddress.ToUpper())
                    return entry;
            }


            return null;
        }

        /// <summary>
        /// Uses the same first-match scan as the MAC lookup, comparing IP strings without regard to
        /// case.
        /// </summary>
        public DiscoveredSensorItem LookupItemByIPAddress(string searchIPAddress)
        {
            DiscoveredSensorItem entry = null;

            for (int index = 0; index < _WrapPanel.Children.Count; index++)
            {
                entry = _WrapPanel.Children[index] as DiscoveredSensorItem;

                if (entry.IPAddress.ToUpper() == searchIPAddress.ToUpper())
                    return entry;
            }

            return null;
        }




    }
}

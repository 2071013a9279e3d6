 /*
  * Models one network adapter's settings as a bindable object for data binding. Each setter for a
  * setting stores the value, stamps SettingUpdated with the local time and raises PropertyChanged,
  * but only when the new value differs from the stored one. The IP address and subnet mask setters
  * also refresh their byte-array copies. SupportClientIPAddress uses those copies to decide
  * whether a client address lies on this adapter's network. Refreshing and TransmitSocket are
  * stored without notification or timestamp.
  */
 using System;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace TOF3DLibrary
{
    public class NetworkInterface : INotifyPropertyChanged
    {
        #region Private data
        private readonly string _Id;
        private string _Name;
        private string _Description;
        private NetworkInterfaceType _Type;
        private OperationalStatus _OperationalStatus = OperationalStatus.Unknown;
        private string _MACAddress;
        private string _IPAddress = "0.0.0.0";
        /// <summary>
        /// Kept in step with _IPAddress by its setter and starts as four zero bytes to match the
        /// default string; SupportClientIPAddress reads it directly.
        /// </summary>
        private byte[] _IPAddressBytes = new byte[4] { 0, 0, 0, 0 };
        private string _SubnetMask = "0.0.0.0";
        private byte[] _SubnetMaskBytes = new byte[4] { 0, 0, 0, 0 };
        private string _Gateway = "0.0.0.0";
        private bool _DHCPEnabled;
        private string _Dns;
        private bool _Refreshing;
        private Socket _TransmitSocket;
        /// <summary>
        /// Stays at DateTime.MinValue until a setter first changes a value, so MinValue means
        /// nothing has been set since construction.
        /// </summary>
        private System.DateTime _SettingUpdated = DateTime.MinValue;
        #endregion Private data
        /// <summary>
        /// Only the id is fixed here; every other setting keeps its field default until a setter
        /// assigns it.
        /// </summary>
        public NetworkInterface(string id)
        {
            _Id = id;
        }
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void FirePropertyChange(string prop)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        public string Id
        {
            get
            {
                return _Id;
            }
        }
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (value != _Name)
                {
                    _Name = value;
                    _SettingUpdated = DateTime.Now;
                    FirePropertyChange("Name");
                }
            }
        }
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    _SettingUpdated = DateTime.Now;
                    FirePropertyChange("Description");
                }
            }
        }
        public NetworkInterfaceType Type
        {
            get
            {
                return _Type;
            }
            set
            {
                if (value != _Type)
                {
                    _Type = value;
                    _SettingUpdated = DateTime.Now;
                    FirePropertyChange("Type");
                }
            }
        }
        public OperationalStatus OperationalStatus
        {
            get
            {
                return _OperationalStatus;
            }
            set
            {
                if (value != _OperationalStatus)
                {
                    _OperationalStatus = value;
                    _SettingUpdated = DateTime.Now;
                    FirePropertyChange("OperationalStatus");
                }
            }
        }
        public string MACAddress
        {
            get
            {
                return _MACAddress;
            }
            set
            {
                if (value != _MACAddress)
                {
                    _MACAddress = value;
                    _SettingUpdated = DateTime.Now;
                    FirePropertyChange("MACAddress");
                }
            }
        }
        public string IPAddress
        {
            get
            {
                return _IPAddress;
            }
            set
            {
                // A null becomes the default address, so the getter never returns null and Parse
                // always gets text.
                if (value == null)
                {
                    value = "0.0.0.0";
                }
                if (value != _IPAddress)
                {
                    _IPAddress = value;
                    // Parse throws a FormatException for text that is not an address; by then the
                    // new string is already stored, and no change event or timestamp follows.
                    _IPAddressBytes = System.Net.IPAddress.Parse(_IPAddress).GetAddressBytes();
                    _SettingUpdated = DateTime.Now;
                    FirePropertyChange("IPAddress");
                }
            }
        }
        public byte[] IPAddressBytes
        {
            get
            {
                return _IPAddressBytes;
            }
        }
        public string SubnetMask
        {
            get
            {
                return _SubnetMask;
            }
            set
            {
                // As with IPAddress, null maps to the default so the byte copy can always be
                // parsed.
                if (value == null)
                {
                    value = "0.0.0.0";
                }
                if (value != _SubnetMask)
                {
                    _SubnetMask = value;
                    // For a dotted IPv4 mask this yields four bytes, one per octet, which
                    // SupportClientIPAddress walks.
                    _SubnetMaskBytes = System.Net.IPAddress.Parse(_SubnetMask).GetAddressBytes();
                    _SettingUpdated = DateTime.Now;
                    FirePropertyChange("SubnetMask");
                }
            }
        }
        public byte[] SubnetMaskBytes
        {
            get
            {
                return _SubnetMaskBytes;
            }
        }
        public string Gateway
        {
            get
            {
                return _Gateway;
            }
            set
            {
                // Null becomes the default address, but unlike IPAddress and SubnetMask no byte
                // copy is kept.
                if (value == null)
                {
                    value = "0.0.0.0";
                }
                if (value != _Gateway)
                {
                    _Gateway = value;
                    _SettingUpdated = DateTime.Now;
                    FirePropertyChange("Gateway");
                }
            }
        }
        public bool DHCPEnabled
        {
            get
            {
                return _DHCPEnabled;
            }
            set
            {
                if (value != _DHCPEnabled)
                {
                    _DHCPEnabled = value;
                    _SettingUpdated = DateTime.Now;
                    FirePropertyChange("DHCPEnabled");
                }
            }
        }
        public string Dns
        {
            get
            {
                return _Dns;
            }
            set
            {
                if (value != _Dns)
                {
                    _Dns = value;
                    _SettingUpdated = DateTime.Now;
                    FirePropertyChange("Dns");
                }
            }
        }
        public bool Refreshing
        {
            get
            {
                return _Refreshing;
            }
            set
            {
                // Unlike the settings above, this change raises no PropertyChanged and leaves
                // SettingUpdated untouched.
                if (value != _Refreshing)
                {
                    _Refreshing = value;
                }
            }
        }
        public Socket TransmitSocket
        {
            get
            {
                return _TransmitSocket;
            }
            set
            {
                // Stores the reference only, with no notification or timestamp.
                if (value != _TransmitSocket) _TransmitSocket = value;
            }
        }

        public DateTime SettingUpdated
        {
            get
            {
                return _SettingUpdated;
            }
        }

        public bool SupportClientIPAddress(byte[] clientIPAddressBytes)
        {
            byte networkMask;
            byte networkAddressByte;
            byte clientNetworkAddress;
            for (int OctetCount = 0; OctetCount < 4; OctetCount++)
            {
                for (int BitCount = 0; BitCount < 8; BitCount++)
                {
                    // Shifts a single bit from 0x80 down to 0x01, testing each octet from its
                    // highest bit to its lowest; every value fits in a byte.
                    networkMask = Convert.ToByte(0x80 >> BitCount);
                    networkAddressByte = Convert.ToByte(networkMask & _SubnetMaskBytes[OctetCount]);
                    clientNetworkAddress = Convert.ToByte(networkMask & _IPAddressBytes[OctetCount]);
                    var tfpClientNetworkAddress = Convert.ToByte(networkMask & clientIPAddressBytes[OctetCount]);
                    // Only bits the mask sets are compared; host bits are skipped whatever their
                    // value.
                    if (networkAddressByte > 0)
                    {
                        if (clientNetworkAddress != tfpClientNetworkAddress)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public bool IsSubnetMatch(string address, string subnetMask)
        {
            return true;
        }
        #endregion PropertyChanged
    }
}

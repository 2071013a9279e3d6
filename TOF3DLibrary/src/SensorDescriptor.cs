/*
 * Holds one sensor's identity, network settings and live status, taken from discovery packets or
 * entered by hand, and raises change events so bound UI can refresh. A packet-based descriptor is
 * built from a DiscoveryPacket and refreshed in place by UpdateDynamicPacketData. Both routes run
 * UpdatePacketDataFields, which reads each payload key through
 * DiscoveryPacket.ParsePayloadDataField into a typed field using the UpdatePacketDataField
 * overloads. Those overloads stamp one of two shared timestamps when a value changes:
 * settings-type fields move SettingUpdatedTimeStamp and frequently changing counters move
 * DataUpdatedTimeStamp. The manual constructor fills fields directly and flags the entry as
 * manual, which shortens the Info text.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Net;

namespace TOF3DLibrary
{
    /// <summary>
    /// Instances are changed in place by later packets, and PropertyChanged is raised only for
    /// IPAddress, DevicePN, ModelID, Info and SensorState; other fields change silently.
    /// </summary>
    public class SensorDescriptor : INotifyPropertyChanged
    {
        #region INotifyProperty
        //
        // Update the properties listed in the UI when system state changes.
        //
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers the event field is null, so this check avoids a
            // NullReferenceException when nothing is bound yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// In this class only SensorState uses this enum. Disconnected is explicitly 0 and the
        /// later names follow on from 1, so Disconnected is also the enum's default value.
        /// </summary>
        public enum State
        {
            Disconnected = 0,
            Connecting,
            Connected,
            ChangingIPAddress,
            BackupSettings,
            RestoreSettings,
            UpdatingFirmware,
            Rebooting,
            NoDiscoveryUpdates
        };
        /// <summary>
        /// Starts Disconnected and changes only through the SensorState setter.
        /// </summary>
        private State _SensorState = State.Disconnected;
        /// <summary>
        /// new DateTime(0) equals DateTime.MinValue and stands for a stamp that has never been set;
        /// the manual constructor leaves all three stamps at this value.
        /// </summary>
        private DateTime _PacketReceivedTimeStamp = new DateTime(0);
        private DateTime _SettingUpdatedTimeStamp = new DateTime(0); // rarely updated
        private DateTime _DataUpdatedTimeStamp = new DateTime(0); // occasionally updated

        #region Discovery Fields
        /// <summary>
        /// Strings start null and ints at 0 until the first packet or the manual constructor fills
        /// them, so the first parse of any present field counts as a change.
        /// </summary>
        private int _PacketVersion = 0;
        private string _MACAddress;
        private string _KeyValue;
        private string _IPAddress;
        private string _SubNetMask;
        private string _GatewayAddress;
        private string _Name;
        private string _SoftwareVersion;
        private int _BuildNumber = 0;
        private string _BuildSHA;
        private string _ReleaseType;
        private string _ReleaseID;
        private string _SeriesID;
        private string _FamilyID;
        private string _SerialNumber;
        private string _DevicePartNumber;
        private string _ModelID;
        private int _ProtocolNumber = 0;
        private int _PlatformID = 0;
        private int _PlatformRevision = 0;
        private UInt32 _UpTimeMsec = 0;
        private UInt32 _FrameNumber = 0;
        private UInt32 _MasterErrorCode = 0;
        private UInt32 _TestFlags = 0;
        private string _PLCIPAddress;
        private int _BinFillInputHeightZmm = 0;
        private int _BinFillResultFillPercent = 0;
        private int _BinFillResultPeakHeightMM = 0;
        /// <summary>
        /// Byte forms of the address and mask, recomputed only when the matching string changes in
        /// a packet or in the manual constructor; IPv4 text yields four bytes.
        /// </summary>
        private byte[] _IPAddressBytes = null;
        private byte[] _SubnetMaskBytes = null;
        /// <summary>
        /// Set only by the manual constructor; it hides the packet-only lines in Info.
        /// </summary>
        private bool _IsManualEntry = false;
        #endregion

        /// <summary>
        /// Update dynamic data fields from raw discovery packet.
        /// </summary>
        /// <param name="packetData">raw discovery packet</param>
        /// <param name="key">data key</param>
        /// <param name="value">data value</param>
        /// <param name="updateTime">last update timestamp</param>
        /// <returns>true if data updated</returns>
        private bool UpdatePacketDataField(string packetData, string key, ref string value, ref DateTime updateTime)
        {
            // Plain string equality decides whether anything changed, so the timestamp moves only
            // when the parsed text differs; the ref parameters let this one helper write whichever
            // field and timestamp the caller passes.
            string updatedValue = DiscoveryPacket.ParsePayloadDataField(packetData, key);
            if (updatedValue != value)
            {
                value = updatedValue;
                updateTime = System.DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update dynamic data fields from raw discovery packet.
        /// </summary>
        /// <param name="packetData">raw discovery packet</param>
        /// <param name="key">data key</param>
        /// <param name="value">data value</param>
        /// <param name="updateTime">last update timestamp</param>
        /// <returns>true if data updated</returns>
        private bool UpdatePacketDataField(string packetData, string key, ref int value, ref DateTime updateTime)
        {
            int updatedValue = 0;

            try
            {
                // Any conversion failure, such as non-numeric text, falls back to 0, so an
                // unparsable field reads as 0 and counts as a change if the field held another
                // value.
                updatedValue = Convert.ToInt32(DiscoveryPacket.ParsePayloadDataField(packetData, key));
            }
            catch (Exception)
            {
                updatedValue = 0;
            }

            if (updatedValue != value)
            {
                value = updatedValue;
                updateTime = System.DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update dynamic data fields from raw discovery packet.  
        /// Values that start with a "-" but are in Hex need to be
        /// interpreted as Int32, then cast to UInt32.
        /// </summary>
        /// <param name="packetData">raw discovery packet</param>
        /// <param name="key">data key</param>
        /// <param name="value">data value</param>
        /// <param name="updateTime">last update timestamp</param>
        /// <returns>true if data updated</returns>
        private bool UpdatePacketDataField(string packetData, string key, ref UInt32 value, ref DateTime updateTime)
        {
            string updatedStringValue = "";
            UInt32 updatedValue = 0;

            try
            {
                updatedStringValue = DiscoveryPacket.ParsePayloadDataField(packetData, key);
                // A leading minus sign means the value arrived as a signed number: it is parsed as
                // Int32 and its four bytes are reinterpreted as UInt32, so "-1" gives bytes FF FF
                // FF FF and is stored as 4294967295.
                if (updatedStringValue.StartsWith("-"))
                {
                    updatedValue = BitConverter.ToUInt32(BitConverter.GetBytes(Convert.ToInt32(updatedStringValue)), 0);
                }
                else
                {
                    // Other text is parsed directly as an unsigned decimal; text that is not a
                    // number or exceeds UInt32.MaxValue throws and ends up as 0 in the catch.
                    updatedValue = Convert.ToUInt32(updatedStringValue);
                }
            }
            catch (Exception)
            {
                updatedValue = 0;
            }

            if (updatedValue != value)
            {
                value = updatedValue;
                updateTime = System.DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update all fields from raw discovery packet.
        /// </summary>
        private bool UpdatePacketDataFields(string packetData, string macAddress, string keyValue)
        {
            string updatedValue = "";

            // MAC and key come from the packet object rather than from its payload, and are
            // overwritten on every call with no change check and no event.
            _MACAddress = macAddress;
            _KeyValue = keyValue;

            updatedValue = DiscoveryPacket.ParsePayloadDataField(packetData, "DiscoverVer");
            // Int32.Parse sits outside any try, so non-numeric DiscoverVer text propagates an
            // exception out of this method and out of the constructor or UpdateDynamicPacketData;
            // empty text leaves the version as it was.
            if (updatedValue != "")
            {
                _PacketVersion = Int32.Parse(updatedValue);
            }

            // The IPAddress event is raised before the byte array is recomputed, so a handler
            // reading IPAddressBytes during the event still sees the previous bytes;
            // IPAddress.Parse throws on text that is not an address.
            if (UpdatePacketDataField(packetData, "IP", ref _IPAddress, ref _SettingUpdatedTimeStamp))
            {
                NotifyPropertyChanged("IPAddress");
                _IPAddressBytes = System.Net.IPAddress.Parse(_IPAddress).GetAddressBytes();
            }
            // A mask change refreshes SubnetMaskBytes but raises no event.
            if (UpdatePacketDataField(packetData, "NetMask", ref _SubNetMask, ref _SettingUpdatedTimeStamp))
            {
                _SubnetMaskBytes = System.Net.IPAddress.Parse(_SubNetMask).GetAddressBytes();
            }
            UpdatePacketDataField(packetData, "Gateway", ref _GatewayAddress, ref _SettingUpdatedTimeStamp);

            // Every change from here through PlatformRevision moves _SettingUpdatedTimeStamp, so
            // it records when some settings field last changed, not which one.
            UpdatePacketDataField(packetData, "Serial", ref _SerialNumber, ref _SettingUpdatedTimeStamp);
            if (UpdatePacketDataField(packetData, "DevicePN", ref _DevicePartNumber, ref _SettingUpdatedTimeStamp))
            {
                NotifyPropertyChanged("DevicePN");
            }
            if (UpdatePacketDataField(packetData, "ModelID", ref _ModelID, ref _SettingUpdatedTimeStamp))
            {
                NotifyPropertyChanged("ModelID");
            }

            UpdatePacketDataField(packetData, "DiscoverVer", ref _PacketVersion, ref _SettingUpdatedTimeStamp);
            updatedValue = DiscoveryPacket.ParsePayloadDataField(packetData, "Version");
            // Version text is cut at the first underscore and only digits and dots after it are
            // kept, e.g. "X_1.2.3b" becomes "1.2.3"; text with no underscore is stored exactly as
            // received.
            if (updatedValue.Contains('_'))
            {
                string[] versionElements = updatedValue.Split(new [] { '_' }, 2);
                updatedValue = versionElements[1];

                //
                // Sensors may return wacky versioning in the discovery packet,
                // to prevent this from causing infinite cycling checks just remove 
                // junk characters that the GAL API doesn't like.
                //
                string allowedSoftwareVersionChars = "01234567890.";
                updatedValue = new string(versionElements[1].Where(c => allowedSoftwareVersionChars.Contains(c)).ToArray());
            }
            // The version is compared and stamped inline rather than through a helper because the
            // stored value is the filtered text, not the raw payload field.
            if (updatedValue != _SoftwareVersion)
            {
                _SoftwareVersion = updatedValue;
                _SettingUpdatedTimeStamp = System.DateTime.Now;
            }

            UpdatePacketDataField(packetData, "Build", ref _BuildNumber, ref _SettingUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "BuildSHA", ref _BuildSHA, ref _SettingUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "ReleaseType", ref _ReleaseType, ref _SettingUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "ReleaseID", ref _ReleaseID, ref _SettingUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "SeriesID", ref _SeriesID, ref _SettingUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "FamilyID", ref _FamilyID, ref _SettingUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "Name", ref _Name, ref _SettingUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "PLCIPAddress", ref _PLCIPAddress, ref _SettingUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "Protocol", ref _ProtocolNumber, ref _SettingUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "PlatformID", ref _PlatformID, ref _SettingUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "PlatformRevision", ref _PlatformRevision, ref _SettingUpdatedTimeStamp);

            // These counters and the bin-fill values move _DataUpdatedTimeStamp instead, keeping
            // frequent status changes apart from settings changes.
            UpdatePacketDataField(packetData, "UpTimeMsec", ref _UpTimeMsec, ref _DataUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "FrameNumber", ref _FrameNumber, ref _DataUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "MasterError", ref _MasterErrorCode, ref _DataUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "TF", ref _TestFlags, ref _DataUpdatedTimeStamp);

            UpdatePacketDataField(packetData, "BinFillInputHeightZmm", ref _BinFillInputHeightZmm, ref _DataUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "BinFillResultFillPercent", ref _BinFillResultFillPercent, ref _DataUpdatedTimeStamp);
            UpdatePacketDataField(packetData, "BinFillResultPeakHeightMM", ref _BinFillResultPeakHeightMM, ref _DataUpdatedTimeStamp);

            // Info is raised after every packet, changed or not, because it is built from nearly
            // all fields and has no change test of its own.
            NotifyPropertyChanged("Info");

            // The result is true whenever the method finishes, so callers cannot use it to tell
            // whether any field changed.
            return true;
        }

        public SensorDescriptor(DiscoveryPacket discoveryPacket)
        {
            // Only the arrival stamp is set directly; the setting and data stamps get the current
            // time as fields first differ from their null or 0 starting values.
            _PacketReceivedTimeStamp = System.DateTime.Now;
            UpdatePacketDataFields(discoveryPacket.PacketData, discoveryPacket.MACAddress, discoveryPacket.KeyValue);
        }

        public SensorDescriptor(
            string keyValue, string macAddress, 
            string ipAddress, string subnetMask, string gatewayAddress, string sensorName, 
            string devicePartNumber, string modelID, string serialNumber, string familyID, string seriesID, 
            string releaseID, string releaseType, 
            string softwareVersion, int buildNumber, string buildSHA, 
            int protocolNumber, string masterErrorCode, string testFlags)
        {
            _KeyValue = keyValue;
            _MACAddress = macAddress;
            _IPAddress = ipAddress;
            _SubNetMask = subnetMask;
            _GatewayAddress = gatewayAddress;
            _Name = sensorName;
            _DevicePartNumber = devicePartNumber;
            _ModelID = modelID;
            _SerialNumber = serialNumber;
            _FamilyID = familyID;
            _SeriesID = seriesID;
            _ReleaseID = releaseID;
            _ReleaseType = releaseType;
            _SoftwareVersion = softwareVersion;
            _BuildNumber = buildNumber;
            _BuildSHA = buildSHA;
            _ProtocolNumber = protocolNumber;

            // Unlike the packet path, these texts are read as plain unsigned decimals with no
            // handling of a leading minus; anything that fails to convert becomes 0.
            try
            {
                _MasterErrorCode = Convert.ToUInt32(masterErrorCode);
            }
            catch (Exception)
            {
                _MasterErrorCode = 0;
            }

            try
            {
                _TestFlags = Convert.ToUInt32(testFlags);
            }
            catch (Exception)
            {
                _TestFlags = 0;
            }

            // PLCIPAddress becomes empty text, while the platform and bin-fill fields keep their 0
            // defaults because no manual value exists for them.
            _PLCIPAddress = "";

            // IPAddress.Parse throws on null or malformed text, so a bad ipAddress or subnetMask
            // makes the constructor fail instead of storing an entry without byte forms; the
            // gateway is not parsed.
            _IPAddressBytes = System.Net.IPAddress.Parse(_IPAddress).GetAddressBytes();
            _SubnetMaskBytes = System.Net.IPAddress.Parse(_SubNetMask).GetAddressBytes();

            _IsManualEntry = true;
        }

        /// <summary>
        /// Applies a later packet to this same instance and raises the events listed on the class;
        /// the return value is true whenever no exception occurs.
        /// </summary>
        public bool UpdateDynamicPacketData(DiscoveryPacket newPacket)
        {
            // Stamped before parsing, so it records arrival even when parsing then throws.
            _PacketReceivedTimeStamp = System.DateTime.Now;
            return UpdatePacketDataFields(newPacket.PacketData, newPacket.MACAddress, newPacket.KeyValue);
        }

        #region Accessors
        public int PacketVersion
        {
            get
            {
                return _PacketVersion;
            }
        }

        public string KeyValue
        {
            get
            {
                return _KeyValue;
            }
        }

        public string MACAddress
        {
            get
            {
                return _MACAddress;
            }
        }

        public string IPAddress
        {
            get
            {
                return _IPAddress;
            }
        }

        public string SubNetMask
        {
            get
            {
                return _SubNetMask;
            }
        }

        public string GatewayAddress
        {
            get
            {
                return _GatewayAddress;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
        }

        public string SoftwareVersion
        {
            get
            {
                return _SoftwareVersion;
            }
        }

        public int BuildNumber
        {
            get
            {
                return _BuildNumber;
            }
        }

        public string BuildSHA
        {
            get
            {
                return _BuildSHA;
            }
        }

        public string ReleaseType
        {
            get
            {
                return _ReleaseType;
            }
        }

        public string ReleaseID
        {
            get
            {
                return _ReleaseID;
            }
        }

        public string FamilyID
        {
            get
            {
                return _FamilyID;
            }
        }

        public string SeriesID
        {
            get
            {
                return _SeriesID;
            }
        }


        public string SerialNumber
        {
            get
            {
                return _SerialNumber;
            }
        }

        public string DevicePartNumber
        {
            get
            {
                return _DevicePartNumber;
            }
        }

        public string ModelID
        {
            get
            {
                return _ModelID;
            }
        }

        public int ProtocolNumber
        {
            get
            {
                return _ProtocolNumber;
            }
        }

        public int PlatformID
        {
            get
            {
                return _PlatformID;
            }
        }

        public int PlatformRevision
        {
            get
            {
                return _PlatformRevision;
            }
        }

        public string PLCIPAddress
        {
            get
            {
                return _PLCIPAddress;
            }
        }

        public int BinFillInputHeightZmm
        {
            get
            {
                return _BinFillInputHeightZmm;
            }
        }

        public int BinFillResultFillPercent
        {
            get
            {
                return _BinFillResultFillPercent;
            }
        }

        public int BinFillResultPeakHeightMM
        {
            get
            {
                return _BinFillResultPeakHeightMM;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that modifies it changes this descriptor's
        /// bytes too.
        /// </summary>
        public byte[] IPAddressBytes
        {
            get
            {
                return _IPAddressBytes;
            }
        }

        public byte[] SubnetMaskBytes
        {
            get
            {
                return _SubnetMaskBytes;
            }
        }

        /// <summary>
        /// DateTime.MinValue here means no packet has been received, as for every manual entry.
        /// </summary>
        public DateTime PacketReceivedTimeStamp
        {
            get
            {
                return _PacketReceivedTimeStamp;
            }
        }

        public DateTime SettingUpdatedTimeStamp
        {
            get
            {
                return _SettingUpdatedTimeStamp;
            }
        }

        public DateTime DataUpdatedTimeStamp
        {
            get
            {
                return _DataUpdatedTimeStamp;
            }
        }

        public UInt32 MasterErrorCode
        {
            get
            {
                return _MasterErrorCode;
            }
        }

        public UInt32 TestFlags
        {
            get
            {
                return _TestFlags;
            }
        }

        public UInt32 FrameNumber
        {
            get
            {
                return _FrameNumber;
            }
        }

        public UInt32 UpTimeMsec
        {
            get
            {
                return _UpTimeMsec;
            }
        }

        public bool IsManualEntry
        {
            get
            {
                return _IsManualEntry;
            }
        }

        /// <summary>
        /// Appends "prefix: value", preceded by a newline unless it is the first line, and skips
        /// empty values so absent fields leave no blank entry.
        /// </summary>
        private void UpdateInfoField(ref string infoText, string prefix, string value)
        {
            if (value.Length > 0)
            {
                if (infoText.Length > 0)
                {
                    infoText += Environment.NewLine;
                }
                infoText += prefix + ": " + value;
            }
        }

        /// <summary>
        /// Rebuilt from current fields on every read. Numeric fields always print, even when 0,
        /// since their text is never empty; with key "K1" and an empty name the text starts "Key
        /// Value: K1" followed directly by the Device PN line. Manual entries stop after Build SHA.
        /// </summary>
        public string Info
        {
            get
            {
                string infoText = "";

                UpdateInfoField(ref infoText, "Key Value", _KeyValue);
                UpdateInfoField(ref infoText, "Sensor Name", _Name);
                UpdateInfoField(ref infoText, "Device PN", _DevicePartNumber);
                UpdateInfoField(ref infoText, "Model ID", _ModelID);
                UpdateInfoField(ref infoText, "Serial Number", _SerialNumber);
                UpdateInfoField(ref infoText, "MAC Address", _MACAddress);
                UpdateInfoField(ref infoText, "IP Address", _IPAddress);
                UpdateInfoField(ref infoText, "Subnet Mask", _SubNetMask);
                UpdateInfoField(ref infoText, "Gateway", _GatewayAddress);
                UpdateInfoField(ref infoText, "Protocol", _ProtocolNumber.ToString());
                UpdateInfoField(ref infoText, "FW Version", _SoftwareVersion);
                UpdateInfoField(ref infoText, "Build SHA", _BuildSHA);

                if (!_IsManualEntry)
                {
                    UpdateInfoField(ref infoText, "Build Number", _BuildNumber.ToString());
                    UpdateInfoField(ref infoText, "Release ID", _ReleaseID);
                    UpdateInfoField(ref infoText, "Release Type", _ReleaseType);
                    UpdateInfoField(ref infoText, "Series ID", _SeriesID);
                    UpdateInfoField(ref infoText, "Family ID", _FamilyID);
                    UpdateInfoField(ref infoText, "Up Time (msec)", _UpTimeMsec.ToString());
                    UpdateInfoField(ref infoText, "Frame Number", _FrameNumber.ToString());
                    UpdateInfoField(ref infoText, "Master Error", _MasterErrorCode.ToString());
                    UpdateInfoField(ref infoText, "Test Flags", _TestFlags.ToString());
                    UpdateInfoField(ref infoText, "PLC IP Address", _PLCIPAddress);

                    // Platform and bin-fill lines appear only when PlatformID equals 7010.
                    if (_PlatformID == 7010)
                    {
                        UpdateInfoField(ref infoText, "Platform ID", _PlatformID.ToString());
                        UpdateInfoField(ref infoText, "Platform Revision", _PlatformRevision.ToString());
                        UpdateInfoField(ref infoText, "Bin Height", _BinFillInputHeightZmm.ToString());
                        UpdateInfoField(ref infoText, "Bin Fill Percent", _BinFillResultFillPercent.ToString());
                        UpdateInfoField(ref infoText, "Bin Peak Height", _BinFillResultPeakHeightMM.ToString());
                    }
                }

                return infoText;
            }
        }
        #endregion

        #region State
        /// <summary>
        /// Assigning the current value does nothing; a real change stamps _DataUpdatedTimeStamp and
        /// raises SensorState, so a state change also counts as a data update.
        /// </summary>
        public State SensorState
        {
            get => _SensorState;

            set
            {
                if (_SensorState != value)
                {
                    _SensorState = value;
                    _DataUpdatedTimeStamp = System.DateTime.Now;
                    NotifyPropertyChanged("SensorState");
                }
            }
        }
        #endregion
    }
}

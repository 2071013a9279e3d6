using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using TOF3DLibrary;

namespace TOFViewer
{
    public class DiscoveredSensor
    {
        #region Private Data


        public readonly SensorDescriptor    Descriptor;
        public bool                         HasDuplicateIPAddress = false;
        public bool                         DiscoveryLost         = false;
        public bool                         ShowLiveStatus        = false;

        // Keep track of these timestamps to know when a sensor descriptor has changed. SettingUpdateTimeStamp is used to know if WARNING condition has changed
        // or if PrimaryTitle/SecondaryTitle has changed. DataUpdateTimestamp is used to know if the connected target needs to be "SyncedStuck' to the publish metadata
        // latest pulish metadata, meaning the Data Frame Count.
        public DateTime                     LatestSettingUpdate   = new DateTime(0);
        public DateTime                     LatestDataUpdate      = new DateTime(0);

        // Since this object is persisted in an observable collection, which is maniupated by two threads, this selection variable shows
        // which ones should be highlit.
        public bool                         IsSelected              = false;


        #endregion



        #region Constructor


        public DiscoveredSensor(SensorDescriptor descriptor)
        {
            Descriptor = descriptor;
        }


        #endregion



        #region Public Accessors


        /// <summary>
        /// Sets both titles together, storing null as given.
        /// </summary>
        public void UpdateTitles(string primaryTitleText, string secondaryTitleText)
        {
            PrimaryTitle = primaryTitleText;
            SecondaryTitle = secondaryTitleText;
        }


        /// <summary>
        /// Returns "??????" both for a null descriptor and for any state not listed.
        /// </summary>
        public string StatusAsShortText
        {
            get
            {
                if (Descriptor != null)
                {
                    switch (Descriptor.SensorState)
                    {
                        case SensorDescriptor.State.Disconnected: return "Available";
                        case SensorDescriptor.State.Connecting: return "Connecting";
                        case SensorDescriptor.State.Connected: return "Connected";
                        case SensorDescriptor.State.ChangingIPAddress: return "Changing IP";
                        case SensorDescriptor.State.BackupSettings: return "Backing Up";
                        case SensorDescriptor.State.RestoreSettings: return "Restoring";
                        case SensorDescriptor.State.UpdatingFirmware: return "Updating FW";
                        case SensorDescriptor.State.Rebooting: return "Rebooting";
                        case SensorDescriptor.State.NoDiscoveryUpdates: return "Searching";
                        default: return ("??????");
                    }
                }

                return ("??????");
            }
        }


        public bool HasWarning
        {
            get { return (WarningType != ConnectionWarningType.NO_WARNING); }
        }


        public string WarningAsText
        {
            get { return (ConnectionAssistant.WarningToSummary(WarningType)); }
        }


        /// <summary>
        /// True only when the descriptor's timestamp is strictly later than the one last recorded.
        /// LatestSettingUpdate starts at DateTime(0), the smallest DateTime, so the first check is
        /// true for any later timestamp. The caller must copy the timestamp across after acting on
        /// it, or this stays true. Unlike StatusAsShortText, this reads Descriptor without a null
        /// check.
        /// </summary>
        public bool HasSettingChanges
        {
            get
            {
                return (Descriptor.SettingUpdatedTimeStamp.CompareTo(LatestSettingUpdate) > 0);
            }
        }


        /// <summary>
        /// Follows the same rule as HasSettingChanges, compared against LatestDataUpdate.
        /// </summary>
        public bool HasDataChanges
        {
            get
            {
                return (Descriptor.DataUpdatedTimeStamp.CompareTo(LatestDataUpdate) > 0);
            }
        }


        #endregion


        /// <summary>
        /// Set from outside this class. HasWarning and WarningAsText read it as it stands.
        /// </summary>
        public ConnectionWarningType WarningType;
        public string   PrimaryTitle;
        public string   SecondaryTitle;
    }
}

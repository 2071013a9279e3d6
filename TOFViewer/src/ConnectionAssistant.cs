/*
 * Maps each connection warning type from the sensor library to a one-sentence summary for display.
 * The class holds no state, and its one static method can be called at any time; the sensor list's
 * warning text comes from it.
 */
using System.Windows;
using System.Windows.Controls;
using TOF3DLibrary;

namespace TOFViewer
{
    public class ConnectionAssistant
    {
        #region Static Public Methods


        /// <summary>
        /// The switch returns an empty string for NO_WARNING, so an empty result means there is
        /// nothing to show.
        /// </summary>
        public static string WarningToSummary(ConnectionWarningType connectionWarning)
        {
            switch (connectionWarning)
            {
                case ConnectionWarningType.NO_WARNING:
                    return "";

                case ConnectionWarningType.DISCOVERY_LOST:
                    return "Sensor connection may not be possible. Sensor is no longer being discovered.";

                case ConnectionWarningType.DUPLICATE_ADDRESS_WITH_SENSOR:
                    return "Sensor connection not advised. Sensor IP address matches one or more other sensors";
                    
                case ConnectionWarningType.DUPLICATE_ADDRESS_WITH_NETWORK_INTERFACE:
                    return "Sensor connection not advised. Sensor IP address matches this PC's IP address";

                case ConnectionWarningType.FIRMWARE_PROTOCOL_TOO_LOW:
                    return "Sensor connection may not be possible. Sensor firmware requires older PC software";

                case ConnectionWarningType.FIRMWARE_PROTOCOL_TOO_HIGH:
                    return "Sensor connection may not be possible. Sensor firmware requires newer PC software";

                case ConnectionWarningType.DHCP_ADDRESS_NOT_SERVED:
                    return "Sensor may not be reachable. Possible DHCP timeout generated fallback IP address not matching any network adapter";

                case ConnectionWarningType.NOT_REACHABLE_ON_ENABLED_ADAPTERS:
                    return "Sensor may not be reachable. No active network adapaters have a matching subnet";

                // Reached by any value not listed above, including an integer cast to the enum
                // that names no member, so the caller still gets a readable message.
                default:
                    return "Sensor connection may not be possible. Undefined warning detected.";
            }
        }


        #endregion
    }
}

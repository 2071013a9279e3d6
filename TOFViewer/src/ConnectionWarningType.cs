namespace TOFViewer
{
    /// <summary>
    /// Why connecting to a discovered sensor may fail; ConnectionAssistant.WarningToSummary gives
    /// each one's text. NO_WARNING is 0, the default.
    /// </summary>
    public enum ConnectionWarningType
    {
        NO_WARNING,
        DISCOVERY_LOST,
        DUPLICATE_ADDRESS_WITH_SENSOR,
        DUPLICATE_ADDRESS_WITH_NETWORK_INTERFACE,
        FIRMWARE_PROTOCOL_TOO_LOW,
        FIRMWARE_PROTOCOL_TOO_HIGH,
        DHCP_ADDRESS_NOT_SERVED,
        NOT_REACHABLE_ON_ENABLED_ADAPTERS
    }
}

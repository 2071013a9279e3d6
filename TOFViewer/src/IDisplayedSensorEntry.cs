namespace TOFViewer
{
    /// <summary>
    /// One discovered sensor as SensorDiscoveryUserControl shows it, either as an icon
    /// (SensorIconEntryUserControl) or as a list row (SensorListEntryUserControl).
    /// </summary>
    public interface IDisplayedSensorEntry
    {
        DiscoveredSensor Sensor { get; }

        bool IsSelected { get; set; }

        string InfoToolTip { get; set; }

        void UpdateTitles();

        /// <summary>
        /// Shows the sensor's settings; true when anything shown changed.
        /// </summary>
        bool UpdateSettings(bool forceUpdates);

        void UpdateData(bool forceUpdates);

        void HideWarnings();

        void ShowWarning(ConnectionWarningType warningType);
    }
}

/*
 * Shows one discovered sensor as a tile with its name and IP address, a selection border, a
 * warning icon and background, and a status area. The status area switches between a sensor icon,
 * a bin-fill gauge and a short status text. The control wraps a DiscoveredSensor and writes its
 * state back into that object: DiscoveryLost, update timestamps, WarningType, IsSelected and
 * ShowLiveStatus all live on the sensor rather than in the control. Callers refresh it with
 * UpdateSettings and UpdateData, which change anything only when the sensor reports changes or
 * when the caller forces it. The colours come from frozen static brushes that all instances share.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for SensorIconEntryUserControl.xaml
    /// </summary>
    public partial class SensorIconEntryUserControl : UserControl, IDisplayedSensorEntry
    {
        #region public and private fields

        /// <summary>
        /// IsSelected compares the border brush against _SelectedBorderColorBrush by reference, so
        /// it only works while this field holds the same brush object that was assigned.
        /// </summary>
        static public Brush _SelectedBorderColorBrush;
        static public Brush _NoWarningsBackgroundBrush;
        static public Brush _HasWarningsBackgroundBrush;
        /// <summary>
        /// Set once in the constructor; every property and update method reads or writes through
        /// this sensor.
        /// </summary>
        private readonly DiscoveredSensor _Sensor;

        #endregion

        /// <summary>
        /// Reuses the Temp struct for each colour; each brush copies the value it is given, then is
        /// frozen so it can be shared.
        /// </summary>
        static SensorIconEntryUserControl()
        {
            System.Windows.Media.Color Temp = new System.Windows.Media.Color();
            Temp.A = 255;
            Temp.R = 255;
            Temp.G = 255;
            Temp.B = 255;
            _SelectedBorderColorBrush = new System.Windows.Media.SolidColorBrush(Temp);
            _SelectedBorderColorBrush.Freeze();
            Temp.A = 255;
            Temp.R = 0;
            Temp.G = 145;
            Temp.B = 0;
            _NoWarningsBackgroundBrush = new System.Windows.Media.SolidColorBrush(Temp);
            _NoWarningsBackgroundBrush.Freeze();
            Temp.A = 255;
            Temp.R = 7;
            Temp.G = 123;
            Temp.B = 166;
            _HasWarningsBackgroundBrush = new System.Windows.Media.SolidColorBrush(Temp);
            _HasWarningsBackgroundBrush.Freeze();
        }
        /// <summary>
        /// Gives the default status area look: the sensor icon is shown and the application panel
        /// is hidden.
        /// </summary>
        private void UpdateGenericStatus()
        {
            _ApplicationStackPanel.Visibility = System.Windows.Visibility.Hidden;
            _SensorIconImage.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// The fill height is the height of the walls rectangle scaled by the percentage. For
        /// example, an ActualHeight of 80 at 25 percent gives 80 * 0.25 = 20. ActualHeight is 0
        /// until WPF has laid out the control, so a call before layout gives an empty gauge.
        /// </summary>
        private void UpdateBinFillStatus()
        {
            _SensorIconImage.Visibility = System.Windows.Visibility.Hidden;
            _ApplicationStackPanel.Visibility = System.Windows.Visibility.Visible;
            _VolumeFillRectangle.Height = _VolumeFillWallsRectangle.ActualHeight * (_Sensor.Descriptor.BinFillResultFillPercent * 0.01);
        }
        /// <summary>
        /// _Sensor must be assigned before HideWarnings runs, because HideWarnings writes
        /// WarningType into the sensor; a null sensor makes that call throw. A null border brush is
        /// the unselected look, which matches the IsSelected setter.
        /// </summary>
        public SensorIconEntryUserControl(DiscoveredSensor sensor)
        {
            _Sensor = sensor;
            InitializeComponent();
            _ConnectionStatusTextBlock.Text = "";
            _ConnectionStatusTextBlock.Visibility = Visibility.Hidden;
            UpdateGenericStatus();
            HideWarnings();
            _SelectionBorder.BorderBrush = null;
        }

        /// <summary>
        /// Uses the sensor's PrimaryTitle and SecondaryTitle, whereas UpdateSettings writes
        /// Descriptor.Name and Descriptor.IPAddress into the same two text blocks.
        /// </summary>
        public void UpdateTitles()
        {
            _SensorNameTextBlock.Text = _Sensor.PrimaryTitle;
            _IPAddressTextBlock.Text = _Sensor.SecondaryTitle;
        }
        /// <summary>
        /// The getter uses an "as" cast, so it returns null when the tooltip holds something other
        /// than a string.
        /// </summary>
        public string InfoToolTip
        {
            get { return (_SelectionBorder.ToolTip as string); }
            set
            {
                _SelectionBorder.ToolTip = value;
            }
        }
        /// <summary>
        /// Update the sensor text
        /// display
        /// </summary>
        public bool UpdateSettings(bool forceUpdates)
        {
            // Returns true only when the titles were rewritten. The timestamp comes from the
            // descriptor's SettingUpdatedTimeStamp when HasDataChanges is set, and from
            // DateTime.Now otherwise.
            if (_Sensor.HasSettingChanges || forceUpdates)
            {
                _Sensor.DiscoveryLost = false;
                _Sensor.LatestSettingUpdate = _Sensor.HasDataChanges ? _Sensor.Descriptor.SettingUpdatedTimeStamp : DateTime.Now;
                _SensorNameTextBlock.Text = _Sensor.Descriptor.Name;
                _IPAddressTextBlock.Text = _Sensor.Descriptor.IPAddress;
                return true;
            }
            return false;
        }
        public void UpdateData(bool forceUpdates)
        {
            // Acts only when the sensor has data changes or forceUpdates is true; otherwise
            // nothing changes, not even the timestamp.
            if (_Sensor.HasDataChanges || forceUpdates)
            {
                _Sensor.DiscoveryLost = false;
                _Sensor.LatestDataUpdate = _Sensor.HasDataChanges ? _Sensor.Descriptor.DataUpdatedTimeStamp : DateTime.Now;
                // States not listed below fall to default, which changes nothing on screen,
                // although DiscoveryLost and LatestDataUpdate have already been updated.
                switch (_Sensor.Descriptor.SensorState)
                {
                    default:
                        break;
                    case TOF3DLibrary.SensorDescriptor.State.Disconnected:
                        {
                            _ConnectionStatusTextBlock.Visibility = Visibility.Hidden;
                            _ConnectionStatusTextBlock.Text = _Sensor.StatusAsShortText;
                            // The gauge appears only when both conditions hold; for example,
                            // PlatformID 7010 with ShowLiveStatus false shows the plain icon. The
                            // status text is assigned but stays hidden in this state.
                            if (_Sensor.Descriptor.PlatformID == 7010 && ShowLiveStatus)
                            {
                                UpdateBinFillStatus();
                            }
                            else
                            {
                                UpdateGenericStatus();
                            }
                        } break;
                    // This case and every listed case after it behave the same: both the icon and
                    // the gauge panel are hidden, and the sensor's short status text is shown in
                    // their place.
                    case TOF3DLibrary.SensorDescriptor.State.Connecting:
                        {
                            _ApplicationStackPanel.Visibility = Visibility.Hidden;
                            _SensorIconImage.Visibility = Visibility.Hidden;
                            _ConnectionStatusTextBlock.Text = _Sensor.StatusAsShortText;
                            _ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                        }
                        break;
                    case TOF3DLibrary.SensorDescriptor.State.Connected
                       : {
                            _ApplicationStackPanel.Visibility = Visibility.Hidden;
                            _SensorIconImage.Visibility = Visibility.Hidden;
                            _ConnectionStatusTextBlock.Text = _Sensor.StatusAsShortText;
                            _ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                        }
                        break;
                    case TOF3DLibrary.SensorDescriptor.State.BackupSettings
                       : {
                            _ApplicationStackPanel.Visibility = Visibility.Hidden;
                            _SensorIconImage.Visibility = Visibility.Hidden;
                            _ConnectionStatusTextBlock.Text = _Sensor.StatusAsShortText;
                            _ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                        }
                        break;
                    case TOF3DLibrary.SensorDescriptor.State.RestoreSettings
                       : {
                            _ApplicationStackPanel.Visibility = Visibility.Hidden;
                            _SensorIconImage.Visibility = Visibility.Hidden;
                            _ConnectionStatusTextBlock.Text = _Sensor.StatusAsShortText;
                            _ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                        }
                        break;
                    case TOF3DLibrary.SensorDescriptor.State.NoDiscoveryUpdates
                        : {
                            _ApplicationStackPanel.Visibility = Visibility.Hidden;
                            _SensorIconImage.Visibility = Visibility.Hidden;
                            _ConnectionStatusTextBlock.Text = _Sensor.StatusAsShortText;
                            _ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                        }
                        break;
                    case TOF3DLibrary.SensorDescriptor.State.UpdatingFirmware
                        : {
                            _ApplicationStackPanel.Visibility = Visibility.Hidden;
                            _SensorIconImage.Visibility = Visibility.Hidden;
                            _ConnectionStatusTextBlock.Text = _Sensor.StatusAsShortText;
                            _ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                        }
                        break;
                    case TOF3DLibrary.SensorDescriptor.State.Rebooting
                        : {
                            _ApplicationStackPanel.Visibility = Visibility.Hidden;
                            _SensorIconImage.Visibility = Visibility.Hidden;
                            _ConnectionStatusTextBlock.Text = _Sensor.StatusAsShortText;
                            _ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                        }
                        break;
                    case TOF3DLibrary.SensorDescriptor.State.ChangingIPAddress
                        : {
                            _ApplicationStackPanel.Visibility = Visibility.Hidden;
                            _SensorIconImage.Visibility = Visibility.Hidden;
                            _ConnectionStatusTextBlock.Text = _Sensor.StatusAsShortText;
                            _ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Hide warning icon and restore color
        /// </summary>
        public void HideWarnings()
        {
            // Also resets the sensor's WarningType, so the warning state is kept on the sensor as
            // well as shown on screen.
            _SelectionBorder.Background = _NoWarningsBackgroundBrush;
            _SensorWarningIconImage.Visibility = Visibility.Hidden;
            _Sensor.WarningType = ConnectionWarningType.NO_WARNING;
        }
        /// <summary>
        /// Display warning icon and change color
        /// </summary>
        public void ShowWarning(ConnectionWarningType warningType)
        {
            // Records the given warning type on the sensor along with switching to the warning
            // background and icon.
            _SelectionBorder.Background = _HasWarningsBackgroundBrush;
            _SensorWarningIconImage.Visibility = Visibility.Visible;
            _Sensor.WarningType = warningType;
        }
        /// <summary>
        /// Return the Sensor that this represents
        /// </summary>
        public DiscoveredSensor Sensor
        {
            get { return _Sensor; }
        }
        /// <summary>
        /// Is this entry the current required entry to be highlighted
        /// </summary>
        public bool IsSelected
        {
            // The value is stored on the sensor. The border brush is reassigned only when it
            // differs from the target, either the selected brush or null.
            get { return _Sensor.IsSelected; }
            set
            {
                _Sensor.IsSelected = value;
                if (_Sensor.IsSelected && (_SelectionBorder.BorderBrush != _SelectedBorderColorBrush))
                {
                    _SelectionBorder.BorderBrush = _SelectedBorderColorBrush;
                }
                else if (!_Sensor.IsSelected && (_SelectionBorder.BorderBrush != null))
                {
                    _SelectionBorder.BorderBrush = null;
                }
            }
        }
        /// <summary>
        /// Should this entry show the live status of the sensor
        /// </summary>
        public bool ShowLiveStatus
        {
            // Forcing UpdateData makes the Disconnected branch choose again between the gauge and
            // the icon straight away. As a side effect it also clears DiscoveryLost and refreshes
            // LatestDataUpdate.
            get { return _Sensor.ShowLiveStatus; }
            set
            {
                _Sensor.ShowLiveStatus = value;
                UpdateData(true);
            }
        }
    }
}

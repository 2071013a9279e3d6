using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TOF3DLibrary;

namespace TOFViewer
{
    public partial class SensorListEntryUserControl : UserControl, IDisplayedSensorEntry
    {
        public static readonly string NO_PLC_CONNECTED_VIA_DESCRIPTOR = "0.0.0.0";
        public static readonly string NO_PLC_CONNECTED_TEXT = "---------";
        public static readonly SolidColorBrush STATUS_BACKGROUND_BRUSH_NOT_CONNECTED = Brushes.Blue;
        public static readonly SolidColorBrush STATUS_BACKGROUND_BRUSH_CONNECTING = Brushes.DarkGreen;
        public static readonly SolidColorBrush STATUS_BACKGROUND_BRUSH_CONNECTED = Brushes.Green;
        public static readonly SolidColorBrush STATUS_BACKGROUND_BRUSH_WARNING = Brushes.Yellow;
        public static readonly SolidColorBrush STATUS_BACKGROUND_BRUSH_REBOOTING = Brushes.DarkBlue;

        public event EventHandler<SelectionEventArgs> SelectionEvent = null;

        private readonly DiscoveredSensor _Sensor;
        private bool _InhibitCheckBoxEvent = false;

        public uint _PreviousUpTimeMsec = 0;

        public uint _PreviousFrameNumber = 0;

        /// <summary>
        /// The flag is raised only while IsSelected writes the checkbox, so a programmatic
        /// selection does not echo back to listeners as a user selection.
        /// </summary>
        private void FireSelectionEvent(IDisplayedSensorEntry selectionEntry, bool newSelectionState, bool isDoubleClick)
        {
            if (!_InhibitCheckBoxEvent)
            {
                // The delegate is copied to a local so a handler removed between the null test and
                // the call cannot cause a NullReferenceException.
                EventHandler<SelectionEventArgs> handlers = SelectionEvent;
                if (handlers != null)
                {
                    SelectionEventArgs args = new SelectionEventArgs(selectionEntry, newSelectionState, isDoubleClick);
                    handlers(this, args);
                }
            }
        }

        public SensorListEntryUserControl(DiscoveredSensor sensor)
        {
            InitializeComponent();
            _Sensor = sensor;
        }

        /// <summary>
        /// Call once after construction and before UpdateData, which parses the build number text
        /// written here back into an int and throws a FormatException on the default empty text.
        /// </summary>
        public void Initialize()
        {
            // Remember that the information will be set individually before calling UpdateState()
            UpdateState();

            // Update the values of all attributes in the bottom row of the UI
            _IPAddressTextBlock.Text = _Sensor.Descriptor.IPAddress;
            _SensorNameTextBlock.Text = _Sensor.Descriptor.Name;
            _SensorBuildNumberTextBlock.Text = _Sensor.Descriptor.BuildNumber.ToString();
            // Tooltip layout is Family_Release_Type_Version.Build SHA:hash, built from the same
            // descriptor fields that UpdateData uses when the build number changes.
            _SensorBuildNumberTextBlock.ToolTip = string.Format("{0}_{1}_{2}_{3}.{4} SHA:{5}", Sensor.Descriptor.FamilyID, Sensor.Descriptor.ReleaseID, Sensor.Descriptor.ReleaseType, Sensor.Descriptor.SoftwareVersion, Sensor.Descriptor.BuildNumber.ToString(), Sensor.Descriptor.BuildSHA);
            _SensorModelIDTextBlock.Text = _Sensor.Descriptor.ModelID;
            _SensorMACAddressTextBlock.Text = _Sensor.Descriptor.MACAddress;

            // Update the "connecting state" UI section values that can/should be updated right away
            _StatusTextBlock.Text = "------";
            _StatusTextBorder.Background = STATUS_BACKGROUND_BRUSH_NOT_CONNECTED;                
            
            _SensorUpTimeTextBlock.Text = "------";
            _StatusTextBorder.Background = STATUS_BACKGROUND_BRUSH_NOT_CONNECTED;

            _PLCIPAddressTextBlock.Foreground = Brushes.Black;
            _PLCIPAddressTextBlock.Text = NO_PLC_CONNECTED_TEXT;
            _PLCIPAddressTextBorder.Background = null;

            // The transparent rectangle spans columns 2 to 10, so a click anywhere on the row's
            // text toggles or double-selects the row, not only a click on the checkbox.
            _HitTestRectangle.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnHitTestRectangleMouseLeftButtonDown);
        }

        private void OnHitTestRectangleMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double click arrives as a first click that toggles the box and a second with
            // ClickCount 2. From unchecked, the first click fires (true, false). The second sets a
            // box that is already checked, which raises no Checked event, and then fires (true,
            // true).
            if (e.ClickCount == 2)
            {
                _SelectionCheckBox.IsChecked = true;
                FireSelectionEvent(this, true, true);
            }
            else
            {
                _SelectionCheckBox.IsChecked = !_SelectionCheckBox.IsChecked;
            }
        }


        private void OnSelectSensorChecked(object sender, RoutedEventArgs e)
        {
            // Returns without firing while the named field is still unassigned.
            if (_SelectionCheckBox == null)
            {
                return;
            }

            FireSelectionEvent(this, true, false);
        }

        private void OnSelectSensorUnChecked(object sender, RoutedEventArgs e)
        {
            if (_SelectionCheckBox == null)
            {
                return;
            }

            FireSelectionEvent(this, false, false);
        }

        public void UpdateState()
        {
            // We can use the StatusAsShortText without checkingSensor.DiscoveryLost and it will return status indicating "Not_Connected".
            _StatusTextBlock.Text = _Sensor.StatusAsShortText;
        }


        public void UpdateTitles()
        {

        }

        public string InfoToolTip
        {
            get
            {
                return _IPAddressTextBlock.ToolTip as string;
            }
            set
            {
                _IPAddressTextBlock.ToolTip = value;
            }
        }


        // Since ALL sensors that are ever discovered stay in our "sensors list", we have to track Setting & Data updates for sensors that
        // are no longer "alive"
        public bool UpdateSettings(bool forceUpdates)
        {
            // Returns true only when the sensor reported setting changes or the caller forces a
            // refresh; a forced call clears DiscoveryLost even for a sensor that is silent.
            if (_Sensor.HasSettingChanges | forceUpdates)
            {
                _Sensor.DiscoveryLost = false;

                _Sensor.LatestSettingUpdate = (_Sensor.HasDataChanges) ? _Sensor.Descriptor.SettingUpdatedTimeStamp : DateTime.Now;

                return true;
            }
            return false;
        }


        public void UpdateData(bool forceUpdates)
        {
            // Nothing on the row changes unless the sensor reported data changes or the caller
            // forces it, so a sensor that stops reporting keeps its last shown values.
            if (_Sensor.HasDataChanges | forceUpdates)
            {
                _Sensor.DiscoveryLost = false;

                _Sensor.LatestDataUpdate = (_Sensor.HasDataChanges) ? _Sensor.Descriptor.DataUpdatedTimeStamp : DateTime.Now;

                // The sensor software can get reset and select manufacturing settings are probably changed; let's update the UI to 
                // track the values selected by the user or pulled from the discovery packet
                if (Convert.ToInt32(_SensorBuildNumberTextBlock.Text) != Sensor.Descriptor.BuildNumber)
                {
                    _SensorBuildNumberTextBlock.Text = Sensor.Descriptor.BuildNumber.ToString();
                    _SensorBuildNumberTextBlock.ToolTip = string.Format("{0}_{1}_{2}_{3}.{4} SHA:{5}", Sensor.Descriptor.FamilyID, Sensor.Descriptor.ReleaseID, Sensor.Descriptor.ReleaseType, Sensor.Descriptor.SoftwareVersion, Sensor.Descriptor.BuildNumber.ToString(), Sensor.Descriptor.BuildSHA);
                }
                if (_SensorNameTextBlock.Text != Sensor.Descriptor.Name)
                {
                    _SensorNameTextBlock.Text = Sensor.Descriptor.Name;
                }
                if (_SensorModelIDTextBlock.Text != Sensor.Descriptor.ModelID)
                {
                    _SensorModelIDTextBlock.Text = Sensor.Descriptor.ModelID;
                }

                // The PLC IP address can change if the sensor is  switched to a different PLC without rebooting
                if ((Sensor.Descriptor.PLCIPAddress == NO_PLC_CONNECTED_VIA_DESCRIPTOR) && (_PLCIPAddressTextBlock.Text != NO_PLC_CONNECTED_TEXT))
                {
                    _PLCIPAddressTextBlock.Foreground = Brushes.Black;
                    _PLCIPAddressTextBlock.Text = NO_PLC_CONNECTED_TEXT;
                    _PLCIPAddressTextBorder.Background = null;
                }
                else if ((Sensor.Descriptor.PLCIPAddress != NO_PLC_CONNECTED_VIA_DESCRIPTOR) && (_PLCIPAddressTextBlock.Text == NO_PLC_CONNECTED_TEXT))
                {
                    _PLCIPAddressTextBlock.Foreground = Brushes.White;
                    _PLCIPAddressTextBlock.Text = Sensor.Descriptor.PLCIPAddress;
                    _PLCIPAddressTextBorder.Background = STATUS_BACKGROUND_BRUSH_CONNECTED;
                }

                // Sensor Uptime is really a couple of different types of info; what is the sensor's state? how long has the sensor been running? how long 
                // has it been streaming data?
                uint currentUpTimeMsec = Convert.ToUInt32(Sensor.Descriptor.UpTimeMsec);
                // An unchanged uptime is treated as stale data. It warns only while the state says
                // the sensor should be running; any other state blanks the column.
                if (currentUpTimeMsec != _PreviousUpTimeMsec)
                {
                    // The uptime in the sensor descriptor message is in milliseconds so we'll create a timespan object directly from that and then format 
                    // it into a string with days, hours, minutes, seconds and milliseonds (this is helpful for watching data continuity on longer runnning
                    // streaming sessions)
                    TimeSpan myTime = TimeSpan.FromMilliseconds(Sensor.Descriptor.UpTimeMsec);
                    // Example: 90061001 ms is shown as 01d:01h:01m:01s:001ms. Days above 99 widen
                    // the field instead of being cut.
                    _SensorUpTimeTextBlock.Text = string.Format("{0:D2}d:{1:D2}h:{2:D2}m:{3:D2}s:{4:D3}ms", myTime.Days, myTime.Hours, myTime.Minutes, myTime.Seconds, myTime.Milliseconds);

                    // The data on the UI is "live" and updating and the sensor is online and operating (or it should be) so we'll make sure the uptime info 
                    // is dispalyed in a readable color
                    _SensorUpTimeTextBlock.Foreground = Brushes.White;

                    // At this point, remember current value so that if it doesn't change we can signal that the RWF data has stopped/sensor is not operating
                    _PreviousUpTimeMsec = currentUpTimeMsec;

                    // The data is "live" so ensure the background for the timestamp column is no longer highlighted indicating a warning
                    _SensorUpTimeBorder.Background = STATUS_BACKGROUND_BRUSH_NOT_CONNECTED;
                }                
                else // currentUpTimeMsec is the same as the previous reading
                {
                    if (_Sensor.Descriptor.SensorState == SensorDescriptor.State.Connected)
                    {
                        // The sensor is in a state that should be streaming yet we still haven't seen the uptime value change so signal a possible problem with the 
                        // sensor firmware (the app has already exhausted all error recovery techniques)
                        _SensorUpTimeTextBlock.Foreground = Brushes.Black;
                        _SensorUpTimeBorder.Background = STATUS_BACKGROUND_BRUSH_WARNING;
                    }
                    else 
                    {
                        // The sensor may lose power and reboot in the field and we want to have the UI show that data has been captured but the sensor is not 
                        // operating; i.e. once SensorState != Connected then the uptime should have gone to ZERO seconds
                        _SensorUpTimeTextBlock.Text = "------";
                        _SensorUpTimeTextBlock.Foreground = Brushes.Black;
                        _SensorUpTimeBorder.Background = null;

                        // Reset this value so that if we go back to streaming data we can re-initialize our individual UI element
                        _PreviousUpTimeMsec = 0;
                    }
                }

                // As the sensor does resets (fast streaming restart and/or fw reboot) the user's might want to know when the depth data stopped and return to last known
                // sensor frame number so they can delete recorded data later (if the gui was running in record mode at this time) or simply identify frame numbers where
                // errors occurred
                currentUpTimeMsec = Convert.ToUInt32(Sensor.Descriptor.FrameNumber);
                if (currentUpTimeMsec != _PreviousFrameNumber)
                {
                    // Example: frame 42 is shown as 000042; numbers wider than six digits are
                    // printed in full.
                    _FrameNumberTextBlock.Text = String.Format("{0:D6}", currentUpTimeMsec);

                    // The data on the UI is "live" and updating and the sensor is online and operating (or it should be) so we'll make sure the frame number 
                    // is dispalyed in a readable color
                    _FrameNumberTextBlock.Foreground = Brushes.White;

                    // At this point, remember current value so that if it doesn't change we can signal that the RWF data has stopped/sensor is not operating
                    _PreviousFrameNumber = currentUpTimeMsec;

                    // The data is "live" so ensure the background for the frame number column is no longer highlighted indicating a warning
                    _FrameNumberBorder.Background = STATUS_BACKGROUND_BRUSH_NOT_CONNECTED;
                }
                else // currentUpTimeMsec is the same as the previous reading
                {
                    // Unlike uptime, an unchanged frame number while running or streaming clears
                    // the highlight instead of warning.
                    if (_Sensor.Descriptor.SensorState == SensorDescriptor.State.Connected)
                    {
                        // I guess since startup frame numbers might not be zero, we don't need to signal any warning color like above; just reset the color back to black
                        _FrameNumberTextBlock.Foreground = Brushes.Black;
                        _FrameNumberBorder.Background = null;
                    }
                    else
                    {
                        // The sensor may lose power and reboot in the field and we want to have the UI show that data has been captured but the sensor is not 
                        // operating
                        _FrameNumberTextBlock.Text = "------";

                        // The data is "not live" at this time; no warning colors are needed
                        _FrameNumberTextBlock.Foreground = Brushes.Black;
                        _FrameNumberBorder.Background = null;

                        // Reset this value so that if we go back to streaming data we can re-initialize our individual UI element
                        _PreviousFrameNumber = 0;
                    }
                }

                // A state with no case here leaves the status text and colours
                // as they were.
                switch (_Sensor.Descriptor.SensorState)
                {
                    case SensorDescriptor.State.Disconnected:
                        _StatusTextBlock.Text = _Sensor.StatusAsShortText;
                        _StatusTextBlock.Foreground = Brushes.White;
                        _StatusTextBorder.Background = STATUS_BACKGROUND_BRUSH_NOT_CONNECTED;

                        break;
                    case SensorDescriptor.State.Connecting:
                        _StatusTextBlock.Text = _Sensor.StatusAsShortText;
                        _StatusTextBlock.Foreground = Brushes.White;
                        _StatusTextBorder.Background = STATUS_BACKGROUND_BRUSH_CONNECTING;

                        break;
                    case SensorDescriptor.State.Connected:
                        _StatusTextBlock.Text = _Sensor.StatusAsShortText;
                        _StatusTextBlock.Foreground = Brushes.White;
                        _StatusTextBorder.Background = STATUS_BACKGROUND_BRUSH_CONNECTED;

                        break;
                    case SensorDescriptor.State.ChangingIPAddress:
                        _StatusTextBlock.Text = _Sensor.StatusAsShortText;
                        _StatusTextBlock.Foreground = Brushes.Black;
                        _StatusTextBorder.Background = Brushes.Yellow;

                        break;
                    case SensorDescriptor.State.BackupSettings:
                        _StatusTextBlock.Text = _Sensor.StatusAsShortText;
                        _StatusTextBlock.Foreground = Brushes.Black;
                        _StatusTextBorder.Background = STATUS_BACKGROUND_BRUSH_WARNING;

                        break;
                    case SensorDescriptor.State.RestoreSettings:
                        _StatusTextBlock.Text = _Sensor.StatusAsShortText;
                        _StatusTextBlock.Foreground = Brushes.Black;
                        _StatusTextBorder.Background = STATUS_BACKGROUND_BRUSH_WARNING;

                        break;
                    case SensorDescriptor.State.UpdatingFirmware:
                        _StatusTextBlock.Text = _Sensor.StatusAsShortText;
                        _StatusTextBlock.Foreground = Brushes.Black;
                        _StatusTextBorder.Background = STATUS_BACKGROUND_BRUSH_WARNING;

                        break;
                    case SensorDescriptor.State.Rebooting:
                        _StatusTextBlock.Text = _Sensor.StatusAsShortText;
                        _StatusTextBlock.Foreground = Brushes.White;
                        _StatusTextBorder.Background = STATUS_BACKGROUND_BRUSH_REBOOTING;

                        break;
                    case SensorDescriptor.State.NoDiscoveryUpdates:
                        _StatusTextBlock.Text = _Sensor.StatusAsShortText;
                        _StatusTextBlock.Foreground = Brushes.White;
                        _StatusTextBorder.Background = Brushes.Orange;

                        break;
                }
            }
        }


        public void HideWarnings()
        {
            // The warning icon and the green rectangle share column 1 and exactly one is visible.
            // The transparent rectangle above them carries the tooltip, so hovering works in
            // either case.
            _Sensor.WarningType = ConnectionWarningType.NO_WARNING;
            _SensorWarningIconImage.Visibility = Visibility.Collapsed;
            _SensorNormalRectangle.Visibility = Visibility.Visible;
            _SensorStatusToolTipRectangle.ToolTip = "Sensor appears to operating normally";
        }

        public void ShowWarning(ConnectionWarningType warningType)
        {
            _SensorNormalRectangle.Visibility = Visibility.Collapsed;
            _Sensor.WarningType = warningType;
            _SensorWarningIconImage.Visibility = Visibility.Visible;
            _SensorStatusToolTipRectangle.ToolTip = ConnectionAssistant.WarningToSummary(warningType);
        }

        public DiscoveredSensor Sensor
        {
            get { return _Sensor; }
        }

        public bool IsSelected
        {
            get
            {
                return _Sensor.IsSelected;
            }
            set
            {
                // Both sides are compared so that a checkbox out of step with the sensor is
                // resynced even when the sensor already holds the requested value. A null
                // IsChecked converts to false.
                if (_Sensor.IsSelected != value || Convert.ToBoolean(_SelectionCheckBox.IsChecked) != value)
                {
                    // Setting IsChecked raises Checked or Unchecked synchronously; the flag makes
                    // FireSelectionEvent ignore that event and is cleared straight after.
                    _InhibitCheckBoxEvent = true;
                    _Sensor.IsSelected = value;
                    _SelectionCheckBox.IsChecked = _Sensor.IsSelected;
                    _InhibitCheckBoxEvent = false;
                }
            }
        }
    }
}

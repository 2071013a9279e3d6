/*
 * Displays one discovered sensor as a tile: a name and IP address, a status area that depends on
 * the sensor's state, a warning background and icon, and a selection border. A caller attaches a
 * SensorDescriptor with SetDescriptor and then calls UpdateSettings and UpdateData repeatedly.
 * Each compares the descriptor's settings or data timestamp with the last one it applied, and
 * redraws only when that timestamp is newer or the update is forced. Warning and selection state
 * are set separately through ShowWarning, HideWarnings and IsSelected, using three frozen brushes
 * shared by every instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TOF3DLibrary;


namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for DiscoveredSensorUserControl.xaml
    /// </summary>
    public partial class DiscoveredSensorUserControl : UserControl
    {
        /// <summary>
        /// Static brushes are built once in the static constructor and shared by every tile; a null
        /// BorderBrush is what marks a tile as unselected.
        /// </summary>
        public static Brush _SelectedBorderColorBrush;       // Border color of item that is currently selected.
        public static Brush _NoWarningsBackgroundBrush;
        public static Brush _HasWarningsBackgroundBrush;

        /// <summary>
        /// Builds the three shared brushes and freezes each one, which makes it read-only in WPF so
        /// a single instance can be assigned to many controls. The selection border is opaque
        /// white, the no-warning background is opaque RGB 0,145,0, and the warning background is
        /// opaque RGB 7,123,166.
        /// </summary>
        static DiscoveredSensorUserControl()
        {
            Color warningBorderSelectedColor = new Color();
            warningBorderSelectedColor.A = 255;
            warningBorderSelectedColor.R = 255;
            warningBorderSelectedColor.G = 255;
            warningBorderSelectedColor.B = 255;

            _SelectedBorderColorBrush = new SolidColorBrush(warningBorderSelectedColor);
            _SelectedBorderColorBrush.Freeze();

            Color noWarningBackgroundColor = new Color();
            noWarningBackgroundColor.A = 255;
            noWarningBackgroundColor.R = 0;
            noWarningBackgroundColor.G = 145;
            noWarningBackgroundColor.B = 0;

            _NoWarningsBackgroundBrush = new SolidColorBrush(noWarningBackgroundColor);
            _NoWarningsBackgroundBrush.Freeze();

            Color yesWarningBackgroundColor = new Color();
            yesWarningBackgroundColor.A = 255;
            yesWarningBackgroundColor.R = 7;
            yesWarningBackgroundColor.G = 123;
            yesWarningBackgroundColor.B = 166;

            _HasWarningsBackgroundBrush = new SolidColorBrush(yesWarningBackgroundColor);
            _HasWarningsBackgroundBrush.Freeze();            

        }

        /// <summary>
        /// Stays null until SetDescriptor is called, and every update path returns early or reports
        /// no change while it is null.
        /// </summary>
        private SensorDescriptor _Descriptor;            // Sensor descriptor for this UI element.
        private bool _HasDuplicateIPAddress;
        private bool _DiscoveryLost;

        /// <summary>
        /// Both start at tick 0, so any real descriptor timestamp compares as newer and the first
        /// non-forced update after SetDescriptor is applied.
        /// </summary>
        private DateTime _LatestSettingUpdate = new DateTime(0); // Time last checked status.
        private DateTime _LatestDataUpdate = new DateTime(0); // Time last checked status.

        private bool _ShowLiveStatus = false;
        private bool _IsSelected;
        private ConnectionWarningType _WarningType = ConnectionWarningType.NO_WARNING;

        // ========================================  PUBLIC INTERFACE  =============================================

        // ------------------------------------  PUBLIC CONSTRUCTOR -------------------------------------------

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DiscoveredSensorUserControl()
        {
            InitializeComponent();
            // No descriptor exists yet, so the tile starts with the plain sensor icon and the fill
            // gauge hidden.
            UpdateGenericStatus();

            // Sets the no-warning background and resets the warning type, so HasWarning starts
            // false.
            HideWarnings();

            // Initialize border to unselected state.
            this._SelectionBorder.BorderBrush = null;
        }


        // --------------------------------------  PUBLIC GUI METHODS -------------------------------------------

        /// <summary>
        /// Update the top and bottom text of this control.
        /// </summary>
        /// <param name="topTitleText"></param>
        /// <param name="bottomTitleText"></param>
        public void UpdateTitles(string topTitleText, string bottomTitleText)
        {
            this._SensorNameTextBlock.Text = topTitleText;
            this._IPAddressTextBlock.Text = bottomTitleText;
        }



        // -------------------------------------  PUBLIC DATA METHODS  ------------------------------------------


        public void SetDescriptor(SensorDescriptor descriptor)
        {
            // Does not redraw; the new descriptor is only shown on the next UpdateSettings or
            // UpdateData call, which applies because the stored timestamps are still older.
            this._Descriptor = descriptor;
        }

        /// <summary>
        /// Update the setting status of this control.
        /// </summary>
        /// <param name="forceUpdates"></param>
        /// <returns></returns>
        public bool UpdateSettings(bool forceUpdates)
        {
            // Returns false so the caller can tell nothing was redrawn.
            if (this._Descriptor == null)
            {
                return false;
            }


            if( this.HasSettingChanges || forceUpdates  )
            {
                this._DiscoveryLost = false;

                // When the descriptor changed, its own timestamp is recorded. A forced update with
                // no change records the local clock instead, so a descriptor stamp older than that
                // moment no longer counts as a change: a stamp at t=5 after a forced update
                // recorded t=6 is skipped.
                this._LatestSettingUpdate = (this.HasSettingChanges) ? _Descriptor.SettingUpdatedTimeStamp : DateTime.Now;

                // Update text.
                this._SensorNameTextBlock.Text = this._Descriptor.Name;
                // The descriptor's name and address overwrite any titles set earlier through
                // UpdateTitles.
                this._IPAddressTextBlock.Text = this._Descriptor.IPAddress;

                // Any applied update clears DiscoveryLost, so the flag only holds between an
                // external set and the next update.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update the data to this control.
        /// </summary>
        /// <param name="forceUpdates"></param>
        /// <returns></returns>
        public bool UpdateData(bool forceUpdates)
        {
            if (this._Descriptor == null)
            {
                return false;
            }


            if( this.HasDataChanges || forceUpdates )
            {
                this._DiscoveryLost = false;

                // Uses the same timestamp rule as UpdateSettings, but against the data timestamp,
                // which is tracked independently of the settings one.
                this._LatestDataUpdate = (this.HasDataChanges) ? this._Descriptor.DataUpdatedTimeStamp : DateTime.Now;

                // Update visibility of image and text based on status.
                switch (this._Descriptor.SensorState)
                {
                    case SensorDescriptor.State.Disconnected:
                        {
                            // Only Disconnected hides the status text. Every other state hides the icon
                            // and the gauge and shows text instead.
                            this._ConnectionStatusTextBlock.Visibility = Visibility.Hidden;

                            // Only platform ID 7010 with live status enabled gets the fill gauge;
                            // every other disconnected sensor shows the plain icon.
                            if (this._Descriptor.PlatformID == 7010 && this.ShowLiveStatus)
                            {
                                this.UpdateBinFillStatus();
                            }
                            else
                            {
                                this.UpdateGenericStatus();
                            }

                            break;
                        }
                    case SensorDescriptor.State.Connecting:
                        {
                            this._ApplicationStackPanel.Visibility = Visibility.Hidden;
                            this._SensorIconImage.Visibility = Visibility.Hidden;
                            this._ConnectionStatusTextBlock.Text = "PC Connecting...";
                            this._ConnectionStatusTextBlock.Visibility = Visibility.Visible;

                            break;
                        }
                    case SensorDescriptor.State.Connected:
                        {
                            this._ApplicationStackPanel.Visibility = Visibility.Hidden;
                            this._SensorIconImage.Visibility = Visibility.Hidden;
                            this._ConnectionStatusTextBlock.Text = "PC Connected";
                            this._ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                            break;
                        }
                    case SensorDescriptor.State.ChangingIPAddress:
                        {
                            this._ApplicationStackPanel.Visibility = Visibility.Hidden;
                            this._SensorIconImage.Visibility = Visibility.Hidden;
                            this._ConnectionStatusTextBlock.Text = "Changing IP....";
                            this._ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                            break;
                        }
                    case SensorDescriptor.State.UpdatingFirmware:
                        {
                            this._ApplicationStackPanel.Visibility = Visibility.Hidden;
                            this._SensorIconImage.Visibility = Visibility.Hidden;
                            this._ConnectionStatusTextBlock.Text = "Updating Firmware....";
                            this._ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                            break;
                        }
                    case SensorDescriptor.State.Rebooting:
                        {
                            this._ApplicationStackPanel.Visibility = Visibility.Hidden;
                            this._SensorIconImage.Visibility = Visibility.Hidden;
                            this._ConnectionStatusTextBlock.Text = "Rebooting....";
                            this._ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                            break;
                        }
                    // Covers any state value not listed above, showing a placeholder text in the
                    // status area.
                    default:
                        {
                            this._ApplicationStackPanel.Visibility = Visibility.Hidden;
                            this._SensorIconImage.Visibility = Visibility.Hidden;

                            this._ConnectionStatusTextBlock.Text = "Missing??";
                            this._ConnectionStatusTextBlock.Visibility = Visibility.Visible;
                            break;
                        }
                }
                // True means the tile was redrawn, whatever state was shown.
                return true;
            }

            return false;
        }


        private void UpdateGenericStatus()
        {

            this._ApplicationStackPanel.Visibility = Visibility.Hidden;

            // Show the sensor icon.
            this._SensorIconImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the fill gauge in place of the icon and sizes the inner rectangle as a share of
        /// the walls rectangle's rendered height.
        /// </summary>
        private void UpdateBinFillStatus()
        {
            if (this._Descriptor == null)
            {
                return;
            }

            this._SensorIconImage.Visibility = Visibility.Hidden;
            this._ApplicationStackPanel.Visibility = Visibility.Visible;

            // BinFillResultFillPercent is treated as 0 to 100 and used without clamping: with
            // walls 200 pixels tall and 45 percent, the fill is 200 × 0.45 = 90 pixels.
            // ActualHeight is 0 until layout has run, which gives a fill height of 0.
            this._VolumeFillRectangle.Height = this._VolumeFillWallsRectangle.ActualHeight * (this._Descriptor.BinFillResultFillPercent * 0.01);
        }


        /// <summary>
        /// Remove warning icons and labeling.
        /// </summary>
        public void HideWarnings()
        {
            // Warning state is shown by both the tile background and the icon, and the stored type
            // drives HasWarning and WarningText.
            this._SelectionBorder.Background = DiscoveredSensorUserControl._NoWarningsBackgroundBrush;
            this._SensorWarningIconImage.Visibility = Visibility.Hidden;
            this._WarningType = ConnectionWarningType.NO_WARNING;
        }

        /// <summary>
        /// Display warning status as indicated by the warning type..
        /// </summary>
        /// <param name="warningType"></param>
        public void ShowWarning(ConnectionWarningType warningType)
        {
            this._SelectionBorder.Background = DiscoveredSensorUserControl._HasWarningsBackgroundBrush;
            this._SensorWarningIconImage.Visibility = Visibility.Visible;
            // The background and icon are switched on for any type passed in, while HasWarning
            // looks only at the stored type.
            this._WarningType = warningType;
        }


        // -------------------------------------  PUBLIC FLAGS AND ACCESSORS  ---------------------------------------------


        /// <summary>
        /// Does this sensor have a warning
        /// </summary>
        public bool HasWarning
        {
            get
            {
                return (this._WarningType != ConnectionWarningType.NO_WARNING);
            }
        }

        public string WarningText
        {
            get
            {
                // Text is produced by ConnectionAssistant from the stored type, so it follows the
                // latest ShowWarning or HideWarnings call.
                return ConnectionAssistant.WarningToSummary(this._WarningType);
            }
        }


        /// <summary>
        /// Set the selected state of this item.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._IsSelected;
            }
            set
            {
                // The border is reassigned only when the value actually changes, so setting the
                // current value again does nothing.
                if (value != this._IsSelected)
                {
                    _IsSelected = value;


                    if (this._IsSelected)
                    {
                        this._SelectionBorder.BorderBrush = DiscoveredSensorUserControl._SelectedBorderColorBrush;
                    }
                    else
                    {
                        this._SelectionBorder.BorderBrush = null;
                    }
                }
            }
        }

        public SensorDescriptor Descriptor
        {
            get
            {
                return this._Descriptor;
            }
        }



        public bool HasDuplicateIPAddress
        {
            get
            {
                return this._HasDuplicateIPAddress;
            }
            set
            {
                this._HasDuplicateIPAddress = value;
            }
        }

        /// <summary>
        /// Strictly newer only: a timestamp equal to the last applied one is not a change.
        /// </summary>
        private bool HasSettingChanges
        {
            get
            {
                if (this._Descriptor == null)
                {
                    // We have no sensor - they first sensor that is discovered will trigger the settings update.
                    return false;
                }

                // A positive CompareTo means the descriptor's settings timestamp is later than the
                // one applied last.
                return this._Descriptor.SettingUpdatedTimeStamp.CompareTo(this._LatestSettingUpdate) > 0;
            }
        }

        private bool HasDataChanges
        {
            get
            {
                if (this._Descriptor == null)
                {
                    // We have no sensor - they first sensor that is discovered will trigger the settings update.
                    return false;
                }

                // Same comparison as HasSettingChanges, on the data timestamp.
                return this._Descriptor.DataUpdatedTimeStamp.CompareTo(this._LatestDataUpdate) > 0;
            }
        }

        public bool ShowLiveStatus
        {
            get
            {
                return this._ShowLiveStatus;
            }
            set
            {
                this._ShowLiveStatus = value;
                // Forces a data update so a disconnected platform 7010 sensor switches between
                // gauge and icon at once. Because it is forced, it also clears DiscoveryLost and
                // may record the local clock as the latest data time.
                this.UpdateData(true);
            }
        }


        public bool DiscoveryLost
        {
            get
            {
                return this._DiscoveryLost;
            }
            set
            {
                // Only external code sets this to true; UpdateSettings and UpdateData clear it
                // whenever they apply an update.
                this._DiscoveryLost = value;
            }
        }


    }
}

/*
 * Pushes persisted user settings into each sensor capture's TofParameters and into a float
 * calibration table, and fills per-sensor DisplayParameters ranges from the same settings store.
 * The constructor calls LoadFromSettings, so capture parameters are set as soon as the view model
 * exists. ResetAll restores the setting defaults and then reloads them through that same method.
 * GetDisplayParamsFromPersistedSettings is separate and must be called with the display objects to
 * fill them. Property and update events let views observe changes, and ModFreqList exposes a fixed
 * set of modulation frequencies.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Windows.Threading;

using TOF3DLibrary;

namespace TOFViewer
{
    public class AppSettingsVM : INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the caller's member name filled in by CallerMemberName, so a
        /// property setter can call it with no argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // PropertyChanged stays null until a handler subscribes, and invoking it while null
            // would throw.
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        //==========================================================================================

        private List<int> _ModFreqList = new List<int>() { 8, 12, 16, 20, 24, 28, 32, 36, 40 };
        /// <summary>
        /// Fixed 50-slot table. LoadFromSettings fills only indices 0 to 8 from StrengthCal0 to
        /// StrengthCal8, so slots 9 to 49 stay 0 unless other code writes them. Because it is a
        /// public array, callers can change entries in place.
        /// </summary>
        public float[] StrengthCalList = new float[50];

        private DispatcherTimer _DispatcherTimer = new DispatcherTimer();

        //==========================================================================================
        public AppSettingsVM()
        {
            // Any code that constructs this view model therefore also overwrites the capture
            // parameters with the current persisted values.
            LoadFromSettings();
        }

        //==========================================================================================
        public void LoadFromSettings()
        {
            // Each block copies one sensor's settings into that capture's TofParameters: its IP
            // address, amplitude and distance window, X/Y/Z bounds in millimetres and focal
            // length. In this first block the amplitude and distance keys carry a PP infix.
            MelexisCapture.TofParameters.SensorIPAddress = Properties.Settings.Default.MelexisDevIPAddr;
            // Only this capture also receives a host IP address.
            MelexisCapture.TofParameters.HostIPAddress = Properties.Settings.Default.MelexisHostIPAddress;
            MelexisCapture.TofParameters.AmplitudeMinimum = Properties.Settings.Default.MelexisPPAmpMin;
            MelexisCapture.TofParameters.AmplitudeMaximum = Properties.Settings.Default.MelexisPPAmpMax;
            MelexisCapture.TofParameters.DistanceMinimumMM = Properties.Settings.Default.MelexisPPDistMin;
            MelexisCapture.TofParameters.DistanceMaximumMM = Properties.Settings.Default.MelexisPPDistMax;
            MelexisCapture.TofParameters.XMinimumMM = Properties.Settings.Default.MelexisXMin;
            MelexisCapture.TofParameters.XMaximumMM = Properties.Settings.Default.MelexisXMax;
            MelexisCapture.TofParameters.YMinimumMM = Properties.Settings.Default.MelexisYMin;
            MelexisCapture.TofParameters.YMaximumMM = Properties.Settings.Default.MelexisYMax;
            MelexisCapture.TofParameters.ZMinimumMM = Properties.Settings.Default.MelexisZMin;
            MelexisCapture.TofParameters.ZMaximumMM = Properties.Settings.Default.MelexisZMax;
            MelexisCapture.TofParameters.FocalLengthMM = Properties.Settings.Default.MelexisFocalLen;

            SickCapture.TofParameters.SensorIPAddress = Properties.Settings.Default.SickDevIPAddr;
            SickCapture.TofParameters.AmplitudeMinimum = Properties.Settings.Default.SickAmpMin;
            SickCapture.TofParameters.AmplitudeMaximum = Properties.Settings.Default.SickAmpMax;
            SickCapture.TofParameters.DistanceMinimumMM = Properties.Settings.Default.SickDistMin;
            SickCapture.TofParameters.DistanceMaximumMM = Properties.Settings.Default.SickDistMax;
            SickCapture.TofParameters.XMinimumMM = Properties.Settings.Default.SickXMin;
            SickCapture.TofParameters.XMaximumMM = Properties.Settings.Default.SickXMax;
            SickCapture.TofParameters.YMinimumMM = Properties.Settings.Default.SickYMin;
            SickCapture.TofParameters.YMaximumMM = Properties.Settings.Default.SickYMax;
            SickCapture.TofParameters.ZMinimumMM = Properties.Settings.Default.SickZMin;
            SickCapture.TofParameters.ZMaximumMM = Properties.Settings.Default.SickZMax;
            SickCapture.TofParameters.FocalLengthMM = Properties.Settings.Default.SickFocalLen;

            // The settings keys for this capture write 03X1xx with a zero, while the capture name
            // uses the letter O. Keys must be matched exactly as written.
            zenneTraO3X1xxCapture.TofParameters.SensorIPAddress = Properties.Settings.Default.zenneTra03X1xxDevIPAddr;
            zenneTraO3X1xxCapture.TofParameters.AmplitudeMinimum = Properties.Settings.Default.zenneTra03X1xxAmpMin;
            zenneTraO3X1xxCapture.TofParameters.AmplitudeMaximum = Properties.Settings.Default.zenneTra03X1xxAmpMax;
            zenneTraO3X1xxCapture.TofParameters.DistanceMinimumMM = Properties.Settings.Default.zenneTra03X1xxDistMin;
            zenneTraO3X1xxCapture.TofParameters.DistanceMaximumMM = Properties.Settings.Default.zenneTra03X1xxDistMax;
            zenneTraO3X1xxCapture.TofParameters.XMinimumMM = Properties.Settings.Default.zenneTra03X1xxXMin;
            zenneTraO3X1xxCapture.TofParameters.XMaximumMM = Properties.Settings.Default.zenneTra03X1xxXMax;
            zenneTraO3X1xxCapture.TofParameters.YMinimumMM = Properties.Settings.Default.zenneTra03X1xxYMin;
            zenneTraO3X1xxCapture.TofParameters.YMaximumMM = Properties.Settings.Default.zenneTra03X1xxYMax;
            zenneTraO3X1xxCapture.TofParameters.ZMinimumMM = Properties.Settings.Default.zenneTra03X1xxZMin;
            zenneTraO3X1xxCapture.TofParameters.ZMaximumMM = Properties.Settings.Default.zenneTra03X1xxZMax;
            zenneTraO3X1xxCapture.TofParameters.FocalLengthMM = Properties.Settings.Default.zenneTra03X1xxFocalLen;

            zenneTraCapture.TofParameters.SensorIPAddress = Properties.Settings.Default.zenneTraDevIPAddr;
            zenneTraCapture.TofParameters.AmplitudeMinimum = Properties.Settings.Default.zenneTraAmpMin;
            zenneTraCapture.TofParameters.AmplitudeMaximum = Properties.Settings.Default.zenneTraAmpMax;
            zenneTraCapture.TofParameters.DistanceMinimumMM = Properties.Settings.Default.zenneTraDistMin;
            zenneTraCapture.TofParameters.DistanceMaximumMM = Properties.Settings.Default.zenneTraDistMax;
            zenneTraCapture.TofParameters.XMinimumMM = Properties.Settings.Default.zenneTraXMin;
            zenneTraCapture.TofParameters.XMaximumMM = Properties.Settings.Default.zenneTraXMax;
            zenneTraCapture.TofParameters.YMinimumMM = Properties.Settings.Default.zenneTraYMin;
            zenneTraCapture.TofParameters.YMaximumMM = Properties.Settings.Default.zenneTraYMax;
            zenneTraCapture.TofParameters.ZMinimumMM = Properties.Settings.Default.zenneTraZMin;
            zenneTraCapture.TofParameters.ZMaximumMM = Properties.Settings.Default.zenneTraZMax;
            zenneTraCapture.TofParameters.FocalLengthMM = Properties.Settings.Default.zenneTraFocalLen;

            // This capture gets only its sensor IP. None of its range or focal-length parameters
            // are set here.
            BannerCapture.TofParameters.SensorIPAddress = Properties.Settings.Default.BannerIPAddr;

            // Only entries 0 to 8 are loaded, so running this again, for example from ResetAll,
            // overwrites just these nine slots.
            StrengthCalList[0] = Properties.Settings.Default.StrengthCal0;
            StrengthCalList[1] = Properties.Settings.Default.StrengthCal1;
            StrengthCalList[2] = Properties.Settings.Default.StrengthCal2;
            StrengthCalList[3] = Properties.Settings.Default.StrengthCal3;
            StrengthCalList[4] = Properties.Settings.Default.StrengthCal4;
            StrengthCalList[5] = Properties.Settings.Default.StrengthCal5;
            StrengthCalList[6] = Properties.Settings.Default.StrengthCal6;
            StrengthCalList[7] = Properties.Settings.Default.StrengthCal7;
            StrengthCalList[8] = Properties.Settings.Default.StrengthCal8;
        }

        //==========================================================================================
        public void GetDisplayParamsFromPersistedSettings(DisplayParameters TofGardDisplay,
            DisplayParameters zenneTraO3D302Display, DisplayParameters zenneTraO3X1xxDisplay,
            DisplayParameters SickVisionaryTDisplay, DisplayParameters MelexisDisplay)
        {
            //zenneTraO3D302
            zenneTraO3D302Display.AmplitudeLimits.Initialize(Properties.Settings.Default.zenneTraAmpMin, Properties.Settings.Default.zenneTraAmpMax,20);
            // Each display gets five ranges read straight from the persisted Settings, not from
            // TofParameters, so values changed at runtime in TofParameters are not reflected here.
            // Amplitude ranges pass 20 as the third argument, and the distance and X/Y/Z ranges
            // pass 25.
            zenneTraO3D302Display.DistanceMMLimits.Initialize(Properties.Settings.Default.zenneTraDistMin, Properties.Settings.Default.zenneTraDistMax, 25);
            zenneTraO3D302Display.XMMLimits.Initialize(Properties.Settings.Default.zenneTraXMin, Properties.Settings.Default.zenneTraXMax, 25);
            zenneTraO3D302Display.YMMLimits.Initialize(Properties.Settings.Default.zenneTraYMin, Properties.Settings.Default.zenneTraYMax, 25);
            zenneTraO3D302Display.ZMMLimits.Initialize(Properties.Settings.Default.zenneTraZMin, Properties.Settings.Default.zenneTraZMax, 25);

            //zenneTraO3X1xx
            zenneTraO3X1xxDisplay.AmplitudeLimits.Initialize(Properties.Settings.Default.zenneTra03X1xxAmpMin, Properties.Settings.Default.zenneTra03X1xxAmpMax, 20);
            // This display reads the same 03X1xx keys that LoadFromSettings copies into the
            // matching capture, so both start from identical limits.
            zenneTraO3X1xxDisplay.DistanceMMLimits.Initialize(Properties.Settings.Default.zenneTra03X1xxDistMin, Properties.Settings.Default.zenneTra03X1xxDistMax, 25);
            zenneTraO3X1xxDisplay.XMMLimits.Initialize(Properties.Settings.Default.zenneTra03X1xxXMin, Properties.Settings.Default.zenneTra03X1xxXMax, 25);
            zenneTraO3X1xxDisplay.YMMLimits.Initialize(Properties.Settings.Default.zenneTra03X1xxYMin, Properties.Settings.Default.zenneTra03X1xxYMax, 25);
            zenneTraO3X1xxDisplay.ZMMLimits.Initialize(Properties.Settings.Default.zenneTra03X1xxZMin, Properties.Settings.Default.zenneTra03X1xxZMax, 25);

            //SickVisionaryT
            SickVisionaryTDisplay.AmplitudeLimits.Initialize(Properties.Settings.Default.SickAmpMin, Properties.Settings.Default.SickAmpMax, 20);
            SickVisionaryTDisplay.DistanceMMLimits.Initialize(Properties.Settings.Default.SickDistMin, Properties.Settings.Default.SickDistMax, 25);
            SickVisionaryTDisplay.XMMLimits.Initialize(Properties.Settings.Default.SickXMin, Properties.Settings.Default.SickXMax, 25);
            SickVisionaryTDisplay.YMMLimits.Initialize(Properties.Settings.Default.SickYMin, Properties.Settings.Default.SickYMax, 25);
            SickVisionaryTDisplay.ZMMLimits.Initialize(Properties.Settings.Default.SickZMin, Properties.Settings.Default.SickZMax, 25);

            //Melexis
            MelexisDisplay.AmplitudeLimits.Initialize(Properties.Settings.Default.MelexisAmpMin, Properties.Settings.Default.MelexisAmpMax, 20);
            // LoadFromSettings reads the PP-infixed amplitude and distance keys for this sensor,
            // but the amplitude and distance ranges here come from keys without that infix. These
            // display limits and the capture's limits are therefore stored separately and can
            // differ.
            MelexisDisplay.DistanceMMLimits.Initialize(Properties.Settings.Default.MelexisDistMin, Properties.Settings.Default.MelexisDistMax, 25);
            MelexisDisplay.XMMLimits.Initialize(Properties.Settings.Default.MelexisXMin, Properties.Settings.Default.MelexisXMax, 25);
            MelexisDisplay.YMMLimits.Initialize(Properties.Settings.Default.MelexisYMin, Properties.Settings.Default.MelexisYMax, 25);
            MelexisDisplay.ZMMLimits.Initialize(Properties.Settings.Default.MelexisZMin, Properties.Settings.Default.MelexisZMax, 25);
        }

        //==========================================================================================
        #region Event Handling
        public enum AppSettingsUpdate
        {
            /// <summary>
            /// Values start at 1, so a default AppSettingsUpdate of 0 matches neither member.
            /// </summary>
            APP_SETTINGS_EVENT_SELECTED_IP_PINGABLE = 1,
            APP_SETTINGS_EVENT_SELECTED_IP_NOT_PINGABLE = 2,
        };
        //------------------------------------------------------------------------------------------
        public class AppSettingsUpdateEventArgs : EventArgs
        {
            /// <summary>
            /// Set once in the constructor and exposed read-only, so handlers cannot change the
            /// state they receive.
            /// </summary>
            private readonly AppSettingsUpdate _appSettingsEventState;
            public AppSettingsUpdate AppSettingsEventState
            {
                get { return _appSettingsEventState; }
            }
            public AppSettingsUpdateEventArgs(AppSettingsUpdate e)
            {
                _appSettingsEventState = e;
            }
        }
        //------------------------------------------------------------------------------------------
        public event EventHandler<AppSettingsUpdateEventArgs> Updated;
        /// <summary>
        /// Wraps the state in a new AppSettingsUpdateEventArgs each time it fires. When no handler
        /// is attached, nothing is raised.
        /// </summary>
        private void FireEvent_AppSettingsUpdated(AppSettingsUpdate updateState)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler<AppSettingsUpdateEventArgs> updatedEvent = this.Updated;
            if (updatedEvent != null)
                updatedEvent(this, new AppSettingsUpdateEventArgs(updateState));
        }
        #endregion

        //==========================================================================================
        #region Properties
        /// <summary>
        /// The list of modulation frequencies
        /// </summary>
        public List<int> ModFreqList
        {
            // Returns the live list, not a copy, so a caller that adds or removes items changes it
            // for every later reader. It starts with nine values from 8 to 40 in steps of 4.
            get { return _ModFreqList; }
        }
        #endregion

        //==========================================================================================
        #region Methods

        internal void ResetAll()
        {
            // Reset restores every setting to its default value. LoadFromSettings must run
            // afterward so the capture parameters and calibration entries pick up those defaults
            // instead of keeping the old values.
            Properties.Settings.Default.Reset();
            LoadFromSettings();
            // Display limits filled by GetDisplayParamsFromPersistedSettings are not refreshed
            // here, and the message tells the user a restart is needed for the reset to take
            // effect.
            MessageBox.Show("Settings have been reset.\n\nRestart the application to take effect.");
        }

        #endregion

    }
}

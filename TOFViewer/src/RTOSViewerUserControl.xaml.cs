using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TOF3DLibrary;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for RTOSViewer.xaml
    /// </summary>
    public partial class RTOSViewerUserControl : UserControl
    {

        #region Private Data


        private BannerCommandPort                   _bannerCommandPort  = null;
        private bool                                _IsInitialized      = false;
        private List<RTOSThreadEntry>               _ThreadEntries      = new List<RTOSThreadEntry>();
        private List<RTOSThreadSummaryUserControl>  _UserControls       = new List<RTOSThreadSummaryUserControl>(); 
        private DispatcherTimer                     _RefreshDisplayTimer = new DispatcherTimer();


        #endregion



        #region Constructor


        public RTOSViewerUserControl()
        {
            InitializeComponent();

            _RefreshDisplayTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _RefreshDisplayTimer.Tick += OnRefreshDisplayTimerTick;
        }


        #endregion



        #region Methods


        /// <summary>
        /// Stopping the timer before the blocking command and starting it after means the 100 ms
        /// interval counts from the end of each poll. A slow reply therefore never leads to
        /// back-to-back polls.
        /// </summary>
        private void OnRefreshDisplayTimerTick(object sender, EventArgs e)
        {
            _RefreshDisplayTimer.Stop();
            string response = "";
            // If the command fails, parsing is skipped and the graphs keep their last values.
            // Polling still continues.
            if (_bannerCommandPort.ExecuteRawCommand("get allmailboxmetrics", out response))
            {
                // Parse the JSON file, to view each MailBox Thread Entry
                ParseResponse(response);
            }
            _RefreshDisplayTimer.Start();
        }


        /// <summary>
        /// Splitting on both braces keeps the text between them. For example, [{"a":1},{"b":2}]
        /// gives "[", "\"a\":1", ",", "\"b\":2", "]". Pieces of 10 characters or fewer are
        /// separators and are skipped. This means each entry must be a flat object with no nested
        /// braces.
        /// </summary>
        private bool ParseResponse(string responseText)
        {
            // Break the text into opening {} pairs, where each represents a single JSON MailboxInfo structure
            // Repeatedly call the RTOSThreadEntry.ParseResponse, for ever substring, of the responseText
            char[] delimiterArray = new char[2];
            int threadCount = 0;
            delimiterArray[0] = '{';
            delimiterArray[1] = '}';
            string[] subStringArray = responseText.Split(delimiterArray);
            foreach (string subString in subStringArray)
            {
                if (subString.Length > 10)
                {
                    // First Time In?
                    if (_IsInitialized == false)
                    {
                        // Parse the incoming string into the ThreadEntry
                        RTOSThreadEntry rtosThreadEntry = new RTOSThreadEntry();
                        if (rtosThreadEntry.ParseResponse(subString, true))
                        {
                            // Remember this ThreadEntry object
                            _ThreadEntries.Add(rtosThreadEntry);

                            // Create a summary user control for this thread entry
                            RTOSThreadSummaryUserControl rtosThreadSummaryUserControl = new RTOSThreadSummaryUserControl(rtosThreadEntry);
                            rtosThreadSummaryUserControl.HorizontalAlignment = HorizontalAlignment.Center;
                            rtosThreadSummaryUserControl.VerticalAlignment = VerticalAlignment.Stretch;
                            rtosThreadSummaryUserControl.Width = 110;
                            rtosThreadSummaryUserControl.Margin = new Thickness(2, 0, 0, 0);

                            _UserControls.Add(rtosThreadSummaryUserControl);

                            // Display it. Setting the controls Titles. 
                            _ThreadSummaryStackPanel.Children.Add(rtosThreadSummaryUserControl);
                            threadCount++;
                        }
                    }
                    else
                    {
                        // Parse the incoming string into the ThreadEntry
                        if (threadCount >= _ThreadEntries.Count || threadCount >= _UserControls.Count)
                        {
                            break;
                        }
                        RTOSThreadEntry rtosThreadEntry = _ThreadEntries[threadCount];
                        RTOSThreadSummaryUserControl rtosThreadSummaryUserControl = _UserControls[threadCount];
                        // threadCount advances only on a successful parse. A piece that fails to
                        // parse is skipped, and the next piece is paired with the same entry and
                        // control.
                        if (rtosThreadEntry.ParseResponse(subString, false))
                        {
                            // Update the necessary graphs
                            rtosThreadSummaryUserControl.UpdateResults();
                            threadCount++;
                        }
                    }

                    // Found all the allocated thread summary controls?
                    if ( threadCount > _ThreadEntries.Count || threadCount > _UserControls.Count)
                    {
                        break;
                    }
                }
            }

            // OK
            _IsInitialized = true;
            return true;
        }


        #endregion



        #region UI Control Handlers


        /// <summary>
        /// Metrics are switched off, reset, then switched back on, in that order. If any command
        /// fails, the handler returns without starting the timer or changing the buttons.
        /// </summary>
        private void OnStartCaptureButtonClick(object sender, RoutedEventArgs e)
        {
            // Anything to do?
            if (_bannerCommandPort != null)
            {
                // Disengage the sensor METRICS functions
                string response = "";
                if (_bannerCommandPort.ExecuteRawCommand("set mailboxmetricsmode 0", out response) == false)
                {
                    return;
                }

                // Reset the underlying data
                if (_bannerCommandPort.ExecuteRawCommand("do mailboxmetricsreset", out response) == false)
                {
                    return;
                }

                // Engage the sensor METRICS functions
                if (_bannerCommandPort.ExecuteRawCommand("set mailboxmetricsmode 1", out response) == false)
                {
                    return;
                }

                // Reset the data
                _IsInitialized = false;

                // Clear out the list of controls 
                foreach (RTOSThreadSummaryUserControl rtosThreadSummaryUserControl in _UserControls)
                {
                    rtosThreadSummaryUserControl.Clear();
                }
                // Once _IsInitialized is false and every list is empty, the next poll rebuilds all
                // controls from scratch.
                _UserControls.Clear();
                _ThreadSummaryStackPanel.Children.Clear();
                _ThreadEntries.Clear();

                // Start verbose updates
                _RefreshDisplayTimer.Start();

                // Update the UI states
                _StartCaptureButton.IsEnabled = false;
                _ResetCaptureButton.IsEnabled = true;
                _StopCaptureButton.IsEnabled = true;
            }
        }


        private void OnStopCaptureButtonClick(object sender, RoutedEventArgs e)
        {
            StopRTOSViewer();
        }


        /// <summary>
        /// The reset reply is ignored, and polling resumes either way.
        /// </summary>
        private void OnResetCaptureButtonClick(object sender, RoutedEventArgs e)
        {
            _RefreshDisplayTimer.Stop();
            if (_bannerCommandPort != null)
            {
                // Reset the underlying data
                string response;
                _bannerCommandPort.ExecuteRawCommand("do mailboxmetricsreset", out response);
            }
            _RefreshDisplayTimer.Start();
        }


        private void OnCloseRTOSViewerHitTestRectangleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseRTOSViewer();
        }


        #endregion



        #region Public Methods


        /// <summary>
        /// Unlike CloseRTOSViewer, this clears _IsInitialized. It also leaves the viewer visible if
        /// the sensor refuses to leave metrics mode.
        /// </summary>
        public void StopRTOSViewer()
        {
            // Stop verbose updates and Update the UI states
            _RefreshDisplayTimer.Stop();
            _StartCaptureButton.IsEnabled = true;
            _ResetCaptureButton.IsEnabled = false;
            _StopCaptureButton.IsEnabled = false;

            // Not Initialized
            _IsInitialized = false;

            // Anything to do?
            if (_bannerCommandPort != null)
            {
                // Disengage the sensor METRICS functions
                string response = "";
                if (_bannerCommandPort.ExecuteRawCommand("set mailboxmetricsmode 0", out response) == false)
                {
                    return;
                }
            }

            // Close server view
            Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Hides the viewer even if the sensor does not acknowledge leaving metrics mode.
        /// _IsInitialized and the graphs are left as they are.
        /// </summary>
        public void CloseRTOSViewer()
        {
            // Stop verbose updates and Update the UI states
            _RefreshDisplayTimer.Stop();
            _StartCaptureButton.IsEnabled = true;
            _ResetCaptureButton.IsEnabled = false;
            _StopCaptureButton.IsEnabled = false;

            // Anything to do?
            if (_bannerCommandPort != null)
            {
                // Disengage the sensor METRICS functions
                string response;
                _bannerCommandPort.ExecuteRawCommand("set mailboxmetricsmode 0", out response );
            }

            // Close server view
            Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Only stores the port and shows the view; polling waits for Start. Graphs from an earlier
        /// session stay on screen until Start clears them.
        /// </summary>
        public void OpenRTOSViewer( BannerCommandPort bannerCommandPort)
        {
            // Stop verbose updates. Update the UI states
            _RefreshDisplayTimer.Stop();
            _StartCaptureButton.IsEnabled = true;
            _ResetCaptureButton.IsEnabled = false;
            _StopCaptureButton.IsEnabled = false;

            // Remember this server's command socket. This value becomes the indicator of connection
            _bannerCommandPort = bannerCommandPort;

            // Show the RTOS Viewer Control. 
            Visibility = Visibility.Visible;
        }


        #endregion
     }
}

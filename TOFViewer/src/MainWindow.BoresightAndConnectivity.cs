/*
 * Finds a boresight center in time-of-flight captures and manages several sensor-related panels of
 * the main window. Four rectangular search regions (upper-left, upper-right, lower-left,
 * lower-right) are sized and placed from shared window fields. TOFBoresight looks for a blob in
 * each region. When enough corners are found, the crossing point of the two diagonals through
 * their centroids becomes the boresight center, and its offset from the image center is displayed.
 * The same partial class browses industrial protocol captures live or from .ipf files, fills the
 * temperature and timer readouts, and opens or closes sensor connections by choosing a capture
 * port and an optional command port for the selected sensor type. Connection work runs in a fixed
 * order: validate, read parameters, refresh calibration, pick ports, set the GUI state, then
 * connect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TOF3DLibrary;
using Microsoft.Win32;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO.Ports;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Data;
using System.IO;
using System.Text;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Handling Inputs Changed in the Boresight Expander
        void HandleBoresightInputsChanged()
        {
            // Applies changed boresight settings. It clears the blob overlays, resizes and
            // repositions the four region outlines, and then reruns detection and rendering on the
            // capture currently shown. The orange list is cleared here but is never passed to
            // DetectBoreSiteBlob, so it stays empty after detection.
            this._2DGrayscaleGreenBlobs.Clear();
            this._2DGrayscaleOrangeBlobs.Clear();
            this._2DGrayscaleRedBlobs.Clear();

            // Each outline is 4 pixels wider and taller than its search region, so a 20 x 10
            // region gets a 24 x 14 shape. The 2 passed to UpdateShapePosition below is half of
            // that margin.
            this._2DBoresightULROI.Width = this._BoresightROIWidth + 4;
            this._2DBoresightULROI.Height = this._BoresightROIHeight + 4;
            this._2DBoresightURROI.Width = this._BoresightROIWidth + 4;
            this._2DBoresightURROI.Height = this._BoresightROIHeight + 4;
            this._2DBoresightLLROI.Width = this._BoresightROIWidth + 4;
            this._2DBoresightLLROI.Height = this._BoresightROIHeight + 4;
            this._2DBoresightLRROI.Width = this._BoresightROIWidth + 4;
            this._2DBoresightLRROI.Height = this._BoresightROIHeight + 4;

            this.UpdateShapePosition(this._2DBoresightULROI, this._BoresightULCenterX, this._BoresightULCenterY, this._BoresightROIWidth, this._BoresightROIHeight, 2);
            this.UpdateShapePosition(this._2DBoresightURROI, this._BoresightURCenterX, this._BoresightURCenterY, this._BoresightROIWidth, this._BoresightROIHeight, 2);
            this.UpdateShapePosition(this._2DBoresightLLROI, this._BoresightLLCenterX, this._BoresightLLCenterY, this._BoresightROIWidth, this._BoresightROIHeight, 2);
            this.UpdateShapePosition(this._2DBoresightLRROI, this._BoresightLRCenterX, this._BoresightLRCenterY, this._BoresightROIWidth, this._BoresightROIHeight, 2);

            // With no capture displayed, only the outlines move; detection and rendering wait for
            // a capture.
            TOFCapture capture = this.GetDisplayedCapture();
            if (null != capture)
            {
                // Only DATA_SOURCE_LIVE_FILTERED counts as filtered; every other source, including
                // unfiltered live data, passes false.
                bool isFiltered = this._DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED ? true : false;
                this.DetectBoreSiteLocation(capture, isFiltered);
                // Detection runs before rendering so the redrawn frame includes the blobs and
                // centroids it just produced.
                this.RenderTOFCapture(capture, this._DisplayParameters, this._RenderSelection, this._ValueSelection);
            }
        }


        /// <summary>
        /// The retrieved capture is not used here. HandleBoresightInputsChanged fetches the
        /// displayed capture again itself.
        /// </summary>
        void OnBoresightExpanderExpanded(object sender, RoutedEventArgs e)
        {
            TOFCapture capture = this.GetDisplayedCapture();

            this._2DGrayscaleGreenBlobs.Clear();
            this._2DGrayscaleOrangeBlobs.Clear();
            this._2DGrayscaleRedBlobs.Clear();

            // Recomputes regions and detection before the overlays are made visible, so they never
            // show stale positions.
            this.HandleBoresightInputsChanged();

            this.ShowBoresightOverlays();
        }

        /// <summary>
        /// The blob lists are cleared before the re-render so the redrawn image no longer carries
        /// boresight blobs once the overlays are hidden.
        /// </summary>
        void OnBoresightExpanderCollapsed(object sender, RoutedEventArgs e)
        {
            this._2DGrayscaleGreenBlobs.Clear();
            this._2DGrayscaleOrangeBlobs.Clear();
            this._2DGrayscaleRedBlobs.Clear();

            this.HideBoresightOverlays();

            this.ReRenderTOFCapture(this._DisplayParameters, this._RenderSelection, this._ValueSelection, this._DataSourceSelection);
        }

        // Update Boresight
        private void UpdateBoresight(TOFCapture tofCapture, DataSourceSelectionType dataSourceSelection, ValueSelectionType valueSelectionType)
        {
            // Per-capture hook. It does detection only while the boresight expander is open, so a
            // collapsed panel costs no blob search.
            if (this._BoresightExpander.IsExpanded)
            {
                bool isFiltered = dataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED ? true : false;
                this.DetectBoreSiteLocation(tofCapture, isFiltered);
            }
        }

        // Detect Boresight Location
        void DetectBoreSiteLocation(TOFCapture tofCapture, bool isFiltered)
        {
            // Searches the four corner regions in a fixed order with the same thresholds. All of
            // them append to the shared green and red blob lists, so the lists are emptied first
            // to hold only this run's results. Each successful search writes its centroid through
            // the ref fields. The corner's result then sets the marker's visibility and the
            // outline colour, and those visibility values are read back by the final intersection
            // step.
            this._2DGrayscaleGreenBlobs.Clear();
            this._2DGrayscaleOrangeBlobs.Clear();
            this._2DGrayscaleRedBlobs.Clear();

            // UL

            if (TOFBoresight.DetectBoreSiteBlob(
                tofCapture,
                isFiltered,
                this._BoresightULCenterX,
                this._BoresightULCenterY,
                this._BoresightROIWidth,
                this._BoresightROIHeight,
                this._BoresightMinimumValue,
                this._BoresightMaximumValue,
                this._BoresightMinimumArea,
                this._BoresightMaximumArea,
                ref this._BoresightULCentroidX,
                ref this._BoresightULCentroidY,
                this._2DGrayscaleGreenBlobs,
                this._2DGrayscaleRedBlobs
                ))
            {
                // Success: the centroid marker (size 9) is placed on the detected centroid and
                // shown, and the outline turns green.
                this.UpdateControlPosition(this._2DBoresightULCentroidUserControl, this._BoresightULCentroidX, this._BoresightULCentroidY, 9, 0);

                this._2DBoresightULCentroidUserControl.Visibility = Visibility.Visible;

                this._2DBoresightULROI.Stroke = new SolidColorBrush(Colors.Green);
            }
            else
            {
                // Failure: the marker is hidden and the outline turns red. The centroid fields
                // keep whatever DetectBoreSiteBlob left in them.
                this._2DBoresightULCentroidUserControl.Visibility = Visibility.Hidden;

                this._2DBoresightULROI.Stroke = new SolidColorBrush(Colors.Red);
            }

            // UR

            if (TOFBoresight.DetectBoreSiteBlob(
                tofCapture,
                isFiltered,
                this._BoresightURCenterX,
                this._BoresightURCenterY,
                this._BoresightROIWidth,
                this._BoresightROIHeight,
                this._BoresightMinimumValue,
                this._BoresightMaximumValue,
                this._BoresightMinimumArea,
                this._BoresightMaximumArea,
                ref this._BoresightURCentroidX,
                ref this._BoresightURCentroidY,
                this._2DGrayscaleGreenBlobs,
                this._2DGrayscaleRedBlobs
                ))
            {
                this.UpdateControlPosition(this._2DBoresightURCentroidUserControl, this._BoresightURCentroidX, this._BoresightURCentroidY, 9, 0);

                this._2DBoresightURCentroidUserControl.Visibility = Visibility.Visible;

                this._2DBoresightURROI.Stroke = new SolidColorBrush(Colors.Green);
            }
            else
            {
                this._2DBoresightURCentroidUserControl.Visibility = Visibility.Hidden;

                this._2DBoresightURROI.Stroke = new SolidColorBrush(Colors.Red);
            }

            // LL

            if (TOFBoresight.DetectBoreSiteBlob(
                tofCapture,
                isFiltered,
                this._BoresightLLCenterX,
                this._BoresightLLCenterY,
                this._BoresightROIWidth,
                this._BoresightROIHeight,
                this._BoresightMinimumValue,
                this._BoresightMaximumValue,
                this._BoresightMinimumArea,
                this._BoresightMaximumArea,
                ref this._BoresightLLCentroidX,
                ref this._BoresightLLCentroidY,
                this._2DGrayscaleGreenBlobs,
                this._2DGrayscaleRedBlobs
            ))
            {
                this.UpdateControlPosition(this._2DBoresightLLCentroidUserControl, this._BoresightLLCentroidX, this._BoresightLLCentroidY, 9, 0);

                this._2DBoresightLLCentroidUserControl.Visibility = Visibility.Visible;

                this._2DBoresightLLROI.Stroke = new SolidColorBrush(Colors.Green);
            }
            else
            {
                this._2DBoresightLLCentroidUserControl.Visibility = Visibility.Hidden;

                this._2DBoresightLLROI.Stroke = new SolidColorBrush(Colors.Red);
            }

            // LR

            if (TOFBoresight.DetectBoreSiteBlob(
                tofCapture,
                isFiltered,
                this._BoresightLRCenterX,
                this._BoresightLRCenterY,
                this._BoresightROIWidth,
                this._BoresightROIHeight,
                this._BoresightMinimumValue,
                this._BoresightMaximumValue,
                this._BoresightMinimumArea,
                this._BoresightMaximumArea,
                ref this._BoresightLRCentroidX,
                ref this._BoresightLRCentroidY,
                this._2DGrayscaleGreenBlobs,
                this._2DGrayscaleRedBlobs
            ))
            {
                this.UpdateControlPosition(this._2DBoresightLRCentroidUserControl, this._BoresightLRCentroidX, this._BoresightLRCentroidY, 9, 0);

                this._2DBoresightLRCentroidUserControl.Visibility = Visibility.Visible;

                this._2DBoresightLRROI.Stroke = new SolidColorBrush(Colors.Green);
            }
            else
            {
                this._2DBoresightLRCentroidUserControl.Visibility = Visibility.Hidden;

                this._2DBoresightLRROI.Stroke = new SolidColorBrush(Colors.Red);
            }

            // All

            if (
                this._BoresightULCentroidX > 0 &&
                this._BoresightULCentroidY > 0 &&
                this._BoresightLRCentroidX > 0 &&
                this._BoresightLRCentroidY > 0 &&
                this._2DBoresightURCentroidUserControl.Visibility == Visibility.Visible &&
                this._2DBoresightLLCentroidUserControl.Visibility == Visibility.Visible
                )
            {
                // Reached only when both UL centroid coordinates and both LR centroid coordinates
                // are positive, and the UR and LL markers were made visible above. UL and LR are
                // tested by their values, UR and LL by their visibility. If any test fails, the
                // readouts show "---" and the center marker is hidden.
                double x = 0, y = 0;

                // Intersects the diagonal from UL to LR with the diagonal from UR to LL. If
                // ComputeLineIntersection returns false, the readouts fall back to "---".
                if (TOFBoresight.ComputeLineIntersection(this._BoresightULCentroidX, this._BoresightULCentroidY, this._BoresightLRCentroidX, this._BoresightLRCentroidY, this._BoresightURCentroidX, this._BoresightURCentroidY, this._BoresightLLCentroidX, this._BoresightLLCentroidY, ref x, ref y))
                {
                    // The offsets are the image center minus the intersection. For a 320-wide
                    // image with x = 157.6, dX = 160 - 157.6 = 2.4, which rounds to 2. A positive
                    // dX means the center lies left of the image middle, and a positive dY means
                    // it lies above.
                    int dX = Convert.ToInt32(tofCapture.ImageWidth / 2 - x);
                    int dY = Convert.ToInt32(tofCapture.ImageHeight / 2 - y);
                    // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                    // value. The marker (size 15) and the text boxes use these rounded
                    // coordinates.
                    this._BoresightBoreSightCenterX = Convert.ToInt32(x);
                    this._BoresightBoreSightCenterY = Convert.ToInt32(y);
                    this.UpdateControlPosition(this._2DBoresightBoreSightUserControl, this._BoresightBoreSightCenterX, this._BoresightBoreSightCenterY, 15, 0);
                    this._2DBoresightBoreSightUserControl.Visibility = Visibility.Visible;
                    this._BoresightCentroidXTextBox.Text = this._BoresightBoreSightCenterX.ToString();
                    this._BoresightCentroidYTextBox.Text = this._BoresightBoreSightCenterY.ToString();
                    this._BoresightCentroidDXTextBox.Text = dX.ToString();
                    this._BoresightCentroidDYTextBox.Text = dY.ToString();
                }
                else
                {
                    this._BoresightCentroidXTextBox.Text = "---";
                    this._BoresightCentroidYTextBox.Text = "---";
                    this._BoresightCentroidDXTextBox.Text = "---";
                    this._BoresightCentroidDYTextBox.Text = "---";
                    this._2DBoresightBoreSightUserControl.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                this._BoresightCentroidXTextBox.Text = "---";
                this._BoresightCentroidYTextBox.Text = "---";
                this._BoresightCentroidDXTextBox.Text = "---";
                this._BoresightCentroidDYTextBox.Text = "---";
                this._2DBoresightBoreSightUserControl.Visibility = Visibility.Hidden;
            }
        }

        #region Industrial Protocol Viewer

        /// <summary>
        /// The viewer starts hidden. ShowIndustrialProtocolLiveViewer makes it visible.
        /// </summary>
        void IndustrialProtocolViewerInitializer()
        {
            this._IndustrialProtocolViewerUserControl.Visibility = Visibility.Hidden;
        }

        void ShowIndustrialProtocolViewerLiveMode()
        {
            // In live mode, the slider and event controls are hidden because there is no recorded
            // list to step through.
            this._IndustrialProtocolViewerUserControl._EventControlsDockPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sets up the event slider for the recorded capture list. An empty list returns at once
        /// and leaves the controls as they were, so the slider maximum never becomes -1.
        /// </summary>
        void ShowIndustrialProtocolViewerOfflineMode(Boolean showLast)
        {
            if (this._IndustrialProtocolDataCaptureList.Count <= 0)
                return;

            // The slider is zero-based (0 to Count-1), while the labels are one-based. With 50
            // captures, the slider runs 0 to 49 and the labels read "1" and "50".
            this._IndustrialProtocolViewerUserControl._IndustrialProtocolEventSlider.Minimum = 0;
            this._IndustrialProtocolViewerUserControl._IndustrialProtocolEventSlider.Maximum = this._IndustrialProtocolDataCaptureList.Count - 1;
            this._IndustrialProtocolViewerUserControl._IndustrialProtocolEventSlider.SmallChange = 1.0;
            this._IndustrialProtocolViewerUserControl._IndustrialProtocolEventSlider.LargeChange = 10.0;
            // showLast puts the slider on the newest entry (index Count-1); otherwise it starts on
            // index 0.
            this._IndustrialProtocolViewerUserControl._IndustrialProtocolEventSlider.Value = showLast == true ? this._IndustrialProtocolDataCaptureList.Count - 1 : 0;
            this._IndustrialProtocolViewerUserControl._IndustrialProtocolEventMinimumIndexTextBlock.Text = "1";
            this._IndustrialProtocolViewerUserControl._IndustrialProtocolEventMaximumIndexTextBlock.Text = this._IndustrialProtocolDataCaptureList.Count.ToString();

            this._IndustrialProtocolViewerUserControl._EventControlsDockPanel.Visibility = Visibility.Visible;
            this._IndustrialProtocolViewerUserControl._LoadCaptureButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rounds the slider value to an index. The range check skips values that fall outside the
        /// current list, for example after the list was cleared.
        /// </summary>
        void OnIndustrialProtocolEventSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Int32 index = Convert.ToInt32(e.NewValue);
            if (index >= 0 && index < this._IndustrialProtocolDataCaptureList.Count)
            {
                this._IndustrialProtocolViewerUserControl.ShowDataCapture(this._IndustrialProtocolDataCaptureList[index]);
            }
        }

        /// <summary>
        /// Loads an .ipf capture file. Cancelling the dialog returns before anything is reset. Once
        /// a file is chosen, the map and both collections are reset before loading, so a failed
        /// load leaves the viewer empty rather than mixed.
        /// </summary>
        void OnIndustrialProtocolLoadCaptureButtonClicked(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileDlg = null;

            fileDlg = new Microsoft.Win32.OpenFileDialog();
            fileDlg.Filter = "Industrial Protocol File (*.ipf)|*.ipf|Any File (*.*)|*.*";
            fileDlg.DefaultExt = "ipf";
            fileDlg.AddExtension = true;
            fileDlg.Multiselect = false;

            Nullable<Boolean> result = fileDlg.ShowDialog();
            if (result == false)
                return;

            this._IndustrialProtocolViewerUserControl.ResetMap();

            // The list and pool are cleared under the same lock that the save handler holds while
            // writing.
            lock (this._IndustrialProtocolDataCaptureLock)
            {
                this._IndustrialProtocolDataCaptureList.Clear();
                this._IndustrialProtocolDataCapturePool.Clear();
            }

            // LoadCaptureFile fills the capture header and the data list through ref. The viewer
            // is updated only when it succeeds and returns at least one entry.
            if (TOF3DLibrary.IndustrialProtocolCaptureFile.LoadCaptureFile(fileDlg.FileName, ref this._IndustrialProtocolCapture, ref this._IndustrialProtocolDataCaptureList))
            {
                if (this._IndustrialProtocolDataCaptureList.Count > 0)
                {
                    // Offline mode puts the slider on index 0. AssignMap then runs before
                    // ShowDataCapture shows that first entry, so the data is displayed against the
                    // new map.
                    this.ShowIndustrialProtocolViewerOfflineMode(false);
                    this._IndustrialProtocolViewerUserControl.AssignMap(this._IndustrialProtocolCapture);
                    this._IndustrialProtocolViewerUserControl.ShowDataCapture(this._IndustrialProtocolDataCaptureList[0]);
                }
            }
        }

        void OnIndustrialProtocolSaveCaptureButtonClicked(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog fileDlg = null;

            // Nothing is saved and no dialog opens when the list is empty.
            if (this._IndustrialProtocolDataCaptureList.Count < 1)
                return;

            fileDlg = new Microsoft.Win32.SaveFileDialog();
            fileDlg.Filter = "Industrial Protocol File (*.ipf)|*.ipf|Any File (*.*)|*.*";
            fileDlg.DefaultExt = "ipf";
            fileDlg.AddExtension = true;
            fileDlg.OverwritePrompt = true;

            Nullable<Boolean> result = fileDlg.ShowDialog();
            if (result == false)
                return;

            // Writing happens under the capture lock so the list is not cleared or refilled while
            // SaveCaptureFile reads it.
            lock (this._IndustrialProtocolDataCaptureLock)
            {
                TOF3DLibrary.IndustrialProtocolCaptureFile.SaveCaptureFile(fileDlg.FileName, this._IndustrialProtocolCapture, this._IndustrialProtocolDataCaptureList);
            }
        }

        void ShowIndustrialProtocolLiveViewer()
        {
            // Shows the viewer. The export command is sent only when the Banner command port
            // supports image export control and the Banner capture port is connected; otherwise
            // the viewer is just made visible. The command goes out through the capture port.
            this._IndustrialProtocolViewerUserControl.Visibility = Visibility.Visible;

            if (this._bannerCommandPort.SupportsImageExportControl && this._bannerCapturePort.IsConnected)
            {
                byte[] command = TOF3DLibrary.BannerCapturePortCommand.CreateIndustrialProtocolExportCommand(true, false);
                this._bannerCapturePort.UploadCommand(command, command.Length);
            }
        }

        void OnMouseButtonDownShowIPLiveViewerTextBlock(object sender, MouseButtonEventArgs e)
        {
            this.ShowIndustrialProtocolLiveViewer();
        }

        #endregion

        #region Temperature Profile

        // Temperature Profiles Initializer
        void TemperatureProfilesInitializer()
        {
            // Seeds the three text boxes from the current time window, minimum and maximum field
            // values.
            this._TemperatureProfileTimeTextBox.Text = this._TemperatureProfileTimeSeconds.ToString();
            this._TemperatureProfileMinimumTextBox.Text = this._TemperatureProfileMinimum.ToString();
            this._TemperatureProfileMaximumTextBox.Text = this._TemperatureProfileMaximum.ToString();
        }

        void RedisplayTemperatureInfo()
        {
            // Shows each trend's latest value with two decimals, so 23.456 is displayed as
            // "23.46".
            this._TemperatureValue1TextBlock.Text = string.Format("{0:F2}", this._TemperatureTrend1.LatestEntry.Value);
            this._TemperatureValue2TextBlock.Text = string.Format("{0:F2}", this._TemperatureTrend2.LatestEntry.Value);
            this._TemperatureValue3TextBlock.Text = string.Format("{0:F2}", this._TemperatureTrend3.LatestEntry.Value);
            this._TemperatureValue4TextBlock.Text = string.Format("{0:F2}", this._TemperatureTrend4.LatestEntry.Value);

            // Redraws all four trends in one call, scaled between the stored profile minimum and
            // maximum.
            this._TemperatureProfileGraph.DrawData(
                this._TemperatureProfileMinimum,
                this._TemperatureProfileMaximum,
                this._TemperatureTrend1,
                this._TemperatureTrend2,
                this._TemperatureTrend3,
                this._TemperatureTrend4);
        }

        #endregion

        #region Timing Info

        // Timing Info Initializer
        void TimingInfoInitializer()
        {
        }

        void UpdateTimerValues(TOFCapture capture)
        {
            // Copies TimerTicks entries 0 to 15 into the sixteen boxes in order, so TimerTicks
            // must hold at least 16 entries or the indexing throws.
            this._SensorTimer1TextBox.Text = capture.SensorParameters.TimerTicks[0].ToString();
            this._SensorTimer2TextBox.Text = capture.SensorParameters.TimerTicks[1].ToString();
            this._SensorTimer3TextBox.Text = capture.SensorParameters.TimerTicks[2].ToString();
            this._SensorTimer4TextBox.Text = capture.SensorParameters.TimerTicks[3].ToString();
            this._SensorTimer5TextBox.Text = capture.SensorParameters.TimerTicks[4].ToString();
            this._SensorTimer6TextBox.Text = capture.SensorParameters.TimerTicks[5].ToString();
            this._SensorTimer7TextBox.Text = capture.SensorParameters.TimerTicks[6].ToString();
            this._SensorTimer8TextBox.Text = capture.SensorParameters.TimerTicks[7].ToString();
            this._SensorTimer9TextBox.Text = capture.SensorParameters.TimerTicks[8].ToString();
            this._SensorTimer10TextBox.Text = capture.SensorParameters.TimerTicks[9].ToString();
            this._SensorTimer11TextBox.Text = capture.SensorParameters.TimerTicks[10].ToString();
            this._SensorTimer12TextBox.Text = capture.SensorParameters.TimerTicks[11].ToString();
            this._SensorTimer13TextBox.Text = capture.SensorParameters.TimerTicks[12].ToString();
            this._SensorTimer14TextBox.Text = capture.SensorParameters.TimerTicks[13].ToString();
            this._SensorTimer15TextBox.Text = capture.SensorParameters.TimerTicks[14].ToString();
            this._SensorTimer16TextBox.Text = capture.SensorParameters.TimerTicks[15].ToString();
        }

        #endregion

        #region Connectivity

        void SensorConnectivityInitializer()
        {
            // Adds another handler each time this runs, so it is meant to run once. The disconnect
            // button stays hidden until a connection exists.
            this._CommandPort.Updated += new EventHandler<CommandPortEventArgs>(this._OnCommandPortEvent);
            this._DisconnectButton.Visibility = Visibility.Hidden;
        }

        void OnDiscoveredSensorsListControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared after upper-casing both sides, so case does not matter.
            // A plain selection does nothing, and a double-click requests a connection to the
            // selected item's descriptor.
            if (e.PropertyName.ToUpper() == "DiscoveryEntrySelected".ToUpper())
            {
                
            }
            else if (e.PropertyName.ToUpper() == "DiscoveryEntryDoubleClicked".ToUpper())
            {
                OnSensorDiscoveryUserControlConnectionRequestedEvent(sender, new SensorDiscoveryUserControl.DescriptorEventArgs(_DiscoveredSensorsListControl.SelectedItem.Descriptor));
            }
        }

        void OnDiscoveryServiceUpdated(object sender, BannerDiscoveryService.DiscoverListUpdatedEventArgs e)
        {
            // Descriptors whose IP address fails validation never reach the list.
            if (!DiscoveredSensorItem.ValidateIPAddress(e.DescriptorNew.IPAddress))
                return;
            // The add is queued through Helpers.BeginInvoke instead of running directly inside the
            // discovery event handler.
            Helpers.BeginInvoke(new Action(() => {
                    this._DiscoveredSensorsListControl.AddEntry(e.DescriptorNew);
                }));
        }

        public void TerminateSensorConnection(SensorDescriptor.State endingState, Boolean isApplicationClosing = false)
        {
            // The sensor ID is reread from the selector here as well as on connect.
            this._SensorID = (this._SensorSelectorComboBox.SelectedItem as ListBoxItem).Content as string;

            // When the application is closing, the GUI resets here and the post-disconnection
            // state at the end are skipped; only the teardown in between runs.
            if (isApplicationClosing == false)
            {
                this._FactoryParametersExpander.IsExpanded = false;
                this._IsFactoryParametersPasswordSet = false;
                this._IsFactoryParametersLoaded = false;
                this._IsCommandInterfaceLoggingEnabled = false;
                this._DisconnectButton.Visibility = Visibility.Hidden;
            }

            // The relays and the RTOS viewer are stopped before the ports are disconnected.
            this.StopMIMRelays();
            this.StopRTOSLiveViewer();

            // The capture port is disconnected before the command port. Each reference is set to
            // null whether or not it was connected, so InitiateSensorConnection must assign both
            // again before the next connection.
            if (this._SensorCapturePort != null)
            {
                if (this._SensorCapturePort.IsConnected)
                {
                    this._SensorCapturePort.Disconnect(true);
                }
                this._SensorCapturePort = null;
            }

            if (this._SensorCommandPort != null)
            {
                if (this._SensorCommandPort.IsConnected)
                {
                    this._SensorCommandPort.Disconnect();
                }
                this._SensorCommandPort = null;
            }

            if (isApplicationClosing == false)
            {
                this.SetPostDisconnectionState(endingState);
            }
        }

        // Initiate Sensor Connection
        private void InitiateSensorConnection()
        {
            // The combo item's Content string selects both the validation path and the port setup
            // in the switch below.
            this._SensorID = (this._SensorSelectorComboBox.SelectedItem as ListBoxItem).Content as string;

            // Validate sensor connection

            if (this._SensorID == "Banner Sensor")
            {
                // Only "Banner Sensor" is checked against discovery. The active descriptor's MAC
                // address is looked up in the discovered list. When there is no active descriptor,
                // the lookup is skipped and the item counts as not found.
                DiscoveredSensorItem discoveredItem = null;
                if (this._ActiveDescriptor != null)
                {
                    discoveredItem = this._DiscoveredSensorsListControl.LookupItemByMACAddress(this._ActiveDescriptor.MACAddress);
                }

                // An entry found but marked unreachable, and an address not found at all, each get
                // their own Yes/No prompt. Answering No returns before any parameter, port or GUI
                // state changes.
                if (discoveredItem != null && !discoveredItem.IsReachable)
                {
                    if (MessageBox.Show(
                        "The sensor is running but may not be reachable due to a subnet mismatch." + Environment.NewLine +
                        "Re-configuring the network adapter or sensor settings may be required." + Environment.NewLine +
                        "Press YES to try the connection. Press NO to abort.",
                        "Try Connection Anyway?",
                        MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
                else if (discoveredItem == null)
                {
                    if (MessageBox.Show(
                        "The specified IP address was not detected via discovery." + Environment.NewLine +
                        "Re-configuring the network adapter or sensor settings may be required." + Environment.NewLine +
                        "Press YES to try the connection. Press NO to abort.",
                        "Try Connection Anyway?",
                        MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
            }


            // Update Sensor Parameters

            this._SensorParameters.SensorIPAddress = BannerCommandPort.IPAddr.StringVal;
            // Convert.ToInt32 throws FormatException on non-numeric text, which ends the
            // connection attempt before any port is chosen.
            this._SensorParameters.HostIPAddress = this._HostIPAddressTextBox.Text;
            this._SensorParameters.AmplitudeMinimum = Convert.ToInt32(this._FilteredAmplitudeMinimumTextBox.Text);
            this._SensorParameters.AmplitudeMaximum = Convert.ToInt32(this._FilteredAmplitudeMaximumTextBox.Text);
            this._SensorParameters.DistanceMinimumMM = Convert.ToInt32(this._FilteredDistanceMinimumTextBox.Text);
            this._SensorParameters.DistanceMaximumMM = Convert.ToInt32(this._FilteredDistanceMaximumTextBox.Text);
            this._SensorParameters.ZMinimumMM = Convert.ToInt32(this._FilteredZMinimumTextBox.Text);
            this._SensorParameters.ZMaximumMM = Convert.ToInt32(this._FilteredZMaximumTextBox.Text);

            // Update Pipeline Calibration

            if (this._CalibrationSerialNumberComboBox.Items.Count > 0)
            {
                // With at least one calibration listed, its selection becomes the active ID and
                // the re-run button is shown; with none, the ID is empty and the button is hidden.
                this._PipelineActiveSerialID = this._CalibrationSerialNumberComboBox.SelectedItem as string;
                this._ReRunPipelineButton.Visibility = Visibility.Visible;
            }
            else
            {
                this._PipelineActiveSerialID = "";
                this._ReRunPipelineButton.Visibility = Visibility.Hidden;
            }

            // If the interop pipeline is not initialized, the active ID is emptied and the inputs
            // are flagged as changed.
            if (TOF3DInteropLibrary.PipelineIsInitialized() != 1)
            {
                this._PipelineActiveSerialID = "";
                this._PipelineInputsChanged = true;
            }

            // The active ID was just set to the selected item, so this reload runs only when the
            // check above emptied it, that is, when the pipeline was not initialized.
            if (this._CalibrationSerialNumberComboBox.Items.Count > 0 && this._PipelineActiveSerialID != this._CalibrationSerialNumberComboBox.SelectedItem as string)
            {
                // The path is relative to the working directory, for example
                // ".\Calibrations\<serial>". It goes to the interop call as ASCII bytes, together
                // with the strength calibration list that LoadStrengthCalData loads from the same
                // path.
                string path = ".\\Calibrations\\" + (this._CalibrationSerialNumberComboBox.SelectedItem as string);
                Byte[] path_bytes = Encoding.ASCII.GetBytes(path);
                this.LoadStrengthCalData(path);
                if (TOF3DInteropLibrary.PipelineUpdateCalibration(ref path_bytes, ref this._appSettingsVM.StrengthCalList) != 1)
                {
                    // If the calibration update fails, the attempt ends here: no port is chosen
                    // and the GUI is not put into the connecting state.
                    this._PipelineActiveSerialID = "";
                    this._PipelineInputsChanged = true;
                    return;
                }
                this._PipelineActiveSerialID = this._CalibrationSerialNumberComboBox.SelectedItem as string;
                this._PipelineInputsChanged = true;
            }

            // Update Flow Behavior

            this._FlowInputsTeachStatusTextBlock.Text = "Not Taught";

            // Each case takes its port number from the matching capture type and picks a capture
            // port. Only "Banner Demo" and "Banner Sensor" also get a command port, and only
            // "Banner Sensor" uses the command-interface path below.
            bool useCommandInterface = false;

            switch (this._SensorID)
            {
                case "TOFGard":
                    // For TOFGard, the sensor address is taken from the host IP text box.
                    this._SensorParameters.SensorIPAddress = this._HostIPAddressTextBox.Text;
                    this._SensorParameters.PortNumber = TOFGuardCapture.TofParameters.PortNumber;
                    this._SensorCapturePort = this._tofGuardCapturePort;
                    this._SensorCommandPort = null;
                    break;

                case "zenneTra 03D302":
                    this._SensorParameters.PortNumber = zenneTraCapture.TofParameters.PortNumber;
                    this._SensorCapturePort = this._zenneTraCapturePort;
                    this._SensorCommandPort = null;
                    break;

                case "zenneTra 03X1xx":
                    this._SensorParameters.PortNumber = zenneTraO3X1xxCapture.TofParameters.PortNumber;
                    this._SensorCapturePort = this._zenneTraO3X1xxCapturePort;
                    this._SensorCommandPort = null;
                    break;

                case "Sick Visionary-T":
                    this._SensorParameters.PortNumber = SickCapture.TofParameters.PortNumber;
                    this._SensorCapturePort = this._sickCapturePort;
                    this._SensorCommandPort = null;
                    break;

                case "Banner Demo":
                    // PortNumber is the Melexis command port (10001); the image port listens on its own.
                    this._SensorParameters.PortNumber = MelexisCapture.TofParameters.PortNumber;
                    this._SensorCapturePort = this._melexisCapturePort;
                    this._SensorCommandPort = this._melexisCommandPort;
                    break;

                case "Banner Sensor":
                    this._SensorParameters.PortNumber = BannerCapture.TofParameters.PortNumber;
                    this._SensorCapturePort = this._bannerCapturePort;
                    this._SensorCommandPort = this._bannerCommandPort;
                    useCommandInterface = true;
                    break;

                case "Benewake CE30-C":
                    this._SensorParameters.PortNumber = BenewakeCapture.TofParameters.PortNumber;
                    this._SensorCapturePort = this._benewakeCapturePort;
                    this._SensorCommandPort = null;
                    break;

                default:
                    // An unrecognised sensor name throws after calibration has already been
                    // updated but before any GUI state change.
                    throw new System.Exception("Unknown Sensor Type Selected");
            }

            // Put GUI into connecting state and update accordingly

            this._FactoryParametersExpander.IsExpanded = false;
            // The factory-parameter and logging flags are reset before SetPreConnectionState, so
            // the new connection starts without an entered password or loaded factory parameters.
            this._IsFactoryParametersPasswordSet = false;
            this._IsFactoryParametersLoaded = false;
            this._IsCommandInterfaceLoggingEnabled = false;
            this.SetPreConnectionState();
            Update3DModelRotationOrigin(this._DisplayParameters);

            // Connect to the sensor

            if (useCommandInterface == true)
            {
                // Command-interface logging is turned on only in the ENGINEERING display mode.
                this._IsCommandInterfaceLoggingEnabled = this._UserDisplayMode == UserDisplayMode.ENGINEERING ? true : false;
                if (this._ActiveDescriptor != null)
                {
                    // The descriptor stays Connecting until the connection outcome updates it.
                    this._ActiveDescriptor.SensorState = SensorDescriptor.State.Connecting;
                }
                // The discovery control is refreshed after the descriptor is marked Connecting and
                // before the protocol connection starts.
                this.UpdateDiscoveryUserControl(true);
                this.BannerSensorProtocolConnect();
            }
            else
            {
                // The other sensors connect the capture port first and then the command port, if
                // there is one, with the same address, host address and port number.
                this._SensorCapturePort.Connect(this._SensorParameters.SensorIPAddress, this._SensorParameters.HostIPAddress, this._SensorParameters.PortNumber);
                if (this._SensorCommandPort != null)
                {
                    this._SensorCommandPort.Connect(this._SensorParameters.SensorIPAddress, this._SensorParameters.HostIPAddress, this._SensorParameters.PortNumber);
                }
            }
        }

        // Initiate the Banner Sensor Protocol Connection
        void BannerSensorProtocolConnect()
        {
            // Without a command port, it falls back to connecting the capture port directly.
            if (this._SensorCommandPort == null)
            {
                this._SensorCapturePort.Connect(this._SensorParameters.SensorIPAddress, this._SensorParameters.HostIPAddress, this._SensorParameters.PortNumber);
            }
            else
            {
                // With a command port, only that port is connected here. The verification flag is
                // set and the retry counter reset to 0 before the connect call.
                this.BannerProtocolVerification = true;
                this._BannerCommandPortConnectionRetries = 0;
                // The command channel is TCP port 32000; PortNumber is the capture port.
                this._SensorCommandPort.Connect(this._SensorParameters.SensorIPAddress, this._SensorParameters.HostIPAddress, 32000);
            }
        }

        // On SensorDisconnectButtonClicked
        void OnSensorDisconnectButtonClicked(object sender, MouseButtonEventArgs e)
        {
            // Ends with the Disconnected state and runs the full GUI reset, since the application
            // is not closing.
            this.TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
        }


        void OnSensorRebootButtonClicked(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the Banner command port is connected. Cancelling the
            // confirmation returns without rebooting.
            if (this._bannerCommandPort.IsConnected)
            {
                if (MessageBox.Show(
                    "A sensor reboot will be initiated. All connected clients including" + Environment.NewLine +
                    "this program will be disconnected." + Environment.NewLine +
                    "Press 'OK' to continue. Press 'Cancel' to abort.",
                    "CONFIRM SENSOR REBOOT",
                    MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }
                this.Reboot();
            }
        }

        #endregion

        #region Sensor Discovery

        // Direct SensorConnectButton command
        public DelegateCommand SensorConnectDirectCommand
        {
            get
            {
                // The getter builds a new DelegateCommand each time it is read, and its
                // can-execute delegate always returns true.
                var command = new DelegateCommand(() =>
                {
                    this.InitiateSensorConnection();
                },
                () =>
                {
                    return true;
                });

                return command;
            }
        }

        // Direct SensorDisconnectButton command
        public DelegateCommand SensorDisconnectDirectCommand
        {
            get
            {
                // Same pattern as the connect command: a new instance on every read, always
                // executable, ending in the Disconnected state.
                var command = new DelegateCommand(() =>
                {
                    this.TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                },
                () =>
                {
                    return true;
                });

                return command;
            }
        }

        // Sensor property command
        public DelegateCommand<SensorDescriptor> SensorPropertyCommand
        {
            get
            {
                var command = new DelegateCommand<SensorDescriptor>(descriptor =>
                {
                    // A null descriptor is ignored and no dialog opens.
                    if (descriptor == null)
                        return;

                    // The dialog gets the descriptor, the Banner command port, the discovery
                    // service and the discovery control's network interface, interface controls
                    // and sensor list. It is modal, owned by this window and centered on it.
                    SensorEditDialog dlg = new SensorEditDialog();
                    TOF3DLibrary.NetworkInterface networkInterface = this._SensorDiscoveryUserControl.ShowAllSensorsNetworkInterface;
                    List<NetworkInterfaceUserControl> networkInterfaceUserControls = this._SensorDiscoveryUserControl.AllNetworkInterfaceUserControls;
                    List<DiscoveredSensor> allSensors = this._SensorDiscoveryUserControl.AllDiscoveredSensors;
                    dlg.DataContext = new SensorEditDialogVM(dlg, descriptor, this._bannerCommandPort, this._DiscoveryService, networkInterface, networkInterfaceUserControls, allSensors);
                    dlg.Owner = this;
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dlg.ShowDialog();
                },
                (object arg) =>
                {
                    return true;
                });

                return command;
            }
        }

        #endregion
    }
}

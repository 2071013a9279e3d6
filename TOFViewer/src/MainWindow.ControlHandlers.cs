/*
 * Handles the main window's control events: panning and exporting the 2-D image, zooming the 3-D
 * camera with the mouse wheel, showing the line ROI and overlays, and passing checkbox and
 * combo-box settings into pipeline fields or sensor commands. Captures enter the shared
 * _CaptureList by drag-and-drop or the load dialog. Each new capture may be converted from DCS
 * frames, run through ApplyTOFPipeline and transformed, and then the scroller is updated and the
 * view re-rendered. GetDisplayedCapture is how most handlers pick the capture to act on. Line ROI
 * endpoints and profile graph limits are written back into the application settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Xml;
using System.Windows.Threading;
using System.Windows.Shapes;

using TOF3DLibrary;

namespace TOFViewer
{  
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 2-D View

        /// <summary>
        /// Ends a pan. MousePan is cleared and the image releases the mouse, so later MouseMove
        /// events no longer scroll the viewer.
        /// </summary>
        private void _2DImageView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MousePan = false;
            _2DImageView.ReleaseMouseCapture();
        }

        /// <summary>
        /// Scrolls the viewer while a pan is active, using the start and origin fields as reference
        /// points. v is start minus the current pointer position in _2DImageScrollArea, and delta
        /// is origin minus v; each offset is then reduced by its delta. Example with origin (0,0),
        /// start (100,100) and pointer at (90,100): v = (10,0) and delta x = -10, so the horizontal
        /// offset grows by 10.
        /// </summary>
        private void _2DImageView_MouseMove(object sender, MouseEventArgs e)
        {
            if (MousePan)
            {
                // The image must own the mouse capture, so a MousePan flag left set without
                // capture scrolls nothing.
                if (!_2DImageView.IsMouseCaptured)
                {
                    return;
                }

                // The pointer is measured against the scroll area rather than the image, so both
                // points come from the same coordinate space.
                Vector v = start - e.GetPosition(_2DImageScrollArea);

                double __pan_delta_x = origin.X - v.X;
                double __pan_delta_y = origin.Y - v.Y;

                _2DImageScrollViewer.ScrollToHorizontalOffset(_2DImageScrollViewer.HorizontalOffset - __pan_delta_x);
                _2DImageScrollViewer.ScrollToVerticalOffset(_2DImageScrollViewer.VerticalOffset - __pan_delta_y);
            }
        }

        /// <summary>
        /// Ctrl+right-click export of the shown 2-D image to a file chosen in a dialog. A 16-bit
        /// grayscale TIFF of raw or filtered amplitudes is written only when four conditions hold:
        /// a capture exists, the name ends in .TIF, the render is amplitude, and the source is live
        /// raw or live filtered. In every other case the displayed WriteableBitmap is encoded as
        /// BMP, whatever extension was chosen. Either encoder writes into memoryStream, which is
        /// then copied into the file.
        /// </summary>
        private void _2DImageView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SaveFileDialog saveFileDialog = null;
            WriteableBitmap savingBitmap = _2DImageView.Source as WriteableBitmap;
            MemoryStream memoryStream = new MemoryStream();
            FileStream fileStream = null;
            TOF3DLibrary.TOFCapture capture = GetDisplayedCapture();
            short[] rawData = null;

            // A plain right-click returns here, before any dialog appears.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            // If the image source is missing or is not a WriteableBitmap, the as-cast gives null
            // and nothing is exported.
            if (savingBitmap == null)
            {
                return;
            }

            saveFileDialog = new SaveFileDialog();
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.CheckFileExists = false;
            saveFileDialog.CheckPathExists = false;
            saveFileDialog.FileName = "";
            saveFileDialog.Filter = "Bitmap Image (*.bmp)|*.bmp|TIFF Image (*.tif)|*.tif | All Files(*.*)|*.*";
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.DefaultExt = "bmp";

            // ShowDialog returns bool?, and only an explicit false (cancel) leaves here.
            var dialogResult = saveFileDialog.ShowDialog();
            if (dialogResult == false)
            {
                return;
            }

            FileInfo saveFileInfo = new FileInfo(saveFileDialog.FileName);
            if (capture != null)
            {
                // The extension is upper-cased first, so ".tif" and ".TIF" both match. ".tiff"
                // does not end with ".TIF" and goes to the BMP path.
                if (saveFileInfo.Extension.ToUpper().EndsWith(".TIF") && (_RenderSelection == RenderSelectionType.RENDER_AMPLITUDE))
                {
                    // Any other data source leaves rawData null, so the BMP branch runs.
                    if(_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_RAW)
                    {
                        rawData = capture.RawAmplitudes;
                    }
                    else if(_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED)
                    {
                        rawData = capture.FilteredAmplitudes;
                    }
                }
            }

            // if we are in amplitude, we can export the uint16 instead
            if (rawData != null)
            {
                TiffBitmapEncoder encoder = new TiffBitmapEncoder();

                // Each sample takes two bytes. A 320×240 capture gives 76800 samples and a
                // 153600-byte buffer.
                byte[] UInt16Data = new byte[rawData.Length * sizeof(ushort)];

                // Stride is the byte length of one row: width times two, so 640 for a
                // 320-pixel-wide image.
                int stride = Convert.ToInt32(capture.ImageWidth * sizeof(ushort));

                // A MemoryStream built on an existing array writes straight into that array and
                // cannot grow. The loop fills UInt16Data exactly.
                BinaryWriter writer = new BinaryWriter(new MemoryStream(UInt16Data));

                for (int i = 0; i < rawData.Length; i++)
                {
                    // Convert.ToInt16 on a short leaves the value unchanged; each sample takes two
                    // bytes of the buffer, low byte first as Gray16 reads them.
                    writer.Write(Convert.ToInt16(rawData[i]));
                }

                // Gray16 reads the bytes as unsigned, so a sample of -1 is stored as 65535.
                var uint16Bitmap = BitmapSource.Create(Convert.ToInt32(capture.ImageWidth), Convert.ToInt32(capture.ImageHeight),
                                                96.0, 96.0, PixelFormats.Gray16, null, UInt16Data, stride);
                // Without compression, the stored pixel values are exactly the capture's samples.
                encoder.Compression = TiffCompressOption.None;
                encoder.Frames.Add(BitmapFrame.Create(uint16Bitmap));
                encoder.Save(memoryStream);
            }
            else
            {
                // This path saves whatever the bitmap shows now, with the current render and
                // colour mapping.
                var encoder = new BmpBitmapEncoder { Frames = { BitmapFrame.Create(savingBitmap) } };
                encoder.Save(memoryStream);
            }

            // FileMode.Create replaces an existing file; the dialog already asked about
            // overwriting.
            fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create);
            // Encoding left the stream positioned at its end. Without rewinding, CopyTo would
            // write an empty file.
            memoryStream.Position = 0;
            memoryStream.CopyTo(fileStream);
            fileStream.Close();
        }

        /// <summary>
        /// Moves the 3-D camera to the given Z in millimetres and keeps X and Y. It does nothing
        /// until a camera exists. After the move the reset-view selector is marked as not reset.
        /// </summary>
        private void ZoomVolumeViewPortInZ(int newCameraZMM)
        {
            if (_3DPerspectiveCamera != null)
            {
                Point3D position = _3DPerspectiveCamera.Position;

                position.Z = newCameraZMM;

                // Point3D is a struct, so the edited copy has to be assigned back to Position for
                // the camera to change.
                _3DPerspectiveCamera.Position = new Point3D(position.X, position.Y, position.Z);
                _3DResetViewSelector.ResetState = false;
            }
        }

        /// <summary>
        /// Each wheel event steps the zoom by 150, whatever the size of e.Delta, and clamps the
        /// result to the slider's range. The new value goes into _3DZoomSliderValue and the slider;
        /// this method does not move the camera itself. Example: Z = 1000 and maximum 3000 give
        /// 1150 on a forward notch; Z = 2900 would give 3050, so 3000 is used.
        /// </summary>
        private void _VolumeViewPort_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_3DPerspectiveCamera != null)
            {
                // zoom in
                if (e.Delta > 0)
                {
                    // zoom out limit
                    if (_3DPerspectiveCamera.Position.Z + 150 > _ImageViewZoomSlider.Maximum)
                    {
                        _3DZoomSliderValue = Convert.ToInt32(_ImageViewZoomSlider.Maximum);
                    }
                    // zoom
                    else
                    {
                        // Convert.ToInt32 rounds the camera Z to the nearest integer before the
                        // step is added.
                        _3DZoomSliderValue = Convert.ToInt32(_3DPerspectiveCamera.Position.Z) + 150;
                    }

                    _ImageViewZoomSlider.Value = _3DZoomSliderValue;
                }

                // zoom out
                if (e.Delta < 0)
                {
                    // zoom out limit
                    if (_3DPerspectiveCamera.Position.Z - 150 < _ImageViewZoomSlider.Minimum)
                    {
                        // Example: with minimum 200, a camera at Z = 300 would reach 150, so the
                        // slider is set to 200.
                        _3DZoomSliderValue = Convert.ToInt32(_ImageViewZoomSlider.Minimum);
                    }
                    // zoom
                    else
                    {
                        _3DZoomSliderValue = Convert.ToInt32(_3DPerspectiveCamera.Position.Z) - 150;
                    }

                    _ImageViewZoomSlider.Value = _3DZoomSliderValue;
                }
            }

            // The event is marked handled even without a camera, so the wheel never scrolls an
            // enclosing control.
            e.Handled = true;
        }
        #endregion

        #region Analysis

        #region Line ROI Event Handlers

        /// <summary>
        /// Toggles the line ROI based on IsLineROIShowing; the button text is changed by the add
        /// and remove methods.
        /// </summary>
        private void _ShowROIButton_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLineROIShowing)
            {
                AddLineROI();
            }
            else
            {
                RemoveLineROI();
            }
        }

        /// <summary>
        /// Shows the line ROI on the cursor overlay. The ROI object is created once, with endpoints
        /// taken from the saved settings. Later calls re-add the same instance. The
        /// IsLineROIShowing guard stops the element from being added to the overlay twice.
        /// </summary>
        private void AddLineROI()
        {
            if (!IsLineROIShowing)
            {
                if (_lineROI == null)
                {
                    _lineROI = new LineROI(_2DCursorAreaOverlay);
                    // The handler is subscribed only when the ROI is created, so repeated show and
                    // hide cycles do not stack handlers.
                    _lineROI.LineChangedEvent += new EventHandler<LineROI.LineROIUpdateEventArgs>(OnLineROIChanged);

                    int x0, y0, x1, y1;
                    x0 = TOFViewer.Properties.Settings.Default.LineROIpt1X;
                    y0 = TOFViewer.Properties.Settings.Default.LineROIpt1Y;
                    x1 = TOFViewer.Properties.Settings.Default.LineROIpt2X;
                    y1 = TOFViewer.Properties.Settings.Default.LineROIpt2Y;

                    _lineROI.SetLine(new Point(x0, y0), new Point(x1, y1), 2);
                }

                _2DCursorAreaOverlay.Children.Add(_lineROI);

                _ShowROIButton.Content = "Hide ROI";
                IsLineROIShowing = true;
                // The profile is refreshed at once from the displayed capture and the current
                // source and value selections.
                UpdateLineProfile(GetDisplayedCapture(), _DataSourceSelection, _ValueSelection);
            }
        }

        /// <summary>
        /// Detaches the ROI from the overlay but keeps the object and its event subscription. The
        /// next AddLineROI therefore restores the same line.
        /// </summary>
        private void RemoveLineROI()
        {
            if (IsLineROIShowing)
            {
                _2DCursorAreaOverlay.Children.Remove(_lineROI);
                _ShowROIButton.Content = "Show ROI";
                IsLineROIShowing = false;
            }
        }

        private void AddTestLineROI()
        {
        }
        #endregion

        #region Control Event Handlers

        // determine which TOF3DLibrary.TOFCapture is currently being displayed
        private TOF3DLibrary.TOFCapture GetDisplayedCapture()
        {
            // Returns null when the list is empty. While either sensor port is open, it returns
            // the newest (last) capture; example: 5 captures give index 4. Otherwise it returns
            // the entry at the scroller's DisplayIndex, used as is.
            TOF3DLibrary.TOFCapture capture = null;

            if (_CaptureList.Count <= 0)
            {
                return null;
            }

            // slimline capture device is connected and plugged-in, so get latest image in the _captureList
            if ((_SensorCommandPort != null) || (_SensorCapturePort != null))
            {
                // take the last item in the _captureList, which is the newest streaming slimline capture
                lock (_CaptureLock)
                {
                    // The count is read again inside the lock, so the index matches the list as it
                    // stands while locked.
                    int captureListCount = _CaptureList.Count - 1;

                    capture = _CaptureList[captureListCount];
                }
            }
            else // find the capture to process in the _captureList pointed to by the current _displayIndex
            {
                // This branch reads the list without taking _CaptureLock.
                return _CaptureList[_SlimlineScroller.DisplayIndex];
            }

            return capture;
        }

        /// <summary>
        /// Clears the crosshair selector and hides its overlay. Cursor info is then refreshed at
        /// the stored cursor position, with false as the last argument.
        /// </summary>
        private void HideImageCenterCrosshairs()
        {
            _CrossHairSelector.IsSelected = false;
            _CrossHairOverlay.Visibility = Visibility.Hidden;

            UpdateCursorInfo(GetDisplayedCapture(), _DataSourceSelection, _RenderSelection, _CursorX, _CursorY, false);
        }

        /// <summary>
        /// Mirrors HideImageCenterCrosshairs, passing true as the last argument of
        /// UpdateCursorInfo.
        /// </summary>
        private void ShowImageCenterCrosshairs()
        {
            _CrossHairSelector.IsSelected = true;
            _CrossHairOverlay.Visibility = Visibility.Visible;

            UpdateCursorInfo(GetDisplayedCapture(), _DataSourceSelection, _RenderSelection, _CursorX, _CursorY, true);
        }

        /// <summary>
        /// The level indicator and the cursor grid are shown in turn. Hiding the indicator brings
        /// the cursor grid back.
        /// </summary>
        private void HideLevelIndicators()
        {
            _LevelIndicatorUserControl.Visibility = Visibility.Hidden;
            _BubbleLevelSelector.IsSelected = false;

            _2DCursorParentGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Centres the level indicator on the cursor using its left and top margins. Example:
        /// cursor (160,120) with a 100×60 control gives margins (110,90). Convert.ToInt32 rounds
        /// halves to even, so a width of 101 gives 50.
        /// </summary>
        private void ShowLevelIndicators()
        {
            int Xmargin = _CursorX - Convert.ToInt32(_LevelIndicatorUserControl.Width / 2.0);
            int Ymargin = _CursorY - Convert.ToInt32(_LevelIndicatorUserControl.Height / 2.0);

            _LevelIndicatorUserControl.Margin = new Thickness(Xmargin, Ymargin, 0.0, 0.0);
            _LevelIndicatorUserControl.Visibility = Visibility.Visible;
            _BubbleLevelSelector.IsSelected = true;

            // The cursor grid is hidden while the level indicator is up.
            _2DCursorParentGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the 2-D selectors and hides the 3-D ones; Show3DControls does the reverse. Hidden
        /// keeps each control's layout space, whereas Collapsed would remove it.
        /// </summary>
        public void Show2DControls()
        {
            _BubbleLevelSelector.Visibility = Visibility.Visible;
            _CrossHairSelector.Visibility = Visibility.Visible;

            // hide these
            _DecimationSelector.Visibility = Visibility.Hidden;
            _3DResetViewSelector.Visibility = Visibility.Hidden;
            _3DShowCameraSelector.Visibility = Visibility.Hidden;
        }

        public void Show3DControls()
        {
            // Hides the 2-D selectors before the 3-D ones are shown, keeping the two sets
            // exclusive.
            _BubbleLevelSelector.Visibility = Visibility.Hidden;
            _CrossHairSelector.Visibility = Visibility.Hidden;

            // show these
            _DecimationSelector.Visibility = Visibility.Visible;
            _3DResetViewSelector.Visibility = Visibility.Visible;
            _3DShowCameraSelector.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs when the line ROI is moved. The endpoints are copied as integers into the profile
        /// start and end point fields. They are stored in the settings so AddLineROI can restore
        /// them, and then the profile is redrawn.
        /// </summary>
        private void OnLineROIChanged(object sender, LineROI.LineROIUpdateEventArgs e)
        {
            e.GetPointInInt(out _TOFProfileStartPoint.X,
                            out _TOFProfileStartPoint.Y,
                            out _TOFProfileEndPoint.X,
                            out _TOFProfileEndPoint.Y);

            // Assigning to Settings.Default changes the values in memory only. They reach disk
            // when Save is called on the settings.
            TOFViewer.Properties.Settings.Default.LineROIpt1X = _TOFProfileStartPoint.X;
            TOFViewer.Properties.Settings.Default.LineROIpt1Y = _TOFProfileStartPoint.Y;
            TOFViewer.Properties.Settings.Default.LineROIpt2X = _TOFProfileEndPoint.X;
            TOFViewer.Properties.Settings.Default.LineROIpt2Y = _TOFProfileEndPoint.Y;

            UpdateLineProfile(GetDisplayedCapture(), _DataSourceSelection, _ValueSelection);
        }

        /// <summary>
        /// On losing focus, the max text box is validated into _ProfileGraphDataMaxValue by
        /// reference, over the full int range. The value is stored in the settings and the profile
        /// is redrawn.
        /// </summary>
        private void _ProfileGraphDataMax_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox MaxGraphValue = (TextBox)sender;

            GetValidatedInt32EditFieldValue(MaxGraphValue, int.MinValue, int.MaxValue, ref _ProfileGraphDataMaxValue);

            TOFViewer.Properties.Settings.Default.LineProfileGraphMax = _ProfileGraphDataMaxValue;

            UpdateLineProfile(GetDisplayedCapture(), _DataSourceSelection, _ValueSelection);
        }

        /// <summary>
        /// Same sequence as the max box, for the lower profile limit and the LineProfileGraphMin
        /// setting.
        /// </summary>
        private void _ProfileGraphDataMin_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox MinGraphValue = (TextBox)sender;

            GetValidatedInt32EditFieldValue(MinGraphValue, int.MinValue, int.MaxValue, ref _ProfileGraphDataMinValue);

            TOFViewer.Properties.Settings.Default.LineProfileGraphMin = _ProfileGraphDataMinValue;

            UpdateLineProfile(GetDisplayedCapture(), _DataSourceSelection, _ValueSelection);
        }

        /// <summary>
        /// Turns on auto range and disables both limit boxes, then redraws with the flag set.
        /// </summary>
        private void _AutoRangeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _ProfileGraphAutoLimitEnable = true;
            _ProfileGraphDataMaxTextBox.IsEnabled = false;
            _ProfileGraphDataMinTextBox.IsEnabled = false;

            UpdateLineProfile(GetDisplayedCapture(), _DataSourceSelection, _ValueSelection);
        }

        /// <summary>
        /// Turning auto range off re-enables the boxes and parses min, then max, from their current
        /// text before redrawing. This way the redraw uses what the boxes show, not older values.
        /// </summary>
        private void _AutoRangeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _ProfileGraphAutoLimitEnable = false;
            _ProfileGraphDataMaxTextBox.IsEnabled = true;
            _ProfileGraphDataMinTextBox.IsEnabled = true;

            GetValidatedInt32EditFieldValue(_ProfileGraphDataMinTextBox, int.MinValue, int.MaxValue, ref _ProfileGraphDataMinValue);
            GetValidatedInt32EditFieldValue(_ProfileGraphDataMaxTextBox, int.MinValue, int.MaxValue, ref _ProfileGraphDataMaxValue);

            UpdateLineProfile(GetDisplayedCapture(), _DataSourceSelection, _ValueSelection);
        }

        private void OnCursorStatistics2ExpanderCollapsed(object sender, RoutedEventArgs e)
        {
        }

        private void OnCursorStatistics2ExpanderExpanded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Collapsing the line profile expander hides the ROI, and expanding it shows the ROI
        /// again.
        /// </summary>
        private void OnLineProfileExpanderCollapsed(object sender, RoutedEventArgs e)
        {
            RemoveLineROI();
        }

        private void OnLineProfileExpanderExpanded(object sender, RoutedEventArgs e)
        {
            AddLineROI(); 
        }

        private void OnImageFiltersExpanderCollapsed(object sender, RoutedEventArgs e)
        {
        }

        private void OnImageFiltersExpanderExpanded(object sender, RoutedEventArgs e)
        {
        }

        private void OnTopographyExpanderCollapsed(object sender, RoutedEventArgs e)
        {
        }

        private void OnTopographyExpanderExpanded(object sender, RoutedEventArgs e)
        {
        }

        private void OnTemperatureProfilingExpanderCollapsed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Expanding temperature profiling also adds the line ROI, but collapsing that expander
        /// leaves the ROI in place.
        /// </summary>
        private void OnTemperatureProfilingExpanderExpanded(object sender, RoutedEventArgs e)
        {
            AddLineROI();
        }

        private void OnPipelineComputeCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // IsChecked is bool?. Convert.ToBoolean turns a null (indeterminate) state into false.
            _PipelineComputeEnabled = Convert.ToBoolean(_PipelineComputeCheckBox.IsChecked);
        }

        /// <summary>
        /// Stores the checkbox state and then, unless a capture port is open, refreshes the
        /// pipeline controls. When the box is on, they come from the displayed capture's own
        /// SensorParameters (flag false). When it is off, they come from the window's
        /// _SensorParameters (flag true). If the box is on but no capture exists, only the flag
        /// changes.
        /// </summary>
        private void OnPipelineUseCaptureValuesCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            TOF3DLibrary.TOFCapture capture = null;

            _PipelineUseCaptureValues = Convert.ToBoolean(_PipelineUseCaptureValuesCheckBox.IsChecked);

            // disabled when capturing from a host-connected slimline

            if (_SensorCapturePort != null) // slimline is streaming
            {
                return;
            }

            capture = GetDisplayedCapture();
            if (_PipelineUseCaptureValues)
            {
                if (capture != null)
                {
                    PipelineParametersToUserControls(capture.SensorParameters, false);
                }
            }
            else
            {
                PipelineParametersToUserControls(_SensorParameters, true);
            }
        }

        private void OnEdgeRemovalCheckBoxClicked(object sender, RoutedEventArgs e)
        {
        }

        private void OnDistanceCompensationCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // Besides the setting, _PipelineInputsChanged is raised to record that the pipeline
            // inputs changed. The vignette and LUT handlers below do not raise it.
            _PipelineDistanceCompensation = Convert.ToBoolean(_DistanceCompensationCheckBox.IsChecked);
            _PipelineInputsChanged = true;
        }

        private void OnSpatialFilterCheckBoxClicked(object sender, RoutedEventArgs e)
        {

        }

        private void OnAmplitudeCorrectionCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // Same pattern as distance compensation: store the checkbox state and raise
            // _PipelineInputsChanged.
            _PipelineAmplitudeCorrection = Convert.ToBoolean(_AmplitudeCorrectionCheckBox.IsChecked);
            _PipelineInputsChanged = true;
        }

        private void OnVignetteRemovalCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // Display-side options go straight into _DisplayParameters without marking pipeline
            // inputs as changed.
            _DisplayParameters.VignetteRemovalEnabled = Convert.ToBoolean(_VignetteRemovalCheckBox.IsChecked);
        }

        private void OnDCSToAmpDistanceLUTCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            _DisplayParameters.DCStoAmpDistanceLUTEnabled = Convert.ToBoolean(_DCSToAmpDistanceLUTCheckBox.IsChecked);
        }

        /// <summary>
        /// Sends the frame-averaging enable only when the sensor selector's item text equals the
        /// one name checked here and the command port reports a connection. The selector text is
        /// read through Helpers.Invoke. Convert.ToInt32 on the checkbox state gives 1 for checked
        /// and 0 for unchecked or null. The response box is cleared before the command so it shows
        /// only this reply.
        /// </summary>
        private void OnSensorTemporalFilteringCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            string selectionText = "";
            Helpers.Invoke(new Action(() => { selectionText = (_SensorSelectorComboBox.SelectedItem as System.Windows.Controls.ListBoxItem).Content as string; }));

            if (selectionText == "Banner Sensor")
            {
                if (_bannerCommandPort.IsConnected)
                {
                    _LastResponseEditBox.Text = "";
                    _bannerCommandPort.SetFrameAverageEnable(Convert.ToInt32(_SensorTemporalFilteringCheckBox.IsChecked));
                }
            }
        }

        private void _ImageHorizontalFlipCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // The flip is set both on the library capture class's static TofParameters and on the
            // window's _SensorParameters, keeping the two in step.
            TOF3DLibrary.MelexisCapture.TofParameters.FlipHorizontal = false;
            _SensorParameters.FlipHorizontal = false;
        }

        private void _ImageHorizontalFlipCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Sets the flag in the same two places as the unchecked handler.
            TOF3DLibrary.MelexisCapture.TofParameters.FlipHorizontal = true;
            _SensorParameters.FlipHorizontal = true;
        }

        #endregion

        /**************************************************************************************************/
        /* Drag and Drop                                                                                  */
        /************************************  /**************************************************************/

        private void _MainWindow_Drop(object sender, DragEventArgs e)
        {
            // reject drag and drop operation if camera is actively streaming
            if ((_SensorCommandPort != null) || (_SensorCapturePort != null))
            {
                return;
            }

            // Only file drops are handled. Under _CaptureLock the files are appended: a .BIN first
            // file is parsed by itself, and otherwise every dropped file goes through ReadAnyFile
            // using the window's own sensor and display parameters. The captures added from
            // originalCaptureListCount onward are then processed, the scroller is updated, and the
            // view is re-rendered.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                TOF3DLibrary.TOFFile tofFile = new TOF3DLibrary.TOFFile();
                TOF3DLibrary.TOFCapture capture = null;

                // The count before the drop marks where the new captures start. Example: 3
                // existing captures plus 2 dropped means indices 3 and 4 are processed and the
                // scroller is told new items begin at 3.
                int originalCaptureListCount = _CaptureList.Count;

                // append the dropped capture frames
                lock (_CaptureLock)
                {
                    // Loads recent file type will sometimes pass files with spaces so 
                    // only try and load one file if additional files are given.
                    if (files[0].ToUpper().EndsWith(".BIN"))
                    {
                        // When the first name ends in .BIN, only that file is parsed and any
                        // others in the drop are ignored. A null result adds nothing.
                        capture = ADITOFFile.ParseBinFile(files[0]);
                        if (capture != null)
                        {
                            _CaptureList.Add(capture);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < files.Length; i++)
                        {
                            // ReadAnyFile appends its captures to _CaptureList itself, so the list
                            // count shows what was added.
                            tofFile.ReadAnyFile(files[i], _CaptureList, _SensorParameters, _DisplayParameters);
                        }
                    }
                }

                // If nothing was added, the method returns without touching the scroller, the
                // buttons or the rendering.
                if (_CaptureList.Count == originalCaptureListCount)
                {
                    return;
                }

                if (_CaptureList.Count > 0)
                {
                    for (int i = originalCaptureListCount; i < _CaptureList.Count; i++)
                    {
                        capture = _CaptureList[i];

                        // Captures with DCS frames but no raw data packages are converted in this
                        // order: amplitude and distance first, then the pipeline, then raw
                        // statistics.
                        if (capture.HasDCSFrames && (!capture.HasRawDataPackages))
                        {
                            capture.ComputeDCSToAmplitudeAndDistance();
                            ApplyTOFPipeline(capture);
                            capture.ComputeRawStatistics();
                        }

                        // When override is on and the transform is assigned, the point cloud is
                        // transformed twice, once with false and once with true. While the
                        // bin-fill expander is open, TranslateX is temporarily set to the bin-fill
                        // bottom-centre X. Afterwards TranslateX is set to 0, whatever it held
                        // before.
                        if (_IncomingOverridePointCloud)
                        {
                            if (_IncomingOverrideTransform.IsAssigned)
                            {
                                if (_BinfillExpander.IsExpanded)
                                { 
                                    _IncomingOverrideTransform.TranslateX = _BinFillInputBottomCenterX;
                                }

                                capture.TransformPointCloud(_IncomingOverrideTransform, false);
                                capture.TransformPointCloud(_IncomingOverrideTransform, true);

                                _IncomingOverrideTransform.TranslateX = 0;
                            }
                        }
                    }

                    _SaveImageButton.IsAvailable = true;
                }

                // The scroller receives the new total, the first new index, that capture's frame
                // number, and true. Example: going from 3 to 5 captures calls it with 5, 3 and the
                // frame number of capture 3.
                _SlimlineScroller.UpdateScrollerState(_CaptureList.Count,
                                                      originalCaptureListCount,
                                                      _CaptureList[originalCaptureListCount].FrameNumber,
                                                      true);

                // A single capture leaves the scroller's visibility as it was.
                if (_CaptureList.Count > 1)
                {
                    // make scroller visible
                    _SlimlineScroller.Visibility = Visibility.Visible;
                }

                // Here rendering happens before the controls update; the load handler uses the
                // opposite order.
                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
                UpdateAllActiveControls();
            }
        }
        #endregion
        /*******************************************************************************************/
        /* Save Image Button                                                                       */
        /*******************************************************************************************/
        #region Save Image Button
        private void OnSaveImageButtonClicked(object sender, MouseButtonEventArgs e)
        {
            // Saves one capture as a .t3f sequence file or a .tsf recording file. It uses the
            // scroller's display index when valid, otherwise the newest capture. Before the dialog
            // opens, two temperatures, the target distance and the target ID are overwritten on
            // that capture's own parameters. Because the capture is the list's object, these
            // changes stay even if the dialog is cancelled.
            TOF3DLibrary.TOFCapture capture = null;
            SaveFileDialog dlg = null;
            TOF3DLibrary.TOFFile tofFile = new TOF3DLibrary.TOFFile();
            string response = "";

            // Only the choice of capture happens under the lock; the dialog and the file writing
            // run after it is released.
            lock (_CaptureLock)
            {
                if (_CaptureList.Count <= 0)
                {
                    return;
                }

                if (_SlimlineScroller.IsDisplayIndexValid)
                {
                    capture = _CaptureList[_SlimlineScroller.DisplayIndex];
                }
                else
                {
                    capture = _CaptureList[_CaptureList.Count - 1];
                }
            }

            if (capture == null)
            {
                return;
            }

            capture.SensorParameters.Temperature7 = 99.9f;
            capture.SensorParameters.Temperature8 = 99.9f;
            capture.SensorParameters.TargetDistanceMM = 0;
            capture.SensorParameters.TargetID = 0;

            dlg = new SaveFileDialog();
            dlg.Filter = "TOF3D Data File (*.t3f)|*.t3f|TOF3D Calibration File (*.tsf)|*.tsf";
            dlg.DefaultExt = "t3f";
            dlg.AddExtension = true;
            dlg.OverwritePrompt = true;

            var dialogResult = dlg.ShowDialog();
            if (dialogResult == false)
            {
                return;
            }

            // The upper-cased copy is used only to test the extension; the file is written under
            // the name as typed.
            string fileName = dlg.FileName.ToUpper();

            if (fileName.EndsWith(".T3F"))
            {
                tofFile.WriteSequenceFile(dlg.FileName,
                                           capture,
                                           capture.SensorParameters,
                                           _DisplayParameters,
                                           ref response);
            }
            else if (fileName.EndsWith(".TSF"))
            {
                // Integration time and illumination power are rounded to int by Convert.ToInt32
                // before being passed.
                tofFile.WriteRecordingFile(capture,
                                           dlg.FileName,
                                           Convert.ToInt32(capture.SensorParameters.IntegrationTimeUsec),
                                           1000,
                                           1,
                                           100,
                                           Convert.ToInt32(capture.SensorParameters.IlluminationPowerControl));
            }
            else
            {
                // defaulting to .T3F
                tofFile.WriteSequenceFile(dlg.FileName,
                                           capture,
                                           capture.SensorParameters,
                                           _DisplayParameters,
                                           ref response);
            }

            // A non-empty capture description makes the scroller mark the shown item as a file
            // buffer and puts the description in the title.
            if (capture.CaptureDescription.Length > 0)
            {
                _SlimlineScroller.SetDisplayedItemAsFileBuffer();
                _ActiveImageTitle.SetTitleAsFileName(capture.CaptureDescription);
            }
        }
        #endregion

        /*******************************************************************************************/
        /* Load Image Button                                                                       */
        /*******************************************************************************************/
        #region Load Image Button
        private void OnLoadImageButtonClicked(object sender, MouseButtonEventArgs e)
        {
            // Opens one or more files. A file named PHASE1.BIN builds a capture from every raw
            // file in its folder; other .BIN files are skipped; everything else goes through
            // ReadAnyFile. Unlike drag-and-drop, ReadAnyFile gets fresh local parameter objects
            // here, so the window's _SensorParameters and _DisplayParameters are not passed to it.
            // The first file of a load into an empty list may also switch the source selector.
            OpenFileDialog dlg = null;
            TOF3DLibrary.TOFFile tofFile = new TOF3DLibrary.TOFFile();
            TOF3DLibrary.TOFParameters loadParameters = new TOF3DLibrary.TOFParameters();
            TOF3DLibrary.DisplayParameters loadDisplayParameters = new TOF3DLibrary.DisplayParameters();
            // The count before loading marks the first new capture for the scroller, and for the
            // check that anything was loaded.
            int originalCaptureListCount = _CaptureList.Count;

            dlg = new OpenFileDialog();
            dlg.DefaultExt = "t3f";
            dlg.Multiselect = true;

            var dialogResult = dlg.ShowDialog();
            if (dialogResult == false)
            {
                return;
            }


            for (int i = 0; i < dlg.FileNames.Length; i++)
            {
                // The path is upper-cased, so the name and extension tests ignore case.
                // ReadAnyFile still gets the original name.
                FileInfo info = new FileInfo(dlg.FileNames[i].ToUpper());
                if (info.Name == "PHASE1.BIN")
                {
                    BannerCapture capture = BannerCapture.ParseFromRawFiles(info.DirectoryName);
                    if (capture != null)
                    {
                        // Captures from raw files are always converted and put through the
                        // pipeline. The override transform is not applied to them.
                        capture.ComputeDCSToAmplitudeAndDistance();
                        ApplyTOFPipeline(capture);
                        capture.ComputeRawStatistics();

                        _CaptureList.Add(capture);
                    }
                }

                else if (!(info.Extension == ".BIN"))
                {
                    TOF3DLibrary.TOFCapture capture = null;
                    // The per-file start index makes the loop below process only the captures this
                    // file added.
                    int fileCaptureListCount = _CaptureList.Count;

                    tofFile.ReadAnyFile(dlg.FileNames[i], _CaptureList, loadParameters, loadDisplayParameters);

                    for (int a = fileCaptureListCount; a < _CaptureList.Count; ++a)
                    {
                        capture = _CaptureList[a];
                        if (capture.HasDCSFrames && (!capture.HasRawDataPackages))
                        {
                            capture.ComputeDCSToAmplitudeAndDistance();
                            ApplyTOFPipeline(capture);
                            capture.ComputeRawStatistics();
                        }


                        if (_IncomingOverridePointCloud)
                        {
                            if (_IncomingOverrideTransform.IsAssigned)
                            {
                                capture.TransformPointCloud(_IncomingOverrideTransform, false);
                                capture.TransformPointCloud(_IncomingOverrideTransform, true);
                            }
                        }
                    }
                }
            }

            if (_CaptureList.Count == originalCaptureListCount)
            {
                //no captures were loaded - get out
                return;
            }

            // Same scroller update as drag-and-drop, starting at the first capture added by this
            // load.
            _SlimlineScroller.UpdateScrollerState(_CaptureList.Count, originalCaptureListCount, _CaptureList[originalCaptureListCount].FrameNumber, true);

            if (_CaptureList.Count > 1)
            {
                // make scroller visible
                _SlimlineScroller.Visibility = Visibility.Visible;
            }

            if (_CaptureList.Count > 0)
            {
                _SaveImageButton.IsAvailable = true;
            }


            // if the first capture we got has depth package, we should default
            // the source to depth for the UI.
            if (originalCaptureListCount <= 0)
            {
                // This runs only when the list was empty before loading. Example: a first capture
                // with only corrected Zs sets index 0; one that also has raw amplitudes leaves the
                // selector unchanged.
                TOF3DLibrary.TOFCapture firstCapture = _CaptureList[0];

                bool containsDepth = firstCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) ||
                    firstCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES) ||
                    firstCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs);

                if (containsDepth)
                {
                    bool containsRaw = firstCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES) ||
                        firstCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES) ||
                        firstCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs);

                    if (!containsRaw)
                    {
                        _SourceSelectionComboBox.SelectedIndex = 0;
                    }
                }
            }

            // Controls are updated before re-rendering here.
            UpdateAllActiveControls();
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        /// <summary>
        /// Reads strength calibration values from T7_strengthcal.xml in the given folder, joined
        /// with a backslash. The children of the first StrengthCal element are parsed in order as
        /// floats into StrengthCalList, stopping at the list's length. Example: a 16-entry list
        /// with 20 children keeps the first 16; with 10 children, entries 10 to 15 keep their old
        /// values. Any load or parse failure is shown in a message box.
        /// </summary>
        private void LoadStrengthCalData(string calibrationPath)
        {
            if (_appSettingsVM == null)
            {
                System.Windows.MessageBox.Show("Cannot load strength calibration data due to app settings not ready.");
                return;
            }

            try
            {
                XmlDocument strengthXml = new XmlDocument();
                // With no XmlResolver, external resources that the document refers to are not
                // fetched while loading.
                strengthXml.XmlResolver = null;
                strengthXml.Load(calibrationPath + "\\T7_strengthcal.xml");

                XmlNodeList list = strengthXml.GetElementsByTagName("StrengthCal");
                int calBinCount = _appSettingsVM.StrengthCalList.Length;
                int i = 0;

                foreach (XmlNode xmlNodes in list)
                {
                    foreach (XmlNode strengthNode in xmlNodes.ChildNodes)
                    {
                        _appSettingsVM.StrengthCalList[i] = XmlConvert.ToSingle(strengthNode.InnerText);
                        i++;
                        if (i >= calBinCount) break;
                    }

                    // The outer break limits reading to the first StrengthCal element, even if the
                    // file has more.
                    break;
                }
            }
            catch (System.Exception exc)
            {
                System.Windows.MessageBox.Show(exc.ToString());
            }
        }
        #endregion

        /*******************************************************************************************/
        /* Capture Button                                                                          */
        /*******************************************************************************************/
        #region Capture Button
        // capture using current values loaded on slimline
        private void OnTriggerButtonClicked(object sender, MouseButtonEventArgs e)
        {
            // The manual trigger is sent only when a command port exists; otherwise the click does
            // nothing.
            if (_SensorCommandPort != null)
            {
                _SensorCommandPort.SendManualTrigger();
            }
        }
        #endregion

        /*******************************************************************************************/
        /* Selection Box Functions                                                                       */
        /*******************************************************************************************/
        #region Selection Box Functions
        private void _TriggerModeComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // This flag gates the selection handler. A selection change made when the drop-down
            // was never opened, as from code, sends no trigger command.
            TriggerModeDropDownOpened = true;
        }

        /// <summary>
        /// The port check comes before the flag is consumed, so with no port the flag stays set.
        /// Otherwise the flag is cleared and the item text is looked up in the trigger-mode map. A
        /// missing or null key throws, is caught, and nothing is sent. The new mode is stored and
        /// its controls refreshed only when SetTriggerMode returns true.
        /// </summary>
        private void _TriggerModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selection = "";
            int selectedIndex = 0;

            if (_SensorCommandPort == null)
                return;

            if (!TriggerModeDropDownOpened)
                return;

            TriggerModeDropDownOpened = false;

            if (_TriggerModeComboBox == null) return;
            if (_TriggerModeComboBox.SelectedItem == null) return;

            selection = _TriggerModeComboBox.SelectedItem as string;

            try
            {
                selectedIndex = _BannerSensorTriggerModeStringToInt[selection];
            }
            catch (Exception) { return; }

            _LastResponseEditBox.Text = "";
            if (_SensorCommandPort.SetTriggerMode(selectedIndex))
            {
                _SensorTriggerMode = selectedIndex;
                UpdateTriggerSpecificControls();
            }
        }

        /// <summary>
        /// Sends the selected index as the surface-find length and ignores indices above 10. There
        /// is no drop-down flag here, so selection changes made from code also send the command.
        /// </summary>
        private void _BackgroundSuppressionModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = 0;

            if (_BackgroundSuppressionModeComboBox == null) return;
            if (_BackgroundSuppressionModeComboBox.SelectedIndex > 10) return;
            if (_SensorCommandPort == null) return;

            try
            {
                selectedIndex = _BackgroundSuppressionModeComboBox.SelectedIndex;
            }
            catch (Exception) { return; }

            _LastResponseEditBox.Text = "";
            _SensorCommandPort.SetSurfaceFindLength(selectedIndex);
        }

        #region FlowROI ComboBoxMode / DiscreteOutputPolarity / OutputMode

        /// <summary>
        /// Sends the selected index as the flow ROI mode, with indices above 2 ignored, then
        /// refreshes the trigger-specific controls.
        /// </summary>
        private void _FlowRoiModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = 0;

            if (_FlowRoiModeComboBox == null) return;
            if (_FlowRoiModeComboBox.SelectedIndex > 2) return;
            if (_SensorCommandPort == null) return;

            try
            {
                selectedIndex = _FlowRoiModeComboBox.SelectedIndex;
            }
            catch (Exception) { return; }

            _LastResponseEditBox.Text = "";
            _SensorCommandPort.SetFlowRoiMode(selectedIndex);
            UpdateTriggerSpecificControls();
        }

        private void SensorSpatialFilterComboBox_DropDownOpened(object sender, EventArgs e)
        {
        }

        private void OutputModeComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Arms the output mode handler in the same way the trigger-mode flag does.
            OutputDropDownOpened = true;
        }

        /// <summary>
        /// The flag is checked and cleared before any other test, so a change with no port still
        /// uses up the flag. The item text is mapped through the output-mode dictionary; a failed
        /// lookup returns before any command.
        /// </summary>
        private void OnFrameOutputModeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!OutputDropDownOpened)
                return;

            OutputDropDownOpened = false;

            string selection = "";
            int selectedIndex = 0;

            if (_FrameOutputModeComboBox == null) return;
            if (_FrameOutputModeComboBox.SelectedItem == null) return;

            selection = _FrameOutputModeComboBox.SelectedItem as string;

            if (_SensorCommandPort == null)
                return;

            try
            {
                selectedIndex = _BannerSensorOutputModesStringToInt[selection];
            }
            catch (Exception)
            {
                return;
            }

            _LastResponseEditBox.Text = "";
            _SensorCommandPort.SetOutputMode(selectedIndex);
        }

        /// <summary>
        /// Sends the polarity index directly. A negative index (no selection) or a missing port
        /// returns before the response box is cleared.
        /// </summary>
        private void OnDiscreteOutputPolarityComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = -1;

            if (_DiscreteOutputPolarityComboBox == null) return;
            if (_DiscreteOutputPolarityComboBox.SelectedItem == null) return;

            selectedIndex = _DiscreteOutputPolarityComboBox.SelectedIndex;

            if (selectedIndex < 0)
                return;

            if (_SensorCommandPort == null)
                return;

            _LastResponseEditBox.Text = "";
            _SensorCommandPort.SetDiscreteOutputPolarity(selectedIndex);
        }
        #endregion

        /// <summary>
        /// Only sets DutyCycleDropDownOpened; no other handler in this file reads it.
        /// </summary>
        private void _DutyCycleComboBox_DropDownOpened(object sender, EventArgs e)
        {
            DutyCycleDropDownOpened = true;
        }
        #endregion #region Selection Box Functions
    }
}

/*
 * Switches the main window between 2D image views and 3D volume views when a selection tab is
 * clicked, and handles the toolbar toggles and the sensor parameter sliders and edit boxes. A tab
 * click goes through OnSelectionTabMouseDown and OverrideImageSelection into SelectionTabChanged,
 * which sets _RenderSelection and _ValueSelection, swaps the display grids and redefines the
 * shared zoom slider; the old and new render selections are then handed to UpdateSelectedView
 * before an optional re-render. Most toggle handlers flip a selector's state, copy it into
 * _DisplayParameters or a show-ROI flag, and call ReRenderTOFCapture. Sliders only mirror their
 * value into an edit box while moving, and push the value to the sensor when the drag completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Media3D;

using TOF3DLibrary;
using Microsoft.Win32;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Maps a tab to a render and value selection. The seven 2D tabs share one layout with a
        /// zoom range of 0 to 39 and restore _2DZoomSliderValue. The two 3D tabs (cloud and
        /// surface) hide the 2D grid, close and disable the 2D-only expanders, and use a zoom range
        /// of -10000 to 10000 tied to the camera's Z position. A non-null tab that matches no
        /// branch only updates the source selection panel at the end. Nothing is rendered here;
        /// callers re-render afterwards.
        /// </summary>
        private void SelectionTabChanged(SelectionTab newSelectionTab)
        {
            // A null tab arises when a sender is not a SelectionTab, because of the "as" cast in
            // OnSelectionTabMouseDown. Returning here also skips the source selection panel update
            // below.
            if (newSelectionTab == null)
            {
                return;
            }
            if (newSelectionTab == _SelectionTabDCS0)
            {
                // Hides the 3D volume grid before the 2D grid is shown further down, and
                // re-enables the expanders that the 3D branches disable and close.
                _VolumeDisplayGrid.Visibility = System.Windows.Visibility.Hidden;
                _CursorStatistics2Expander.IsEnabled = true;
                _LineProfileExpander.IsEnabled = true;
                _TopographyExpander.IsEnabled = true;
                _RenderSelection = RenderSelectionType.RENDER_DCS_0;
                _ValueSelection = ValueSelectionType.DCS_0;
                // Reinitializes the cursor profile trend with _CursorProfileSamples each time a
                // tab is selected, even when the value type is unchanged.
                _CursorProfileTrend.Initialize(_CursorProfileSamples, true);
                _2DDisplayGrid.Visibility = System.Windows.Visibility.Visible;
                // The heat map colour selector stays hidden for the DCS and amplitude tabs. It is
                // shown for the distance, Z and both 3D tabs.
                _HeatMapColorSelector2D.Visibility = System.Windows.Visibility.Hidden;
                // constrain and reset image view zoom slider settings
                _ImageViewZoomSliderReDefining = true;
                // Setting Minimum, Maximum or Value on a WPF slider can coerce the value and raise
                // ValueChanged. For that reason _ImageViewZoomSliderReDefining stays true across
                // all of these assignments and the UpdateZoomValue call, and is cleared last.
                _ImageViewZoomSlider.Minimum = 0.0;
                // A range of 0 to 39 with SmallChange 1 gives 40 integer zoom steps. A LargeChange
                // of 5 jumps five of them at a time.
                _ImageViewZoomSlider.Maximum = 39.0;
                _ImageViewZoomSlider.SmallChange = 1;
                _ImageViewZoomSlider.LargeChange = 5; // SmallChange * 5
                // Restoring _2DZoomSliderValue keeps the 2D zoom the same across 2D tab switches.
                // Convert.ToInt32 rounds half to even, so 12.5 becomes 12 and 13.5 becomes 14
                // before UpdateZoomValue sees it.
                _ImageViewZoomSlider.Value = _2DZoomSliderValue;
                UpdateZoomValue(Convert.ToInt32(_2DZoomSliderValue));
                _ImageViewZoomSliderReDefining = false;
            }
            else if (newSelectionTab == _SelectionTabDCS90)
            {
                // Identical to the DCS 0 branch except for the render and value selection.
                _VolumeDisplayGrid.Visibility = System.Windows.Visibility.Hidden;
                _CursorStatistics2Expander.IsEnabled = true;
                _LineProfileExpander.IsEnabled = true;
                _TopographyExpander.IsEnabled = true;
                _RenderSelection = RenderSelectionType.RENDER_DCS_90;
                _ValueSelection = ValueSelectionType.DCS_90;
                _CursorProfileTrend.Initialize(_CursorProfileSamples, true);
                _2DDisplayGrid.Visibility = System.Windows.Visibility.Visible;
                _HeatMapColorSelector2D.Visibility = System.Windows.Visibility.Hidden;
                // constrain and reset image view zoom slider settings
                _ImageViewZoomSliderReDefining = true;
                _ImageViewZoomSlider.Minimum = 0.0;
                _ImageViewZoomSlider.Maximum = 39.0;
                _ImageViewZoomSlider.SmallChange = 1;
                _ImageViewZoomSlider.LargeChange = 5; // SmallChange * 5
                _ImageViewZoomSlider.Value = _2DZoomSliderValue;
                UpdateZoomValue(Convert.ToInt32(_2DZoomSliderValue));
                _ImageViewZoomSliderReDefining = false;
            }
            else if (newSelectionTab == _SelectionTabDCS180)
            {
                // Identical to the DCS 0 branch except for the render and value selection.
                _VolumeDisplayGrid.Visibility = System.Windows.Visibility.Hidden;
                _CursorStatistics2Expander.IsEnabled = true;
                _LineProfileExpander.IsEnabled = true;
                _TopographyExpander.IsEnabled = true;
                _RenderSelection = RenderSelectionType.RENDER_DCS_180;
                _ValueSelection = ValueSelectionType.DCS_180;
                _CursorProfileTrend.Initialize(_CursorProfileSamples, true);
                _2DDisplayGrid.Visibility = System.Windows.Visibility.Visible;
                _HeatMapColorSelector2D.Visibility = System.Windows.Visibility.Hidden;
                // constrain and reset image view zoom slider settings
                _ImageViewZoomSliderReDefining = true;
                _ImageViewZoomSlider.Minimum = 0.0;
                _ImageViewZoomSlider.Maximum = 39.0;
                _ImageViewZoomSlider.SmallChange = 1;
                _ImageViewZoomSlider.LargeChange = 5; // SmallChange * 5
                _ImageViewZoomSlider.Value = _2DZoomSliderValue;
                UpdateZoomValue(Convert.ToInt32(_2DZoomSliderValue));
                _ImageViewZoomSliderReDefining = false;
            }
            else if (newSelectionTab == _SelectionTabDCS270)
            {
                // Identical to the DCS 0 branch except for the render and value selection.
                _VolumeDisplayGrid.Visibility = System.Windows.Visibility.Hidden;
                _CursorStatistics2Expander.IsEnabled = true;
                _LineProfileExpander.IsEnabled = true;
                _TopographyExpander.IsEnabled = true;
                _RenderSelection = RenderSelectionType.RENDER_DCS_270;
                _ValueSelection = ValueSelectionType.DCS_270;
                _CursorProfileTrend.Initialize(_CursorProfileSamples, true);
                _2DDisplayGrid.Visibility = System.Windows.Visibility.Visible;
                _HeatMapColorSelector2D.Visibility = System.Windows.Visibility.Hidden;
                // constrain and reset image view zoom slider settings
                _ImageViewZoomSliderReDefining = true;
                _ImageViewZoomSlider.Minimum = 0.0;
                _ImageViewZoomSlider.Maximum = 39.0;
                _ImageViewZoomSlider.SmallChange = 1;
                _ImageViewZoomSlider.LargeChange = 5; // SmallChange * 5
                _ImageViewZoomSlider.Value = _2DZoomSliderValue;
                UpdateZoomValue(Convert.ToInt32(_2DZoomSliderValue));
                _ImageViewZoomSliderReDefining = false;
            }
            else if (newSelectionTab == _SelectionTabAmplitude)
            {
                // Identical to the DCS 0 branch except for the render and value selection.
                _VolumeDisplayGrid.Visibility = System.Windows.Visibility.Hidden;
                _CursorStatistics2Expander.IsEnabled = true;
                _LineProfileExpander.IsEnabled = true;
                _TopographyExpander.IsEnabled = true;
                _RenderSelection = RenderSelectionType.RENDER_AMPLITUDE;
                _ValueSelection = ValueSelectionType.AMPLITUDE;
                _CursorProfileTrend.Initialize(_CursorProfileSamples, true);
                _2DDisplayGrid.Visibility = System.Windows.Visibility.Visible;
                _HeatMapColorSelector2D.Visibility = System.Windows.Visibility.Hidden;
                // constrain and reset image view zoom slider settings
                _ImageViewZoomSliderReDefining = true;
                _ImageViewZoomSlider.Minimum = 0.0;
                _ImageViewZoomSlider.Maximum = 39.0;
                _ImageViewZoomSlider.SmallChange = 1;
                _ImageViewZoomSlider.LargeChange = 5; // SmallChange * 5
                _ImageViewZoomSlider.Value = _2DZoomSliderValue;
                UpdateZoomValue(Convert.ToInt32(_2DZoomSliderValue));
                _ImageViewZoomSliderReDefining = false;
            }
            else if (newSelectionTab == _SelectionTabDistance)
            {
                // Same layout as the DCS branches, but radial distance is shown with the heat map
                // colour selector visible.
                _VolumeDisplayGrid.Visibility = System.Windows.Visibility.Hidden;
                _CursorStatistics2Expander.IsEnabled = true;
                _LineProfileExpander.IsEnabled = true;
                _TopographyExpander.IsEnabled = true;
                _RenderSelection = RenderSelectionType.RENDER_DISTANCE_RADIAL;
                _ValueSelection = ValueSelectionType.DISTANCE_RADIAL;
                _CursorProfileTrend.Initialize(_CursorProfileSamples, true);
                _2DDisplayGrid.Visibility = System.Windows.Visibility.Visible;
                _HeatMapColorSelector2D.Visibility = System.Windows.Visibility.Visible;
                // constrain and reset image view zoom slider settings
                _ImageViewZoomSliderReDefining = true;
                _ImageViewZoomSlider.Minimum = 0.0;
                _ImageViewZoomSlider.Maximum = 39.0;
                _ImageViewZoomSlider.SmallChange = 1;
                _ImageViewZoomSlider.LargeChange = 5; // SmallChange * 5
                _ImageViewZoomSlider.Value = _2DZoomSliderValue;
                UpdateZoomValue(Convert.ToInt32(_2DZoomSliderValue));
                _ImageViewZoomSliderReDefining = false;
            }
            else if (newSelectionTab == _SelectionTabZ)
            {
                // The render selection is RENDER_DISTANCE_Z, while the value read under the cursor
                // is POINT_Z. The heat map selector is visible here too.
                _VolumeDisplayGrid.Visibility = System.Windows.Visibility.Hidden;
                _CursorStatistics2Expander.IsEnabled = true;
                _LineProfileExpander.IsEnabled = true;
                _TopographyExpander.IsEnabled = true;
                _RenderSelection = RenderSelectionType.RENDER_DISTANCE_Z;
                _ValueSelection = ValueSelectionType.POINT_Z;
                _CursorProfileTrend.Initialize(_CursorProfileSamples, true);
                _2DDisplayGrid.Visibility = System.Windows.Visibility.Visible;
                _HeatMapColorSelector2D.Visibility = System.Windows.Visibility.Visible;
                // constrain and reset image view zoom slider settings
                _ImageViewZoomSliderReDefining = true;
                _ImageViewZoomSlider.Minimum = 0.0;
                _ImageViewZoomSlider.Maximum = 39.0;
                _ImageViewZoomSlider.SmallChange = 1;
                _ImageViewZoomSlider.LargeChange = 5; // SmallChange * 5
                _ImageViewZoomSlider.Value = _2DZoomSliderValue;
                UpdateZoomValue(Convert.ToInt32(_2DZoomSliderValue));
                _ImageViewZoomSliderReDefining = false;
            }
            else if (newSelectionTab == _SelectionTabCloud)
            {
                // Hides the 2D grid first. The expanders are closed as well as disabled, and the
                // 2D branches only re-enable them, so they come back closed when the user returns
                // to a 2D tab.
                _2DDisplayGrid.Visibility = System.Windows.Visibility.Hidden;
                _CursorStatistics2Expander.IsExpanded = false;
                _LineProfileExpander.IsExpanded = false;
                _TopographyExpander.IsExpanded = false;
                _CursorStatistics2Expander.IsEnabled = false;
                _LineProfileExpander.IsEnabled = false;
                _TopographyExpander.IsEnabled = false;
                _RenderSelection = RenderSelectionType.RENDER_VOLUME_POINT_CLOUD;
                // NONE means no per-pixel value type applies while a volume is displayed.
                _ValueSelection = ValueSelectionType.NONE;
                _VolumeDisplayGrid.Visibility = System.Windows.Visibility.Visible;
                _HeatMapColorSelector2D.Visibility = System.Windows.Visibility.Visible;
                // The 3D zoom is taken from the camera's current Z position rather than from a
                // stored slider value. For example, a camera Z of 2500.6 gives 2501.
                _3DZoomSliderValue = Convert.ToInt32(_3DPerspectiveCamera.Position.Z);
                // constrain and reset image view zoom slider settings
                _ImageViewZoomSliderReDefining = true;
                // The 3D zoom range spans -10000 to 10000 in steps of 100. A LargeChange of 500
                // equals five small steps.
                _ImageViewZoomSlider.Minimum = -10000;
                _ImageViewZoomSlider.Maximum = 10000;
                _ImageViewZoomSlider.SmallChange = 100;
                _ImageViewZoomSlider.LargeChange = 500; // SmallChange * 5
                _ImageViewZoomSlider.Value = _3DZoomSliderValue;
                // Applies the rounded camera Z to the viewport while the redefinition flag is
                // still set.
                ZoomVolumeViewPortInZ(_3DZoomSliderValue);
                _ImageViewZoomSliderReDefining = false;
            }
            else if (newSelectionTab == _SelectionTabSurface)
            {
                // Identical to the point cloud branch except that the render selection is
                // RENDER_VOLUME_SURFACE.
                _2DDisplayGrid.Visibility = System.Windows.Visibility.Hidden;
                _CursorStatistics2Expander.IsExpanded = false;
                _LineProfileExpander.IsExpanded = false;
                _TopographyExpander.IsExpanded = false;
                _CursorStatistics2Expander.IsEnabled = false;
                _LineProfileExpander.IsEnabled = false;
                _TopographyExpander.IsEnabled = false;
                _RenderSelection = RenderSelectionType.RENDER_VOLUME_SURFACE;
                _ValueSelection = ValueSelectionType.NONE;
                _VolumeDisplayGrid.Visibility = System.Windows.Visibility.Visible;
                _HeatMapColorSelector2D.Visibility = System.Windows.Visibility.Visible;
                _3DZoomSliderValue = Convert.ToInt32(_3DPerspectiveCamera.Position.Z);
                // constrain and reset image view zoom slider settings
                _ImageViewZoomSliderReDefining = true;
                _ImageViewZoomSlider.Minimum = -10000;
                _ImageViewZoomSlider.Maximum = 10000;
                _ImageViewZoomSlider.SmallChange = 100;
                _ImageViewZoomSlider.LargeChange = 500; // SmallChange * 5
                _ImageViewZoomSlider.Value = _3DZoomSliderValue;
                ZoomVolumeViewPortInZ(_3DZoomSliderValue);
                _ImageViewZoomSliderReDefining = false;
            }

            // Runs for every non-null tab, including one that matched no branch. The source combo
            // box is hidden only in CUSTOMER display mode.
            _SourceSelectionStackPanel.Visibility = Visibility.Visible;
            if (_UserDisplayMode != UserDisplayMode.CUSTOMER)
            {
                _SourceSelectionComboBox.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _SourceSelectionComboBox.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Saves the current render selection before SelectionTabChanged overwrites it, because
        /// UpdateSelectedView needs both the old and the new selection. Passing reRenderCapture as
        /// false switches the view without drawing the capture again.
        /// </summary>
        private void OverrideImageSelection(SelectionTab targetSelectionTab, bool reRenderCapture)
        {
            RenderSelectionType oldRenderSelectionType = _RenderSelection;
            // Changing the SelectionTab allows for Rendering alternate image data
            SelectionTabChanged(targetSelectionTab);

            UpdateSelectedView(oldRenderSelectionType, _RenderSelection, false);

            if (reRenderCapture == true)
            {
                // For the background and motion-over-background sources, the background and
                // foreground 3D models are removed from _Model3DGroup and the displayed capture is
                // rendered from scratch. Every other source takes the ReRenderTOFCapture path.
                if ((_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_BACKGROUND) ||
                    (_DataSourceSelection == DataSourceSelectionType.DATA_SOURCE_MOTION_OVER_BACKGROUND))
                {
                    // The model fields are passed by ref, so Remove3dModelFromGroup can replace
                    // the field itself and not only its contents.
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _BackgroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _ForegroundGeometryModel3D);
                    RenderTOFCapture(GetDisplayedCapture(), _DisplayParameters, _RenderSelection, _ValueSelection);
                }
                else
                {
                    ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
                }
            }
        }
        private void OnSelectionTabMouseDown(object sender, MouseButtonEventArgs e)
        {
            // If the sender is not a SelectionTab, SelectionTabChanged returns at once.
            // UpdateSelectedView and the re-render still run, using the unchanged selection.
            OverrideImageSelection(sender as SelectionTab, true);
        }
        private void OnApplicationClipMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles exterior clipping on the control, mirrors the new state into
            // _ApplicationClip3DExtents, and redraws with the current selections.
            _ApplicationClipUserControl.ClipExterior = !(_ApplicationClipUserControl.ClipExterior);
            _ApplicationClip3DExtents = _ApplicationClipUserControl.ClipExterior;
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        private void OnApplicationROIMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Flips the ROI toggle first; every branch below reads the new ShowROI value.
            _ApplicationROIUserControl.ShowROI = !(_ApplicationROIUserControl.ShowROI);
            // With no displayed application config, all four show-ROI flags take the new value and
            // the method returns without touching the canvas or re-rendering.
            if (_DisplayedApplicationConfig == null)
            {
                // no specific application setup available, so toggle all rois
                _DatumsShowROIs = _ApplicationROIUserControl.ShowROI ;
                _FlowShowROIs = _ApplicationROIUserControl.ShowROI;
                _BinFillShowROIs = _ApplicationROIUserControl.ShowROI;
                _TeachLocateShowROIs = _ApplicationROIUserControl.ShowROI; 
                return;
            }
            // Each enabled application is handled in turn: bin fill, flow, teach locate, then
            // datums. All of them receive the same ShowROI value, so the shared
            // _2DApplicationROIsCanvas ends up with one consistent visibility even when several
            // are enabled.
            if (_DisplayedApplicationConfig.IsSingleBinFillEnabled == true)
            {
                _BinFillShowROIs = _ApplicationROIUserControl.ShowROI;

                if (_BinFillShowROIs == true)
                {
                    // Draws the 2D bin fill ROI before the canvas is made visible.
                    Render2DBinFillROI();
                    _2DApplicationROIsCanvas.Visibility = Visibility.Visible;
                }
                else
                {
                    _2DApplicationROIsCanvas.Visibility = Visibility.Hidden;
                }
                // These refresh flags are set whether the ROIs are being shown or hidden, so the
                // 3D bin fill models are rebuilt in both cases.
                _BinFillVolume3DRefresh = true;
                _BinFillLiveTopFrame3DRefresh = true;
                _BinFillLiveLevel3DRefresh = true;
            }
            if (_DisplayedApplicationConfig.IsBulkFlowEnabled == true)
            {
                _FlowShowROIs = _ApplicationROIUserControl.ShowROI;
                if (_FlowShowROIs == true)
                {
                    // Draws the 2D flow ROI before the canvas is made visible.
                    Render2DFlowROI();
                    _2DApplicationROIsCanvas.Visibility = Visibility.Visible;
                }
                else
                {
                    _2DApplicationROIsCanvas.Visibility = Visibility.Hidden;
                }
                // Marks the conveyor belt 3D model for refresh in both the show and hide cases.
                _ConveyorBelt3D.Refresh = true;
            }
            if (_DisplayedApplicationConfig.IsBinTeachLocateEnabled == true)
            {
                _TeachLocateShowROIs = _ApplicationROIUserControl.ShowROI;
                // Unlike bin fill and flow, teach locate draws no 2D ROI here; it only toggles the
                // canvas and sets its 3D refresh flag.
                if (_TeachLocateShowROIs == true)
                {
                    _2DApplicationROIsCanvas.Visibility = Visibility.Visible;
                }
                else
                {
                    _2DApplicationROIsCanvas.Visibility = Visibility.Hidden;
                }
                _TeachLocateROI3DRefresh = true;
            }
            // Datums and 3D masks share the single _DatumsShowROIs flag. Hiding uses Collapsed
            // rather than the Hidden value used for the canvas.
            if (_DisplayedApplicationConfig.IsDatumsEnabled == true ||
                _DisplayedApplicationConfig.Is3DMasksEnabled == true)
            {
                _DatumsShowROIs = _ApplicationROIUserControl.ShowROI; 
                if (_DatumsShowROIs == true)
                {
                    SetDatumROIVisibility(System.Windows.Visibility.Visible);
                }
                else
                {
                    SetDatumROIVisibility(System.Windows.Visibility.Collapsed);
                }
                _Datums3DRefresh = true;
            }
            // A single re-render covers every application handled above. It is reached only when
            // an application config exists.
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        /// <summary>
        /// Resets both rotation angles and the pan offset to zero and moves the camera to (0, 0,
        /// DEFAULT_3D_CAMERA_POSITION_Z). It then syncs the zoom slider to that Z and applies the
        /// zoom explicitly.
        /// </summary>
        private void On3DResetViewSelectorMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_3DResetViewSelector != null)
            {
                XRotater.Angle = 0;
                YRotater.Angle = 0;
                _3DVisualTranslate.OffsetX = 0;
                _3DVisualTranslate.OffsetY = 0;
                _3DPerspectiveCamera.Position = new Point3D(0, 0, DEFAULT_3D_CAMERA_POSITION_Z);
                _3DZoomSliderValue = Convert.ToInt32(_3DPerspectiveCamera.Position.Z);
                _ImageViewZoomSlider.Value = _3DZoomSliderValue;
                ZoomVolumeViewPortInZ(_3DZoomSliderValue);

                // indicate to inner workings to reset zoom method for 3D images
                _3DResetViewSelector.ResetState = true;
             }
        }
        private void On3DShowCameraSelectorMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_3DShowCameraSelector != null)
            {
                // Advances the selector to its next state and copies that state into Show3DCamera,
                // so the redraw includes or omits the camera.
                _3DShowCameraSelector.AdvanceSelectionState();
                _DisplayParameters.Show3DCamera = _3DShowCameraSelector.SelectionState;
                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
            }
        }
        private void OnCrossHairSelectorMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Chooses the action from the selector's IsSelected value before acting. No re-render
            // is made here.
            if (_CrossHairSelector != null)
            {
                if (_CrossHairSelector.IsSelected == true)
                {
                    HideImageCenterCrosshairs();
                }
                else
                {
                    ShowImageCenterCrosshairs();
                }
            }
        }
        private void OnBubbleLevelSelectorMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Chooses the action from the selector's IsSelected value before acting. No re-render
            // is made here.
            if (_BubbleLevelSelector != null)
            {
                if (_BubbleLevelSelector.IsSelected == true)
                {
                    HideLevelIndicators();
                }
                else
                {
                    ShowLevelIndicators();
                }
            }
        }
        private void On2DFlipModeHorizontalSelectorMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_2DFlipModeHorizontalSelector != null)
            {
                // Any mode other than HORIZONTAL_NORMAL is switched back to HORIZONTAL_NORMAL. The
                // boolean sent to the renderer is true only for HORIZONTAL_FLIPPED.
                if (_2DFlipModeHorizontalSelector.FlipMode == FlipModeSelectorUserControl.FlipModeType.HORIZONTAL_NORMAL)
                {
                    _2DFlipModeHorizontalSelector.FlipMode = FlipModeSelectorUserControl.FlipModeType.HORIZONTAL_FLIPPED;
                }
                else
                {
                    _2DFlipModeHorizontalSelector.FlipMode = FlipModeSelectorUserControl.FlipModeType.HORIZONTAL_NORMAL;
                }
                _DisplayParameters.HorizontalFlip = (_2DFlipModeHorizontalSelector.FlipMode == FlipModeSelectorUserControl.FlipModeType.HORIZONTAL_FLIPPED);
                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
            }
        }
        private void On2DFlipModeVerticalSelectorMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_2DFlipModeVerticalSelector != null)
            {
                // Any mode other than VERTICAL_NORMAL is switched back to VERTICAL_NORMAL.
                // VerticalFlip is true only for VERTICAL_FLIPPED.
                if (_2DFlipModeVerticalSelector.FlipMode == FlipModeSelectorUserControl.FlipModeType.VERTICAL_NORMAL)
                {
                    _2DFlipModeVerticalSelector.FlipMode = FlipModeSelectorUserControl.FlipModeType.VERTICAL_FLIPPED;
                }
                else
                {
                    _2DFlipModeVerticalSelector.FlipMode = FlipModeSelectorUserControl.FlipModeType.VERTICAL_NORMAL; ;
                }
                _DisplayParameters.VerticalFlip = (_2DFlipModeVerticalSelector.FlipMode == FlipModeSelectorUserControl.FlipModeType.VERTICAL_FLIPPED);
                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
            }
        }

        private void OnDecimationLevelSelectorCursorDown(object sender, MouseButtonEventArgs e)
        {
            if (_DecimationSelector != null)
            {
                // Steps the selector to its next decimation level and passes that level to the
                // renderer through _DisplayParameters.
                _DecimationSelector.AdvanceDecimationLevel();
                _DisplayParameters.DecimationLevel = _DecimationSelector.DecimationLevel;
                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
            }
        }

        /// <summary>
        /// Runs continuously while a slider moves and only updates the paired edit box; nothing is
        /// sent to the sensor until the drag completes. The integer sliders round half to even, so
        /// 48.5 shows as 48 and 49.5 as 50. The rest show the raw double in e.NewValue. An
        /// unmatched sender is ignored.
        /// </summary>
        private void OnParameterSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender == _IlluminationPowerPercentSlider)
            {
                _IlluminationPowerPercentEditBox.Text = Convert.ToInt32(_IlluminationPowerPercentSlider.Value).ToString();
                return;
            }
            if (sender == _TriggerDelaySlider)
            {
                _TriggerDelayEditBox.Text = Convert.ToInt32(_TriggerDelaySlider.Value).ToString();
                return;
            }
            if (sender == _IlluminationPreHeatSlider)
            {
                _IlluminationPreHeatEditBox.Text = Convert.ToInt32(_IlluminationPreHeatSlider.Value).ToString();
                return;
            }
            if (sender == _IlluminationPreMixSlider)
            {
                _IlluminationPreMixEditBox.Text = Convert.ToInt32(_IlluminationPreMixSlider.Value).ToString();
                return;
            }
            if (sender == _IlluminationPOTSlider)
            {
                _IlluminationPOTEditBox.Text = Convert.ToInt32(_IlluminationPOTSlider.Value).ToString();
                return;
            }
            if (sender == _IlluminationDACSlider)
            {
                _IlluminationDACEditBox.Text = Convert.ToInt32(_IlluminationDACSlider.Value).ToString();
                return;
            }
            if (sender == _IlluminationPowerSlider)
            {
                _IlluminationPowEditBox.Text = Convert.ToInt32(_IlluminationPowerSlider.Value).ToString();
                return;
            }
            if (sender == _GainModeSlider)
            {
                // The gain mode shows the unrounded NewValue here, but is rounded when the drag
                // completes.
                _GainModeEditBox.Text = e.NewValue.ToString();
                return;
            }
            if (sender == _FocalLengthSlider)
            {
                _FocalLengthEditBox.Text = e.NewValue.ToString();
                return;
            }
            if (sender == _PixelPitchXSlider)
            {
                _PixelPitchXEditBox.Text = e.NewValue.ToString();
                return;
            }
            if (sender == _PixelPitchYSlider)
            {
                _PixelPitchYEditBox.Text = e.NewValue.ToString();
                return;
            }
            if (sender == _PitchDegreesSlider)
            {
                _PitchDegreesTextBox.Text = e.NewValue.ToString();
                return;
            }
            if (sender == _RollDegreesSlider)
            {
                _RollDegreesTextBox.Text = e.NewValue.ToString();
                return;
            }
            if (sender == _YawDegreesSlider)
            {
                _YawDegreesTextBox.Text = e.NewValue.ToString();
                return;
            }
        }
        /// <summary>
        /// A sender that is not a Slider throws. A slider bound to a CInputData sends itself and
        /// returns early, which skips the named-slider checks and leaves e.Handled unchanged. Every
        /// other slider rewrites its edit box with the final value and calls its own send method.
        /// </summary>
        private void OnParameterSliderDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            Slider slider = sender as Slider;
            if (slider == null)
            {
                throw new Exception("Wrong slider control");
            }
            CInputData inputData = slider.DataContext as CInputData;
            if (inputData != null)
            {
                inputData.SendToSensor();
                return;
            }

            if (sender == _IlluminationPowerPercentSlider)
            {
                _IlluminationPowerPercentEditBox.Text = Convert.ToInt32(_IlluminationPowerPercentSlider.Value).ToString();
                // The illumination power percent slider's value is sent through
                // SendIntegrationTime.
                SendIntegrationTime();
            }
            else if (sender == _TriggerDelaySlider)
            {
                _TriggerDelayEditBox.Text = Convert.ToInt32(_TriggerDelaySlider.Value).ToString();
                SendTriggerDelay();
            }
            else if (sender == _IlluminationPreHeatSlider)
            {
                _IlluminationPreHeatEditBox.Text = Convert.ToInt32(_IlluminationPreHeatSlider.Value).ToString();
                SendIlluminationPreHeat();
            }
            else if (sender == _IlluminationPreMixSlider)
            {
                _IlluminationPreMixEditBox.Text = Convert.ToInt32(_IlluminationPreMixSlider.Value).ToString();
                SendIlluminationPreMix();
            }
            else if (sender == _IlluminationPOTSlider)
            {
                _IlluminationPOTEditBox.Text = Convert.ToInt32(_IlluminationPOTSlider.Value).ToString();
                SendIlluminationPOT();
            }
            else if (sender == _IlluminationDACSlider)
            {
                _IlluminationDACEditBox.Text = Convert.ToInt32(_IlluminationDACSlider.Value).ToString();
                SendIlluminationDAC();
            }
            else if (sender == _IlluminationPowerSlider)
            {
                _IlluminationPowEditBox.Text = Convert.ToInt32(_IlluminationPowerSlider.Value).ToString();
                SendIlluminationPower();
            }
            else if (sender == _GainModeSlider)
            {
                // Gain mode is rounded to an integer here, unlike in
                // OnParameterSliderValueChanged.
                _GainModeEditBox.Text = Convert.ToInt32(_GainModeSlider.Value).ToString();
                SendGainMode();
            }
            else if (sender == _FocalLengthSlider)
            {
                // From here on, sliders write the unrounded double to their edit boxes before
                // sending.
                _FocalLengthEditBox.Text = slider.Value.ToString();
                SendFocalLength();
            }
            else if (sender == _PixelPitchXSlider)
            {
                _PixelPitchXEditBox.Text = slider.Value.ToString();
                SendPixelPitchX();
            }
            else if (sender == _PixelPitchYSlider)
            {
                _PixelPitchYEditBox.Text = slider.Value.ToString();
                SendPixelPitchY();
            }
            else if (sender == _PitchDegreesSlider)
            {
                _PitchDegreesTextBox.Text = slider.Value.ToString();
                SendPitchDegrees();
            }
            else if (sender == _RollDegreesSlider)
            {
                _RollDegreesTextBox.Text = slider.Value.ToString();
                SendRollDegrees();
            }
            else if (sender == _YawDegreesSlider)
            {
                _YawDegreesTextBox.Text = slider.Value.ToString();
                SendYawDegrees();
            }
            // Reached by any Slider without a CInputData context, matched or not.
            e.Handled = true;
        }

        private void OnParameterEditBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Remembers the last edit box to take focus. It is not cleared in these handlers.
            _FocusedControl = sender;
        }
        private void OnParameterEditBoxChanged(object sender, TextChangedEventArgs e)
        {
            // Before any edit box has taken focus, text changes do not set _FocusedControlChanged.
            // Afterwards, every text change does, including the text the slider handlers above
            // write.
            if (_FocusedControl != null)
            {
                _FocusedControlChanged = true;
            }
        }
    }
}

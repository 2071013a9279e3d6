/*
 * Builds the 3D volume scene for the main window, handles mouse rotation, panning and viewport
 * snapshots, and runs the device backup and restore panel. RenderVolumeImage first aligns the
 * camera with the capture's transform. It then swaps the data-source models held in _Model3DGroup,
 * refreshes the overlays, the sensor model and the back wall, and finally hands the group to the
 * viewport. ClearAll3DRenderings follows the same tail but drops every data model and turns the
 * ROI overlays off. The mouse handlers share a capture point, a drag flag and a MouseAction state
 * that the button-down handlers set and the button-up handlers reset. BackupRestoreInitializer
 * must run before the panel is used, because it wires the panel's browse, start and abort
 * handlers.
 */
using System.Windows.Media.Media3D;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Collections.Generic;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Media.TextFormatting;
using TOF3DLibrary;
using System.Xml.XPath;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds the scene from one capture. The switch first removes every model the chosen
        /// source does not use, then renders the ones it does into reused GeometryModel3D fields,
        /// adding each to the group only if it is not already a child. After the switch, ROI,
        /// bin-fill, flow and datum overlays, the sensor model and the back wall are refreshed, in
        /// that order.
        /// </summary>
        private void RenderVolumeImage(
            TOFCapture tofCapture, 
            DisplayParameters displayParameters, 
            DataSourceSelectionType dataSourceSelection,
            bool showPointCloud)
        {
            // Runs before any geometry is built, so that the camera already matches this capture's
            // transform when the new models appear.
            SynchCameraRenderingToCaptureTransform(tofCapture);

            // Perform data source specific data rendering.
            switch (dataSourceSelection)
            {
                // Live raw data: the foreground model is created once and then reused across
                // frames, and each call renders the capture into it with both render flags false.
                case DataSourceSelectionType.DATA_SOURCE_LIVE_RAW:
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _BackgroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _MutableShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _SafeDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _WarningDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DangerDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionFloorGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionBarrierGeometryModel3D);

                    // The foreground field may have been cleared by an earlier source switch, so
                    // it is recreated here before rendering into it.
                    if (_ForegroundGeometryModel3D == null)
                    {
                        _ForegroundGeometryModel3D = new GeometryModel3D();
                    }

                    if (showPointCloud)
                    {
                        RenderPointCloud(tofCapture, displayParameters, false, false, _ForegroundGeometryModel3D);
                    }
                    else
                    {
                        RenderTexturedCartesianMesh(tofCapture, displayParameters, false, false, _ForegroundGeometryModel3D);
                    }

                    // The IndexOf guard keeps a reused model from being added to the group a
                    // second time on every frame.
                    if (_Model3DGroup.Children.IndexOf(_ForegroundGeometryModel3D) < 0)
                    {
                        _Model3DGroup.Children.Add(_ForegroundGeometryModel3D);
                    }

                    break;

                // Invalid sources render nothing: every data model, including the foreground, is
                // taken out of the group, leaving only the overlays, sensor model and back wall
                // added further down.
                case DataSourceSelectionType.DATA_SOURCE_INVALID_FILTERED:
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _ForegroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _BackgroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _MutableShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _SafeDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _WarningDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DangerDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionFloorGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionBarrierGeometryModel3D);
                    break;

                case DataSourceSelectionType.DATA_SOURCE_INVALID_RAW:
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _ForegroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _BackgroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _MutableShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _SafeDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _WarningDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DangerDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionFloorGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionBarrierGeometryModel3D);
                    break;

                // Same as the live raw case except that the third render argument is true, which
                // is the only difference between the two live sources.
                case DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED:
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _BackgroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _MutableShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _SafeDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _WarningDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DangerDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionFloorGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionBarrierGeometryModel3D);

                    if (_ForegroundGeometryModel3D == null)
                    {
                        _ForegroundGeometryModel3D = new GeometryModel3D();
                    }

                    if (showPointCloud)
                    {
                        RenderPointCloud(tofCapture, displayParameters, true, false, _ForegroundGeometryModel3D);
                    }
                    else
                    {
                        RenderTexturedCartesianMesh(tofCapture, displayParameters, true, false, _ForegroundGeometryModel3D);
                    }

                    if (_Model3DGroup.Children.IndexOf(_ForegroundGeometryModel3D) < 0)
                    {
                        _Model3DGroup.Children.Add(_ForegroundGeometryModel3D);
                    }

                    break;

                // Shows the taught background instead of the live capture. It renders only when a
                // teach background exists and the background field is null. So once built, the
                // same background model is kept across frames while this source stays selected,
                // and live frames do not redraw it.
                case DataSourceSelectionType.DATA_SOURCE_BACKGROUND:
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _ForegroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _MutableShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _SafeDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _WarningDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DangerDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionFloorGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionBarrierGeometryModel3D);

                    if (_TeachBackground != null)
                    {
                        if (_BackgroundGeometryModel3D == null)
                        {
                            _BackgroundGeometryModel3D = new GeometryModel3D();

                            if (showPointCloud)
                            {
                                // The third flag follows how the background was taught: it is true
                                // only when _TeachDataSource was DATA_SOURCE_LIVE_FILTERED, not
                                // the current selection.
                                RenderPointCloud(_TeachBackground, displayParameters, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED, false, _BackgroundGeometryModel3D);
                            }
                            else
                            {
                                RenderTexturedCartesianMesh(_TeachBackground, displayParameters, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED, false, _BackgroundGeometryModel3D);
                            }


                            if (_Model3DGroup.Children.IndexOf(_BackgroundGeometryModel3D) < 0)
                            {
                                _Model3DGroup.Children.Add(_BackgroundGeometryModel3D);
                            }
                        }
                    }

                    break;

                // Motion-only view: the background model is removed, and the capture is drawn only
                // when it reports ForegroundData; with no foreground data nothing is rendered for
                // this frame.
                case DataSourceSelectionType.DATA_SOURCE_MOTION:
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _BackgroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _MutableShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _SafeDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _WarningDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DangerDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionFloorGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionBarrierGeometryModel3D);

                    // When ForegroundData is false, the previous foreground model, if any, stays
                    // in the group untouched.
                    if (tofCapture.ForegroundData)
                    {
                        if (_ForegroundGeometryModel3D == null)
                        {
                            _ForegroundGeometryModel3D = new GeometryModel3D();
                        }

                        if (showPointCloud)
                        {
                            // The fourth argument is true only on the motion paths, and the third
                            // again follows the teach source, so motion is drawn the same way its
                            // background was taught.
                            RenderPointCloud(tofCapture, displayParameters, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED, true, _ForegroundGeometryModel3D);
                        }
                        else
                        {
                            RenderTexturedCartesianMesh(tofCapture, displayParameters, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED, true, _ForegroundGeometryModel3D);
                        }


                        if (_Model3DGroup.Children.IndexOf(_ForegroundGeometryModel3D) < 0)
                        {
                            _Model3DGroup.Children.Add(_ForegroundGeometryModel3D);
                        }
                    }

                    break;

                // Combines the cached background branch of DATA_SOURCE_BACKGROUND with the
                // foreground branch of DATA_SOURCE_MOTION, so moving points are drawn over a
                // background that is built only once.
                case DataSourceSelectionType.DATA_SOURCE_MOTION_OVER_BACKGROUND:
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _ForegroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _MutableShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _SafeDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _WarningDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DangerDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionFloorGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionBarrierGeometryModel3D);

                    // As in the background case, a missing teach background simply leaves the
                    // background out while the motion layer below is still drawn.
                    if (_TeachBackground != null)
                    {
                        if (_BackgroundGeometryModel3D == null)
                        {
                            _BackgroundGeometryModel3D = new GeometryModel3D();

                            if (showPointCloud)
                            {
                                RenderPointCloud(_TeachBackground, displayParameters, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED, false, _BackgroundGeometryModel3D);
                            }
                            else
                            {
                                RenderTexturedCartesianMesh(_TeachBackground, displayParameters, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED, false, _BackgroundGeometryModel3D);
                            }


                            if (_Model3DGroup.Children.IndexOf(_BackgroundGeometryModel3D) < 0)
                            {
                                _Model3DGroup.Children.Add(_BackgroundGeometryModel3D);
                            }
                        }
                    }

                    if (tofCapture.ForegroundData)
                    {
                        if (_ForegroundGeometryModel3D == null)
                        {
                            _ForegroundGeometryModel3D = new GeometryModel3D();
                        }

                        if (showPointCloud)
                        {
                            RenderPointCloud(tofCapture, displayParameters, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED, true, _ForegroundGeometryModel3D);
                        }
                        else
                        {
                            RenderTexturedCartesianMesh(tofCapture, displayParameters, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED, true, _ForegroundGeometryModel3D);
                        }


                        if (_Model3DGroup.Children.IndexOf(_ForegroundGeometryModel3D) < 0)
                        {
                            _Model3DGroup.Children.Add(_ForegroundGeometryModel3D);
                        }
                    }

                    break;

                // Draws detection boxes over the cached background instead of the foreground
                // points. The safe-shapes model is removed and then built anew on each call.
                case DataSourceSelectionType.DATA_SOURCE_SHAPES_OVER_BACKGROUND:
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _ForegroundGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _MutableShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _SafeDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _WarningDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DangerDetectionShapesGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionFloorGeometryModel3D);
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionBarrierGeometryModel3D);

                    if (_TeachBackground != null)
                    {
                        if (_BackgroundGeometryModel3D == null)
                        {
                            _BackgroundGeometryModel3D = new GeometryModel3D();

                            if (showPointCloud)
                            {
                                RenderPointCloud(_TeachBackground, displayParameters, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED, false, _BackgroundGeometryModel3D);
                            }
                            else
                            {
                                RenderTexturedCartesianMesh(_TeachBackground, displayParameters, _TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED, false, _BackgroundGeometryModel3D);
                            }


                            if (_Model3DGroup.Children.IndexOf(_BackgroundGeometryModel3D) < 0)
                            {
                                _Model3DGroup.Children.Add(_BackgroundGeometryModel3D);
                            }
                        }
                    }

                    if (tofCapture.ForegroundData)
                    {
                        // RenderDetectionBoxes is given the range -6000.0 to 6000.0 and the safe
                        // material. A null result means no model, so nothing is added.
                        _SafeDetectionShapesGeometryModel3D = RenderDetectionBoxes(tofCapture, -6000.0, 6000.0, _SafeDetectionShapesMaterial);
                        if (_SafeDetectionShapesGeometryModel3D != null)
                        {
                            // Added without an IndexOf check, because the safe-shapes model was
                            // removed from the group a few lines above.
                            _Model3DGroup.Children.Add(_SafeDetectionShapesGeometryModel3D);
                        }
                    }

                    break;
            }

            // Overlay refreshes run after the data models, so they are applied to a group that
            // already holds this frame's geometry.
            UpdateTeachLocateROIRendering();

            // Send all other updates to be rendered...
            int volumeRenderingChangedCount =
                UpdateBinFillVolumeRendering() +
                UpdateFlowVolumeRendering() +
                UpdateUpdateDatums3DRendering();

            // When at least one volume overlay reports a change, and the camera model is both
            // enabled and displayed, the sensor is rendered once with Show3DCamera turned off. The
            // flag is then restored, so the call below renders it again with the flag on and the
            // sensor model is refreshed after the changed overlays. A total of 0, for example
            // 0+0+0, skips this.
            if ((volumeRenderingChangedCount > 0) && (_DisplayParameters.Show3DCamera) && _SensorModelDisplayed)
            {
                _DisplayParameters.Show3DCamera = false;
                UpdateSensorRendering();
                _DisplayParameters.Show3DCamera = true;
            }

            UpdateSensorRendering();

            // The back wall sits at the Z histogram's maximum. When that maximum moves, for
            // example from 4000 to 4500, the cached distance is updated, the wall is rendered once
            // with ShowBackWall off, and both tile models are dropped. The wall is then
            // pre-rendered at the new depth and the flag is restored. When the maximum is
            // unchanged, only the update call below runs.
            if (_BackWallZDistanceMM != _ZHistogram.MaximumValue)
            {
                _BackWallZDistanceMM = _ZHistogram.MaximumValue;
                _DisplayParameters.ShowBackWall = false;
                UpdateBackWallRendering();
                // Setting both tile fields to null discards the tiles built for the old distance
                // before PreRenderBackWall runs.
                _EvenTilesGeometryModel3D = null;
                _OddTilesGeometryModel3D = null;

                PreRenderBackWall();
                _DisplayParameters.ShowBackWall = true;
            }
            UpdateBackWallRendering();

            // Send finished 3d volume to the GUI viewport 
            _3DVisualModel.Content = _Model3DGroup;
        }

        /// <summary>
        /// Empties the scene of all data models and switches off the teach-locate, bin-fill and
        /// flow ROI flags before each overlay update, so those updates see the flags off. The
        /// sensor model and back wall are then refreshed as in RenderVolumeImage, and the group is
        /// handed to the viewport.
        /// </summary>
        private void ClearAll3DRenderings()
        {
            Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _ForegroundGeometryModel3D);
            Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _BackgroundGeometryModel3D);
            Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _MutableShapesGeometryModel3D);
            Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _SafeDetectionShapesGeometryModel3D);
            Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _WarningDetectionShapesGeometryModel3D);
            Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DangerDetectionShapesGeometryModel3D);
            Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionFloorGeometryModel3D);
            Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref _DetectionBarrierGeometryModel3D);

            // Both teach-locate flags are cleared before UpdateTeachLocateROIRendering runs, so
            // that update sees the ROIs as hidden.
            _TeachLocateShowROIs = false;
            _TeachLocateEnableShowROIs = false;

            UpdateTeachLocateROIRendering();

            _BinFillShowROIs = false;

            UpdateBinFillVolumeRendering();

            _FlowShowROIs = false;

            UpdateFlowVolumeRendering();

            // Datums have no flag cleared here; their update runs with whatever datum state is
            // current.
            UpdateUpdateDatums3DRendering();

            // Unlike RenderVolumeImage, the off-then-on sensor refresh here does not depend on any
            // overlay change count; it runs whenever the camera model is enabled and displayed.
            if ((_DisplayParameters.Show3DCamera) && _SensorModelDisplayed)
            {
                _DisplayParameters.Show3DCamera = false;
                UpdateSensorRendering();
                _DisplayParameters.Show3DCamera = true;
            }

            UpdateSensorRendering();

            if (_BackWallZDistanceMM != _ZHistogram.MaximumValue)
            {
                _BackWallZDistanceMM = _ZHistogram.MaximumValue;
                _DisplayParameters.ShowBackWall = false;
                UpdateBackWallRendering();
                _EvenTilesGeometryModel3D = null;
                _OddTilesGeometryModel3D = null;

                PreRenderBackWall();
                _DisplayParameters.ShowBackWall = true;
            }
            UpdateBackWallRendering();

            // Send finished 3d volume to the GUI viewport 
            _3DVisualModel.Content = _Model3DGroup;
        }

        // 3D Viewer Mouse Functionality
        private void _3DContainerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stores the press point so that the first move event measures its delta from where
            // the button went down.
            _3DMouseCapturePoint = e.MouseDevice.GetPosition(_3DContainerGrid);

            // Capturing the mouse keeps move and button-up events coming to the grid even when the
            // pointer leaves it mid-drag; the move handler acts only while this capture is held.
            _3DContainerGrid.CaptureMouse();

            _3DMouseDragging = true;
            // The drag flag is reset on every press, so only movement after this press can block
            // the Ctrl+right-click snapshot.
            _3DMouseDragged = false;

            _mouseAction = MouseAction.LEFT_BUTTON_DOWN;
        }

        private void _3DContainerGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture and returning to MOUSE_NONE ends the drag, so later moves with no
            // button state change nothing.
            _3DContainerGrid.ReleaseMouseCapture();

            _3DMouseDragging = false;
            _3DMouseDragged = false;

            _mouseAction = MouseAction.MOUSE_NONE;
            
        }

        /// <summary>
        /// Turns drag motion into view changes: each event measures the offset from the last stored
        /// point and then moves that point, so deltas add up step by step instead of growing from
        /// the press point.
        /// </summary>
        private void _3DContainerGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Button state is read from the global Mouse, and the MouseAction stored at press time
            // chooses between rotating and panning.
            if ((Mouse.LeftButton == MouseButtonState.Pressed) || (Mouse.RightButton == MouseButtonState.Pressed))
            {
                if (_3DContainerGrid.IsMouseCaptured)
                {
                    System.Windows.Point p = e.MouseDevice.GetPosition(_3DContainerGrid);

                    Vector movementDelta = p - _3DMouseCapturePoint;

                    // Updating the stored point here is what keeps each delta relative to the
                    // previous event, not to the press point.
                    _3DMouseCapturePoint = p;

                    _3DMouseDragged = true;

                    if (_mouseAction == MouseAction.LEFT_BUTTON_DOWN)
                    {
                        // A left drag rotates by half a unit per pixel. Moving 10 pixels right and
                        // 4 pixels down adds 5 to YRotater.Angle and subtracts 2 from
                        // XRotater.Angle.
                        XRotater.Angle -= (movementDelta.Y / 2.0);
                        YRotater.Angle += (movementDelta.X / 2.0);
                    }
                    else if (_mouseAction == MouseAction.RIGHT_BUTTON_DOWN)
                    {
                        // A right drag pans by two units per pixel, in the direction opposite to
                        // the pointer. A 10-pixel drag right lowers OffsetX by 20.
                        _3DVisualTranslate.OffsetX -= movementDelta.X * 2.0;
                        _3DVisualTranslate.OffsetY -= movementDelta.Y * 2.0;
                    }

                    // Any drag clears the reset selector's state, so it no longer shows the view
                    // as being at its default.
                    _3DResetViewSelector.ResetState = false;
                }
            }
        }


        private void _3DContainerGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mirrors the left-button press but sets RIGHT_BUTTON_DOWN, which makes later moves
            // pan instead of rotate.
            _3DMouseCapturePoint = e.MouseDevice.GetPosition(_3DContainerGrid);

            _3DContainerGrid.CaptureMouse();

            _3DMouseDragging = true;
            _3DMouseDragged = false;

            _mouseAction = MouseAction.RIGHT_BUTTON_DOWN;
        }

        /// <summary>
        /// A right-button release ends the drag. If the pointer did not move since the press and
        /// either Ctrl key is down, it also saves a PNG snapshot of the volume viewport.
        /// </summary>
        private void _3DContainerGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool saveImage = false;

            // The Ctrl and drag checks run before the drag state is reset below, because that
            // reset clears _3DMouseDragged.
            if (!_3DMouseDragged)
            {
                if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    saveImage = true;
                }
            }

            _3DContainerGrid.ReleaseMouseCapture();

            _3DMouseDragging = false;
            _3DMouseDragged = false;

            _mouseAction = MouseAction.MOUSE_NONE;

            if (saveImage)
            {
		        SaveFileDialog saveFileDialog 	= null;
				PngBitmapEncoder encoder 		= new PngBitmapEncoder();
				MemoryStream memStream 			= new MemoryStream();
				FileStream fs 					= null;

				// Captures the viewport at its current size, rounded to whole pixels, at 96 DPI in
				// Pbgra32. This happens before the dialog opens, so the dialog itself is not in
				// the picture.
				RenderTargetBitmap rtb = new RenderTargetBitmap(Convert.ToInt32(_VolumeViewPort.ActualWidth), Convert.ToInt32(_VolumeViewPort.ActualHeight), 96, 96, PixelFormats.Pbgra32);
				rtb.Render(_VolumeViewPort);

		        saveFileDialog = new SaveFileDialog ();

				saveFileDialog.DefaultExt 		= "png";
				saveFileDialog.OverwritePrompt 	= true;
				saveFileDialog.CheckFileExists 	= false;
				saveFileDialog.CheckPathExists 	= false;
				saveFileDialog.FileName 	    = "Image.png";
				saveFileDialog.Filter 			= "PNG Image|*.png";
				// A cancelled dialog returns here, and the bitmap rendered above is discarded
				// unsaved.
				if (saveFileDialog.ShowDialog() == false)
			  	  return;

				FileInfo theFile = new FileInfo(saveFileDialog.FileName);

				encoder.Frames.Add(BitmapFrame.Create(rtb));
				// The PNG is encoded fully into memory first and written out only afterwards.
				encoder.Save(memStream);

				// FileMode.Create replaces an existing file; the dialog's OverwritePrompt is what
				// asks the user first.
				fs = new FileStream(saveFileDialog.FileName, FileMode.Create);
				// Saving leaves the memory stream at its end, so without rewinding it CopyTo would
				// copy nothing and produce an empty file.
				memStream.Position = 0;
				memStream.CopyTo(fs);
				fs.Close();
            }
        }

        /// <summary>
        /// Hides the backup and restore panel, sets the captions and available and selected states
        /// of the five device buttons, and subscribes the panel's handlers. Each further call would
        /// add the same handlers again, so one click would run them more than once.
        /// </summary>
        private void BackupRestoreInitializer()
        {
            _BackupRestoreUserControl.Visibility = System.Windows.Visibility.Hidden;

            _FirmwareUpdateButton.Caption = "Update Firmware";
            _FirmwareUpdateButton.IsAvailable = true;
            _FirmwareUpdateButton.IsSelected = true;

            _ResetToDefaultsButton.Caption = "Reset To Defaults";
            _ResetToDefaultsButton.IsAvailable = true;
            _ResetToDefaultsButton.IsSelected = true;

            _BackupSensorButton.Caption = "Backup Device";
            _BackupSensorButton.IsAvailable = true;
            _BackupSensorButton.IsSelected = true;

            _RestoreSensorButton.Caption = "Restore Device";
            _RestoreSensorButton.IsAvailable = true;
            _RestoreSensorButton.IsSelected = true;

            _BootloaderUpdateButton.Caption = "Update Bootloader";
            _BootloaderUpdateButton.IsAvailable = true;
            _BootloaderUpdateButton.IsSelected = true;


            _BackupRestoreUserControl._FileBrowseButton.Click
               += new RoutedEventHandler(OnBackupRestoreFileBrowseButtonClicked);

            _BackupRestoreUserControl._StartSelectionTab.MouseDown
               += new MouseButtonEventHandler(OnBackupRestoreStartSelectionTabClicked);

            // The abort handler takes RoutedEventArgs. It can still be wrapped as a
            // MouseButtonEventHandler because MouseButtonEventArgs derives from RoutedEventArgs.
            _BackupRestoreUserControl._AbortSelectionTab.MouseDown
               += new MouseButtonEventHandler(OnBackupRestoreAbortSelectionTabClicked);
        }

        /// <summary>
        /// Clears the progress, error and success display, then lets the user pick a file. In
        /// backup mode it shows a save dialog, since the file will be created, and in restore mode
        /// it shows an open dialog for an existing file. The text box is updated only when the
        /// dialog returns true, so cancelling keeps the previous path.
        /// </summary>
        private void OnBackupRestoreFileBrowseButtonClicked(object sender, RoutedEventArgs e)
        {
            _BackupRestoreUserControl._ProgressBar.Value = 0;
            _BackupRestoreUserControl._ErrorMessageStackPanel.Visibility = System.Windows.Visibility.Hidden;
            _BackupRestoreUserControl._SuccessTextBlock.Visibility = System.Windows.Visibility.Hidden;

            if (_BackupRestoreUserControl.Mode == BackupRestoreUserControl.ModeType.BACKUP)
            {
                SaveFileDialog saveFileDialog = null;

                saveFileDialog = new SaveFileDialog();

                saveFileDialog.OverwritePrompt = true;
                saveFileDialog.CheckFileExists = false;
                saveFileDialog.CheckPathExists = false;
                // The save dialog starts with an empty name each time, rather than the path
                // already in the text box.
                saveFileDialog.FileName = "";
                saveFileDialog.Filter = "ZMX Backup File (*.bak)|*.bak|All Files(*.*)|*.*";
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.DefaultExt = ".bak";

                if (saveFileDialog.ShowDialog() == true)
                {
                    _BackupRestoreUserControl._FileNameTextBox.Text = saveFileDialog.FileName;
                }
            }
            else
            {
                OpenFileDialog openFileDialog = null;

                openFileDialog = new OpenFileDialog();

                openFileDialog.Filter = "ZMX Backup File (*.bak)|*.bak|All Files(*.*)|*.*";
                openFileDialog.FilterIndex = 1;
                openFileDialog.DefaultExt = ".bak";

                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog() == true)
                {
                    _BackupRestoreUserControl._FileNameTextBox.Text = openFileDialog.FileName;
                }
            }
        }

        /// <summary>
        /// Runs the selected operation using the path in the text box. It resets the status
        /// display, rejects an empty path, and sets the panel's running state before calling the
        /// backup or restore routine. It reports success with an empty message or failure with the
        /// routine's error message.
        /// </summary>
        private void OnBackupRestoreStartSelectionTabClicked(object sender, MouseButtonEventArgs e)
        {
            string errorMessage = "";

            bool appRestartRequired = false;

            int retryCount = 0, bytesTransferred = 0;

            _BackupRestoreUserControl._ProgressBar.Value = 0;
            _BackupRestoreUserControl._ErrorMessageStackPanel.Visibility = Visibility.Hidden;
            _BackupRestoreUserControl._SuccessTextBlock.Visibility = Visibility.Hidden;

            // Only emptiness is checked here; any non-empty text, valid path or not, is passed on
            // to the backup or restore routine.
            if (_BackupRestoreUserControl._FileNameTextBox.Text.Length <= 0)
            {
                _BackupRestoreUserControl._ErrorMessageTextBlock.Text = "Please specify a valid file name";
                _BackupRestoreUserControl._ErrorMessageStackPanel.Visibility = Visibility.Visible;
                return;
            }
     
            if (_BackupRestoreUserControl.Mode == BackupRestoreUserControl.ModeType.BACKUP)
            {
                _BackupRestoreUserControl.SetRunningState(20);

                // The progress bar and the retry and byte counters are passed in so that the
                // backup routine can report progress. The error message is filled only through the
                // ref argument.
                if (TOFMultiThreadedBackup.PerformSensorBackup(_bannerCommandPort, _SensorApplicationConfig, _SensorApplicationID,
                    _BackupRestoreUserControl._ProgressBar, ref retryCount, ref bytesTransferred, _BackupRestoreUserControl._FileNameTextBox.Text, ref errorMessage))
                {
                    _BackupRestoreUserControl.SetFinishedState("");
                }
                else
                {
                    _BackupRestoreUserControl.SetFinishedState(errorMessage);
                }
            }
            else
            {
                _BackupRestoreUserControl.SetRunningState(15);

                // IsChecked is a nullable bool. Convert.ToBoolean turns an unset (null) check box
                // into false, so only a ticked box restores IP settings or the sensor name. The
                // following flag is true only in the APPLICATIONS or ENGINEERING display mode.
                bool successful = TOFMultiThreadedRestore.PerformSensorRestore(_bannerCommandPort, _BackupRestoreUserControl._ProgressBar,
                    ref retryCount, ref bytesTransferred,
                    _BackupRestoreUserControl._FileNameTextBox.Text,
                    Convert.ToBoolean(_BackupRestoreUserControl._RestoreIPSettingsCheckBox.IsChecked),
                    Convert.ToBoolean(_BackupRestoreUserControl._RestoreSensorNameCheckBox.IsChecked),
                    ((_UserDisplayMode == UserDisplayMode.APPLICATIONS) || (_UserDisplayMode == UserDisplayMode.ENGINEERING)),
                    ref appRestartRequired, ref errorMessage);

                if (successful)
                {
                    _BackupRestoreUserControl.SetFinishedState("");
                }
                else
                {
                    _BackupRestoreUserControl.SetFinishedState(errorMessage);
                }

                // After a successful restore, the GUI and sensor are brought back in step in one
                // of two ways. A reboot is used when the restore asks for one, otherwise the
                // connection is closed. On failure the connection is left open and only the error
                // is shown.
                if (successful)
                {
                    if (appRestartRequired)
                    {
                        if (MessageBox.Show("One ore more restored settings require the sensor to be rebooted",
                            "Reboot Will Be Initiated", MessageBoxButton.OK) == MessageBoxResult.OK)
                        {
                            // The panel is hidden before Reboot and before the disconnect below,
                            // so it is not left over the window once the sensor connection goes
                            // away.
                            _BackupRestoreUserControl.Visibility = Visibility.Hidden;

                            Reboot();
                        }
                    }
                    else
                    {
                        if (MessageBox.Show("The connection to sensor must be cycled to re-synchronize the GUI." + Environment.NewLine +
                            "The connection to the sensor will be closed.",
                            "Sensor Will Be Disconnected", MessageBoxButton.OK) == MessageBoxResult.OK)
                        {
                            _BackupRestoreUserControl.Visibility = Visibility.Hidden;

                            // Disconnecting, rather than refreshing in place, makes the GUI reload
                            // its state from the sensor on the next connection.
                            TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only hides the panel; nothing that is running is stopped here.
        /// </summary>
        private void OnBackupRestoreAbortSelectionTabClicked(object sender, RoutedEventArgs e)
        {
            _BackupRestoreUserControl.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Opens the panel in backup mode with the idle state. The previous file name is kept,
        /// unlike for restore.
        /// </summary>
        private void OnBackupSensorButtonClicked(object sender, MouseButtonEventArgs e)
        {
            _BackupRestoreUserControl.Mode = BackupRestoreUserControl.ModeType.BACKUP;
            _BackupRestoreUserControl.SetIdleState();
            _BackupRestoreUserControl.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Opens the panel in restore mode and clears the file name, so a restore cannot start with
        /// a path left over from an earlier backup.
        /// </summary>
        private void OnRestoreSensorButtonClicked(object sender, MouseButtonEventArgs e)
        {
            _BackupRestoreUserControl.Mode = BackupRestoreUserControl.ModeType.RESTORE;
            _BackupRestoreUserControl._FileNameTextBox.Text = "";
            _BackupRestoreUserControl.SetIdleState();
            _BackupRestoreUserControl.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Disables the sensor override transform and resets every rotation origin, angle and
        /// translation to zero. It then pre-renders the sensor model, so the model is first built
        /// with no override applied.
        /// </summary>
        private void SensorInitializer()
        {
            _SensorOverrideTransformEnabled = false;
            _SensorOverrideTransform.RotateOriginX = 0.0;
            _SensorOverrideTransform.RotateOriginY = 0.0;
            _SensorOverrideTransform.RotateOriginZ = 0.0;
            _SensorOverrideTransform.RotatePitchDegrees = 0.0;
            _SensorOverrideTransform.RotateRollDegrees = 0.0;
            _SensorOverrideTransform.RotateYawDegrees = 0.0;
            _SensorOverrideTransform.TranslateX = 0.0;
            _SensorOverrideTransform.TranslateY = 0.0;
            _SensorOverrideTransform.TranslateZ = 0.0;

            PreRenderSensorModel();
        }

    }
}

/*
 * Draws time-of-flight captures in the main window. The 2D amplitude, distance and annotation
 * views each keep a DisplayImage, which is rebuilt whenever the capture's width or height changes.
 * Each view then renders whichever source the data-source selection picks into its WPF Image
 * control. On the 3D side, Imagery3DInitializer builds frozen materials once. For each capture,
 * RenderTexturedCartesianMesh turns every 2x2 block of neighbouring pixels into two triangles of a
 * MeshGeometry3D and colours them through texture coordinates into one of those materials.
 * Imagery3DInitializer must run before the mesh renderer, because the renderer assigns those
 * material fields to the model and compares against them.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using TOF3DLibrary;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Runtime;
using System.Net.Sockets;
using System.Windows.Threading;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Renders the 2D amplitude view for the selected data source into _2DImageView, reusing
        /// the cached _AmplitudeImage while the capture size stays the same.
        /// </summary>
        private void RenderAmplitudeImage(TOFCapture tofCapture, DisplayParameters displayParameters, DataSourceSelectionType dataSourceSelection)
        {
            // The DisplayImage is created on first use and re-created whenever the capture's width
            // or height differs from the cached one. Either way, the scroll area and both overlays
            // are resized as well, so the overlays keep the same pixel size as the image
            // underneath them.
            if (_AmplitudeImage == null)
            {
                _AmplitudeImage = new DisplayImage(tofCapture.ImageWidth, tofCapture.ImageHeight, 0, 0);
                // The sizes are set in pixels taken straight from the capture. A 320x240 capture
                // therefore gives a 320x240 scroll area, focus overlay and cursor overlay.
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
                _2DFocusAreaOverlay.Width = tofCapture.ImageWidth;
                _2DFocusAreaOverlay.Height = tofCapture.ImageHeight;
                _2DCursorAreaOverlay.Width = tofCapture.ImageWidth;
                _2DCursorAreaOverlay.Height = tofCapture.ImageHeight;
            }
            else if (_AmplitudeImage.Width != tofCapture.ImageWidth || _AmplitudeImage.Height != tofCapture.ImageHeight)
            {
                _AmplitudeImage = new DisplayImage(tofCapture.ImageWidth, tofCapture.ImageHeight, 0, 0);
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
                _2DFocusAreaOverlay.Width = tofCapture.ImageWidth;
                _2DFocusAreaOverlay.Height = tofCapture.ImageHeight;
                _2DCursorAreaOverlay.Width = tofCapture.ImageWidth;
                _2DCursorAreaOverlay.Height = tofCapture.ImageHeight;
            }

            // Across the cases, the first boolean is true for the filtered sources, the third is
            // true only for the invalid sources, and the second is true only for motion. Every
            // branch that renders also points the Image control at the freshly drawn
            // DisplayBitmap.
            switch (dataSourceSelection)
            {
                case DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED:
                    _AmplitudeImage.RenderAmplitudeImage(tofCapture, displayParameters, true, false, false);
                    _2DImageView.Source = _AmplitudeImage.DisplayBitmap;
                    break;

                case DataSourceSelectionType.DATA_SOURCE_LIVE_RAW:
                    _AmplitudeImage.RenderAmplitudeImage(tofCapture, displayParameters, false, false, false);
                    _2DImageView.Source = _AmplitudeImage.DisplayBitmap;
                    break;

                case DataSourceSelectionType.DATA_SOURCE_INVALID_FILTERED:
                    _AmplitudeImage.RenderAmplitudeImage(tofCapture, displayParameters, true, false, true);
                    _2DImageView.Source = _AmplitudeImage.DisplayBitmap;
                    break;

                case DataSourceSelectionType.DATA_SOURCE_INVALID_RAW:
                    _AmplitudeImage.RenderAmplitudeImage(tofCapture, displayParameters, false, false, true);
                    _2DImageView.Source = _AmplitudeImage.DisplayBitmap;
                    break;

                // Background mode draws the stored _TeachBackground capture instead of the live
                // one. Its filtered flag follows _TeachDataSource rather than the current
                // selection, so the background appears the way it was taught.
                case DataSourceSelectionType.DATA_SOURCE_BACKGROUND:
                    if (_TeachBackground != null)
                    {
                        _AmplitudeImage.RenderAmplitudeImage(_TeachBackground, displayParameters, (_TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED), false, false);
                        _2DImageView.Source = _AmplitudeImage.DisplayBitmap;
                    }
                    else
                    {
                        // With no taught background, the view is cleared rather than left showing
                        // the previous frame.
                        _2DImageView.Source = null;
                    }
                    break;

                case DataSourceSelectionType.DATA_SOURCE_MOTION:
                    // Motion is drawn only when the capture carries foreground data; otherwise the
                    // view is blanked. The filtered flag again comes from _TeachDataSource,
                    // matching the data the background was taught from.
                    if (tofCapture.ForegroundData)
                    {
                        _AmplitudeImage.RenderAmplitudeImage(tofCapture, displayParameters, (_TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED), true, false);
                        _2DImageView.Source = _AmplitudeImage.DisplayBitmap;
                    }
                    else
                    {
                        _2DImageView.Source = null;
                    }
                    break;

                // Any other selection leaves _2DImageView.Source unchanged, so the last rendered
                // image stays visible.
                default:
                    break;
            }
        }

        /// <summary>
        /// Renders the 2D distance view, following the same source rules as the amplitude view. It
        /// differs in two ways: showZValues is passed through to the DisplayImage, and only the
        /// scroll area is resized, not the overlays.
        /// </summary>
        private void RenderDistanceImage(TOFCapture tofCapture, DisplayParameters displayParameters, DataSourceSelectionType dataSourceSelection, bool showZValues)
        {
            // Same lazy creation and size-change rebuild as for _AmplitudeImage, using its own
            // cached _DistanceImage.
            if (_DistanceImage == null)
            {
                _DistanceImage = new DisplayImage(tofCapture.ImageWidth, tofCapture.ImageHeight, 0, 0);
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
            }
            else if (_DistanceImage.Width != tofCapture.ImageWidth || _DistanceImage.Height != tofCapture.ImageHeight)
            {
                _DistanceImage = new DisplayImage(tofCapture.ImageWidth, tofCapture.ImageHeight, 0, 0);
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
            }

            // The boolean pattern matches the amplitude view: filtered sources set the first flag
            // after showZValues, motion sets the second, and invalid sources set the third.
            switch (dataSourceSelection)
            {
                case DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED:
                    _DistanceImage.RenderDistanceImage(tofCapture, displayParameters, showZValues, true, false, false);
                    _2DImageView.Source = _DistanceImage.DisplayBitmap;
                    break;

                case DataSourceSelectionType.DATA_SOURCE_LIVE_RAW:
                    _DistanceImage.RenderDistanceImage(tofCapture, displayParameters, showZValues, false, false, false);
                    _2DImageView.Source = _DistanceImage.DisplayBitmap;
                    break;

                case DataSourceSelectionType.DATA_SOURCE_INVALID_FILTERED:
                    _DistanceImage.RenderDistanceImage(tofCapture, displayParameters, showZValues, true, false, true);
                    _2DImageView.Source = _DistanceImage.DisplayBitmap;
                    break;

                case DataSourceSelectionType.DATA_SOURCE_INVALID_RAW:
                    _DistanceImage.RenderDistanceImage(tofCapture, displayParameters, showZValues, false, false, true);
                    _2DImageView.Source = _DistanceImage.DisplayBitmap;
                    break;

                case DataSourceSelectionType.DATA_SOURCE_BACKGROUND:
                    // The taught background capture replaces the live one here too, with filtering
                    // decided by how it was taught.
                    if (_TeachBackground != null)
                    {
                        _DistanceImage.RenderDistanceImage(_TeachBackground, displayParameters, showZValues, (_TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED), false, false);
                        _2DImageView.Source = _DistanceImage.DisplayBitmap;
                    }
                    else
                    {
                        _2DImageView.Source = null;
                    }
                    break;

                case DataSourceSelectionType.DATA_SOURCE_MOTION:
                    // Without foreground data, there is no motion to show, so the view is emptied.
                    if (tofCapture.ForegroundData)
                    {
                        _DistanceImage.RenderDistanceImage(tofCapture, displayParameters, showZValues, (_TeachDataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED), true, false);
                        _2DImageView.Source = _DistanceImage.DisplayBitmap;
                    }
                    else
                    {
                        _2DImageView.Source = null;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Draws blob and annotation overlays into _2DAnnotationView, which is separate from the
        /// main 2D image, so it can sit on top of the amplitude or distance view.
        /// </summary>
        private void RenderAnnotationImage(TOFCapture tofCapture, DisplayParameters displayParameters, DataSourceSelectionType dataSourceSelection)
        {
            // Cached like the other display images and rebuilt only when the capture size changes.
            // Only the scroll area is resized here.
            if (_AnnotationImage == null)
            {
                _AnnotationImage = new DisplayImage(tofCapture.ImageWidth, tofCapture.ImageHeight, 0, 0);
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
            }
            else if (_AnnotationImage.Width != tofCapture.ImageWidth || _AnnotationImage.Height != tofCapture.ImageHeight)
            {
                _AnnotationImage = new DisplayImage(tofCapture.ImageWidth, tofCapture.ImageHeight, 0, 0);
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
            }

            // Only the two live sources produce annotations. For any other selection, no case
            // matches and _2DAnnotationView keeps whatever it showed before.
            switch (dataSourceSelection)
            {
                case DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED:
                    // Each blob list is passed only while _ShowGrayscaleBlobs is set, and the
                    // annotation matrices only while _Show2DAnnotations is set; otherwise null
                    // goes in. Turning both toggles off therefore gives the renderer nothing to
                    // draw from these collections.
                    int result = _AnnotationImage.RenderAnnotationImage(tofCapture, displayParameters, ((_ShowGrayscaleBlobs) ? _2DGrayscaleGreenBlobs : null), ((_ShowGrayscaleBlobs) ? _2DGrayscaleOrangeBlobs : null), ((_ShowGrayscaleBlobs) ? _2DGrayscaleRedBlobs : null), ((_Show2DAnnotations) ? _2DAnnotationMatrices : null));

                    // A positive result shows the bitmap; zero or a negative value clears the
                    // view, so an empty overlay never hides the image underneath.
                    if (result > 0)
                    {
                        _2DAnnotationView.Source = _AnnotationImage.DisplayBitmap;
                    }
                    else
                    {
                        _2DAnnotationView.Source = null;
                    }
                    break;

                case DataSourceSelectionType.DATA_SOURCE_LIVE_RAW:
                    // Same call as the filtered case: no filtered or raw flag is passed, so the
                    // live raw and live filtered selections give the same annotation output for a
                    // given capture.
                    result = _AnnotationImage.RenderAnnotationImage(tofCapture, displayParameters, ((_ShowGrayscaleBlobs) ? _2DGrayscaleGreenBlobs : null), ((_ShowGrayscaleBlobs) ? _2DGrayscaleOrangeBlobs : null), ((_ShowGrayscaleBlobs) ? _2DGrayscaleRedBlobs : null), ((_Show2DAnnotations) ? _2DAnnotationMatrices : null));

                    if (result > 0)
                    {
                        // The same result rule as the filtered case applies: only a positive count
                        // makes the bitmap visible.
                        _2DAnnotationView.Source = _AnnotationImage.DisplayBitmap;
                    }
                    else
                    {
                        _2DAnnotationView.Source = null;
                    }
                    break;
                    
            }
        }

        #region IMAGERY 3D RENDERING
        //////////////////////////////////////////////////
        // IMAGERY 3D RENDERING CODE

        private void Imagery3DInitializer()
        {
            // One Color struct is reused for every solid brush. Each SolidColorBrush receives its
            // own copy of the value, so overwriting the channels afterwards does not change
            // brushes already built.
            Color c = new Color();

            // TopRGB material.
            _TopDistanceMaterialRGB = GeneratePointCloudMaterialRGB();
            // Freezing makes each WPF material and brush read-only, so the same instance can be
            // shared by every mesh built later without change tracking.
            _TopDistanceMaterialRGB.Freeze();

            // TopBGR material.
            _TopDistanceMaterialBGR = GeneratePointCloudMaterialBGR();
            // The BGR material comes from its own generator and is frozen the same way, since it
            // is likewise handed out to every mesh.
            _TopDistanceMaterialBGR.Freeze();
            
            // TopGrays material.
            GradientStopCollection gray = new GradientStopCollection();

            // The gray ramp runs from a near-black 16,16,16 at offset 0 to white at offset 1, both
            // fully opaque.
            c.A = 255;
            c.R = 16;
            c.G = 16;
            c.B = 16;
            gray.Add(new GradientStop(c, 0.0));

            c.A = 255;
            c.R = 255;
            c.G = 255;
            c.B = 255;
            gray.Add(new GradientStop(c, 1.0));

            gray.Freeze();

            // The gradient runs along the diagonal from (0,0) to (1,1). The mesh renderer gives
            // each vertex texture coordinates with equal X and Y, placing it on this diagonal: a
            // coordinate of 0.5 lands on mid gray.
            LinearGradientBrush fireGradientBrush = new LinearGradientBrush(gray, new System.Windows.Point(0, 0), new System.Windows.Point(1, 1));
            fireGradientBrush.Freeze();

            // The brush is frozen before being wrapped, and the resulting material is frozen too,
            // because RenderTexturedCartesianMesh compares against this exact instance to decide
            // between amplitude and Z colouring.
            _TopDistanceMaterialGrays = new DiffuseMaterial(fireGradientBrush);
            _TopDistanceMaterialGrays.Freeze();

            // The shape materials differ in opacity. Mutable shapes use alpha 240 and safe and
            // warning detections 160, so they stay mostly see-through. Danger detections use 140,
            // the floor is fully opaque at 255, and the barrier uses 50, the most transparent.
            c.A = 240;
            c.R = Colors.CadetBlue.R;
            c.G = Colors.CadetBlue.G;
            c.B = Colors.CadetBlue.B;
            _MutableShapesMaterial = new DiffuseMaterial(new SolidColorBrush(c));
            _MutableShapesMaterial.Freeze();

            c.A = 160;
            c.R = Colors.Green.R;
            c.G = Colors.Green.G;
            c.B = Colors.Green.B;
            _SafeDetectionShapesMaterial = new DiffuseMaterial(new SolidColorBrush(c));
            _SafeDetectionShapesMaterial.Freeze();

            c.A = 160;
            c.R = Colors.Yellow.R;
            c.G = Colors.Yellow.G;
            c.B = Colors.Yellow.B;
            _WarningDetectionShapesMaterial = new DiffuseMaterial(new SolidColorBrush(c));
            _WarningDetectionShapesMaterial.Freeze();

            c.A = 140;
            c.R = Colors.Crimson.R;
            c.G = Colors.Crimson.G;
            c.B = Colors.Crimson.B;
            _DangerDetectionShapesMaterial = new DiffuseMaterial(new SolidColorBrush(c));
            _DangerDetectionShapesMaterial.Freeze();

            c.A = 255;
            c.R = Colors.DarkGray.R;
            c.G = Colors.DarkGray.G;
            c.B = Colors.DarkGray.B;
            _DetectionFloorMaterial = new DiffuseMaterial(new SolidColorBrush(c));
            _DetectionFloorMaterial.Freeze();

            // The barrier is the faintest material, at alpha 50 out of 255.
            c.A = 50;
            c.R = Colors.Orange.R;
            c.G = Colors.Orange.G;
            c.B = Colors.Orange.B;
            _DetectionBarrierMaterial = new DiffuseMaterial(new SolidColorBrush(c));
            _DetectionBarrierMaterial.Freeze();

            // A single white ambient light lights every face evenly, whatever its orientation.
            // Each call to this method adds one more light to _Model3DGroup.
            _Model3DGroup.Children.Add(new AmbientLight(Colors.White));
        }

        //////////////////////////////////////////////////
        // IMAGERY 3D MESH RENDERING CODE

        private void RenderTexturedCartesianMesh(TOFCapture capture, DisplayParameters displayParameters, bool showFilteredValues, bool showMotionOnly, GeometryModel3D geometryModel3D)
        {
            // Builds a triangle mesh from the capture's point grid into the given GeometryModel3D,
            // clipping by the application's extents and by the display ranges. It colours the mesh
            // by amplitude or by depth, depending on the heat-map style.
            MeshGeometry3D meshGeometry3D = new MeshGeometry3D();
            Material material;
            bool useGradientMapping = false;

            // Heat-map style 0 picks the gray material and turns on gradient mapping for the range
            // check; style 1 picks RGB and style 2 picks BGR. Any other value falls back to RGB.
            switch (displayParameters.HeatMapStyle3D)
            {
                case 0:
                    material = _TopDistanceMaterialGrays;
                    useGradientMapping = true;
                    break;

                case 1:
                    material = _TopDistanceMaterialRGB;
                    useGradientMapping = false;
                    break;

                case 2:
                    material = _TopDistanceMaterialBGR;
                    useGradientMapping = false;
                    break;

                default:
                    material = _TopDistanceMaterialRGB;
                    useGradientMapping = false;
                    break;
            }

            // Clip Stuff
                        
            TOFPoint point1NW;
            TOFPoint point1SW;
            TOFPoint point1NE;
            TOFPoint point1SE;

            // The clip coordinates are shorts because TransformPoint takes them by ref in that
            // type. Each corner is copied into these three locals before being transformed, so the
            // point stored in the capture is left untouched.
            short x = 0;
            short y = 0;
            short z = 0;

            TOFTransform clipTransform = null;

            bool clipIsEnabled = false;
            int clipMinimumX = 0;
            int clipMaximumX = 0;
            int clipMinimumY = 0;
            int clipMaximumY = 0;
            int clipMinimumZ = 0;
            int clipMaximumZ = 0;

            // Clipping is set up only when _ApplicationClip3DExtents is on; otherwise
            // clipIsEnabled stays false and no corner is tested against the extents below.
            if (_ApplicationClip3DExtents == true)
            {
                // Bin fill clips to its configured X and Y extents, and in Z from 1 up to the
                // configured maximum plus a border. Points are first moved through
                // _BinFill3DAntiLocateTransform, so the limits are compared in that transformed
                // frame.
                if (capture.SensorParameters.AppConfig.IsSingleBinFillEnabled == true)
                {
                    clipMinimumX = _BinFillInputMinimumX;
                    clipMaximumX = _BinFillInputMaximumX;
                    clipMinimumY = _BinFillInputMinimumY;
                    clipMaximumY = _BinFillInputMaximumY;
                    clipMinimumZ = 1;
                    clipMaximumZ = _BinFillInputMaximumZ + BINFILL_POINT_CLOUD_CLIP_BORDER_Zmm;
                    clipTransform = _BinFill3DAntiLocateTransform;
                    clipIsEnabled = true;
                }

                // Bulk flow is tested second, so when both applications are enabled, its limits
                // and its null transform replace the bin-fill ones.
                if (capture.SensorParameters.AppConfig.IsBulkFlowEnabled == true)
                {
                    // For belt direction 1 or 2, the belt runs along X, which is left effectively
                    // unbounded at ±10000, while Y is limited to the belt width around the lateral
                    // offset. For example, a width of 800 mm and an offset of 50 give Y from -350
                    // to 450. Any other direction swaps the roles of X and Y.
                    if (_FlowInputBeltDirection == 2 || _FlowInputBeltDirection == 1)
                    {
                        clipMinimumX = -10000;
                        clipMaximumX = 10000;
                        clipMinimumY = -(_FlowInputBeltWidthMM / 2) + _FlowInputSensorLateralOffsetMM;
                        clipMaximumY = (_FlowInputBeltWidthMM / 2) + _FlowInputSensorLateralOffsetMM;
                    }
                    else
                    {
                        clipMinimumX = -(_FlowInputBeltWidthMM / 2) + _FlowInputSensorLateralOffsetMM;
                        clipMaximumX = (_FlowInputBeltWidthMM / 2) + _FlowInputSensorLateralOffsetMM;
                        clipMinimumY = -10000;
                        clipMaximumY = 10000;
                    }
                    // The height limit is the sensor's height above the belt plus a border, and
                    // the lower bound of 1 drops points at or below zero.
                    clipMinimumZ = 1;
                    clipMaximumZ = _FlowInputSensorZHeightMM + FLOW_POINT_CLOUD_CLIP_BORDER_Zmm;
                    clipTransform = null;
                    clipIsEnabled = true;
                }
            }

            int masterIndex = 0;
            TOFPoint[] lastPixelRow = null;
            TOFPoint[] curPixelRow = null;
            // Both loops start at 1, so each step uses the pixel plus its left, upper and
            // upper-left neighbours. This gives (width-1)*(height-1) quads; for example, 320x240
            // pixels give 319*239 quads.
            for (int y2 = 1; y2 < capture.ImageHeight; y2++)
            {
                lastPixelRow = capture.Points[y2 - 1];
                curPixelRow = capture.Points[y2];
                for (int x2 = 1; x2 < capture.ImageWidth; x2++)
                {
                    point1NW = lastPixelRow[x2 - 1];
                    point1SW = curPixelRow[x2 - 1];
                    point1NE = lastPixelRow[x2];
                    point1SE = curPixelRow[x2];

                    // Motion filtering looks only at the SE corner's type. It applies only when
                    // the capture carries foreground data; without it, every quad passes this step
                    // even in motion-only mode.
                    if (showMotionOnly == true && capture.ForegroundData == true && point1SE.Type != TOFPointType.MOTION)
                    {
                        masterIndex++;
                        continue;
                    }

                    // In filtered mode, all four corners must be valid filtered points with a
                    // positive filtered Z; one bad corner drops the whole quad.
                    if (showFilteredValues == true)
                    {
                        if (point1NW.IsValidFilteredPoint == false || point1SW.IsValidFilteredPoint == false || point1NE.IsValidFilteredPoint == false || point1SE.IsValidFilteredPoint == false)
                        {
                            masterIndex++;
                            continue;
                        }

                        if (point1NW.FilteredZ <= 0 || point1SW.FilteredZ <= 0 || point1NE.FilteredZ <= 0 || point1SE.FilteredZ <= 0)
                        {
                            continue;
                        }
                        
                        // The extent clipping happens only in this filtered branch. In raw mode,
                        // quads are never clipped to the application extents.
                        if (clipIsEnabled == true)
                        {
                            // Each corner is transformed, when a transform is set, and then tested
                            // against the box; any corner outside it drops the whole quad.
                            x = point1NW.FilteredX; y = point1NW.FilteredY; z = point1NW.FilteredZ; if (clipTransform != null) clipTransform.TransformPoint(ref x, ref y, ref z);
                            if (x < clipMinimumX || x > clipMaximumX || y < clipMinimumY || y > clipMaximumY || z < clipMinimumZ || z > clipMaximumZ)
                            {
                                continue;
                            }

                            x = point1NE.FilteredX; y = point1NE.FilteredY; z = point1NE.FilteredZ; if (clipTransform != null) clipTransform.TransformPoint(ref x, ref y, ref z);
                            if (x < clipMinimumX || x > clipMaximumX || y < clipMinimumY || y > clipMaximumY || z < clipMinimumZ || z > clipMaximumZ)
                            {
                                continue;
                            }

                            x = point1SW.FilteredX; y = point1SW.FilteredY; z = point1SW.FilteredZ; if (clipTransform != null) clipTransform.TransformPoint(ref x, ref y, ref z);
                            if (x < clipMinimumX || x > clipMaximumX || y < clipMinimumY || y > clipMaximumY || z < clipMinimumZ || z > clipMaximumZ)
                            {
                                continue;
                            }

                            x = point1SE.FilteredX; y = point1SE.FilteredY; z = point1SE.FilteredZ; if (clipTransform != null) clipTransform.TransformPoint(ref x, ref y, ref z);
                            // The last corner is tested the same way, with the upper Z bound
                            // checked in the following statement.
                            if (x < clipMinimumX || x > clipMaximumX || y < clipMinimumY || y > clipMaximumY || z < clipMinimumZ)
                            {
                                continue;
                            }
                            if (z > clipMaximumZ) continue;
                        }
                    }
                    else
                    {
                        // Raw mode needs all four corners to be valid points with a positive raw
                        // Z, and applies no extent clip.
                        if (point1NW.IsValidPoint == false || point1SW.IsValidPoint == false || point1NE.IsValidPoint == false || point1SE.IsValidPoint == false)
                        {
                            masterIndex++;
                            continue;
                        }

                        if ((point1NW.Z <= 0) || (point1SW.Z <= 0) || (point1NE.Z <= 0) || (point1SE.Z <= 0))
                        {
                            continue;
                        }
                    }

                    // Every corner must also fall inside the display range. The gradient-mapping
                    // flag tells the range check whether the gray amplitude material is in use.
                    if (IsPointInDisplayRange(point1NW, _DisplayParameters, showFilteredValues, useGradientMapping) == false || IsPointInDisplayRange(point1SW, _DisplayParameters, showFilteredValues, useGradientMapping) == false || IsPointInDisplayRange(point1NE, _DisplayParameters, showFilteredValues, useGradientMapping) == false || IsPointInDisplayRange(point1SE, _DisplayParameters, showFilteredValues, useGradientMapping) == false)
                    {
                        masterIndex++;
                        continue;
                    }

                    // Render the points...

                    double pointNW_x;
                    double pointSW_x;
                    double pointNE_x;
                    double pointSE_x;

                    double pointNW_y;
                    double pointSW_y;
                    double pointNE_y;
                    double pointSE_y;

                    double pointNW_z;
                    double pointSW_z;
                    double pointNE_z;
                    double pointSE_z;

                    double pointNW_amplitude;
                    double pointSW_amplitude;
                    double pointNE_amplitude;
                    double pointSE_amplitude;

                    // From here on the quad is drawn, using either the filtered or the raw
                    // coordinates and amplitude of each corner, depending on the flag.
                    if (showFilteredValues == true)
                    {
                        pointNW_x = point1NW.FilteredX;
                        pointSW_x = point1SW.FilteredX;
                        pointNE_x = point1NE.FilteredX;
                        pointSE_x = point1SE.FilteredX;

                        pointNW_y = point1NW.FilteredY;
                        pointSW_y = point1SW.FilteredY;
                        pointNE_y = point1NE.FilteredY;
                        pointSE_y = point1SE.FilteredY;

                        pointNW_z = point1NW.FilteredZ;
                        pointSW_z = point1SW.FilteredZ;
                        pointNE_z = point1NE.FilteredZ;
                        pointSE_z = point1SE.FilteredZ;

                        pointNW_amplitude = point1NW.FilteredAmplitude;
                        pointSW_amplitude = point1SW.FilteredAmplitude;
                        pointNE_amplitude = point1NE.FilteredAmplitude;
                        pointSE_amplitude = point1SE.FilteredAmplitude;
                    }
                    else
                    {
                        pointNW_x = point1NW.X;
                        pointSW_x = point1SW.X;
                        pointNE_x = point1NE.X;
                        pointSE_x = point1SE.X;

                        pointNW_y = point1NW.Y;
                        pointSW_y = point1SW.Y;
                        pointNE_y = point1NE.Y;
                        pointSE_y = point1SE.Y;

                        pointNW_z = point1NW.Z;
                        pointSW_z = point1SW.Z;
                        pointNE_z = point1NE.Z;
                        pointSE_z = point1SE.Z;

                        pointNW_amplitude = point1NW.Amplitude;
                        pointSW_amplitude = point1SW.Amplitude;
                        pointNE_amplitude = point1NE.Amplitude;
                        pointSE_amplitude = point1SE.Amplitude;
                    }

                    // Perform any horizontal or vertical flip on points...

                    if (displayParameters.HorizontalFlip == true)
                    {
                        // The flips negate the sensor X or Y before the fixed negation further
                        // down.
                        pointNW_x = -pointNW_x;
                        pointSW_x = -pointSW_x;
                        pointNE_x = -pointNE_x;
                        pointSE_x = -pointSE_x;
                    }

                    // The vertical flip works the same way on Y as the horizontal flip does on X.
                    if (displayParameters.VerticalFlip == true)
                    {
                        pointNW_y = -pointNW_y;
                        pointSW_y = -pointSW_y;
                        pointNE_y = -pointNE_y;
                        pointSE_y = -pointSE_y;
                    }

                    // Melexis captures always use the unfiltered pixel amplitudes
                    if (capture is MelexisCapture)
                    {
                        // These raw amplitudes replace the filtered ones chosen above, but only
                        // the amplitude; the coordinates keep the filtered-or-raw choice.
                        pointNW_amplitude = point1NW.Amplitude;
                        pointSW_amplitude = point1SW.Amplitude;
                        pointNE_amplitude = point1NE.Amplitude;
                        pointSE_amplitude = point1SE.Amplitude;
                    }

                    // Each amplitude is clamped into AmplitudeLimits, so the gradient scale for
                    // the gray material always lies between the limit ends.
                    if (pointNW_amplitude < displayParameters.AmplitudeLimits.Minimum)
                    {
                        pointNW_amplitude = displayParameters.AmplitudeLimits.Minimum;
                    }
                    else if (pointNW_amplitude > displayParameters.AmplitudeLimits.Maximum)
                    {
                        pointNW_amplitude = displayParameters.AmplitudeLimits.Maximum;
                    }

                    if (pointSW_amplitude < displayParameters.AmplitudeLimits.Minimum)
                    {
                        pointSW_amplitude = displayParameters.AmplitudeLimits.Minimum;
                    }
                    else if (pointSW_amplitude > displayParameters.AmplitudeLimits.Maximum)
                    {
                        pointSW_amplitude = displayParameters.AmplitudeLimits.Maximum;
                    }

                    if (pointNE_amplitude < displayParameters.AmplitudeLimits.Minimum)
                    {
                        pointNE_amplitude = displayParameters.AmplitudeLimits.Minimum;
                    }
                    else if (pointNE_amplitude > displayParameters.AmplitudeLimits.Maximum)
                    {
                        pointNE_amplitude = displayParameters.AmplitudeLimits.Maximum;
                    }

                    if (pointSE_amplitude < displayParameters.AmplitudeLimits.Minimum)
                    {
                        pointSE_amplitude = displayParameters.AmplitudeLimits.Minimum;
                    }
                    else if (pointSE_amplitude > displayParameters.AmplitudeLimits.Maximum)
                    {
                        pointSE_amplitude = displayParameters.AmplitudeLimits.Maximum;
                    }

                    // X and Y are always negated when the scene point is built. With x = 120, no
                    // flip gives a render X of -120, while a horizontal flip gives +120. Z passes
                    // through unchanged.
                    _RenderPointNW.X = -pointNW_x;
                    _RenderPointNW.Y = -pointNW_y;
                    _RenderPointNW.Z = pointNW_z;

                    _RenderPointSW.X = -pointSW_x;
                    _RenderPointSW.Y = -pointSW_y;
                    _RenderPointSW.Z = pointSW_z;

                    _RenderPointNE.X = -pointNE_x;
                    _RenderPointNE.Y = -pointNE_y;
                    _RenderPointNE.Z = pointNE_z;

                    _RenderPointSE.X = -pointSE_x;
                    _RenderPointSE.Y = -pointSE_y;
                    _RenderPointSE.Z = pointSE_z;

                    // Calculate GradientPoint values...

                    if (material == _TopDistanceMaterialGrays)
                    {
                        // With the gray material, colour follows the clamped amplitude within
                        // AmplitudeLimits.
                        _RenderGradientPointNW.X = GetGradientScale(displayParameters.AmplitudeLimits.Minimum, displayParameters.AmplitudeLimits.Maximum, pointNW_amplitude);
                        _RenderGradientPointSW.X = GetGradientScale(displayParameters.AmplitudeLimits.Minimum, displayParameters.AmplitudeLimits.Maximum, pointSW_amplitude);
                        _RenderGradientPointNE.X = GetGradientScale(displayParameters.AmplitudeLimits.Minimum, displayParameters.AmplitudeLimits.Maximum, pointNE_amplitude);
                        _RenderGradientPointSE.X = GetGradientScale(displayParameters.AmplitudeLimits.Minimum, displayParameters.AmplitudeLimits.Maximum, pointSE_amplitude);
                    }
                    else
                    {
                        // The other materials are coloured by depth within ZMMLimits. The Z value
                        // is not clamped beforehand.
                        _RenderGradientPointNW.X = GetGradientScale(displayParameters.ZMMLimits.Minimum, displayParameters.ZMMLimits.Maximum, pointNW_z);
                        _RenderGradientPointSW.X = GetGradientScale(displayParameters.ZMMLimits.Minimum, displayParameters.ZMMLimits.Maximum, pointSW_z);
                        _RenderGradientPointNE.X = GetGradientScale(displayParameters.ZMMLimits.Minimum, displayParameters.ZMMLimits.Maximum, pointNE_z);
                        _RenderGradientPointSE.X = GetGradientScale(displayParameters.ZMMLimits.Minimum, displayParameters.ZMMLimits.Maximum, pointSE_z);
                    }

                    // Copying X into Y puts each texture coordinate on the diagonal that the
                    // gradient brushes run along.
                    _RenderGradientPointNW.Y = _RenderGradientPointNW.X;
                    _RenderGradientPointSW.Y = _RenderGradientPointSW.X;
                    _RenderGradientPointNE.Y = _RenderGradientPointNE.X;
                    _RenderGradientPointSE.Y = _RenderGradientPointSE.X;

                    // Triangle 1 (SW, NW, NE)
                    if (displayParameters.HorizontalFlip != displayParameters.VerticalFlip)
                    {
                        // Mirroring exactly one axis reverses the turning direction of the
                        // triangles. The vertex order is swapped in that case, so the faces keep
                        // facing the same way; flipping both axes, or neither, uses the other
                        // order.
                        meshGeometry3D.Positions.Add(_RenderPointSW);
                        meshGeometry3D.Positions.Add(_RenderPointNW);
                        meshGeometry3D.Positions.Add(_RenderPointNE);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointSW);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointNW);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointNE);
                    }
                    else
                    {
                        // Each quad adds six separate vertices and no TriangleIndices, so WPF
                        // reads every three consecutive positions as one triangle. Neighbouring
                        // quads do not share vertices.
                        meshGeometry3D.Positions.Add(_RenderPointNE);
                        meshGeometry3D.Positions.Add(_RenderPointNW);
                        meshGeometry3D.Positions.Add(_RenderPointSW);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointNE);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointNW);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointSW);
                    }

                    // Triangle 2 (SE, SW, NE)
                    if (displayParameters.HorizontalFlip != displayParameters.VerticalFlip)
                    {
                        // The second triangle follows the same flip rule. Its texture coordinates
                        // are added in step with the positions, so each vertex keeps its colour.
                        meshGeometry3D.Positions.Add(_RenderPointSE);
                        meshGeometry3D.Positions.Add(_RenderPointSW);
                        meshGeometry3D.Positions.Add(_RenderPointNE);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointSE);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointSW);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointNE);
                    }
                    else
                    {
                        // The shared Point3D and Point fields are structs, so each Add stores a
                        // copy and the fields can be overwritten for the next quad.
                        meshGeometry3D.Positions.Add(_RenderPointNE);
                        meshGeometry3D.Positions.Add(_RenderPointSW);
                        meshGeometry3D.Positions.Add(_RenderPointSE);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointNE);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointSW);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPointSE);
                    }
                }
            }

            // The new mesh replaces any previous geometry. The same material is set for the back
            // faces, so the surface stays visible from either side whatever the winding.
            geometryModel3D.Geometry = meshGeometry3D;
            geometryModel3D.Material = material;
            geometryModel3D.BackMaterial = material;
        }

        #endregion
    }
}

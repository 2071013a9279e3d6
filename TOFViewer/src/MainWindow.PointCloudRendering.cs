/*
 * Turns a time-of-flight capture into WPF 3D geometry for the viewer. Each accepted point becomes
 * a small flat square made of two triangles, and its texture coordinate picks a colour from a
 * gradient material. Detection blobs, flat-surface blobs and a safety floor and barrier become
 * boxes through Renderer3D.AddBoxToMesh. RenderPointCloud fills a GeometryModel3D that the caller
 * supplies, while the box methods return a new model, or null when nothing was added. All geometry
 * negates sensor X and Y, so the point cloud and the boxes line up in the same view.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using TOF3DLibrary;
using System.Windows.Forms;
using System.Windows.Media.Animation;

namespace TOFViewer {
    public partial class MainWindow : Window {
        /// <summary>
        /// Render the point cloud into a 3D representation
        /// </summary>
        private void RenderPointCloud(TOFCapture capture, DisplayParameters displayParameters, bool showFilteredValues, bool showMotionOnly, GeometryModel3D geometryModel3D) {
            MeshGeometry3D meshGeometry3D = new MeshGeometry3D();
            Material renderMaterial;
            bool grayscaleMode = false;
            // Style 0 is the only grayscale case, and it later colours points by amplitude instead
            // of Z. Any style value outside 0 to 2 falls back to the RGB material.
            switch (displayParameters.HeatMapStyle3D) {
                case 0:
                    renderMaterial = _TopDistanceMaterialGrays;
                    grayscaleMode = true;
                    break;
                case 1:
                    renderMaterial = _TopDistanceMaterialRGB;
                    break;
                case 2:
                    renderMaterial = _TopDistanceMaterialBGR;
                    break;
                default:
                    renderMaterial = _TopDistanceMaterialRGB;
                    break;
            }
            TOFPoint point = null;
            double size = 0;
            double decimationMultiple = 1;
            double pointX = 0;
            double pointY = 0;
            double pointZ = 0;
            double pointAmp = 0;
            TOFTransform antiLocateTransform = null;
            bool clip3DSpace = false;
            int clip3DLeftX = 0;
            int clip3DRightX = 0;
            int clip3DNearY = 0;
            int clip3DFarY = 0;
            // These six bounds form an axis-aligned box. They are only checked when clip3DSpace is
            // set, and only for filtered points.
            int clip3DReferenceZ = 0; // if this is non-zero then all points below this value are clipped
            int clip3DPointZCutoff = 0; // if this is non-zero then all points above this value are clipped
            // Bin fill and bulk flow are checked in sequence. If both are enabled, the bulk flow
            // block runs second and overwrites every bound, and it also clears the anti-locate
            // transform.
            if (_ApplicationClip3DExtents) {
                if (capture.SensorParameters.AppConfig.IsSingleBinFillEnabled) {
                    clip3DLeftX = _BinFillInputMinimumX;
                    clip3DRightX = _BinFillInputMaximumX;
                    clip3DNearY = _BinFillInputMinimumY;
                    clip3DFarY = _BinFillInputMaximumY;
                    clip3DReferenceZ = 1; // zero is absolute bottom, make sure we remove the actual floor
                    // The top of the clip box is the maximum bin input height plus a fixed border,
                    // so points somewhat above the bin are still shown.
                    clip3DPointZCutoff = _BinFillInputMaximumZ + this.BINFILL_POINT_CLOUD_CLIP_BORDER_Zmm;
                    antiLocateTransform = _BinFill3DAntiLocateTransform;
                    clip3DSpace = true;
                }
                if (capture.SensorParameters.AppConfig.IsBulkFlowEnabled) {
                    // With belt direction 1 or 2, X is left effectively unbounded at ±10000 and Y
                    // is limited to the belt width, centred on the lateral offset. For example,
                    // width 1000 and offset 100 give Y from -400 to 600. The width is halved with
                    // integer division.
                    if (_FlowInputBeltDirection == 2 || _FlowInputBeltDirection == 1) {
                        clip3DLeftX = -10000;
                        clip3DRightX = 10000;
                        clip3DNearY = (-(_FlowInputBeltWidthMM / 2)) + _FlowInputSensorLateralOffsetMM;
                        clip3DFarY = (_FlowInputBeltWidthMM / 2) + _FlowInputSensorLateralOffsetMM;
                    } else {
                        clip3DLeftX = (-(_FlowInputBeltWidthMM / 2)) + _FlowInputSensorLateralOffsetMM;
                        clip3DRightX = (_FlowInputBeltWidthMM / 2) + _FlowInputSensorLateralOffsetMM;
                        clip3DNearY = -10000;
                        clip3DFarY = 10000;
                    }
                    clip3DReferenceZ = 1; // zero is absolute bottom, make sure we remove the actual floor
                    clip3DPointZCutoff = _FlowInputSensorZHeightMM + this.FLOW_POINT_CLOUD_CLIP_BORDER_Zmm;
                    antiLocateTransform = null;
                    clip3DSpace = true;
                }
            }
            // Rows and columns are sampled every DecimationLevel steps, so fewer points are drawn.
            // The multiple enlarges each square so the sparser cloud still looks filled. Each
            // multiple is a bit under the level, for example 2.8 for level 3. Levels outside 1 to
            // 4 still step by DecimationLevel but keep the squares at multiple 1.
            switch (displayParameters.DecimationLevel) {
                case 1:
                    decimationMultiple = 1;
                    break;
                case 2:
                    decimationMultiple = 1.9;
                    break;
                case 3:
                    decimationMultiple = 2.8;
                    break;
                case 4:
                    decimationMultiple = 3.7;
                    break;
                default:
                    decimationMultiple = 1;
                    break;
            }
            TOFPoint[] rowArray = null;
            // Points are indexed as Points[y][x], so each row array is fetched once per row.
            for (int y = 0; y < capture.ImageHeight; y += displayParameters.DecimationLevel) {
                rowArray = capture.Points[y];
                for (int x = 0; x < capture.ImageWidth; x += displayParameters.DecimationLevel) {
                    point = rowArray[x];
                    // Good points
                    if (showFilteredValues) {
                        if (!point.IsValidFilteredPoint) {
                            continue;
                        }
                        else if (clip3DSpace) {
                            // The coordinates are copied into locals because TransformPoint takes
                            // them by ref. The clip test then runs in the transformed space
                            // without touching the point's own values.
                            short virtualX = point.FilteredX;
                            short virtualY = point.FilteredY;
                            short virtualZ = point.FilteredZ;
                            if (antiLocateTransform != null) {
                                antiLocateTransform.TransformPoint(ref virtualX, ref virtualY, ref virtualZ);
                            }
                            // Any single coordinate outside the box skips the point. With
                            // clip3DReferenceZ at 1, points at Z 0 (the floor) are dropped.
                            if ((virtualX < clip3DLeftX) || (virtualX > clip3DRightX) ||
                                (virtualY < clip3DNearY) || (virtualY > clip3DFarY) ||
                                (virtualZ < clip3DReferenceZ) || (virtualZ > clip3DPointZCutoff)) {
                                    continue;
                            }
                        }
                    }
                    else {
                        if (!point.IsValidPoint) {
                            continue;
                        }
                    }
                    // No clip, or clip match
                    if ((!showMotionOnly || !capture.ForegroundData || point.Type == TOFPointType.MOTION) &&
                         IsPointInDisplayRange(point, _DisplayParameters, showFilteredValues, grayscaleMode)) {
                        // Actually render now
                        if (showFilteredValues) {
                            pointX = point.FilteredX;
                            pointY = point.FilteredY;
                            pointZ = point.FilteredZ;
                            pointAmp = point.FilteredAmplitude;
                        }
                        else {
                            pointX = point.X;
                            pointY = point.Y;
                            pointZ = point.Z;
                            pointAmp = point.Amplitude;
                        }
                        // Flip coordinates if requested
                        if (displayParameters.HorizontalFlip) {
                            pointX = -pointX;
                        }
                        if (displayParameters.VerticalFlip) {
                            pointY = -pointY;
                        }
                        // For Melexis captures the raw amplitude is used even in filtered mode,
                        // replacing the filtered amplitude picked above.
                        if (capture is MelexisCapture) {
                            pointAmp = point.Amplitude;
                        }
                        // Clip ampltitude
                        if (pointAmp < displayParameters.AmplitudeLimits.Minimum) {
                            pointAmp = displayParameters.AmplitudeLimits.Minimum;
                        }
                        else if (pointAmp > displayParameters.AmplitudeLimits.Maximum) {
                            pointAmp = displayParameters.AmplitudeLimits.Maximum;
                        }
                        // The square's half-width grows with distance: Z/350, clamped to the range
                        // 0.5 to 40, then scaled by the decimation multiple. For example, Z 3500
                        // gives 10, and at level 2 that becomes 19, a square 38 units wide. Z 100
                        // gives 0.29, which is raised to 0.5.
                        size = pointZ / 350;
                        if (size < 0.5) {
                            size = 0.5;
                        }
                        else if (size > 40) {
                            size = 40;
                        }
                        size *= decimationMultiple;
                        // All four corners share the point's Z, so each square lies flat in the XY
                        // plane around the negated X and Y. The four shared _RenderPoint fields
                        // are Point3D structs, so reusing them for every point is fine because
                        // each Add stores a copy.
                        _RenderPointNW.X = -pointX - size;
                        _RenderPointNW.Y = -pointY - size;
                        _RenderPointNW.Z = pointZ;
                        _RenderPointSW.X = -pointX - size;
                        _RenderPointSW.Y = -pointY + size;
                        _RenderPointSW.Z = pointZ;
                        _RenderPointNE.X = -pointX + size;
                        _RenderPointNE.Y = -pointY - size;
                        _RenderPointNE.Z = pointZ;
                        _RenderPointSE.X = -pointX + size;
                        _RenderPointSE.Y = -pointY + size;
                        _RenderPointSE.Z = pointZ;
                        // Map colormap gradient based on Z or amplitude
                        if (renderMaterial == _TopDistanceMaterialGrays) {
                            _RenderGradientPoint.X = GetGradientScale(displayParameters.AmplitudeLimits.Minimum, displayParameters.AmplitudeLimits.Maximum, pointAmp);
                        }
                        else {
                            _RenderGradientPoint.X = GetGradientScale(displayParameters.ZMMLimits.Minimum, displayParameters.ZMMLimits.Maximum, pointZ);
                        }
                        // Build quadrilateral
                        meshGeometry3D.Positions.Add(_RenderPointNE);
                        meshGeometry3D.Positions.Add(_RenderPointNW);
                        meshGeometry3D.Positions.Add(_RenderPointSW);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPoint);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPoint);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPoint);
                        meshGeometry3D.Positions.Add(_RenderPointNE);
                        meshGeometry3D.Positions.Add(_RenderPointSW);
                        meshGeometry3D.Positions.Add(_RenderPointSE);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPoint);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPoint);
                        meshGeometry3D.TextureCoordinates.Add(_RenderGradientPoint);
                    }
                }
            }
            // The same material is set on both faces so the squares stay visible when the view is
            // rotated to look from behind.
            geometryModel3D.Geometry = meshGeometry3D;
            geometryModel3D.Material = renderMaterial;
            geometryModel3D.BackMaterial = renderMaterial;
        }

        /// <summary>
        /// Only blobs with valid Cartesian extents whose Y span lies within [minimumYDistanceMM,
        /// maximumYDistanceMM) get a box. The lower bound is inclusive and the upper bound
        /// exclusive.
        /// </summary>
        private GeometryModel3D RenderDetectionBoxes(TOFCapture capture, double minimumYDistanceMM, double maximumYDistanceMM, Material renderMaterial) {
            if (capture.DetectionBlobs.Count <= 0) {
                // With no blobs there is nothing to draw, so null is returned and no mesh is
                // created.
                return null;
            }
            MeshGeometry3D meshGeometry3D = new MeshGeometry3D();
            Point3D pointF1;
            Point3D pointF2;
            Point3D pointF3;
            Point3D pointF4;
            Point3D pointB1;
            Point3D pointB2;
            Point3D pointB3;
            Point3D pointB4;
            int count = 0;
            foreach (TOFBlob blob in capture.DetectionBlobs) {
                if (blob.CartesianExtentsValid && blob.MinimumYExtentMM >= minimumYDistanceMM && blob.MaximumYExtentMM < maximumYDistanceMM) {
                    // Build a box between these extents
                    pointF1 = new Point3D(-blob.MinimumXExtentMM, -blob.MaximumYExtentMM, blob.MaximumZExtentMM); // in
                    pointF2 = new Point3D(-blob.MaximumXExtentMM, -blob.MaximumYExtentMM, blob.MaximumZExtentMM); // out
                    pointF3 = new Point3D(-blob.MinimumXExtentMM, -blob.MinimumYExtentMM, blob.MaximumZExtentMM); // in
                    pointF4 = new Point3D(-blob.MaximumXExtentMM, -blob.MinimumYExtentMM, blob.MaximumZExtentMM); // out
                    pointB1 = new Point3D(-blob.MinimumXExtentMM, -blob.MaximumYExtentMM, blob.MinimumZExtentMM); // in
                    pointB2 = new Point3D(-blob.MaximumXExtentMM, -blob.MaximumYExtentMM, blob.MinimumZExtentMM); // out
                    pointB3 = new Point3D(-blob.MinimumXExtentMM, -blob.MinimumYExtentMM, blob.MinimumZExtentMM); // in
                    pointB4 = new Point3D(-blob.MaximumXExtentMM, -blob.MinimumYExtentMM, blob.MinimumZExtentMM); // out
                    Renderer3D.AddBoxToMesh(meshGeometry3D, ref count, pointF1, pointF2, pointF3, pointF4, pointB1, pointB2, pointB3, pointB4);
                }
            }
            // The model is returned only if AddBoxToMesh advanced count. Otherwise null is
            // returned, just as for an empty blob list.
            if (count > 0) {
                return new GeometryModel3D(meshGeometry3D, renderMaterial);
            }
            return null;
        }

        /// <summary>
        /// Only blobs with a major flat surface get a box. Its top is at the blob's peak surface
        /// height and its bottom at backgroundHeightMM, so the box spans from the background up to
        /// the surface.
        /// </summary>
        private GeometryModel3D RenderMutableBoxes(TOFCapture capture, Material renderMaterial, int backgroundHeightMM) {
            if (capture.DetectionBlobs.Count <= 0) {
                return null;
            }
            MeshGeometry3D meshGeometry3D = new MeshGeometry3D();
            Point3D pointF1;
            Point3D pointF2;
            Point3D pointF3;
            Point3D pointF4;
            Point3D pointB1;
            Point3D pointB2;
            Point3D pointB3;
            Point3D pointB4;
            int count = 0;
            foreach (TOFBlob blob in capture.DetectionBlobs) {
                if (blob.HasMajorFlatSurface) {
                    // Assume four surface points already have the reference plane applied if needed
                    pointF3 = new Point3D(-blob.SurfaceLeftFrontPoint.X, -blob.SurfaceLeftFrontPoint.Y, blob.PeakSurfacePoint);
                    pointF4 = new Point3D(-blob.SurfaceRightFrontPoint.X, -blob.SurfaceRightFrontPoint.Y, blob.PeakSurfacePoint);
                    pointB3 = new Point3D(-blob.SurfaceLeftRearPoint.X, -blob.SurfaceLeftRearPoint.Y, blob.PeakSurfacePoint);
                    pointB4 = new Point3D(-blob.SurfaceRightRearPoint.X, -blob.SurfaceRightRearPoint.Y, blob.PeakSurfacePoint);
                    // Bottom
                    pointF1 = new Point3D(pointF3.X, pointF3.Y, backgroundHeightMM); // in
                    pointF2 = new Point3D(pointF4.X, pointF4.Y, backgroundHeightMM); // out
                    pointB1 = new Point3D(pointB3.X, pointB3.Y, backgroundHeightMM); // in
                    pointB2 = new Point3D(pointB4.X, pointB4.Y, backgroundHeightMM); // out
                    // Here the bottom corners are passed before the top ones, unlike
                    // RenderDetectionBoxes, which passes the higher-Z F corners first.
                    Renderer3D.AddBoxToMesh(meshGeometry3D, ref count, pointF1, pointF2, pointB1, pointB2, pointF3, pointF4, pointB3, pointB4);
                }
            }
            if (count > 0) {
                return new GeometryModel3D(meshGeometry3D, renderMaterial);
            }
            return null;
        }

        /// <summary>
        /// Draws a slab 50 mm thick, from floorTopMM to floorTopMM + 50. It covers X between the
        /// left and right limits and Y between the front and rear limits, with both axes negated.
        /// </summary>
        private GeometryModel3D RenderSafetyDetectionFloor(int leftMM, int rightMM, int rearMM, int frontMM, int floorTopMM) {
            MeshGeometry3D meshGeometry3D = new MeshGeometry3D();
            Point3D pointF1;
            Point3D pointF2;
            Point3D pointF3;
            Point3D pointF4;
            Point3D pointB1;
            Point3D pointB2;
            Point3D pointB3;
            Point3D pointB4;
            int count = 0;
            // Floor cuboid
            pointF1 = new Point3D(-leftMM, -frontMM, floorTopMM);
            pointF2 = new Point3D(-rightMM, -frontMM, floorTopMM);
            pointF3 = new Point3D(-leftMM, -rearMM, floorTopMM);
            pointF4 = new Point3D(-rightMM, -rearMM, floorTopMM);
            pointB1 = new Point3D(pointF1.X, pointF1.Y, floorTopMM + 50);
            pointB2 = new Point3D(pointF2.X, pointF2.Y, floorTopMM + 50);
            pointB3 = new Point3D(pointF3.X, pointF3.Y, floorTopMM + 50);
            pointB4 = new Point3D(pointF4.X, pointF4.Y, floorTopMM + 50);
            // The higher-Z B corners are passed first, as in the other box calls where the higher
            // face leads.
            Renderer3D.AddBoxToMesh(meshGeometry3D, ref count, pointB1, pointB2, pointB3, pointB4, pointF1, pointF2, pointF3, pointF4);
            if (count > 0) {
                // The slab always adds corners, so the null branch only applies if AddBoxToMesh
                // leaves count at zero.
                return new GeometryModel3D(meshGeometry3D, _DetectionFloorMaterial);
            }
            return null;
        }

        /// <summary>
        /// Draws a thin wall across X from the left to the right limit, rising from Z 0 to
        /// floorTopMM.
        /// </summary>
        private GeometryModel3D RenderSafetyDetectionBarrier(int leftMM, int rightMM, int floorTopMM) {
            MeshGeometry3D meshGeometry3D = new MeshGeometry3D();
            Point3D pointF1;
            Point3D pointF2;
            Point3D pointF3;
            Point3D pointF4;
            Point3D pointB1;
            Point3D pointB2;
            Point3D pointB3;
            Point3D pointB4;
            int count = 0;
            // Wall
            pointF1 = new Point3D(-leftMM, -295, 0);
            pointF2 = new Point3D(-rightMM, -295, 0);
            pointF3 = new Point3D(-leftMM, -300, 0);
            pointF4 = new Point3D(-rightMM, -300, 0);
            pointB1 = new Point3D(pointF1.X, pointF1.Y, floorTopMM);
            pointB2 = new Point3D(pointF2.X, pointF2.Y, floorTopMM);
            pointB3 = new Point3D(pointF3.X, pointF3.Y, floorTopMM);
            pointB4 = new Point3D(pointF4.X, pointF4.Y, floorTopMM);
            Renderer3D.AddBoxToMesh(meshGeometry3D, ref count, pointB1, pointB2, pointB3, pointB4, pointF1, pointF2, pointF3, pointF4);
            if (count > 0) {
                return new GeometryModel3D(meshGeometry3D, _DetectionBarrierMaterial);
            }
            return null;
        }
    }
}

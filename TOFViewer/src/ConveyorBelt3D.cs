/*
 * Builds a WPF 3D model of a conveyor belt and keeps a caller-supplied Model3DGroup in step with
 * it; the model holds the belt surface, two side walls, a flow-direction arrow with a shadow and a
 * translucent scan-area box. DefineBelt stores the dimensions and flags a refresh. UpdateRendering
 * then removes any displayed models and calls RenderConveyorBelt, RenderFlowDirectionArrows and
 * RenderScanArea, which each append to _BeltModel3DList, and then adds that list to the group.
 * Materials are static, frozen and shared by all instances, while the surface helpers belong to
 * each instance and are reconfigured on every rebuild.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Collections.Generic;

namespace TOFViewer
{
    public class ConveyorBelt3D
    {
        //================================================================================
        //
        //          Here we define the materials that are required while rendering the
        //          conveyor belt section of the display object.  Note that we are using
        //          the alpha channel of each color to specify a transparency level.  You
        //          should be able to see the results of this transparency on the 3D
        //          representation of the scan area above the belt.
        //

        //              Scan area materials
        private static readonly DiffuseMaterial _ScanAreaOutsideMaterial;
        /// <summary>
        /// Each scan-area surface takes an outside material as FrontMaterial and an inside material
        /// as BackMaterial. The wall pair is blue and the edge pair white and grey, with alpha 85
        /// or 119 out of 255 so the belt stays visible through them.
        /// </summary>
        private static readonly DiffuseMaterial _ScanAreaInsideMaterial;
        private static readonly DiffuseMaterial _ScanAreaEdgeOutsideMaterial;
        private static readonly DiffuseMaterial _ScanAreaEdgeInsideMaterial;

        //              Belt materials
        private static readonly DiffuseMaterial _BeltSurfaceFrontMaterial;
        /// <summary>
        /// Belt materials are fully opaque (alpha 255), and each pair is lighter on the front than
        /// on the back.
        /// </summary>
        private static readonly DiffuseMaterial _BeltSurfaceBackMaterial;
        private static readonly DiffuseMaterial _BeltSideWallOutsideMaterial;
        private static readonly DiffuseMaterial _BeltSideWallInsideMaterial;

        //              Belt flow direction indicator
        private static readonly Material _BeltDirectionArrowFrontMaterial;
        /// <summary>
        /// Declared as the Material base type but given DiffuseMaterial instances; they go into the
        /// arrow helper's TopMaterial and BottomMaterial.
        /// </summary>
        private static readonly Material _BeltDirectionArrowBackMaterial;
        /// <summary>
        /// This is the black top material for the arrow's shadow copy, which is rendered with no
        /// bottom material.
        /// </summary>
        private static readonly Material _BeltDirectionArrowShadowFrontMaterial;

        //              Normal vector used while rendering
        private static Vector3D _RenderNormal3D = new Vector3D(0.0, 0.0, 0.0);

        /// <summary>
        /// True from the moment UpdateRendering adds the built models to the group until it removes
        /// them again; only UpdateRendering changes it.
        /// </summary>
        private bool _IsDisplayed;

        //
        //          Define available materials
        //
        //================================================================================

        static ConveyorBelt3D()
        {
            // One Color value is reused for every material, with all four channels set before each
            // brush is made. Because Color is a struct, each brush gets its own copy, so later
            // edits leave earlier brushes unchanged.
            Color materialColor;

            //              Scan area materials
            materialColor = new Color();
            // Alpha 85 of 255 is about one third opaque; the inside variant below uses 119, a
            // little under half.
            materialColor.A = 85; materialColor.R = 0; materialColor.G = 0; materialColor.B = 255;
            _ScanAreaOutsideMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            // Freezing makes the material read-only, which lets one static instance be shared by
            // every ConveyorBelt3D and used across threads without copying.
            _ScanAreaOutsideMaterial.Freeze();

            materialColor.A = 119; materialColor.R = 0; materialColor.G = 0; materialColor.B = 187;
            _ScanAreaInsideMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            _ScanAreaInsideMaterial.Freeze();

            materialColor.A = 85; materialColor.R = 255; materialColor.G = 255; materialColor.B = 255;
            _ScanAreaEdgeOutsideMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            _ScanAreaEdgeOutsideMaterial.Freeze();

            materialColor.A = 119; materialColor.R = 170; materialColor.G = 170; materialColor.B = 170;
            _ScanAreaEdgeInsideMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            _ScanAreaEdgeInsideMaterial.Freeze();

            //              Belt materials
            materialColor.A = 255; materialColor.R = 80; materialColor.G = 80; materialColor.B = 80;
            _BeltSurfaceFrontMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            _BeltSurfaceFrontMaterial.Freeze();

            materialColor.A = 255; materialColor.R = 48; materialColor.G = 48; materialColor.B = 48;
            _BeltSurfaceBackMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            _BeltSurfaceBackMaterial.Freeze();

            materialColor.A = 255; materialColor.R = 224; materialColor.G = 224; materialColor.B = 224;
            _BeltSideWallOutsideMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            _BeltSideWallOutsideMaterial.Freeze();

            materialColor.A = 255; materialColor.R = 160; materialColor.G = 160; materialColor.B = 160;
            _BeltSideWallInsideMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            _BeltSideWallInsideMaterial.Freeze();

            //              Belt flow direction indicator
            materialColor.A = 255; materialColor.R = 255; materialColor.G = 255; materialColor.B = 255;
            // The arrow's top is opaque white and its underside opaque mid grey.
            _BeltDirectionArrowFrontMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            _BeltDirectionArrowFrontMaterial.Freeze();

            materialColor.A = 255; materialColor.R = 112; materialColor.G = 112; materialColor.B = 112;
            _BeltDirectionArrowBackMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            _BeltDirectionArrowBackMaterial.Freeze();

            materialColor.A = 255; materialColor.R = 0; materialColor.G = 0; materialColor.B = 0;
            _BeltDirectionArrowShadowFrontMaterial = new DiffuseMaterial(new SolidColorBrush(materialColor));
            _BeltDirectionArrowShadowFrontMaterial.Freeze();

        }

        /// <summary>
        /// Removes the model from the group's children and, only when that removal succeeds, sets
        /// the caller's variable to null through the ref parameter. A null group or null model
        /// leaves both untouched. A model that is not in the group leaves the reference as it was.
        /// </summary>
        private void Remove3dModelFromGroup(Model3DGroup group, ref GeometryModel3D model)
        {
            //
            //          This function removes the callers instance of the specified 3D model
            //          from the also specified display model group
            //
            if ((group != null) && (model != null))
            {
                if (group.Children.Remove(model) == true)
                {
                    {
                        model = null;
                    }
                }
            }
        }

        /// <summary>
        /// Configures the four translucent scan-area surfaces, two long side walls and two short
        /// floor strips at the ends, and appends their rendered models to _BeltModel3DList after
        /// whatever the earlier render methods added. It reads only the dimension fields set by
        /// DefineBelt, so it reflects whichever DefineBelt call came before it.
        /// </summary>
        private void RenderScanArea()
        {
            GeometryModel3D modelObject = null;
            int geoXMin = 0;
            int geoXMax = 0;
            int geoYMin = 0;
            int geoYMax = 0;
            int zLower = 0;
            int zUpper = 0;

            //              Setup on general instructions related to scan area object renedering
            {
                //              LeftOrTop Side(Outside)
                {
                    //          Setup on general instructions related to object renedering
                    {
                        // The walls take the blue outside/inside pair, and the floor strips
                        // further down take the white/grey edge pair. Both multipliers are -1
                        // here, as on every helper in this class.
                        _RenderedScanLeftOrTopSide3D.XMultiplier = -1;
                        _RenderedScanLeftOrTopSide3D.YMultiplier = -1;
                        _RenderedScanLeftOrTopSide3D.FrontMaterial = _ScanAreaOutsideMaterial;
                        _RenderedScanLeftOrTopSide3D.BackMaterial = _ScanAreaInsideMaterial;
                    }
                    //
                    //          Setup on general instructions specific to object renedering
                    //
                    //          Setup on RightOrBottom Side(Outside)
                    {
                        _RenderedScanRightOrBottomSide3D.XMultiplier = -1;
                        _RenderedScanRightOrBottomSide3D.YMultiplier = -1;
                        _RenderedScanRightOrBottomSide3D.FrontMaterial = _ScanAreaOutsideMaterial;
                        _RenderedScanRightOrBottomSide3D.BackMaterial = _ScanAreaInsideMaterial;
                    }
                    //
                    //          Setup on general instructions specific to object renedering
                    //
                    //          LeftOrTop Floor(Underside)
                    {
                        _RenderedScanLeftOrTopFloor3D.XMultiplier = -1;
                        _RenderedScanLeftOrTopFloor3D.YMultiplier = -1;
                        _RenderedScanLeftOrTopFloor3D.FrontMaterial = _ScanAreaEdgeOutsideMaterial;
                        _RenderedScanLeftOrTopFloor3D.BackMaterial = _ScanAreaEdgeInsideMaterial;
                    }
                }
            }
            //
            //          Setup on general instructions related to scan area object renedering
            //
            //          Setup on general instructions related to scan area object renedering
            {
                //          Setup on general instructions related to object renedering
                {
                    _RenderedScanRightOrBottomFloor3D.XMultiplier = -1;
                    _RenderedScanRightOrBottomFloor3D.YMultiplier = -1;
                    _RenderedScanRightOrBottomFloor3D.FrontMaterial = _ScanAreaEdgeOutsideMaterial;
                    _RenderedScanRightOrBottomFloor3D.BackMaterial = _ScanAreaEdgeInsideMaterial;
                }
            }
            //
            //          Setup on dimensions of scan area(Using FlowDirection to define dimensions)
            //
            //          Setup on dimensions of scan area(Using FlowDirection to define either one of the X/Y run to be -1/1)
            {
                // The flow direction only chooses which axis the scan length runs along. Both X
                // codes put it on X and the belt width on Y. Both Y codes, and any unrecognised
                // value, fall to the default branch with the axes swapped.
                switch (_BeltFlowDirection)
                {
                    case FlowDefinitions.FLOW_BELT_DIRECTION_POSITIVE_X:
                    case FlowDefinitions.FLOW_BELT_DIRECTION_NEGATIVE_X:
                        {
                            geoXMin = -(_ScanAreaLengthMM / 2);
                            geoXMax = +(_ScanAreaLengthMM / 2);
                            // The width is inset by 1 mm on each side, so the scan walls sit just
                            // inside the belt side walls that RenderConveyorBelt draws at the full
                            // half-width instead of in the same plane. Integer halving drops an
                            // odd millimetre: a width of 501 gives a half-width of 250.
                            geoYMin = -(_BeltWidthMM / 2) + 1 + _LateralOffsetMM;
                            geoYMax = +(_BeltWidthMM / 2) - 1 + _LateralOffsetMM;
                            // The box spans from _ScanAreaHeightMM below the belt top up to the
                            // belt top itself, on the same side of the belt plane as the side
                            // walls and the arrow.
                            zLower = _BeltTopZMM - _ScanAreaHeightMM;
                            zUpper = _BeltTopZMM;

                            //          Render the LeftOrTop Side outside of scan area 
                            {
                                // Each wall is a rectangle given corner by corner: along its lower
                                // edge, then back along its upper edge. The opposite wall runs its
                                // lower edge in the reverse direction, so the two are wound
                                // oppositely.
                                _RenderedScanLeftOrTopSide3D.SetP1(geoXMin, geoYMin, zLower);
                                _RenderedScanLeftOrTopSide3D.SetP2(geoXMax, geoYMin, zLower);
                                _RenderedScanLeftOrTopSide3D.SetP3(geoXMax, geoYMin, zUpper);
                                _RenderedScanLeftOrTopSide3D.SetP4(geoXMin, geoYMin, zUpper);
                            }
                            //
                            //          Render the RightOrBottom Side outside of scan area 
                            {
                                _RenderedScanRightOrBottomSide3D.SetP1(geoXMax, geoYMax, zLower);
                                _RenderedScanRightOrBottomSide3D.SetP2(geoXMin, geoYMax, zLower);
                                _RenderedScanRightOrBottomSide3D.SetP3(geoXMin, geoYMax, zUpper);
                                _RenderedScanRightOrBottomSide3D.SetP4(geoXMax, geoYMax, zUpper);
                            }
                            //
                            //          Render the LeftOrTop Floor of the scan area 
                            {
                                // Each floor strip is 20 mm long and reaches outward past one end
                                // of the box. It lies 5 mm in from the belt-top Z and spans the
                                // inset width.
                                _RenderedScanLeftOrTopFloor3D.SetP1(geoXMin - 20, geoYMin, zUpper - 5);
                                _RenderedScanLeftOrTopFloor3D.SetP2(geoXMin - 20, geoYMax, zUpper - 5);
                                _RenderedScanLeftOrTopFloor3D.SetP3(geoXMin, geoYMax, zUpper - 5);
                                _RenderedScanLeftOrTopFloor3D.SetP4(geoXMin, geoYMin, zUpper - 5);
                            }
                            //
                            //          Render the RightOrBottom Floor of the scan area 
                            {
                                // This mirrors the strip above at the other end of the box,
                                // running from geoXMax out to geoXMax + 20.
                                _RenderedScanRightOrBottomFloor3D.SetP1(geoXMax + 20, geoYMin, zUpper - 5);
                                _RenderedScanRightOrBottomFloor3D.SetP2(geoXMax + 20, geoYMax, zUpper - 5);
                                _RenderedScanRightOrBottomFloor3D.SetP3(geoXMax, geoYMax, zUpper - 5);
                                _RenderedScanRightOrBottomFloor3D.SetP4(geoXMax, geoYMin, zUpper - 5);
                            }
                            break;
                        }

                    case FlowDefinitions.FLOW_BELT_DIRECTION_POSITIVE_Y:
                    case FlowDefinitions.FLOW_BELT_DIRECTION_NEGATIVE_Y:
                    default:
                        {
                            // Worked with the defaults (width 500, offset 250, scan length 800,
                            // height 400, belt top 1750): X runs 1 to 499, Y runs -400 to 400 and
                            // Z runs 1350 to 1750. The floor strips then cover Y -420 to -400 and
                            // 400 to 420 at Z 1745.
                            geoXMin = -(_BeltWidthMM / 2) + 1 + _LateralOffsetMM;
                            geoXMax = +(_BeltWidthMM / 2) - 1 + _LateralOffsetMM;
                            geoYMin = -(_ScanAreaLengthMM / 2);
                            geoYMax = +(_ScanAreaLengthMM / 2);
                            zLower = _BeltTopZMM - _ScanAreaHeightMM;
                            zUpper = _BeltTopZMM;

                            //          Render the LeftOrTop Side outside of scan area
                            {
                                _RenderedScanLeftOrTopSide3D.SetP1(geoXMin, geoYMax, zLower);
                                _RenderedScanLeftOrTopSide3D.SetP2(geoXMin, geoYMin, zLower);
                                _RenderedScanLeftOrTopSide3D.SetP3(geoXMin, geoYMin, zUpper);
                                _RenderedScanLeftOrTopSide3D.SetP4(geoXMin, geoYMax, zUpper);
                            }
                            //
                            //          Render the RightOrBottom Side outside of scan area 
                            {
                                _RenderedScanRightOrBottomSide3D.SetP1(geoXMax, geoYMin, zLower);
                                _RenderedScanRightOrBottomSide3D.SetP2(geoXMax, geoYMax, zLower);
                                _RenderedScanRightOrBottomSide3D.SetP3(geoXMax, geoYMax, zUpper);
                                _RenderedScanRightOrBottomSide3D.SetP4(geoXMax, geoYMin, zUpper);
                            }
                            //
                            //          Render the LeftOrTop Floor of the scan area 
                            {
                                _RenderedScanLeftOrTopFloor3D.SetP1(geoXMin, geoYMin - 20, zUpper - 5);
                                _RenderedScanLeftOrTopFloor3D.SetP2(geoXMax, geoYMin - 20, zUpper - 5);
                                _RenderedScanLeftOrTopFloor3D.SetP3(geoXMax, geoYMin, zUpper - 5);
                                _RenderedScanLeftOrTopFloor3D.SetP4(geoXMin, geoYMin, zUpper - 5);
                            }
                            //
                            //          Render the RightOrBottom Floor of the scan area 
                            {
                                _RenderedScanRightOrBottomFloor3D.SetP1(geoXMin, geoYMax + 20, zUpper - 5);
                                _RenderedScanRightOrBottomFloor3D.SetP2(geoXMax, geoYMax + 20, zUpper - 5);
                                _RenderedScanRightOrBottomFloor3D.SetP3(geoXMax, geoYMax, zUpper - 5);
                                _RenderedScanRightOrBottomFloor3D.SetP4(geoXMin, geoYMax, zUpper - 5);
                            }
                            break;
                        }
                }//switch (_BeltFlowDirection)
                //
                //          Setup on dimensions of scan area(Using FlowDirection to define either one of the X/Y run to be -1/1)
            }
            //
            //          Setup on dimensions of scan area(Using FlowDirection to define dimensions)
            {
                // Render is called only after all corners and materials are set. The four models
                // are appended in this order, which is the order UpdateRendering later adds them
                // to the group.
                modelObject = _RenderedScanLeftOrTopSide3D.Render();
                _BeltModel3DList.Add(modelObject);
                //
                modelObject = _RenderedScanRightOrBottomSide3D.Render();
                _BeltModel3DList.Add(modelObject);
                //
                modelObject = _RenderedScanLeftOrTopFloor3D.Render();
                _BeltModel3DList.Add(modelObject);
                //
                modelObject = _RenderedScanRightOrBottomFloor3D.Render();
                _BeltModel3DList.Add(modelObject);
            }
        }//private void RenderScanArea()

        /// <summary>
        /// Builds the opaque belt, one flat surface and two side walls, and appends them to
        /// _BeltModel3DList. Unlike the scan area, it uses the full belt width with no inset and
        /// the full belt length along the flow axis.
        /// </summary>
        private void RenderConveyorBelt()
        {
            GeometryModel3D modelObject = null;
            int geoXMin = 0;
            int geoXMax = 0;
            int geoYMin = 0;
            int geoYMax = 0;
            int zLower = 0;
            int zUpper = 0;

            //          Setup on general instructions related to conveyor belt activities
            {
                // The belt surface itself is a flat rectangle placed exactly at _BeltTopZMM.
                zLower = _BeltTopZMM;
                zUpper = _BeltTopZMM + _BeltThicknessMM;

                //          Setup on general instructions related to object renedering
                {
                    // The belt surface takes the opaque grey pair, with a lighter front and a
                    // darker back.
                    _RenderedBeltSurface3D.XMultiplier = -1;
                    _RenderedBeltSurface3D.YMultiplier = -1;
                    _RenderedBeltSurface3D.FrontMaterial = _BeltSurfaceFrontMaterial;
                    _RenderedBeltSurface3D.BackMaterial = _BeltSurfaceBackMaterial;
                }
                //
                //          Setup on dimensions of conveyor belt(Using FlowDirection to define dimensions)
                {
                    switch (_BeltFlowDirection)
                    {
                        case FlowDefinitions.FLOW_BELT_DIRECTION_POSITIVE_X:
                        case FlowDefinitions.FLOW_BELT_DIRECTION_NEGATIVE_X:
                            {
                                // With an X flow the length runs along X and the lateral offset
                                // shifts the belt along Y; the Y branch swaps the axes.
                                geoXMin = -(_BeltLengthMM / 2);
                                geoXMax = +(_BeltLengthMM / 2);
                                geoYMin = -(_BeltWidthMM / 2) + _LateralOffsetMM;
                                geoYMax = +(_BeltWidthMM / 2) + _LateralOffsetMM;
                                break;
                            }

                        case FlowDefinitions.FLOW_BELT_DIRECTION_POSITIVE_Y:
                        case FlowDefinitions.FLOW_BELT_DIRECTION_NEGATIVE_Y:
                        default:
                            {
                                // Worked with the defaults (Y flow, length 2000, width 500, offset
                                // 250): the surface spans X 0 to 500 and Y -1000 to 1000 at Z
                                // 1750.
                                geoXMin = -(_BeltWidthMM / 2) + _LateralOffsetMM;
                                geoXMax = +(_BeltWidthMM / 2) + _LateralOffsetMM;
                                geoYMin = -(_BeltLengthMM / 2);
                                geoYMax = +(_BeltLengthMM / 2);
                                break;
                            }
                    }//switch (_BeltFlowDirection)
                }
                //
                //          Setup on dimensions of conveyor belt(Using FlowDirection to define dimensions)
                //
                //          Setup on dimensions of conveyor belt(Using FlowDirection to define dimensions)
                {
                    // The corners go around the rectangle in one direction, all at the same Z. The
                    // surface is rendered and appended before the wall helpers are touched.
                    _RenderedBeltSurface3D.SetP1(geoXMin, geoYMin, zLower);
                    _RenderedBeltSurface3D.SetP2(geoXMax, geoYMin, zLower);
                    _RenderedBeltSurface3D.SetP3(geoXMax, geoYMax, zLower);
                    _RenderedBeltSurface3D.SetP4(geoXMin, geoYMax, zLower);
                    modelObject = _RenderedBeltSurface3D.Render();
                    _BeltModel3DList.Add(modelObject);
                }
            }
            //
            //          Setup on general instructions related to conveyor belt activities
            //
            //          Setup on general instructions related to conveyor belt activities
            {
                //          Setup on dimensions of conveyor belt edge A(Using FlowDirection to define either one of the X/Y run to be -1/1)
                {
                    _RenderedBeltEdgeLeftOrTopSide3D.XMultiplier = -1;
                    _RenderedBeltEdgeLeftOrTopSide3D.YMultiplier = -1;
                    _RenderedBeltEdgeLeftOrTopSide3D.FrontMaterial = _BeltSideWallOutsideMaterial;
                    _RenderedBeltEdgeLeftOrTopSide3D.BackMaterial = _BeltSideWallInsideMaterial;
                }
                //
                //          Setup on dimensions of conveyor belt edge B(Using FlowDirection to define either one of the X/Y run to be -1/1)
                {
                    _RenderedBeltEdgeRightOrBottomSide3D.XMultiplier = -1;
                    _RenderedBeltEdgeRightOrBottomSide3D.YMultiplier = -1;
                    _RenderedBeltEdgeRightOrBottomSide3D.FrontMaterial = _BeltSideWallOutsideMaterial;
                    _RenderedBeltEdgeRightOrBottomSide3D.BackMaterial = _BeltSideWallInsideMaterial;
                }
                //
                //          Setup on dimensions of conveyor belt(Using FlowDirection to define dimensions)
                {
                    switch (_BeltFlowDirection)
                    {
                        case FlowDefinitions.FLOW_BELT_DIRECTION_POSITIVE_X:
                        case FlowDefinitions.FLOW_BELT_DIRECTION_NEGATIVE_X:
                            {
                                geoXMin = -(_BeltLengthMM / 2);
                                geoXMax = +(_BeltLengthMM / 2);
                                geoYMin = -(_BeltWidthMM / 2) + _LateralOffsetMM;
                                geoYMax = +(_BeltWidthMM / 2) + _LateralOffsetMM;
                                // The side walls hang from the belt top toward lower Z by
                                // _BeltSideWallHeightMM. With the defaults that is Z 1710 to 1750
                                // at the belt's outer edges, which are Y 0 and 500 for an X flow
                                // with offset 250.
                                zLower = _BeltTopZMM - _BeltSideWallHeightMM;
                                zUpper = _BeltTopZMM;

                                //          Render the belt's left edge
                                {
                                    // As in RenderScanArea, the two walls run their lower edges in
                                    // opposite directions.
                                    _RenderedBeltEdgeLeftOrTopSide3D.SetP1(geoXMin, geoYMin, zLower);
                                    _RenderedBeltEdgeLeftOrTopSide3D.SetP2(geoXMax, geoYMin, zLower);
                                    _RenderedBeltEdgeLeftOrTopSide3D.SetP3(geoXMax, geoYMin, zUpper);
                                    _RenderedBeltEdgeLeftOrTopSide3D.SetP4(geoXMin, geoYMin, zUpper);
                                }
                                //
                                //          Render the belt's right edge
                                {
                                    _RenderedBeltEdgeRightOrBottomSide3D.SetP1(geoXMax, geoYMax, zLower);
                                    _RenderedBeltEdgeRightOrBottomSide3D.SetP2(geoXMin, geoYMax, zLower);
                                    _RenderedBeltEdgeRightOrBottomSide3D.SetP3(geoXMin, geoYMax, zUpper);
                                    _RenderedBeltEdgeRightOrBottomSide3D.SetP4(geoXMax, geoYMax, zUpper);
                                }
                                break;
                            }

                        case FlowDefinitions.FLOW_BELT_DIRECTION_POSITIVE_Y:
                        case FlowDefinitions.FLOW_BELT_DIRECTION_NEGATIVE_Y:
                        default:
                            {
                                geoXMin = -(_BeltWidthMM / 2) + _LateralOffsetMM;
                                geoXMax = +(_BeltWidthMM / 2) + _LateralOffsetMM;
                                geoYMin = -(_BeltLengthMM / 2);
                                geoYMax = +(_BeltLengthMM / 2);
                                zLower = _BeltTopZMM - _BeltSideWallHeightMM;
                                zUpper = _BeltTopZMM;

                                //          Render the belt's left edge
                                {
                                    _RenderedBeltEdgeLeftOrTopSide3D.SetP1(geoXMin, geoYMax, zLower);
                                    _RenderedBeltEdgeLeftOrTopSide3D.SetP2(geoXMin, geoYMin, zLower);
                                    _RenderedBeltEdgeLeftOrTopSide3D.SetP3(geoXMin, geoYMin, zUpper);
                                    _RenderedBeltEdgeLeftOrTopSide3D.SetP4(geoXMin, geoYMax, zUpper);
                                }
                                //
                                //          Render the belt's right edge
                                {
                                    _RenderedBeltEdgeRightOrBottomSide3D.SetP1(geoXMax, geoYMin, zLower);
                                    _RenderedBeltEdgeRightOrBottomSide3D.SetP2(geoXMax, geoYMax, zLower);
                                    _RenderedBeltEdgeRightOrBottomSide3D.SetP3(geoXMax, geoYMax, zUpper);
                                    _RenderedBeltEdgeRightOrBottomSide3D.SetP4(geoXMax, geoYMin, zUpper);
                                }
                                break;
                            }
                    }//switch (_BeltFlowDirection)
                }
                //
                //          Setup on dimensions of conveyor belt(Using FlowDirection to define dimensions)
            }
            //
            //          Setup on general instructions related to conveyor belt activities
            {
                // Both walls are appended after the surface, so this method leaves surface, left
                // wall and right wall in that order.
                modelObject = _RenderedBeltEdgeLeftOrTopSide3D.Render();
                _BeltModel3DList.Add(modelObject);
                //
                modelObject = _RenderedBeltEdgeRightOrBottomSide3D.Render();
                _BeltModel3DList.Add(modelObject);
            }
        }

        /// <summary>
        /// Builds a flat arrow that points along the flow direction near the belt end it points
        /// away from, plus a black copy just off the belt surface as its shadow. All sizes come
        /// from the belt width only. The head is widthMM wide and squareUnits deep, and the shaft
        /// is lengthMM wide and geoUnits long.
        /// </summary>
        private void RenderFlowDirectionArrows()
        {
            GeometryModel3D modelObject = null;
            // These use integer thirds and fifths: a 500 mm belt gives a 166 mm head width and
            // depth and a 100 mm shaft width.
            int widthMM = (_BeltWidthMM / 3);
            int lengthMM = (_BeltWidthMM / 5);
            int squareUnits = (widthMM);
            int geoUnits = squareUnits;
            int geoZ = 0;

            //          Identify all corners of the arrow drawing
            int tp1X = 0;
            int tp1Y = 0;
            int tp2X = 0;
            int tp2Y = 0;
            int tp3X = 0;
            int tp3Y = 0;
            int rect1X = 0;
            int rect1Y = 0;
            int rect2X = 0;
            int rect2Y = 0;
            int rect3X = 0;
            int rect3Y = 0;
            int rect4X = 0;
            int rect4Y = 0;
            // The arrow floats 100 mm from the belt top toward lower Z; the shadow further down
            // uses 1 mm.
            const int offsetZMM = 100;

            //          Rendering with specific arrangements according to arrow pointing direction
            geoZ = _BeltTopZMM - (offsetZMM);
            // Each case places the shaft one geoUnits in from the belt end the arrow points away
            // from. It puts the head's base on the shaft's far edge and the tip squareUnits beyond
            // that. There is no default branch, so a code other than the four defined leaves every
            // corner at zero.
            switch (_BeltFlowDirection)
            {
                case FlowDefinitions.FLOW_BELT_DIRECTION_POSITIVE_X:
                    {
                        // Positive X with a 2000 mm, 500 mm wide belt: the shaft runs from X -834
                        // to -668, and the head runs from -668 to a tip at -502. Everything is
                        // centred on the lateral offset in Y.
                        rect1X = -(_BeltLengthMM / 2) + geoUnits;
                        rect1Y = -(lengthMM / 2) + _LateralOffsetMM;
                        rect2X = (rect1X + geoUnits);
                        rect2Y = rect1Y;
                        rect3X = (rect1X + geoUnits);
                        rect3Y = (lengthMM / 2) + _LateralOffsetMM;
                        rect4X = rect1X;
                        rect4Y = rect3Y;

                        tp1X = rect3X;
                        tp1Y = -(widthMM / 2) + _LateralOffsetMM;
                        tp2X = tp1X + squareUnits;
                        tp2Y = _LateralOffsetMM;
                        tp3X = tp1X;
                        tp3Y = (widthMM / 2) + _LateralOffsetMM;
                        break;
                    }

                case FlowDefinitions.FLOW_BELT_DIRECTION_NEGATIVE_X:
                    {
                        // Negative X mirrors this from the other end. For a 2000 mm belt, rect1X =
                        // 1000 - 332 = 668, so the shaft runs 668 to 834, the head base sits at
                        // 668 and the tip at 502.
                        rect1X = (_BeltLengthMM / 2) - geoUnits - (geoUnits);
                        rect1Y = -(lengthMM / 2) + _LateralOffsetMM;
                        rect2X = (rect1X + geoUnits);
                        rect2Y = rect1Y;
                        rect3X = (rect1X + geoUnits);
                        rect3Y = (lengthMM / 2) + _LateralOffsetMM;
                        rect4X = rect1X;
                        rect4Y = rect3Y;

                        tp1X = rect1X;
                        tp1Y = -(widthMM / 2) + _LateralOffsetMM;
                        tp2X = tp1X;
                        tp2Y = (widthMM / 2) + _LateralOffsetMM;
                        tp3X = tp2X - squareUnits;
                        tp3Y = _LateralOffsetMM;
                        break;
                    }

                // Worked with the defaults (length 2000, width 500, offset 250): the shaft runs X
                // 200 to 300 and Y 834 down to 668. The head base runs from X 167 to 333 at Y 668,
                // with the tip at X 250, Y 502.
                case FlowDefinitions.FLOW_BELT_DIRECTION_NEGATIVE_Y:
                    {
                        rect1X = -(lengthMM / 2) + _LateralOffsetMM;
                        rect1Y = (_BeltLengthMM / 2) - geoUnits;
                        rect2X = rect1X;
                        rect2Y = (rect1Y - geoUnits);
                        rect3X = (lengthMM / 2) + _LateralOffsetMM;
                        rect3Y = rect2Y;
                        rect4X = rect3X;
                        rect4Y = rect1Y;

                        tp1X = -(widthMM / 2) + _LateralOffsetMM;
                        tp1Y = rect3Y;
                        tp2X = _LateralOffsetMM;
                        tp2Y = tp1Y - squareUnits;
                        tp3X = (widthMM / 2) + _LateralOffsetMM;
                        tp3Y = tp1Y;
                        break;
                    }

                // Positive Y mirrors the negative case from the -Y end, with the tip squareUnits
                // past rect4Y toward +Y.
                case FlowDefinitions.FLOW_BELT_DIRECTION_POSITIVE_Y:
                    {
                        rect1X = -(lengthMM / 2) + _LateralOffsetMM;
                        rect1Y = -(_BeltLengthMM / 2) + geoUnits;
                        rect2X = (lengthMM / 2) + _LateralOffsetMM;
                        rect2Y = rect1Y;
                        rect3X = rect2X;
                        rect3Y = (rect1Y + geoUnits);
                        rect4X = rect1X;
                        rect4Y = rect3Y;

                        tp1X = -(widthMM / 2) + _LateralOffsetMM;
                        tp1Y = rect4Y;
                        tp2X = (widthMM / 2) + _LateralOffsetMM;
                        tp2Y = tp1Y;
                        tp3X = _LateralOffsetMM;
                        tp3Y = (tp2Y + squareUnits);
                        break;
                    }
            }

            //          Render the arrow
            {
                // The same helper object is configured and rendered twice. Each Render call
                // follows its own full set of corners and materials, and the shadow pass
                // overwrites all of them.
                _RenderedBeltDirectionArrow3D.XMultiplier = -1;
                _RenderedBeltDirectionArrow3D.YMultiplier = -1;
                _RenderedBeltDirectionArrow3D.TopMaterial = _BeltDirectionArrowFrontMaterial;
                _RenderedBeltDirectionArrow3D.BottomMaterial = _BeltDirectionArrowBackMaterial;
                _RenderedBeltDirectionArrow3D.SetTipP1(tp1X, tp1Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetTipP2(tp2X, tp2Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetTipP3(tp3X, tp3Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetRectangleP1(rect1X, rect1Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetRectangleP2(rect2X, rect2Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetRectangleP3(rect3X, rect3Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetRectangleP4(rect4X, rect4Y, geoZ);
                modelObject = _RenderedBeltDirectionArrow3D.Render();
                _BeltModel3DList.Add(modelObject);

                //          Render the shadow
                geoZ = (_BeltTopZMM - 1);
                // In the shadow pass the corners are the same but sit one millimetre off the belt
                // top, with a black top material and no bottom material.
                _RenderedBeltDirectionArrow3D.XMultiplier = -1;
                _RenderedBeltDirectionArrow3D.YMultiplier = -1;
                _RenderedBeltDirectionArrow3D.TopMaterial = _BeltDirectionArrowShadowFrontMaterial;
                _RenderedBeltDirectionArrow3D.BottomMaterial = null;
                _RenderedBeltDirectionArrow3D.SetTipP1(tp1X, tp1Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetTipP2(tp2X, tp2Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetTipP3(tp3X, tp3Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetRectangleP1(rect1X, rect1Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetRectangleP2(rect2X, rect2Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetRectangleP3(rect3X, rect3Y, geoZ);
                _RenderedBeltDirectionArrow3D.SetRectangleP4(rect4X, rect4Y, geoZ);
                modelObject = _RenderedBeltDirectionArrow3D.Render();
                _BeltModel3DList.Add(modelObject);
            }
        }

        //
        //              Flags used to indicate the configuration state of this object
        //
        private bool _Refresh = true;
        /// <summary>
        /// _Show is the visibility the caller asks for and starts true, so the first
        /// UpdateRendering call builds the models. _Refresh only triggers a rebuild while the
        /// models are displayed.
        /// </summary>
        private bool _Show = true;

        //
        //              Configuration values used during rendering of this object
        //
        private List<GeometryModel3D> _BeltModel3DList = new List<GeometryModel3D>();
        /// <summary>
        /// These defaults are used until DefineBelt replaces them; all lengths are integer
        /// millimetres.
        /// </summary>
        private int _BeltFlowDirection = FlowDefinitions.FLOW_BELT_DIRECTION_NEGATIVE_Y;
        private int _BeltTopZMM = 1750;
        private int _BeltWidthMM = 500;
        private int _BeltThicknessMM = 10;
        private int _BeltSideWallHeightMM = 40;
        private int _BeltLengthMM = 2000;
        private int _ScanAreaLengthMM = 800;
        private int _ScanAreaHeightMM = 400;
        private int _LateralOffsetMM = 250;
        /// <summary>
        /// Each belt owns its helper objects, and every rebuild reconfigures these same instances.
        /// </summary>
        private RenderedSurface3D _RenderedBeltSurface3D = new RenderedSurface3D();
        private RenderedSurface3D _RenderedScanLeftOrTopSide3D = new RenderedSurface3D();
        private RenderedSurface3D _RenderedScanRightOrBottomSide3D = new RenderedSurface3D();
        private RenderedSurface3D _RenderedScanLeftOrTopFloor3D = new RenderedSurface3D();
        private RenderedSurface3D _RenderedScanRightOrBottomFloor3D = new RenderedSurface3D();
        private RenderedSurface3D _RenderedBeltEdgeLeftOrTopSide3D = new RenderedSurface3D();
        private RenderedSurface3D _RenderedBeltEdgeRightOrBottomSide3D = new RenderedSurface3D();
        private RenderedFlatSurfaceArrow3D _RenderedBeltDirectionArrow3D = new RenderedFlatSurfaceArrow3D();

        public ConveyorBelt3D()
        {
        }

        //============================================================
        //
        //          Public functions
        //
        public void DefineBelt(int flowDirection, int beltLengthMM, int beltWidthMM, int beltThicknessMM, int beltSideWallHeightMM, int beltTopZMM, int scanAreaLengthMM, int scanAreaHeightMM, int lateralOffsetMM)
        {
            //          Setup on belt dimensions
            _BeltFlowDirection = flowDirection;
            // Values are stored as given, without range checks. The render methods halve widths
            // and lengths with integer division and derive the arrow sizes from the width.
            _BeltLengthMM = beltLengthMM;
            _BeltWidthMM = beltWidthMM;
            _BeltThicknessMM = beltThicknessMM;
            _BeltSideWallHeightMM = beltSideWallHeightMM;
            _BeltTopZMM = beltTopZMM;
            _ScanAreaHeightMM = scanAreaHeightMM;
            _ScanAreaLengthMM = scanAreaLengthMM;
            _LateralOffsetMM = lateralOffsetMM;
            // Nothing is redrawn here. The flag makes the next UpdateRendering remove the
            // displayed models, if any, and build new ones from these values.
            _Refresh = true;
        }

        /// <summary>
        /// Brings the group in line with _Show and _Refresh and returns how many changes it made.
        /// That is 0 when nothing was needed, 1 for a plain add or remove, and 2 when a refresh
        /// removes and then rebuilds. The caller must pass the same group each time, because
        /// removal looks the models up in the group given. The group must also be non-null whenever
        /// a build happens, since Children.Add is called on it directly.
        /// </summary>
        public int UpdateRendering(Model3DGroup model3DGroup)
        {
            int updates = 0;

            //          Remove all renderings if any component has changed
            if ((_IsDisplayed == true) && (_Refresh == true))
            {
                {
                    //          Activity specifics
                    foreach (var m3d in _BeltModel3DList)
                    {
                        // A foreach variable cannot be passed by ref, so each entry is copied to a
                        // local. The helper may null that local, while the list entry stays until
                        // the Clear below.
                        GeometryModel3D _m3d = m3d;

                        Remove3dModelFromGroup(model3DGroup, ref _m3d);
                    }
                }
                // The list is emptied before any rebuild because the three render methods only
                // append to it.
                _BeltModel3DList.Clear();

                _IsDisplayed = false;
                _Refresh = false;
                updates++;
            }
            //
            //          Remove all renderings if any component has changed

            //          Render if asking to show but is currently not displayed
            if ((_Show == true) && (_IsDisplayed == false))
            {
                //          Render the conveyor belt
                {
                    // This call order fixes the list order: opaque belt parts and arrows first,
                    // translucent scan-area surfaces last, so the translucent surfaces come after
                    // the opaque ones they are blended over.
                    RenderConveyorBelt();
                    RenderFlowDirectionArrows();
                    RenderScanArea();
                }
                //
                //          Render the conveyor belt
                for (int i = 0; i < _BeltModel3DList.Count; i++)
                {
                    // Every model built in this call is added to the group in list order.
                    model3DGroup.Children.Add(_BeltModel3DList[i]);
                }
                _IsDisplayed = true;
                _Refresh = false;
                updates++;
            }
            //
            //          Render if asking to show but is currently not displayed

            //          Delete the rendering if asking to not show but is currently displayed
            else
            if ((_Show == false) && (_IsDisplayed == true))
            {
                {
                    //          Activity specifics
                    foreach (var m3d in _BeltModel3DList)
                    {
                        // This uses the same local copy as the refresh branch; the hide path
                        // removes exactly the models the list recorded.
                        GeometryModel3D _m3d = m3d;

                        Remove3dModelFromGroup(model3DGroup, ref _m3d);
                    }
                }
                _BeltModel3DList.Clear();

                _IsDisplayed = false;
                // Clearing _Refresh on hide loses nothing, because the next show rebuilds from the
                // current dimensions anyway.
                _Refresh = false;
                updates++;
            }
            return (updates);
        }

        //
        //          Public functions
        //
        //============================================================

        //============================================================
        //
        //          Public properties
        //

        public bool IsDisplayed
        {
            // Reports whether this object's models are currently in the group, as last set by
            // UpdateRendering.
            get { return _IsDisplayed; }
        }

        public bool Show
        {
            get { return _Show; }
            // This only records the request; the group changes at the next UpdateRendering call.
            set { _Show = value; }
        }

        public bool Refresh
        {
            get { return _Refresh; }
            // Setting this true makes the next UpdateRendering remove and rebuild the displayed
            // models even without a DefineBelt call.
            set { _Refresh = value; }
        }

        //
        //          Public properties
        //
        //============================================================
    }
}

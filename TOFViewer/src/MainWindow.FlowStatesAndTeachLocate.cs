using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using TOF3DLibrary;

namespace TOFViewer
{
    // *** Flow ***
    //
    // TOFViewer Application specific to Flow and FlowFX configuration, features and commands
    //
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Copies the stored Flow inputs into the controls, clears results and trend history,
        /// configures the charts, defines the 3D belt and sets the Z display range.
        /// </summary>
        void ShowFlowRunningState(bool reRenderCapture)
        {
            SetFlowControlsState(true);

            // Only directions 1 to 4 are passed on. Any other stored value shows as direction 1,
            // while DefineBelt below still receives the stored value.
            switch (_FlowInputBeltDirection)
            {
                case 1:
                    _FlowInputBeltSelector.FlowDirectionSelection = 1;
                    break;
                case 2:
                    _FlowInputBeltSelector.FlowDirectionSelection = 2;
                    break;
                case 3:
                    _FlowInputBeltSelector.FlowDirectionSelection = 3;
                    break;
                case 4:
                    _FlowInputBeltSelector.FlowDirectionSelection = 4;
                    break;
                default:
                    _FlowInputBeltSelector.FlowDirectionSelection = 1;
                    break;
            }

            // Update Application Flow controls

            _FlowInputBeltWidthTextBox.Text = _FlowInputBeltWidthMM.ToString();
            _FlowInputBeltSpeedTextBox.Text = _FlowInputBeltSpeedFPM.ToString();
            _FlowInputBeltScanSizeTextBox.Text = _FlowInputBeltScanLengthMM.ToString();

            _FlowInputSensorZHeightTextBox.Text = _FlowInputSensorZHeightMM.ToString();
            _FlowInputSensorLateralOffsetTextBox.Text = _FlowInputSensorLateralOffsetMM.ToString();

            _FlowInputContentMaximumHeightTextBox.Text = _FlowInputContentMaximumHeightMM.ToString();
            _FlowInputContentLoadPercentLimitTextBlock.Text = _FlowInputContentLoadPercentLimit.ToString();
            _FlowInputContentPeakHeightTextBlock.Text = _FlowInputContentPeakHeightLimitMM.ToString();

            _FlowInputAmplitudeThresholdTextBlock.Text = _FlowInputAmplitudeObjectThreshold.ToString();

            // Belt Speed Width should only apply to FlowFX, and only in Dynamic mode (the sensor free running over the moving belt)
            if ((_SensorTriggerMode == _BannerSensorTriggerModeStringToInt[BANNER_SENSOR_TRIGGER_MODE_FREE_RUN]) && ((string)_FlowRoiModeComboBox.SelectedValue != "Manual"))
            {
                _FlowInputBeltScanLengthStackPanel.Visibility = Visibility.Collapsed;
                _FlowInputBeltSpeedStackPanel.Visibility = Visibility.Visible;
            }
            else
            {
                _FlowInputBeltSpeedStackPanel.Visibility = Visibility.Collapsed;
                _FlowInputBeltScanLengthStackPanel.Visibility = Visibility.Visible;
            }

            // Results and the previous peak and level are zeroed so nothing from an earlier run
            // carries into this one.
            _FlowRunning = true;
            _FlowResultVolume = 0;
            _FlowResultLoadPercent = 0;
            _FlowResultPeakHeight = 0;
            _FlowResultItemsCounted = 0;
            _FlowPreviousPeakMM = 0;
            _FlowPreviousLevelPercent = 0;

            // Dashes stand in until the first result arrives.
            _FlowResultVolumeTextBlock.Text = "-----";
            _FlowResultSurfaceAreaTextBlock.Text = "-----";
            _FlowResultPeakHeightTextBlock.Text = "-----";
            _FlowResultVolumes.Clear();
            _FlowResultPeakHeights.Clear();

            // Refills each trend with _FlowTrendHistoryDepth zeros so the charts start with a
            // full, flat history. A depth of 0 leaves both queues empty.
            for (var index = 0; index < _FlowTrendHistoryDepth; index++)
            {
                _FlowResultVolumes.Enqueue(0);
                _FlowResultPeakHeights.Enqueue(0);
            }

            // Peak-height limit as a whole percent of the maximum content height, e.g. 150 mm of
            // 600 mm gives 25. The maximum height must not be zero: the division then gives
            // infinity or NaN, and Convert.ToInt32 throws OverflowException.
            int peakHeightPercent = Convert.ToInt32((double)_FlowInputContentPeakHeightLimitMM * 100 / _FlowInputContentMaximumHeightMM);
            _FlowLiveTrendLoadingBarGraph.ConfigureChart("Volume", "History", "scans", _FlowTrendHistoryDepth.ToString(), _FlowInputContentLoadPercentLimit, _FlowTrendHistoryDepth);
            _FlowLiveTrendPeakHeightBarGraph.ConfigureChart("Peak Height", "History", "scans", _FlowTrendHistoryDepth.ToString(), peakHeightPercent, _FlowTrendHistoryDepth);

            ConvertFlowInputsToConveyor3DROI();

            // Conveyor Belt 3D

            _FlowShowROIs = _ApplicationROIUserControl.ShowROI;
            // The 2D ROI canvas is only made visible here, never hidden.
            if (_FlowShowROIs)
            {
                Render2DFlowROI();
                _2DApplicationROIsCanvas.Visibility = Visibility.Visible;
            }
            _ConveyorBelt3D.DefineBelt(_FlowInputBeltDirection,
                                       _FlowInputBeltWidthMM * 4, _FlowInputBeltWidthMM + 6, 10, 30, _FlowInputSensorZHeightMM + 5,
                                       _FlowInputBeltScanLengthMM, _FlowInputContentMaximumHeightMM,
                                       _FlowInputSensorLateralOffsetMM);

            // The belt view follows the same show flag read from the ROI control above.
            _ConveyorBelt3D.Show = _FlowShowROIs;

            // Render the grayscale capture
            {
                // Set up the minimum min and max z limits
                _DisplayParameters.ZMMLimits.Minimum = _BinFillInputBottomCenterZ - _BinFillInputHeightZ - 100;
                // Display Z range from the bin fill inputs, clamped to at least 50 mm. E.g. bottom
                // 800 and height 300 give 400..900, while bottom 300 and height 300 give -100,
                // raised to 50.
                if (_DisplayParameters.ZMMLimits.Minimum < 50)
                {
                    _DisplayParameters.ZMMLimits.Minimum = 50;
                }
                _DisplayParameters.ZMMLimits.Maximum = _BinFillInputBottomCenterZ + 100;

                _DisplayParameters.ZMMLimits.AutoEnabled = false;
                _DisplayParameters.ZMMLimits.ClipEnabled = false;

                // The histogram is resynchronised only in the distance-based render modes.
                if ((_RenderSelection == RenderSelectionType.RENDER_DISTANCE_Z) ||
                    (_RenderSelection == RenderSelectionType.RENDER_VOLUME_POINT_CLOUD) ||
                    (_RenderSelection == RenderSelectionType.RENDER_VOLUME_SURFACE))
                {
                    // Set up histogram for distance straddling the BinFill ROI
                    
                    _ImageViewHistogram.ReSynch();
                }
            }
            // Render the live capture if the reRender flag is set
            if (reRenderCapture)
            {
                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
            }
        }

        /// <summary>
        /// The blob lists are cleared before the re-render so no blob overlays from the run are
        /// drawn again.
        /// </summary>
        void ShowFlowStoppedState()
        {
            _FlowRunning = false;
            // Controls stay enabled whether Flow is running or stopped.
            SetFlowControlsState(true);
            Remove2DFlowROIs();

            _2DGrayscaleGreenBlobs.Clear();
            _2DGrayscaleOrangeBlobs.Clear();
            _2DGrayscaleRedBlobs.Clear();

            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        /// <summary>
        /// Enables or disables all Flow input controls together.
        /// </summary>
        void SetFlowControlsState(bool isEnabled)
        {
            _FlowInputBeltWidthTextBox.IsEnabled = isEnabled;
            _FlowInputBeltSpeedTextBox.IsEnabled = isEnabled;
            _FlowInputBeltScanSizeTextBox.IsEnabled = isEnabled;

            _FlowInputContentMaximumHeightTextBox.IsEnabled = isEnabled;
            _FlowInputSensorZHeightTextBox.IsEnabled = isEnabled;
            _FlowInputSensorLateralOffsetTextBox.IsEnabled = isEnabled;
            _FlowInputContentLoadPercentLimitTextBlock.IsEnabled = isEnabled;
            _FlowInputContentPeakHeightTextBlock.IsEnabled = isEnabled;
            _FlowInputOutput1ComboBox.IsEnabled = isEnabled;
            _FlowInputAmplitudeThresholdTextBlock.IsEnabled = isEnabled;
        }


        // Application Handlers - TOFCapture events - Flow canned implementation

        //
        // Note 2:  The following functions are called when data is rendered from a TOF3Dcapture event handler, either TOFCaptureEventHandler (live mode)
        // or TOFCaptureFileSimulatorEventHandler (file simulator mode).
        //

        // Applications define input correlations to live sensor and file simulator sources if desired.  These are implemented
        // in a Boolean function that returns true if inputs are changing. The purpose of this is to prevent 2D and 3D rendering of "out of synch" 
        // combinations of inputs and results data when inputs are changed by the user in between render acquisition cycles. For example,
        // if ROI settings are changed after results are reported, any 2D or 3D ROI rendering related to the recently changed inputs would not be 
        // in synch with the results (because results would be updated at the next acquisition).  The function returns a true result
        // when inputs are in the process of changing, which inhibits 2D and 3D rendering until results are updated, and 2D & 3D rendering
        // related to results is done with the same inputs as the results rendering.  This also applies to file simulator source data.
        //

        // Note for Flow applications, live mode input values MUST USE THE COMPATIBLE STANDARDIZED APPLICATION VALUES, not the live sensor
        // control values used by the sensor.  This allows for a level of abstraction that keeps common results and input data while 
        // allowing the application logic to enable differently for constraints on inputs caused by sensor implementation details and
        // changes.

        bool AppFlowAreInputsChanging(TOFCapture capture)
        {
            // Default result is false
            bool result = false;

            return (result);
        }

        void AppFlowRemoveAll2DAnnotations()
        {
            
        }

        void AppFlowRemoveAll2DROIs()
        {
            
        }

        void AppFlowRemoveAll3DROIs()
        {
            
        }

        void AppFlowUpdateInputsFromCapture(TOFCapture capture)
        {
        }



        void AppFlowUpdateAllInputControls()
        {
            

        }

        void AppFlowUpdateAll2DROIs()
        {
            

        }

        void AppFlowUpdateAll3DROIs()
        {
            
        }

        bool AppFlowAreResultinSynchWithInputs(TOFCapture capture)
        {
            // Default output
            bool synchronized = false;

            return synchronized;
        }

        void AppFlowResetResults()
        {
            
        }

        void AppFlowUpdateResultsFromCapture(TOFCapture capture)
        {
        }

        void AppFlowUpdate2DAnnotaions(TOFCapture capture)
        {

        }

        void AppFlowUpdate3DAnnotaions(TOFCapture capture)
        {

        }

        /// <summary>
        /// Height Z has no detected or deviation value ("n/a"), and its expected and final cells
        /// show the bin fill height. Only the length, width and yaw cells have their backgrounds
        /// reset.
        /// </summary>
        void ResetSummaryTableResults()
        {
            _TeachLocateDetectedLengthXTextBlock.Text = "----";
            _TeachLocateDetectedWidthYTextBlock.Text = "----";
            _TeachLocateDetectedHeightZTextBlock.Text = "n/a";
            _TeachLocateDetectedYawAngleTextBlock.Text = "----";

            _TeachLocateExpectedLengthXTextBlock.Text = "----";
            _TeachLocateExpectedWidthYTextBlock.Text = "----";
            _TeachLocateExpectedHeightZTextBlock.Text = _BinFillInputHeightZ.ToString();
            _TeachLocateExpectedYawAngleTextBlock.Text = "----";

            _TeachLocateDeviationLengthXTextBlock.Text = "----";
            _TeachLocateDeviationWidthYTextBlock.Text = "----";
            _TeachLocateDeviationHeightZTextBlock.Text = "n/a";
            _TeachLocateDeviationYawAngleTextBlock.Text = "----";

            _TeachLocateFinalLengthXTextBlock.Text = "----";
            _TeachLocateFinalWidthYTextBlock.Text = "----";
            _TeachLocateFinalHeightZTextBlock.Text = _BinFillInputHeightZ.ToString();
            _TeachLocateFinalYawAngleTextBlock.Text = "----";

            _TeachLocateDetectedLengthXTextBlock.Background = Brushes.Black;
            _TeachLocateDetectedWidthYTextBlock.Background = Brushes.Black;
            _TeachLocateDetectedYawAngleTextBlock.Background = Brushes.Black;

            _TeachLocateDeviationLengthXTextBlock.Background = Brushes.Black;
            _TeachLocateDeviationWidthYTextBlock.Background = Brushes.Black;
            _TeachLocateDeviationYawAngleTextBlock.Background = Brushes.Black;

            _TeachLocateFinalLengthXTextBlock.Background = Brushes.Black;
            _TeachLocateFinalWidthYTextBlock.Background = Brushes.Black;
            _TeachLocateFinalYawAngleTextBlock.Background = Brushes.Black;

            _TeachLocateDetectedCenterXTextBlock.Text = "----";
            _TeachLocateDetectedCenterYTextBlock.Text = "----";
            _TeachLocateDetectedCenterZTextBlock.Text = "----";
        }

        #region =============== Flow TeachLocate Handlers ===============

        /// <summary>
        /// Sets the teach/locate panel to its initial state: collapsed, controls disabled, summary
        /// cleared, tolerances copied from the stored inputs, and TeachLocatePart selected as the
        /// mode.
        /// </summary>
        void TeachLocateInitializer()
        {
            _2DTeachLocateEdgesCanvas.Visibility = Visibility.Collapsed;
            _TeachLocateExpander.IsExpanded = false;
            _TeachLocateExpander.Visibility = Visibility.Collapsed;
            SetTeachLocateControlsState(false);
            ResetSummaryTableResults();

            _TeachLocateToleranceLengthXTextBox.Text = _TeachLocateInputToleranceLengthXmm.ToString();
            _TeachLocateToleranceWidthYTextBox.Text = _TeachLocateInputToleranceWidthYmm.ToString();
            // Up to two decimals with no trailing zeros, e.g. 0.5 shows as "0.5" and 3 as "3".
            _TeachLocateToleranceYawAngleTextBox.Text = string.Format("{0:0.##}", _TeachLocateInputToleranceYawAngleDegrees);
            _TeachLocateLengthXMarginTextBox.Text = _TeachLocateInputLengthXMarginMM.ToString();
            _TeachLocateWidthYMarginTextBox.Text = _TeachLocateInputWidthYMarginMM.ToString();
            _TeachLocateMaxDistanceTextBox.Text = _TeachLocateMaxDistanceMM.ToString();

            _TeachLocateStatusTextBlock.Text = "";

            // Keep this order: the button is selected while it is still available, then made
            // unavailable and hidden.
            _TeachLocateArmButton.Caption = "Arm";
            _TeachLocateArmButton.IsAvailable = true;
            _TeachLocateArmButton.IsSelected = true;
            _TeachLocateArmButton.IsAvailable = false;
            _TeachLocateArmButton.Visibility = Visibility.Collapsed;

            _TeachLocateLockedGrid.Opacity = TEACH_LOCATE_NOT_ACTIVE_OPACITY;
            _TeachLocateLockedGrid.Visibility = Visibility.Collapsed;

            _TeachLocateShowHideROITextBlock.Text = _TeachLocateEnableShowROIs ? "[Hide]" : "[Show]";

            CommandIDToTeachLocateModeComboSelection(COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITH_MARGINS);

            // Load TL Sender Error codes here

            TEACH_LOCATE_ERROR_CODES.Add(3000, "Teach/Locate command not recognized [3000]");
            TEACH_LOCATE_ERROR_CODES.Add(3001, "Operation already in progress [3001]");

            TEACH_LOCATE_ERROR_CODES.Add(3010, "No usable data detected [3010]");
            TEACH_LOCATE_ERROR_CODES.Add(3011, "Expected shape not found [3011]");

            TEACH_LOCATE_ERROR_CODES.Add(3101, "Operation already in progress [3101]");

            TEACH_LOCATE_ERROR_CODES.Add(3110, "No usable data detected [3110]");

            TEACH_LOCATE_ERROR_CODES.Add(3020, "Detected shape length(X) low [3020]");
            TEACH_LOCATE_ERROR_CODES.Add(3021, "Detected shape length(X) high [3021]");
            TEACH_LOCATE_ERROR_CODES.Add(3022, "Detected shape length(X) invalid [3022]");

            TEACH_LOCATE_ERROR_CODES.Add(3030, "Detected shape width(Y) low [3030]");
            TEACH_LOCATE_ERROR_CODES.Add(3031, "Detected shape width(Y) high [3031]");
            TEACH_LOCATE_ERROR_CODES.Add(3032, "Detected shape width(Y) invalid [3032]");

            TEACH_LOCATE_ERROR_CODES.Add(3040, "Detected shape height(Z) low [3040]");
            TEACH_LOCATE_ERROR_CODES.Add(3041, "Detected shape height(Z) high [3041]");
            TEACH_LOCATE_ERROR_CODES.Add(3042, "Detected shape height(Z) invalid [3042]");

            TEACH_LOCATE_ERROR_CODES.Add(3050, "Detected shape yaw angle low [3050]");
            TEACH_LOCATE_ERROR_CODES.Add(3051, "Detected shape yaw angle high [3051]");
            TEACH_LOCATE_ERROR_CODES.Add(3052, "Detected shape yaw angle invalid [3052]");
        }

        #endregion
        
        #region =============== TeachLocate ROI 3D Rendering ==============

        /// <summary>
        /// Z always comes from the detected ROI. X and Y come from the expected box in teach and
        /// calibrate modes, and from the detected extents in the results modes. The models are
        /// added to _Model3DGroup here and removed by UpdateTeachLocateROIRendering.
        /// </summary>
        void RenderTeachLocateROI()
        {
            // Get the Z values from the detected ROI
            _TeachLocateROI3D.MinimumZ = _TeachLocateDetectedROIMinimumZ;
            _TeachLocateROI3D.MaximumZ = _TeachLocateDetectedROIMaximumZ;

            // No default case: for any other command ID, X and Y keep the values from the last
            // render.
            switch (_TeachLocateResultCommandID)
            {
                // Expected results mode

                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITH_MARGINS:
                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITHOUT_MARGINS:

                    // Expected box centred on the origin. Integer division truncates, so a length
                    // of 201 gives -100..100.
                    _TeachLocateROI3D.MinimumX = -_BinFillInputLengthX / 2;
                    _TeachLocateROI3D.MaximumX = _BinFillInputLengthX / 2;
                    _TeachLocateROI3D.MinimumY = -_BinFillInputWidthY / 2;
                    _TeachLocateROI3D.MaximumY = _BinFillInputWidthY / 2;

                    break;

                // Detection mode

                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITH_MARGINS:
                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITHOUT_MARGINS:

                    _TeachLocateROI3D.MinimumX = _TeachLocateDetectedROIMinimumX;
                    _TeachLocateROI3D.MaximumX = _TeachLocateDetectedROIMaximumX;
                    _TeachLocateROI3D.MinimumY = _TeachLocateDetectedROIMinimumY;
                    _TeachLocateROI3D.MaximumY = _TeachLocateDetectedROIMaximumY;

                    break;
            }

            // Set colors to Green when results are valid and red when not
            if (_TeachLocateResultsValid)
            {
                // Sides are coloured before Render so the new models carry the valid or invalid
                // colour.
                _TeachLocateROI3D.SetGreenSides();
            }
            else
            {
                _TeachLocateROI3D.SetRedSides();
            }

            // Render opaque ROI models from input parameters
            _TeachLocateROI3D.Render(_TeachLocate3DViewTransform);

            // Add TeachLocate ROI3D models into Model3DGroup

            foreach (GeometryModel3D model in _TeachLocateROI3D.ModelList)
            {
                _Model3DGroup.Children.Add(model);
            }
        }

        /// <summary>
        /// Adds or removes the teach/locate 3D models so the group matches the show flag, and
        /// returns how many changes were made. A refresh while the ROI is shown removes and re-adds
        /// the models in one call, returning 2. A null model group returns 0 and leaves the flags
        /// untouched, so a pending refresh is still pending on the next call.
        /// </summary>
        int UpdateTeachLocateROIRendering()
        {
            int updateCount = 0;

            // Early return
            if (_Model3DGroup == null)
            {
                return (updateCount);
            }

            // Remove displayed models when a refresh is requested
            if (_TeachLocateROIModelDisplayed && _TeachLocateROI3DRefresh)
            {
                // A foreach iteration variable cannot be passed by ref, so each model is copied
                // into a local first.
                GeometryModel3D __temp;
                foreach (GeometryModel3D model in _TeachLocateROI3D.ModelList)
                {
                    __temp = model;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref __temp);
                }

                // Emptied after removal so a later removal does not try to remove these models
                // again.
                _TeachLocateROI3D.ModelList.Clear();

                _TeachLocateROIModelDisplayed = false;
                _TeachLocateROI3DRefresh = false;
                ++updateCount;
            }


            // The displayed flag keeps the models from being added twice when this runs on every
            // capture.
            if (_TeachLocateEnableShowROIs && (_TeachLocateROIModelDisplayed == false))
            {
                RenderTeachLocateROI();

                _TeachLocateROIModelDisplayed = true;
                _TeachLocateROI3DRefresh = false;
                ++updateCount;
            }
            else if (!_TeachLocateEnableShowROIs && _TeachLocateROIModelDisplayed)
            {
                // Only delete if toggled off

                GeometryModel3D __temp;
                foreach (GeometryModel3D model in _TeachLocateROI3D.ModelList)
                {
                    __temp = model;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref __temp);
                }

                _TeachLocateROI3D.ModelList.Clear();

                _TeachLocateROIModelDisplayed = false;
                _TeachLocateROI3DRefresh = false;
                ++updateCount;
            }

            return (updateCount);
        }

        #endregion
        
        #region =============== TeachLocate Application 2D Rendering ==============

        // Render a canvas path for a rotated version of the 3D ROI
        void RenderTeachLocate2DEdges()
        {

            // Init local variables
            _2DTeachLocateEdgesCanvas.Children.Clear();
            Color edgesColor = new Color();
            // The edge canvas is pinned to 272 x 208 and resized only when its size differs.
            int canvas_width = Convert.ToInt32(272);
            int canvas_height = Convert.ToInt32(208);
            Path path = null;
            StreamGeometry streamGeom = null;
            Point3D point3D = new Point3D(0, 0, 0);
            double pointX0 = 0, pointY0 = 0;
            double pointX1 = 0, pointY1 = 0;
            double pointX2 = 0, pointY2 = 0;
            double pointX3 = 0, pointY3 = 0;

            int zmm = 0;
            int xmm_min = 0;
            int xmm_max = 0;
            int ymm_min = 0;
            int ymm_max = 0;

            
            // Use the maximum Z value of the detected ROI, with the transformed Z projected to at least 50 mm.  
            // This will project it into the visible 2D space to make it an informational artifact. 
            //
            // Note - detected ROI Z values are based on rotated index Z values, since they are extracted from the 3D
            // point cloud data.
            //
            zmm = _TeachLocateDetectedROIMaximumZ;


            // For a command ID not listed here, all four limits stay 0 and the outline collapses
            // to one point.
            switch (_TeachLocateResultCommandID)
            {
                // Expected results mode

                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITH_MARGINS:
                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITHOUT_MARGINS:

                    xmm_min = -_BinFillInputLengthX / 2;
                    xmm_max = _BinFillInputLengthX / 2 ;
                    ymm_min = -_BinFillInputWidthY / 2 ;
                    ymm_max = _BinFillInputWidthY / 2 ;

                    break;

                // Detection mode

                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITH_MARGINS:
                case COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITHOUT_MARGINS:

                    xmm_min = _TeachLocateDetectedROIMinimumX;
                    xmm_max = _TeachLocateDetectedROIMaximumX;
                    ymm_min = _TeachLocateDetectedROIMinimumY;
                    ymm_max = _TeachLocateDetectedROIMaximumY;

                    break;
            }
            
            // Start point x0, y0
            point3D.X = xmm_min;
            point3D.Y = ymm_min;
            point3D.Z = zmm;
            _TeachLocate2DViewTransform.TransformPoint(ref point3D);
            // The clamp runs after the transform, so a transformed Z of 20 is projected as if it
            // were at 50.
            point3D.Z = point3D.Z > 50 ? point3D.Z : 50; // project at Z >= 50
            Convert3Dto2D(point3D, ref pointX0, ref pointY0);
            
            // Corner 1 x1, y1
            point3D.X = xmm_max;
            point3D.Y = ymm_min;
            point3D.Z = zmm;
            _TeachLocate2DViewTransform.TransformPoint(ref point3D);
            point3D.Z = point3D.Z > 50 ? point3D.Z : 50;  // project at Z >= 50
            Convert3Dto2D(point3D, ref pointX1, ref pointY1);
            
            // Corner 2 x2, y2
            point3D.X = xmm_max;
            point3D.Y = ymm_max;
            point3D.Z = zmm;
            _TeachLocate2DViewTransform.TransformPoint(ref point3D);
            point3D.Z = point3D.Z > 50 ? point3D.Z : 50; // project at Z >= 50
            Convert3Dto2D(point3D, ref pointX2, ref pointY2);
            
            // Corner 3 x3, y3
            point3D.X = xmm_min;
            point3D.Y = ymm_max;
            point3D.Z = zmm;
            _TeachLocate2DViewTransform.TransformPoint(ref point3D);
            point3D.Z = point3D.Z > 50 ? point3D.Z : 50; // project at Z >= 50
            Convert3Dto2D(point3D, ref pointX3, ref pointY3);
            
            _2DTeachLocateEdgesCanvas.Children.Clear();
            if ((_2DTeachLocateEdgesCanvas.Width != canvas_width) || (_2DTeachLocateEdgesCanvas.Height != canvas_height))
            {
                _2DTeachLocateEdgesCanvas.Width = canvas_width;
                _2DTeachLocateEdgesCanvas.Height = canvas_height;
            }

            
            if (_TeachLocateResultsValid)
            {
                // Fill alpha 51 of 255 is about 20% opaque, so the capture stays visible under the
                // box. The stroke uses an opaque brush of the same hue.
                edgesColor.A = 51;
                edgesColor.R = 0;
                edgesColor.G = 255;
                edgesColor.B = 0;
            }
            else
            {
                edgesColor.A = 51;
                edgesColor.R = 255;
                edgesColor.G = 0;
                edgesColor.B = 0;
            }
           

            path = new Path();
            path.Stroke = _TeachLocateResultsValid ? Brushes.Green : Brushes.Red;
            path.StrokeThickness = 2;
            path.Fill = new SolidColorBrush(edgesColor);
            streamGeom = new StreamGeometry();
            streamGeom.FillRule = FillRule.EvenOdd;
            using (var geometryContext = streamGeom.Open())
            {
                // The figure is filled and closed, so the outline returns from corner 3 to corner
                // 0 without a fourth LineTo.
                geometryContext.BeginFigure(new Point(pointX0, pointY0), true, true);
                geometryContext.LineTo(new Point(pointX1, pointY1), true, false);
                geometryContext.LineTo(new Point(pointX2, pointY2), true, false);
                geometryContext.LineTo(new Point(pointX3, pointY3), true, false);
            }

            // A frozen geometry cannot be changed afterwards. A new one is built on each call.
            streamGeom.Freeze();
            path.Data = streamGeom;

            _2DTeachLocateEdgesCanvas.Children.Add(path);

        }

        #endregion

        /// <summary>
        /// True only for the four command IDs that the ROI switches handle. The short is compared
        /// against the command ID constants cast to int.
        /// </summary>
        bool IsValidTeachLocateCommandID(short commandID)
        {
            if (commandID == COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITH_MARGINS ||
                commandID == COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITH_MARGINS ||
                commandID == COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_EXPECTED_WITHOUT_MARGINS ||
                commandID == COMMAND_LOCATE_3D_BOX_TOP_SET_ANCHOR_XY_YAW_DETECTED_WITHOUT_MARGINS
                )
            { return true; }
            else
            { return false; }
        }
    }
}

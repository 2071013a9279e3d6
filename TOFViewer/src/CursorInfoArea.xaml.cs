/*
 * Shows what the viewer knows about the pixel under the image cursor, in a panel of titled cells.
 * UpdateCursorInfo is the only public entry point. It reads the point from the current TOFCapture,
 * using the filtered or raw values as the data source selection says, and writes the cell text. It
 * then calls ShowRelevantInfoFields to decide which cells are visible, and ShowActiveFocusFields
 * to decide which cells are focused. A null capture skips all of that and falls back to
 * HideAllCursorInfo, which leaves only the cursor-coordinate cell showing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TOF3DLibrary;

namespace TOFViewer
{
    /// <summary>
    /// Cursor Information user control for the main window.
    /// </summary>
    public partial class CursorInfoArea : UserControl
    {
        /// <summary>
        /// Brush fields held by the control. Only the first two are frozen in the constructor.
        /// </summary>
        private SolidColorBrush OverHeatingBrush = new SolidColorBrush(Colors.Red);
        private SolidColorBrush NormalTemperatureBrush = new SolidColorBrush(Colors.Blue);
        private SolidColorBrush FocusedCellBrush = new SolidColorBrush(Colors.Blue);
        private SolidColorBrush UnFocusedCellBrush = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Constructs an instance of the cursor information user control
        /// </summary>
        public CursorInfoArea()
        {
            InitializeComponent();
            // A frozen brush is immutable, so WPF can share it without tracking changes and it may
            // be used from other threads.
            OverHeatingBrush.Freeze();
            NormalTemperatureBrush.Freeze();

            // The control starts with only the cursor-coordinate cell showing. The other cells
            // appear once UpdateCursorInfo runs ShowRelevantInfoFields against a real capture.
            _CenterDistanceCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _CenterAngleCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _DCSCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _AmplitudeCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _RadialDistanceCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _CartesianXCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _CartesianYCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _CartesianZCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _ImageCoordinatesCursorCell.Visibility = System.Windows.Visibility.Visible;

            // The DCS title is temporary. UpdateCursorInfo renames it to DCS0, DCS90, DCS180 or
            // DCS270 for the phase being rendered, and back to "DCS" otherwise.
            _DCSCursorCell.SetTitle("DCS");
            _CenterDistanceCursorCell.SetTitle("Ctr-Dist");
            _CenterAngleCursorCell.SetTitle("Ctr-Degs");
            _AmplitudeCursorCell.SetTitle("Amp");
            _RadialDistanceCursorCell.SetTitle("R(mm)");
            _CartesianXCursorCell.SetTitle("X(mm)");
            _CartesianYCursorCell.SetTitle("Y(mm)");
            _CartesianZCursorCell.SetTitle("Z(mm)");
            _ImageCoordinatesCursorCell.SetTitle("Cursor(x,y)");

            _DCSCursorCell.SetEmptyValue();
            _AmplitudeCursorCell.SetEmptyValue();
            _RadialDistanceCursorCell.SetEmptyValue();
            _CartesianXCursorCell.SetEmptyValue();
            _CartesianYCursorCell.SetEmptyValue();
            _CartesianZCursorCell.SetEmptyValue();
            _ImageCoordinatesCursorCell.SetEmptyValue();
        }


        /// <summary>
        /// Hides the cursor information such that this control has no content.
        /// </summary>
        private void HideAllCursorInfo()
        {
            // Used when there is no capture at all. Every data cell is collapsed, but the
            // coordinate cell stays visible so the panel keeps a placeholder.
            _CenterDistanceCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _CenterAngleCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _DCSCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _AmplitudeCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _RadialDistanceCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _CartesianXCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _CartesianYCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _CartesianZCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            _ImageCoordinatesCursorCell.Visibility = System.Windows.Visibility.Visible;

            // Only the coordinate cell is blanked here. The other cells keep their last text while
            // collapsed, and the next UpdateCursorInfo with a valid point overwrites it.
            _ImageCoordinatesCursorCell.SetEmptyValue();

            _DCSCursorCell.SetFocusedState(false);
            _AmplitudeCursorCell.SetFocusedState(false);
            _RadialDistanceCursorCell.SetFocusedState(false);
            _CartesianXCursorCell.SetFocusedState(false);
            _CartesianYCursorCell.SetFocusedState(false);
            _CartesianZCursorCell.SetFocusedState(false);
            _ImageCoordinatesCursorCell.SetFocusedState(false);
        }

        /// <summary>
        /// Based on Data source selection and available data packages, cursor information fields are displayed or made invisible.
        /// </summary>
        /// <param name="tofCapture">The frame data currently rendered on the image viewer display surface </param>
        /// <param name="dataSourceSelection">Raw / Filtered selection representing frame data content</param>
        /// <param name="renderSelectionType">Selected rendering mode</param>
        /// <param name="cursorCoordinatesValid">True if the cursor is within the bounds of the image </param>
        private void ShowRelevantInfoFields(TOFCapture tofCapture, MainWindow.DataSourceSelectionType dataSourceSelection, MainWindow.RenderSelectionType renderSelectionType, bool cursorCoordinatesValid, bool showCenterDistanceInfo)
        {
            // Both branches make the coordinate cell visible, so it shows whether or not the
            // cursor lies on the image.
            if (cursorCoordinatesValid)
            {
                _ImageCoordinatesCursorCell.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _ImageCoordinatesCursorCell.Visibility = System.Windows.Visibility.Visible;
            }

            // The filtered source checks the corrected data packages, and every other source
            // checks the raw ones. Each cell is visible only when the package it reads from is
            // present in the capture.
            if (dataSourceSelection == MainWindow.DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED)
            {
                //"DCS" field is not relevant in filtered data mode
                _DCSCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES))
                {
                    _AmplitudeCursorCell.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    _AmplitudeCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES))
                {
                    _RadialDistanceCursorCell.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    _RadialDistanceCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                }

                // X and Y need the Z package as well as their own. For example, a capture with X
                // and Y but no Z hides all three, and one with Z but no Y shows only Z.
                if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
                {
                    _CartesianZCursorCell.Visibility = System.Windows.Visibility.Visible;
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) && tofCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys))
                    {
                        _CartesianXCursorCell.Visibility = System.Windows.Visibility.Visible;
                        _CartesianYCursorCell.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        _CartesianXCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                        _CartesianYCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    _CartesianXCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                    _CartesianYCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                    _CartesianZCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                // In non-filtered mode the DCS cell shows whenever the capture has any DCS frames,
                // whichever phase is rendered. In that case UpdateCursorInfo shows 0000 under the
                // "DCS" title when the rendered phase has no package.
                if (tofCapture.HasDCSFrames)
                {
                    _DCSCursorCell.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    _DCSCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES))
                {
                    _AmplitudeCursorCell.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    _AmplitudeCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES))
                {
                    _RadialDistanceCursorCell.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    _RadialDistanceCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs))
                {
                    _CartesianZCursorCell.Visibility = System.Windows.Visibility.Visible;
                    if (tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Xs) && tofCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Ys))
                    {
                        _CartesianXCursorCell.Visibility = System.Windows.Visibility.Visible;
                        _CartesianYCursorCell.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        _CartesianXCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                        _CartesianYCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    _CartesianXCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                    _CartesianYCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                    _CartesianZCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            // This reads the visibility just set above, so it must stay after the data-cell
            // checks. The centre distance and angle show only for a valid cursor, with the option
            // on, and when at least one data cell is showing. X and Y need not be checked, because
            // they are never visible without Z.
            if (cursorCoordinatesValid && showCenterDistanceInfo)
            {
                if (_DCSCursorCell.Visibility == System.Windows.Visibility.Visible ||
                    _AmplitudeCursorCell.Visibility == System.Windows.Visibility.Visible ||
                    _RadialDistanceCursorCell.Visibility == System.Windows.Visibility.Visible ||
                    _CartesianZCursorCell.Visibility == System.Windows.Visibility.Visible)
                {
                    _CenterDistanceCursorCell.Visibility = System.Windows.Visibility.Visible;
                    _CenterAngleCursorCell.Visibility = System.Windows.Visibility.Visible;
                } else
                {
                    _CenterDistanceCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                    _CenterAngleCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                _CenterDistanceCursorCell.Visibility = System.Windows.Visibility.Collapsed;
                _CenterAngleCursorCell.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Highlights the most relevant cursor information to the user base on the data content and rendering mode
        /// </summary>
        /// <param name="tofCapture">The frame data currently rendered on the image viewer display surface </param>
        /// <param name="dataSourceSelection">Raw / Filtered selection representing frame data content</param>
        /// <param name="renderSelectionType">Selected rendering mode</param>
        /// <param name="cursorCoordinatesValid">True if the cursor is within the bounds of the image </param>
        private void ShowActiveFocusFields(TOFCapture tofCapture, MainWindow.DataSourceSelectionType dataSourceSelection, MainWindow.RenderSelectionType renderSelectionType, bool cursorCoordinatesValid, bool showCenterDistanceInfo)
        {
            // Becomes true when the render mode is one of the DCS phases, amplitude, radial
            // distance or Z. It gates the focus of the centre cells at the end.
            bool displayDistanceInfo = false;

            if (cursorCoordinatesValid)
            {
                // UpdateCursorInfo has already set this focus for the same condition. Setting it
                // again here keeps this method complete on its own.
                _ImageCoordinatesCursorCell.SetFocusedState(true);
            }
            else
            {
                _ImageCoordinatesCursorCell.SetFocusedState(false);
            }

            // Focus follows only the render mode and never reads visibility, so a collapsed cell
            // can still be left in the focused state.
            switch (renderSelectionType)
            {
                case MainWindow.RenderSelectionType.RENDER_DCS_0:
                case MainWindow.RenderSelectionType.RENDER_DCS_90:
                case MainWindow.RenderSelectionType.RENDER_DCS_180:
                case MainWindow.RenderSelectionType.RENDER_DCS_270:
                    _DCSCursorCell.SetFocusedState(true);
                    displayDistanceInfo = true;
                    break;
                default:
                    _DCSCursorCell.SetFocusedState(false);
                    break;
            }

            if (renderSelectionType == MainWindow.RenderSelectionType.RENDER_AMPLITUDE)
            {
                _AmplitudeCursorCell.SetFocusedState(true);
                displayDistanceInfo = true;
            }
            else
            {
                _AmplitudeCursorCell.SetFocusedState(false);
            }

            if (renderSelectionType == MainWindow.RenderSelectionType.RENDER_DISTANCE_RADIAL)
            {
                _RadialDistanceCursorCell.SetFocusedState(true);
                displayDistanceInfo = true;
            }
            else
            {
                _RadialDistanceCursorCell.SetFocusedState(false);
            }

            // Rendering Z focuses X, Y and Z together as one coordinate group.
            if (renderSelectionType == MainWindow.RenderSelectionType.RENDER_DISTANCE_Z)
            {
                _CartesianXCursorCell.SetFocusedState(true);
                _CartesianYCursorCell.SetFocusedState(true);
                _CartesianZCursorCell.SetFocusedState(true);
                displayDistanceInfo = true;
            }
            else
            {
                _CartesianXCursorCell.SetFocusedState(false);
                _CartesianYCursorCell.SetFocusedState(false);
                _CartesianZCursorCell.SetFocusedState(false);
            }

            // For example, a render mode outside the listed ones leaves displayDistanceInfo false.
            // The centre cells then stay unfocused even if they are visible.
            if (cursorCoordinatesValid && showCenterDistanceInfo && displayDistanceInfo)
            {
                _CenterDistanceCursorCell.SetFocusedState(true);
                _CenterAngleCursorCell.SetFocusedState(true);
            }
            else
            {
                _CenterDistanceCursorCell.SetFocusedState(false);
                _CenterAngleCursorCell.SetFocusedState(false);
            }
        }


        /// <summary>
        /// Updates the cursor information user control with the underlying TOF frame data based on the requested display modes and cursor coordinates.
        /// </summary>
        /// <param name="tofCapture">The frame data currently rendered on the image viewer display surface</param>
        /// <param name="dataSourceSelection">Raw / Filtered selection representing frame data content</param>
        /// <param name="renderSelectionType">Selected rendering mode</param>
        /// <param name="displayParameters">Current image display formatting parameters</param>
        /// <param name="cursorX">The X coordinate of the image cursor</param>
        /// <param name="cursorY">The Y coordinate of the image cursor</param>
        public void UpdateCursorInfo(TOFCapture tofCapture, MainWindow.DataSourceSelectionType dataSourceSelection, MainWindow.RenderSelectionType renderSelectionType, DisplayParameters displayParameters, int cursorX, int cursorY, bool showCenterDistanceInfo)
        {
            // These defaults stay in place when the cursor misses the image or when a value does
            // not apply, such as the DCS value in filtered mode.
            TOFPoint tofPoint = null;
            int dcsValue = 0;
            int amplitude = 0;
            int distance = 0;
            int x = 0;
            int y = 0;
            int z = 0;
            double radialDistanceFromCenter = 0.0;
            double angleFromCenter = 0.0;
            bool validImageCoordinates = true;


            // With no capture there is nothing to read or measure, so the panel is reduced and the
            // visibility and focus passes below are skipped.
            if (tofCapture == null)
            {
                HideAllCursorInfo();
                return;
            }

            // The flip flags are passed through so that GetPoint can map screen cursor coordinates
            // onto a possibly mirrored frame. A null result is treated as the cursor lying off the
            // image.
            tofPoint = tofCapture.GetPoint(cursorX, cursorY, displayParameters.HorizontalFlip, displayParameters.VerticalFlip);
            if (tofPoint == null)
            {
                validImageCoordinates = false;

                // Restoring the generic title means a stale phase title such as DCS90 does not
                // survive while the cursor is off the image.
                _DCSCursorCell.SetTitle("DCS");
                _DCSCursorCell.SetEmptyValue();
                _AmplitudeCursorCell.SetEmptyValue();
                _RadialDistanceCursorCell.SetEmptyValue();
                _CartesianXCursorCell.SetEmptyValue();
                _CartesianYCursorCell.SetEmptyValue();
                _CartesianZCursorCell.SetEmptyValue();
                _ImageCoordinatesCursorCell.SetEmptyValue();
                _ImageCoordinatesCursorCell.SetFocusedState(false);
            }
            else
            {
                _ImageCoordinatesCursorCell.SetFocusedState(true);

                dcsValue = 0;
                // Filtered data has no DCS values, so dcsValue stays 0 on this branch.
                if (dataSourceSelection == MainWindow.DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED)
                {
                    amplitude = tofPoint.FilteredAmplitude;
                    distance = tofPoint.FilteredDistance;
                    x = tofPoint.FilteredX;
                    y = tofPoint.FilteredY;
                    z = tofPoint.FilteredZ;
                }
                else
                {
                    //Based on current rendering mode, the relevant DCS buffer has it content shown in the DCS cursor field.
                    if ((renderSelectionType == MainWindow.RenderSelectionType.RENDER_DCS_0) && tofCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_0))
                    {
                        dcsValue = tofPoint.DCS0;
                        _DCSCursorCell.SetTitle("DCS0");
                    }
                    else
                        if ((renderSelectionType == MainWindow.RenderSelectionType.RENDER_DCS_90) && tofCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_90))
                        {
                            dcsValue = tofPoint.DCS90;
                            _DCSCursorCell.SetTitle("DCS90");
                        }
                        else
                            if ((renderSelectionType == MainWindow.RenderSelectionType.RENDER_DCS_180) && tofCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_180))
                            {
                                dcsValue = tofPoint.DCS180;
                                _DCSCursorCell.SetTitle("DCS180");
                            }
                            else
                                if ((renderSelectionType == MainWindow.RenderSelectionType.RENDER_DCS_270) && tofCapture.HasDataPackage(TOFCapture.DATA_SET_DCS_270))
                                {
                                    dcsValue = tofPoint.DCS270;
                                    _DCSCursorCell.SetTitle("DCS270");
                                } else
                                {
                                    dcsValue = 0;
                                    _DCSCursorCell.SetTitle("DCS");
                                }

                    amplitude = tofPoint.Amplitude;
                    distance = tofPoint.Distance;
                    x = tofPoint.X;
                    y = tofPoint.Y;
                    z = tofPoint.Z;
                }

                //Format and display all cursor fields whether they are relevant or not.
                _DCSCursorCell.SetTextValue(string.Format("{0:D4}", dcsValue));
                // All cells get text even if they will be collapsed, so toggling visibility later
                // needs no reformat. D4 and D3 zero-pad without truncating: 37 becomes "0037", -5
                // becomes "-0005" and 1234 stays "1234" under D3.
                _AmplitudeCursorCell.SetTextValue(string.Format("{0:D4}", amplitude));
                _RadialDistanceCursorCell.SetTextValue(string.Format("{0:D3}", distance));
                _CartesianXCursorCell.SetTextValue(string.Format("{0:D3}", x));
                _CartesianYCursorCell.SetTextValue(string.Format("{0:D3}", y));
                _CartesianZCursorCell.SetTextValue(string.Format("{0:D3}", z));
                // For example, cursor (5,120) is shown as "005,120".
                _ImageCoordinatesCursorCell.SetTextValue(string.Format("{0:D3},{1:D3}", cursorX, cursorY));
            }

            if (validImageCoordinates && showCenterDistanceInfo)
            {
                // The centre is half the image size in floating point. A 320 by 240 image gives
                // (160.0, 120.0), and an odd width such as 321 gives 160.5, which no integer
                // cursor X can equal.
                double centerX = (double)(tofCapture.ImageWidth / 2.0);
                double centerY = (double)(tofCapture.ImageHeight / 2.0);
                double dX = (double) (cursorX - centerX);
                double dY = (double) (cursorY - centerY);

                // Math.Atan2(0, 0) returns 0, so without this branch the exact centre would read
                // 90.0 degrees. It is forced to 0.0 instead.
                if (dX != 0 || dY != 0)
                {
                    // The distance is in image coordinate units. For example, a cursor at
                    // (200,150) on a 320 by 240 image gives dX=40, dY=30 and a distance of 50.0.
                    radialDistanceFromCenter = Math.Sqrt(dX * dX + dY * dY);
                    // Adding 90 turns the Atan2 result of -180 to 180 into a range of -90 to 270.
                    // With centre (160,120): (200,120) gives 90.0, (160,80) gives 0.0, (160,160)
                    // gives 180.0, (120,120) gives 270.0, and (120,80) gives -45.0 because Atan2
                    // returns -135 there.
                    angleFromCenter = 90.0 + Math.Atan2(dY, dX) * 180.0 /Math.PI;
                }
                else
                {
                    radialDistanceFromCenter = 0.0;
                    angleFromCenter = 0.0;
                }

                // F1 rounds to one decimal, so a distance of 56.5685 is shown as "56.6".
                _CenterDistanceCursorCell.SetTextValue(string.Format("{0:F1}", radialDistanceFromCenter));
                _CenterAngleCursorCell.SetTextValue(string.Format("{0:F1}", angleFromCenter));
            } else
            {
                // Blanked when the cursor is off the image or the option is off.
                // ShowRelevantInfoFields also collapses these two cells in the same cases.
                _CenterDistanceCursorCell.SetEmptyValue();
                _CenterAngleCursorCell.SetEmptyValue();
            }

            // The text is set first, then visibility, then focus. The focus pass repeats the
            // coordinate focus set above with the same condition, so the two cannot disagree.
            ShowRelevantInfoFields(tofCapture, dataSourceSelection, renderSelectionType, validImageCoordinates, showCenterDistanceInfo);
            ShowActiveFocusFields(tofCapture, dataSourceSelection, renderSelectionType, validImageCoordinates, showCenterDistanceInfo);
        }
    }
}

/*
 * Runs two parts of the main window. The first builds a checkerboard back wall of two tile meshes,
 * one dark and one light, placed behind the scene, and adds or removes them from the 3D group when
 * the back-wall display setting changes. The second drives a calibration capture from its
 * controls. Starting a capture reads the settings, asks the operator to confirm twice, opens a CSV
 * log with a header block and resets the per-pixel accumulators and temperature stats. Sharing
 * flags (_CaptureRecording, _CapturePaused, _CaptureIntegrationTimeIndex) let the
 * Resume/Abort/Close button choose what to do, and SetRecordingIdleState is the common path back
 * to the idle state.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TOFViewer.Properties;
using MColor = System.Windows.Media.Color;

namespace TOFViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the four frozen back-wall materials and then the tile models. The materials must
        /// exist first, because PreRenderBackWall passes them to the GeometryModel3D constructors.
        /// </summary>
        private void BackWallInitializer()
        {
            // MColor is a struct and is passed by value into each SolidColorBrush, so reusing this
            // one variable for the next brush does not change any brush already made.
            MColor lBackWallColor = new MColor();
            // Front faces use alpha 80 so the wall seen from the camera side is partly
            // see-through. The reverse materials use alpha 255 and are fully opaque.
            lBackWallColor.A = 80;
            lBackWallColor.R = 48;
            lBackWallColor.G = 48;
            lBackWallColor.B = 48;
            _BackWallEvenFrontMaterial = new DiffuseMaterial(new SolidColorBrush(lBackWallColor));
            // Frozen materials can no longer be changed, which lets WPF share them without
            // tracking changes.
            _BackWallEvenFrontMaterial.Freeze();
            lBackWallColor.A = 255;
            lBackWallColor.R = 48;
            lBackWallColor.G = 48;
            lBackWallColor.B = 48;
            _BackWallEvenReverseMaterial = new DiffuseMaterial(new SolidColorBrush(lBackWallColor));
            _BackWallEvenReverseMaterial.Freeze();
            // The odd tiles use grey 128 against 48 for the even tiles, which gives the
            // checkerboard its contrast.
            lBackWallColor.A = 80;
            lBackWallColor.R = 128;
            lBackWallColor.G = 128;
            lBackWallColor.B = 128;
            _BackWallOddFrontMaterial = new DiffuseMaterial(new SolidColorBrush(lBackWallColor));
            _BackWallOddFrontMaterial.Freeze();
            lBackWallColor.A = 255;
            lBackWallColor.R = 128;
            lBackWallColor.G = 128;
            lBackWallColor.B = 128;
            _BackWallOddReverseMaterial = new DiffuseMaterial(new SolidColorBrush(lBackWallColor));
            _BackWallOddReverseMaterial.Freeze();
            PreRenderBackWall();
        }

        /// <summary>
        /// Splits a flat plane into square tiles and sorts them into two meshes in checkerboard
        /// order. The even mesh gets the dark materials and the odd mesh the light ones.
        /// </summary>
        private void PreRenderBackWall()
        {
            Int32 lPositionIndex, lTiltedPositionIndex;
            MeshGeometry3D lMeshGeometry3D, lTiltedMeshGeometry3D;
            Point3D lBL = new Point3D(), lBR = new Point3D(), lTR = new Point3D(), lTL = new Point3D();
            // The tile edge length is taken from the COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES
            // constant. The same value sets both the tile size and the grid step.
            Int32 lTileWidth = COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES;
            // The tiles sit 2000 mm further away than _BackWallZDistanceMM.
            Int32 lTileZDistance = 2000;
            Boolean lIsEvenTile = true;
            Boolean lIsEvenRow = true;
            // Each half-extent is tan(half angle) × distance / 2. 120 / 2 is integer division and
            // gives 60 degrees. For example, with _BackWallZDistanceMM = 4000, tan(60°) × 4000 / 2
            // ≈ 3464 mm here. With 100 degrees on the next line, tan(50°) × 2000 ≈ 2384 mm.
            Double lFrustumYMax = Math.Tan(120 / 2 * (Math.PI / 180.0)) * _BackWallZDistanceMM / 2.0;
            Double lFrustumXMax = Math.Tan(100 / 2 * (Math.PI / 180.0)) * _BackWallZDistanceMM / 2.0;
            // Ceiling division of a half-extent by the tile width. With 3464 mm and 500 mm tiles,
            // 3464 / 500 = 6 with remainder 464, so the result is 7 tiles. The extent half-widths
            // are crossed here: the X tile count comes from the Y extent and the other way round,
            // and the loops below follow that pairing.
            Int32 lTilesInFrustumX = ((Convert.ToInt32(lFrustumYMax) / lTileWidth) + ((Convert.ToInt32(lFrustumYMax) % lTileWidth) > 0 ? 1 : 0));
            Int32 lTilesInFrustumY = ((Convert.ToInt32(lFrustumXMax) / lTileWidth) + ((Convert.ToInt32(lFrustumXMax) % lTileWidth) > 0 ? 1 : 0));
            // Rounds the extent up to a whole number of tiles, so the grid ends on a tile edge.
            // With 7 tiles of 500 mm this gives 3500, and the inner loop then runs from -3500 to
            // 3500 in 14 columns.
            Int32 lTiltedFrustumYMax = lTilesInFrustumX * lTileWidth;
            Int32 lTiltedFrustumXMax = lTilesInFrustumY * lTileWidth;
            // The models built below are new and not yet in _Model3DGroup. Clearing the flag makes
            // the next UpdateBackWallRendering add them.
            _BackWallModelDisplayed = false;
            lMeshGeometry3D = new MeshGeometry3D();
            // Each mesh has its own running vertex index. The index goes to Render by ref, so
            // appending to one mesh never moves the other mesh's counter.
            lPositionIndex = 0;
            lTiltedMeshGeometry3D = new MeshGeometry3D();
            lTiltedPositionIndex = 0;
            for (Int32 lY = -lTiltedFrustumXMax; lY < lTiltedFrustumXMax; lY += lTileWidth)
            {
                lBL.Y = lY;
                // All four corners share one Z, so the wall is a flat plane facing the camera.
                lBL.Z = _BackWallZDistanceMM + lTileZDistance;
                lTL.Y = lBL.Y;
                lTL.Z = lBL.Z;
                lTR.Y = lTL.Y + lTileWidth;
                lTR.Z = lBL.Z;
                lBR.Y = lTR.Y;
                lBR.Z = lBL.Z;
                // Every row starts as an even tile while lIsEvenRow flips per row. The tile whose
                // parity matches the row goes to the first mesh, and that shifts the pattern by
                // one tile on each row to make the checkerboard.
                lIsEvenTile = true;
                for (Int32 lX = -lTiltedFrustumYMax; lX < lTiltedFrustumYMax; lX += lTileWidth)
                {
                    // The corners span lX to lX + width on X and lY to lY + width on Y. The corner
                    // names stand as they are in the code and do not match these positions.
                    lBL.X = lX;
                    lTL.X = lBL.X + lTileWidth;
                    lTR.X = lTL.X;
                    lBR.X = lBL.X;
                    // A tile whose parity equals the row parity goes into the even mesh; any other
                    // tile goes into the second mesh.
                    if (lIsEvenTile == lIsEvenRow) RenderedSurface3D.Render(lMeshGeometry3D, ref lPositionIndex, lBL, lTL, lTR, lBR);
                    else RenderedSurface3D.Render(lTiltedMeshGeometry3D, ref lTiltedPositionIndex, lBL, lTL, lTR, lBR);
                    lIsEvenTile = !lIsEvenTile;
                }
                lIsEvenRow = !lIsEvenRow;
            }
            // One GeometryModel3D per colour keeps the whole wall to two models, and the front and
            // back materials set how each face looks from either side.
            _EvenTilesGeometryModel3D = new GeometryModel3D(lMeshGeometry3D, _BackWallEvenFrontMaterial);
            _EvenTilesGeometryModel3D.BackMaterial = _BackWallEvenReverseMaterial;
            _OddTilesGeometryModel3D = new GeometryModel3D(lTiltedMeshGeometry3D, _BackWallOddFrontMaterial);
            _OddTilesGeometryModel3D.BackMaterial = _BackWallOddReverseMaterial;
        }

        /// <summary>
        /// Keeps the presence of the two tile models in _Model3DGroup in line with
        /// _DisplayParameters.ShowBackWall. _BackWallModelDisplayed stops them being added twice or
        /// removed when they are absent.
        /// </summary>
        private void UpdateBackWallRendering()
        {
            // Does nothing until the group and both tile models exist, so it can be called before
            // BackWallInitializer has run.
            if (_Model3DGroup == null) return;
            if (_EvenTilesGeometryModel3D == null) return;
            if (_OddTilesGeometryModel3D == null) return;
            if (_DisplayParameters.ShowBackWall)
            {
                if (!_BackWallModelDisplayed)
                {
                    _Model3DGroup.Children.Add(_EvenTilesGeometryModel3D);
                    _Model3DGroup.Children.Add(_OddTilesGeometryModel3D);
                    _BackWallModelDisplayed = true;
                }
            }
            else
            {
                if (_BackWallModelDisplayed)
                {
                    // The field is copied into a local before the by-ref call, so anything
                    // Remove3dModelFromGroup does to the reference leaves the stored model field
                    // untouched for the next time it is shown.
                    GeometryModel3D lGeometryModel3D = _EvenTilesGeometryModel3D;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref lGeometryModel3D);
                    lGeometryModel3D = _OddTilesGeometryModel3D;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref lGeometryModel3D);
                    _BackWallModelDisplayed = false;
                }
            }
        }

        /// <summary>
        /// Fills in the default calibration settings and shows them in the capture controls. Its
        /// values are read back from those same boxes when a capture starts.
        /// </summary>
        private void CalibrationControlsInitializer()
        {
            // -1 marks "no capture sequence active". The start handler sets it to 0, and every
            // abort path sets it back to -1.
            _CaptureIntegrationTimeIndex = -1;
            // The defaults fill all eight slots. Eight is also the count written to the log when
            // multiple integrations are on.
            _CaptureIntegratioTimesUsec[0] = 50;
            _CaptureIntegratioTimesUsec[1] = 75;
            _CaptureIntegratioTimesUsec[2] = 125;
            _CaptureIntegratioTimesUsec[3] = 200;
            _CaptureIntegratioTimesUsec[4] = 300;
            _CaptureIntegratioTimesUsec[5] = 448;
            _CaptureIntegratioTimesUsec[6] = 675;
            _CaptureIntegratioTimesUsec[7] = 1000;
            // The four stats objects go with the four temperature sensor pairs (T1–T4 Min/Max) in
            // the log column header.
            _CaptureTemperatureStats[0] = new TOF3DLibrary.TOFStats();
            _CaptureTemperatureStats[1] = new TOF3DLibrary.TOFStats();
            _CaptureTemperatureStats[2] = new TOF3DLibrary.TOFStats();
            _CaptureTemperatureStats[3] = new TOF3DLibrary.TOFStats();
            _CaptureCaseTemperatureTextBox.Text = "200.0";
            _CaptureAmbientTemperatureTextBox.Text = "200.0";
            _CaptureTotalSamplesTextBox.Text = _CaptureTotalSamples.ToString();
            _CaptureStartDistanceMMTextBox.Text = _CaptureStartDistanceMM.ToString();
            _CaptureEndDistanceMMTextBox.Text = _CaptureEndDistanceMM.ToString();
            _CaptureStepDistanceMMTextBox.Text = _CaptureStepDistanceMM.ToString();
            _CaptureIntegration1UsecTextBox.Text = _CaptureIntegratioTimesUsec[0].ToString();
            _CaptureIntegration2UsecTextBox.Text = _CaptureIntegratioTimesUsec[1].ToString();
            _CaptureIntegration3UsecTextBox.Text = _CaptureIntegratioTimesUsec[2].ToString();
            _CaptureIntegration4UsecTextBox.Text = _CaptureIntegratioTimesUsec[3].ToString();
            _CaptureIntegration5UsecTextBox.Text = _CaptureIntegratioTimesUsec[4].ToString();
            _CaptureIntegration6UsecTextBox.Text = _CaptureIntegratioTimesUsec[5].ToString();
            _CaptureIntegration7UsecTextBox.Text = _CaptureIntegratioTimesUsec[6].ToString();
            _CaptureIntegration8UsecTextBox.Text = _CaptureIntegratioTimesUsec[7].ToString();
            _CaptureMultipleIntegrationsCheckBox.IsChecked = _CaptureMultipleIntegrations;
            _CaptureOutputPathTextBox.Text = Settings.Default.CalibrationPath;
            // Only boxes 2 to 8 depend on the multiple-integrations choice; box 1 always stays
            // enabled and visible.
            _CaptureIntegration2UsecTextBox.IsEnabled = _CaptureMultipleIntegrations;
            _CaptureIntegration3UsecTextBox.IsEnabled = _CaptureMultipleIntegrations;
            _CaptureIntegration4UsecTextBox.IsEnabled = _CaptureMultipleIntegrations;
            _CaptureIntegration5UsecTextBox.IsEnabled = _CaptureMultipleIntegrations;
            _CaptureIntegration6UsecTextBox.IsEnabled = _CaptureMultipleIntegrations;
            _CaptureIntegration7UsecTextBox.IsEnabled = _CaptureMultipleIntegrations;
            _CaptureIntegration8UsecTextBox.IsEnabled = _CaptureMultipleIntegrations;
            _CaptureIntegration2UsecTextBox.Visibility = _CaptureMultipleIntegrations ? Visibility.Visible : Visibility.Collapsed;
            _CaptureIntegration3UsecTextBox.Visibility = _CaptureMultipleIntegrations ? Visibility.Visible : Visibility.Collapsed;
            _CaptureIntegration4UsecTextBox.Visibility = _CaptureMultipleIntegrations ? Visibility.Visible : Visibility.Collapsed;
            _CaptureIntegration5UsecTextBox.Visibility = _CaptureMultipleIntegrations ? Visibility.Visible : Visibility.Collapsed;
            _CaptureIntegration6UsecTextBox.Visibility = _CaptureMultipleIntegrations ? Visibility.Visible : Visibility.Collapsed;
            _CaptureIntegration7UsecTextBox.Visibility = _CaptureMultipleIntegrations ? Visibility.Visible : Visibility.Collapsed;
            _CaptureIntegration8UsecTextBox.Visibility = _CaptureMultipleIntegrations ? Visibility.Visible : Visibility.Collapsed;
            // The status overlay starts hidden. The start handler shows it, and the Close branch
            // of the confirm button hides it again.
            _CalibrationFloatingStatusBorder.Visibility = Visibility.Collapsed;
            _CalibrationStatusTextBlock.Text = "Not Running";
            _CalibrationResumeButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Continues after a pause at the current distance. The button text goes back to Abort and
        /// _CaptureRecording is set last, after the status text is updated.
        /// </summary>
        private void ResumeNextCalibrationDistance()
        {
            _CapturePaused = false;
            _CalibrationStatusTextBlock.Text = "Collecting Data At " + _CaptureActiveDistanceMM.ToString() + " mm...";
            _CalibrationResumeButton.Content = "Abort";
            _CalibrationResumeButton.Visibility = Visibility.Visible;
            _CaptureRecording = true;
        }

        /// <summary>
        /// Returns the calibration UI to idle after a capture finishes or is aborted. It clears the
        /// recording and paused flags and re-enables the controls the start handler locked.
        /// pRecordingFinished picks between "Finished", which also fills all three progress bars,
        /// and "Aborted". The body runs through Helpers.Invoke.
        /// </summary>
        private void SetRecordingIdleState(Boolean pRecordingFinished)
        {
            Helpers.Invoke(() =>
            {
                _CaptureRecording = false;
                _CapturePaused = false;

                _CaptureCaseTemperatureTextBox.IsEnabled = true;
                _CaptureAmbientTemperatureTextBox.IsEnabled = true;
                _CaptureTotalSamplesTextBox.Text = _CaptureTotalSamples.ToString();
                _StartCalibrationButton.IsEnabled = true;
                _CalibrationTargetComboBox.IsEnabled = true;
                _CaptureFileTypeComboBox.IsEnabled = true;
                _CaptureModeComboBox.IsEnabled = true;
                _CaptureMultipleIntegrationsCheckBox.IsEnabled = true;
                _CaptureTotalSamplesTextBox.IsEnabled = true;
                _CaptureIntegration1UsecTextBox.IsEnabled = true;
                // Boxes 2 to 8 are re-enabled only when the checkbox is ticked, which matches how
                // CalibrationControlsInitializer leaves them.
                if (Convert.ToBoolean(_CaptureMultipleIntegrationsCheckBox.IsChecked))
                {
                    _CaptureIntegration2UsecTextBox.IsEnabled = true;
                    _CaptureIntegration3UsecTextBox.IsEnabled = true;
                    _CaptureIntegration4UsecTextBox.IsEnabled = true;
                    _CaptureIntegration5UsecTextBox.IsEnabled = true;
                    _CaptureIntegration6UsecTextBox.IsEnabled = true;
                    _CaptureIntegration7UsecTextBox.IsEnabled = true;
                    _CaptureIntegration8UsecTextBox.IsEnabled = true;
                }
                _CaptureStartDistanceMMTextBox.IsEnabled = true;
                _CaptureEndDistanceMMTextBox.IsEnabled = true;
                _CaptureStepDistanceMMTextBox.IsEnabled = true;
                _CaptureOutputPathTextBox.IsEnabled = true;
                _CaptureOutputPathSearchButton.IsEnabled = true;
                if (pRecordingFinished)
                {
                    _CalibrationSamplesProgress.Value = _CalibrationSamplesProgress.Maximum;
                    _CalibrationIntegrationsProgress.Value = _CalibrationIntegrationsProgress.Maximum;
                    _CalibrationDistancesProgress.Value = _CalibrationDistancesProgress.Maximum;
                    _CalibrationStatusTextBlock.Text = "Data Collection Finished";
                }
                else _CalibrationStatusTextBlock.Text = "Data Collection Aborted";
                // After idle the same button reads Close, so the next click falls through to the
                // branch in OnCalibrationConfirmButtonClick that hides the overlay.
                _CalibrationResumeButton.Content = "Close";
                // The writer is closed and set to null, so a second call to this method skips the
                // close. Any new capture has to open a fresh log.
                if (_CaptureLogFile != null)
                {
                    _CaptureLogFile.Close();
                    _CaptureLogFile = null;
                }
            });
        }

        /// <summary>
        /// One button does three jobs, picked by state. While paused it resumes. While recording it
        /// aborts. Otherwise it closes the status overlay.
        /// </summary>
        private void OnCalibrationConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            // The paused check comes first, so a paused capture is resumed and not aborted.
            if (_CapturePaused)
            {
                ResumeNextCalibrationDistance();
                return;
            }
            if (_CaptureRecording)
            {
                // On abort this does the idle reset, marks the integration sequence inactive and
                // puts back the integration time saved at start, if the command port exists. It
                // also drops any frames collected so far.
                SetRecordingIdleState(false);
                _CaptureIntegrationTimeIndex = -1;
                if (_SensorCommandPort != null) _SensorCommandPort.SetIntegrationTimeUsec(_CapturePreviousIntegrationTimeUsec);
                _CaptureRecordingList.Clear();
                return;
            }
            _CalibrationFloatingStatusBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens a WinForms folder picker starting at the current path. The text box changes only
        /// on OK with a path that is not blank.
        /// </summary>
        private void OnCaptureSearchPathButtonClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = _CaptureOutputPathTextBox.Text;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if(!String.IsNullOrWhiteSpace(dialog.SelectedPath)) _CaptureOutputPathTextBox.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Builds the per-distance prompt with the distance in millimetres, for example "1.
        /// Position the sensor to 1000mm.".
        /// </summary>
        private String GenerateCalibrationMessageBoxText(Int32 pTargetDistanceMM)
        {
            return "1. Position the sensor to " + pTargetDistanceMM.ToString() + "mm." + Environment.NewLine +
                "2. Cover or de-energize any lasers or lights directly shining on the target." + Environment.NewLine +
                Environment.NewLine +
                "Press 'OK' when ready.";
        }

        /// <summary>
        /// Starts a calibration capture. It reads every setting from the controls, gets two
        /// confirmations, locks the controls, opens the CSV log and writes its header. It then
        /// restarts the accumulators and progress bars, and sets _CaptureRecording last.
        /// </summary>
        private void OnStartCalibrationButtonClicked(object sender, RoutedEventArgs e)
        {
            // Without a capture port there is nothing to record, and the click is ignored.
            if (_SensorCapturePort == null) return;
            TOF3DLibrary.TOFCapture lTOFCapture = GetDisplayedCapture();
            String lTargetDescription = "";
            // The current integration time is kept so an abort can restore it on the sensor.
            _CapturePreviousIntegrationTimeUsec = Convert.ToInt32(lTOFCapture?.SensorParameters.IntegrationTimeUsec);
            // The path is saved to settings before it is checked, so even a rejected path is
            // remembered.
            Settings.Default.CalibrationPath = _CaptureOutputPathTextBox.Text;
            _CaptureOutputPath = _CaptureOutputPathTextBox.Text;
            // Paths of three characters or fewer are rejected without a message. A drive root such
            // as "C:\" is exactly three characters, so it is refused too.
            if (_CaptureOutputPath.Length <= 3)
            {
                return;
            }
            // The log file name starts with the device unique ID, and an empty ID stops the start.
            _CaptureFilePrefix = lTOFCapture.SensorParameters.DeviceUniqueID;
            if (_CaptureFilePrefix.Length < 1) 
            {
                return; 
            }
            // The target choice adds a suffix to the file name and picks the description used in
            // the prompt and log. Any index outside 0 to 2 returns before any state is locked.
            switch (_CalibrationTargetComboBox.SelectedIndex)
            {
                case 0:
                    _CaptureTargetType = CaptureTargetType.CHECKERED_TARGET;
                    _CaptureFilePrefix += "_MULTI";
                    lTargetDescription = "Multi";
                    break;
                case 1:
                    _CaptureTargetType = CaptureTargetType.WHITE_TARGET;
                    _CaptureFilePrefix += "_WHITE";
                    lTargetDescription = "White";
                    break;
                case 2:
                    _CaptureTargetType = CaptureTargetType.SCENE_TARGET;
                    _CaptureFilePrefix += "_SCENE";
                    lTargetDescription = "Scene";
                    break;
                default: return;
            }
            // An unmatched index in the mode or file-type combo leaves the previous value of that
            // field in place.
            switch (_CaptureModeComboBox.SelectedIndex)
            {
                case 0: _CaptureRecordingMode = CaptureRecordinMode.AVERAGED; break;
                case 1: _CaptureRecordingMode = CaptureRecordinMode.RAW_SEQUENCE; break;
            }
            switch (_CaptureFileTypeComboBox.SelectedIndex)
            {
                case 0: _CaptureFileType = CaptureFileType.TSF; break;
                case 1: _CaptureFileType = CaptureFileType.T3F; break;
            }
            _CaptureMultipleIntegrations = Convert.ToBoolean(_CaptureMultipleIntegrationsCheckBox.IsChecked);
            _CaptureIntegrationTimeIndex = 0;
            // All eight boxes are parsed even when only one integration is used, so the hidden
            // boxes must still hold integers for Convert.ToInt32.
            _CaptureIntegratioTimesUsec[0] = Convert.ToInt32(_CaptureIntegration1UsecTextBox.Text);
            _CaptureIntegratioTimesUsec[1] = Convert.ToInt32(_CaptureIntegration2UsecTextBox.Text);
            _CaptureIntegratioTimesUsec[2] = Convert.ToInt32(_CaptureIntegration3UsecTextBox.Text);
            _CaptureIntegratioTimesUsec[3] = Convert.ToInt32(_CaptureIntegration4UsecTextBox.Text);
            _CaptureIntegratioTimesUsec[4] = Convert.ToInt32(_CaptureIntegration5UsecTextBox.Text);
            _CaptureIntegratioTimesUsec[5] = Convert.ToInt32(_CaptureIntegration6UsecTextBox.Text);
            _CaptureIntegratioTimesUsec[6] = Convert.ToInt32(_CaptureIntegration7UsecTextBox.Text);
            _CaptureIntegratioTimesUsec[7] = Convert.ToInt32(_CaptureIntegration8UsecTextBox.Text);
            _CaptureCaseTemperatureDegreesC = Convert.ToDouble(_CaptureCaseTemperatureTextBox.Text);
            _CaptureAmbientTemperatureDegreesC = Convert.ToDouble(_CaptureAmbientTemperatureTextBox.Text);
            _CaptureTotalSamples = Convert.ToInt32(_CaptureTotalSamplesTextBox.Text);
            _CaptureStartDistanceMM = Convert.ToInt32(_CaptureStartDistanceMMTextBox.Text);
            _CaptureEndDistanceMM = Convert.ToInt32(_CaptureEndDistanceMMTextBox.Text);
            _CaptureStepDistanceMM = Convert.ToInt32(_CaptureStepDistanceMMTextBox.Text);
            // The sequence begins at the start distance. The active distance is what the status
            // text and distance prompt show.
            _CaptureActiveDistanceMM = _CaptureStartDistanceMM;
            // The white target uses a 90 value and the checkered and scene targets use 18.
            _CaptureTargetCardPercentage = (_CaptureTargetType == CaptureTargetType.WHITE_TARGET ? 90 : 18);
            // First confirmation comes before any control is locked. Cancel here returns with the
            // UI unchanged, though the fields read above keep their new values.
            if (MessageBox.Show("1. Verify The " + lTargetDescription + " target is selected." + Environment.NewLine +
                "2. Verify the rail is properly aligned with the target." + Environment.NewLine +
                "3. Verify the sensor is aimed at the center of the target." + Environment.NewLine +
                Environment.NewLine +
                "Press OK when ready", "Calibration Mode", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }
            _StartCalibrationButton.IsEnabled = false;
            _CalibrationTargetComboBox.IsEnabled = false;
            _CaptureFileTypeComboBox.IsEnabled = false;
            _CaptureModeComboBox.IsEnabled = false;
            _CaptureMultipleIntegrationsCheckBox.IsEnabled = false;
            _CaptureTotalSamplesTextBox.IsEnabled = false;
            _CaptureIntegration1UsecTextBox.IsEnabled = false;
            _CaptureIntegration2UsecTextBox.IsEnabled = false;
            _CaptureIntegration3UsecTextBox.IsEnabled = false;
            _CaptureIntegration4UsecTextBox.IsEnabled = false;
            _CaptureIntegration5UsecTextBox.IsEnabled = false;
            _CaptureIntegration6UsecTextBox.IsEnabled = false;
            _CaptureIntegration7UsecTextBox.IsEnabled = false;
            _CaptureIntegration8UsecTextBox.IsEnabled = false;
            _CaptureStartDistanceMMTextBox.IsEnabled = false;
            _CaptureEndDistanceMMTextBox.IsEnabled = false;
            _CaptureStepDistanceMMTextBox.IsEnabled = false;
            _CaptureOutputPathTextBox.IsEnabled = false;
            _CaptureOutputPathSearchButton.IsEnabled = false;
            // Second confirmation, for the first distance. Cancel now goes through
            // SetRecordingIdleState(false), which unlocks the controls and shows "Data Collection
            // Aborted".
            if (MessageBox.Show(GenerateCalibrationMessageBoxText(_CaptureActiveDistanceMM), "Calibration Mode", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                SetRecordingIdleState(false);
                _CaptureIntegrationTimeIndex = -1;
                return;
            }
            try
            {
                // The log is file prefix plus ".csv" in the output folder. append = false
                // overwrites an existing file of the same name, and the text is written as ASCII.
                String lFilePath = _CaptureOutputPath + "\\" + _CaptureFilePrefix + ".csv";
                _CaptureLogFile = new StreamWriter(lFilePath, false, Encoding.ASCII);
                _CaptureLogEntries = 0;
            }
            catch (Exception)
            {
                SetRecordingIdleState(false);
                _CaptureIntegrationTimeIndex = -1;
                return;
            }
            // The header lines record the run settings and sensor parameters before the data rows.
            // The DCS thresholds are copied as raw text from their edit boxes.
            _CaptureLogFile.WriteLine("Start Date: " + DateTime.Now.ToLongDateString());
            _CaptureLogFile.WriteLine("Start Time: " + DateTime.Now.ToLongTimeString());
            _CaptureLogFile.WriteLine("Start Distance: " + _CaptureStartDistanceMM.ToString() + " mm");
            _CaptureLogFile.WriteLine("End Distance: " + _CaptureEndDistanceMM.ToString() + " mm");
            _CaptureLogFile.WriteLine("Step Distance: " + _CaptureStepDistanceMM.ToString() + " mm");
            _CaptureLogFile.WriteLine("Target Type: " + lTargetDescription);
            _CaptureLogFile.WriteLine("Model: " + lTOFCapture.SensorParameters.ModelID);
            _CaptureLogFile.WriteLine("Serial Number: " + lTOFCapture.SensorParameters.SerialNumber);
            _CaptureLogFile.WriteLine("Device Unique ID: " + lTOFCapture.SensorParameters.DeviceUniqueID);
            _CaptureLogFile.WriteLine("MAC Address: " + _DiscoveredSensorsListControl.SelectedItemMACAddress);
            _CaptureLogFile.WriteLine("Firmware Version: " + lTOFCapture.SensorParameters.SoftwareVersion);
            _CaptureLogFile.WriteLine("Up Time: " + lTOFCapture.SensorParameters.UpTimeMsec.ToString()+ " msec");
            _CaptureLogFile.WriteLine("Image Width: " + lTOFCapture.SensorParameters.ImageWidth.ToString() + " pixels");
            _CaptureLogFile.WriteLine("Image Height: " + lTOFCapture.SensorParameters.ImageHeight.ToString() + " pixels");
            _CaptureLogFile.WriteLine("Modulation Frequency: " + lTOFCapture.SensorParameters.ModulationFrequencyHz.ToString() + " hz");
            _CaptureLogFile.WriteLine("Trigger Type: " + lTOFCapture.SensorParameters.TriggerType.ToString());
            _CaptureLogFile.WriteLine("Focal Length: " + lTOFCapture.SensorParameters.FocalLengthMM.ToString() + " mm");
            _CaptureLogFile.WriteLine("Pixel Pitch X: " + lTOFCapture.SensorParameters.PixelPitchXMM.ToString() + " mm");
            _CaptureLogFile.WriteLine("Pixel Pitch Y: " + lTOFCapture.SensorParameters.PixelPitchYMM.ToString() + " mm");
            _CaptureLogFile.WriteLine("DCS Threshold (Low): " + _LowerLimitEditBox.Text);
            _CaptureLogFile.WriteLine("DCS Threshold (High): " + _UpperLimitEditBox.Text);
            _CaptureLogFile.WriteLine("Start Ambient Temperature: " + string.Format("{0:F2}", _CaptureAmbientTemperatureDegreesC) + " C");
            _CaptureLogFile.WriteLine("Start Case Temperature: " + String.Format("{0:F2}", _CaptureCaseTemperatureDegreesC) + " C");
            // The integration sequence starts at index 0, which was set above.
            SetNextCaptureIntegrationTime(_CaptureIntegrationTimeIndex);
            _CaptureStopWatch.Restart();
            _CaptureRecordingList.Clear();
            // Only averaged mode needs the per-pixel sum accumulators. Each one is sized to the
            // length of the matching frame array so the sums line up pixel for pixel.
            if (_CaptureRecordingMode == CaptureRecordinMode.AVERAGED)
            {
                // With filtered data, each accumulator is restarted only when its package is
                // present. Without filtered data, only the raw amplitude and distance sums are
                // restarted.
                if (lTOFCapture.HasFilteredDataPackages)
                {
                    if (lTOFCapture.HasDataPackage(TOF3DLibrary.DataPackageType.FILTERED_AMPLITUDES))
                    {
                        _CaptureAmplitudeSums.Restart(lTOFCapture.FilteredAmplitudes.Length, 0, 1, 15000, 0);
                    }
                    if (lTOFCapture.HasDataPackage(TOF3DLibrary.DataPackageType.FILTERED_DISTANCES_MM))
                    {
                        _CaptureDistanceSums.Restart(lTOFCapture.FilteredDistancesMM.Length, 0, 1, 15000, 0);
                    }
                    if (lTOFCapture.HasDataPackage(TOF3DLibrary.DataPackageType.FILTERED_POINTS_MM_X))
                    {
                        _CaptureXSums.Restart(lTOFCapture.FilteredXsMM.Length, 0, -15000, 15000, -32000);
                    }
                    if (lTOFCapture.HasDataPackage(TOF3DLibrary.DataPackageType.FILTERED_POINTS_MM_Y))
                    {
                        _CaptureYSums.Restart(lTOFCapture.FilteredYsMM.Length, 0, -15000, 15000, -32000);
                    }
                    if (lTOFCapture.HasDataPackage(TOF3DLibrary.DataPackageType.FILTERED_POINTS_MM_Z))
                    {
                        _CaptureZSums.Restart(lTOFCapture.FilteredZsMM.Length, 0, 1, 15000, 0);
                    }
                }
                else
                {
                    _CaptureAmplitudeSums.Restart(lTOFCapture.RawAmplitudes.Length, 0, 1, 15000, 0);
                    _CaptureDistanceSums.Restart(lTOFCapture.RawDistancesMM.Length, 0, 1, 15000, 0);
                }
                // The two DCS delta accumulators are sized from DCS0 and DCS270.
                if (lTOFCapture.HasDCSFrames)
                {
                    _CaptureDCS0Sums.Restart(lTOFCapture.DCS0.Length, 0, -4095, 4095, -32000);
                    _CaptureDCS90Sums.Restart(lTOFCapture.DCS90.Length, 0, -4095, 4095, -32000);
                    _CaptureDCS180Sums.Restart(lTOFCapture.DCS180.Length, 0, -4095, 4095, -32000);
                    _CaptureDCS270Sums.Restart(lTOFCapture.DCS270.Length, 0, -4095, 4095, -32000);
                    _CapturedDCSDeltaAs.Restart(lTOFCapture.DCS0.Length, 0, -4095, 4095, -32000);
                    _CapturedDCSDeltaBs.Restart(lTOFCapture.DCS270.Length, 0, -4095, 4095, -32000);
                }
                _CaptureLogFile.WriteLine("Data Mode: Averaged (" + _CaptureTotalSamples.ToString() + " Raw Images Per Averaged Frame)");
            }
            else
            {
                _CaptureLogFile.WriteLine("Data Mode: Sequence (" + _CaptureTotalSamples.ToString() + " Raw Images Per Sequence)");
            }
            // The log records 8 integration times when multiple integrations are on, and 1 when
            // not.
            _CaptureLogFile.WriteLine("Integration Times: " + (_CaptureMultipleIntegrations ? "8" : "1"));
            _CaptureLogFile.WriteLine();
            // The three header rows together make a 19-column CSV heading: names split over two
            // rows and units on the third, so each data row must write values in this order.
            _CaptureLogFile.WriteLine("Event,Start,End,Acquistion,Start,End,Missed,Missed,Target,Integration,Illumination,T1,T1,T2,T2,T3,T3,T4,T4");
            _CaptureLogFile.WriteLine("Index,Time,Time,Time,Frame,Frame,Frames,Triggers,Distance,Time,Power,Min,Max,Min,Max,Min,Max,Min,Max");
            _CaptureLogFile.WriteLine(",(msec),(msec),(msec),,,,,(mm),(usec),(%),(Deg C),(Deg C),(Deg C),(Deg C),(Deg C),(Deg C),(Deg C),(Deg C)");
            // Each temperature stats object is started with the per-frame sample count.
            _CaptureTemperatureStats[0].Start(_CaptureTotalSamples, 1);
            _CaptureTemperatureStats[1].Start(_CaptureTotalSamples, 1);
            _CaptureTemperatureStats[2].Start(_CaptureTotalSamples, 1);
            _CaptureTemperatureStats[3].Start(_CaptureTotalSamples, 1);
            _CalibrationSamplesProgress.Minimum = 0;
            // The samples bar runs from 0 to samples − 1, so it is full when the last sample index
            // is reached.
            _CalibrationSamplesProgress.Maximum = _CaptureTotalSamples - 1;
            _CalibrationSamplesProgress.Value = 0;
            _CalibrationIntegrationsProgress.Minimum = 0;
            // The integrations bar maximum is 7 for eight integration times and 1 for a single
            // one.
            _CalibrationIntegrationsProgress.Maximum = (_CaptureMultipleIntegrations ? 7 : 1);
            _CalibrationIntegrationsProgress.Value = 0;
            _CalibrationDistancesProgress.Minimum = 0;
            // The count of distance steps uses integer division. For example, start 500, end 3000
            // and step 250 give 1 + 2500 / 250 = 11. A step of 0 throws DivideByZeroException
            // here, after the log file has been opened.
            _CalibrationDistancesProgress.Maximum = 1 +  Convert.ToInt32((_CaptureEndDistanceMM - _CaptureStartDistanceMM) / _CaptureStepDistanceMM);
            _CalibrationDistancesProgress.Value = 0;
            _CalibrationFloatingStatusBorder.Visibility = Visibility.Visible;
            _CalibrationStatusTextBlock.Text = "Collecting Data At " + _CaptureStartDistanceMM.ToString() + " mm...";
            _CalibrationResumeButton.Content = "Abort";
            _CalibrationResumeButton.Visibility = Visibility.Visible;
            // Recording is switched on only after the log, accumulators, stats and progress bars
            // are all ready.
            _CaptureRecording = true;
        }
    }
}

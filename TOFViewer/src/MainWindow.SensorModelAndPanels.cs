/*
 * Builds the 3D sensor model and its field-of-view frustum into a shared list and shows or hides
 * them in the scene group. It also handles the main window's side panels: communications settings,
 * reboot, cursor info, a factory assistant that loads capture files from a folder, pass-through
 * relays, an RTOS viewer, sensor discovery, boresight overlays and image playback to the sensor.
 * PreRenderSensorModel fills _SensorModel3DList, and UpdateSensorRendering adds it to
 * _Model3DGroup or removes it, with _SensorModelDisplayed recording which is the case. The DHCP
 * and industrial protocol handlers send their change and then offer a Reboot, which ends the
 * sensor connection. Loaded captures are appended to _CaptureList, processed, and then redrawn
 * through ReRenderTOFCapture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Markup;

using TOF3DLibrary;
using System.Net;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 3D TOF Sensor model data

        /// <summary>
        /// Builds the sensor from three boxes measured in millimetres: one body and two connectors.
        /// Each box is described by its eight corners, optionally moved by the override transform,
        /// rendered, and its models appended to the caller's list. The list is only appended to and
        /// never cleared here, so two calls without clearing leave two copies of the models in it.
        /// </summary>
        private void RenderSensor(List<GeometryModel3D> sensorModel3DList)
        {
            double backXMillimeters;
            double frontXMillimeters;
            double rightYMillimeters;
            double leftYMillimeters;
            double topZMillimeters;
            double botZMillimeters;

            // Body box: X from -120 to 60 gives a length of 180 mm, Y from -45 to 45 a width of 90
            // mm, and Z from -50 to 0 a height of 50 mm. The body therefore rests on the Z = 0
            // plane and extends toward negative Z.
            backXMillimeters = -120;
            frontXMillimeters = 60;
            rightYMillimeters = -45;
            leftYMillimeters = 45;
            topZMillimeters = -50;
            botZMillimeters = 0;

            // Each corner setter takes one combination of the axis limits. Together the eight
            // calls cover every pairing of back/front X, right/left Y and top/bottom Z, which
            // makes the shape a closed box.
            _SensorBody3D.SetTopBackLeft(backXMillimeters, rightYMillimeters, topZMillimeters);
            _SensorBody3D.SetTopBackRight(frontXMillimeters, rightYMillimeters, topZMillimeters);
            _SensorBody3D.SetTopFrontRight(frontXMillimeters, leftYMillimeters, topZMillimeters);
            _SensorBody3D.SetTopFrontLeft(backXMillimeters, leftYMillimeters, topZMillimeters);
            _SensorBody3D.SetBottomBackLeft(backXMillimeters, rightYMillimeters, botZMillimeters);
            _SensorBody3D.SetBottomBackRight(frontXMillimeters, rightYMillimeters, botZMillimeters);
            _SensorBody3D.SetBottomFrontRight(frontXMillimeters, leftYMillimeters, botZMillimeters);
            _SensorBody3D.SetBottomFrontLeft(backXMillimeters, leftYMillimeters, botZMillimeters);

            // The override transform is applied after all eight corners are set and before Render,
            // so the models Render builds come from the moved corners.
            if (_SensorOverrideTransformEnabled)
            {
                _SensorBody3D.TransformPoints(_SensorOverrideTransform);
            }

            _SensorBody3D.Render();

            // Models are copied out of the box object's own ModelList into the shared list, and it
            // is the shared list that later gets added to or removed from the scene group.
            foreach (GeometryModel3D temp3dModel in _SensorBody3D.ModelList)
            {
                sensorModel3DList.Add(temp3dModel);
            }

            // Render Left Connector
            backXMillimeters = -135;
            frontXMillimeters = -120;
            rightYMillimeters = -25;
            leftYMillimeters = -15;
            topZMillimeters = -30;
            botZMillimeters = -20;

            // Left connector: a block 15 mm long, 10 mm wide and 10 mm high sitting behind the
            // body. Its X range of -135 to -120 meets the body's back face at -120, and it is
            // centred at Y = -20 and Z = -25, halfway up the body.
            _SensorConnector3D.SetTopBackLeft(backXMillimeters, rightYMillimeters, topZMillimeters);
            _SensorConnector3D.SetTopBackRight(frontXMillimeters, rightYMillimeters, topZMillimeters);
            _SensorConnector3D.SetTopFrontRight(frontXMillimeters, leftYMillimeters, topZMillimeters);
            _SensorConnector3D.SetTopFrontLeft(backXMillimeters, leftYMillimeters, topZMillimeters);
            _SensorConnector3D.SetBottomBackLeft(backXMillimeters, rightYMillimeters, botZMillimeters);
            _SensorConnector3D.SetBottomBackRight(frontXMillimeters, rightYMillimeters, botZMillimeters);
            _SensorConnector3D.SetBottomFrontRight(frontXMillimeters, leftYMillimeters, botZMillimeters);
            _SensorConnector3D.SetBottomFrontLeft(backXMillimeters, leftYMillimeters, botZMillimeters);

            if (_SensorOverrideTransformEnabled)
            {
                _SensorConnector3D.TransformPoints(_SensorOverrideTransform);
            }

            _SensorConnector3D.Render();

            foreach (GeometryModel3D temp3dModel in _SensorConnector3D.ModelList)
            {
                sensorModel3DList.Add(temp3dModel);
            }

            // Render Right Connector
            backXMillimeters = -135;
            frontXMillimeters = -120;
            rightYMillimeters = 15;
            leftYMillimeters = 25;
            topZMillimeters = -30;
            botZMillimeters = -20;

            // The same connector object is reused for the right connector at Y 15 to 25, the
            // mirror of the left one. The left connector's models were already copied into the
            // list above, before these corners overwrite its points.
            _SensorConnector3D.SetTopBackLeft(backXMillimeters, rightYMillimeters, topZMillimeters);
            _SensorConnector3D.SetTopBackRight(frontXMillimeters, rightYMillimeters, topZMillimeters);
            _SensorConnector3D.SetTopFrontRight(frontXMillimeters, leftYMillimeters, topZMillimeters);
            _SensorConnector3D.SetTopFrontLeft(backXMillimeters, leftYMillimeters, topZMillimeters);
            _SensorConnector3D.SetBottomBackLeft(backXMillimeters, rightYMillimeters, botZMillimeters);
            _SensorConnector3D.SetBottomBackRight(frontXMillimeters, rightYMillimeters, botZMillimeters);
            _SensorConnector3D.SetBottomFrontRight(frontXMillimeters, leftYMillimeters, botZMillimeters);
            _SensorConnector3D.SetBottomFrontLeft(backXMillimeters, leftYMillimeters, botZMillimeters);

            if (_SensorOverrideTransformEnabled)
            {
                _SensorConnector3D.TransformPoints(_SensorOverrideTransform);
            }

            _SensorConnector3D.Render();

            foreach (GeometryModel3D temp3dModel in _SensorConnector3D.ModelList)
            {
                sensorModel3DList.Add(temp3dModel);
            }
        }

        /// <summary>
        /// Builds the sensor's field of view as a frustum running from 50 mm to 3000 mm along Z.
        /// The near and far rectangles are sized from the horizontal and vertical FOV angles. The
        /// result gets the same optional override transform, and its models are appended to the
        /// list.
        /// </summary>
        private void RenderSensorFOV(List<GeometryModel3D> sensorModel3DList)
        {
            // The half-angle in degrees is converted to radians before Math.Tan; for a 60-degree
            // FOV this gives tan(30°) ≈ 0.577.
            Double tanFOVXHalfAngle = Math.Tan(_SensorFOVXDegrees * 0.5 * (Math.PI / 180.0));
            Double tanFOVYHalfAngle = Math.Tan(_SensorFOVYDegrees * 0.5 * (Math.PI / 180.0));

            double distanceNear = 50.0;
            double distanceFar = 3000.0;

            // Half-widths grow linearly with distance: with tan ≈ 0.577 the near rectangle spans
            // about ±28.9 mm and the far one about ±1732 mm.
            double nearHalfFOVX = distanceNear * tanFOVXHalfAngle;
            double nearHalfFOVY = distanceNear * tanFOVYHalfAngle;
            double farHalfFOVX = distanceFar * tanFOVXHalfAngle;
            double farHalfFOVY = distanceFar * tanFOVYHalfAngle;

            // Here the "Top" corners form the near rectangle and the "Bottom" corners the far one,
            // so the same eight-corner object draws a frustum whose depth runs along Z.
            _SensorFOV3D.SetTopBackLeft(-nearHalfFOVX, -nearHalfFOVY, distanceNear);
            _SensorFOV3D.SetTopBackRight(nearHalfFOVX, -nearHalfFOVY, distanceNear);
            _SensorFOV3D.SetTopFrontRight(nearHalfFOVX, nearHalfFOVY, distanceNear);
            _SensorFOV3D.SetTopFrontLeft(-nearHalfFOVX,  nearHalfFOVY, distanceNear);
            _SensorFOV3D.SetBottomBackLeft(-farHalfFOVX, -farHalfFOVY, distanceFar);
            _SensorFOV3D.SetBottomBackRight(farHalfFOVX, -farHalfFOVY, distanceFar);
            _SensorFOV3D.SetBottomFrontRight(farHalfFOVX, farHalfFOVY, distanceFar);
            _SensorFOV3D.SetBottomFrontLeft(-farHalfFOVX, farHalfFOVY, distanceFar);

            if (_SensorOverrideTransformEnabled)
            {
                _SensorFOV3D.TransformPoints(_SensorOverrideTransform);
            }

            _SensorFOV3D.Render();

            foreach (GeometryModel3D temp3dModel in _SensorFOV3D.ModelList)
            {
                sensorModel3DList.Add(temp3dModel);
            }
        }


        /// <summary>
        /// Removes every previously built sensor model from the scene group, then empties the three
        /// objects' model lists and the shared list, so the next PreRenderSensorModel starts from
        /// nothing.
        /// </summary>
        private void UnRenderSensorModel()
        {
            foreach (GeometryModel3D geo in _SensorModel3DList)
            {
                // A foreach iteration variable cannot be passed by ref, so it is first copied into
                // a local.
                GeometryModel3D temp3dGeo = geo;
                Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref temp3dGeo);
            }

            _SensorBody3D.ModelList.Clear();
            _SensorConnector3D.ModelList.Clear();
            _SensorFOV3D.ModelList.Clear();

            _SensorModel3DList.Clear();

            _SensorModelDisplayed = false;
        }

        /// <summary>
        /// Builds the body and FOV models into _SensorModel3DList without putting them in the
        /// scene; UpdateSensorRendering does that. Because the list is only appended to,
        /// UnRenderSensorModel should run first when rebuilding, or the old and new models both
        /// stay in it. Clearing the displayed flag lets the next update add the fresh models.
        /// </summary>
        private void PreRenderSensorModel()
        {
            RenderSensor(_SensorModel3DList);
            RenderSensorFOV(_SensorModel3DList);

            _SensorModelDisplayed = false;
        }

        /// <summary>
        /// Brings the scene in line with Show3DCamera. The models are added once when shown and
        /// removed once when hidden, and _SensorModelDisplayed prevents the same models from being
        /// added twice.
        /// </summary>
        private void UpdateSensorRendering()
        {
            // With no scene group, or nothing pre-rendered yet, there is nothing to show or hide,
            // so the flag is left as it was.
            if (_Model3DGroup == null || _SensorModel3DList.Count == 0)
            {
                return;
            }

            if (_DisplayParameters.Show3DCamera)
            {
                if (!_SensorModelDisplayed)
                {
                    for (int i = 0; i < _SensorModel3DList.Count; ++i)
                    {
                        _Model3DGroup.Children.Add(_SensorModel3DList[i]);
                    }

                    _SensorModelDisplayed = true;
                }
            }
            else
            {
                if (_SensorModelDisplayed)
                {
                    foreach (GeometryModel3D geo in _SensorModel3DList)
                    {
                        GeometryModel3D temp3dGeo = geo;
                        Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref temp3dGeo);
                    }

                    _SensorModelDisplayed = false;
                }
            }
        }

        #endregion
        #region Communications Data

        /// <summary>
        /// Starts the communications panel with DHCP unchecked, the protocol mode on its first
        /// entry, and the panel collapsed.
        /// </summary>
        private void CommunicationsInitializer()
        {
            _DHCPCheckBox.IsChecked = false;
            _IndustrialProtocolModeComboBox.SelectedIndex = 0;
            _CommunicationsExpander.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sends the checkbox state as DHCP mode 1 or 0, where an unset nullable converts to 0,
        /// then offers a reboot because the setting needs one. A click while disconnected changes
        /// only the checkbox.
        /// </summary>
        void OnDHCPCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            if (!_bannerCommandPort.IsConnected)
            {
                // Client not connected, nothing to do yet
                return;
            }

            _bannerCommandPort.SetDHCPMode(Convert.ToInt32(_DHCPCheckBox.IsChecked));

            MessageBoxResult result = System.Windows.MessageBox.Show("DHCP settings changed, a reboot will be required to take effect. Do you want to reboot and disconnect from sensor now?",
                "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            // Answering No skips the reboot; the DHCP mode has already been sent.
            if (result == MessageBoxResult.Yes)
            {
                Reboot();
            }
        }


        // This is so we can detect, in the SelectionChanged() below, if the selection was changed via keyboard or via click.
        // This is set in the DropDownOpen() below.  Note that in the interim between the change in the DropDownOpen() and
        // the SelectionChanged(), we may have gotten the Connect() response and the combo box control will be enabled at that
        // time.
        void _IndustrialProtocolModeComboBox_DropDownOpened(object sender, EventArgs e)
        {
            IndustrialProtocolModeDropDownOpened = true;
        }
        /// <summary>
        /// Maps the chosen list entry to a protocol code (0→0, 1→1, 2→2, 3→10), writes it to the
        /// sensor and, if the write reports success, offers a reboot. The two guard flags let only
        /// selections made through the opened drop-down reach the sensor.
        /// </summary>
        void _IndustrialProtocolModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = -1;
            Int32 tempIndustrialProtocolMode = 0;

            if (!_IndustrialProtocolModeComboBoxInitialized)
            {
                // Ignore ControlChange that are done for initialization
                return;
            }

            // The flag is cleared as soon as it has been seen, so each opening of the drop-down
            // lets through at most one change, even if a later check returns early.
            if (!IndustrialProtocolModeDropDownOpened)
            {
                // The selection was changed by any means other than a mouse click on the selection, so ignore.
                return;
            }

            // Turn the flag off
            IndustrialProtocolModeDropDownOpened = false;

            // Grab the selected item
            if ((_IndustrialProtocolModeComboBox == null) || (_IndustrialProtocolModeComboBox.SelectedItem == null))
            {
                return;
            }

            selectedIndex = _IndustrialProtocolModeComboBox.SelectedIndex;

            if (selectedIndex < 0)
            {
                return;
            }

            switch (selectedIndex)
            {
                case 0:
                    // Off
                    tempIndustrialProtocolMode = 0;
                    break;
                case 1:
                    // EtherNet/IP or Modbus TCP
                    tempIndustrialProtocolMode = 1;
                    break;
                case 2:
                    // Original Modbus
                    tempIndustrialProtocolMode = 2;
                    break;
                case 3:
                    // Tunneling Service
                    tempIndustrialProtocolMode = 10;
                    // Before switching to tunneling, a connected sensor whose trigger mode is one
                    // of the listed codes is first moved to trigger mode 10. Other trigger modes
                    // are left as they are.
                    if (_bannerCommandPort.IsConnected)
                    {
                        if ((_SensorTriggerMode == 1) || (_SensorTriggerMode == 40) ||
                            (_SensorTriggerMode == 41) || (_SensorTriggerMode == 42) ||
                            (_SensorTriggerMode == 60) || (_SensorTriggerMode == 61) ||
                            (_SensorTriggerMode == 62) || (_SensorTriggerMode == 80) ||
                            (_SensorTriggerMode == 81) || (_SensorTriggerMode == 82))
                        {
                            _bannerCommandPort.SetTriggerMode(10);
                        }
                    }
                    break;
                // Any entry beyond the four known ones returns without writing anything.
                default:
                    return;
            }

            // If the sensor write fails there is no reboot prompt; the combo box keeps the new
            // selection either way.
            if (_bannerCommandPort.SetIndustrialProtocolMode(tempIndustrialProtocolMode))
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Industrial protocol settings changed, a reboot will be required to take effect. Do you want to reboot and disconnect from sensor now?",
                "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    Reboot();
                }
            }
        }
        #endregion
        #region System Controls

        /// <summary>
        /// Asks the sensor to reboot, waits, then tears the connection down in the Rebooting state,
        /// so the sensor connection is lost whichever path is taken. The DHCP and protocol handlers
        /// call it after the user answers Yes.
        /// </summary>
        private void Reboot()
        {
            // The sensor supports the concept of a reboot ACK.  We should wait for that ACK before assuming the reboot is
            // complete, so the user can have the confidence that his command was properly executed.
            if (_bannerCommandPort.SupportsRebootWithACK)
            {
                // There's nothing special about this execute command -- it's simply intended to block until an ACK is received.
                _bannerCommandPort.ExeuteCommand(true, "do reboot", null);
            }
            else
            {
                // This is the old reboot approach.
                _bannerCommandPort.SendCommandWithNoRespose("do reboot");
            }

            // Wait in case the response wasn't the reboot ACK.
            System.Threading.Thread.Sleep(COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES);
            // Both reboot paths end here, tearing the connection down with the Rebooting state.
            TerminateSensorConnection(SensorDescriptor.State.Rebooting, false);
        }

        #endregion
        #region Cursor Info

        private void CursorInfoInitializer()
        {
        }

        /// <summary>
        /// Forwards the capture, the source and render selections and the cursor position to the
        /// histogram view's cursor info area, adding the window's current display parameters.
        /// </summary>
        private void UpdateCursorInfo(TOFCapture tofCapture, DataSourceSelectionType dataSourceSelection, RenderSelectionType renderSelectionType, Int32 cursorX, Int32 cursorY, Boolean showCenterDistanceInfo)
        {
            _ImageViewHistogram.CursorInfoArea.UpdateCursorInfo(tofCapture, dataSourceSelection, renderSelectionType, _DisplayParameters, cursorX, cursorY, showCenterDistanceInfo);
        }

        #endregion
        #region Factory Assistant Data
        /// <summary>
        /// Hides the factory assistant panel and wires its browse, go and outside-click handlers.
        /// It also fills in a default search folder and device ID, with clearing of existing files
        /// turned off.
        /// </summary>
        private void FactoryAssistantInitializer()
        {
            _FactoryAssistantUserControl.Visibility = System.Windows.Visibility.Collapsed;
            _FactoryAssistantUserControl._SearchPathBrowseButton.Click += OnFactoryAssistantSearchPathBrowseButtonClicked;
            _FactoryAssistantUserControl._GoSelectionTab.MouseDown += OnFactoryAssistantGoSelectionTabClicked;
            _FactoryAssistantUserControl._HitTestRectangle.MouseDown += OnFactoryAssistantHitTestRectangleMouseDown;

            _FactoryAssistantUserControl._SearchPathTextBox.Text = "\\\\fileserver.example\\Data\\_MeasSys\\3DTOF\\Manufacturing Test";
            _FactoryAssistantUserControl._DeviceUniqueIDTextBox.Text = "B1_010000_2517";
            _FactoryAssistantUserControl._ClearExistingFiles.IsChecked = false;
        }

        private void OnFactoryAssistantHitTestRectangleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The user clicked outside the usercontrol, so set it's visibility not visible to close it.
            _FactoryAssistantUserControl.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Opens a folder picker seeded with the current search path. The text box changes only
        /// when the user confirms a non-blank folder, so cancelling keeps the old path.
        /// </summary>
        private void OnFactoryAssistantSearchPathBrowseButtonClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = _FactoryAssistantUserControl._SearchPathTextBox.Text;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !String.IsNullOrWhiteSpace(dialog.SelectedPath))
            {
                _FactoryAssistantUserControl._SearchPathTextBox.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Loads every .t3f file from the device ID's folder under the search path, runs the new
        /// captures through the processing steps, and points the scroller at the first newly loaded
        /// capture. An empty field, a missing folder or a folder with no .t3f files returns with
        /// nothing changed.
        /// </summary>
        private void OnFactoryAssistantGoSelectionTabClicked(object sender, MouseButtonEventArgs e)
        {
            if (_FactoryAssistantUserControl._SearchPathTextBox.Text.Length <= 0)
            {
                return;
            }

            if (_FactoryAssistantUserControl._DeviceUniqueIDTextBox.Text.Length <= 0)
            {
                return;
            }

            // Build the full path
            String fullSearchPath = _FactoryAssistantUserControl._SearchPathTextBox.Text + "\\" + _FactoryAssistantUserControl._DeviceUniqueIDTextBox.Text;

            // For a search path S and an ID D the folder is S\D; only files directly inside it are
            // read, not those in subfolders.
            if (!Directory.Exists(fullSearchPath))
            {
                return;
            }

            String[] fileList = Directory.GetFiles(fullSearchPath, "*.t3f", SearchOption.TopDirectoryOnly);

            if (fileList.Length == 0)
            {
                return;
            }

            // When clearing is chosen, both capture collections are emptied inside _CaptureLock,
            // so other code locking the same object sees them emptied together. startingCount
            // below is then 0.
            if (Convert.ToBoolean(_FactoryAssistantUserControl._ClearExistingFiles.IsChecked))
            {
                lock (_CaptureLock)
                {
                    // Detatch playback from global list
                    _CapturePool.Clear();
                    _CaptureList.Clear();
                }
            }

            TOFFile tempTOFFile = new TOFFile();

            TOFParameters tempParameters = new TOFParameters();
            DisplayParameters tempDisplayParameters = new DisplayParameters();

            // Captures before this index existed before the load; everything from this index on
            // comes from these files.
            Int32 startingCount = _CaptureList.Count;

            foreach (String file in fileList)
            {
                TOFCapture tempCapture = null;
                // A per-file start index limits the processing loop to the captures this file
                // added. If the list holds 5 captures and the file adds 3, the loop covers indexes
                // 5 to 7.
                Int32 fileStartingCount = _CaptureList.Count;
                // The same fresh parameter objects are passed for every file; after reading, only
                // the captures appended to _CaptureList are used.
                tempTOFFile.ReadAnyFile(file, _CaptureList, tempParameters, tempDisplayParameters);

                // ReadAnyFile() decodes the file and appends the data to _CaptureList.
                for (Int32 i = fileStartingCount; i < _CaptureList.Count; ++i)
                {
                    tempCapture = _CaptureList[i];
                    // Captures with DCS frames but no raw data packages get amplitude and distance
                    // computed from those frames, then the TOF pipeline, then raw statistics, in
                    // that order.
                    if (tempCapture.HasDCSFrames && !tempCapture.HasRawDataPackages)
                    {
                        tempCapture.ComputeDCSToAmplitudeAndDistance();
                        ApplyTOFPipeline(tempCapture);
                        tempCapture.ComputeRawStatistics();
                    }

                    // When the incoming override is on and its transform is assigned, the
                    // transform is applied to the capture's point cloud twice: once with the flag
                    // false and once with it true.
                    if (_IncomingOverridePointCloud)
                    {
                        if (_IncomingOverrideTransform.IsAssigned == true)
                        {
                            tempCapture.TransformPointCloud(_IncomingOverrideTransform, false);
                            tempCapture.TransformPointCloud(_IncomingOverrideTransform, true);
                        }
                    }
                }
            }

            // No file produced a capture, so the scroller and the view are left untouched.
            if (_CaptureList.Count == startingCount)
            {
                return;
            }

            // Go to first new image in the list
            _SlimlineScroller.UpdateScrollerState(_CaptureList.Count, startingCount, _CaptureList[startingCount].FrameNumber, true);

            // The scroller appears only when there is more than one capture to move between.
            if (_CaptureList.Count > 1)
            {
                _SlimlineScroller.Visibility = System.Windows.Visibility.Visible;
            }

            if (_CaptureList.Count > 0)
            {
                _SaveImageButton.IsAvailable = true;
            }

            // This applies only when the list was empty before this load, so index 0 is the first
            // capture just read. If that capture has any corrected data set and none of the raw
            // ones, the source selection is switched to its first entry.
            if(startingCount <= 0)
            {
                TOFCapture firstCapture = _CaptureList[0];

                if (firstCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) || firstCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES) || firstCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) )
                {
                    // Check for no other data packages
                    if (!firstCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES) && !firstCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES) && !firstCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs))
                    {
                        _SourceSelectionComboBox.SelectedIndex = 0;
                    }
                }
            }

            // After a successful load the panel closes, and the controls and the view are
            // refreshed from the updated list.
            _FactoryAssistantUserControl.Visibility = System.Windows.Visibility.Collapsed;

            UpdateAllActiveControls();
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }
        #endregion
        #region MIM Info

        private void MIMInitializer()
        {
        }

        /// <summary>
        /// Starts the pass-through relays on the given local address. The Modbus TCP relay runs
        /// only when asked for, toward the command port's address; the command relay is uninhibited
        /// and then started over the command port's socket; the capture relay starts last. The
        /// button label then reads "Stop", and the click handler uses that label to decide its next
        /// action.
        /// </summary>
        private void StartMIMRelays(String thisAdapterIPAddress, BannerCommandPort commandPort, BannerCapturePort capturePort, Boolean enableModbusTCP)
        {
            if (enableModbusTCP)
            {
                _ModbusTCPPassThruRelay.StartRelay(thisAdapterIPAddress, commandPort.ConnectionIPAddress);
            }

            _CommandChannelPassThruRelay.InhibitRelay = false;
            _CommandChannelPassThruRelay.StartRelay(thisAdapterIPAddress, commandPort.Socket);
            _CaptureChannelPassThruRelay.StartRelay(thisAdapterIPAddress);

            _MIMConnectButton.Content = "Stop";
        }

        /// <summary>
        /// Sets the label back to "Start" first, then stops each relay that reports it is running;
        /// relays already stopped are skipped.
        /// </summary>
        private void StopMIMRelays()
        {
            _MIMConnectButton.Content = "Start";

            if (_CommandChannelPassThruRelay.IsRunning)
            {
                _CommandChannelPassThruRelay.StopRelay();
            }

            if (_CaptureChannelPassThruRelay.IsRunning)
            {
                _CaptureChannelPassThruRelay.StopRelay();
            }
            if (_ModbusTCPPassThruRelay.IsRunning)
            {
                _ModbusTCPPassThruRelay.StopRelay();
            }
        }

        /// <summary>
        /// Does nothing unless both ports are connected. The button text acts as the relay state:
        /// "Start" starts the relays and any other text stops them. The Modbus TCP relay is
        /// included only when the sensor's industrial protocol mode is 1.
        /// </summary>
        private void OnMIMConnectButtonClicked(object sender, RoutedEventArgs e)
        {
            if (_bannerCommandPort.IsConnected && _bannerCapturePort.IsConnected)
            {
                if (_MIMConnectButton.Content as string == "Start")
                {
                    // Attempt to Start the Relays
                    StartMIMRelays(_MIMRelayIPAddressEditBox.Text, _bannerCommandPort, _bannerCapturePort, (_SensorIndustrialProtocolMode == 1));
                }
                else
                {
                    StopMIMRelays();
                }
            }
        }

        /// <summary>
        /// Writes one status line per relay: UP or DOWN, then the sent and received byte totals
        /// padded to seven digits, for example "UP: TX=0001234 RX=0000056".
        /// </summary>
        private void UpdateMIMStatus()
        {
            String status;

            status = string.Format("{0}: TX={1:D7} RX={2:D7}",
                _CommandChannelPassThruRelay.IsRelayEstablished ? "UP" : "DOWN",
                _CommandChannelPassThruRelay.TotalTXRelayBytes,
                _CommandChannelPassThruRelay.TotalRXRelayBytes);
            _MIMCommandChannelRelayStatusTextBox.Text = status;

            status = string.Format("{0}: TX={1:D7} RX={2:D7}",
                _CaptureChannelPassThruRelay.IsRelayEstablished ? "UP" : "DOWN",
                _CaptureChannelPassThruRelay.TotalTXRelayBytes,
                _CaptureChannelPassThruRelay.TotalRXRelayBytes);
            _MIMCaptureChannelRelayStatusTextBox.Text = status;

            status = string.Format("{0}: TX={1:D7} RX={2:D7}",
                _ModbusTCPPassThruRelay.IsRelayEstablished ? "UP" : "DOWN",
                _ModbusTCPPassThruRelay.TotalTXRelayBytes,
                _ModbusTCPPassThruRelay.TotalRXRelayBytes);
            _MIMModbusTCPRelayStatusTextBox.Text = status;
        }

        #endregion
        #region RTOS Data

        private void RTOSInitializer()
        {
        }

        /// <summary>
        /// Opens the RTOS viewer on the command port only when that port reports RTOS info support
        /// and the capture port is connected; otherwise nothing happens.
        /// </summary>
        private void ShowRTOSLiveViewer()
        {
            if (_bannerCommandPort.SupportsRTOSInfo && _bannerCapturePort.IsConnected)
            {
                _RTOSViewerUserControl.OpenRTOSViewer(_bannerCommandPort);
            }
        }

        /// <summary>
        /// Hiding and stopping are separate calls on the viewer control; this one closes it.
        /// </summary>
        private void HideRTOSLiveViewer()
        {
            _RTOSViewerUserControl.CloseRTOSViewer();
        }

        private void StopRTOSLiveViewer()
        {
            _RTOSViewerUserControl.StopRTOSViewer();
        }
        #endregion
        #region Discovery Service

        /// <summary>
        /// Exposes the window's discovery service to other code.
        /// </summary>
        public BannerDiscoveryService DiscoveryService
        {
            get
            {
                return _DiscoveryService;
            }
        }

        /// <summary>
        /// Subscribes to service updates and starts the discovery panel hidden and not yet allowed,
        /// showing the searching message instead of the sensor list. It wires the panel's connect,
        /// disconnect, change-IP and refresh requests, and passes it the supported device protocol
        /// range and the multi-view parent.
        /// </summary>
        private void SensorDiscoveryInitializer()
        {
            _DiscoveryService.Updated += this.OnDiscoveryServiceUpdated;

            _SensorDiscoveryUserControl._DiscoveredSensorsWrapPanel.Visibility = System.Windows.Visibility.Collapsed;
            _SensorDiscoveryUserControl._SearchingForSensorTextBlock.Visibility = System.Windows.Visibility.Visible;

            _SensorDiscoveryUserControlAllowed = false;
            _SensorDiscoveryUserControl.Visibility = System.Windows.Visibility.Collapsed;
            _SensorDiscoveryUserControl.ConnectionRequestedEvent += this.OnSensorDiscoveryUserControlConnectionRequestedEvent;
            _SensorDiscoveryUserControl.DisconnectionRequestedEvent += this.OnSensorDiscoveryUserControlDisconnectionRequestedEvent;
            _SensorDiscoveryUserControl.ChangeIPRequestedEvent += OnSensorDiscoveryUserControlChangeIPRequestedEvent;
            _SensorDiscoveryUserControl.RefreshDiscoveryEvent += this.OnSensorDiscoveryUserControlRefreshDiscoveryEvent;
            _SensorDiscoveryUserControl.SetProtocolLimits(_SupportedMinDeviceProtocolVersion, _SupportedMaxDeviceProtocolVersion);
            _SensorDiscoveryUserControl._MultiViewParentUserControl = _MultiViewParentUserControl;
        }

        /// <summary>
        /// Refreshes the panel's interfaces and sensors from the service's observable collections
        /// when the panel is visible, or always when forceUpdate is true.
        /// </summary>
        private void UpdateDiscoveryUserControl(Boolean forceUpdate)
        {
            if (forceUpdate || _SensorDiscoveryUserControl.Visibility == System.Windows.Visibility.Visible)
            {
                // The force option is for when the user sees discovered sensor exist/disappear
                _SensorDiscoveryUserControl.UpdateAllInterfaces(_DiscoveryService.ObservableNetworkInterfaces, _DiscoveryService.ObservableDiscoveredSensors);
            }
        }

        /// <summary>
        /// Works as a toggle: requesting the sensor that is already active disconnects it.
        /// Requesting another sensor first disconnects any active one, then records the new
        /// descriptor on the window and the panel, sets the command port's address from it, and
        /// starts a connection.
        /// </summary>
        private void OnSensorDiscoveryUserControlConnectionRequestedEvent(object sender, SensorDiscoveryUserControl.DescriptorEventArgs e)
        {
            if (e.Descriptor == null)
            {
                return;
            }

            if (_ActiveDescriptor == e.Descriptor)
            {
                // The user double clicked on the connected sensor
                TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
            }
            else
            {
                if (_ActiveDescriptor != null)
                {
                    // The user double clicked on a new sensor.  We should disconnect from
                    // the previous one.
                    TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
                }

                _ActiveDescriptor = e.Descriptor;
                _SensorDiscoveryUserControl.ConnectedDescriptor = e.Descriptor;
                BannerCommandPort.IPAddr.Set(e.Descriptor.IPAddress);
                InitiateSensorConnection();
            }
        }

        /// <summary>
        /// Closes the current connection whatever descriptor the event carries; only a null
        /// descriptor is ignored.
        /// </summary>
        private void OnSensorDiscoveryUserControlDisconnectionRequestedEvent(object sender, SensorDiscoveryUserControl.DescriptorEventArgs e)
        {
            if (e.Descriptor == null)
            {
                return;
            }

            TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
        }

        // Raised by the discovery view to change the sensor name and/or IP address.
        void OnSensorDiscoveryUserControlChangeIPRequestedEvent(object sender, SensorDiscoveryUserControl.DescriptorEventArgs e)
        {
            if (e.Descriptor == null)
            {
                return;
            }

            // The user can either change the name and/or ethernet settings or connect/disconnect to/from the sensor.  However, it is not possible
            // to discover the sensor via UDP after changing these things, especially if DHCP is used.
            if (System.Windows.MessageBox.Show("The selected sensor was manually connected (not discovered via UDP protocol)." + System.Environment.NewLine +
                    "Changing the sensor name and/or ethernet settings may not work from this location." + System.Environment.NewLine +
                    "Do you want to continue?", "CONFIRM OPERATION",
                    System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.OK)
            {
                return;
            }

            // Once the user confirms, opens a modal edit dialog owned by and centred on this
            // window. Its view model receives the descriptor, the command port, the discovery
            // service, and the panel's interface and sensor lists.
            SensorEditDialog sensorEditDialog = new SensorEditDialog();
            NetworkInterface showAllSensorsNetworkInterface = _SensorDiscoveryUserControl.ShowAllSensorsNetworkInterface;
            List<NetworkInterfaceUserControl> allNetworkInterfaceUserControls = _SensorDiscoveryUserControl.AllNetworkInterfaceUserControls;
            List<DiscoveredSensor> allDiscoveredSensors = _SensorDiscoveryUserControl.AllDiscoveredSensors;
            // Use the MainWindow as the dialog box's owner
            sensorEditDialog.DataContext = new SensorEditDialogVM(sensorEditDialog, e.Descriptor, _bannerCommandPort,
                                                                  _DiscoveryService, showAllSensorsNetworkInterface,
                                                                  allNetworkInterfaceUserControls, allDiscoveredSensors);
            sensorEditDialog.Owner = this;

            // Center the dialog box over the MainWindow
            sensorEditDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            sensorEditDialog.ShowDialog();
        }

        /// <summary>
        /// Rebuilds discovery from scratch. With the service disabled, it clears the threaded
        /// sensor list, all descriptors and the observable list, rescans the network interfaces,
        /// and then re-enables the service.
        /// </summary>
        void OnSensorDiscoveryUserControlRefreshDiscoveryEvent(object sender, SensorDiscoveryUserControl.DiscoveryEventArgs e)
        {
            DiscoveryService.IsEnabled = false;
            DiscoveryService.MultiThreadedDiscoveredSensors.Clear();
            DiscoveryService.RemoveAllSensorDescriptors();
            DiscoveryService.ObservableDiscoveredSensors.Clear();
            DiscoveryService.RefreshAvailableNetworkInterfaces(true);
            DiscoveryService.IsEnabled = true;
        }
        #endregion
        #region Boresight Inputs
        /// <summary>
        /// Copies the stored boresight values into their text boxes, then hides the overlays, which
        /// also re-renders the capture.
        /// </summary>
        private void BoresightInitializer()
        {
            _BoresightULCenterXTextBox.Text = _BoresightULCenterX.ToString();
            _BoresightULCenterYTextBox.Text = _BoresightULCenterY.ToString();
            _BoresightURCenterXTextBox.Text = _BoresightURCenterX.ToString();
            _BoresightURCenterYTextBox.Text = _BoresightURCenterY.ToString();
            _BoresightLLCenterXTextBox.Text = _BoresightLLCenterX.ToString();
            _BoresightLLCenterYTextBox.Text = _BoresightLLCenterY.ToString();
            _BoresightLRCenterXTextBox.Text = _BoresightLRCenterX.ToString();
            _BoresightLRCenterYTextBox.Text = _BoresightLRCenterY.ToString();
            _BoresightROIWidthTextBox.Text = _BoresightROIWidth.ToString();
            _BoresightROIHeightTextBox.Text = _BoresightROIHeight.ToString();
            _BoresightMinimumValueTextBox.Text = _BoresightMinimumValue.ToString();
            _BoresightMaximumValueTextBox.Text = _BoresightMaximumValue.ToString();
            _BoresightMinimumAreaTextBox.Text = _BoresightMinimumArea.ToString();
            _BoresightMaximumAreaTextBox.Text = _BoresightMaximumArea.ToString();
            HideBoresightOverlays();
        }

        /// <summary>
        /// Turns a centre point into a top-left margin, stepping back by the border so the outline
        /// surrounds the region. A centre of (100, 80), a size of 20 by 10 and a border of 2 give a
        /// left margin of 88 and a top of 73. Only the left and top margins are set.
        /// </summary>
        private void UpdateShapePosition(Shape shape, double centerX, double centerY, Int32 width, Int32 height, Int32 borderThickness)
        {
            double halfWidth = (Double)width / 2;
            double halfHeight = (Double)height / 2;
            double X = centerX - halfWidth;
            double Y = centerY - halfHeight;
            shape.Margin = new Thickness(X - borderThickness, Y - borderThickness, 0, 0);
        }

        /// <summary>
        /// Centres a square control on the point. The size is halved with integer division, so an
        /// odd size of 15 gives 7, and a centre X of 100 then gives a left margin of 93.
        /// </summary>
        private void UpdateControlPosition(UserControl control, double centerX, double centerY, Int32 size, Int32 borderThickness)
        {
            Int32 halfSize = size / 2;
            double X = centerX - halfSize;
            double Y = centerY - halfSize;
            control.Margin = new Thickness(X, Y, 0, 0);
        }

        /// <summary>
        /// Places the control's top-left corner at the point plus fixed offsets: a centre X of 100
        /// with an offset of -12 gives 88.
        /// </summary>
        private void UpdateControlPositionViaOffsets(UserControl control, double centerX, double centerY, Int32 offsetX, Int32 offsetY)
        {
            double X = centerX + offsetX;
            double Y = centerY + offsetY;
            control.Margin = new Thickness(X, Y, 0, 0);
        }

        /// <summary>
        /// Turns off grayscale blob transfer, empties the three blob lists, collapses every ROI,
        /// centroid and boresight overlay, and re-renders so the 2D view no longer shows them.
        /// </summary>
        private void HideBoresightOverlays()
        {
            // Whenever we change the WIDTH/HEIGHT of individual ROI's, we're going to
            // call ReRender, which causes the blob list to be updated in 2d.  Because
            // the Overlays are going to get turned on/off at the same time and the the
            // characteristics are occuring multithreaded, we're going to block the 2d
            // blob transfer unless ShowGrayscaleBlobs is TRUE.
            _ShowGrayscaleBlobs = false;
            _2DGrayscaleGreenBlobs.Clear();
            _2DGrayscaleOrangeBlobs.Clear();
            _2DGrayscaleRedBlobs.Clear();
            _2DBoresightULROI.Visibility = System.Windows.Visibility.Collapsed;
            _2DBoresightURROI.Visibility = System.Windows.Visibility.Collapsed;
            _2DBoresightLLROI.Visibility = System.Windows.Visibility.Collapsed;
            _2DBoresightLRROI.Visibility = System.Windows.Visibility.Collapsed;
            _2DBoresightULCentroidUserControl.Visibility = System.Windows.Visibility.Collapsed;
            _2DBoresightURCentroidUserControl.Visibility = System.Windows.Visibility.Collapsed;
            _2DBoresightLLCentroidUserControl.Visibility = System.Windows.Visibility.Collapsed;
            _2DBoresightLRCentroidUserControl.Visibility = System.Windows.Visibility.Collapsed;
            _2DBoresightBoreSightUserControl.Visibility = System.Windows.Visibility.Collapsed;
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        /// <summary>
        /// Re-enables blob transfer and shows the four ROI rectangles. The centroid and boresight
        /// markers are not made visible here; the current inputs are then applied through
        /// HandleBoresightInputsChanged.
        /// </summary>
        private void ShowBoresightOverlays()
        {
            _ShowGrayscaleBlobs = true;

            _2DBoresightULROI.Visibility = System.Windows.Visibility.Visible;
            _2DBoresightURROI.Visibility = System.Windows.Visibility.Visible;
            _2DBoresightLLROI.Visibility = System.Windows.Visibility.Visible;
            _2DBoresightLRROI.Visibility = System.Windows.Visibility.Visible;

            HandleBoresightInputsChanged();
        }
        #endregion
        #region Image Playback Data

        /// <summary>
        /// Starts the playback panel hidden and listens for its property changes, which drive the
        /// uploads to the sensor.
        /// </summary>
        private void ImagePlaybackInitializer()
        {
            _ImagePlaybackUserControl.Visibility = System.Windows.Visibility.Collapsed;
            _ImagePlaybackUserControl.PropertyChanged += this.OnImagePlaybackUserControlPropertyChanged;
        }

        /// <summary>
        /// When the panel is in any of the four playing or stepping states, tells it that the
        /// current playback image has completed.
        /// </summary>
        public void UpdatePlayBackState()
        {
            if (_ImagePlaybackUserControl.PlayBackState == PlaybackUserControl.PlaybackStateType.PLAYING_TO_END ||
                _ImagePlaybackUserControl.PlayBackState == PlaybackUserControl.PlaybackStateType.PLAYING_SELECTED_ONLY ||
                _ImagePlaybackUserControl.PlayBackState == PlaybackUserControl.PlaybackStateType.STEPPING_FORWARD ||
                _ImagePlaybackUserControl.PlayBackState == PlaybackUserControl.PlaybackStateType.STEPPING_BACKWARD)
            {
                _ImagePlaybackUserControl.SetPlayBackImageCompleted();
            }
        }

        /// <summary>
        /// Reacts only to PlayBackState changes, compared without regard to case, that put the
        /// panel into one of the four active states. It then uploads one frame from the selected
        /// file to the sensor.
        /// </summary>
        private void OnImagePlaybackUserControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.ToUpper() == "PLAYBACKSTATE")
            {
                if (_ImagePlaybackUserControl.PlayBackState == PlaybackUserControl.PlaybackStateType.PLAYING_TO_END ||
                    _ImagePlaybackUserControl.PlayBackState == PlaybackUserControl.PlaybackStateType.PLAYING_SELECTED_ONLY ||
                    _ImagePlaybackUserControl.PlayBackState == PlaybackUserControl.PlaybackStateType.STEPPING_FORWARD ||
                    _ImagePlaybackUserControl.PlayBackState == PlaybackUserControl.PlaybackStateType.STEPPING_BACKWARD)
                {
                    // At this point, the MainWindow playback has already been set so now we just
                    // need to stream it to the sensor.

                    // To play back a file, we first read the file, and then we update the playback buffer
                    // within the sensor via the File Upload command.

                    // We need to read down a single frame from the selected file
                    if (!_bannerCapturePort.IsConnected)
                    {
                        // Without a capture connection the panel is marked disconnected and no
                        // file is read.
                        _ImagePlaybackUserControl.IsConnected = false;
                        return;
                    }

                    // Each step inside returns early on failure, and any exception is caught and
                    // dropped, so a failed frame produces no upload and no message.
                    try
                    {
                        String fullFileName = _ImagePlaybackUserControl.ActiveFullFileName;

                        if (fullFileName == null)
                        {
                            return;
                        }

                        // The list is cleared both before and right after reading, so only the
                        // sequence's first capture is kept, in _ImagePlaybackTOFCapture.
                        _ImagePlaybackCaptureList.Clear();

                        if (!_ImagePlaybackTOFFile.ReadSequenceFile(fullFileName, _ImagePlaybackCaptureList, _ImagePlaybackSensorParameters, _ImagePlaybackDummyDisplayParameters))
                        {
                            return;
                        }

                        _ImagePlaybackTOFCapture = _ImagePlaybackCaptureList[0];
                        _ImagePlaybackCaptureList.Clear();

                        // This is where we take the output data from the playback file and inject it into the current sensor properties property sheets.
                        // This could be considered dangerous business, although playback only works if the sensor's capture is on, hence users should expect
                        // some sort of impact to the sensor configuration.
                        if (_ImagePlaybackUserControl.ForceParameters && (_ConnectedDeviceProtocolVersion >= 18))
                        {
                            // Parameters are injected only when ForceParameters is set and the
                            // device protocol version is 18 or higher; a failed injection stops
                            // the upload.
                            if (!InjectBinFillInputsFromCapture(_ImagePlaybackTOFCapture))
                            {
                                return;
                            }
                        }

                        // The playback buffer is built from the capture using the port's
                        // capability flags and the panel's reset and transform choices; a false
                        // result stops before any upload.
                        if (!_ImagePlaybackBuffer.CreateAXYZPlaybackBuffer(_ImagePlaybackTOFCapture, _bannerCommandPort.SupportsImageExportControl, _bannerCommandPort.SupportsPlaybackTemporalResetOption, _bannerCommandPort.SupportsPlaybackTransformsOption, _ImagePlaybackUserControl.ResetTemporalVariables, _ImagePlaybackUserControl.ApplyTransforms))
                        {
                            return;
                        }

                        // When re-arm is requested and bin teach-locate is enabled, TeachLocateArm
                        // must succeed before the image is uploaded.
                        if (_ImagePlaybackUserControl.ReArmLocate && _SensorApplicationConfig.IsBinTeachLocateEnabled)
                        {
                            // Teachlocate command will disarm teachlocate if its enabled.
                            if (!TeachLocateArm())
                            {
                                return;
                            }
                        }

                        // Upload the Image
                        _bannerCapturePort.UploadCapturedImage(_ImagePlaybackBuffer.Buffer, _ImagePlaybackBuffer.Buffer.Length);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        #endregion
    }
}

/*
 * Keeps the main window's controls in step with what the connected sensor supports and what a
 * capture holds, and supplies helpers for drawing that data. Capability flags from the command
 * port and the application configuration decide which trigger modes, protocol entries, mounting
 * panel and bin-fill or flow panels appear, and UpdateTriggerSpecificControls then reads the
 * trigger mode selected in the combo box to set the rest. Two scale helpers turn a value into a
 * position from 0 to 1, and two palette builders make 256-color strips wrapped as 3D materials.
 * Contour renderers pick raw or filtered arrays and limits from DisplayParameters before handing
 * them to the contour image, and the view-selector helpers check which data packages a capture
 * carries to enable tabs and to pick a default one.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

using TOF3DLibrary;

namespace TOFViewer {
    public partial class MainWindow : Window {

        /// <summary>
        /// Update sensor mounting axis angle controls availability.
        /// </summary>
        private void UpdateSensorMountingControls() {
            // The mounting-angle panel needs both conditions: the command port must report
            // mounting-angle support and bulk flow must be off. Either one failing collapses it,
            // so turning bulk flow on hides the panel even on a sensor that supports angles.
            if(_bannerCommandPort.SupportsSensorMountingAngles == true && _SensorApplicationConfig.IsBulkFlowEnabled==false){
                _SensorMountingStackPanel.Visibility = Visibility.Visible;
            }
            else {
                _SensorMountingStackPanel.Visibility = Visibility.Collapsed;                
            }
        }

        /// <summary>
        /// Initializes the trigger mode combo box based on current sensor configuration
        /// </summary>
        private void InitializeTriggerModeComboBox() {
            // The list is rebuilt from scratch on each call, so options the current capabilities
            // no longer allow disappear. Clearing the items also drops the old selection, which is
            // set again further down only if a match is found.
            _TriggerModeComboBox.Items.Clear();
            // The external trigger entry is offered only when the port does not report Modbus RTU
            // support.
            if(_bannerCommandPort.SupportsModbusRTU == false) {
                _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_EXTERNAL);
            }
            _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_INTERNAL);
            _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_FREE_RUN);
            _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_SOFTWARE);
            // The nine wired master/relay/end-point modes appear only when all three hold:
            // master/slave triggering is supported, bulk flow is enabled, and Modbus RTU is not
            // supported.
            if((_bannerCommandPort.SupportsMasterSlaveTriggering==true)&&(_SensorApplicationConfig.IsBulkFlowEnabled==true)&&(_bannerCommandPort.SupportsModbusRTU==false))
            {
                _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_EXTERNAL_WIRED_MASTER);
                _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_EXTERNAL_WIRED_SLAVE_RELAY);
                _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_EXTERNAL_WIRED_SLAVE_END_POINT);
                _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_INTERNAL_WIRED_MASTER);
                _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_INTERNAL_WIRED_SLAVE_RELAY);
                _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_INTERNAL_WIRED_SLAVE_END_POINT);
                _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_SOFTWARE_WIRED_MASTER);
                _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_SOFTWARE_WIRED_SLAVE_RELAY);
                _TriggerModeComboBox.Items.Add(BANNER_SENSOR_TRIGGER_MODE_SOFTWARE_WIRED_SLAVE_END_POINT);
            }
            try {
                bool wasInternal = false;
                // The sensor's numeric trigger mode is turned into its display string through the
                // lookup table. A mode missing from the table throws here; the catch below
                // swallows it, so the combo box keeps no selection and the delay panel keeps its
                // previous visibility.
                string TriggerModeString = _BannerSensorTriggerModeIntToString[_SensorTriggerMode];
                // Any mode whose name contains INTERNAL counts, so the internal wired master,
                // relay and end-point modes also show the trigger delay panel, not just plain
                // internal.
                if(TriggerModeString.ToUpper().Contains("INTERNAL") == true) {
                    wasInternal=true;
                }
                for(int index = 0; index < _TriggerModeComboBox.Items.Count; index++) {
                    // Matching ignores case on both sides, so a table string and a combo item that
                    // differ only in case still select the item. The loop stops at the first
                    // match.
                    if ((_TriggerModeComboBox.Items[index] as string).ToUpper() == TriggerModeString.ToUpper()){
                        _TriggerModeComboBox.SelectedIndex = index;
                        if(wasInternal == true) {
                            _TriggerDelayStackPanel.Visibility=Visibility.Visible;
                        }
                        else {
                            _TriggerDelayStackPanel.Visibility = Visibility.Collapsed;
                        }
                        break;
                    }
                }
            }
            catch(Exception) { }
            // The flag is set even when no item matched or an exception was swallowed above.
            _TriggerModeComboBoxInitialized = true;
        }
        
        /// <summary>
        /// Initializes the industrial protocol mode combo box based on current sensor configuration
        /// </summary>
        private void InitializeIndustrialProtocolModeComboBox() {
            // Entry 3 of the protocol combo box is shown only for Modbus RTU sensors. On those
            // sensors bin-fill output 2 is also locked: its combo box is disabled, its panel is
            // swapped for a border with the disabled text, and the result line reads as disabled.
            if(_bannerCommandPort.SupportsModbusRTU==true){
                (_IndustrialProtocolModeComboBox.Items[3] as ListBoxItem).Visibility = Visibility.Visible;
                _BinFillOutput2ComboBox.IsEnabled = false;
                _BinFillOutput2StackPanel.Visibility = Visibility.Collapsed;
                _BinFillOutput2Border.Visibility = Visibility.Visible;
                _BinFillOutput2DisabledText.Text = "Disabled (ModbusRTU)";
                _BinFillResultOutput2Line1TextBlock.Text = BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_DISABLED;
            }
            else{
                (_IndustrialProtocolModeComboBox.Items[3] as ListBoxItem).Visibility = Visibility.Collapsed;
            }

            // Protocol codes 0, 1 and 2 map to the same combo index, while code 10 maps to index
            // 3, the Modbus RTU entry. Any other code leaves the current selection as it is, but
            // the initialized flag below is still set.
            switch (_SensorIndustrialProtocolMode) {
                case 0:
                    _IndustrialProtocolModeComboBox.SelectedIndex = 0;
                    break;
                case 1:
                    _IndustrialProtocolModeComboBox.SelectedIndex = 1;
                    break;
                case 2:
                    _IndustrialProtocolModeComboBox.SelectedIndex = 2;
                    break;
                case 10:
                    _IndustrialProtocolModeComboBox.SelectedIndex = 3;
                    break;
                default:
                    break;
            }
            _IndustrialProtocolModeComboBoxInitialized = true;
        }

        /// <summary>
        /// Update trigger manual capture controls availability based on trigger selection.
        /// </summary>
        private void UpdateTriggerSpecificControls() {
            // Starts empty so that a failed lookup below matches no case in the switch and no
            // trigger-specific control is changed, though the flow ROI panel at the end is still
            // collapsed.
            string TriggerModeString = "";

            /// If the Sensor is Faulted, don't allow the Manual Trigger button to be pressable to ensure that a Trigger doesn't happen between when the customer looks at the Status Indicator in the UI and when they move to press the Clear Prefernces button
            bool allowUIInput = ! ((_SensorCustomerModeFault == true) && (_UserDisplayMode == UserDisplayMode.CUSTOMER));

            // With nothing selected, SelectedIndex is -1 and indexing throws; the catch leaves the
            // empty string. An item that is not a string gives null through the as cast, which the
            // check below skips.
            try {
                TriggerModeString = (_TriggerModeComboBox.Items[_TriggerModeComboBox.SelectedIndex] as string);
            }
            catch(Exception) { }

            if (TriggerModeString != null) {
                // Cases compare exact, case-sensitive strings. The wired master/relay/end-point
                // modes fall to default, so choosing one of them leaves every control here as it
                // was.
                switch (TriggerModeString) {
                    case BANNER_SENSOR_TRIGGER_MODE_EXTERNAL: /// Trigger Mode is External
                        // In external and software modes the manual trigger button is usable
                        // unless the customer-mode fault rule above blocks it. In internal and
                        // free-run modes it stays visible but always unavailable.
                        _TriggerButton.IsAvailable = allowUIInput;
                        _TriggerButton.Visibility = Visibility.Visible;
                        _TriggerDelayStackPanel.Visibility=Visibility.Collapsed;
                      
                        // External triggering takes over bin-fill output 2, so in single bin-fill
                        // mode that output is disabled and its panel replaced by a border saying
                        // why. The internal, free-run and software cases undo this by enabling the
                        // combo box and hiding the border again.
                        if(_SensorApplicationConfig.IsSingleBinFillEnabled==true) {
                            _BinFillOutput2ComboBox.IsEnabled=false;
                            _BinFillOutput2StackPanel.Visibility=Visibility.Collapsed;
                            _BinFillOutput2Border.Visibility=Visibility.Visible;
                            _BinFillOutput2DisabledText.Text="Disabled (External Trigger)";
                            _BinFillResultOutput2Line1TextBlock.Text = BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_DISABLED;
                        }
                        // For bulk flow in external mode, belt scan length is shown instead of
                        // belt speed and flow output 2 is disabled. When the port is connected,
                        // the scan length is requested again and the flow running state is shown.
                        if(_SensorApplicationConfig.IsBulkFlowEnabled==true) {
                            _FlowInputBeltScanLengthStackPanel.Visibility=Visibility.Visible;
                            _FlowInputBeltSpeedStackPanel.Visibility=Visibility.Collapsed;
                            _FlowInputOutput2ComboBox.IsEnabled = false;
                            _FlowInputOutput2StackPanel.Visibility = Visibility.Collapsed;
                            _FlowInputOutput2Border.Visibility = Visibility.Visible;
                            if(_bannerCommandPort.IsConnected==true){
                                _bannerCommandPort.GetFlowBeltScanLength(false);
                                ShowFlowRunningState(true);
                            }
                        }
                        break;
                    case BANNER_SENSOR_TRIGGER_MODE_INTERNAL: /// Trigger Mode is Internal
                        _TriggerButton.IsAvailable=false;
                        _TriggerButton.Visibility=Visibility.Visible;
                        _TriggerDelayStackPanel.Visibility=Visibility.Visible;
                        if(_SensorApplicationConfig.IsSingleBinFillEnabled==true) {
                            _BinFillOutput2ComboBox.IsEnabled=true;
                            _BinFillOutput2StackPanel.Visibility=Visibility.Visible;
                            _BinFillOutput2Border.Visibility=Visibility.Collapsed;
                        }
                        // Unlike the other three modes, internal mode does not touch the belt scan
                        // length and belt speed panels; it only re-enables flow output 2 and
                        // refreshes the scan length when connected.
                        if(_SensorApplicationConfig.IsBulkFlowEnabled==true) {
                            _FlowInputOutput2ComboBox.IsEnabled = true;
                            _FlowInputOutput2StackPanel.Visibility = Visibility.Visible;
                            _FlowInputOutput2Border.Visibility = Visibility.Collapsed;
                            if(_bannerCommandPort.IsConnected==true){
                                _bannerCommandPort.GetFlowBeltScanLength(false);
                                ShowFlowRunningState(true);
                            }
                        }
                        break;
                    case BANNER_SENSOR_TRIGGER_MODE_FREE_RUN: /// Trigger Mode is FreeRun
                        _TriggerButton.IsAvailable=false;
                        _TriggerButton.Visibility=Visibility.Visible;
                        _TriggerDelayStackPanel.Visibility=Visibility.Collapsed;
                        if(_SensorApplicationConfig.IsSingleBinFillEnabled==true) {
                            _BinFillOutput2ComboBox.IsEnabled=true;
                            _BinFillOutput2StackPanel.Visibility=Visibility.Visible;
                            _BinFillOutput2Border.Visibility=Visibility.Collapsed;
                        }
                        if(_SensorApplicationConfig.IsBulkFlowEnabled==true) {
                            _FlowInputBeltScanLengthStackPanel.Visibility=Visibility.Visible;
                            _FlowInputBeltSpeedStackPanel.Visibility=Visibility.Collapsed;
                            _FlowInputOutput2ComboBox.IsEnabled = true;
                            _FlowInputOutput2StackPanel.Visibility = Visibility.Visible;
                            _FlowInputOutput2Border.Visibility = Visibility.Collapsed;
                            if(_bannerCommandPort.IsConnected==true){
                                _bannerCommandPort.GetFlowBeltScanLength(false);
                                ShowFlowRunningState(true);
                            }
                        }
                        break;
                    case BANNER_SENSOR_TRIGGER_MODE_SOFTWARE: /// Trigger Mode is Software (Protocols)
                        _TriggerButton.IsAvailable = allowUIInput;
                        _TriggerButton.Visibility=Visibility.Visible;
                        _TriggerDelayStackPanel.Visibility=Visibility.Collapsed;
                        if (_SensorApplicationConfig.IsSingleBinFillEnabled == true) {
                            _BinFillOutput2ComboBox.IsEnabled=true;
                            _BinFillOutput2StackPanel.Visibility=Visibility.Visible;
                            _BinFillOutput2Border.Visibility=Visibility.Collapsed;
                        }
                        if (_SensorApplicationConfig.IsBulkFlowEnabled == true) {
                            _FlowInputBeltScanLengthStackPanel.Visibility=Visibility.Visible;
                            _FlowInputBeltSpeedStackPanel.Visibility=Visibility.Collapsed;
                            _FlowInputOutput2ComboBox.IsEnabled = true;
                            _FlowInputOutput2StackPanel.Visibility = Visibility.Visible;
                            _FlowInputOutput2Border.Visibility = Visibility.Collapsed;
                            if (_bannerCommandPort.IsConnected == true) {
                                _bannerCommandPort.GetFlowBeltScanLength(false);
                                ShowFlowRunningState(true);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            // The flow ROI mode panel appears only with internal triggering on a sensor that
            // supports flow surface find. This check runs even when the switch above matched
            // nothing.
            if ((_bannerCommandPort.SupportsFlowSurfaceFind == true) && (TriggerModeString == BANNER_SENSOR_TRIGGER_MODE_INTERNAL)) {
                _FlowRoiModeStackPanel.Visibility = Visibility.Visible;
            }
            else {
                _FlowRoiModeStackPanel.Visibility = Visibility.Collapsed;
            }
        }

        #region UI Logic
        /// <summary>
        /// Read-only access to the help menu view model held in _HelpMenuVM; there is no setter.
        /// </summary>
        public HelpMenuVM HelpMenuVM       {    get { return _HelpMenuVM; }       }

        private int GetElementStartIndex(int width, int height, int row, int column) {
            // Byte offset of a pixel in a row-major buffer with 4 bytes per pixel. For width 320,
            // row 2 and column 5: (2 × 320 + 5) × 4 = 2580.
            return ((((row * width) + column) * 4));
        }

        /// <summary>
        /// Returns a value in the close interval of [0, 1]
        /// </summary>
        private double GetGradientScale(double minimum, double maximum, double value) {
            double scale = 0;

            // Values outside the range are clamped before dividing, so when minimum equals maximum
            // every value hits one of the two branches and the division is never reached. Example:
            // minimum 0, maximum 1000, value 250 gives 0.25.
            if(value <= minimum) {
                scale = 0.0;
            }
            else if(value >= maximum) {
                scale = 1.0;
            }
            else {
                scale = (value - minimum) / (maximum - minimum);
            }

            return scale;
        }

        /// <summary>
        /// Returns a value in the close interval of [0, 1]
        /// </summary>
        /// <param name="cutoff">in the open inteval of (0, 1)</param>
        public double GetLogGradientScale(double minimum, double maximum, double cutoff, double value) {
            double range = maximum - minimum;
            // cutoff is a fraction of the range, turned here into an absolute value. With minimum
            // 0, maximum 1000 and cutoff 0.1, cutoffValue is 100.
            double cutoffValue = minimum + cutoff * range;

            double scale = 0.0;
            double valueLog = 0.0;
            double cutoffValueLog = 0.0;

            if(value <= minimum) {
                scale = 0.0;
            }
            else if(value >= maximum) {
                scale = 1.0;
            }
            else if(value >= cutoffValue) {
                scale = GetGradientScale(minimum, maximum, value);
            }
            else {
                // Below the cutoff the linear scale at the cutoff is multiplied by log(value) /
                // log(cutoffValue). The ratio does not depend on the base of the logarithm. With
                // cutoffValue 100, value 10 gives 0.5 × 0.1 = 0.05, and at value 100 both branches
                // give 0.1, so the two pieces meet at the cutoff.
                valueLog = Math.Log(value);
                cutoffValueLog = Math.Log(cutoffValue);

                scale = (valueLog / cutoffValueLog) * GetGradientScale(minimum, maximum, cutoffValue);
            }

            return scale;
        }

        /// <summary>
        /// Determines if point (x,y,z) or (amplitude) is within the display range
        /// </summary>
        /// <param name="showFilteredValues">if true, then use the filtered values; otherwise, use the raw, unfiltered values</param>
        /// <param name="overlayAmplitudeValues">true indicates amplitude values will be overlayed on another surface map</param>
        private bool IsPointInDisplayRange(TOFPoint tofPoint, DisplayParameters displayParameters, bool showFilteredValues, bool overlayAmplitudeValues) {
            short amplitude = 0;
            short x = 0;
            short y = 0;
            short z = 0;

            // showFilteredValues decides whether the filtered or the raw fields of the point are
            // tested. Only amplitude or Z is checked afterwards; x and y are read but never
            // compared.
            if(showFilteredValues) {
                amplitude = tofPoint.FilteredAmplitude;
                x = tofPoint.FilteredX;
                y = tofPoint.FilteredY;
                z = tofPoint.FilteredZ;
            }
            else {
                amplitude = tofPoint.Amplitude;
                x = tofPoint.X;
                y = tofPoint.Y;
                z = tofPoint.Z;
            }

            // Amplitude overlays are tested against the amplitude limits, and every other view
            // against the Z limits. Both bounds are inclusive, so a value equal to the minimum or
            // maximum stays in range.
            if(overlayAmplitudeValues) {
                if(displayParameters.AmplitudeLimits.ClipEnabled) {
                    if((amplitude < displayParameters.AmplitudeLimits.Minimum) || (amplitude > displayParameters.AmplitudeLimits.Maximum)) {
                        return false;
                    }
                }
                else {
                    // With clipping turned off there is still a fixed upper cut: an amplitude
                    // above 10000 is rejected. The Z branch below applies the same cut to z.
                    if(amplitude > 10000) {
                        return false;
                    }
                }
            }
            else {
                if(displayParameters.ZMMLimits.ClipEnabled) {
                    if((z < displayParameters.ZMMLimits.Minimum) || (z > displayParameters.ZMMLimits.Maximum)) {
                        return false;
                    }
                }
                else {
                    if(z > 10000) {
                        return false;
                    }
                }
            }

            return true;
        }

        private BitmapSource GetColorsBitmap(IList<Color> colors) {
            if(colors == null) {
                throw new System.ArgumentNullException("colors");
            }

            // Builds a one-pixel-high Indexed8 image whose pixel i holds palette index i, so the
            // image shows the colors left to right in list order. One byte per pixel makes the
            // stride equal to the color count.
            int colorCount = colors.Count;
            BitmapPalette palette = new BitmapPalette(colors);
            byte[] colorIndices = new byte[colorCount];
            for(int i = 0; i < colorCount; i++) {
                colorIndices[i] = (byte)i;
            }
            BitmapSource bitmapSource = BitmapSource.Create(colorCount, 1, 96, 96, PixelFormats.Indexed8, palette, colorIndices, colorCount);
            // Freezing makes the bitmap immutable, so WPF can share it, including across threads.
            bitmapSource.Freeze();

            return bitmapSource;
        }

        private DiffuseMaterial GeneratePointCloudMaterialRGB() {
            List<Color> colors = new List<Color>();
            Color color = new Color();

            #region Red + Green
            // Each loop steps by 4 and yields 64 entries: 0 to 252 going up, or 255 down to 3
            // going down. Four loops make exactly 256 colors, which fills an Indexed8 palette. The
            // ramp runs red to yellow to green to cyan to blue.
            for(int i = 0; i < 255; i += 4) {
                color.A = 255;
                color.R = 255;
                color.G = Convert.ToByte(i);
                color.B = 0;

                // Color is a struct, so Add stores a copy and reusing one variable across
                // iterations does not change entries already added.
                colors.Add(color);
            }
            for(int i = 255; i >= 0; i -= 4) {
                color.A = 255;
                color.R = Convert.ToByte(i);
                color.G = 255;
                color.B = 0;

                colors.Add(color);
            }
            #endregion

            #region Green + Blue
            for(int i = 0; i < 255; i += 4) {
                color.A = 255;
                color.R = 0;
                color.G = 255;
                color.B = Convert.ToByte(i);

                colors.Add(color);
            }
            for(int i = 255; i >= 0; i -= 4) {
                color.A = 255;
                color.R = 0;
                color.G = Convert.ToByte(i);
                color.B = 255;

                colors.Add(color);
            }
            #endregion

            ImageBrush brush = new ImageBrush(GetColorsBitmap(colors));
            // With absolute viewport units and a 1×1 viewport, texture coordinates from 0 to 1
            // span the color strip once.
            brush.ViewportUnits = BrushMappingMode.Absolute;
            brush.Viewport = new Rect(0, 0, 1, 1);
            brush.Freeze();

            DiffuseMaterial imageBrushMaterial = new DiffuseMaterial(brush);
            imageBrushMaterial.Freeze();

            return imageBrushMaterial;
        }

        private DiffuseMaterial GeneratePointCloudMaterialBGR() {
            List<Color> colors = new List<Color>();
            Color color = new Color();

            #region Blue + Green
            // This is the RGB ramp in reverse: blue to cyan to green to yellow to red. The loop
            // bounds are written differently (i > 0, i <= 255), but each loop still yields 64
            // entries, for 256 in total.
            for(int i = 0; i < 255; i += 4) {
                color.A = 255;
                color.R = 0;
                color.G = Convert.ToByte(i);
                color.B = 255;

                colors.Add(color);
            }
            for(int i = 255; i > 0; i -= 4) {
                color.A = 255;
                color.R = 0;
                color.G = 255;
                color.B = Convert.ToByte(i);

                colors.Add(color);
            }
            #endregion

            #region Green + Red
            for(int i = 0; i <= 255; i += 4) {
                color.A = 255;
                color.R = Convert.ToByte(i);
                color.G = 255;
                color.B = 0;

                colors.Add(color);
            }
            for(int i = 255; i >= 0; i -= 4) {
                color.A = 255;
                color.R = 255;
                color.G = Convert.ToByte(i);
                color.B = 0;

                colors.Add(color);
            }
            #endregion

            ImageBrush brush = new ImageBrush(GetColorsBitmap(colors));
            brush.ViewportUnits = BrushMappingMode.Absolute;
            brush.Viewport = new Rect(0, 0, 1, 1);
            brush.Freeze();

            DiffuseMaterial imageBrushMaterial = new DiffuseMaterial(brush);
            imageBrushMaterial.Freeze();

            return imageBrushMaterial;
        }

        /// <summary>
        /// Set center for 3D model rotation operations.
        /// </summary>
        private void Update3DModelRotationOrigin(DisplayParameters displayParameters) {
            double originZ;

            originZ = 0;

            // The rotation center is the midpoint of the Z display limits. With a minimum of 500
            // and a maximum of 3000 it is 500 + 2500 × 0.5 = 1750. X and Y rotations share this
            // center, so the model turns about the middle of the visible depth range.
            originZ = displayParameters.ZMMLimits.Minimum + Convert.ToDouble(displayParameters.ZMMLimits.Maximum - displayParameters.ZMMLimits.Minimum) * 0.5;

            _3DVisualModelXRotation.CenterZ = originZ;

            _3DVisualModelYRotation.CenterZ = originZ;
        }

        /// <summary>
        /// Renders a contour image of the Amplitude data present in the passed in Measurement
        /// </summary>
        private void RenderAmplitudeContours(TOFCapture tofCapture, DisplayParameters displayParameters, DataSourceSelectionType dataSourceSelection, bool showZValues) {
            bool dataIsFiltered = (dataSourceSelection == MainWindow.DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED);
            short[] zData = null;
            int width = Convert.ToInt32(tofCapture.ImageWidth);
            int height = Convert.ToInt32(tofCapture.ImageHeight);
            int amplitudeStop1;
            int amplitudeStop2;
            Pen usedPen = null;
            
            // Old contour shapes are removed before drawing, so each call shows only the current
            // capture.
            _2DContourMapCanvas.Children.Clear();

            // The canvas and scroll area are resized only when the capture's image size differs
            // from the canvas, so repeated frames of the same size skip layout changes.
            if((_2DContourMapCanvas.Width != tofCapture.ImageWidth) || (_2DContourMapCanvas.Height != tofCapture.ImageHeight)) {
                _2DContourMapCanvas.Width = tofCapture.ImageWidth;
                _2DContourMapCanvas.Height = tofCapture.ImageHeight;
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
            }

            amplitudeStop1 = displayParameters.AmplitudeLimits.Minimum;
            amplitudeStop2 = displayParameters.AmplitudeLimits.Maximum;
            if(dataIsFiltered == true) {
                // The live-filtered source uses the filtered amplitudes; every other source uses
                // the raw ones.
                zData = tofCapture.FilteredAmplitudes;
            }
            else {
                zData = tofCapture.RawAmplitudes;
            }

            // When ContourOverlay is 2 the contours are drawn in blue; any other value uses white.
            if(displayParameters.ContourOverlay == 2) { // contours alone, with the image hidden
                usedPen = _ContourImage.BluePen;
            } else {
                usedPen = _ContourImage.WhitePen;
            }

            // Both stops shift by the same offset. With limits 100 and 2000 and an offset of 50,
            // the contour image gets 150 and 2050, along with the step size and decimation level
            // from the parameters.
            amplitudeStop1 = amplitudeStop1 + displayParameters.ContourOffset;
            amplitudeStop2 = amplitudeStop2 + displayParameters.ContourOffset;
            _ContourImage.RenderContourImage(_2DContourMapCanvas, usedPen, zData, width, height, amplitudeStop1, amplitudeStop2, displayParameters.ContourStepSize, displayParameters.ContourDecimationLevel);
        }

        /// <summary>
        /// Renders a contour image of the Z or Distance data present in the passed in Measurement
        /// </summary>
        private void RenderDistanceContours(TOFCapture tofCapture, DisplayParameters displayParameters, DataSourceSelectionType dataSourceSelection, bool showZValues) {
            bool dataIsFiltered = (dataSourceSelection == MainWindow.DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED);
            short[] zData = null;
            int width = Convert.ToInt32(tofCapture.ImageWidth);
            int height = Convert.ToInt32(tofCapture.ImageHeight);
            int distanceStop1;
            int distanceStop2;
            Pen usedPen = null;
            
            _2DContourMapCanvas.Children.Clear();
            
            if((_2DContourMapCanvas.Width != tofCapture.ImageWidth) || (_2DContourMapCanvas.Height!= tofCapture.ImageHeight)) {
                _2DContourMapCanvas.Width = tofCapture.ImageWidth;
                _2DContourMapCanvas.Height = tofCapture.ImageHeight;
                _2DImageScrollArea.Width = tofCapture.ImageWidth;
                _2DImageScrollArea.Height = tofCapture.ImageHeight;
            }
            
            // showZValues selects both the array and its limits together: Z values with the Z
            // limits, or radial distances with the distance limits, each raw or filtered according
            // to the data source.
            if(showZValues == true) {
                distanceStop1 = displayParameters.ZMMLimits.Minimum;
                distanceStop2 = displayParameters.ZMMLimits.Maximum;
                if(dataIsFiltered == true) {
                    zData = tofCapture.FilteredZsMM;
                }
                else {
                    zData = tofCapture.RawZsMM;
                }
            }
            else {
                distanceStop1 = displayParameters.DistanceMMLimits.Minimum;
                distanceStop2 = displayParameters.DistanceMMLimits.Maximum;
                if(dataIsFiltered == true) {
                    zData = tofCapture.FilteredDistancesMM;
                }
                else {
                    zData = tofCapture.RawDistancesMM;
                }
            }

            // Distance contours use black when ContourOverlay is 2, where amplitude contours use
            // blue; any other value uses white.
            if(displayParameters.ContourOverlay == 2) { // contours alone, with the image hidden
                usedPen = _ContourImage.BlackPen;
            }
            else {
                usedPen = _ContourImage.WhitePen;
            }

            // The same offset is added to both distance stops before rendering, as in the
            // amplitude version.
            distanceStop1 = distanceStop1 + displayParameters.ContourOffset;
            distanceStop2 = distanceStop2 + displayParameters.ContourOffset;
            _ContourImage.RenderContourImage(_2DContourMapCanvas, usedPen, zData, width, height, distanceStop1, distanceStop2, displayParameters.ContourStepSize, displayParameters.ContourDecimationLevel);
        }

        /// <summary>
        /// Render Cursor statistical surface values overlay in its control.
        /// </summary>
        private void RenderCursorStatistics() {
            // Statistics are redrawn on every call while RUNNING. On FINISHED they are drawn one
            // last time, the control is marked complete and the state moves to DISPLAYED, so later
            // calls do nothing until the state is changed elsewhere.
            if(_CursorStatsState == CursorStatisticsState.RUNNING || _CursorStatsState == CursorStatisticsState.FINISHED) {
                DisplayCursorStatistics();
                if(_CursorStatsState == CursorStatisticsState.FINISHED) {
                    _2DImageViewCursorStatistics.SetStatisticsCompleted();
                    _CursorStatsState = CursorStatisticsState.DISPLAYED;
                }
            }
        }
        #endregion

        #region UI Logic: View Selector Helpers

        /// <summary>
        /// Update the view selection UI 
        /// </summary>
        /// <param name="capture">the capture with data</param>
        /// <param name="dataPackageID">the data package</param>
        /// <param name="selectionTab">the control that represents the data package</param>
        /// <param name="collapseIfMissing">if true, the selectionTab is collapsed </param>
        /// <param name="forceCollapse">overrides collapseIfMissing</param>
        private void UpdateViewSelector(TOFCapture capture, byte dataPackageID, SelectionTab selectionTab, bool collapseIfMissing, bool forceCollapse) {
            // forceCollapse wins over everything else: the tab is hidden and neither the capture
            // nor its packages are looked at.
            if (forceCollapse == true)  {
                selectionTab.Visibility = Visibility.Collapsed;
                return;
            }

            // When the package exists only IsAvailable is set; Visibility is left as it was. When
            // it is missing, collapseIfMissing chooses between hiding the tab and leaving it
            // visible but unavailable.
            if (capture.HasDataPackage(dataPackageID))  {
                selectionTab.IsAvailable = true;
            }  else  {
                if (collapseIfMissing == true) {
                    selectionTab.Visibility = Visibility.Collapsed;
                } else {
                    selectionTab.IsAvailable = false;
                }
            }
        }

        private bool IsRenderSelectionAvailable(TOFCapture capture, DataSourceSelectionType dataSource, RenderSelectionType renderSelection) {
            // A null capture reports every selection as unavailable.
            if (capture == null) {
                return false;
            }

            // The filtered source offers no DCS views and only the corrected packages count. The
            // other sources are checked against the DCS and raw packages instead, as in
            // UpdateViewSelectors.
            if (dataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED)  {
                // Volume views need all three corrected X, Y and Z packages; a missing one makes
                // the selection unavailable.
                if (renderSelection == RenderSelectionType.RENDER_AMPLITUDE && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) == true)  {
                    return true;
                }
                else if (renderSelection == MainWindow.RenderSelectionType.RENDER_DISTANCE_RADIAL && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES) == true)  {
                    return true;
                }
                else if (renderSelection == MainWindow.RenderSelectionType.RENDER_DISTANCE_Z && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true)  {
                    return true;
                }
                else if (renderSelection == MainWindow.RenderSelectionType.RENDER_VOLUME_POINT_CLOUD && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) == true && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) == true && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true) {
                    return true;
                }
                else if (renderSelection == MainWindow.RenderSelectionType.RENDER_VOLUME_SURFACE && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) == true && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) == true && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs) == true) {
                    return true;
                }
            }
            else {
                // Non-filtered sources accept the four DCS views and the raw packages. Any
                // selection/source pair with no matching branch, such as a DCS view under the
                // filtered source, falls through to false.
                if (renderSelection == RenderSelectionType.RENDER_DCS_0 && capture.HasDataPackage(TOFCapture.DATA_SET_DCS_0) == true ) {
                    return true;
                }else if ((renderSelection == RenderSelectionType.RENDER_DCS_90) && (capture.HasDataPackage(TOFCapture.DATA_SET_DCS_90) == true))  {
                    return true;
                }
                else if ((renderSelection == RenderSelectionType.RENDER_DCS_180) && (capture.HasDataPackage(TOFCapture.DATA_SET_DCS_180) == true))  {
                    return true;
                }
                else if ((renderSelection == RenderSelectionType.RENDER_DCS_270) && (capture.HasDataPackage(TOFCapture.DATA_SET_DCS_270) == true))  {
                    return true;
                }else if ((renderSelection == RenderSelectionType.RENDER_AMPLITUDE) && (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES) == true))  {
                    return true;
                }
                else if ((renderSelection == RenderSelectionType.RENDER_DISTANCE_RADIAL) && (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES) == true))  {
                    return true;
                }
                else if ((renderSelection == RenderSelectionType.RENDER_DISTANCE_Z) && (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs) == true))  {
                    return true;
                }
                else if ((renderSelection == RenderSelectionType.RENDER_VOLUME_POINT_CLOUD) && (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Xs)) && (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Ys)) && (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs))) {
                    return true;
                }
                else if ((renderSelection == RenderSelectionType.RENDER_VOLUME_SURFACE) && (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Xs)) && (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Ys)) && (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs))) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the first tab with data in a fixed order: DCS 0, 90, 180, 270 (unfiltered only), then
        /// amplitude, radial distance and Z. Volume views are never chosen, and null means nothing
        /// matched or the capture was null.
        /// </summary>
        private SelectionTab LookupDefaultRenderSelection(TOFCapture capture, DataSourceSelectionType dataSource)
        {
            if (capture == null)
                return null;

            // Under the filtered source only the corrected amplitude, radial distance and Z
            // packages are checked, in that order.
            if (dataSource == DataSourceSelectionType.DATA_SOURCE_LIVE_FILTERED)
            {
                if (capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES))
                {
                    return _SelectionTabAmplitude;
                }
                else if (capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES))
                {
                    return _SelectionTabDistance;
                }
                else if (capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
                {
                    return _SelectionTabZ;
                }
            }
            else
            {
                // The first package found decides, so a capture holding both DCS 0 and raw
                // amplitudes opens on the DCS 0 tab.
                if (capture.HasDataPackage(TOFCapture.DATA_SET_DCS_0))
                {
                    return _SelectionTabDCS0;
                }
                else if (capture.HasDataPackage(TOFCapture.DATA_SET_DCS_90))
                {
                    return _SelectionTabDCS90;
                }
                else if (capture.HasDataPackage(TOFCapture.DATA_SET_DCS_180))
                {
                    return _SelectionTabDCS180;
                }
                else if (capture.HasDataPackage(TOFCapture.DATA_SET_DCS_270))
                {
                    return _SelectionTabDCS270;
                }
                else if (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES))
                {
                    return _SelectionTabAmplitude;
                }
                else if (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES))
                {
                    return _SelectionTabDistance;
                }
                else if (capture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs))
                {
                    return _SelectionTabZ;
                }
            }

            // Also reached when a capture holds only X and Y packages, or only DCS packages under
            // the filtered source.
            return null;
        }

        #endregion
    } /// End of 'MainWindow' class
} /// End of 'TOFViewer' Namespace

/*
 * Keeps the datum editor, the two datum panels, the draggable 2D ROI overlays and the 3D datum
 * boxes in step with the datum lists _DatumInputs and _DatumResults, which are paired by index and
 * looked up by register bit index. A selection from a panel or an ROI overlay first runs
 * DeselectSelectedEntry and then SelectNewEntry. SelectNewEntry latches the datum, marks it in
 * both panels and fills the editor through SyncrhonizeDatumEditor and SynchronizeDatumInputs.
 * Programmatic combo-box changes are bracketed by raising and lowering
 * _DatumInhibitComboBoxEventDepth, and each raise must be matched by one lowering. Changes to
 * datums or selection set _Datums3DRefresh, and UpdateUpdateDatums3DRendering acts on that flag
 * and then clears it.
 */
using System;
using System.Windows;

namespace TOFViewer
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Fills every editor field from one datum in three steps. The image source and ROI type
        /// choose the image-source entry and the unit labels. The ROI fills the anchor and size
        /// boxes, and a Rectangle3D datum also fills its Z values from the thresholds. The
        /// operation chooses the operation entry and the threshold, pass-range and logic fields.
        /// The only return statement returns true.
        /// </summary>
        bool SynchronizeDatumInputs(DatumInputs inputs)
        {
            // Turn on all editor panels
            _DatumInputAnchorPointStackPanel.Visibility = Visibility.Visible;
            _DatumInputSizeStackPanel.Visibility = Visibility.Visible;
            _DatumInputImageSourceStackPanel.Visibility = Visibility.Visible;
            _DatumInputPassRangeStackPanel.Visibility = Visibility.Visible;
            _DatumInputOutputLogicStackPanel.Visibility = Visibility.Visible;
            _DatumInputTextIDStackPanel.Visibility = Visibility.Visible;
            _DatumInputIncludeInvalidsStackPanel.Visibility = Visibility.Visible;

            // Disable updating the messages going to the sensor due to cascading
            // events from the programmatic changes below
            _DatumInhibitComboBoxEventDepth++;
            // Amplitude sources show thresholds in amplitude units, and Z sources show them in
            // millimetres. If the ROI type is not listed under its source, the inner switch
            // matches nothing: the image-source selection and the anchor and size labels keep the
            // values from the previous datum.
            switch (inputs.ImageSource)
            {
                case ImageSourceType.CORRECTED_AMPLITUDE:
                    {
                        switch (inputs.ROI.Type)
                        {
                            // Amplitude rectangles and circles use the same pixel and amplitude
                            // labels; only the chosen combo entry differs.
                            case ROIType.Rectangle2D:
                                ForceComboBoxSelectionViaText(_DatumInputImageSourceComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_AMPLITUDE_RECTANGLE_2D);
                                _DatumInputAnchorPointUnitsTextBlock.Text = "(pix)";
                                _DatumInputShapeSizeUnitsTextBlock.Text = "(pix)";
                                _DatumInputThresholdUnitsTextBlock.Text = "(amp)";
                                _DatumInputPassingRangeUnitsTextBlock.Text = "(pix)";
                                break;
                            case ROIType.Circle2D:
                                ForceComboBoxSelectionViaText(_DatumInputImageSourceComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_AMPLITUDE_CIRCLE_2D);
                                _DatumInputAnchorPointUnitsTextBlock.Text = "(pix)";
                                _DatumInputShapeSizeUnitsTextBlock.Text = "(pix)";
                                _DatumInputThresholdUnitsTextBlock.Text = "(amp)";
                                _DatumInputPassingRangeUnitsTextBlock.Text = "(pix)";
                                break;
                        }
                        break;
                    }
                // Under a Z source, 2D shapes are placed in pixels, while Rectangle3D is placed in
                // millimetres and selects the point-cloud entry. The threshold and passing-range
                // labels below apply to every Z shape, so any Z datum's pass range reads in
                // counts.
                case ImageSourceType.CORRECTED_Zmm:
                    {
                        switch (inputs.ROI.Type)
                        {
                            case ROIType.Rectangle2D:
                                ForceComboBoxSelectionViaText(_DatumInputImageSourceComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_Z_RECTANGLE_2D);
                                _DatumInputAnchorPointUnitsTextBlock.Text = "(pix)";
                                _DatumInputShapeSizeUnitsTextBlock.Text = "(pix)";
                                break;
                            case ROIType.Circle2D:
                                ForceComboBoxSelectionViaText(_DatumInputImageSourceComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_Z_CIRCLE_2D);
                                _DatumInputAnchorPointUnitsTextBlock.Text = "(pix)";
                                _DatumInputShapeSizeUnitsTextBlock.Text = "(pix)";
                                break;
                            case ROIType.Rectangle3D:
                                ForceComboBoxSelectionViaText(_DatumInputImageSourceComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_POINT_CLOUD);
                                _DatumInputAnchorPointUnitsTextBlock.Text = "(mm)";
                                _DatumInputShapeSizeUnitsTextBlock.Text = "(mm)";
                                break;
                        }
                        _DatumInputThresholdUnitsTextBlock.Text = "(mm)";
                        _DatumInputPassingRangeUnitsTextBlock.Text = "(counts)";
                        break;
                    }
                // Any other image source falls back to the amplitude-rectangle entry and its pixel
                // and amplitude labels, whatever the ROI type.
                default:
                    {
                        ForceComboBoxSelectionViaText(_DatumInputImageSourceComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_AMPLITUDE_RECTANGLE_2D);
                        _DatumInputAnchorPointUnitsTextBlock.Text = "(pix)";
                        _DatumInputShapeSizeUnitsTextBlock.Text = "(pix)";
                        _DatumInputThresholdUnitsTextBlock.Text = "(amp)";
                        _DatumInputPassingRangeUnitsTextBlock.Text = "(pix)";
                        break;
                    }
            }
            _DatumInputTextIDTextBox.Text = inputs.ID;
            _DatumInputAnchorPointXTextBox.Text = inputs.ROI.CX.ToString();
            _DatumInputAnchorPointYTextBox.Text = inputs.ROI.CY.ToString();
            // The Z anchor and Z height boxes show "---" unless the Rectangle3D branch below
            // replaces them.
            _DatumInputAnchorPointZTextBox.Text = "---";
            _DatumInputROILengthXTextBox.Text = inputs.ROI.SizeX.ToString();
            _DatumInputROIWidthYTextBox.Text = inputs.ROI.SizeY.ToString();
            _DatumInputROIHeightZTextBox.Text = "---";
            if (inputs.ROI.Type == ROIType.Rectangle3D)
            {
                // A 3D box spans the two thresholds in Z, so its height is their difference and
                // its Z anchor is their midpoint. For example, thresholds 400 and 1000 give a
                // height of 600 and an anchor Z of 700.
                _DatumInputROIHeightZTextBox.Text = (inputs.UpperThreshold - inputs.LowerThreshold).ToString();
                _DatumInputAnchorPointZTextBox.Text = ((inputs.LowerThreshold + inputs.UpperThreshold) / 2).ToString();
                _DatumInputROIHeightZStackPanel.Visibility = Visibility.Visible;
                _DatumInputAnchorPointZStackPanel.Visibility = Visibility.Visible;
            }
            else if (inputs.ROI.Type == ROIType.Rectangle2D)
            {
                // Hidden keeps the Z panels' layout space, while Collapsed below gives up the Y
                // width panel's space entirely.
                _DatumInputROIHeightZStackPanel.Visibility = Visibility.Hidden;
                _DatumInputAnchorPointZStackPanel.Visibility = Visibility.Hidden;
                _DatumInputROILengthXTextBox.Visibility = Visibility.Visible;
                _DatumInputROIWidthYStackPanel.Visibility = Visibility.Visible;
                // A rectangle shows both the X length and the Y width, and its first size box is
                // labelled X.
                _DatumInputROILengthXPrefixTextBlock.Text = "X";
            }
            else if (inputs.ROI.Type == ROIType.Circle2D)
            {
                _DatumInputROIHeightZStackPanel.Visibility = Visibility.Hidden;
                _DatumInputAnchorPointZStackPanel.Visibility = Visibility.Hidden;
                _DatumInputROILengthXTextBox.Visibility = Visibility.Visible;
                // A circle shows one size box: SizeX serves as the radius, and the Y width row is
                // removed from the layout.
                _DatumInputROIWidthYStackPanel.Visibility = Visibility.Collapsed;
                _DatumInputROILengthXPrefixTextBlock.Text = "Radius";
            }
            // Each operation selects its entry in the operation combo box. Any operation not
            // listed leaves that combo box and the fields below as they were set for the previous
            // datum.
            switch (inputs.DatumOperation)
            {
                case DatumOperationType.AVERAGE:
                    {
                        ForceComboBoxSelectionViaText(_DatumInputSensorTypeComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_AVERAGE_VALUE);
                        // An average datum takes no thresholds, so the threshold boxes are neither
                        // filled nor shown. Its include-invalids row is collapsed, overriding the
                        // Visible set at the top.
                        _DatumInputThreholdsStackPanel.Visibility = Visibility.Hidden;
                        _DatumInputMinimumPassingValueTextBox.Text = inputs.MinimumPassingResult.ToString();
                        _DatumInputMaximumPassingValueTextBox.Text = inputs.MaximumPassingResult.ToString();
                        // Index 1 stands for true and index 0 for false, so this relies on both
                        // state combo boxes listing the false state first.
                        _DatumInputIncludeInvalidsStateComboBox.SelectedIndex = inputs.IncludeInvalidPixels ? 1 : 0;
                        _DatumInputOutputLogicStateComboBox.SelectedIndex = inputs.InvertResult ? 1 : 0;
                        _DatumInputIncludeInvalidsStackPanel.Visibility = Visibility.Collapsed;
                        break;
                    }
                case DatumOperationType.INSIDE_RANGE_COUNT:
                    {
                        ForceComboBoxSelectionViaText(_DatumInputSensorTypeComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_INSIDE_RANGE_COUNT);
                        _DatumInputLowerThresholdTextBox.Text = inputs.LowerThreshold.ToString();
                        _DatumInputUpperThresholdTextBox.Text = inputs.UpperThreshold.ToString();
                        // For Rectangle3D the thresholds already appear as the Z anchor and Z
                        // height, so their own panel is hidden. Every 2D shape shows it.
                        _DatumInputThreholdsStackPanel.Visibility = (inputs.ROI.Type == ROIType.Rectangle3D) ? Visibility.Hidden : Visibility.Visible;
                        _DatumInputMinimumPassingValueTextBox.Text = inputs.MinimumPassingResult.ToString();
                        _DatumInputMaximumPassingValueTextBox.Text = inputs.MaximumPassingResult.ToString();
                        _DatumInputIncludeInvalidsStateComboBox.SelectedIndex = inputs.IncludeInvalidPixels ? 1 : 0;
                        _DatumInputOutputLogicStateComboBox.SelectedIndex = inputs.InvertResult ? 1 : 0;
                        _DatumInputIncludeInvalidsStackPanel.Visibility = (inputs.ROI.Type == ROIType.Rectangle3D) ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    }
                case DatumOperationType.OUTSIDE_RANGE_COUNT:
                    {
                        ForceComboBoxSelectionViaText(_DatumInputSensorTypeComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_OUTSIDE_RANGE_COUNT);
                        _DatumInputLowerThresholdTextBox.Text = inputs.LowerThreshold.ToString();
                        _DatumInputUpperThresholdTextBox.Text = inputs.UpperThreshold.ToString();
                        _DatumInputThreholdsStackPanel.Visibility = (inputs.ROI.Type == ROIType.Rectangle3D) ? Visibility.Hidden : Visibility.Visible;
                        _DatumInputMinimumPassingValueTextBox.Text = inputs.MinimumPassingResult.ToString();
                        _DatumInputMaximumPassingValueTextBox.Text = inputs.MaximumPassingResult.ToString();
                        _DatumInputIncludeInvalidsStateComboBox.SelectedIndex = inputs.IncludeInvalidPixels ? 1 : 0;
                        _DatumInputOutputLogicStateComboBox.SelectedIndex = inputs.InvertResult ? 1 : 0;
                        _DatumInputIncludeInvalidsStackPanel.Visibility = (inputs.ROI.Type == ROIType.Rectangle3D) ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    }
                case DatumOperationType.VALID_PIXEL_COUNT:
                    {
                        ForceComboBoxSelectionViaText(_DatumInputSensorTypeComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_VALID_PIXEL_COUNT);
                        _DatumInputLowerThresholdTextBox.Text = inputs.LowerThreshold.ToString();
                        _DatumInputUpperThresholdTextBox.Text = inputs.UpperThreshold.ToString();
                        _DatumInputThreholdsStackPanel.Visibility = (inputs.ROI.Type == ROIType.Rectangle3D) ? Visibility.Hidden : Visibility.Visible;
                        _DatumInputMinimumPassingValueTextBox.Text = inputs.MinimumPassingResult.ToString();
                        _DatumInputMaximumPassingValueTextBox.Text = inputs.MaximumPassingResult.ToString();
                        _DatumInputIncludeInvalidsStateComboBox.SelectedIndex = inputs.IncludeInvalidPixels ? 1 : 0;
                        _DatumInputOutputLogicStateComboBox.SelectedIndex = inputs.InvertResult ? 1 : 0;
                        _DatumInputIncludeInvalidsStackPanel.Visibility = (inputs.ROI.Type == ROIType.Rectangle3D) ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    }
                // This case leaves the include-invalids row at the Visible set at the top, for
                // every ROI type.
                case DatumOperationType.INVALID_PIXEL_COUNT:
                    {
                        ForceComboBoxSelectionViaText(_DatumInputSensorTypeComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_INVALID_PIXEL_COUNT);
                        _DatumInputLowerThresholdTextBox.Text = inputs.LowerThreshold.ToString();
                        _DatumInputUpperThresholdTextBox.Text = inputs.UpperThreshold.ToString();
                        _DatumInputThreholdsStackPanel.Visibility = (inputs.ROI.Type == ROIType.Rectangle3D) ? Visibility.Hidden : Visibility.Visible;
                        _DatumInputMinimumPassingValueTextBox.Text = inputs.MinimumPassingResult.ToString();
                        _DatumInputMaximumPassingValueTextBox.Text = inputs.MaximumPassingResult.ToString();
                        _DatumInputIncludeInvalidsStateComboBox.SelectedIndex = inputs.IncludeInvalidPixels ? 1 : 0;
                        _DatumInputOutputLogicStateComboBox.SelectedIndex = inputs.InvertResult ? 1 : 0;
                        break;
                    }
                case DatumOperationType.EXCLUSION_MASK_2D:
                    {
                        ForceComboBoxSelectionViaText(_DatumInputSensorTypeComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_EXCLUSION_MASK_2D);
                        _DatumInputLowerThresholdTextBox.Text = inputs.LowerThreshold.ToString();
                        _DatumInputUpperThresholdTextBox.Text = inputs.UpperThreshold.ToString();
                        _DatumInputThreholdsStackPanel.Visibility = (inputs.ROI.Type == ROIType.Rectangle3D) ? Visibility.Hidden : Visibility.Visible;
                        _DatumInputMinimumPassingValueTextBox.Text = inputs.MinimumPassingResult.ToString();
                        _DatumInputMaximumPassingValueTextBox.Text = inputs.MaximumPassingResult.ToString();
                        _DatumInputIncludeInvalidsStateComboBox.SelectedIndex = inputs.IncludeInvalidPixels ? 1 : 0;
                        _DatumInputOutputLogicStateComboBox.SelectedIndex = inputs.InvertResult ? 1 : 0;
                        // Mask and box-detection operations always collapse the include-invalids
                        // row, whatever the ROI type.
                        _DatumInputIncludeInvalidsStackPanel.Visibility = Visibility.Collapsed;
                        break;
                    }
                case DatumOperationType.EXCLUSION_MASK_3D:
                    {
                        ForceComboBoxSelectionViaText(_DatumInputSensorTypeComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_EXCLUSION_MASK_3D);
                        _DatumInputLowerThresholdTextBox.Text = inputs.LowerThreshold.ToString();
                        _DatumInputUpperThresholdTextBox.Text = inputs.UpperThreshold.ToString();
                        _DatumInputThreholdsStackPanel.Visibility = (inputs.ROI.Type == ROIType.Rectangle3D) ? Visibility.Hidden : Visibility.Visible;
                        _DatumInputMinimumPassingValueTextBox.Text = inputs.MinimumPassingResult.ToString();
                        _DatumInputMaximumPassingValueTextBox.Text = inputs.MaximumPassingResult.ToString();
                        _DatumInputIncludeInvalidsStateComboBox.SelectedIndex = inputs.IncludeInvalidPixels ? 1 : 0;
                        _DatumInputOutputLogicStateComboBox.SelectedIndex = inputs.InvertResult ? 1 : 0;
                        _DatumInputIncludeInvalidsStackPanel.Visibility = Visibility.Collapsed;
                        break;
                    }
                case DatumOperationType.BOX_DETECTION_3D:
                    {
                        ForceComboBoxSelectionViaText(_DatumInputSensorTypeComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_BOX_DETECTION_3D);
                        _DatumInputLowerThresholdTextBox.Text = inputs.LowerThreshold.ToString();
                        _DatumInputUpperThresholdTextBox.Text = inputs.UpperThreshold.ToString();
                        _DatumInputThreholdsStackPanel.Visibility = (inputs.ROI.Type == ROIType.Rectangle3D) ? Visibility.Hidden : Visibility.Visible;
                        _DatumInputMinimumPassingValueTextBox.Text = inputs.MinimumPassingResult.ToString();
                        _DatumInputMaximumPassingValueTextBox.Text = inputs.MaximumPassingResult.ToString();
                        _DatumInputIncludeInvalidsStateComboBox.SelectedIndex = inputs.IncludeInvalidPixels ? 1 : 0;
                        _DatumInputOutputLogicStateComboBox.SelectedIndex = inputs.InvertResult ? 1 : 0;
                        _DatumInputIncludeInvalidsStackPanel.Visibility = Visibility.Collapsed;
                        break;
                    }
            }

            // Re-enable sending messages to the sensor
            _DatumInhibitComboBoxEventDepth--;

            return (true);
        }

        /// <summary>
        /// Scans _DatumInputs for the first entry with the given register bit index and uses the
        /// result at the same index. Both lists must therefore keep the same length and order. When
        /// the jump check box is ticked, the matching image tab is also brought forward. When no
        /// entry has the index, the editor shows the disabled state.
        /// </summary>
        void SyncrhonizeDatumEditor(int registerBitIndex)
        {
            DatumInputs inputs = null;
            DatumResults results = null;

            for (int i = 0; i < _DatumInputs.Count; i++)
            {
                if (_DatumInputs[i].RegisterBitIndex == registerBitIndex)
                {
                    // Get the target datum objects
                    inputs = _DatumInputs[i];
                    results = _DatumResults[i];

                    // Synchronize the editor to the selected entry
                    SynchronizeDatumInputs(inputs);

                    // Switch to show the user the image
                    if (Convert.ToBoolean(_DatumsSelectJumpsToImageCheckBox.IsChecked))
                    {
                        // Rectangle3D is tested before the image source, so a 3D datum opens the
                        // cloud tab even though its source is CORRECTED_Zmm.
                        if (inputs.ROI.Type == ROIType.Rectangle3D)
                        {
                            OverrideImageSelection(_SelectionTabCloud, true);
                        }
                        else if (inputs.ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
                        {
                            OverrideImageSelection(_SelectionTabAmplitude, true);
                        }
                        else if (inputs.ImageSource == ImageSourceType.CORRECTED_Zmm)
                        {
                            OverrideImageSelection(_SelectionTabZ, true);
                        }
                    }
                    break;
                }
            }
            // A register slot with no datum is shown as a disabled datum.
            if (inputs == null)
            {
                ShowDisabledDatumState();
            }
        }

        /// <summary>
        /// Starts the datums application empty and hidden, with no datum selected.
        /// ShowDatumsConnectedState fills it once a sensor with datums is connected.
        /// </summary>
        void DatumsInitializer()
        {
            // Passing true also resets the entries map, not only the datum lists.
            ClearAllDatums(true);
            _DatumEditorDockPanel.Visibility = Visibility.Collapsed;
            _DatumInputSelectionHelpTextBlock.Visibility = Visibility.Visible;
            _DatumsExportButton.IsEnabled = false;
            HideDatumsApplication();
        }

        /// <summary>
        /// Selects the item whose text matches, whether the item is a string or a ComboBoxItem.
        /// When no item matches, nothing is left selected, so an entry missing from the list is
        /// not shown as chosen.
        /// </summary>
        void ForceComboBoxSelectionViaText(System.Windows.Controls.ComboBox comboBox, string text)
        {
            for (int index = 0; index < comboBox.Items.Count; index++)
            {
                object item = comboBox.Items[index];
                System.Windows.Controls.ComboBoxItem comboBoxItem = item as System.Windows.Controls.ComboBoxItem;
                // Items that are neither strings nor ComboBoxItems with string content give null
                // here, so they never match a non-null text.
                string itemText = (comboBoxItem != null) ? comboBoxItem.Content as string : item as string;
                // With duplicate texts, the first matching item is the one selected.
                if (itemText == text)
                {
                    comboBox.SelectedIndex = index;
                    return;
                }
            }
            comboBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Makes the datum with the given register bit index the selected one. Returns false, and
        /// keeps the current selection, when no datum has that bit index.
        /// </summary>
        bool LatchSelectedDatum(int registerBitIndex)
        {
            for (int i = 0; i < _DatumInputs.Count; i++)
            {
                if (_DatumInputs[i].RegisterBitIndex == registerBitIndex)
                {
                    // The bit index, inputs and results are always latched together.
                    // DeselectSelectedEntry and ClearAllDatums clear all three together, so the
                    // three never point at different datums.
                    _SelectedRegisterBitIndex = registerBitIndex;
                    _SelectedDatumInputs = _DatumInputs[i];
                    _SelectedDatumResults = _DatumResults[i];
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Shows the editor for a disabled datum: the operation reads "Disabled" and the panels of
        /// the datum's shape, source, thresholds and results are hidden.
        /// </summary>
        void ShowDisabledDatumState()
        {
            // Choosing "Disabled" here is a programmatic change, so it is bracketed by the inhibit
            // depth like the other combo-box changes in this file.
            _DatumInhibitComboBoxEventDepth++;
            ForceComboBoxSelectionViaText(_DatumInputSensorTypeComboBox, BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_DISABLED);
            _DatumInhibitComboBoxEventDepth--;

            // The text ID panel is not among those collapsed, so it stays as it was.
            _DatumInputAnchorPointStackPanel.Visibility = Visibility.Collapsed;
            _DatumInputSizeStackPanel.Visibility = Visibility.Collapsed;
            _DatumInputImageSourceStackPanel.Visibility = Visibility.Collapsed;
            _DatumInputThreholdsStackPanel.Visibility = Visibility.Collapsed;
            _DatumInputPassRangeStackPanel.Visibility = Visibility.Collapsed;
            _DatumInputOutputLogicStackPanel.Visibility = Visibility.Collapsed;
            _DatumInputIncludeInvalidsStackPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Acts only when _SelectedRegisterBitIndex is above zero; -1 marks no selection. It
        /// unmarks the entry in both panels and swaps the editor for the help text. It then clears
        /// the three selection fields and requests a 3D redraw.
        /// </summary>
        void DeselectSelectedEntry()
        {
            if (_SelectedRegisterBitIndex > 0)
            {
                _DatumMapEntriesPanelUserControl.ForceSelection(_SelectedRegisterBitIndex, false);
                _DatumLiveStatusPanelUserControl.ForceSelection(_SelectedRegisterBitIndex, false);
                _DatumEditorDockPanel.Visibility = Visibility.Collapsed;
                _DatumInputSelectionHelpTextBlock.Visibility = Visibility.Visible;
                _SelectedRegisterBitIndex = -1;
                _SelectedDatumInputs = null;
                _SelectedDatumResults = null;
                _Datums3DRefresh = true;
            }
        }

        /// <summary>
        /// Latching comes first, so _SelectedRegisterBitIndex is valid before the panels are marked
        /// and the editor is filled. If no datum has the bit index, nothing changes; because every
        /// caller deselects first, the editor then stays hidden behind the help text.
        /// </summary>
        void SelectNewEntry(int registerBitIndex)
        {
            if (LatchSelectedDatum(registerBitIndex))
            {
                _DatumMapEntriesPanelUserControl.ForceSelection(_SelectedRegisterBitIndex, true);
                _DatumLiveStatusPanelUserControl.ForceSelection(_SelectedRegisterBitIndex, true);
                SyncrhonizeDatumEditor(_SelectedRegisterBitIndex);
                _DatumInputSelectionHelpTextBlock.Visibility = Visibility.Collapsed;
                _DatumEditorDockPanel.Visibility = Visibility.Visible;
                _Datums3DRefresh = true;
            }
        }

        /// <summary>
        /// OnDatumMapEntriesPanelUserControlEntrySelected - occurs when the user selects an
        /// entry in the DatumsPanel user control
        /// </summary>
        /// <param name="sender">The control that raised the event</param>
        /// <param name="e">The event parameters</param>
        void OnDatumMapEntriesPanelUserControlEntrySelected(Object sender, DatumMapEntriesPanelUserControl.EventArgs e)
        {
            // Deselecting first unmarks the old entry in both panels before the new one is marked.
            // Selecting the entry that is already active therefore unmarks it and then marks it
            // again.
            DeselectSelectedEntry();
            SelectNewEntry(e.BitIndex);
        }

        /// <summary>
        /// OnDatumMapEntriesPanelUserControlEntryDeSelected - occurs when the user deselects an
        /// entry in the DatumsPanel user control
        /// </summary>
        /// <param name="sender">The control that raised the event</param>
        /// <param name="e">The event parameters</param>
        void OnDatumMapEntriesPanelUserControlEntryDeSelected(Object sender, DatumMapEntriesPanelUserControl.EventArgs e)
        {
            DeselectSelectedEntry();
        }

        /// <summary>
        /// OnDatumLiveStatusPanelUserControlEntrySelected - occurs when the user selects an
        /// entry in the DatumsLinePanel user control
        /// </summary>
        /// <param name="sender">The control that raised the event</param>
        /// <param name="e">The event parameters</param>
        void OnDatumLiveStatusPanelUserControlEntrySelected(Object sender, DatumLiveStatusPanelUserControl.EventArgs e)
        {
            DeselectSelectedEntry();
            SelectNewEntry(e.BitIndex);
        }

        /// <summary>
        /// OnDatumLiveStatusPanelUserControlEntryDeSelected - occurs when the user deselects an
        /// entry in the DatumsLinePanel user control
        /// </summary>
        /// <param name="sender">The control that raised the event</param>
        /// <param name="e">The event parameters</param>
        void OnDatumLiveStatusPanelUserControlEntryDeSelected(Object sender, DatumLiveStatusPanelUserControl.EventArgs e)
        {
            DeselectSelectedEntry();
        }

        /// <summary>
        /// OnDatumsExpanderExpanded - occurs when the user selects to expand the
        /// datums Expander widget
        /// </summary>
        /// <param name="sender">The control that raised the event</param>
        /// <param name="e">The event parameters</param>
        void OnDatumsExpanderExpanded(Object sender, RoutedEventArgs e)
        {
            // Refreshes the live-status entries from their datum inputs whenever the expander
            // opens.
            _DatumLiveStatusPanelUserControl.UpdateAllEntryInputs();
        }

        /// <summary>
        /// Does nothing unless connected with a command port. It rebuilds both combo boxes for the
        /// sensor's capabilities, then rebuilds every datum widget through
        /// SynchDatumsToUserControls. The whole rebuild runs with combo-box events inhibited.
        /// </summary>
        void ShowDatumsConnectedState(Boolean isConnected, Boolean isDatumsEnabled, Boolean isMasksEnabled)
        {
            if ((isConnected == true) && (_bannerCommandPort != null))
            {
                // Inhibit sending message on programmatic UI changes
                _DatumInhibitComboBoxEventDepth++;

                _DatumMapEntriesPanelUserControl.InitializeAllEntries(_SensorApplicationConfig.MaximumDatums);
                _DatumsImportButton.IsEnabled = isConnected;

                // Populate the combo boxes
                _DatumInputImageSourceComboBox.Items.Clear();
                // When ApplicationID is 120, only the point-cloud entry is listed. Otherwise the
                // 2D amplitude and Z entries come first, and the circle entries are added only
                // when the port reports circle support.
                if (_bannerCommandPort.ApplicationID != 120)
                {
                    _DatumInputImageSourceComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_AMPLITUDE_RECTANGLE_2D);
                    if (_bannerCommandPort.Supports2DCircleDatums == true)
                    {
                        _DatumInputImageSourceComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_AMPLITUDE_CIRCLE_2D);
                    }
                    _DatumInputImageSourceComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_Z_RECTANGLE_2D);
                    if (_bannerCommandPort.Supports2DCircleDatums == true)
                    {
                        _DatumInputImageSourceComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_Z_CIRCLE_2D);
                    }
                }
                _DatumInputImageSourceComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_IMAGE_SOURCE_POINT_CLOUD);

                _DatumInputSensorTypeComboBox.Items.Clear();
                // The 2D exclusion-mask entry is never listed. SynchronizeDatumInputs asks for it
                // for EXCLUSION_MASK_2D datums, but finds no match and leaves the operation combo
                // box with no selection. If neither datums nor masks are enabled, the operation
                // list stays empty.
                if (isDatumsEnabled == true)
                {
                    _DatumInputSensorTypeComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_DISABLED);
                    _DatumInputSensorTypeComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_AVERAGE_VALUE);
                    _DatumInputSensorTypeComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_INSIDE_RANGE_COUNT);
                    _DatumInputSensorTypeComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_OUTSIDE_RANGE_COUNT);
                    _DatumInputSensorTypeComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_VALID_PIXEL_COUNT);
                    _DatumInputSensorTypeComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_INVALID_PIXEL_COUNT);
                    _DatumInputSensorTypeComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_BOX_DETECTION_3D);
                }
                if (isMasksEnabled == true)
                {
                    _DatumInputSensorTypeComboBox.Items.Add(BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_EXCLUSION_MASK_3D);
                }

                // Synchronize the datums with their widgets
                SynchDatumsToUserControls();

                _DatumsImportButton.IsEnabled = true;
                // Export is offered only when at least one datum is loaded.
                _DatumsExportButton.IsEnabled = (_DatumInputs.Count > 0);

                // Re-enable sending messages on UI changes
                _DatumInhibitComboBoxEventDepth--;
            }
        }

        /// <summary>
        /// Rebuilds every datum widget from the two lists: both panels, the 2D annotation list, one
        /// draggable overlay per 2D datum, and a request for the 3D boxes. The received-results
        /// flag is cleared because the rebuilt widgets hold no results yet.
        /// </summary>
        void SynchDatumsToUserControls()
        {
            DatumInputs inputs = null;
            DatumResults results = null;
            DatumROIUserControl rUserControl = null;

            _DatumsResultsReceived = false;

            _DatumMapEntriesPanelUserControl.ResetAllEntries(true);
            _DatumLiveStatusPanelUserControl.ResetAllEntries();
            _2DAnnotationMatrices.Clear();
            _DatumMapEntriesPanelUserControl.InitializeAllEntries(_SensorApplicationConfig.MaximumDatums);
            _DatumLiveStatusPanelUserControl.AddAllEntries(_DatumInputs, _DatumResults);
            _DatumLiveStatusPanelUserControl.UpdateAllEntryInputs();
            for (int i = 0; i < _DatumInputs.Count; i++)
            {
                inputs = _DatumInputs[i];
                results = _DatumResults[i];
                // Each datum starts with its ROI shown, which UpdateUpdateDatums3DRendering checks
                // for 3D boxes.
                inputs.ShowROI = true;
                _DatumMapEntriesPanelUserControl.SetDatum(inputs, results);
                if (inputs.ROI.Type == ROIType.Rectangle2D)
                {
                    // Annotations take the top-left corner, found from the centre minus half the
                    // size. For example, CX 100, CY 80, SizeX 40 and SizeY 20 give a corner of
                    // (80, 70) and a 40 by 20 rectangle.
                    results.Annotations.InitializeRectangle((inputs.ROI.CX - (inputs.ROI.SizeX / 2)), (inputs.ROI.CY - (inputs.ROI.SizeY / 2)), inputs.ROI.SizeX, inputs.ROI.SizeY);
                    results.Annotations.Reset();
                    _2DAnnotationMatrices.Add(results.Annotations);
                    rUserControl = new DatumROIUserControl(_2DCursorAreaOverlay);
                    rUserControl.SetLocation(inputs, results);
                    rUserControl.Visibility = Visibility.Visible;
                    // Each overlay reports clicks to OnDatumROISelectedEvent and drags to
                    // OnDatumROILocationChangedEvent. ClearAllDatums detaches both handlers again.
                    rUserControl.ROISelectedEvent += new EventHandler<DatumROIUserControl.EventArgs>(OnDatumROISelectedEvent);
                    rUserControl.LocationChangedEvent += new EventHandler<DatumROIUserControl.EventArgs>(OnDatumROILocationChangedEvent);
                    _DatumROIs.Add(rUserControl);
                }
                else if (inputs.ROI.Type == ROIType.Circle2D)
                {
                    // A circle annotation uses the centre directly, with SizeX as its radius.
                    results.Annotations.InitializeCircle(inputs.ROI.CX, inputs.ROI.CY, inputs.ROI.SizeX);
                    results.Annotations.Reset();
                    _2DAnnotationMatrices.Add(results.Annotations);
                    rUserControl = new DatumROIUserControl(_2DCursorAreaOverlay);
                    rUserControl.SetLocation(inputs, results);
                    rUserControl.Visibility = Visibility.Visible;
                    rUserControl.ROISelectedEvent += new EventHandler<DatumROIUserControl.EventArgs>(OnDatumROISelectedEvent);
                    rUserControl.LocationChangedEvent += new EventHandler<DatumROIUserControl.EventArgs>(OnDatumROILocationChangedEvent);
                    _DatumROIs.Add(rUserControl);
                }
                else
                {
                    // 3D datums get no overlay; their boxes are drawn by
                    // UpdateUpdateDatums3DRendering once a refresh is flagged.
                    _Datums3DRefresh = true;
                }
            }
            // Ad all the widgets to the screen
            foreach (DatumROIUserControl roi in _DatumROIs)
            {
                // The overlays are put on screen in one pass, after every datum has been
                // processed.
                _2DImageScrollArea.Children.Add(roi);
            }
            _Datums3DRefresh = true;
        }

        /// <summary>
        /// Clicking an overlay selects its datum through the same deselect-then-select path as the
        /// panels.
        /// </summary>
        void OnDatumROISelectedEvent(Object sender, DatumROIUserControl.EventArgs e)
        {
            // Ignore a reselection of the active entry
            if (_SelectedDatumInputs == e.Inputs)
            {
                return;
            }
            // Deslect the active selection
            DeselectSelectedEntry();
            // Select the new entry
            SelectNewEntry(e.Inputs.RegisterBitIndex);
        }

        /// <summary>
        /// Runs when an overlay is dragged. With a datum selected, the anchor boxes take the
        /// selected datum's centre and its parameters are sent. The dragged datum's annotation is
        /// then rebuilt from its new centre, using the same formulas as SynchDatumsToUserControls.
        /// </summary>
        void OnDatumROILocationChangedEvent(Object sender, DatumROIUserControl.EventArgs e)
        {
            if ((_SelectedDatumInputs != null) && (e.Inputs != null))
            {
                _DatumInputAnchorPointXTextBox.Text = _SelectedDatumInputs.ROI.CX.ToString();
                _DatumInputAnchorPointYTextBox.Text = _SelectedDatumInputs.ROI.CY.ToString();
                SendSelectedDatumParameters();
            }
            if (e.Inputs.ROI.Type == ROIType.Rectangle2D)
            {
                e.Results.Annotations.InitializeRectangle((e.Inputs.ROI.CX - (e.Inputs.ROI.SizeX / 2)), (e.Inputs.ROI.CY - (e.Inputs.ROI.SizeY / 2)), e.Inputs.ROI.SizeX, e.Inputs.ROI.SizeY);
            }
            else if (e.Inputs.ROI.Type == ROIType.Circle2D)
            {
                e.Results.Annotations.InitializeCircle(e.Inputs.ROI.CX, e.Inputs.ROI.CY, e.Inputs.ROI.SizeX);
            }
        }

        /// <summary>
        /// Shows or hides the ROI of the datum with the given bit index, then re-renders the
        /// capture. A 2D datum's overlay is switched between Visible and Collapsed. A 3D datum's
        /// ShowROI flag is set, and a refresh is flagged so its box is added or dropped. Returns
        /// false when no datum has the index, when a 2D datum has no overlay, or when the ROI type
        /// is any other.
        /// </summary>
        bool UpdateROIVisibility(int registerBitIndex, bool showROI)
        {
            for (int i = 0; i < _DatumInputs.Count; i++)
            {
                if (_DatumInputs[i].RegisterBitIndex == registerBitIndex)
                {
                    if ((_DatumInputs[i].ROI.Type == ROIType.Circle2D) || (_DatumInputs[i].ROI.Type == ROIType.Rectangle2D))
                    {
                        foreach (DatumROIUserControl roi in _DatumROIs)
                        {
                            if (roi.Inputs.RegisterBitIndex == registerBitIndex)
                            {
                                roi.Visibility = showROI ? Visibility.Visible : Visibility.Collapsed;
                                ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
                                return (true);
                            }
                        }
                    }
                    else if (_DatumInputs[i].ROI.Type == ROIType.Rectangle3D)
                    {
                        _DatumInputs[i].ShowROI = showROI;
                        _Datums3DRefresh = true;
                        ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
                        return (true);
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// Puts the datum's annotation back in the 2D list. Its ROI becomes visible only while the
        /// global _DatumsShowROIs setting is on; otherwise it is kept hidden.
        /// </summary>
        void OnDatumLiveStatusPanelUserControlShowROIEnabled(Object sender, DatumLiveStatusPanelUserControl.EventArgs e)
        {
            DatumResults results = null;

            for (int i = 0; i < _DatumInputs.Count; i++)
            {
                DatumInputs input = _DatumInputs[i];
                results = _DatumResults[i];
                if (input.RegisterBitIndex == e.BitIndex)
                {
                    _2DAnnotationMatrices.Add(results.Annotations);
                    UpdateROIVisibility(e.BitIndex, _DatumsShowROIs);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes the datum's annotation from the 2D list and hides its ROI, whatever the global
        /// setting.
        /// </summary>
        void OnDatumLiveStatusPanelUserControlShowROIDisabled(Object sender, DatumLiveStatusPanelUserControl.EventArgs e)
        {
            DatumResults results = null;

            for (int i = 0; i < _DatumInputs.Count; i++)
            {
                DatumInputs input = _DatumInputs[i];
                results = _DatumResults[i];
                if (input.RegisterBitIndex == e.BitIndex)
                {
                    _2DAnnotationMatrices.Remove(results.Annotations);
                    UpdateROIVisibility(e.BitIndex, false);
                    return;
                }
            }
        }

        void OnDatumsShowEmptyFramesCheckBoxClick(Object sender, RoutedEventArgs e)
        {
            // Returns early if the check box field has not been assigned yet.
            if (_DatumsShowEmptyFramesCheckBox == null)
            {
                return;
            }
            // The box style depends on this check box, so the boxes must be rebuilt rather than
            // left as drawn.
            _Datums3DRefresh = true;
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        void OnDatumsShowBoxMaterialCheckBoxClick(Object sender, RoutedEventArgs e)
        {
            if (_DatumsShowBoxMaterialCheckBox == null)
            {
                return;
            }
            _Datums3DRefresh = true;
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        /// <summary>
        /// Keeps the 3D boxes of the Rectangle3D datums in step with the datums, their latched
        /// states and the show settings. A pending refresh, or ROIs switched off, removes the boxes
        /// drawn before; they are then drawn again while ROIs are shown. A latched datum is drawn
        /// green, or as cardboard when box material is shown; an unlatched one is drawn as a clear
        /// frame only when empty frames are shown. Returns the number of remove and draw steps
        /// taken, so 0 means the scene did not change.
        /// </summary>
        int UpdateUpdateDatums3DRendering()
        {
            int renderings = 0;

            // With no 3D group, the method returns 0 before _Datums3DRefresh is cleared, so a
            // pending refresh is kept until a group exists.
            if (_Model3DGroup == null)
            {
                return (renderings);
            }

            // Removal step. For example, with boxes displayed and a refresh pending, they are
            // removed here and redrawn below, returning 2. With ROIs switched off, they are only
            // removed, returning 1.
            if (_Datums3DModelDisplayed && (_Datums3DRefresh || !_DatumsShowROIs))
            {
                foreach (System.Windows.Media.Media3D.GeometryModel3D polyhedron in _DatumsModel3DList)
                {
                    System.Windows.Media.Media3D.GeometryModel3D model = polyhedron;
                    Renderer3D.Remove3dModelFromGroup(_Model3DGroup, ref model);
                }
                _DatumsModel3DList.Clear();
                // Clearing _Rendered3DDatums together with the models keeps that list limited to
                // the boxes of the current pass.
                _Rendered3DDatums.Clear();
                _Datums3DModelDisplayed = false;
                renderings++;
            }

            // Drawing step. It runs only when nothing is displayed, so with boxes shown and no
            // refresh pending the method returns 0.
            if (_DatumsShowROIs && !_Datums3DModelDisplayed)
            {
                // Comparing with true counts a null (indeterminate) IsChecked as unticked.
                bool showEmptyFrames = (_DatumsShowEmptyFramesCheckBox.IsChecked == true);
                bool showBoxMaterial = (_DatumsShowBoxMaterialCheckBox.IsChecked == true);

                for (int i = 0; i < _DatumInputs.Count; i++)
                {
                    DatumInputs inputs = _DatumInputs[i];
                    DatumResults results = _DatumResults[i];
                    if (inputs.ROI.Type != ROIType.Rectangle3D)
                    {
                        continue;
                    }

                    // Every 3D datum is listed, drawn or not, so a change of its latched state
                    // requests a refresh (UpdateDatumsApplicationStatus).
                    RenderedDatum3D datum3D = new RenderedDatum3D(inputs, results);
                    _Rendered3DDatums.Add(datum3D);
                    // A datum is skipped if its own ROI is switched off, or if it is unlatched
                    // while empty frames are not shown.
                    if (!inputs.ShowROI || (!results.LatchedState && !showEmptyFrames))
                    {
                        continue;
                    }

                    if (!results.LatchedState)
                    {
                        datum3D.SetClearSides();
                    }
                    else if (showBoxMaterial)
                    {
                        datum3D.SetCardboardSides();
                    }
                    else
                    {
                        datum3D.SetGreenSides();
                    }

                    // The box spans the ROI around its centre, and in Z the two thresholds, the
                    // same extent the editor shows as the Z anchor and height.
                    datum3D.MinimumX = inputs.ROI.CX - inputs.ROI.SizeX / 2;
                    // For example, CX 0 with SizeX 200 spans X from -100 to 100.
                    datum3D.MaximumX = inputs.ROI.CX + inputs.ROI.SizeX / 2;
                    datum3D.MinimumY = inputs.ROI.CY - inputs.ROI.SizeY / 2;
                    datum3D.MaximumY = inputs.ROI.CY + inputs.ROI.SizeY / 2;
                    datum3D.MinimumZ = inputs.LowerThreshold;
                    datum3D.MaximumZ = inputs.UpperThreshold;
                    datum3D.Render();
                    foreach (System.Windows.Media.Media3D.GeometryModel3D polyhedron in datum3D.ModelList)
                    {
                        _Model3DGroup.Children.Add(polyhedron);
                        _DatumsModel3DList.Add(polyhedron);
                    }
                }
                // Set even if no box was drawn, so later calls draw nothing until a refresh is
                // flagged or ROIs are switched off and on again.
                _Datums3DModelDisplayed = true;
                renderings++;
            }

            // Reached on every path except the missing-group return, so a refresh request is used
            // once.
            _Datums3DRefresh = false;
            return (renderings);
        }

        /// <summary>
        /// Empties both datum lists and resets both panels; the flag says whether the entries map
        /// is reset too. It drops the selection, hides the 2D annotations and removes every ROI
        /// overlay. A 3D refresh is flagged so the old boxes are removed on the next rendering
        /// pass.
        /// </summary>
        void ClearAllDatums(Boolean clearDatumEntriesMap)
        {
            _DatumInputs.Clear();
            _DatumResults.Clear();
            _DatumMapEntriesPanelUserControl.ResetAllEntries(clearDatumEntriesMap);
            _DatumLiveStatusPanelUserControl.ResetAllEntries();
            _SelectedRegisterBitIndex = -1;
            _SelectedDatumInputs = null;
            _SelectedDatumResults = null;
            _2DAnnotationMatrices.Clear();
            _Show2DAnnotations = false;
            _DatumInputsAdvancedSensorSpecificsStackPanel.Visibility = Visibility.Collapsed;
            foreach (DatumROIUserControl roi in _DatumROIs)
            {
                // Removing a newly made delegate works because delegates compare equal by target
                // and method. The overlay loses both handlers before it leaves the scroll area.
                roi.ROISelectedEvent -= new EventHandler<DatumROIUserControl.EventArgs>(OnDatumROISelectedEvent);
                roi.LocationChangedEvent -= new EventHandler<DatumROIUserControl.EventArgs>(OnDatumROILocationChangedEvent);
                _2DImageScrollArea.Children.Remove(roi);
            }
            _DatumROIs.Clear();
            _Datums3DRefresh = true;
            _DatumsResultsReceived = false;
        }
    }
}

/*
 * Attaches the main window's control event handlers in one pass after the window finishes
 * initializing, grouped by the panel each control belongs to. Small helpers attach the usual
 * handler sets for parameter edit boxes, parameter sliders and user edit fields. The teach-locate
 * and bin-fill variants add a KeyDown handler on top. Controls that have no field of their own,
 * such as the field-of-view boxes and sliders and the background-isolation teach buttons, are
 * found by a recursive logical-tree search and wired the same way. Many handlers are shared by
 * several controls, so a handler can only tell its controls apart through the sender argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using Color = System.Windows.Media.Color;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Windows.Threading;
using System.Collections;
using Microsoft.Win32;
using System.Windows.Shapes;
using MessageBox = System.Windows.MessageBox;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Calls the base first so the Initialized event still reaches its other listeners, then
        /// attaches every handler. Each += adds another subscription, so running
        /// ConnectLayoutEvents a second time would make every handler fire twice per event.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ConnectLayoutEvents();
        }

        /// <summary>
        /// Subscribes each control to its handlers, section by section. The same handler often
        /// serves many controls: OnUserEditFieldLostFocus, for example, is attached to dozens of
        /// boxes across the sections. A change to one shared handler therefore affects every
        /// control listed against it.
        /// </summary>
        private void ConnectLayoutEvents()
        {
            // These three are window-level events: Closing can cancel the close through its
            // CancelEventArgs, and KeyUp also receives key-ups bubbling from child controls.
            Drop += _MainWindow_Drop;
            Closing += Window_Closing;
            KeyUp += OnKeyUp;

            // Connection
            _ConnectionExpander.Collapsed += OnConnectionExpanderCollapsed;
            _ConnectionExpander.Expanded += OnConnectionExpanderExpanded;
            // OnSensorSelectorComboBoxSelectionChanged is also attached to the capture mode and
            // capture file type combo boxes in the calibration section, so it runs for three
            // different lists.
            _SensorSelectorComboBox.SelectionChanged += OnSensorSelectorComboBoxSelectionChanged;
            // The host address box gets only a LostFocus handler and no text filter, so any
            // characters can be typed into it.
            _HostIPAddressTextBox.LostFocus += OnUserEditFieldLostFocus;

            // Sensor settings
            _SensorSettingsExpander.Drop += OnDropUploadCapturedImages;
            // Both DropDownOpened and SelectionChanged are hooked, so the handlers run when the
            // list opens, before any choice is made, as well as after the choice.
            _TriggerModeComboBox.SelectionChanged += _TriggerModeComboBox_SelectionChanged;
            _TriggerModeComboBox.DropDownOpened += _TriggerModeComboBox_DropDownOpened;
            // Each numeric setting here is an edit box paired with a slider. The box gets the
            // focus, text-change and filtering handlers, and the slider gets the value-change and
            // drag-completed handlers.
            ConnectParameterEditBox(_TriggerDelayEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterSlider(_TriggerDelaySlider);
            // The FPS box is wired by hand rather than through ConnectParameterEditBox, so it has
            // its own LostFocus handler and no GotFocus or TextChanged handlers.
            _FPSEditBox.LostFocus += _FPSEditBox_LostFocus;
            _FPSEditBox.PreviewTextInput += IsUnsignedIntegerPreviewTextInput;
            _FPSEditBox.PreviewKeyDown += OnPreviewTextBoxInvalidNumerics;
            // Pasting does not pass through PreviewTextInput, so a pasting handler is the only way
            // to see pasted text. The same handler is reused for the lower and upper limit boxes
            // further down.
            DataObject.AddPastingHandler(_FPSEditBox, _FPSEditBox_Pasting);
            ConnectParameterEditBox(_IlluminationPowerPercentEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterSlider(_IlluminationPowerPercentSlider);
            // Click is raised by user clicks, not when IsChecked is set in code, so updating this
            // check box from code does not run the handler.
            _SensorTemporalFilteringCheckBox.Click += OnSensorTemporalFilteringCheckBoxClicked;
            ConnectUserEditField(_SensorTemporalFilteringTextBox, IsUnsignedIntegerPreviewTextInput);
            _FrameOutputModeComboBox.SelectionChanged += OnFrameOutputModeComboBoxSelectionChanged;
            // OutputModeComboBox_DropDownOpened is shared with the teach-locate mode combo box
            // below.
            _FrameOutputModeComboBox.DropDownOpened += OutputModeComboBox_DropDownOpened;
            _DiscreteOutputPolarityComboBox.SelectionChanged += OnDiscreteOutputPolarityComboBoxSelectionChanged;
            ConnectParameterSlider(_PitchDegreesSlider);
            // The angle boxes use the float filter, while most other numeric boxes here use the
            // unsigned integer filter.
            ConnectParameterEditBox(_PitchDegreesTextBox, IsFloatPreviewTextInput);
            ConnectParameterSlider(_RollDegreesSlider);
            ConnectParameterEditBox(_RollDegreesTextBox, IsFloatPreviewTextInput);
            ConnectParameterSlider(_YawDegreesSlider);
            ConnectParameterEditBox(_YawDegreesTextBox, IsFloatPreviewTextInput);

            // Teach locate
            _TeachLocateExpander.Expanded += OnTeachLocateExpanderExpanded;
            _TeachLocateExpander.Collapsed += OnTeachLocateExpanderCollapsed;
            // A text block acts as a clickable link here through its left-button-down event.
            _TeachLocateShowHideROITextBlock.MouseLeftButtonDown += OnTeachLocateShowHideROIMouseLeftButtonDown;
            _TeachLocateModeComboBox.SelectionChanged += OnTeachLocateModeComboBoxSelectionChanged;
            _TeachLocateModeComboBox.DropDownOpened += OutputModeComboBox_DropDownOpened;
            // The helpers take UIElement rather than TextBox, so controls named as text blocks can
            // be passed in as long as the events apply to them.
            ConnectTeachLocateField(_TeachLocateToleranceLengthXTextBox, IsUnsignedIntegerPreviewTextInput);
            ConnectTeachLocateField(_TeachLocateToleranceWidthYTextBox, IsUnsignedIntegerPreviewTextInput);
            ConnectTeachLocateField(_TeachLocateToleranceHeightZTextBlock, IsUnsignedIntegerPreviewTextInput);
            ConnectTeachLocateField(_TeachLocateToleranceYawAngleTextBox, IsFloatPreviewTextInput);
            // The margin fields use the signed filter, unlike the tolerance fields above.
            ConnectTeachLocateField(_TeachLocateLengthXMarginTextBox, IsSignedIntegerPreviewTextInput);
            ConnectTeachLocateField(_TeachLocateWidthYMarginTextBox, IsSignedIntegerPreviewTextInput);
            // This box gets GotFocus here in addition to the handlers that ConnectUserEditField
            // adds.
            _TeachLocateMaxDistanceTextBox.GotFocus += OnParameterEditBoxGotFocus;
            ConnectUserEditField(_TeachLocateMaxDistanceTextBox, IsUnsignedIntegerPreviewTextInput);

            // Bin fill
            _BinfillExpander.Expanded += OnBinfillExpanderExpanded;
            _BinfillExpander.Collapsed += OnBinfillExpanderCollapsed;
            // The bottom-centre coordinates accept signed input, while the dimensions and warning
            // fields below accept unsigned input only.
            ConnectBinFillField(_BinFillBottomCenterXTextBox, IsSignedIntegerPreviewTextInput);
            ConnectBinFillField(_BinFillBottomCenterYTextBox, IsSignedIntegerPreviewTextInput);
            ConnectBinFillField(_BinFillBottomCenterZTextBox, IsSignedIntegerPreviewTextInput);
            ConnectBinFillField(_BinFillLengthXTextBox, IsUnsignedIntegerPreviewTextInput);
            ConnectBinFillField(_BinFillWidthYTextBox, IsUnsignedIntegerPreviewTextInput);
            ConnectBinFillField(_BinFillHeightZTextBox, IsUnsignedIntegerPreviewTextInput);
            ConnectBinFillField(_BinFillWarningFillPercentTextBlock, IsUnsignedIntegerPreviewTextInput);
            ConnectBinFillField(_BinFillWarningPeakHeightTextBlock, IsUnsignedIntegerPreviewTextInput);
            _BinFillOutput1ComboBox.SelectionChanged += OnBinFillOutput1ControlComboBoxSelectionChanged;
            _BinFillOutput2ComboBox.SelectionChanged += OnBinFillOutput2ControlComboBoxSelectionChanged;
            // The result fields get the same bin-fill wiring as the input fields.
            ConnectBinFillField(_BinFillResultFillPercentTextBlock, IsUnsignedIntegerPreviewTextInput);
            ConnectBinFillField(_BinFillResultPeakHeightTextBlock, IsUnsignedIntegerPreviewTextInput);

            // Flow
            _FlowExpander.Expanded += OnFlowExpanderExpanded;
            _FlowExpander.Collapsed += OnFlowExpanderCollapsed;
            // Every flow input field uses the signed integer filter.
            ConnectUserEditField(_FlowInputBeltWidthTextBox, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputBeltSpeedTextBox, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputBeltScanSizeTextBox, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputContentMaximumHeightTextBox, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputSensorZHeightTextBox, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputSensorLateralOffsetTextBox, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputContentLoadPercentLimitTextBlock, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputContentPeakHeightTextBlock, IsSignedIntegerPreviewTextInput);
            _FlowInputOutput1ComboBox.SelectionChanged += OnFlowOutput1ControlComboBoxSelectionChanged;
            _FlowInputOutput2ComboBox.SelectionChanged += OnFlowOutput2ControlComboBoxSelectionChanged;
            _TeachMountingHeightButton.Click += OnTeachMountingHeightButtonClicked;
            ConnectUserEditField(_FlowInputMinimumStreakLengthTextBlock, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputMinimumStreakOverlapLengthTextBlock, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputHeightThresholdMMTextBlock, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputAmplitudeThresholdTextBlock, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputAmplitudeHeightOverrideTextBlock, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_FlowInputMinimumTouchingPointsTextBlock, IsSignedIntegerPreviewTextInput);
            _FlowInputSplitObjectsCheckBox.Click += OnFlowInputSplitObjectsCheckBoxClicked;
            _FlowInputProcessBlackObjectsCheckBox.Click += OnFlowInputProcessBlackObjectsCheckBoxClicked;
            _BackgroundSuppressionModeComboBox.SelectionChanged += _BackgroundSuppressionModeComboBox_SelectionChanged;
            _FlowRoiModeComboBox.SelectionChanged += _FlowRoiModeComboBox_SelectionChanged;
            // The flow data expander has its own expand and collapse handlers, separate from the
            // flow input expander.
            _FlowDataExpander.Expanded += OnFlowDataExpanderExpanded;
            _FlowDataExpander.Collapsed += OnFlowDataExpanderCollapsed;
            _FlowResultsUnitsComboBox.SelectionChanged += OnFlowResultsUnitsComboBoxSelectionChanged;
            _FlowResultsHistoryComboBox.SelectionChanged += OnFlowResultHistoryComboBoxSelectionChanged;

            // Datums
            _DatumsInputsExpander.Expanded += OnDatumsExpanderExpanded;
            _DatumsInputsExpander.Collapsed += OnDatumsExpanderCollapsed;
            // Export, import and synchronize are plain button clicks with no other wiring.
            _DatumsExportButton.Click += OnExportDatumsButtonClicked;
            _DatumsImportButton.Click += OnImportDatumsButtonClicked;
            _SynchronizeDatumsButton.Click += _OnSynchronizeDatumsButtonClicked;
            _DatumsSelectJumpsToImageCheckBox.Click += OnDatumsShowEmptyFramesCheckBoxClick;
            _DatumsShowEmptyFramesCheckBox.Click += OnDatumsShowEmptyFramesCheckBoxClick;
            _DatumsShowBoxMaterialCheckBox.Click += OnDatumsShowBoxMaterialCheckBoxClick;
            _TeachLowerPassingValueButton.Click += _OnTeachLowerPassingValueDatumButtonClicked;
            _TeachUpperPassingValueButton.Click += _OnTeachUpperPassingValueDatumButtonClicked;
            _DatumInputSensorTypeComboBox.SelectionChanged += OnDatumInputSensorTypeComboBoxChanged;
            // A rectangle over the anchor-point title is hit-tested to catch clicks on the title
            // area.
            _DatumInputsAnchorPointTitleHitTestRectangle.MouseLeftButtonDown += OnDatumInputAnchorPointHitTestRectangleLeftMouseDown;
            ConnectUserEditField(_DatumInputAnchorPointXTextBox, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_DatumInputAnchorPointYTextBox, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_DatumInputAnchorPointZTextBox, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_DatumInputROILengthXTextBox, IsUnsignedIntegerPreviewTextInput);
            ConnectUserEditField(_DatumInputROIWidthYTextBox, IsUnsignedIntegerPreviewTextInput);
            ConnectUserEditField(_DatumInputROIHeightZTextBox, IsUnsignedIntegerPreviewTextInput);
            _DatumInputIncludeInvalidsStateComboBox.SelectionChanged += OnDatumInputIncludeInvalidsComboBoxSelectionChanged;
            // The text ID box uses the ASCII filter and its own key-down handler instead of the
            // numeric ones.
            _DatumInputTextIDTextBox.LostFocus += OnUserEditFieldLostFocus;
            _DatumInputTextIDTextBox.PreviewTextInput += IsASCIIPreviewTextInput;
            _DatumInputTextIDTextBox.PreviewKeyDown += OnPreviewTextBoxInvalidASCII;
            _DatumInputImageSourceComboBox.SelectionChanged += OnDatumInputImageSourceComboBoxSelectionChanged;
            // Wired by hand with lost-focus and text filtering only; no PreviewKeyDown handler is
            // attached, unlike the upper-threshold box below.
            _DatumInputLowerThresholdTextBox.LostFocus += OnUserEditFieldLostFocus;
            _DatumInputLowerThresholdTextBox.PreviewTextInput += IsSignedIntegerPreviewTextInput;
            ConnectUserEditField(_DatumInputUpperThresholdTextBox, IsSignedIntegerPreviewTextInput);
            ConnectUserEditField(_DatumInputMinimumPassingValueTextBox, IsUnsignedIntegerPreviewTextInput);
            ConnectUserEditField(_DatumInputMaximumPassingValueTextBox, IsUnsignedIntegerPreviewTextInput);
            _DatumInputOutputLogicStateComboBox.SelectionChanged += OnDatumInputOutputControlComboBoxSelectionChanged;
            // The results expander reuses the inputs expander's handlers, so those handlers run
            // for either expander.
            _DatumsResultsExpander.Expanded += OnDatumsExpanderExpanded;
            _DatumsResultsExpander.Collapsed += OnDatumsExpanderCollapsed;

            // Communications and maintenance
            _DHCPCheckBox.Click += OnDHCPCheckBoxClicked;
            _IndustrialProtocolModeComboBox.SelectionChanged += _IndustrialProtocolModeComboBox_SelectionChanged;
            _IndustrialProtocolModeComboBox.DropDownOpened += _IndustrialProtocolModeComboBox_DropDownOpened;
            _IndustrialProtocolShowViewerTextBlock.MouseLeftButtonDown += OnMouseButtonDownShowIPLiveViewerTextBlock;
            _MIMConnectButton.Click += OnMIMConnectButtonClicked;
            // The command box reacts on KeyUp, after the key has already been applied to the text.
            _CommandInterfaceTXTextBox.KeyUp += OnCommandInterfaceTxTextBoxKeyUp;
            _CommandInterfaceTXButton.Click += OnCommandInterfaceTXButtonClicked;
            // A double click on a list entry runs a separate handler from the send button.
            _CommandInterfaceListBox.MouseDoubleClick += OnCommandInterfaceListBoxDoubleClicked;
            _CaptureInfoComboBox.SelectionChanged += OnCaptureInfoComboBoxSelectionChanged;

            // Cursor statistics and profiles
            _CursorStatistics2Expander.Expanded += OnCursorStatistics2ExpanderExpanded;
            _CursorStatistics2Expander.Collapsed += OnCursorStatistics2ExpanderCollapsed;
            ConnectUserEditField(_CursorProfileSamplesTextBox, IsUnsignedIntegerPreviewTextInput);
            // Unlike Click, Checked and Unchecked also fire when IsChecked is changed from code,
            // so setting this box programmatically runs these handlers.
            _CursorProfileAutoLimitsCheckBox.Checked += OnCursorProfileAutoLimitsCheckBoxChecked;
            _CursorProfileAutoLimitsCheckBox.Unchecked += OnCursorProfileAutoLimitsCheckBoxUnchecked;
            ConnectUserEditField(_CursorProfileMinimumTextBox, IsUnsignedIntegerPreviewTextInput);
            ConnectUserEditField(_CursorProfileMaximumTextBox, IsUnsignedIntegerPreviewTextInput);
            _LineProfileExpander.Expanded += OnLineProfileExpanderExpanded;
            _LineProfileExpander.Collapsed += OnLineProfileExpanderCollapsed;
            _ShowROIButton.Click += _ShowROIButton_Click;
            _ExportProfileButton.Click += _ExportProfileButton_Click;
            // Same Checked/Unchecked pattern as the cursor-profile auto-limits box, with the same
            // effect when IsChecked is set from code.
            _AutoRangeCheckBox.Checked += _AutoRangeCheckBox_Checked;
            _AutoRangeCheckBox.Unchecked += _AutoRangeCheckBox_Unchecked;
            ConnectUserEditField(_ProfileGraphDataMinTextBox, IsUnsignedIntegerPreviewTextInput);
            ConnectUserEditField(_ProfileGraphDataMaxTextBox, IsUnsignedIntegerPreviewTextInput);
            _ImageFiltersExpander.Expanded += OnImageFiltersExpanderExpanded;
            _ImageFiltersExpander.Collapsed += OnImageFiltersExpanderCollapsed;
            _TopographyExpander.Expanded += OnTopographyExpanderExpanded;
            _TopographyExpander.Collapsed += OnTopographyExpanderCollapsed;

            // Factory parameters
            _FactoryParametersExpander.Expanded += OnFactoryParametersExpanderExpaned;
            _FmodComboBox.SelectionChanged += _FmodComboBox_SelectionChanged;
            _FmodComboBox.DropDownOpened += _FmodComboBox_DropDownOpened;
            _DutyCycleComboBox.SelectionChanged += _DutyCycleComboBox_SelectionChanged;
            _DutyCycleComboBox.DropDownOpened += _DutyCycleComboBox_DropDownOpened;
            // The same edit box and slider pairing as in the sensor settings section.
            ConnectParameterEditBox(_IlluminationPreHeatEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterSlider(_IlluminationPreHeatSlider);
            ConnectParameterEditBox(_IlluminationPreMixEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterSlider(_IlluminationPreMixSlider);
            ConnectParameterEditBox(_IlluminationPOTEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterSlider(_IlluminationPOTSlider);
            ConnectParameterEditBox(_IlluminationDACEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterSlider(_IlluminationDACSlider);
            ConnectParameterEditBox(_IlluminationPowEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterSlider(_IlluminationPowerSlider);
            _VignetteRemovalCheckBox.Click += OnVignetteRemovalCheckBoxClicked;
            _DCSToAmpDistanceLUTCheckBox.Click += OnDCSToAmpDistanceLUTCheckBoxClicked;
            _UploadButton.Click += _UploadButton_Click;
            ConnectParameterEditBox(_LowerLimitEditBox, IsUnsignedIntegerPreviewTextInput);
            // The lower and upper limit boxes get the FPS pasting handler as well as the standard
            // edit-box wiring.
            DataObject.AddPastingHandler(_LowerLimitEditBox, _FPSEditBox_Pasting);
            ConnectParameterEditBox(_UpperLimitEditBox, IsUnsignedIntegerPreviewTextInput);
            DataObject.AddPastingHandler(_UpperLimitEditBox, _FPSEditBox_Pasting);
            _DCSModeComboBox.SelectionChanged += _DCSModeComboBox_SelectionChanged;
            _DCSModeComboBox.DropDownOpened += _DCSModeComboBox_DropDownOpened;
            _PhaseShiftComboBox.SelectionChanged += _PhaseShiftComboBox_SelectionChanged;
            _PhaseShiftComboBox.DropDownOpened += _PhaseShiftComboBox_DropDownOpened;
            ConnectParameterEditBox(_GainModeEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterSlider(_GainModeSlider);
            // The focal length and pixel pitch boxes use the float filter.
            ConnectParameterEditBox(_FocalLengthEditBox, IsFloatPreviewTextInput);
            ConnectParameterSlider(_FocalLengthSlider);
            ConnectParameterEditBox(_PixelPitchXEditBox, IsFloatPreviewTextInput);
            ConnectParameterSlider(_PixelPitchXSlider);
            ConnectParameterEditBox(_PixelPitchYEditBox, IsFloatPreviewTextInput);
            ConnectParameterSlider(_PixelPitchYSlider);
            // The field-of-view boxes and sliders are not wired one by one; every TextBox and
            // Slider found under the four panels is connected.
            foreach (StackPanel fovPanel in new[] { _FOVLeftPanel, _FOVWidthPanel, _FOVTopPanel, _FOVHeightPanel })
            {
                // FindLogicalDescendants walks the logical tree only, so controls created by
                // templates are not found. It yields lazily while the loop attaches handlers,
                // which leaves the tree unchanged.
                foreach (TextBox fovTextBox in FindLogicalDescendants<TextBox>(fovPanel))
                {
                    // These boxes get LostFocus, filtering and key handling, but no GotFocus or
                    // TextChanged.
                    fovTextBox.LostFocus += OnParameterEditBoxLostFocus;
                    fovTextBox.PreviewTextInput += IsUnsignedIntegerPreviewTextInput;
                    fovTextBox.PreviewKeyDown += OnPreviewTextBoxInvalidNumerics;
                }
                foreach (Slider fovSlider in FindLogicalDescendants<Slider>(fovPanel))
                {
                    // The field-of-view sliders get only the drag-completed handler, not
                    // ValueChanged. Keyboard moves and clicks on the track, which finish no thumb
                    // drag, are not reported through it.
                    fovSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, new System.Windows.Controls.Primitives.DragCompletedEventHandler(OnParameterSliderDragCompleted));
                }
            }
            _SaveFactorySettingsButton.Click += OnSaveFactorySettingsButtonClicked;

            // Focus assist and boresight
            _FocusAssistExpander.Expanded += OnFocusAreaExpanderExpanded;
            _FocusAssistExpander.Collapsed += OnFocusAreaExpanderCollapsed;
            _FocusAssistSelectorComboBox.SelectionChanged += OnFocusAssistSelectorComboBoxSelectionChanged;
            _FocusDistanceTextBox.LostFocus += OnUserEditFieldLostFocus;
            _FocusLensIDTextBox.LostFocus += OnUserEditFieldLostFocus;
            _FocusMountIDTextBox.LostFocus += OnUserEditFieldLostFocus;
            _FocusAreaWidthTextBox.LostFocus += OnUserEditFieldLostFocus;
            _FocusAreaHeightTextBox.LostFocus += OnUserEditFieldLostFocus;
            _FocusAreaStepSizeTextBox.LostFocus += OnUserEditFieldLostFocus;
            _SaveFocusImageButton.Click += OnSaveFocusImageButtonClicked;
            _BoresightExpander.Expanded += OnBoresightExpanderExpanded;
            _BoresightExpander.Collapsed += OnBoresightExpanderCollapsed;
            _BoresightULCenterXTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightULCenterYTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightURCenterXTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightURCenterYTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightLLCenterXTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightLLCenterYTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightLRCenterXTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightLRCenterYTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightROIWidthTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightROIHeightTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightMinimumValueTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightMaximumValueTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightMinimumAreaTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BoresightMaximumAreaTextBox.LostFocus += OnUserEditFieldLostFocus;

            // Calibration
            _CaptureModeComboBox.SelectionChanged += OnSensorSelectorComboBoxSelectionChanged;
            _CaptureFileTypeComboBox.SelectionChanged += OnSensorSelectorComboBoxSelectionChanged;
            // Capture settings use Click, so the handlers run only on user action.
            _CaptureMultipleIntegrationsCheckBox.Click += OnCaptureMultipleSamplesCheckBoxClicked;
            _CaptureOutputPathSearchButton.Click += OnCaptureSearchPathButtonClicked;
            _StartCalibrationButton.Click += OnStartCalibrationButtonClicked;
            _TemperatureProfilingExpander.Expanded += OnTemperatureProfilingExpanderExpanded;
            _TemperatureProfilingExpander.Collapsed += OnTemperatureProfilingExpanderCollapsed;
            // The temperature profile fields, like the focus fields, are unfiltered and handled on
            // losing focus.
            _TemperatureProfileTimeTextBox.LostFocus += OnUserEditFieldLostFocus;
            _TemperatureProfileMinimumTextBox.LostFocus += OnUserEditFieldLostFocus;
            _TemperatureProfileMaximumTextBox.LostFocus += OnUserEditFieldLostFocus;

            // Advanced pipeline
            _PipelineComputeCheckBox.Click += OnPipelineComputeCheckBoxClicked;
            _PipelineUseCaptureValuesCheckBox.Click += OnPipelineUseCaptureValuesCheckBoxClicked;
            _FilteredAmplitudeMinimumTextBox.LostFocus += OnUserEditFieldLostFocus;
            _FilteredAmplitudeMaximumTextBox.LostFocus += OnUserEditFieldLostFocus;
            _FilteredDistanceMinimumTextBox.LostFocus += OnUserEditFieldLostFocus;
            _FilteredDistanceMaximumTextBox.LostFocus += OnUserEditFieldLostFocus;
            _FilteredZMinimumTextBox.LostFocus += OnUserEditFieldLostFocus;
            _FilteredZMaximumTextBox.LostFocus += OnUserEditFieldLostFocus;
            _DistanceCompensationCheckBox.Click += OnDistanceCompensationCheckBoxClicked;
            _EdgeRemovalCheckBox.Click += OnEdgeRemovalCheckBoxClicked;
            _SpatialFilterCheckBox.Click += OnSpatialFilterCheckBoxClicked;
            _AmplitudeCorrectionCheckBox.Click += OnAmplitudeCorrectionCheckBoxClicked;
            // The re-run button is wired separately from the check boxes, so changing a check box
            // does not involve this handler.
            _ReRunPipelineButton.Click += OnReRunPipelineButtonClicked;

            // Surface analysis
            _SurfaceAnalysisControlsExpander.Expanded += OnSurfaceAnalysisExpanderExpanded;
            _SurfaceAnalysisControlsExpander.Collapsed += OnSurfaceAnalysisExpanderCollapsed;
            // These surface target boxes use the full parameter edit-box wiring with the unsigned
            // filter.
            ConnectParameterEditBox(_SurfaceTargetValueEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterEditBox(_SurfaceTargetExteriorBorderEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterEditBox(_SurfaceTargetExteriorToleranceEditBox, IsUnsignedIntegerPreviewTextInput);
            ConnectParameterEditBox(_SurfaceTargetInteriorToleranceEditBox, IsUnsignedIntegerPreviewTextInput);
            // The slope and invalids tolerance boxes are wired by hand with focus and text-change
            // handlers only; no PreviewTextInput or PreviewKeyDown handler is attached.
            _SurfaceTargetSlopeToleranceEditBox.GotFocus += OnParameterEditBoxGotFocus;
            _SurfaceTargetSlopeToleranceEditBox.TextChanged += OnParameterEditBoxChanged;
            _SurfaceTargetSlopeToleranceEditBox.LostFocus += OnParameterEditBoxLostFocus;
            ConnectParameterEditBox(_SurfaceTargetStepToleranceEditBox, IsUnsignedIntegerPreviewTextInput);
            _SurfaceTargetInvalidsToleranceEditBox.GotFocus += OnParameterEditBoxGotFocus;
            _SurfaceTargetInvalidsToleranceEditBox.TextChanged += OnParameterEditBoxChanged;
            _SurfaceTargetInvalidsToleranceEditBox.LostFocus += OnParameterEditBoxLostFocus;

            // Background isolation
            _TeachDataSourceComboBox.SelectionChanged += OnTeachDataSourceComboBoxSelectionChanged;
            _TemporalFilterDepthTextBox.LostFocus += OnUserEditFieldLostFocus;
            _ObjectSizeCutoffTextBox.LostFocus += OnUserEditFieldLostFocus;
            _BackgroundDistanceThresholdTextBox.LostFocus += OnUserEditFieldLostFocus;
            // Every Button in the logical tree under this group shares one click handler, so a
            // button added there later in the XAML is picked up without code changes. Only buttons
            // present at this point are connected.
            foreach (Button teachButton in FindLogicalDescendants<Button>(_BackgroundIsolationExpanderGroup))
            {
                teachButton.Click += OnTeachButtonClicked;
            }

            // Image views
            _SourceSelectionComboBox.SelectionChanged += OnSourceControlComboBoxSelectionChanged;
            // The same wheel handler is attached to both the 3D container grid and the viewport.
            _3DContainerGrid.PreviewMouseWheel += _VolumeViewPort_PreviewMouseWheel;
            _3DContainerGrid.MouseLeftButtonDown += _3DContainerGrid_MouseLeftButtonDown;
            _3DContainerGrid.MouseLeftButtonUp += _3DContainerGrid_MouseLeftButtonUp;
            _3DContainerGrid.MouseMove += _3DContainerGrid_MouseMove;
            _3DContainerGrid.MouseRightButtonDown += _3DContainerGrid_MouseRightButtonDown;
            _3DContainerGrid.MouseRightButtonUp += _3DContainerGrid_MouseRightButtonUp;
            _VolumeViewPort.PreviewMouseWheel += _VolumeViewPort_PreviewMouseWheel;
            // Scrolling the 2D scroll viewer runs the scroll-changed handler, and the wheel is
            // intercepted in the preview phase.
            _2DImageScrollViewer.ScrollChanged += _DistanceImageScrollViewer_ScrollChanged;
            _2DImageScrollViewer.PreviewMouseWheel += _DistanceImageView_PreviewMouseWheel;
            // The image and annotation layers get identical mouse handlers, so input behaves the
            // same whichever layer receives it. A left click raises both MouseDown and
            // MouseLeftButtonDown, so two of these handlers run for it.
            foreach (UIElement imageLayer in new UIElement[] { _2DImageView, _2DAnnotationView })
            {
                imageLayer.MouseDown += OnDistanceImageMouseDown;
                imageLayer.MouseLeftButtonDown += _2DImageView_MouseLeftButtonDown;
                imageLayer.MouseLeftButtonUp += _2DImageView_MouseLeftButtonUp;
                imageLayer.MouseMove += _2DImageView_MouseMove;
                imageLayer.MouseRightButtonUp += _2DImageView_MouseRightButtonUp;
            }
            // Both of these are single events with no paired handlers.
            _CalibrationResumeButton.Click += OnCalibrationConfirmButtonClick;
            _ExitFullScreenHitTestRectangle.MouseLeftButtonDown += OnExitFullScreenHitTestRectangleMouseLeftButtonDown;
        }

        /// <summary>
        /// Attaches the five handlers a parameter edit box needs, with the text filter passed in by
        /// the caller. TextChanged is also raised when Text is set from code, so filling the box
        /// programmatically runs OnParameterEditBoxChanged.
        /// </summary>
        private void ConnectParameterEditBox(TextBox editBox, TextCompositionEventHandler previewTextInput)
        {
            editBox.GotFocus += OnParameterEditBoxGotFocus;
            editBox.TextChanged += OnParameterEditBoxChanged;
            editBox.LostFocus += OnParameterEditBoxLostFocus;
            editBox.PreviewTextInput += previewTextInput;
            editBox.PreviewKeyDown += OnPreviewTextBoxInvalidNumerics;
        }

        /// <summary>
        /// ValueChanged fires on every step while dragging and on programmatic value changes.
        /// DragCompleted comes from the Thumb inside the slider's template and fires once when a
        /// drag ends. It is a routed event rather than an event of Slider, so it is attached with
        /// AddHandler and caught as it bubbles up to the slider.
        /// </summary>
        private void ConnectParameterSlider(Slider slider)
        {
            slider.ValueChanged += OnParameterSliderValueChanged;
            slider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, new System.Windows.Controls.Primitives.DragCompletedEventHandler(OnParameterSliderDragCompleted));
        }

        /// <summary>
        /// All three events belong to UIElement, so this works for any element. PreviewTextInput
        /// sees typed characters before the box inserts them, and PreviewKeyDown can see keys that
        /// PreviewTextInput never reports, such as Space in a TextBox.
        /// </summary>
        private void ConnectUserEditField(UIElement field, TextCompositionEventHandler previewTextInput)
        {
            field.LostFocus += OnUserEditFieldLostFocus;
            field.PreviewTextInput += previewTextInput;
            field.PreviewKeyDown += OnPreviewTextBoxInvalidNumerics;
        }

        /// <summary>
        /// Adds a KeyDown handler after the usual edit-field wiring. KeyDown follows
        /// PreviewKeyDown, so if OnPreviewTextBoxInvalidNumerics marks a key handled, this handler
        /// does not run for that key.
        /// </summary>
        private void ConnectTeachLocateField(UIElement field, TextCompositionEventHandler previewTextInput)
        {
            ConnectUserEditField(field, previewTextInput);
            field.KeyDown += OnTeachLocateTextBoxKeyUpEvent;
        }

        /// <summary>
        /// Same as the teach-locate variant, except that the KeyDown handler belongs to bin fill;
        /// the same rule about keys marked handled in the preview stage applies.
        /// </summary>
        private void ConnectBinFillField(UIElement field, TextCompositionEventHandler previewTextInput)
        {
            ConnectUserEditField(field, previewTextInput);
            field.KeyDown += OnBinFillTextBoxKeyUpEvent;
        }

        /// <summary>
        /// Lazily yields every descendant of type T below parent in depth-first pre-order; parent
        /// itself is never yielded. For a panel holding a Grid that holds two TextBoxes, asking for
        /// TextBox yields the two boxes in their declared order.
        /// </summary>
        private static IEnumerable<T> FindLogicalDescendants<T>(DependencyObject parent) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                // Logical children can be plain objects such as string content, which are skipped
                // because they cannot have logical children of their own.
                DependencyObject element = child as DependencyObject;
                if (element == null)
                {
                    continue;
                }
                // A matching element is still searched, so a T nested inside another T is also
                // returned.
                if (element is T)
                {
                    yield return (T)element;
                }
                // Each level adds a nested iterator, so an element d levels down is passed up
                // through d iterators.
                foreach (T descendant in FindLogicalDescendants<T>(element))
                {
                    yield return descendant;
                }
            }
        }
    }
}

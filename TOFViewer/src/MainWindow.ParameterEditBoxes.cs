/*
 * Handles edits to the window's parameter boxes and the opening and closing of its expanders. On
 * losing focus, a box bound to a CInputData pushes its text into that object and sends it to the
 * sensor. Any other box is handled only when the focus-change flag is set and the selected sensor
 * matches one name. Surface-target boxes are clamped to a range and the capture is redrawn. Sensor
 * boxes then copy their number into the matching slider and send it, but only over a connected
 * command port. The expander handlers show or hide the factory-parameter and sensor-discovery
 * panels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Diagnostics;  // For debug.writeline
using TOF3DLibrary;
using System.Windows.Markup;

namespace TOFViewer
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Has two paths. A box bound to a CInputData is handled at once and returns. Any other box
    /// falls through a series of checks, the surface-target clamps, then at most one branch of the
    /// sensor chain. Every early return skips the focus reset at the end.
    /// </summary>
    private void OnParameterEditBoxLostFocus(object sender, RoutedEventArgs e)
    {
      // Save any changes to the editbox that have lost focus; particularly for camera CCFG register updates
      TextBox editBox = sender as TextBox;
      CInputData inputData = editBox.DataContext as CInputData;
      if (inputData != null)
      {
        // The source is updated before SendToSensor is called, so the bound CInputData already
        // holds the typed text rather than the previous value.
        BindingExpression expression = editBox.GetBindingExpression(TextBox.TextProperty);
        expression.UpdateSource();

        inputData.SendToSensor();
        return;
      }
      // When the focus-change flag is clear, the box is not processed further; only the
      // focused-control reference is cleared.
      if (!_FocusedControlChanged)
      {
        _FocusedControl = null;
        _FocusedControlChanged = false;
        return;
      }


      string selectionText = "";
      // The selected item's text is read through Helpers.Invoke and written back through the
      // captured local. If the item's Content is not a string, selectionText becomes null and the
      // name test below returns.
      Helpers.Invoke(() =>

         {
           selectionText = (_SensorSelectorComboBox.SelectedItem as ListBoxItem).Content as string;
         });


      if (!(sender is TextBox)) return;

      // Special routing for sensor editboxes, which are only updated on lost focus
      string newValue = (sender as TextBox).Text;

      if (newValue.Length <= 0) return;   // Avoid issues with blank inputs

      // Everything below runs only for the sensor whose name is tested on this line.
      if (selectionText != "Banner Sensor") return;

      // Text that is not a number, or lies outside the whole-number range, stops here too, before
      // any Convert or Parse call below can throw.
      double number;
      if (!double.TryParse(newValue, out number) || Math.Abs(number) > int.MaxValue) return;

      // Check their value ranges and adjust if needed
      if (sender == _SurfaceTargetValueEditBox)
      {
        // Range is 100 to 7000. For example, "50" is rewritten as "100" and "9000" as "7000".
        // The clamped d is not passed on; only the box text is rewritten before the redraw.
        int d = (Convert.ToInt32(newValue));
        if (d < 100)
        {
          d = 100;
          _SurfaceTargetValueEditBox.Text = d.ToString();
        }
        else if (d > 7000)
        {
          d = 7000;
          _SurfaceTargetValueEditBox.Text = d.ToString();
        }
        ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
      }

      // Range is 0 to 50. For example, "-3" is rewritten as "0" and "80" as "50", then the capture
      // is redrawn.
      if (sender == _SurfaceTargetExteriorBorderEditBox)
      {
        int d = (Convert.ToInt32(newValue));
        if (d < 0)
        {
          d = 0;
          _SurfaceTargetExteriorBorderEditBox.Text = d.ToString();
        }
        else if (d > 50)
        {
          d = 50;
          _SurfaceTargetExteriorBorderEditBox.Text = d.ToString();
        }
        ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);

      }

      // Read as a double, so fractional text is accepted here. A value such as "0.5" is rewritten
      // as "1".
      if (sender == _SurfaceTargetInvalidsToleranceEditBox)
      {
        double d = (Convert.ToDouble(newValue));
        if (d < 1.0)
        {
          d = 1;
          _SurfaceTargetInvalidsToleranceEditBox.Text = d.ToString();
        }
        else if (d > 1000000)
        {
          d = 1000;
          _SurfaceTargetInvalidsToleranceEditBox.Text = d.ToString();
        }
        ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
      }

      // Range is 1 to 1000. For example, "0" becomes "1" and "1500" becomes "1000".
      if (sender == _SurfaceTargetInteriorToleranceEditBox)
      {
        int d = (Convert.ToInt32(newValue));
        if (d < 1)
        {
          d = 1;
          _SurfaceTargetInteriorToleranceEditBox.Text = d.ToString();
        }
        else if (d > 1000)
        {
          d = 1000;
          _SurfaceTargetInteriorToleranceEditBox.Text = d.ToString();
        }
        ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);

      }
      // Same 1 to 1000 range as the interior tolerance, with its own box.
      if (sender == _SurfaceTargetExteriorToleranceEditBox)
      {
        int d = (Convert.ToInt32(newValue));
        if (d < 1)
        {
          d = 1;
          _SurfaceTargetExteriorToleranceEditBox.Text = d.ToString();
        }
        else if (d > 1000)
        {
          d = 1000;
          _SurfaceTargetExteriorToleranceEditBox.Text = d.ToString();
        }
        ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);

      }
      if (sender == _SurfaceTargetSlopeToleranceEditBox)
      {
        double d = (Convert.ToDouble(newValue));
        // Read as a double. A negative entry such as "-2" is rewritten as "0.01".
        if (d < 0)
        {
          d = 0.01;
          _SurfaceTargetSlopeToleranceEditBox.Text = d.ToString();
        }
        else if (d > 10)
        {
          d = 60.0;
          _SurfaceTargetSlopeToleranceEditBox.Text = d.ToString();
        }
        ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);

      }


      // The upper bound comes from COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES, so changing that
      // constant also changes the largest step tolerance accepted here.
      if (sender == _SurfaceTargetStepToleranceEditBox)
      {
        int d = (Convert.ToInt32(newValue));
        if (d < 1)
        {
          d = 1;
          _SurfaceTargetStepToleranceEditBox.Text = d.ToString();
        }
        else if (d > COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES)
        {
          d = COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES;
          _SurfaceTargetStepToleranceEditBox.Text = d.ToString();
        }

        ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);

      }

      if ((_SensorCommandPort == null)) return;
      // For the sensor, safeguard against a dead connection
      if (!(_bannerCommandPort.IsConnected)) return;

      // Only one branch of this chain runs. Each branch converts the box text, stores it in the
      // paired slider, and then calls the paired Send method, so the slider holds the new value
      // before the send.
      if (sender == _TriggerDelayEditBox)
      {
        _TriggerDelaySlider.Value = Convert.ToInt32(_TriggerDelayEditBox.Text);
        SendTriggerDelay();
        // The trigger delay alone also refreshes the trigger-dependent controls after sending.
        UpdateTriggerSpecificControls();
      }
      else if (sender == _IlluminationPowerPercentSlider)
      {
        _IlluminationPowerPercentSlider.Value = Convert.ToInt32(_IlluminationPowerPercentEditBox.Text); SendIntegrationTime();
      }

      else if (sender == _IlluminationPowerPercentEditBox)
      {
        _IlluminationPowerPercentSlider.Value = Convert.ToInt32(_IlluminationPowerPercentEditBox.Text); SendIntegrationTime();
      }

      else if (sender == _IlluminationPreHeatEditBox)
      {
        _IlluminationPreHeatSlider.Value = Convert.ToInt32(_IlluminationPreHeatEditBox.Text);
        SendIlluminationPreHeat();
      }

      else if (sender == _IlluminationPreMixEditBox)
      {
        _IlluminationPreMixSlider.Value = Convert.ToInt32(_IlluminationPreMixEditBox.Text); SendIlluminationPreMix();
      }

      else if (sender == _IlluminationPowEditBox)
      {
        _IlluminationPowerSlider.Value = Convert.ToInt32(_IlluminationPowEditBox.Text); SendIlluminationPower();
      }
      else if (sender == _IlluminationPOTEditBox)
      {
        _IlluminationPOTSlider.Value = Convert.ToInt32(_IlluminationPOTEditBox.Text); SendIlluminationPOT();
      }
      else if (sender == _IlluminationDACEditBox)
      {
        _IlluminationDACSlider.Value = Convert.ToInt32(_IlluminationDACEditBox.Text); SendIlluminationDAC();
      }
      else if (sender == _PitchDegreesTextBox)
      {
        // The angle boxes convert to double, so fractional degrees reach the slider. The integer
        // boxes above take whole numbers only.
        _PitchDegreesSlider.Value = Convert.ToDouble(_PitchDegreesTextBox.Text); SendPitchDegrees();
      }
      else if (sender == _RollDegreesTextBox)
      {
        _RollDegreesSlider.Value = Convert.ToDouble(_RollDegreesTextBox.Text); SendRollDegrees();
      }
      else if (sender == _YawDegreesTextBox)
      {
        _YawDegreesSlider.Value = Convert.ToDouble(_YawDegreesTextBox.Text); SendYawDegrees();
      }
      else if (sender == _UpperLimitEditBox)
      {
        // The limit boxes have no slider. The parsed number goes straight to the command port
        // after the last-response box is cleared, so any reply shown there belongs to this
        // request.
        int d = int.Parse(newValue);
        _LastResponseEditBox.Text = "";
        _bannerCommandPort.SetUpperLimit(d);

      }
      else if (sender == _LowerLimitEditBox)
      {
        int d = int.Parse(newValue);
        _LastResponseEditBox.Text = "";
        _bannerCommandPort.SetLowerLimit(d);
      }

      else if (sender == _GainModeEditBox)
      {
        _GainModeSlider.Value = Convert.ToInt32(_GainModeEditBox.Text);
        SendGainMode();
      }

      else if (sender == _FocalLengthEditBox)
      {
        _FocalLengthSlider.Value = Convert.ToDouble(_FocalLengthEditBox.Text); SendFocalLength();
      }
      else if (sender == _PixelPitchXEditBox)
      {
        _PixelPitchXSlider.Value = Convert.ToDouble(_PixelPitchXEditBox.Text); SendPixelPitchX();
      }
      else if (sender == _PixelPitchYEditBox)
      {
        _PixelPitchYSlider.Value = Convert.ToDouble(_PixelPitchYEditBox.Text);
        SendPixelPitchY();
      }
      // Clears focus tracking only when the handler reaches the end, so the next lost-focus event
      // starts from a cleared state.
      _FocusedControl = null;
      _FocusedControlChanged = false;
    }

    /// <summary>
    /// Decides whether the factory-parameter expander may stay open once the user expands it.
    /// </summary>
    private void OnFactoryParametersExpanderExpaned(object sender, RoutedEventArgs e)
    {
      bool ret = false;

      // A Melexis sensor has no factory parameters to load. Otherwise the expander stays open only
      // when the load returns true. A failed load collapses it again.
      ret = (_SensorCapturePort is MelexisCapturePort) || AutoLoadFactoryParameters();

      // Assigning false here closes the expander the user has just opened.
      _FactoryParametersExpander.IsExpanded = ret;
    }

    /// <summary>
    /// Hides the discovery control together with the connection expander. The null check covers a
    /// control that has not been created.
    /// </summary>
    private void OnConnectionExpanderCollapsed(object sender, RoutedEventArgs e)
    {
      if (_SensorDiscoveryUserControl != null)
      {
        _SensorDiscoveryUserControl.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    private void OnConnectionExpanderExpanded(object sender, RoutedEventArgs e)
    {
      // The expander alone is not enough: the control reappears only while
      // _SensorDiscoveryUserControlAllowed is true, otherwise it stays hidden.
      if ((_SensorDiscoveryUserControl != null) && (_SensorDiscoveryUserControlAllowed == true))
      {
        _SensorDiscoveryUserControl.Visibility = System.Windows.Visibility.Visible;
      }
    }
  }
}

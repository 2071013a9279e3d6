/*
 * Draws a camera whose illumination and body shapes are fully opaque when selected and dimmed to
 * 0.6 opacity when not. The toggle method and the property setter both change the flag and then
 * call ShowSelectionState to redraw.
 */
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
  public partial class ShowCameraUserControl : UserControl
  {
    private bool _SelectionState = false;

    private void ShowSelectionState()
    {
      if (this._SelectionState == true)
      {
        this._CameraIlluminationPolygon.Opacity = 1;
        this._CameraBodyRectangle.Opacity = 1;
      }
      else
      {
        this._CameraIlluminationPolygon.Opacity = 0.6;
        this._CameraBodyRectangle.Opacity = 0.6;
      }
    }

    public ShowCameraUserControl()
    {
      this.InitializeComponent();
      // Applies the unselected look at start, since the flag begins false.
      this.ShowSelectionState();
    }

    /// <summary>
    /// Flips the selection flag and redraws in one call.
    /// </summary>
    public void AdvanceSelectionState()
    {
      if (this._SelectionState == true)
      {
        this._SelectionState = false;
      }
      else
      {
        this._SelectionState = true;
      }

      this.ShowSelectionState();
    }

    public bool SelectionState
    {
      set
      {
        //Set the selection states here so it isn't constantly going through the state check over and over
        if (this._SelectionState != value)
        {
          this._SelectionState = value;
          this.ShowSelectionState();
        }
      }

      get
      {
        return this._SelectionState;
      }
    }
  }
}

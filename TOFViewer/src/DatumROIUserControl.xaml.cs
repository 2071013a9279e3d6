using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TOFViewer
{
   /// <summary>
   /// Interaction logic for DatumROIUserControl.xaml
   /// </summary>
   public partial class DatumROIUserControl : UserControl
   {
      // This event is fired when the user wants to change the currently selected datum.  The event wants to notify
      // any and all listeners that a datum is being selected or it is trying to notify any and all listeners that
      // the user is simply clicking on the currently selected datum and nothing needs to change.
      public event System.EventHandler<EventArgs> ROISelectedEvent;
      // This event is fired when the case where the user has chooosen to drag this region of interest to a different location in the sensor field of view.
      public event System.EventHandler<EventArgs> LocationChangedEvent;

      private static System.Windows.Media.SolidColorBrush PASSING_GREEN_BRUSH = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
      private static System.Windows.Media.SolidColorBrush FAILING_RED_BRUSH = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightPink);

      private DatumInputs _Inputs = null;
      private DatumResults _Results = null;
      // The following fields are used during mouse drag operations the represent the change is X and Y location.
      private Point _MouseDragStartPoint = new Point();
      private Point _MouseDragEndPoint = new Point();
      private int _MouseDragDX = 0;
      private int _MouseDragDY = 0;
      private UIElement _MouseDragElement = null;
      private UIElement _Parent = null;


      /// <summary>
      /// Initializes the static brushes of the <see cref="DatumROIUserControl"/> class.
      /// </summary>
      static DatumROIUserControl()
      {
         // Both brushes are built from this one Color value, which is changed between uses. Color
         // is a struct, so each brush keeps the value it had at construction.
         System.Windows.Media.Color newColor = new System.Windows.Media.Color();

         newColor.A = 255;
         newColor.R = 0;
         newColor.G = 255;
         newColor.B = 0;
         PASSING_GREEN_BRUSH = new System.Windows.Media.SolidColorBrush(newColor);
         // Frozen because every instance uses this same brush object as its title background. A
         // frozen brush cannot be changed afterwards.
         PASSING_GREEN_BRUSH.Freeze();

         newColor.A = 255;
         newColor.R = 255;
         newColor.G = 0;
         newColor.B = 0;
         FAILING_RED_BRUSH = new System.Windows.Media.SolidColorBrush(newColor);
         FAILING_RED_BRUSH.Freeze();
      }


      /// <summary>
      /// Initializes a new instance of the <see cref="DatumROIUserControl"/> class.
      /// </summary>
      /// <param name="parent">Parent element that this control will be added to.</param>
      public DatumROIUserControl(System.Windows.UIElement parent)
      {
         InitializeComponent();

         // Drag positions are measured relative to this parent rather than to the control itself,
         // because the control's own Margin moves while it is dragged.
         _Parent = parent;
      }

    
      /// <summary>
      /// Method sets the location to the passed value.
      /// </summary>
      /// <param name="inputs">Datum definitions.</param>
      /// <param name="results">Datum results.</param>
      public void SetLocation(DatumInputs inputs, DatumResults results)
      {
         _Inputs = inputs;
         _Results = results;
         
         // Left and Top alignment make the Margin an offset from the parent's top-left corner, so
         // the margin values below place the region directly.
         this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
         this.VerticalAlignment = System.Windows.VerticalAlignment.Top;

         // D02 pads the bit index to two digits, e.g. 7 shows as 07.
         _TitleTextBlock.Text = string.Format("{0:D02}", inputs.RegisterBitIndex);

         double myWidth = ActualWidth;
         double myHeight = ActualHeight;

         if (inputs.ROI.Type == ROIType.Rectangle2D)
         {
            // For a rectangle, CX and CY are the centre, and SizeX and SizeY are the full size.
            _ParentRectanglesGrid.Width = inputs.ROI.SizeX;
            _ParentRectanglesGrid.Height = inputs.ROI.SizeY;

            _ExteriorRectangle.Visibility = Visibility.Visible;
            _ExteriorElipse.Visibility = Visibility.Hidden;

            // Halving is integer division: CX 100 with SizeX 41 gives a left offset of 80, so odd
            // sizes sit half a pixel left of centre.
            this.Margin = new Thickness(inputs.ROI.CX - inputs.ROI.SizeX / 2, inputs.ROI.CY - inputs.ROI.SizeY / 2, 0, 0);
         }
         else if (inputs.ROI.Type == ROIType.Circle2D)
         {
            // For a circle, SizeX is the radius and SizeY is not used. The diameter includes the
            // centre pixel, e.g. radius 10 gives 21 pixels across.
            _ParentRectanglesGrid.Width = 2 * inputs.ROI.SizeX + 1;
            _ParentRectanglesGrid.Height = 2 * inputs.ROI.SizeX + 1;

            _ExteriorRectangle.Visibility = Visibility.Hidden;
            _ExteriorElipse.Visibility = Visibility.Visible;

            this.Margin = new Thickness(inputs.ROI.CX - inputs.ROI.SizeX, inputs.ROI.CY - inputs.ROI.SizeX, 0, 0);

         }
      }


      /// <summary>
      /// Method sets the location to the value already provided in the prior SetLocation() call.
      /// </summary>
      public void UpdateLocation()
      {
         // Does nothing until SetLocation has stored both inputs and results. After that it
         // re-reads the ROI from the stored inputs, so a committed drag shows up here.
         if (_Inputs == null || _Results == null)
            return;
         
         this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
         this.VerticalAlignment = System.Windows.VerticalAlignment.Top;

         _TitleTextBlock.Text = string.Format("{0:D02}", _Inputs.RegisterBitIndex);

         double myWidth = ActualWidth;
         double myHeight = ActualHeight;

         if (_Inputs.ROI.Type == ROIType.Rectangle2D)
         {
            _ParentRectanglesGrid.Width = _Inputs.ROI.SizeX;
            _ParentRectanglesGrid.Height = _Inputs.ROI.SizeY;

            _ExteriorRectangle.Visibility = Visibility.Visible;
            _ExteriorElipse.Visibility = Visibility.Hidden;

            this.Margin = new Thickness(_Inputs.ROI.CX - _Inputs.ROI.SizeX / 2, _Inputs.ROI.CY - _Inputs.ROI.SizeY / 2, 0, 0);
         }
         else if (_Inputs.ROI.Type == ROIType.Circle2D)
         {
            _ParentRectanglesGrid.Width = 2 * _Inputs.ROI.SizeX + 1;
            _ParentRectanglesGrid.Height = 2 * _Inputs.ROI.SizeX + 1;

            _ExteriorRectangle.Visibility = Visibility.Hidden;
            _ExteriorElipse.Visibility = Visibility.Visible;

            this.Margin = new Thickness(_Inputs.ROI.CX - _Inputs.ROI.SizeX, _Inputs.ROI.CY - _Inputs.ROI.SizeX, 0, 0);
         }
      }


      /// <summary>
      /// Method that updates the background color of the title based on the success / failure state of the datum.
      /// This should be called during each update of the TOF process after the datums metric has been computed.
      /// </summary>
      public void UpdateState()
      {
         Boolean passingState = false;

         // With no results, the title shows as failing.
         if (_Results != null)
            passingState = _Results.LatchedState;
         
         // Set pass / fail coloration accordingly.
         if (passingState == true)
            _TitleBorder.Background = DatumROIUserControl.PASSING_GREEN_BRUSH;
         else
            _TitleBorder.Background = DatumROIUserControl.FAILING_RED_BRUSH;
      }
      
      
      /// <summary>
      /// Method returns reference to DatumInputs class for this user control.
      /// </summary>
      public DatumInputs Inputs
      {
         get { return _Inputs; }
      }

      /// <summary>
      /// Inside this control, this nested class hides System.EventArgs, so both events above carry
      /// these inputs and results.
      /// </summary>
      public class EventArgs
      {
         public readonly DatumInputs Inputs;
         public readonly DatumResults Results;

         public EventArgs(DatumInputs inputs, DatumResults results)
         {
            this.Inputs = inputs;
            this.Results = results;
         }
      }

      /// <summary>
      /// Method calls registered event handlers to notifies the even has been occured.
      /// </summary>
      /// <param name="inputs">Inputs for either the selected datum or the datum that is being modified in some way.</param>
      /// <param name="results">Results.</param>
      private void FireEvent_ROISelectedEvent(DatumInputs inputs, DatumResults results)
      {
         // Copied to a local so that a handler removed between the null check and the call cannot
         // cause a null reference.
         System.EventHandler<EventArgs> eventRecipient = ROISelectedEvent;

         if (eventRecipient != null)
         {
            DatumROIUserControl.EventArgs myEvent = new DatumROIUserControl.EventArgs(inputs, results);
            eventRecipient(this, myEvent);
         }
      }


      /// <summary>
      /// Method calls registered event handlers to notifies the even has been occured.
      /// </summary>
      /// <param name="inputs">Inputs for either the selected datum or the datum that is being modified in some way.</param>
      /// <param name="results">Results.</param>
      private void FireEvent_LocationChanged(DatumInputs inputs, DatumResults results)
      {
         System.EventHandler<EventArgs> eventRecipient = LocationChangedEvent;

         if (eventRecipient != null)
         {
            DatumROIUserControl.EventArgs myEvent = new DatumROIUserControl.EventArgs(inputs, results);
            eventRecipient(this, myEvent);
         }
      }


      private void OnMouseDragLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // The crosshair and the title rectangle both route here. While one of them holds the
         // drag, a press on the other is ignored.
         if (_MouseDragElement != null && _MouseDragElement.IsMouseCaptured)
         {
            return;
         }

         if ((sender as UIElement) == null)
            return;
         _MouseDragElement = sender as UIElement;
 
         if (!_MouseDragElement.IsMouseCaptured)
         {
            this._MouseDragStartPoint = e.MouseDevice.GetPosition(_Parent);
            // End equals start until a move arrives, so a plain click commits no offset, including
            // one left over from an earlier drag.
            this._MouseDragEndPoint = this._MouseDragStartPoint;
            _MouseDragElement.CaptureMouse();

            // Inform any listeners to make this datum the currently selected datum.
            FireEvent_ROISelectedEvent(_Inputs, _Results);
         }
      }


      private void OnMouseDragLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         if (_MouseDragElement == null)
         {
            return;
         }

         // Only the element that started the drag can end it.
         if (_MouseDragElement != sender)
         {
            return;
         }
  
         if (_MouseDragElement.IsMouseCaptured)
         {
            _MouseDragElement.ReleaseMouseCapture();
            _MouseDragElement = null;

            // CX and CY change only here, on release, and only if the pointer moved. The event
            // fires after the stored centre has been updated.
            if (_MouseDragStartPoint.X != _MouseDragEndPoint.X ||
                _MouseDragStartPoint.Y != _MouseDragEndPoint.Y)
            {
               _Inputs.ROI.CX += this._MouseDragDX;
               _Inputs.ROI.CY += this._MouseDragDY;

               FireEvent_LocationChanged(_Inputs, _Results);
            }
         }
      }


      private void OnMouseDragMove(object sender, MouseEventArgs e)
      {
         if (_MouseDragElement == null)
         {
            return;
         }

         if (_MouseDragElement != sender)
         {
            return;
         }

         if (Mouse.LeftButton == MouseButtonState.Pressed &&
             _MouseDragElement.IsMouseCaptured)
         {
            this._MouseDragEndPoint = e.MouseDevice.GetPosition(_Parent);
            // Offsets are rounded to whole pixels. Convert.ToInt32 rounds halves to even, e.g. 2.5
            // becomes 2.
            _MouseDragDX = System.Convert.ToInt32(this._MouseDragEndPoint.X - this._MouseDragStartPoint.X);
            _MouseDragDY = System.Convert.ToInt32(this._MouseDragEndPoint.Y - this._MouseDragStartPoint.Y);

            // Only the Margin moves during the drag. The stored centre is left alone, so each
            // offset is measured from the position at the press.
            if (_Inputs.ROI.Type == ROIType.Rectangle2D)
            {
               this.Margin = new Thickness(_Inputs.ROI.CX - _Inputs.ROI.SizeX / 2 + _MouseDragDX, _Inputs.ROI.CY - _Inputs.ROI.SizeY / 2 + _MouseDragDY, 0, 0);
            }
            else if (_Inputs.ROI.Type == ROIType.Circle2D)
            {
               this.Margin = new Thickness(_Inputs.ROI.CX - _Inputs.ROI.SizeX + _MouseDragDX, _Inputs.ROI.CY - _Inputs.ROI.SizeX +  _MouseDragDY, 0, 0);
            }
         }
      }
   }
};

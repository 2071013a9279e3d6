/*
 * Shows one datum's register bit as a small cell: a two-digit bit index, a value box coloured by
 * pass or fail state, and a border drawn only while the cell is selected. SetDatum or
 * SetDatumDisabled fills the cell first, then SetValue repaints the value box whenever the value
 * changes. Inputs and Results are only set by SetDatum, so they stay null on a cell filled by
 * SetDatumDisabled alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace TOFViewer
{
   /// <summary>
   /// Interaction logic for DatumMapEntryUserControl.xaml
   /// </summary>
   public partial class DatumMapEntryUserControl : UserControl
   {
      private static System.Windows.Media.SolidColorBrush DISABLED_DARK_BRUSH = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);

      private DatumInputs _Inputs = null;
      private DatumResults _Results = null;
      private bool _IsSelected = false;
      private int _BitIndex = -1;
      /// <summary>
      /// Starts at -2 so that the -1 passed by SetDatum differs from it and the value box is
      /// repainted on that first call.
      /// </summary>
      private int _Value = -2;

      public DatumMapEntryUserControl()
      {
         InitializeComponent();
      }


      public void SetDatumDisabled(int bitIndex)
      {
         _BitIndex = bitIndex;

         _SelectionBorder.BorderBrush = null;
         _IndexTextBlock.Text = string.Format("--", bitIndex);
         // D02 pads the index to two digits, e.g. bit 7 shows as 07.
         _IndexTextBlock.Text = string.Format("{0:D02}", bitIndex);
      }

      public void SetDatum(DatumInputs inputs, DatumResults results)
      {
         _Inputs = inputs;
         _Results = results;
         _BitIndex = inputs.RegisterBitIndex;

         _SelectionBorder.BorderBrush = null;
         _IndexTextBlock.Text = string.Format("{0:D02}", inputs.RegisterBitIndex);
         // Shows the unassigned state ("--" on the dark brush) until a pass or fail value arrives.
         SetValue(-1);
      }

      public DatumInputs Inputs
      {
         get { return _Inputs; }
      }

      public DatumResults Results
      {
         get { return _Results; }
      }

      public bool IsAssigned
      {
         get {
            // True only once SetDatum has stored both references; a fresh control filled only by
            // SetDatumDisabled reports false.
            if (_Inputs == null || _Results == null)
               return false;
            return true;
         }
      }
      public bool IsSelected
      {
         get { return _IsSelected; }
         set 
         {
            _IsSelected = value;
            if (_IsSelected)
               _SelectionBorder.BorderBrush = System.Windows.Media.Brushes.Black;
            else
               _SelectionBorder.BorderBrush = null;
         }
      }


      public void SetValue(int newValue)
      {
         // A call with the current value returns at once, so repeated updates with the same value
         // touch no UI elements.
         if (newValue == _Value)
            return;
         _Value = newValue;

         // Value 1 indicates datum is passing.
         if (_Value == 1)
         {
            _ValueTextBlock.Text = "1";
            _ValueParentBorder.Background = System.Windows.Media.Brushes.Green;
         }
         else
            // Value 0 indicates datum is failing.
            if (_Value == 0)
            {
               _ValueTextBlock.Text = "0";
               _ValueParentBorder.Background = System.Windows.Media.Brushes.Red;
            }
            else
            // Value -1 indicates datum is un-assigned in the register mapping.
            // Value -2 indicates datum is disabled.
            {
               _ValueTextBlock.Text = "--";
               _ValueParentBorder.Background = DISABLED_DARK_BRUSH;
            }
      }


      public int BitIndex
      {
         get { return _BitIndex; }
      }
   }
};

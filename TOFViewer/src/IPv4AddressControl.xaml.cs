/*
 * Hosts text boxes for an IP address with a caption, and exposes both as dependency properties
 * that bind two-way. Typing is limited to digits and control characters. A box that is emptied is
 * reset to "0", and focusing a box selects all of its text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for IPv4AddressControl.xaml
    /// </summary>
    public partial class IPv4AddressControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Both properties bind two-way by default, so a XAML binding writes edits back to its
        /// source without Mode=TwoWay.
        /// </summary>
        public static DependencyProperty IPAddressTextProperty = DependencyProperty.Register("IPAddressText", typeof(string), typeof(IPv4AddressControl), new FrameworkPropertyMetadata("0.0.0.0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(IPv4AddressControl), new FrameworkPropertyMetadata("0.0.0.0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IPv4AddressControl()
        {
            InitializeComponent();
        }

        public string IPAddressText
        {
            get { return (string)GetValue(IPAddressTextProperty); }
            set { SetValue(IPAddressTextProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Checks every character. An empty string yields true, because All over no elements is
        /// true.
        /// </summary>
        private bool TextIsNumeric(string input)
        {
            return input.All(c => (char.IsDigit(c) || char.IsControl(c)));
        }

        /// <summary>
        /// Marking the event handled stops the composed text from reaching the box, so a typed
        /// letter is dropped.
        /// </summary>
        private void IsNumericPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !TextIsNumeric(e.Text);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                // Writing "0" raises TextChanged again, but the text is then non-empty, so the
                // handler stops after one round.
                if (tb.Text == "")
                {
                    tb.Text = "0";
                }
            }
        }

        private void OnTextBlockGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox selectedTextBox = sender as TextBox;

            // BeginInvoke queues SelectAll to run after the current focus event finishes, not
            // inside it.
            selectedTextBox.Dispatcher.BeginInvoke(new Action(() => selectedTextBox.SelectAll()));
        }
    }
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;

namespace TOFViewer
{
    /// <summary>
    /// User control to provide UI support for cursor statistical data gathering
    /// </summary>
    public partial class CursorStatisticsUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Property changed event to support WPF binding property updates
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires a PropertyChanged event to be propogated to the data binding architecture
        /// </summary>
        /// <param name="propertyName">Name of the property changed</param>
        protected void FirePropertyChanged(String propertyName)
        {
            // The handler is copied to a local first, so a subscriber detaching between the null
            // check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Constructs an instance of the cursor statistics user control
        /// </summary>
        public CursorStatisticsUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called to update the screen state to a statistics started state
        /// </summary>
        public void SetStatisticsStarted()
        {
            // The size and sample inputs are disabled during a run, and the button text changes to
            // "Abort". OnRunButtonClicked uses that text to decide which event to raise.
            _CursorSizeComboBox.IsEnabled = false;
            _SamplesSlider.IsEnabled = false;
            _RunButton.Content = "Abort";
            // Shows the full sample count at the start; SamplesRemaining later writes to the same
            // text block.
            _SamplesValueTextBlock.Text = Convert.ToInt32(_SamplesSlider.Value).ToString();
            _MinimumTextBlock.Text = "----";
            _AverageTextBlock.Text = "----";
            _MaximumTextBlock.Text = "----";
            _StdDevTextBlock.Text = "----";
            _SpanTextBlock.Text = "----";
        }

        /// <summary>
        /// Called to update the screen state to a statistics aborted state
        /// </summary>
        public void SetStatisticsAborted()
        {
            // Only the controls are restored; the statistics fields keep whatever they last
            // showed, including the dashes.
            _CursorSizeComboBox.IsEnabled = true;
            _SamplesSlider.IsEnabled = true;
            _RunButton.Content = "Run";
            _SamplesValueTextBlock.Text = Convert.ToInt32(_SamplesSlider.Value).ToString();
        }

        /// <summary>
        /// Called to update the screen state to a statistics completed state
        /// </summary>
        public void SetStatisticsCompleted()
        {
            _CursorSizeComboBox.IsEnabled = true;
            _SamplesSlider.IsEnabled = true;
            _RunButton.Content = "Run";
            _SamplesValueTextBlock.Text = Convert.ToInt32(_SamplesSlider.Value).ToString();
        }
        

        /// <summary>
        /// Setting to update the UI display with samples remaining using statistics gathering
        /// </summary>
        public int SamplesRemaining
        {
            set { _SamplesValueTextBlock.Text = value.ToString(); }
        }

        /// <summary>
        /// Setting to update the UI display with the computed minumum value
        /// </summary>
        public int Minimum
        {
            set { _MinimumTextBlock.Text = value.ToString(); }
        }

        /// <summary>
        /// Setting to update the UI display with the computed maximum value
        /// </summary>
        public int Maximum
        {
            set { _MaximumTextBlock.Text = value.ToString(); }
        }

        /// <summary>
        /// Setting to update the UI display with the computed statistical span between max and minimum
        /// </summary>
        public int Span
        {
            set { _SpanTextBlock.Text = value.ToString(); }
        }

        /// <summary>
        /// Setting to update the UI display with the computed statistical average
        /// </summary>
        public Double Average
        {
            set { _AverageTextBlock.Text = String.Format("{0:F2}",value); }
        }

        /// <summary>
        /// Setting to update the UI display with the computed statistical standard deviation
        /// </summary>
        public Double StdDev
        {
            set { _StdDevTextBlock.Text = String.Format("{0:F2}", value); }
        }

        /// <summary>
        /// Number of samples to collect
        /// </summary>
        public int SampleSize
        {
            // Convert.ToInt32 rounds the slider's double to the nearest integer, with ties going
            // to even: 10.5 gives 10 and 11.5 gives 12.
            get { return Convert.ToInt32(_SamplesSlider.Value); }
        }

        /// <summary>
        /// The cursor mask size, an odd number derived from the selected cursor size index
        /// </summary>
        public int CursorSize
        {
            // Index 0 gives 1, 1 gives 3 and 2 gives 5. With no selection SelectedIndex is -1,
            // which gives -1.
            get { return _CursorSizeComboBox.SelectedIndex*2 + 1; }
        }

        /// <summary>
        /// The cursor size offset to be used to compute rectangular cursor region
        /// </summary>
        public int CursorOffset
        {
            // Equals (CursorSize + 1) / 2: index 0 gives 1 and index 2 gives 3.
            get { return _CursorSizeComboBox.SelectedIndex + 1; }
        }


        /// <summary>
        /// Event handler for samples slider value changes
        /// </summary>
        /// <param name="sender">The underlying event UI source</param>
        /// <param name="e">The arguments for the change</param>
        private void OnSamplesSizeSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The null checks cover the handler firing while InitializeComponent is still
            // assigning the named elements.
            if (_SamplesSlider != null && _SamplesValueTextBlock != null )
            {
                _SamplesValueTextBlock.Text = Convert.ToInt32(_SamplesSlider.Value).ToString();
            }
        }


        /// <summary>
        /// Event handler for selection changes made to the Cursor Size ComboBox
        /// </summary>
        /// <param name="sender">The underlying event UI source</param>
        /// <param name="e">The arguments for the change</param>
        private void OnCursorSizedSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_CursorSizeComboBox != null )
            {
                // Only CursorSize raises a change notification; SampleSize raises none and is read
                // when needed.
                FirePropertyChanged("CursorSize");
            }
        }

        /// <summary>
        /// Event handler for Run/Abort button
        /// </summary>
        /// <param name="sender">The underlying event UI source</param>
        /// <param name="e">The arguments for the change</param>
        private void OnRunButtonClicked(object sender, RoutedEventArgs e)
        {
            // Run and Abort are told apart only by the button text, so the strings here and in the
            // SetStatistics methods must match. "RunStatistics" and "AbortStatistics" are not
            // properties; they use PropertyChanged as a signal.
            if (_RunButton.Content as string == "Run")
            {
                FirePropertyChanged("RunStatistics");
            }
            else
            {
                FirePropertyChanged("AbortStatistics");
            }
        }
    }
}

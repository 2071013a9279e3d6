/*
 * Holds the settings of an image-recording session and switches the panel between recording and
 * idle. SetActiveState reads every text box and check box into public fields, locks the inputs,
 * resets counters and the progress bar, and may open a CSV data file. SetIdleState closes that
 * file and unlocks the same inputs. Between the two calls, other code reads these fields.
 * IsRecording is the flag that marks which state is current.
 */
namespace TOFViewer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using TOF3DLibrary;

    /// <summary>
    /// Interaction logic for RecordingUserControl.xaml
    /// </summary>
    public partial class RecordingUserControl : UserControl
    {
        /// <summary>
        /// One file object is created per control and kept across sessions, not rebuilt on each
        /// start.
        /// </summary>
        public TOFFile TOFFileWriter = new TOFFile();

        public bool IsRecording;
        public int StartingNumber;
        public int EndingNumber;
        public int StepNumberBy;
        public int NumberPaddingSize;
        public int RecordingIndex;
        public int RecordedEntries;
        public bool IncludeSerialNumbers;
        public bool Circular;
        public bool IncludeFrameNumbers;
        public int MotionDetectIndex;
        /// <summary>
        /// These four defaults hold only until SetActiveState overwrites them from their text
        /// boxes.
        /// </summary>
        public int MotionDetectThreshold = 20;
        public int MotionDetectPercentage = 5;
        public int MotionDetectLeadIn = 2;
        public int MotionDetectLeadOut = 2;
        public int MotionDetectLeadOutRemaining;

        public string TargetPath = string.Empty;
        public string TargetFilePrefix = string.Empty;
        public string NumberPaddingFormater = string.Empty;

        public short[] MotionDetectionArray;
        public List<TOFCapture> MotionLeadInList = new List<TOFCapture>();

        public StreamWriter DataFileStreamWriter;

        public RecordingUserControl()
        {
            this.InitializeComponent();
        }

        public void SetActiveState()
        {
            // Convert.ToInt32 throws on empty or non-numeric text. Because the conversions come
            // before any control is locked, a bad entry leaves the inputs enabled and IsRecording
            // unchanged. Fields already assigned keep their new values.
            this.StartingNumber = Convert.ToInt32(this._ImageRecorderStartNumberTextBox.Text);
            this.EndingNumber = Convert.ToInt32(this._ImageRecorderEndNumberTextBox.Text);
            this.StepNumberBy = Convert.ToInt32(this._ImageRecorderStepByTextBox.Text);
            this.Circular = this._ImageRecorderCircularCheckBox.IsChecked == true;
            this.NumberPaddingSize = Convert.ToInt32(this._ImageRecorderPaddingSizeTextBox.Text);
            this.RecordedEntries = 0;
            // Each session starts numbering at StartingNumber with a zero entry count.
            this.RecordingIndex = this.StartingNumber;

            this.TargetPath = this._ImageRecorderPathTextBox.Text;
            this.TargetFilePrefix = this._ImageRecorderFilePrefixTextBox.Text;
            this.IncludeSerialNumbers = Convert.ToBoolean(this._ImageRecorderSerialNumbersCheckBox.IsChecked);
            this.IncludeFrameNumbers = Convert.ToBoolean(this._ImageRecorderFrameNumbersCheckBox.IsChecked);
            this.MotionDetectIndex = this._ImageRecorderMotionDetectComboBox.SelectedIndex;
            this.MotionDetectThreshold = Convert.ToInt32(this._ImageRecorderMotionDetectThresholdTextBox.Text);
            this.MotionDetectPercentage = Convert.ToInt32(this._ImageRecorderMotionDetectPercentageTextBox.Text);
            this.MotionDetectLeadIn = Convert.ToInt32(this._ImageRecorderMotionDetectLeadInTextBox.Text);
            this.MotionDetectLeadOut = Convert.ToInt32(this._ImageRecorderMotionDetectLeadOutTextBox.Text);

            // Builds a composite format with a zero-padded decimal specifier. For example, a
            // padding size of 5 gives "{0:D05}", which formats 42 as "00042".
            this.NumberPaddingFormater = "{0:D0" + this.NumberPaddingSize.ToString() + "}";

            this._ImageRecorderStartStopButton.Content = "Stop";

            this._ImageRecorderPathTextBox.IsEnabled = false;
            this._ImageRecorderSelectPathButton.IsEnabled = false;
            this._ImageRecorderFilePrefixTextBox.IsEnabled = false;
            this._ImageRecorderStartNumberTextBox.IsEnabled = false;
            this._ImageRecorderEndNumberTextBox.IsEnabled = false;
            this._ImageRecorderStepByTextBox.IsEnabled = false;
            this._ImageRecorderPaddingSizeTextBox.IsEnabled = false;
            this._ImageRecorderSerialNumbersCheckBox.IsEnabled = false;
            this._ImageRecorderFrameNumbersCheckBox.IsEnabled = false;
            this._ImageRecorderMotionDetectComboBox.IsEnabled = false;
            this._ImageRecorderMotionDetectThresholdTextBox.IsEnabled = false;
            this._ImageRecorderMotionDetectPercentageTextBox.IsEnabled = false;
            this._ImageRecorderMotionDetectLeadInTextBox.IsEnabled = false;
            this._ImageRecorderMotionDetectLeadOutTextBox.IsEnabled = false;

            this._ImageRecorderProgressBar.Minimum = this.StartingNumber;
            this._ImageRecorderProgressBar.Maximum = this.EndingNumber;
            // WPF coerces Value into the Minimum–Maximum range. So with a start number of 100,
            // this zero is shown as 100.
            this._ImageRecorderProgressBar.Value = 0;

            // The motion reference is cleared at every start, so no array from an earlier session
            // is compared against.
            this.MotionDetectionArray = null;

            // A data file is written only when a name is given. It goes in TargetPath, replaces
            // any existing file, and begins with a ten-column CSV header.
            if (this._DataFileNameTextBox.Text.Length > 0)
            {
                try
                {
                    this.DataFileStreamWriter = new StreamWriter(this.TargetPath + "\\" + this._DataFileNameTextBox.Text, false, Encoding.ASCII);

                    this.DataFileStreamWriter.WriteLine("Index,Number,CursorA,CursorR,CursorX,CursorY,CursorZ,Focus,BoresightDX,BoresightDY");
                }
                catch (Exception)
                {
                    // Any failure to open the file is swallowed. Recording still starts, with a
                    // null writer meaning no data file.
                    this.DataFileStreamWriter = null;
                }
            }

            // The flag is set last, after every field and control has been configured.
            this.IsRecording = true;
        }

        public void SetIdleState()
        {
            // The writer is flushed, closed and set to null. Calling this again, or stopping
            // without a data file, skips the block.
            if (this.DataFileStreamWriter != null)
            {
                this.DataFileStreamWriter.Flush();
                this.DataFileStreamWriter.Close();
                this.DataFileStreamWriter = null;
            }

            this.IsRecording = false;

            this._ImageRecorderStartStopButton.Content = "Start";

            // Re-enables exactly the inputs that SetActiveState disabled, so settings can be
            // edited only while idle.
            this._ImageRecorderPathTextBox.IsEnabled = true;
            this._ImageRecorderSelectPathButton.IsEnabled = true;
            this._ImageRecorderFilePrefixTextBox.IsEnabled = true;
            this._ImageRecorderStartNumberTextBox.IsEnabled = true;
            this._ImageRecorderEndNumberTextBox.IsEnabled = true;
            this._ImageRecorderStepByTextBox.IsEnabled = true;
            this._ImageRecorderPaddingSizeTextBox.IsEnabled = true;
            this._ImageRecorderSerialNumbersCheckBox.IsEnabled = true;
            this._ImageRecorderFrameNumbersCheckBox.IsEnabled = true;
            this._ImageRecorderMotionDetectComboBox.IsEnabled = true;
            this._ImageRecorderMotionDetectThresholdTextBox.IsEnabled = true;
            this._ImageRecorderMotionDetectPercentageTextBox.IsEnabled = true;
            this._ImageRecorderMotionDetectLeadInTextBox.IsEnabled = true;
            this._ImageRecorderMotionDetectLeadOutTextBox.IsEnabled = true;
        }
    }
}

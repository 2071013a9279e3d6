/*
 * Keeps a list of file paths picked by dialog or drag-and-drop, shows each as a
 * PlaybackEntryUserControl row in the list box, and runs a small PlaybackStateType state machine
 * over them. _FullFileNamesList and the list box items stay in step by position, so the one
 * _ActiveIndex addresses both. Play, step and double-click handlers run only in IDLE or PAUSED;
 * each marks the active row as sending, disables the buttons and moves the state to a playing or
 * stepping value. Every state change raises PropertyChanged. SetPlayBackImageCompleted is the
 * public call that reports a finished upload, and it advances, wraps or returns the state to IDLE
 * or PAUSED. IsConnected gates the playback buttons, and a disconnect ends any active upload
 * through that same completion path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for PlaybackUserControl.xaml
    /// </summary>
    public partial class PlaybackUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The click, double-click and drop handlers accept new work only in IDLE or PAUSED. The
        /// PLAYING and STEPPING states are left through SetPlayBackImageCompleted, the clear
        /// handler, or the close handler, which turns PLAYING_TO_END into PLAYING_SELECTED_ONLY.
        /// </summary>
        public enum PlaybackStateType
        {
            IDLE, PLAYING_TO_END, PLAYING_SELECTED_ONLY, STEPPING_BACKWARD, STEPPING_FORWARD, PAUSED, STOPPED
        }

        /// <summary>
        /// Position of the row being sent or selected, in both _FullFileNamesList and the list box
        /// items. The step handlers wrap it at either end of the list.
        /// </summary>
        private int _ActiveIndex = 0;
        /// <summary>
        /// Backing field for PlayBackState. The handlers read it directly, but every write goes
        /// through the property so that listeners are notified.
        /// </summary>
        private PlaybackStateType _PlaybackState = PlaybackStateType.IDLE;
        private bool _IsConnected = false;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The only caller passes "PlayBackState". The empty default is the INotifyPropertyChanged
        /// way of signalling that all properties changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Full paths in the same order as the list box rows. Entries are appended without any
        /// duplicate check, so the same file can appear more than once.
        /// </summary>
        private List<String> _FullFileNamesList = new List<String>();

        /// <summary>
        /// The control starts disconnected, so only Browse is enabled and the not-connected panel
        /// covers the playback buttons, matching the initial _IsConnected of false.
        /// </summary>
        public PlaybackUserControl()
        {
            InitializeComponent();

            _PlayBackPlayPauseButton.IsEnabled = false;
            _PlayBackStepBackwardButton.IsEnabled = false;
            _PlayBackStepForwardButton.IsEnabled = false;
            _PlayBackClearFilesButton.IsEnabled = false;
            _PlayBackBrowseFilesButton.IsEnabled = true;

            _PlaybackButtonsStackPanel.Visibility = System.Windows.Visibility.Hidden;
            _PlaybackNotConnectedStackPanel.Visibility = System.Windows.Visibility.Visible;
        }


        /// <summary>
        /// First marks the finished row as uploaded when the index is still in range, then acts on
        /// the current state. It returns true on every path. In PAUSED or IDLE no branch matches,
        /// so only that row's text changes; this is what happens when Pause was clicked while an
        /// upload was still running.
        /// </summary>
        public bool SetPlayBackImageCompleted()
        {
            if (ActiveIndex < _PlayBackFileNamesListBox.Items.Count)
            {
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Image uploaded successfully.", PlaybackEntryUserControl.EntryType.UNSELECTED);
            }

            // Play-to-end moves on to the next file. It stops when the list is exhausted or the
            // connection is gone. Example with 3 files: finishing index 2 makes it 3, which is at
            // least 3, so playback wraps to row 0 and goes IDLE.
            if (PlayBackState == PlaybackStateType.PLAYING_TO_END)
            {
                ++_ActiveIndex;
                if ((IsConnected == false) || (_ActiveIndex >= _FullFileNamesList.Count))
                {
                    // Stopping puts the selection back on the first row and re-enables every
                    // button the play handler disabled.
                    _ActiveIndex = 0;
                    (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Selected", PlaybackEntryUserControl.EntryType.SELECTED);
                    _PlayBackPlayPauseButton.Content = "Play";
                    _PlayBackFileNamesListBox.SelectedIndex = 0;
                    _PlayBackPlayPauseButton.IsEnabled = true;
                    _PlayBackStepBackwardButton.IsEnabled = true;
                    _PlayBackStepForwardButton.IsEnabled = true;
                    _PlayBackClearFilesButton.IsEnabled = true;
                    _PlayBackBrowseFilesButton.IsEnabled = true;
                    PlayBackState = PlaybackStateType.IDLE;
                }
                else
                {
                    // Continuing marks the next row as sending. Assigning PLAYING_TO_END again
                    // raises PropertyChanged even though the value is unchanged, because the
                    // setter does not compare values.
                    _PlayBackFileNamesListBox.ScrollIntoView(_PlayBackFileNamesListBox.Items[ActiveIndex]);
                    _PlayBackFileNamesListBox.SelectedIndex = ActiveIndex;
                    (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Uploading Image...", PlaybackEntryUserControl.EntryType.SENDING);
                    PlayBackState = PlaybackStateType.PLAYING_TO_END;
                }
            }
            else if (PlayBackState == PlaybackStateType.PLAYING_SELECTED_ONLY)
            {
                // A single-file send leaves the index on the same row and returns to IDLE.
                _PlayBackFileNamesListBox.ScrollIntoView(_PlayBackFileNamesListBox.Items[ActiveIndex]);
                _PlayBackFileNamesListBox.SelectedIndex = ActiveIndex;
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Selected", PlaybackEntryUserControl.EntryType.SELECTED);
                _PlayBackPlayPauseButton.Content = "Play";
                _PlayBackPlayPauseButton.IsEnabled = true;
                _PlayBackStepBackwardButton.IsEnabled = true;
                _PlayBackStepForwardButton.IsEnabled = true;
                _PlayBackClearFilesButton.IsEnabled = true;
                _PlayBackBrowseFilesButton.IsEnabled = true;
                PlayBackState = PlaybackStateType.IDLE;
            }
            else if (PlayBackState == PlaybackStateType.STEPPING_FORWARD)
            {
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Selected", PlaybackEntryUserControl.EntryType.SELECTED);
                // Step-forward completion re-selects the row the step moved to.
                _PlayBackFileNamesListBox.ScrollIntoView(_PlayBackFileNamesListBox.Items[ActiveIndex]);
                _PlayBackFileNamesListBox.SelectedIndex = ActiveIndex;
                _PlayBackPlayPauseButton.Content = "Play";
                _PlayBackPlayPauseButton.IsEnabled = true;
                _PlayBackStepBackwardButton.IsEnabled = true;
                _PlayBackStepForwardButton.IsEnabled = true;
                _PlayBackClearFilesButton.IsEnabled = true;
                _PlayBackBrowseFilesButton.IsEnabled = true;
                // Stepping ends in PAUSED rather than IDLE. The click handlers treat both states
                // the same, so the difference is visible only to PropertyChanged listeners.
                PlayBackState = PlaybackStateType.PAUSED;
            }
            else if (PlayBackState == PlaybackStateType.STEPPING_BACKWARD)
            {
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Selected", PlaybackEntryUserControl.EntryType.SELECTED);
                // Step-backward completion mirrors the forward case.
                _PlayBackFileNamesListBox.ScrollIntoView(_PlayBackFileNamesListBox.Items[ActiveIndex]);
                _PlayBackFileNamesListBox.SelectedIndex = ActiveIndex;
                _PlayBackPlayPauseButton.Content = "Play";
                _PlayBackPlayPauseButton.IsEnabled = true;
                _PlayBackStepBackwardButton.IsEnabled = true;
                _PlayBackStepForwardButton.IsEnabled = true;
                _PlayBackClearFilesButton.IsEnabled = true;
                _PlayBackBrowseFilesButton.IsEnabled = true;
                PlayBackState = PlaybackStateType.PAUSED;
            }

            // Always true; the result carries no information about the state reached.
            return true;
        }


        /// <summary>
        /// Read-only from outside; it changes only through this control's handlers.
        /// </summary>
        public int ActiveIndex
        {
            get
            {
                return _ActiveIndex;
            }
        }

        /// <summary>
        /// Returns null when the index is at or past the end of the list, for example index 0 after
        /// the list has been cleared.
        /// </summary>
        public String ActiveFullFileName
        {
            get
            {
                if (_ActiveIndex < _FullFileNamesList.Count)
                {
                    return _FullFileNamesList[ActiveIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, including when the new value equals the old
        /// one.
        /// </summary>
        public PlaybackStateType PlayBackState
        {
            get
            {
                return _PlaybackState;
            }

            private set
            {
                _PlaybackState = value;
                NotifyPropertyChanged("PlayBackState");
            }
        }

        /// <summary>
        /// Set-only. When the feature is unsupported, the checkbox is forced to checked before it
        /// is hidden, so ResetTemporalVariables then always reads true.
        /// </summary>
        public bool IsResetTemporalVariablesSupported
        {
            set
            {
                if (value == true)
                {
                    _PlaybackResetTemporalVariablesStackPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    _PlaybackResetTemporalCheckBox.IsChecked = true;
                    _PlaybackResetTemporalVariablesStackPanel.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Unlike the reset option, an unsupported transform option is forced to unchecked, so
        /// ApplyTransforms then reads false.
        /// </summary>
        public bool IsTransformsEnabledSupported
        {
            set
            {
                if (value == true)
                {
                    _PlaybackApplyTransformsStackPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    _PlaybackApplyTransformsCheckBox.IsChecked = false;
                    _PlaybackApplyTransformsStackPanel.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// IsChecked is a nullable bool, and Convert.ToBoolean turns null (the indeterminate state)
        /// into false. The next three getters work the same way.
        /// </summary>
        public bool ResetTemporalVariables
        {
            get
            {
                return (Convert.ToBoolean(_PlaybackResetTemporalCheckBox.IsChecked));
            }
        }

        public bool ApplyTransforms
        {
            get
            {
                return (Convert.ToBoolean(_PlaybackApplyTransformsCheckBox.IsChecked));
            }
        }

        public bool ForceParameters
        {
            get
            {
                return (Convert.ToBoolean(_PlaybackForceParametersCheckBox.IsChecked));
            }
        }

        public bool ReArmLocate
        {
            get
            {
                return (Convert.ToBoolean(_PlaybackReArmLocateCheckBox.IsChecked));
            }
        }

        /// <summary>
        /// Connection state of the host. It shows or hides the playback buttons and ends any upload
        /// in progress on disconnect.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }

            set
            {
                if (value == true)
                {
                    _IsConnected = true;
                    _PlaybackButtonsStackPanel.Visibility = System.Windows.Visibility.Visible;
                    _PlaybackNotConnectedStackPanel.Visibility = System.Windows.Visibility.Hidden;
                    
                    // Playback buttons are enabled only when there are files to send. Clear and
                    // Browse are left as they were.
                    if (_FullFileNamesList.Count > 0)
                    {
                        _PlayBackPlayPauseButton.IsEnabled = true;
                        _PlayBackStepBackwardButton.IsEnabled = true;
                        _PlayBackStepForwardButton.IsEnabled = true;
                    }
                }
                else
                {
                    _IsConnected = false;

                    // _IsConnected is already false when the completion is run here. That makes
                    // the PLAYING_TO_END branch wrap to row 0 and go IDLE instead of starting the
                    // next file, and the other active states settle in IDLE or PAUSED.
                    if ((PlayBackState == PlaybackStateType.PLAYING_SELECTED_ONLY) ||
                        (PlayBackState == PlaybackStateType.PLAYING_TO_END) ||
                        (PlayBackState == PlaybackStateType.STEPPING_BACKWARD) ||
                        (PlayBackState == PlaybackStateType.STEPPING_FORWARD))
                    {
                        SetPlayBackImageCompleted();
                    }

                    // Runs after the completion call, so the playback buttons it just re-enabled
                    // are switched off again.
                    _PlayBackPlayPauseButton.IsEnabled = false;
                    _PlayBackStepBackwardButton.IsEnabled = false;
                    _PlayBackStepForwardButton.IsEnabled = false;
                    _PlaybackButtonsStackPanel.Visibility = System.Windows.Visibility.Hidden;
                    _PlaybackNotConnectedStackPanel.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Toggles between starting a run to the end of the list and pausing it. Clicks in any
        /// stepping or single-send state do nothing.
        /// </summary>
        private void OnPlayBackPlayPauseButtonClicked(object sender, RoutedEventArgs e)
        {
            if ((_PlaybackState == PlaybackStateType.IDLE) || (_PlaybackState == PlaybackStateType.PAUSED))
            {
                _PlayBackPlayPauseButton.Content = "Pause";
                _PlayBackStepBackwardButton.IsEnabled = false;
                _PlayBackStepForwardButton.IsEnabled = false;
                _PlayBackClearFilesButton.IsEnabled = false;
                _PlayBackBrowseFilesButton.IsEnabled = false;

                // Index 0 is treated as the start of a fresh run, so every row's status text is
                // reset before sending begins. Resuming from any other index keeps the earlier
                // rows' results.
                if (ActiveIndex == 0)
                {
                    for (int i = 0; i < _FullFileNamesList.Count; ++i)
                    {
                        (_PlayBackFileNamesListBox.Items[i] as PlaybackEntryUserControl).SetResponseEntry("Image not uploaded yet", PlaybackEntryUserControl.EntryType.UNSELECTED);
                    }
                }
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Uploading Image...", PlaybackEntryUserControl.EntryType.SENDING);
                // Entering PLAYING_TO_END raises PropertyChanged while the active row is marked as
                // sending.
                PlayBackState = PlaybackStateType.PLAYING_TO_END;
            }
            else if (_PlaybackState == PlaybackStateType.PLAYING_TO_END)
            {
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("", PlaybackEntryUserControl.EntryType.SELECTED);
                // Pausing does not wait for the current upload. When it finishes,
                // SetPlayBackImageCompleted finds PAUSED and only updates that row.
                _PlayBackPlayPauseButton.Content = "Play";
                _PlayBackStepBackwardButton.IsEnabled = true;
                _PlayBackStepForwardButton.IsEnabled = true;
                _PlayBackClearFilesButton.IsEnabled = true;
                _PlayBackBrowseFilesButton.IsEnabled = true;
                PlayBackState = PlaybackStateType.PAUSED;
            }
        }

        /// <summary>
        /// Moves one row back and sends that row. From index 0 with 4 files, the index goes to -1
        /// and wraps to 3.
        /// </summary>
        private void OnPlayBackStepBackwardButtonClicked(object sender, RoutedEventArgs e)
        {
            if ((_PlaybackState == PlaybackStateType.IDLE) || (_PlaybackState == PlaybackStateType.PAUSED))
            {
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("", PlaybackEntryUserControl.EntryType.UNSELECTED);
                --_ActiveIndex;
                if (_ActiveIndex < 0)
                {
                    _ActiveIndex = _FullFileNamesList.Count - 1;
                }

                // The button reads Pause during a step, but the play handler ignores clicks until
                // the step's completion sets PAUSED.
                _PlayBackPlayPauseButton.Content = "Pause";
                _PlayBackStepBackwardButton.IsEnabled = false;
                _PlayBackStepForwardButton.IsEnabled = false;
                _PlayBackClearFilesButton.IsEnabled = false;
                _PlayBackBrowseFilesButton.IsEnabled = false;
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Uploading Image...", PlaybackEntryUserControl.EntryType.SENDING);
                PlayBackState = PlaybackStateType.STEPPING_BACKWARD;
            }
        }

        /// <summary>
        /// Moves one row forward and sends that row. From index 3 with 4 files, the index goes to
        /// 4, which equals the count, and wraps to 0.
        /// </summary>
        private void OnPlayBackStepForwardButtonClicked(object sender, RoutedEventArgs e)
        {
            if ((_PlaybackState == PlaybackStateType.IDLE) || (_PlaybackState == PlaybackStateType.PAUSED))
            {
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("", PlaybackEntryUserControl.EntryType.UNSELECTED);
                ++_ActiveIndex;
                if (_ActiveIndex >= _FullFileNamesList.Count)
                {
                    _ActiveIndex = 0;
                }

                _PlayBackPlayPauseButton.Content = "Pause";
                _PlayBackStepBackwardButton.IsEnabled = false;
                _PlayBackStepForwardButton.IsEnabled = false;
                _PlayBackClearFilesButton.IsEnabled = false;
                _PlayBackBrowseFilesButton.IsEnabled = false;
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Uploading Image...", PlaybackEntryUserControl.EntryType.SENDING);
                PlayBackState = PlaybackStateType.STEPPING_FORWARD;
            }
        }

        /// <summary>
        /// Appends the files picked in a multi-select dialog as new rows. A cancelled dialog
        /// returns false and changes nothing.
        /// </summary>
        private void OnPlayBackBroweseFilesButtonClicked(object sender, RoutedEventArgs e)
        {
            PlaybackEntryUserControl userControl = null;
            OpenFileDialog objOpenFileDialog = null;
            int oldCount = _FullFileNamesList.Count;

            objOpenFileDialog = new OpenFileDialog();
            objOpenFileDialog.DefaultExt = "t3f";
            objOpenFileDialog.Multiselect = true;
            // ShowDialog returns a nullable bool. Only an explicit false leaves the method early.
            if (objOpenFileDialog.ShowDialog() == false)
            {
                return;
            }

            // Row number is the list count after the add, padded to four digits: the twelfth file
            // shows 0012. SafeFileNames supplies the bare name, and the full path goes into the
            // tooltip.
            for (int i = 0; i < objOpenFileDialog.FileNames.Length; ++i)
            {
                _FullFileNamesList.Add(objOpenFileDialog.FileNames[i]);

                userControl = new PlaybackEntryUserControl();
                userControl._LineNumberTextBlock.Text = String.Format("{0:D4}", _FullFileNamesList.Count);
                userControl._FileNameTextBlock.Text = objOpenFileDialog.SafeFileNames[i];
                userControl._FileNameTextBlock.ToolTip = objOpenFileDialog.FileNames[i];
                userControl.Height = 12;
                userControl.SetResponseEntry("", PlaybackEntryUserControl.EntryType.UNSELECTED);
                _PlayBackFileNamesListBox.Items.Add(userControl);
            }

            // Only a list that was empty before this pick gets row 0 selected and the buttons
            // enabled. Appending to an existing list keeps the current index and selection.
            if ((_FullFileNamesList.Count > 0) && (oldCount <= 0))
            {
                _ActiveIndex = 0;
                _PlayBackPlayPauseButton.IsEnabled = true;
                _PlayBackStepBackwardButton.IsEnabled = true;
                _PlayBackStepForwardButton.IsEnabled = true;
                _PlayBackClearFilesButton.IsEnabled = true;
                _PlayBackFileNamesListBox.SelectedIndex = 0;
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Selected", PlaybackEntryUserControl.EntryType.SELECTED);
                _PlayBackFileNamesListBox.SelectedIndex = 0;
            }

            // Reached after every confirmed pick, so the list area is shown even if it had been
            // collapsed through the header.
            ShowPlaybackControls(true);
        }

        /// <summary>
        /// Empties the paths and the rows together, which keeps their positions in step. The index
        /// returns to 0 and the state to IDLE whatever the state was before. Browse stays enabled.
        /// </summary>
        private void OnPlayBackClearFilesButtonClicked(object sender, RoutedEventArgs e)
        {
            _FullFileNamesList.Clear();
            _PlayBackFileNamesListBox.Items.Clear();
            _PlayBackPlayPauseButton.IsEnabled = false;
            _PlayBackStepBackwardButton.IsEnabled = false;
            _PlayBackStepForwardButton.IsEnabled = false;
            _PlayBackClearFilesButton.IsEnabled = false;
            _ActiveIndex = 0;
            PlayBackState = PlaybackStateType.IDLE;
        }

        /// <summary>
        /// Sends just the double-clicked row. It needs a selection and a connection; otherwise it
        /// returns without changing anything.
        /// </summary>
        private void OnPlaybackListItemDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            var tempObject = e.Source;

            if (_PlayBackFileNamesListBox.SelectedIndex < 0)
            {
                return;
            }

            var selectedListObject = _PlayBackFileNamesListBox.Items[_PlayBackFileNamesListBox.SelectedIndex];

            if (IsConnected == false)
            {
                return;
            }

            if ((_PlaybackState == PlaybackStateType.IDLE) || (_PlaybackState == PlaybackStateType.PAUSED))
            {
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Unslected", PlaybackEntryUserControl.EntryType.UNSELECTED);
                // The previous active row is reset before the index moves to the list box
                // selection, so two rows are never both marked.
                _ActiveIndex = _PlayBackFileNamesListBox.SelectedIndex;
                _PlayBackPlayPauseButton.Content = "Pause";
                _PlayBackStepBackwardButton.IsEnabled = false;
                _PlayBackStepForwardButton.IsEnabled = false;
                _PlayBackClearFilesButton.IsEnabled = false;
                _PlayBackBrowseFilesButton.IsEnabled = false;
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Uploading Image...", PlaybackEntryUserControl.EntryType.SENDING);
                // PLAYING_SELECTED_ONLY makes the completion stop on this row and return to IDLE.
                PlayBackState = PlaybackStateType.PLAYING_SELECTED_ONLY;
            }
        }

        /// <summary>
        /// Drop handler that mirrors Browse. It is ignored while an upload is active, and it adds
        /// nothing unless the payload is a file drop.
        /// </summary>
        private void OnPlayBackListDropFiles(object sender, DragEventArgs e)
        {
            PlaybackEntryUserControl userControl = null;
            int oldCount = _FullFileNamesList.Count;

            if ((_PlaybackState == PlaybackStateType.IDLE) || 
                (_PlaybackState == PlaybackStateType.PAUSED))
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    for (int i = 0; i < files.Length; ++i)
                    {
                        _FullFileNamesList.Add(files[i]);

                        userControl = new PlaybackEntryUserControl();
                        userControl._LineNumberTextBlock.Text = String.Format("{0:D4}", _FullFileNamesList.Count);
                        // Dropped data has no SafeFileNames, so Path.GetFileName strips the
                        // directory for display.
                        userControl._FileNameTextBlock.Text = Path.GetFileName(files[i]);
                        userControl._FileNameTextBlock.ToolTip = files[i];
                        userControl.Height = 12;
                        userControl.SetResponseEntry("", PlaybackEntryUserControl.EntryType.UNSELECTED);
                        _PlayBackFileNamesListBox.Items.Add(userControl);
                    }
                }

                // Controls are shown only when the list holds files. Row 0 is selected only if the
                // list was empty before this drop.
                if (_FullFileNamesList.Count > 0)
                {
                    if (oldCount <= 0)
                    {
                        _ActiveIndex = 0;
                        _PlayBackPlayPauseButton.IsEnabled = true;
                        _PlayBackStepBackwardButton.IsEnabled = true;
                        _PlayBackStepForwardButton.IsEnabled = true;
                        _PlayBackClearFilesButton.IsEnabled = true;
                        _PlayBackFileNamesListBox.SelectedIndex = 0;
                        (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Selected", PlaybackEntryUserControl.EntryType.SELECTED);
                        _PlayBackFileNamesListBox.SelectedIndex = 0;
                    }

                    ShowPlaybackControls(true);
                }
            }
        }

        /// <summary>
        /// Keeps _ActiveIndex on the user's selection. WPF also raises this event for SelectedIndex
        /// assignments made elsewhere in this control, and the IDLE or PAUSED check stops those
        /// assignments from moving the index during playback.
        /// </summary>
        private void OnPlaybackListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((_PlayBackFileNamesListBox.Items.Count > 0) &&
                ((_PlaybackState == PlaybackStateType.IDLE) || (_PlaybackState == PlaybackStateType.PAUSED)))
            {
                (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Selected", PlaybackEntryUserControl.EntryType.UNSELECTED);
                // SelectedIndex is -1 when nothing is selected. In that case the old row is
                // unmarked but the index keeps its previous value.
                if (_PlayBackFileNamesListBox.SelectedIndex >= 0)
                {
                    _ActiveIndex = _PlayBackFileNamesListBox.SelectedIndex;
                    (_PlayBackFileNamesListBox.Items[ActiveIndex] as PlaybackEntryUserControl).SetResponseEntry("Selected", PlaybackEntryUserControl.EntryType.SELECTED);
                }
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the list, checkboxes and file buttons keep their layout
        /// space while invisible.
        /// </summary>
        public void ShowPlaybackControls(bool showControls)
        {
            if (showControls == true)
            {
                _PlayBackFileNamesListBox.Visibility = System.Windows.Visibility.Visible;
                _PlaybackCheckBoxesStackPanel.Visibility = System.Windows.Visibility.Visible;
                _PlaybackFileButtonsStackPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _PlayBackFileNamesListBox.Visibility = System.Windows.Visibility.Hidden;
                _PlaybackCheckBoxesStackPanel.Visibility = System.Windows.Visibility.Hidden;
                _PlaybackFileButtonsStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Header click toggles the file area. The list box's visibility stands for all three
        /// elements.
        /// </summary>
        private void OnPlaybackHeaderClicked(object sender, MouseButtonEventArgs e)
        {
            if (_PlayBackFileNamesListBox.Visibility == System.Windows.Visibility.Visible)
            {
                ShowPlaybackControls(false);
            }
            else
            {
                ShowPlaybackControls(true);
            }
        }

        /// <summary>
        /// Hiding the control turns a run to the end into a single send. The pending completion
        /// then returns to IDLE instead of starting the next file.
        /// </summary>
        private void OnCloseViewerHitTestRectangleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PlayBackState == PlaybackStateType.PLAYING_TO_END)
            {
                PlayBackState = PlaybackStateType.PLAYING_SELECTED_ONLY;
            }
            this.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}

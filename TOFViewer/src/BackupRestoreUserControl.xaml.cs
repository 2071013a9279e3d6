/*
 * Drives a reusable backup-or-restore panel through idle, running and finished states. Setting
 * Mode relabels the title and file prompt, swaps which warning panel is visible, hides earlier
 * results and returns to idle. A caller then runs SetRunningState with the total step count and
 * calls IncrementProgressBar once per step, possibly from another thread. It ends with
 * SetFinishedState, where an empty message means success and any other text is shown as an error.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
  /// <summary>
  /// Interaction logic for BackupRestoreUserControl.xaml
  /// </summary>
  public partial class BackupRestoreUserControl : UserControl
  {
    #region Private Members

    public enum ModeType { BACKUP, RESTORE};
    /// <summary>
    /// Written only by SetAsBackup and SetAsRestore, after they have updated the controls. The Mode
    /// getter returns it.
    /// </summary>
    ModeType _Mode;

    #endregion  // Private Members

    //==========================================================================================
    #region Methods

    private void SetAsBackup()
    {
      _TitleTextBlock.Text = "Backup Sensor To File";
      _FilePrefixTextBlock.Text = "Target File:";
      _FileBrowseButton.Content = "...";
      _BackupWarningsStackPanel.Visibility = Visibility.Visible;
      _RestoreWarningsStackPanel.Visibility = Visibility.Collapsed;
      _ErrorMessageStackPanel.Visibility = Visibility.Collapsed;
      _SuccessTextBlock.Visibility = Visibility.Collapsed;
			// SetIdleState re-enables input and empties the progress bar, so switching mode also
			// clears any shown progress.
			SetIdleState();
      _Mode = ModeType.BACKUP;
    }
    //------------------------------------------------------------------------------------------
    private void SetAsRestore()
    {
      _TitleTextBlock.Text = "Restore Sensor From File";
      _FilePrefixTextBlock.Text = "Source File:";
      _FileBrowseButton.Content = "...";
      _BackupWarningsStackPanel.Visibility = Visibility.Collapsed; ;
      _RestoreWarningsStackPanel.Visibility = Visibility.Visible;
      _ErrorMessageStackPanel.Visibility = Visibility.Collapsed;
      _SuccessTextBlock.Visibility = Visibility.Collapsed;
			SetIdleState();
      _Mode = ModeType.RESTORE;
			}

    #endregion

    //==========================================================================================
    #region Methods

    public BackupRestoreUserControl()
    {
      this.InitializeComponent();
      _StartSelectionTab.Caption = "START";
      _StartSelectionTab.IsAvailable = true;
      _StartSelectionTab.IsSelected = true;
      _AbortSelectionTab.Caption = "CLOSE";
      _AbortSelectionTab.IsAvailable = true;
      _AbortSelectionTab.IsSelected = true;
      // This must follow InitializeComponent because the mode setter writes to named elements that
      // InitializeComponent creates.
      Mode = ModeType.BACKUP;
    }

    //==========================================================================================
    // This prepares for the user to enter a filename and/or press start/abort command tabes
    public void SetIdleState()
    {
      _FileBrowseButton.IsEnabled = true;
      _FileNameTextBox.IsEnabled = true;
      _StartSelectionTab.IsAvailable = true;
      _AbortSelectionTab.IsAvailable = true;
      // Reset the progress bar
      _ProgressBar.Minimum = 0;
      // Idle always uses a 0 to 100 range, replacing any step count set by SetRunningState.
      _ProgressBar.Maximum = 100;
      _ProgressBar.Value = 0;
    }
    //------------------------------------------------------------------------------------------
    // This locks all user controls and sets up for progress bar
    public void SetRunningState(int totalProgressSteps)
    {
      _FileBrowseButton.IsEnabled = false;
      _FileNameTextBox.IsEnabled = false;
      _StartSelectionTab.IsAvailable = false;
      _AbortSelectionTab.IsAvailable = false;
      // Reset the progress bar
      _ProgressBar.Minimum = 0;
      // For example, SetRunningState(40) gives a 0 to 40 bar, so forty calls to
      // IncrementProgressBar(1) fill it.
      _ProgressBar.Maximum = totalProgressSteps;
      _ProgressBar.Value = 0;
      // Hide all completion messages
      _ErrorMessageStackPanel.Visibility = Visibility.Collapsed;
      _SuccessTextBlock.Visibility = Visibility.Collapsed;
    }
    //------------------------------------------------------------------------------------------
    public void SetFinishedState(string errorMessage)
    {
			// Resetting first sets the bar to 0 of 100. On error it therefore shows empty, and on
			// success the branch below raises Value to 100.
			SetIdleState();
			// A null message throws here when Length is read. Callers pass an empty string to
			// report success.
			if (errorMessage.Length > 0)
			{
				// Show the error message!...
				_ErrorMessageTextBlock.Text = errorMessage;
				_ErrorMessageStackPanel.Visibility = Visibility.Visible;
			}
			else
			{
				// Everything's a winner
				_ProgressBar.Value = _ProgressBar.Maximum;
				_SuccessTextBlock.Visibility = Visibility.Visible;
			}
		}

		//------------------------------------------------------------------------------------------
		public void IncrementProgressBar(int incrementAmount=1)
		{
			// Dispatcher.Invoke runs the update on the bar's UI thread and blocks the caller until
			// it completes at Background priority, which lets worker threads report progress. WPF
			// coerces any Value above Maximum down to Maximum.
			_ProgressBar.Dispatcher.Invoke(() =>
				{
					_ProgressBar.Value += incrementAmount;
				}
			, System.Windows.Threading.DispatcherPriority.Background);
		}

    #endregion

    //==========================================================================================
    #region Properties
    public ModeType Mode
    {
      set
      {
        // A value matching neither member falls through the switch, leaving both the controls and
        // _Mode unchanged.
        switch(value)
        {
          case ModeType.BACKUP:
            SetAsBackup();
            break;

          case ModeType.RESTORE:
            SetAsRestore();
            break;
        }
      }

      get
      {
        return _Mode;
      }
    }
    #endregion
  }
}

/*
 * Shows one live status row per datum and relays what the user does on those rows to the panel's
 * owner. AddAllEntries builds the rows from paired inputs and results lists, sorts them by
 * register bit index and stacks them in _ParentStackPanel. Each row reports selection and show-ROI
 * toggles, which the panel re-raises as its own events carrying the row's register bit index.
 * Refreshing the inputs of all rows waits until the stack panel first gets a nonzero size after a
 * reset.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for DatumLiveStatusPanelUserControl.xaml
    /// </summary>
    public partial class DatumLiveStatusPanelUserControl : UserControl
    {
        /// <summary>
        /// This nested type hides System.EventArgs inside this class, so handlers here that need
        /// the framework type must name it as System.EventArgs in full.
        /// </summary>
        public class EventArgs
        {
            public int BitIndex;
            public EventArgs(int bitIndex)
            {
                this.BitIndex = bitIndex;
            }
        }

        /// <summary>
        /// The same controls are both listed here and held as children of _ParentStackPanel, so
        /// ResetAllEntries clears both together to keep them in step.
        /// </summary>
        private List<DatumLiveStatusUserControl> _Entries = new List<DatumLiveStatusUserControl>();
        private DatumLiveStatusUserControl _SelectedEntry = null;
        /// <summary>
        /// Stays false until the first layout pass with a nonzero size after a reset, and gates the
        /// one-time refresh of all row inputs.
        /// </summary>
        private bool _EntriesVisible = false;

        // Events
        public event System.EventHandler<EventArgs> EntrySelected;
        public event System.EventHandler<EventArgs> EntryDeSelected;
        public event System.EventHandler<EventArgs> EntryShowROIEnabled;
        public event System.EventHandler<EventArgs> EntryShowROIDisabled;

        private void FireEventEntrySelected(int bitIndex)
        {
            // The null check stops a NullReferenceException when nothing has subscribed; the other
            // three Fire methods follow the same pattern.
            if (this.EntrySelected != null)
            {
                this.EntrySelected(this, new EventArgs(bitIndex));
            }
        }

        private void FireEventEntryDeSelected(int bitIndex)
        {
            if (this.EntryDeSelected != null)
            {
                this.EntryDeSelected(this, new EventArgs(bitIndex));
            }
        }

        private void FireEventEntryShowROIEnabled(int bitIndex)
        {
            if (this.EntryShowROIEnabled != null)
            {
                this.EntryShowROIEnabled(this, new EventArgs(bitIndex));
            }
        }

        private void FireEventEntryShowROIDisabled(int bitIndex)
        {
            if (this.EntryShowROIDisabled != null)
            {
                this.EntryShowROIDisabled(this, new EventArgs(bitIndex));
            }
        }

        public DatumLiveStatusPanelUserControl()
        {
            InitializeComponent();

            // Called when the panel is actually visible on the screen...
            this._ParentStackPanel.LayoutUpdated += OnParentStackPanelLayoutUpdated;
        }

        /// <summary>
        /// LayoutUpdated fires on every layout pass, so the flag limits the refresh to once per
        /// reset; a size above zero in either dimension is enough.
        /// </summary>
        private void OnParentStackPanelLayoutUpdated(object sender, System.EventArgs e)
        {
            if(this._EntriesVisible == false)
			{
                if (this._ParentStackPanel.ActualHeight > 0 || this._ParentStackPanel.ActualWidth > 0)
                {
                    UpdateAllEntryInputs();
                    this._EntriesVisible = true;
                }
            }
        }

        public void ResetAllEntries()
        {
            this._SelectedEntry = null;
            this._ParentStackPanel.Children.Clear();
            this._Entries.Clear();
            this._EntriesVisible = false;
        }

        /// <summary>
        /// Rows pair inputs and results by list position, so datumResultsList needs at least as
        /// many items as datumInputsList. Each row's handlers are attached before SetDatum is
        /// called.
        /// </summary>
        public void AddAllEntries(List<DatumInputs> datumInputsList, List<DatumResults> datumResultsList)
        {
            ResetAllEntries();

            // Create new "datum sensor grid live status entity" for the panel.
            for (int index = 0; index < datumInputsList.Count; index++)
            {
                DatumLiveStatusUserControl ctrl = new DatumLiveStatusUserControl();

                ctrl.Height = 20;
                ctrl.Margin = new Thickness(0, -1, 0, -1);
                ctrl.HorizontalAlignment = HorizontalAlignment.Stretch;

                ctrl.SelectionToggledEvent += OnLiveStatusEntrySelectionToggledEvent;
                ctrl.ShowROIToggledEvent += OnLiveStatusEntryShowROIToggledEvent;
                ctrl.SetDatum(datumInputsList[index], datumResultsList[index]);
                this._Entries.Add(ctrl);
            }

            // Sort the list based on register bit index...
            this._Entries.Sort(delegate (DatumLiveStatusUserControl x, DatumLiveStatusUserControl y)
            {
                // Orders rows by ascending register bit index; for example, indexes 3, 0, 1 are
                // shown top to bottom as 0, 1, 3. List.Sort is not stable, so rows with equal
                // indexes may swap.
                return x.Inputs.RegisterBitIndex.CompareTo(y.Inputs.RegisterBitIndex);
            });

            foreach (DatumLiveStatusUserControl ctrl in _Entries)
            {
                this._ParentStackPanel.Children.Add(ctrl);
            }
        }

        /// <summary>
        /// Clicking the selected row deselects it and raises only EntryDeSelected. Clicking another
        /// row raises EntryDeSelected with the old row's index first, then EntrySelected with the
        /// new one.
        /// </summary>
        private void OnLiveStatusEntrySelectionToggledEvent(object sender, DatumLiveStatusUserControl.EventArgs e)
        {
            if (sender is DatumLiveStatusUserControl)
            {
                DatumLiveStatusUserControl status = sender as DatumLiveStatusUserControl;

                // There's already a selected LiveStatus entry...
                if (this._SelectedEntry != null)
                {
                    // Deselect it...
                    this._SelectedEntry.IsSelected = false;
                    FireEventEntryDeSelected(this._SelectedEntry.Inputs.RegisterBitIndex);

                    // Was it the same entry?  Then leave...
                    if (status == this._SelectedEntry)
                    {
                        this._SelectedEntry = null;
                        return;
                    }
                }

                // Select it...
                this._SelectedEntry = status;
                this._SelectedEntry.IsSelected = true;
                FireEventEntrySelected(this._SelectedEntry.Inputs.RegisterBitIndex);
            }
        }

        private void OnLiveStatusEntryShowROIToggledEvent(object sender, DatumLiveStatusUserControl.EventArgs e)
        {
            if (sender is DatumLiveStatusUserControl)
            {
                DatumLiveStatusUserControl status = sender as DatumLiveStatusUserControl;

                // Reads the row's current ShowROI value to decide which of the two events to
                // raise.
                if (status.ShowROI == true)
                {
                    // Flag to enable operation.
                    FireEventEntryShowROIEnabled(status.Inputs.RegisterBitIndex);
                }
                else
                {
                    // Flag to disable operation.
                    FireEventEntryShowROIDisabled(status.Inputs.RegisterBitIndex);
                }
            }
        }

        /// <summary>
        /// Returns false when no row has the index. Otherwise it sets IsSelected on the first match
        /// and records that row as selected even when newState is false. It raises no events and
        /// leaves the previously selected row's IsSelected as it was.
        /// </summary>
        public bool ForceSelection(int registerBitIndex, bool newState)
        {
            foreach (DatumLiveStatusUserControl status in this._Entries)
            {
                if (status.Inputs.RegisterBitIndex == registerBitIndex)
                {
                    status.IsSelected = newState;
                    this._SelectedEntry = status;
                    return true;
                }
            }

            return false;
        }

        public void UpdateAllEntryInputs()
        {
            foreach (DatumLiveStatusUserControl status in this._Entries)
            {
                status.UpdateInputs();
            }
        }

        /// <summary>
        /// Returns false, doing nothing, when no row is selected.
        /// </summary>
        public bool UpdateSelectedEntryInputs()
        {
            if (this._SelectedEntry == null)
            {
                return false;
            }

            this._SelectedEntry.UpdateInputs();
            return true;
        }

        public void UpdateAllEntriesResults()
        {
            foreach (DatumLiveStatusUserControl status in this._Entries)
            {
                status.UpdateResults();
            }
        }
    }
}

/*
 * Holds a wrapping row of small map entries, one per register bit, with at most one selected
 * through clicks. Entries are created from the highest bit down, so list position p holds bit
 * maximumEntries − p, and SetDatum finds bit b at position maximumEntries − b. A click raises
 * EntryDeSelected for the previous entry before EntrySelected for the new one, and clicking the
 * selected entry only deselects it. ResetAllEntries disables every entry and can also drop them
 * all, so that InitializeAllEntries can build a new set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for DatumMapEntriesPanelUserControl.xaml
    /// </summary>
    public partial class DatumMapEntriesPanelUserControl : UserControl
    {
        public class EventArgs
        {
            public int BitIndex;
            public EventArgs(int bitIndex)
            {
                this.BitIndex = bitIndex;
            }
        }
        public event EventHandler<EventArgs> EntrySelected;
        public event EventHandler<EventArgs> EntryDeSelected;
        private void FireEventEntrySelected(int bitIndex)
        {
            EventHandler<EventArgs> handler = this.EntrySelected;
            if (handler != null)
            {
                EventArgs args = new EventArgs(bitIndex);
                handler(this, args);
            }
        }
        private void FireEventEntryDeSelected(int bitIndex)
        {
            EventHandler<EventArgs> handler = this.EntryDeSelected;
            if (handler != null)
            {
                EventArgs args = new EventArgs(bitIndex);
                handler(this, args);
            }
        }

        private List<DatumMapEntryUserControl> _Entries = new List<DatumMapEntryUserControl>();
        private int _MaximumEntries = 0;
        private DatumMapEntryUserControl _SelectedEntry = null;

        public DatumMapEntriesPanelUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// New entries are appended to any already present, so call ResetAllEntries(true) first
        /// when rebuilding; a maximumEntries of 0 creates nothing.
        /// </summary>
        public void InitializeAllEntries(int maximumEntries)
        {
            this._MaximumEntries = maximumEntries;
            this._SelectedEntry = null;
            for (int bitIndex = this._MaximumEntries; bitIndex > 0; --bitIndex)
            {
                DatumMapEntryUserControl entry = new DatumMapEntryUserControl();
                entry.Width = 16;
                entry.Height = 37;
                entry.Margin = new Thickness(3, 0, 0, 0);
                // Each entry starts disabled and is labelled with its own bit index.
                entry.SetDatumDisabled(bitIndex);
                entry.IsSelected = false;
                _ParentWrapPanel.Children.Add(entry);
                this._Entries.Add(entry);
                entry.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnMapEntryMouseLeftButtonDown);
            }
        }

        public void ResetAllEntries(bool clearAllMapEntries)
        {
            if (this._SelectedEntry != null)
            {
                // Listeners hear about the lost selection before the entries are reset.
                this.FireEventEntryDeSelected(this._SelectedEntry.BitIndex);
            }
            this._SelectedEntry = null;
            foreach (DatumMapEntryUserControl entry in this._Entries)
            {
                entry.IsSelected = false;
                entry.SetDatumDisabled(entry.BitIndex);
            }
            if (clearAllMapEntries == true)
            {
                this._MaximumEntries = 0;
                this._Entries.Clear();
                this._ParentWrapPanel.Children.Clear();
            }
        }

        /// <summary>
        /// Sets only the visual state of the first entry with that bit. It leaves the click-tracked
        /// selection unchanged and fires no event.
        /// </summary>
        public bool ForceSelection(int registerBitIndex, bool newState)
        {
            foreach (DatumMapEntryUserControl entry in this._Entries)
            {
                if (entry.BitIndex == registerBitIndex)
                {
                    entry.IsSelected = newState;
                    return true;
                }
            }
            return false;
        }

        private void OnMapEntryMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is DatumMapEntryUserControl)
            {
                DatumMapEntryUserControl entry = (DatumMapEntryUserControl)sender;
                if (this._SelectedEntry != null)
                {
                    this._SelectedEntry.IsSelected = false;
                    this.FireEventEntryDeSelected(this._SelectedEntry.BitIndex);
                    // Clicking the entry that is already selected toggles it off.
                    if (entry == this._SelectedEntry)
                    {
                        this._SelectedEntry = null;
                        return;
                    }
                }
                this._SelectedEntry = entry;
                this._SelectedEntry.IsSelected = true;
                this.FireEventEntrySelected(this._SelectedEntry.BitIndex);
            }
        }

        public bool SetDatum(DatumInputs inputs, DatumResults results)
        {
            // Bit indices are 1-based; e.g. with 32 entries, bit 1 goes to position 31, the last
            // entry built. This relies on the list holding exactly _MaximumEntries entries in
            // build order.
            if (inputs.RegisterBitIndex < 1 || inputs.RegisterBitIndex > this._MaximumEntries)
            {
                return false;
            }
            this._Entries[this._MaximumEntries - inputs.RegisterBitIndex].SetDatum(inputs, results);
            return true;
        }

        /// <summary>
        /// Shows each entry's latched state as 1 or 0; entries that have no results object are left
        /// as they are.
        /// </summary>
        public void UpdateAllResults()
        {
            foreach (DatumMapEntryUserControl entry in this._Entries)
            {
                if (entry.Results != null)
                {
                    entry.SetValue(entry.Results.LatchedState == true ? 1 : 0);
                }
            }
        }
    }
}

/*
 * Builds the header row of the sensor list: nine column headings, each configured with a label and
 * a pair of ascending and descending sort options, plus a select-all checkbox. A click on a
 * heading's hit-test rectangle cycles that heading's arrow state, clears the arrows on every other
 * heading, and raises SortEvent with the heading's sort option. ForceSortMode and
 * ForceSelectAllCheckbox let the owner set the shown sort arrow and checkbox state from outside.
 * ForceSortMode never raises SortEvent, and ForceSelectAllCheckbox suppresses SelectAllEvent while
 * it changes the checkbox. _AllHeadings is the shared list that arrow clearing relies on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TOFViewer
{
    /// <summary>
    /// Event data for SortEvent. SortOption is a public mutable field, and one instance goes to
    /// every subscriber, so a handler can change the value that later handlers see.
    /// </summary>
    public class SortEventArgs : EventArgs
    {
        public SensorSortingOptions SortOption;
        public SortEventArgs(SensorSortingOptions sortOption)
        {
            SortOption = sortOption;
        }
    }

    /// <summary>
    /// Event data for SelectAllEvent, carrying the checkbox's new state. The readonly field keeps
    /// handlers from altering it.
    /// </summary>
    public class SelectAllEventArgs : EventArgs
    {
        public readonly bool AllSelected;

        public SelectAllEventArgs(bool allSelected)
        {
            AllSelected = allSelected;
        }
    }

    /// <summary>
    /// Interaction logic for SensorListEntryHeaderUserControl.xaml
    /// </summary>
    public partial class SensorListEntryHeaderUserControl : UserControl
    {
        public event EventHandler<SortEventArgs> SortEvent;
        /// <summary>
        /// The delegate is copied into a local before the null check, so a subscriber removed on
        /// another thread between the check and the call cannot cause a null invocation.
        /// </summary>
        void FireSortEvent(SensorSortingOptions sortOption)
        {
            var handler = SortEvent;
            if (handler != null)
            {
                handler(this, new SortEventArgs(sortOption));
            }
        }

        public event EventHandler<SelectAllEventArgs> SelectAllEvent;
        /// <summary>
        /// Raises SelectAllEvent unless ForceSelectAllCheckbox is in the middle of changing the
        /// checkbox, so programmatic changes do not echo back to the owner as user selections.
        /// </summary>
        void FireSelectAllEvent(bool allSelected)
        {
            if (!_InhibitSelectAllCheckboxEvents)
            {
                var handler = SelectAllEvent;
                if (handler != null)
                {
                    handler(this, new SelectAllEventArgs(allSelected));
                }
            }
        }

        /// <summary>
        /// Each heading gets its label and its ascending/descending pair, a click handler on its
        /// hit-test rectangle, and a place in _AllHeadings. A new column needs all three plus cases
        /// in ForceSortMode, or its arrows will not be cleared or forced. _AllHeadings already
        /// exists here because field initializers run before the constructor body.
        /// </summary>
        public SensorListEntryHeaderUserControl()
        {
            InitializeComponent();

            _StatusHeadingUserControl.Configure("Status",
                                                SensorSortingOptions.STATUS_ASCENDING,
                                                SensorSortingOptions.STATUS_DESCENDING);
            _StatusHeadingUserControl._HitTestRectangle.MouseLeftButtonDown += OnHeadingStatusSortClicked;
            _AllHeadings.Add(_StatusHeadingUserControl);

            _IPAddressHeadingUserControl.Configure("IP Address",
                                                   SensorSortingOptions.IP_ADDRESS_ASCENDING,
                                                   SensorSortingOptions.IP_ADDRESS_DESCENDING);
            _IPAddressHeadingUserControl._HitTestRectangle.MouseLeftButtonDown += OnHeadingIPAddressSortClicked;
            _AllHeadings.Add(_IPAddressHeadingUserControl);

            _NameHeadingUserControl.Configure("Sensor Name",
                                              SensorSortingOptions.NAME_ASCENDING,
                                              SensorSortingOptions.NAME_DESCENDING);
            _NameHeadingUserControl._HitTestRectangle.MouseLeftButtonDown += OnHeadingNameSortClicked;
            _AllHeadings.Add(_NameHeadingUserControl);

            _UpTimeHeadingUserControl.Configure("Up Time",
                                                SensorSortingOptions.UP_TIME_ASCENDING,
                                                SensorSortingOptions.UP_TIME_DESCENDING);
            _UpTimeHeadingUserControl._HitTestRectangle.MouseLeftButtonDown += OnHeadingUpTimeSortClicked;
            _AllHeadings.Add(_UpTimeHeadingUserControl);

            _FrameNumberHeadingUserControl.Configure("Frame#",
                                                     SensorSortingOptions.FRAME_NUMBER_ASCENDING,
                                                     SensorSortingOptions.FRAME_NUMBER_DESCENDING);
            _FrameNumberHeadingUserControl._HitTestRectangle.MouseLeftButtonDown += OnHeadingFrameNumberSortClicked;
            _AllHeadings.Add(_FrameNumberHeadingUserControl);

            _MACAddressHeadingUserControl.Configure("MAC",
                                                    SensorSortingOptions.MAC_ADDRESS_ASCENDING,
                                                    SensorSortingOptions.MAC_ADDRESS_DESCENDING);
            _MACAddressHeadingUserControl._HitTestRectangle.MouseLeftButtonDown += OnHeadingMACAddressSortClicked;
            _AllHeadings.Add(_MACAddressHeadingUserControl);

            _PLCIPAddressHeadingUserControl.Configure("PLC Address",
                                                      SensorSortingOptions.PLC_ADDRESS_ASCENDING,
                                                      SensorSortingOptions.PLC_ADDRESS_DESCENDING);
            _PLCIPAddressHeadingUserControl._HitTestRectangle.MouseLeftButtonDown += OnHeadingPLCIPAddressSortClicked;
            _AllHeadings.Add(_PLCIPAddressHeadingUserControl);

            _BuildNumberHeadingUserControl.Configure("Build#",
                                                     SensorSortingOptions.BUILD_NUMBER_ASCENDING,
                                                     SensorSortingOptions.BUILD_NUMBER_DESCENDING);
            _BuildNumberHeadingUserControl._HitTestRectangle.MouseLeftButtonDown += OnHeadingBuildNumberSortClicked;
            _AllHeadings.Add(_BuildNumberHeadingUserControl);

            _ModelIDHeadingUserControl.Configure("Model ID",
                                                 SensorSortingOptions.MODEL_ID_ASCENDING,
                                                 SensorSortingOptions.MODEL_ID_DESCENDING);
            _ModelIDHeadingUserControl._HitTestRectangle.MouseLeftButtonDown += OnHeadingModelIDSortClicked;
            _AllHeadings.Add(_ModelIDHeadingUserControl);
        }

        /// <summary>
        /// Holds every configured heading, in constructor order. HideAllSortOptions walks this
        /// list, so a heading left out would keep a stale arrow after another column is chosen.
        /// </summary>
        private List<SensorListEntryHeadingUserControl> _AllHeadings = new List<SensorListEntryHeadingUserControl>();

        /// <summary>
        /// Clears all arrows, then shows the arrow for sortOption on its heading, without raising
        /// SortEvent, so the owner can restore a sort state silently. For example, NAME_DESCENDING
        /// hides every arrow and then shows only the Name heading's down arrow. NONE, or any value
        /// without a case, falls to default and leaves every arrow hidden.
        /// </summary>
        public void ForceSortMode(SensorSortingOptions sortOption)
        {
            HideAllSortOptions();

            switch (sortOption)
            {
                case SensorSortingOptions.STATUS_ASCENDING:
                    {
                        _StatusHeadingUserControl.ShowSortArrow(true, false);
                        break;
                    }
                case SensorSortingOptions.STATUS_DESCENDING:
                    {
                        _StatusHeadingUserControl.ShowSortArrow(false, true);
                        break;
                    }

                case SensorSortingOptions.NAME_ASCENDING:
                    {
                        _NameHeadingUserControl.ShowSortArrow(true, false);
                        break;
                    }
                case SensorSortingOptions.NAME_DESCENDING:
                    {
                        _NameHeadingUserControl.ShowSortArrow(false, true);
                        break;
                    }

                case SensorSortingOptions.IP_ADDRESS_ASCENDING:
                    {
                        _IPAddressHeadingUserControl.ShowSortArrow(true, false);
                        break;
                    }
                case SensorSortingOptions.IP_ADDRESS_DESCENDING:
                    {
                        _IPAddressHeadingUserControl.ShowSortArrow(false, true);
                        break;
                    }

                case SensorSortingOptions.UP_TIME_ASCENDING:
                    {
                        _UpTimeHeadingUserControl.ShowSortArrow(true, false);
                        break;
                    }
                case SensorSortingOptions.UP_TIME_DESCENDING:
                    {
                        _UpTimeHeadingUserControl.ShowSortArrow(false, true);
                        break;
                    }

                case SensorSortingOptions.FRAME_NUMBER_ASCENDING:
                    {
                        _FrameNumberHeadingUserControl.ShowSortArrow(true, false);
                        break;
                    }
                case SensorSortingOptions.FRAME_NUMBER_DESCENDING:
                    {
                        _FrameNumberHeadingUserControl.ShowSortArrow(false, true);
                        break;
                    }

                case SensorSortingOptions.MAC_ADDRESS_ASCENDING:
                    {
                        _MACAddressHeadingUserControl.ShowSortArrow(true, false);
                        break;
                    }
                case SensorSortingOptions.MAC_ADDRESS_DESCENDING:
                    {
                        _MACAddressHeadingUserControl.ShowSortArrow(false, true);
                        break;
                    }

                case SensorSortingOptions.BUILD_NUMBER_ASCENDING:
                    {
                        _BuildNumberHeadingUserControl.ShowSortArrow(true, false);
                        break;
                    }
                case SensorSortingOptions.BUILD_NUMBER_DESCENDING:
                    {
                        _BuildNumberHeadingUserControl.ShowSortArrow(false, true);
                        break;
                    }

                case SensorSortingOptions.PLC_ADDRESS_ASCENDING:
                    {
                        _PLCIPAddressHeadingUserControl.ShowSortArrow(true, false);
                        break;
                    }
                case SensorSortingOptions.PLC_ADDRESS_DESCENDING:
                    {
                        _PLCIPAddressHeadingUserControl.ShowSortArrow(false, true);
                        break;
                    }

                case SensorSortingOptions.MODEL_ID_ASCENDING:
                    {
                        _ModelIDHeadingUserControl.ShowSortArrow(true, false);
                        break;
                    }
                case SensorSortingOptions.MODEL_ID_DESCENDING:
                    {
                        _ModelIDHeadingUserControl.ShowSortArrow(false, true);
                        break;
                    }

                // Unmatched options keep the all-hidden state left by HideAllSortOptions.
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Passing false, false hides both arrows on every heading in _AllHeadings.
        /// </summary>
        void HideAllSortOptions()
        {
            foreach (var headingUserControl in _AllHeadings)
            {
                headingUserControl.ShowSortArrow(false, false);
            }
        }

        /// <summary>
        /// Moves the clicked heading through a two-state cycle: no arrow or descending goes to
        /// ascending, and ascending goes to descending. If both arrows were visible, no branch
        /// matches and both stay shown.
        /// </summary>
        void HandleSortToggleReqest(SensorListEntryHeadingUserControl headingUserControl)
        {
            SensorSortingOptions sortOption = SensorSortingOptions.NONE;

            // The current arrow state must be read before HideAllSortOptions below. That call
            // resets it to false, false, which would make every click choose ascending.
            bool newSortAscending = headingUserControl.IsSortUpAscendingVisible;
            bool newSortDescending = headingUserControl.IsSortDownDescendingVisible;

            if ((!newSortAscending) && (!newSortDescending))
            {
                newSortAscending = true;
                newSortDescending = false;
            }
            else if ((newSortAscending) && (!newSortDescending))
            {
                newSortAscending = false;
                newSortDescending = true;
            }
            else if ((!newSortAscending) && (newSortDescending))
            {
                newSortAscending = true;
                newSortDescending = false;
            }

            // Clearing every heading first means at most one column shows an arrow after the
            // click.
            HideAllSortOptions();
            headingUserControl.ShowSortArrow(newSortAscending, newSortDescending);
            // SortOption is read from the heading after its arrows are updated, so the event
            // carries what the heading reports for its new state. The NONE initial value is always
            // overwritten.
            sortOption = headingUserControl.SortOption;

            FireSortEvent(sortOption);
        }

        /// <summary>
        /// True only while ForceSelectAllCheckbox assigns IsChecked; FireSelectAllEvent checks it.
        /// </summary>
        bool _InhibitSelectAllCheckboxEvents = false;
        /// <summary>
        /// Sets the select-all checkbox to newForcedState without raising SelectAllEvent.
        /// Convert.ToBoolean turns a null (indeterminate) IsChecked into false, so forcing false on
        /// an indeterminate box does nothing, while forcing true checks it.
        /// </summary>
        public void ForceSelectAllCheckbox(bool newForcedState)
        {
            if (Convert.ToBoolean(_SelectionCheckBox.IsChecked) != newForcedState)
            {
                // WPF raises Checked and Unchecked synchronously inside the IsChecked setter, so
                // setting the flag before the assignment and clearing it after covers any handler
                // that reaches FireSelectAllEvent.
                _InhibitSelectAllCheckboxEvents = true;
                _SelectionCheckBox.IsChecked = newForcedState;
                _InhibitSelectAllCheckboxEvents = false;
            }
        }

        /// <summary>
        /// Each heading's click handler forwards its own heading to HandleSortToggleReqest and
        /// ignores the sender argument.
        /// </summary>
        void OnHeadingStatusSortClicked(object sender, MouseButtonEventArgs e)
        {
            HandleSortToggleReqest(_StatusHeadingUserControl);
        }
        void OnHeadingIPAddressSortClicked(object sender, MouseButtonEventArgs e)
        {
            HandleSortToggleReqest(_IPAddressHeadingUserControl);
        }

        void OnHeadingNameSortClicked(object sender, MouseButtonEventArgs e)
        {
            HandleSortToggleReqest(_NameHeadingUserControl);
        }

        void OnHeadingUpTimeSortClicked(object sender, MouseButtonEventArgs e)
        {
            HandleSortToggleReqest(_UpTimeHeadingUserControl);
        }

        void OnHeadingFrameNumberSortClicked(object sender, MouseButtonEventArgs e)
        {
            HandleSortToggleReqest(_FrameNumberHeadingUserControl);
        }

        void OnHeadingMACAddressSortClicked(object sender, MouseButtonEventArgs e)
        {
            HandleSortToggleReqest(_MACAddressHeadingUserControl);
        }

        void OnHeadingPLCIPAddressSortClicked(object sender, MouseButtonEventArgs e)
        {
            HandleSortToggleReqest(_PLCIPAddressHeadingUserControl);
        }

        void OnHeadingBuildNumberSortClicked(object sender, MouseButtonEventArgs e)
        {
            HandleSortToggleReqest(_BuildNumberHeadingUserControl);
        }

        void OnHeadingModelIDSortClicked(object sender, MouseButtonEventArgs e)
        {
            HandleSortToggleReqest(_ModelIDHeadingUserControl);
        }

        /// <summary>
        /// The Checked and Unchecked handlers map the checkbox state straight to SelectAllEvent,
        /// subject to the inhibit flag.
        /// </summary>
        void OnSelectAllSensorsChecked(object sender, RoutedEventArgs e)
        {
            FireSelectAllEvent(true);
        }

        void OnSelectAllSensorsUnChecked(object sender, RoutedEventArgs e)
        {
            FireSelectAllEvent(false);
        }
    }
}

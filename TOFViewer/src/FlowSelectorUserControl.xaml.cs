/*
 * Presents four direction tiles in a row and keeps exactly one of them highlighted, exposing the
 * choice as an integer code in FlowDirectionSelection. A left-button release on a tile goes to the
 * shared handler, which maps that tile to its code and assigns the property. The setter then
 * clears every tile and highlights the one matching the code. PropertyChanged is raised from the
 * click handler, not from the setter, so assigning the property from code updates the highlight
 * without notifying listeners.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for FlowSelectorUserControl.xaml
    /// </summary>
    public partial class FlowSelectorUserControl : UserControl, INotifyPropertyChanged
    {
        #region IPropertyChanged Definitions
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the click handler calls this, once per click on a known tile.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Private Declarations
        /// <summary>
        /// These four tiles are the only children added to the stack panel, and the click handler
        /// identifies them by reference.
        /// </summary>
        private FlowDirectionSelectionUserControl NEGATIVE_X_SELECTION = new FlowDirectionSelectionUserControl();
        private FlowDirectionSelectionUserControl POSITIVE_X_SELECTION = new FlowDirectionSelectionUserControl();
        private FlowDirectionSelectionUserControl NEGATIVE_Y_SELECTION = new FlowDirectionSelectionUserControl();
        private FlowDirectionSelectionUserControl POSITIVE_Y_SELECTION = new FlowDirectionSelectionUserControl();
        #endregion

        #region Constructor
        public FlowSelectorUserControl()
        {
            // This must run before any tile is added, because it creates _SelectorsStackPanel.
            InitializeComponent();

            // Create the four selections
            NEGATIVE_X_SELECTION.SetLeftX();
            // The tile is highlighted directly here because the backing field already starts at 2,
            // so assigning 2 through the setter would return early and leave nothing highlighted.
            NEGATIVE_X_SELECTION.IsSelected = true;
            NEGATIVE_X_SELECTION.Width = 46;
            NEGATIVE_X_SELECTION.Height = 37;
            // The outer edges get 1 and the inner edges get 2, so neighbouring tiles end up 4
            // apart.
            NEGATIVE_X_SELECTION.Margin = new Thickness(1, 1, 2, 1);
            // All four tiles share this handler, which decides the code by comparing the sender
            // against each field.
            NEGATIVE_X_SELECTION.MouseLeftButtonUp += OnDirectionSelectionMouseLeftButtonUp;
            _SelectorsStackPanel.Children.Add(NEGATIVE_X_SELECTION);

            POSITIVE_X_SELECTION.SetRightX();
            POSITIVE_X_SELECTION.IsSelected = false;
            POSITIVE_X_SELECTION.Width = 46;
            POSITIVE_X_SELECTION.Height = 37;
            POSITIVE_X_SELECTION.Margin = new Thickness(2, 1, 2, 1);
            POSITIVE_X_SELECTION.MouseLeftButtonUp += OnDirectionSelectionMouseLeftButtonUp;
            _SelectorsStackPanel.Children.Add(POSITIVE_X_SELECTION);

            NEGATIVE_Y_SELECTION.SetDownY();
            NEGATIVE_Y_SELECTION.IsSelected = false;
            NEGATIVE_Y_SELECTION.Width = 46;
            NEGATIVE_Y_SELECTION.Height = 37;
            NEGATIVE_Y_SELECTION.Margin = new Thickness(2, 1, 2, 1);
            NEGATIVE_Y_SELECTION.MouseLeftButtonUp += OnDirectionSelectionMouseLeftButtonUp;
            _SelectorsStackPanel.Children.Add(NEGATIVE_Y_SELECTION);

            POSITIVE_Y_SELECTION.SetUpY();
            POSITIVE_Y_SELECTION.IsSelected = false;
            POSITIVE_Y_SELECTION.Width = 46;
            POSITIVE_Y_SELECTION.Height = 37;
            POSITIVE_Y_SELECTION.Margin = new Thickness(2, 1, 1, 1);
            POSITIVE_Y_SELECTION.MouseLeftButtonUp += OnDirectionSelectionMouseLeftButtonUp;
            _SelectorsStackPanel.Children.Add(POSITIVE_Y_SELECTION);
        }
        #endregion

        #region Mouse Events
        private void OnDirectionSelectionMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            FlowDirectionSelectionUserControl sentFlowDirectionSelectionUserControl = null;

            // Any sender other than a tile is ignored, so no code is set and no notification is
            // raised.
            if (!(sender is FlowDirectionSelectionUserControl))
            {
                return;
            }

            sentFlowDirectionSelectionUserControl = sender as FlowDirectionSelectionUserControl;

            // The codes are NEGATIVE_X 2, POSITIVE_X 1, NEGATIVE_Y 4 and POSITIVE_Y 3, and the
            // setter's switch uses the same mapping.
            if (sentFlowDirectionSelectionUserControl == NEGATIVE_X_SELECTION)
            {
                FlowDirectionSelection = 2;
                // The notification is raised even when the tile was already selected, because the
                // setter's early return does not stop this call.
                NotifyPropertyChanged("FlowDirectionSelection");
            }
            else if (sentFlowDirectionSelectionUserControl == POSITIVE_X_SELECTION)
            {
                FlowDirectionSelection = 1;
                NotifyPropertyChanged("FlowDirectionSelection");
            }
            else if (sentFlowDirectionSelectionUserControl == NEGATIVE_Y_SELECTION)
            {
                FlowDirectionSelection = 4;
                NotifyPropertyChanged("FlowDirectionSelection");
            }
            else if (sentFlowDirectionSelectionUserControl == POSITIVE_Y_SELECTION)
            {
                FlowDirectionSelection = 3;
                NotifyPropertyChanged("FlowDirectionSelection");
            }
        }
        #endregion

        #region Private Methods
        private void DeselectAll()
        {
            // This assumes every child is a FlowDirectionSelectionUserControl, which holds for the
            // four tiles the constructor adds.
            for (Int32 i = 0; i < _SelectorsStackPanel.Children.Count; i++)
            {
                (_SelectorsStackPanel.Children[i] as FlowDirectionSelectionUserControl).IsSelected = false;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The starting value of 2 matches the NEGATIVE_X tile that the constructor highlights.
        /// </summary>
        private Int32 _FlowDirectionSelection = 2;
        public Int32 FlowDirectionSelection
        {
            get { return _FlowDirectionSelection; }
            set
            {
                // When the value is unchanged, the highlight is left exactly as it is.
                if (value == _FlowDirectionSelection)
                {
                    return;
                }

                _FlowDirectionSelection = value;

                // Every tile is cleared before one is highlighted, so at most one tile is ever
                // selected.
                DeselectAll();

                switch (_FlowDirectionSelection)
                {
                    case 2:
                        NEGATIVE_X_SELECTION.IsSelected = true;
                        break;
                    case 1:
                        POSITIVE_X_SELECTION.IsSelected = true;
                        break;
                    case 4:
                        NEGATIVE_Y_SELECTION.IsSelected = true;
                        break;
                    case 3:
                        POSITIVE_Y_SELECTION.IsSelected = true;
                        break;
                    // Any code outside 1 to 4 is stored, but every tile stays cleared.
                    default:
                        break;
                }
                return;
            }
        }
        #endregion
    }
}

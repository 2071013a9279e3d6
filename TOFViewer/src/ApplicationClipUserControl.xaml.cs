using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
    {
    /// <summary>
    /// Interaction logic for ApplicationClipUserControl.xaml
    /// </summary>
    public partial class ApplicationClipUserControl : UserControl
        {
        //**********************************************************************
        //**********************************************************************
        // Data members
        //**********************************************************************
        //**********************************************************************

        #region Data Members

        private bool _IsClipped;

        #endregion


        //**********************************************************************
        //**********************************************************************
        // Constructors and initialization
        //**********************************************************************
        //**********************************************************************
        #region Constructors and initialization

        public ApplicationClipUserControl()
            {
            InitializeComponent();
            ShowClippedState();
            }

        #endregion

        /// <summary>
        /// Update the display control from the current value
        /// </summary>
        void ShowClippedState()
            {
            // Note that the visibility states are reversed since the image contains slits to show the *other* image.
            if (_IsClipped)
                {
                _NotClippedROIImage.Visibility = System.Windows.Visibility.Collapsed;
                _ClippedROIImage.Visibility = System.Windows.Visibility.Visible;
                }
            else
                {
                _ClippedROIImage.Visibility = System.Windows.Visibility.Collapsed;
                _NotClippedROIImage.Visibility = System.Windows.Visibility.Visible;
                }
            }



        /// <summary>
        /// Contains the state of the checkbox for whether or not to clip beyond the ROI.
        /// </summary>
        public bool ClipExterior
            {
            get
                {
                return _IsClipped;
                }
            set
                {
                // An unchanged value returns before ShowClippedState; the constructor has already
                // shown the initial, not-clipped state.
                if (value == _IsClipped)
                    {
                    return;
                    }

                _IsClipped = value;
                ShowClippedState();

                }

            }
        }
    }

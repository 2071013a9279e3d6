/*
 * Sizes both text lines to one shared font size taken from the control's set Height and Width. The
 * size is first clamped to 8 to 72, then shrunk to fit the width of the first line's text, and
 * never goes below 8.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for TeachLocateSideFaceUserControl.xaml
    /// </summary>
    public partial class TeachLocateSideFaceUserControl : UserControl
    {
        #region Constructor
        public TeachLocateSideFaceUserControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods
        public void AutoScaleComponents()
        {
            Double i_UserControlHeight = this.Height;
            Double i_UserControlWidth = this.Width;

            Double textHeightToBoundingHeight = 0.15;
            // For example, a Height of 200 gives 0.15 × 200 = 30.
            Double proposedFontSize = textHeightToBoundingHeight * i_UserControlHeight;
            if (proposedFontSize < 8)
            {
                proposedFontSize = 8;
            }
            if (proposedFontSize > 72)
            {
                proposedFontSize = 72;
            }

            // For example, a 20-character line at size 30 needs 600, which is more than 1.3 × a
            // Width of 300 (390), so the size becomes floor(390 / 20) = 19. An empty first line
            // skips this step, which avoids a division by zero.
            if ((proposedFontSize * _Line1Label.Text.Length) > (i_UserControlWidth * 1.3))
            {
                proposedFontSize = (i_UserControlWidth * 1.3) / _Line1Label.Text.Length;
                proposedFontSize = Math.Floor(proposedFontSize);
            }

            // Re-clamping is needed because a long first line can push the width-fitted size below
            // 8.
            if (proposedFontSize < 8)
            {
                proposedFontSize = 8;
            }

            _Line1Label.FontSize = proposedFontSize;
            _Line2Label.FontSize = proposedFontSize;
        }
        #endregion
    }
}

/*
 * Sizes the _DimensionLabel font from this control's Height and Width, clamped to 8–72 and shrunk
 * to fit long text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for BinFillScaleFaceUserControl.xaml
    /// </summary>
    public partial class BinFillScaleFaceUserControl : UserControl
    {
        public BinFillScaleFaceUserControl()
        {
            InitializeComponent();
        }

        public void AutoScaleComponents()
        {
            // Attempt to scale everything we own
            double newHeight = this.Height;
            double newWidth = this.Width;
            
            // Scale label
            double labelFontSize = 0.15 * newHeight;
            if (labelFontSize < 8) labelFontSize = 8;
            if (labelFontSize > 72) labelFontSize = 72;
            // Font size times character count is a rough text width. For example, Width 100, 10
            // characters and Height 200 give 30, and 300 > 130 shrinks it to 13. Empty text never
            // enters here, so there is no division by zero.
            if ((labelFontSize * _DimensionLabel.Text.Length) > (newWidth * 1.3))
            {
                labelFontSize = newWidth * 1.3 / _DimensionLabel.Text.Length;
                labelFontSize = Math.Floor(labelFontSize);
            }

            // The width-based shrink can drop below 8, so clamp again.
            if (labelFontSize < 8) labelFontSize = 8;
            _DimensionLabel.FontSize = labelFontSize;
        }
    }
}

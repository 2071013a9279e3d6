/*
 * Renders the bin as an open-topped 3D box with translucent grey walls. It can paint the bin's
 * length and width in millimetres onto the outer walls.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TOFViewer
{
    internal class RenderedBinFillContainer3D : RenderedBox3D
    {
        /// <summary>
        /// Static and public, so it is shared by every container; UpdateDimensioningLabels replaces
        /// its Material2, 3, 5 and 6, and that affects all users of this set.
        /// </summary>
        public static readonly RenderedMaterialSet SideWallExteriors = new RenderedMaterialSet(
                "BinFillExteriors",
                Color.FromArgb(0xCC, 0xBB, 0xBB, 0xBB),
                Color.FromArgb(0xCC, 0xCC, 0xCC, 0xCC),
                Color.FromArgb(0xCC, 0xAA, 0xAA, 0xAA)); 

        private static RenderedMaterialSet SideWallInteriors = new RenderedMaterialSet(
                "BinFillInteriors",
                Color.FromArgb(0xCC, 0x66, 0x66, 0x66),
                Color.FromArgb(0xCC, 0x88, 0x88, 0x88),
                Color.FromArgb(0xCC, 0x77, 0x77, 0x77));

        private BinFillScaleFaceUserControl _BinScaleLengthUserControl = new BinFillScaleFaceUserControl();
        private BinFillScaleFaceUserControl _BinScaleWidthUserControl = new BinFillScaleFaceUserControl();

        public RenderedBinFillContainer3D()
        {
            OutsideFaces = SideWallExteriors;
            InsideFaces = SideWallInteriors;

            XMultiplier = -1;
            YMultiplier = -1;

            ShowTop = false;
        }

        /// <summary>
        /// Each scale control is sized to the wall in mm and given the wall's current brush as its
        /// background. It is then wrapped in a VisualBrush that becomes the wall's new diffuse
        /// material. Material2Brush and Material3Brush are read before Material2 and Material3 are
        /// replaced.
        /// </summary>
        public void UpdateDimensioningLabels(int lengthX, int widthY, int heightZ)
        {
            // Update length scaling face

            _BinScaleLengthUserControl._DimensionLabel.Text = "←  " + lengthX.ToString() + "mm  →";
            _BinScaleLengthUserControl.Width = lengthX;
            _BinScaleLengthUserControl.Height = heightZ;
            _BinScaleLengthUserControl.Background = SideWallExteriors.Material2Brush;

            _BinScaleLengthUserControl.AutoScaleComponents();

            SideWallExteriors.Material2 = new DiffuseMaterial();
            SideWallExteriors.Material2.Brush = new VisualBrush(_BinScaleLengthUserControl);
            // Material5 reuses the same labelled material as Material2, and Material6 below does
            // the same with Material3.
            SideWallExteriors.Material5 = SideWallExteriors.Material2;

            // Update width scaling face

            _BinScaleWidthUserControl._DimensionLabel.Text = "←  " + widthY.ToString() + "mm  →";
            _BinScaleWidthUserControl.Width = widthY;
            _BinScaleWidthUserControl.Height = heightZ;
            _BinScaleWidthUserControl.Background = SideWallExteriors.Material3Brush;

            _BinScaleWidthUserControl.AutoScaleComponents();

            SideWallExteriors.Material3 = new DiffuseMaterial();
            SideWallExteriors.Material3.Brush = new VisualBrush(_BinScaleWidthUserControl);
            SideWallExteriors.Material6 = SideWallExteriors.Material3;
        }
    }
}

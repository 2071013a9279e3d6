/*
 * Draws the bin's top frame in opaque materials, starting with the green passing set. Callers
 * switch between that set and the red failing set.
 */
using System.Windows.Media;

namespace TOFViewer
{
    public class RenderedBinFillTopFrame3D : RenderedFrame3D
    {
        public static readonly RenderedMaterialSet PassingExteriors = new RenderedMaterialSet(
                "BinFillTopFramePassExteriors",
                Color.FromArgb(0xFF, 0x00, 0xFF, 0x00),
                Color.FromArgb(0xFF, 0x00, 0xFF, 0x00),
                Color.FromArgb(0xFF, 0x00, 0x99, 0x00),
                Color.FromArgb(0xFF, 0x00, 0x99, 0x00));

        /// <summary>
        /// Interior sets use darker shades of the same hue than their exterior sets.
        /// </summary>
        public static readonly RenderedMaterialSet PassingInteriors = new RenderedMaterialSet(
                "BinFillTopFramePassingInteriors",
                Color.FromArgb(0xFF, 0x00, 0xAA, 0x00),
                Color.FromArgb(0xFF, 0x00, 0xAA, 0x00),
                Color.FromArgb(0xFF, 0x00, 0x77, 0x00),
                Color.FromArgb(0xFF, 0x00, 0x77, 0x00));

        public static readonly RenderedMaterialSet FailingExteriors = new RenderedMaterialSet(
                "BinFillTopFrameFailingExteriors",
                Color.FromArgb(0xFF, 0xFF, 0x00, 0x00),
                Color.FromArgb(0xFF, 0xFF, 0x00, 0x00),
                Color.FromArgb(0xFF, 0x99, 0x00, 0x00),
                Color.FromArgb(0xFF, 0x99, 0x00, 0x00));

        public static readonly RenderedMaterialSet FailingInteriors = new RenderedMaterialSet(
                "BinFillTopFrameFailingInteriors",
                Color.FromArgb(0xFF, 0xAA, 0x00, 0x00),
                Color.FromArgb(0xFF, 0xAA, 0x00, 0x00),
                Color.FromArgb(0xFF, 0x77, 0x00, 0x00),
                Color.FromArgb(0xFF, 0x77, 0x00, 0x00));

        public RenderedBinFillTopFrame3D()
        {
            OutsideFaces = PassingExteriors;
            InsideFaces = PassingInteriors;

            XMultiplier = -1;
            YMultiplier = -1;
        }

        /// <summary>
        /// These swap whole static sets by reference. The sets are shared by all frames, so editing
        /// a set's colours instead of swapping would change every frame that uses it.
        /// </summary>
        public void SetPassingMaterials()
        {
            OutsideFaces = PassingExteriors;
            InsideFaces = PassingInteriors;
        }

        public void SetFailingMaterials()
        {
            OutsideFaces = FailingExteriors;
            InsideFaces = FailingInteriors;
        }
    }
}

using TOF3DLibrary;
using System.Windows.Media.Media3D;
using System.Windows.Markup;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// A model of the TOF sensor field-of-view region, for rendering with the <see cref="TOFViewer.RenderedViewport3D"/> control
    /// </summary>
    class RenderedSensorFOV3D : RenderedBox3D
    {
        /// <summary>
        /// Materials to use with the exterior faces of the FOV region
        /// </summary>
        public static RenderedMaterialSet Exteriors = new RenderedMaterialSet(
            "CameraFOVExteriors",
            Color.FromArgb(0x66, 0xff, 0xff, 0xff),
            Color.FromArgb(0x66, 0xff, 0x00, 0x00),
            Color.FromArgb(0x66, 0xbb, 0x00, 0x00));

        /// <summary>
        /// Materials to use with the interior faces of the FOV region
        /// </summary>
        public static RenderedMaterialSet Interiors = new RenderedMaterialSet(
            "CameraFOVExteriors",
            Color.FromArgb(0x66, 0xff, 0xff, 0xff),
            Color.FromArgb(0x66, 0xaa, 0x00, 0x00),
            Color.FromArgb(0x66, 0x77, 0x00, 0x00));

        /// <summary>
        /// Constructor
        /// </summary>
        public RenderedSensorFOV3D()
            : base()
        {
            // Every colour here has alpha 0x66, which is 102/255, or about 40% opacity.
            this.OutsideFaces = RenderedSensorFOV3D.Exteriors;
            // Unlike the body and connector, inside faces are set here, using darker reds than the
            // outside faces.
            this.InsideFaces = RenderedSensorFOV3D.Interiors;
            this.XMultiplier = -1.0;
            this.YMultiplier = -1.0;
            // Top and bottom are off, so only the four side walls are drawn, with both exterior
            // and interior materials.
            this.ShowTop = false;
            this.ShowBottom = false;
            this.ShowLeft = true;
            this.ShowRight = true;
            this.ShowBack = true;
            this.ShowFront = true;
        }
    }
}

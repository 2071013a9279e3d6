using System;
using TOF3DLibrary;
using System.Windows.Media.Media3D;
using System.Windows.Markup;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// A model of the 3-D body of TOF sensor, for rendering with the <see cref="TOFViewer.RenderedViewport3D"/> control
    /// </summary>
    public class RenderedSensorBody3D : RenderedBox3D
    {
        /// <summary>
        /// Materials to use with the faces of the body
        /// </summary>
        private static RenderedMaterialSet Exteriors = new RenderedMaterialSet(
            "CameraExteriors",
            Color.FromArgb(0xff, 0x22, 0x22, 0x22),
            Color.FromArgb(0xff, 0x44, 0x44, 0x44),
            Color.FromArgb(0xff, 0x66, 0x66, 0x66));

        /// <summary>
        /// Material to use with the top face
        /// </summary>
        private static DiffuseMaterial TopFaceMaterial = null;

        /// <summary>
        /// Static constructor
        /// </summary>
        static RenderedSensorBody3D()
        {
            // The static constructor runs once, before the first body is created. The pack URI
            // only resolves if the PNG is built into the application as a resource.
            TopFaceMaterial = new DiffuseMaterial(
                (
                    new ImageBrush()
                    {
                        ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/" + "media/bannersensortexture.png"))
                    }
                )
            );
            // This overwrites Material1 on the shared static set, so every sensor body gets the
            // texture in that slot.
            RenderedSensorBody3D.Exteriors.Material1 = TopFaceMaterial; 
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RenderedSensorBody3D() : base()
        {
            // All bodies share one material set, so changing Exteriors changes every instance.
            this.OutsideFaces = RenderedSensorBody3D.Exteriors;
            this.InsideFaces = null;
            // The connector and FOV models use the same -1 multipliers.
            this.XMultiplier = -1.0;
            this.YMultiplier = -1.0;
            this.ShowTop = true;
            this.ShowBottom = true;
            this.ShowLeft = true;
            this.ShowRight = true;
            this.ShowBack = true;
            this.ShowFront = true;
        }
    }
}

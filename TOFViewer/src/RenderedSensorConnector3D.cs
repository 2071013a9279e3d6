using TOF3DLibrary;
using System.Windows.Media.Media3D;
using System.Windows.Markup;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// A model of the top part of a TOF sensor, for rendering with the <see cref="TOFViewer.RenderedViewport3D"/> control
    /// </summary>
    public class RenderedSensorConnector3D : RenderedBox3D
    {
        /// <summary>
        /// Materials to use with the faces of the connector
        /// </summary>
        public static RenderedMaterialSet Exteriors = new RenderedMaterialSet(
            "ConnectorExteriors",
            Color.FromArgb(0xff, 0x77, 0x77, 0x77),
            Color.FromArgb(0xff, 0x99, 0x99, 0x99),
            Color.FromArgb(0xff, 0xcc, 0xcc, 0xcc));

        /// <summary>
        /// Constructor
        /// </summary>
        public RenderedSensorConnector3D()
            : base()
        {
            // Exteriors is public, static and shared by every connector. A change made anywhere
            // shows on all of them.
            this.OutsideFaces = RenderedSensorConnector3D.Exteriors;
            this.InsideFaces = null;
            this.XMultiplier = -1.0;
            this.YMultiplier = -1.0;
            this.ShowTop = true;
            this.ShowBottom = true;
            this.ShowLeft = true;
            // Only the right face is hidden. The sensor body shows all six faces.
            this.ShowRight = false;
            this.ShowBack = true;
            this.ShowFront = true;
        }
    }
}

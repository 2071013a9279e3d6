/*
 * Holds a named set of WPF diffuse materials built from three or four colors, which renderers read
 * through Material1 to Material6. Each color becomes a frozen SolidColorBrush wrapped in a frozen
 * DiffuseMaterial. Freezing makes both immutable and usable across threads, while the property
 * setters can still swap in other materials.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TOFViewer
{
    public class RenderedMaterialSet
    {
        public readonly string ID;
        public readonly SolidColorBrush Material1Brush;
        public readonly SolidColorBrush Material2Brush;
        public readonly SolidColorBrush Material3Brush;
        public readonly SolidColorBrush Material4Brush;
        public readonly SolidColorBrush Material5Brush;
        public readonly SolidColorBrush Material6Brush;

        private DiffuseMaterial _Material1;
        private DiffuseMaterial _Material2;
        private DiffuseMaterial _Material3;
        private DiffuseMaterial _Material4;
        private DiffuseMaterial _Material5;
        private DiffuseMaterial _Material6;

        /// <summary>
        /// With three colors, Material4 to Material6 reuse the same objects as Material1 to
        /// Material3. Material4Brush to Material6Brush stay null.
        /// </summary>
        public RenderedMaterialSet(string id, Color color1, Color color2, Color color3)
            {
            ID = id;
            Material1Brush = new SolidColorBrush(color1); Material1Brush.Freeze();
            Material2Brush = new SolidColorBrush(color2); Material2Brush.Freeze();
            Material3Brush = new SolidColorBrush(color3); Material3Brush.Freeze();
            
            _Material1 = new DiffuseMaterial(Material1Brush);
            _Material1.Freeze();
            _Material2 = new DiffuseMaterial(Material2Brush);            
            _Material2.Freeze();
            _Material3 = new DiffuseMaterial(Material3Brush);
            _Material3.Freeze();
            // Reads through the Material1 property, which already returns the _Material1 assigned
            // above, so both slots hold one shared object.
            _Material4 = Material1;
            _Material5 = Material2;
            _Material6 = Material3;
            }

        /// <summary>
        /// With four colors, each of the first four slots gets its own material. Material5,
        /// Material6 and their brushes stay null, so a renderer reading them gets null.
        /// </summary>
        public RenderedMaterialSet(string id, Color color1, Color color2, Color color3, Color color4)
            {
            ID = id;
            Material1Brush = new SolidColorBrush(color1); Material1Brush.Freeze();
            Material2Brush = new SolidColorBrush(color2); Material2Brush.Freeze();
            Material3Brush = new SolidColorBrush(color3); Material3Brush.Freeze();
            Material4Brush = new SolidColorBrush(color4); Material4Brush.Freeze();

            _Material1 = new DiffuseMaterial(Material1Brush);
            _Material1.Freeze();
            _Material2 = new DiffuseMaterial(Material2Brush);
            _Material2.Freeze();
            _Material3 = new DiffuseMaterial(Material3Brush);
            _Material3.Freeze();
            _Material4 = new DiffuseMaterial(Material4Brush);
            _Material4.Freeze();
            _Material5 = null;
            _Material6 = null;
            }
        #region Public Properties

        /// <summary>
        /// Setters replace only the material reference. The readonly brush fields keep the colors
        /// given at construction.
        /// </summary>
        public DiffuseMaterial Material1
        {
            get { return _Material1; }
            set { _Material1 = value; }
        }

        public DiffuseMaterial Material2
        {
            get { return _Material2; }
            set { _Material2 = value; }
        }

        public DiffuseMaterial Material3
        {
            get { return _Material3; }
            set { _Material3 = value; }
        }

        public DiffuseMaterial Material4
        {
            get { return _Material4; }
            set { _Material4 = value; }
        }

        public DiffuseMaterial Material5
        {
            get { return _Material5; }
            set { _Material5 = value; }
        }

        public DiffuseMaterial Material6
        {
            get { return _Material6; }
            set { _Material6 = value; }
        }
        #endregion
    }
}

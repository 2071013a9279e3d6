/*
 * Sets up and draws a six-faced box as WPF 3D geometry from eight corner points. The corner
 * setters scale each coordinate by the per-axis multipliers when it is stored. TransformPoints can
 * then move all eight corners in place. Render turns each face whose Show flag is set into its own
 * mesh and model, using RenderedSurface3D to split the face into two triangles, and passes each
 * model to AddModel. The outside and inside material sets give each face its front and back
 * material. GenerateTestBox3D runs this whole sequence once to build a sample box.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TOFViewer
{
    public class RenderedBox3D : BaseRendering3D
    {
        /// <summary>
        /// Eight corners, named after the setter that writes each one. _P1 to _P4 make up the top
        /// face (back-left, back-right, front-right, front-left) and _P5 to _P8 make up the bottom
        /// face in the same order. They hold values that are already scaled.
        /// </summary>
        private Point3D _P1 = new Point3D(0,0,0);
        private Point3D _P2 = new Point3D(0,0,0);
        private Point3D _P3 = new Point3D(0,0,0);
        private Point3D _P4 = new Point3D(0,0,0);
        private Point3D _P5 = new Point3D(0,0,0);
        private Point3D _P6 = new Point3D(0,0,0);
        private Point3D _P7 = new Point3D(0,0,0);
        private Point3D _P8 = new Point3D(0,0,0);
        /// <summary>
        /// Render reads Material1 to Material6 from OutsideFaces without a null check, so
        /// OutsideFaces must be set before Render. InsideFaces is optional; when it is null, the
        /// faces get no back material.
        /// </summary>
        public RenderedMaterialSet OutsideFaces;
        public RenderedMaterialSet InsideFaces;

        /// <summary>
        /// Multipliers are applied once, when a corner setter runs, so they must be set before the
        /// setters. Changing them later does not rescale corners already stored. Example: with
        /// XMultiplier 2, SetTopBackLeft(-400, ...) stores X = -800.
        /// </summary>
        public double XMultiplier = 1;
        public double YMultiplier = 1;
        public double ZMultiplier = 1;

        /// <summary>
        /// These flags choose which of the six faces Render builds; a face whose flag is false
        /// produces no model at all.
        /// </summary>
        public bool ShowTop = true;
        public bool ShowBottom = true;
        public bool ShowFront = true;
        public bool ShowBack = true;
        public bool ShowLeft = true;
        public bool ShowRight = true;

        public void SetTopBackLeft(double x, double y, double z)
        {
            _P1.X = x * XMultiplier;
            _P1.Y = y * YMultiplier;
            _P1.Z = z * ZMultiplier;
        }
        public void SetTopBackRight(double x, double y, double z)
        {
            _P2.X = x * XMultiplier;
            _P2.Y = y * YMultiplier;
            _P2.Z = z * ZMultiplier;
        }
        public void SetTopFrontRight(double x, double y, double z)
        {
            _P3.X = x * XMultiplier;
            _P3.Y = y * YMultiplier;
            _P3.Z = z * ZMultiplier;
        }
        public void SetTopFrontLeft(double x, double y, double z)
        {
            _P4.X = x * XMultiplier;
            _P4.Y = y * YMultiplier;
            _P4.Z = z * ZMultiplier;
        }
        public void SetBottomBackLeft(double x, double y, double z)
        {
            _P5.X = x * XMultiplier;
            _P5.Y = y * YMultiplier;
            _P5.Z = z * ZMultiplier;
        }
        public void SetBottomBackRight(double x, double y, double z)
        {
            _P6.X = x * XMultiplier;
            _P6.Y = y * YMultiplier;
            _P6.Z = z * ZMultiplier;
        }
        public void SetBottomFrontRight(double x, double y, double z)
        {
            _P7.X = x * XMultiplier;
            _P7.Y = y * YMultiplier;
            _P7.Z = z * ZMultiplier;
        }
        public void SetBottomFrontLeft(double x, double y, double z)
        {
            _P8.X = x * XMultiplier;
            _P8.Y = y * YMultiplier;
            _P8.Z = z * ZMultiplier;
        }

        /// <summary>
        /// Each field is passed by ref so the transform can rewrite the stored struct itself. Call
        /// this after the setters and before Render, because Render reads the corners as they are.
        /// Calling it twice applies the transform twice.
        /// </summary>
        public void TransformPoints(TOF3DLibrary.TOFTransform transform)
        {
            transform.TransformPoint(ref _P1);
            transform.TransformPoint(ref _P2);
            transform.TransformPoint(ref _P3);
            transform.TransformPoint(ref _P4);
            transform.TransformPoint(ref _P5);
            transform.TransformPoint(ref _P6);
            transform.TransformPoint(ref _P7);
            transform.TransformPoint(ref _P8);
        }

        /// <summary>
        /// Each visible face gets its own mesh and GeometryModel3D, so meshPositionIndex is reset
        /// to 0 for every face. Each call builds new models from the current corners and passes
        /// them to AddModel again.
        /// </summary>
        public void Render()
        {
            GeometryModel3D model = null;
            int meshPositionIndex = 0;
            if (ShowTop)
            {
                MeshGeometry3D mesh = new MeshGeometry3D();
                meshPositionIndex = 0;
                // The corner order decides which side of the quad WPF treats as the front
                // (counter-clockwise as seen). The outside material therefore shows on the side
                // this order faces, and reversing the order swaps outside and inside.
                RenderedSurface3D.Render(mesh, ref meshPositionIndex,
                    _P4, _P3, _P2, _P1);
                model = new GeometryModel3D(mesh, OutsideFaces.Material1);
                if (InsideFaces != null)
                {
                    model.BackMaterial = InsideFaces.Material1;
                }
                AddModel(model);
            }
            if (ShowBottom)
            {
                MeshGeometry3D mesh = new MeshGeometry3D();
                meshPositionIndex = 0;
                RenderedSurface3D.Render(mesh, ref meshPositionIndex,
                    _P5, _P6, _P7, _P8);
                // Material numbers do not follow the order of the faces: top uses 1, front 2, left
                // 3, bottom 4, back 5 and right 6, for both outside and inside.
                model = new GeometryModel3D(mesh, OutsideFaces.Material4);
                if (InsideFaces != null)
                {
                    model.BackMaterial = InsideFaces.Material4;
                }
                AddModel(model);
            }
            if (ShowFront)
            {
                MeshGeometry3D mesh = new MeshGeometry3D();
                meshPositionIndex = 0;
                RenderedSurface3D.Render(mesh, ref meshPositionIndex,
                    _P8, _P7, _P3, _P4);
                model = new GeometryModel3D(mesh, OutsideFaces.Material2);
                if (InsideFaces != null)
                {
                    model.BackMaterial = InsideFaces.Material2;
                }
                AddModel(model);
            }
            if (ShowBack)
            {
                MeshGeometry3D mesh = new MeshGeometry3D();
                meshPositionIndex = 0;
                RenderedSurface3D.Render(mesh, ref meshPositionIndex,
                    _P6, _P5, _P1, _P2);
                model = new GeometryModel3D(mesh, OutsideFaces.Material5);
                if (InsideFaces != null)
                {
                    model.BackMaterial = InsideFaces.Material5;
                }
                AddModel(model);
            }
            if (ShowLeft)
            {
                MeshGeometry3D mesh = new MeshGeometry3D();
                meshPositionIndex = 0;
                RenderedSurface3D.Render(mesh, ref meshPositionIndex,
                    _P5, _P8, _P4, _P1);
                model = new GeometryModel3D(mesh, OutsideFaces.Material3);
                if (InsideFaces != null)
                {
                    model.BackMaterial = InsideFaces.Material3;
                }
                AddModel(model);
            }
            if (ShowRight)
            {
                MeshGeometry3D mesh = new MeshGeometry3D();
                meshPositionIndex = 0;
                RenderedSurface3D.Render(mesh, ref meshPositionIndex, _P7,
                    _P6, _P2, _P3);
                model = new GeometryModel3D(mesh, OutsideFaces.Material6);
                if (InsideFaces != null)
                {
                    model.BackMaterial = InsideFaces.Material6;
                }
                AddModel(model);
            }
        }

        /// <summary>
        /// Builds a box that is already rendered: 800 wide in X (-400 to 400), 600 in Y (-300 to
        /// 300) and 200 deep in Z, with the top at z 200 and the bottom at z 400. All multipliers
        /// stay at 1, so the stored corners equal the numbers given.
        /// </summary>
        public static RenderedBox3D GenerateTestBox3D()
        {
            var t = new RenderedBox3D();
            var newExternalMaterialSet = new RenderedMaterialSet("ExternalFaces", 
                Color.FromArgb(255,0,0,255),
                Color.FromArgb(255,0,255,0),
                Color.FromArgb(255,255,0,0));
            var newInternalMaterialSet = new RenderedMaterialSet("InternalFaces", 
                Color.FromArgb(255,0,0,136),
                Color.FromArgb(255, 0, 136, 0),
                Color.FromArgb(255, 136, 0, 0));
            t.OutsideFaces = newExternalMaterialSet;
            t.InsideFaces = newInternalMaterialSet;
            t.XMultiplier = 1;
            t.YMultiplier = 1;
            t.SetTopBackLeft(-400, -300, 200);
            t.SetTopBackRight(400, -300, 200);
            t.SetTopFrontRight(400, 300, 200);
            t.SetTopFrontLeft(-400, 300, 200);
            t.SetBottomBackLeft(-400, -300, 400);
            t.SetBottomBackRight(400, -300, 400);
            t.SetBottomFrontRight(400, 300, 400);
            t.SetBottomFrontLeft(-400, 300, 400);
            t.Render();
            return t;
        }
    }
}

/*
 * Builds a rectangular frame as up to four separate WPF quad models spanning an outer rectangle
 * (P1 to P4) and an inner one (P5 to P8). Each corner setter scales by the axis multipliers
 * current at the time of the call. TransformPoints can then move the stored points, and Render
 * rebuilds the inherited model list from the current points. Each shown side gets its own mesh and
 * model. Its front material comes from OutsideFaces and its back material from InsideFaces, using
 * slot 1 for upper, 2 for lower, 3 for left and 4 for right.
 */
using System.Windows.Media.Media3D;
using TOF3DLibrary;

namespace TOFViewer
{
    public class RenderedFrame3D: BaseRendering3D
    {
        private Point3D _P1 = new Point3D(0.0, 0.0, 0.0);
        private Point3D _P2 = new Point3D(0.0, 0.0, 0.0);
        private Point3D _P3 = new Point3D(0.0, 0.0, 0.0);
        private Point3D _P4 = new Point3D(0.0, 0.0, 0.0);
        private Point3D _P5 = new Point3D(0.0, 0.0, 0.0);
        private Point3D _P6 = new Point3D(0.0, 0.0, 0.0);
        private Point3D _P7 = new Point3D(0.0, 0.0, 0.0);
        private Point3D _P8 = new Point3D(0.0, 0.0, 0.0);

        /// <summary>
        /// Used only when a point is set. For example, XMultiplier 2 followed by
        /// SetOutsideBackLeft(1.5, 0, 0) stores _P1.X = 3, and later changes to a multiplier leave
        /// stored points unchanged.
        /// </summary>
        public double XMultiplier = 1;
        public double YMultiplier = 1;
        public double ZMultiplier = 1;

        public bool ShowUpper = true;
        public bool ShowLower = true;
        public bool ShowLeft = true;
        public bool ShowRight = true;

        /// <summary>
        /// Must be set before Render whenever any side is shown, because its materials are read
        /// without a null check. InsideFaces is optional and only adds back materials.
        /// </summary>
        public RenderedMaterialSet OutsideFaces;

        public RenderedMaterialSet InsideFaces;

        #region Public Methods

        public void SetOutsideBackLeft(double x, double y, double z)
        {
            _P1.X = (x * XMultiplier);
            _P1.Y = (y * YMultiplier);
            _P1.Z = (z * ZMultiplier);
        }

        public void SetOutsideBackRight(double x, double y, double z)
        {
            _P2.X = (x * XMultiplier);
            _P2.Y = (y * YMultiplier);
            _P2.Z = (z * ZMultiplier);
        }

        public void SetOutsideFrontRight(double x, double y, double z)
        {
            _P3.X = (x * XMultiplier);
            _P3.Y = (y * YMultiplier);
            _P3.Z = (z * ZMultiplier);
        }

        public void SetOutsideFrontLeft(double x, double y, double z)
        {
            _P4.X = (x * XMultiplier);
            _P4.Y = (y * YMultiplier);
            _P4.Z = (z * ZMultiplier);
        }

        public void SetInsideBackLeft(double x, double y, double z)
        {
            _P5.X = (x * XMultiplier);
            _P5.Y = (y * YMultiplier);
            _P5.Z = (z * ZMultiplier);
        }

        public void SetInsideBackRight(double x, double y, double z)
        {
            _P6.X = (x * XMultiplier);
            _P6.Y = (y * YMultiplier);
            _P6.Z = (z * ZMultiplier);
        }

        public void SetInsideFrontRight(double x, double y, double z)
        {
            _P7.X = (x * XMultiplier);
            _P7.Y = (y * YMultiplier);
            _P7.Z = (z * ZMultiplier);
        }

        public void SetInsideFrontLeft(double x, double y, double z)
        {
            _P8.X = (x * XMultiplier);
            _P8.Y = (y * YMultiplier);
            _P8.Z = (z * ZMultiplier);
        }

        /// <summary>
        /// Each stored point is passed by ref so the transform can rewrite it in place. A second
        /// call works on the already transformed points rather than the points as first set.
        /// </summary>
        public void TransformPoints(TOFTransform transform)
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

        public void Render()
            {
            GeometryModel3D temp = null;
            int m = 0;

            // Clearing first makes each Render rebuild from scratch, so repeated calls do not
            // stack models. With every Show flag false the list stays empty and IsRendered is
            // false.
            _ModelList.Clear();

            if (ShowUpper)
                {
                MeshGeometry3D mesh = new MeshGeometry3D();

                // Each side has a fresh mesh, so its position index starts again at 0.
                m = 0;

                // The upper side spans the back edges: inner back-left and back-right, then outer
                // back-right and back-left.
                RenderedSurface3D.Render(
                    mesh,
                    ref m,
                    _P5,
                    _P6,
                    _P2,
                    _P1);

                temp = new GeometryModel3D(mesh, OutsideFaces.Material1);

                if (InsideFaces != null)
                    temp.BackMaterial = InsideFaces.Material1;

                AddModel(temp);
                }

            if (ShowLower)
                {
                MeshGeometry3D mesh = new MeshGeometry3D();

                m = 0;

                // The lower side spans the front edges, from outer front-left and front-right to
                // inner front-right and front-left.
                RenderedSurface3D.Render(
                    mesh,
                    ref m,
                    _P4,
                    _P3,
                    _P7,
                    _P8);

                temp = new GeometryModel3D(mesh, OutsideFaces.Material2);

                if (InsideFaces != null)
                    temp.BackMaterial = InsideFaces.Material2;
                    
                AddModel(temp);
                }

            if (ShowLeft)
                {
                MeshGeometry3D mesh = new MeshGeometry3D();

                m = 0;

                // The left side joins the left edges of the outer and inner rectangles. The right
                // side below does the same on the right edges.
                RenderedSurface3D.Render(
                    mesh,
                    ref m,
                    _P1,
                    _P4,
                    _P8,
                    _P5);

                temp = new GeometryModel3D(mesh, OutsideFaces.Material3);

                if (InsideFaces != null)
                    temp.BackMaterial = InsideFaces.Material3;

                AddModel(temp);
                }

            if (ShowRight)
                {
                MeshGeometry3D mesh = new MeshGeometry3D();

                m = 0;

                RenderedSurface3D.Render(
                    mesh,
                    ref m,
                    _P3,
                    _P2,
                    _P6,
                    _P7);

                temp = new GeometryModel3D(mesh, OutsideFaces.Material4);

                if (InsideFaces != null)
                    temp.BackMaterial = InsideFaces.Material4;

                AddModel(temp);
                }

            }

        #endregion
    }
}

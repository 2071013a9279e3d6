/*
 * Builds one WPF mesh model of a flat arrow: a triangular tip plus a four-corner rectangle. Each
 * corner is set one at a time and scaled by its axis multiplier at the moment of setting, so the
 * multipliers must be set before the points. Render passes the stored points to the static Render,
 * which appends the tip triangle to the mesh. It then hands the rectangle corners to
 * RenderedSurface3D.Render on the same mesh and running index. The mesh is wrapped with
 * TopMaterial and, when one is given, BottomMaterial.
 */
using System.Windows.Media.Media3D;

namespace TOFViewer
{
    public class RenderedFlatSurfaceArrow3D
    {
        /// <summary>
        /// Zero vector used as the normal of every tip vertex.
        /// </summary>
        protected static Vector3D _RenderNormal3D = new Vector3D(0, 0, 0);

        private Point3D _TipP1;
        private Point3D _TipP2;
        private Point3D _TipP3;
        private Point3D _RectangleP1;
        private Point3D _RectangleP2;
        private Point3D _RectangleP3;
        private Point3D _RectangleP4;

        /// <summary>
        /// Applied at set time, so changing a multiplier later does not rescale stored points. For
        /// example, XMultiplier 2 followed by SetTipP1(1.5, 0, 0) stores X = 3.
        /// </summary>
        public double XMultiplier = 1;
        public double YMultiplier = 1;
        public double ZMultiplier = 1;

        public Material TopMaterial;
        public Material BottomMaterial;

#region Public Methods

        public void SetTipP1(double x, double y, double z)
            {
                _TipP1.X = (x * XMultiplier);
                _TipP1.Y = (y * YMultiplier);
                _TipP1.Z = (z * ZMultiplier);
            }

        public void SetTipP2(double x, double y, double z)
            {
                _TipP2.X = (x * XMultiplier);
                _TipP2.Y = (y * YMultiplier);
                _TipP2.Z = (z * ZMultiplier);
            }

        public void SetTipP3(double x, double y, double z)
            {
                _TipP3.X = (x * XMultiplier);
                _TipP3.Y = (y * YMultiplier);
                _TipP3.Z = (z * ZMultiplier);
            }

        public void SetRectangleP1(double x, double y, double z)
            {
            _RectangleP1.X = (x * XMultiplier);
            _RectangleP1.Y = (y * YMultiplier);
            _RectangleP1.Z = (z * ZMultiplier);
            }
            
        public void SetRectangleP2(double x, double y, double z)
            {
            _RectangleP2.X = (x * XMultiplier);
            _RectangleP2.Y = (y * YMultiplier);
            _RectangleP2.Z = (z * ZMultiplier);
            }
            
        public void SetRectangleP3(double x, double y, double z)
            {
            _RectangleP3.X = (x * XMultiplier);
            _RectangleP3.Y = (y * YMultiplier);
            _RectangleP3.Z = (z * ZMultiplier);
            }
            
        public void SetRectangleP4(double x, double y, double z)
            {
            _RectangleP4.X = (x * XMultiplier);
            _RectangleP4.Y = (y * YMultiplier);
            _RectangleP4.Z = (z * ZMultiplier);
            }
        
        public GeometryModel3D Render()
            {
            MeshGeometry3D mesh = new MeshGeometry3D();
            int meshPositionIndex = 0;

            GeometryModel3D newModel = null;

            // Points are passed in reverse of their setter numbering. WPF picks a triangle's front
            // face from its winding order, so the tip order here decides which side shows
            // TopMaterial.
            Render(mesh,                        
                   ref meshPositionIndex,
                   _RectangleP4,
                   _RectangleP3,
                   _RectangleP2,
                   _RectangleP1,
                   _TipP3,
                   _TipP2,
                   _TipP1);

            newModel = new GeometryModel3D(mesh, TopMaterial);

            // Without a BottomMaterial the back face has no material, and WPF does not draw it.
            if (BottomMaterial != null)
                newModel.BackMaterial = BottomMaterial;

            return newModel;
            }

#endregion

#region Public Static Methods

        /// <summary>
        /// On entry, meshPositionIndex must equal mesh.Positions.Count so the new indices point at
        /// the positions added here. For example, on a fresh mesh with 0, the tip takes positions 0
        /// to 2 and the index is 3 before the rectangle is added.
        /// </summary>
        public static void Render(  MeshGeometry3D mesh,
                                    ref int meshPositionIndex,
                                    Point3D r1,
                                    Point3D r2,
                                    Point3D r3,
                                    Point3D r4,
                                    Point3D t1,
                                    Point3D t2,
                                    Point3D t3)
            {
            // Front
            mesh.Positions.Add(t1);
            mesh.Positions.Add(t2);
            mesh.Positions.Add(t3);

            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);

            // One normal per added position keeps Normals aligned with Positions.
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);

            meshPositionIndex = meshPositionIndex + 3;

            // Receives the index already past the tip's three positions, so the rectangle's
            // indices follow the tip's in the shared mesh.
            RenderedSurface3D.Render(
                mesh,
                ref meshPositionIndex,
                r1,
                r2,
                r3,
                r4);
            }
#endregion
    }
}

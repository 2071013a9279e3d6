/*
 * Builds flat four-cornered surfaces for WPF 3D. Corners are scaled by the per-axis multipliers as
 * they are set and kept in four fields. The instance Render turns them into a one-quad
 * GeometryModel3D with a front material and an optional back material. The static Render appends a
 * quad's two triangles, normals and texture coordinates to any mesh, and the box renderer also
 * calls it for each face.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace TOFViewer
{
    public class RenderedSurface3D
    {
        /// <summary>
        /// Shared by every call of the static Render. It is the zero vector, and every vertex added
        /// gets it as its normal.
        /// </summary>
        protected static Vector3D _RenderNormal3D = new Vector3D(0, 0, 0);

        private Point3D _P1 = new Point3D(0,0,0);
        private Point3D _P2 = new Point3D(0,0,0);
        private Point3D _P3 = new Point3D(0,0,0);
        private Point3D _P4 = new Point3D(0,0,0);
        public DiffuseMaterial FrontMaterial;
        public DiffuseMaterial BackMaterial;
        /// <summary>
        /// Applied when a point is set, not at render time, so set these first.
        /// </summary>
        public double XMultiplier = 1;
        public double YMultiplier = 1;
        public double ZMultiplier = 1;

        public void SetP1(double x, double y, double z)
        {
            _P1.X = x * XMultiplier;
            _P1.Y = y * YMultiplier;
            _P1.Z = z * ZMultiplier;
        }
        public void SetP2(double x, double y, double z)
        {
            _P2.X = x * XMultiplier;
            _P2.Y = y * YMultiplier;
            _P2.Z = z * ZMultiplier;
        }
        public void SetP3(double x, double y, double z)
        {
            _P3.X = x * XMultiplier;
            _P3.Y = y * YMultiplier;
            _P3.Z = z * ZMultiplier;
        }
        public void SetP4(double x, double y, double z)
        {
            _P4.X = x * XMultiplier;
            _P4.Y = y * YMultiplier;
            _P4.Z = z * ZMultiplier;
        }


        /// <summary>
        /// These overloads scale the coordinates of other exactly as the numeric overloads do.
        /// </summary>
        public void SetP1(Point3D other)
        {
            _P1.X = other.X * XMultiplier;
            _P1.Y = other.Y * YMultiplier;
            _P1.Z = other.Z * ZMultiplier;
        }
        public void SetP2(Point3D other)
        {
            _P2.X = other.X * XMultiplier;
            _P2.Y = other.Y * YMultiplier;
            _P2.Z = other.Z * ZMultiplier;
        }
        public void SetP3(Point3D other)
        {
            _P3.X = other.X * XMultiplier;
            _P3.Y = other.Y * YMultiplier;
            _P3.Z = other.Z * ZMultiplier;
        }
        public void SetP4(Point3D other)
        {
            _P4.X = other.X * XMultiplier;
            _P4.Y = other.Y * YMultiplier;
            _P4.Z = other.Z * ZMultiplier;
        }

        /// <summary>
        /// Each call makes a new mesh and model from the current corners. BackMaterial is assigned
        /// only when it is not null; FrontMaterial is passed as it is.
        /// </summary>
        public GeometryModel3D Render()
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            int meshPositionIndex = 0;
            GeometryModel3D model = null;
            Render(mesh, ref meshPositionIndex, _P1, _P2, _P3, _P4);
            model
             = new GeometryModel3D(mesh, this.FrontMaterial);
            if (BackMaterial != null)
            {
                model.BackMaterial = this.BackMaterial;
            }
            return model;
        }

        /// <summary>
        /// meshPositionIndex must equal the number of positions already in mesh, because the new
        /// triangle indices are computed from it; on return it has grown by 6. Example: starting at
        /// 0, the triangles use indices 0,1,2 and 3,4,5, and the caller gets 6 back. The quad is
        /// split along the p1 to p3 diagonal into (p1,p2,p3) and (p3,p4,p1), each with its own
        /// three vertices.
        /// </summary>
        public static void Render(MeshGeometry3D mesh, ref int meshPositionIndex, Point3D p1, Point3D p2, Point3D p3, Point3D p4)
        {
            mesh.Positions.Add(p1);
            mesh.Positions.Add(p2);
            mesh.Positions.Add(p3);

            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);

            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);

            meshPositionIndex = meshPositionIndex + 3;

            mesh.Positions.Add(p3);
            mesh.Positions.Add(p4);
            mesh.Positions.Add(p1);

            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);

            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);

            meshPositionIndex = meshPositionIndex + 3;

            // These six coordinates pair with the six positions in order, giving p1 (0,1), p2
            // (1,1), p3 (1,0) and p4 (0,0). WPF puts (0,0) at a brush's top-left, so p4 takes the
            // top-left of the texture and p2 the bottom-right.
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(1, 0));

            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(0, 1));
        }


    }
}

/*
 * Builds WPF 3D geometry for flat rectangles and boxes. The three Draw*Surface methods each append
 * a two-triangle quad to a MeshGeometry3D, lying in a plane of constant x, y or z. The three
 * Render*Face methods call them to build an optional inset panel plus four border strips. Each
 * piece gets its own mesh, wrapped in a GeometryModel3D with front and back materials and appended
 * to a list the caller owns. All three Render*Face methods place a world point (x, y, z) at (-x,
 * -y, z). AddBoxToMesh packs whole boxes into one shared mesh by advancing the caller's index, and
 * Remove3dModelFromGroup detaches a model added earlier.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using System.Collections.Generic;

namespace TOFViewer
{
    public class Renderer3D
    {
        /// <summary>
        /// Every normal added by the methods below is this zero vector, one per position, so
        /// Normals stays the same length as Positions. Vector3D is a struct, so each Normals entry
        /// holds its own copy, and giving this field a new value affects only meshes built
        /// afterwards.
        /// </summary>
        protected static Vector3D _RenderNormal3D = new Vector3D(0, 0, 0);
        /// <summary>
        /// Clears the caller's reference only when Children.Remove reports that the model was
        /// actually in the group. A null group, a null model, or a model absent from the group
        /// leaves both the group and the caller's variable as they were.
        /// </summary>
        public static void Remove3dModelFromGroup(Model3DGroup group, ref GeometryModel3D model)
        {
            if (group != null)
            {
                if (model != null)
                {
                    if (group.Children.Remove(model) == true)
                    {
                        model = null;
                    }
                }
            }
        }

        /// <summary>
        /// Appends a rectangle in the plane at x, spanning y1 to y2 and z1 to z2, as two triangles
        /// with six unshared positions. meshPositionIndex is passed by value, so the caller's copy
        /// does not advance. It must equal mesh.Positions.Count on entry or the indices point at
        /// other vertices, and a caller chaining surfaces into one mesh must add 6 itself.
        /// </summary>
        public static void DrawXSurface(MeshGeometry3D mesh, int meshPositionIndex, double y1, double z1, double y2, double z2, double x)
        {
            // Front corners take z1 and rear corners z2; left corners take y1 and right corners
            // y2. With both ranges ascending the winding puts the Material side toward +x.
            // Swapping exactly one pair reverses the winding and so swaps which side shows
            // Material and which BackMaterial.
            Point3D topFrontLeft = new Point3D(x, y1, z1);
            Point3D topFrontRight = new Point3D(x, y2, z1);
            Point3D topRearLeft = new Point3D(x, y1, z2);
            Point3D topRearRight = new Point3D(x, y2, z2);

            mesh.Positions.Add(topFrontRight);
            mesh.Positions.Add(topRearRight);
            mesh.Positions.Add(topRearLeft);

            // The first triangle uses start, start+1 and start+2, matching the order its positions
            // were added; the increments change only the local copy.
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;

            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);

            // The second triangle reuses rear-left and front-right, splitting the rectangle along
            // that diagonal. Front-right, rear-right, rear-left, front-left is one walk around the
            // rectangle, and both triangles follow it in the same direction, so both halves face
            // the same way.
            mesh.Positions.Add(topRearLeft);
            mesh.Positions.Add(topFrontLeft);
            mesh.Positions.Add(topFrontRight);
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);

            // Texture coordinates follow both triangles, one per position in the order written
            // above, and each corner gets the same coordinate in both. The six entries keep
            // TextureCoordinates in step with Positions.
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(0, 1));
        }

        /// <summary>
        /// Works like DrawXSurface for the plane at y: x1 and x2 pick left and right, z1 and z2
        /// front and rear. It uses the same split, the same by-value index and the same texture
        /// coordinates. With both ranges ascending the Material side faces -y.
        /// </summary>
        public static void DrawYSurface(MeshGeometry3D mesh, int meshPositionIndex, double x1, double z1, double x2, double z2, double y)
        {
            Point3D topFrontLeft = new Point3D(x1, y, z1);
            Point3D topFrontRight = new Point3D(x2, y, z1);
            Point3D topRearLeft = new Point3D(x1, y, z2);
            Point3D topRearRight = new Point3D(x2, y, z2);

            mesh.Positions.Add(topFrontRight);
            mesh.Positions.Add(topRearRight);
            mesh.Positions.Add(topRearLeft);
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;

            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);

            mesh.Positions.Add(topRearLeft);
            mesh.Positions.Add(topFrontLeft);
            mesh.Positions.Add(topFrontRight);
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;

            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);


            // Each corner gets the same coordinate as in DrawXSurface: front-right (0,1),
            // rear-right (1,1), rear-left (1,0), front-left (0,0).
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(0, 1));
        }

        /// <summary>
        /// Plane at z; here front corners take y2 and rear corners y1. With x1 &lt; x2 and y1 &lt;
        /// y2 the winding puts the Material side toward -z.
        /// </summary>
        public static void DrawZSurface(MeshGeometry3D mesh, int meshPositionIndex, double x1, double y1, double x2, double y2, double z)
        {
            Point3D topFrontLeft = new Point3D(x1, y2, z);
            Point3D topFrontRight = new Point3D(x2, y2, z);
            Point3D topRearLeft = new Point3D(x1, y1, z);
            Point3D topRearRight = new Point3D(x2, y1, z);

            mesh.Positions.Add(topFrontRight);
            mesh.Positions.Add(topRearRight);
            mesh.Positions.Add(topRearLeft);
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;

            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);

            mesh.Positions.Add(topRearLeft);
            mesh.Positions.Add(topFrontLeft);
            mesh.Positions.Add(topFrontRight);

            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.TriangleIndices.Add(meshPositionIndex); meshPositionIndex++;
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);

            // The corner coordinates differ from the X and Y versions: front-right (1,0),
            // rear-right (1,1), rear-left (0,1), front-left (0,0). Each corner still gets the same
            // coordinate in both triangles.
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(1, 0));
        }

        /// <summary>
        /// Appends up to five models for a rectangle in the plane at z: a panel when showFace is
        /// true and four strips when frameThickness is positive. Each piece is drawn into a fresh
        /// mesh, which is why every Draw call starts at index 0. Example: x 0..10, y 0..4,
        /// thickness 1 and z 2 give a panel from x -1 to -9 and y -1 to -3 at z 2. Both ranges run
        /// descending, so the first material faces -z.
        /// </summary>
        public static void RenderXYFace(double minimumX, double maximumX, double minimumY, double maximumY, double z, 
            Material faceFrontMaterial, Material faceBackMaterial, Material frameAFrontMaterial, Material frameABackMaterial, Material frameBFrontMaterial, Material frameBBackMaterial,
            double frameThickness, bool showFace, bool isReversed, List<GeometryModel3D> modelList)
        {
            GeometryModel3D model;
            int meshIndex = 0;

            // A negative thickness is treated as no frame: the panel fills the whole rectangle and
            // the strip block is skipped.
            if (frameThickness < 0)
            {
                frameThickness = 0;
            }


            if (showFace == true)
            {
                MeshGeometry3D meshXY = new MeshGeometry3D();
                meshIndex = 0;

                // The panel is inset by frameThickness on all four sides. If the thickness exceeds
                // half of one side only, that axis's bounds swap order and the winding flips. For
                // example, x 0..10, y 0..20 and thickness 6 give x1 = -6 and x2 = -4 while y stays
                // descending.
                DrawZSurface(meshXY, meshIndex, -(minimumX + frameThickness), -(minimumY + frameThickness), -(maximumX - frameThickness), -(maximumY - frameThickness), z);

                // isReversed swaps which material sits on each side without touching the geometry.
                model = new GeometryModel3D(meshXY, (isReversed == true) ? faceBackMaterial : faceFrontMaterial);
                model.BackMaterial  = (isReversed == true) ? faceFrontMaterial : faceBackMaterial;

                modelList.Add(model);
            }

            // Frame A strips span the full x width along the minY and maxY edges, and frame B
            // strips span the full y height along the minX and maxX edges. Each
            // thickness-by-thickness corner square is therefore covered by one strip of each kind.
            // All four strips keep both ranges descending, so they face the same way as the panel.
            if (frameThickness > 0)
            {
                // Top Left Frame
                MeshGeometry3D meshTopLeftXY = new MeshGeometry3D();
                meshIndex = 0;
                // Covers y from minY to minY + frameThickness across the whole width.
                DrawZSurface(meshTopLeftXY, meshIndex, -(minimumX), -(minimumY), -(maximumX), -(minimumY + frameThickness), z);
                model = new GeometryModel3D(meshTopLeftXY, (isReversed == true) ? frameABackMaterial : frameAFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameAFrontMaterial : frameABackMaterial;

                modelList.Add(model);

                // Bottom Right Frame
                MeshGeometry3D meshBottomRightXY = new MeshGeometry3D();
                meshIndex = 0;
                // Covers y from maxY - frameThickness to maxY across the whole width.
                DrawZSurface(meshBottomRightXY, meshIndex, -(minimumX), -(maximumY - frameThickness), -(maximumX), -(maximumY), z);
                model = new GeometryModel3D(meshBottomRightXY, (isReversed == true) ? frameABackMaterial : frameAFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameAFrontMaterial : frameABackMaterial;

                modelList.Add(model);

                // Bottom Left Frame

                MeshGeometry3D meshBottomLeftXY = new MeshGeometry3D();
                meshIndex = 0;
                // Covers x from minX to minX + frameThickness through the whole height.
                DrawZSurface(meshBottomLeftXY, meshIndex, -(minimumX), -(minimumY), -(minimumX + frameThickness), -(maximumY), z);
                model = new GeometryModel3D(meshBottomLeftXY, (isReversed == true) ? frameBBackMaterial : frameBFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameBFrontMaterial : frameBBackMaterial;

                modelList.Add(model);

                // Top Right Frame
                MeshGeometry3D meshTopRightXY = new MeshGeometry3D();
                meshIndex = 0;
                // Covers x from maxX - frameThickness to maxX through the whole height.
                DrawZSurface(meshTopRightXY, meshIndex, -(maximumX - frameThickness), -(minimumY), -(maximumX), -(maximumY), z);
                model = new GeometryModel3D(meshTopRightXY, (isReversed == true) ? frameBBackMaterial : frameBFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameBFrontMaterial : frameBBackMaterial;

                modelList.Add(model);
            }
        }
        /// <summary>
        /// Same structure as RenderXYFace for the plane at height y, which is drawn at -y; x is
        /// negated and z is kept. The z bounds go in high first, so with negated x both ranges
        /// descend and the first material faces -y for an ordinary rectangle.
        /// </summary>
        public static void RenderXZFace(double minimumX, double maximumX, double minimumZ, double maximumZ, double y,
            Material faceFrontMaterial, Material faceBackMaterial, Material frameAFrontMaterial, Material frameABackMaterial, Material frameBFrontMaterial, Material frameBBackMaterial,
            double frameThickness, bool showFace, bool isReversed, List<GeometryModel3D> modelList)
        {
            GeometryModel3D model;
            int meshIndex = 0;

            if (frameThickness < 0)
            {
                frameThickness = 0;
            }

            if (showFace == true)
            {
                MeshGeometry3D meshXZ = new MeshGeometry3D();
                meshIndex = 0;
                // The panel is inset on every side; z1 is the top of the inset range (maxZ -
                // thickness) and z2 is its bottom.
                DrawYSurface(meshXZ, meshIndex, -(minimumX + frameThickness), (maximumZ - frameThickness), -(maximumX - frameThickness), (minimumZ + frameThickness), -y);


                model = new GeometryModel3D(meshXZ, (isReversed == true) ? faceBackMaterial : faceFrontMaterial);
                model.BackMaterial = (isReversed == true) ? faceFrontMaterial : faceBackMaterial;

                modelList.Add(model);
            }

            // Frame A strips lie along the maxZ and minZ edges across the full x width, and frame
            // B strips along the minX and maxX edges through the full z depth. The + 0 and - 0
            // terms leave the values unchanged.
            if (frameThickness > 0)
            {
                // Top Left Frame
                MeshGeometry3D meshTopLeft = new MeshGeometry3D();
                meshIndex = 0;
                // Covers z from maxZ - frameThickness up to maxZ.
                DrawYSurface(meshTopLeft, meshIndex, -(minimumX + 0), (maximumZ - 0), -(maximumX - 0), (maximumZ - frameThickness), -y);
                model = new GeometryModel3D(meshTopLeft, (isReversed == true) ? frameABackMaterial : frameAFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameAFrontMaterial : frameABackMaterial;

                modelList.Add(model);

                // Bottom Right Frame
                MeshGeometry3D meshBottomRight = new MeshGeometry3D();
                meshIndex = 0;
                // Covers z from minZ up to minZ + frameThickness.
                DrawYSurface(meshBottomRight, meshIndex, -(minimumX + 0), (minimumZ + frameThickness), -(maximumX - 0), (minimumZ + 0), -y);
                model = new GeometryModel3D(meshBottomRight, (isReversed == true) ? frameABackMaterial : frameAFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameAFrontMaterial : frameABackMaterial;

                modelList.Add(model);

                // Bottom Left Frame

                MeshGeometry3D meshBottomLeft = new MeshGeometry3D();
                meshIndex = 0;
                // Covers x from minX to minX + frameThickness over the whole z range.
                DrawYSurface(meshBottomLeft, meshIndex, -(minimumX + 0), (maximumZ - 0), -(minimumX + frameThickness), (minimumZ - 0), -y);
                model = new GeometryModel3D(meshBottomLeft, (isReversed == true) ? frameBBackMaterial : frameBFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameBFrontMaterial : frameBBackMaterial;

                modelList.Add(model);

                // Top Right Frame
                MeshGeometry3D meshTopRight = new MeshGeometry3D();
                meshIndex = 0;
                // Covers x from maxX - frameThickness to maxX over the whole z range.
                DrawYSurface(meshTopRight, meshIndex, -(maximumX - frameThickness), (maximumZ - 0), -(maximumX + 0), (minimumZ - 0), -y);
                model = new GeometryModel3D(meshTopRight, (isReversed == true) ? frameBBackMaterial : frameBFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameBFrontMaterial : frameBBackMaterial;

                modelList.Add(model);
            }
        }
        /// <summary>
        /// Same structure for the plane at x, which is drawn at -x; y is negated and z is kept.
        /// Both ranges descend, so with DrawXSurface's winding the first material faces +x for an
        /// ordinary rectangle.
        /// </summary>
        public static void RenderYZFace(double minimumY, double maximumY, double minimumZ, double maximumZ, double x,
            Material faceFrontMaterial, Material faceBackMaterial, Material frameAFrontMaterial, Material frameABackMaterial, Material frameBFrontMaterial, Material frameBBackMaterial,
            double frameThickness, bool showFace, bool isReversed, List<GeometryModel3D> modelList)
        {
            GeometryModel3D model;
            int meshIndex = 0;

            if (frameThickness < 0)
            {
                frameThickness = 0;
            }

            if (showFace == true)
            {
                MeshGeometry3D meshYZ = new MeshGeometry3D();
                meshIndex = 0;
                // The y bounds are negated and inset, and the z bounds are inset with the high
                // value first, as in RenderXZFace.
                DrawXSurface(meshYZ, meshIndex, -(minimumY + frameThickness), (maximumZ - frameThickness), -(maximumY - frameThickness), (minimumZ + frameThickness), -x);

                model = new GeometryModel3D(meshYZ, (isReversed == true) ? faceBackMaterial : faceFrontMaterial);
                model.BackMaterial = (isReversed == true) ? faceFrontMaterial : faceBackMaterial;

                modelList.Add(model);
            }

            // Frame A strips lie along the maxZ and minZ edges across the full y width, and frame
            // B strips along the minY and maxY edges through the full z depth.
            if (frameThickness > 0)
            {
                // Top Left Frame
                MeshGeometry3D meshTopLeft = new MeshGeometry3D();
                meshIndex = 0;
                // Covers z from maxZ - frameThickness to maxZ.
                DrawXSurface(meshTopLeft, meshIndex, -(minimumY + 0), (maximumZ - 0), -(maximumY - 0), (maximumZ - frameThickness), -x);
                model = new GeometryModel3D(meshTopLeft, (isReversed == true) ? frameABackMaterial : frameAFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameAFrontMaterial : frameABackMaterial;

                modelList.Add(model);

                // Bottom Right Frame
                MeshGeometry3D meshBottomRight = new MeshGeometry3D();
                meshIndex = 0;
                // Covers z from minZ to minZ + frameThickness.
                DrawXSurface(meshBottomRight, meshIndex, -(minimumY + 0), (minimumZ + frameThickness), -(maximumY - 0), (minimumZ + 0), -x);
                model = new GeometryModel3D(meshBottomRight, (isReversed == true) ? frameABackMaterial : frameAFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameAFrontMaterial : frameABackMaterial;

                modelList.Add(model);

                // Bottom Left Frame

                MeshGeometry3D meshBottomLeft = new MeshGeometry3D();
                meshIndex = 0;
                // Covers y from minY to minY + frameThickness over the whole z range.
                DrawXSurface(meshBottomLeft, meshIndex, -(minimumY + 0), (maximumZ - 0), -(minimumY + frameThickness), (minimumZ - 0), -x);
                model = new GeometryModel3D(meshBottomLeft, (isReversed == true) ? frameBBackMaterial : frameBFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameBFrontMaterial : frameBBackMaterial;

                modelList.Add(model);

                // Top Right Frame
                MeshGeometry3D meshTopRight = new MeshGeometry3D();
                meshIndex = 0;
                // Covers y from maxY - frameThickness to maxY over the whole z range.
                DrawXSurface(meshTopRight, meshIndex, -(maximumY - frameThickness), (maximumZ - 0), -(maximumY + 0), (minimumZ - 0), -x);
                model = new GeometryModel3D(meshTopRight, (isReversed == true) ? frameBBackMaterial : frameBFrontMaterial);
                model.BackMaterial = (isReversed == true) ? frameBFrontMaterial : frameBBackMaterial;

                modelList.Add(model);
            }
        }
        /// <summary>
        /// Appends twelve triangles, two per side, from eight corners the caller supplies. No
        /// vertex is shared, so it adds 36 positions. meshPositionIndex is by ref and grows by 36,
        /// so repeated calls can pack boxes into one mesh, provided the index starts equal to
        /// mesh.Positions.Count. No texture coordinates are added, so in a mesh that also holds
        /// Draw*Surface output, TextureCoordinates no longer match Positions index for index.
        /// </summary>
        public static void AddBoxToMesh(MeshGeometry3D mesh, ref int meshPositionIndex, Point3D bottomRearLeft, Point3D bottomRearRight, Point3D bottomFrontLeft, Point3D bottomFrontRight, Point3D topRearLeft, Point3D topRearRight, Point3D topFrontLeft, Point3D topFrontRight)
        {
            // Front

            // Triangle 1
            mesh.Positions.Add(topFrontRight);
            mesh.Positions.Add(topFrontLeft);
            mesh.Positions.Add(bottomFrontLeft);
            // Indices are taken relative to the current index, which moves on by 3 only after the
            // triangle's three entries are written.
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            // Triangle 2
            mesh.Positions.Add(topFrontRight);
            mesh.Positions.Add(bottomFrontLeft);
            mesh.Positions.Add(bottomFrontRight);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            // Top
            mesh.Positions.Add(topRearRight);
            mesh.Positions.Add(topRearLeft);
            mesh.Positions.Add(topFrontLeft);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            mesh.Positions.Add(topRearRight);
            mesh.Positions.Add(topFrontLeft);
            mesh.Positions.Add(topFrontRight);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            // Right
            mesh.Positions.Add(topRearRight);
            mesh.Positions.Add(topFrontRight);
            mesh.Positions.Add(bottomFrontRight);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            mesh.Positions.Add(topRearRight);
            mesh.Positions.Add(bottomFrontRight);
            mesh.Positions.Add(bottomRearRight);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            // Rear
            mesh.Positions.Add(topRearLeft);
            mesh.Positions.Add(topRearRight);
            mesh.Positions.Add(bottomRearRight);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            mesh.Positions.Add(topRearLeft);
            mesh.Positions.Add(bottomRearRight);
            mesh.Positions.Add(bottomRearLeft);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            // Left
            mesh.Positions.Add(topFrontLeft);
            mesh.Positions.Add(topRearLeft);
            mesh.Positions.Add(bottomRearLeft);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            mesh.Positions.Add(topFrontLeft);
            mesh.Positions.Add(bottomRearLeft);
            mesh.Positions.Add(bottomFrontLeft);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            // Bottom
            mesh.Positions.Add(bottomFrontRight);
            mesh.Positions.Add(bottomFrontLeft);
            mesh.Positions.Add(bottomRearLeft);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            meshPositionIndex = meshPositionIndex + 3;

            mesh.Positions.Add(bottomFrontRight);
            mesh.Positions.Add(bottomRearLeft);
            mesh.Positions.Add(bottomRearRight);
            mesh.TriangleIndices.Add(meshPositionIndex);
            mesh.TriangleIndices.Add(meshPositionIndex + 1);
            mesh.TriangleIndices.Add(meshPositionIndex + 2);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            mesh.Normals.Add(_RenderNormal3D);
            // The index has now grown by 36 in total, for example from 0 to 36, which is where the
            // next box's positions begin.
            meshPositionIndex = meshPositionIndex + 3;
        }
    }
}

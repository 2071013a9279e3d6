using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TOF3DLibrary;

namespace TOFViewer
{
    /// <summary>
    /// Represents a render-ready wireframe box.
    /// </summary>
    public class RenderedTeachLocateROI3D : BaseRendering3D
    {
        private RenderedBox3D _RenderedFramedBox3D = new RenderedBox3D();

        /// <summary>
        /// Alpha 144 of 255 leaves the clear box about 56% opaque; the green and red sets use 170,
        /// about 67%. Each set shades top, outside and inside progressively darker.
        /// </summary>
        public static readonly RenderedMaterialSet ClearBoxSides = new RenderedMaterialSet(
            "ClearSides",

            //Material 1 = top
            Color.FromArgb(144, 255, 255, 255),

            //Material 2 = outside face
            Color.FromArgb(144, 204, 204, 204),

            //Material 3 = inside face
            Color.FromArgb(144, 170, 170, 170)
        );

        private static RenderedMaterialSet GreenBoxSides = new RenderedMaterialSet(
            "GreenSides",

            //Material 1 = top
            Color.FromArgb(170, 0, 255, 0),

            //Material 2 = outside face
            Color.FromArgb(170, 0, 204, 0),

            //Material 3 = inside face
            Color.FromArgb(170, 0, 170, 0)
        );

        private static RenderedMaterialSet RedBoxSides = new RenderedMaterialSet(
            "RedSides",

            //Material 1 = top
            Color.FromArgb(170, 255, 0, 0),

            //Material 2 = outside face
            Color.FromArgb(170, 204, 0, 0),

            //Material 3 = inside face
            Color.FromArgb(170, 170, 0, 0)
        );

        //Not used but here for completeness
        private static RenderedMaterialSet BrightFrameSides = new RenderedMaterialSet(
            "BrightFrame",

            //Material 1 = top
            Color.FromArgb(255, 221, 221, 221),

            //Material 2 = near 1
            Color.FromArgb(255, 187, 187, 187),

            //Material 3 = near 2
            Color.FromArgb(255, 153, 153, 153),

            //Material 4 = near 3
            Color.FromArgb(255, 119, 119, 119)
        );

        //Not used but here for completeness
        private static RenderedMaterialSet DarkFrameSides = new RenderedMaterialSet(
            "DarkFrame",

            //Material 1 = top
            Color.FromArgb(255, 112, 112, 112),

            //Material 2 = near 1
            Color.FromArgb(255, 96, 96, 96),

            //Material 3 = near 2
            Color.FromArgb(255, 80, 80, 80),

            //Material 4 = near 3
            Color.FromArgb(255, 64, 64, 64)
        );

        private TeachLocateSideFaceUserControl _LengthXUserControl = new TeachLocateSideFaceUserControl();
        private TeachLocateSideFaceUserControl _WidthYUserControl = new TeachLocateSideFaceUserControl();

        private SolidColorBrush _LabelTextBrush = new SolidColorBrush(Colors.Black);

        public double MinimumX;
        public double MaximumX;
        public double MinimumY;
        public double MaximumY;
        public double MinimumZ;
        public double MaximumZ;

        public string Units = "mm";

        public RenderedTeachLocateROI3D()
        {
            //teach locate ROIs are aligned with the front of the box, which is XZ in the camera API coordinate system,
            //but the UI system is aligned with the side of the box (YZ in the camera API coordinate system), so
            //flipping the X coordinate will put it in the same orientation as the user interface.
            _RenderedFramedBox3D.XMultiplier = -1;
            _RenderedFramedBox3D.YMultiplier = -1;

            // Label colour is set once here; RenderSideFaceLabels only changes text, size and
            // background.
            _LengthXUserControl._Line1Label.Foreground = _LabelTextBrush;
            _LengthXUserControl._Line2Label.Foreground = _LabelTextBrush;

            _WidthYUserControl._Line1Label.Foreground = _LabelTextBrush;
            _WidthYUserControl._Line2Label.Foreground = _LabelTextBrush;
        }

        /// <summary>
        /// Turns the two labelled side controls into visual-brush materials and hands the set to
        /// the box as its outside faces.
        /// </summary>
        public void RenderSideFaceLabels(RenderedMaterialSet sideMaterials, int lengthX, int widthY, int heightZ)
        {
            _LengthXUserControl._Line1Label.Text = "Length(X)";
            _LengthXUserControl._Line2Label.Text = "←  " + lengthX.ToString() + "mm  →";
            // The control is sized in the same units as the box, so the label has the face's
            // proportions; AutoScaleComponents runs after the size is set.
            _LengthXUserControl.Width = lengthX;
            _LengthXUserControl.Height = heightZ;
            _LengthXUserControl.Background = sideMaterials.Material2Brush;
            _LengthXUserControl.AutoScaleComponents();

            sideMaterials.Material2 = new DiffuseMaterial();
            sideMaterials.Material2.Brush = new VisualBrush(_LengthXUserControl);

            // Material5 reuses the labelled length material, so the faces using Material2 and
            // Material5 carry the same label; Material6 likewise repeats Material3.
            sideMaterials.Material5 = sideMaterials.Material2;

            _WidthYUserControl._Line1Label.Text = "Width(Y)";
            _WidthYUserControl._Line2Label.Text = "←  " + widthY.ToString() + "mm  →";
            _WidthYUserControl.Width = widthY;
            _WidthYUserControl.Height = heightZ;
            _WidthYUserControl.Background = sideMaterials.Material3Brush;
            _WidthYUserControl.AutoScaleComponents();

            sideMaterials.Material3 = new DiffuseMaterial();
            sideMaterials.Material3.Brush = new VisualBrush(_WidthYUserControl);
            sideMaterials.Material6 = sideMaterials.Material3;

            _RenderedFramedBox3D.OutsideFaces = sideMaterials;
        }

        public void SetClearSides()
        {
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so a span of 120.5
            // shows 120 and 121.5 shows 122; spans beyond the int range throw OverflowException.
            RenderSideFaceLabels(ClearBoxSides,
                Convert.ToInt32(MaximumX - MinimumX),
                Convert.ToInt32(MaximumY - MinimumY),
                Convert.ToInt32(MaximumZ - MinimumZ));
        }

        public void SetGreenSides()
        {
            RenderSideFaceLabels(GreenBoxSides,
                Convert.ToInt32(MaximumX - MinimumX),
                Convert.ToInt32(MaximumY - MinimumY),
                Convert.ToInt32(MaximumZ - MinimumZ));
        }

        public void SetRedSides()
        {
            RenderSideFaceLabels(RedBoxSides,
                Convert.ToInt32(MaximumX - MinimumX),
                Convert.ToInt32(MaximumY - MinimumY),
                Convert.ToInt32(MaximumZ - MinimumZ));
        }

        /// <summary>
        /// Transform the points modeled in world space to view space.
        /// </summary>
        /// <param name="locateTransform"></param>
        public void Render(TOFTransform locateTransform)
        {
            // Both model lists are cleared first so a repeated Render replaces the box instead of
            // adding another copy.
            _RenderedFramedBox3D.ModelList.Clear();

            //Clear the transformed points.
            _ModelList.Clear();

            //Render the model points.
            _RenderedFramedBox3D.SetTopBackLeft(MinimumX, MinimumY, MinimumZ);
            // Top corners take MinimumZ and bottom corners MaximumZ; back corners take MinimumY
            // and front ones MaximumY.
            _RenderedFramedBox3D.SetTopBackRight(MaximumX, MinimumY, MinimumZ);
            _RenderedFramedBox3D.SetTopFrontRight(MaximumX, MaximumY, MinimumZ);
            _RenderedFramedBox3D.SetTopFrontLeft(MinimumX, MaximumY, MinimumZ);

            _RenderedFramedBox3D.SetBottomBackLeft(MinimumX, MinimumY, MaximumZ);
            _RenderedFramedBox3D.SetBottomBackRight(MaximumX, MinimumY, MaximumZ);
            _RenderedFramedBox3D.SetBottomFrontRight(MaximumX, MaximumY, MaximumZ);
            _RenderedFramedBox3D.SetBottomFrontLeft(MinimumX, MaximumY, MaximumZ);

            // All eight corners are set before the transform is applied, then the box is rendered
            // and its models are added to this object's list.
            _RenderedFramedBox3D.TransformPoints(locateTransform);
            _RenderedFramedBox3D.Render();

            AddModels(_RenderedFramedBox3D.ModelList);
        }
    }
}

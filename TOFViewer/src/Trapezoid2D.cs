using System;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;

namespace TOFViewer
{
    /// <summary>
    /// A trapezoid (quadrilateral with only two parallel edges and arbitrary angles and side lengths) rendered in 2D
    /// </summary>
    public class Trapezoid2D
    {
        /// <summary>
        /// Render a trapezoid with the specified appearance
        /// </summary>
        /// <param name="strokeBrush">The brush (<see cref="Brush"/>) to use for the stroke, or null to disable</param>
        /// <param name="strokeThickness">The stroke thickness</param>
        /// <param name="fillBrush">The brush (<see cref="Brush" />) to use for the fill, or null to disable</param>
        /// <param name="x1">The X coordinate of the first point of the trapezoid</param>
        /// <param name="y1">The Y coordinate of the first point of the trapezoid</param>
        /// <param name="x2">The X coordinate of the second point of the trapezoid</param>
        /// <param name="y2">The Y coordinate of the second point of the trapezoid</param>
        /// <param name="x3">The X coordinate of the third point of the trapezoid</param>
        /// <param name="y3">The Y coordinate of the third point of the trapezoid</param>
        /// <param name="x4">The X coordinate of the fourth point of the trapezoid</param>
        /// <param name="y4">The Y coordinate of the fourth point of the trapezoid</param>
        /// <returns>The 'Path' object which was created to render the trapezoid</returns>
        public static Path Render(Brush strokeBrush, double strokeThickness, Brush fillBrush, 
            double x1, double y1,
            double x2, double y2,
            double x3, double y3, 
            double x4, double y4)
        {
            Path path = null;
            StreamGeometry streamGeometry = null;
            // A null brush turns off more than the Path property. It also turns off the figure
            // fill or the per-segment stroke inside the geometry.
            Boolean enableStroke = strokeBrush != null;
            Boolean enableFill = fillBrush != null;

            // The points are joined in the given order. Parallel edges are never checked, so any
            // four points give a closed quadrilateral, which may cross itself if the order is
            // wrong.
            path = new Path();
            path.Stroke = strokeBrush;
            path.StrokeThickness = strokeThickness;
            path.Fill = fillBrush;
            streamGeometry = new StreamGeometry();
            streamGeometry.FillRule = FillRule.EvenOdd;
            // BeginFigure closes the figure, so the fourth edge back to the first point needs no
            // LineTo.
            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                // Start at the first point
                streamGeometryContext.BeginFigure(new Point(x1, y1), enableFill, true);
                // Outside edges from the 1st to 4th points, forming a trapezoid
                streamGeometryContext.LineTo(new Point(x2, y2), enableStroke, false);
                streamGeometryContext.LineTo(new Point(x3, y3), enableStroke, false);
                streamGeometryContext.LineTo(new Point(x4, y4), enableStroke, false);
                // Implicit line back to the first point to complete the trapezoid.
            }
            // The frozen geometry cannot be changed after it is returned and can be used from
            // other threads.
            streamGeometry.Freeze();
            path.Data = streamGeometry;
            return path;
        }
    }
}

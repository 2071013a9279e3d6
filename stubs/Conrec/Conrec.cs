// Stands in for the outside contouring routine "Conrec" that ContourImage.cs (TOFViewer)
// calls as Conrec.Contour(values, xs, ys, levels, segmentCallback). No registry serves it, so this
// is a small contour tracer of its own, written from that caller: it walks the grid cell by cell
// and hands every piece of a level line to the callback as one straight segment.

using System;

/// <summary>
/// Contour lines of a grid of values.
/// </summary>
public static class Conrec
{
    /// <summary>
    /// Receives one segment, from (x1, y1) to (x2, y2), of the line at level z.
    /// </summary>
    public delegate void RendererDelegate(double x1, double y1, double x2, double y2, double z);

    /// <summary>
    /// Traces the lines at each of the levels through values[i, j], whose sample (i, j) lies at
    /// (x[i], y[j]). Each cell of four neighbouring samples is cut by a level where the level lies
    /// between two corner values; the crossing points are placed by linear interpolation along the
    /// cell's edges. A cell whose corners alternate above and below the level is split by the
    /// average of its four corners.
    /// </summary>
    public static void Contour(double[,] values, double[] x, double[] y, double[] z, RendererDelegate renderer)
    {
        int columns = Math.Min(values.GetLength(0), x.Length);
        int rows = Math.Min(values.GetLength(1), y.Length);
        double[] cornerValues = new double[4];
        double[] cornerX = new double[4];
        double[] cornerY = new double[4];
        double[] crossX = new double[4];
        double[] crossY = new double[4];

        for (int j = 0; j < rows - 1; j++)
        {
            for (int i = 0; i < columns - 1; i++)
            {
                // corners in order around the cell: (i,j), (i+1,j), (i+1,j+1), (i,j+1)
                cornerValues[0] = values[i, j];
                cornerValues[1] = values[i + 1, j];
                cornerValues[2] = values[i + 1, j + 1];
                cornerValues[3] = values[i, j + 1];
                cornerX[0] = x[i]; cornerY[0] = y[j];
                cornerX[1] = x[i + 1]; cornerY[1] = y[j];
                cornerX[2] = x[i + 1]; cornerY[2] = y[j + 1];
                cornerX[3] = x[i]; cornerY[3] = y[j + 1];

                double low = Math.Min(Math.Min(cornerValues[0], cornerValues[1]), Math.Min(cornerValues[2], cornerValues[3]));
                double high = Math.Max(Math.Max(cornerValues[0], cornerValues[1]), Math.Max(cornerValues[2], cornerValues[3]));

                foreach (double level in z)
                {
                    if (level < low || level > high || low == high)
                    {
                        continue;
                    }

                    // the crossing on each edge k runs from corner k to corner k+1
                    int crossings = 0;
                    bool[] edgeCrossed = new bool[4];
                    for (int k = 0; k < 4; k++)
                    {
                        int next = (k + 1) % 4;
                        bool above = cornerValues[k] >= level;
                        bool nextAbove = cornerValues[next] >= level;
                        if (above == nextAbove)
                        {
                            continue;
                        }
                        double t = (level - cornerValues[k]) / (cornerValues[next] - cornerValues[k]);
                        crossX[k] = cornerX[k] + t * (cornerX[next] - cornerX[k]);
                        crossY[k] = cornerY[k] + t * (cornerY[next] - cornerY[k]);
                        edgeCrossed[k] = true;
                        crossings++;
                    }

                    if (crossings == 2)
                    {
                        int first = Array.IndexOf(edgeCrossed, true);
                        int second = Array.LastIndexOf(edgeCrossed, true);
                        renderer(crossX[first], crossY[first], crossX[second], crossY[second], level);
                    }
                    else if (crossings == 4)
                    {
                        // saddle: corner 0 keeps company with the centre when both lie on the same
                        // side of the level, so the lines cut off corners 1 and 3; else 0 and 2
                        double centre = (cornerValues[0] + cornerValues[1] + cornerValues[2] + cornerValues[3]) / 4;
                        if ((centre >= level) == (cornerValues[0] >= level))
                        {
                            renderer(crossX[0], crossY[0], crossX[1], crossY[1], level);
                            renderer(crossX[2], crossY[2], crossX[3], crossY[3], level);
                        }
                        else
                        {
                            renderer(crossX[3], crossY[3], crossX[0], crossY[0], level);
                            renderer(crossX[1], crossY[1], crossX[2], crossY[2], level);
                        }
                    }
                }
            }
        }
    }
}

using System;
using System.Linq;

namespace TOF3DLibrary
{
    /// <summary>
    /// To find the plane formula Z = AX + BY + D
    /// </summary>
    public class TOFPlaneFitter
    {
        // values of A, B and D for the plane equation Z = Ax + By +D
        // where x, y, and z are the coordinates of a point in 3D space
        private double _PlaneA; // A
        private double _PlaneB; // B
        private double _PlaneD; // D
        // centroid position
        private double _CentroidX;
        private double _CentroidY;
        private double _CentroidZ;
        // the fitted Z values
        private double[] _FittedZValues;
        // fit successful
        private bool _IsFitted;

        /// <summary>
        /// To compute the 3D plane from the centroid, and subsequently the Z values for the surface.
        /// </summary>
        /// <param name="xValues">Measured/real X values</param>
        /// <param name="yValues">Measured/real Y values</param>
        /// <param name="zValues">Measured/real Z values</param>
        /// <returns>Successful or not.</returns>
        public bool Fit3DPlane(double[] xValues, double[] yValues, double[] zValues)
        {
            double planeDa = 0;
            double planeDe = 0;
            double planeDp = 0;
            double planeDs = 0;
            double planeDx = 0;
            double planeDy = 0;
            double planeDz = 0;
            double planeDar = 0;

            // Reset the outputs first so a failed call leaves IsFitted false and ComputeFittedZ
            // refuses to use an earlier plane.
            _PlaneA = 0.0;
            _PlaneB = 0.0;
            _PlaneD = 0.0;
            _CentroidX = 0.0;
            _CentroidY = 0.0;
            _CentroidZ = 0.0;
            _IsFitted = false;


            // check array sizes.
            if (xValues.Length != yValues.Length || yValues.Length != zValues.Length)
                return false;

            // we need at least three non-collinear points to define a plane
            if (xValues.Length < 3)
                return false;

            // compute centroid coordinates
            for (int index = 0; index < xValues.Length; index++)
            {
                // These accumulators are reused here as the X, Y and Z sums for the centroid.
                planeDy += xValues[index];
                planeDz += yValues[index];
                planeDar += zValues[index];
            }
            _CentroidX = Convert.ToDouble(planeDy) / Convert.ToDouble(xValues.Length);
            _CentroidY = Convert.ToDouble(planeDz) / Convert.ToDouble(yValues.Length);
            _CentroidZ = Convert.ToDouble(planeDar) / Convert.ToDouble(zValues.Length);

            // compute some totals
            for (int index = 0; index < xValues.Length; index++)
            {
                // Sums of squares and cross products about the centroid; the plane is fitted in
                // centred coordinates.
                planeDa += (xValues[index] - _CentroidX) * (xValues[index] - _CentroidX);
                planeDe += (yValues[index] - _CentroidY) * (yValues[index] - _CentroidY);
                planeDp += (xValues[index] - _CentroidX) * (yValues[index] - _CentroidY);
                planeDs += (yValues[index] - _CentroidY) * (zValues[index] - _CentroidZ);
                planeDx += (xValues[index] - _CentroidX) * (zValues[index] - _CentroidZ);
            }

            // computed the plane values
            _PlaneD = (planeDa * planeDe) - (planeDp * planeDp);
            if (_PlaneD == 0.0)
                return false;
            // A and B come out negated, so the fitted height is z = cz - A(x - cx) - B(y - cy).
            // For example, points (0,0,0), (1,0,1) and (0,1,2) give A = -1 and B = -2, which is
            // the plane z = x + 2y.
            _PlaneA = ((planeDs * planeDp) - (planeDx * planeDe)) / _PlaneD;
            _PlaneB = ((planeDp * planeDx) - (planeDa * planeDs)) / _PlaneD;

            // The buffer is reused while the point count stays the same, so an array read from an
            // earlier fit is overwritten by the next one.
            if (_FittedZValues == null)
            {
                // create data buffers
                _FittedZValues = new double[xValues.Length];
            }
            else if (_FittedZValues.Length != xValues.Length)
            {
                // create data buffers
                _FittedZValues = new double[xValues.Length];
            }

            // from the plane equation, compute the Z value for each X and Y
            for (int index = 0; index < xValues.Length; index++)
            {
                _FittedZValues[index] = -(_PlaneA * (xValues[index] - _CentroidX)) + -(_PlaneB * (yValues[index] - _CentroidY)) + _CentroidZ;
            }
            _IsFitted = true;

            return true;
        }

        /// <summary>
        /// To compute the Z value from the X Y values.
        /// </summary>
        /// <param name="x">Current point X coordinates.</param>
        /// <param name="y">Current point Y coordinates.</param>
        /// <param name="z">Fitted point Z coordinates.</param>
        /// <returns>Successful or not.</returns>
        public bool ComputeFittedZ(double x, double y, out double z)
        {
            z = 0.0;

            if (!IsFitted)
                return false;

            // This uses the same sign convention as the fit, so it reproduces _FittedZValues for
            // the fitted points.
            z = -(_PlaneA * (x - _CentroidX)) + -(_PlaneB * (y - _CentroidY)) + _CentroidZ;

            return true;
        }



        /// <summary>
        /// Gives the tilt between the plane and the XY plane as acos(1 / sqrt(A^2 + B^2 + 1)). A
        /// flat plane gives 0; A = -1 and B = -2 give acos(1/sqrt(6)), about 65.9 degrees.
        /// </summary>
        public bool ComputePlaneAngleToXYAxis(out double angleDegrees)
        {
            double argument = 0;
            angleDegrees = 0.0;

            if (!IsFitted)
                return false;

            // The sign of A and B does not matter here because only their squares are used.
            argument = Math.Abs(1) / (Math.Sqrt((_PlaneA * _PlaneA) + (_PlaneB * _PlaneB) + 1));

            angleDegrees = (Math.Acos(argument) * 180) / Math.PI;

            return true;
        }




        public bool IsFitted
        {
            get { return _IsFitted; }
        }
    }
}

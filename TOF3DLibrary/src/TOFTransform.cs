/*
 * Rotates and translates 3D points, given as shorts or as a Point3D, using a 3x3 matrix built from
 * yaw, roll and pitch angles in degrees about a settable origin. Callers set the origin, angles
 * and translation, call UpdateTransform to compute sines, cosines and the matrix, then call
 * TransformPoint for each point. ResetTransform, and every setter that changes a value, clear the
 * precomputed flag, after which TransformPoint leaves points unchanged until UpdateTransform runs
 * again. IsAssigned reports whether any angle or translation is non-zero, and IsActive also
 * requires a current matrix.
 */
using System;
using System.Windows.Media.Media3D;

namespace TOF3DLibrary
{
    public class TOFTransform
    {
        /// <summary>
        /// This flag gates TransformPoint: any input change clears it, and only the end of
        /// UpdateTransform sets it.
        /// </summary>
        bool _IsPreComputed;

        double _RotateOriginX = 0;                      // Rotation origin point
        double _RotateOriginY = 0;                      // Rotation origin point
        double _RotateOriginZ = 0;                      // Rotation origin point
        double _RotatePitchDegrees = 0;                 // Rotation - Pitch - Degrees
        double _RotateRollDegrees = 0;                  // Rotation - Roll - Degrees
        double _RotateYawDegrees = 0;                   // Rotation - Yaw - Degrees
        double _TranslateX = 0;                         // X Translation
        double _TranslateY = 0;                         // Y Translation
        double _TranslateZ = 0;                         // Z Translation

        // Pre-computed transformation matix
        double cosa;
        double sina;

        double cosb;
        double sinb;

        double cosc;
        double sinc;

        /// <summary>
        /// The nine A entries form the rotation matrix indexed row then column; for example, Axy
        /// scales the Y offset into the new X.
        /// </summary>
        double Axx;
        double Axy;
        double Axz;

        double Ayx;
        double Ayy;
        double Ayz;

        double Azx;
        double Azy;
        double Azz;

        public TOFTransform()
        {
        }

        /// <summary>
        /// Reset the rotation and translation values to zero and disable computed state.
        /// </summary>
        public void ResetTransform()
        {
            // With the flag cleared, TransformPoint does nothing until UpdateTransform runs, and
            // with every angle at 0 that call yields the identity matrix.
            _IsPreComputed = false;
            _RotateOriginX = 0;
            _RotateOriginY = 0;
            _RotateOriginZ = 0;
            _RotatePitchDegrees = 0;
            _RotateRollDegrees = 0;
            _RotateYawDegrees = 0;
            _TranslateX = 0;
            _TranslateY = 0;
            _TranslateZ = 0;

            cosa = 0;
            sina = 0;

            cosb = 0;
            sinb = 0;

            cosc = 0;
            sinc = 0;

            Axx = 0;
            Axy = 0;
            Axz = 0;

            Ayx = 0;
            Ayy = 0;
            Ayz = 0;

            Azx = 0;
            Azy = 0;
            Azz = 0;
        }

        /// <summary>
        /// Update/Precompute transformation matix
        /// </summary>
        public void UpdateTransform()
        {
            _IsPreComputed = false;

            // Yaw rotates about Z, roll about Y and pitch about X. The matrix is yaw times roll
            // times pitch, so a point is pitched first, then rolled, then yawed.
            cosa = Math.Cos(RotateYawDegrees * Math.PI / 180);
            sina = Math.Sin(RotateYawDegrees * Math.PI / 180);

            cosb = Math.Cos(RotateRollDegrees * Math.PI / 180);
            sinb = Math.Sin(RotateRollDegrees * Math.PI / 180);

            cosc = Math.Cos(RotatePitchDegrees * Math.PI / 180);
            sinc = Math.Sin(RotatePitchDegrees * Math.PI / 180);

            // For example, yaw 90 with roll and pitch 0 gives rows (0, -1, 0), (1, 0, 0) and (0,
            // 0, 1), which turn offset (10, 0, 0) into (0, 10, 0).
            Axx = cosa * cosb;
            Axy = cosa * sinb * sinc - sina * cosc;
            Axz = cosa * sinb * cosc + sina * sinc;

            Ayx = sina * cosb;
            Ayy = sina * sinb * sinc + cosa * cosc;
            Ayz = sina * sinb * cosc - cosa * sinc;

            Azx = -sinb;
            Azy = (cosb * sinc);
            Azz = cosb * cosc;

            _IsPreComputed = true;
        }

        /// <summary>
        /// Convert raw coordinates to camea space coordinates, applying pitch, yaw, roll and translation.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public void TransformPoint(ref short x, ref short y, ref short z)
        {
            // Without a current matrix the coordinates come back unchanged, never transformed with
            // stale values.
            if (!_IsPreComputed)
            {
                return;
            }

            // The offsets from the origin are rotated and the origin is added back, so the origin
            // itself moves only by the translation.
            double sx = (x - RotateOriginX);
            double sy = (y - RotateOriginY);
            double sz = (z - RotateOriginZ);

            // Convert.ToInt16 rounds to the nearest whole number, sends halves to the even
            // neighbour, and throws OverflowException for results outside -32768..32767.
            x = Convert.ToInt16(Axx * sx + Axy * sy + Axz * sz + RotateOriginX + TranslateX);    // X (left-to-right)
            y = Convert.ToInt16(Ayx * sx + Ayy * sy + Ayz * sz + RotateOriginY + TranslateY);    // Y (top-to-bottom)
            z = Convert.ToInt16(Azx * sx + Azy * sy + Azz * sz + RotateOriginZ + TranslateZ);    // Z (into-the-screen)
        }

        /// <summary>
        /// Transform the raw world coordinate to camera space, applying pitch, yaw, roll and translation.
        /// </summary>
        /// <param name="rawPoint"></param>
        public void TransformPoint(ref Point3D rawPoint)
        {
            if (!_IsPreComputed)
            {
                return;
            }

            double sx = (rawPoint.X - RotateOriginX);
            double sy = (rawPoint.Y - RotateOriginY);
            double sz = (rawPoint.Z - RotateOriginZ);

            // Point3D is a struct, so the ref parameter is what carries the change back to the
            // caller. Results are rounded into the short range here too, just as in the other
            // overload.
            rawPoint.X = Convert.ToInt16(Axx * sx + Axy * sy + Axz * sz + RotateOriginX + TranslateX);    // X (left-to-right)
            rawPoint.Y = Convert.ToInt16(Ayx * sx + Ayy * sy + Ayz * sz + RotateOriginY + TranslateY);    // Y (top-to-bottom)
            rawPoint.Z = Convert.ToInt16(Azx * sx + Azy * sy + Azz * sz + RotateOriginZ + TranslateZ);    // Z (into-the-screen)
        }

        public double RotateOriginX
        {
            get
            {
                return _RotateOriginX;
            }
            set
            {
                // Assigning an equal value keeps a computed matrix valid, while any real change
                // clears it, so UpdateTransform must run again before TransformPoint has any
                // effect.
                if (_RotateOriginX != value)
                {
                    _RotateOriginX = value;
                    _IsPreComputed = false;
                }
            }
        }

        public double RotateOriginY
        {
            get
            {
                return _RotateOriginY;
            }
            set
            {
                if (_RotateOriginY != value)
                {
                    _RotateOriginY = value;
                    _IsPreComputed = false;
                }
            }
        }

        public double RotateOriginZ
        {
            get
            {
                return _RotateOriginZ;
            }
            set
            {
                if (_RotateOriginZ != value)
                {
                    _RotateOriginZ = value;
                    _IsPreComputed = false;
                }
            }
        }

        public double RotatePitchDegrees
        {
            get
            {
                return _RotatePitchDegrees;
            }
            set
            {
                if (_RotatePitchDegrees != value)
                {
                    _RotatePitchDegrees = value;
                    _IsPreComputed = false;
                }
            }
        }

        public double RotateRollDegrees
        {
            get
            {
                return _RotateRollDegrees;
            }
            set
            {
                if (_RotateRollDegrees != value)
                {
                    _RotateRollDegrees = value;
                    _IsPreComputed = false;
                }
            }
        }

        public double RotateYawDegrees
        {
            get
            {
                return _RotateYawDegrees;
            }
            set
            {
                if (_RotateYawDegrees != value)
                {
                    _RotateYawDegrees = value;
                    _IsPreComputed = false;
                }
            }
        }

        public double TranslateX
        {
            get
            {
                return _TranslateX;
            }
            set
            {
                if (_TranslateX != value)
                {
                    _TranslateX = value;
                    _IsPreComputed = false;
                }
            }
        }

        public double TranslateY
        {
            get
            {
                return _TranslateY;
            }
            set
            {
                if (_TranslateY != value)
                {
                    _TranslateY = value;
                    _IsPreComputed = false;
                }
            }
        }

        public double TranslateZ
        {
            get
            {
                return _TranslateZ;
            }
            set
            {
                if (_TranslateZ != value)
                {
                    _TranslateZ = value;
                    _IsPreComputed = false;
                }
            }
        }

        public bool IsAssigned
        {
            get
            {
                // The rotation origin is ignored here, because with all angles and translations at
                // zero every point maps to itself whatever the origin.
                if ((RotatePitchDegrees != 0) ||
                    (RotateRollDegrees != 0) ||
                    (RotateYawDegrees != 0) ||
                    (TranslateX != 0) ||
                    (TranslateY != 0) ||
                    (TranslateZ != 0))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsActive
        {
            get
            {
                // True only when some angle or translation is non-zero and UpdateTransform has run
                // since the last change.
                return (IsAssigned && _IsPreComputed);
            }
        }
    }
}

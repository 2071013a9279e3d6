using System;
using System.IO;

namespace TOF3DLibrary
{
    /// <summary>
    /// Builds a per-pixel radial gain map of 1 + A*r^2 around a centre pixel. For example, A =
    /// 0.0001 at r = 50 gives 1.25.
    /// </summary>
    public class TOFVignette
    {
        // Cached values
        int _ImageWidth;
        int _ImageHeight;
        int _VignetteCenterX;
        int _VignetteCenterY;
        double _FactorA;
        double _FactorB;
        double _FactorC;

        // Map arrays for fast lookup
        double[] _CorrectionMap;

        public TOFVignette()
        {
        }

        /// <summary>
        /// Initialize the map for the specified image size, vignette center and correction factors
        /// </summary>
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        /// <param name="vignetteCenterX"></param>
        /// <param name="vignetteCenterY"></param>
        /// <param name="factorA"></param>
        /// <param name="factorB"></param>
        /// <param name="factorC"></param>
        public void Initialize(int imageWidth, int imageHeight, int vignetteCenterX, int vignetteCenterY,
            double factorA, double factorB, double factorC)
        {
            double distanceFromCenterSquared;
            int imageIndex = 0;

            // Existing map is already good enough
            if ((_ImageWidth == imageWidth) &&
                (_ImageHeight == imageHeight) &&
                (_VignetteCenterX == vignetteCenterX) &&
                (_VignetteCenterY == vignetteCenterY) &&
                (_FactorA == factorA) &&
                (_FactorB == factorB) &&
                (_FactorC == factorC) &&
                (_CorrectionMap != null))
            {
                return;
            }

            // Save cached values
            _ImageWidth = imageWidth;
            _ImageHeight = imageHeight;
            _VignetteCenterX = vignetteCenterX;
            _VignetteCenterY = vignetteCenterY;
            _FactorA = factorA;
            _FactorB = factorB;
            _FactorC = factorC;

            // Row-major with one entry per pixel, matching the frame arrays.
            _CorrectionMap = new double[(_ImageHeight * _ImageWidth)];

            // Populate map
            for (int y = 0; y < _ImageHeight; y++)
            {
                for (int x = 0; x < _ImageWidth; x++)
                {
                    // X^2 + Y^2 = Squared distance from center
                    distanceFromCenterSquared = (Math.Pow((x - _VignetteCenterX), 2) + Math.Pow((y - _VignetteCenterY), 2));

                    _CorrectionMap[imageIndex] = (_FactorA * distanceFromCenterSquared) + 1;  // Great in mid-ranges

                    imageIndex++;
                }
            }
        }

        /// <summary>
        /// Determine if the vignette class has been initialized
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return (_ImageWidth > 0 && _ImageHeight > 0);
            }
        }

        /// <summary>
        /// Width of image used to generate the vignette correction map.
        /// </summary>
        public int ImageWidth
        {
            get
            {
                return _ImageWidth;
            }
        }

        /// <summary>
        /// Height of image used to generate the vignette correction map.
        /// </summary>
        public int ImageHeight
        {
            get
            {
                return _ImageHeight;
            }
        }

        /// <summary>
        /// Vignette correction factors per pixel
        /// </summary>
        public double[] CorrectionMap
        {
            get
            {
                if (_CorrectionMap == null)
                {
                    throw new Exception("Attempt to use NULL vignette map");
                }
                return _CorrectionMap;
            }
        }

        /// <summary>
        /// Writes each factor as 8.8 fixed point, for example 1.25 becomes 320. It returns false
        /// only if there is no map or the file cannot be opened; write errors are thrown.
        /// </summary>
        public bool SaveScaledMap(string fileName)
        {
            FileStream f;
            BinaryWriter writer;

            if (_CorrectionMap == null)
            {
                return false;
            }

            try
            {
                f = new FileStream(fileName, FileMode.Create);
                writer = new BinaryWriter(f);
            }
            catch (Exception)
            {
                return false;
            }

            short sample;
            for (int i = 0; i < _CorrectionMap.Length; i++)
            {
                // A factor of 128 or more exceeds a short after scaling and throws
                // OverflowException.
                sample = Convert.ToInt16(_CorrectionMap[i] * 256);
                writer.Write(sample);
            }

            writer.Close();
            f.Close();

            return true;
        }
    }
}

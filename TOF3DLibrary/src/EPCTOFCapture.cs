/*
 * Converts one raw capture of four DCS sample frames into per-pixel amplitude and distance.
 * ParseCapturedData splits the buffer into four consecutive frames, ExtractDCSValues decodes each
 * one into signed samples, and ComputeTOFResults combines the four samples of each pixel. All
 * arrays are allocated once in the constructor and overwritten in place by each parse, so the
 * properties expose the live buffers.
 */
using System;
using System.Linq;

namespace TOF3DLibrary
{
    public class EPCTOFCapture
    {
        // Parameters
        private readonly int _Width;
        private readonly int _Height;

        // Outputs
        private readonly short[][] _DCSFrames = new short[4][];

        private readonly ushort[] _Amplitudes;
        private readonly double[] _Distances;

        public EPCTOFCapture(int width, int height)
        {
            _Width = width;
            _Height = height;

            _Amplitudes = new ushort[_Width * _Height];
            _Distances = new double[_Width * _Height];

            for (int dcsIndex = 0; dcsIndex < 4; ++dcsIndex)
            {
                _DCSFrames[dcsIndex] = new short[_Width * _Height];
            }
        }

        /// <summary>
        /// Each sample must lie in -2047..2047; a raw 0 decodes to -2048 and so marks the pixel
        /// invalid.
        /// </summary>
        private bool AreDCSValuesValid(Int16 value0, Int16 value1, Int16 value2, Int16 value3)
        {
            if (value0 < -2047 || value0 > 2047)
            {
                return false;
            }
            if (value1 < -2047 || value1 > 2047)
            {
                return false;
            }
            if (value2 < -2047 || value2 > 2047)
            {
                return false;
            }
            if (value3 < -2047 || value3 > 2047)
            {
                return false;
            }

            return true;
        }

        private void ExtractDCSValues(byte[] rawImageBuffer, int rawImageBufferOffset, int totalBytes, Int16[] pixelBuffer)
        {
            Int16 currentValue;
            int pixelBufferIndex = 0;
            byte byteHigh = 0;
            for (int i = 0; i < totalBytes; i += 2)
            {
                byte byteLow = rawImageBuffer[rawImageBufferOffset + i];
                byteHigh = rawImageBuffer[rawImageBufferOffset + i + 1];
                // Each value is a little-endian pair, and Convert.ToInt16 throws OverflowException
                // when the high byte is 0x80 or more. Subtracting 0x800 maps raw 0..4095 to
                // -2048..2047, e.g. raw 0x0900 gives 256.
                currentValue = Convert.ToInt16(byteLow + (byteHigh << 8));
                currentValue -= 0x800; // sign correction

                pixelBuffer[pixelBufferIndex] = currentValue;
                pixelBufferIndex++;
            }
        }

        private void ComputeTOFResults()
        {
            // In order to convert the from DCS values to amplitude and
            // distance, we must have all 4 DCS samples

            short valueX0 = 0;
            short valueX1 = 0;
            short valueY0 = 0;
            short valueY1 = 0;


            double k = 2.385672579618471 / 2.0;

            double deltaX, deltaY, amplitude;
            double distance = 0.0;
            double constant0 = k * 2.0;
            double constant1 = k * 4.0;

            double phaseAngle = 0.0;

            for (int index = 0; index < (_Width * _Height); ++index)
            {
                // Get amplitude and radial distance
                valueX0 = _DCSFrames[0][index];
                valueX1 = _DCSFrames[1][index];
                valueY0 = _DCSFrames[2][index];
                valueY1 = _DCSFrames[3][index];

                deltaX = (valueY0 - valueX0);
                deltaY = (valueY1 - valueX1);
                // Half the length of the (deltaX, deltaY) vector, computed for every pixel even
                // when the distance is rejected: deltaX 100 and deltaY 0 give 50. Convert.ToUInt16
                // rounds to the nearest integer.
                amplitude = Math.Sqrt((Math.Pow(deltaX, 2) / 4.0) + (Math.Pow(deltaY, 2) / 4.0));
                _Amplitudes[index] = Convert.ToUInt16(amplitude);

                if (AreDCSValuesValid(valueX0, valueX1, valueY0, valueY1))
                {
                    // Atan2 returns a value in (-π, π], so π plus the angle lies in (0, 2π]. For
                    // example, deltaX 0 with a negative deltaY gives angle 0 and a distance of 2kπ
                    // - 4k ≈ 2.72.
                    phaseAngle = Math.Atan2(deltaX, -1.0 * deltaY);
                    distance = constant0 * (Math.PI + phaseAngle);
                    distance -= constant1;

                    _Distances[index] = distance;
                }
                else
                {
                    _Distances[index] = 0.0;
                }
            }
        }

        public void ParseCapturedData(byte[] rawDataBuffer, int totalBytes)
        {
            int bytesPerFrame = 2 * _Width * _Height;
            // The buffer must hold exactly four frames of 2 bytes per pixel, e.g. 320×240 needs
            // 614400 bytes; any other count throws ArgumentNullException naming totalBytes.
            if (totalBytes != (4 * bytesPerFrame))
            {
                throw new ArgumentNullException("totalBytes");
            }

            for (int dcsIndex = 0; dcsIndex < 4; ++dcsIndex)
            {
                ExtractDCSValues(rawDataBuffer, dcsIndex * bytesPerFrame, bytesPerFrame, _DCSFrames[dcsIndex]);
            }

            ComputeTOFResults();
        }

        public int Width { get { return _Width; } }
        public int Height { get { return _Height; } }

        public short[][] DCSFrames { get { return _DCSFrames; } }
        public double[] Distances { get { return _Distances; } }
        public ushort[] Amplitudes { get { return _Amplitudes; } }
    }
}

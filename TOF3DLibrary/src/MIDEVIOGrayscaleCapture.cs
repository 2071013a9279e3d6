/*
 * Decodes a raw capture into a width×height array of unsigned 16-bit grayscale pixels, which every
 * ParseCapturedData call reuses and overwrites.
 */
using System;

namespace TOF3DLibrary
{
    public class MIDEVIOGrayscaleCapture
    {
        // Parameters
        private readonly int _Width;
        private readonly int _Height;

        private readonly ushort[] _GrayscalePixels;
        public ushort[] GrayscalePixels { get { return _GrayscalePixels; } }

        public MIDEVIOGrayscaleCapture(int width, int height)
        {
            _Width = width;
            _Height = height;
            _GrayscalePixels = new ushort[_Width * _Height];
        }

        /// <summary>
        /// Reads little-endian pairs from the start of the buffer, e.g. bytes 0x34 0x12 give
        /// 0x1234; totalBytes must be even and at most twice the pixel count, or indexing goes out
        /// of range.
        /// </summary>
        public void ParseCapturedData(byte[] rawDataBuffer, int totalBytes)
        {
            ushort currentValue;
            int pixelBufferIndex = 0;
            byte byteHigh = 0;
            for (int i = 0; i < totalBytes; i += 2)
            {
                byte byteLow = rawDataBuffer[i];
                byteHigh = rawDataBuffer[i + 1];
                currentValue = Convert.ToUInt16(byteLow + (byteHigh << 8));

                _GrayscalePixels[pixelBufferIndex] = currentValue;
                pixelBufferIndex++;
            }
        }
    }
}

/*
 * Converts per-pixel capture data into 32-bit BGRA pixels and pushes them into one WPF
 * WriteableBitmap that callers display through DisplayBitmap. The data can be raw grayscale words,
 * DCS samples, amplitudes, distances or Z values, blob and matrix annotations, or error codes.
 * Every Render method fills the shared _ImageBuffer in row-major order with four byte offsets, one
 * each for blue, green, red and alpha, that all advance by 4 per pixel, then copies the whole
 * buffer into the bitmap with WritePixels. Limits come from DisplayParameters: values outside them
 * get fixed marker colors, and values inside become gray levels or colors blended by
 * LookupHeatMapEntry from the nine-entry tables that the static constructor fills. Each call
 * replaces the previous image; the only state kept between calls is UseLogScale and the static
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using TOF3DLibrary;

namespace TOFViewer
{
    /// <summary>
    /// An instance has a fixed pixel size set at construction, and the buffer and bitmap are reused
    /// by every render call. The array-based render methods index their input from 0 to
    /// Width×Height−1 without checking its length, so a shorter array throws
    /// IndexOutOfRangeException partway through the frame, after part of the buffer has already
    /// been overwritten.
    /// </summary>
    public class DisplayImage
    {
        /// <summary>
        /// A mutable red/green/blue triple. Because it is a class, the lookup methods write into an
        /// instance the caller supplies rather than allocating one per pixel.
        /// </summary>
        public class HeatMapEntry
        {
            public byte Red;
            public byte Green;
            public byte Blue;

            /// <summary>
            /// Starts as black, so an entry that is never written renders as black.
            /// </summary>
            public HeatMapEntry()
            {
                Red = 0;
                Green = 0;
                Blue = 0;
            }

            public HeatMapEntry(byte red, byte green, byte blue)
            {
                Red = red;
                Green = green;
                Blue = blue;
            }

            /// <summary>
            /// Copies the channel values rather than the reference, so the result never aliases a
            /// static table entry, and later writes to the result cannot change the tables.
            /// </summary>
            public void Copy(HeatMapEntry other)
            {
                Red = other.Red;
                Green = other.Green;
                Blue = other.Blue;
            }

            /// <summary>
            /// Sets each channel to the absolute difference of the two entries scaled by spanRatio.
            /// For example, red 255 and 128 with ratio 0.5 gives 127 × 0.5 = 63.5, which
            /// Convert.ToByte rounds half to even, giving 64. For a full 255 difference, a ratio
            /// above about 1.002 produces a value over 255.5 and Convert.ToByte throws
            /// OverflowException. The fields of result are written in place.
            /// </summary>
            public static void InterpolateEntry(HeatMapEntry lower, HeatMapEntry upper, double spanRatio, ref HeatMapEntry result)
            {
                result.Red = Convert.ToByte(Math.Abs(upper.Red - lower.Red) * spanRatio);
                result.Green = Convert.ToByte(Math.Abs(upper.Green - lower.Green) * spanRatio);
                result.Blue = Convert.ToByte(Math.Abs(upper.Blue - lower.Blue) * spanRatio);
            }
        }

        #region Data Members
        /// <summary>
        /// The only output surface of the class: every Render method ends by copying _ImageBuffer
        /// into it over the full Width × Height rectangle.
        /// </summary>
        private readonly WriteableBitmap _WriteableBitmap;

        private readonly uint _Width;
        private readonly uint _Height;
        private readonly ushort _FOVOffsetX;
        private readonly ushort _FOVOffsetY;
        /// <summary>
        /// Staging buffer of Width × Height × 4 bytes laid out as Bgra32 expects: blue, green, red,
        /// alpha for each pixel, rows back to back with no padding, so the stride is Width × 4.
        /// </summary>
        private readonly byte[] _ImageBuffer;

        /// <summary>
        /// Read by RenderDSCImage and by the capture-based RenderAmplitudeImage to choose
        /// GetLogScaledPixelValue over their linear gray mapping; the other render methods ignore
        /// it.
        /// </summary>
        private bool _UseLogScale = false;

        public bool UseLogScale
        {
            get { return _UseLogScale; }
            set { _UseLogScale = value; }
        }

        /// <summary>
        /// Each table has nine entries that mark eight equal spans between a minimum and maximum;
        /// entry 0 is used at the minimum and entry 8 at the maximum. The arrays are public and
        /// static, so a change to one entry affects every later heat-map lookup in the process.
        /// </summary>
        public static HeatMapEntry[] _HeatMapColorTableGray = new HeatMapEntry[9];
        public static HeatMapEntry[] _HeatMapColorTableRGB = new HeatMapEntry[9];
        public static HeatMapEntry[] _HeatMapColorTableBGR = new HeatMapEntry[9];
        #endregion

        /// <summary>
        /// Maps a value between minimumDistance and maximumDistance to a color by blending linearly
        /// between the two neighboring entries of the chosen table. Values below the range come out
        /// black and values above it come out light gray (200,200,200). The result is written into
        /// the caller's entry, so one instance can be reused for every pixel of a frame.
        /// </summary>
        static public void LookupHeatMapEntry(double minimumDistance, double maximumDistance, double distance, int heatMapStyle, ref HeatMapEntry result)
        {
            double spanSize, colorRange, blendRatio;
            int lookupIndex;
            HeatMapEntry lowerEntry, upperEntry;

            // Style 0 selects gray, 1 selects RGB and 2 selects BGR; any other number falls back
            // to the RGB table.
            HeatMapEntry[] activeEntryTable = _HeatMapColorTableRGB;
            switch (heatMapStyle)
            {
                case 0:
                    activeEntryTable = _HeatMapColorTableGray;
                    break;
                case 1:
                    activeEntryTable = _HeatMapColorTableRGB;
                    break;
                case 2:
                    activeEntryTable = _HeatMapColorTableBGR;
                    break;
                default:
                    activeEntryTable = _HeatMapColorTableRGB;
                    break;
            }

            if(distance < minimumDistance)
            {
                result.Red = 0;
                result.Green = 0;
                result.Blue = 0;
                return;
            }

            if (distance > maximumDistance)
            {
                result.Red = 200;
                result.Green = 200;
                result.Blue = 200;
                return;
            }

            // The exact endpoints are copied directly because the span arithmetic below would give
            // index 8 at the maximum and then read entry 9, which is past the end of the
            // nine-entry table.
            if (distance == minimumDistance)
            {
                result.Copy(activeEntryTable[0]);
                return;
            }
            else if (distance == maximumDistance)
            {
                result.Copy(activeEntryTable[8]);
                return;
            }

            // The range is split into eight equal spans, one between each pair of adjacent
            // entries. With min 0 and max 800, each span is 100.
            colorRange = maximumDistance - minimumDistance;
            spanSize = colorRange / 8.0;

            // Finds which span the value lies in and how far through it the value is. With min 0,
            // max 800 and distance 250, the index is floor(250 / 800 × 8) = floor(2.5) = 2. The
            // span then starts at lowerRange = 200, and blendRatio is (250 − 200) / 100 = 0.5.
            lookupIndex = Convert.ToInt32(Math.Floor((distance - minimumDistance) / colorRange * 8.0));
            double lowerRange = (lookupIndex * spanSize) + minimumDistance;
            blendRatio = (distance - lowerRange) / spanSize;

            lowerEntry = activeEntryTable[lookupIndex];
            upperEntry = activeEntryTable[lookupIndex + 1];
            // Blends each channel from the lower entry toward the upper one. In the RGB table,
            // entries 2 (255,255,0) and 3 (128,255,0) at ratio 0.5 give red 255 + (−127 × 0.5) =
            // 191.5. Convert.ToByte rounds this half to even, so red is 192, green stays 255 and
            // blue stays 0. Because the ratio stays within 0..1, every result stays within 0..255.
            result.Red = Convert.ToByte(lowerEntry.Red + ((upperEntry.Red - lowerEntry.Red) * blendRatio));
            result.Green = Convert.ToByte(lowerEntry.Green + ((upperEntry.Green - lowerEntry.Green) * blendRatio));
            result.Blue = Convert.ToByte(lowerEntry.Blue + ((upperEntry.Blue - lowerEntry.Blue) * blendRatio));
        }

        /// <summary>
        /// Fills the three tables once, before any instance or static member is used. Gray runs
        /// from white at the minimum down to near-black (5,5,5) at the maximum. RGB runs red,
        /// orange, yellow, yellow-green, green, spring green, cyan, azure, then blue. BGR holds the
        /// same nine colors in reverse order.
        /// </summary>
        static DisplayImage()
        {
            _HeatMapColorTableGray[0] = new HeatMapEntry(255, 255, 255);
            _HeatMapColorTableGray[1] = new HeatMapEntry(224, 224, 224);
            _HeatMapColorTableGray[2] = new HeatMapEntry(192, 192, 192);
            _HeatMapColorTableGray[3] = new HeatMapEntry(160, 160, 160);
            _HeatMapColorTableGray[4] = new HeatMapEntry(128, 128, 128);
            _HeatMapColorTableGray[5] = new HeatMapEntry(96, 96, 96);
            _HeatMapColorTableGray[6] = new HeatMapEntry(64, 64, 64);
            _HeatMapColorTableGray[7] = new HeatMapEntry(32, 32, 32);
            _HeatMapColorTableGray[8] = new HeatMapEntry(5, 5, 5);

            _HeatMapColorTableRGB[0] = new HeatMapEntry(255, 0, 0);
            _HeatMapColorTableRGB[1] = new HeatMapEntry(255, 128, 0);
            _HeatMapColorTableRGB[2] = new HeatMapEntry(255, 255, 0);
            _HeatMapColorTableRGB[3] = new HeatMapEntry(128, 255, 0);
            _HeatMapColorTableRGB[4] = new HeatMapEntry(0, 255, 0);
            _HeatMapColorTableRGB[5] = new HeatMapEntry(0, 255, 128);
            _HeatMapColorTableRGB[6] = new HeatMapEntry(0, 255, 255);
            _HeatMapColorTableRGB[7] = new HeatMapEntry(0, 128, 255);
            _HeatMapColorTableRGB[8] = new HeatMapEntry(0, 0, 255);

            _HeatMapColorTableBGR[0] = new HeatMapEntry(0, 0, 255);
            _HeatMapColorTableBGR[1] = new HeatMapEntry(0, 128, 255);
            _HeatMapColorTableBGR[2] = new HeatMapEntry(0, 255, 255);
            _HeatMapColorTableBGR[3] = new HeatMapEntry(0, 255, 128);
            _HeatMapColorTableBGR[4] = new HeatMapEntry(0, 255, 0);
            _HeatMapColorTableBGR[5] = new HeatMapEntry(128, 255, 0);
            _HeatMapColorTableBGR[6] = new HeatMapEntry(255, 255, 0);
            _HeatMapColorTableBGR[7] = new HeatMapEntry(255, 128, 0);
            _HeatMapColorTableBGR[8] = new HeatMapEntry(255, 0, 0);
        }

		/// <summary>
		/// Allocates the staging buffer and a matching Bgra32 bitmap with no palette. A
		/// WriteableBitmap belongs to the thread that creates it, so the render methods and
		/// DisplayBitmap consumers must run on the thread that constructs this instance. The
		/// product width × height × 4 is computed in uint arithmetic.
		/// </summary>
		public DisplayImage(uint width, uint height, ushort fovOffsetX, ushort fovOffsetY)
        {
            _Width = width;
            _Height = height;
            _FOVOffsetX = fovOffsetX;
            _FOVOffsetY = fovOffsetY;
            _ImageBuffer = new byte[width * height * 4];
            // Convert.ToInt32 throws OverflowException if a dimension exceeds int.MaxValue. At 90
            // DPI, WPF shows the bitmap at 96/90 of its pixel size in device-independent units
            // when it is not stretched, so 320 pixels become about 341.3 units.
            _WriteableBitmap = new System.Windows.Media.Imaging.WriteableBitmap(Convert.ToInt32(_Width), Convert.ToInt32(_Height), 90, 90, PixelFormats.Bgra32, null);
        }

        /// <summary>
        /// Renders one word per pixel as gray: bits 0–10 hold the value, and a nonzero value in
        /// bits 12–15 marks the pixel with a red marker. Every byte of every pixel is written, so
        /// the buffer is not cleared first.
        /// </summary>
        public void RenderGrayscaleImage(ushort[] grayscalePixelBuffer)
        {
            if (grayscalePixelBuffer == null)
            {
                throw new ArgumentNullException("bufferedImage");
            }

            UInt16 pixelValue;
            byte scaledPixel;
            // Bgra32 stores blue, green, red, alpha in that byte order, so the offsets start at 0,
            // 1, 2 and 3 and each steps by 4 per pixel. The same layout is used in every render
            // method below.
            int imageBufferBlue = 0;
            int imageBufferAlpha = 3;
            int imageBufferGreen = 1;
            int imageBufferRed = 2;
            for (int yIndex = 0; yIndex < _Width * _Height; yIndex++)
            {
                pixelValue = Convert.ToUInt16(grayscalePixelBuffer[yIndex] & 0x07FF);  // pixel value is in the low 11 bits

                // A flagged pixel gets red 204 with alpha 0. Bgra32 is not premultiplied, so alpha
                // 0 makes the pixel fully transparent in the bitmap even though the red byte is
                // stored.
                if ((grayscalePixelBuffer[yIndex] & 0xF000) > 0)
                {
                    _ImageBuffer[imageBufferAlpha] = 0;
                    _ImageBuffer[imageBufferRed] = 204;
                    _ImageBuffer[imageBufferGreen] = 0;
                    _ImageBuffer[imageBufferBlue] = 0;
                }
                else
                {
                    // Scales the 11-bit range 0..2047 onto 0..255 with integer division, which
                    // truncates. For example, 1024 × 255 = 261120, and 261120 / 2047 = 127.56,
                    // which truncates to 127; 2047 maps to 255.
                    scaledPixel = Convert.ToByte((pixelValue * 255) / 2047);
                    _ImageBuffer[imageBufferAlpha] = 255;
                    _ImageBuffer[imageBufferRed] = scaledPixel;
                    _ImageBuffer[imageBufferGreen] = scaledPixel;
                    _ImageBuffer[imageBufferBlue] = scaledPixel;
                }
                imageBufferAlpha += 4;
                imageBufferRed += 4;
                imageBufferBlue += 4;
                imageBufferGreen += 4;
            }
            // Copies the whole buffer into the bitmap starting at buffer offset 0, with a stride
            // of Width × 4 bytes per row.
            _WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);
        }

		/// <summary>
		/// Renders signed samples from a flat array in row order as gray, using DCSLimits. Every
		/// pixel gets all four bytes written, so no clear is needed.
		/// </summary>
		public void RenderDCSImage(
			short[] dcsFrameBuffer,
			DisplayParameters displayParameters)
        {
            Int32 pixelValue;
			int imageBufferBlue = 0;
			int imageBufferAlpha = 3;
			int imageBufferGreen = 1;
			int imageBufferRed = 2;
            byte scaledPixel;

            if (dcsFrameBuffer == null)
            {
                throw new ArgumentNullException("dcsFrameBuffer");
            }

			for (int yIndex = 0; yIndex < _Width * _Height; yIndex++)
			{
				pixelValue = dcsFrameBuffer[yIndex];
                // The saturation sentinel is tested first, so a saturated sample gets red 255 even
                // if it is also above DCSLimits.Maximum. After that, values above the maximum get
                // red 204 and values below the minimum get blue 204. All three markers have alpha
                // 0, which makes them transparent in the bitmap.
                if (pixelValue == TOFCapture.SATURATED_DCS_VALUE)
				{
					_ImageBuffer[imageBufferAlpha] = 0;
                    _ImageBuffer[imageBufferRed] = 255;
					_ImageBuffer[imageBufferGreen] = 0;
					_ImageBuffer[imageBufferBlue] = 0;
				} else if (pixelValue > displayParameters.DCSLimits.Maximum)
                {
                    _ImageBuffer[imageBufferAlpha] = 0;
                    _ImageBuffer[imageBufferRed] = 204;
                    _ImageBuffer[imageBufferGreen] = 0;
                    _ImageBuffer[imageBufferBlue] = 0;
                }
                else if (pixelValue < displayParameters.DCSLimits.Minimum)
                {
                    _ImageBuffer[imageBufferAlpha] = 0;
                    _ImageBuffer[imageBufferRed] = 0;
                    _ImageBuffer[imageBufferGreen] = 0;
                    _ImageBuffer[imageBufferBlue] = 204;
                }
                else
                {
                    // Shifts the signed range −2048..2047 up to 0..4095 and scales it to 0..254
                    // with truncation. For example, 0 gives 2048 × 255 / 4096 = 127.5, which
                    // truncates to 127. If DCSLimits admit values outside −2048..2047, the result
                    // falls outside 0..255 and Convert.ToByte throws OverflowException.
                    scaledPixel = Convert.ToByte(((pixelValue + 2048) * 255) / 4096);
                    _ImageBuffer[imageBufferAlpha] = 255;
                    _ImageBuffer[imageBufferRed] = scaledPixel;
                    _ImageBuffer[imageBufferGreen] = scaledPixel;
                    _ImageBuffer[imageBufferBlue] = scaledPixel;
                }
				imageBufferAlpha += 4;
				imageBufferRed += 4;
				imageBufferBlue += 4;
				imageBufferGreen += 4;
            }
            _WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);
        }

		/// <summary>
		/// Renders unsigned amplitudes from a flat array in row order as gray within
		/// AmplitudeLimits. Values above the maximum are marked red and values below the minimum
		/// are marked blue, both with alpha 0.
		/// </summary>
		public void RenderAmplitudeImage(
			UInt16[] amplitudeBuffer, 
			DisplayParameters displayParameters)
        {
            Int32 iIndex = 0;
            Int32 pixelValue;
			int imageBufferBlue = 0;
			int imageBufferAlpha = 3;
			int imageBufferGreen = 1;
			int imageBufferRed = 2;
			byte scaledPixel;

            if (amplitudeBuffer == null)
            {
                throw new ArgumentNullException("dcsFrameBuffer");
            }
			Array.Clear(_ImageBuffer, 0, Convert.ToInt32(_Width * _Height * 4));

			for (int yIndex = 0; yIndex < _Width * _Height; yIndex++)
            {
                // iIndex advances once per pixel, in step with yIndex, so both address the same
                // pixel.
                pixelValue = amplitudeBuffer[iIndex];
                if (pixelValue > displayParameters.AmplitudeLimits.Maximum)
                {
					_ImageBuffer[imageBufferAlpha] = 0;
                    _ImageBuffer[imageBufferRed] = 255;
					_ImageBuffer[imageBufferGreen] = 0;
					_ImageBuffer[imageBufferBlue] = 0;
				}
                else if (pixelValue < displayParameters.AmplitudeLimits.Minimum)
                {
					_ImageBuffer[imageBufferAlpha] = 0;
					_ImageBuffer[imageBufferRed] = 0;
					_ImageBuffer[imageBufferGreen] = 0;
					_ImageBuffer[imageBufferBlue] = 255;
				}
				else
                {
                    // Uses a fixed full scale of 2900 regardless of the limits. For example, 1450
                    // × 255 / 2900 = 127.5, which truncates to 127. An amplitude above 2900 that
                    // AmplitudeLimits still admit yields more than 255, and Convert.ToByte throws
                    // OverflowException.
                    scaledPixel = Convert.ToByte((pixelValue * 255) / 2900);
					_ImageBuffer[imageBufferAlpha] = 255;
					_ImageBuffer[imageBufferRed] = scaledPixel;
					_ImageBuffer[imageBufferGreen] = scaledPixel;
					_ImageBuffer[imageBufferBlue] = scaledPixel;
                }
				imageBufferAlpha += 4;
				imageBufferRed += 4;
				imageBufferBlue += 4;
				imageBufferGreen += 4;
				iIndex++;
            }
            _WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);
        }

        /// <summary>
        /// Maps a percentage in 0..100 to a gray byte. Percentages up to 25 use a logarithmic curve
        /// compressed into 0..63.75. Larger percentages are linear over the full 0..255, so the two
        /// pieces meet at about 64.
        /// </summary>
        public byte GetLogScaleNormalizedPixelValue(double argValue)
        {
            // Out-of-range input returns black instead of throwing.
            if (argValue < 0.0 || argValue > 100.0)
            {
                return 0;  // shouldn't happen, but just be defensive
            }

            double lhsBase = 0;
            float rhsLower = 25.0f; // % of overall range where switchover to linear scale occurs for small signals
            // At 5%, ln 5 / ln 25 = 0.5, and 0.5 × 63.75 = 31.875, which rounds to 32. At 25% the
            // result is 63.75, which rounds to 64. Inputs below 1 give a negative logarithm, and
            // one below about 0.99 makes Convert.ToByte throw OverflowException;
            // GetLogScaledPixelValue keeps its input at 1 or above for this reason.
            if(argValue <= rhsLower) // smaller signals normalized with log scale
            {
                double lhs = Math.Log(argValue);
                lhsBase = Math.Log(rhsLower);
                double normalizedLogValue = lhs / lhsBase;
                return Convert.ToByte(normalizedLogValue * ((255 * rhsLower) / 100.0));                   // normalized to low height
            }
            else // larger signals normalized with linear scale
            {
                // Just above the switch, 25.01% gives 63.78, which rounds to 64, matching the log
                // branch at 25%. At 50% the result is 127.5, which rounds half to even to 128.
                return Convert.ToByte((argValue / 100) * 255);
            }
        }

        /// <summary>
        /// Converts a value into its percentage position between minimum and maximum, then applies
        /// the log/linear curve. For example, min 100, max 500 and value 300 give 50%, which
        /// becomes 128. Callers clamp the value into the range first, so the percentage stays at or
        /// below 100.
        /// </summary>
        public byte GetLogScaledPixelValue(double minimum, double maximum, double value)
        {
            double normalizedPercent = 100.0 * (value - minimum) / (maximum - minimum);
            // Raising the percentage to 1 keeps the logarithm at or above zero, so the minimum
            // maps to ln 1 = 0, which gives black, rather than to a negative number that
            // Convert.ToByte would reject.
            if(normalizedPercent < 1.0)
            {
                normalizedPercent = 1.0;
            }
            return GetLogScaleNormalizedPixelValue(normalizedPercent);
        }

        /// <summary>
        /// Renders one of the four per-point DCS samples of a capture as gray, clamped into
        /// DCSLimits. The mapping is linear, or logarithmic when UseLogScale is set.
        /// </summary>
        public void RenderDSCImage(
			TOFCapture tofCapture,
			DisplayParameters displayParameters,
            Int32 dcsIndex)
        {
            double dcsRange = displayParameters.DCSLimits.Maximum - displayParameters.DCSLimits.Minimum;
            double dcsMin = displayParameters.DCSLimits.Minimum;
            double dcsMax = displayParameters.DCSLimits.Maximum;
            double dcsValue = 0.0;
            byte scaledPixel = 0;
            TOFPoint pCapturePoint = null;

			int imageBufferBlue = 0;
			int imageBufferAlpha = 3;
			int imageBufferGreen = 1;
			int imageBufferRed = 2;

            if (tofCapture == null)
            {
                throw new ArgumentNullException("dcsFrameBuffer");
            }

			// The buffer is cleared first because the drawing loop below is skipped for some
			// captures. In that case every pixel stays zero, which is transparent black.
			Array.Clear(_ImageBuffer, 0, Convert.ToInt32(_Width * _Height * 4));

            // Pixels are drawn only when the capture has DCS frames and ForegroundData is false;
            // otherwise the cleared buffer is still written to the bitmap.
            if (tofCapture.HasDCSFrames && !tofCapture.ForegroundData)
            {
                for (Int32 iRow = 0; iRow < _Height; iRow++)
                {
                    for (Int32 iCol = 0; iCol < _Width; iCol++)
                    {
                        // Reads the capture point at this column and row, with the horizontal and
                        // vertical flips applied through GetPoint.
                        pCapturePoint = tofCapture.GetPoint(iCol, iRow, displayParameters.HorizontalFlip, displayParameters.VerticalFlip);

                        // Index 1 selects DCS180 and index 2 selects DCS90, so the indexes do not
                        // follow the order of the phase numbers. Any other index yields 0.0, which
                        // is then clamped into the limits and drawn as an ordinary gray value.
                        switch (dcsIndex)
                        {
                            case 0:
                                dcsValue = pCapturePoint.DCS0;
                                break;
                            case 1:
                                dcsValue = pCapturePoint.DCS180;
                                break;
                            case 2:
                                dcsValue = pCapturePoint.DCS90;
                                break;
                            case 3:
                                dcsValue = pCapturePoint.DCS270;
                                break;
                            default:
                                dcsValue = 0.0;
                                break;
                        }

                    // A saturated sample is drawn opaque red here (alpha 255), and the test runs
                    // before clamping so the sentinel is caught. The array-based RenderDCSImage
                    // uses alpha 0 for the same case.
                    if (dcsValue == TOFCapture.SATURATED_DCS_VALUE)
                    {
                        _ImageBuffer[imageBufferAlpha] = 255;
                        _ImageBuffer[imageBufferRed] = 255;
                        _ImageBuffer[imageBufferGreen] = 0;
                        _ImageBuffer[imageBufferBlue] = 0;
                    } else
                        {
                            // Clamping keeps the value within [dcsMin, dcsMax], so both gray
                            // mappings stay within 0..255. Out-of-range samples do not get a
                            // marker color; they are drawn at the end shade.
                            if (dcsValue < dcsMin)
                            {
                                dcsValue = dcsMin;
                            }
                            else if (dcsValue > dcsMax)
                            {
                                dcsValue = dcsMax;
                            }
                            if (UseLogScale)
                            {
                                scaledPixel = GetLogScaledPixelValue(dcsMin, dcsMax, dcsValue);
                            }
                            else
                            {
                                // For example, limits −1000..1000 and a value of 0 give 1000 × 255
                                // / 2000 = 127.5, which rounds half to even to 128.
                                scaledPixel = Convert.ToByte(((dcsValue - dcsMin) * 255) / dcsRange);
                            }
                            _ImageBuffer[imageBufferAlpha] = 255;
                            _ImageBuffer[imageBufferRed] = scaledPixel;
                            _ImageBuffer[imageBufferGreen] = scaledPixel;
                            _ImageBuffer[imageBufferBlue] = scaledPixel;
                        }

                        // The offsets advance only in the inner loop, once per column, so the rows
                        // of the buffer line up with iRow.
                        imageBufferAlpha += 4;
                        imageBufferRed += 4;
                        imageBufferBlue += 4;
                        imageBufferGreen += 4;
                    }
                }
            }
            _WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);
        }

        /// <summary>
        /// Renders capture amplitudes, raw or filtered, as gray within AmplitudeLimits. Out-of-band
        /// values get marker colors, and optional clip marking uses ClipEnabled.
        /// </summary>
        public void RenderAmplitudeImage(
			TOFCapture tofCapture, 
			DisplayParameters displayParameters,
			bool showFilteredValues,
			bool showMotionOnly,
			bool showInvalidData)
		{
            double amplitudeRange = displayParameters.AmplitudeLimits.Maximum - displayParameters.AmplitudeLimits.Minimum;
            double amplitudeMin = displayParameters.AmplitudeLimits.Minimum;
            double amplitudeMax = displayParameters.AmplitudeLimits.Maximum;
            double amplitudeValue = 0.0;
            byte scaledPixel = 0;
            TOFPoint pCapturePoint = null;
            bool clipping = false, saturated = false, signalTooLow = false;

			int imageBufferBlue = 0;
			int imageBufferAlpha = 3;
			int imageBufferGreen = 1;
			int imageBufferRed = 2;

            if (tofCapture == null)
            {
                throw new ArgumentNullException("dcsFrameBuffer");
            }

			Array.Clear(_ImageBuffer, 0, Convert.ToInt32(_Width * _Height * 4));
			for (Int32 iRow = 0; iRow < _Height; iRow++)
			{
				for (Int32 iCol = 0; iCol < _Width; iCol++)
				{
					pCapturePoint = tofCapture.GetPoint(iCol, iRow, displayParameters.HorizontalFlip, displayParameters.VerticalFlip);

                    // The flags are reset for each pixel because they are declared outside the
                    // loop and would otherwise carry over from the previous pixel.
                    clipping = false;
                    saturated = false;
                    signalTooLow = false;

					// showFilteredValues selects FilteredAmplitude over Amplitude.
					if (showFilteredValues)
					{
						bool valididty = pCapturePoint.IsValidFilteredPoint;
						amplitudeValue = pCapturePoint.FilteredAmplitude;
					}
					else
					{
						bool validity = pCapturePoint.IsValidPoint;
						amplitudeValue = pCapturePoint.Amplitude;
					}

                    // Amplitudes of 10000 or more count as saturated, and amplitudes of zero or
                    // below count as too low. These checks use the value before clamping.
                    if(amplitudeValue >= 10000)
                    {
                        saturated = true;
                    } else if(amplitudeValue <= 0)
                    {
                        signalTooLow = true;
                    }

					// Clamps the value into the limits. The clamped pixel is marked as clipped
					// only when ClipEnabled is set; otherwise it is drawn at the end shade.
					if (amplitudeValue < amplitudeMin)
					{
						amplitudeValue = amplitudeMin;
                        clipping = displayParameters.AmplitudeLimits.ClipEnabled;
                    }
					else if (amplitudeValue > amplitudeMax)
					{
						amplitudeValue = amplitudeMax;
                        clipping = displayParameters.AmplitudeLimits.ClipEnabled;
                    }

                    // Saturation wins over a low signal, which wins over clipping. All three
                    // markers have alpha 0: red 255, blue 255, and purple (128,0,128).
                    if(saturated)
                    {
                        _ImageBuffer[imageBufferAlpha] = 0;
                        _ImageBuffer[imageBufferRed] = 255;
                        _ImageBuffer[imageBufferGreen] = 0;
                        _ImageBuffer[imageBufferBlue] = 0;
                    }
                    else if(signalTooLow)
                    {
                        _ImageBuffer[imageBufferAlpha] = 0;
                        _ImageBuffer[imageBufferRed] = 0;
                        _ImageBuffer[imageBufferGreen] = 0;
                        _ImageBuffer[imageBufferBlue] = 255;
                    }
                    else if(clipping)
                    {
                        _ImageBuffer[imageBufferAlpha] = 0;
                        _ImageBuffer[imageBufferRed] = 128;
                        _ImageBuffer[imageBufferGreen] = 0;
                        _ImageBuffer[imageBufferBlue] = 128;
                    }
                    else
                    {
                        if(_UseLogScale)
                        {
                            scaledPixel = GetLogScaledPixelValue(amplitudeMin, amplitudeMax, amplitudeValue);
                        }
                        else
                        {
                            // Maps the range onto 15..255, so an in-range pixel is never fully
                            // black. For example, limits 0..1000 and a value of 500 give 15 + 500
                            // × 240 / 1000 = 135.
                            scaledPixel = Convert.ToByte(15 + (((amplitudeValue - amplitudeMin) * 240) / amplitudeRange));
                        }
                        _ImageBuffer[imageBufferAlpha] = 255;
                        _ImageBuffer[imageBufferRed] = scaledPixel;
                        _ImageBuffer[imageBufferGreen] = scaledPixel;
                        _ImageBuffer[imageBufferBlue] = scaledPixel;
                    }

                    imageBufferAlpha += 4;
					imageBufferRed += 4;
					imageBufferBlue += 4;
					imageBufferGreen += 4;
                }
            }
            _WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);
		}

		/// <summary>
		/// Renders a flat array of distances as a heat map within DistanceMMLimits, using the table
		/// chosen by HeatMapStyle2D.
		/// </summary>
		public void RenderDistanceImage(
			double[] distanceMapPoints,
			DisplayParameters displayParameters)
		{
			Int32 imageBufferBlue = 0;
			Int32 imageBufferAlpha = 3;
			Int32 imageBufferGreen = 1;
			Int32 imageBufferRed = 2;
			HeatMapEntry localEntry = new HeatMapEntry();

			if (distanceMapPoints == null)
			{
				throw new ArgumentNullException("distanceMapPoints");
			}

			Array.Clear(_ImageBuffer, 0, Convert.ToInt32(_Width * _Height * 4));
			for (Int32 iIndex = 0; iIndex < _Width * _Height; iIndex++)
			{
                // The cleared buffer leaves the color bytes at zero, and alpha is set to 255 after
                // the branches, so a below-minimum pixel comes out opaque black.
                if (distanceMapPoints[iIndex] < displayParameters.DistanceMMLimits.Minimum)
				{
                    // clear buffer handles this, just align index with other pixels
				}
				else if (distanceMapPoints[iIndex] > displayParameters.DistanceMMLimits.Maximum)
                {
                    // Above-maximum pixels get red and blue 170 with green left at zero from the
                    // clear, which makes them opaque purple (170,0,170).
                    _ImageBuffer[imageBufferRed] = 170;
                    _ImageBuffer[imageBufferBlue] = 170;
                }
                else
                {
                    // Values inside the limits, including values exactly at either limit, go
                    // through the shared lookup, which writes into the same localEntry for every
                    // pixel.
                    LookupHeatMapEntry(displayParameters.DistanceMMLimits.Minimum,
                        displayParameters.DistanceMMLimits.Maximum,
                        distanceMapPoints[iIndex],
                        displayParameters.HeatMapStyle2D,
                        ref localEntry);
                    _ImageBuffer[imageBufferRed] = localEntry.Red;
                    _ImageBuffer[imageBufferGreen] = localEntry.Green;
                    _ImageBuffer[imageBufferBlue] = localEntry.Blue;
                }
				// Alpha is set for every pixel after the branch, so all three cases come out
				// opaque.
				_ImageBuffer[imageBufferAlpha] = 255;
				imageBufferAlpha += 4;
				imageBufferRed += 4;
				imageBufferGreen += 4;
				imageBufferBlue += 4;
			}

			_WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);
		}

		/// <summary>
		/// Renders capture distances or Z values, raw or filtered, as a heat map. Invalid points,
		/// points with a too-low signal, and optionally clipped points get marker colors.
		/// </summary>
		public void RenderDistanceImage(
			TOFCapture tofCapture,
			DisplayParameters displayParameters,
			bool showZValues,
			bool showFilteredValues,
			bool showMotionOnly,
			bool showInvalidData)
		{
			Int32 imageBufferBlue = 0;
			Int32 imageBufferAlpha = 3;
			Int32 imageBufferGreen = 1;
			Int32 imageBufferRed = 2;
			double satRangeValue = 0.0;
			double minRangeValue = 0.0;
			double distanceValue = 0.0;
			bool invalidPoint = false;
			TOFPoint pCapturePoint = null;
			bool validFilteredPoint = false, validPoint = false;
            bool clipping = false, clipEnabled = false, signalTooLow = false;
            HeatMapEntry localEntry = new HeatMapEntry();

            if (tofCapture == null)
			{
				throw new ArgumentNullException("distanceMapPoints");
			}

			Array.Clear(_ImageBuffer, 0, Convert.ToInt32(_Width * _Height * 4));

            // showZValues selects the Z limits and clip setting; otherwise the distance limits and
            // clip setting are used. Both the clamping and the heat-map range below use the
            // selected limits.
            if(showZValues)
            {
                clipEnabled = displayParameters.ZMMLimits.ClipEnabled;
                minRangeValue = displayParameters.ZMMLimits.Minimum;
                satRangeValue = displayParameters.ZMMLimits.Maximum;
            } else
            {
                clipEnabled = displayParameters.DistanceMMLimits.ClipEnabled;
                minRangeValue = displayParameters.DistanceMMLimits.Minimum;
                satRangeValue = displayParameters.DistanceMMLimits.Maximum;
            }

			for (Int32 iRow = 0; iRow < _Height; iRow++)
			{
				for (Int32 iCol = 0; iCol < _Width; iCol++)
				{
					pCapturePoint = tofCapture.GetPoint(iCol, iRow, displayParameters.HorizontalFlip, displayParameters.VerticalFlip);

					signalTooLow = false;
					invalidPoint = false;
					clipping = false;
                    distanceValue = 0.0;
                    // invalidPoint == saturation
                    // signalTooLow == distance value at or below zero
					if (showFilteredValues)
					{
						validFilteredPoint = pCapturePoint.IsValidFilteredPoint;
                        if (showZValues)
                        {
                            distanceValue = pCapturePoint.FilteredZ;
                        } else
                        {
                            distanceValue = pCapturePoint.FilteredDistance;
                        }
                    }
					else
					{
						validPoint = pCapturePoint.IsValidPoint;
                        if (showZValues)
                        {
                            distanceValue = pCapturePoint.Z;
                        }
                        else
                        {
                            distanceValue = pCapturePoint.Distance;
                        }
                    }

					// The tests form one else-if chain, so a value of 10000 or more, or of zero or
					// below, is never clamped or marked as clipped. Only values strictly between 0
					// and 10000 that fall outside the limits are clamped.
					if (distanceValue >= 10000.0)  
					{
						invalidPoint = true;
					}
					else if (distanceValue <= 0.0)
					{
						signalTooLow = true;
					}
					else if (distanceValue < minRangeValue)
					{
						distanceValue = minRangeValue;
						clipping = clipEnabled;
					}
					else if (distanceValue > satRangeValue)
					{
						distanceValue = satRangeValue;
						clipping = clipEnabled;
					}

					// Invalid points are opaque light gray (144) and too-low points are opaque
					// dark gray (48). Clipped points are purple (128,0,128) with alpha 0, which
					// makes them transparent.
					if (invalidPoint)
					{
                        _ImageBuffer[imageBufferAlpha] = 255;
                        _ImageBuffer[imageBufferRed] = 144;
                        _ImageBuffer[imageBufferGreen] = 144;
                        _ImageBuffer[imageBufferBlue] = 144;
                    }
					else if (signalTooLow)
					{
                        _ImageBuffer[imageBufferAlpha] = 255;
                        _ImageBuffer[imageBufferRed] = 48;
                        _ImageBuffer[imageBufferGreen] = 48;
                        _ImageBuffer[imageBufferBlue] = 48;
                    }
					else if (clipping)
					{
                        _ImageBuffer[imageBufferAlpha] = 0;
                        _ImageBuffer[imageBufferRed] = 128;
                        _ImageBuffer[imageBufferGreen] = 0;
                        _ImageBuffer[imageBufferBlue] = 128;
                    }
                    else
					{
                        // With clipping disabled, a clamped value equals a limit exactly, so the
                        // lookup copies entry 0 or entry 8. For example, with limits 500..4000, a
                        // distance of 300 is drawn with the color of entry 0 for the minimum.
                        LookupHeatMapEntry(minRangeValue,
                            satRangeValue,
                            distanceValue,
                            displayParameters.HeatMapStyle2D,
                            ref localEntry);

                        _ImageBuffer[imageBufferAlpha] = 255;
                        _ImageBuffer[imageBufferRed] = localEntry.Red;
                        _ImageBuffer[imageBufferGreen] = localEntry.Green;
                        _ImageBuffer[imageBufferBlue] = localEntry.Blue;
                    }

                    imageBufferAlpha += 4;
					imageBufferRed += 4;
					imageBufferGreen += 4;
					imageBufferBlue += 4;
				}
			}

			_WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);
		}

        /// <summary>
        /// Builds a transparent overlay and returns the number of pixels it visited. Green, orange
        /// and red blob streaks are drawn first, then the XY matrices. Later layers overwrite
        /// earlier ones wherever they overlap, so red overwrites orange and green, and the matrices
        /// overwrite all the blobs.
        /// </summary>
        public int RenderAnnotationImage(
            TOFCapture tofCapture,
            DisplayParameters displayParameters,
            List<TOFBlob> greenAnnotations,
            List<TOFBlob> orangeAnnotations,
            List<TOFBlob> redAnnotations,
            List<XYAnnotationMatrix> annotationMatrices)
        {
            // These starting offsets do not follow the Bgra32 order, but the loop below writes
            // zero to all four bytes of each pixel, so the mapping does not matter there. Each
            // streak and matrix row recomputes the offsets in proper order before any color is
            // written.
            Int32 imageBufferBlue = 3;
            Int32 imageBufferAlpha = 0;
            Int32 imageBufferGreen = 1;
            Int32 imageBufferRed = 2;
            int resultCount = 0;
            bool checkCellLocation = false;

            if (tofCapture == null)
            {
                throw new ArgumentNullException("annotationImageBuffer");
            }

            Array.Clear(_ImageBuffer, 0, Convert.ToInt32(_Width * _Height * 4));

            for (Int32 iRow = 0; iRow < _Height; iRow++)
            {
                for (Int32 iCol = 0; iCol < _Width; iCol++)
                {
                    _ImageBuffer[imageBufferAlpha] = 0;
                    _ImageBuffer[imageBufferRed] = 0;
                    _ImageBuffer[imageBufferGreen] = 0;
                    _ImageBuffer[imageBufferBlue] = 0;

                    imageBufferAlpha += 4;
                    imageBufferRed += 4;
                    imageBufferGreen += 4;
                    imageBufferBlue += 4;
                }
            }

            if (greenAnnotations != null)
            {
                foreach (TOFBlob greenBlob in greenAnnotations)
                {
                    {
                        foreach (TOFStreak greenStreak in greenBlob.Streaks)
                        {
                            // A streak's first byte is (Row × Width + StartColumn) × 4. For
                            // example, with Width 320, row 2 and start column 10, it is (640 + 10)
                            // × 4 = 2600. The offset is linear, so a streak longer than the rest
                            // of its row continues onto the next row, and one that runs past the
                            // end of the buffer throws IndexOutOfRangeException.
                            imageBufferBlue = Convert.ToInt32((greenStreak.Row * _Width * 4) + (greenStreak.StartColumn * 4));
                            imageBufferGreen = imageBufferBlue + 1;
                            imageBufferRed = imageBufferBlue + 2;
                            imageBufferAlpha = imageBufferBlue + 3;

                            for (int iCol = 0; iCol < greenStreak.Length; iCol++)
                            {
                                checkCellLocation = ((greenStreak.Row % 2 + iCol % 2) == 1);

                                // Alpha 102 is 40% opacity (102 / 255), so the image underneath
                                // the overlay shows through the blob color.
                                _ImageBuffer[imageBufferAlpha] = 102;
                                _ImageBuffer[imageBufferRed] = 0;
                                _ImageBuffer[imageBufferGreen] = 255;
                                _ImageBuffer[imageBufferBlue] = 0;

                                imageBufferAlpha += 4;
                                imageBufferRed += 4;
                                imageBufferGreen += 4;
                                imageBufferBlue += 4;
                                // The count includes every streak pixel of every color, so a pixel
                                // covered by two blobs is counted twice.
                                resultCount++;
                            }
                        }
                    }
                }
            }

            if (orangeAnnotations != null)
            {
                foreach (TOFBlob orangeBlob in orangeAnnotations)
                {
                    checkCellLocation = true;

                    foreach (TOFStreak orangeStreak in orangeBlob.Streaks)
                    {
                        imageBufferBlue = Convert.ToInt32((orangeStreak.Row * _Width * 4) + (orangeStreak.StartColumn * 4));
                        imageBufferGreen = imageBufferBlue + 1;
                        imageBufferRed = imageBufferBlue + 2;
                        imageBufferAlpha = imageBufferBlue + 3;

                        for (int iCol = 0; iCol < orangeStreak.Length; iCol++)
                        {
                            checkCellLocation = ((orangeStreak.Row % 2 + iCol % 2) == 1);

                            _ImageBuffer[imageBufferAlpha] = 102;
                            // Orange blobs use (255,144,0) at the same 40% alpha.
                            _ImageBuffer[imageBufferRed] = 255;
                            _ImageBuffer[imageBufferGreen] = 144;
                            _ImageBuffer[imageBufferBlue] = 0;

                            imageBufferAlpha += 4;
                            imageBufferRed += 4;
                            imageBufferGreen += 4;
                            imageBufferBlue += 4;
                            resultCount++;
                        }
                    }
                }
            }

            if (redAnnotations != null)
            {
                foreach (TOFBlob redBlob in redAnnotations)
                {
                    {
                        foreach (TOFStreak redStreak in redBlob.Streaks)
                        {
                            imageBufferBlue = Convert.ToInt32((redStreak.Row * _Width * 4) + (redStreak.StartColumn * 4));
                            imageBufferGreen = imageBufferBlue + 1;
                            imageBufferRed = imageBufferBlue + 2;
                            imageBufferAlpha = imageBufferBlue + 3;

                            for (int iCol = 0; iCol < redStreak.Length; iCol++)
                            {
                                checkCellLocation = ((redStreak.Row % 2 + iCol % 2) == 1);

                                _ImageBuffer[imageBufferAlpha] = 102;
                                // Red blobs use pure red at the same 40% alpha and are drawn after
                                // green and orange, so red wins where they overlap.
                                _ImageBuffer[imageBufferRed] = 255;
                                _ImageBuffer[imageBufferGreen] = 0;
                                _ImageBuffer[imageBufferBlue] = 0;

                                imageBufferAlpha += 4;
                                imageBufferRed += 4;
                                imageBufferGreen += 4;
                                imageBufferBlue += 4;
                                resultCount++;
                            }
                        }
                    }
                }
            }

            // Each matrix covers a rectangle from StartX, StartY of size WidthX × HeightY, and its
            // cells are indexed [row, column] from the rectangle's own origin.
            if (annotationMatrices != null)
            {
                foreach (XYAnnotationMatrix xyMatrix in annotationMatrices)
                {
                    int regionCounterY = 0;
                    int regionCounterX = 0;
                    checkCellLocation = true;
                    // yIndex is a long, so the offset product is computed in 64-bit arithmetic
                    // before Convert.ToInt32. That conversion throws OverflowException if the
                    // offset does not fit in an int.
                    for (long yIndex = xyMatrix.StartY; yIndex < xyMatrix.StartY + xyMatrix.HeightY; yIndex++)
                    {
                        imageBufferBlue = Convert.ToInt32((yIndex * _Width * 4) + (xyMatrix.StartX * 4));
                        imageBufferGreen = imageBufferBlue + 1;
                        imageBufferRed = imageBufferBlue + 2;
                        imageBufferAlpha = imageBufferBlue + 3;

                        regionCounterX = 0;
                        for (int xIndex = xyMatrix.StartX; xIndex < xyMatrix.StartX + xyMatrix.WidthX; xIndex++)
                        {
                            // The parity of the absolute image coordinates gives a checkerboard
                            // that stays aligned across matrices. Where x + y is odd the shade is
                            // 255, and elsewhere it is 170.
                            checkCellLocation = ((xIndex % 2 + yIndex % 2) == 1);
                            // State 1 draws opaque green and state 2 draws opaque red, each in the
                            // checkerboard shade. Any other state leaves the pixel as it was, so a
                            // blob drawn earlier still shows there.
                            if (xyMatrix.PixelStates[regionCounterY, regionCounterX] == 1)  // this a valid datum point
                            {
                                _ImageBuffer[imageBufferAlpha] = 255;
                                _ImageBuffer[imageBufferRed] = 0;
                                _ImageBuffer[imageBufferGreen] = Convert.ToByte((checkCellLocation == true) ? 255 : 170);
                                _ImageBuffer[imageBufferBlue] = 0;
                            }
                            else if (xyMatrix.PixelStates[regionCounterY, regionCounterX] == 2)  // this a questionable datum point
                            {
                                _ImageBuffer[imageBufferAlpha] = 255;
                                _ImageBuffer[imageBufferRed] = Convert.ToByte((checkCellLocation == true) ? 255 : 170);
                                _ImageBuffer[imageBufferGreen] = 0;
                                _ImageBuffer[imageBufferBlue] = 0;
                            }

                            imageBufferAlpha += 4;
                            imageBufferRed += 4;
                            imageBufferGreen += 4;
                            imageBufferBlue += 4;
                            // Every matrix cell is counted, including cells whose state leaves the
                            // pixel untouched.
                            resultCount++;
                            regionCounterX++;
                        }
                        regionCounterY++;
                    }
                }
            }

            _WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);

            return resultCount;
        }

        /// <summary>
        /// Renders the thumbnail of the datum area on the capture
        /// </summary>
        public void RenderDatumThumbnailA(TOFCapture capture, DatumInputs inputs, DatumResults results, DisplayParameters displayParameters)
        {
            // Maps the ROI one source pixel to one bitmap pixel, starting at the ROI's upper-left
            // corner. Each point is classed by FilteredAmplitude against the input thresholds, and
            // the flips from displayParameters are not applied.
            Int32 imageBufferBlue = 0;
            Int32 imageBufferAlpha = 3;
            Int32 imageBufferGreen = 1;
            Int32 imageBufferRed = 2;
            TOFPoint capturePoint = null;
            Int32 amplitudeValue = 0;
            Int32 startX = 0, startY = 0, iCol = 0, iRow = 0;

            if (capture == null || inputs == null || results == null)
            {
                throw new ArgumentNullException("capture or datum");
            }

            // Start rendering from the upper left corner of the roi
            startY = inputs.ROI.CY - (inputs.ROI.SizeY / 2);
            // For example, CX 160 and SizeX 64 give startX = 160 − 32 = 128. For an odd size,
            // integer division puts the extra pixel on the right or bottom side.
            startX = inputs.ROI.CX - (inputs.ROI.SizeX / 2);
            iRow = startY;
            iCol = startX;

            Array.Clear(_ImageBuffer, 0, Convert.ToInt32(_Width * _Height * 4));

            // Walks every bitmap pixel. The source column wraps after SizeX pixels while the
            // bitmap row wraps after Width pixels, so ROI rows land on bitmap rows only when SizeX
            // equals Width. Iteration continues past SizeY rows if the bitmap has more pixels than
            // the ROI.
            for (long iIndex = 0; iIndex < _Width * _Height; iIndex++)
            {
                // Coordinates outside the capture can occur at the ROI edges. A null point is
                // drawn black.
                capturePoint = capture.GetPoint(iCol, iRow, false, false);

                amplitudeValue = -1;
                if (capturePoint != null)
                {
                    amplitudeValue = capturePoint.FilteredAmplitude;
                    // Zero or negative amplitude is drawn blue. Below LowerThreshold is dark
                    // purple (85,0,85), above UpperThreshold is brighter purple (160,0,160), and
                    // within the thresholds is green (0,176,0).
                    if (amplitudeValue <= 0)
                    {
                        _ImageBuffer[imageBufferRed] = 0;
                        _ImageBuffer[imageBufferGreen] = 0;
                        _ImageBuffer[imageBufferBlue] = 255;
                    }
                    else if (amplitudeValue < inputs.LowerThreshold)
						{
							_ImageBuffer[imageBufferAlpha] = 0;
							_ImageBuffer[imageBufferRed] = 85;
							_ImageBuffer[imageBufferGreen] = 0;
							_ImageBuffer[imageBufferBlue] = 85;
					}
					else if (amplitudeValue > inputs.UpperThreshold)
					{
						_ImageBuffer[imageBufferAlpha] = 0;
						_ImageBuffer[imageBufferRed] = 160;
						_ImageBuffer[imageBufferGreen] = 0;
						_ImageBuffer[imageBufferBlue] = 160;
					}
					else
					{
						_ImageBuffer[imageBufferAlpha] = 0;
						_ImageBuffer[imageBufferRed] = 0;
						_ImageBuffer[imageBufferGreen] = 176;
						_ImageBuffer[imageBufferBlue] = 0;
					}
				}
				else
				{
					_ImageBuffer[imageBufferAlpha] = 0;
					_ImageBuffer[imageBufferRed] = 0;
					_ImageBuffer[imageBufferGreen] = 0;
					_ImageBuffer[imageBufferBlue] = 0;
				}

                // Alpha is set after the branches, replacing the zero written inside them, so
                // every thumbnail pixel is opaque.
                _ImageBuffer[imageBufferAlpha] = 255;

                imageBufferAlpha += 4;
                imageBufferRed += 4;
                imageBufferBlue += 4;
                imageBufferGreen += 4;

                iCol++;

                // When the column reaches SizeX pixels past startX, the walk returns to startX on
                // the next capture row.
                if ((iCol - startX) >= inputs.ROI.SizeX)
                {
                    iCol = startX;
                    iRow++;
                }
            }
            _WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);
        }

        /// <summary>
        /// Renders the thumbnail of the datum area on the capture
        /// </summary>
        public void RenderDatumThumbnailZ(TOFCapture capture, DatumInputs inputs, DatumResults results, DisplayParameters displayParameters)
        {
            // Works like RenderDatumThumbnailA, except that the thresholds are compared against
            // FilteredZ, and a point is drawn blue when either its amplitude or its Z is zero or
            // below.
            Int32 imageBufferBlue = 0;
            Int32 imageBufferAlpha = 3;
            Int32 imageBufferGreen = 1;
            Int32 imageBufferRed = 2;
            TOFPoint capturePoint = null;
            Int32 amplitudeValue = 0, zValue = 0;
            Int32 startX = 0, startY = 0, iCol = 0, iRow = 0;

            if (capture == null || inputs == null || results == null)
            {
                throw new ArgumentNullException("capture or datum");
            }

            // Start rendering from the upper left corner of the roi
            startY = inputs.ROI.CY - (inputs.ROI.SizeY / 2);
            startX = inputs.ROI.CX - (inputs.ROI.SizeX / 2);
            iRow = startY;
            iCol = startX;

            Array.Clear(_ImageBuffer, 0, Convert.ToInt32(_Width * _Height * 4));

            for (long iIndex = 0; iIndex < _Width * _Height; iIndex++)
            {
                capturePoint = capture.GetPoint(iCol, iRow, false, false);

                amplitudeValue = -1;
                zValue = -1;
                if (capturePoint != null)
                {
                    amplitudeValue = capturePoint.FilteredAmplitude;
                    zValue = capturePoint.FilteredZ;
                    // A missing signal in either the amplitude or the Z measurement marks the
                    // point blue before any threshold test.
                    if (amplitudeValue <= 0 || zValue <= 0)
                    {
                        _ImageBuffer[imageBufferRed] = 0;
                        _ImageBuffer[imageBufferGreen] = 0;
                        _ImageBuffer[imageBufferBlue] = 255;
                    }
                    else if (zValue < inputs.LowerThreshold)
					{
						// The same input thresholds used for amplitude in RenderDatumThumbnailA
						// are compared here against Z.
						_ImageBuffer[imageBufferAlpha] = 0;
						_ImageBuffer[imageBufferRed] = 85;
						_ImageBuffer[imageBufferGreen] = 0;
						_ImageBuffer[imageBufferBlue] = 85;
					}
					else if (zValue > inputs.UpperThreshold)
					{
						_ImageBuffer[imageBufferAlpha] = 0;
						_ImageBuffer[imageBufferRed] = 160;
						_ImageBuffer[imageBufferGreen] = 0;
						_ImageBuffer[imageBufferBlue] = 160;
					}
					else
					{
						_ImageBuffer[imageBufferAlpha] = 0;
						_ImageBuffer[imageBufferRed] = 0;
						_ImageBuffer[imageBufferGreen] = 176;
						_ImageBuffer[imageBufferBlue] = 0;

					}
				}
				else
				{
					_ImageBuffer[imageBufferAlpha] = 0;
					_ImageBuffer[imageBufferRed] = 0;
					_ImageBuffer[imageBufferGreen] = 0;
					_ImageBuffer[imageBufferBlue] = 0;
				}

				// As in the amplitude thumbnail, this final write makes every pixel opaque.
				_ImageBuffer[imageBufferAlpha] = 255;

                imageBufferAlpha += 4;
                imageBufferRed += 4;
                imageBufferBlue += 4;
                imageBufferGreen += 4;

                iCol++;

                if ((iCol - startX) >= inputs.ROI.SizeX)
                {
                    iCol = startX;
                    iRow++;
                }
            }
            _WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);
        }

        /// <summary>
        /// Colors each pixel by the byte code at [row, column] in surfaceErrorMap, which must be at
        /// least Height × Width. Only the capture argument is null-checked; a null map throws
        /// NullReferenceException when it is first indexed.
        /// </summary>
        public void RenderSurfaceErrorMapImage(
            TOFCapture tofCapture,
            DisplayParameters displayParameters,
            byte[,] surfaceErrorMap)
        {
            Int32 imageBufferBlue = 0;
            Int32 imageBufferAlpha = 3;
            Int32 imageBufferGreen = 1;
            Int32 imageBufferRed = 2;

            if (tofCapture == null)
            {
                throw new ArgumentNullException("distanceMapPoints");
            }

            Array.Clear(_ImageBuffer, 0, Convert.ToInt32(_Width * _Height * 4));
            for (Int32 iRow = 0; iRow < _Height; iRow++)
            {
                // The offsets advance in the for header, so they move on for every column,
                // including columns whose code matches no case.
                for (Int32 iCol = 0; iCol < _Width; iCol++, imageBufferAlpha += 4, imageBufferRed += 4, imageBufferBlue += 4,
                    imageBufferGreen += 4)
                {
                    // Code 1 is gray (112) and 0xFF is yellow. Codes 21 to 24 are red, blue,
                    // orange (255,165,0) and cyan, and 20 is purple (160,32,240). All of these are
                    // opaque; any other code leaves the pixel cleared, which is transparent black.
                    switch (surfaceErrorMap[iRow, iCol])
                    {
                        case 1:
                            {
                                _ImageBuffer[imageBufferAlpha] = 255;
                                _ImageBuffer[imageBufferRed] = 112;
                                _ImageBuffer[imageBufferGreen] = 112;
                                _ImageBuffer[imageBufferBlue] = 112;
                                break;
                            }
                        case 0xFF:
                            {
                                _ImageBuffer[imageBufferAlpha] = 255;
                                _ImageBuffer[imageBufferRed] = 255;
                                _ImageBuffer[imageBufferGreen] = 255;
                                _ImageBuffer[imageBufferBlue] = 0;
                            }
                            break;
                        case 21:      // color the pixel RED
                            {
                                _ImageBuffer[imageBufferAlpha] = 255;
                                _ImageBuffer[imageBufferRed] = 255;
                                _ImageBuffer[imageBufferGreen] = 0;
                                _ImageBuffer[imageBufferBlue] = 0;
                                break;
                            }
                        case 22: // color the pixel BLUE
                            {

                                _ImageBuffer[imageBufferAlpha] = 255;
                                _ImageBuffer[imageBufferRed] = 0;
                                _ImageBuffer[imageBufferGreen] = 0;
                                _ImageBuffer[imageBufferBlue] = 255;
                                break;
                            }
                        case 23:
                            {
                                _ImageBuffer[imageBufferAlpha] = 255;
                                _ImageBuffer[imageBufferRed] = 255;
                                _ImageBuffer[imageBufferGreen] = 165;
                                _ImageBuffer[imageBufferBlue] = 0;
                                break;
                            }
                        case 24:
                            {
                                _ImageBuffer[imageBufferAlpha] = 255;
                                _ImageBuffer[imageBufferRed] = 0;
                                _ImageBuffer[imageBufferGreen] = 255;
                                _ImageBuffer[imageBufferBlue] = 255;
                                break;
                            }
                        case 20:
                            {
                                _ImageBuffer[imageBufferAlpha] = 255;
                                _ImageBuffer[imageBufferRed] = 160;
                                _ImageBuffer[imageBufferGreen] = 32;
                                _ImageBuffer[imageBufferBlue] = 240;
                                break;
                            }
                    }
                }
            }
            _WriteableBitmap.WritePixels(new Int32Rect(0, 0, Convert.ToInt32(_Width), Convert.ToInt32(_Height)), _ImageBuffer, Convert.ToInt32(_Width) * 4, 0);
        }
        #region Properties
        /// <summary>
        /// The same bitmap instance for the life of this object, so a UI element bound to it
        /// updates after each render call without being rebound.
        /// </summary>
        public WriteableBitmap DisplayBitmap { get { return _WriteableBitmap; } }

		public uint Width { get { return _Width; } }
		public uint Height { get { return _Height; } }
		/// <summary>
		/// Returned exactly as passed to the constructor.
		/// </summary>
		public ushort FOVOffsetX { get { return _FOVOffsetX; } }
		public ushort FOVOffsetY { get { return _FOVOffsetY; } }
		#endregion Properties
	}
}

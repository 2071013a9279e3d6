/*
 * Decodes one frame from a chunked binary stream into the per-pixel arrays inherited from
 * TOFCapture. It first reads a zenneTraO3X1xxChunk header. The header's image size, timestamp and
 * frame count, together with fixed sensor values, go into the caller's TOFParameters, which is
 * passed to Initialize before any pixel data is stored. A loop then reads each chunk body
 * according to the current header's type, records which data package was filled, and reads the
 * next header. Parsing ends with true when too few bytes remain for another header, and with false
 * on an unknown type or a body that would run past dataLength.
 */
using System;
using System.IO;

namespace TOF3DLibrary {
    public class zenneTraO3X1xxCapture : TOFCapture {

        #region Private Members
        // chunk types delivered by the sensor
        private const uint CHUNK_IMAGE_DISTANCE = 100;
        private const uint CHUNK_IMAGE_AMPLITUDE = 101;
        private const uint CHUNK_IMAGE_X = 200;
        private const uint CHUNK_IMAGE_Y = 201;
        private const uint CHUNK_IMAGE_Z = 202;
        /// <summary>
        /// Confidence chunks are stored but get no data package entry, so _DataPackageIndexes
        /// records only the five float images, in arrival order.
        /// </summary>
        private const uint CHUNK_IMAGE_CONFIDENCE = 300;

        // data package identifiers recorded for each parsed chunk
        private const int DATA_PACKAGE_DISTANCE = 101;
        private const int DATA_PACKAGE_AMPLITUDE = 102;
        private const int DATA_PACKAGE_X = 110;
        private const int DATA_PACKAGE_Y = 111;
        private const int DATA_PACKAGE_Z = 112;
        #endregion

        #region Public Members
        // default parameters are not used in the O3X sensor
        public static TOFParameters TofParameters = new TOFParameters (
            "192.168.1.69", "0.0.0.0", 50010,
             "zenneTra", "O3X1xx",
            3.8f, 0.02f, 0,   
            20, 2500, 200, 2000,
            -10000, 10000, -10000, 10000, 1, 10000
        );

        #endregion


        #region Constructors
        public zenneTraO3X1xxCapture () {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The caller's sensorParameters object is modified in place. The result is true only when
        /// the stream runs out cleanly after a complete chunk body. It is false if the first header
        /// is rejected, a chunk type is unknown, a body would pass dataLength, or a later header is
        /// rejected.
        /// </summary>
        public bool ParseFromStream (string deviceInfo, BinaryReader dataReader, int dataLength,
                                    int frameNumber, UInt32 clientReceiveMsec, TOFParameters sensorParameters) {

            zenneTraO3X1xxChunk fmO3X1XXChunkHdr = new zenneTraO3X1xxChunk ();
            int pixelIndex = 0;
            int dataPackageIndex = 0;
            float depthValue = 0;
            int bytesAvaliable = 0;

            // Rewinding makes dataLength and every bounds check below count from the start of the
            // stream, whatever position the caller left.
            dataReader.BaseStream.Position = 0;

            if (!fmO3X1XXChunkHdr.FromStream (dataReader, dataLength)) {
                return false;
            }

            // These identification and optics values are fixed and overwrite what the caller's
            // object held. Only the image size, receive time, uptime and frame count come from the
            // frame itself.
            sensorParameters.VendorID = "zenneTra";
            sensorParameters.ModelID = "O3X101";
            sensorParameters.SerialNumber = "CompUnit002";
            sensorParameters.SoftwareVersion = "1.0.122";
            sensorParameters.ImageWidth = fmO3X1XXChunkHdr.IMAGE_WIDTH;
            sensorParameters.ImageHeight = fmO3X1XXChunkHdr.IMAGE_HEIGHT;
            sensorParameters.FocalLengthMM = 3.0f;
            sensorParameters.PixelPitchXMM = 0.015f;
            sensorParameters.PixelPitchYMM = 0.015f;
            sensorParameters.ModulationFrequencyHz = 20000000;
            sensorParameters.IntegrationTimeUsec = 500;
            sensorParameters.IlluminationPowerControl = 100;  // 0-100%
            sensorParameters.FlipHorizontal = false;
            sensorParameters.FlipVertical = false;
            sensorParameters.HasDCSFrames = false;
            sensorParameters.ClientReceiveMsec = clientReceiveMsec;
            // Dividing nanoseconds by 1,000,000 gives milliseconds. For example, 5,250,000,000
            // becomes 5250.
            sensorParameters.UpTimeMsec = fmO3X1XXChunkHdr.TIME_STAMP_NSEC / 1000000;

            // based on all the new data we will call initialize
            // we will pass the shaddow of the tofparam data into initialize so that we can
            // clear the arrays regardless if the data failed or succeeded to parse
            Initialize (sensorParameters, Convert.ToInt32 (fmO3X1XXChunkHdr.FRAME_COUNT));

            // On each pass the header read most recently decides how the following body is parsed.
            // dataPackageIndex counts the float image chunks stored so far.
            while (true) {
                switch (fmO3X1XXChunkHdr.CHUNK_TYPE) {
                    case CHUNK_IMAGE_DISTANCE: {
                            // Each pixel is a 4-byte float, so a 100 by 50 image needs 20,000
                            // bytes. The check fails before reading anything if the body would
                            // cross dataLength.
                            int expectedSize = Convert.ToInt32 (ImageWidth * ImageHeight * 4);
                            if ((dataReader.BaseStream.Position + expectedSize) > dataLength) {
                                return false;
                            }

                            pixelIndex = 0;
                            for (int v = 0; v < ImageHeight; v++) {
                                for (int u = 0; u < ImageWidth; u++) {
                                    depthValue = dataReader.ReadSingle ();
                                    // Metres are scaled to millimetres. Convert.ToInt16 rounds
                                    // half to even, so 1.2345 m becomes 1234.5 and then 1234. A
                                    // value beyond ±32.767 m throws OverflowException.
                                    _FilteredDistancesMM[pixelIndex] = Convert.ToInt16 (depthValue * 1000.0);
                                    pixelIndex++;
                                }
                            }
                            _DataPackageIndexes[dataPackageIndex] = DATA_PACKAGE_DISTANCE;
                            dataPackageIndex++;
                            break;
                        }
                    case CHUNK_IMAGE_AMPLITUDE: {
                            int expectedSize = Convert.ToInt32 (ImageWidth * ImageHeight * 4);
                            if ((dataReader.BaseStream.Position + expectedSize) > dataLength) {
                                return false;
                            }

                            pixelIndex = 0;
                            for (int v = 0; v < ImageHeight; v++) {
                                for (int u = 0; u < ImageWidth; u++) {
                                    depthValue = dataReader.ReadSingle ();
                                    // The amplitude float is only rounded to Int16, so 812.6
                                    // becomes 813. Anything above 32767 throws OverflowException.
                                    _FilteredAmplitudes[pixelIndex] = Convert.ToInt16 (depthValue * 1);
                                    pixelIndex++;
                                }
                            }
                            _DataPackageIndexes[dataPackageIndex] = DATA_PACKAGE_AMPLITUDE;
                            dataPackageIndex++;
                            break;
                        }
                    case CHUNK_IMAGE_CONFIDENCE: {
                            // The confidence image has one byte per pixel, so the expected body
                            // size is just Width*Height.
                            int expectedSize = Convert.ToInt32 (ImageWidth * ImageHeight);
                            if ((dataReader.BaseStream.Position + expectedSize) > dataLength) {
                                return false;
                            }

                            pixelIndex = 0;
                            for (int v = 0; v < ImageHeight; v++) {
                                for (int u = 0; u < ImageWidth; u++) {
                                    _RawConfidences[pixelIndex] = dataReader.ReadByte ();
                                    pixelIndex++;
                                }
                            }
                            break;
                        }
                    case CHUNK_IMAGE_X: {
                            int expectedSize = Convert.ToInt32 (ImageWidth * ImageHeight * 4);
                            if ((dataReader.BaseStream.Position + expectedSize) > dataLength) {
                                return false;
                            }

                            pixelIndex = 0;
                            for (int v = 0; v < ImageHeight; v++) {
                                for (int u = 0; u < ImageWidth; u++) {
                                    depthValue = dataReader.ReadSingle ();
                                    // X, Y and Z use the same metre-to-millimetre scaling and
                                    // Int16 range as the distance image.
                                    _FilteredXsMM[pixelIndex] = Convert.ToInt16 (depthValue * 1000.0);
                                    pixelIndex++;
                                }
                            }
                            _DataPackageIndexes[dataPackageIndex] = DATA_PACKAGE_X;
                            dataPackageIndex++;
                            break;
                        }
                    case CHUNK_IMAGE_Y: {
                            int expectedSize = Convert.ToInt32 (ImageWidth * ImageHeight * 4);
                            if ((dataReader.BaseStream.Position + expectedSize) > dataLength) {
                                return false;
                            }

                            pixelIndex = 0;
                            for (int v = 0; v < ImageHeight; v++) {
                                for (int u = 0; u < ImageWidth; u++) {
                                    depthValue = dataReader.ReadSingle ();
                                    _FilteredYsMM[pixelIndex] = Convert.ToInt16 (depthValue * 1000.0);
                                    pixelIndex++;
                                }
                            }
                            _DataPackageIndexes[dataPackageIndex] = DATA_PACKAGE_Y;
                            dataPackageIndex++;
                            break;
                        }
                    case CHUNK_IMAGE_Z: {
                            int expectedSize = Convert.ToInt32 (ImageWidth * ImageHeight * 4);
                            if ((dataReader.BaseStream.Position + expectedSize) > dataLength) {
                                return false;
                            }

                            pixelIndex = 0;
                            for (int v = 0; v < ImageHeight; v++) {
                                for (int u = 0; u < ImageWidth; u++) {
                                    depthValue = dataReader.ReadSingle ();
                                    _FilteredZsMM[pixelIndex] = Convert.ToInt16 (depthValue * 1000.0);
                                    pixelIndex++;
                                }
                            }
                            _DataPackageIndexes[dataPackageIndex] = DATA_PACKAGE_Z;
                            dataPackageIndex++;
                            break;
                        }
                        
                    // An unrecognised chunk type ends the parse with false, even though earlier
                    // chunks were already written into the arrays.
                    default: {
                            return false;
                        }
                }

                // Despite its name, this holds the number of bytes consumed so far. If fewer than
                // a header's worth of bytes remain, the frame is treated as complete.
                bytesAvaliable = Convert.ToInt32 (dataReader.BaseStream.Position);
                if ((bytesAvaliable + zenneTraO3X1xxChunk.CHUNK_SIZE_BYTES) > dataLength) { // encountered EOF;
                    return true; // no need to parse further; chunks are exhausted.
                }

                // A rejected header leaves the loop, and the method then returns false.
                if (!fmO3X1XXChunkHdr.FromStream (dataReader, dataLength)) {
                    break;
                }
            }
            return false;
        }
        #endregion
    }
}

namespace TOF3DLibrary
{
    using System;
    using System.IO;


    /// <summary>
    /// Captures a single depth output data set from the TOF sensor
    /// </summary>
    public class BenewakeCapture : TOFCapture
    {
        /// <summary>
        /// The size is three 320 x 24 planes of 16-bit values (320 * 24 * 2 = 15360 bytes each,
        /// 46080 for three) plus the three-byte trailer, so 46083; ParseFromStream rejects any
        /// other length.
        /// </summary>
        public static readonly int CAPTURE_SIZE_BYTES = (320 * 24 * 6) + 3; // = 46083 bytes, including three-byte trailer

        /// <summary>
        /// Shared static instance, so any change made through it is seen by every user of
        /// BenewakeCapture.TofParameters.
        /// </summary>
        public static TOFParameters TofParameters = new TOFParameters("192.168.1.80", "0.0.0.0", 50660,
                                                                      "Benewake", "C30-C", 15.0f, 0.015f,
                                                                      0, // First Trigger
                                                                      1, 10000, // Image size 
                                                                      1, 10000, // Modulation frequency
                                                                      -10000, 10000, // Integration time
                                                                      -10000, 10000, // Illumination power
                                                                      1, 10000); // Exposures Per Distance


        #region Private Method Declarations

        /// <summary>
        /// Reads an array of signed integer values from the input stream
        /// </summary>
        /// <param name="dataReader">Stream from which to read the data buffer</param>
        /// <param name="dataLength">Expected length of the data buffer, in bytes</param>
        /// <param name="bufferWidth">Width of the depth buffer, in pixels</param>
        /// <param name="bufferHeight">Height of the depth buffer, in pixels</param>
        /// <param name="buffer">Buffer in which the parsed depth data results are to be placed</param>
        /// <param name="multiplier">Multiplier with which to convert rough depth data to final depth buffer values, in millimeters</param>
        /// <returns>True if success</returns>
        bool ParseInt16Buffer(BinaryReader dataReader, int dataLength, int bufferWidth, int bufferHeight, short[] buffer, int multiplier)
        {
            // Pixels are stored row-major, so pixel (row, col) lands at row * bufferWidth + col;
            // the caller's buffer must hold at least bufferWidth * bufferHeight values.
            int pixelIndex = 0;
            short inputValue = 0;

            for (int rowIndex = 0; rowIndex < bufferHeight; rowIndex++)
            {
                for (int colIndex = 0; colIndex < bufferWidth; colIndex++)
                {
                    // Each call consumes two bytes from the current reader position, so successive
                    // calls read consecutive planes; the reader must already be positioned at the
                    // start of the plane.
                    inputValue = dataReader.ReadInt16();
                    // Convert.ToInt16 throws OverflowException when the scaled value leaves the
                    // Int16 range; with a multiplier of 10, any raw value above 3276 or below
                    // -3276 throws instead of wrapping.
                    buffer[pixelIndex] = Convert.ToInt16(inputValue * multiplier);

                    pixelIndex++;
                }
            }

            // Always returns true; a short stream surfaces as an EndOfStreamException from
            // ReadInt16, not as a false result.
            return true;
        }

        #endregion

        #region Public Method Implementations

        /// <summary>
        /// Class constructor
        /// </summary>
        public BenewakeCapture()
            : base()
        {
        }


        /// <summary>
        /// Populates a buffer with data read from a ByteArray stream.  Note that the stream object and the buffer object may be 
        /// re-used immediately after this function is called, since all required data is copied from the stream into the buffer.
        /// Furthermore, creating separate stream objects for each Parse operation allows parsing to occur in parallel threads.
        /// </summary>
        /// <param name="deviceInfo">Device information</param>
        /// <param name="dataReader">Input buffer stream from which data is copied</param>
        /// <param name="dataLength">Expected length of the stream data, in bytes</param>
        /// <param name="frameNumber">Frame number of this data capture</param>
        /// <param name="sensorParameters">TOFParameters information obtained from the current sensor and lens</param>
        /// <returns>True if the parsing operation is successful and the data buffer is validated</returns>
        public bool ParseFromStream(string deviceInfo, BinaryReader dataReader, int dataLength, int frameNumber, TOFParameters sensorParameters)
        {
            // Only a full frame of exactly 46083 bytes is parsed; partial or oversized payloads
            // return false before any parameter or buffer is touched.
            if (dataLength != CAPTURE_SIZE_BYTES)
                return false;

            // Hardcode parameters from Benewake driver implementation which can't be QUERY in firmware yet
            // Populate capture-specific sensor parameters
            sensorParameters.VendorID = "Benewake";
            sensorParameters.ModelID = "C30-C";
            sensorParameters.SerialNumber = "*********";
            sensorParameters.CalibrationID = "";
            sensorParameters.HasDCSFrames = false;
            sensorParameters.ImageWidth = 320;
            sensorParameters.ImageHeight = 24;
            sensorParameters.ModulationFrequencyHz = 20000000;
            sensorParameters.IntegrationTimeUsec = 100;
            sensorParameters.IlluminationPowerControl = 0;
            sensorParameters.FocalLengthMM = 15.0f;
            sensorParameters.PixelPitchXMM = 0.015f;
            sensorParameters.PixelPitchYMM = 0.015f;
            sensorParameters.CenterXOffsetMM = 0;
            sensorParameters.CenterYOffsetMM = 0;
            sensorParameters.PitchOffsetRadians = 0;
            sensorParameters.RollOffsetRadians = 0;
            sensorParameters.YawOffsetRadians = 0;
            sensorParameters.VignetteA = 0;
            sensorParameters.VignetteB = 0;
            sensorParameters.VignetteC = 0;
            sensorParameters.Temperature1 = 0;
            sensorParameters.Temperature2 = 0;
            sensorParameters.Temperature3 = 0;
            sensorParameters.Temperature4 = 0;
            sensorParameters.TriggerType = 0;
            // This overwrites fields on the caller's object, so the same TOFParameters instance
            // passed in comes back carrying these values.
            sensorParameters.FrameErrorCode = 1;

            // Initialize runs after the parameters are filled so it sees the 320 x 24 image size
            // set above.
            Initialize(sensorParameters, Convert.ToInt32(frameNumber));

            // Clearing the package indexes first ensures a frame that fails part way reports only
            // the planes actually parsed in this call.
            Array.Clear(_DataPackageIndexes, 0, _DataPackageIndexes.Length);
            // The three planes are read back to back from offset 0: distances at bytes 0 to 15359,
            // raw amplitudes at 15360 to 30719, filtered amplitudes at 30720 to 46079.
            dataReader.BaseStream.Position = 0;

            // Distances are scaled by 10 into millimetres; for example a raw value of 150 becomes
            // 1500 mm.
            if (!ParseInt16Buffer(dataReader, dataLength, Convert.ToUInt16(sensorParameters.ImageWidth), Convert.ToUInt16(sensorParameters.ImageHeight),
                                  _RawDistancesMM, 10))
            {
                return false;
            }

            // Each package is marked included only after its plane parses, so the flags record how
            // far parsing got.
            SetDataPackageIncluded(DataPackageType.RAW_RANGE_MATRIX);

            if (!ParseInt16Buffer(dataReader, dataLength, Convert.ToUInt16(sensorParameters.ImageWidth), Convert.ToUInt16(sensorParameters.ImageHeight), 
                                  _RawAmplitudes, 1))
            {
                return false;
            }

            SetDataPackageIncluded(DataPackageType.RAW_AMPLITUDES);

            if (!ParseInt16Buffer(dataReader, dataLength, Convert.ToUInt16(sensorParameters.ImageWidth), Convert.ToUInt16(sensorParameters.ImageHeight), 
                                  _FilteredAmplitudes, 1))
            {
                return false;
            }

            SetDataPackageIncluded(DataPackageType.FILTERED_AMPLITUDES);

            // Skip the three-byte trailer
            dataReader.BaseStream.Position += 3;


            // After the trailer skip the stream position equals dataLength, 46083.
            return true;
        }

        #endregion
    }
}

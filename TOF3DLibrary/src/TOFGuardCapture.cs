/*
 * Decodes one raw frame from a 160 by 60 sensor into the filtered distance and amplitude arrays of
 * the base capture. The stream holds all distances first, then all amplitudes, each as a 16-bit
 * value.
 */
using System;
using System.IO;

namespace TOF3DLibrary
{
    // Represents data packet for the TOFGuard Capture
    public class TOFGuardCapture : TOFCapture
    {
        /// <summary>
        /// Sets the shared default parameters once, before the class is first used.
        /// </summary>
        static TOFGuardCapture()
        {
            TofParameters = new TOFParameters("192.168.1.1", "0.0.0.0", 0, "Cedes", "TOFGard",
                                              15.0F, 0.2F, 0, 20, 2000, 50, 5000, -5000, 5000, -5000, 5000, 1, 5000);
        }

        public static TOFParameters TofParameters;

        #region [ Parsing input data ]
        /// <summary>
        /// Rewinds the stream, forces the size to 160 by 60 on sensorParameters, and lets
        /// Initialize size the capture before reading; it returns true whatever was read.
        /// </summary>
        public bool ParseFromStream(string deviceInfo, BinaryReader dataReader, int dataLength, int frameNumber, TOFParameters sensorParameters)
        {
            ushort distance;
            int i;

            // Parse information
            dataReader.BaseStream.Position = 0;
            sensorParameters.ImageWidth = 160;
            sensorParameters.ImageHeight = 60;
            Initialize(sensorParameters, frameNumber);

            _DataPackageIndexes[0] = 101;
            _DataPackageIndexes[1] = 102;
            _DataPackageIndexes[2] = 110;
            _DataPackageIndexes[3] = 111;
            _DataPackageIndexes[4] = 112;

            // Distance Data
            distance = 0;
            i = 0;

            for (int y = 0; y < ImageHeight; y++)
            {
                for (int x = 0; x < ImageWidth; x++)
                {
                    // ReadUInt16 is little-endian; 9600 values, 19200 bytes, make up the distance
                    // block.
                    distance = dataReader.ReadUInt16();

                    // Check for saturation
                    if (distance > 32767)
                    {
                        // Values above 32767 and values from 1 to 20 are both stored as 0, so the
                        // rest fit the Int16 array: 40000 gives 0, 15 gives 0, 21 stays 21.
                        distance = 0;
                    }
                    else
                    if ((distance >= 1) && (distance <= 20))
                    {
                        distance = 0;
                    }

                    _FilteredDistancesMM[i] = Convert.ToInt16(distance);
                    i += 1;

                    // Reaching dataLength leaves only the current row's loop; the next row starts
                    // reading again.
                    if (dataReader.BaseStream.Position >= dataLength)
                    {
                        break;
                    }
                }
            }

            // Amplitude Data
            i = 0;

            for (int y = 0; y < ImageHeight; y++)
            {
                for (int x = 0; x < ImageWidth; x++)
                {
                    // Amplitudes follow straight after the distances and are read as signed
                    // little-endian values with no filtering.
                    _FilteredAmplitudes[i] = dataReader.ReadInt16();
                    i += 1;

                    if (dataReader.BaseStream.Position >= dataLength)
                    {
                        break;
                    }
                }
            }
            return true;
        }
        #endregion
    }
}

/*
 * Decodes one frame buffer into the capture's distance and amplitude arrays. ParseFromStream reads
 * the image header from the start of the stream and copies its size, integration time and
 * modulation frequency into the supplied parameters. Initialize then receives those parameters and
 * the frame number. Two planes of ImageWidth × ImageHeight 16-bit values follow, distances and
 * then amplitudes, and each row can be mirrored.
 */
using System;
using System.IO;
using System.Windows;

namespace TOF3DLibrary
{
    public class MelexisCapture : TOFCapture
    {

        /// <summary>
        /// Shared defaults for this sensor type; what each argument means is set by the
        /// TOFParameters constructor.
        /// </summary>
        public static TOFParameters TofParameters = new TOFParameters(
            "192.168.0.10", "192.168.0.100", 10001, "Melexis", "EVK75123",
            4, 0.01f, 0, 40, 2500,
            200, 2000,
            -10000, +10000, -10000, +10000,
            100, 10000);
        
        MelexisImageHeader _ImageHeader = new MelexisImageHeader();

        public bool ParseFromStream(string deviceInfo, BinaryReader dataReader, int dataLength, int frameNumber, TOFParameters sensorParameters)
        {
            uint xx = 0;

            // Rewinds so the header is read from the first byte; the pixel reads below start
            // wherever the header parse leaves the reader.
            dataReader.BaseStream.Position = 0;

            // image header comes first
            if (false == _ImageHeader.ParseFromStream(dataReader, dataLength))
            {
                // Only a header failure returns false; a stream too short for the pixel planes
                // makes BinaryReader throw instead.
                return false;
            }

            //********************************************
            // Apply data from binary image payload
            sensorParameters.ImageWidth = _ImageHeader.ImageWidth;
            sensorParameters.ImageHeight = _ImageHeader.ImageHeight;
            sensorParameters.IntegrationTimeUsec = _ImageHeader.IntegrationTimeUsec;
            sensorParameters.ModulationFrequencyHz = System.Convert.ToUInt32(_ImageHeader.ModulationFrequencyHz);
            //**********************************

            // imager immediately gives us distances in mm
            sensorParameters.PixelPitchXMM = 0.01f;
            sensorParameters.PixelPitchYMM = 0.01f;

            // Called after the header values are copied in, so it receives this frame's dimensions
            // and timing.
            Initialize(sensorParameters, frameNumber);

            _DataPackageIndexes[0] = 1;
            _DataPackageIndexes[1] = 2;

            _DataPackageIndexes[2] = 10;
            _DataPackageIndexes[3] = 11;
            _DataPackageIndexes[4] = 12;

            _DataPackageIndexes[5] = 101;
            _DataPackageIndexes[6] = 102;

            _DataPackageIndexes[7] = 110;
            _DataPackageIndexes[8] = 111;
            _DataPackageIndexes[9] = 112;

            // Without flipping, xx is set only here and runs on across rows from 0 to width ×
            // height − 1. With flipping it restarts at each row's last index and counts down, e.g.
            // with width 4, row 1 writes indexes 7, 6, 5, 4.
            xx = 0;
            for (uint yy = 0; yy < this.ImageHeight; yy++)
            {
                if (sensorParameters.FlipHorizontal)
                {
                    xx = ((yy + 1) * this.ImageWidth) - 1;
                }

                for (uint zz = 0; zz < this.ImageWidth; zz++)
                {
                    ushort rawDistance = dataReader.ReadUInt16();

                    // invalid distances are displayed as zero
                    // allow for spec variations
                    if (rawDistance == 0xFFFF)
                        rawDistance = 0;
                    else if (rawDistance >= 0x7FFF)
                        rawDistance = 0;
                    else if (rawDistance < 0)
                        rawDistance = 0;

                   // Values from 0x7FFF up have already been set to zero, so the rest fit in Int16
                   // and Convert.ToInt16 cannot overflow.
                   _RawDistancesMM[xx] = System.Convert.ToInt16(rawDistance);

                    if (sensorParameters.FlipHorizontal)
                    {
                        xx--;
                    }
                    else
                    {
                        xx++;
                    }
                }
            }

            //**********************************************
            // Amplitude
            xx = 0;
            for (uint yy = 0; yy < this.ImageHeight; yy++)
            {
                if (sensorParameters.FlipHorizontal)
                {
                    xx = ((yy + 1) * this.ImageWidth) - 1;
                }

                for (uint zz = 0; zz < this.ImageWidth; zz++)
                {
                    _RawAmplitudes[xx] = dataReader.ReadInt16();

                    // A zero or negative amplitude marks its point invalid. The column is mirrored
                    // when flipping so that it matches xx. This loop only clears the flag and
                    // never sets it back to valid.
                    if (_RawAmplitudes[xx] <= 0)
                    {
                        if (sensorParameters.FlipHorizontal)
                        {
                            _Points[yy][ImageWidth - zz - 1].IsAmplitudeValid = false;
                        }
                        else
                        {
                            _Points[yy][zz].IsAmplitudeValid = false;
                        }
                    }

                    if (sensorParameters.FlipHorizontal)
                    {
                        xx--;
                    }
                    else
                    {
                        xx++;
                    }
                }
            }
            //**********************************
            return true;
        }
    }
}

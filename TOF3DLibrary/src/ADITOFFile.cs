/*
 * Loads a fixed-layout binary capture into a TOFCapture. It sets fixed 1024×1024 camera parameters
 * and skips the headers plus a 6,291,456-byte block. Each pixel's 3-byte little-endian value then
 * becomes a clamped amplitude, and the capture is flagged as holding corrected amplitudes.
 */
using System;
using System.IO;

namespace TOF3DLibrary  
{
    public class ADITOFFile
    {
        public static TOFCapture ParseBinFile(string fileName)
        {
            TOFCapture capture = new TOFCapture();
            TOFParameters parameters = new TOFParameters();

            // The using blocks close the file even when ReadByte throws EndOfStreamException on a
            // truncated file.
            using (FileStream stream_binFile = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (BinaryReader reader_binFile = new BinaryReader(stream_binFile))
            {
                int count = 0;

                parameters.ImageWidth = 1024;
                parameters.ImageHeight = 1024;
                parameters.HasDCSFrames = false;
                parameters.FocalLengthMM = 3.3f;
                parameters.PixelPitchXMM = 0.005f;
                parameters.PixelPitchYMM = 0.005f;

                capture.Initialize(parameters, 0);

                reader_binFile.ReadBytes(44); // skip the 44 byte primary header
                reader_binFile.ReadBytes(1024); // skip the 1024 byte sub-header

                int TCOUTPIXELS = Convert.ToInt32(parameters.ImageWidth * parameters.ImageHeight);
                int numberOfCatFrames = 3;
                // This is 2 × 1,048,576 × 3 bytes. ReadBytes does not throw on a short file, so
                // truncation surfaces only in the pixel loop.
                int footerValues = 2 * TCOUTPIXELS * numberOfCatFrames;
                reader_binFile.ReadBytes(footerValues);

                for (int iter = 0; iter < (capture.ImageWidth * capture.ImageHeight); iter++)
                {
                    // Assemble a 3 byte little-endian value into the 32 bit value
                    count = reader_binFile.ReadByte();
                    // Example: the bytes 0x10, 0x27, 0x00 give 16 + 39×256 = 10000.
                    count += reader_binFile.ReadByte() << 8;
                    count += reader_binFile.ReadByte() << 16;

                    // Any 24-bit value above 32767 is clamped to the Int16 maximum.
                    capture.FilteredAmplitudes[iter] = Convert.ToInt16(Math.Min(count, short.MaxValue));

                }

                capture.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES);

                return capture;
            }
        } // public static TOFCapture ParseBinFile(string fileName)

    } // public class ADITOFFile
} // namespace TOF3DLibrary

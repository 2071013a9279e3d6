/*
 * Turns one received frame buffer into per-pixel distance, amplitude and X, Y, Z arrays.
 * ParseFromStream rewinds the reader and then alternates between a zenneTraChunk header and a
 * block of ImageWidth × ImageHeight 16-bit values. The headers must have types 100, 103, 200, 201
 * and 202, in that order. The first header's width and height go into sensorParameters before
 * Initialize runs. On any type mismatch the method returns false, and the arrays filled up to that
 * point keep their new values.
 */
using System;
using System.IO;
using System.Net.Sockets;
using TOF3DLibrary;

namespace TOF3DLibrary
{
    /// <summary>
    /// Header read before each pixel block: nine little-endian UInt32 fields read by BinaryReader
    /// in declaration order, 36 bytes in all.
    /// </summary>
    public class zenneTraChunk
	{
        public UInt32				 CHUNK_TYPE;
        public UInt32				 CHUNK_SIZE;
        public UInt32				 HEADER_SIZE;
        public UInt32			     HEADER_VERSION;
        public UInt32			     IMAGE_WIDTH;
        public UInt32                IMAGE_HEIGHT;
        public UInt32			     PIXEL_FORMAT;
        public UInt32				 TIME_STAMP;
        public UInt32				 FRAME_COUNT;

	    public zenneTraChunk()
	    {
	    }
        public bool FromStream(BinaryReader reader, int streamLength)
        {
            // The check uses the length passed in, not the bytes left after the reader's position,
            // so repeated calls with the same length give the same answer. On false nothing is
            // read and the fields keep their previous values, which the caller then sees through
            // CHUNK_TYPE.
            if (streamLength < 36)
                return false;

            CHUNK_TYPE		     = reader.ReadUInt32();
            CHUNK_SIZE		     = reader.ReadUInt32();
            HEADER_SIZE		     = reader.ReadUInt32();
            HEADER_VERSION		 = reader.ReadUInt32();
            IMAGE_WIDTH			 = reader.ReadUInt32();
            IMAGE_HEIGHT		 = reader.ReadUInt32();
            PIXEL_FORMAT		 = reader.ReadUInt32();
            TIME_STAMP			 = reader.ReadUInt32();
            FRAME_COUNT			 = reader.ReadUInt32();

            return true;
        }
	};

    //	zenneTraCapture -----------------------------------------------------------------
    public class zenneTraCapture : TOFCapture
    {
        public static TOFParameters TofParameters;

        static zenneTraCapture()
        {
            // Runs once, before the type is first used; every instance shares the resulting
            // TofParameters, and the arguments follow the TOFParameters constructor order.
            TofParameters = new TOFParameters("192.168.1.65", "0.0.0.0", 50010, "zenneTra", "O3Dxxx",
                                                15.0f, 0.02f, 0, 20, 3000, 300, 2000, -10000, 10000, -10000, 10000, 1, 10000);
        }
        public zenneTraCapture()
        {
            
        }

        // ParseFromStream -------------------------------------------------------------
        public bool ParseFromStream(String deviceInfo, BinaryReader dataReader, int dataLength, int frameNumber, uint clientReceiveMsec, TOFParameters sensorParameters)
        {
            // One header object is reused for all five chunks; after each read only CHUNK_TYPE is
            // checked.
            zenneTraChunk        chunk = new zenneTraChunk();
            int             pixelIndex = 0;

            //			Fm-specific
            dataReader.BaseStream.Position = 0;
            // Parsing starts at offset 0 whatever the reader's earlier position. The first header
            // must have type 100, and it also supplies the image size.
            chunk.FromStream(dataReader, dataLength);
            if (chunk.CHUNK_TYPE != 100)
                return false;

            // add extrinsic data
            sensorParameters.ImageWidth = chunk.IMAGE_WIDTH;
            // Width and height are written into sensorParameters before Initialize receives it, so
            // the frame's own dimensions reach the initialization.
            sensorParameters.ImageHeight = chunk.IMAGE_HEIGHT;

            sensorParameters.ClientReceiveMsec = clientReceiveMsec;

            // perform initialization
            Initialize(sensorParameters, frameNumber);

            // Five fixed codes are written into the inherited _DataPackageIndexes after
            // Initialize, the same way on every call.
            _DataPackageIndexes[0] = 101;
            _DataPackageIndexes[1] = 102;
            _DataPackageIndexes[2] = 110;
            _DataPackageIndexes[3] = 111;
            _DataPackageIndexes[4] = 112;

            pixelIndex = 0;
            // Row-major order, so pixelIndex equals dy × ImageWidth + dx; a 4 × 3 image reads 12
            // values, 24 bytes, right after the 36-byte header.
            for (int dy = 0; dy < (int)ImageHeight; dy++)
            {
                for (int dx = 0; dx < (int)ImageWidth; dx++)
                {
                    // Distances arrive as UInt16 and values above 32767 are clamped to
                    // Int16.MaxValue; without the clamp, Convert.ToInt16 would throw
                    // OverflowException for 32768 to 65535.
                    _FilteredDistancesMM[pixelIndex] = Convert.ToInt16(Math.Min(dataReader.ReadUInt16(), Int16.MaxValue));
                    pixelIndex++;
                }
            }

            // The reader now sits just past the distance block, so the next header must follow it
            // directly; type 103 introduces the amplitudes.
            chunk.FromStream(dataReader, dataLength);
            if (chunk.CHUNK_TYPE != 103)
                return false;

            pixelIndex = 0;
            for (int dy = 0; dy < (int)ImageHeight; dy++)
            {
                for (int dx = 0; dx < (int)ImageWidth; dx++)
                {
                    // Read as signed Int16 with no clamping, so a raw 65535 becomes -1.
                    _FilteredAmplitudes[pixelIndex] = dataReader.ReadInt16();
                    pixelIndex++;
                }
            }

            // Types 200, 201 and 202 introduce the X, Y and Z blocks, and each is read the same
            // way as the amplitudes.
            chunk.FromStream(dataReader, dataLength);
            if (chunk.CHUNK_TYPE != 200)
                return false;

            pixelIndex = 0;
            for (int dy = 0; dy < (int)ImageHeight; dy++)
            {
                for (int dx = 0; dx < (int)ImageWidth; dx++)
                {
                    _FilteredXsMM[pixelIndex] = dataReader.ReadInt16();
                    pixelIndex++;
                }
            }

            chunk.FromStream(dataReader, dataLength);
            if (chunk.CHUNK_TYPE != 201)
                return false;

            pixelIndex = 0;
            for (int dy = 0; dy < (int)ImageHeight; dy++)
            {
                for (int dx = 0; dx < (int)ImageWidth; dx++)
                {
                    _FilteredYsMM[pixelIndex] = dataReader.ReadInt16();
                    pixelIndex++;
                }
            }

            chunk.FromStream(dataReader, dataLength);
            if (chunk.CHUNK_TYPE != 202)
                return false;

            pixelIndex = 0;
            for (int dy = 0; dy < (int)ImageHeight; dy++)
            {
                for (int dx = 0; dx < (int)ImageWidth; dx++)
                {
                    _FilteredZsMM[pixelIndex] = dataReader.ReadInt16();
                    pixelIndex++;
                }
            }

            // True only when all five headers matched; any bytes left after the Z block are not
            // examined.
            return true;
        }
    }
}

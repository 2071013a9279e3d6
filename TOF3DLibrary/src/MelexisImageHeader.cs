/*
 * Parses and validates the 64-byte big-endian header at the start of an exported image and keeps
 * its fields for later use. ParseFromStream reads every field first and validates afterwards.
 * ExpectedDataSize derives the pixel payload size from the parsed dimensions.
 */
using System;
using System.IO;

namespace TOF3DLibrary
{
    public class MelexisImageHeader
    {
        UInt16 _Reserved;
        UInt16 _HeaderVersion;
        UInt16 _ImageWidth;
        UInt16 _ImageHeight;
        byte _NumberOfChannels;
        byte _BytesPerPixel;
        UInt16 _ImageFormat;
        UInt32 _TimeStampUsec;
        UInt16 _FrameCounter;
        byte _PreMetaData;
        byte _PostMetaData;
        int _TOFSensorTempDegC;
        int _AverageLEDTempDegC;
        UInt16 _FirmwareVersion;
        UInt16 _MagicVersion;
        UInt16 _IntegrationTimeUsec;
        int _ModulationFrequencyHz;
        int _AssemblyTempDegC;
        UInt32 _RawPhaseContent;
        UInt16 _CRC;

        public MelexisImageHeader()
        {
        }

        /// <summary>
        /// Requires at least 64 bytes, and all 64 are consumed before any check, so the reader sits
        /// just past the header whether or not it validates. Offsets: dimensions at 4 and 6,
        /// channels at 8, bytes per pixel at 9, temperatures at 26, 27 and 36, integration time at
        /// 32, frequency at 34 and CRC at 62.
        /// </summary>
        public bool ParseFromStream(BinaryReader reader, int length)
        {
            if (length < 64)
                return false;

            _Reserved = reader.ReadUInt16BigEndian();
            _HeaderVersion = reader.ReadUInt16BigEndian();
            _ImageWidth = reader.ReadUInt16BigEndian();
            _ImageHeight = reader.ReadUInt16BigEndian();
            _NumberOfChannels = reader.ReadByte();
            _BytesPerPixel = reader.ReadByte();
            _ImageFormat = reader.ReadUInt16BigEndian();
            _TimeStampUsec = reader.ReadUInt32BigEndian();
            _FrameCounter = reader.ReadUInt16BigEndian();
            _PreMetaData = reader.ReadByte();
            _PostMetaData = reader.ReadByte();
            reader.ReadBytes(6);
            // Temperatures are sent with an offset of 50, so a byte of 75 means 25 degrees and the
            // range is -50 to 205.
            _TOFSensorTempDegC = reader.ReadByte() - 50;
            _AverageLEDTempDegC = reader.ReadByte() - 50;
            _FirmwareVersion = reader.ReadUInt16BigEndian();
            _MagicVersion = reader.ReadUInt16BigEndian();
            _IntegrationTimeUsec = reader.ReadUInt16BigEndian();
            // The frequency is sent in units of 10 kHz, so a raw 2000 becomes 20,000,000 Hz.
            _ModulationFrequencyHz = reader.ReadUInt16BigEndian() * 10000;
            _AssemblyTempDegC = reader.ReadByte() - 50;
            reader.ReadBytes(11);
            _RawPhaseContent = reader.ReadUInt32BigEndian();
            reader.ReadBytes(10);
            _CRC = reader.ReadUInt16BigEndian();

            if (_Reserved != 0xFFFF)
                return false;

            if (_HeaderVersion != 0x0003)
                return false;

            // The fields are unsigned, so the lower test only rejects zero; width must be 1 to 640
            // and height 1 to 480.
            if ((_ImageWidth <= 0) || (_ImageWidth > 640))
                return false;

            if ((_ImageHeight <= 0) || (_ImageHeight > 480))
                return false;

            if (_BytesPerPixel != 2)
                return false;

            if (_MagicVersion != 0x3331)
                return false;

            return true;
        }

        public UInt16 ImageWidth
        {
            get
            {
                return _ImageWidth;
            }
        }

        public UInt16 ImageHeight
        {
            get
            {
                return _ImageHeight;
            }
        }

        public byte NumberOfChannels
        {
            get
            {
                return _NumberOfChannels;
            }
        }

        public byte BytesPerPixel
        {
            get
            {
                return _BytesPerPixel;
            }
        }

        public UInt16 IntegrationTimeUsec
        {
            get
            {
                return _IntegrationTimeUsec;
            }
        }

        public int ModulationFrequencyHz
        {
            get
            {
                return _ModulationFrequencyHz;
            }
        }

        /// <summary>
        /// Bytes of pixel data the header announces, e.g. 320 x 240 x 4 channels x 2 bytes =
        /// 614,400. The product stays within int even at 640 x 480 x 255 x 2.
        /// </summary>
        public int ExpectedDataSize
        {
            get
            {
                return _ImageHeight * _ImageWidth * _NumberOfChannels * _BytesPerPixel;
            }
        }
    }
}

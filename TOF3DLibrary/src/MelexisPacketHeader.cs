/*
 * Parses the 32-byte big-endian header of a network packet and exposes its frame counter, packet
 * counter, data length and frame size. ParseFromStream reads the whole header, 2+2+2+2+4+2+4+14
 * bytes, before validating any of it.
 */
using System;
using System.IO;

namespace TOF3DLibrary
{
    public class MelexisPacketHeader
    {
        UInt16 _ProtocolVersion;
        UInt16 _FrameCounter;
        UInt16 _PacketCounter;
        UInt16 _DataLength;
        UInt32 _FrameSize;
        UInt16 _PacketCRC;
        UInt32 _Flags;

        byte[] _Reserved = new byte[14];

        public MelexisPacketHeader()
        {
        }

        public bool ParseFromStream(BinaryReader reader, int length)
        {
            if (length < 32)
                return false;

            _ProtocolVersion = reader.ReadUInt16BigEndian();
            _FrameCounter = reader.ReadUInt16BigEndian();
            _PacketCounter = reader.ReadUInt16BigEndian();
            _DataLength = reader.ReadUInt16BigEndian();
            _FrameSize = reader.ReadUInt32BigEndian();
            _PacketCRC = reader.ReadUInt16BigEndian();
            _Flags = reader.ReadUInt32BigEndian();
            reader.Read(_Reserved, 0, 14);

            // The header is accepted only for protocol version 1, a payload of 64 to 1400 bytes
            // and a non-zero frame size. Because FrameSize is unsigned, it fails the last test
            // only at zero.
            if (_ProtocolVersion != 1)
                return false;

            if ((_DataLength < 64) || (_DataLength > 1400))
                return false;

            if (_FrameSize <= 0)
                return false;

            return true;
        }

        public UInt16 FrameCounter
        {
            get
            {
                return _FrameCounter;
            }
        }

        public UInt16 PacketCounter
        {
            get
            {
                return _PacketCounter;
            }
        }

        public UInt16 DataLength
        {
            get
            {
                return _DataLength;
            }
        }

        public UInt32 FrameSize
        {
            get
            {
                return _FrameSize;
            }
        }
    }
}

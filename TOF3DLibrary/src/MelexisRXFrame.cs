/*
 * Holds one received response in a fixed 1000-byte buffer and decodes its header. Buffer and the
 * settable BytesReceived let a receiver fill it toward the count given to SetupToReceive.
 * ParseResponseFrame then reads the header from offset 0.
 */
using System;
using System.IO;

namespace TOF3DLibrary
{
    public class MelexisRXFrame
    {
        public static readonly int MAXIMUM_BUFFER_LENGTH = 1000;
        /// <summary>
        /// Equals the 64-byte header that ParseResponseFrame reads before the optional two-byte
        /// response data.
        /// </summary>
        public static readonly int DEFAULT_LENGTH = 64;

        byte[] _Buffer = new byte[MAXIMUM_BUFFER_LENGTH];

        int _BytesReceived;
        int _ExpectedBytes;

        readonly MemoryStream _MemoryStream;
        readonly BinaryReader _ByteReader;

        public MelexisRXFrame()
        {
            // The stream is fixed at the buffer's 1000 bytes, so reads past that end throw instead
            // of growing the stream.
            _MemoryStream = new MemoryStream(_Buffer, 0, MAXIMUM_BUFFER_LENGTH);
            _ByteReader = new BinaryReader(_MemoryStream);
        }

        /// <summary>
        /// Clears the received count so the same object can take the next response.
        /// </summary>
        public void SetupToReceive(int expectedBytes)
        {
            _BytesReceived = 0;
            _ExpectedBytes = expectedBytes;
        }

        public ushort ResponseData;

        public bool ParseResponseFrame(bool RespDataExpected = false)
        {
            // Rewinds so parsing always starts at the frame's first byte, whatever earlier reads
            // did.
            _ByteReader.BaseStream.Position = 0;

            //MagicNum
            UInt16 MagicNum = _ByteReader.ReadUInt16BigEndian();

            //HeaderVersion
            byte HeaderVer = _ByteReader.ReadUInt8();

            //Command
            byte Command = _ByteReader.ReadUInt8();

            //PacketCRCFlag
            byte PacketCRCFlag = _ByteReader.ReadUInt8();

            //PacketValidFlag
            byte PacketValidFlag = _ByteReader.ReadUInt8();

            //HeaderCRC
            UInt16 HeaderCRC = _ByteReader.ReadUInt16();

            //PacketCRC
            UInt32 PacketCRC = _ByteReader.ReadUInt32BigEndian();

            //DataLength
            UInt16 DataLength = _ByteReader.ReadUInt16BigEndian();

            //Origin Identifier
            byte OriginIdentifierLSB = _ByteReader.ReadUInt8();
            byte OriginIdentifierMSB = _ByteReader.ReadUInt8();

            //res1
            byte[] res1 = new byte[42];
            // Skipping these reserved bytes brings the reader to offset 58, so the time stamp sits
            // at 58, the frame counter at 62 and any response data at 64.
            _ByteReader.Read(res1, 0, 42);

            //Time Stamp
            UInt32 TimeStamp = _ByteReader.ReadUInt32BigEndian();

            //FrameCounter
            UInt16 FrameCounter = _ByteReader.ReadUInt16BigEndian();

            // Response Data
            if (RespDataExpected)
                ResponseData = _ByteReader.ReadUInt16BigEndian();

            // Only PacketValidFlag decides the result; ResponseData keeps its previous value when
            // none is expected.
            if (PacketValidFlag != 0)
                return false;

            return true;
        }

        public int BytesReceived
        {
            get
            {
                return _BytesReceived;
            }
            set
            {
                _BytesReceived = value;
            }
        }

        public int ExpectedBytes
        {
            get
            {
                return _ExpectedBytes;
            }
        }

        public byte[] Buffer
        {
            get
            {
                return _Buffer;
            }
        }
    }
}

/*
 * Builds outgoing command frames in a fixed 1000-byte buffer. Each frame is a 64-byte header,
 * followed by the register's bytes for commands other than a register read. TotalBytes marks the
 * end of the built frame, and BytesSent lets the sender track progress; both are reset for every
 * new frame.
 */
using System;
using System.IO;

namespace TOF3DLibrary
{
    public class MelexisTXFrame
    {
        public static readonly int MAXIMUM_BUFFER_LENGTH = 1000;

        byte[] _Buffer = new byte[MAXIMUM_BUFFER_LENGTH];

        int _TotalBytes;
        int _BytesSent;

        readonly MemoryStream _MemoryStream;
        readonly BinaryWriter _ByteWriter;

        public MelexisTXFrame()
        {
            _MemoryStream = new MemoryStream(_Buffer, 0, MAXIMUM_BUFFER_LENGTH);
            _ByteWriter = new BinaryWriter(_MemoryStream);
        }

        public void Reset()
        {
            _TotalBytes = 0;
            _BytesSent = 0;
        }

        public bool CreateRegReadFrame(MelexisRegister register)
        {
            return CreateFrame(3, register);
        }

        public bool CreateRegWriteFrame(MelexisRegister register)
        {
            return CreateFrame(4, register);
        }

        public bool CreateKeepAliveFrame()
        {
            return CreateFrame(254, null);
        }

        public bool CreateFrame(byte command, MelexisRegister register)
        {
            // Each frame gets a new CRC object that starts from zero.
            Crc16Ccitt crc16 = new Crc16Ccitt(InitialCrcValue.Zeros);

            UInt32 packetCRC = 0;
            UInt16 byteCRC = 0;

            Reset();

            // Rewriting from offset 0 leaves older bytes past the new end in place, and TotalBytes
            // excludes them.
            _ByteWriter.BaseStream.Position = 0;

            _ByteWriter.WriteUInt16BigEndian(0xa1ec);           //magic version
            _ByteWriter.WriteUInt8(0x03);						//version
            _ByteWriter.WriteUInt8(command);					//command

            //origin identifier
            _ByteWriter.WriteUInt8(0);
            _ByteWriter.WriteUInt8(0);

            //origin identifier
            _ByteWriter.WriteUInt16BigEndian(0x0001);

            if(register != null)
            {
                // This field takes the payload byte count, not the register count, so one register
                // gives 2.
                _ByteWriter.WriteUInt32BigEndian(register.TotalBytes);
                _ByteWriter.WriteUInt16BigEndian(register.StartRegister);
            }
            else
            {
                _ByteWriter.WriteUInt32BigEndian(0x00000000);
                _ByteWriter.WriteUInt16BigEndian(0x0000);
            }

            //unused parameters
            _ByteWriter.WriteUInt8(0);
            _ByteWriter.WriteUInt8(0);

            //block
            _ByteWriter.WriteUInt8(0x04);

            //more reserved bytes
            for (int i = 0; i < 41; i++)
                _ByteWriter.WriteUInt8(0);

            //packet CRC
            _ByteWriter.WriteUInt32BigEndian(packetCRC);

            //Calculate and store header CRC
            byteCRC = crc16.ComputeChecksum(_Buffer, 2, 60);
            // The header CRC is computed after bytes 0 to 61 are written and is stored at offset
            // 62, so every other header field must be written before it.
            _ByteWriter.WriteUInt16BigEndian(byteCRC);

            //Always write data for write command
            if ((register != null) && (command != 0x03))
            {
                // Only a read (command 3) omits the payload, so a single-register write yields 64
                // + 2 = 66 bytes. Payloads above 936 bytes, or 468 registers, overrun the
                // 1000-byte stream and throw.
                for (int i = 0; i < register.TotalBytes; i++)
                    _ByteWriter.WriteUInt8(register.RegisterBytes[i]);
            }

            _BytesSent = 0;
            // The writer's position after the last byte is the frame length to send.
            _TotalBytes = Convert.ToInt32(_ByteWriter.BaseStream.Position);

            return true;
        }

        public int TotalBytes
        {
            get
            {
                return _TotalBytes;
            }
        }

        public int BytesSent
        {
            get
            {
                return _BytesSent;
            }
            set
            {
                _BytesSent = value;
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

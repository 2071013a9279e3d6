/*
 * Extension methods that read big-endian integers and floats from a BinaryReader, whose own
 * multi-byte reads are little-endian. Each method reads its bytes one at a time, with the first
 * byte most significant. A stream that ends mid-value throws EndOfStreamException after the
 * earlier bytes have been consumed.
 */
using System;
using System.IO;

namespace System.IO
{
    public static class BinaryReaderExtensions
    {
        public static byte ReadUInt8(this BinaryReader br)
        {
            return br.ReadByte();
        }

        public static short ReadInt16BigEndian(this BinaryReader br)
        {
            byte omsb = br.ReadByte();
            byte olsb = br.ReadByte();

            int value = olsb;

            value += omsb << 8;

            // The cast wraps values of 32768 and above to negative: the bytes 0xFF, 0xFE give
            // 65534, returned as -2.
            return (short)value;
        }

        public static ushort ReadUInt16BigEndian(this BinaryReader br)
        {
            byte omsb = br.ReadByte();
            byte olsb = br.ReadByte();

            int value = olsb;

            value += omsb << 8;

            return (ushort)value;
        }

        public static int ReadInt32BigEndian(this BinaryReader br)
        {
            // The first byte read lands in bits 24-31 and the last in bits 0-7.
            byte byte3 = br.ReadByte();
            byte byte2 = br.ReadByte();
            byte byte1 = br.ReadByte();
            byte byte0 = br.ReadByte();

            // A byte3 of 0x80 or more lands in bit 31 and makes the result negative, so 0xFF,
            // 0xFF, 0xFF, 0xFE reads as -2.
            int value = byte3 << 24;

            value |= (byte2 << 16);
            value |= (byte1 << 8);
            value |= (byte0 << 0);

            return value;
        }

        public static uint ReadUInt32BigEndian(this BinaryReader br)
        {
            byte byte3 = br.ReadByte();
            byte byte2 = br.ReadByte();
            byte byte1 = br.ReadByte();
            byte byte0 = br.ReadByte();

            uint value = (uint)byte3 << 24;

            value |= ((uint)byte2 << 16);
            value |= ((uint)byte1 << 8);
            value |= ((uint)byte0 << 0);

            return value;
        }

        public static Single ReadSingleBigEndian(this BinaryReader br)
        {
            byte[] bytes = new byte[4];

            // BitConverter uses the host byte order, so this reversal matches little-endian hosts.
            bytes[3] = br.ReadByte();
            bytes[2] = br.ReadByte();
            bytes[1] = br.ReadByte();
            bytes[0] = br.ReadByte();

            return BitConverter.ToSingle(bytes, 0);
        }
    }
}

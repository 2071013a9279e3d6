using System;
using System.IO;

namespace System.IO
{
    // Big Endian (Motorola) Byte Order
    public static class BinaryWriterExtensions
    {
        public static void WriteUInt8(this BinaryWriter bw, byte value)
        {
            bw.Write(value);
        }

        /// <summary>
        /// Writes the high byte first, matching ReadInt16BigEndian.
        /// </summary>
        public static void WriteInt16BigEndian(this BinaryWriter bw, Int16 value)
        {
            // Least Significant Byte
            byte lsb = Convert.ToByte(value & 0x00FF);

            // Most Significant Byte
            byte msb = Convert.ToByte((value & 0xFF00) >> 8);

            // Order of these writes sets the file byte order; swapping them makes the output
            // little-endian.
            bw.Write(msb);
            bw.Write(lsb);
        }

        public static void WriteUInt16BigEndian(this BinaryWriter bw, UInt16 value)
        {
            // Least Significant Byte
            byte lsb = Convert.ToByte(value & 0x00FF);

            // Most Significant Byte
            byte msb = Convert.ToByte((value & 0xFF00) >> 8);

            bw.Write(msb);
            bw.Write(lsb);
        }

        /// <summary>
        /// Writes the most significant byte first, matching ReadInt32BigEndian.
        /// </summary>
        public static void WriteInt32BigEndian(this BinaryWriter bw, Int32 value)
        {
            // Least Significant Byte
            byte lsb = Convert.ToByte((value & 0x000000FF));

            // Next Least Significant Byte
            byte msb = Convert.ToByte((value & 0x0000FF00) >> 8);

            // Next Most Significant Byte
            byte nsb = Convert.ToByte((value & 0x00FF0000) >> 16);

            // Most Significant Byte
            byte xmsb = Convert.ToByte((value & 0xFF000000) >> 24);

            // Output order is highest byte to lowest; e.g. 0x01020304 is written as 01 02 03 04.
            bw.Write(xmsb);
            bw.Write(nsb);
            bw.Write(msb);
            bw.Write(lsb);
        }

        /// <summary>
        /// Writes the most significant byte first, matching ReadUInt32BigEndian.
        /// </summary>
        public static void WriteUInt32BigEndian(this BinaryWriter bw, UInt32 value)
        {
            // Least Significant Byte
            byte lsb = Convert.ToByte((value & 0x000000FF));

            // Next Least Significant Byte
            byte msb = Convert.ToByte((value & 0x0000FF00) >> 8);

            // Next Most Significant Byte
            byte nsb = Convert.ToByte((value & 0x00FF0000) >> 16);

            // Most Significant Byte
            byte xmsb = Convert.ToByte((value & 0xFF000000) >> 24);

            bw.Write(xmsb);
            bw.Write(nsb);
            bw.Write(msb);
            bw.Write(lsb);
        }
    }
}

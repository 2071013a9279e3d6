/*
 * Computes a 16-bit CRC with a 256-entry lookup table that each instance builds once from a fixed
 * polynomial, most significant bit first. The start value comes from the constructor's
 * InitialCrcValue argument, and the static GenerateChecksum helper uses InitialCrcValue.NonZero1
 * and builds a fresh table on every call.
 */
using System;
using System.Text;

namespace TOF3DLibrary
{
    public class Crc16Ccitt
    {
        const ushort poly = 4129;
        ushort initialValue = 0;

        /// <summary>
        /// Entry i holds the CRC register after shifting byte i through eight steps from zero; the
        /// constructor fills it before any checksum is computed.
        /// </summary>
        ushort[] table = new ushort[256];

        public ushort ComputeChecksum(byte[] bytes, int offset, int length)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < length; ++i)
            {
                // The register's top byte XOR the next input byte picks the table entry, and the
                // ushort cast drops the bits shifted above 16.
                crc = (ushort)((crc << 8) ^ table[(((crc >> 8) ^ (0xff & bytes[offset + i])))]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            return BitConverter.GetBytes(ComputeChecksum(bytes, 0, bytes.Length));
        }

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;

            ushort temp, a;
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }
        }

        public static ushort GenerateChecksum(byte[] bytes, int offset, int length)
        {
            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.NonZero1);
            return crc.ComputeChecksum(bytes, offset, length);
        }
    }
}

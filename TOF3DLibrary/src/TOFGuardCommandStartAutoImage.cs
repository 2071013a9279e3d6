/*
 * Builds the 6-byte frame for command 0x70: 0x01, the command ID, a big-endian length of 2, and a
 * CRC16 over the first 4 bytes.
 */
using System;
using System.IO;

namespace TOF3DLibrary
{
    // An object component containing a TOFGuard command
    class TOFGuardCommandStartAutoImage : TOFGuardCommand
    {
        public TOFGuardCommandStartAutoImage() : base(0x70, 6, 6)
        {
        }

        public override bool OnGenerateCommand()
        {
            UInt16 dwCRC = 0;

            // Generate TX Payload
            TXBufferStream.Position = 0;

            TXBufferWriter.Write((Convert.ToByte(0x01)));
            TXBufferWriter.Write((Convert.ToByte(CommandID)));
            TXBufferWriter.WriteUInt16BigEndian(2);
            dwCRC = Crc16Ccitt.GenerateChecksum(TXBuffer, 0, 4);
            TXBufferWriter.WriteUInt16BigEndian(dwCRC);
            TXBufferSendBytes = Convert.ToInt32(TXBufferStream.Position);

            // Initialize receive buffers
            RXReceivedBytes = 0;
            // The reply is expected to be 6 bytes, matching RXBuffer's size.
            RXExpectedSizeBytes = 6;

            return (true);
        }
    }
}

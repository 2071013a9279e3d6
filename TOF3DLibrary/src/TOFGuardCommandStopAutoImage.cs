/*
 * Builds the 6-byte frame for command 0x71 with the same layout as the start command; the capture
 * port sends it while connecting, to halt streaming before configuration.
 */
using System;
using System.IO;

namespace TOF3DLibrary
{
    // An object component containing a TOFGuard command
    class TOFGuardCommandStopAutoImage : TOFGuardCommand
    {
        public TOFGuardCommandStopAutoImage() : base(0x71, 6, 6)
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
            // A 6-byte reply is expected; Connect discards input after sending this command
            // instead of reading the reply.
            RXExpectedSizeBytes = 6;

            return (true);
        }
    }
}

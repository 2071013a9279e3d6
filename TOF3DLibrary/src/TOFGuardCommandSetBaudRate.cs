/*
 * Builds the frame that sets a baud rate and a switching timeout.
 */
using System;
using System.IO;

namespace TOF3DLibrary
{
    // An object component containing a TOFGuard command
    class TOFGuardCommandSetBaudRate : TOFGuardCommand
    {
        public UInt32 BaudRate = 115246;
        public UInt16 SwitchingTimeoutMsec = 1000;

        public TOFGuardCommandSetBaudRate() : base(0x5c, 12, 10)
        {
        }

        public override bool OnGenerateCommand()
        {
            UInt16 dwCRC = 0;

            // Generate TX Payload
            TXBufferStream.Position = 0;

            // Frame: 0x01, command ID, big-endian length 6, a 4-byte baud rate, a 2-byte timeout,
            // then a CRC16 over those first 10 bytes, 12 bytes in all, which fills TXBuffer
            // exactly.
            TXBufferWriter.Write((Convert.ToByte(0x01)));
            TXBufferWriter.Write((Convert.ToByte(CommandID)));
            TXBufferWriter.WriteUInt16BigEndian(6);
            TXBufferWriter.WriteUInt32BigEndian(BaudRate);
            TXBufferWriter.WriteUInt16BigEndian(SwitchingTimeoutMsec);


            dwCRC = Crc16Ccitt.GenerateChecksum(TXBuffer, 0, 10);
            TXBufferWriter.WriteUInt16BigEndian(dwCRC);
            TXBufferSendBytes = Convert.ToInt32(TXBufferStream.Position);

            // Initialize receive buffers
            RXReceivedBytes = 0;
            // The reply is expected to be 10 bytes, the RX buffer's full size.
            RXExpectedSizeBytes = 10;

            return (true);
        }
    }
}

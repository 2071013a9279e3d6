using System;
using System.IO;
using System.Net.Sockets;

namespace TOF3DLibrary {
    /// <summary>
    /// Requests a full image; the frame is only the 4-byte header plus CRC, 6 bytes, with payload
    /// size 2 counting just the checksum.
    /// </summary>
    internal class TOFGuardCommandGetImageFull : TOFGuardCommand {


        /// <summary>
        /// Constructor
        /// </summary>
        public TOFGuardCommandGetImageFull() : base(96, 6, 28824) {
        }


        /// <summary>
        /// Generate Command TX buffer
        /// </summary>
        /// <returns></returns>
        public override bool OnGenerateCommand() {
            // CRC covers the 4 header bytes.
            ushort checksum = 0;
            // Reset stream pointer
            TXBufferStream.Position = 0;
            // Payload: [version]. 
            TXBufferWriter.Write(Convert.ToByte(1));
            // Payload: [command_id].  
            TXBufferWriter.Write(Convert.ToByte(CommandID));
            // Payload: [payload_size]. 
            TXBufferWriter.WriteUInt16BigEndian(2);
            // Payload: checksum.
            checksum = Crc16Ccitt.GenerateChecksum(TXBuffer, 0, 4);
            // Payload: [checksum]. 
            TXBufferWriter.WriteUInt16BigEndian(checksum);
            // Calculate total bytes
            TXBufferSendBytes = Convert.ToInt32(TXBufferStream.Position);
            // Initialize receive parameters
            RXReceivedBytes = 0;
            // Expects the whole receive buffer given to the base constructor, 28824 bytes, so
            // changing that size changes how much is read.
            RXExpectedSizeBytes = RXBufferSizeBytes;

            return (true);
        }
    }
}

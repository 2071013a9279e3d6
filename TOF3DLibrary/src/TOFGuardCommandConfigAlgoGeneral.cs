using System;
using System.IO;
using System.Net.Sockets;

namespace TOF3DLibrary {
    /// <summary>
    /// Builds the general algorithm configuration frame: version, command ID, payload size 4, one
    /// suppress byte, one status byte, then CRC16-CCITT, 8 bytes in all.
    /// </summary>
    internal class TOFGuardCommandConfigAlgoGeneral : TOFGuardCommand {

        public byte Suppress = 1;
        public byte Status;

        /// <summary>
        /// Constructor
        /// </summary>
        public TOFGuardCommandConfigAlgoGeneral() : base(64, 8, 6) {
        }


        /// <summary>
        /// Generate Command TX buffer
        /// </summary>
        /// <returns></returns>
        public override bool OnGenerateCommand() {
            // The two single-byte fields take the same 2 bytes a 16-bit value would, so the
            // checksum range stays 0..5.
            ushort checksum = 0;
            // Reset stream pointer
            TXBufferStream.Position = 0;
            // Payload: [version]. 
            TXBufferWriter.Write(Convert.ToByte(1));
            // Payload: [command_id].  
            TXBufferWriter.Write(Convert.ToByte(CommandID));
            // Payload: [payload_size]. 
            TXBufferWriter.WriteUInt16BigEndian(4);
            // Payload: [suppress].
            TXBufferWriter.Write(Convert.ToByte(Suppress));
            // Payload: [status].
            TXBufferWriter.Write(Convert.ToByte(Status));
            // Payload: checksum.
            checksum = Crc16Ccitt.GenerateChecksum(TXBuffer, 0, 6);
            // Payload: [checksum]. 
            TXBufferWriter.WriteUInt16BigEndian(checksum);
            // Calculate total bytes
            TXBufferSendBytes = Convert.ToInt32(TXBufferStream.Position);
            // Initialize receive parameters
            RXReceivedBytes = 0;
            // This command's reply is 6 bytes, one shorter than the integration and shutter
            // replies.
            RXExpectedSizeBytes = 6;

            return (true);
        }
    }
}

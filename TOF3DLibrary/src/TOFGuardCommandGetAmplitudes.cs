using System;
using System.IO;
using System.Net.Sockets;

namespace TOF3DLibrary {
    /// <summary>
    /// Requests amplitudes; the same 6-byte header-plus-CRC frame as the image request, with a
    /// 19206-byte reply.
    /// </summary>
    class TOFGuardCommandGetAmplitudes : TOFGuardCommand {


        /// <summary>
        /// Constructor
        /// </summary>
        public TOFGuardCommandGetAmplitudes() : base(101, 6, 19206) {
        }


        /// <summary>
        /// Generate Command TX buffer
        /// </summary>
        /// <returns></returns>
        public override bool OnGenerateCommand() {
            // CRC covers the 4 header bytes only.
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
            // Must match the 19206-byte receive buffer given to the base constructor.
            RXExpectedSizeBytes = 19206;

            return (true);
        }
    }
}

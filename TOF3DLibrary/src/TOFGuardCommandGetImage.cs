using System;
using System.IO;
using System.Net.Sockets;

namespace TOF3DLibrary {
    /// <summary>
    /// Requests an image; a 6-byte frame of header plus CRC, with a fixed 19206-byte reply.
    /// </summary>
    internal class TOFGuardCommandGetImage : TOFGuardCommand {


        /// <summary>
        /// Constructor
        /// </summary>
        public TOFGuardCommandGetImage() : base(100, 6, 19206) {
        }


        /// <summary>
        /// Generate Command TX buffer
        /// </summary>
        /// <returns></returns>
        public override bool OnGenerateCommand() {
            // CRC covers the 4 header bytes only, as there are no parameters.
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
            // Must stay equal to the receive buffer size passed to the base constructor, or the
            // read overruns or stops short.
            RXExpectedSizeBytes = 19206;

            return (true);
        }
    }
}

using System;
using System.IO;
using System.Net.Sockets;

namespace TOF3DLibrary {
    /// <summary>
    /// Builds the set-integration-time frame: version, command ID, 16-bit payload size, two 16-bit
    /// times, then a CRC16-CCITT over the first 8 bytes, 10 bytes in all.
    /// </summary>
    internal class TOFGuardCommandSetIntegrationTime : TOFGuardCommand {

        public ushort PrimaryUsec = 100;
        public ushort SecondaryUsec;


        /// <summary>
        /// Constructor
        /// </summary>
        public TOFGuardCommandSetIntegrationTime() : base(51, 10, 7) {
        }


        /// <summary>
        /// Generate Command TX buffer
        /// </summary>
        /// <returns></returns>
        public override bool OnGenerateCommand() {
            // The checksum covers bytes 0..7 only, so it must be computed after both times are
            // written and before it is appended itself.
            ushort checksum = 0;
            // Reset stream pointer
            TXBufferStream.Position = 0;
            // Payload: [version]. 
            TXBufferWriter.Write(Convert.ToByte(1));
            // Payload: [command_id].  
            TXBufferWriter.Write(Convert.ToByte(CommandID));
            // Payload: [payload_size]. 
            TXBufferWriter.WriteUInt16BigEndian(6);
            // Payload: [primary]. 
            TXBufferWriter.WriteUInt16BigEndian(PrimaryUsec);
            // Payload: [secondary]. 
            TXBufferWriter.WriteUInt16BigEndian(SecondaryUsec);
            // Payload: checksum.
            checksum = Crc16Ccitt.GenerateChecksum(TXBuffer, 0, 8);
            // Payload: [checksum]. 
            TXBufferWriter.WriteUInt16BigEndian(checksum);
            // Calculate total bytes
            TXBufferSendBytes = Convert.ToInt32(TXBufferStream.Position);
            // Initialize receive parameters
            RXReceivedBytes = 0;
            // The reply is expected to be 7 bytes; the receive side stops on this count, so it
            // must match the sensor's answer length.
            RXExpectedSizeBytes = 7;
            return (true);
        }
    }
}

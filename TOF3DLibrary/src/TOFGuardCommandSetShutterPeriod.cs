using System;
using System.IO;
using System.Net.Sockets;

namespace TOF3DLibrary {
    /// <summary>
    /// Builds the set-shutter-period frame: version, command ID, payload size 4, the period in
    /// milliseconds as big-endian 16 bits, then CRC16-CCITT, 8 bytes in all.
    /// </summary>
    internal class TOFGuardCommandSetShutterPeriod : TOFGuardCommand {

        public ushort ShutterPeriodMsec = 1000;

        /// <summary>
        /// Constructor
        /// </summary>
        public TOFGuardCommandSetShutterPeriod() : base(56, 8, 7) {
        }


        /// <summary>
        /// Generate Command TX buffer
        /// </summary>
        /// <returns></returns>
        public override bool OnGenerateCommand() {
            // CRC covers bytes 0..5, the header plus the period; any field added before the
            // checksum must widen this range and the payload size.
            ushort checksum = 0;
            // Reset stream pointer
            TXBufferStream.Position = 0;
            // Payload: [version]. 
            TXBufferWriter.Write(Convert.ToByte(1));
            // Payload: [command_id].  
            TXBufferWriter.Write(Convert.ToByte(CommandID));
            // Payload: [payload_size]. 
            TXBufferWriter.WriteUInt16BigEndian(4);
            // Payload: [shutter_length_ms].
            TXBufferWriter.WriteUInt16BigEndian(ShutterPeriodMsec);
            // Payload: checksum.
            checksum = Crc16Ccitt.GenerateChecksum(TXBuffer, 0, 6);
            // Payload: [checksum]. 
            TXBufferWriter.WriteUInt16BigEndian(checksum);
            // Calculate total bytes
            TXBufferSendBytes = Convert.ToInt32(TXBufferStream.Position);
            // Initialize receive parameters
            RXReceivedBytes = 0;
            // A 7-byte reply is expected for this command.
            RXExpectedSizeBytes = 7;
            return (true);
        }
    }
}

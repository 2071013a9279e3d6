/*
 * Base for serial commands: each instance owns fixed TX and RX byte arrays, with a stream, writer
 * and reader over them that are reused for every send and reply.
 */
using System.Linq;
using System.IO;

namespace TOF3DLibrary
{
    // An object component containing a TOFGuard command
    abstract class TOFGuardCommand
    {
        public readonly byte CommandID;

        // Write from host to device commands
        public readonly byte[] TXBuffer;
        public readonly int TXBufferSizeBytes;
        public readonly System.IO.MemoryStream TXBufferStream;
        public readonly System.IO.BinaryWriter TXBufferWriter;
        public int TXBufferSendBytes;

        // Read from device to host response
        public readonly byte[] RXBuffer;
        public readonly int RXBufferSizeBytes;
        public readonly System.IO.MemoryStream RXBufferStream;
        public readonly System.IO.BinaryReader RXBufferReader;
        public int RXReceivedBytes;
        public int RXExpectedSizeBytes;

        /// <summary>
        /// Implementations rewind TXBufferStream, write the frame, and set TXBufferSendBytes and
        /// RXExpectedSizeBytes, which the capture port uses to send and to decide when a reply is
        /// complete.
        /// </summary>
        public abstract bool OnGenerateCommand();

        protected TOFGuardCommand(byte commandID, int txBufferSizeBytes, int rxBufferSizeBytes)
        {
            CommandID = commandID;
            TXBufferSizeBytes = txBufferSizeBytes;
            RXBufferSizeBytes = rxBufferSizeBytes;

            TXBuffer = new byte[TXBufferSizeBytes];
            // A MemoryStream over a given array cannot grow, so writing past TXBufferSizeBytes
            // throws instead of resizing.
            TXBufferStream = new MemoryStream(TXBuffer);
            TXBufferWriter = new BinaryWriter(TXBufferStream);

            RXBuffer = new byte[RXBufferSizeBytes];
            RXBufferStream = new MemoryStream(RXBuffer);
            RXBufferReader = new BinaryReader(RXBufferStream);
        }
    }
}

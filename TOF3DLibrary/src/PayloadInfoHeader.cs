using System;
using System.IO;

namespace TOF3DLibrary {
    /// <summary>
    /// Payload specific information.
    /// </summary>
    public class PayloadInfoHeader {
        /// <summary>Starting position in the payload block</summary>
        private UInt32 _OffsetBytes;
        /// <summary>Size of the payload</summary>
        private UInt32 _SizeBytes;

        public PayloadInfoHeader () {
        }

        /// <summary>
        /// Both values are stored as given; nothing checks that offset plus size stays inside the
        /// payload block.
        /// </summary>
        public PayloadInfoHeader (UInt32 offsetBytes, UInt32 sizeBytes) {
            _OffsetBytes = offsetBytes;
            _SizeBytes = sizeBytes;
        }

        public void Reset () {
            _OffsetBytes = 0;
            _SizeBytes = 0;
        }

        /// <summary>
        /// Copies both fields by value, so later changes to the source header do not reach this
        /// one.
        /// </summary>
        public void CopyFrom (PayloadInfoHeader otherPayloadInfoHeader) {
            if (otherPayloadInfoHeader == null) {
                throw new ArgumentNullException ("otherPayloadInfoHeader");
            }
            _OffsetBytes = otherPayloadInfoHeader._OffsetBytes;
            _SizeBytes = otherPayloadInfoHeader._SizeBytes;
        }

        /// <summary>
        /// Read a PayloadInfoHeader from the binary read stream.
        /// </summary>
        /// <param name="binaryReader">The binary reader providing access to the datastream.</param>
        /// <returns>True if the payload was read, false otherwise.</returns>
        public bool FromStream (BinaryReader binaryReader) {
            // A reader that ends early throws from ReadUInt32 instead of returning false, so the
            // true result only means no exception occurred.
            if (binaryReader == null) {
                throw new ArgumentNullException ("binaryReader");
            }

            _OffsetBytes = binaryReader.ReadUInt32 ();
            _SizeBytes = binaryReader.ReadUInt32 ();

            return true;
        }

        /// <summary>
        /// Writes exactly 8 bytes, offset then size, in the same order FromStream reads them back.
        /// </summary>
        public Boolean ToStream (BinaryWriter writer) {
            writer.Write (_OffsetBytes);
            writer.Write (_SizeBytes);
            return true;
        }

        /// <summary>
        /// The given values replace the stored ones before writing, so this header matches what
        /// went to the stream.
        /// </summary>
        public Boolean ToStream (BinaryWriter writer, UInt32 offsetBytes, UInt32 sizeBytes) {
            _OffsetBytes = offsetBytes;
            _SizeBytes = sizeBytes;

            writer.Write (_OffsetBytes);
            writer.Write (_SizeBytes);
            return true;
        }

        #region Public Accessors
        public UInt32 OffsetBytes {
            get { return _OffsetBytes; }
        }

        public UInt32 SizeBytes {
            get { return _SizeBytes; }
        }
        #endregion
    }
}

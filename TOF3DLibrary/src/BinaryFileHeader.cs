namespace TOF3DLibrary
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Provides a basis class for a simple header description to associate with a binary data file
    /// and to validate the basic features (prefix, version and length) of an input file
    /// </summary>
    public class BinaryFileHeader
    {
        /// <summary>
        /// On write, the 32-byte prefix comes first, then version, then size, each as a 4-byte
        /// little-endian value, so the base header is 40 bytes.
        /// </summary>
        public UInt32 HeaderVersion;
        public UInt32 HeaderSize;
        public byte[] HeaderPrefix = new byte[32];

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="headerPrefixText">ASCII-encoded text to inserted at the beginning of each valid header</param>
        /// <param name="headerVersion">Version of the header (in case it changes)</param>
        /// <param name="headerSize">Expected size of this header, in bytes</param>
        public BinaryFileHeader(string headerPrefixText, UInt32 headerVersion, UInt32 headerSize)
        {
            // At most 31 bytes are copied, leaving byte 31 as a zero terminator; a prefix text
            // shorter than 31 ASCII bytes is zero-padded.
            StringToByteArray(headerPrefixText, HeaderPrefix, 31);
            HeaderVersion = headerVersion;
            HeaderSize = headerSize;
        }

        /// <summary>
        /// Writes the basic header information to an output stream
        /// </summary>
        /// <param name="writer">Writer to which to append the basic binary header information</param>
        /// <returns>True if success</returns>
        public bool WriteBaseHeader(BinaryWriter writer)
        {
            writer.Write(HeaderPrefix);
            writer.Write(HeaderVersion);
            writer.Write(HeaderSize);
            return true;
        }

        /// <summary>
        /// Reads the basic header information from an input stream
        /// </summary>
        /// <param name="reader">Reader from which to read the basic binary header information</param>
        /// <returns>True if success</returns>
        public bool ReadBaseHeader(BinaryReader reader)
        {
            // Read may return fewer than 32 bytes on a short stream; the return value is not
            // checked, so the prefix can be partly stale.
            reader.Read(HeaderPrefix, 0, 32);
            HeaderVersion = reader.ReadUInt32();
            HeaderSize = reader.ReadUInt32();
            return true;
        }

        /// <summary>
        /// Performs validation of the basic header information read from a file by confirming
        /// the expected prefix string, header version numbers and maximum header size.
        /// </summary>
        /// <param name="expectedHeaderPrefix">Text string describing the header prefix expected in this file</param>
        /// <param name="maximumHeaderVersion">Maximum header version, as allowed by the client accessing the file</param>
        /// <returns>True if success</returns>
        public bool IsValid(string expectedHeaderPrefix, UInt32 maximumHeaderVersion)
        {
            // Only the first 31 bytes are compared, matching the 31 bytes the constructor copies.
            byte[] expectedPrefixBuffer = new byte[32];
            StringToByteArray(expectedHeaderPrefix, expectedPrefixBuffer, 32);

            // Validate the correct header prefix
            for (int prefixEndIndex = 0; prefixEndIndex < 31; prefixEndIndex++)
            {
                if (expectedPrefixBuffer[prefixEndIndex] != HeaderPrefix[prefixEndIndex])
                    return false;
            }

            // Validate header version
            if (HeaderVersion <= 0)
                return false;

            // Requires more than 40 bytes, so a header of exactly 40 bytes is rejected.
            if (HeaderSize <= 5 * 8) // Minimum = 5 fields, each 8 bytes wide
                return false;

            // Validate the maximum header version
            if (HeaderVersion > maximumHeaderVersion)
                return false;

            return true;
        }


        /// <summary>
        /// Copies at most maxBufferLength ASCII bytes and zero-fills the rest; longer text is
        /// truncated, and non-ASCII characters become '?'.
        /// </summary>
        public static bool StringToByteArray(string text, byte[] buffer, int maxBufferLength)
        {
            byte[] textBytes = Encoding.ASCII.GetBytes(text);
            // Clearing first means a short string leaves no bytes from an earlier value.
            Array.Clear(buffer, 0, maxBufferLength);
            if (textBytes.Length >= maxBufferLength)
            {
                Array.Copy(textBytes, buffer, maxBufferLength);
            }
            else
            {
                Array.Copy(textBytes, buffer, textBytes.Length);
            }

            return true;
        }
    }
}

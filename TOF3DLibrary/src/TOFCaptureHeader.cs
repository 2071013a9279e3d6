/*
 * Defines the fixed-layout binary header of a capture file. It passes a prefix string, maximum
 * version 1 and a total size of 208 bytes to the base class, then adds the image size, acquisition
 * settings, a capture count and two raw byte blocks. WriteHeader and ReadHeader both handle the
 * base part first and then the same fields in the same order: 128 + 8 bytes of arrays followed by
 * eight 32-bit unsigned values. The two methods must therefore be changed together.
 */
using System.IO;

namespace TOF3DLibrary
{
    public class TOFCaptureHeader : BinaryFileHeader
    {
        public static readonly string FILE_HEADER_PREFIX = "*****Banner 3D Data Package*****";
        public static readonly uint FILE_HEADER_MAX_VERSION = 1;
        public static readonly uint FILE_HEADER_SIZE = 176 + 16 + 16;
    
        public uint     ImageWidth;
        public uint     ImageHeight;
        public uint     IntegrationTimeUsec;
        public uint     DistanceUnits;
        public uint     TargetDistance;
        public uint     TargetGrayPercentage;
        public uint     IlluminationPowerPercent;
        public uint     TotalCaptures;
        /// <summary>
        /// These lengths fix the file layout, because the arrays are written whole and read back by
        /// length. Resizing either one shifts every field after it.
        /// </summary>
        public byte[]   DataSourceInfo = new byte[128];
        public byte[]   DataPackageIndexes = new byte[8];

        public TOFCaptureHeader() : base(FILE_HEADER_PREFIX, FILE_HEADER_MAX_VERSION, FILE_HEADER_SIZE) { }

        public void SetDataSourceInfo(string dataSourceInfoText)
        {
            // Hands the string, the target array and its 128-byte limit to the base-class
            // conversion helper.
            StringToByteArray(dataSourceInfoText, DataSourceInfo, 128);
        }

        public bool WriteHeader(System.IO.BinaryWriter writer)
        {
            // Returns false as soon as the base part fails, before any field of this class is
            // written.
            if (!this.WriteBaseHeader(writer))
                return (false);

            writer.Write(DataSourceInfo);
            writer.Write(DataPackageIndexes);
            writer.Write(ImageWidth);
            writer.Write(ImageHeight);
            writer.Write(IntegrationTimeUsec);
            writer.Write(DistanceUnits);
            writer.Write(TargetDistance);
            writer.Write(TargetGrayPercentage);
            writer.Write(IlluminationPowerPercent);
            writer.Write(TotalCaptures);

            return (true);
        }

        public bool ReadHeader(System.IO.BinaryReader reader)
        {
            // Returns false as soon as the base part fails, leaving this class's fields as they
            // were.
            if (!this.ReadBaseHeader(reader))
                return (false);

            // Read fills the preallocated arrays in place rather than replacing them.
            reader.Read(DataSourceInfo, 0, 128);
            reader.Read(DataPackageIndexes, 0, 8);
            ImageWidth = reader.ReadUInt32();
            ImageHeight = reader.ReadUInt32();
            IntegrationTimeUsec = reader.ReadUInt32();
            DistanceUnits = reader.ReadUInt32();
            TargetDistance = reader.ReadUInt32();
            TargetGrayPercentage = reader.ReadUInt32();
            IlluminationPowerPercent = reader.ReadUInt32();
            TotalCaptures = reader.ReadUInt32();

            return (true);
        }
    }
}

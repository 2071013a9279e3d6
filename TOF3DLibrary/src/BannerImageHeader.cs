/*
 * Reads the fixed 1024-byte image header that precedes the image payload in a binary capture, in
 * one of two layouts. LegacyVersion reads a single fixed layout. ReleaseVersion chooses between
 * field layouts by the HeaderVersion it reads early on. Both Parse methods refuse input shorter
 * than BinarySizeBytes and otherwise read fields one after another from the BinaryReader in
 * little-endian order. ReleaseVersion.Parse also computes CRC-32 values over the header and
 * payload for version 23 and later, then leaves the stream at offset 1024. HasDCSFrames then
 * answers whether any payload slot carries one of four type codes.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TOF3DLibrary
{
    /// <summary>
    /// Holds two independent parsers as nested classes; neither one calls the other, so the caller
    /// picks which layout to apply to a buffer.
    /// </summary>
    public class BannerImageHeader
    {
        /// <summary>
        /// Parses the older fixed header layout, in which every field sits at the same offset
        /// regardless of HeaderVersion.
        /// </summary>
        public class LegacyVersion
        {
            /// <summary>
            /// Parse reads this value but applies the same field layout whatever it holds.
            /// </summary>
            public ushort HeaderVersion;
            public ushort HeaderSize;
            public ushort ImageWidth;
            public ushort ImageHeight;
            /// <summary>
            /// PayloadType, PayloadOffset and PayloadSizeBytes are parallel arrays of 16 slots, so
            /// index i in each describes the same payload entry.
            /// </summary>
            public byte[] PayloadType = new byte[16];
            public uint[] PayloadOffset = new uint[16];
            public uint[] PayloadSizeBytes = new uint[16];
            public ushort TotalPayloadEntries;
            public ushort Reserved_0;
            public UInt32 FrameNumber;
            public ushort IntegrationUsec;
            public ushort IlluminationPower;
            public ushort TriggerType;
            /// <summary>
            /// The four legacy temperatures are the raw signed 16-bit readings converted to float
            /// with no scaling, unlike the hundredths scaling in ReleaseVersion.
            /// </summary>
            public float Temperature1;
            public float Temperature2;
            public float Temperature3;
            public float Temperature4;

            public ushort ErrorCode;
            /// <summary>
            /// Receives 56 skipped bytes so that ModulationFrequencyHz is read from byte offset
            /// 232.
            /// </summary>
            public Byte[] Reserved_1 = new Byte[56];

            public UInt32 ModulationFrequencyHz;
            /// <summary>
            /// Parse overwrites whatever the header carried here, so after a successful Parse this
            /// is always 4.0.
            /// </summary>
            public float FocalLengthMM;
            public float PixelPitchmm;

            public short CenterXOffsetMM;
            public short CenterYOffsetMM;

            public float PitchOffsetRadians;
            public float RollOffsetRadians;
            public float YawOffsetRadians;

            public float VignetteA;
            public float VignetteB;
            public float VignetteC;

            public uint[] TimerTicks = new uint[8];

            /// <summary>
            /// Absorbs the final 720 bytes. The fields before it add up to 304 bytes (8 size
            /// fields, 16 types, 128 offset and size bytes, and so on), and 304 + 720 gives exactly
            /// 1024.
            /// </summary>
            public Byte[] Reserved_2 = new Byte[720];

            /// <summary>
            /// Fills every field from the reader's current position and returns true, or returns
            /// false without reading when the caller says fewer than 1024 bytes are available.
            /// dataLength is trusted as given and is not checked against the stream.
            /// </summary>
            public bool Parse(BinaryReader binaryReader, int dataLength)
            {
                // On failure no field is touched, so the instance keeps any values from an earlier
                // Parse.
                if (dataLength < BinarySizeBytes)
                {
                    return false;
                }

                HeaderVersion = binaryReader.ReadUInt16();
                HeaderSize = binaryReader.ReadUInt16();
                ImageWidth = binaryReader.ReadUInt16();
                ImageHeight = binaryReader.ReadUInt16();
                // The stream stores all 16 type bytes first, then all 16 offsets, then all 16
                // sizes, not one record per entry, so the three loops must stay in this order.
                for (int i_Type_Reader = 0; i_Type_Reader < 16; i_Type_Reader++)
                {
                    PayloadType[i_Type_Reader] = binaryReader.ReadByte();
                }
                for (int i_Offset_Reader = 0; i_Offset_Reader < 16; i_Offset_Reader++)
                {
                    PayloadOffset[i_Offset_Reader] = binaryReader.ReadUInt32();
                }
                for (int i_Size_Reader = 0; i_Size_Reader < 16; i_Size_Reader++)
                {
                    PayloadSizeBytes[i_Size_Reader] = binaryReader.ReadUInt32();
                }
                TotalPayloadEntries = binaryReader.ReadUInt16();
                Reserved_0 = binaryReader.ReadUInt16();
                FrameNumber = binaryReader.ReadUInt32();
                IntegrationUsec = binaryReader.ReadUInt16();
                IlluminationPower = binaryReader.ReadUInt16();
                TriggerType = binaryReader.ReadUInt16();
                // A raw reading of 2534 becomes 2534.0 here; there is no division.
                Temperature1 = (float)Convert.ToSingle(binaryReader.ReadInt16());
                Temperature2 = (float)Convert.ToSingle(binaryReader.ReadInt16());
                Temperature3 = (float)Convert.ToSingle(binaryReader.ReadInt16());
                Temperature4 = (float)Convert.ToSingle(binaryReader.ReadInt16());
                ErrorCode = binaryReader.ReadUInt16();
                // The byte order is fixed, so this skip must stay exactly 56 bytes or every later
                // field shifts.
                binaryReader.Read(Reserved_1, 0, 56);

                ModulationFrequencyHz = binaryReader.ReadUInt32();

                FocalLengthMM = binaryReader.ReadSingle();
                PixelPitchmm = binaryReader.ReadSingle();

                CenterXOffsetMM = binaryReader.ReadInt16();
                CenterYOffsetMM = binaryReader.ReadInt16();

                PitchOffsetRadians = binaryReader.ReadSingle();
                RollOffsetRadians = binaryReader.ReadSingle();
                YawOffsetRadians = binaryReader.ReadSingle();

                VignetteA = binaryReader.ReadSingle();
                VignetteB = binaryReader.ReadSingle();
                VignetteC = binaryReader.ReadSingle();

                // Reads eight 32-bit tick values, taking 32 bytes and ending at offset 304.
                for (int i_Offset_Reader = 0; i_Offset_Reader < 8; i_Offset_Reader++)
                {
                    TimerTicks[i_Offset_Reader] = binaryReader.ReadUInt32();
                }

                // Consumes the rest of the header, leaving the reader 1024 bytes past where Parse
                // started.
                binaryReader.Read(Reserved_2, 0, 720);

                // Replaces the FocalLengthMM value read a few lines above.
                FocalLengthMM = 4.0f;

                return true;
            }

            /// <summary>
            /// True as soon as any of the 16 type slots holds 50, 51, 52 or 53, and false when none
            /// does.
            /// </summary>
            public bool HasDCSFrames
            {
                get
                {
                    // All 16 slots are scanned whatever TotalPayloadEntries says, so a stale
                    // nonzero byte in an unused slot counts too.
                    for (int i_PayloadTypeTester = 0; i_PayloadTypeTester < 16; i_PayloadTypeTester++)
                    {
                        if (PayloadType[i_PayloadTypeTester] == 50)
                        {
                            return true;
                        }
                        if (PayloadType[i_PayloadTypeTester] == 51)
                        {
                            return true;
                        }
                        if (PayloadType[i_PayloadTypeTester] == 52)
                        {
                            return true;
                        }
                        if (PayloadType[i_PayloadTypeTester] == 53)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// Fixed header length, used both as Parse's minimum input size and as the number of
            /// bytes Parse consumes.
            /// </summary>
            public int BinarySizeBytes
            {
                get { return 1024; }
            }
        }

        /// <summary>
        /// Parses the versioned header layout. Every version branch in Parse consumes the same
        /// number of bytes as its alternatives, so the total is 1024 for every HeaderVersion.
        /// </summary>
        public class ReleaseVersion
        {
            public static readonly string HEADER_PREFIX_3DTOF_ALPHA_IMAGE_EXPORT = "BANNER:VP007: IMG.EXP";
            /// <summary>
            /// Width in bytes of the Prefix field read first by Parse.
            /// </summary>
            public static readonly int STANDARD_BLOCK_HEADER_MAX_PREFIX_LENGTH = 24;
            /// <summary>
            /// Width used for VendorID, ModelID and SerialNumber when HeaderVersion is below 16,
            /// giving 192 bytes for the three, the same total as the newer 64+64+32+32 split.
            /// </summary>
            public static readonly int DESCRIPTION_MAX_LENGTH_LEGACY = 64;
            public static readonly int VENDOR_ID_MAX_LENGTH = 64;
            public static readonly int MODEL_ID_MAX_LENGTH = 64;
            public static readonly int SERIAL_NUMBER_MAX_LENGTH = 32;
            public static readonly int DEVICE_UNIQUE_ID_MAX_LENGTH = 32;
            public static readonly int SENSOR_NAME_MAX_LENGTH = 32;
            public static readonly int FIRMWARE_VERSION_MAX_LENGTH = 32;
            /// <summary>
            /// Sizes the three payload arrays and bounds the loops that fill and scan them.
            /// </summary>
            public static readonly int PAYLOAD_ENTRIES_MAX = 16;

            /// <summary>
            /// Holds the first 24 bytes decoded as text, with NUL characters trimmed from both
            /// ends.
            /// </summary>
            public string Prefix=""; //24
            /// <summary>
            /// Drives every layout branch in Parse. Fields that a given version does not carry keep
            /// whatever value they already held, except the few that Parse sets to zero explicitly.
            /// </summary>
            public ushort HeaderVersion;
            public ushort HeaderSize;
            /// <summary>
            /// Text fields are decoded from fixed-width byte slots; shorter values are NUL-padded
            /// in the stream and come out trimmed.
            /// </summary>
            public string VendorID = "";
            public string ModelID = "";
            public string SerialNumber = "";
            public string DeviceUniqueID = "";
            public string FirmwareVersion = ""; //32

            public UInt32 BootCount;
            public UInt32 UpTimeMsec;
            public UInt32 FrameNumber;
            public ushort FrameStatus;      // 1 for success, any other value = snap error.
            public ushort SnapRetries;      // Snapping was restarted this number of times.

            public ushort IntegrationUsec;
            public ushort IlluminationPower;
            public UInt32 ModulationFrequencyHz;
            public ushort TriggerType;      // 0=None, 1=HW Rising Edge, 2=Immediate, 3=SW later.
            public ushort ImageWidth;
            public ushort ImageHeight;

            public ushort FOVLeft;
            public ushort FOVTop;
            public ushort FOVRight;
            public ushort FOVBottom;

            public ushort FlippedHorizontal; // not used; 0
            public ushort FlippedVertical;   // not used; 0

            public ushort TotalPayloadEntries;      // Number of DSC images in result.

            /// <summary>
            /// Parallel arrays: index i in each describes the same payload slot, and the stream
            /// stores all types, then all offsets, then all sizes.
            /// </summary>
            public byte[] PayloadTypes = new byte[PAYLOAD_ENTRIES_MAX];
            public UInt32[] PayloadOffsets = new uint[PAYLOAD_ENTRIES_MAX];
            public UInt32[] PayloadSizeBytes = new uint[PAYLOAD_ENTRIES_MAX];

            public UInt32 MissedTriggersNumber;      // Number of triggers missed. 0

            #region Version4Parameters
            //Version 4 Parameters Added
            public ushort GainMode; //version4 added
            public ushort DCSMode;
            public short PhaseShiftDegrees;
            public ushort DutyCyclePercent;
            public ushort PreHeatUsec;
            public ushort PreMixUsec;
            public ushort LowerThreshold;
            public ushort UpperThreshold;
            /// <summary>
            /// Scratch space sized to the largest skip of the version 4+ block, which is 28 bytes
            /// when HeaderVersion is below 4.
            /// </summary>
            public Byte[] Reserved_1 = new Byte[28];
            #endregion

            #region version 11 reserved_1 parameters
            //Version 8 added 2 int16 values, version 11 added 2 int16 values and removed 12 byte reserved_1 array.
            public short FOVShiftX; // Use GetParam(FieldOfView_FOVShiftX)
            public short FOVShiftY; // Use GetParam(FieldOfView_FOVShiftY)
            #endregion

            #region version 12 reserved_1 parameters
            //Version 12 added 2 more int16, subtracting it from the reserved_1.
            public short FocusMTF; // Edge Contrast;                 Use GetParam(Focus_MTF_Value)
            public short FocusContrast; //Step Height;                 Use GetParam(Focus_Contrast_Value)
            #endregion

            #region version 13 reserved_1 parameters
            //Version 13 added V3F
            public short Discrete1OutputMode; // Use GetParam(Out1_Discrete_Mode), replaces reserved_end
            public short Discrete2OutputMode; // Use GetParam(Out2_Discrete_Mode)
            #endregion

            #region Version19Parameters
            /// <summary>
            /// Read at offset 472 in every version, because the block before it is always 28 bytes.
            /// </summary>
            public uint SaturatedPixelCount;

            public short MinimumValidAmplitude;
            public short MaximumValidAmplitude;
            public short MinimumValidDistanceMM;
            public short MaximumValidDistanceMM;
            public short MinimumValidXMM;
            public short MaximumValidXMM;
            public short MinimumValidYMM;
            public short MaximumValidYMM;
            public short MinimumValidZMM;
            public short MaximumValidZMM;

            /// <summary>
            /// Read only for HeaderVersion 13 and later; older headers leave these counts
            /// unchanged.
            /// </summary>
            public uint DarkPixelCount;
            public uint InvalidPixelCount;

            /// <summary>
            /// Receives skipped bytes from the 128-byte block; 84, 120 or all 128 bytes land here
            /// depending on version.
            /// </summary>
            public Byte[] Reserved_2 = new Byte[128];

            /// <summary>
            /// Set from a 16-bit value in version 19+ headers: any nonzero value gives true.
            /// </summary>
            public bool DatumsActive;
            public ushort DatumsInUse;
            public Byte[] DatumStates = new Byte[16];
            public Byte[] DatumReserved = new Byte[16];
            #endregion

            #region ToF420V2 Parameters
            /// <summary>
            /// Read at offset 624 in every version.
            /// </summary>
            public float FocalLengthMM;
            public float PixelPitchXMM;
            public float PixelPitchYMM;
            #endregion

            #region version 14 Pointcloud angles
            //Version 14 Added Pointcloud pitch, roll, and yaw.
            public float PointCloudPitchAngleDegrees = 0.0f;// use GetParam(PointCloudProcessing_PitchAngleDegrees)
            public float PointCloudRollAngleDegrees = 0.0f;// use GetParam(PointCloudProcessing_RollAngleDegrees)
            public float PointCloudYawAngleDegrees = 0.0f;// use GetParam(PointCloudProcessing_YawAngleDegrees)
            /// <summary>
            /// Receives 20 skipped bytes in version 14+ headers or 32 in older ones, keeping the
            /// block at 32 bytes.
            /// </summary>
            public Byte[] Reserved_3 = new Byte[32];
            #endregion

            #region ToF420V2 Temperature, Timer & LaserSafetyIRQ Staticstic Parameters
            /// <summary>
            /// Temperatures are stored as signed hundredths and divided by 100 during Parse.
            /// </summary>
            public float Temperature1;
            public float Temperature2;
            public float Temperature3;
            public float Temperature4;
            public float Temperature5;
            public float Temperature6;
            public float Temperature7;
            public float Temperature8;
            public UInt32 TimerFrequencyHZ;
            /// <summary>
            /// Sixteen 32-bit tick values follow TimerFrequencyHZ, occupying offsets 688 to 751.
            /// </summary>
            public UInt32[] TimerTicks = new uint[16];

            // Statistics regarding laser safety protection
            public UInt32 LaserSafetyIRQTimerTicksArmed;  // Ticks on timer when safety function first armed; 0 if never.
            public UInt32 LaserSafetyIRQTimerTicksDetected; // Ticks on the timer when detection took place.
            public UInt32 LaserSafetyIRQTotalDetections;    // Number of times laser safety interlock has triggered.

            /// <summary>
            /// Read only for HeaderVersion 20 and later.
            /// </summary>
            public UInt32 TotalEthernetLinks;
            public Byte[] Reserved_4 = new Byte[32];
            #endregion

            #region Distance flipping on head.
            /// <summary>
            /// Read in every version at offset 784; for headers older than 4, Parse also copies it
            /// into PhaseShiftDegrees.
            /// </summary>
            public short PhaseShiftDegrees2;
            public short DistanceOffsetMM;
            public short DistanceNearMM;
            public short CenterXOffsetMM;
            public short CenterYOffsetMM;
            public Byte[] Reserved_5 = new Byte[2];

            public float PitchOffsetRadians;
            public float RollOffsetRadians;
            public float YawOffsetRadians;

            public float VignetteA;
            public float VignetteB;
            public float VignetteC;
            #endregion

            /// <summary>
            /// Shared scratch buffer for discarded tail bytes. Several branches read into it from
            /// index 0, so its contents reflect only the last skip made.
            /// </summary>
            public byte[] Reserved_End = new byte[500];

            //Version 3 & earlier
            public float TempCompOffsetMM;
            /// <summary>
            /// Receives 44 or 48 skipped bytes, depending on whether TempCompOffsetMM occupies the
            /// first 4 bytes of this 48-byte block.
            /// </summary>
            public Byte[] Reserved_6 = new Byte[48];

            //Version 5 & later
            public uint BinFillInputChangeCount;
            /// <summary>
            /// Read for every HeaderVersion from 3 up, together with the six coordinate parameters
            /// and the two warning values.
            /// </summary>
            public short BinFillInputEnabled;
            public short BinFillCoordinateParam1;
            public short BinFillCoordinateParam2;
            public short BinFillCoordinateParam3;
            public short BinFillCoordinateParam4;
            public short BinFillCoordinateParam5;
            public short BinFillCoordinateParam6;
            public short BinFillInputWarningFillPercent;
            public short BinFillInputWarningPeakHeight;
            public short BinFillInputFillPercentWarningDrivesDiscrete; //Version 9 Backwards Compatibility Use Only
            public short BinFillInputPeakHeightWarningDrivesDiscrete; //Version 9 Backwards Compatibility Use Only
            public short BinFillInputDiscrete1OutputSetup; //Version 10+
            public short BinFillInputDiscrete2OutputSetup; //Version 15+
            /// <summary>
            /// Read only in the version 8+ branch, as the 2 bytes that follow the discrete setup
            /// slots.
            /// </summary>
            public short BinFillInputAlignmentTo4Bytes;
            public Byte[] Reserved_7 = new Byte[16];

            //Version 5 & later
            public short BinFillResultStatus;
            /// <summary>
            /// Read for versions 18 and up; Parse sets it to zero for versions 3 to 17, and version
            /// 2 and below leave it untouched.
            /// </summary>
            public short BinFillResultUneveness; // Version 21 only.
            public short BinFillResultFillPercent;
            public short BinFillResultPeakHeight;
            public short BinFillResultItemsCounted;
            public short BinFillResultFillPercentWarningExceeded; //Version 9 Backwards Compatibility Use Only
            public short BinFillResultPeakHeightWarningExceeded; //Version 9 Backwards Compatibility Use Only
            public short BinFillResultDiscrete1OutputState; //Version 10+
            public short BinFillResultDiscrete1PFMFrequencyHz; //Version 10+
            public short BinFillResultDiscrete2OutputState; //Version 16+
            public short BinFillResultDiscrete2PFMFrequencyHz; //Version 16+
            public short BinFillResultFillPercent2; //Version 16+
            /// <summary>
            /// Read only for HeaderVersion 22 and later; older headers leave it unchanged.
            /// </summary>
            public float BinFillResultVolumeMetersCubed;//Version 22+
            public float BinFillResultSurfaceAreaMetersSquared;//Version 23+
            //Reserved_End[0:3]
            public UInt32 TeachLocateCount;//Version 23+
            //Reserved_End[4:11]
            public short TeachLocateDimStatus; //Version 21+
            public short TeachLocateDimCommandID; //Version 21+
            /// <summary>
            /// Filled in order for version 21+ headers: eight 16-bit results, then three floats, 28
            /// bytes in all.
            /// </summary>
            public short[] TeachLocateDimInt16Results = new short[8]; //Version 21+
            public float[] TeachLocateDimFloatResults = new float[3]; //Version 21+

            /// <summary>
            /// Read from a 32-byte slot in version 16+ headers; older ones leave it unchanged.
            /// </summary>
            public string SensorName =""; //Version 18+
            public Byte[] Reserved_8 = new Byte[16];
            //Version 14,15
            //Reserved_End[0:15] for version 15

            //Version 17
            //Reserved_End[46:49f]
            //Version 20
            //Reserved_End[42:49]
            //Version 21
            //Reserved[46:49]

            //Version Less than 22:
            //Reserved_End[480:499]
            //Version 22:
            //Reserved_End[480:481]

            //Version 23
            //Reserved_End[480:491]
            public UInt32 CRCExpectedHeaderOnly;//Version 23+
            /// <summary>
            /// Computed by Parse for version 23+ headers and set to zero otherwise. Parse only
            /// computes it; nothing in Parse compares it with CRCExpectedHeaderOnly.
            /// </summary>
            public UInt32 CRCDetectedHeaderOnly;
            //Reserved_End[496:498]
            public UInt32 CRCExpectedHeaderAndData;//Version 23+
            /// <summary>
            /// Computed by Parse for version 23+ headers and set to zero otherwise, in the same way
            /// as the header-only value.
            /// </summary>
            public UInt32 CRCDetectedHeaderAndData;
            //Reserved_End[500:]

            private byte[] _ParseStringBuffer = new byte[500];
            /// <summary>
            /// Holds the single NUL character that ReadString trims.
            /// </summary>
            private char[] _ParseTrimChars = new char[1];

            /// <summary>
            /// Reads exactly readLength bytes, decodes them as UTF-8 and strips NUL characters from
            /// both ends, so "ABC" followed by two NULs gives "ABC". Interior NULs stay. readLength
            /// must not exceed the 500-byte shared buffer, and because the buffer belongs to the
            /// instance, Parse calls on one instance must not overlap.
            /// </summary>
            private string ReadString(BinaryReader reader, int readLength)
            {
                // Decoding uses the requested length rather than the count this call returns, so
                // bytes left in the buffer from an earlier call can show up in the result.
                reader.Read(_ParseStringBuffer, 0, readLength);
                // ASCIIEncoding.UTF8 is the standard UTF-8 encoding reached through the derived
                // class, so multibyte sequences are decoded as UTF-8.
                string temp = ASCIIEncoding.UTF8.GetString(_ParseStringBuffer, 0, readLength);

                _ParseTrimChars[0] = (char)0;

                // An empty string is returned as it is.
                if (temp.Length > 0)
                {
                    return temp.Trim(_ParseTrimChars);
                }

                return temp;
            }


            /// <summary>
            /// Reads a complete 1024-byte header starting at the reader's position, choosing field
            /// layouts by HeaderVersion, and returns true. It returns false without reading
            /// anything when dataLength is below 1024. For version 23+ it also computes CRCs by
            /// seeking, which requires a seekable stream whose header starts at offset 0.
            /// </summary>
            public bool Parse(BinaryReader binaryReader, int dataLength)
            {
                // dataLength is the caller's figure; the stream's own length is not checked.
                if (dataLength < BinarySizeBytes)
                {
                    return false;
                }

                // Prefix, HeaderVersion and HeaderSize come first so that the version is known
                // before any branch.
                Prefix = ReadString(binaryReader, STANDARD_BLOCK_HEADER_MAX_PREFIX_LENGTH);
                HeaderVersion = binaryReader.ReadUInt16();
                HeaderSize = binaryReader.ReadUInt16();

                // Both branches read 192 bytes in total, so FirmwareVersion starts at offset 220
                // either way.
                if (HeaderVersion >= 16)
                {
                    VendorID = ReadString(binaryReader, VENDOR_ID_MAX_LENGTH);
                    ModelID = ReadString(binaryReader, MODEL_ID_MAX_LENGTH);
                    SerialNumber = ReadString(binaryReader, SERIAL_NUMBER_MAX_LENGTH);
                    DeviceUniqueID = ReadString(binaryReader, DEVICE_UNIQUE_ID_MAX_LENGTH);
                }
                else
                {
                    VendorID = ReadString(binaryReader, DESCRIPTION_MAX_LENGTH_LEGACY);
                    ModelID = ReadString(binaryReader, DESCRIPTION_MAX_LENGTH_LEGACY);
                    SerialNumber = ReadString(binaryReader, DESCRIPTION_MAX_LENGTH_LEGACY);
                    // Older headers have no separate unique-ID slot, so it mirrors the serial
                    // number.
                    DeviceUniqueID = SerialNumber;
                }
                
                FirmwareVersion = ReadString(binaryReader, FIRMWARE_VERSION_MAX_LENGTH);
                BootCount = binaryReader.ReadUInt32();
                UpTimeMsec = binaryReader.ReadUInt32();
         			FrameNumber = binaryReader.ReadUInt32();
                FrameStatus = binaryReader.ReadUInt16();
                SnapRetries = binaryReader.ReadUInt16();               
                IntegrationUsec = binaryReader.ReadUInt16();
                IlluminationPower = binaryReader.ReadUInt16();
                ModulationFrequencyHz = binaryReader.ReadUInt32();
                TriggerType = binaryReader.ReadUInt16();
                ImageWidth = binaryReader.ReadUInt16();
                ImageHeight = binaryReader.ReadUInt16();

                FOVLeft = binaryReader.ReadUInt16();
                FOVTop = binaryReader.ReadUInt16();
                FOVRight = binaryReader.ReadUInt16();
                FOVBottom = binaryReader.ReadUInt16();

                FlippedHorizontal = binaryReader.ReadUInt16();
                FlippedVertical = binaryReader.ReadUInt16();             

                TotalPayloadEntries = binaryReader.ReadUInt16();

                // The three payload loops cover offsets 296 to 439, with MissedTriggersNumber at
                // 440.
                for (int i_Type_Reader = 0; i_Type_Reader < PAYLOAD_ENTRIES_MAX; i_Type_Reader++)
                {
                    PayloadTypes[i_Type_Reader] = binaryReader.ReadByte();
                }
                for (int i_Offset_Reader = 0; i_Offset_Reader < PAYLOAD_ENTRIES_MAX; i_Offset_Reader++)
                {
                    PayloadOffsets[i_Offset_Reader] = binaryReader.ReadUInt32();
                }
                for (int i_Size_Reader = 0; i_Size_Reader < PAYLOAD_ENTRIES_MAX; i_Size_Reader++)
                {
                    PayloadSizeBytes[i_Size_Reader] = binaryReader.ReadUInt32();
                }
                MissedTriggersNumber = binaryReader.ReadUInt32();
                // Each path through this nested block consumes exactly 28 bytes. Version 13 reads
                // eight 16-bit values plus three pairs; version 12 reads two pairs plus a 4-byte
                // skip; version 11 reads one pair plus an 8-byte skip; versions 4 to 10 read the
                // eight values plus a 12-byte skip; older headers skip all 28.
                if (HeaderVersion >= 4)
                {
                    GainMode = binaryReader.ReadUInt16();
                    DCSMode = binaryReader.ReadUInt16();
                    PhaseShiftDegrees = binaryReader.ReadInt16();
                    DutyCyclePercent = binaryReader.ReadUInt16();
                    PreHeatUsec = binaryReader.ReadUInt16();
                    PreMixUsec = binaryReader.ReadUInt16();
                    LowerThreshold = binaryReader.ReadUInt16();
                    UpperThreshold = binaryReader.ReadUInt16();
                    if (HeaderVersion >= 11)
                    {
                        FOVShiftX = binaryReader.ReadInt16();
                        FOVShiftY = binaryReader.ReadInt16();
                        if (HeaderVersion >= 12)
                        {
                            FocusMTF = binaryReader.ReadInt16();
                            FocusContrast = binaryReader.ReadInt16();
                            if (HeaderVersion >= 13)
                            {
                                Discrete1OutputMode = binaryReader.ReadInt16();
                                Discrete2OutputMode = binaryReader.ReadInt16();
                            }
                            else
                            {
                                binaryReader.Read(Reserved_1, 0, 4);
                            }                            
                        }
                        else
                        {
                            binaryReader.Read(Reserved_1, 0, 8);
                        }
                    }
                    else
                    {
                        binaryReader.Read(Reserved_1, 0, 12);
                    }
                }
                else
                {
                    binaryReader.Read(Reserved_1, 0, 28);
                }

                // Every version reaches this point at offset 472.
                SaturatedPixelCount = binaryReader.ReadUInt32();

                MinimumValidAmplitude = binaryReader.ReadInt16();
                MaximumValidAmplitude = binaryReader.ReadInt16();
                MinimumValidDistanceMM = binaryReader.ReadInt16();
                MaximumValidDistanceMM = binaryReader.ReadInt16();
                MinimumValidXMM = binaryReader.ReadInt16();
                MaximumValidXMM = binaryReader.ReadInt16();
                MinimumValidYMM = binaryReader.ReadInt16();
                MaximumValidYMM = binaryReader.ReadInt16();
                MinimumValidZMM = binaryReader.ReadInt16();
                MaximumValidZMM = binaryReader.ReadInt16();

                // Each branch consumes 128 bytes. For version 19+ that is 4+4+84+2+2+16+16.
                if (HeaderVersion >= 19)
                {
                    DarkPixelCount = binaryReader.ReadUInt32();
                    InvalidPixelCount = binaryReader.ReadUInt32();

                    binaryReader.Read(Reserved_2, 0, 84);
                    // Any nonzero 16-bit value counts as active.
                    DatumsActive = binaryReader.ReadUInt16() > 0 ? true : false;
                    DatumsInUse = binaryReader.ReadUInt16();
                    binaryReader.Read(DatumStates, 0, 16);
                    binaryReader.Read(DatumReserved, 0, 16);
                }
                else if (HeaderVersion >= 13)
                {
                    DarkPixelCount = binaryReader.ReadUInt32();
                    InvalidPixelCount = binaryReader.ReadUInt32();

                    binaryReader.Read(Reserved_2, 0, 120);
                }
                else
                {
                    binaryReader.Read(Reserved_2, 0, 128);  
                }

                
                // Reached at offset 624 in every version.
                FocalLengthMM = (float)binaryReader.ReadSingle();
                PixelPitchXMM = (float)binaryReader.ReadSingle();
                PixelPitchYMM = (float)binaryReader.ReadSingle();  

                // Three angles (12 bytes) plus a 20-byte skip, or a 32-byte skip, keeps this block
                // at 32 bytes.
                if (HeaderVersion >= 14)
                {
                    PointCloudPitchAngleDegrees = binaryReader.ReadSingle();
                    PointCloudRollAngleDegrees = binaryReader.ReadSingle();
                    PointCloudYawAngleDegrees = binaryReader.ReadSingle();

                    binaryReader.Read(Reserved_3, 0, 20);
                }
                else
                {                    
                    binaryReader.Read(Reserved_3, 0, 32);
                }                

                // The division is done in double before narrowing to float: a raw value of 2534
                // becomes 25.34, and -150 becomes -1.5.
                Temperature1 = (float)Convert.ToSingle(binaryReader.ReadInt16() / 100.0);
                Temperature2 = (float)Convert.ToSingle(binaryReader.ReadInt16() / 100.0);
                Temperature3 = (float)Convert.ToSingle(binaryReader.ReadInt16() / 100.0);
                Temperature4 = (float)Convert.ToSingle(binaryReader.ReadInt16() / 100.0);
                Temperature5 = (float)Convert.ToSingle(binaryReader.ReadInt16() / 100.0);
                Temperature6 = (float)Convert.ToSingle(binaryReader.ReadInt16() / 100.0);
                Temperature7 = (float)Convert.ToSingle(binaryReader.ReadInt16() / 100.0);
                Temperature8 = (float)Convert.ToSingle(binaryReader.ReadInt16() / 100.0);

                // Offset 684: the 4-byte frequency, then 64 bytes of ticks, ending at 752.
                TimerFrequencyHZ = binaryReader.ReadUInt32();
                for (int i_Timer_Ticks = 0; i_Timer_Ticks < 16; i_Timer_Ticks++)
                {
                    TimerTicks[i_Timer_Ticks] = binaryReader.ReadUInt32();
                }

                // Each path consumes 32 bytes: 12 bytes of laser statistics plus 20 more (either
                // the link count and a 16-byte skip, or a 20-byte skip), or a single 32-byte skip
                // for versions before 7.
                if (HeaderVersion >= 7)
                {
                    LaserSafetyIRQTimerTicksArmed = binaryReader.ReadUInt32();
                    LaserSafetyIRQTimerTicksDetected = binaryReader.ReadUInt32();
                    LaserSafetyIRQTotalDetections = binaryReader.ReadUInt32();

                    if (HeaderVersion >= 20)
                    {
                        TotalEthernetLinks = binaryReader.ReadUInt32();
                        binaryReader.Read(Reserved_4, 0, 16);
                    }
                    else
                    {
                        binaryReader.Read(Reserved_4, 0, 20);
                    }
                }
                else
                {
                    binaryReader.Read(Reserved_4, 0, 32);
                }

                // The second phase shift slot is kept separate from the PhaseShiftDegrees value
                // read in the version 4 block; headers older than version 4 carry it only here.
                PhaseShiftDegrees2 = binaryReader.ReadInt16();
                if (HeaderVersion < 4)
                {
                    PhaseShiftDegrees = PhaseShiftDegrees2;
                }

                // Offsets 786 to 793, followed by the 2-byte skip into Reserved_5.
                DistanceOffsetMM = binaryReader.ReadInt16();
                DistanceNearMM = binaryReader.ReadInt16();
                CenterXOffsetMM = binaryReader.ReadInt16();
                CenterYOffsetMM = binaryReader.ReadInt16();

                binaryReader.Read(Reserved_5, 0, 2);

                PitchOffsetRadians = binaryReader.ReadSingle();
                RollOffsetRadians = binaryReader.ReadSingle();
                YawOffsetRadians = binaryReader.ReadSingle();

                VignetteA = binaryReader.ReadSingle();
                VignetteB = binaryReader.ReadSingle();
                VignetteC = binaryReader.ReadSingle();

                // At this point 820 bytes have been read; for version 2 and below, the remaining
                // 204 bytes are skipped and every later field is left unchanged.
                if (HeaderVersion <= 2)
                {
                    binaryReader.Read(Reserved_End, 0, 204);
                }

                // From version 3 on, the tail is read as a 48-byte block (868), a 32-byte bin-fill
                // input block (900), a results block, then a version-dependent remainder, which
                // always totals 1024.
                if (HeaderVersion >= 3)
                {
                    // TempCompOffsetMM occupies the first 4 bytes only from version 17; before
                    // that all 48 bytes are skipped.
                    if (HeaderVersion >= 17)
                    {
                        TempCompOffsetMM = binaryReader.ReadSingle();
                        binaryReader.Read(Reserved_6, 0, 44);
                    }
                    else
                    {
                        binaryReader.Read(Reserved_6, 0, 48);
                    }

                    // Every branch below consumes 32 bytes: version 8+ reads 4+18+4+2 then skips
                    // 4; versions 6 and 7 read 4+18+2 then skip 8; version 5 reads 2+18 then skips
                    // 12; versions 3 and 4 read 18 then skip 14.
                    if (HeaderVersion >= 8)
                    {
                        BinFillInputChangeCount = binaryReader.ReadUInt32();
                        BinFillInputEnabled = binaryReader.ReadInt16();
                        BinFillCoordinateParam1 = binaryReader.ReadInt16();
                        BinFillCoordinateParam2 = binaryReader.ReadInt16();
                        BinFillCoordinateParam3 = binaryReader.ReadInt16();
                        BinFillCoordinateParam4 = binaryReader.ReadInt16();
                        BinFillCoordinateParam5 = binaryReader.ReadInt16();
                        BinFillCoordinateParam6 = binaryReader.ReadInt16();
                        BinFillInputWarningFillPercent = binaryReader.ReadInt16();
                        BinFillInputWarningPeakHeight = binaryReader.ReadInt16();
                        if (HeaderVersion >= 10)
                        {
                            BinFillInputDiscrete1OutputSetup = binaryReader.ReadInt16();
                            if (HeaderVersion >= 15)
                            {
                                BinFillInputDiscrete2OutputSetup = binaryReader.ReadInt16();
                            }
                            else
                            {
                                // Before version 15 this slot exists but is not mapped, so the
                                // value is cleared and the 2 bytes are read and discarded.
                                BinFillInputDiscrete2OutputSetup = 0;
                                binaryReader.ReadInt16();
                            }
                        }
                        else
                        {
                            // Versions 8 and 9 store the two warning-drives-discrete values in the
                            // slots that later versions use for the discrete setups.
                            BinFillInputFillPercentWarningDrivesDiscrete = binaryReader.ReadInt16();
                            BinFillInputPeakHeightWarningDrivesDiscrete = binaryReader.ReadInt16();
                        }
                        BinFillInputAlignmentTo4Bytes = binaryReader.ReadInt16();
                        binaryReader.Read(Reserved_7, 0, 4);
                    }
                    else if (HeaderVersion >= 6)
                    {
                        BinFillInputChangeCount = binaryReader.ReadUInt32();
                        BinFillInputEnabled = binaryReader.ReadInt16();
                        BinFillCoordinateParam1 = binaryReader.ReadInt16();
                        BinFillCoordinateParam2 = binaryReader.ReadInt16();
                        BinFillCoordinateParam3 = binaryReader.ReadInt16();
                        BinFillCoordinateParam4 = binaryReader.ReadInt16();
                        BinFillCoordinateParam5 = binaryReader.ReadInt16();
                        BinFillCoordinateParam6 = binaryReader.ReadInt16();
                        BinFillInputWarningFillPercent = binaryReader.ReadInt16();
                        BinFillInputWarningPeakHeight = binaryReader.ReadInt16();
                        binaryReader.ReadInt16();
                        binaryReader.Read(Reserved_7, 0, 8);
                    }
                    else if (HeaderVersion == 5)
                    {
                        // Version 5 stores the change count in 16 bits, not the 32 bits used from
                        // version 6, which is why its trailing skip is 2 bytes longer.
                        BinFillInputChangeCount = binaryReader.ReadUInt16();
                        BinFillInputEnabled = binaryReader.ReadInt16();
                        BinFillCoordinateParam1 = binaryReader.ReadInt16();
                        BinFillCoordinateParam2 = binaryReader.ReadInt16();
                        BinFillCoordinateParam3 = binaryReader.ReadInt16();
                        BinFillCoordinateParam4 = binaryReader.ReadInt16();
                        BinFillCoordinateParam5 = binaryReader.ReadInt16();
                        BinFillCoordinateParam6 = binaryReader.ReadInt16();
                        BinFillInputWarningFillPercent = binaryReader.ReadInt16();
                        BinFillInputWarningPeakHeight = binaryReader.ReadInt16();
                        binaryReader.Read(Reserved_7, 0, 12);
                    }
                    else
                    {
                        // Versions 3 and 4 have no change-count field, so it is zeroed rather than
                        // left stale.
                        BinFillInputChangeCount = 0;  
                        BinFillInputEnabled = binaryReader.ReadInt16();
                        BinFillCoordinateParam1 = binaryReader.ReadInt16();
                        BinFillCoordinateParam2 = binaryReader.ReadInt16();
                        BinFillCoordinateParam3 = binaryReader.ReadInt16();
                        BinFillCoordinateParam4 = binaryReader.ReadInt16();
                        BinFillCoordinateParam5 = binaryReader.ReadInt16();
                        BinFillCoordinateParam6 = binaryReader.ReadInt16();
                        BinFillInputWarningFillPercent = binaryReader.ReadInt16();
                        BinFillInputWarningPeakHeight = binaryReader.ReadInt16();
                        binaryReader.Read(Reserved_7, 0, 14);
                    }

                    // Version 16+ uses 22 bytes here (16+6); every earlier version from 3 uses 24,
                    // and the tail branches below make up the difference so that each version
                    // still ends at 1024.
                    if (HeaderVersion >= 10)
                    {
                        BinFillResultStatus = binaryReader.ReadInt16();
                        BinFillResultFillPercent = binaryReader.ReadInt16();
                        BinFillResultPeakHeight = binaryReader.ReadInt16();
                        BinFillResultItemsCounted = binaryReader.ReadInt16();
                        BinFillResultFillPercentWarningExceeded = binaryReader.ReadInt16();
                        BinFillResultPeakHeightWarningExceeded = binaryReader.ReadInt16();
                        BinFillResultDiscrete1OutputState = binaryReader.ReadInt16();
                        BinFillResultDiscrete1PFMFrequencyHz = binaryReader.ReadInt16();
                        if (HeaderVersion >= 16)
                        {
                            BinFillResultDiscrete2OutputState = binaryReader.ReadInt16();
                            BinFillResultDiscrete2PFMFrequencyHz = binaryReader.ReadInt16();
                            BinFillResultFillPercent2 = binaryReader.ReadInt16();
                        }
                        else if (HeaderVersion >= 15)
                        {
                            BinFillResultDiscrete2OutputState = binaryReader.ReadInt16();
                            BinFillResultDiscrete2PFMFrequencyHz = binaryReader.ReadInt16();
                            BinFillResultFillPercent2 = binaryReader.ReadInt16();
                            // Version 15 carries the same three values as 16+ but keeps a 2-byte
                            // pad after them.
                            binaryReader.Read(Reserved_8, 0, 2);
                        }
                        else
                        {
                            binaryReader.Read(Reserved_8, 0, 8);
                        }
                    }
                    else
                    {
                        BinFillResultStatus = binaryReader.ReadInt16();
                        BinFillResultFillPercent = binaryReader.ReadInt16();
                        BinFillResultPeakHeight = binaryReader.ReadInt16();
                        BinFillResultItemsCounted = binaryReader.ReadInt16();
                        binaryReader.Read(Reserved_8, 0, 16);
                    }

                    // The version 21+ tail is 102 bytes: 18 bytes of results, 32 bytes of
                    // dimension results, 32 of sensor name and 20 of CRCs or padding. Added to
                    // 900+22 this ends at 1024.
                    if (HeaderVersion >= 21)
                    {
                        BinFillResultUneveness = binaryReader.ReadInt16();
                        if (HeaderVersion >= 22)
                        {
                            BinFillResultVolumeMetersCubed = (float)binaryReader.ReadSingle();
                            if (HeaderVersion >= 23)
                            {
                                BinFillResultSurfaceAreaMetersSquared = (float)binaryReader.ReadSingle();
                                // For version 23 the surface area ends at offset 932; this skip
                                // and TeachLocateCount fill offsets 932 to 939.
                                binaryReader.Read(Reserved_End, 0, 4); // Reserved_End[0:3]

                                TeachLocateCount = binaryReader.ReadUInt32();
                            }
                            else
                            {
                                binaryReader.Read(Reserved_End, 0, 12); // Reserved_End[0:11]
                            }
                        }
                        else
                        {
                            // Version 21 has a 16-bit slot here that is read and discarded,
                            // followed by 14 skipped bytes, matching the 16 bytes version 22
                            // reads.
                            binaryReader.ReadInt16();
                            binaryReader.Read(Reserved_End, 0, 14); // Reserved_End[480:493]
                        }

                        TeachLocateDimStatus = binaryReader.ReadInt16();
                        TeachLocateDimCommandID = binaryReader.ReadInt16();
                        for (int iIndex = 0; iIndex < 8; iIndex++)
                        {
                            TeachLocateDimInt16Results[iIndex] = binaryReader.ReadInt16();
                        }

                        for (int iIndex = 0; iIndex < 3; iIndex++)
                        {
                            TeachLocateDimFloatResults[iIndex] = (float)binaryReader.ReadSingle();
                        }

                        // For version 21+ the name starts at offset 972 and ends at 1004.
                        SensorName = ReadString(binaryReader, SENSOR_NAME_MAX_LENGTH);

                        // The two expected CRCs land at offsets 1016 and 1020, the last 8 bytes of
                        // the header; older versions skip those 20 bytes.
                        if (HeaderVersion >= 23)
                        {
                            binaryReader.Read(Reserved_End, 0, 12);//Reserved_End[0:11]

                            CRCExpectedHeaderOnly = binaryReader.ReadUInt32();
                            CRCExpectedHeaderAndData = binaryReader.ReadUInt32();
                            //Adding 4 more bytes to the total header size.
                        }
                        else
                        {
                            binaryReader.Read(Reserved_End, 0, 20); //Reserved_End[480:499]
                        }
                    }
                    else if (HeaderVersion >= 18)
                    {
                        // Versions 18 to 20 make up 102 bytes as 2 + 2 discarded + 46 skipped + 32
                        // name + 20 skipped.
                        BinFillResultUneveness = binaryReader.ReadInt16();
                        binaryReader.ReadInt16();
                        binaryReader.Read(Reserved_End, 0, 46); // Reserved_End[0:45]
                        SensorName = ReadString(binaryReader, SENSOR_NAME_MAX_LENGTH);
                        binaryReader.Read(Reserved_End, 0, 20); // Reserved_End[480:499]
                    }
                    else if (HeaderVersion >= 16)
                    {
                        // Versions 16 and 17 use 50 + 32 + 20 bytes; unevenness does not exist
                        // yet, so it is zeroed.
                        binaryReader.Read(Reserved_End, 0, 50); // Reserved_End[0:49]
                        SensorName = ReadString(binaryReader, SENSOR_NAME_MAX_LENGTH);
                        binaryReader.Read(Reserved_End, 0, 20); // Reserved_End[480:499]
                        BinFillResultUneveness = 0;
                    }
                    else
                    {
                        // Versions 3 to 15 have a 24-byte results block, so 100 skipped bytes
                        // bring the total to 1024.
                        binaryReader.Read(Reserved_End, 0, 100); // Reserved_End[400:499]
                        BinFillResultUneveness = 0;
                    }
                }

                //Packing CRCCalculation into the Parsing portion to make it easier to keep consistant.
                CRCDetectedHeaderOnly = 0;
                // Both detected values are cleared first, so headers older than version 23 report
                // zero instead of values left from an earlier Parse.
                CRCDetectedHeaderAndData = 0;

                if (HeaderVersion >= 23)
                {
                    // Assumes every payload entry is a full image of 2 bytes per pixel: 2 entries
                    // at 320 by 240 give 2 * 2 * 76800 = 307200 bytes to include.
                    UInt32 CountTotalPayloadBytes = Convert.ToUInt32(TotalPayloadEntries * (2 * (ImageWidth * ImageHeight)));
                    byte byteHolder;

                    //First we need to just get the Header CRC since that is required for all images
                    binaryReader.BaseStream.Position = 0; //Reset Position back to where the data starts
                    CRCDetectedHeaderOnly = 0xFFFFFFFF; //CRC algorithm starts with all 1s and incrementally changes based on data
                    // Bytes 0 to 1015 cover everything before the two stored CRC fields found at
                    // 1016 and 1020.
                    for (int iHeaderByte = 0; iHeaderByte < 1016; iHeaderByte++) //Skips last 8 bytes that are allocated for the CRC Values
                    {
                        byteHolder = binaryReader.ReadByte();
                        CRCDetectedHeaderOnly = BannerCommandPort.do_CRC_32(CRCDetectedHeaderOnly, byteHolder);
                    }

                    // Skips the 8 bytes of stored CRCs so that the combined CRC continues straight
                    // into the payload.
                    binaryReader.BaseStream.Position = 1024;
                    CRCDetectedHeaderAndData = CRCDetectedHeaderOnly; //Reuses the CRCDetectedHeaderOnly to start the Image CRC
                    // Reads the payload byte by byte, so the stream must hold at least
                    // CountTotalPayloadBytes bytes after the header.
                    for (int iImageByte = 0; iImageByte < CountTotalPayloadBytes; iImageByte++) 
                    {
                        byteHolder = binaryReader.ReadByte();
                        CRCDetectedHeaderAndData = BannerCommandPort.do_CRC_32(CRCDetectedHeaderAndData, byteHolder);
                    }
                    // For every version Parse returns with the reader at offset 1024: here by
                    // seeking, and otherwise because exactly 1024 bytes were read from offset 0.
                    binaryReader.BaseStream.Position = 1024; //Resetting Position back to where the data starts
                }
                

                return true;
            }

            /// <summary>
            /// True on the first of the 16 type slots holding 50, 51, 52 or 53, and false if none
            /// does; slots beyond TotalPayloadEntries are checked too.
            /// </summary>
            public bool HasDCSFrames
            {
                get
                {
                    for (int i_PayloadTypeTester = 0; i_PayloadTypeTester < PAYLOAD_ENTRIES_MAX; i_PayloadTypeTester++)
                    {
                        if (PayloadTypes[i_PayloadTypeTester] == 50)
                        {
                            return true;
                        }
                        if (PayloadTypes[i_PayloadTypeTester] == 51)
                        {
                            return true;
                        }
                        if (PayloadTypes[i_PayloadTypeTester] == 52)
                        {
                            return true;
                        }
                        if (PayloadTypes[i_PayloadTypeTester] == 53)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// Fixed at 1024, the minimum Parse accepts and the number of header bytes every
            /// version branch consumes.
            /// </summary>
            public int BinarySizeBytes
            {
                get { return 1024; }
            }
        }
    }
}

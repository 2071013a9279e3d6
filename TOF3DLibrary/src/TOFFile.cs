/*
 * Reads and writes TOF captures as flat binary files in two layouts. The sequence layout has a
 * versioned base header, a 32-slot package code table, an image count and the serialized sensor
 * and display parameters. The recording layout has a TOFCaptureHeader with an 8-slot table. In
 * both, the header is followed by the captures. Each capture is stored as its packages in table
 * order, and each package is a run of Int16 values with no tag or length, so the code table is the
 * only map of the data. ReadAnyFile peeks at the base header to choose the reader.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;

namespace TOF3DLibrary
{
    /// <summary>
    /// Holds the header state of the sequence layout. Each sequence read or write overwrites
    /// FileHeader, TotalImages and DataPackageIndexes, so one instance reflects the file it handled
    /// last.
    /// </summary>
    public class TOFFile
    {
        /// <summary>
        /// ReadAnyFile checks this prefix and version to recognise a sequence file, and FileHeader
        /// is built with them. WriteSequenceFile asserts in debug builds that the header's version
        /// equals FILE_HEADER_MAX_VERSION.
        /// </summary>
        public static readonly string FILE_HEADER_PREFIX = "********TOF FILE HEADER********";
        public static readonly uint FILE_HEADER_MAX_VERSION = 1;
        /// <summary>
        /// Total header size handed to BinaryFileHeader. It adds a fixed part to the
        /// FILE_HEADER_SIZE values of TOFParameters and DisplayParameters, so it follows whatever
        /// those two report for their serialized size.
        /// </summary>
        public static readonly uint FILE_HEADER_SIZE = 76 + TOFParameters.FILE_HEADER_SIZE + DisplayParameters.FILE_HEADER_SIZE;

        public BinaryFileHeader FileHeader = new BinaryFileHeader(TOFFile.FILE_HEADER_PREFIX, TOFFile.FILE_HEADER_MAX_VERSION, TOFFile.FILE_HEADER_SIZE);
        /// <summary>
        /// Capture count of the sequence file last written or read. In the file it is a UInt32
        /// placed right after the 32-byte code table.
        /// </summary>
        public uint   TotalImages;
        /// <summary>
        /// Package code table for the sequence layout. Each of the 32 slots names one package per
        /// capture, in write order, and 0 marks an empty slot that adds no data.
        /// </summary>
        public byte[] DataPackageIndexes = new byte[32];

        public TOFFile()
        {

        }

        #region Private Functions
        /// <summary>
        /// Casting to UInt16 keeps the same two bytes, so an amplitude of -1 lands in the file as
        /// 0xFFFF. The method always returns true; I/O errors surface as exceptions from
        /// BinaryWriter.
        /// </summary>
        private bool WriteAmplitudesToStream(BinaryWriter fileWriter, Int16[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                fileWriter.Write((UInt16)array[i]);
            }

            return (true);
        }
        /// <summary>
        /// Reads amplitudes back as signed Int16 and clamps negatives to 0, so the -1 stored as
        /// 0xFFFF returns as 0. The array length fixes how many values are consumed, and running
        /// out of data throws EndOfStreamException rather than returning false.
        /// </summary>
        private bool ReadAmplitudesFromStream(BinaryReader fileReader, Int16[] array)
        {
            int thePixel;

            for (int i = 0; i < array.Length; i++)
            {
                thePixel = fileReader.ReadInt16();
                if (thePixel < 0)
                    thePixel = 0;

                // Cannot overflow: thePixel came from an Int16 and can only have been raised to 0.
                array[i] = Convert.ToInt16(thePixel);
            }

            return (true);
        }

        /// <summary>
        /// BinaryWriter stores each Int16 as two little-endian bytes. The method always returns
        /// true; failures appear only as exceptions.
        /// </summary>
        private bool WriteInt16sToStream(BinaryWriter fileWriter, Int16[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                fileWriter.Write(array[i]);
            }

            return (true);
        }

        /// <summary>
        /// Fills the caller's array in place. Its length, set when the capture was initialized,
        /// decides how many values are consumed, so a size that differs from the writer's shifts
        /// every later package in the stream.
        /// </summary>
        private bool ReadInt16sFromStream(BinaryReader fileReader, Int16[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = fileReader.ReadInt16();
            }

            return (true);
        }

        /// <summary>
        /// Rejects a header that promises more captures than the remaining bytes can hold, before
        /// any capture is allocated. It returns true when it cannot judge: on a stream that cannot
        /// seek, or when the size per capture works out to zero or less.
        /// </summary>
        private bool StreamHoldsCaptures(BinaryReader fileReader, TOFParameters sensorParameters, byte[] dataPackageIndexes, UInt32 dataPackageIndexesLength, uint totalCaptures)
        {
            if (!fileReader.BaseStream.CanSeek)
                return (true);

            // Every nonzero slot counts as one package, including codes that the reader's switch
            // would later reject.
            int packageCount = 0;
            for (int i = 0; i < dataPackageIndexesLength; i++)
            {
                if (dataPackageIndexes[i] != 0)
                    packageCount++;
            }

            // Decimal keeps the product from overflowing for large header values. Each package is
            // assumed to be ImageWidth*ImageHeight Int16s; for example, 320x240 with 5 packages
            // gives 320*240*2*5 = 768000 bytes per capture.
            decimal bytesPerCapture = Convert.ToDecimal(sensorParameters.ImageWidth) * Convert.ToDecimal(sensorParameters.ImageHeight) * sizeof(Int16) * packageCount;
            if (bytesPerCapture <= 0)
                return (true);

            // Measured from the current position, so this must run after the header has been
            // consumed.
            decimal remainingBytes = fileReader.BaseStream.Length - fileReader.BaseStream.Position;

            // Decimal division keeps the fraction. With 2000000 bytes left and 768000 per capture,
            // the quotient is about 2.6, so a count of 2 passes and 3 fails. Extra trailing bytes
            // are accepted.
            return (totalCaptures <= remainingBytes / bytesPerCapture);
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Writes the first totalToWrite captures, or all of them if the list is shorter. Each
        /// capture is written as the packages named by the first dataPackageIndexesLength slots. On
        /// an unknown code it stops, sets errorInfo and returns false, and whatever was already
        /// written stays in the stream.
        /// </summary>
        public bool WriteDataSetsToFile(BinaryWriter fileWriter, string captureDescription, byte[] dataPackageIndexes, UInt32 dataPackageIndexesLength, List<TOFCapture> captureList, int totalToWrite, ref string errorInfo)
        {
            int dataPackageIndexesCounter = 0;
            TOFCapture currentCapture = null;

            errorInfo = "OK";

            for (int captureIndex = 0; captureIndex < captureList.Count && captureIndex < totalToWrite; captureIndex++)
            {
                currentCapture = captureList[captureIndex];

                // Reset for every capture so each one is written with the same package sequence.
                // The reader depends on this to find package boundaries, since nothing in the data
                // marks them.
                dataPackageIndexesCounter = 0;
                for (; dataPackageIndexesCounter < dataPackageIndexesLength; dataPackageIndexesCounter++)
                {
                    switch (dataPackageIndexes[dataPackageIndexesCounter])
                    {
                        // Empty slots write nothing, so gaps in the table do not change the
                        // layout.
                        case 0:  // no value
                            break;
                        case TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES:  // Raw Distances
                            if (!WriteInt16sToStream(fileWriter, currentCapture.RawDistancesMM))
                            {
                                errorInfo = "WriteDataSetsToFile: {Raw Radial Distances Failed}";
                                return (false);
                            }
                            break;
                        // Amplitudes go through the UInt16 writer; ReadAmplitudesFromStream is the
                        // matching reader and applies the clamp on the way back.
                        case TOFCapture.DATA_SET_RAW_AMPLITUDES:  // Raw Amplitudes
                            if (!WriteAmplitudesToStream(fileWriter, currentCapture.RawAmplitudes))
                            {
                                errorInfo = "WriteDataSetsToFile: {Raw Amplitudes Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_DCS_0: // DCS0
                            if (!WriteInt16sToStream(fileWriter, currentCapture.DCS0))
                            {
                                errorInfo = "WriteDataSetsToFile: {DCS0 Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_DCS_90: // DCS90
                            if (!WriteInt16sToStream(fileWriter, currentCapture.DCS90))
                            {
                                errorInfo = "WriteDataSetsToFile: {DCS90 Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_DCS_180: // DCS180
                            if (!WriteInt16sToStream(fileWriter, currentCapture.DCS180))
                            {
                                errorInfo = "WriteDataSetsToFile: {DCS180 Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_DCS_270: // DCS270
                            if (!WriteInt16sToStream(fileWriter, currentCapture.DCS270))
                            {
                                errorInfo = "WriteDataSetsToFile: {DCS270 Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_RAW_Xs: // Raw X's
                            if (!WriteInt16sToStream(fileWriter, currentCapture.RawXsMM))
                            {
                                errorInfo = "WriteDataSetsToFile: {Raw X's Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_RAW_Ys: // Raw Y's
                            if (!WriteInt16sToStream(fileWriter, currentCapture.RawYsMM))
                            {
                                errorInfo = "WriteDataSetsToFile: {Raw Z's Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_RAW_Zs: // Raw Z's
                            if (!WriteInt16sToStream(fileWriter, currentCapture.RawZsMM))
                            {
                                errorInfo = "WriteDataSetsToFile: {Raw Y's Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES: // Corrected Radial Distances
                            if (!WriteInt16sToStream(fileWriter, currentCapture.FilteredDistancesMM))
                            {
                                errorInfo = "WriteDataSetsToFile: {Corrected Radial Distances Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_CORRECTED_AMPLITUDES: // Corrected Amplitudes
                            if (!WriteAmplitudesToStream(fileWriter, currentCapture.FilteredAmplitudes))
                            {
                                errorInfo = "WriteDataSetsToFile: {Corrected Amplitudes Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_CORRECTED_Xs: // Corrected X's
                            if (!WriteInt16sToStream(fileWriter, currentCapture.FilteredXsMM))
                            {
                                errorInfo = "WriteDataSetsToFile: {Corrected X's Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_CORRECTED_Ys: // Corrected Y's
                            if (!WriteInt16sToStream(fileWriter, currentCapture.FilteredYsMM))
                            {
                                errorInfo = "WriteDataSetsToFile: {Corrected Y's Failed}";
                                return (false);
                            }
                            break;
                        case TOFCapture.DATA_SET_CORRECTED_Zs: // Corrected Z's
                            if (!WriteInt16sToStream(fileWriter, currentCapture.FilteredZsMM))
                            {
                                errorInfo = "WriteDataSetsToFile: {Corrected Z's Failed}";
                                return (false);
                            }
                            break;
                        // Any code outside the cases above aborts the write, as the reader's
                        // switch does for the same codes.
                        default:
                            errorInfo = "WriteDataSetsToFile: {Unknown Package Type Detected}";
                            return (false);
                    }
                }

                // Set only after all of the capture's packages are written, and it changes the
                // caller's capture objects. A capture whose write fails partway keeps its previous
                // description.
                currentCapture.CaptureDescription = captureDescription;
            }

            errorInfo = "OK";
            return (true);
        }

        /// <summary>
        /// Builds totalCaptures new captures from the stream, with arrays prepared by Initialize
        /// from sensorParameters, and fills their packages in slot order. The size check runs
        /// first, so an inflated count fails before any allocation. Failures return false with no
        /// message.
        /// </summary>
        public bool ReadDataSetsFromFile(BinaryReader fileReader, string captureDescription, TOFParameters sensorParameters, byte[] dataPackageIndexes, UInt32 dataPackageIndexesLength, uint totalCaptures, List<TOFCapture> captureList)
        {
            TOFCapture currentCapture = null;
            int dataPackageIndexesCounter;

            if (!StreamHoldsCaptures(fileReader, sensorParameters, dataPackageIndexes, dataPackageIndexesLength, totalCaptures))
                return (false);

            for (int j = 0; j < totalCaptures; j++)
            {
                currentCapture = new TOFCapture();
                // Initialize receives the running index j with the sensor parameters, so numbering
                // follows the order of captures in the file.
                currentCapture.Initialize(sensorParameters, j);

                currentCapture.CaptureDescription = captureDescription;
                // Each capture keeps its own copy of the file's table; WriteSequenceFile later
                // takes the table from the first capture of a list.
                Array.Copy(dataPackageIndexes, currentCapture.DataPackageIndexes, dataPackageIndexesLength);

                for (dataPackageIndexesCounter = 0; dataPackageIndexesCounter < dataPackageIndexesLength; dataPackageIndexesCounter++)
                {
                    switch (dataPackageIndexes[dataPackageIndexesCounter])
                    {
                        case 0:  // no value
                            break;
                        case TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES:  // Raw Distances
                            if (!ReadInt16sFromStream(fileReader, currentCapture.RawDistancesMM))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_RAW_AMPLITUDES:  // Raw Amplitudes
                            if (!ReadAmplitudesFromStream(fileReader, currentCapture.RawAmplitudes))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_DCS_0: // DCS0
                            if (!ReadInt16sFromStream(fileReader, currentCapture.DCS0))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_DCS_90: // DCS90
                            if (!ReadInt16sFromStream(fileReader, currentCapture.DCS90))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_DCS_180: // DCS180
                            if (!ReadInt16sFromStream(fileReader, currentCapture.DCS180))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_DCS_270: // DCS270
                            if (!ReadInt16sFromStream(fileReader, currentCapture.DCS270))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_RAW_Xs: // Raw X's
                            if (!ReadInt16sFromStream(fileReader, currentCapture.RawXsMM))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_RAW_Ys: // Raw Y's
                            if (!ReadInt16sFromStream(fileReader, currentCapture.RawYsMM))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_RAW_Zs: // Raw Z's
                            if (!ReadInt16sFromStream(fileReader, currentCapture.RawZsMM))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES: // Corrected Radial Distances
                            if (!ReadInt16sFromStream(fileReader, currentCapture.FilteredDistancesMM))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_CORRECTED_AMPLITUDES: // Corrected Amplitudes
                            if (!ReadAmplitudesFromStream(fileReader, currentCapture.FilteredAmplitudes))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_CORRECTED_Xs: // Corrected X's
                            if (!ReadInt16sFromStream(fileReader, currentCapture.FilteredXsMM))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_CORRECTED_Ys: // Corrected Y's
                            if (!ReadInt16sFromStream(fileReader, currentCapture.FilteredYsMM))
                                return (false);
                            break;
                        case TOFCapture.DATA_SET_CORRECTED_Zs: // Corrected Z's
                            if (!ReadInt16sFromStream(fileReader, currentCapture.FilteredZsMM))
                                return (false);
                            break;
                        default:
                            return (false);
                    }
                }

                // Statistics are computed only after every package of this capture has been read,
                // and before it joins the list.
                currentCapture.ComputeDCSStatistics();
                currentCapture.ComputeRawStatistics();
                currentCapture.ComputeCorrectedStatistics();

                // Added only after a complete read, so a failure leaves only whole captures in
                // captureList, though any added earlier remain.
                captureList.Add(currentCapture);
            }

            return (true);
        }

        /// <summary>
        /// Wraps one capture in a list so the list overload writes a recording file with a capture
        /// count of 1.
        /// </summary>
        public bool WriteRecordingFile(TOFCapture capture, string captureFileName, int captureIntegrationTimeUsec, int captureDistanceUnits, int captureTargetDistance, int captureCardPercentage, int captureIlluminationPercentage)
        {
            List<TOFCapture> recordingList = new List<TOFCapture>();

            recordingList.Add(capture);

            return (this.WriteRecordingFile(recordingList, captureFileName, captureIntegrationTimeUsec, captureDistanceUnits, captureTargetDistance, captureCardPercentage, captureIlluminationPercentage));
        }
        
        /// <summary>
        /// Writes the recording layout. The header takes the model ID and image size from the first
        /// capture and the remaining fields from the arguments, and the capture data follows it.
        /// recordingList must not be empty, and a negative argument makes Convert.ToUInt32 throw
        /// OverflowException. The file name is stamped onto every capture as its description.
        /// </summary>
        public bool WriteRecordingFile(List<TOFCapture> recordingList, string captureFileName, int captureIntegrationTimeUsec, int captureDistanceUnits, int captureTargetDistance, int captureCardPercentage, int captureIlluminationPercentage)
        {
            TOFCaptureHeader theFileHeader = new TOFCaptureHeader();
            string theErrorInfo="";

            theFileHeader.SetDataSourceInfo(recordingList[0].SensorParameters.ModelID);
            // Fixed package table for recording files. Only the first eight slots are set and only
            // eight are written, matching the 8 that ReadRecordingFile passes to
            // ReadDataSetsFromFile.
            theFileHeader.DataPackageIndexes[0] = 1;
            theFileHeader.DataPackageIndexes[1] = 2;
            theFileHeader.DataPackageIndexes[2] = 10;
            theFileHeader.DataPackageIndexes[3] = 11;
            theFileHeader.DataPackageIndexes[4] = 12;
            theFileHeader.DataPackageIndexes[5] = 0;
            theFileHeader.DataPackageIndexes[6] = 0;
            theFileHeader.DataPackageIndexes[7] = 0;

            theFileHeader.ImageWidth = Convert.ToUInt32(recordingList[0].ImageWidth);
            theFileHeader.ImageHeight = Convert.ToUInt32(recordingList[0].ImageHeight);
            theFileHeader.IntegrationTimeUsec = Convert.ToUInt32(captureIntegrationTimeUsec);
            theFileHeader.DistanceUnits = Convert.ToUInt32(captureDistanceUnits);
            theFileHeader.TargetDistance = Convert.ToUInt32(captureTargetDistance);
            theFileHeader.TargetGrayPercentage = Convert.ToUInt32(captureCardPercentage);
            theFileHeader.IlluminationPowerPercent = Convert.ToUInt32(captureIlluminationPercentage);
            theFileHeader.TotalCaptures = Convert.ToUInt32(recordingList.Count);

            // FileMode.Create replaces any existing file with this name.
            FileStream theFileStream = new FileStream(captureFileName, FileMode.Create);
            BinaryWriter theBinaryWriter = new BinaryWriter(theFileStream);

            // Debug-only check; release builds skip it.
            Debug.Assert(theFileHeader.HeaderVersion == TOFCaptureHeader.FILE_HEADER_MAX_VERSION, "MAX Version for Files are Out of Sync!!!");

            if (!theFileHeader.WriteHeader(theBinaryWriter))
                return (false);

            this.WriteDataSetsToFile(theBinaryWriter, captureFileName, theFileHeader.DataPackageIndexes, 8, recordingList, recordingList.Count, ref theErrorInfo);

            theBinaryWriter.Close();
            theFileStream.Close();

            return (true);
        }

        /// <summary>
        /// Reads a recording file into captureList. Only image size, integration time and
        /// illumination power come from the header; the other sensor parameters are fixed values
        /// set here, and HasDCSFrames is false. Returns false if the file cannot be opened, the
        /// header cannot be read, or any capture fails.
        /// </summary>
        public bool ReadRecordingFile(string fileName, List<TOFCapture> captureList)
        {
            TOFParameters sensorsParameters = new TOFParameters();
            TOFCaptureHeader theFileHeader = new TOFCaptureHeader();

            FileStream theFileStream = null;
            try
            {
                theFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                return (false);
            }

            BinaryReader theBinaryReader = new BinaryReader(theFileStream);

            if (!theFileHeader.ReadHeader(theBinaryReader))
            {
                theBinaryReader.Close();
                theFileStream.Close();

                return (false);
            }
            // These must be set before ReadDataSetsFromFile. Its size check uses ImageWidth and
            // ImageHeight, and each capture is initialized from these parameters.
            sensorsParameters.ImageWidth = theFileHeader.ImageWidth;
            sensorsParameters.ImageHeight = theFileHeader.ImageHeight;
            sensorsParameters.IntegrationTimeUsec = theFileHeader.IntegrationTimeUsec;
            sensorsParameters.IlluminationPowerControl = theFileHeader.IlluminationPowerPercent;
            sensorsParameters.FocalLengthMM = Convert.ToSingle(4.0);
            sensorsParameters.PixelPitchXMM = Convert.ToSingle(0.0150);
            sensorsParameters.PixelPitchYMM = Convert.ToSingle(0.0150);
            sensorsParameters.AmplitudeMinimum = 1;
            sensorsParameters.AmplitudeMaximum = 2300;
            sensorsParameters.DistanceMinimumMM = 100;
            sensorsParameters.DistanceMaximumMM = 5000;
            sensorsParameters.XMinimumMM = -10000;
            sensorsParameters.XMaximumMM = 10000;
            sensorsParameters.YMinimumMM = -10000;
            sensorsParameters.YMaximumMM = 10000;
            sensorsParameters.ZMinimumMM = 1;
            sensorsParameters.ZMaximumMM = 10000;
            sensorsParameters.ModulationFrequencyHz = Convert.ToUInt32(20000000);
            sensorsParameters.HasDCSFrames = false;
            sensorsParameters.DistanceOffsetMM = 0;
            sensorsParameters.DistanceNearMM = 0;

            // The file name becomes every capture's description, and eight table slots are read,
            // as written by WriteRecordingFile.
            if (!ReadDataSetsFromFile(theBinaryReader, fileName, sensorsParameters, theFileHeader.DataPackageIndexes, 8, theFileHeader.TotalCaptures, captureList))
            {
                theBinaryReader.Close();
                theFileStream.Close();

                return (false);
            }

            theBinaryReader.Close();
            theFileStream.Close();

            return (true);
        }

        /// <summary>
        /// Writes the sequence layout in a fixed order: base header, 32 package codes, the capture
        /// count as UInt32, sensor parameters, display parameters, then the capture data.
        /// ReadSequenceFile mirrors this order field for field. An empty list fails at once. Each
        /// later failing step closes the writer and stream, puts its reason in errorInfo, and
        /// leaves any bytes already written in the file.
        /// </summary>
        public bool WriteSequenceFile(string fileName, List<TOFCapture> captureList, TOFParameters sensorParameters, DisplayParameters displayParameters, ref string errorInfo)
        {
            if (captureList.Count <= 0)
            {
                errorInfo = "WriteSequenceFile: Error {CaptureList Empty}";
                return (false);
            }

            FileStream theFileStream;
            BinaryWriter theBinaryWriter;

            try
            {
                theFileStream = new FileStream(fileName, FileMode.Create);
                theBinaryWriter = new BinaryWriter(theFileStream);
            }
            catch (Exception e)
            {
                errorInfo = "WriteSequenceFile: Error {" + e.Message + "}";
                return (false);
            }

            // The table comes from the first capture alone, so every capture in the list is
            // written with that layout whatever its own table holds.
            Array.Copy(captureList[0].DataPackageIndexes, DataPackageIndexes, 32);

            this.TotalImages = Convert.ToUInt32(captureList.Count);

            Debug.Assert(FileHeader.HeaderVersion == TOFFile.FILE_HEADER_MAX_VERSION, "MAX Version for Files are Out of Sync!!!");

            if (!FileHeader.WriteBaseHeader(theBinaryWriter))
            {
                theBinaryWriter.Close();
                theFileStream.Close();
                errorInfo = "WriteSequenceFile: Error {Write BaseHeader Failed}";

                return (false);
            }

            // All 32 slots are written, trailing zeros included, because the reader always
            // consumes exactly 32 bytes here.
            theBinaryWriter.Write(this.DataPackageIndexes, 0, 32);
            theBinaryWriter.Write(this.TotalImages);

            if (!sensorParameters.WriteHeader(theBinaryWriter))
            {
                theBinaryWriter.Close();
                theFileStream.Close();
                errorInfo = "WriteSequenceFile: Error {Write SensorParameters Failed}";

                return (false);
            }

            if (!displayParameters.WriteHeader(theBinaryWriter))
            {
                theBinaryWriter.Close();
                theFileStream.Close();
                errorInfo = "WriteSequenceFile: Error {Write DisplayParameters Failed}";

                return (false);
            }
            
            // errorInfo is passed through, so a failure in the data section reports
            // WriteDataSetsToFile's message.
            if (!WriteDataSetsToFile(theBinaryWriter, fileName, this.DataPackageIndexes, 32, captureList, captureList.Count, ref errorInfo))
            {
                theBinaryWriter.Close();
                theFileStream.Close();

                return (false);
            }

            theBinaryWriter.Close();
            theFileStream.Close();

            errorInfo = "WriteSequenceFile: OK";
            return (true);
        }

        /// <summary>
        /// Wraps one capture in a list and delegates, so the result is a sequence file with
        /// TotalImages of 1.
        /// </summary>
        public bool WriteSequenceFile(string fileName, TOFCapture capture, TOFParameters sensorParameters, DisplayParameters displayParameters, ref string errorInfo)
        {
            List<TOFCapture> captureList = new List<TOFCapture>();
            errorInfo = "OK";

            captureList.Add(capture);

            return (this.WriteSequenceFile(fileName, captureList, sensorParameters, displayParameters, ref errorInfo));
        }

        /// <summary>
        /// Reads a sequence file. The caller's sensorParameters and displayParameters are filled
        /// from the header, then the captures are appended to captureList. It also overwrites this
        /// object's FileHeader, DataPackageIndexes and TotalImages. Each failure closes the reader
        /// and stream and returns false without a message.
        /// </summary>
        public bool ReadSequenceFile(string fileName, List<TOFCapture> captureList, TOFParameters sensorParameters, DisplayParameters displayParameters)
        {
            FileStream theFileStream = null;
            BinaryReader theBinaryReader = null;

            try
            {
                theFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                return (false);
            }

            theBinaryReader = new BinaryReader(theFileStream);

            if (!this.FileHeader.ReadBaseHeader(theBinaryReader))
            {
                theBinaryReader.Close();
                theFileStream.Close();

                return (false);
            }

            // Consumes exactly the 32 code bytes that WriteSequenceFile writes after the base
            // header.
            theBinaryReader.Read(this.DataPackageIndexes, 0, 32);
            this.TotalImages = theBinaryReader.ReadUInt32();

            if (!sensorParameters.ReadHeader(theBinaryReader))
            {
                theBinaryReader.Close();
                theFileStream.Close();

                return (false);
            }

            if (!displayParameters.ReadHeader(theBinaryReader))
            {
                theBinaryReader.Close();
                theFileStream.Close();

                return (false);
            }

            // Sets HasDCSFrames when any slot holds 50, 51, 52 or 53. Nothing here clears it, so a
            // true value already in the caller's object survives for files without those codes. It
            // is settled before ReadDataSetsFromFile, so each capture's Initialize sees the final
            // value.
            for (int i = 0; i < 32; i++)
            {
                if (this.DataPackageIndexes[i] == 50 || this.DataPackageIndexes[i] == 51 || this.DataPackageIndexes[i] == 52 || this.DataPackageIndexes[i] == 53)
                {
                    sensorParameters.HasDCSFrames = true;
                    break;
                }
            }

            // Uses 32 slots here, where recording files use 8.
            if (!ReadDataSetsFromFile(theBinaryReader, fileName, sensorParameters, this.DataPackageIndexes, 32, this.TotalImages, captureList))
            {
                theBinaryReader.Close();
                theFileStream.Close();

                return (false);
            }

            theBinaryReader.Close();
            theFileStream.Close();

            return (true);
        }

        /// <summary>
        /// Opens the file only to read its base header, then closes it and calls the reader whose
        /// prefix and version match. The sequence format is tried first, then the recording format.
        /// Returns false if the file cannot be opened, the header cannot be read, or neither check
        /// matches.
        /// </summary>
        public bool ReadAnyFile(string fileName, List<TOFCapture> captureList, TOFParameters sensorParameters, DisplayParameters displayParameters)
        {
            FileStream theFileStream = null;
            BinaryReader theBinaryReader = null;

            try
            {
                theFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                return (false);
            }

            theBinaryReader = new BinaryReader(theFileStream);

            if (!FileHeader.ReadBaseHeader(theBinaryReader))
            {
                theBinaryReader.Close();
                theFileStream.Close();

                return (false);
            }

            // Closed before dispatch because each reader opens the file again and parses it from
            // the start.
            theBinaryReader.Close();
            theFileStream.Close();

            if (FileHeader.IsValid(TOFFile.FILE_HEADER_PREFIX, TOFFile.FILE_HEADER_MAX_VERSION))
                return (ReadSequenceFile(fileName, captureList, sensorParameters, displayParameters));
            else
            {
                // Reached only when the sequence check fails; the same header bytes are tested
                // against TOFCaptureHeader's prefix and version.
                if (FileHeader.IsValid(TOFCaptureHeader.FILE_HEADER_PREFIX, TOFCaptureHeader.FILE_HEADER_MAX_VERSION))
                    return (ReadRecordingFile(fileName, captureList));
            }

            return (false);
        }
        #endregion
    }
}

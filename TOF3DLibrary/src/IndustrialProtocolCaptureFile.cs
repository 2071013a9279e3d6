/*
 * Reads and writes a binary capture file of industrial protocol traffic. The file holds a register
 * map, then a UInt32 count, then that many snapshots of the inbound and outbound I/O buffers.
 * IndustrialProtocolCaptureFile opens the file and passes one shared BinaryReader or BinaryWriter
 * first to IndustrialProtocolCapture for the map, then to IndustrialProtocolDataCapture for each
 * snapshot. Each parse and write pair mirrors the other field for field, and optional fields
 * depend on HeaderVersion, so sections must be read in exactly the order they were written. Totals
 * in the map size its definition arrays, and the sizes in each snapshot size its buffers.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace TOF3DLibrary
{
    //Industrial Protocol Capture Test Data File Loader
    public class IndustrialProtocolCapture
	{
		/// <summary>
		/// Cleared at the start of ParseFromStream and WriteToStream and set only after every
		/// section has been handled, so it stays false when a nested step returns false.
		/// </summary>
		public bool Parsed;
        /// <summary>
        /// Selects the optional sections that follow: version 2 and up adds ProtocolType and
        /// Reserved, and version 3 and up adds the two coil bit definition tables.
        /// </summary>
        public ushort HeaderVersion;
        public ushort HeaderSize;
        public ushort InboundBufferSizeBytes;
        public ushort OutboundBufferSizeBytes;
        /// <summary>
        /// These four totals size the definition arrays allocated during parsing and set how many
        /// records are written.
        /// </summary>
        public ushort TotalInboundCoils;
        public ushort TotalOutboundCoils;
        public ushort TotalInboundRegisters;
        public ushort TotalOutboundRegisters;
        public ushort ProtocolType;
        public ushort Reserved;
        /// <summary>
        /// Filled only when HeaderVersion is 3 or more; for older headers the parser leaves both
        /// coil arrays as they were.
        /// </summary>
        public IndustrialProtocolCoilBitDefinition[] InboundCoilBitDefinitions;
        public IndustrialProtocolCoilBitDefinition[] OutboundCoilBitDefinitions;
        public IndustrialProtocolRegisterDefinition[] InboundRegisterDefinitions;
        public IndustrialProtocolRegisterDefinition[] OutboundRegisterDefinitions;

		/// <summary>
		/// Reads totalCoilBits fixed 28-byte records into the caller's array, which must hold at
		/// least that many slots. Each record is a 24-byte UTF-8 ID, a UInt16 parent register
		/// index, a bit position byte and one pad byte. If the stream ends early, ReadUInt16 or
		/// ReadByte throws EndOfStreamException instead of returning false.
		/// </summary>
		private bool ParseCoilBitDefinitions(BinaryReader reader, int totalCoilBits, IndustrialProtocolCoilBitDefinition[] coilBitDefinitions)
		{
			IndustrialProtocolCoilBitDefinition coilBitDefinition = null;
			byte[] tempStringBytes = new byte[30];

			for (int loop = 0; loop < totalCoilBits; loop++)
			{
				coilBitDefinition = new IndustrialProtocolCoilBitDefinition();

				reader.Read(tempStringBytes, 0, 24);
				coilBitDefinition.CoilBitID = System.Text.Encoding.UTF8.GetString(tempStringBytes, 0, 24);
				coilBitDefinition.ParentRegisterIndex = reader.ReadUInt16();
				coilBitDefinition.BitPosition = reader.ReadByte();
				// Consumes the pad byte so the next record starts on its 28-byte boundary.
				reader.ReadByte();

				coilBitDefinitions[loop] = coilBitDefinition;
			}

			return true;
		}

		/// <summary>
		/// Writes the 28-byte layout that ParseCoilBitDefinitions reads. The array needs
		/// totalCoilBits non-null entries, and each must have a non-null ID, because its UTF-8
		/// bytes are taken directly.
		/// </summary>
		private bool WriteCoilBitDefinitions(BinaryWriter writer, int totalCoilBits, IndustrialProtocolCoilBitDefinition[] coilBitDefinitions)
		{
			IndustrialProtocolCoilBitDefinition coilBitDefinition = null;
			byte[] tempStringBytes = new byte[30];
			byte[] tempBytes = null;

			for (int loop = 0; loop < totalCoilBits; loop++)
			{
				coilBitDefinition = coilBitDefinitions[loop];

				// Zeroing the scratch buffer before each copy keeps bytes from a longer previous
				// ID out of this record's padding.
				Array.Clear(tempStringBytes, 0, 30);
				tempBytes = System.Text.Encoding.UTF8.GetBytes(coilBitDefinition.CoilBitID);
				if (tempBytes == null) return false;
				// At most 23 bytes are copied, so the 24th byte stays zero and the field always
				// ends in NUL; a 30-byte ID, for example, is cut to its first 23 bytes plus one
				// zero byte.
				if (tempBytes.Length > 23)
				{
					Array.Copy(tempBytes, tempStringBytes, 23);
				}
				else
				{
					Array.Copy(tempBytes, tempStringBytes, tempBytes.Length);
				}
				writer.Write(tempStringBytes, 0, 24);
				writer.Write(Convert.ToUInt16(coilBitDefinition.ParentRegisterIndex));
				writer.Write(Convert.ToByte(coilBitDefinition.BitPosition));
				// Pad byte matching the one the reader skips.
				writer.Write(Convert.ToByte(0));
			}

			return true;
		}

		/// <summary>
		/// Reads totalRegisters fixed 48-byte records: a 24-byte UTF-8 ID, an 8-byte UTF-8 unit, a
		/// UInt16 start register, a UInt16 register count, a UInt32 data type code and two UInt32
		/// words. Trailing NUL characters are trimmed from both strings, so the zero padding the
		/// writer adds does not appear in the text.
		/// </summary>
		private bool ParseRegisterDefinitions(BinaryReader reader, int totalRegisters, IndustrialProtocolRegisterDefinition[] registerDefinitions) 
		{
			IndustrialProtocolRegisterDefinition registerDefinition = null;
			byte[] tempStringBytes = new byte[30];
			char[] tempStrtimEndArray = new char[1] { Convert.ToChar(0) };

			for (int loop = 0; loop < totalRegisters; loop++)
			{
				registerDefinition = new IndustrialProtocolRegisterDefinition();

				reader.Read(tempStringBytes, 0, 24);
				registerDefinition.RegisterID = System.Text.Encoding.UTF8.GetString(tempStringBytes, 0, 24);
				registerDefinition.RegisterID = registerDefinition.RegisterID.TrimEnd(tempStrtimEndArray);
				reader.Read(tempStringBytes, 0, 8);
				registerDefinition.UnitID = System.Text.Encoding.UTF8.GetString(tempStringBytes, 0, 8);
				registerDefinition.UnitID = registerDefinition.UnitID.TrimEnd(tempStrtimEndArray);
				registerDefinition.StartRegister = reader.ReadUInt16();
				registerDefinition.TotalRegisters = reader.ReadUInt16();

				// Codes outside the six mapped values become UNKNOWN, which
				// WriteRegisterDefinitions writes back as 0, so such a code does not survive a
				// read and write round trip.
				UInt32 dataType = reader.ReadUInt32();
				switch (dataType)
				{
					case 2: registerDefinition.DataType = IndustrialProtocolDataType.INT16; break;
					case 3: registerDefinition.DataType = IndustrialProtocolDataType.INT32; break;
					case 5: registerDefinition.DataType = IndustrialProtocolDataType.UINT16; break;
					case 6: registerDefinition.DataType = IndustrialProtocolDataType.UINT32; break;
					case 10: registerDefinition.DataType = IndustrialProtocolDataType.FLOAT; break;
					case 50: registerDefinition.DataType = IndustrialProtocolDataType.BITS; break;
					default: registerDefinition.DataType = IndustrialProtocolDataType.UNKNOWN; break;
				}

				// These two words have no field in the definition; they are consumed to keep
				// records aligned and are written back as zeros.
				reader.ReadUInt32();
				reader.ReadUInt32(); 

				// Both tests ignore case. A unit of MSEC marks a millisecond register; otherwise
				// an ID of FRAME NUMBER marks the frame counter. Because of the else, no register
				// gets both flags.
				if (registerDefinition.UnitID.ToUpper() == "MSEC")
				{
					registerDefinition.IsMilliSeconds = true;
				}
				else if (registerDefinition.RegisterID.ToUpper() == "FRAME NUMBER")
				{
					registerDefinition.IsFrameNumber = true;
				}

				registerDefinitions[loop] = registerDefinition;
			}

			return true;
		}

		/// <summary>
		/// Writes the 48-byte layout that ParseRegisterDefinitions reads. RegisterID and UnitID
		/// must be non-null, because their UTF-8 bytes are taken directly.
		/// </summary>
		private bool WriteRegisterDefinitions(BinaryWriter writer, int totalRegisters, IndustrialProtocolRegisterDefinition[] registerDefinitions)
		{
			IndustrialProtocolRegisterDefinition registerDefinition = null;
			byte[] tempStringBytes = new byte[30];
			byte[] tempBytes = null;

			for (int loop = 0; loop < totalRegisters; loop++)
			{
				registerDefinition = registerDefinitions[loop];

				Array.Clear(tempStringBytes, 0, 30);
				tempBytes = System.Text.Encoding.UTF8.GetBytes(registerDefinition.RegisterID);
				if (tempBytes == null) return false;
				// IDs are limited to 23 bytes and units to 7, leaving the last byte of each field
				// zero so the reader's NUL trim recovers the text.
				if (tempBytes.Length > 23)
				{
					Array.Copy(tempBytes, tempStringBytes, 23);
				}
				else
				{
					Array.Copy(tempBytes, tempStringBytes, tempBytes.Length);
				}
				writer.Write(tempStringBytes, 0, 24);

				Array.Clear(tempStringBytes, 0, 30);
				tempBytes = System.Text.Encoding.UTF8.GetBytes(registerDefinition.UnitID);
				if (tempBytes == null) return false;
				if (tempBytes.Length > 7)
				{
					Array.Copy(tempBytes, tempStringBytes, 7);
				}
				else
				{
					Array.Copy(tempBytes, tempStringBytes, tempBytes.Length);
				}
				writer.Write(tempStringBytes, 0, 8);

				writer.Write(Convert.ToUInt16(registerDefinition.StartRegister));
				writer.Write(Convert.ToUInt16(registerDefinition.TotalRegisters));

				// Inverse of the code mapping in ParseRegisterDefinitions; any other DataType,
				// including UNKNOWN, is written as 0.
				switch (registerDefinition.DataType)
				{
					case IndustrialProtocolDataType.INT16: writer.Write(Convert.ToUInt32(2)); break;
					case IndustrialProtocolDataType.INT32: writer.Write(Convert.ToUInt32(3)); break;
					case IndustrialProtocolDataType.UINT16: writer.Write(Convert.ToUInt32(5)); break;
					case IndustrialProtocolDataType.UINT32: writer.Write(Convert.ToUInt32(6)); break;
					case IndustrialProtocolDataType.FLOAT: writer.Write(Convert.ToUInt32(10)); break;
					case IndustrialProtocolDataType.BITS: writer.Write(Convert.ToUInt32(50)); break;
					default: writer.Write(Convert.ToUInt32(0)); break;
				}

				// Fills the two UInt32 words that the reader skips.
				writer.Write(Convert.ToUInt32(0));
				writer.Write(Convert.ToUInt32(0));
            }

			return true;
        }

		/// <summary>
		/// Reads the map in fixed order: a 16-byte header of eight UInt16 values, 4 more bytes from
		/// version 2, inbound then outbound coil tables from version 3, then inbound then outbound
		/// register tables. For example, version 3 with 2 inbound coils, 0 outbound coils, 3
		/// inbound registers and 1 outbound register spans 20 + 2×28 + 4×48 = 268 bytes.
		/// </summary>
		public bool ParseFromStream(BinaryReader reader, int bufferSizeBytes)
		{
			this.Parsed = false;

			this.HeaderVersion = reader.ReadUInt16();
			this.HeaderSize = reader.ReadUInt16();
			this.InboundBufferSizeBytes = reader.ReadUInt16();
			this.OutboundBufferSizeBytes = reader.ReadUInt16();
			this.TotalInboundCoils = reader.ReadUInt16();
			this.TotalOutboundCoils = reader.ReadUInt16();
			this.TotalInboundRegisters = reader.ReadUInt16();
			this.TotalOutboundRegisters = reader.ReadUInt16();

			// ProtocolType and Reserved exist only from version 2; for version 1 they keep
			// whatever values the object already had.
			if (this.HeaderVersion >= 2)
			{
				this.ProtocolType = reader.ReadUInt16();
				this.Reserved = reader.ReadUInt16();
			}

			if (this.HeaderVersion >= 3)
			{
				this.InboundCoilBitDefinitions = new IndustrialProtocolCoilBitDefinition[this.TotalInboundCoils];
				this.OutboundCoilBitDefinitions = new IndustrialProtocolCoilBitDefinition[this.TotalOutboundCoils];

				if (!this.ParseCoilBitDefinitions(reader, this.TotalInboundCoils, this.InboundCoilBitDefinitions))
					return false;
				if (!this.ParseCoilBitDefinitions(reader, this.TotalOutboundCoils, this.OutboundCoilBitDefinitions))
					return false;
			}

			// The register arrays are always reallocated from the totals just read, replacing
			// earlier contents; a total of zero gives an empty array and a loop that reads
			// nothing.
			this.InboundRegisterDefinitions = new IndustrialProtocolRegisterDefinition[this.TotalInboundRegisters];
			this.OutboundRegisterDefinitions = new IndustrialProtocolRegisterDefinition[this.TotalOutboundRegisters];

			if (!this.ParseRegisterDefinitions(reader, this.TotalInboundRegisters, this.InboundRegisterDefinitions))
				return false;
			if (!this.ParseRegisterDefinitions(reader, this.TotalOutboundRegisters, this.OutboundRegisterDefinitions))
				return false;

			this.Parsed = true;

			return true;
		}

		/// <summary>
		/// Emits the same sections in the same order as ParseFromStream, choosing the optional ones
		/// from the current HeaderVersion. The totals, not the array lengths, decide how many
		/// records are written, so each total must not exceed its array's length, and every array
		/// that gets written must be non-null.
		/// </summary>
		public bool WriteToStream(BinaryWriter writer, int bufferSizeBytes)
		{
			this.Parsed = false;
			
			writer.Write(Convert.ToUInt16(this.HeaderVersion));
			writer.Write(Convert.ToUInt16(this.HeaderSize));
			writer.Write(Convert.ToUInt16(this.InboundBufferSizeBytes));
			writer.Write(Convert.ToUInt16(this.OutboundBufferSizeBytes));
			writer.Write(Convert.ToUInt16(this.TotalInboundCoils));
			writer.Write(Convert.ToUInt16(this.TotalOutboundCoils));
			writer.Write(Convert.ToUInt16(this.TotalInboundRegisters));
			writer.Write(Convert.ToUInt16(this.TotalOutboundRegisters));

			if (this.HeaderVersion >= 2)
			{
				writer.Write(Convert.ToUInt16(this.ProtocolType));
				writer.Write(Convert.ToUInt16(this.Reserved));
			}

			// Coil tables are written only for version 3 and up, matching the reader; with a lower
			// version, coil definitions held in memory are left out of the file.
			if (this.HeaderVersion >= 3)
			{
				if (!this.WriteCoilBitDefinitions(writer, this.TotalInboundCoils, this.InboundCoilBitDefinitions))
					return false;
				if (!this.WriteCoilBitDefinitions(writer, this.TotalOutboundCoils, this.OutboundCoilBitDefinitions))
					return false;
			}

			if (!this.WriteRegisterDefinitions(writer, this.TotalInboundRegisters, this.InboundRegisterDefinitions))
				return false;
			if (!this.WriteRegisterDefinitions(writer, this.TotalOutboundRegisters, this.OutboundRegisterDefinitions))
				return false;

			this.Parsed = true;

			return true;
		}

		/// <summary>
		/// Maps the numeric ProtocolType to a display name; any code not listed returns Unknown.
		/// </summary>
		public string ProtocolTypeID
		{
			get
			{
				switch (this.ProtocolType)
				{
					case 0: return("Disabled");
					case 1: return("ModbusⓇTCP");
					case 2: return("EtherNet/IP™");
					case 10: return("ModbusⓇRTU");
					default: return("Unknown");
				}
			}
		}
	}

    /// <summary>
    /// One snapshot of the inbound and outbound I/O buffers; its header grows with HeaderVersion,
    /// and the two buffers follow the header.
    /// </summary>
    public class IndustrialProtocolDataCapture
    {
        public ushort HeaderVersion;
        public ushort HeaderSize;
		public UInt32 ClientType;
		public byte[] IPAddressBytes = new byte[4];
        public UInt32 UpTimeMsec;
		public UInt32 EventIndex;
        public UInt32 InboundChangeCount;
        public UInt32 OutboundChangeCount;
        /// <summary>
        /// Held as int but read and written as UInt16, so sizes must stay within 0 to 65535; a
        /// larger value makes Convert.ToUInt16 in WriteToStream throw OverflowException.
        /// </summary>
        public int InboundBufferSizeBytes;
        public int OutboundBufferSizeBytes;
        public byte[] InboundBuffer;
        public byte[] OutboundBuffer;

        /// <summary>
        /// Reads version and header size, then ClientType from version 4, a 4-byte address, uptime,
        /// EventIndex from version 3, the inbound change count, the outbound change count from
        /// version 2, both buffer sizes, then the buffers. Header bytes before the buffers come to
        /// 20 for version 1, 24 for 2, 28 for 3 and 32 for 4. The eventIndex argument must fit in
        /// UInt32, or Convert throws.
        /// </summary>
        public Boolean ParseFromStream(BinaryReader reader, int bufferSizeBytes, UInt64 eventIndex)
        {
            this.HeaderVersion = reader.ReadUInt16();
            this.HeaderSize = reader.ReadUInt16();

			if (this.HeaderVersion >= 4)
			{
				this.ClientType = reader.ReadUInt32();
			}
			else
			{
				// Records older than version 4 carry no client type and are given type 1.
				this.ClientType = 1;
			}

			reader.Read(this.IPAddressBytes, 0, 4);

			this.UpTimeMsec = reader.ReadUInt32();

			if (this.HeaderVersion >= 3)
			{
				this.EventIndex = reader.ReadUInt32();
			}
			else
			{
				// The caller's index is used instead; LoadCaptureFile passes the record's
				// zero-based position in the file.
				this.EventIndex = Convert.ToUInt32(eventIndex);
			}

            this.InboundChangeCount = reader.ReadUInt32();
            if (this.HeaderVersion >= 2)
            {
                this.OutboundChangeCount = reader.ReadUInt32();
            }
            else
            {
                // Version 1 records store one change count, so it is copied to both directions.
                this.OutboundChangeCount = this.InboundChangeCount;
            }
            this.InboundBufferSizeBytes = reader.ReadUInt16();
            this.OutboundBufferSizeBytes = reader.ReadUInt16();

            // A buffer is allocated only when missing or of a different length, so parsing
            // repeatedly into the same object reuses arrays whose size has not changed.
            if (this.InboundBuffer == null)
            {
                this.InboundBuffer = new byte[this.InboundBufferSizeBytes];
            }
            else if (this.InboundBuffer.Length != this.InboundBufferSizeBytes)
            {
                this.InboundBuffer = new byte[this.InboundBufferSizeBytes];
            }
            if (this.OutboundBuffer == null)
            {
                this.OutboundBuffer = new byte[this.OutboundBufferSizeBytes];
            }
            else if (this.OutboundBuffer.Length != this.OutboundBufferSizeBytes)
            {
                this.OutboundBuffer = new byte[this.OutboundBufferSizeBytes];
            }

            reader.Read(this.InboundBuffer, 0, this.InboundBufferSizeBytes);
            reader.Read(this.OutboundBuffer, 0, this.OutboundBufferSizeBytes);

            return (true);
        }

        /// <summary>
        /// Writes the header in the layout ParseFromStream reads, leaving out the fields the
        /// current HeaderVersion lacks. It then writes exactly InboundBufferSizeBytes and
        /// OutboundBufferSizeBytes bytes, so both buffers must be at least that long and
        /// IPAddressBytes must hold 4 bytes.
        /// </summary>
        public Boolean WriteToStream(BinaryWriter writer, int bufferSizeBytes)
        {
			writer.Write(Convert.ToUInt16(this.HeaderVersion));
			writer.Write(Convert.ToUInt16(this.HeaderSize));

			if (this.HeaderVersion >= 4)
			{
				writer.Write(this.ClientType);
			}

			writer.Write(this.IPAddressBytes, 0, 4);

			writer.Write(Convert.ToUInt32(this.UpTimeMsec));

			if (this.HeaderVersion >= 3)
			{
				writer.Write(Convert.ToUInt32(this.EventIndex));
			}

			writer.Write(Convert.ToUInt32(this.InboundChangeCount));
			if (this.HeaderVersion >= 2)
			{
				writer.Write(Convert.ToUInt32(this.OutboundChangeCount));
			}

			writer.Write(Convert.ToUInt16(this.InboundBufferSizeBytes));
			writer.Write(Convert.ToUInt16(this.OutboundBufferSizeBytes));

			writer.Write(this.InboundBuffer, 0, this.InboundBufferSizeBytes);
			writer.Write(this.OutboundBuffer, 0, this.OutboundBufferSizeBytes);

            return (true);
        }

		/// <summary>
		/// Display name for ClientType; any code not listed returns Unknown.
		/// </summary>
		public String ClientTypeID
		{
			get
			{
				switch (this.ClientType)
				{
					case 0: return("Disabled");
					case 1: return("Modbus/TCP");
					case 2: return("EtherNet/IP™");
					case 10: return("ModbusⓇRTU");
					default: return("Unknown");
				}
			}
		}
    }

    /// <summary>
    /// Static entry points that open the file and run the map, the record count and each snapshot
    /// in sequence.
    /// </summary>
    public class IndustrialProtocolCaptureFile
    {
        //-------------------------------
        //--- Save Data Capture File
        //-------------------------------

		//This function can be used to save a data capture test file.
		//The "fileName" parameter will define the full file path and name of 
		//the file is going to be created.
		//The "mapInfo" parameter will contain all of the specific IO register
		//information for which the capture test files is based off.
		//The "dataCaptureList" contains all of the data events that will be saved
		//into the file.
        public static Boolean SaveCaptureFile(String fileName, IndustrialProtocolCapture mapInfo, List<IndustrialProtocolDataCapture> dataCaptureList)
        {
            Stream fileStream;
            BinaryWriter file;

            // An empty list is rejected before the file is created, so this method never writes a
            // file with zero records.
            if (dataCaptureList.Count <= 0)
            {
                return (false);
            }

            try
            {
                // FileMode.Create replaces any existing file of the same name.
                fileStream = new FileStream(fileName, FileMode.Create);
                file = new BinaryWriter(fileStream);
            }
            catch (Exception)
            {
                return (false);
            }

            // Layout is the map, then a UInt32 snapshot count, then each snapshot in list order,
            // which is exactly the order LoadCaptureFile reads back.
            mapInfo.WriteToStream(file, Convert.ToInt32(fileStream.Length));

            file.Write(Convert.ToUInt32(dataCaptureList.Count));
            for (int loop = 0; loop < dataCaptureList.Count; loop++)
            {
                dataCaptureList[loop].WriteToStream(file, Convert.ToInt32(fileStream.Length));
            }

            file.Close();
            fileStream.Close();

            return (true);
        }

        //-------------------------------
        //--- Load Data Capture File
        //-------------------------------

		//The function can be used to load a data capture test file in order
		//to have the system attempt to re-run that same IO data again.
		//The "fileName" parameter will define the full file path and name of 
		//the file that is going to be opened.
		//The "mapInfo" parameter will contain all of the specific IO register
		//information that was parsed while reading the data file.
        public static Boolean LoadCaptureFile(String fileName, ref IndustrialProtocolCapture mapInfo, ref List<IndustrialProtocolDataCapture> dataCaptureList)
        {
            // mapInfo must already refer to an object, since it is parsed into rather than
            // created, and snapshots are appended to dataCaptureList without clearing it. An
            // exception while parsing closes the file in the finally block and then propagates to
            // the caller instead of becoming a false return.
            IndustrialProtocolDataCapture dataCapture = null;
            Stream fileStream;
            BinaryReader file;
            UInt32 numDataCaptures = 0;

            try
            {
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                file = new BinaryReader(fileStream);
            }
            catch (Exception)
            {
                return (false);
            }

            try
            {
                mapInfo.ParseFromStream(file, Convert.ToInt32(fileStream.Length));
                numDataCaptures = file.ReadUInt32();

                // The loop index doubles as the fallback event index, so in files older than
                // version 3 the first snapshot gets EventIndex 0, the second 1, and so on.
                for (UInt64 loop = 0; loop < numDataCaptures; loop++)
                {
                    dataCapture = new IndustrialProtocolDataCapture();
                    dataCapture.ParseFromStream(file, Convert.ToInt32(fileStream.Length), loop);
                    dataCaptureList.Add(dataCapture);
                }
            }
            finally
            {
                file.Close();
                fileStream.Close();
            }

            return (true);
        }
    }
}

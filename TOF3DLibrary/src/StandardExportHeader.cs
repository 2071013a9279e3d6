using System;
using System.IO;

namespace TOF3DLibrary {
    /// <summary>
    /// The standard header that defines the format of exported data in zenneTra Vision Assistant.
    /// </summary>
    public class StandardExportHeader {
        /// <summary>Number of bytes used by this header in various examination contexts</summary>
        public static readonly int DEFAULT_EXPORT_HEADER_SIZE_BYTES = 44;
        /// <summary>Number of prefix bytes for an zenneTra Vision Assistant binary datastream</summary>
        public static readonly int DEFAULT_PREFIX_LENGTH = 24;
        
        /// <summary>Special type to indicate the payload type is invalid</summary>
        public static readonly UInt16 PAYLOAD_TYPE_INVALID = 0;
        /// <summary>Special type to indicate the payload type is a inspection definition</summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSPECTION_DEFINITION = 1;
        /// <summary>Special type to indicate the payload type is an TOF captured inspection</summary>
        public static readonly UInt16 PAYLOAD_TYPE_CAPTURED_INSPECTION = 2;
        /// <summary>Special type to indicate the payload type is an Inspection slot list</summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSPECTION_SLOT_LIST = 3;
        /// <summary>Special type to indicate the payload type is an inspection slot list error</summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSPECTION_SLOT_LIST_ERROR = 4;
        /// <summary>Special type to indicate the payload type is a settings download</summary>
        public static readonly UInt16 PAYLOAD_TYPE_DEVICE_SETTINGS_DOWNLOAD = 5;
        /// <summary>Special type to indicate the payload type is a settings download error</summary>
        public static readonly UInt16 PAYLOAD_TYPE_DEVICE_SETTINGS_DOWNLOAD_ERROR = 6;
        /// <summary>Special type to indicate the payload type is a settings upload</summary>
        public static readonly UInt16 PAYLOAD_TYPE_DEVICE_SETTINGS_UPLOAD = 7;
        /// <summary>Special type to indicate the payload type is a settings upload error</summary>
        public static readonly UInt16 PAYLOAD_TYPE_DEVICE_SETTINGS_UPLOAD_ERROR = 8;
        /// <summary> Special type to indicate the payload type is a device settings changed.</summary>
        public static readonly UInt16 PAYLOAD_TYPE_DS_CHANGE_SET = 10;
        /// <summary> Special type to indicate the payload type is a modified inspection definition during upload .DMD MITM sequence.</summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_DEF_CHANGE_SET = 11;
        /// <summary> Special type to indicate the payload type is an inspection inputs changed.</summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_INPUTS_CHANGE_SET = 12;
        /// <summary> Special type to indicate the payload type is an Teach inputs changed.</summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_TEACH_CHANGE_SET = 13;
        /// <summary> Special payload type to logging instance from log publisher to hub.</summary>
        public static readonly UInt16 PAYLOAD_TYPE_PUBLISH_LOG_INSTANCE = 20;
        /// <summary> Special payload type to logging aborted instance from log publisher to hub.</summary>
        public static readonly UInt16 PAYLOAD_TYPE_PUBLISH_LOG_ABORTED = 21;
        /// <summary> Special payload type to Publish Device status Instance.</summary>
        public static readonly UInt16 PAYLOAD_TYPE_PUBLISH_DEVICE_STATUS = 25;
        /// <summary> Special type to indicate the payload contains no suche inspection</summary>
        public static readonly UInt16 PAYLOAD_TYPE_NO_SUCH_INSPECTION = 30;
        /// <summary> Special type to indicate the payload type is a bad parameters</summary>
        public static readonly UInt16 PAYLOAD_TYPE_BAD_PARAMETER = 31;
        /// <summary> Special type to indicate the payload contain infrommation of Successfully download operation </summary>
        public static readonly UInt16 PAYLOAD_TYPE_DOWNLOAD_COMPLETE = 32;
        /// <summary> Special type to indicate the payload contain infrommation of Successfully upload operation </summary>
        public static readonly UInt16 PAYLOAD_TYPE_UPLOAD_COMPLETE = 33;
        /// <summary> Special type to indicate the payload contain infrommation of Platform incompatibility</summary>
        public static readonly UInt16 PAYLOAD_TYPE_INCOMPATIBLE = 34;
        /// <summary> Special type to indicate the payload contain infrommation of Sensor Error</summary>
        public static readonly UInt16 PAYLOAD_TYPE_SENSOR_ERROR = 35;
        /// <summary> Special type to indicate the payload contain infrommation of inspection upload features incompatibility</summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_UPLOAD_FEATURES_INCOMPATIBLE = 36;
        /// <summary> Special type to indicate the payload contain infrommation of compatible platform version list</summary>
        public static readonly UInt16 PAYLOAD_TYPE_COMPATIBLE_PLATFORM_VERSION_LIST = 37;
        /// <summary> Special type to indicate the payload contain infrommation of inspection upload features incompatibility rejection</summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_UPLOAD_FEATURES_INCOMPATIBLE_REJECTED = 38;
        /// <summary> Special type to indicate the payload contain infrommation of device info</summary>
        public static readonly UInt16 PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO = 40;
        /// <summary> Special type to indicate the payload contain infrommation of device info error </summary>
        public static readonly UInt16 PAYLOAD_TYPE_DOWNLOAD_SENSOR_INFO_ERROR = 41;

        /// <summary> Special type to indicate the payload contain infrommation of background preview task have been aborted </summary>
        public static readonly UInt16 PAYLOAD_TYPE_BACKGROUND_PREVIEW_ABORTED = 50;
        /// <summary> Special type to indicate the payload contain infrommation of background teach task have been aborted </summary>
        public static readonly UInt16 PAYLOAD_TYPE_BACKGROUND_TEACH_ABORTED = 51;
        /// <summary> Special type to indicate the payload contain infrommation of background teach or preview task have been aborted </summary>
        public static readonly UInt16 PAYLOAD_TYPE_BACKGROUND_BOTH_TEACH_AND_PREVIEW_ABORTED = 52;
        
        /// <summary> Special type to indicate the payload contain infrommation of Upload Insufficient Memory error </summary>
        public static readonly UInt16 PAYLOAD_TYPE_UPLOAD_INSUFFICIENT_MEMORY = 56;
        /// <summary> Special type to indicate the payload contain infrommation of Upload Image error </summary>
        public static readonly UInt16 PAYLOAD_TYPE_UPLOAD_IMAGE_ERROR = 57;
       
        /// <summary> Special type to indicate the payload contain infrommation of Insufficient Memory error </summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSUFFICIENT_MEMORY = 55;
        /// <summary> Special type to indicate the payload contain infrommation of Image error </summary>
        public static readonly UInt16 PAYLOAD_TYPE_IMAGE_ERROR = 56;

        /// <summary> Special type to indicate the payload contain infrommation of no transform mismatch </summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_NONE = 60;
        /// <summary> Special type to indicate the payload contain infrommation of inspection upload virtual frame mismatch off to on </summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_OFF_TO_ON = 61;
        /// <summary> Special type to indicate the payload contain infrommation of inspection upload virtual frame mismatch on to off </summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_ON_TO_OFF = 62;
        /// <summary> Special type to indicate the payload contain infrommation of inspection upload virtual frame mismatch multiplier </summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_MULTIPLIER = 63;
        /// <summary> Special type to indicate the payload contain infrommation of inspection upload virtual frame mismatch unit name </summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_UNIT_NAME = 64;
        /// <summary> Special type to indicate the payload contain infrommation of inspection upload virtual frame mismatch precision </summary>
        public static readonly UInt16 PAYLOAD_TYPE_INSP_UPLOAD_TRANSFORM_MISMATCH_PRECISION = 65;
        
        /// <summary> Special type to download screen update from hub to sensor </summary>
        public static readonly UInt16 PAYLOAD_TYPE_IVU_SCREEN_UPDATE = 85;
        /// <summary> Special type to indicate to remote session kickoff</summary>
        public static readonly UInt16 PAYLOAD_TYPE_REMOTE_SESSION_KICKOFF = 86;
        /// <summary> Special type to indicate the payload contains Scope Table-of-Contents</summary>
        public static readonly UInt16 PAYLOAD_TYPE_SCOPE_TOC = 90;
        /// <summary> Special type to indicate the payload contains a Scope data-set</summary>
        public static readonly UInt16 PAYLOAD_TYPE_SCOPE_DATA_SET = 95;

        /// <summary> Special payload type to indicate updating</summary>
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_OK = 100;        
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_SYSTEM_SHUTDOWN = 101;         
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_UPLOADING = 102; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_VERIFYING = 103;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_STORING = 104; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_REBOOTING = 105; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_SET_TIMEOUT = 110; 

        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_VALUE_MINIMUM = 120;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_VALID_UPGRADING = 120; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_VALID_DOWNGRADING = 121; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_PREFIX_INVALID = 130;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_VERSION_TOO_LOW = 131; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_VERSION_TOO_HIGH = 132; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_CONFIG_TOO_LOW = 133; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_CONFIG_TOO_HIGH = 134; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_INSP_TOO_LOW = 135; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_INSP_TOO_HIGH = 136; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_COUNT_INVALID = 137; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_ID_NOT_SUPPORTED = 138;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_VERSION_LOW = 139; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_PLATFORM_VERSION_HIGH = 140; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_COUNT_INVALID = 141; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_TYPE_MISSING = 142; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_TYPE_NOT_SUPPORTED = 143;  
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_PAYLOAD_WILL_NOT_FIT = 144; 
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 EXPORT_HEADER_FW_UPDATE_MANIFEST_CRC_MISMATCH = 145;  

        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_VALUE_MAXIMUM = 149;

        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_FAIL_CLIENTS_CONNECTED = 151;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_NOT_RUNNING = 152;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_MAILBOX = 153;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_TASK_UNRESPONSIVE = 154;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_FAIL_PREPARING_FLASH = 155;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_FAIL_SAVING_TO_FLASH = 156;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_FAIL_BOOT_UPDATING = 157;
        /// <summary> Special payload type to indicate updating</summary>    
        public const UInt16 PAYLOAD_TYPE_FW_UPDATE_FAIL_UNKNOWN = 199;

        /// <summary> Special payload type to indicate a debug log header</summary>    
        public const UInt32 PAYLOAD_TYPE_DEBUG_LOG_HEADER = 200; 
        /// <summary> Special payload type to indicate debug log entries</summary>    
        public const UInt32 PAYLOAD_TYPE_DEBUG_LOG_ENTRIES = 210; 
        /// <summary> Special payload type to indicate a debug log empty entry</summary>    
        public const UInt32 PAYLOAD_TYPE_DEBUG_LOG_EMPTY_ENTRY = 220; 
        /// <summary> Special payload type to indicate a debug log reset</summary>    
        public const UInt32 PAYLOAD_TYPE_DEBUG_LOG_RESET = 230; 

        /// <summary> Special payload indicating user login is required</summary>    
        public const UInt32 EXPORT_HEADER_USER_LOGIN_REQUIRED = 250; 
        /// <summary> Special payload indicating user login is not required</summary>    
        public const UInt32 EXPORT_HEADER_USER_LOGIN_NOT_REQUIRED = 251; 
        /// <summary> Special payload indicating user login is canceled</summary>    
        public const UInt32 EXPORT_HEADER_USER_LOGIN_CANCELED = 252; 
        /// <summary> Special payload indicating user login is success</summary> 
        public const UInt32 EXPORT_HEADER_USER_LOGIN_SUCCESS = 255;
        /// <summary> Special payload indicating user login is success backup only</summary> 
        public const UInt32 EXPORT_HEADER_USER_LOGIN_SUCCESS_BACKUP_ONLY = 256;
        /// <summary> Special payload indicating user login is success restore only</summary> 
        public const UInt32 EXPORT_HEADER_USER_LOGIN_SUCCESS_RESTORE_ONLY = 257;
        /// <summary> Special payload indicating user login is success master</summary> 
        public const UInt32 EXPORT_HEADER_USER_LOGIN_MASTER = 258;
        /// <summary> Special payload indicating user login failed due to user name not found</summary>   
        public const UInt32 EXPORT_HEADER_USER_LOGIN_FAILED_USERNAME_NOT_FOUND = 265; 
        /// <summary> Special payload indicating user login failed due to password mismatch</summary>    
        public const UInt32 EXPORT_HEADER_USER_LOGIN_FAILED_INCORRECT_PASSWORD = 266; 
        /// <summary> Special payload indicating user login failed due to do not have permission</summary> 
        public const UInt32 EXPORT_HEADER_USER_LOGIN_FAILED_ACTION_NOT_ALLOW = 267; 

        /// <summary> Special payload type identifying the remote export as a 3DToF capture object</summary>
        public const UInt32 EXPORT_HEADER_3DTOF_CAPTURE = 1000;
        /// <summary> Special payload type identifying the remote export as a Modbus protocol data object</summary>
        public const UInt32 EXPORT_HEADER_MODBUS_PROTOCOL_CAPTURE = 1100;
        /// <summary> Special payload type identifying the remote export as a Modbus capture object</summary>
        public const UInt32 EXPORT_HEADER_MODBUS_DATA_CAPTURE = 1101;

        /// <summary>The 24 byte Prefix of the Standard Export Header.</summary>
        private readonly byte[] _Prefix = new byte[DEFAULT_PREFIX_LENGTH];

        /// <summary>The version of the Standard Export Header</summary>
        private UInt16 _Version = 0;
        /// <summary>The overall size of the export</summary>
        private UInt16 _Size = 0;
        /// <summary>The version of the communication  protocol used between host and sensor</summary>
        private UInt16 _ProtocolVersion = 0;
        /// <summary> This indicates that the payload contains inspection definition and image data. Add other types as necessary. </summary>
        private UInt16 _PayloadType = 0;
        /// <summary> When multiple payloads are returned, each payload has an increasing payload index; this is to identify payloads in a unique manner. The generator of the data assigns a unique number for this.</summary>
        private UInt32 _PayloadInstance = 0;
        /// <summary> Each payload can be located within the total payload and these fields identify the payload specific information.</summary>
        private readonly PayloadInfoHeader _PayloadInfo = new PayloadInfoHeader ();

        /// <summary>
        /// Every field starts at zero and the prefix is all zero bytes, the same state Reset
        /// produces.
        /// </summary>
        public StandardExportHeader () {
        }

        /// <summary>
        /// The prefix is not a parameter and stays all zero bytes until CopyFrom or FromStream
        /// fills it.
        /// </summary>
        public StandardExportHeader (UInt16 version, UInt16 size, UInt16 protocolVersion, 
            UInt16 payloadType, UInt32 payloadInstance, UInt32 payloadOffsetBytes, UInt32 payloadSizeBytes) {
            _Version = version;
            _Size = size;
            _ProtocolVersion = protocolVersion;
            _PayloadType = payloadType;
            _PayloadInstance = payloadInstance;
            // A new PayloadInfoHeader replaces the one made by the field initializer; this is
            // allowed because readonly fields may be assigned in a constructor.
            _PayloadInfo = new PayloadInfoHeader (payloadOffsetBytes, payloadSizeBytes);
        }

        /// <summary>
        /// The prefix array is cleared in place rather than replaced, because the Prefix accessor
        /// hands out this same array and callers may still hold it.
        /// </summary>
        public void Reset () {
            for (int index=0; index < DEFAULT_PREFIX_LENGTH; index++) {
                _Prefix[index] = 0;
            }
            _Version = 0;
            _Size = 0;
            _ProtocolVersion = 0;
            _PayloadType = 0;
            _PayloadInstance = 0;
            _PayloadInfo.Reset ();
        }

        /// <summary>
        /// Prefix bytes are copied one by one, not by sharing the reference, so the two headers
        /// never share a prefix buffer.
        /// </summary>
        public void CopyFrom (StandardExportHeader otherHeader) {
            // A null otherHeader throws NullReferenceException here, before any field changes,
            // unlike PayloadInfoHeader.CopyFrom, which throws ArgumentNullException.
            for (int index=0; index < DEFAULT_PREFIX_LENGTH; index++) {
                _Prefix[index] = otherHeader.Prefix[index];
            }
            _Version = otherHeader.Version;
            _Size = otherHeader.Size;
            _ProtocolVersion = otherHeader.ProtocolVersion;
            _PayloadType = otherHeader.PayloadType;
            _PayloadInstance = otherHeader.PayloadInstance;
            _PayloadInfo.CopyFrom (otherHeader.PayloadInfo);
        }

        /// <summary>
        /// Read a StandardExportHeader from the binary read stream.
        /// </summary>
        /// <param name="binaryReader">The binary reader providing access to the datastream.</param>
        /// <param name="bytesAvailable">The number of bytes remaining in the datastream.</param>
        /// <returns>True if the datastream is known, false otherwise.</returns>
        public bool FromStream (BinaryReader binaryReader, int bytesAvailable) {
            // Only the reader is checked; the byte count below decides whether the stream is long
            // enough.
            if (binaryReader == null) {
                throw new ArgumentNullException ("binaryReader");
            }

            // Validate the amount of remaining bytes
            if (bytesAvailable < DEFAULT_EXPORT_HEADER_SIZE_BYTES) {
                // The 44 bytes are the 24-byte prefix, four UInt16 fields (8 bytes), the UInt32
                // instance (4 bytes) and the 8-byte payload info.
                return false;
            }
            
            // read the prefix
            binaryReader.Read (_Prefix, 0, DEFAULT_PREFIX_LENGTH);
            // Fields are read in this fixed order right after the prefix; ToStream writes them in
            // the same order so a written header reads back unchanged.
            _Version = binaryReader.ReadUInt16 ();
            _Size = binaryReader.ReadUInt16 ();
            _ProtocolVersion = binaryReader.ReadUInt16 ();
            _PayloadType = binaryReader.ReadUInt16 ();
            _PayloadInstance = binaryReader.ReadUInt32 ();
            // Its true result is ignored; a stream that ends early throws from the reads instead.
            _PayloadInfo.FromStream (binaryReader);

            // Only the three remote-export types count as known. Any other type returns false, but
            // every field has already been overwritten with what was read.
            if ((_PayloadType != EXPORT_HEADER_3DTOF_CAPTURE) &&
                (_PayloadType != EXPORT_HEADER_MODBUS_PROTOCOL_CAPTURE) && 
                (_PayloadType != EXPORT_HEADER_MODBUS_DATA_CAPTURE)) {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Writes 24 + 8 + 4 + 8 = 44 bytes, the same as DEFAULT_EXPORT_HEADER_SIZE_BYTES, because
        /// _Prefix always holds 24 bytes.
        /// </summary>
        public bool ToStream (BinaryWriter writer) {
            writer.Write (_Prefix);
            writer.Write (_Version);
            writer.Write (_Size);
            writer.Write (_ProtocolVersion);
            writer.Write (_PayloadType);
            writer.Write (_PayloadInstance);
            PayloadInfo.ToStream (writer);
            return true;
        }

        #region Public Accessors

        /// <summary>
        /// Returns the internal array itself, so writes into it change this header's prefix.
        /// </summary>
        public byte [] Prefix {
            get { return _Prefix; }
        }

        public UInt16 Version {
            get { return _Version; }
        }

        public UInt16 Size {
            get { return _Size; }
        }

        public UInt16 ProtocolVersion {
            get { return _ProtocolVersion; }
        }

        public UInt16 PayloadType {
            get { return _PayloadType; }
        }

        public UInt32 PayloadInstance {
            get { return _PayloadInstance; }
        }

        public PayloadInfoHeader PayloadInfo {
            get { return _PayloadInfo; }
        }
        #endregion
    }
}

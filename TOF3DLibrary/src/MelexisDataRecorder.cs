/*
 * Records a batch of time-of-flight frames from the capture port and writes a header file
 * describing it. StartCapture marks capturing and connects, and the port's Updated events drive
 * the rest. CONNECTED starts exported-data reception, and each DATA_EXPORT_COMPLETED reads raw
 * bytes into the shared buffer, parses them into a capture and hands it to AddNewCapture. When the
 * list reaches CaptureCount, SaveCaptureList writes the file, the list is cleared, the port is
 * disconnected and capturing ends. A failed connection also ends capturing, and a disconnect does
 * too while discarding a partial batch. Capture parameters can be changed only while not
 * capturing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TOF3DLibrary
{
    public class MelexisDataRecorder
    {
        /// <summary>
        /// ReadData fills this array, and _RawDataStream and _RawDataReader wrap the same array, so
        /// the parser reads exactly the bytes the port just wrote. The stream cannot grow beyond
        /// 1,000,000 bytes.
        /// </summary>
        readonly byte[] _RawDataBuffer = new byte[1000000];
        readonly MemoryStream _RawDataStream;
        readonly BinaryReader _RawDataReader;

        /// <summary>
        /// Connected by StartCapture and disconnected once a batch completes or the connection
        /// drops; its events go to OnMelexisCapturePortEvent.
        /// </summary>
        MelexisCapturePort _melexisCapturePort = new MelexisCapturePort();
        /// <summary>
        /// True from StartCapture until a connection failure, a disconnect or a completed batch;
        /// every parameter setter refuses changes while it is set.
        /// </summary>
        bool _IsCapturing;

        /// <summary>
        /// Frames collected for the current batch; both AddNewCapture and the disconnect handler
        /// touch it, so access goes through _CaptureLock.
        /// </summary>
        List<TOFCapture> _CaptureList = new List<TOFCapture>();
        readonly object _CaptureLock = new object();

        string _CaptureFileName = @"c:\temp\capture.tsf";
        int _CaptureCount = 8;
        /// <summary>
        /// These stay 0 until set and are copied, as unsigned 32-bit values, into the file header
        /// by SaveCaptureList.
        /// </summary>
        int _CaptureIntegrationTimeUsec;
        int _CaptureDistanceUnits;
        int _CaptureTargetDistanceMM;
        int _CaptureGrayPercentage;
        int _CaptureIlluminationPercentage;

        public MelexisDataRecorder()
        {
            _RawDataStream = new MemoryStream(_RawDataBuffer);
            _RawDataReader = new BinaryReader(_RawDataStream);
            _melexisCapturePort.Updated += OnMelexisCapturePortEvent;
        }

        /// <summary>
        /// _IsCapturing is set before Connect so that a CONNECTION_FAILED event can clear it again.
        /// A second call while capturing does nothing, so the port is never connected twice. The
        /// endpoints and port number are fixed.
        /// </summary>
        public void StartCapture()
        {
            if (!_IsCapturing)
            {
                _IsCapturing = true;
                _melexisCapturePort.Connect("192.168.0.10", "192.168.0.100", 10001);
            }
        }

        public bool IsCapturing
        {
            get
            {
                return _IsCapturing;
            }
        }

        public string CaptureFileName
        {
            get
            {
                return _CaptureFileName;
            }
            set
            {
                // The same guard heads every setter, keeping the header parameters constant for
                // the batch being recorded.
                if (_IsCapturing)
                    throw new Exception("Can not change capture parameters when capturing");

                // Only names shorter than three characters are rejected; the path itself is first
                // used when SaveCaptureList opens it.
                if (value.Length < 3)
                    throw new Exception("Invalid CaptureFileName");

                if (value != _CaptureFileName)
                    _CaptureFileName = value;
            }
        }

        public int CaptureCount
        {
            get
            {
                return _CaptureCount;
            }
            set
            {
                if (_IsCapturing)
                    throw new Exception("Can not change capture parameters when capturing");

                if ((value < 1) || (value > 100))
                    throw new Exception("Invalid CaptureCount");

                if (value != _CaptureCount)
                    _CaptureCount = value;
            }
        }

        public int CaptureIntegrationTimeUsec
        {
            get
            {
                return _CaptureIntegrationTimeUsec;
            }
            set
            {
                if (_IsCapturing)
                    throw new Exception("Can not change capture parameters when capturing");

                if ((value < 1) || (value > 1000000))
                    throw new Exception("Invalid CaptureIntegrationTimeUsec");

                if (value != _CaptureIntegrationTimeUsec)
                    _CaptureIntegrationTimeUsec = value;
            }
        }

        public int CaptureDistanceUnits
        {
            get
            {
                return _CaptureDistanceUnits;
            }
            set
            {
                if (_IsCapturing)
                    throw new Exception("Can not change capture parameters when capturing");

                if ((value < 1) || (value > 1000000))
                    throw new Exception("Invalid CaptureDistanceUnits");

                if (value != _CaptureDistanceUnits)
                    _CaptureDistanceUnits = value;
            }
        }

        public int CaptureTargetDistanceMM
        {
            get
            {
                return _CaptureTargetDistanceMM;
            }
            set
            {
                if (_IsCapturing)
                    throw new Exception("Can not change capture parameters when capturing");

                if ((value < 1) || (value > 100000000))
                    throw new Exception("Invalid CaptureTargetDistanceMM");

                if (value != _CaptureTargetDistanceMM)
                    _CaptureTargetDistanceMM = value;
            }
        }

        public int CaptureGrayPercentage
        {
            get
            {
                return _CaptureGrayPercentage;
            }
            set
            {
                if (_IsCapturing)
                    throw new Exception("Can not change capture parameters when capturing");

                // Unlike the other numeric parameters, 0 is allowed here and in
                // CaptureIlluminationPercentage.
                if ((value < 0) || (value > 100))
                    throw new Exception("Invalid CaptureGrayPercentage");

                if (value != _CaptureGrayPercentage)
                    _CaptureGrayPercentage = value;
            }
        }

        public int CaptureIlluminationPercentage
        {
            get
            {
                return _CaptureIlluminationPercentage;
            }
            set
            {
                if (_IsCapturing)
                    throw new Exception("Can not change capture parameters when capturing");

                if ((value < 0) || (value > 100))
                    throw new Exception("Invalid CaptureIlluminationPercentage");

                if (value != _CaptureIlluminationPercentage)
                    _CaptureIlluminationPercentage = value;
            }
        }

        /// <summary>
        /// Appends one parsed frame and, when that frame completes the batch, saves and stops. With
        /// CaptureCount 8, the eighth call writes the file with a count of 8, empties the list,
        /// disconnects a connected port and clears _IsCapturing. The next batch then needs another
        /// StartCapture.
        /// </summary>
        void AddNewCapture(TOFCapture newCapture)
        {
            if (newCapture == null)
                throw new ArgumentNullException("newCapture");

            lock (_CaptureLock)
            {
                _CaptureList.Add(newCapture);

                // The list cannot be empty here because CaptureCount is at least 1, which
                // SaveCaptureList relies on when it reads _CaptureList[0].
                if (_CaptureList.Count >= _CaptureCount)
                {
                    SaveCaptureList();

                    _CaptureList.Clear();
                    
                    if (_melexisCapturePort.IsConnected)
                        _melexisCapturePort.Disconnect(false);

                    _IsCapturing = false;
                }
            }
        }

        /// <summary>
        /// Writes a 208-byte header made of a 32-byte ID, version, size, a 128-byte description, 8
        /// reserved bytes and eight 32-bit values: 32+4+4+128+8+32 = 208, matching v3StructSize.
        /// Width and height come from the first capture, and the rest comes from the configured
        /// parameters. It runs while AddNewCapture holds _CaptureLock, and C# locks are re-entrant,
        /// so the lock taken here does not block.
        /// </summary>
        void SaveCaptureList()
        {
            byte[] strBytes;

            byte[] idV3Bytes = new byte[32];
            UInt32 v3StructVersion = 1;
            UInt32 v3StructSize = 208;

            byte[] desc3 = new byte[128];
            byte[] reserved3 = new byte[8];

            UInt32 _ImageWidth = Convert.ToUInt32(_CaptureList[0].ImageWidth);
            UInt32 _ImageHeight = Convert.ToUInt32(_CaptureList[0].ImageHeight);
            UInt32 _IntegrationTimeUsec = Convert.ToUInt32(_CaptureIntegrationTimeUsec);
            UInt32 _DistanceUnitsMM = Convert.ToUInt32(_CaptureDistanceUnits);
            UInt32 _TargetDistanceMM = Convert.ToUInt32(_CaptureTargetDistanceMM);
            UInt32 _GrayPercentage = Convert.ToUInt32(_CaptureGrayPercentage);
            UInt32 _IlluminationPercentage = Convert.ToUInt32(_CaptureIlluminationPercentage);
            // This local shadows the field and holds the number of frames actually in the list.
            UInt32 _CaptureCount = Convert.ToUInt32(_CaptureList.Count);

            strBytes = System.Text.Encoding.ASCII.GetBytes("*****Vortex 3D Data Package*****");
            // The ID string is 32 characters, so copying 31 leaves the field's last byte zero.
            Array.Copy(strBytes, idV3Bytes, 31);

            strBytes = System.Text.Encoding.ASCII.GetBytes("Melexis EVK75123");
            // Longer descriptions are cut to 128 bytes, and shorter ones leave the rest of the
            // field zero-filled.
            if (strBytes.Length > 127)
                Array.Copy(strBytes, desc3, 128);
            else
                Array.Copy(strBytes, desc3, strBytes.Length);

            reserved3[0] = 1;
            reserved3[1] = 2;
            reserved3[2] = 10;
            reserved3[3] = 11;
            reserved3[4] = 12;
            reserved3[5] = 0;
            reserved3[6] = 0;
            reserved3[7] = 0;

            // FileMode.Create replaces any existing file of that name.
            FileStream saveStream = new FileStream(_CaptureFileName, FileMode.Create);
            BinaryWriter saveWriter = new BinaryWriter(saveStream);

            // The write order defines the layout: ID at offset 0, version at 32, size at 36,
            // description at 40 and reserved bytes at 168. Width, height, integration time,
            // distance units, target distance, gray, illumination and count follow at 176 through
            // 204, each little-endian as BinaryWriter writes them.
            saveWriter.Write(idV3Bytes);
            saveWriter.Write(v3StructVersion);
            saveWriter.Write(v3StructSize);
            saveWriter.Write(desc3);
            saveWriter.Write(reserved3);
            saveWriter.Write(_ImageWidth);
            saveWriter.Write(_ImageHeight);
            saveWriter.Write(_IntegrationTimeUsec);
            saveWriter.Write(_DistanceUnitsMM);
            saveWriter.Write(_TargetDistanceMM);
            saveWriter.Write(_GrayPercentage);
            saveWriter.Write(_IlluminationPercentage);
            saveWriter.Write(_CaptureCount);

            lock (_CaptureLock)
            {
            }

            saveWriter.Close();
            saveStream.Close();
        }

        /// <summary>
        /// Dispatches port events; other event types are ignored.
        /// </summary>
        void OnMelexisCapturePortEvent(object sender, CommandPortEventArgs e)
        {
            if (e.EventType == CommandPortEventType.CONNECTED)
            {
                _melexisCapturePort.StartReceiveExportedData();
            }
            else if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
            {
                _IsCapturing = false;
            }
            else if (e.EventType == CommandPortEventType.DISCONNECTED)
            {
                // Frames of an unfinished batch are dropped, so the next StartCapture begins with
                // an empty list.
                _melexisCapturePort.Disconnect(false);
                lock (_CaptureLock)
                {
                    _CaptureList.Clear();
                }
                _IsCapturing = false;
            }
            else if (e.EventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
            {
                MelexisCapture newCapture = new MelexisCapture();
                int exportedBytes = 0;

                // ReadData reports the byte count through exportedBytes; if it fails, the frame is
                // skipped and capturing continues.
                if (!_melexisCapturePort.ReadData(_RawDataBuffer, ref exportedBytes))
                    return;

                // _RawDataReader reads the buffer ReadData just filled, and a frame that fails to
                // parse is dropped without touching the list.
                if (!newCapture.ParseFromStream("Melexis EVK75123", _RawDataReader, exportedBytes, _melexisCapturePort.FrameNumber, MelexisCapture.TofParameters))
                    return;

                AddNewCapture(newCapture);
            }
        }
    }
}

/*
 * Turns one received sensor frame, read through a seekable BinaryReader, into sensor parameters
 * taken from its header and per-pixel Int16 image buffers inherited from TOFCapture.
 * ParseFromStream reads the leading bytes to choose between the release and legacy header formats.
 * The chosen parser reads its header, flags whether selected inputs changed, copies header fields
 * into the caller's TOFParameters and calls Initialize; ParseDataPackages then reads each listed
 * payload into its buffer in stream order. The two header objects and the prefix buffer belong to
 * the instance and are reused for every frame. A static default parameter set and a loader for
 * four phase files sit alongside.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;


namespace TOF3DLibrary
{
    public class BannerCapture : TOFCapture
    {
        #region Static fields

        /// <summary>
        /// Default parameter set shared by every instance; ParseFromRawFiles copies it into a fresh
        /// TOFParameters rather than changing it, so edits here change that loader's starting
        /// values too.
        /// </summary>
        public static TOFParameters TofParameters;

        #endregion

        #region Construction

        static BannerCapture()
        {
            // The FOV values set after this call are what a copy of these defaults carries; the
            // release parser later overwrites FOV from each frame header, while the legacy parser
            // leaves FOV as it finds it.
            TofParameters = new TOFParameters("192.168.0.11", "0.0.0.0", 32200, "Banner", "3DTFQVGA02P", 3.3f, 0.015f,
                                              0, 10, 1200, 50, 4000, -10000, 10000, -10000, 10000, 50, 3500);
            // For safety, first pixel searched is 16,8 to avoid possible corruption if 
            //  miss-sizing by app change these values
            TofParameters.FOVLeft = 16;
            TofParameters.FOVTop = 8;
            TofParameters.FOVRight = 303;
            TofParameters.FOVBottom = 231;
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Parse targets reused for every frame of their format, so after each parse they hold only
        /// the latest header's values.
        /// </summary>
        private BannerImageHeader.LegacyVersion _LegacyHeader = new BannerImageHeader.LegacyVersion();
        /// <summary>
        /// The object CaptureHeader returns, so callers holding it see its contents replaced on the
        /// next release-format parse; legacy frames leave it unchanged.
        /// </summary>
        private BannerImageHeader.ReleaseVersion _ReleaseHeader = new BannerImageHeader.ReleaseVersion();
        /// <summary>
        /// Scratch space for the format prefix; STANDARD_BLOCK_HEADER_MAX_PREFIX_LENGTH must not
        /// exceed its 100 bytes, or the Read and GetString calls that use it throw.
        /// </summary>
        private byte[] _ParsePrefixBuffer = new byte[100];
        #endregion

        #region Parsing

        /// <summary>
        /// Masks the top four bits of the sample: if they equal 0x8 the sample is replaced with
        /// -30000 and false is returned, otherwise it passes through unchanged. For example, raw
        /// 0x8123 (negative as Int16) sign-extends, masks to 0x8000 and becomes -30000, while raw
        /// 0x9000 masks to 0x9000 and is kept.
        /// </summary>
        private bool RemapDCSValue(Int16 rawValue, ref Int16 newValue)
        {
            if ((rawValue & 0xF000) == 0x8000)
            {
                newValue = -30000;
                return false;
            }
            else
            {
                newValue = rawValue;
                return true;
            }
        }

        /// <summary>
        /// Checks that writing bufferHeight rows of bufferWidth values, with each row starting
        /// imageWidth entries after the previous one, stays inside buffer. Zero or negative
        /// dimensions mean nothing will be written, so they pass even with a null buffer. The last
        /// index written is (bufferHeight - 1) * imageWidth + bufferWidth - 1. For example, 319 by
        /// 204 with stride 320 needs a length of at least 203 * 320 + 319 = 65279.
        /// </summary>
        private static bool FitsBuffer(int bufferWidth, int bufferHeight, int imageWidth, Array buffer)
        {
            if (bufferWidth <= 0 || bufferHeight <= 0)
                return true;
            if (buffer == null || imageWidth < bufferWidth)
                return false;
            // The product is computed in long so that large dimensions cannot overflow int and
            // slip past the length test.
            return (long)(bufferHeight - 1) * imageWidth + bufferWidth <= buffer.Length;
        }

        /// <summary>
        /// Parses a single 2D array sensor buffer. Assumes centered and right-justified image buffers
        /// </summary>
        private bool ParseDCSFrame(BinaryReader dataReader, int dataLength, int bufferWidth, int bufferHeight, int imageWidth, Int16[] dcsBuffer)
        {
            // Reads bufferWidth * bufferHeight little-endian Int16 samples in row order and writes
            // each row at the start of a stride-imageWidth row; columns from bufferWidth up to
            // imageWidth are left untouched. A stream that ends early makes ReadInt16 throw
            // EndOfStreamException, which is not caught here.
            int j = 0;
            Int16 value1 = 0;
            Int16 value2 = 0;

            // Returning before any read leaves the stream position unchanged when the buffer is
            // too small.
            if (!FitsBuffer(bufferWidth, bufferHeight, imageWidth, dcsBuffer))
                return false;

            for (int r = 0; r < bufferHeight; r++)
            {
                // Each row starts at r * imageWidth. With width 319 and stride 320, row 1 fills
                // indices 320 to 638.
                j = Convert.ToInt32(r * imageWidth);
                for (int c = 0; c < bufferWidth; c++)
                {
                    value1 = dataReader.ReadInt16();
                    // Every sample is stored after remapping, including those replaced with
                    // -30000.
                    RemapDCSValue(value1, ref value2);
                    dcsBuffer[j] = value2;
                    ++j;
                }
            }

            return true;
        }

        /// <summary>
        /// Same row and stride layout and the same size check as ParseDCSFrame, but it stores the
        /// samples unchanged, with no remapping.
        /// </summary>
        private bool ParseInt16Buffer(BinaryReader dataReader, int dataLength, int bufferWidth, int bufferHeight, int imageWidth, Int16[] buffer)
        {
            int j = 0;
            Int16 value = 0;

            if (!FitsBuffer(bufferWidth, bufferHeight, imageWidth, buffer))
                return false;

            for (int r = 0; r < bufferHeight; r++)
            {
                j = Convert.ToInt32(r * imageWidth);
                for (int c = 0; c < bufferWidth; c++)
                {
                    value = dataReader.ReadInt16();
                    buffer[j] = value;
                    ++j;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the header's payloads in the order listed in payloadTypes, each one consuming
        /// bufferWidth * bufferHeight Int16 values from wherever the previous one stopped. The list
        /// order must therefore match the byte order of the stream. Each successful payload is
        /// marked with SetDataPackageIncluded. On an unknown code or a buffer that does not fit, it
        /// returns false, and the payloads already read stay filled and marked.
        /// </summary>
        private bool ParseDataPackages(BinaryReader dataReader, int dataLength, int imageWidth, int imageHeight,
                                       int displayImageWidth, int totalPayloadEntries, byte[] payloadTypes)
        {
            // A count larger than the type list would index past its end. A count of zero or less
            // skips the loop and returns true without reading anything.
            if (totalPayloadEntries > 0 && (payloadTypes == null || totalPayloadEntries > payloadTypes.Length))
                return false;

            for (int i = 0; i < totalPayloadEntries; i++)
            {
                // Raw, corrected and DCS payloads share the same read loop and differ only in
                // their destination field; the four DCS cases go through ParseDCSFrame so flagged
                // samples get remapped.
                switch (payloadTypes[i])
                {
                    #region raw buffers

                    case TOFCapture.DATA_SET_RAW_AMPLITUDES:
                        if (!ParseInt16Buffer(dataReader, dataLength, imageWidth, imageHeight,
                                              Convert.ToInt32(displayImageWidth), _RawAmplitudes))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_AMPLITUDES);
                        break;

                    case TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES:
                        if (!ParseInt16Buffer(dataReader, dataLength, imageWidth, imageHeight, 
                                              Convert.ToInt32(displayImageWidth), _RawDistancesMM))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES);
                        break;

                    case TOFCapture.DATA_SET_RAW_Xs:
                        if (!ParseInt16Buffer(dataReader, dataLength, imageWidth, imageHeight,
                                              Convert.ToInt32(displayImageWidth), _RawXsMM))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_Xs);
                        break;

                    case TOFCapture.DATA_SET_RAW_Ys:
                        if (!ParseInt16Buffer(dataReader, dataLength, imageWidth, imageHeight,
                                              Convert.ToInt32(displayImageWidth), _RawYsMM))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_Ys);
                        break;

                    case TOFCapture.DATA_SET_RAW_Zs:
                        if (!ParseInt16Buffer(dataReader, dataLength, imageWidth, imageHeight,
                                              Convert.ToInt32(displayImageWidth), _RawZsMM))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_RAW_Zs);
                        break;

                    #endregion
                    #region filtered buffers

                    case TOFCapture.DATA_SET_CORRECTED_AMPLITUDES:
                        if (!ParseInt16Buffer(dataReader, dataLength, imageWidth, imageHeight,
                                              Convert.ToInt32(displayImageWidth), _FilteredAmplitudes))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES);
                        break;

                    case TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES:
                        if (!ParseInt16Buffer(dataReader, dataLength, imageWidth, imageHeight,
                                              Convert.ToInt32(displayImageWidth), _FilteredDistancesMM))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES);
                        break;

                    case TOFCapture.DATA_SET_CORRECTED_Xs:
                        if (!ParseInt16Buffer(dataReader, dataLength, imageWidth, imageHeight,
                                              Convert.ToInt32(displayImageWidth), _FilteredXsMM))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_Xs);
                        break;

                    case TOFCapture.DATA_SET_CORRECTED_Ys:
                        if (!ParseInt16Buffer(dataReader, dataLength, imageWidth, imageHeight,
                                              Convert.ToInt32(displayImageWidth), _FilteredYsMM))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_Ys);
                        break;

                    case TOFCapture.DATA_SET_CORRECTED_Zs:
                        if (!ParseInt16Buffer(dataReader, dataLength, imageWidth, imageHeight,
                                              Convert.ToInt32(displayImageWidth), _FilteredZsMM))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_CORRECTED_Zs);
                        break;

                    #endregion
                    #region DCS frames

                    case TOFCapture.DATA_SET_DCS_0:
                        if (!ParseDCSFrame(dataReader, dataLength, imageWidth, imageHeight,
                                           Convert.ToInt32(displayImageWidth), _DCS0))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_0);
                        break;

                    case TOFCapture.DATA_SET_DCS_90:
                        if (!ParseDCSFrame(dataReader, dataLength, imageWidth, imageHeight,
                                           Convert.ToInt32(displayImageWidth), _DCS90))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_90);
                        break;


                    case TOFCapture.DATA_SET_DCS_180:
                        if (!ParseDCSFrame(dataReader, dataLength, imageWidth, imageHeight,
                                           Convert.ToInt32(displayImageWidth), _DCS180))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_180);
                        break;


                    case TOFCapture.DATA_SET_DCS_270:
                        if (!ParseDCSFrame(dataReader, dataLength, imageWidth, imageHeight,
                                           Convert.ToInt32(displayImageWidth), _DCS270))
                            return false;
                        this.SetDataPackageIncluded(TOFCapture.DATA_SET_DCS_270);
                        break;

                    #endregion

                    // An unrecognised payload type stops parsing, because its size is unknown and
                    // every later payload would be read from the wrong offset.
                    default: return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Handles headers that lack the release prefix. The parameters passed in are compared with
        /// the new header before they are overwritten, then updated. The frame number passed to
        /// Initialize comes from the header, not from the frameNumber argument.
        /// </summary>
        private bool ParseLegacyFrame(string deviceInfo, BinaryReader dataReader, int dataLength,
                                      int frameNumber, UInt32 clientReceiveMsec, TOFParameters sensorParameters, ref bool inputsChanged)
        {
            UInt32 imageWidth = 0;
            UInt32 imageHeight = 0;

            inputsChanged = false;

            // ParseFromStream has already read the prefix bytes, so the header is parsed again
            // from the start of the stream.
            dataReader.BaseStream.Position = 0;

            if (!_LegacyHeader.Parse(dataReader, dataLength))
                return false;

            imageWidth = _LegacyHeader.ImageWidth;
            // An odd header width becomes the row stride. For example, a header width of 319 gives
            // 320, and 319 values are then read into each 320-entry row.
            if ((imageWidth % 4) != 0)
                imageWidth++;
            imageHeight = _LegacyHeader.ImageHeight;

            #region header

            // This must run before the assignments below, because it compares the previous frame's
            // stored values with the new header. FOV fields are neither compared nor written on
            // this path.
            if (sensorParameters.ImageHeight != imageHeight ||
                sensorParameters.ImageWidth != imageWidth ||
                sensorParameters.ModulationFrequencyHz != _LegacyHeader.ModulationFrequencyHz ||
                sensorParameters.IntegrationTimeUsec != _LegacyHeader.IntegrationUsec ||
                sensorParameters.IlluminationPowerControl != _LegacyHeader.IlluminationPower ||
                sensorParameters.FocalLengthMM != _LegacyHeader.FocalLengthMM ||
                sensorParameters.PixelPitchXMM != _LegacyHeader.PixelPitchmm ||
                sensorParameters.PixelPitchYMM != _LegacyHeader.PixelPitchmm ||
                sensorParameters.CenterXOffsetMM != _LegacyHeader.CenterXOffsetMM ||
                sensorParameters.CenterYOffsetMM != _LegacyHeader.CenterYOffsetMM ||
                sensorParameters.PitchOffsetRadians != _LegacyHeader.PitchOffsetRadians ||
                sensorParameters.RollOffsetRadians != _LegacyHeader.RollOffsetRadians ||
                sensorParameters.YawOffsetRadians != _LegacyHeader.YawOffsetRadians ||
                sensorParameters.VignetteA != _LegacyHeader.VignetteA ||
                sensorParameters.VignetteB != _LegacyHeader.VignetteB ||
                sensorParameters.VignetteC != _LegacyHeader.VignetteC)
            {
                inputsChanged = true;
            }

            // The legacy header provides no identity fields, so fixed vendor, model and serial
            // strings are stored for every legacy frame.
            sensorParameters.VendorID = "Example Sensors Ltd.";
            sensorParameters.ModelID = "3DTFQVGA02P";
            sensorParameters.SerialNumber = "ENG000001";
            sensorParameters.CalibrationID = "";
            sensorParameters.HasDCSFrames = _LegacyHeader.HasDCSFrames;
            sensorParameters.ImageWidth = imageWidth;
            sensorParameters.ImageHeight = imageHeight;
            sensorParameters.ModulationFrequencyHz = _LegacyHeader.ModulationFrequencyHz;
            sensorParameters.IntegrationTimeUsec = _LegacyHeader.IntegrationUsec;
            sensorParameters.IlluminationPowerControl = _LegacyHeader.IlluminationPower;
            sensorParameters.FocalLengthMM = _LegacyHeader.FocalLengthMM;
            sensorParameters.PixelPitchXMM = _LegacyHeader.PixelPitchmm;
            sensorParameters.PixelPitchYMM = _LegacyHeader.PixelPitchmm;
            sensorParameters.CenterXOffsetMM = _LegacyHeader.CenterXOffsetMM;
            sensorParameters.CenterYOffsetMM = _LegacyHeader.CenterYOffsetMM;
            sensorParameters.PitchOffsetRadians = _LegacyHeader.PitchOffsetRadians;
            sensorParameters.RollOffsetRadians = _LegacyHeader.RollOffsetRadians;
            sensorParameters.YawOffsetRadians = _LegacyHeader.YawOffsetRadians;
            sensorParameters.VignetteA = _LegacyHeader.VignetteA;
            sensorParameters.VignetteB = _LegacyHeader.VignetteB;
            sensorParameters.VignetteC = _LegacyHeader.VignetteC;
            sensorParameters.Temperature1 = _LegacyHeader.Temperature1;
            sensorParameters.Temperature2 = _LegacyHeader.Temperature2;
            sensorParameters.Temperature3 = _LegacyHeader.Temperature3;
            sensorParameters.Temperature4 = _LegacyHeader.Temperature4;
            sensorParameters.TriggerType = _LegacyHeader.TriggerType;
            sensorParameters.FrameErrorCode = _LegacyHeader.ErrorCode;

            // Only eight timer ticks are copied here, against sixteen for release headers, so both
            // TimerTicks arrays need at least eight entries.
            for (int i = 0; i < 8; i++)
            {
                sensorParameters.TimerTicks[i] = _LegacyHeader.TimerTicks[i];
            }

            #endregion

            // Initialize receives the parameters after they have been fully updated from this
            // header, so this call must stay after the copying above.
            Initialize(sensorParameters, Convert.ToInt32(_LegacyHeader.FrameNumber));

            // The inclusion record is reset before this frame's payloads are read and marked, so
            // marks from the previous frame do not carry over.
            Array.Clear(_DataPackageIndexes, 0, _DataPackageIndexes.Length);

            // The header's own width is the number of values read per row, and the adjusted width
            // is the stride used in the destination buffers.
            if (!ParseDataPackages(dataReader, dataLength, _LegacyHeader.ImageWidth, _LegacyHeader.ImageHeight,
                                   Convert.ToInt32(imageWidth), _LegacyHeader.TotalPayloadEntries, _LegacyHeader.PayloadType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles headers that start with the release prefix. The steps and their order match
        /// ParseLegacyFrame, but this header also supplies identity, FOV, thresholds, bin-fill,
        /// datum and teach results, CRC values and sixteen timer ticks.
        /// </summary>
        private bool ParseReleaseFrame(UInt16 sensorApplicationID, string deviceInfo, BinaryReader dataReader, int dataLength,
                                       int frameNumber, UInt32 clientReceiveMsec, UInt32 clientReceiveBytes,
                                       TOFParameters sensorParameters, ref bool inputsChanged)
        {
            UInt32 imageWidth = 0;
            UInt32 imageHeight = 0;

            inputsChanged = false;

            // Rewinds past the prefix already read by ParseFromStream so the header parser starts
            // at byte 0.
            dataReader.BaseStream.Position = 0;

            if (!_ReleaseHeader.Parse(dataReader, dataLength))
                return false;


            imageWidth = _ReleaseHeader.ImageWidth;
            // Same stride adjustment as the legacy path, for example a width of 319 becomes 320.
            if ((imageWidth % 4) != 0)
                imageWidth++;
            imageHeight = _ReleaseHeader.ImageHeight;

            #region header

            // Unlike the legacy comparison, a change in any of the four FOV bounds also sets
            // inputsChanged.
            if (sensorParameters.ImageHeight != imageHeight ||
                sensorParameters.ImageWidth != imageWidth ||
                sensorParameters.FOVLeft != _ReleaseHeader.FOVLeft ||
                sensorParameters.FOVTop != _ReleaseHeader.FOVTop ||
                sensorParameters.FOVRight != _ReleaseHeader.FOVRight ||
                sensorParameters.FOVBottom != _ReleaseHeader.FOVBottom ||
                sensorParameters.ModulationFrequencyHz != _ReleaseHeader.ModulationFrequencyHz ||
                sensorParameters.IntegrationTimeUsec != _ReleaseHeader.IntegrationUsec ||
                sensorParameters.IlluminationPowerControl != _ReleaseHeader.IlluminationPower ||
                sensorParameters.FocalLengthMM != _ReleaseHeader.FocalLengthMM ||
                sensorParameters.PixelPitchXMM != _ReleaseHeader.PixelPitchXMM ||
                sensorParameters.PixelPitchYMM != _ReleaseHeader.PixelPitchYMM ||
                sensorParameters.CenterXOffsetMM != _ReleaseHeader.CenterXOffsetMM ||
                sensorParameters.CenterYOffsetMM != _ReleaseHeader.CenterYOffsetMM ||
                sensorParameters.PitchOffsetRadians != _ReleaseHeader.PitchOffsetRadians ||
                sensorParameters.RollOffsetRadians != _ReleaseHeader.RollOffsetRadians ||
                sensorParameters.YawOffsetRadians != _ReleaseHeader.YawOffsetRadians ||
                sensorParameters.VignetteA != _ReleaseHeader.VignetteA ||
                sensorParameters.VignetteB != _ReleaseHeader.VignetteB ||
                sensorParameters.VignetteC != _ReleaseHeader.VignetteC)
            {
                inputsChanged = true;
            }

            sensorParameters.ApplicationID = sensorApplicationID;
            // The application configuration is looked up from the ID given by the caller, not from
            // a value in the header.
            sensorParameters.AppConfig = ApplicationConfig.LookupAppConfig(sensorApplicationID);
            sensorParameters.VendorID = _ReleaseHeader.VendorID;
            sensorParameters.ModelID = _ReleaseHeader.ModelID;
            sensorParameters.SerialNumber = _ReleaseHeader.SerialNumber;
            sensorParameters.DeviceUniqueID = _ReleaseHeader.DeviceUniqueID;
            sensorParameters.SensorName = _ReleaseHeader.SensorName;
            sensorParameters.SoftwareVersion = _ReleaseHeader.FirmwareVersion;
            sensorParameters.CalibrationID = "";
            sensorParameters.BootCount = _ReleaseHeader.BootCount;
            sensorParameters.UpTimeMsec = _ReleaseHeader.UpTimeMsec;
            sensorParameters.FrameNumber = _ReleaseHeader.FrameNumber;
            sensorParameters.MissedTriggers = _ReleaseHeader.MissedTriggersNumber;
            sensorParameters.ClientReceiveMsec = clientReceiveMsec;
            sensorParameters.ClientReceiveBytes = clientReceiveBytes;
            sensorParameters.SnapRetries = _ReleaseHeader.SnapRetries;
            sensorParameters.HasDCSFrames = _ReleaseHeader.HasDCSFrames;
            sensorParameters.AmplitudeMinimum = _ReleaseHeader.MinimumValidAmplitude;
            sensorParameters.AmplitudeMaximum = _ReleaseHeader.MaximumValidAmplitude;
            sensorParameters.DistanceMinimumMM = _ReleaseHeader.MinimumValidDistanceMM;
            sensorParameters.DistanceMaximumMM = _ReleaseHeader.MaximumValidDistanceMM;
            sensorParameters.XMinimumMM = _ReleaseHeader.MinimumValidXMM;
            sensorParameters.XMaximumMM = _ReleaseHeader.MaximumValidXMM;
            sensorParameters.YMinimumMM = _ReleaseHeader.MinimumValidYMM;
            sensorParameters.YMaximumMM = _ReleaseHeader.MaximumValidYMM;
            sensorParameters.ZMinimumMM = _ReleaseHeader.MinimumValidZMM;
            sensorParameters.ZMaximumMM = _ReleaseHeader.MaximumValidZMM;
            sensorParameters.TriggerType = _ReleaseHeader.TriggerType;
            // The release header's frame status fills the same FrameErrorCode field that the
            // legacy path takes from its error code.
            sensorParameters.FrameErrorCode = _ReleaseHeader.FrameStatus;
            sensorParameters.ImageWidth = imageWidth;
            sensorParameters.ImageHeight = imageHeight;
            sensorParameters.FOVLeft = _ReleaseHeader.FOVLeft;
            sensorParameters.FOVTop = _ReleaseHeader.FOVTop;
            sensorParameters.FOVRight = _ReleaseHeader.FOVRight;
            sensorParameters.FOVBottom = _ReleaseHeader.FOVBottom;
            sensorParameters.FOVShiftX = _ReleaseHeader.FOVShiftX;
            sensorParameters.FOVShiftY = _ReleaseHeader.FOVShiftY;
            sensorParameters.FocusMTF = _ReleaseHeader.FocusMTF;
            sensorParameters.FocusContrast = _ReleaseHeader.FocusContrast;
            sensorParameters.ModulationFrequencyHz = _ReleaseHeader.ModulationFrequencyHz;
            sensorParameters.GainMode = _ReleaseHeader.GainMode;
            sensorParameters.DCSMode = _ReleaseHeader.DCSMode;
            sensorParameters.PhaseShiftDegrees = _ReleaseHeader.PhaseShiftDegrees;
            sensorParameters.DutyCyclePercent = _ReleaseHeader.DutyCyclePercent;
            sensorParameters.PreHeatUsec = _ReleaseHeader.PreHeatUsec;
            sensorParameters.PreMixUsec = _ReleaseHeader.PreMixUsec;
            sensorParameters.LowerThreshold = _ReleaseHeader.LowerThreshold;
            sensorParameters.UpperThreshold = _ReleaseHeader.UpperThreshold;
            sensorParameters.IntegrationTimeUsec = _ReleaseHeader.IntegrationUsec;
            sensorParameters.IlluminationPowerControl = _ReleaseHeader.IlluminationPower;
            sensorParameters.FocalLengthMM = _ReleaseHeader.FocalLengthMM;
            sensorParameters.PixelPitchXMM = _ReleaseHeader.PixelPitchXMM;
            sensorParameters.PixelPitchYMM = _ReleaseHeader.PixelPitchYMM;
            sensorParameters.CenterXOffsetMM = _ReleaseHeader.CenterXOffsetMM;
            sensorParameters.CenterYOffsetMM = _ReleaseHeader.CenterYOffsetMM;
            sensorParameters.PitchOffsetRadians = _ReleaseHeader.PitchOffsetRadians;
            sensorParameters.RollOffsetRadians = _ReleaseHeader.RollOffsetRadians;
            sensorParameters.YawOffsetRadians = _ReleaseHeader.YawOffsetRadians;
            sensorParameters.VignetteA = _ReleaseHeader.VignetteA;
            sensorParameters.VignetteB = _ReleaseHeader.VignetteB;
            sensorParameters.VignetteC = _ReleaseHeader.VignetteC;
            sensorParameters.TempCompOffsetMM = _ReleaseHeader.TempCompOffsetMM;
            sensorParameters.Temperature1 = _ReleaseHeader.Temperature1;
            sensorParameters.Temperature2 = _ReleaseHeader.Temperature2;
            sensorParameters.Temperature3 = _ReleaseHeader.Temperature3;
            sensorParameters.Temperature4 = _ReleaseHeader.Temperature4;
            sensorParameters.Temperature5 = _ReleaseHeader.Temperature5;
            sensorParameters.Temperature6 = _ReleaseHeader.Temperature6;
            sensorParameters.Temperature7 = _ReleaseHeader.Temperature7;
            sensorParameters.Temperature8 = _ReleaseHeader.Temperature8;

            // Sixteen entries are copied, so both TimerTicks arrays must hold at least sixteen.
            for (int i = 0; i < 16; i++)
            {
                sensorParameters.TimerTicks[i] = _ReleaseHeader.TimerTicks[i];
            }

            sensorParameters.LaserSafetyIRQTimerTicksArmed = _ReleaseHeader.LaserSafetyIRQTimerTicksArmed;
            sensorParameters.LaserSafetyIRQTimerTicksDetected = _ReleaseHeader.LaserSafetyIRQTimerTicksDetected;
            sensorParameters.LaserSafetyIRQTotalDetections = _ReleaseHeader.LaserSafetyIRQTotalDetections;
            sensorParameters.TotalEthernetLinks = _ReleaseHeader.TotalEthernetLinks;
            sensorParameters.TotalSaturatedPixels = _ReleaseHeader.SaturatedPixelCount;
            sensorParameters.TotalDarkPixels = _ReleaseHeader.DarkPixelCount;
            sensorParameters.TotalInvalidPixels = _ReleaseHeader.InvalidPixelCount;
            sensorParameters.BinFillInputChangeCount = _ReleaseHeader.BinFillInputChangeCount;
            sensorParameters.BinFillInputEnabled = _ReleaseHeader.BinFillInputEnabled;
            sensorParameters.BinFillInputParam1 = _ReleaseHeader.BinFillCoordinateParam1;
            sensorParameters.BinFillInputParam2 = _ReleaseHeader.BinFillCoordinateParam2;
            sensorParameters.BinFillInputParam3 = _ReleaseHeader.BinFillCoordinateParam3;
            sensorParameters.BinFillInputParam4 = _ReleaseHeader.BinFillCoordinateParam4;
            sensorParameters.BinFillInputParam5 = _ReleaseHeader.BinFillCoordinateParam5;
            sensorParameters.BinFillInputParam6 = _ReleaseHeader.BinFillCoordinateParam6;
            sensorParameters.BinFillInputWarningFillPercent = _ReleaseHeader.BinFillInputWarningFillPercent;
            sensorParameters.BinFillInputWarningPeakHeight = _ReleaseHeader.BinFillInputWarningPeakHeight;
            sensorParameters.BinFillInputDiscrete1OutputSetup = _ReleaseHeader.BinFillInputDiscrete1OutputSetup;
            sensorParameters.BinFillInputDiscrete2OutputSetup = _ReleaseHeader.BinFillInputDiscrete2OutputSetup;
            sensorParameters.BinFillInputAlignmentTo4Bytes = _ReleaseHeader.BinFillInputAlignmentTo4Bytes;

            sensorParameters.BinFillResultStatus = _ReleaseHeader.BinFillResultStatus;
            sensorParameters.BinFillResultUneveness = _ReleaseHeader.BinFillResultUneveness;
            sensorParameters.BinFillResultFillPercent = _ReleaseHeader.BinFillResultFillPercent;
            sensorParameters.BinFillResultPeakHeight = _ReleaseHeader.BinFillResultPeakHeight;
            // Convert.ToInt16 is checked, so a count outside the Int16 range raises
            // OverflowException instead of wrapping.
            sensorParameters.BinFillResultItemsCounted = Convert.ToInt16(_ReleaseHeader.BinFillResultItemsCounted);
            sensorParameters.BinFillResultFillPercentWarningExceeded = _ReleaseHeader.BinFillResultFillPercentWarningExceeded;
            sensorParameters.BinFillResultPeakHeightWarningExceeded = _ReleaseHeader.BinFillResultPeakHeightWarningExceeded;
            sensorParameters.BinFillResultDiscrete1OutputState = _ReleaseHeader.BinFillResultDiscrete1OutputState;
            sensorParameters.BinFillResultDiscrete1PFMFrequencyHz = _ReleaseHeader.BinFillResultDiscrete1PFMFrequencyHz;
            sensorParameters.BinFillResultDiscrete2OutputState = _ReleaseHeader.BinFillResultDiscrete2OutputState;
            sensorParameters.BinFillResultDiscrete2PFMFrequencyHz = _ReleaseHeader.BinFillResultDiscrete2PFMFrequencyHz;
            sensorParameters.BinFillResultFillPercent2 = _ReleaseHeader.BinFillResultFillPercent2;
            sensorParameters.BinFillResultVolume = _ReleaseHeader.BinFillResultVolumeMetersCubed;
            sensorParameters.BinFillResultSurfaceArea = _ReleaseHeader.BinFillResultSurfaceAreaMetersSquared;

            sensorParameters.PointCloudPitchAngleDegrees = _ReleaseHeader.PointCloudPitchAngleDegrees;
            sensorParameters.PointCloudRollAngleDegrees = _ReleaseHeader.PointCloudRollAngleDegrees;
            sensorParameters.PointCloudYawAngleDegrees = _ReleaseHeader.PointCloudYawAngleDegrees;

            sensorParameters.Discrete1OutputMode = _ReleaseHeader.Discrete1OutputMode;
            sensorParameters.Discrete2OutputMode = _ReleaseHeader.Discrete2OutputMode;

            sensorParameters.DatumsActive = _ReleaseHeader.DatumsActive;
            sensorParameters.DatumsInUse = _ReleaseHeader.DatumsInUse;
            // Fixed element counts are copied, so Array.Copy throws ArgumentException if either
            // side of these copies is shorter than 16, 8 or 3.
            Array.Copy(_ReleaseHeader.DatumStates, sensorParameters.DatumStates, 16);

            sensorParameters.TeachLocateCount = _ReleaseHeader.TeachLocateCount;
            sensorParameters.TeachLocateDimStatus = _ReleaseHeader.TeachLocateDimStatus;
            sensorParameters.TeachLocateDimCommandID = _ReleaseHeader.TeachLocateDimCommandID;
            Array.Copy(_ReleaseHeader.TeachLocateDimInt16Results, sensorParameters.TeachLocateDimInt16Results, 8);
            Array.Copy(_ReleaseHeader.TeachLocateDimFloatResults, sensorParameters.TeachLocateDimFloatResults, 3);

            // This runs after every parameter field has been set from the header, so Initialize
            // sees the values for this frame.
            Initialize(sensorParameters, Convert.ToInt32(_ReleaseHeader.FrameNumber));

            // The CRC values are copied only here, so after a legacy frame these properties keep
            // whatever the last release frame set.
            CRCExpectedHeader = _ReleaseHeader.CRCExpectedHeaderOnly;
            CRCDetectedHeader = _ReleaseHeader.CRCDetectedHeaderOnly;
            CRCExpectedHeaderAndData = _ReleaseHeader.CRCExpectedHeaderAndData;
            CRCDetectedHeaderAndData = _ReleaseHeader.CRCDetectedHeaderAndData;

            #endregion

            // Clears the previous frame's payload marks before this frame's payloads are parsed.
            Array.Clear(_DataPackageIndexes, 0, _DataPackageIndexes.Length);

            // The header's width is read per row and the adjusted width is the stride; a false
            // result can leave earlier payloads already filled.
            if (!ParseDataPackages(dataReader, dataLength, _ReleaseHeader.ImageWidth, _ReleaseHeader.ImageHeight,
                                   Convert.ToInt32(imageWidth), _ReleaseHeader.TotalPayloadEntries, _ReleaseHeader.PayloadTypes))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Public entry point that chooses a header format from the first bytes of the stream. The
        /// stream must be seekable, because each parser moves Position back to 0. inputsChanged
        /// reports whether the selected inputs differ from those already in sensorParameters.
        /// </summary>
        public bool ParseFromStream(UInt16 sensorApplicationID, string deviceInfo, BinaryReader dataReader, int dataLength,
                                    int frameNumber, UInt32 clientReceiveMsec, UInt32 clientReceiveBytes, 
                                    TOFParameters sensorParameters, ref bool inputsChanged)
        {
            dataReader.BaseStream.Position = 0;
            // Read may return fewer bytes than requested on a short stream; the decode below
            // always uses the full prefix length of the buffer.
            dataReader.Read(_ParsePrefixBuffer, 0, BannerImageHeader.ReleaseVersion.STANDARD_BLOCK_HEADER_MAX_PREFIX_LENGTH);
            string prefix = Encoding.UTF8.GetString(_ParsePrefixBuffer, 0, BannerImageHeader.ReleaseVersion.STANDARD_BLOCK_HEADER_MAX_PREFIX_LENGTH);

            // The match ignores case and only requires the decoded text to start with the release
            // prefix, so trailing bytes in the prefix area do not matter.
            if (prefix.ToUpper().StartsWith(BannerImageHeader.ReleaseVersion.HEADER_PREFIX_3DTOF_ALPHA_IMAGE_EXPORT.ToUpper()))
            {
                return ParseReleaseFrame(sensorApplicationID, deviceInfo, dataReader, dataLength, 
                                         frameNumber, clientReceiveMsec, clientReceiveBytes, sensorParameters, ref inputsChanged);
            }
            else
            {
                // Any stream without the release prefix, including one too short to hold it, is
                // handled as a legacy frame.
                return ParseLegacyFrame(deviceInfo, dataReader, dataLength, 
                                        frameNumber, clientReceiveMsec, sensorParameters, ref inputsChanged);
            }
        }
        #endregion


        #region File-based unit test parsing

        /// <summary>
        /// Builds a capture from four phase files in one folder, using fixed dimensions in place of
        /// a stream header. It returns null if any file cannot be opened.
        /// </summary>
        public static BannerCapture ParseFromRawFiles(string fullPathOnly)
        {
            TOFParameters sensorParameters = new TOFParameters();
            BannerCapture cap = new BannerCapture();

            FileStream inFile = null;
            BinaryReader dataReader = null;
            String fileName = "";
            Int16[] destBuffer = null;

            // The shared defaults are copied first, so FOV and the other fields not set below keep
            // their static values.
            sensorParameters.Copy(TofParameters);
            sensorParameters.ImageWidth = 320;
            sensorParameters.ImageHeight = 204;
            sensorParameters.ModulationFrequencyHz = 20000000;
            sensorParameters.FocalLengthMM = 6.0F;
            sensorParameters.PixelPitchXMM = 15F / 1000F;
            sensorParameters.PixelPitchYMM = 15F / 1000F;
            sensorParameters.HasDCSFrames = true;
            
            // Initialize receives width 320 and height 204 before the DCS buffers are filled, and
            // the fill loop below assumes buffers laid out with that 320 stride.
            cap.Initialize(sensorParameters, 1);

            for (int i = 0; i < 4; i++)
            {
                // Built as the folder followed by a backslash and Phase1.BIN through Phase4.BIN.
                fileName = fullPathOnly + @"\Phase" + (i + 1).ToString() + @".BIN";
                try
                {
                    inFile = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                }
                catch (Exception)
                {
                    return null;
                }

                dataReader = new BinaryReader(inFile);

                // The file order does not follow the name order: Phase2 goes to DCS180 and Phase3
                // to DCS90.
                switch (i)
                {
                    case 0: destBuffer = cap._DCS0; break;
                    case 1: destBuffer = cap._DCS180; break;
                    case 2: destBuffer = cap._DCS90; break;
                    case 3: destBuffer = cap._DCS270; break;
                    default:
                        return null;
                }

                int j = 0;
                Int16 value1 = 0;

                // Process image rows
                for (int r = 0; r < 201; r++)
                {
                    // Rows start at r * 320, and only the first 201 rows and 319 columns are
                    // filled from each file.
                    j = Convert.ToInt32(r * sensorParameters.ImageWidth);
                    // Process image pixels
                    for (int c = 0; c < 319; c++)
                    {
                        value1 = dataReader.ReadInt16();
                        // Each sample is stored as 4096 minus its raw value, so raw 1000 becomes
                        // 3096. Convert.ToInt16 throws OverflowException for raw values below
                        // -28671, where the result would exceed 32767.
                        destBuffer[j] = Convert.ToInt16(4096 - value1);
                        ++j;
                    }
                }

                // Each file is closed before the next one is opened, so an open failure on a later
                // file leaves the earlier files already closed.
                dataReader.Close();
                inFile.Close();
            }

            return cap;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Returns the same reused release header object, not a copy, so its contents follow the
        /// most recent release-format parse.
        /// </summary>
        public BannerImageHeader.ReleaseVersion CaptureHeader { get { return _ReleaseHeader; } }

        #endregion
    }
}

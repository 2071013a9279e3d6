using System;
using System.IO;

namespace TOF3DLibrary
{
    /// <summary>
    /// Helper class to create playback buffers for playback detections.
    /// </summary>
    public class TOFPlaybackBuffer
    {
        // the buffers
        private byte[] _Buffer;
        // memory stream helpers
        private MemoryStream _MemoryStream;
        private BinaryWriter _BinaryWriter;

        /// <summary>
        /// Ctor
        /// </summary>
        public TOFPlaybackBuffer()
        {
        }

        /// <summary>
        /// Legacy playback buffer format, with optional reset and transform flags.
        /// </summary>
        private bool WriteLegacyPlaybackBuffer(TOFCapture playbackCapture, bool supportsTemporalResets, bool supportsTransformsEnabled, bool temporalReset, bool applyTransforms)
        {

            // the image share four buffers of 16-bit signed integers
            // each of them has a number of samples equal to the image
            // width time sessions
            uint shareSize = 2 * playbackCapture.ImageWidth * playbackCapture.ImageHeight;

            // payload header is 18 bytes
            uint payloadHeaderSize = 18;
            // The reserved value tells the receiver which optional Int16 flags follow. Version 3
            // always carries both flags, even when temporal resets are not supported.
            ushort reservedHeader = 1;
            if (supportsTemporalResets && !supportsTransformsEnabled)
            {
                reservedHeader = 2;
                payloadHeaderSize += 2;
            }
            else if (supportsTransformsEnabled)
            {
                reservedHeader = 3;
                payloadHeaderSize += 4;
            }

            // we need to reallocate the buffers if they are not yet allocated
            // or they have changed in size
            if (_Buffer == null)
            {
                _Buffer = new byte[payloadHeaderSize + (4 * shareSize)];
                _MemoryStream = new MemoryStream(_Buffer);
                _BinaryWriter = new BinaryWriter(_MemoryStream);
            }
            else if (_Buffer.Length != payloadHeaderSize + (4 * shareSize))
            {
                _Buffer = new byte[payloadHeaderSize + (4 * shareSize)];
                _MemoryStream = new MemoryStream(_Buffer);
                _BinaryWriter = new BinaryWriter(_MemoryStream);
            }


            // Rewind so a reused writer overwrites from the start instead of running past the end
            // of the fixed-size stream.
            _BinaryWriter.BaseStream.Position = 0;
            // write all header values
            _BinaryWriter.Write(Convert.ToUInt16(reservedHeader));
            _BinaryWriter.Write(Convert.ToUInt16(payloadHeaderSize));
            _BinaryWriter.Write(Convert.ToUInt16(playbackCapture.ImageWidth));
            _BinaryWriter.Write(Convert.ToUInt16(playbackCapture.ImageHeight));
            // This is the package count. It must match the four identifiers and the four payload
            // loops below.
            _BinaryWriter.Write(Convert.ToUInt16(4));
            // the identifiers of the four data packages
            _BinaryWriter.Write(Convert.ToByte((byte)'f'));
            _BinaryWriter.Write(Convert.ToByte((byte)'n'));
            _BinaryWriter.Write(Convert.ToByte((byte)'o'));
            _BinaryWriter.Write(Convert.ToByte((byte)'p'));
            // empty 4 bytes
            _BinaryWriter.Write(Convert.ToByte(0));
            _BinaryWriter.Write(Convert.ToByte(0));
            _BinaryWriter.Write(Convert.ToByte(0));
            _BinaryWriter.Write(Convert.ToByte(0));
            // Each flag is written as an Int16 of 0 or 1, which accounts for the extra 2 bytes
            // counted per flag in payloadHeaderSize.
            if (reservedHeader >= 2)
                _BinaryWriter.Write(Convert.ToInt16(temporalReset));
            if (reservedHeader >= 3)
                _BinaryWriter.Write(Convert.ToInt16(applyTransforms));

            // copy all data packages
            for (int index = 0; index < playbackCapture.FilteredAmplitudes.Length; index++)
            {
                _BinaryWriter.Write(Convert.ToInt16(playbackCapture.FilteredAmplitudes[index]));
            }
            for (int index = 0; index < playbackCapture.FilteredXsMM.Length; index++)
            {
                _BinaryWriter.Write(Convert.ToInt16(playbackCapture.FilteredXsMM[index]));
            }
            for (int index = 0; index < playbackCapture.FilteredYsMM.Length; index++)
            {
                _BinaryWriter.Write(Convert.ToInt16(playbackCapture.FilteredYsMM[index]));
            }
            for (int index = 0; index < playbackCapture.FilteredZsMM.Length; index++)
            {
                _BinaryWriter.Write(Convert.ToInt16(playbackCapture.FilteredZsMM[index]));
            }

            return true;
        }

        /// <summary>
        /// Command based playback buffer format, using literal-value argument packets.
        /// </summary>
        private bool WriteCommandBasedPlaybackBuffer(TOFCapture playbackCapture, bool temporalReset, bool applyTransforms)
        {
            // the image share four buffers of 16-bit signed integers
            uint shareSize = 2 * playbackCapture.ImageWidth * playbackCapture.ImageHeight;
            int usedArguments = 0;

            // Reserve the command header area.
            if (_Buffer == null)
            {
                // The buffer is laid out as HEADER_SIZE bytes of command header followed by the
                // four packages.
                _Buffer = new byte[BannerCapturePortCommand.HEADER_SIZE + (4 * shareSize)];
                _MemoryStream = new MemoryStream(_Buffer);
                _BinaryWriter = new BinaryWriter(_MemoryStream);
            }
            else if (_Buffer.Length != BannerCapturePortCommand.HEADER_SIZE + (4 * shareSize))
            {
                _Buffer = new byte[BannerCapturePortCommand.HEADER_SIZE + (4 * shareSize)];
                _MemoryStream = new MemoryStream(_Buffer);
                _BinaryWriter = new BinaryWriter(_MemoryStream);
            }

            _BinaryWriter.BaseStream.Position = 0;

            // command header: version, command size, command ID, argument count
            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.HEADER_VERSION));
            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.HEADER_SIZE));
            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.COMMAND_PLAYBACK_POINT_CLOUD));
            // The argument count is 6 and must equal the number of real argument entries written
            // below.
            _BinaryWriter.Write(Convert.ToUInt16(6));

            // literal arguments carry the playback package geometry and behavior
            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.ARGUMENT_POINT_CLOUD_PACKAGES));
            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.DATA_TYPE_UINT32));
            _BinaryWriter.Write(Convert.ToUInt32(30));
            usedArguments++;

            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.ARGUMENT_IMAGE_WIDTH));
            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.DATA_TYPE_UINT32));
            _BinaryWriter.Write(Convert.ToUInt32(playbackCapture.ImageWidth));
            usedArguments++;

            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.ARGUMENT_IMAGE_HEIGHT));
            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.DATA_TYPE_UINT32));
            _BinaryWriter.Write(Convert.ToUInt32(playbackCapture.ImageHeight));
            usedArguments++;

            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.ARGUMENT_FORCE_TEMPORAL_RESET));
            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.DATA_TYPE_UINT32));
            _BinaryWriter.Write(Convert.ToUInt32(temporalReset ? 1 : 0));
            usedArguments++;

            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.ARGUMENT_APPLY_TRANSFORMS));
            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.DATA_TYPE_UINT32));
            _BinaryWriter.Write(Convert.ToUInt32(applyTransforms ? 1 : 0));
            usedArguments++;

            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.ARGUMENT_PAYLOAD_SIZE_BYTES));
            _BinaryWriter.Write(Convert.ToUInt16(BannerCapturePortCommand.DATA_TYPE_UINT32));
            // The payload size counts only the package data, not the header. For a 4x3 image it is
            // 96.
            _BinaryWriter.Write(Convert.ToUInt32(4 * shareSize));
            usedArguments++;

            // Unused argument slots are filled with zero entries so the argument table always has
            // MAXIMUM_ARGUMENTS entries and the payload starts at a fixed offset.
            for (int index = usedArguments; index < BannerCapturePortCommand.MAXIMUM_ARGUMENTS; index++)
            {
                _BinaryWriter.Write(Convert.ToUInt16(0));
                _BinaryWriter.Write(Convert.ToUInt16(0));
                _BinaryWriter.Write(Convert.ToUInt32(0));
                usedArguments++;
            }

            // payload uses the same order as the legacy format
            for (int index = 0; index < playbackCapture.FilteredAmplitudes.Length; index++)
            {
                _BinaryWriter.Write(Convert.ToInt16(playbackCapture.FilteredAmplitudes[index]));
            }
            for (int index = 0; index < playbackCapture.FilteredXsMM.Length; index++)
            {
                _BinaryWriter.Write(Convert.ToInt16(playbackCapture.FilteredXsMM[index]));
            }
            for (int index = 0; index < playbackCapture.FilteredYsMM.Length; index++)
            {
                _BinaryWriter.Write(Convert.ToInt16(playbackCapture.FilteredYsMM[index]));
            }
            for (int index = 0; index < playbackCapture.FilteredZsMM.Length; index++)
            {
                _BinaryWriter.Write(Convert.ToInt16(playbackCapture.FilteredZsMM[index]));
            }

            return true;
        }

        /// <summary>
        /// To create the playback buffer for a capture.
        /// </summary>
        /// <param name="playbackCapture">the TOF image capture.</param>
        /// <param name="supportsImageExportControl">the current microcode uses BannerCapturePortCommand.</param>
        /// <param name="supportsTemporalResets">the current microcode supports Reset.</param>
        /// <param name="supportsTransformsEnabled">the current microcode supports transforms.</param>
        /// <param name="temporalReset">Reset microcode's history.</param>
        /// <param name="applyTransforms">Apply Camera to World transform.</param>
        /// <returns>Successful or not.</returns>
        public bool CreateAXYZPlaybackBuffer(TOFCapture playbackCapture, bool supportsImageExportControl, bool supportsTemporalResets, bool supportsTransformsEnabled, bool temporalReset, bool applyTransforms)
        {
            // there is a minimum requirements to use this playback,
            // the capture must contain the four packages representing
            // amplitude, X, Y and Z
            if (!playbackCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) ||
                !playbackCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) ||
                !playbackCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) ||
                !playbackCapture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
            {
                return false;
            }

            // Command-based receivers always get both flags, so the capability flags are used only
            // by the legacy format.
            if (supportsImageExportControl)
            {
                return WriteCommandBasedPlaybackBuffer(playbackCapture, temporalReset, applyTransforms);
            }

            return WriteLegacyPlaybackBuffer(playbackCapture, supportsTemporalResets, supportsTransformsEnabled, temporalReset, applyTransforms);
        }

        /// <summary>
        /// The playback buffer.
        /// </summary>
        public byte[] Buffer
        {
            get { return _Buffer; }
        }
    }
}

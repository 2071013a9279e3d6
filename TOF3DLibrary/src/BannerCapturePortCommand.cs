/*
 * Builds fixed-size binary command buffers for the sensor. Each buffer has an 8-byte header of
 * four uint16 values (version, header size, command code, argument count), followed by
 * MAXIMUM_ARGUMENTS 8-byte slots. Each slot holds a uint16 argument id, a uint16 data type and a
 * uint32 value, and unused slots are zero-filled. BinaryWriter writes every field little-endian.
 */
using System;
using System.IO;

namespace TOF3DLibrary
{
    public class BannerCapturePortCommand
    {
        public static readonly ushort HEADER_VERSION = 1;
        public static readonly ushort MAXIMUM_ARGUMENTS = 8;
        public static readonly ushort SINGLE_ARGUMENT_SIZE = 8;
        /// <summary>
        /// Worked value: 8 + 8 × 8 = 72 bytes; each buffer is exactly this long and the header's
        /// size field repeats it.
        /// </summary>
        public static readonly ushort HEADER_SIZE = Convert.ToUInt16((1 * 8) + (MAXIMUM_ARGUMENTS * SINGLE_ARGUMENT_SIZE)); // bytes
        
        /// <summary>
        /// Data type codes for the slot's type field; both builders here use only DATA_TYPE_UINT32.
        /// </summary>
        public static readonly ushort DATA_TYPE_INT8 = 10;
        public static readonly ushort DATA_TYPE_INT16 = 11;
        public static readonly ushort DATA_TYPE_INT32 = 12;
        public static readonly ushort DATA_TYPE_UINT8 = 20;
        public static readonly ushort DATA_TYPE_UINT16 = 21;
        public static readonly ushort DATA_TYPE_UINT32 = 22;

        /// <summary>
        /// Command codes written into the header's third field.
        /// </summary>
        public static readonly ushort COMMAND_REBOOT_SENSOR = 10;
        public static readonly ushort COMMAND_EXPORT_POINT_CLOUD_IMAGES = 100;
        public static readonly ushort COMMAND_EXPORT_INDUSTRIAL_PROTOCOL_DIAGNOSTICS = 200;
        public static readonly ushort COMMAND_PLAYBACK_POINT_CLOUD = 1000;
        public static readonly ushort COMMAND_PLAYBACK_RAW_DCS_IMAGES = 1001;

        /// <summary>
        /// Argument ids written into a slot's first field; the comments give the meaning of their
        /// values.
        /// </summary>
        public static readonly ushort ARGUMENT_RETURN_ACK = 1; // [value = 0 None, 1 = UINT_8]
        public static readonly ushort ARGUMENT_PAYLOAD_SIZE_BYTES = 10; // [value = UINT32]

        public static readonly ushort ARGUMENT_EXPORT_CONTROL_MODE = 30; // [value = 0 None, 1 = Disable, 2 = Enable]

        public static readonly ushort ARGUMENT_POINT_CLOUD_PACKAGES = 50; // [value = 0 None, 1 = Header Only, 2 = All]

        public static readonly ushort ARGUMENT_IMAGE_WIDTH = 70;
        public static readonly ushort ARGUMENT_IMAGE_HEIGHT = 71;

        public static readonly ushort ARGUMENT_FORCE_TEMPORAL_RESET = 200; // [value = 0 None, 1 = Enable]
        public static readonly ushort ARGUMENT_APPLY_TRANSFORMS = 201; // [value = 0 None, 1 = Enable]

        /// <summary>
        /// Values written into the ARGUMENT_EXPORT_CONTROL_MODE slot.
        /// </summary>
        public static readonly uint VALUE_EXPORT_MODE_OFF = 0;
        public static readonly uint VALUE_EXPORT_MODE_CONTINUOUS = 1;
        public static readonly uint VALUE_EXPORT_MODE_ONE_SHOT = 2;

        /// <summary>
        /// Payload selection codes for the sensor.
        /// </summary>
        public static readonly uint PAYLOADS_DEFAULT = 0;
        public static readonly uint PAYLOADS_CORRECTED_A = 1;
        public static readonly uint PAYLOADS_CORRECTED_R = 2;
        public static readonly uint PAYLOADS_CORRECTED_Z = 5;
        public static readonly uint PAYLOADS_CORRECTED_AR = 20;
        public static readonly uint PAYLOADS_CORRECTED_AXYZ = 30;
        public static readonly uint PAYLOADS_CORRECTED_ARXYZ = 40;
        public static readonly uint PAYLOADS_CORRECTED_XYZ = 50;
        public static readonly uint PAYLOADS_HEADER_ONLY = 9999;

        /// <summary>Creates a byte array for an industrial protocol diagnotics export command.</summary>
        public static byte[] CreateIndustrialProtocolExportCommand(bool isEnabled, bool ackRequested)
        {
            // The header's argument count is 1, or 2 with an ack. Enabled sends export mode 1
            // (continuous) and disabled sends 0.
            BinaryWriter writer = null;
            byte[] commandBuffer = null;
            int totalArgumentsWithData = 0;

            commandBuffer = new byte[HEADER_SIZE];
            writer = new BinaryWriter(new MemoryStream(commandBuffer));

            writer.BaseStream.Position = 0;
            writer.Write(Convert.ToUInt16(HEADER_VERSION));
            writer.Write(Convert.ToUInt16(HEADER_SIZE));
            writer.Write(Convert.ToUInt16(COMMAND_EXPORT_INDUSTRIAL_PROTOCOL_DIAGNOSTICS));
            // Counts only the filled slots, not the zero padding.
            writer.Write(Convert.ToUInt16(ackRequested ? 2 : 1));

            writer.Write(Convert.ToUInt16(ARGUMENT_EXPORT_CONTROL_MODE));
            writer.Write(Convert.ToUInt16(DATA_TYPE_UINT32));
            writer.Write(Convert.ToUInt32(isEnabled ? VALUE_EXPORT_MODE_CONTINUOUS : VALUE_EXPORT_MODE_OFF));
            totalArgumentsWithData++;

            if (ackRequested)
            {
                writer.Write(Convert.ToUInt16(ARGUMENT_RETURN_ACK));
                writer.Write(Convert.ToUInt16(DATA_TYPE_UINT32));
                writer.Write(Convert.ToUInt32(1));
                totalArgumentsWithData++;
            }

            // Pads to eight slots so the buffer is filled exactly. Example with an ack: 8 header
            // bytes + 2 filled slots (16) + 6 zero slots (48) = 72.
            for (int i = totalArgumentsWithData; i < MAXIMUM_ARGUMENTS; i++)
            {
                writer.Write(Convert.ToUInt16(0));
                writer.Write(Convert.ToUInt16(0));
                writer.Write(Convert.ToUInt32(0));
                totalArgumentsWithData++;
            }

            return commandBuffer;
        }

        /// <summary>Creates a byte buffer for a PCP image export esapshot with the specified number of package messages to be returned.</summary>
        public static byte[] CreateImageExportControlCommand(uint exportMode, uint packageIndex, bool ackRequested)
        {
            BinaryWriter writer = null;
            byte[] commandBuffer = null;
            int totalArgumentsWithData = 0;

            commandBuffer = new byte[HEADER_SIZE];
            writer = new BinaryWriter(new MemoryStream(commandBuffer));

            writer.BaseStream.Position = 0;
            writer.Write(Convert.ToUInt16(HEADER_VERSION));
            writer.Write(Convert.ToUInt16(HEADER_SIZE));
            writer.Write(Convert.ToUInt16(COMMAND_EXPORT_POINT_CLOUD_IMAGES));
            // The ack slot, when present, always comes after the mode and package slots.
            writer.Write(Convert.ToUInt16(ackRequested ? 3 : 2));

            writer.Write(Convert.ToUInt16(ARGUMENT_EXPORT_CONTROL_MODE));
            writer.Write(Convert.ToUInt16(DATA_TYPE_UINT32));
            writer.Write(Convert.ToUInt32(exportMode));
            totalArgumentsWithData++;

            writer.Write(Convert.ToUInt16(ARGUMENT_POINT_CLOUD_PACKAGES));
            writer.Write(Convert.ToUInt16(DATA_TYPE_UINT32));
            writer.Write(Convert.ToUInt32(packageIndex));
            totalArgumentsWithData++;

            if (ackRequested)
            {
                writer.Write(Convert.ToUInt16(ARGUMENT_RETURN_ACK));
                writer.Write(Convert.ToUInt16(DATA_TYPE_UINT32));
                writer.Write(Convert.ToUInt32(1));
                totalArgumentsWithData++;
            }

            // Fills the remaining slots with zeros: 6 without an ack, 5 with one, giving 72 bytes
            // either way.
            for (int i = totalArgumentsWithData; i < MAXIMUM_ARGUMENTS; i++)
            {
                writer.Write(Convert.ToUInt16(0));
                writer.Write(Convert.ToUInt16(0));
                writer.Write(Convert.ToUInt32(0));
                totalArgumentsWithData++;
            }

            return commandBuffer;
        }
    }
}

// Stands in for the time-of-flight sensor's export encoder: it lays out what the sensor sends on
// its capture channel (TCP 32200) in the form the library's StandardExportHeader, BannerImageHeader
// (release layout, header version 23, with CRC-32) and IndustrialProtocolCaptureFile read. The
// image planes are the ones the caller hands the stand-in; nothing here is a stored image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SensorStandIn
{
    public static class FrameBuilder
    {
        public const ushort PAYLOAD_3D_CAPTURE = 1000;
        public const ushort PAYLOAD_INDUSTRIAL_MAP = 1100;
        public const ushort PAYLOAD_INDUSTRIAL_DATA = 1101;

        private const int EXPORT_HEADER_SIZE = 44;
        private const int IMAGE_HEADER_SIZE = 1024;
        private const ushort IMAGE_HEADER_VERSION = 23;

        /// <summary>
        /// One image plane: the package type code (2 = amplitude, 1 = distance, 10..12 = X/Y/Z,
        /// 50..53 = DCS, 101/102/110..112 = corrected) and width x height samples, row by row.
        /// </summary>
        public class Plane
        {
            public readonly byte Type;
            public readonly short[] Samples;

            public Plane(byte type, short[] samples)
            {
                Type = type;
                Samples = samples;
            }
        }

        /// <summary>
        /// Standard export header (24-byte prefix, version, size, protocol, payload type, instance,
        /// offset, size) followed by the payload.
        /// </summary>
        public static byte[] Export(ushort payloadType, int protocolVersion, uint instance, byte[] payload)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            WriteFixedText(writer, "SENSORCO:VP006: STDEXPORT", 24);
            writer.Write((ushort)1);
            writer.Write((ushort)EXPORT_HEADER_SIZE);
            writer.Write((ushort)protocolVersion);
            writer.Write(payloadType);
            writer.Write(instance);
            writer.Write(0u);
            writer.Write((uint)payload.Length);
            writer.Write(payload);
            return stream.ToArray();
        }

        /// <summary>
        /// A 3D capture payload: the 1024-byte image header describing the sensor and the frame,
        /// then each plane. When damagePayload is set, one payload bit is flipped after the CRCs
        /// were taken, as a transmission fault would.
        /// </summary>
        public static byte[] Capture(ParameterTable parameters, uint frameNumber, uint bootCount, uint upTimeMsec,
                                     ushort width, ushort height, IList<Plane> planes, bool damagePayload)
        {
            int planeBytes = width * height * 2;
            byte[] frame = new byte[IMAGE_HEADER_SIZE + planes.Count * planeBytes];
            BinaryWriter writer = new BinaryWriter(new MemoryStream(frame));

            WriteFixedText(writer, "BANNER:VP007: IMG.EXP", 24);
            writer.Write(IMAGE_HEADER_VERSION);
            writer.Write((ushort)IMAGE_HEADER_SIZE);
            WriteFixedText(writer, "", 64);                                  // vendor
            WriteFixedText(writer, parameters.Get("Model"), 64);
            WriteFixedText(writer, parameters.Get("Serial"), 32);
            WriteFixedText(writer, parameters.Get("DeviceUniqueID"), 32);
            WriteFixedText(writer, parameters.Get("FWVersionExt"), 32);
            writer.Write(bootCount);
            writer.Write(upTimeMsec);
            writer.Write(frameNumber);
            writer.Write((ushort)1);                                         // frame status: success
            writer.Write((ushort)0);                                         // snap retries
            writer.Write((ushort)parameters.GetInteger("integration"));
            writer.Write((ushort)parameters.GetInteger("IlluminationPower"));
            writer.Write((uint)parameters.GetInteger("FMOD"));
            writer.Write((ushort)0);                                         // trigger type
            writer.Write(width);
            writer.Write(height);
            writer.Write((ushort)0);                                         // FOV left, top, right, bottom
            writer.Write((ushort)0);
            writer.Write((ushort)(width - 1));
            writer.Write((ushort)(height - 1));
            writer.Write(0u);                                                // not flipped
            writer.Write((ushort)planes.Count);
            for (int i = 0; i < 16; i++)
            {
                writer.Write(i < planes.Count ? planes[i].Type : (byte)0);
            }
            for (int i = 0; i < 16; i++)
            {
                writer.Write(i < planes.Count ? (uint)(IMAGE_HEADER_SIZE + i * planeBytes) : 0u);
            }
            for (int i = 0; i < 16; i++)
            {
                writer.Write(i < planes.Count ? (uint)planeBytes : 0u);
            }
            writer.Write(0u);                                                // missed triggers

            writer.Write((ushort)parameters.GetInteger("GainMode"));         // offset 444
            writer.Write((ushort)parameters.GetInteger("DCSMode"));
            writer.Write((short)parameters.GetInteger("PhaseShift"));
            writer.Write((ushort)parameters.GetInteger("DutyCycle"));
            writer.Write((ushort)parameters.GetInteger("IlluminationPreHeat"));
            writer.Write((ushort)parameters.GetInteger("IlluminationPreMix"));
            writer.Write((ushort)parameters.GetInteger("LowerLimit"));
            writer.Write((ushort)parameters.GetInteger("UpperLimit"));
            writer.Seek(468, SeekOrigin.Begin);
            writer.Write((short)parameters.GetInteger("DiscreteOutputMode"));

            writer.Seek(624, SeekOrigin.Begin);
            writer.Write((float)parameters.GetReal("FocalLength"));
            writer.Write((float)parameters.GetReal("PixelPitchX"));
            writer.Write((float)parameters.GetReal("PixelPitchY"));
            writer.Write((float)parameters.GetReal("PointCloudPitchDegrees"));
            writer.Write((float)parameters.GetReal("PointCloudRollDegrees"));
            writer.Write((float)parameters.GetReal("PointCloudYawDegrees"));

            writer.Seek(784, SeekOrigin.Begin);
            writer.Write((short)parameters.GetInteger("PhaseShift"));

            writer.Seek(972, SeekOrigin.Begin);
            WriteFixedText(writer, parameters.Get("SensorName"), 32);

            writer.Seek(IMAGE_HEADER_SIZE, SeekOrigin.Begin);
            foreach (Plane plane in planes)
            {
                for (int i = 0; i < width * height; i++)
                {
                    writer.Write(plane.Samples[i]);
                }
            }

            // the header CRC skips the 8 CRC bytes; the header-and-data CRC carries on from it
            uint headerCrc = Crc32.Update(Crc32.SEED, frame, 0, IMAGE_HEADER_SIZE - 8);
            uint frameCrc = Crc32.Update(headerCrc, frame, IMAGE_HEADER_SIZE, frame.Length - IMAGE_HEADER_SIZE);
            writer.Seek(IMAGE_HEADER_SIZE - 8, SeekOrigin.Begin);
            writer.Write(headerCrc);
            writer.Write(frameCrc);

            if (damagePayload && frame.Length > IMAGE_HEADER_SIZE)
            {
                frame[IMAGE_HEADER_SIZE] ^= 0x01;
            }
            return frame;
        }

        /// <summary>
        /// An industrial protocol register map, header version 3: buffer sizes, coil and register
        /// counts, protocol type, then 28-byte coil records and 44-byte register records.
        /// </summary>
        public static byte[] IndustrialMap(int protocolType, IList<IndustrialRegister> inbound, IList<IndustrialRegister> outbound)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((ushort)3);
            writer.Write((ushort)20);
            writer.Write((ushort)BufferBytes(inbound));
            writer.Write((ushort)BufferBytes(outbound));
            writer.Write((ushort)0);                                         // no coils in, out
            writer.Write((ushort)0);
            writer.Write((ushort)inbound.Count);
            writer.Write((ushort)outbound.Count);
            writer.Write((ushort)protocolType);
            writer.Write((ushort)0);
            foreach (IndustrialRegister register in inbound)
            {
                register.Write(writer);
            }
            foreach (IndustrialRegister register in outbound)
            {
                register.Write(writer);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// One industrial protocol event, header version 4: client type, client address, uptime,
        /// event index, change counts, then the inbound and outbound buffers.
        /// </summary>
        public static byte[] IndustrialEvent(int clientType, byte[] clientAddress, uint upTimeMsec, uint eventIndex,
                                             uint inboundChanges, uint outboundChanges, byte[] inbound, byte[] outbound)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((ushort)4);
            writer.Write((ushort)32);
            writer.Write((uint)clientType);
            writer.Write(clientAddress, 0, 4);
            writer.Write(upTimeMsec);
            writer.Write(eventIndex);
            writer.Write(inboundChanges);
            writer.Write(outboundChanges);
            writer.Write((ushort)inbound.Length);
            writer.Write((ushort)outbound.Length);
            writer.Write(inbound);
            writer.Write(outbound);
            return stream.ToArray();
        }

        public static int BufferBytes(IList<IndustrialRegister> registers)
        {
            int total = 0;
            foreach (IndustrialRegister register in registers)
            {
                total = Math.Max(total, (register.StartRegister + register.TotalRegisters) * 2);
            }
            return total;
        }

        public static void WriteFixedText(BinaryWriter writer, string text, int length)
        {
            byte[] field = new byte[length];
            byte[] bytes = Encoding.ASCII.GetBytes(text ?? "");
            Array.Copy(bytes, field, Math.Min(bytes.Length, length));
            writer.Write(field);
        }
    }

    /// <summary>
    /// One register block of the industrial protocol map, as the caller describes it.
    /// Data type codes: 2 = INT16, 3 = INT32, 5 = UINT16, 6 = UINT32, 10 = FLOAT, 50 = BITS.
    /// </summary>
    public class IndustrialRegister
    {
        public readonly string ID;
        public readonly string Unit;
        public readonly int StartRegister;
        public readonly int TotalRegisters;
        public readonly uint DataType;

        public IndustrialRegister(string id, string unit, int startRegister, int totalRegisters, uint dataType)
        {
            ID = id;
            Unit = unit;
            StartRegister = startRegister;
            TotalRegisters = totalRegisters;
            DataType = dataType;
        }

        public void Write(BinaryWriter writer)
        {
            FrameBuilder.WriteFixedText(writer, ID.Length > 23 ? ID.Substring(0, 23) : ID, 24);
            FrameBuilder.WriteFixedText(writer, Unit.Length > 7 ? Unit.Substring(0, 7) : Unit, 8);
            writer.Write((ushort)StartRegister);
            writer.Write((ushort)TotalRegisters);
            writer.Write(DataType);
            writer.Write(0u);
            writer.Write(0u);
        }
    }

    /// <summary>
    /// CRC-32 as the sensor computes it: reflected polynomial 0xEDB88320, seeded with 0xFFFFFFFF,
    /// no final XOR.
    /// </summary>
    public static class Crc32
    {
        public const uint SEED = 0xFFFFFFFF;

        public static uint Update(uint crc, byte[] bytes, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return crc;
        }
    }
}

/*
 * Turns a raw discovery reply into a DiscoveryPacket. ParsePacket reads a 12-byte header: a
 * reversed four-character type, a reversed four-character tag and a big-endian 32-bit ID. It then
 * reads a zero-terminated text payload, and ParsePayloadDataField pulls comma-separated NAME=value
 * fields out of that text. A packet is accepted only if the tag reads DISC in any case and the
 * type contains Tof; otherwise null is returned.
 */
using System;
using System.IO;
using System.Linq;

namespace TOF3DLibrary
{
    public class DiscoveryPacket
    {
        public static readonly int MINIMUM_PACKET_LENGTH = 12;

        public readonly PacketType PacketType;
        public readonly uint PacketUniqueID;
        public readonly string PacketData;

        public readonly string MACAddress;
        public readonly string KeyValue;

        private DiscoveryPacket(PacketType packetType, uint packetUniqueID, string macAddress, string serialNumber, string packetData)
        {
            this.MACAddress = macAddress;
            // KeyValue is the MAC and serial joined with no separator, e.g. MAC 'AA' and serial
            // '7' give 'AA7'; either part is empty when its field is absent.
            this.KeyValue = MACAddress + serialNumber;

            this.PacketType = packetType;
            this.PacketUniqueID = packetUniqueID;
            this.PacketData = packetData;
        }

        public static DiscoveryPacket ParsePacket(BinaryReader packetReader, int packetLength)
        {
            // A length of exactly 12 is header-only and is also rejected, and nothing is read from
            // the reader in that case.
            if (packetLength <= MINIMUM_PACKET_LENGTH)
            {
                return null;
            }

            string typeID = "";
            string headerAbbr = "";
            string macAddress = "";
            string serialNumber = "";
            typeID += packetReader.ReadChar().ToString();
            typeID += packetReader.ReadChar().ToString();
            typeID += packetReader.ReadChar().ToString();
            typeID += packetReader.ReadChar().ToString();
            char[] temp = typeID.ToCharArray();
            Array.Reverse(temp);
            typeID = new string(temp);
            headerAbbr += packetReader.ReadChar().ToString() + packetReader.ReadChar().ToString() + packetReader.ReadChar().ToString() + packetReader.ReadChar().ToString();
            char[] temp2 = headerAbbr.ToCharArray();
            Array.Reverse(temp2);
            string headerAbbrRvs = new string(temp2);

            UInt32 packetID = 0;
            // Most significant byte first: bytes 00 00 01 02 give 258.
            packetID |= (Convert.ToUInt32(packetReader.ReadByte()) << (3 * 8));
            packetID |= (Convert.ToUInt32(packetReader.ReadByte()) << (2 * 8));
            packetID |= (Convert.ToUInt32(packetReader.ReadByte()) << 1 * 8);
            packetID |= (Convert.ToUInt32(packetReader.ReadByte()));
            if (headerAbbrRvs.ToUpper() == "DISC" && typeID.Contains("Tof"))
            {
                string payloadData = "";
                // Reads at most the bytes after the 12-byte header, stops early at the first zero
                // byte, and maps each byte straight to one char.
                for (int i = 0; i < (packetLength - 12); ++i)
                {
                    byte curByte = packetReader.ReadByte();
                    if (curByte == 0)
                    {
                        break;
                    }
                    payloadData += Convert.ToChar(curByte).ToString();
                }

                macAddress = ParsePayloadDataField(payloadData, "MAC");
                serialNumber = ParsePayloadDataField(payloadData, "SERIAL");

                return new DiscoveryPacket(TOF3DLibrary.PacketType.REPLY, packetID, macAddress, serialNumber, payloadData);
            }
            return null;
        }

        public static string ParsePayloadDataField(string packetData, string fieldID)
        {
            string packetDataCaps = packetData.ToUpper();
            string resultString = "";
            // The name is matched case-insensitively but the value is cut from the original text,
            // so 'mac=AA:BB,SERIAL=9' gives 'AA:BB' for MAC; a missing field yields an empty
            // string.
            int macStart = packetDataCaps.IndexOf(fieldID.ToUpper() + "=");
            if (macStart != -1)
            {
                resultString = packetData.Substring(macStart + fieldID.Length + 1);
                if (resultString.Contains(','))
                {
                    macStart = resultString.IndexOf(',');
                    resultString = resultString.Substring(0, macStart);
                }
            }
            return resultString;
        }
    }
}

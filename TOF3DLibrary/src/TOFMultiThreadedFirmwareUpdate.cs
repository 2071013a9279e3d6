/*
 * Keeps a static list of per-device firmware upload threads, starts them together, and adds up
 * their status for a caller that polls. Entries are added with AddFirmwareUpdateEntry, started by
 * InitiateFirmwareUpdates, and watched through the count properties and GetTotalEntriesProgress
 * until TotalEntriesFinished equals TotalEntries.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace TOF3DLibrary
{
    public class TOFMultiThreadedFirmwareUpdate
    {
        #region [ Initialization ]
        //
        // Firmware validation
        //
        public static bool ValidateFirmwareFile(Byte[] bytes, string location, ref string versionString)
        {
            // The location is compared upper-cased, so "fwupdate" matches, and any other location
            // is accepted without reading the bytes. The first 12 bytes are read as six
            // little-endian UInt16 values; a shorter array throws EndOfStreamException.
            if (location.ToUpper() == "FWUPDATE")
            {
                var reader = new BinaryReader(new MemoryStream(bytes) { Position = 0 });

                // Check payload bytes
                UInt16 wID = reader.ReadUInt16();
                UInt16 ver = reader.ReadUInt16();
                UInt16 size = reader.ReadUInt16();
                UInt16 b4 = reader.ReadUInt16();
                UInt16 b5 = reader.ReadUInt16();
                UInt16 b6 = reader.ReadUInt16();

                // Accepted when the first word matches, the version is at most 1 and the size is
                // 40; the text is built from the sixth, fifth and fourth words, so 2, 1 and 7 give
                // "2.1.7". On rejection versionString is left as passed in.
                if ((wID == 33285) && (ver <= 1) && (size == 40))
                {
                    versionString = b6.ToString() + '.' + b5.ToString() + '.' + b4.ToString();
                    return true;
                }
                return false;
            }
            else
            if (location.ToUpper() == "BOOTLOADER")
            {
                var reader = new BinaryReader(new MemoryStream(bytes) { Position = 0 });

                // Check payload bytes
                UInt16 wID = reader.ReadUInt16();
                UInt16 ver = reader.ReadUInt16();
                UInt16 size = reader.ReadUInt16();
                UInt16 b4 = reader.ReadUInt16();
                UInt16 b5 = reader.ReadUInt16();
                UInt16 b6 = reader.ReadUInt16();

                // Same check as for FWUPDATE, with a different first word.
                if ((wID == 33287) && (ver <= 1) && (size == 40))
                {
                    versionString = b6.ToString() + '.' + b5.ToString() + '.' + b4.ToString();
                    return true;
                }
                return false;
            }

            // Not Validated
            return true;
        }

        // Start a thread and enter firmware update payload
        public static void AddFirmwareUpdateEntry(string ipAddress, int portNumber, Byte[] firmwarePayloadBytes)
        {
            // Only builds the object; nothing connects until InitiateFirmwareUpdates.
            var thread = new TOFFirmwareUpdateThread("ZMX Firmware Update Thread", ipAddress, portNumber, firmwarePayloadBytes);
            _Entries.Add(thread);
        }

        public static void InitiateFirmwareUpdates()
        {
            foreach (var entry in _Entries)
            {
                // Run starts a new thread for each entry and returns at once, so all uploads
                // proceed in parallel.
                entry.Run();
            }
        }

        public static void ClearAllEntries()
        {
            // Clearing drops the list only; uploads already running keep going.
            _Entries.Clear();
        }

        public static int TotalEntries
        {
            get
            {
                return _Entries.Count;
            }
        }

        public static int TotalEntriesFinished
        {
            get
            {
                int finishedCount = 0;

                foreach (var entry in _Entries)
                {
                    if (entry.OperationFinished == true)
                    {
                        finishedCount++;
                    }
                }

                return finishedCount;
            }
        }

        public static int TotalEntriesSuccessful
        {
            get
            {
                int finishedCount = 0;

                foreach (var entry in _Entries)
                {
                    // OperationSuccess turns true only at the end of a complete upload, so this
                    // counts finished, successful entries.
                    if (entry.OperationSuccess == true)
                    {
                        finishedCount++;
                    }
                }

                return finishedCount;
            }
        }

        /// <summary>
        /// Sums steps over all entries; an entry whose thread has not begun adds 0 to both sums,
        /// because its TotalSteps is set when its body starts, so the total can grow while polling.
        /// </summary>
        public static void GetTotalEntriesProgress(ref int completedSteps, ref int totalSteps)
        {
            completedSteps = 0;
            totalSteps = 0;

            foreach (var entry in _Entries)
            {
                completedSteps += entry.CompletedSteps;
                totalSteps += entry.TotalSteps;
            }
        }

        private static List<TOFFirmwareUpdateThread> _Entries = new List<TOFFirmwareUpdateThread>();
        #endregion
    }
}

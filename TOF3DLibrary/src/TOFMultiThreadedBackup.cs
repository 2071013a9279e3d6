/*
 * Backs up the configuration of one or more sensors into text files, with one background thread
 * per sensor. A static list holds the queued entries: AddEntry fills it, InitiateBackups starts a
 * thread for each entry, and the count and progress members poll the flags and step counters those
 * threads update. Each thread connects, reads the protocol, platform ID, sensor name, application
 * ID and part number, and resolves an ApplicationConfig from them. It then builds a file name and
 * calls PerformSensorBackup. That method picks parameter groups from the port's capability flags
 * and the config, reads each value through BackupGroupEntries, and writes comment lines and "set"
 * lines to the file. Step counters are passed by ref into PerformSensorBackup, so the fields that
 * other threads poll rise while the file is being written.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;

namespace TOF3DLibrary {

    /// <summary>
    /// TOFMultiThreadedBackup class (allows multi thread based backup of sensor configuration). 
    /// </summary>
    public class TOFMultiThreadedBackup {
        /// <summary>
        /// Shared by every static member here. Clearing it drops the entries from the counts but
        /// does not stop threads already started by InitiateBackups.
        /// </summary>
        private static List<TOFBackupThread> _Entries = new List<TOFBackupThread>();


        /// <summary>
        /// Add an entry for a single sensor backup operation
        /// </summary>
        /// <param name="sensorIPAddress"></param>
        /// <param name="hostIPAddress"></param>
        /// <param name="commandChannelPortNumber"></param>
        public static void AddEntry(string sensorIPAddress, string hostIPAddress, int commandChannelPortNumber, string backupGroupID, string backupPath) {
            // Only records the request. No connection or thread exists until InitiateBackups calls
            // Run on the entry.
            _Entries.Add(new TOFBackupThread("ZMX Backup Thread", sensorIPAddress, hostIPAddress, commandChannelPortNumber, backupGroupID, backupPath));
        }


        /// <summary>
        /// Initiate the backup
        /// </summary>
        public static void InitiateBackups() {
            // Returns as soon as the threads are started, without waiting. Each Run call makes a
            // fresh Thread, so calling this twice starts a second backup for every entry. Callers
            // learn of completion by polling TotalEntriesFinished against TotalEntries.
            foreach (TOFBackupThread entry in _Entries) {
                entry.Run();
            }
        }


        /// <summary>
        /// Clear all entries
        /// </summary>
        public static void ClearAllEntries() {
            _Entries.Clear();
        }


        /// <summary>
        /// Get the total number of entries scheduled for backup
        /// </summary>
        public static int TotalEntries {
            get { return (_Entries.Count); }
        }


        /// <summary>
        /// Get the total number of entries finished
        /// </summary>
        public static int TotalEntriesFinished {
            // Counts finished entries whether they failed or succeeded. When this equals
            // TotalEntries, no queued entry is still working.
            get {
                int result = 0;
                foreach (TOFBackupThread entry in _Entries) {
                    if (entry.OperationFinished)
                        result++;
                }
                return (result);
            }
        }


        /// <summary>
        /// Get the total number of entries that succeeded
        /// </summary>
        public static int TotalEntriesSuccessfull {
            get {
                int result = 0;
                foreach (TOFBackupThread entry in _Entries) {
                    // A thread sets its success flag only after the backup file has been written,
                    // on the last steps of ThreadBody.
                    if (entry.OperationSuccess)
                        result++;
                }
                return (result);
            }
        }


        /// <summary>
        /// Both refs are reset and then summed over all entries, giving an overall completed/total
        /// pair. The threads keep raising their totals while they discover which groups their
        /// sensor supports, so the total is not fixed until every thread is past that point.
        /// </summary>
        public static void GetTotalEntriesProgress(ref int completedSteps, ref int totalSteps) {
            completedSteps = 0;
            totalSteps = 0;
            foreach (TOFBackupThread entry in _Entries) {
                completedSteps += entry.CompletedSteps;
                totalSteps += entry.TotalSteps;
            }
        }


        /// <summary>
        /// Backup entries and write to file stream while making sure progress bar is updated.
        /// </summary>
        /// <param name="fileWriter"></param>
        /// <param name="progressBar"></param>
        private static bool BackupGroupEntries(BannerCommandPort bannerCommandPort, StreamWriter fileWriter, ProgressBar progressBar, List<string> parameterIDs, 
            bool isCommentEntry, int commentMiniumumWidth, ref string errorInformation) {
            // Holds the trailing characters trimmed from each raw response: space, tab, CR and LF.
            // The trimmed value is what lands in the file.
            char[] charArray = new char[4];
            string commandRead = "";
            string commandResult;
            int commentSpaceFill = 0;

            // Load up character array for substring removal
            charArray[0] = ' ';
            charArray[1] = '\t';
            charArray[2] = '\r';
            charArray[3] = '\n';
            
            // Set up default information value
            errorInformation = "Success";

            // Make sure command port is available
            if (bannerCommandPort == null) {
                // The failure checks run before anything is written, so on these returns the file
                // gets no lines from this call. errorInformation carries the reason back to the
                // caller.
                errorInformation = "Single Entry Backup Failed: NULL command port detected";
                return (false);
            }

            // Make sure port is connected
            if (!bannerCommandPort.IsConnected) {
                errorInformation = "Single Entry Backup Failed: Command port not connected";
                return (false);
            }

            // Make sure we still have a good filewriter
            if (fileWriter == null) {
                errorInformation = "Single Entry Backup Failed: NULL filewriter detected";
                return (false);
            }

            // Execute each parameter, writing back to the stream
            foreach(string parameterID in parameterIDs) {
                // Compose command
                commandRead = "get " + parameterID;
                // Execute command and get result
                if (!bannerCommandPort.ExecuteRawCommand(commandRead, out commandResult)) {
                    // Builds the error text from the sent command and whatever response came back,
                    // on two lines.
                    errorInformation = "TX ==> " + commandRead + Environment.NewLine + "RX <== " + commandResult;
                    return(false);
                }
                // Apply filtering
                if (isCommentEntry) {
                    fileWriter.Write("// ");
                    // Right-aligns the parameter name so that each value starts at the same
                    // column. With a width of 21 and "Model" (5 characters), the fill is 21 - 3 -
                    // 5 - 2 = 11 spaces, and "// ", 11 spaces, "Model" and ": " make up 21
                    // characters. A name longer than 16 characters gives a fill of zero or less,
                    // so no padding is written.
                    commentSpaceFill = commentMiniumumWidth - 3 - parameterID.Length - 2;
                    for (int x = 0; x < commentSpaceFill; x++) {
                        fileWriter.Write(" ");
                    }
                    fileWriter.Write(parameterID);
                    fileWriter.Write(": ");
                    fileWriter.Write(commandResult.TrimEnd(charArray));
                    fileWriter.WriteLine();
                } else {
                    // The comparison ignores case. Only the sensor name is wrapped in double
                    // quotes, which keeps any spaces in it within a single argument of the "set"
                    // line.
                    if (parameterID.ToUpper() == "SENSORNAME") {
                        fileWriter.WriteLine("set " + parameterID + " \"" + commandResult.TrimEnd(charArray) + "\"");
                    } else {
                        fileWriter.WriteLine("set " + parameterID + " " + commandResult.TrimEnd(charArray));
                    }
                }
                // Update progress bar
                if (progressBar != null) {
                    // Each parameter advances the bar by one, matching the one step per parameter
                    // counted in PerformSensorBackup's total. A non-null bar must be used on the
                    // thread that owns it; the backup threads pass null.
                    progressBar.Value++;
                }
            }

            // Return with success
            return (true);
        }


        /// <summary>
        /// Perform a single entry sensor backup
        /// </summary>
        /// <param name="completedProgressSteps"></param>
        /// <param name="totalProgressSteps"></param>
        /// <param name="errorInformation"></param>
        /// <returns></returns>
        public static bool PerformSensorBackup(BannerCommandPort bannerCommandPort, ApplicationConfig sensorApplicationConfig, int sensorApplicationID, 
            ProgressBar progressBar, ref int completedProgressSteps, ref int totalProgressSteps, string fileName, ref string errorInformation) {
            // Flows in three stages: build the parameter lists and count the steps, open the file,
            // then write the groups in a fixed order, with datums placed before group 6.
            FileStream fileStream = null;
            StreamWriter fileWriter = null;
            string commandRes = "";
            char[] cleanUpChars = new char[2];
            DateTime systemTime = DateTime.Now;
            string commandText = "";
            int pass = 0;
            List<string> idList0 = new List<string>();
            List<string> idList1 = new List<string>();
            List<string> idList2 = new List<string>();
            List<string> idList3 = new List<string>();
            List<string> idList4 = new List<string>();
            List<string> idList5 = new List<string>();
            List<string> idList6 = new List<string>();

            // Load up character array for substring removal
            cleanUpChars[0] = '\r';
            cleanUpChars[1] = '\n';

            // Label group 0 and set availability
            idList0.Clear();
            // Only a positive application ID is listed for backup. ThreadBody passes either the ID
            // read from the sensor or a legacy-generated one.
            if (sensorApplicationID > 0) {
                idList0.Add("ApplicationID");
            }
            idList0.Add("DevicePN");
            idList0.Add("Model");
            idList0.Add("Serial");
            if (bannerCommandPort.SupportsDeviceUniqueID) {
                idList0.Add("DeviceUniqueID");
            }
            idList0.Add("Protocol");
            idList0.Add("PlatformID");
            idList0.Add("PlatformRev");
            idList0.Add("BLVersion");
            idList0.Add("FWVersionExt");
            idList0.Add("BuildSHA");
            idList0.Add("MAC");
            // pass collects one progress step per parameter across all groups. It becomes the bar
            // maximum and is added to the caller's total.
            pass += idList0.Count;
            
            // Label group 1 and set availability
            idList1.Clear();
            idList1.Add("ipaddr");
            idList1.Add("Gateway");
            idList1.Add("Mask");
            if (bannerCommandPort.SupportsSensorName) {
                idList1.Add("SensorName");
            }
            pass += idList1.Count;

            // Lable group 2 and set availibility
            idList2.Clear();
            idList2.Add("TriggerMode");
            idList2.Add("TriggerDelay");
            idList2.Add("IlluminationPower");
            if (bannerCommandPort.SupportsDiscreteOutputPolarity) {
                idList2.Add("DiscreteOutputMode");
            }
            // The three mounting-angle parameters are backed up only when the sensor supports them
            // and bulk flow is off.
            if (bannerCommandPort.SupportsSensorMountingAngles && !sensorApplicationConfig.IsBulkFlowEnabled) {
                idList2.Add("PointCloudPitchDegrees");
                idList2.Add("PointCloudRollDegrees");
                idList2.Add("PointCloudYawDegrees");
            }
            pass += idList2.Count;

            // Lable group 3 and set availability
            idList3.Clear();
            if (bannerCommandPort.SupportsDHCP) {
                idList3.Add("DHCPMode");
            }
            if (bannerCommandPort.SupportsEthernetIP) {
                idList3.Add("IndustrialProtocolMode");
            }
            pass += idList3.Count;

            // Lable group 4 and set availability
            if (sensorApplicationConfig.IsSingleBinFillEnabled) {
                idList4.Clear();
                idList4.Add("BinFillInputs");
                pass += idList4.Count;
            }

            // Lable group 5 and set availability
            if (sensorApplicationConfig.IsBulkFlowEnabled) {
                idList5.Clear();
                idList5.Add("FlowBeltDirection");
                idList5.Add("FlowBeltSpeed");
                idList5.Add("FlowBeltWidth");
                idList5.Add("FlowBeltScanLength");
                idList5.Add("FlowSensorHeightZ");
                idList5.Add("FlowSensorLateralOffset");
                idList5.Add("FlowContentMaximumHeight");
                idList5.Add("FlowContentPeakHeightLimit");
                idList5.Add("FlowContentLoadPercentLimit");
                idList5.Add("TriggerDelayOffset");
                pass += idList5.Count;
            }

            // Lable group 6 and set availability
            if (sensorApplicationConfig.IsBinTeachLocateEnabled) {
                idList6.Clear();
                idList6.Add("LocateMode");
                idList6.Add("TeachLocateLengthXMargin");
                idList6.Add("TeachLocateWidthYMargin");
                idList6.Add("TeachLocateToleranceXmm");
                idList6.Add("TeachLocateToleranceYmm");
                idList6.Add("TeachLocateToleranceYawAngleDeg");
                pass += idList6.Count;
            }

            // Handle datum usage
            if (sensorApplicationConfig.IsDatumsEnabled || sensorApplicationConfig.Is3DMasksEnabled) {
                // One step is counted for every datum slot, used or not, because the datum loop
                // advances the bar once for each index it probes.
                pass = pass + sensorApplicationConfig.MaximumDatums;
            }

            // Keep track of the total number of steps. Because this is a multi-threaded process, use it
            // in call operations.
            totalProgressSteps += pass;

            // Setup initial states
            if (progressBar != null) {
                // The bar is sized to pass. If every step runs, the per-parameter and per-datum
                // increments bring it to exactly its maximum.
                progressBar.Minimum = 0;
                progressBar.Maximum = pass;
                progressBar.Value = 0;
            }
            errorInformation = "";
            // Make sure command channel is connected
            if (!bannerCommandPort.IsConnected) {
                // By this point the caller's total has already been raised by pass, even though
                // nothing will be written.
                errorInformation = "Must be connected to the sensor to use this feature.";
                return (false);
            }
            // Create or overwrite file
            try {
                // FileMode.Create truncates an existing file of the same name. A failure later on
                // leaves the file holding whatever was written before it.
                fileStream = new FileStream(fileName, FileMode.Create);
            } catch (Exception e) {
                errorInformation = "Error creating or overwriting the new backup file." + Environment.NewLine + "File Name: " + fileName + Environment.NewLine + e.Message;
                return (false);
            }
            // And open a writer
            fileWriter = new StreamWriter(fileStream);
            // The finally block closes the writer and the stream on every return from here on,
            // including the early returns after a group fails.
            try {
            // Add header comments to file
            fileWriter.WriteLine("// ZMX Series Backup File");
            // Uses a zero-padded local timestamp: a four-digit year, two-digit month and day, and
            // 24-hour hours, minutes and seconds.
            fileWriter.WriteLine("//      Backup Date: " + String.Format("{0:D4}/{1:D2}/{2:D2} @ {3:D2}:{4:D2}:{5:D2}", 
                                systemTime.Year, systemTime.Month, systemTime.Day, systemTime.Hour, systemTime.Minute, systemTime.Second));
            // BACKUP gruoup 0
            if (idList0.Count > 0) {
                // Group 0 is written as commented name/value lines, padded to width 21, rather
                // than as "set" commands.
                if (!BackupGroupEntries(bannerCommandPort, fileWriter, progressBar, idList0, true, 21, ref errorInformation)) {
                    return (false);
                }
                completedProgressSteps += idList0.Count;
            }
            // The blank line after group 0 is written even if that group was empty. The other
            // groups add their own trailing blank line only when they have entries.
            fileWriter.WriteLine();
            // BACKUP group 1
            if (idList1.Count > 0) {
                fileWriter.WriteLine("// [IP ADDRESS & NAMES]");
                fileWriter.WriteLine("// (Comment below to preserve network settings during restore)");
                // Groups 1 to 6 are written as "set <id> <value>" lines under a bracketed heading
                // comment. Their completed steps are added only after the whole group succeeds.
                if (!BackupGroupEntries(bannerCommandPort, fileWriter, progressBar, idList1, false, 0, ref errorInformation)) {
                    return (false);
                }
                completedProgressSteps += idList1.Count;
                fileWriter.WriteLine();
            }

            // BACKUP group 2
            if (idList2.Count > 0) {
                fileWriter.WriteLine("// [SENSOR CONFIGURATION SETTINGS]");
                if (!BackupGroupEntries(bannerCommandPort, fileWriter, progressBar, idList2, false, 0, ref errorInformation)) {
                    return (false);
                }
                completedProgressSteps += idList2.Count;
                fileWriter.WriteLine();
            }

            // BACKUP group 3
            if (idList3.Count > 0) {
                fileWriter.WriteLine("// [COMMUNICATION SETTINGS]");
                if (!BackupGroupEntries(bannerCommandPort, fileWriter, progressBar, idList3, false, 0, ref errorInformation)) {
                    return (false);
                }
                completedProgressSteps += idList3.Count;
                fileWriter.WriteLine();
            }

            // BACKUP group 4
            if (idList4.Count > 0) {
                fileWriter.WriteLine("// [BIN FILL APPLICATION SETTINGS]");
                if (!BackupGroupEntries(bannerCommandPort, fileWriter, progressBar, idList4, false, 0, ref errorInformation)) {
                    return (false);
                }
                completedProgressSteps += idList4.Count;
                fileWriter.WriteLine();
            }

            // BACKUP group 5
            if (idList5.Count > 0) {
                fileWriter.WriteLine("// [BULK FLOW SETTINGS]");
                if (!BackupGroupEntries(bannerCommandPort, fileWriter, progressBar, idList5, false, 0, ref errorInformation)) {
                    return (false);
                }
                completedProgressSteps += idList5.Count;
                fileWriter.WriteLine();
            }

            // BACKUP sensors, masks etc. 
            if (sensorApplicationConfig.IsDatumsEnabled || sensorApplicationConfig.Is3DMasksEnabled) {
                int datumUsed = 0;
                // Probes every datum index from 0 up to MaximumDatums - 1 with "get datum <n>".
                // The progress bar moves once per index whatever the outcome.
                for (int x = 0; x < sensorApplicationConfig.MaximumDatums; x++) {
                    commandText = "get datum " + x.ToString();
                    // A failed read is skipped instead of ending the backup, so one unanswered
                    // slot does not lose the rest of the file.
                    if (!bannerCommandPort.ExecuteRawCommand(commandText, out commandRes)) {
                        // For no response timeout issues, we should gracefully exit that command and ignore it.
                        if (progressBar != null) {
                            progressBar.Value++;
                        }
                    } else {
                        // Only a response starting with "{" is treated as a datum record. Anything
                        // else counts as a step and is skipped.
                        if (!commandRes.ToUpper().StartsWith("{")) {
                            if (progressBar != null) {
                                progressBar.Value++;
                            }
                        } else {
                            // The test is on the upper-cased response, so the "NOT USED" marker is
                            // found in any letter case. Such slots are skipped.
                            if (commandRes.ToUpper().Contains("{NOT USED:")) {
                                if (progressBar != null) {
                                    progressBar.Value++;
                                }
                            } else {
                                datumUsed++;
                                // The heading and the "do datumDisable 255" line are written once,
                                // just before the first used datum. If no slot is in use, the file
                                // has no datum section at all.
                                if (datumUsed == 1) {
                                    fileWriter.WriteLine("// [SENSORS, MASKS, ETC]");
                                    fileWriter.WriteLine("do datumDisable 255");
                                }
                                // For this case, clean up the result and serialize the datum ID
                                commandRes = commandRes.TrimEnd(cleanUpChars);
                                // Puts the slot index inside the opening brace. For index 3, a
                                // response "{abc}" becomes "{3:abc}" and is written as "Set datum
                                // {3:abc}".
                                commandRes = commandRes.Insert(1, x.ToString() + ":");
                                fileWriter.WriteLine("Set datum " + commandRes);
                                if (progressBar != null) {
                                    progressBar.Value++;
                                }
                                // completedProgressSteps grows only for datums actually written.
                                // Skipped slots move the bar but not this counter.
                                completedProgressSteps++;
                            }
                        }
                    }
                }
                // The blank separator follows the datum block only when at least one datum was
                // written.
                if (datumUsed > 0) {
                    // If datums were used, leave a nice empty line after them for clarity.
                    fileWriter.WriteLine();
                }
            }
            
            // BACKUP group 6
            if (idList6.Count > 0) {
                fileWriter.WriteLine("// [TEACH/LOCATE SETTINGS]");
                if (!BackupGroupEntries(bannerCommandPort, fileWriter, progressBar, idList6, false, 0, ref errorInformation)) {
                    return (false);
                }
                completedProgressSteps += idList6.Count;
                fileWriter.WriteLine();
            }

            // return with success
            return (true);
            } finally {
                // Wrap up the file and finish
                fileWriter.Close();
                // Closing the writer flushes its buffered text to the stream first. Closing the
                // stream again afterwards has no further effect.
                fileStream.Close();
            }
        }


        /// <summary>
        /// Generate a backup file name
        /// </summary>
        /// <param name="desiredPath"></param>
        /// <param name="ipAddress"></param>
        /// <param name="devicePartNumber"></param>
        /// <param name="sensorName"></param>
        /// <returns></returns>
        public static string GenerateBackupFileName(string backupGroupID, string desiredPath, string ipAddress, string devicePartNumber, string sensorName) {
            // Builds path\[group_]ip_<address>_pn_<part>[_name_<name>].bak. The group ID and name
            // parts are left out when those strings are empty.
            string result = "";
            int padLeadingSpaces = 0;

            // Got a path for the file?
            result = desiredPath;
            // Adds a trailing backslash if the path lacks one, so the file name is never joined
            // straight onto the last folder name.
            if (!result.EndsWith("\\")) {
                result += "\\";
            }

            // Got an ID to show
            if (backupGroupID.Length > 0) {
                result += backupGroupID + "_";
            }
            result += "ip_";
            result += ipAddress.Replace('.', '_');
            // Pads with underscores based on the original address length, so names for different
            // sensors line up. An 11-character address gets 3 extra underscores; one of 14 or more
            // characters gets none.
            padLeadingSpaces = 14 - ipAddress.Length;
            while (padLeadingSpaces > 0) {
                result += "_";
                padLeadingSpaces--;
            }
            result += "_pn_";
            // The part number is cleaned only of characters the platform forbids in file names.
            // Its spaces and dots are kept.
            result += ReplaceInvalidFileNameChars(devicePartNumber);
            if (sensorName.Length > 0) {
                // Spaces, dots and colons in the sensor name become underscores before the
                // platform's invalid characters are replaced.
                sensorName = sensorName.Replace(' ', '_');
                sensorName = sensorName.Replace('.', '_');
                sensorName = sensorName.Replace(':', '_');
                sensorName = ReplaceInvalidFileNameChars(sensorName);
                result += "_name_";
                result += sensorName;
            }
            // A file written here is the one PerformSensorBackup creates or overwrites.
            result += ".bak";
            return (result);
        }


        /// <summary>
        /// Replace characters not allowed in a file name with underscores
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ReplaceInvalidFileNameChars(string value) {
            // Path.GetInvalidFileNameChars returns the current platform's set. Each of those
            // characters is replaced in turn with an underscore.
            foreach (char c in Path.GetInvalidFileNameChars()) {
                value = value.Replace(c, '_');
            }
            return (value);
        }








        /// <summary>
        /// TOFBackupThread class.
        /// </summary>

        public class TOFBackupThread {
            /// <summary>
            /// Created anew on each Run call. The thread body sets the status fields, which the
            /// outer class reads from other threads.
            /// </summary>
            private Thread _Thread;
            public readonly string SensorIPAddress;
            public readonly string HostIPAddress;
            public readonly int CommandChannelPortNumber;
            public readonly string BackupGroupID;
            public readonly string BackupPath;
            private bool _OperationFinished;
            private bool _OperationSuccess;
            /// <summary>
            /// Passed by ref into PerformSensorBackup, so pollers see these rise while the file is
            /// being written, not only at the end.
            /// </summary>
            private int _CompletedSteps;
            private int _TotalSteps;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="threadID"></param>
            /// <param name="sensorIPAddress"></param>
            /// <param name="hostIPAddress"></param>
            /// <param name="commandChannelPortNumber"></param>
            /// <param name="backupGroupID"></param>
            /// <param name="backupPath"></param>
            public TOFBackupThread(string threadID, string sensorIPAddress, string hostIPAddress, int commandChannelPortNumber, string backupGroupID, string backupPath) {
                this.SensorIPAddress = sensorIPAddress;
                this.HostIPAddress = hostIPAddress;
                this.CommandChannelPortNumber = commandChannelPortNumber;
                this.BackupPath = backupPath;
                this.BackupGroupID = backupGroupID;
            }


            /// <summary>
            /// Run the thread
            /// </summary>
            public void Run() {
                // Only starts the thread and returns at once. The outcome is read later through
                // OperationFinished and OperationSuccess.
                this._Thread = new Thread(() => {
                    ThreadBody();
                });
                this._Thread.Start();
            }


            /// <summary>
            /// Get flag indicating if the operation has finished.
            /// </summary>
            public bool OperationFinished {
                get { return (this._OperationFinished); }
            }


            /// <summary>
            /// Get flag indicating if the operation succedded.
            /// </summary>
            public bool OperationSuccess {
                get { return (this._OperationSuccess); }
            }


            /// <summary>
            /// Get number of steps completed
            /// </summary>
            public int CompletedSteps {
                get { return (_CompletedSteps); }
            }


            /// <summary>
            /// Get total number of steps for this operation
            /// </summary>
            public int TotalSteps {
                get { return (_TotalSteps); }
            }


            /// <summary>
            /// Worker thread body to perform the operation
            /// </summary>
            private void ThreadBody() {
                // Each thread opens its own command port, so sensors are backed up in parallel
                // without sharing a connection.
                BannerCommandPort bannerCommandPort = new BannerCommandPort();
                char[] charFilter = new char[2];
                string commandResult = "";
                string failurReason = "";
                string backupFileName = "";
                int platformID = 0;
                UInt16 applicationID = 0;
                string sensorName = "";
                string devicePN = "";
                ApplicationConfig sensorApplicationConfig = null;

                // Filter chars
                charFilter[0] = '\r';
                charFilter[1] = '\n';

                // Init progress
                _CompletedSteps = 0;
                _TotalSteps = 0;

                // Connect and wait
                try {
                    int waitedMsec = 0;
                    // Waits in one-second sleeps until the port reports connected, for at most 30
                    // sleeps, so even a fast connection costs at least one second. On timeout or
                    // an exception, the port is disconnected and the entry is marked finished and
                    // failed.
                    bannerCommandPort.Connect(SensorIPAddress, HostIPAddress, CommandChannelPortNumber);
                    do {
                        Thread.Sleep(1000);
                        waitedMsec += 1000;
                    } while (!bannerCommandPort.IsConnected && (waitedMsec < 30000));
                    if (!bannerCommandPort.IsConnected) {
                        bannerCommandPort.Disconnect();
                        this._OperationSuccess = false;
                        this._OperationFinished = true;
                        return;
                    }
                    // The connection counts as one completed step but is not added to _TotalSteps.
                    _CompletedSteps++;
                } catch (Exception) {
                    bannerCommandPort.Disconnect();
                    this._OperationSuccess = false;
                    this._OperationFinished = true;
                    return;
                }

                // Get protocol version
                try {
                    // Adds five steps to the total for the five identity reads below. Each read
                    // bumps the completed count once, even when the sensor lacks that feature and
                    // the read is skipped.
                    _TotalSteps += 5;
                    if (bannerCommandPort.ExecuteRawCommand("get protocol", out commandResult)) {
                        // The protocol version is stored on the port before the Supports flags
                        // below are checked. A non-numeric reply throws and lands in the catch
                        // below, which fails the entry.
                        bannerCommandPort.ProtocolVersion = Convert.ToInt32(commandResult.TrimEnd(charFilter));
                    } else {
                        bannerCommandPort.Disconnect();
                        this._OperationSuccess = false;
                        this._OperationFinished = true;
                        return;
                    }
                    _CompletedSteps++;

                    // Get Platform ID 
                    if (bannerCommandPort.ExecuteRawCommand("get platformID", out commandResult)) {
                        platformID = Convert.ToInt32(commandResult.TrimEnd(charFilter));
                    } else {
                        bannerCommandPort.Disconnect();
                        this._OperationSuccess = false;
                        this._OperationFinished = true;
                        return;
                    }
                    _CompletedSteps++;

                    // Get sensor name
                    if (bannerCommandPort.SupportsSensorName) {
                        if (bannerCommandPort.ExecuteRawCommand("get sensorName", out commandResult)) {
                            sensorName = commandResult.TrimEnd(charFilter);
                        } else {
                            bannerCommandPort.Disconnect();
                            this._OperationSuccess = false;
                            this._OperationFinished = true;
                            return;
                        }
                    } else {
                        // Without sensor name support the name stays empty, so the file name gets
                        // no name part.
                        sensorName = "";
                    }
                    _CompletedSteps++;

                    // Get applicaiton ID
                    if (bannerCommandPort.SupportsApplicationID) {
                        if (bannerCommandPort.ExecuteRawCommand("get applicationID", out commandResult)) {
                            // Stays 0 when the sensor lacks application ID support; the lookup
                            // below then falls back to a generated legacy ID.
                            applicationID = Convert.ToUInt16(commandResult.TrimEnd(charFilter));
                        } else {
                            bannerCommandPort.Disconnect();
                            this._OperationSuccess = false;
                            this._OperationFinished = true;
                            return;
                        }
                    }
                    _CompletedSteps++;

                    // Get device PN
                    if (bannerCommandPort.SupportDevicePartNumber) {
                        if (bannerCommandPort.ExecuteRawCommand("get devicepn", out commandResult)) {
                            devicePN = commandResult.TrimEnd(charFilter);
                        } else {
                            bannerCommandPort.Disconnect();
                            this._OperationSuccess = false;
                            this._OperationFinished = true;
                            return;
                        }
                    }
                    _CompletedSteps++;

                    // Look up config
                    if (!bannerCommandPort.SupportsApplicationID || applicationID <= 0) {
                        // A UInt16 cannot be negative, so this branch runs when the feature is
                        // missing or the sensor reported 0.
                        applicationID = ApplicationConfig.GenerateLegacyApplicationID(bannerCommandPort.ProtocolVersion, platformID, devicePN);
                    }
                    // A null lookup ends the entry as a failure before any file is created.
                    sensorApplicationConfig = ApplicationConfig.LookupAppConfig(applicationID);
                    if (sensorApplicationConfig == null) {
                        bannerCommandPort.Disconnect();
                        this._OperationSuccess = false;
                        this._OperationFinished = true;
                        return;
                    }
                } catch (Exception) {
                    bannerCommandPort.Disconnect();
                    this._OperationSuccess = false;
                    this._OperationFinished = true;
                    return;
                }


                // Generate file name
                backupFileName = TOFMultiThreadedBackup.GenerateBackupFileName(BackupGroupID, BackupPath, this.SensorIPAddress, devicePN, sensorName);

                // Write the backup file 
                try {
                    // Passes a null progress bar because this is not the thread that owns any bar.
                    // The step fields are passed by ref, so PerformSensorBackup adds its counts
                    // straight into this entry's counters.
                    if (!PerformSensorBackup(bannerCommandPort, sensorApplicationConfig, applicationID, null, ref _CompletedSteps, ref _TotalSteps, backupFileName, ref failurReason)) {
                        bannerCommandPort.Disconnect();
                        this._OperationSuccess = false;
                        this._OperationFinished = true;
                        return;
                    }
                } catch (Exception) {
                    bannerCommandPort.Disconnect();
                    this._OperationSuccess = false;
                    this._OperationFinished = true;
                    return;
                }

                // Operation success
                bannerCommandPort.Disconnect();
                // On success the completed count is forced equal to the total, so the summed
                // progress shows this entry as fully done.
                _CompletedSteps = _TotalSteps;
                this._OperationSuccess = true;
                this._OperationFinished = true;
            }
        }
    }
}

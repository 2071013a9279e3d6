/*
 * Restores saved settings to several sensors in parallel from text backup files, one worker thread
 * per sensor. Callers queue jobs with AddEntry into a static list, start them all with
 * InitiateRestores, then poll the static counters and GetTotalEntriesProgress while the threads
 * run. Each worker connects its command port and runs PerformSensorRestore, which checks the file,
 * collects its SET and DO lines and sends them one by one. The worker reboots the sensor when a
 * collected line matched a reboot keyword. Progress is kept as completed and total step counts,
 * which each worker updates in place and the pollers read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.IO;

namespace TOF3DLibrary
{
    public class TOFMultiThreadedRestore
    {
        /// <summary>
        /// Static, so one job list is shared by every caller in the process.
        /// </summary>
        private static List<TOFRestoreThread> _Entries = new List<TOFRestoreThread>();

        /// <summary>
        /// One restore job; the worker thread writes its private flags and step counts, and callers
        /// read them through the public properties.
        /// </summary>
        public class TOFRestoreThread
        {
            private Thread _Thread;
            /// <summary>
            /// On each return path of ThreadBody this is set right after _OperationSuccess.
            /// </summary>
            private Boolean _OperationFinished;
            private Boolean _OperationSuccess;
            private Boolean _IsRebooting;

            public readonly String SensorIPAddress;
            public readonly String HostIPAddress;
            public readonly Int32 CommandChannelPortNumber;
            public readonly String RestoreFileName;
            public readonly Boolean AllowOverwriteNetworkSettings;
            public readonly Boolean AllowOverwriteSensorName;
            public readonly Boolean AllowFactoryWrites;
            /// <summary>
            /// Passed by ref into PerformSensorRestore, which adds to both counts while the restore
            /// runs, so pollers see them change.
            /// </summary>
            private int _CompletedSteps;
            private int _TotalSteps;

            /// <summary>
            /// Only stores the settings; no connection or thread is made until Run.
            /// </summary>
            public TOFRestoreThread(String threadID, String sensorIPAddress, String hostIPAddress, Int32 commandChannelPortNumber, String restoreFileName, Boolean allowOverwriteNetworkSettings, Boolean allowOverwriteSensorName, Boolean allowFactoryWrites)
            {
                this.SensorIPAddress = sensorIPAddress;
                this.HostIPAddress = hostIPAddress;
                this.CommandChannelPortNumber = commandChannelPortNumber;
                this.RestoreFileName = restoreFileName;
                this.AllowOverwriteNetworkSettings = allowOverwriteNetworkSettings;
                this.AllowOverwriteSensorName = allowOverwriteSensorName;
                this.AllowFactoryWrites = allowFactoryWrites;
            }

            /// <summary>
            /// Starts a new thread running ThreadBody and returns at once; each call creates
            /// another thread.
            /// </summary>
            public void Run()
            {
                this._Thread = new Thread(new ThreadStart(() => { this.ThreadBody(); }));
                this._Thread.Start();
            }

            public Boolean OperationFinished
            {
                get
                {
                    return (this._OperationFinished);
                }
            }

            public Boolean OperationSuccess
            {
                get
                {
                    return (this._OperationSuccess);
                }
            }

            public Boolean IsRebooting
            {
                get
                {
                    return (this._IsRebooting);
                }
            }

            public int CompletedSteps
            {
                get
                {
                    return (this._CompletedSteps);
                }
            }

            public int TotalSteps
            {
                get
                {
                    return (this._TotalSteps);
                }
            }

            /// <summary>
            /// Runs the whole job: connect, restore, optional reboot, disconnect. Steps start at 1
            /// of 1 for the connection and become 1 completed once connected; PerformSensorRestore
            /// then adds its own. Any failure before the reboot disconnects, records failure and
            /// returns.
            /// </summary>
            private void ThreadBody()
            {
                BannerCommandPort bannerCommandPort = new BannerCommandPort();

                String errorInfo = "";
                Boolean isRebootRequired = false;

                this._CompletedSteps = 0;
                this._TotalSteps = 1;

                try
                {
                    Int32 timeoutTimeMsec = 0;

                    bannerCommandPort.Connect(this.SensorIPAddress, this.HostIPAddress, this.CommandChannelPortNumber);
                    // IsConnected is polled once per second after Connect, for at most 30 checks
                    // (30 seconds); the sleep comes first, so even an immediate connection costs
                    // one second.
                    do
                    {
                        Thread.Sleep(1000); timeoutTimeMsec += 1000;
                    }
                    while ((!bannerCommandPort.IsConnected) && (timeoutTimeMsec < 30000));
                    if (!(bannerCommandPort.IsConnected))
                    {
                        bannerCommandPort.Disconnect();
                        this._OperationSuccess = false;
                        this._OperationFinished = true;
                        return;
                    }

                    this._CompletedSteps++;
                }
                catch (Exception)
                {
                    bannerCommandPort.Disconnect();
                    this._OperationSuccess = false;
                    this._OperationFinished = true;
                    return;
                }

                try
                {
                    // Null is passed for the progress bar, so this worker thread never touches a
                    // WPF control, which may only be used from the UI thread that owns it.
                    if (!(TOFMultiThreadedRestore.PerformSensorRestore(bannerCommandPort,
                                                                        null,
                                                                        ref this._CompletedSteps,
                                                                        ref this._TotalSteps,
                                                                        this.RestoreFileName,
                                                                        this.AllowOverwriteNetworkSettings,
                                                                        this.AllowOverwriteSensorName,
                                                                        this.AllowFactoryWrites,
                                                                        ref isRebootRequired,
                                                                        ref errorInfo)))
                    {
                        bannerCommandPort.Disconnect();
                        this._OperationSuccess = false;
                        this._OperationFinished = true;
                        return;
                    }
                }
                catch (Exception)
                {
                    bannerCommandPort.Disconnect();
                    this._OperationSuccess = false;
                    this._OperationFinished = true;
                    return;
                }

                // PerformSensorRestore set this when a collected line matched one of its reboot
                // keywords.
                if (isRebootRequired)
                {
                    // Sensors that support it get the reboot with a reply expected; others get the
                    // command sent without waiting. Either way IsRebooting takes the call's return
                    // value.
                    if (bannerCommandPort.SupportsRebootWithACK)
                    {
                        this._IsRebooting = bannerCommandPort.ExeuteCommand(true, "do reboot", null);
                    }
                    else
                    {
                        this._IsRebooting = bannerCommandPort.SendCommandWithNoRespose("do reboot");
                    }
                    // Waits 500 ms after the reboot command before disconnecting.
                    Thread.Sleep(500);
                    // No matching increment of _TotalSteps is made here; the assignment below
                    // makes completed equal total in any case.
                    this._CompletedSteps++;
                }

                bannerCommandPort.Disconnect();
                // Forces progress to full on success. This also covers lines skipped by the
                // overwrite filters, which never increment completedSteps; for example, 9 total
                // steps with 2 skipped lines would otherwise end at 7 of 9.
                this._CompletedSteps = this._TotalSteps;
                this._OperationSuccess = true;
                this._OperationFinished = true;
            }
        }

        /// <summary>
        /// Queues a job without starting it. The same IP address may be queued more than once, and
        /// IsEntryRebooting then sees only the first such entry.
        /// </summary>
        public static void AddEntry(String sensorIPAddress,
                                    String hostIPAddress,
                                    Int32 commandChannelPortNumber,
                                    String restoreFileName,
                                    Boolean allowOverwriteNetworkSettings,
                                    Boolean allowOverwriteSensorName,
                                    Boolean allowFactoryWrites)
        {
            TOFRestoreThread newThread = null;

            newThread = new TOFRestoreThread("ZMX Restore Thread",
                                            sensorIPAddress,
                                            hostIPAddress,
                                            commandChannelPortNumber,
                                            restoreFileName,
                                            allowOverwriteNetworkSettings,
                                            allowOverwriteSensorName,
                                            allowFactoryWrites);
            _Entries.Add(newThread);
        }

        /// <summary>
        /// Starts a thread for every queued entry and returns without waiting; calling it again
        /// starts each entry a second time.
        /// </summary>
        public static void InitiateRestores()
        {
            foreach (TOFRestoreThread entry in _Entries)
            {
                entry.Run();
            }
        }

        /// <summary>
        /// Drops only the list's references; threads already running continue to the end, but the
        /// totals no longer count them.
        /// </summary>
        public static void ClearAllEntries()
        {
            _Entries.Clear();
        }

        /// <summary>
        /// Restores from restoreFileName over a port that is already connected, sending the file's
        /// SET and DO lines in file order. completedSteps and totalSteps are added to, not reset,
        /// so callers can include their own steps, and progressBar, when given, counts only the
        /// steps from the command stage on. Returns false with errorInformation filled on any
        /// failure, and true with it empty on success.
        /// </summary>
        public static Boolean PerformSensorRestore(BannerCommandPort bannerCommandPort,
                                                    ProgressBar progressBar,
                                                    ref int completedSteps,
                                                    ref int totalSteps,
                                                    String restoreFileName,
                                                    Boolean allowOverwriteNetworkSettings,
                                                    Boolean allowOverwriteSensorName,
                                                    Boolean allowFactoryWrites,
                                                    ref Boolean isRebootRequired,
                                                    ref String errorInformation)
        {
            FileStream fileStream = null;
            StreamReader fileReader = null;
            List<String> restoreOptions = new List<String>();
            String tempLineData = "";
            // Space, tab, carriage return and line feed are stripped from both ends of every line.
            char[] trimChars = new char[] { ' ', System.Convert.ToChar(9), System.Convert.ToChar(13), System.Convert.ToChar(10) };
            String rxData = "";
            Boolean factoryWritesActive = false;

            isRebootRequired = false;
            errorInformation = "";

            if (!bannerCommandPort.IsConnected)
            {
                errorInformation = "Must be connected to the sensor to use this feature.";
                return (false);
            }

            // Step accounting: starting from 1 of 1, the file open, the header check and the parse
            // each add one total and one completed, reaching 4 of 4. A file with 5 commands then
            // raises total to 9, and factory mode adds 2 more for the password and save steps.
            totalSteps += 1;

            try
            {
                fileStream = new FileStream(restoreFileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception ex)
            {
                errorInformation = "Error opening specified backup file." + Environment.NewLine + "File Name: " + restoreFileName + Environment.NewLine + ex.Message;
                return (false);
            }
            fileReader = new StreamReader(fileStream);

            completedSteps += 1;
            totalSteps += 1;

            //Check For Validity
            tempLineData = fileReader.ReadLine();
            // A missing or empty first line means an empty file; each early return here closes the
            // reader and stream first.
            if ((tempLineData == null) || (tempLineData.Length <= 0))
            {
                fileReader.Close();
                fileStream.Close();
                errorInformation = "Empty backup file detected.";
                return (false);
            }
            // The marker check ignores case and accepts the marker anywhere in the first line.
            if (!(tempLineData.ToUpper().Contains("// ZMX SERIES BACKUP FILE")))
            {
                fileReader.Close();
                fileStream.Close();
                errorInformation = "Invalid file type detected." + Environment.NewLine + "Expecting First Line: // ZMX SERIES BACKUP FILE";
                return (false);
            }

            completedSteps += 1;
            totalSteps += 1;
            //Parse Restore Settings
            do
            {
                tempLineData = fileReader.ReadLine();
                tempLineData = tempLineData.TrimStart(trimChars);
                tempLineData = tempLineData.TrimEnd(trimChars);
                if (tempLineData.Length > 0)
                {
                    // Only lines starting with SET or DO, in any case, are kept as commands; all
                    // other lines are dropped except for the FACTORY check below.
                    if ((tempLineData.ToUpper().StartsWith("SET")) || (tempLineData.ToUpper().StartsWith("DO")))
                    {
                        restoreOptions.Add(tempLineData);
                        // A kept line requires a reboot when it mentions address, gateway or mask
                        // (only if network overwrite is allowed), DHCP mode, industrial protocol
                        // mode, datum settings or flow. Matching looks for the keyword after a
                        // space, so SET DHCPMODE 1 matches.
                        if (
                            ((tempLineData.ToUpper().Contains(" IPADDR")) && (allowOverwriteNetworkSettings)) ||
                            ((tempLineData.ToUpper().Contains(" GATEWAY")) && (allowOverwriteNetworkSettings)) ||
                            ((tempLineData.ToUpper().Contains(" MASK")) && (allowOverwriteNetworkSettings)) ||
                            (tempLineData.ToUpper().Contains(" DHCPMODE")) ||
                            (tempLineData.ToUpper().Contains(" INDUSTRIALPROTOCOLMODE")) ||
                            (tempLineData.ToUpper().Contains(" DATUMDISABLE ")) ||
                            (tempLineData.ToUpper().Contains(" DATUM ")) ||
                            (tempLineData.ToUpper().Contains(" FLOW"))
                            )
                        {
                            isRebootRequired = true;
                        }
                    }

                    // Any line containing FACTORY after a space, not only SET or DO lines, needs
                    // allowFactoryWrites; without it the whole restore is refused before anything
                    // is sent to the sensor.
                    if (tempLineData.ToUpper().Contains(" FACTORY"))
                    {
                        if (allowFactoryWrites)
                        {
                            factoryWritesActive = true;
                        }
                        else
                        {
                            fileReader.Close();
                            fileStream.Close();
                            errorInformation = "The selected backup file requires elevated permission to be restored." + Environment.NewLine +
                                                "Please contact Contoso Sensors support for assistance with this operation.";
                            return (false);
                        }
                    }
                }
            }
            while (!(fileReader.EndOfStream));

            completedSteps += 1;

            fileReader.Close();
            fileStream.Close();

            //Check For Restore Settings
            if (restoreOptions.Count <= 0)
            {
                errorInformation = "Backup file does not contain any restore settings.";
                return (false);
            }

            //Update Progress Bar
            totalSteps += (restoreOptions.Count);
            // The bar counts commands only, not the file steps, so its maximum is the number of
            // collected lines, plus 2 in factory mode.
            if (progressBar != null)
            {
                progressBar.Minimum = 0.0;
                progressBar.Maximum = restoreOptions.Count;
                progressBar.Value = 0.0;
            }

            //Open Factory
            if (factoryWritesActive)
            {
                totalSteps += (2);
                if (progressBar != null)
                {
                    progressBar.Maximum += 2;
                }

                if (!bannerCommandPort.ExecuteRawCommand("set password FACTORY_PASSWORD_PLACEHOLDER", out rxData))
                {
                    errorInformation = "TX ==> " + "set password [****]" + Environment.NewLine + "RX <== " + rxData;
                    return (false);
                }
                if (progressBar != null)
                {
                    progressBar.Value += 1;
                }
                completedSteps += 1;
            }

            //Execute Restore
            Boolean isValidCommand = true;
            // Lines go out in file order and the first failure ends the method, leaving earlier
            // commands already applied on the sensor.
            for (int loop = 0; loop < restoreOptions.Count; loop++)
            {
                isValidCommand = true;
                // Address, mask and gateway lines are skipped when network overwrite is off,
                // matched with spaces on both sides. A skipped line still counts in totalSteps and
                // the bar's maximum, but never in completedSteps or the bar's value.
                if (!(allowOverwriteNetworkSettings))
                {
                    if (
                        (restoreOptions[loop].ToUpper().Contains(" IPADDR ")) ||
                        (restoreOptions[loop].ToUpper().Contains(" MASK ")) ||
                        (restoreOptions[loop].ToUpper().Contains(" GATEWAY "))
                        )
                    {
                        isValidCommand = false;
                    }
                }

                if (!(allowOverwriteSensorName))
                {
                    if (restoreOptions[loop].ToUpper().Contains(" SENSORNAME "))
                    {
                        isValidCommand = false;
                    }
                }

                if (isValidCommand)
                {
                    if (!bannerCommandPort.ExecuteRawCommand(restoreOptions[loop], out rxData))
                    {
                        errorInformation = "TX ==> " + restoreOptions[loop] + Environment.NewLine + "RX <== " + rxData;
                        return (false);
                    }
                    // A command counts as accepted only if the reply contains OK followed by CR
                    // LF, in any case; otherwise the raw reply goes into errorInformation.
                    if (!(rxData.ToUpper().Contains("OK\r\n")))
                    {
                        errorInformation = "TX ==> " + restoreOptions[loop] + Environment.NewLine + "RX <== " + rxData;
                        return (false);
                    }
                    if (progressBar != null)
                    {
                        progressBar.Value += 1;
                    }
                    completedSteps += 1;
                }
            }

            // Reached only after every command succeeded, since any earlier failure has already
            // returned.
            if (factoryWritesActive)
            {
                if (!bannerCommandPort.ExecuteRawCommand("do savefactory", out rxData))
                {
                    errorInformation = "TX ==> " + "do savefactory" + Environment.NewLine + "RX <== " + rxData;
                    return (false);
                }
                if (progressBar != null)
                {
                    progressBar.Value += 1;
                }
                completedSteps += 1;
            }

            //Complete
            errorInformation = "";
            return (true);
        }

        /// <summary>
        /// Matches on SensorIPAddress and returns the first job found. It returns false when no job
        /// matches.
        /// </summary>
        public static Boolean IsEntryRebooting(String ipAddress, ref Boolean isRebooting)
        {
            // Cleared first, so callers see false when no job matches.
            isRebooting = false;
            foreach (TOFRestoreThread entry in _Entries)
            {
                if (entry.SensorIPAddress == ipAddress)
                {
                    isRebooting = entry.IsRebooting;
                    return (true);
                }
            }
            return (false);
        }

        public static Int32 TotalEntries
        {
            get
            {
                return (_Entries.Count);
            }
        }

        /// <summary>
        /// Counts finished jobs whether they succeeded or failed; subtract TotalEntriesSuccessfull
        /// from it to get the number of failures.
        /// </summary>
        public static Int32 TotalEntriesFinished
        {
            get
            {
                Int32 total = 0;
                foreach (TOFRestoreThread entry in _Entries)
                {
                    if (entry.OperationFinished)
                    {
                        total += 1;
                    }
                }
                return (total);
            }
        }

        public static Int32 TotalEntriesSuccessfull
        {
            get
            {
                Int32 total = 0;
                foreach (TOFRestoreThread entry in _Entries)
                {
                    if (entry.OperationSuccess)
                    {
                        total += 1;
                    }
                }
                return (total);
            }
        }

        /// <summary>
        /// Sums steps over all jobs into one overall figure; jobs at 3 of 9 and 9 of 9 give 12 of
        /// 18. Totals can still grow while a job is parsing its file.
        /// </summary>
        public static void GetTotalEntriesProgress(ref Int32 completedSteps, ref Int32 totalSteps)
        {
            completedSteps = 0;
            totalSteps = 0;

            foreach (TOFRestoreThread entry in _Entries)
            {
                completedSteps += entry.CompletedSteps;
                totalSteps += entry.TotalSteps;
            }
        }
    }
}

/*
 * Handlers for the interface's built-in text commands, each taking the command already split into
 * a list of tokens. A handler checks the token count, reads named arguments through shared
 * helpers, does the work, puts a readable result in _ActiveResponseText and returns
 * COMMAND_SUCCESS or a specific error code. The handlers share state through class fields.
 * DISCOVERY FIND fills the discovery fields that DISCOVERY REPORT reads. DEFINE WORKINGPATH sets
 * the folder that DATALOG START uses for bare file names. The log writer opened by DATALOG START
 * is used by LogDataValue and NEWLINE until STOP closes it. The DUT handlers pass text commands to
 * a TOFSensor's command port, and several handlers block the calling thread while they sleep or
 * poll.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;


using System.IO;
using System.Reflection.Emit;

using Microsoft.Win32;
using TOF3DLibrary;


namespace TOF3DLibrary
{
    public partial class TOF3DInterface
    {
        #region Built In Interface commands


        /// <summary>
        /// The handler for the DISCOVERY command
        /// </summary>
        private int ParseCommandDISCOVERY(List<string> arguments)
        {

            // Every DISCOVERY form needs the command word, an action and one more token, such as
            // "DISCOVERY REPORT COUNT". With fewer tokens the handler returns here, so index 2
            // always exists in the comparisons below.
            if (arguments.Count < 3)
            {
                _ActiveResponseText = "DISCOVERY: not enough arguments";
                return ERROR_DISCOVERY_ARGUMENT_COUNT_INVALID;
            }


            //-----------------------------------------------------------------------------------------------------------------
            if (arguments[1].ToUpper() == "REPORT")
            {
                //DISCOVERY REPORT IPADDRESS 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "IPADDRESS")
                {
                    // REPORT keywords are compared after ToUpper, so "count" and "COUNT" behave
                    // alike. IPADDRESS reads only the cached address string, which both kinds of
                    // FIND set on success. FIND resets it to empty before searching, so after a
                    // timed-out search this branch answers "<None Found>".
                    if (_DiscoveryRecentIPAddress.Length > 0)
                    {
                        _ActiveResponseText = _DiscoveryRecentIPAddress;
                        return COMMAND_SUCCESS;
                    }
                    else
                    {
                        _ActiveResponseText = "<None Found>";
                        return ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND;
                    }
                }

                //DISCOVERY REPORT COUNT 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "COUNT")
                {
                    // This is the value FIND stored: the size of the discovered list after a
                    // successful ANY search, or zero after the reset or after a search for a
                    // specific address.
                    _ActiveResponseText = _DiscoveryRecentCount.ToString();
                    return COMMAND_SUCCESS;
                }


                //DISCOVERY REPORT MACADDRESS 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "MACADDRESS")
                {
                    // MACADDRESS and the other descriptor-based keywords read
                    // _DiscoverySensorDescriptor, which FIND assigns only on its ANY path. After a
                    // FIND for a specific address it stays null, so these keywords answer "<None
                    // Found>" with ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND.
                    if (_DiscoverySensorDescriptor != null)
                    {
                        _ActiveResponseText = _DiscoverySensorDescriptor.MACAddress;
                        return COMMAND_SUCCESS;
                    }
                    else
                    {
                        _ActiveResponseText = "<None Found>";
                        return ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND;
                    }
                }


                //DISCOVERY REPORT PROTOCOLNUMBER 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "PROTOCOLNUMBER")
                {
                    if (_DiscoverySensorDescriptor != null)
                    {
                        // Numeric descriptor fields are turned into text with ToString, so every
                        // REPORT answer reaches the caller as a string.
                        _ActiveResponseText = _DiscoverySensorDescriptor.ProtocolNumber.ToString();
                        return COMMAND_SUCCESS;
                    }
                    else
                    {
                        _ActiveResponseText = "<None Found>";
                        return ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND;
                    }
                }


                //DISCOVERY REPORT FAMILYID 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "FAMILYID")
                {
                    if (_DiscoverySensorDescriptor != null)
                    {
                        _ActiveResponseText = _DiscoverySensorDescriptor.FamilyID;
                        return COMMAND_SUCCESS;
                    }
                    else
                    {
                        _ActiveResponseText = "<None Found>";
                        return ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND;
                    }
                }

                //DISCOVERY REPORT RELEASEID 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "RELEASEID")
                {
                    if (_DiscoverySensorDescriptor != null)
                    {
                        _ActiveResponseText = _DiscoverySensorDescriptor.ReleaseID;
                        return COMMAND_SUCCESS;
                    }
                    else
                    {
                        _ActiveResponseText = "<None Found>";
                        return ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND;
                    }
                }


                //DISCOVERY REPORT FIRMWAREVERSION 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "FIRMWAREVERSION")
                {
                    if (_DiscoverySensorDescriptor != null)
                    {
                        // FIRMWAREVERSION is answered from the descriptor's SoftwareVersion field,
                        // so the keyword and the field it reads have different names.
                        _ActiveResponseText = _DiscoverySensorDescriptor.SoftwareVersion;
                        return COMMAND_SUCCESS;
                    }
                    else
                    {
                        _ActiveResponseText = "<None Found>";
                        return ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND;
                    }
                }
                //DISCOVERY REPORT BUILDNUMBER 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "BUILDNUMBER")
                {
                    if (_DiscoverySensorDescriptor != null)
                    {
                        // BUILDNUMBER, like PROTOCOLNUMBER and PLATFORMID, is a non-string field
                        // converted with ToString.
                        _ActiveResponseText = _DiscoverySensorDescriptor.BuildNumber.ToString();
                        return COMMAND_SUCCESS;
                    }
                    else
                    {
                        _ActiveResponseText = "<None Found>";
                        return ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND;
                    }
                }

                //DISCOVERY REPORT MODELID 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "MODELID")
                {
                    if (_DiscoverySensorDescriptor != null)
                    {
                        _ActiveResponseText = _DiscoverySensorDescriptor.ModelID;
                        return COMMAND_SUCCESS;
                    }
                    else
                    {
                        _ActiveResponseText = "<None Found>";
                        return ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND;
                    }
                }

                //DISCOVERY REPORT PLATFORMID 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "PLATFORMID")
                {
                    if (_DiscoverySensorDescriptor != null)
                    {
                        _ActiveResponseText = _DiscoverySensorDescriptor.PlatformID.ToString();
                        return COMMAND_SUCCESS;
                    }
                    else
                    {
                        _ActiveResponseText = "<None Found>";
                        return ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND;
                    }
                }


                //DISCOVERY REPORT SERIALNUMBER 
                //-----------------------------------------------------------------------------------------------------------------
                if (arguments[2].ToUpper() == "SERIALNUMBER")
                {
                    if (_DiscoverySensorDescriptor != null)
                    {
                        _ActiveResponseText = _DiscoverySensorDescriptor.SerialNumber;
                        return COMMAND_SUCCESS;
                    }
                    else
                    {
                        _ActiveResponseText = "<None Found>";
                        return ERROR_DISCOVERY_REPORT_NO_SENSOR_FOUND;
                    }
                }


                // Reached when the third token matches none of the eleven REPORT keywords above.
                // An unknown keyword counts as a REPORT parameter error, not as an unknown
                // DISCOVERY operation.
                _ActiveResponseText = "DISCOVERY REPORT - unknown arguments";
                return ERROR_DISCOVERY_REPORT_PARAMETERS_INVALID;
            }


            //-----------------------------------------------------------------------------------------------------------------
            if (arguments[1].ToUpper() == "FIND")
            {
                // FIND takes a mandatory IPAddress argument and an optional Timeout in
                // milliseconds limited to 0..60000. The address is either a literal address or the
                // word ANY in any letter case.
                string argText_IPAddress = "";
                // If the Timeout argument leaves this at 0, the do-while loop still runs once. It
                // sleeps 1000 ms and checks the list, then 1000 <= 0 is false and the search times
                // out.
                int argVal_TimeoutMsec = 0;
                Stopwatch sw_WaitingForSensor = new Stopwatch();


                //extract the mandatory ip address argument
                if (ExtractStringArgumentValue(arguments, "IPAddress", false, ref argText_IPAddress) != COMMAND_SUCCESS)
                {
                    _ActiveResponseText = "DISCOVERY FIND IPAddress:xxxxxx  invalid";
                    // Failing to extract the argument at all has its own code, separate from the
                    // format error below.
                    return ERROR_DISCOVERY_FIND_PARAMETER_IP_ADDRESS_ERROR;
                }

                //we need to verify that the IP address is valid
                //unless that parameter is "any" or "Any" or "ANY"
                if (argText_IPAddress.ToUpper() != "ANY")
                {
                    try
                    {
                        // The parsed address is thrown away; Parse serves only as a format check,
                        // and its exception sends a malformed string to the error below. The match
                        // in the loop uses the original text, so it must equal a discovered
                        // IPAddress string apart from letter case.
                        IPAddress serverAddr = IPAddress.Parse(argText_IPAddress);
                    }
                    catch (Exception e)
                    {
                        _ActiveResponseText = "DISCOVERY FIND IPAddress:xxxxxx  invalid IP address format";
                        return ERROR_DISCOVERY_FIND_PARAMETER_IP_ADDRESS_INVALID_FORMAT;
                    }
                }


                //extract the optional Timeout argument
                if (ExtractInt32ArgumentValue(arguments, "Timeout", true, 0, 60000, ref argVal_TimeoutMsec) != COMMAND_SUCCESS)
                {
                    _ActiveResponseText = "DISCOVERY FIND Timeout:xxxxxx is not valid";
                    return ERROR_DISCOVERY_FIND_PARAMETER_TIMEOUT_ERROR;
                }


                // The discovery fields kept in this class are reset here: descriptor null, address
                // empty, count zero. A search that times out therefore leaves REPORT answering
                // none found rather than reporting data from an earlier FIND.
                _DiscoveryService.IsEnabled = false;
                _DiscoveryService.RemoveAllSensorDescriptors();
                _DiscoverySensorDescriptor = null;
                _DiscoveryRecentIPAddress = "";
                _DiscoveryRecentCount = 0;

                //tell the discover service that is should update the interfaces
                //normally it would do this periodically, but since we are going to wait
                //for it to find a sensor, we need to do an immediate update the interfaces now
                _DiscoveryService.RefreshAvailableNetworkInterfaces(true);
                // The service is enabled only after its descriptors are cleared and its interfaces
                // refreshed. From here on the loop reads MultiThreadedDiscoveredSensors from this
                // thread.
                _DiscoveryService.IsEnabled = true;


                // The stopwatch starts after the service is enabled, so the Timeout budget covers
                // only the polling, not the reset and forced refresh above.
                sw_WaitingForSensor.Restart();
                do
                {
                    // The one-second sleep sets how often the list is checked. With a 2500 ms
                    // timeout, checks happen at about 1000, 2000 and 3000 ms, because the
                    // condition is tested after each pass and 2000 <= 2500 allows a third pass.
                    System.Threading.Thread.Sleep(1000);

                    // An empty list leads to another pass, after the interface refresh at the end
                    // of the body, until the timeout runs out.
                    if (_DiscoveryService.MultiThreadedDiscoveredSensors.Count > 0)
                    {
                        // For ANY, the service is disabled first, as on every exit path of FIND.
                        // Then the list size is kept as the count and the entry at index 0 is
                        // chosen.
                        if (argText_IPAddress.ToUpper() == "ANY")
                        {
                            _DiscoveryService.IsEnabled = false;
                            _DiscoveryRecentCount = _DiscoveryService.MultiThreadedDiscoveredSensors.Count;
                            // This descriptor answers every descriptor-based REPORT keyword until
                            // the next FIND resets it.
                            _DiscoverySensorDescriptor = _DiscoveryService.MultiThreadedDiscoveredSensors[0];
                            _DiscoveryRecentIPAddress = _DiscoverySensorDescriptor.IPAddress;
                            _ActiveResponseText = "OK";
                            return COMMAND_SUCCESS;
                        }

                        else
                        {
                            // For a specific address, each discovered entry is compared
                            // case-insensitively with the requested text. A match sets only
                            // _DiscoveryRecentIPAddress; the descriptor and count keep their reset
                            // values.
                            foreach (SensorDescriptor item in _DiscoveryService.MultiThreadedDiscoveredSensors)
                            {
                                if (argText_IPAddress.ToUpper() == item.IPAddress.ToUpper())
                                {
                                    _DiscoveryRecentIPAddress = item.IPAddress;
                                    _DiscoveryService.IsEnabled = false;
                                    _ActiveResponseText = "OK";
                                    return COMMAND_SUCCESS;
                                }
                            }
                        }
                    }


                    //tell the discover service that is should update the interfaces
                    //it needs to do AFTER the discovery service becomes enabled
                    _DiscoveryService.RefreshAvailableNetworkInterfaces(false);

                } while (sw_WaitingForSensor.ElapsedMilliseconds <= argVal_TimeoutMsec);


                // On timeout the service is left disabled, as on the success paths, and the
                // discovery fields keep the values from the reset above.
                _DiscoveryService.IsEnabled = false;
                _ActiveResponseText = "DISCOVERY FIND Timed out searching for a banner sensor";
                return ERROR_DISCOVERY_FIND_SEARCH_TIME_OUT;
            }


            // Any action other than REPORT or FIND ends here. Because those were compared after
            // ToUpper, a different letter case alone does not lead here.
            _ActiveResponseText = "DISCOVERY ????? - unknown command";
            return ERROR_DISCOVERY_OPERATION_NOT_RECOGNIZED;

        } //end of ParseCommandDISCOVERY


        /// <summary>
        /// The handler for the RELEASEALLRESOURCES command
        /// </summary>
        private int ParseCommandReleaseAllResources(List<string> arguments)
        {

            // RELEASEALLRESOURCES takes no parameters: the list must hold just the command word.
            // Even one extra token makes it fail without releasing anything.
            if (arguments.Count != 1)
            {
                _ActiveResponseText = "RELEASEALLRESOURCES: no arguments allowed";
                return ERROR_RELEASE_ALL_RESOURCES_ARGUMENT_COUNT_INVALID;
            }


            // ReleaseAllResources has no result to check, and the command answers OK once it
            // returns.
            ReleaseAllResources();

            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;

        } //end of ParseCommandReleaseAllResources


        /// <summary>
        /// The handler for the SLEEP command
        /// </summary>
        private int ParseCommandSLEEP(List<string> arguments)
        {
            // SLEEP expects exactly one token after the command word, the delay in milliseconds,
            // as in "SLEEP 250".
            int argVal_Time_Msec = 0;
            if (arguments.Count != 2)
            {
                _ActiveResponseText = "SLEEP: invalid argument count";
                return ERROR_SLEEP_ARGUMENT_COUNT_INVALID;
            }

            //convert the sleep time argument to an actual integer
            try
            {
                // Convert.ToInt32 throws on text that is not a whole decimal number and on values
                // beyond the Int32 range, for example "2.5" or "9999999999". Both cases are caught
                // below and reported with the offending token.
                argVal_Time_Msec = Convert.ToInt32(arguments[1]);
            }
            catch (Exception ex)
            {
                _ActiveResponseText = "SLEEP: invalid timeout format specified <" + arguments[1] + ">";
                return ERROR_SLEEP_PARAMETER_TIMEOUT_INVALID_FORMAT;
            }


            // The accepted range is 1 to 1000000 ms, so the longest pause is 1000 seconds. Zero
            // and negative values are refused rather than treated as no wait.
            if (argVal_Time_Msec < 1 || argVal_Time_Msec > 1000000)
            {
                _ActiveResponseText = "CONNECT: invalid sleep value specified <" + arguments[1] + ">";
                return ERROR_PARAMETER_INT32_VALUE_OUT_OF_RANGE;
            }

            // This blocks the thread running the command for the whole delay, so no other command
            // is handled on it meanwhile.
            System.Threading.Thread.Sleep(argVal_Time_Msec);


            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;

        } //end of ParseCommandSLEEP


        /// <summary>
        /// Writes the passed value, followed by a comma, to the open log file
        /// </summary>
        private void LogDataValue(string entryText)
        {
            //make sure that a log file is open
            if (_DataFileWriter == null)
                return;

            //write the data to the file, they should already include commas and trailing spaces as needed
            _DataFileWriter.Write(entryText + ",");

            // Each value is written with a trailing comma and flushed at once, so the file on disk
            // holds every value logged so far. A row such as "1.2,3.4," is ended by DATALOG
            // NEWLINE or STOP. With no log opened by DATALOG START the method returns without
            // writing.
            _DataFileWriter.Flush();

        } //end of LogDataValue


        /// <summary>
        /// The handler for the DATALOG command
        /// </summary>
        private int ParseCommandDATALOG(List<string> arguments)
        {
            // DATALOG handles START, STOP and NEWLINE around one writer field shared with
            // LogDataValue. START creates it, LogDataValue and NEWLINE append to it, and STOP
            // closes it and clears the field.
            string argText_FileName;
            Int32 argVal_Append;
            string argText_ColumnHeadings;


            //we must at least have the DATALOG command and the action keyword in memory
            if (arguments.Count < 2)
            {
                _ActiveResponseText = "LOG: invalid argument count";
                return ERROR_ARGUMENT_COUNT_INVALID;
            }


            // Action words are matched with exact case here, unlike DISCOVERY, so "start" falls
            // through to the not-recognized error.
            switch (arguments[1])
            {

                //DATALOG START
                case "START":
                    //DATALOG START - we must not already be logging data when this command is executed
                    //---------------------------
                    if (_DataFileWriter != null)
                    {
                        // Only one log may be open at a time. A second START is refused and the
                        // current file stays open, so STOP must come first.
                        _ActiveResponseText = "DATALOG: Attempt To Start When Already Logging";
                        return ERROR_DATA_LOGGER_START_WHEN_ALREADY_OPEN;
                    }

                    //---------------------------


                    //START - extract the mandatory file name argument
                    //---------------------------
                    argText_FileName = "";
                    // FileName is mandatory; when its extraction fails, this handler returns the
                    // code without setting any response text of its own.
                    if (ExtractStringArgumentValue(arguments, "FileName", false, ref argText_FileName) != COMMAND_SUCCESS)
                    {
                        return ERROR_DATA_LOGGER_START_ARGUMENT_FILE_NAME_INVALID;
                    }


                    //START - extract the optional append argument
                    //---------------------------
                    argVal_Append = 0;
                    // Append is limited to 0 or 1 and passed to the StreamWriter below: 1 appends
                    // to an existing file, 0 creates or overwrites it.
                    if (ExtractInt32ArgumentValue(arguments, "Append", true, 0, 1, ref argVal_Append) != COMMAND_SUCCESS)
                    {
                        return ERROR_DATA_LOGGER_START_ARGUMENT_APPEND_INVALID;
                    }

                    //START - extract the optional ColumnHeadings argument
                    //---------------------------
                    argText_ColumnHeadings = "";
                    // ColumnHeadings is optional; when given, its text is written once, right
                    // after the file is opened.
                    if (ExtractStringArgumentValue(arguments, "ColumnHeadings", true, ref argText_ColumnHeadings) != COMMAND_SUCCESS)
                    {
                        return ERROR_DATA_LOGGER_START_ARGUMENT_COLUMN_HEADINGS_INVALID;
                    }


                    //START - attempt to create the output data file for datalogging
                    //---------------------------
                    //if the file name does not contain a "\" then prepend it with the working path to form the entire
                    //path and file name
                    if (!argText_FileName.Contains(@"\"))
                    {
                        // A name with no backslash is taken relative to the working path set by
                        // DEFINE WORKINGPATH. With _WorkingPath "C:\Logs", "run1.csv" becomes
                        // "C:\Logs\run1.csv"; a name containing any backslash is used as given.
                        argText_FileName = _WorkingPath + "\\" + argText_FileName;
                    }

                    try
                    {
                        // The writer uses ASCII encoding, which writes characters outside ASCII as
                        // '?'. If the constructor throws, the assignment never happens and
                        // _DataFileWriter stays null, so a later START can try again.
                        _DataFileWriter = new System.IO.StreamWriter(
                            argText_FileName, argVal_Append == 1, System.Text.Encoding.ASCII
                     );
                    }
                    catch (Exception ex)
                    {
                        _ActiveResponseText = arguments[0] + " " + arguments[1] + "Error Creating Data Log File";
                        return ERROR_DATA_LOGGER_START_OPEN_FILE_FAILED;
                    }


                    //START - if a column header was specified, write it out as a new row in the newly created file
                    //---------------------------
                    if (argText_ColumnHeadings.Length > 0)
                    {
                        // The headings are written with WriteLine, which ends their row, so the
                        // first LogDataValue starts a new row. They reach the disk at the next
                        // flush.
                        _DataFileWriter.WriteLine(argText_ColumnHeadings);
                    }


                    //START - normal exit
                    //---------------------------
                    _ActiveResponseText = "OK";
                    return COMMAND_SUCCESS;


                //DATALOG STOP
                case "STOP":

                    // STOP with no log open still answers OK. With a log open, it ends the current
                    // row with a line terminator, flushes and closes the file, then nulls the
                    // field so START may open a new log.
                    if (_DataFileWriter != null)
                    {
                        _DataFileWriter.WriteLine();
                        _DataFileWriter.Flush();
                        _DataFileWriter.Close();
                        _DataFileWriter.Dispose();
                        _DataFileWriter = null;
                    }


                    _ActiveResponseText = "OK";
                    return COMMAND_SUCCESS;


                //DATALOG NEWLINE
                case "NEWLINE":

                    // NEWLINE ends the current row of comma-terminated values with CRLF. Like
                    // STOP, it answers OK even when no log is open.
                    if (_DataFileWriter != null)
                    {
                        //write the data to the file, they should already include commas and trailing spaces as needed
                        _DataFileWriter.Write("\r\n");

                        _DataFileWriter.Flush();
                    }


                    _ActiveResponseText = "OK";
                    return COMMAND_SUCCESS;
            }


            // Any other action word, including a lower-case spelling of a known one, ends here.
            _ActiveResponseText = arguments[0] + " " + arguments[1] + "Command not recognized";
            return ERROR_DATA_LOGGER_OPERATION_NOT_RECOGNIZED;

        } //end of ParseCommandDATALOG


        /// <summary>
        /// The handler for the DEFINE command
        /// </summary>
        private int ParseCommandDEFINE(List<string> arguments)
        {
            // DEFINE handles the single action WORKINGPATH, which sets the folder that DATALOG
            // START uses for file names given without a backslash.
            string argText_Path;
            Int32 argVal_VerifyEmpty;


            if (arguments.Count < 3)
            {
                _ActiveResponseText = "DEFINE: invalid argument count";
                return ERROR_DEFINE_ARGUMENT_COUNT_INVALID;
            }

            switch (arguments[1])
            {
                //DEFINE WORKINGPATH path VerifyEmpty
                //-------------------
                case "WORKINGPATH":


                    //Get the path specified in the command
                    argText_Path = LookupArgumentValue(arguments, "Path", 2);
                    // The path comes from LookupArgumentValue with the name Path and position 2.
                    // An empty result is refused before the file system is touched.
                    if (argText_Path.Length <= 0)
                    {
                        _ActiveResponseText = arguments[0] + " " + arguments[1] + "Invalid working path specified";
                        return ERROR_DEFINE_WORKING_PATH_INVALID_STRING_SPECIFIED;
                    }


                    //extract the optional VerifyEmpty argument
                    argVal_VerifyEmpty = 1;
                    // VerifyEmpty starts at 1, so unless the argument sets it to 0 the folder must
                    // be empty.
                    if (ExtractInt32ArgumentValue(arguments, "VerifyEmpty", true, 0, 1, ref argVal_VerifyEmpty) != COMMAND_SUCCESS)
                    {
                        return ERROR_DEFINE_WORKING_PATH_ARGUMENT_VERIFY_EMPTY_INVALID;
                    }


                    //do a verification that the specified directory actually exists
                    if (!Directory.Exists(argText_Path))
                    {
                        _ActiveResponseText = arguments[0] + " " + arguments[1] + "Working path does not exist, please create in advance.";
                        return ERROR_DEFINE_WORKING_PATH_DOES_NOT_EXIST;
                    }


                    //verify that the path does not contain any files if requested to do so
                    if (argVal_VerifyEmpty == 1)
                    {
                        // GetFileSystemEntries counts both files and subfolders. A folder holding
                        // only one empty subfolder still fails this check when VerifyEmpty is 1.
                        if (Directory.GetFileSystemEntries(argText_Path).Length != 0)
                        {
                            _ActiveResponseText = arguments[0] + " " + arguments[1] + "Working path contains files, all files must be removed";
                            return ERROR_DEFINE_WORKING_PATH_EXISTING_FILES_DETECTED_WHEN_NOT_ALLOWED;
                        }
                    }


                    //things look good so save the working path
                    _WorkingPath = argText_Path;

                    // The working path is stored only after every check passes, so a refused
                    // DEFINE leaves the previous path in place.
                    _ActiveResponseText = "OK";
                    return COMMAND_SUCCESS;
            }

            _ActiveResponseText = arguments[0] + " " + arguments[1] + "Command not recognized";
            // Any other action word, including WORKINGPATH in lower case, ends here.
            return ERROR_DEFINE_OPERATION_NOT_RECOGNIZED;

        } //end of ParseCommandDEFINE


        /// <summary>
        /// The handler for the MATLAB command
        /// </summary>
        private int ParseCommandMATLAB(List<string> arguments)
        {
            // MATLAB takes exactly one action after the command word, and only PRELOAD is handled.
            string errorResponse;

            if (arguments.Count != 2)
            {
                _ActiveResponseText = "MATLAB: invalid argument count";
                return ERROR_MATLAB_ARGUMENT_COUNT_INVALID;
            }


            switch (arguments[1])
            {
                case "PRELOAD":
                    //MATLAB PRELOAD
                    errorResponse = "";
                    // errorResponse must be assigned before being passed by ref, as C# requires.
                    // On failure the text set by PreloadMATLABResources is appended to the first
                    // two tokens as the response.
                    if (!PreloadMATLABResources(ref errorResponse))
                    {
                        _ActiveResponseText = arguments[0] + " " + arguments[1] + " " + errorResponse;
                        return ERROR_MATLAB_PRELOAD_FAILED;
                    }


                    _ActiveResponseText = "OK";
                    return COMMAND_SUCCESS;

            }

            _ActiveResponseText = arguments[0] + " " + arguments[1] + "Command not recognized";
            return ERROR_MATLAB_OPERATION_NOT_RECOGNIZED;

        } //end of ParseCommandMATLAB


        #endregion
        #region Built In Device Commands


        /// <summary>
        /// The handler for the DUT CONNECT command
        /// </summary>
        private int ParseCommandDUTCONNECT(List<string> arguments, TOFSensor sensor)
        {
            // DUT CONNECT takes three arguments. IPAddress is mandatory. Timeout is optional and
            // limits the wait for the connection. TimeoutCC is optional and, when above zero,
            // overrides the command response timeout of the sensor's command port.
            IPAddress dut_ip;

            string argText_IPAddress;
            int argVal_Timeout_Msec = 30000;
            int argVal_TimeoutCC_Msec = 0;


            if (arguments.Count < 3)
            {
                _ActiveResponseText = "CONNECT: Invalid argument count";
                return ERROR_DUT_CONNECT_ARGUMENT_COUNT_INVALID;
            }


            //extract the mandatory IP Address
            argText_IPAddress = LookupArgumentValue(arguments, "IPAddress", 2);

            //convert the IP address argument to an actual IP address
            try
            {
                // The address is parsed before any optional argument is read, so a bad address is
                // reported even when the timeouts are also invalid.
                dut_ip = IPAddress.Parse(argText_IPAddress);
            }
            catch (Exception ex)
            {
                _ActiveResponseText = "CONNECT: invalid IP address format <" + argText_IPAddress + ">";
                return ERROR_DUT_CONNECT_ARGUMENT_IP_ADDRESS_INVALID_FORMAT;
            }


            //extract the optional timeout
            argVal_Timeout_Msec = 30000;
            // Timeout must lie in 100..60000 ms. It is preset to 30000, which remains as the wait
            // if the helper leaves it unchanged.
            if (ExtractInt32ArgumentValue(arguments, "Timeout", true, 100, 60000, ref argVal_Timeout_Msec) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CONNECT_ARGUMENT_TIMEOUT_INVALID;
            }


            //extract the optional timeoutCC
            argVal_TimeoutCC_Msec = 0;
            // TimeoutCC uses the same 100..60000 range, but its preset 0 lies outside that range
            // and marks "no override" in the test below. A bad TimeoutCC returns the same error
            // code as a bad Timeout.
            if (ExtractInt32ArgumentValue(arguments, "TimeoutCC", true, 100, 60000, ref argVal_TimeoutCC_Msec) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CONNECT_ARGUMENT_TIMEOUT_INVALID;
            }

            //if we are not already connected then try to connect
            if (!sensor.IsConnected)
            {
                //tell the object to attempt to start the connection, and the ip address we connect to will be a parameter
                //in an event that the object generates
                sensor.BeginConnection(dut_ip);

                // BeginConnection only starts the attempt. This loop polls IsConnected every 50 ms
                // until it turns true or the elapsed time passes Timeout, so 30000 ms allows about
                // 600 polls. A sensor that is already connected skips the wait, whatever address
                // is given.
                Stopwatch sw = new Stopwatch();
                sw.Restart();
                while (!sensor.IsConnected)
                {
                    if (sw.ElapsedMilliseconds > argVal_Timeout_Msec)
                    {
                        _ActiveResponseText = "CONNECT: Timeout connecting to <" + dut_ip.ToString() + ">";
                        return ERROR_DUT_CONNECTION_TIMED_OUT;
                    }

                    //sleep for a bit
                    System.Threading.Thread.Sleep(50);
                }
            }


            //if we got a timeoutCC argument and it is greater than zero then we must change the communications timeout
            if (argVal_TimeoutCC_Msec > 0)
            {
                // The override is applied once a connection exists, including when the sensor was
                // already connected. Without TimeoutCC the port keeps its current timeout.
                sensor.CommandPort.CommandResponseTimeoutOverrideMsec = argVal_TimeoutCC_Msec;
            }


            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;

        } //end of ParseCommandDUTCONNECT


        /// <summary>
        /// The handler for the DUT DISCONNECT command
        /// </summary>
        private int ParseCommandDUTDISCONNECT(List<string> arguments, TOFSensor sensor)
        {

            // DISCONNECT needs exactly two tokens. Disconnecting a sensor that is not connected is
            // not an error and still answers OK.
            if (arguments.Count != 2)
            {
                _ActiveResponseText = "DISCONNECT: invalid argument count";
                return ERROR_DUT_DISCONNECT_ARGUMENT_COUNT_INVALID;
            }


            if (sensor.IsConnected)
            {
                sensor.EndConnection();
            }

            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;

        } //end of ParseCommandDUTDISCONNECT


        /// <summary>
        /// The handler for the DUT DO command
        /// </summary>
        private int ParseCommandDUTDO(List<string> arguments, TOFSensor sensor)
        {
            // DO passes free text: the token at index 2 and every later token are joined with
            // single spaces after "DO ". A list whose entries from index 2 are RESET and ALL is
            // sent as "DO RESET ALL".
            string rawCommand;
            int argIdx;

            if (arguments.Count < 3)
            {
                _ActiveResponseText = "DO: invalid argument count";
                return ERROR_DUT_DO_ARGUMENT_COUNT_INVALID;
            }


            // DO, SET, SETV and RESTORE each refuse to run without a connection; none of them
            // tries to connect.
            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "DO: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }


            //issue a raw command to the sensor and note the response to the selected object
            rawCommand = "DO " + arguments[2];

            for (argIdx = 3; argIdx < arguments.Count; argIdx++)
            {
                rawCommand += " " + arguments[argIdx];
            }


            // The sensor's reply goes straight into _ActiveResponseText through the out parameter.
            // On failure, a lost connection replaces that text with its own message. If the sensor
            // is still connected, the text from ExecuteRawCommand is kept and
            // ERROR_SENSOR_DO_FAILED is returned.
            if (!sensor.CommandPort.ExecuteRawCommand(rawCommand, out _ActiveResponseText))
            {
                if (!sensor.IsConnected)
                {
                    _ActiveResponseText = "DO: Connection lost executing command";
                    return ERROR_SENSOR_CONNECTION_LOST;
                }


                return ERROR_SENSOR_DO_FAILED;
            }


            // Only trailing CR and LF characters are removed, so a multi-line reply keeps its
            // inner line breaks. DO treats any reply text as success.
            _ActiveResponseText = _ActiveResponseText.TrimEnd(new char[] { '\r', '\n' });
            return COMMAND_SUCCESS;

        } //end of ParseCommandDUTDO


        /// <summary>
        /// The handler for the DUT SET command
        /// </summary>
        private int ParseCommandDUTSET(List<string> arguments, TOFSensor sensor)
        {
            string rawCommand;
            int argIdx;


            // SET needs a name at index 2 and at least one value from index 3. The values are
            // joined with a leading space each: name Gain with values 5 and 2 gives " 5 2" and the
            // command "SET Gain 5 2".
            if (arguments.Count < 4)
            {
                _ActiveResponseText = "SET: invalid argument count";
                return ERROR_DUT_SET_ARGUMENT_COUNT_INVALID;
            }


            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "SET: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }


            //issue a raw command to the sensor and note the response to the selected object
            rawCommand = "";
            for (argIdx = 3; argIdx < arguments.Count; argIdx++)
            {
                rawCommand += " " + arguments[argIdx];
            }


            if (!sensor.CommandPort.ExecuteRawCommand("SET " + arguments[2] + rawCommand, out _ActiveResponseText))
            {
                if (!sensor.IsConnected)
                {
                    _ActiveResponseText = "SET: Connection lost executing command";
                    return ERROR_SENSOR_CONNECTION_LOST;
                }


                return ERROR_SENSOR_SET_FAILED;
            }


            _ActiveResponseText = _ActiveResponseText.TrimEnd(new char[] { '\r', '\n' });

            // Unlike DO, SETV and RESTORE, SET also checks the reply, which must be exactly "OK"
            // after trimming. Any other reply stays in the response text and
            // ERROR_SENSOR_SET_FAILED is returned.
            if (_ActiveResponseText != "OK")
                return ERROR_SENSOR_SET_FAILED;

            return COMMAND_SUCCESS;

        } //end of ParseCommandDUTSET


        /// <summary>
        /// The handler for the DUT SETV command
        /// </summary>
        private int ParseCommandDUTSETV(List<string> arguments, TOFSensor sensor)
        {
            // SETV sends only the tokens at indexes 2 and 3. Further tokens pass the count check
            // but are not sent, so a fifth token is dropped.
            if (arguments.Count < 4)
            {
                _ActiveResponseText = "SETV: invalid argument count";
                return ERROR_DUT_SETV_ARGUMENT_COUNT_INVALID;
            }


            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "SETV: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }


            if (!sensor.CommandPort.ExecuteRawCommand("SETV " + arguments[2] + " " + arguments[3], out _ActiveResponseText))
            {
                if (!sensor.IsConnected)
                {
                    _ActiveResponseText = "SETV: Connection lost executing command";
                    return ERROR_SENSOR_CONNECTION_LOST;
                }


                return ERROR_SENSOR_SETV_FAILED;
            }


            // After trimming, any reply counts as success, and the sensor's own text is what the
            // caller receives.
            _ActiveResponseText = _ActiveResponseText.TrimEnd(new char[] { '\r', '\n' });

            return COMMAND_SUCCESS;

        } //end of ParseCommandDUTSETV


        /// <summary>
        /// The handler for the DUT RESTORE command
        /// </summary>
        private int ParseCommandDUTRESTORE(List<string> arguments, TOFSensor sensor)
        {
            // RESTORE sends "RESTORE " followed by the token at index 2; tokens after it are not
            // sent.
            if (arguments.Count < 3)
            {
                _ActiveResponseText = "SETV: invalid argument count";
                return ERROR_DUT_RESTORE_ARGUMENT_COUNT_INVALID;
            }


            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "RESTORE: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }


            if (!sensor.CommandPort.ExecuteRawCommand("RESTORE " + arguments[2], out _ActiveResponseText))
            {
                if (!sensor.IsConnected)
                {
                    _ActiveResponseText = "RESTORE: Connection lost executing command";
                    return ERROR_SENSOR_CONNECTION_LOST;
                }

                return ERROR_SENSOR_RESTORE_FAILED;
            }


            // As with SETV, the trimmed reply is returned as success without checking its content.
            _ActiveResponseText = _ActiveResponseText.TrimEnd(new char[] { '\r', '\n' });

            return COMMAND_SUCCESS;

        } //end of ParseCommandDUTRESTORE


        #endregion
    }

}

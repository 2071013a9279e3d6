/*
 * Handles the sensor-side text commands WAIT, CAPTURESET.OPEN/CLOSE/RECORD, VERIFY.SURFACE, SAVE
 * CAPTURE, SAVE IMAGE and RENDER IMAGE.A against a TOFSensor; every handler returns an int status
 * and, on success, sets _ActiveResponseText to "OK". A temporal capture set runs in a fixed order:
 * OPEN validates options, creates a CSV log in _WorkingPath and sends the standby integration
 * time; RECORD sets TemporalCaptureGroupActive and starts the capture; WAIT CAPTURESET.RECORDING
 * polls that flag until it clears; CLOSE resends the standby time and closes the log. The handlers
 * share state only through sensor fields, _WorkingPath, _ActiveResponseText and
 * _LiveImageWriteableBitmap. The remaining handlers read sensor.LatestCapture to save it, render
 * it or score it as a surface.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace TOF3DLibrary
{

    public partial class TOF3DInterface
    {
        /// <summary>
        /// Wait the current thread for conditions to be met
        /// WAIT CAPTURESET.RECORDING: waits for the current temporal capture group to get recorded
        /// WAIT CAPTURE.UPTIME: waits for the sensor uptime to reach the elapsed time
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="sensor"></param>
        /// <returns></returns>
        private int ParseCommandDUTWAIT(List<string> arguments, TOFSensor sensor)
        {
            // Validate our input
            if (arguments.Count < 3)
            {
                _ActiveResponseText = "WAIT: invalid argument count";
                return ERROR_DUT_WAIT_ARGUMENT_COUNT_INVALID;
            }

            // Make sure we're connected
            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "WAIT: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // arguments[2] selects the operation, and the count check above guarantees that index
            // exists. The string switch matches ordinally and is case-sensitive, so
            // "capture.uptime" falls to the default branch.
            switch (arguments[2])
            {

                case "CAPTURESET.RECORDING":
                    // WAIT CAPTURESET.RECORDING
                    // wait for the system to no longer be recording a capture set.
                    int TimeoutMsec = -1;
                    // TimeoutMsec starts at -1 and accepts 1..99999999 ms. If the extractor leaves
                    // it at -1 (Timeout absent), the TimeoutMsec > 0 test below never passes and
                    // the wait has no time limit.
                    if (ExtractInt32ArgumentValue(arguments, "Timeout", true, 1, 99999999, ref TimeoutMsec) != COMMAND_SUCCESS)
                    {
                        return ERROR_DUT_WAIT_CAPTURESET_RECORDING_ARGUMENT_TIMEOUT_INVALID;
                    }

                    Stopwatch TimeoutStopWatch = new Stopwatch();
                    TimeoutStopWatch.Restart();
                    // Polls every 10 ms until TemporalCaptureGroupActive goes false; RECORD sets
                    // that flag before the capture starts. Example: Timeout=5000 with the group
                    // still active once 5001 ms have elapsed returns the timed-out code.
                    while ((sensor.IsConnected) && (sensor.TemporalCaptureGroupActive))
                    {
                        if ((TimeoutMsec > 0) && (TimeoutStopWatch.ElapsedMilliseconds > TimeoutMsec))
                        {
                            _ActiveResponseText = "WAIT RECEIVING: Timeout occured";
                            return ERROR_DUT_WAIT_CAPTURESET_RECORDING_TIMED_OUT;
                        }

                        Thread.Sleep(10);
                    }
                    // The loop has two exit conditions, and this check tells a disconnect apart
                    // from a finished recording.
                    if (!sensor.IsConnected)
                    {
                        _ActiveResponseText = "WAIT RECEIVING: Sensor disconnected";
                        return ERROR_SENSOR_CONNECTION_LOST;
                    }

                    // response to OK
                    _ActiveResponseText = "OK";
                    return COMMAND_SUCCESS;

                case "CAPTURE.UPTIME":
                    TOFCapture LatestCapture = sensor.LatestCapture;
                    Stopwatch StopWatch = new Stopwatch();
                    int ElapseTimeMsec = -1;
                    // ElapsedTimeMsec is compared with the uptime the sensor reports in its latest
                    // capture, not with host time. The stopwatch plays no part in that comparison.
                    if (ExtractInt32ArgumentValue(arguments, "ElapsedTimeMsec", true, 1, Int32.MaxValue, ref ElapseTimeMsec) != COMMAND_SUCCESS)
                    {
                        return ERROR_DUT_WAIT_CAPTURESET_UPTIME_ARGUMENT_ELAPSED_TIME_MSEC_INVALID;
                    }

                    StopWatch.Restart();

                    // LatestCapture is re-read on every pass so a newer capture's uptime is seen.
                    // There is no timeout: the loop ends only when the uptime is reached, a pass
                    // finds no capture, or the sensor disconnects. Example: ElapsedTimeMsec=30000
                    // and uptime 29950 sleeps 50 ms and re-reads; uptime 30010 then returns OK.
                    while (sensor.IsConnected)
                    {
                        LatestCapture = sensor.LatestCapture;
                        // A missing capture on any pass aborts the wait instead of waiting for one
                        // to arrive.
                        if (LatestCapture == null)
                        {
                            _ActiveResponseText = "No capture has been received";
                            return ERROR_DUT_WAIT_CAPTURESET_IMAGE_BUFFER_EMPTY;
                        }

                        if (LatestCapture.SensorParameters.UpTimeMsec >= ElapseTimeMsec)
                        {
                            _ActiveResponseText = "OK";
                            return COMMAND_SUCCESS;
                        }
                        else
                        {
                            Thread.Sleep(50);
                        }
                    }
                    // Reached only when IsConnected turns false before the requested uptime is
                    // seen.
                    _ActiveResponseText = "WAIT RECEIVING: Sensor disconnected";
                    return ERROR_SENSOR_CONNECTION_LOST;

                default:
                    // The unrecognized operation text is echoed back so the caller can see what
                    // was sent.
                    _ActiveResponseText = "WAIT " + arguments[2] + ": Unsupported operation";
                    return ERROR_DUT_WAIT_OPERATION_NOT_RECOGNIZED;
            }
        }

        /// <summary>
        /// Open a temporal capture set
        /// CAPTURESET.OPEN 
        ///    TARGET,TargetName,
        ///    [SAMPLES=50|SAMPLES=50],
        ///    INTEGRATIONTIMES=[1,1000|0.050,1.000],
        ///    STANDBYINTEGRATION=500|STANDBYINTEGRATION=0.500,
        ///    TAMBIENT=-99|TAMBIENT=unknown,
        ///    TCASE=-99|TCASE=unknown,
        ///    STDDEV=0|1,
        ///    SPANS,=0|1
        ///    DCSFRAMES=0|1
        ///    USESETV=0|1
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="sensor"></param>
        /// <returns></returns>
        private int ParseCommandDUTCAPTURESETOPEN(List<string> arguments, TOFSensor sensor)
        {
            int resultCode = 0;
            TOFCapture LatestCapture = null;
            string ValueStringEntry = "";
            string IntegrationTimesEntry = "";
            List<int> IntegrationTimesUsec = new List<int>();
            int NewIntegrationTimeUsec;
            string[] IntegrationTimesEntries;

            // Make sure we're connected to the sensor
            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "CAPTURESET.OPEN: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // Make sure have something to work with
            LatestCapture = sensor.LatestCapture;
            if (LatestCapture == null)
            {
                _ActiveResponseText = "CAPTURESET.OPEN: sensor capture data not available";
                return ERROR_DUT_CAPTURE_SET_OPEN_IMAGE_BUFFER_EMPTY;
            }

            // Must not be temporal capture is running
            if (sensor.TemporalCaptureRecording)
            {
                _ActiveResponseText = "CAPTURESET.OPEN: capture is already running";
                return ERROR_DUT_CAPTURE_SET_OPEN_IS_RUNNING;
            }

            // Must not be temporal capture set open
            if (sensor.TemporalCaptureSetIsOpen)
            {
                _ActiveResponseText = "CAPTURESET.OPEN: capture set must be closed prior to opening";
                return ERROR_DUT_CAPTURE_SET_OPEN_IS_OPEN;
            }

            // Determine our target type
            sensor.TemporalCaptureTargetType = "";
            // All option parsing happens before the log file is created, so an argument error
            // returns without leaving a writer open. Sensor fields assigned before the failing
            // argument do keep their new values. Target is passed as required here and becomes
            // part of the log file name.
            if (ExtractStringArgumentValue(arguments, "Target", false, ref sensor.TemporalCaptureTargetType) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_TARGET_INVALID;
            }

            // Determine our samples
            sensor.TemporalCaptureTotalSamples = 50;
            // Samples stays 50 if the extractor leaves it unchanged; accepted range 5..200.
            if (ExtractInt32ArgumentValue(arguments, "Samples", false, 5, 200, ref sensor.TemporalCaptureTotalSamples) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_SAMPLES_INVALID;
            }

            // Determine our standby integration time
            sensor.TemporalCaptureStandbyIntegrationUsec = 100;

            // Standby integration stays 100 us if left unchanged; range 10..2000. It is sent to
            // the sensor at the end of OPEN and again by CLOSE.
            if (ExtractInt32ArgumentValue(arguments, "StandbyIntegration", false, 10, 2000, ref sensor.TemporalCaptureStandbyIntegrationUsec) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_STANDBY_INTEGRATION_INVALID;
            }

            bool OptionalBoolean = true;
            // Determine our temporal integration times
            sensor.SetDefaultTemporalIntegrationTimes();
            // The defaults are restored first, so an omitted or empty IntegrationTimes leaves the
            // default list in place.
            if (ExtractStringArgumentValue(arguments, "IntegrationTimes", OptionalBoolean, ref IntegrationTimesEntry) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_INTEGRATION_TIMES_INVALID;
            }
            if (IntegrationTimesEntry.Length > 0)
            {
                // Splits on commas and drops empty pieces, keeping the given order; the array is
                // sized to the piece count. Example: "50,100,,400" yields three entries 50, 100,
                // 400.
                IntegrationTimesEntries = IntegrationTimesEntry.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                sensor.TemporalCaptureIntegrationTimes = new int[IntegrationTimesEntries.Length];

                // Parse our integration times in the order given
                for (int Index = 0; (Index < IntegrationTimesEntries.Length); ++Index)
                {
                    try
                    {
                        // Convert.ToInt32 accepts integer text only. Text such as "0.050" or "abc"
                        // throws FormatException, and a value beyond Int32 throws
                        // OverflowException; both reach the catch below.
                        NewIntegrationTimeUsec = Convert.ToInt32(IntegrationTimesEntries[Index]);
                    }
                    catch (Exception)
                    {
                        // The array has already been reallocated and may be partly filled, so the
                        // defaults are restored before returning rather than leaving a half-parsed
                        // list.
                        sensor.SetDefaultTemporalIntegrationTimes();
                        _ActiveResponseText = "CAPTURESET.OPEN: invalid temporal integration value was specifieid";
                        return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_INTEGRATION_TIMES_VALUE_INVALID_FORMAT;
                    }

                    // Each listed time must lie in 10..2000 us, the same bounds as the standby
                    // time. One bad entry rejects the whole list.
                    if ((NewIntegrationTimeUsec < 10) || (NewIntegrationTimeUsec > 2000))
                    {
                        sensor.SetDefaultTemporalIntegrationTimes();
                        _ActiveResponseText = "CAPTURESET.OPEN: invalid temporal integration time was set";
                        return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_INTEGRATION_TIMES_VALUE_OUT_OF_RANGE;
                    }

                    sensor.TemporalCaptureIntegrationTimes[Index] = NewIntegrationTimeUsec;
                }
            }

            // Determine our ambient temperature
            sensor.TemporalCaptureAmbientDegreesC = -99;
            // Temperatures stay -99 if left unchanged and accept -99..200. The header prints them
            // with two decimals, so -99 appears as "-99.00".
            if (ExtractDoubleArgumentValue(arguments, "TAmbient", OptionalBoolean, -99, 200, ref sensor.TemporalCaptureAmbientDegreesC) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_T_AMBIENT_INVALID;
            }

            // Determine our case temperature
            sensor.TemporalCaptureCaseDegreesC = -99;
            if (ExtractDoubleArgumentValue(arguments, "TCase", OptionalBoolean, -99, 200, ref sensor.TemporalCaptureCaseDegreesC) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_T_CASE_INVALID;
            }

            // Determine data products to collect with the capture set
            sensor.TemporalCaptureStddevRequired = false;
            resultCode = 0;
            // resultCode is reset to 0 before each 0/1 flag so an unchanged flag reads as false.
            // Convert.ToBoolean(int) gives true for any nonzero value, and the 0..1 range limits
            // input to exactly those two.
            if (ExtractInt32ArgumentValue(arguments, "Stddev", OptionalBoolean, 0, 1, ref resultCode) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_STDDEV_INVALID;
            }
            sensor.TemporalCaptureStddevRequired = Convert.ToBoolean(resultCode);

            sensor.TemporalCaptureSpansRequired = false;
            resultCode = 0;
            if (ExtractInt32ArgumentValue(arguments, "Spans", OptionalBoolean, 0, 1, ref resultCode) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_SPANS_INVALID;
            }
            sensor.TemporalCaptureSpansRequired = Convert.ToBoolean(resultCode);

            sensor.TemporalCaptureIncludeDCSFrames = false;
            resultCode = 0;
            if (ExtractInt32ArgumentValue(arguments, "DCSFrames", OptionalBoolean, 0, 1, ref resultCode) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_DCS_FRAMES_INVALID;
            }
            sensor.TemporalCaptureIncludeDCSFrames = Convert.ToBoolean(resultCode);

            sensor.TemporalCaptureUseSetV = false;
            resultCode = 0;
            if (ExtractInt32ArgumentValue(arguments, "UseSetV", OptionalBoolean, 0, 1, ref resultCode) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_CAPTURE_SET_OPEN_ARGUMENT_USE_SET_V_INVALID;
            }
            sensor.TemporalCaptureUseSetV = Convert.ToBoolean(resultCode);

            // Build our file name
            try
            {
                // Example: device ID "ab12" and target "WALL" give "<working path>\AB12_WALL.csv".
                // The false argument makes StreamWriter overwrite an existing file of that name.
                // With ASCII encoding, characters outside ASCII are written as '?'.
                string LogFileName = _WorkingPath + @"\" + LatestCapture.SensorParameters.DeviceUniqueID.ToUpper() + "_" + sensor.TemporalCaptureTargetType + ".csv";
                sensor.TemporalCaptureLogFileWriter = new StreamWriter(LogFileName, false, System.Text.Encoding.ASCII);
                // The entry counter starts at zero for each new log.
                sensor.TemporalCaptureLogFileEntries = 0;
            }
            catch (Exception)
            {
                // A bad working path, a file held open elsewhere, or Target text with characters
                // invalid in a file name all land here.
                _ActiveResponseText = "CAPTURESET.OPEN: error starting log file";
                return ERROR_DUT_CAPTURE_SET_OPEN_ERROR_STARTING_LOG_FILE;
            }

            // Log file header
            sensor.TemporalCaptureLogFileWriter.WriteLine("Start Date: " + DateTime.Now.ToLongDateString());
            // Date and time come from two separate DateTime.Now reads and use the current
            // culture's long formats.
            sensor.TemporalCaptureLogFileWriter.WriteLine("Start Time: " + DateTime.Now.ToLongTimeString());
            sensor.TemporalCaptureLogFileWriter.WriteLine("Target Type: " + sensor.TemporalCaptureTargetType);
            sensor.TemporalCaptureLogFileWriter.WriteLine("Model: " + LatestCapture.SensorParameters.ModelID);
            sensor.TemporalCaptureLogFileWriter.WriteLine("Serial Number: " + LatestCapture.SensorParameters.SerialNumber);
            sensor.TemporalCaptureLogFileWriter.WriteLine("Device Unique ID: " + LatestCapture.SensorParameters.DeviceUniqueID);
            sensor.TemporalCaptureLogFileWriter.WriteLine("MAC Address: ??:??:??:??:??:??");
            sensor.TemporalCaptureLogFileWriter.WriteLine("Firmware Version: " + LatestCapture.SensorParameters.SoftwareVersion);
            sensor.TemporalCaptureLogFileWriter.WriteLine("Up Time: " + LatestCapture.SensorParameters.UpTimeMsec.ToString() + " msec");
            sensor.TemporalCaptureLogFileWriter.WriteLine("Image Width: " + LatestCapture.SensorParameters.ImageWidth.ToString() + " pixels");
            sensor.TemporalCaptureLogFileWriter.WriteLine("Image Height: " + LatestCapture.SensorParameters.ImageHeight.ToString() + " pixels");
            sensor.TemporalCaptureLogFileWriter.WriteLine("Modulation Frequency: " + LatestCapture.SensorParameters.ModulationFrequencyHz.ToString() + " hz");
            sensor.TemporalCaptureLogFileWriter.WriteLine("Trigger Type: " + LatestCapture.SensorParameters.TriggerType.ToString());
            sensor.TemporalCaptureLogFileWriter.WriteLine("Focal Length: " + LatestCapture.SensorParameters.FocalLengthMM.ToString() + " mm");
            sensor.TemporalCaptureLogFileWriter.WriteLine("Pixel Pitch X: " + LatestCapture.SensorParameters.PixelPitchXMM.ToString() + " mm");
            sensor.TemporalCaptureLogFileWriter.WriteLine("Pixel Pitch Y: " + LatestCapture.SensorParameters.PixelPitchYMM.ToString() + " mm");
            sensor.TemporalCaptureLogFileWriter.WriteLine("Start Ambient Temperature: " + sensor.TemporalCaptureAmbientDegreesC.ToString("F2") + " C");
            sensor.TemporalCaptureLogFileWriter.WriteLine("Start Case Temperature: " + sensor.TemporalCaptureCaseDegreesC.ToString("F2") + " C");
            // Only the number of integration times is written here, not their values.
            sensor.TemporalCaptureLogFileWriter.WriteLine("Integration Times: " + sensor.TemporalCaptureIntegrationTimes.Length.ToString());
            sensor.TemporalCaptureLogFileWriter.WriteLine();
            // These three rows form one 21-column header: column names split over two rows and
            // units in the third, so a column reads e.g. "Start / Time / (msec)". Any data row
            // appended must follow this column order to line up.
            sensor.TemporalCaptureLogFileWriter.WriteLine("Event,Start,End,Acquistion,Start,End,Missed,Missed,Target,Integration,Illumination,T1,T1,T2,T2,T3,T3,T4,T4,Ambient,Case");
            sensor.TemporalCaptureLogFileWriter.WriteLine("Index,Time,Time,Time,Frame,Frame,Frames,Triggers,Distance,Time,Power,Min,Max,Min,Max,Min,Max,Min,Max,Temp,Temp");
            sensor.TemporalCaptureLogFileWriter.WriteLine(",(msec),(msec),(msec),,,,,(mm),(usec),(%),(Deg C),(Deg C),(Deg C),(Deg C),(Deg C),(Deg C),(Deg C),(Deg C),(Deg C),(Deg C)");

            // Configure set for temporal integration
            if (sensor.TemporalCaptureUseSetV)
            {
                // UseSetV picks the SETV command over SET. Either way, the sensor drops to the
                // standby integration time as soon as the set opens.
                sensor.CommandPort.ExecuteRawCommand("SETV integration " + sensor.TemporalCaptureStandbyIntegrationUsec.ToString(), out ValueStringEntry);
            }
            else
            {
                sensor.CommandPort.ExecuteRawCommand("SET integration " + sensor.TemporalCaptureStandbyIntegrationUsec.ToString(), out ValueStringEntry);
            }

            // The open flag is set last, so every early return above leaves the set closed, and
            // RECORD refuses to start on it.
            sensor.TemporalCaptureSetIsOpen = true;
            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }



        /// <summary>
        /// Close the current temporal capture set
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="sensor"></param>
        /// <returns></returns>
        private int ParseCommandDUTCAPTURESETCLOSE(List<string> arguments, TOFSensor sensor)
        {
            string returnValue = "";

            // Make sure we're connected
            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "CAPTURESET.CLOSE: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // A running recording must finish, for example via WAIT CAPTURESET.RECORDING, before
            // the set can be closed.
            if (sensor.TemporalCaptureRecording)
            {
                _ActiveResponseText = "CAPTURESET.CLOSE: capture is running";
                return ERROR_DUT_CAPTURE_SET_CLOSE_IS_RUNNING;
            }

            if (!sensor.TemporalCaptureSetIsOpen)
            {
                _ActiveResponseText = "CAPTURESET.CLOSE: capture set must currently be open in order to close";
                return ERROR_DUT_CAPTURE_SET_CLOSE_NOT_OPEN;
            }

            // CONFIGURE TO STANDBY VALUES
            if (sensor.TemporalCaptureUseSetV)
            {
                // Success is judged only by IsConnected after the command. On failure the set and
                // its writer both stay open, so CLOSE can be issued again.
                sensor.CommandPort.ExecuteRawCommand("SETV integration " + sensor.TemporalCaptureStandbyIntegrationUsec.ToString(), out returnValue);
                if (!sensor.IsConnected)
                {
                    _ActiveResponseText = "CAPTURESET.CLOSE: Communications failed when setting the standby integration time";
                    return ERROR_SENSOR_SETV_FAILED;
                }
            }
            else
            {
                // Same standby restore through SET, with its own error code on a lost connection.
                sensor.CommandPort.ExecuteRawCommand("SET integration " + sensor.TemporalCaptureStandbyIntegrationUsec.ToString(), out returnValue);
                if (!sensor.IsConnected)
                {
                    _ActiveResponseText = "CAPTURESET.CLOSE: Communications failed when setting the standby integration time";
                    return ERROR_SENSOR_SET_FAILED;
                }
            }

            // The open flag is cleared before the writer is closed. From here on, RECORD rejects
            // the set and OPEN accepts a new one.
            sensor.TemporalCaptureSetIsOpen = false;

            if (sensor.TemporalCaptureLogFileWriter != null)
            {
                // Close flushes the StreamWriter's buffered text and releases the file. Setting
                // the field to null marks that no log is open.
                sensor.TemporalCaptureLogFileWriter.Close();
                sensor.TemporalCaptureLogFileWriter = null;
            }

            // UseSetV goes back to false until the next OPEN parses it again.
            sensor.TemporalCaptureUseSetV = false;
            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }

        /// <summary>
        /// Start a temporal capture
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="sensor"></param>
        /// <returns></returns>
        private int ParseCommandDUTCAPTURESETRECORD(List<string> arguments, TOFSensor sensor)
        {
            int resultCode = 0;

            // Make sure we're connected
            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "CAPTURESET.RECORD: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            if (sensor.TemporalCaptureRecording)
            {
                _ActiveResponseText = "CAPTURESET.RECORD: capture is already running";
                return ERROR_DUT_CAPTURE_SET_RECORD_ALREADY_RUNNING;
            }

            if (!sensor.TemporalCaptureSetIsOpen)
            {
                _ActiveResponseText = "CAPTURESET.RECORD: capture recording only allowed if capture set is open";
                return ERROR_DUT_CAPTURE_SET_RECORD_NOT_OPEN;
            }

            // Extract our required parameters
            sensor.TemporalCaptureZMM = 0;
            // Z is passed as required and must lie in -10000..10000. Unlike the other handlers,
            // the extractor's own result code is returned unchanged instead of being mapped to a
            // command-specific code.
            resultCode = ExtractDoubleArgumentValue(arguments, "Z", false, -10000, 10000, ref sensor.TemporalCaptureZMM);
            if (resultCode != COMMAND_SUCCESS)
            {
                return resultCode;
            }

            bool OptionalBoolean = true;
            // Extract our optional parameters
            sensor.TemporalCaptureXMM = 0;
            // X and Y are optional positions that stay 0 if left unchanged. Pitch, roll and yaw
            // below accept -360..360 degrees.
            resultCode = ExtractDoubleArgumentValue(arguments, "X", OptionalBoolean, -10000, 10000, ref sensor.TemporalCaptureXMM);
            if (resultCode != COMMAND_SUCCESS)
            {
                return resultCode;
            }

            sensor.TemporalCaptureYMM = 0;
            resultCode = ExtractDoubleArgumentValue(arguments, "Y", OptionalBoolean, -10000, 10000, ref sensor.TemporalCaptureYMM);
            if (resultCode != COMMAND_SUCCESS)
            {
                return resultCode;
            }

            sensor.TemporalCapturePitchDegrees = 0;
            resultCode = ExtractDoubleArgumentValue(arguments, "Pitch", OptionalBoolean, -360, 360, ref sensor.TemporalCapturePitchDegrees);
            if (resultCode != COMMAND_SUCCESS)
            {
                return resultCode;
            }

            sensor.TemporalCaptureRollDegrees = 0;
            resultCode = ExtractDoubleArgumentValue(arguments, "Roll", OptionalBoolean, -360, 360, ref sensor.TemporalCaptureRollDegrees);
            if (resultCode != COMMAND_SUCCESS)
            {
                return resultCode;
            }

            sensor.TemporalCaptureYawDegrees = 0;
            resultCode = ExtractDoubleArgumentValue(arguments, "Yaw", OptionalBoolean, -360, 360, ref sensor.TemporalCaptureYawDegrees);
            if (resultCode != COMMAND_SUCCESS)
            {
                return resultCode;
            }

            // TAmbient and TCase are reset to -99 and parsed again here. Values given at OPEN are
            // therefore replaced for each recording, and an omitted one leaves -99.
            sensor.TemporalCaptureAmbientDegreesC = -99;
            resultCode = ExtractDoubleArgumentValue(arguments, "TAmbient", OptionalBoolean, -99, 200, ref sensor.TemporalCaptureAmbientDegreesC);
            if (resultCode != COMMAND_SUCCESS)
            {
                return resultCode;
            }

            sensor.TemporalCaptureCaseDegreesC = -99;
            resultCode = ExtractDoubleArgumentValue(arguments, "TCase", OptionalBoolean, -99, 200, ref sensor.TemporalCaptureCaseDegreesC);
            if (resultCode != COMMAND_SUCCESS)
            {
                return resultCode;
            }

            // GroupActive is set before the capture starts because WAIT CAPTURESET.RECORDING polls
            // it. It is cleared again if InitiateTemporalCapture returns false, so a later WAIT
            // does not spin on a capture that never began.
            sensor.TemporalCaptureGroupActive = true;
            sensor.TemporalCaptureIntegrationIndex = 0;
            // Recording starts from the first integration time in the list prepared at OPEN, so
            // that list must hold at least one entry.
            sensor.TemporalCaptureIntegrationTimeUsec = sensor.TemporalCaptureIntegrationTimes[sensor.TemporalCaptureIntegrationIndex];
            if (!sensor.InitiateTemporalCapture(true))
            {
                sensor.TemporalCaptureGroupActive = false;
                return ERROR_SENSOR_SET_FAILED;
            }

            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }

        /// <summary>
        /// Verify Surface
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="sensor"></param>
        /// <returns></returns>
        private int ParseCommandDUTVERIFYSURFACE(List<string> arguments, TOFSensor sensor)
        {
            DisplayParameters SequenceDisplayParameters = new DisplayParameters();
            TOFFile TOFFileManager = new TOFFile();
            string FilePathName = "";
            string fileWriteResults = "";
            string SurfaceItemString = "";
            ValueSelectionType SurfaceItem = ValueSelectionType.POINT_Z;
            TOFCapture TOFData = null;
            int Distance = 0;
            // Initial values here are placeholders; each argument-backed one is assigned again
            // just before its extractor call below.
            int ActualBorder = 10;
            int ActualMaxErrorInteriorFromDatum = 0;            // Maximum allowed deviation from our datum
            int ActualMaxErrorExteriorFromDatum = 0;
            int ActualExtraInteriorBorder = 2;
            // The exterior margin multiplier 0.5, the maximum step of 8 mm and the two
            // treat-as-good flags are fixed. No command argument changes them.
            double ActualExtraExteriorMarginMultiplier = 0.5;
            int ActualMaximumStepMM = 8;
            int CalibrationPerformed = 1;
            bool TreatInsufficientSupportAsGood = false;
            bool TreatHolesAsGood = false;
            byte[,] DistanceErrorMap = null;
            double InvalidsPercentage = 0;
            double InteriorGoodPercentage = 0;
            double ExteriorGoodPercentage = 0;
            double LargestSlopeAngleDegrees = 0;
            int LargestStepSize = 0;

            // Make sure we're connected to the sensor
            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "VERIFY.SURFACE: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // Make sure we have a valid data set to work with
            TOFData = sensor.LatestCapture;
            if (TOFData == null)
            {
                _ActiveResponseText = "VERIFY.SURFACE: sensor capture data not available";
                return ERROR_DUT_VERIFY_SURFACE_IMAGE_BUFFER_EMPTY;
            }

            // Parse our required arguments
            Distance = 0;
            // Target is the required reference distance, 1..10000. It is used both in the saved
            // file name and as the datum for the error map.
            if (ExtractInt32ArgumentValue(arguments, "Target", false, 1, 10000, ref Distance) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_VERIFY_SURFACE_ARGUMENT_TARGET_INVALID;
            }

            // Source A,R,Z
            SurfaceItemString = "Z";
            // Source is required even though "Z" is preset. Matching is case-insensitive through
            // ToUpper, so "r" selects DISTANCE_RADIAL.
            if (ExtractStringArgumentValue(arguments, "Source", false, ref SurfaceItemString) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_VERIFY_SURFACE_ARGUMENT_SOURCE_INVALID;
            }
            switch (SurfaceItemString.ToUpper())
            {
                case "A":
                    SurfaceItem = ValueSelectionType.AMPLITUDE;
                    break;
                case "R":
                    SurfaceItem = ValueSelectionType.DISTANCE_RADIAL;
                    break;
                case "Z":
                    SurfaceItem = ValueSelectionType.POINT_Z;
                    break;
                default:
                    _ActiveResponseText = "VERIFY.SURFACE: Invalid source type specified";
                    return ERROR_DUT_VERIFY_SURFACE_ARGUMENT_SOURCE_NOT_RECOGNIZED;
            }

            // Parse our remaining arguments
            ActualMaxErrorInteriorFromDatum = 0;
            // Both interior and exterior error limits are required and must lie in 1..10000.
            if (ExtractInt32ArgumentValue(arguments, "MaxErrorInt", false, 1, 10000, ref ActualMaxErrorInteriorFromDatum) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_VERIFY_SURFACE_ARGUMENT_MAX_ERROR_INTERIOR_INVALID;
            }

            ActualMaxErrorExteriorFromDatum = 0;
            if (ExtractInt32ArgumentValue(arguments, "MaxErrorExt", false, 1, 10000, ref ActualMaxErrorExteriorFromDatum) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_VERIFY_SURFACE_ARGUMENT_MAX_ERROR_EXTERIOR_INVALID;
            }

            ActualExtraInteriorBorder = 2;
            // DatumSize feeds ActualExtraInteriorBorder, range 0..50; Border below has the same
            // range.
            if (ExtractInt32ArgumentValue(arguments, "DatumSize", false, 0, 50, ref ActualExtraInteriorBorder) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_VERIFY_SURFACE_ARGUMENT_DATUM_SIZE_INVALID;
            }

            ActualBorder = 10;
            if (ExtractInt32ArgumentValue(arguments, "Border", false, 0, 50, ref ActualBorder) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_VERIFY_SURFACE_ARGUMENT_BORDER_INVALID;
            }

            CalibrationPerformed = 1;
            // Calibrated is optional here, stays 1 if left unchanged, and is passed on as a
            // boolean.
            if (ExtractInt32ArgumentValue(arguments, "Calibrated", true, 0, 1, ref CalibrationPerformed) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_VERIFY_SURFACE_ARGUMENT_CALIBRATED_INVALID;
            }

            // Save our working results
            FilePathName = _WorkingPath + @"\";
            FilePathName = FilePathName + TOFData.SensorParameters.DeviceUniqueID.ToUpper() + "_";
            FilePathName = FilePathName + "SURFACE_";
            FilePathName = FilePathName + SurfaceItemString.ToUpper() + "_";
            FilePathName = FilePathName + "TARGET_" + Convert.ToInt32(Distance).ToString("D5") + "_";
            FilePathName = FilePathName + "INT_" + TOFData.SensorParameters.IntegrationTimeUsec.ToString("D4");
            // The capture is saved as a .t3f sequence file under that name before the error map is
            // computed.
            TOFFileManager.WriteSequenceFile(FilePathName + ".t3f", TOFData, TOFData.SensorParameters, SequenceDisplayParameters, ref fileWriteResults);
            // GenerateSurfaceErrorMap returns its results through the ref parameters.
            TOFData.GenerateSurfaceErrorMap(Distance,
                                       ActualBorder,
                                       ActualMaxErrorInteriorFromDatum,
                                       ActualMaxErrorExteriorFromDatum,
                                       ActualExtraInteriorBorder,
                                       ActualExtraExteriorMarginMultiplier,
                                       ActualMaximumStepMM,
                                       SurfaceItem,
                                       (CalibrationPerformed == 1) ? true : false,
                                       TreatInsufficientSupportAsGood,
                                       TreatHolesAsGood,
                                       ref DistanceErrorMap,
                                       ref InvalidsPercentage,
                                       ref InteriorGoodPercentage,
                                       ref ExteriorGoodPercentage,
                                       ref LargestSlopeAngleDegrees,
                                       ref LargestStepSize);

            // The five summary figures are copied onto the sensor so they outlive this call.
            sensor.InvalidsPercentage = InvalidsPercentage;
            sensor.InteriorGoodPercentage = InteriorGoodPercentage;
            sensor.ExteriorGoodPercentage = ExteriorGoodPercentage;
            sensor.LargestSlopeAngleDegrees = LargestSlopeAngleDegrees;
            sensor.LargestStepSize = LargestStepSize;

            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }


        /// <summary>
        /// Saves the latest capture as a sequence file. A relative name is placed under
        /// _WorkingPath, while a UNC or drive-letter name is used as given.
        /// </summary>
        private int ParseCommandDUTSAVECAPTURE(List<string> arguments, TOFSensor sensor)
        {
            DisplayParameters SequenceDisplayParameters = new DisplayParameters();
            TOFFile TOFFileManager = new TOFFile();
            string OutputFileName = "";
            string SaveFilePath = "";
            string fileWriteResults = "";
            TOFCapture TOFData = null;

            // Make sure we're connected to the sensor
            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "SAVE: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // Make sure we have a valid data set to work with
            TOFData = sensor.LatestCapture;
            if (TOFData == null)
            {
                _ActiveResponseText = "SAVE: sensor capture data not available";
                return ERROR_DUT_SAVE_CAPTURE_IMAGE_BUFFER_EMPTY;
            }

            // Parse our output file name
            if (ExtractStringArgumentValue(arguments, "FileName", false, ref OutputFileName) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_SAVE_CAPTURE_IMAGE_ARGUMENT_FILE_NAME_INVALID;
            }

            // Example: "run1.t3f" becomes "<working path>\run1.t3f", while "C:\data\run1.t3f" or
            // "\\host\share\run1.t3f" is used unchanged.
            SaveFilePath = _WorkingPath + @"\" + OutputFileName;
            // The length guard makes OutputFileName[1] safe to read. A bare "C:" has length 2, so
            // it is joined to the working path.
            if (OutputFileName.Length > 2)
            {
                if ((OutputFileName.StartsWith(@"\\")) || (OutputFileName[1] == ':'))
                {
                    SaveFilePath = OutputFileName;
                }
            }

            // On failure the writer's own message is included in braces in the response.
            if (!TOFFileManager.WriteSequenceFile(SaveFilePath, TOFData, TOFData.SensorParameters, SequenceDisplayParameters, ref fileWriteResults))
            {
                _ActiveResponseText = "SAVE CAPTURE: Write Sequence File Failed {" + fileWriteResults + "}";
                return ERROR_DUT_SAVE_CAPTURE_IMAGE_WRITE_SEQUENCE_FILE_FAILED;
            }

            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }


        /// <summary>
        /// Renders the latest capture as an amplitude image and writes it as a BMP file. Arguments
        /// are parsed before the connection check, so an argument error is reported even while
        /// disconnected.
        /// </summary>
        private int ParseCommandDUTSAVEIMAGE(List<string> arguments, TOFSensor sensor)
        {
            DisplayParameters SequenceDisplayParameters = new DisplayParameters();

            string OutputFileName = "";
            string SaveFilePath = "";
            TOFCapture TOFData = null;
            int CalibratedImage = 0;

            // Parse our calibration argument
            if (ExtractInt32ArgumentValue(arguments, "Calibrated", false, 0, 1, ref CalibratedImage) != COMMAND_SUCCESS)
            {
                // Here Calibrated is passed as required, whereas VERIFY.SURFACE treats it as
                // optional.
                return ERROR_DUT_SAVE_IMAGE_ARGUMENT_CALIBRATED_INVALID;
            }

            // Parse our dark argument
            SequenceDisplayParameters.AmplitudeLimits.Minimum = 1;               // No noise threshold
            // Dark sets the amplitude minimum, which stays 1 if left unchanged. Bright sets the
            // maximum, which stays 1000. Both accept 0..3000.
            if (ExtractInt32ArgumentValue(arguments, "Dark", false, 0, 3000, ref SequenceDisplayParameters.AmplitudeLimits.Minimum) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_SAVE_IMAGE_ARGUMENT_DARK_INVALID;
            }

            // Parse our bright argument
            SequenceDisplayParameters.AmplitudeLimits.Maximum = 1000;
            if (ExtractInt32ArgumentValue(arguments, "Bright", false, 0, 3000, ref SequenceDisplayParameters.AmplitudeLimits.Maximum) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_SAVE_IMAGE_ARGUMENT_BRIGHT_INVALID;
            }

            // Make sure we're connected to the sensor
            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "SAVE: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // Make sure we have a valid data set to work with
            TOFData = sensor.LatestCapture;
            if (TOFData == null)
            {
                _ActiveResponseText = "SAVE: sensor capture data not available";
                return ERROR_DUT_SAVE_IMAGE_BUFFER_EMPTY;
            }

            // Parse our output file name
            if (ExtractStringArgumentValue(arguments, "FileName", false, ref OutputFileName) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_SAVE_IMAGE_ARGUMENT_FILE_NAME_INVALID;
            }

            // Unlike SAVE CAPTURE, the name is always joined to the working path.
            SaveFilePath = _WorkingPath + @"\" + OutputFileName;

            // Both overlay flags are passed as false, so the saved image carries no focus ROI and
            // no crosshair.
            RenderAmplitudeImage(TOFData, SequenceDisplayParameters, (CalibratedImage == 1), false, false, false);
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            // The encoder reads _LiveImageWriteableBitmap right after RenderAmplitudeImage, so the
            // render must come first.
            encoder.Frames.Add(BitmapFrame.Create(_LiveImageWriteableBitmap));
            // FileMode.Create overwrites an existing file, and the using block closes the stream
            // even if encoding throws.
            using (System.IO.FileStream outStream = new System.IO.FileStream(SaveFilePath, System.IO.FileMode.Create))
            {
                encoder.Save(outStream);
            }

            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }

        /// <summary>
        /// Render the current capture
        /// RENDER IMAGE.A   [CALIBRATED 0|1,
        ///                 DARK VALUE,
        ///                 BRIGHT VALUE,
        ///                 SHOWFOCUSROI 0|1,
        ///                 SHOWCENTERCROSSHAIR 0|1]
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="sensor"></param>
        /// <returns></returns>
        private int ParseCommandDUTRENDERIMAGEA(List<string> arguments, TOFSensor sensor)
        {
            DisplayParameters SequenceDisplayParameters = new DisplayParameters();
            TOFCapture TOFData = null;
            int CalibratedImage;
            // These initial 1 values are replaced with 0 before parsing, so both overlays are off
            // unless requested.
            int ShowFocusROI = 1;
            int ShowCenterCrossHair = 1;

            // Parse our calibration argument
            CalibratedImage = 0;
            if (ExtractInt32ArgumentValue(arguments, "Calibrated", false, 0, 1, ref CalibratedImage) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_RENDER_IMAGE_ARGUMENT_CALIBRATED_INVALID;
            }

            // Parse our dark argument
            SequenceDisplayParameters.AmplitudeLimits.Minimum = 1;               // No noise threshold
            if (ExtractInt32ArgumentValue(arguments, "Dark", false, 0, 3000, ref SequenceDisplayParameters.AmplitudeLimits.Minimum) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_RENDER_IMAGE_ARGUMENT_DARK_INVALID;
            }

            // Parse our bright argument
            SequenceDisplayParameters.AmplitudeLimits.Maximum = 1000;
            if (ExtractInt32ArgumentValue(arguments, "Bright", false, 0, 3000, ref SequenceDisplayParameters.AmplitudeLimits.Maximum) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_RENDER_IMAGE_ARGUMENT_BRIGHT_INVALID;
            }

            // Parse our ShowFocusROI argument
            ShowFocusROI = 0;
            if (ExtractInt32ArgumentValue(arguments, "ShowFocusROI", true, 0, 1, ref ShowFocusROI) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_RENDER_IMAGE_ARGUMENT_SHOW_FOCUS_ROI_INVALID;
            }
            
            // Parse our ShowCenterCrossHair argument
            ShowCenterCrossHair = 0;
            if (ExtractInt32ArgumentValue(arguments, "ShowCenterCrossHair", true, 0, 1, ref ShowCenterCrossHair) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_RENDER_IMAGE_ARGUMENT_SHOW_CENTER_CROSSHAIR_INVALID;
            }

            // Make sure we're connected to the sensor
            if (!sensor.IsConnected)
            {
                _ActiveResponseText = "RENDER IMAGE.A: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // Make sure we have a valid data set to work with.
            TOFData = sensor.LatestCapture;
            if (TOFData == null)
            {
                _ActiveResponseText = "RENDER IMAGE.A: sensor capture data not available";
                return ERROR_DUT_RENDER_IMAGE_BUFFER_EMPTY;
            }

            // Draws with the requested overlays; unlike SAVE IMAGE, no file is written.
            RenderAmplitudeImage(TOFData, SequenceDisplayParameters, (CalibratedImage == 1), false, (ShowFocusROI == 1), (ShowCenterCrossHair == 1));            
            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }
    }
}

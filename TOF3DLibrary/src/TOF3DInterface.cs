using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
namespace TOF3DLibrary
{
    /// <summary>
    /// Core interface for controlling a network of connected TOF sensors
    /// </summary>
    public partial class TOF3DInterface
    {
        private bool _ActiveRequest; // latched true while waiting response from a sensor
        private int _LastResponseErrorCode;
        private int _DiscoveryRecentCount; // incremented by discovery thread, decremented by GUI thread
        private SensorDescriptor _DiscoverySensorDescriptor; // updated by discovery thread, cloned and returned by 

        public StreamWriter _LogFileWriter; // optional command log
        public StreamWriter _DataFileWriter; // optional data capture log

        private PngBitmapEncoder _LiveImagePNGEncoder;
        private WriteableBitmap _LiveImageWriteableBitmap;
        private MemoryStream _LiveImageMemoryStream;
        private byte[] _LiveImageByteStream;

        private byte[] _ImageBuffer;

        private int _FrameNumber; // incremented when new capture has been acquired

        private int _LiveImageWidth; // dimension the writable bitmap should be, adjust VIEW RESOLUTION can change the required size
        private int _LiveImageHeight; // same as above

        private int _FocusROILeft; // region of interest for focus computation in 
        private int _FocusROITop; // captured image.  Changing the VIEW-RESO will impact
        private int _FocusROIWidth; // these values
        private int _FocusROIHeight;

        //
        // attempt to preload the MATLAB resources required for focus number computation, returns true if they can be called successfully, false otherwise
        //
        private static bool PreloadMATLABResources(ref string resultMessage)
        {
            if (_MATLABResourcesLoaded)
            {
                resultMessage = "MATLAB resources already loaded";
                return true;
            }
            try
            {
                //
                // load and prepare the calibration station .DLL functions
                //
                _MATLABAssembly = Assembly.Load("Banner_3DTOF_Calibration_dll32");
                _MATLABCalibrationStationClass = _MATLABAssembly.GetType("Banner_3DTOF_Calibration_dll32.CalFilesGenerator");
                _MATLABCalibrationStationMethods = _MATLABCalibrationStationClass.GetMethods();
                _MATLABCalibrationStationMethod = _MATLABCalibrationStationMethods[13];
                _MATLABCalibrationStationInstance = Activator.CreateInstance(_MATLABCalibrationStationClass);
                //
                // load and prepare the focus station functions
                //
                _MATLABFocusStationClass = _MATLABAssembly.GetType("Banner_3DTOF_Calibration_dll32.FocusStation");
                _MATLABFocusStationMethods = _MATLABFocusStationClass.GetMethods();
                _MATLABFocusMethod = _MATLABFocusStationMethods[3];
                _MATLABMTFSingleROI = _MATLABFocusStationMethods[15];
                _MATLABFocusStationInstance = Activator.CreateInstance(_MATLABFocusStationClass);
                _MATLABResourcesLoaded = true;
                resultMessage = "MATLAB resources loaded.";
                return true;
            }
            catch (Exception e)
            {
                // problem loading the MATLAB resources
                resultMessage = e.Message;
                return false;
            }
        }
        /// <summary>
        /// compute the focus number for dual images acquired (for calibration)
        /// requires that the MATLAB calibration library and runtime is installed
        /// returns true, focusValue is valid, or
        /// returns false, resultMessage is an error string
        /// </summary>
        public static bool MATLABComputeFocusNumber(TOFCapture capture, bool showPlots, ref float focusValue, ref string resultMessage)
        {
            if (!_MATLABResourcesLoaded && !PreloadMATLABResources(ref resultMessage)) return false;
            object[] invokeArguments = new object[2];
            MathWorks.MATLAB.NET.Arrays.MWArray arg1 = new MathWorks.MATLAB.NET.Arrays.MWNumericArray(capture.RawAmplitudes);
            MathWorks.MATLAB.NET.Arrays.MWArray arg2 = new MathWorks.MATLAB.NET.Arrays.MWNumericArray(showPlots ? 1 : 0);
            //
            // raw_amplitude: amplitude raster
            // showplots: boolean determine whether to display diagnostic plots or not
            //
            invokeArguments[0] = arg1;
            invokeArguments[1] = arg2;
            //
            // use MWArray[] invoke to catch any potential MATLAB exceptions
            // 
            try
            {
                MathWorks.MATLAB.NET.Arrays.MWNumericArray focus = _MATLABFocusMethod.Invoke(_MATLABFocusStationInstance, invokeArguments) as MathWorks.MATLAB.NET.Arrays.MWNumericArray;
                focusValue = focus.ToScalarFloat();
                //
                return true;
            }
            catch (Exception e)
            {
                // error returned their DLL
                resultMessage = e.Message;
                return false;
            }
        }
        /// <summary>
        /// compute the focus number given an MTF ROI
        /// </summary>
        public static bool MATLABComputeMTF(TOFCapture capture, int left, int top, int width, int height, int roiAngleDegrees, bool showPlots, ref float focusValue, ref string resultMessage)
        {
            if (!_MATLABResourcesLoaded && !PreloadMATLABResources(ref resultMessage)) return false;
            //
            object[] invokeArguments = new object[7];
            MathWorks.MATLAB.NET.Arrays.MWArray arg1 = new MathWorks.MATLAB.NET.Arrays.MWNumericArray(capture.RawAmplitudes);
            MathWorks.MATLAB.NET.Arrays.MWArray arg2 = new MathWorks.MATLAB.NET.Arrays.MWNumericArray(left);
            MathWorks.MATLAB.NET.Arrays.MWArray arg3 = new MathWorks.MATLAB.NET.Arrays.MWNumericArray(top);
            MathWorks.MATLAB.NET.Arrays.MWArray arg4 = new MathWorks.MATLAB.NET.Arrays.MWNumericArray(width);
            MathWorks.MATLAB.NET.Arrays.MWArray arg5 = new MathWorks.MATLAB.NET.Arrays.MWNumericArray(height);
            MathWorks.MATLAB.NET.Arrays.MWArray arg6 = new MathWorks.MATLAB.NET.Arrays.MWNumericArray(roiAngleDegrees);
            MathWorks.MATLAB.NET.Arrays.MWArray arg7 = new MathWorks.MATLAB.NET.Arrays.MWNumericArray(showPlots ? 1 : 0);
            //
            // raw_amplitude: amplitude raster
            // x_roi_left: rectangular roi left coordinate
            // y_roi_top: rectangular roi top coordinate
            // x_roi_width: rectangular roi width
            // y_roi_height: rectangular roi height
            // z_roi_angle: angle of ramp edge
            // showplots: boolean determine whether to display diagnostic plots or not
            //
            invokeArguments[0] = arg1;
            invokeArguments[1] = arg2;
            invokeArguments[2] = arg3;
            invokeArguments[3] = arg4;
            invokeArguments[4] = arg5;
            invokeArguments[5] = arg6;
            invokeArguments[6] = arg7;
            //
            // use MWArray[] invoke to catch any potential MATLAB exceptions
            // 
            try
            {
                MathWorks.MATLAB.NET.Arrays.MWNumericArray focus = _MATLABMTFSingleROI.Invoke(_MATLABFocusStationInstance, invokeArguments) as MathWorks.MATLAB.NET.Arrays.MWNumericArray;
                focusValue = focus.ToScalarFloat();
                //
                return true;
            }
            catch (Exception e)
            {
                // error returned their DLL
                focusValue = -2;
                resultMessage = e.Message;
                return false;
            }
        }
        /// <summary>
        /// retrieve the value from a [id:value] keyword command argument
        /// requires {} around strings
        /// returns empty string if not found, search starts at start index in argument list
        /// </summary>
        private string LookupArgumentValue(List<string> arguments, string argumentID, int searchStartIndex)
        {
            string desiredArgument = argumentID.ToUpper();
            
            for (int i = searchStartIndex; i < arguments.Count; i++)
            {
                if (arguments[i].ToUpper().StartsWith(desiredArgument + ":"))
                {
                    string value = "";
                    value = arguments[i].Remove(0, argumentID.Length + 1);
                    if (value.StartsWith("{") && value.EndsWith("}"))
                    {
                        value = value.Substring(1, value.Length - 2);
                    }
                    return value;
                }
            }
            return "";
        }
        /// <summary>
        /// parse a command argument for a [prefix:value] argument, returns COMMAND_SUCCESS of the parse succeeds,
        /// the absolute value of the Int32 parameter is returned in value, descriptive string is stored in _ActiveResponseText
        /// </summary>
        public int ExtractInt32ArgumentValue(List<string> arguments, string prefix, bool isOptional, int minimum, int maximum, ref int value)
        {
            string strValue;
            int intValue;
            //
            strValue = LookupArgumentValue(arguments, prefix, 0);
            if (strValue.Length <= 0)
            {
                if (isOptional) return COMMAND_SUCCESS;
                _ActiveResponseText = "Expected parameter <" + prefix + "> not found";
                return ERROR_PARAMETER_INT32_NOT_FOUND;
            }
            try
            {
                intValue = Convert.ToInt32(strValue);
            }
            catch (Exception)
            {
                _ActiveResponseText = "Invalid argument format <" + strValue + ">";
                return ERROR_PARAMETER_INT32_FORMAT_INVALID;
            }
            if (intValue <  minimum || intValue > maximum)
            {
                _ActiveResponseText = "value out of range <" + strValue + ">";
                return ERROR_PARAMETER_INT32_VALUE_OUT_OF_RANGE;
            }
            value = intValue;
            return COMMAND_SUCCESS;
        }
        /// <summary>
        /// parse a command argument for a [prefix:value] argument, returns COMMAND_SUCCESS of the parse succeeds,
        /// the absolute value of the Double parameter is returned in value, descriptive string is stored in _ActiveResponseText
        /// </summary>
        public int ExtractDoubleArgumentValue(List<string> arguments, string prefix, bool isOptional, double minimum, double maximum, ref double value)
        {
            string strValue;
            double dblValue;
            //
            strValue = LookupArgumentValue(arguments, prefix, 0);
            if (strValue.Length <= 0)
            {
                if (isOptional) return COMMAND_SUCCESS;
                _ActiveResponseText = "Expected argument <" + prefix + "> not found";
                return ERROR_PARAMETER_DOUBLE_NOT_FOUND;
            }
            try
            {
                dblValue = Convert.ToDouble(strValue);
            }
            catch (Exception)
            {
                _ActiveResponseText = "Invalid argument format <" + strValue + ">";
                return ERROR_PARAMETER_DOUBLE_FORMAT_INVALID;
            }
            if (dblValue < minimum || dblValue > maximum)
            {
                _ActiveResponseText = "value out of range <" + strValue + ">";
                return ERROR_PARAMETER_DOUBLE_VALUE_OUT_OF_RANGE;
            }
            value = dblValue;
            return COMMAND_SUCCESS;
        }
        /// <summary>
        /// parse a command argument for a [prefix:value] argument, returns COMMAND_SUCCESS of the parse succeeds,
        /// the absolute value of the string parameter is returned in value, descriptive string is stored in _ActiveResponseText
        /// </summary>
        public int ExtractStringArgumentValue(List<string> arguments, string prefix, bool isOptional, ref string value)
        {
            string strValue;
            //
            strValue = LookupArgumentValue(arguments, prefix, 0);
            if (strValue.Length <= 0)
            {
                if (isOptional) return COMMAND_SUCCESS;
                _ActiveResponseText = "Expected argument <" + prefix + "> not found";
                return ERROR_PARAMETER_STRING_NOT_FOUND;
            }
            value = strValue;
            return COMMAND_SUCCESS;
        }
        /// <summary>
        /// extract a double argument value of the form Range:{min,max}, error out of the format is bad, or if min > max
        /// </summary>
        private int ExtractRangeArgumentValue(List<string> arguments, string rangePrefix, ref double minimum, ref double maximum, 
            ref string minimumText, ref string maximumText)
        {
            string[] parts = { };
            char[] delimiters = { ',' };
            string value = "";
            //
            minimumText = "0";
            maximumText = "0";
            minimum = 0;
            maximum = 0;
            //
            int result = ExtractStringArgumentValue(arguments, rangePrefix, false, ref value);
            if (result != COMMAND_SUCCESS) return result;
            parts = value.Split(delimiters);
            if (parts.Length  != 2)
            {
                _ActiveResponseText = "Invalid range format detected";
                return ERROR_ARGUMENT_COUNT_INVALID;
            }
            minimumText = parts[0];
            maximumText = parts[1];
            minimum = Convert.ToDouble(minimumText);
            maximum = Convert.ToDouble(maximumText);
            if (minimum > maximum)
            {
                _ActiveResponseText = "Invalid range min > max";
                return ERROR_PARAMETER_DOUBLE_RANGE_INVALID;
            }
            return COMMAND_SUCCESS;
        }
        /// <summary>
        /// execute the SPAWN command that causes TOF3DInterface to call a process using the OS
        /// </summary>
        private int ParseCommandSPAWN(List<string> arguments)
        {
            string commandLine = "";
            string parameters = ""; // stores formatted list of process args
            string parameter = ""; // extracted single process argument
            int i;
            int waitForProcess = 0;
            //
            commandLine = "";
            if (ExtractStringArgumentValue(arguments, "CommandLine", false, ref commandLine) != COMMAND_SUCCESS)
            {
                return ERROR_PROCESS_ARGUMENT_COMMAND_LINE_INVALID;
            }
            for (i = 0; i < 10; i++)
            {
                parameter = "";
                if (ExtractStringArgumentValue(arguments, "Arg" + (i + 1).ToString(), false, ref parameter) != COMMAND_SUCCESS) break;
                if (parameters.Length > 0) parameters += " ";
                parameters += parameter;
            }
            waitForProcess = 0;
            if (ExtractInt32ArgumentValue(arguments, "Wait", true, 0, 1, ref waitForProcess ) != COMMAND_SUCCESS)
            {
                return ERROR_PROCESS_ARGUMENT_WAIT_INVALID;
            }
            using (Process p = new Process())
            {
                ProcessStartInfo pi = new ProcessStartInfo(commandLine);
                pi.Arguments = parameters;
                pi.RedirectStandardOutput = true;
                pi.RedirectStandardError = false;
                pi.UseShellExecute = false;
                pi.CreateNoWindow = true;
                p.StartInfo = pi;
                try
                {
                    p.Start();
                }
                catch (Exception e)
                {
                    _ActiveResponseText = "SPAWN: process start failed (" + e.Message + ")";
                    return ERROR_PROCESS_SPAWN_FAILED;
                }
                string returnedData = p.StandardOutput.ReadToEnd();
                if (waitForProcess == 1) p.WaitForExit();
                try
                {
                    StreamWriter sw = new StreamWriter(_WorkingPath + @"\ProcessOutput.log", false, Encoding.ASCII);
                    sw.Write(returnedData);
                    sw.Close();
                }
                catch (Exception)
                {
                    _ActiveResponseText = "SPAWN: Error saving process standard output file";
                    return ERROR_PROCESS_SPAWN_CAPTURE_STDOUT_FAILED;
                }
            }
            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }
        /// <summary>
        /// put an event into the log file for diagnostics from interface level
        /// </summary>
        private void LogEvent(string eventPrefix, string eventDetails)
        {
            DateTime now = DateTime.Now;
            //
            if (_LogFileWriter == null) return;
            string eventRecord = String.Format("[{0:D4}{1:D2}{2:D2}:{3:D2}{4:D2}{5:D2}:{6:D3}] {7} {8}",
                now.Year, now.Month, now.Day,now.Hour, now.Minute, now.Second, now.Millisecond, eventPrefix, eventDetails);
            _LogFileWriter.WriteLine(eventRecord);
            _LogFileWriter.Flush();
        }
        /// <summary>
        /// parse and execute the LOG command
        /// returns COMMAND_SUCCESS if all is ok, error code if not
        /// </summary>
        private int ParseCommandLOG(List<string> arguments)
        {
            string fileName = "";
            int append = 0;
            //
            if (arguments.Count < 2)
            {
                _ActiveResponseText = "LOG: invalid argument count";
                return ERROR_INTERFACE_LOG_ARGUMENT_COUNT_INVALID;
            }
            switch (arguments[1])
            {
                case "START": // LOG START FileName:{filename} [Append:0 || Append:1]
                    if (_LogFileWriter != null)
                    {
                        _ActiveResponseText = "LOG: Attempt To Start When Already Logging";
                        return ERROR_INTERFACE_LOG_START_WHEN_ALREADY_OPEN;
                    }
                    fileName = "";
                    if (ExtractStringArgumentValue(arguments, "FileName", false, ref fileName) != COMMAND_SUCCESS)
                    {
                        return ERROR_INTERFACE_LOG_START_ARGUMENT_FILENAME_INVALID;
                    }
                    append = 0;
                    if (ExtractInt32ArgumentValue(arguments, "Append", true, 0, 1, ref append) != COMMAND_SUCCESS)
                    {
                        return ERROR_INTERFACE_LOG_START_ARGUMENT_APPEND_INVALID;
                    }
                    try
                    {
                        _LogFileWriter = new StreamWriter(fileName, append == 1, Encoding.ASCII);
                    }
                    catch (Exception)
                    {
                        _ActiveResponseText = arguments[0] + " " + arguments[1] + "Error Creating Log File";
                        return ERROR_INTERFACE_LOG_START_OPEN_FILE_FAILED;
                    }
                    LogEvent("-->", "LOG START FileName:{" + fileName + "} Append:" + append.ToString());
                    _ActiveResponseText = "OK";
                    return COMMAND_SUCCESS;
                case "STOP":
                    if (_LogFileWriter != null)
                    {
                        LogEvent("<--", "OK");
                        _LogFileWriter.WriteLine();
                        _LogFileWriter.Flush();
                        _LogFileWriter.Close();
                        _LogFileWriter.Dispose();
                        _LogFileWriter = null;
                    }
                    _ActiveResponseText = "OK";
                    return COMMAND_SUCCESS;
            }
            _ActiveResponseText = arguments[0] + " " + arguments[1] + "Command not recognized";
            return ERROR_INTERFACE_LOG_OPERATION_NOT_RECOGNIZED;
        }
        /// <summary>
        /// log an entry for a just completed capture, with stats for the last capture
        /// </summary>
        private void AddCaptureSetLogEntry(TOFSensor sensor, uint missedTriggers)
        {
            if (sensor.TemporalCaptureLogFileWriter != null)
            {
                sensor.TemporalCaptureLogFileEntries++;
                sensor.TemporalCaptureLogFileWriter.Write(sensor.TemporalCaptureLogFileEntries.ToString() + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureStartTimeMsec ) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureEndTimeMsec) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureEndTimeMsec - sensor.TemporalCaptureStartTimeMsec) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(sensor.TemporalCaptureStartFrameNumber.ToString() + ",");
                sensor.TemporalCaptureLogFileWriter.Write(sensor.TemporalCaptureEndFrameNumber.ToString() + ",");
                sensor.TemporalCaptureLogFileWriter.Write(sensor.TemporalCaptureMissedFrames.ToString() + ",");
                sensor.TemporalCaptureLogFileWriter.Write(missedTriggers.ToString() + ",");
                sensor.TemporalCaptureLogFileWriter.Write(sensor.TemporalCaptureZMM.ToString() + ",");
                sensor.TemporalCaptureLogFileWriter.Write(sensor.TemporalCaptureIntegrationTimeUsec.ToString() + ",");
                sensor.TemporalCaptureLogFileWriter.Write("100,");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureTemperatureStats[0].Minimum) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureTemperatureStats[0].Maximum) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureTemperatureStats[1].Minimum) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureTemperatureStats[1].Maximum) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureTemperatureStats[2].Minimum) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureTemperatureStats[2].Maximum) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureTemperatureStats[3].Minimum) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureTemperatureStats[3].Maximum) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureAmbientDegreesC) + ",");
                sensor.TemporalCaptureLogFileWriter.Write(String.Format("{0:F2}", sensor.TemporalCaptureCaseDegreesC) + ",");
                sensor.TemporalCaptureLogFileWriter.WriteLine();
                sensor.TemporalCaptureLogFileWriter.Flush();
            }
        }
        /// <summary>
        /// given that the capture has been completed, build filename stub and save .t3f and .raw capture set files
        /// </summary>
        private bool SaveSensorTemporalDataSet(TOFSensor sensor)
        {
            DisplayParameters displayParameters = new DisplayParameters();
            TOFFile file = new TOFFile();
            TOFCapture averagedCapture = null;
            TOFCapture latestCapture = null;
            string fileName = "";
            //
            // create the filename based on configuration and average and save the t3f file
            //
            string errorDetails = "";
            latestCapture = sensor.LatestCapture;
            if (latestCapture == null) return false;
            fileName = _WorkingPath + @"\";
            fileName = fileName + latestCapture.SensorParameters.DeviceUniqueID.ToUpper() + "_";
            fileName = fileName + sensor.TemporalCaptureTargetType.ToUpper() + "_";
            fileName = fileName + @"dist_" +  Convert.ToInt32( sensor.TemporalCaptureZMM).ToString("D5") + "_";
            fileName = fileName + "int_" + sensor.TemporalCaptureIntegrationTimeUsec.ToString("D4");
            AddCaptureSetLogEntry(sensor, latestCapture.SensorParameters.MissedTriggers);
            //
            // in series capture, 3DTOF_Raw gets fed from our sensor-filtered sums, which represent the
            // accumulated filtered data from the trigger group, and create a DCS filtered capture set
            //
            if (latestCapture.HasFilteredDataPackages)
            {
                //
                // we've accumulated host side filtered data packages, build a capture 3DTOF_Averaged capture
                //
                averagedCapture = TOFCapture.CreateAveragedCapture(latestCapture, 
                    sensor.TemporalCaptureAmplitudeSums,sensor.TemporalCaptureDistanceSums, 
                    sensor.TemporalCaptureXSums, sensor.TemporalCaptureYSums, 
                    sensor.TemporalCaptureZSums, latestCapture.FrameNumber); 
            }
            else if (latestCapture.HasDCSFrames && sensor.TemporalCaptureIncludeDCSFrames)
            {
                //
                // ideally this should occur only if required, but the DCS g0, g90, g180, g270 are all saved
                // build a capture 3DTOF_DCSAveraged
                //
                averagedCapture = TOFCapture.CreateAveragedCapture(latestCapture,
                    sensor.TemporalCaptureDCS0Sums,sensor.TemporalCaptureDCS90Sums,sensor.TemporalCaptureDCS180Sums,sensor.TemporalCaptureDCS270Sums,2222222,  // dummy plane fit
                    sensor.TemporalCaptureAmplitudeSums, sensor.TemporalCaptureDistanceSums, latestCapture.FrameNumber);
            }
            else
            {
                //
                // must be a distributed model (before sensor filtering)
                // we've accumulated distributed model 3DTOF_Averaged
                //
                averagedCapture = TOFCapture.CreateAveragedCapture(latestCapture,
                    sensor.TemporalCaptureAmplitudeSums,sensor.TemporalCaptureDistanceSums, latestCapture.FrameNumber); 
            }
            if (averagedCapture == null) return false;
            //
            // push the environment temperatures into the averaged capture object, save the averaged (fused)
            //
            averagedCapture.SensorParameters.Temperature7 = Convert.ToSingle(sensor.TemporalCaptureCaseDegreesC);
            averagedCapture.SensorParameters.Temperature8 = Convert.ToSingle(sensor.TemporalCaptureAmbientDegreesC);
            averagedCapture.SensorParameters.TargetDistanceMM = Convert.ToUInt32(sensor.TemporalCaptureZMM);
            switch(sensor.TemporalCaptureTargetType.ToUpper())
            {
                case "WHITE":
                    averagedCapture.SensorParameters.TargetID = 0x005A;
                    break;
                case "MULTI":
                    averagedCapture.SensorParameters.TargetID = 0x03E8;
                    break;
                case "FOCUS":
                    averagedCapture.SensorParameters.TargetID = 0x044C;
                    break;
                case "VALIDATION":
                    averagedCapture.SensorParameters.TargetID = 0x4B0;
                    break;
                default:
                    averagedCapture.SensorParameters.TargetID = 0; // unknown target id
                    break;
            }
            file.WriteSequenceFile(fileName + ".t3f", averagedCapture, averagedCapture.SensorParameters, displayParameters, ref errorDetails);
            //
            // save stddevs and spans rasters if required
            //
            if (sensor.TemporalCaptureStddevRequired)
            {
                TOFCapture.SaveStddevsFile(Convert.ToInt32(averagedCapture.ImageWidth), Convert.ToInt32(averagedCapture.ImageHeight),
                    sensor.TemporalCaptureDCS0Sums, sensor.TemporalCaptureDCS90Sums, sensor.TemporalCaptureDCS180Sums, sensor.TemporalCaptureDCS270Sums,
                    sensor.TemporalCaptureAmplitudeSums, sensor.TemporalCaptureDistanceSums,
                    sensor.TemporalCaptureXSums, sensor.TemporalCaptureYSums, sensor.TemporalCaptureZSums,
                    fileName + @"_stddev.raw");
            }
            if (sensor.TemporalCaptureSpansRequired)
            {
                TOFCapture.SaveSpansFile(Convert.ToInt32(averagedCapture.ImageWidth), Convert.ToInt32(averagedCapture.ImageHeight),
                    sensor.TemporalCaptureDCS0Sums, sensor.TemporalCaptureDCS90Sums, sensor.TemporalCaptureDCS180Sums, sensor.TemporalCaptureDCS270Sums,
                    sensor.TemporalCaptureAmplitudeSums, sensor.TemporalCaptureDistanceSums,
                    sensor.TemporalCaptureXSums, sensor.TemporalCaptureYSums, sensor.TemporalCaptureZSums,
                    fileName + @"_spans.raw");
            }
            return true;
        }
        /// <summary>
        /// event handler for interface level execution of COI capture set accumulation (not controlled by the GUI, by itself)
        /// when the Temporal capture recording flag goes false, we check to see if all requested captures have been acquired
        /// if not, we modify the sensor acquisition parameters and loop again
        /// </summary>
        private void OnSensorInstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TOFSensor sensor = null;
            string errorDetails;
            //
            if (!(sender is TOFSensor)) return; // shouldn't ever hapen
            sensor = sender as TOFSensor;
            if (e.PropertyName.ToUpper() == "RecordingFinished".ToUpper())
            {
                if (sensor.TemporalCaptureRecording == false && sensor.TemporalCaptureFinished)
                {
                    //
                    // put the sensor firmware back to standby integration setting, filters assumed not changing during COI series
                    //
                    if (sensor.TemporalCaptureUseSetV)
                    {
                        sensor.CommandPort.ExecuteRawCommand("SETV integration " + sensor.TemporalCaptureStandbyIntegrationUsec.ToString(),out errorDetails);
                    }
                    else
                    {
                        sensor.CommandPort.ExecuteRawCommand("SET integration " + sensor.TemporalCaptureStandbyIntegrationUsec.ToString(), out errorDetails);
                    }
                    SaveSensorTemporalDataSet(sensor);
                    sensor.TemporalCaptureIntegrationIndex++;
                    if (sensor.TemporalCaptureIntegrationIndex < sensor.TemporalCaptureIntegrationTimes.Length)
                    {
                        //
                        // only auto-trigger next if this is a member of a series capture instance
                        //
                        sensor.TemporalCaptureIntegrationTimeUsec = sensor.TemporalCaptureIntegrationTimes[sensor.TemporalCaptureIntegrationIndex];
                        sensor.InitiateTemporalCapture(true); // skip second resets on sensor commands if autograb in series capture group
                    }
                    else
                    {
                        sensor.TemporalCaptureGroupActive = false;
                    }
                }
            }
        }
        /// <summary>
        /// find a sensor in the list by it's descriptor string, null if it's not found
        /// </summary>
        private TOFSensor LookupSensor(string descriptorID)
        {
            for (int i = 0; i < _Sensors.Count; i++)
            {
                if (_Sensors[i].DescriptorID.ToUpper() == descriptorID.ToUpper())
                {
                    return _Sensors[i];
                }
            }
            return null;
        }
        /// <summary>
        /// CREATE Descriptor:[xxxxx] command which creates a TOF sensor with a descriptive name,
        /// the host must still connect to a specific sensor hardware via the tuple and command port network drivers
        /// </summary>
        private int ParseCommandCREATE(List<string> arguments)
        {
            TOFSensor sensor = null;
            //
            if (arguments.Count  != 2)
            {
                _ActiveResponseText = "CREATE: invalid argument count";
                return ERROR_DESCRIPTOR_CREATE_ARGUMENT_COUNT_INVALID;
            }
            sensor = LookupSensor(arguments[1]);
            if (sensor != null)
            {
                _ActiveResponseText = "CREATE: descriptor <" + arguments[1] + "> already in use";
                return ERROR_DESCRIPTOR_CREATE_ALREADY_EXISTS;
            }
            sensor = new TOFSensor(arguments[1]);
            _Sensors.Add(sensor);
            //
            // add a property changed event handler to respond to initiated COI sequences
            //
            sensor.PropertyChanged += new PropertyChangedEventHandler(OnSensorInstancePropertyChanged);
            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }
        /// <summary>
        /// DESTROY Descriptor:[xxxxx] command which removes and destroys a previous created TOF sensor, along with resources
        /// </summary>
        private int ParseCommandDESTROY(List<string> arguments)
        {
            TOFSensor sensor = null;
            //
            if (arguments.Count != 2)
            {
                _ActiveResponseText = "DESTROY: invalid argument count";
                return ERROR_DESCRIPTOR_DESTROY_ARGUMENT_COUNT_INVALID;
            }
            sensor = LookupSensor(arguments[1]);
            if (sensor == null)
            {
                _ActiveResponseText = "DESTROY: descriptor <" + arguments[1] + "> not found";
                return ERROR_DESCRIPTOR_DESTROY_LOOKUP_FAILED;
            }
            sensor.ReleaseLatestCapture();
            sensor.PropertyChanged -= new PropertyChangedEventHandler(OnSensorInstancePropertyChanged);
            if (sensor.IsConnected) sensor.EndConnection();
            if (sensor.TemporalCaptureLogFileWriter != null)
            {
                sensor.TemporalCaptureLogFileWriter.Close();
                sensor.TemporalCaptureLogFileWriter = null;
            }
            if (!(_Sensors.Remove(sensor)))
            {
                _ActiveResponseText = "DESTROY: internal error closing descriptor <" + arguments[1] + ">";
                return ERROR_DESCRIPTOR_DESTROY_REMOVAL_FAILED;
            }
            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }
    }
}

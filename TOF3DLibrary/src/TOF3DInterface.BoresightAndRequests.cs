/*
 * Turns text requests into actions on named TOF sensors. ExecuteCommand admits one request at a
 * time, logs it and calls ParseRequest, which tokenizes the text and routes global commands by the
 * first token; otherwise it looks that token up as a sensor name and routes by the second and, for
 * grouped commands, the third token. Handlers check arguments through the Extract helpers, write
 * settings and results straight into fields of the TOFSensor, and report through
 * _ActiveResponseText plus an integer code that ExecuteCommand returns. The boresight handlers
 * share sensor state: the two setup commands store values, COMPUTE reads them with the latest
 * capture, and each of the three calls ResetBoresightResults once past its first checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace TOF3DLibrary
{
    public partial class TOF3DInterface
    {

        /// <summary>
        /// Stores the focus region and step size straight on the sensor. A failed argument returns
        /// early, so any fields already set keep their new values.
        /// </summary>
        private int ParseCommandDUTFOCUSSETROI(List<string> arguments, TOFSensor sensor)
        {
            DisplayParameters displayParameters = new DisplayParameters();

            // The connection test comes before any argument is read, so a disconnected sensor
            // keeps all its focus settings.
            if (sensor.IsConnected == false)
            {
                _ActiveResponseText = "FOCUS SETROI: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }


            // The ref argument makes the extractor write the parsed value into the sensor field
            // itself; the false flag marks a required argument, and 0 and 270 are the limits
            // passed for CenterX.
            if (this.ExtractInt32ArgumentValue(arguments, "CenterX", false, 0, 270, ref sensor.FocusCenterX) != COMMAND_SUCCESS)
            {
                // No response text is set on this path, so the caller gets whatever the extractor
                // left in _ActiveResponseText, or the "OK" that ExecuteCommand stored before
                // parsing.
                return ERROR_DUT_FOCUS_SET_ROI_ARGUMENT_CENTER_X_INVALID;
            }

            // CenterY is passed 0 and 200 as its limits, a narrower range than CenterX.
            if (this.ExtractInt32ArgumentValue(arguments, "CenterY", false, 0, 200, ref sensor.FocusCenterY) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_FOCUS_SET_ROI_ARGUMENT_CENTER_Y_INVALID;
            }

            // Width and Height share the limits 0 and 100.
            if (this.ExtractInt32ArgumentValue(arguments, "Width", false, 0, 100, ref sensor.FocusWidth) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_FOCUS_SET_ROI_ARGUMENT_WIDTH_INVALID;
            }

            if (this.ExtractInt32ArgumentValue(arguments, "Height", false, 0, 100, ref sensor.FocusHeight) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_FOCUS_SET_ROI_ARGUMENT_HEIGHT_INVALID;
            }

            // The step size defaults to 2 when the optional argument is missing.
            sensor.FocusStepSize = 2;
            // Unlike the four arguments above, StepSize passes true for the optional flag, with
            // the limits 1 and 10.
            if (this.ExtractInt32ArgumentValue(arguments, "StepSize", true, 1, 10, ref sensor.FocusStepSize) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_FOCUS_SET_ROI_ARGUMENT_STEP_SIZE_INVALID;
            }


            // ExecuteCommand copies this text into its responseText out parameter after this
            // method returns.
            _ActiveResponseText = "OK";

            return COMMAND_SUCCESS;
        }

        /// <summary>
        /// Saves only the latest capture, but needs a previous capture as well, so at least two
        /// frames must have arrived. The file is named from the upper-cased device ID and the local
        /// time, for example ID_FOCUS_IMAGE_20240105_093007.t3f.
        /// </summary>
        private int ParseCommandDUTFOCUSSAVEREFERENCE(List<string> arguments, TOFSensor sensor)
        {
            string sFilename = "";
            string sFailText = "";
            DisplayParameters displayParameters = new DisplayParameters();
            TOFFile savedFile = new TOFFile();
            TOFCapture latestCapture = null;
            TOFCapture previousCapture = null;
            // The time is read once so all six fields of the name come from one instant; separate
            // reads of DateTime.Now could mix, for example, 09:59:59 with the hour that follows
            // it.
            DateTime now = System.DateTime.Now;

            if (sensor.IsConnected == false)
            {
                _ActiveResponseText = "FOCUS SAVEREFERENCE: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // Both captures are read once into locals, so the null test and the write below see
            // the same objects even if a new frame replaces them meanwhile.
            latestCapture = sensor.LatestCapture;
            previousCapture = sensor.PreviousCapture;

            // Either capture missing gives the same error code and response text.
            if ((latestCapture == null) || (previousCapture == null))
            {
                _ActiveResponseText = "FOCUS SAVE REFERENCE: sensor capture requires at least 2 images";
                return ERROR_DUT_FOCUS_SAVE_REFERENCE_TOO_FEW_CAPTURES;
            }


            // A backslash is put between the working path and the name, so the path is expected
            // without a trailing separator; an empty working path yields a name that starts at the
            // root of the current drive.
            sFilename = this._WorkingPath + "\\";
            // ToUpper follows the current culture, and the device ID comes from the capture's own
            // sensor parameters, not from the sensor object.
            sFilename = sFilename + latestCapture.SensorParameters.DeviceUniqueID.ToUpper() + "_";
            sFilename = sFilename + "FOCUS_IMAGE_";
            // Zero padding gives fixed-width stamps that sort in time order as text; two saves
            // within the same second build the same name.
            sFilename = sFilename + String.Format("{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}{5:D2}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);

            // The ".t3f" extension is added only here; the file holds the latest capture with its
            // own sensor parameters and a default DisplayParameters, and sFailText is filled by
            // ref when writing fails.
            if (!savedFile.WriteSequenceFile(sFilename + ".t3f", latestCapture, latestCapture.SensorParameters, displayParameters, ref sFailText))
            {
                // The failure text from WriteSequenceFile is wrapped in braces inside the
                // response.
                _ActiveResponseText = "FOCUS SAVE REFERENCE: Write Sequence File Failed {" + sFailText + "}";
                return ERROR_DUT_SAVE_CAPTURE_IMAGE_WRITE_SEQUENCE_FILE_FAILED;
            }
 
    
            _ActiveResponseText = "OK";

            return COMMAND_SUCCESS;
        }

        /// <summary>
        /// If DarkThreshold is given, it switches to dark mode. In that mode the threshold becomes
        /// the maximum value, the minimum value is fixed at 1 and the maximum area is fixed at
        /// 1000000, so only MinimumArea is read besides it.
        /// </summary>
        private int ParseCommandDUTBORESIGHTSETSHARED(List<string> arguments, TOFSensor sensor)
        {
            DisplayParameters displayParameters = new DisplayParameters();
            bool bDarkThreashold = false;

            if (sensor.IsConnected == false)
            {
                _ActiveResponseText = "BORESIGHT SETROI: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // Dark mode depends only on whether the lookup returns a non-empty value; the value
            // itself is checked further down against 1 and 10000.
            if (this.LookupArgumentValue(arguments, "DarkThreshold", 0).Length > 0)
            {
                bDarkThreashold = true;
            }
            // Results are cleared before validation, so even a rejected command invalidates an
            // earlier compute.
            sensor.ResetBoresightResults();

            // ROIWidth and ROIHeight are read in both modes, each with the limits 6 and 100.
            if (this.ExtractInt32ArgumentValue(arguments, "ROIWidth", false, 6, 100, ref sensor.BoresightROIWidth) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_ROI_WIDTH_INVALID;
            }

            if (this.ExtractInt32ArgumentValue(arguments, "ROIHeight", false, 6, 100, ref sensor.BoresightROIHeight) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_ROI_HEIGHT_INVALID;
            }

            if (bDarkThreashold == true)
            {
                // These two fixed values are stored before DarkThreshold is checked, so they stay
                // on the sensor even if the threshold is rejected.
                sensor.BoresightMinimumValue = 1;
                sensor.BoresightMaximumArea = 1000000;

                // In dark mode the threshold is written into BoresightMaximumValue, so COMPUTE
                // later passes it to the detector as the maximum value.
                if (this.ExtractInt32ArgumentValue(arguments, "DarkThreshold", false, 1, 10000, ref sensor.BoresightMaximumValue) != COMMAND_SUCCESS)
                {
                    return ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_DARK_THRESHOLD_INVALID;
                }

                if (this.ExtractInt32ArgumentValue(arguments, "MinimumArea", false, 10, 50000, ref sensor.BoresightMinimumArea) != COMMAND_SUCCESS)
                {
                    return ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MINIMUM_AREA_INVALID;
                }

            }
            else
            {
                // In normal mode all four limits are required, and none of them is preset by this
                // method.
                if (this.ExtractInt32ArgumentValue(arguments, "MinimumValue", false, 1, 10000, ref sensor.BoresightMinimumValue) != COMMAND_SUCCESS)
                {
                    return ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MINIMUM_VALUE_INVALID;
                }

                if (this.ExtractInt32ArgumentValue(arguments, "MaximumValue", false, 1, 10000, ref sensor.BoresightMaximumValue) != COMMAND_SUCCESS)
                {
                    return ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MAXIMUM_VALUE_INVALID;
                }

                if (this.ExtractInt32ArgumentValue(arguments, "MinimumArea", false, 10, 50000, ref sensor.BoresightMinimumArea) != COMMAND_SUCCESS)
                {
                    return ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MINIMUM_AREA_INVALID;
                }

                // MaximumArea accepts up to 10000000 here, ten times the value fixed in dark mode.
                if (this.ExtractInt32ArgumentValue(arguments, "MaximumArea", false, 10, 10000000, ref sensor.BoresightMaximumArea) != COMMAND_SUCCESS)
                {
                    return ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MAXIMUM_AREA_INVALID;
                }
            }

            // Both ranges must be strictly increasing. In dark mode this rejects a threshold of 1,
            // because the minimum value is fixed at 1.
            if (sensor.BoresightMinimumValue >= sensor.BoresightMaximumValue)
            {
                // The values compared were already stored by the extractions above, so a failed
                // range check leaves them on the sensor with results cleared.
                _ActiveResponseText = "Boresight MinimumValue >= MaximumValue";
                return ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MINIMUM_MAXIMUM_VALUE_RANGE_ERROR;
            }

            // In dark mode MaximumArea is 1000000, far above the 50000 limit passed for
            // MinimumArea; in normal mode, for example, MinimumArea 500 with MaximumArea 500 fails
            // because equal bounds count as an error.
            if (sensor.BoresightMinimumArea >= sensor.BoresightMaximumArea)
            {
                _ActiveResponseText = "Boresight MinimumArea >= MaximumArea";
                return ERROR_DUT_BORESIGHT_SET_SHARED_ARGUMENT_MINIMUM_MAXIMUM_AREA_RANGE_ERROR;
            }

            // Reached only when every argument was accepted and both ranges are strictly
            // increasing.
            _ActiveResponseText = "OK";

            return COMMAND_SUCCESS;
        }

        /// <summary>
        /// Sets the center of one of the four corner regions. Location is checked only after both
        /// centers pass, so a bad location still leaves results cleared but changes no corner.
        /// </summary>
        private int ParseCommandDUTBORESIGHTSETROI(List<string> arguments, TOFSensor sensor)
        {
            DisplayParameters displayParameters = new DisplayParameters();

            string sLocation = "";
            // Centers go into locals rather than sensor fields, so nothing is copied to a corner
            // until Location has matched one of the codes.
            int iCenterX = 0;
            int iCenterY = 0;

            if (sensor.IsConnected == false)
            {
                _ActiveResponseText = "BORESIGHT SETROI: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // Results are cleared before Location is read, so any call on a connected sensor, even
            // one that fails, drops an earlier compute.
            sensor.ResetBoresightResults();


            // Location is required and is read as a string before either center.
            if (this.ExtractStringArgumentValue(arguments, "Location", false, ref sLocation) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_BORESIGHT_SET_ROI_ARGUMENT_LOCATION_INVALID;
            }

            // CenterX is passed 10 and 260 and CenterY 10 and 190, narrower than the limits used
            // for the focus region.
            if (this.ExtractInt32ArgumentValue(arguments, "CenterX", false, 10, 260, ref iCenterX) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_BORESIGHT_SET_ROI_ARGUMENT_CENTER_X_INVALID;
            }

            if (this.ExtractInt32ArgumentValue(arguments, "CenterY", false, 10, 190, ref iCenterY) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_BORESIGHT_SET_ROI_ARGUMENT_CENTER_Y_INVALID;
            }

            // The location is matched without regard to case; anything other than the four corner
            // codes is rejected.
            switch (sLocation.ToUpper())
            {
                // Each case sets only its own corner, so the other three keep what earlier SETROI
                // calls stored; placing all four corners takes four calls.
                case "UL":
                    sensor.BoresightULX = iCenterX;
                    sensor.BoresightULY = iCenterY;
                    break;
                case "UR":
                    sensor.BoresightURX = iCenterX;
                    sensor.BoresightURY = iCenterY;
                    break;
                case "LL":
                    sensor.BoresightLLX = iCenterX;
                    sensor.BoresightLLY = iCenterY;
                    break;
                case "LR":
                    sensor.BoresightLRX = iCenterX;
                    sensor.BoresightLRY = iCenterY;
                    break;
                // An unknown code fails only after both centers were parsed, so valid centers are
                // still discarded with it.
                default:
                    _ActiveResponseText = "BORESIGHT SETROI - Invalid location specified";
                    return ERROR_DUT_BORESIGHT_SET_ROI_ARGUMENT_LOCATION_INVALID_VALUE_SPECIFIED;
            }

            _ActiveResponseText = "OK";

            return COMMAND_SUCCESS;
        }

        /// <summary>
        /// Computes the boresight from the latest capture using the shared settings and the four
        /// corner centers. Results are marked valid only on success.
        /// </summary>
        private int ParseCommandDUTBORESIGHTCOMPUTE(List<string> arguments, TOFSensor sensor)
        {
            DisplayParameters displayParameters = new DisplayParameters();
            // These eight values start at zero and are filled by ref from DetectBoreSiteLocation.
            double dX = 0.0;
            double dY = 0.0;
            double dDX = 0.0;
            double dDY = 0.0;
            double dAngle1Degrees = 0.0;
            double dAngle2Degrees = 0.0;
            double dWidth = 0.0;
            double dHeight = 0.0;

            string sFailureReason = "";


            bool bUseCalibrated = false;
            int iUseCalibrated = 0;

            if (sensor.IsConnected == false)
            {
                _ActiveResponseText = "BORESIGHT COMPUTE: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            bUseCalibrated = false;
            // Only 0 and 1 are passed as limits, and true marks the argument optional.
            if (this.ExtractInt32ArgumentValue(arguments, "UseCalibrated", true, 0, 1, ref iUseCalibrated) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_BORESIGHT_COMPUTE_ARGUMENT_USE_CALIBRATED_INVALID;
            }
            // UseCalibrated is optional and defaults to 0, which means uncalibrated.
            bUseCalibrated = iUseCalibrated == 1;

            // The reset comes after the argument check, so a bad UseCalibrated keeps earlier
            // results, while a failed detection leaves them cleared.
            sensor.ResetBoresightResults();


            // The latest capture is passed as read at this moment, together with all four corner
            // centers, the ROI size and the value and area limits stored on the sensor; the eight
            // results and any failure reason come back by ref.
            if (TOFBoresight.DetectBoreSiteLocation(sensor.LatestCapture, bUseCalibrated, sensor.BoresightULX, sensor.BoresightULY, sensor.BoresightURX, sensor.BoresightURY, sensor.BoresightLLX, sensor.BoresightLLY, sensor.BoresightLRX, sensor.BoresightLRY, sensor.BoresightROIWidth, sensor.BoresightROIHeight, sensor.BoresightMinimumValue, sensor.BoresightMaximumValue, sensor.BoresightMinimumArea, sensor.BoresightMaximumArea, ref dX, ref dY, ref dDX, ref dDY, ref dAngle1Degrees, ref dAngle2Degrees, ref dWidth, ref dHeight, ref sFailureReason) == false)
            {
                // The detector's reason is wrapped in parentheses inside the response.
                _ActiveResponseText = "BORESIGHT COMPUTE: Error (" + sFailureReason + ")";
                return ERROR_DUT_BORESIGHT_COMPUTE_VALUES_FAILED;
            }

            // The valid flag is set before the rounded values are stored; a value outside the
            // Int32 range would make Convert.ToInt32 throw OverflowException with the flag already
            // true.
            sensor.BoresightDataValid = true;
            // Results are kept as integers, rounded half to even by Math.Round, for example 2.5 to
            // 2 and 3.5 to 4.
            sensor.BoresightCenterX = Convert.ToInt32(Math.Round(dX));
            sensor.BoresightCenterY = Convert.ToInt32(Math.Round(dY));
            sensor.BoresightDX = Convert.ToInt32(Math.Round(dDX));
            sensor.BoresightDY = Convert.ToInt32(Math.Round(dDY));
            // Angles are kept in whole degrees, so 12.4 becomes 12 and 12.6 becomes 13.
            sensor.BoresightAngle1Degrees = Convert.ToInt32(Math.Round(dAngle1Degrees));
            sensor.BoresightAngle2Degrees = Convert.ToInt32(Math.Round(dAngle2Degrees));
            // Width and height are rounded the same way as the center and the offsets.
            sensor.BoresightWidth = Convert.ToInt32(Math.Round(dWidth));
            sensor.BoresightHeight = Convert.ToInt32(Math.Round(dHeight));

            _ActiveResponseText = "OK";

            return COMMAND_SUCCESS;
        }

        /// <summary>
        /// Loads a recorded capture, optionally pushes its bin fill inputs to the sensor, uploads
        /// it for playback, waits for a newer frame, then compares the sensor's fill and peak
        /// results with the recorded ones.
        /// </summary>
        private int ParseCommandDUTPLAYBACKBINFILL(List<string> arguments, TOFSensor sensor)
        {
            TOFParameters tofParameters;
            DisplayParameters displayParameters;
            List<TOFCapture> capturedFileList;
            TOFCapture tofCapture = null;
            TOFCapture latestCapture = null;
            TOFCapture renderedCapture = null;
            int iOriginalFrameNumber = 0;
            TOFPlaybackBuffer playbackBuffer = null;
            string sFilename = "";
            int iLoadInputs = 0;
            int iTemporalReset = 0;
            int iApplyTransforms = 0;
            // Both range extractions write into these two strings, so the peak extraction
            // overwrites what the fill extraction put there.
            string sLowRangeText = "";
            string sHighRangeText = "";
            int iLowRangeFill = 0;
            int iHighRangeFill = 0;
            int iLowRangePeak = 0;
            int iHighRangePeak = 0;
            // Each tolerance is a low and a high offset; its bool records whether the argument was
            // given at all.
            double dFillTolerenaceLow = 0.0;
            double dFillTolerenaceHigh = 0.0;
            bool bFillToleranceExpected = false;
            double dPeakToleranceLow = 0.0;
            double dPeakToleranceHigh = 0.0;
            bool bPeakToleranceExpected = false;
            // Counts milliseconds slept in the current wait loop and is reset before each loop.
            int iTimeout = 0;



            if (sensor.IsConnected == false)
            {
                _ActiveResponseText = "PLAYBACK BIN_FILL: must be connected to us this command";
                return ERROR_SENSOR_CONNECTION_REQUIRED;
            }

            // FileName is required; it is tried as given first and only then under the working
            // path.
            if (this.ExtractStringArgumentValue(arguments, "FileName", false, ref sFilename) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_PLAYBACK_ARGUMENT_FILENAME_INVALID;
            }

            // Each optional 0/1 flag is preset to 0, so an absent argument means off.
            iLoadInputs = 0;
            if (this.ExtractInt32ArgumentValue(arguments, "LoadInputs", true, 0, 1, ref iLoadInputs) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_PLAYBACK_ARGUMENT_LOAD_INPUTS_INVALID;
            }

            iTemporalReset = 0;
            if (this.ExtractInt32ArgumentValue(arguments, "TemporalReset", true, 0, 1, ref iTemporalReset) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_PLAYBACK_ARGUMENT_TEMPORAL_RESET_INVALID;
            }

            iApplyTransforms = 0;
            if (this.ExtractInt32ArgumentValue(arguments, "ApplyTransforms", true, 0, 1, ref iApplyTransforms) != COMMAND_SUCCESS)
            {
                return ERROR_DUT_PLAYBACK_ARGUMENT_APPLY_TRANSFORMS_INVALID;
            }

            // A tolerance is checked only when its argument is present; an absent tolerance skips
            // that comparison entirely.
            if (this.LookupArgumentValue(arguments, "FillTolerance", 0).Length > 0)
            {
                // The range extractor returns the low and high offsets as doubles along with their
                // text.
                if (this.ExtractRangeArgumentValue(arguments, "FillTolerance", ref dFillTolerenaceLow, ref dFillTolerenaceHigh, ref sLowRangeText, ref sHighRangeText) != COMMAND_SUCCESS)
                {
                    return ERROR_DUT_PLAYBACK_ARGUMENT_FILL_TOLERANCE_INVALID;
                }
                bFillToleranceExpected = true;
            }

            if (this.LookupArgumentValue(arguments, "PeakTolerance", 0).Length > 0)
            {
                if (this.ExtractRangeArgumentValue(arguments, "PeakTolerance", ref dPeakToleranceLow, ref dPeakToleranceHigh, ref sLowRangeText, ref sHighRangeText) != COMMAND_SUCCESS)
                {
                    return ERROR_DUT_PLAYBACK_ARGUMENT_PEAK_TOLERANCE_INVALID;
                }
                bPeakToleranceExpected = true;
            }

            // For example, with working path W, "cap.t3f" becomes W\cap.t3f and "\cap.t3f" also
            // becomes W\cap.t3f, since a leading backslash is not doubled.
            if (File.Exists(sFilename) == false)
            {
                if (sFilename.StartsWith("\\"))
                {
                    sFilename = this._WorkingPath + sFilename;
                }
                else
                {
                    sFilename = this._WorkingPath + "\\" + sFilename;
                }
            }

            // This second test covers the resolved name, or the original one when it already
            // existed.
            if (File.Exists(sFilename) == false)
            {
                _ActiveResponseText = "PLAYBACK BIN_FILL: specified file not found";
                return ERROR_DUT_PLAYBACK_INPUT_FILE_NOT_FOUND;
            }

            // The reader fills these fresh objects; tofParameters supplies the bin fill inputs
            // sent below, while the expected results come from the capture's own sensor
            // parameters.
            TOFFile tofFile = new TOFFile();
            tofParameters = new TOFParameters();
            displayParameters = new DisplayParameters();
            capturedFileList = new List<TOFCapture>();

            if (tofFile.ReadAnyFile(sFilename, capturedFileList, tofParameters, displayParameters) == false)
            {
                _ActiveResponseText = "PLAYBACK BIN_FILL: specified file not a support 3DTOF file";
                return ERROR_DUT_PLAYBACK_3DTOF_FILE_PARSE_FAILED_A;
            }

            // A read can succeed yet yield no captures, which gets its own code.
            if (capturedFileList.Count < 1)
            {
                _ActiveResponseText = "PLAYBACK BIN_FILL: no 3DTOF file was succesfully parsed";
                return ERROR_DUT_PLAYBACK_3DTOF_FILE_PARSE_FAILED_B;
            }

            // Only the first capture in the file is played back; any further captures are ignored.
            tofCapture = capturedFileList[0];

            // Inputs are sent only when LoadInputs is 1; otherwise the sensor keeps whatever
            // inputs it already had.
            if (iLoadInputs == 1)
            {
                string sCommand;
                string sResponse;

                // Sends the recorded bin fill inputs as one brace-enclosed, colon-separated list
                // of eleven fields, with the first fixed at 1 and the last fixed at 0.
                sCommand = "set binfillinputs {";
                // For example, parameters 10, 20, 30, 40, 50, 60, 75, 500 and 2 give "set
                // binfillinputs {1:10:20:30:40:50:60:75:500:2:0}"; each value is turned to text
                // with ToString.
                sCommand += String.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}:{10}",
                    "1",
                    tofParameters.BinFillInputParam1.ToString(),
                    tofParameters.BinFillInputParam2.ToString(),
                    tofParameters.BinFillInputParam3.ToString(),
                    tofParameters.BinFillInputParam4.ToString(),
                    tofParameters.BinFillInputParam5.ToString(),
                    tofParameters.BinFillInputParam6.ToString(),
                    tofParameters.BinFillInputWarningFillPercent.ToString(),
                    tofParameters.BinFillInputWarningPeakHeight.ToString(),
                    tofParameters.BinFillInputDiscrete1OutputSetup.ToString(),
                    "0"
                    );
                sCommand += "}";

                // Only the success flag is checked; sResponse is not examined.
                if (sensor.CommandPort.ExecuteRawCommand(sCommand, out sResponse) == false)
                {
                    _ActiveResponseText = "PLAYBACK BIN_FILL: Apply bin parameters from TOF Capture failed.";
                    return ERROR_SENSOR_EXECUTE_RAW_COMMAND_FAILED;
                }
                // Gives the sensor time to take on the new inputs before the playback image is
                // uploaded.
                Thread.Sleep(500);
            }


            playbackBuffer = new TOFPlaybackBuffer();

            // The three true flags are fixed and the last two come from TemporalReset and
            // ApplyTransforms; Convert.ToBoolean of a bool returns it unchanged.
            if (playbackBuffer.CreateAXYZPlaybackBuffer(tofCapture, true, true, true, System.Convert.ToBoolean(iTemporalReset == 1), System.Convert.ToBoolean(iApplyTransforms == 1)) == false)
            {
                _ActiveResponseText = "PLAYBACK BIN_FILL: error creating playback buffer";
                return ERROR_DUT_PLAYBACK_CREATE_UPLOAD_BUFFER_FAILED;
            }

            // The frame number from before the upload is the baseline; a result counts only once a
            // frame with a higher number arrives. With no capture yet, the baseline is 0.
            iOriginalFrameNumber = 0;

            // The baseline is read before the upload starts, so a frame produced by the upload
            // cannot be taken for the old one.
            latestCapture = sensor.LatestCapture;
            if (latestCapture != null)
            {
                iOriginalFrameNumber = latestCapture.FrameNumber;
            }

            // The whole buffer is uploaded in one call, its length taken from the buffer itself.
            if (sensor.CapturePort.UploadCapturedImage(playbackBuffer.Buffer, playbackBuffer.Buffer.Length) == false)
            {
                _ActiveResponseText = "PLAYBACK BIN_FILL: error playing back image";
                return ERROR_SENSOR_UPLOAD_CAPTURED_IMAGE_FAILED;
            }

            iTimeout = 0;
            // Each wait polls every 100 ms and gives up after just over 5 seconds, so the two
            // waits together can take about 10 seconds.
            while (sensor.LatestCapture == null)
            {
                // The test runs after each sleep, so the loop fails on the 51st sleep, when
                // iTimeout reaches 5100.
                Thread.Sleep(100);
                iTimeout += 100;
                if (iTimeout > 5000)
                {
                    _ActiveResponseText = "PLAYBACK BIN_FILL: timeout waiting for result image and results(1)";
                    return ERROR_DUT_PLAYBACK_WAIT_FOR_NEW_CAPTURE_TIMED_OUT_A;
                }
            }

            // Reset so the second wait gets its own full budget.
            iTimeout = 0;
            // This waits for a frame produced by the upload rather than one already on hand when
            // the command started.
            while (sensor.LatestCapture.FrameNumber <= iOriginalFrameNumber)
            {
                // For example, with a baseline of 41 this loop ends once frame 42 or later is the
                // latest capture.
                Thread.Sleep(100);
                iTimeout += 100;
                if (iTimeout > 5000)
                {
                    _ActiveResponseText = "PLAYBACK BIN_FILL: timeout waiting for result image and results(2)";
                    return ERROR_DUT_PLAYBACK_WAIT_FOR_NEW_CAPTURE_TIMED_OUT_B;
                }
            }

            // The frame is read once so the fill and peak checks judge the same capture.
            renderedCapture = sensor.LatestCapture;

            if (bFillToleranceExpected == true)
            {
                // Tolerances are offsets added to the recorded result, not absolute limits. For
                // example, a recorded fill of 40 with a tolerance of -3..5 accepts 37 to 45.
                // Convert.ToInt32 rounds half to even.
                iLowRangeFill = Convert.ToInt32(tofCapture.SensorParameters.BinFillResultFillPercent + dFillTolerenaceLow);
                // With half values, a recorded fill of 40 and tolerance -2.5..2.5 gives 37.5 and
                // 42.5, which round to 38 and 42, a narrower window than the offsets suggest.
                iHighRangeFill = Convert.ToInt32(tofCapture.SensorParameters.BinFillResultFillPercent + dFillTolerenaceHigh);

                // Low and high failures return the same codes for fill and for peak; only the
                // response text tells them apart.
                if (renderedCapture.SensorParameters.BinFillResultFillPercent < iLowRangeFill)
                {
                    // The message shows the computed window and the received value.
                    _ActiveResponseText = "VERIFY: Fill Percent out of range low {Expected: " + iLowRangeFill.ToString() + " ... " + iHighRangeFill.ToString() + ", Received: " + renderedCapture.SensorParameters.BinFillResultFillPercent.ToString() + "}";
                    return ERROR_DUT_PLAYBACK_BINFILL_VERIFICATION_FAILED_LOW;
                }

                // Values equal to either bound pass, since only strictly lower or strictly higher
                // values fail.
                if (renderedCapture.SensorParameters.BinFillResultFillPercent > iHighRangeFill)
                {
                    _ActiveResponseText = "VERIFY: Fill Percent out of range high {Expected: " + iLowRangeFill.ToString() + " ... " + iHighRangeFill.ToString() + ", Received: " + renderedCapture.SensorParameters.BinFillResultFillPercent.ToString() + "}";
                    return ERROR_DUT_PLAYBACK_BINFILL_VERIFICATION_FAILED_HIGH;
                }
            }

            // The peak check runs only after the fill check passed or was skipped, so a fill
            // failure hides any peak result.
            if (bPeakToleranceExpected == true)
            {
                // Peak bounds are the recorded peak height plus the offsets; for example, 200 with
                // -10..10 gives 190 to 210.
                iLowRangePeak = Convert.ToInt32(tofCapture.SensorParameters.BinFillResultPeakHeight + dPeakToleranceLow);
                iHighRangePeak = Convert.ToInt32(tofCapture.SensorParameters.BinFillResultPeakHeight + dPeakToleranceHigh);

                if (renderedCapture.SensorParameters.BinFillResultPeakHeight < iLowRangePeak)
                {
                    _ActiveResponseText = "VERIFY: Peak Height out of range low {Expected: " + iLowRangePeak.ToString() + " ... " + iHighRangePeak.ToString() + ", Received: " + renderedCapture.SensorParameters.BinFillResultPeakHeight.ToString() + "}";
                    return ERROR_DUT_PLAYBACK_BINFILL_VERIFICATION_FAILED_LOW;
                }

                if (renderedCapture.SensorParameters.BinFillResultPeakHeight > iHighRangePeak)
                {
                    _ActiveResponseText = "VERIFY: Peak Height out of range high {Expected: " + iLowRangePeak.ToString() + " ... " + iHighRangePeak.ToString() + ", Received: " + renderedCapture.SensorParameters.BinFillResultPeakHeight.ToString() + "}";
                    return ERROR_DUT_PLAYBACK_BINFILL_VERIFICATION_FAILED_HIGH;
                }
            }




            // Reached when both checks pass or were not requested.
            _ActiveResponseText = "OK";
            return COMMAND_SUCCESS;
        }

        /// <summary>
        /// Splits on spaces and tabs. A brace group is kept as one token with its braces and inner
        /// spaces. If the group follows a token ending in ':', it is joined to that token, so
        /// "KEY:{a b}" stays a single token. Always returns true and appends to the given list.
        /// </summary>
        public bool TokenizeRequest(string requestText, List<string> tokens)
        {
            // bInToken means characters are being gathered; bPreserveSpace means they belong to a
            // brace group, where spaces and tabs are kept.
            bool bInToken = false;
            bool bPreserveSpace = false;
            string sToken = "";

            // For example, "A B:{x y} {p q}" yields A, "B:{x y}" and "{p q}".
            for (int i = 0; i < requestText.Length; i++)
            {
                switch (requestText[i])
                {
                    case ' ':
                    case '\t':
                        if (bInToken)
                        {
                            // Inside a brace group whitespace is copied into the token.
                            if (bPreserveSpace)
                            {
                                sToken += requestText[i];
                            }
                            else
                            {
                                // Outside a group whitespace ends the token, and runs of spaces or
                                // tabs add no empty tokens.
                                if (sToken.Length > 0)
                                {
                                    tokens.Add(sToken);
                                }
                                sToken = "";
                                bInToken = false;
                                bPreserveSpace = false;
                            }
                        }
                        else
                        {
                            // Whitespace between tokens is skipped.
                            bInToken = false;
                            bPreserveSpace = false;
                        }
                        break;
                    case '{':
                        // A token not ending in ':' is ended when a brace opens, and the brace
                        // starts a new token.
                        if ((bInToken) && (sToken.Length > 0))
                        {
                            // For example, "KEY:{" continues the same token, and the break skips
                            // the start of a new "{" token below.
                            if (sToken[sToken.Length - 1] == ':')
                            {
                                sToken += requestText[i];
                                bPreserveSpace = true;
                                break;
                            }
                            else
                            {
                                // This also happens inside a brace group, so a nested brace splits
                                // it: "{a {b}}" yields "{a " and "{b}", and the last '}' is
                                // dropped.
                                tokens.Add(sToken);
                            }
                        }
                        // Starting a group loses nothing, since any earlier token was already
                        // added.
                        sToken = "{";
                        bInToken = true;
                        bPreserveSpace = true;
                        break;
                    case '}':
                        // A closing brace always ends the current token. The brace is kept only
                        // inside a brace group, so a stray '}' simply splits a plain token.
                        if (bInToken)
                        {
                            if (sToken.Length > 0)
                            {
                                if (bPreserveSpace)
                                {
                                    // For example, "A}B" yields A and B, while "{A}" yields "{A}".
                                    sToken += requestText[i];
                                }

                                tokens.Add(sToken);
                            }
                            sToken = "";
                        }
                        bInToken = false;
                        bPreserveSpace = false;
                        break;

                    // Any other character, ':' included, joins the current token or starts one.
                    default:
                        if (bInToken)
                        {
                            sToken += requestText[i];
                        }
                        else
                        {
                            // Concatenating with "" turns the char into a one-character string.
                            sToken = requestText[i] + "";
                            bInToken = true;
                        }
                        break;
                }
            }

            // An unclosed group is still added as it stands, so "K:{a b" yields "K:{a b".
            if ((bInToken) && (sToken.Length > 0))
            {
                tokens.Add(sToken);
            }

            return true;
        }

        /// <summary>
        /// Tokens are matched in upper case. A second tokenization of the original text keeps the
        /// case of the password value.
        /// </summary>
        private int ParseRequest()
        {
            TOFSensor sensor;

            // Matching uses the upper-cased copy, so command words are case-insensitive and
            // handlers receive argument values upper-cased.
            string sRawRequest = _ActiveRequestText.ToUpper();
            List<string> tokens = new List<string>();
            // The original text is kept for values whose case matters; below it is used only for a
            // password.
            string sRawRequestSafe = _ActiveRequestText;
            List<string> tokensSafe = new List<string>();

            if (!TokenizeRequest(sRawRequest, tokens))
            {
                _ActiveResponseText = "Tokenizer Failed";
                return ERROR_INTERNAL_TOKENIZER_FAILED;
            }

            if (!TokenizeRequest(sRawRequestSafe, tokensSafe))
            {
                _ActiveResponseText = "Tokenizer Failed";
                return ERROR_INTERNAL_TOKENIZER_FAILED;
            }

            // An empty or whitespace-only request yields no tokens.
            if (tokens.Count <= 0)
            {
                _ActiveResponseText = "No arguments detected";
                return ERROR_INTERNAL_TOKENIZER_NO_ARGUMENTS_DETECTED;
            }

            // Global commands receive only the token list and are not tied to a sensor.
            switch (tokens[0])
            {
                case "SLEEP":
                    return ParseCommandSLEEP(tokens);

                case "SPAWN":
                    return ParseCommandSPAWN(tokens);

                case "LOG":
                    return ParseCommandLOG(tokens);

                case "DATALOG":
                    return ParseCommandDATALOG(tokens);

                case "DEFINE":
                    return ParseCommandDEFINE(tokens);

                case "CREATE":
                    return ParseCommandCREATE(tokens);

                case "DESTROY":
                    return ParseCommandDESTROY(tokens);

                case "DISCOVERY":
                    return ParseCommandDISCOVERY(tokens);

                case "MATLAB":
                    return ParseCommandMATLAB(tokens);

                case "RELEASEALLRESOURCES":
                    return ParseCommandReleaseAllResources(tokens);

                default:
                    // Any first token that is not a global command is taken as a sensor name.
                    // Every sensor command reads tokens[1], and most subcommand groups also read
                    // tokens[2].
                    sensor = LookupSensor(tokens[0]);
                    // An unknown name skips this block and falls to the final error.
                    if (sensor != null)
                    {
                        // A request holding only a sensor name makes tokens[1] throw
                        // ArgumentOutOfRangeException; ExecuteCommand clears its busy flag and
                        // lets the exception reach the caller.
                        switch (tokens[1])
                        {
                            case "CONNECT":
                                return ParseCommandDUTCONNECT(tokens, sensor);

                            case "DISCONNECT":
                                return ParseCommandDUTDISCONNECT(tokens, sensor);

                            case "DO":
                                return ParseCommandDUTDO(tokens, sensor);

                            case "SET":
                                // The password value is taken from the case-preserving tokens. The
                                // swap assumes both tokenizations give the same token count, which
                                // holds because upper-casing changes no separators.
                                if ((tokens.Count == 4) && (tokens[2] == "PASSWORD"))
                                {
                                    // With more or fewer than four tokens the value stays
                                    // upper-cased.
                                    tokens[3] = tokensSafe[3];
                                }
                                return ParseCommandDUTSET(tokens, sensor);
                            case "SETV":
                                return ParseCommandDUTSETV(tokens, sensor);

                            case "RESTORE":
                                return ParseCommandDUTRESTORE(tokens, sensor);

                            case "GET":
                                return ParseCommandDUTGET(tokens, sensor);

                            case "VERIFY":
                                return ParseCommandDUTVERIFY(tokens, sensor);
                            case "DATALOG":
                                return ParseCommandDUTDATALOGVALUE(tokens, sensor);
                            case "GENLUTS":
                                return ParseCommandDUTGENLUTS(tokens, sensor);
                            case "UPLOADLUT":
                                return ParseCommandDUTUPLOADLUT(tokens, sensor);
                            case "FIRMWAREUPDATE":
                                return ParseCommandDUTFIRMWAREUPDATE(tokens, sensor);
                            case "BOOTLOADERUPDATE":
                                return ParseCommandDUTBOOTLOADERUPDATE(tokens, sensor);
                            case "WAIT":
                                return ParseCommandDUTWAIT(tokens, sensor);


                            // Dotted names are matched as one token, since the tokenizer splits
                            // only on spaces, tabs and braces.
                            case "CAPTURESET.OPEN":
                                return ParseCommandDUTCAPTURESETOPEN(tokens, sensor);
                            case "CAPTURESET.CLOSE":
                                return ParseCommandDUTCAPTURESETCLOSE(tokens, sensor);
                            case "CAPTURESET.RECORD":
                                return ParseCommandDUTCAPTURESETRECORD(tokens, sensor);

                            case "VERIFY.SURFACE":
                                return ParseCommandDUTVERIFYSURFACE(tokens, sensor);

                            case "SAVE":
                                // SAVE and the groups below read a third token, so a request with
                                // only two tokens throws here the same way.
                                switch (tokens[2].ToUpper())
                                {
                                    case "CAPTURE":
                                        return ParseCommandDUTSAVECAPTURE(tokens, sensor);
                                    case "IMAGE":
                                        return ParseCommandDUTSAVEIMAGE(tokens, sensor);
                                    case "CAPTURELIST":
                                        // CAPTURELIST is handled inline rather than in its own
                                        // method, saving into the working path.
                                        if (sensor.SaveCaptureListToDisk(_WorkingPath) == false)
                                        {
                                            _ActiveResponseText = "Save all captures to disk failed";
                                            return ERROR_DUT_SAVE_CAPTURELIST_FAILED;
                                        }
                                        else
                                        {
                                            _ActiveResponseText = "OK";
                                            return COMMAND_SUCCESS;
                                        }
                                }
                                // Reached when the third token matches no SAVE case.
                                _ActiveResponseText = "SAVE Command not recognized";
                                return ERROR_DUT_SAVE_PACKAGE_NOT_RECOGNIZED;

                            case "RENDER":
                                switch (tokens[2].ToUpper())
                                {
                                    // IMAGE.A is the only RENDER function handled.
                                    case "IMAGE.A":
                                        return ParseCommandDUTRENDERIMAGEA(tokens, sensor);
                                }
                                _ActiveResponseText = "RENDER Command not recognized";
                                return ERROR_DUT_RENDER_PACKAGE_NOT_RECOGNIZED;

                            case "FOCUS":
                                switch (tokens[2].ToUpper())
                                {
                                    case "SETROI":
                                        return ParseCommandDUTFOCUSSETROI(tokens, sensor);
                                    case "SAVEREFERENCE":
                                        return ParseCommandDUTFOCUSSAVEREFERENCE(tokens, sensor);
                                }
                                _ActiveResponseText = "FOCUS Command not recognized";
                                return ERROR_DUT_FOCUS_FUNCTION_NOT_RECOGNIZED;

                            case "BORESIGHT":
                                switch (tokens[2].ToUpper())
                                {
                                    case "SETSHARED":
                                        // COMPUTE reads whatever values the two setup commands
                                        // last stored on the sensor.
                                        return ParseCommandDUTBORESIGHTSETSHARED(tokens, sensor);
                                    case "SETROI":
                                        return ParseCommandDUTBORESIGHTSETROI(tokens, sensor);
                                    case "COMPUTE":
                                        return ParseCommandDUTBORESIGHTCOMPUTE(tokens, sensor);
                                }
                                _ActiveResponseText = "FOCUS Command not recognized";
                                return ERROR_DUT_BORESIGHT_FUNCTION_NOT_RECOGNIZED;

                            case "PLAYBACK":
                                switch (tokens[2].ToUpper())
                                {
                                    case "BIN_FILL":
                                        // BIN_FILL is the only PLAYBACK function handled.
                                        return ParseCommandDUTPLAYBACKBINFILL(tokens, sensor);
                                }
                                _ActiveResponseText = "PLAYBACK Command not recognized";
                                return ERROR_DUT_PLAYBACK_FUNCTION_NOT_RECOGNIZED;



                            // LOCK and UNLOCK set no text on success, so the response stays the
                            // "OK" that ExecuteCommand preset.
                            case "LOCK":
                                if (tokens[2].ToUpper() != "CAPTURE")
                                {
                                    _ActiveResponseText = "Expecting 'CAPTURE'";
                                    return ERROR_DUT_LOCK_CAPTURE_EXPECTED;
                                }
                                // The lock applies to the latest capture only.
                                if (sensor.LockLatestCapture() == false)
                                {
                                    _ActiveResponseText = "Lock Latest Capture Failed";
                                    return ERROR_DUT_LOCK_CAPTURE_FAILED;
                                }
                                return COMMAND_SUCCESS;

                            case "UNLOCK":
                                if (tokens[2].ToUpper() != "CAPTURE")
                                {
                                    _ActiveResponseText = "Expecting 'CAPTURE'";
                                    return ERROR_DUT_UNLOCK_CAPTURE_EXPECTED;
                                }
                                if (sensor.ReleaseLatestCapture() == false)
                                {
                                    _ActiveResponseText = "Release Latest Capture Failed";
                                    return ERROR_DUT_UNLOCK_CAPTURE_FAILED;
                                }
                                return COMMAND_SUCCESS;
                        }
                        // Reached for a sensor name followed by an unknown command word.
                        _ActiveResponseText = tokens[0] + " " + tokens[1] + "Command not recognized";
                        return ERROR_DUT_COMMAND_NOT_RECOGNIZED;
                    }
                    // Reached when the first token is neither a global command nor a known sensor
                    // name.
                    _ActiveResponseText = "Command: " + tokens[0] + "Command not recognized";
                    return ERROR_DUT_VALID_ID_EXPECTED;
            }

        }

        /// <summary>
        /// Holds the request being run; ExecuteCommand sets it and clears it in its finally block.
        /// </summary>
        private string _ActiveRequestText = "";
        /// <summary>
        /// Handlers write their reply here; ExecuteCommand presets it to "OK" before each parse.
        /// </summary>
        private string _ActiveResponseText = "";
        /// <summary>
        /// These two keep the last request and reply, updated only when parsing returns without
        /// throwing.
        /// </summary>
        private string _LastRequestText = "";
        private string _LastResponseText = "";

        private BannerDiscoveryService _DiscoveryService = new BannerDiscoveryService();
        private string _DiscoveryRecentIPAddress = "";
        /// <summary>
        /// Sensors found by name in ParseRequest; ReleaseAllResources empties the list.
        /// </summary>
        private List<TOFSensor> _Sensors = new List<TOFSensor>();

        /// <summary>
        /// Base for file names in saves and playback; ReleaseAllResources sets it back to empty.
        /// </summary>
        private string _WorkingPath = "";
        private TOFProfile _LineProfile = new TOFProfile();

        /// <summary>
        /// Display ranges for live images, passed in the order the DisplayParameters constructor
        /// expects.
        /// </summary>
        private DisplayParameters _LiveImageDisplayParameters = new DisplayParameters(-4095, 4095, 1, 2000, 1, 7000, -10000, 10000, -10000, 10000, 1, 7000);


        public TOF3DInterface()
        {
            this._DiscoveryService.SupportsGUIThread = false;
        }

        /// <summary>
        /// Closes the log, clears the working path, and ends every connected sensor before
        /// forgetting it. The sensor list is empty afterwards.
        /// </summary>
        public void ReleaseAllResources()
        {
            // The log is closed first so the close event is written while the writer still exists.
            if (this._LogFileWriter != null)
            {
                this.LogEvent("<--", "LOG CLOSE (Resources Being Released)");
                this._LogFileWriter.Flush();
                this._LogFileWriter.Close();
                this._LogFileWriter.Dispose();
                // Setting it to null keeps a second call from closing it again.
                this._LogFileWriter = null;
            }


            this._WorkingPath = "";

            TOFSensor sensor;
            // Null entries in the list are skipped.
            for (int i = 0; i < this._Sensors.Count; i++)
            {
                sensor = this._Sensors[i];
                if (sensor != null)
                {
                    // Only connected sensors are ended, but every non-null sensor has its latest
                    // capture released.
                    if (sensor.IsConnected)
                    {
                        sensor.EndConnection();
                    }

                    sensor.ReleaseLatestCapture();

                    sensor = null;
                }
            }

            this._Sensors.Clear();
        }

        /// <summary>
        /// Takes one command at a time. A call made while another is running is refused rather than
        /// queued. A request containing the word PASSWORD in any case is left out of the log.
        /// </summary>
        public int ExecuteCommand(string requestText, out string responseText)
        {
            int iCommandResponse = 0;

            // The out parameter is set first because every return path must assign it.
            responseText = "";

            // This check comes before the busy check, so even a refused request is never logged
            // with its password.
            if ((requestText != null) && (requestText.ToUpper().Contains("PASSWORD")))
            {
                LogEvent("-->", "(request containing a password not logged)");
            }
            else
            {
                // A null request skips the password test and is logged as is; ParseRequest then
                // calls ToUpper on it, which throws NullReferenceException.
                LogEvent("-->", requestText);
            }

            // The busy flag is tested after logging, so refused requests still show in the log.
            if (this._ActiveRequest == true)
            {
                responseText = "Command: already busy";
                LogEvent("<--", "previous command not completed");
                // Returns before touching any state, so the running command keeps its request text
                // and flag.
                return ERROR_INTERNAL_TOKENIZER_COMMAND_NOT_FINISHED;
            }

            this._ActiveRequest = true;
            this._ActiveRequestText = requestText;
            // "OK" is the reply for handlers that set none.
            this._ActiveResponseText = "OK";

            try
            {
                // An exception from ParseRequest skips the reply, logging and last-request updates
                // below and reaches the caller after the finally block runs.
                iCommandResponse = ParseRequest();

                responseText = this._ActiveResponseText;

                // The reply is logged before the last-request fields are updated.
                LogEvent("<--", responseText);

                // On an exception these keep the values from the previous command.
                this._LastRequestText = this._ActiveRequestText;
                this._LastResponseText = this._ActiveResponseText;
                this._LastResponseErrorCode = iCommandResponse;
            }
            finally
            {
                // The busy flag is cleared last, after the response and the last-request state are
                // stored. It is cleared even if parsing throws.
                this._ActiveRequestText = "";

                // Without this, an exception would leave the flag set and every later call would
                // be refused as busy.
                this._ActiveRequest = false;
            }

            return iCommandResponse;
        }
    }
}

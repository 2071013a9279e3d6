/*
 * Answers text queries about the newest capture that a TOFSensor holds, for a command layer that
 * keeps its reply in the shared _ActiveResponseText field. Each method first checks
 * sensor.LatestCapture and, when it is null, returns an image-buffer-empty code of its own.
 * Otherwise the method either copies a stored value from the capture or sensor, or computes one: a
 * datum from four parsed arguments, a line profile through the shared _LineProfile, or a focus
 * value from ParseCommandDUTFOCUSGETVALUE. It then writes the text and returns COMMAND_SUCCESS or
 * a field-specific error code. Callers should read _ActiveResponseText only after the call
 * returns, because every path overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace TOF3DLibrary
{
    public partial class TOF3DInterface
    {
        #region PRIVATE_METHODS
        /// <summary>
        /// Maps one capture field ID to a single value from the latest capture and formats it as
        /// text. Nearly every field comes from capture.SensorParameters; FRAMENUMBER comes from the
        /// capture itself. Temperatures, focal length and pixel pitch are written with two
        /// decimals. Other numbers use plain ToString, which follows the current culture, and
        /// string fields are copied as they are. An ID that matches no branch yields
        /// ERROR_DUT_GET_CAPTURE_FIELD_NOT_RECOGNIZED.
        /// </summary>
        private int ParseGetCaptureField(TOFSensor sensor, string captureFieldID)
        {
            // Reads LatestCapture once into a local, so the null check and the field read below
            // both use the same capture object.
            TOFCapture capture = sensor.LatestCapture;
            // With no capture there is nothing to read. The method returns before any field ID is
            // looked at, so an unknown ID on an empty buffer reports the empty buffer, not an
            // unrecognized field.
            if (capture == null)
            {
                _ActiveResponseText = "The image capture buffer is empty";
                return ERROR_DUT_GET_CAPTURE_FIELD_IMAGE_BUFFER_EMPTY;
            }

            // IDs are compared with ==, which is exact, ordinal and case-sensitive. "fwversion" or
            // an ID with a trailing space falls through to the final else. The first matching
            // branch returns, so order only matters if two branches test the same string.
            if ( captureFieldID == "FWVERSION")
            {
                // FWVERSION and SOFTWARE_VERSION both return SoftwareVersion, so either ID gives
                // the same text.
                _ActiveResponseText = capture.SensorParameters.SoftwareVersion;
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "MODEL_ID")
            {
                _ActiveResponseText = capture.SensorParameters.ModelID;
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "IMAGE_WIDTH")
            {
                // Width and height go out as unformatted integers, for example 320 becomes "320".
                _ActiveResponseText = capture.SensorParameters.ImageWidth.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "IMAGE_HEIGHT")
            {
                _ActiveResponseText = capture.SensorParameters.ImageHeight.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "SERIAL_NUMBER")
            {
                _ActiveResponseText = capture.SensorParameters.SerialNumber;
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "DEVICE_UNIQUE_ID")
            {
                _ActiveResponseText = capture.SensorParameters.DeviceUniqueID;
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "SENSOR_NAME")
            {
                _ActiveResponseText = capture.SensorParameters.SensorName;
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "SOFTWARE_VERSION")
            {
                _ActiveResponseText = capture.SensorParameters.SoftwareVersion;
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FOCAL_LENGTH")
            {
                // The F2 format rounds to two decimals, so a focal length of 3.456 becomes "3.46".
                // String.Format uses the current culture, so the decimal separator can be a comma
                // on some systems.
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.FocalLengthMM);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "PIXEL_PITCH_X")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.PixelPitchXMM);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "PIXEL_PITCH_Y")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.PixelPitchYMM);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "MODULATION_FREQUENCY")
            {
                _ActiveResponseText = capture.SensorParameters.ModulationFrequencyHz.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "INTEGRATION_TIME")
            {
                _ActiveResponseText = capture.SensorParameters.IntegrationTimeUsec.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "ILLUMINATION_POWER_CONTROL")
            {
                _ActiveResponseText = capture.SensorParameters.IlluminationPowerControl.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "GAINMODE")
            {
                _ActiveResponseText = capture.SensorParameters.GainMode.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "DCS_MODE")
            {
                _ActiveResponseText = capture.SensorParameters.DCSMode.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "PHASE_SHIFT_DEGREES")
            {
                _ActiveResponseText = capture.SensorParameters.PhaseShiftDegrees.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "DUTY_CYCLE_PERCENT")
            {
                _ActiveResponseText = capture.SensorParameters.DutyCyclePercent.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "PREHEAT")
            {
                _ActiveResponseText = capture.SensorParameters.PreHeatUsec.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "PREMIX")
            {
                _ActiveResponseText = capture.SensorParameters.PreMixUsec.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "LOWER_THRESHOLD")
            {
                _ActiveResponseText = capture.SensorParameters.LowerThreshold.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "UPPER_THRESHOLD")
            {
                _ActiveResponseText = capture.SensorParameters.UpperThreshold.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BOOTCOUNT")
            {
                _ActiveResponseText = capture.SensorParameters.BootCount.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "UPTIME")
            {
                _ActiveResponseText = capture.SensorParameters.UpTimeMsec.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FRAMENUMBER")
            {
                // FrameNumber is the one value here read from the capture object rather than from
                // its SensorParameters.
                _ActiveResponseText = capture.FrameNumber.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FRAMEERRORCODE")
            {
                _ActiveResponseText = capture.SensorParameters.FrameErrorCode.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEMP.CPU.EXTERNAL")
            {
                // The TEMP IDs map onto numbered temperature slots: TEMP.CPU.EXTERNAL reads
                // Temperature1, TEMP.CPU.INTERNAL reads Temperature2, TEMP.ILLUMINATION.EXTERNAL
                // reads Temperature3, TEMP.CPU.EXTERNAL.AVERAGED reads Temperature4, and TEMP.5 to
                // TEMP.8 read slots 5 to 8. All of them use two decimals.
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.Temperature1);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "SNAPRETRIES")
            {
                _ActiveResponseText = capture.SensorParameters.SnapRetries.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "MISSEDTRIGGERS")
            {
                _ActiveResponseText = capture.SensorParameters.MissedTriggers.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "CLIENTRECEIVE_MSEC")
            {
                _ActiveResponseText = capture.SensorParameters.ClientReceiveMsec.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "CLIENTRECEIVE_BYTES")
            {
                _ActiveResponseText = capture.SensorParameters.ClientReceiveBytes.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TOTAL_SATURATED_PIXELS")
            {
                _ActiveResponseText = capture.SensorParameters.TotalSaturatedPixels.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TOTAL_DARK_PIXELS")
            {
                _ActiveResponseText = capture.SensorParameters.TotalDarkPixels.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TOTAL_INVALID_PIXELS")
            {
                _ActiveResponseText = capture.SensorParameters.TotalInvalidPixels.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "DCS_MINIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.DCSMinimum.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "DCS_MAXIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.DCSMaximum.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "AMP_MINIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.AmplitudeMinimum.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "AMP_MAXIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.AmplitudeMaximum.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "DISTANCE_MINIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.DistanceMinimumMM.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "DISTANCE_MAXIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.DistanceMaximumMM.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "X_MINIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.XMinimumMM.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "X_MAXIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.XMaximumMM.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "Y_MINIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.YMinimumMM.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "Y_MAXIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.YMaximumMM.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "Z_MINIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.ZMinimumMM.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "Z_MAXIMUM")
            {
                _ActiveResponseText = capture.SensorParameters.ZMaximumMM.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TARGET_DISTANCE")
            {
                _ActiveResponseText = capture.SensorParameters.TargetDistanceMM.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TARGET_ID")
            {
                _ActiveResponseText = capture.SensorParameters.TargetID.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEMP.CPU.INTERNAL")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.Temperature2);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEMP.ILLUMINATION.EXTERNAL")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.Temperature3);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEMP.CPU.EXTERNAL.AVERAGED")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.Temperature4);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEMP.5")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.Temperature5);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEMP.6")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.Temperature6);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEMP.7")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.Temperature7);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEMP.8")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.Temperature8);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEMPCOMP.TREF_DEGC")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.Temperature5);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEMPCOMP.OFFSET_MM")
            {
                _ActiveResponseText = String.Format("{0:F2}", capture.SensorParameters.TempCompOffsetMM);
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.1")
            {
                // The TIMER_TICKS IDs are one-based, while the TimerTicks index is zero-based.
                // TIMER_TICKS.1 reads element 0 and TIMER_TICKS.16 reads element 15. Only these
                // sixteen suffixes are recognized; TIMER_TICKS.17 falls to the final else.
                _ActiveResponseText = capture.SensorParameters.TimerTicks[0].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.2")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[1].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.3")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[2].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.4")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[3].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.5")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[4].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.6")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[5].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.7")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[6].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.8")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[7].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.9")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[8].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.10")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[9].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.11")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[10].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.12")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[11].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.13")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[12].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.14")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[13].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.15")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[14].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TIMER_TICKS.16")
            {
                _ActiveResponseText = capture.SensorParameters.TimerTicks[15].ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TRIGGER_TYPE")
            {
                _ActiveResponseText = capture.SensorParameters.TriggerType.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "VENDOR_ID")
            {
                _ActiveResponseText = capture.SensorParameters.VendorID;
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "LASER_SAFETY.DETECTIONS")
            {
                // The three LASER_SAFETY IDs read the detection count and two tick counters from
                // SensorParameters, each written with plain ToString.
                _ActiveResponseText = capture.SensorParameters.LaserSafetyIRQTotalDetections.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "LASER_SAFETY.TICKS_ARMED")
            {
                _ActiveResponseText = capture.SensorParameters.LaserSafetyIRQTimerTicksArmed.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "LASER_SAFETY.TICKS_DETECTED")
            {
                _ActiveResponseText = capture.SensorParameters.LaserSafetyIRQTimerTicksDetected.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.CHANGE_COUNT")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputChangeCount.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.ENABLED")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputEnabled.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.MINIMUMX")
            {
                // The BIN_FILL.INPUTS IDs name the same generic parameter slots in two ways.
                // MINIMUMX and BOTTOM_CENTER_X both read BinFillInputParam1, MAXIMUMX and
                // BOTTOM_CENTER_Y both read Param2, and so on. Whichever name is sent, the raw
                // slot value comes back unchanged.
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam1.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.MAXIMUMX")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam2.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.MINIMUMY")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam3.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.MAXIMUMY")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam4.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.MAXIMUMZ")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam6.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.BOTTOM_CENTER_X")
            {
                // Second naming of the parameter slots: BOTTOM_CENTER_X, BOTTOM_CENTER_Y and
                // BOTTOM_CENTER_Z read Param1 to Param3, and LENGTH_X, WIDTH_Y and HEIGHT_Z read
                // Param4 to Param6.
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam1.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.BOTTOM_CENTER_Y")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam2.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.BOTTOM_CENTER_Z")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam3.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.LENGTH_X")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam4.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.WIDTH_Y")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam5.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.HEIGHT_Z")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputParam6.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.WARNING_FILL_PERCENT")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputWarningFillPercent.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.INPUTS.WARNING_PEAK_HEIGHT")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillInputWarningPeakHeight.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.STATUS")
            {
                // The BIN_FILL.RESULTS IDs each read one BinFillResult property directly. The two
                // warning IDs return the ToString of the WarningExceeded properties.
                _ActiveResponseText = capture.SensorParameters.BinFillResultStatus.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.UNEVENESS")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultUneveness.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.VOLUME")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultVolume.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.SURFACE_AREA")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultSurfaceArea.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.FILL_PERCENT")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultFillPercent.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.FILL_PERCENT2")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultFillPercent2.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.PEAK_HEIGHT")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultPeakHeight.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.ITEMS_COUNTED")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultItemsCounted.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.FILL_PERCENT_WARNING")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultFillPercentWarningExceeded.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.PEAK_HEIGHT_WARNING")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultPeakHeightWarningExceeded.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.PFM_FREQUENCY_1")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultDiscrete1PFMFrequencyHz.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "BIN_FILL.RESULTS.PFM_FREQUENCY_2")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultDiscrete2PFMFrequencyHz.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FLOW.RESULTS.VOLUME")
            {
                // The FLOW.RESULTS IDs add no data of their own; they read the same BinFillResult
                // properties as the matching BIN_FILL.RESULTS IDs. LOADING_PERCENT, for example,
                // returns BinFillResultFillPercent.
                _ActiveResponseText = capture.SensorParameters.BinFillResultVolume.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FLOW.RESULTS.SURFACE_AREA")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultSurfaceArea.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FLOW.RESULTS.LOADING_PERCENT")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultFillPercent.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FLOW.RESULTS.PEAK_HEIGHT")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultPeakHeight.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FLOW.RESULTS.LOADING_PERCENT_WARNING")
            {
                _ActiveResponseText = capture.SensorParameters.BinFillResultFillPercentWarningExceeded.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FLOW_RESULTS.PEAK_HEIGHT_WARNING")
            {
                // This key is matched exactly as written, with an underscore after FLOW, unlike
                // the dotted FLOW.RESULTS keys above it.
                _ActiveResponseText = capture.SensorParameters.BinFillResultPeakHeightWarningExceeded.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FOV_LEFT")
            {
                // The four FOV IDs return the field-of-view edges stored in SensorParameters as
                // plain ToString text.
                _ActiveResponseText = capture.SensorParameters.FOVLeft.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FOV_TOP")
            {
                _ActiveResponseText = capture.SensorParameters.FOVTop.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FOV_RIGHT")
            {
                _ActiveResponseText = capture.SensorParameters.FOVRight.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "FOV_BOTTOM")
            {
                _ActiveResponseText = capture.SensorParameters.FOVBottom.ToString();
                return COMMAND_SUCCESS;
            }
            else if (captureFieldID == "TEACHLOCATESTATUS")
            {
                _ActiveResponseText = capture.SensorParameters.TeachLocateDimStatus.ToString();
                return COMMAND_SUCCESS;
            }
            else
            {
                // This is the only capture-field path that reports an unknown ID. A caller can
                // tell it apart from the empty-buffer case by the return code alone.
                _ActiveResponseText = "Specified capture field not recognized";
                return ERROR_DUT_GET_CAPTURE_FIELD_NOT_RECOGNIZED;
            }
        }

        /// <summary>
        /// Returns one of five verify statistics as two-decimal text. The values are read from
        /// properties on the sensor itself, not from the capture. The capture null check is still
        /// the gate: without a capture, none of the statistics are returned.
        /// </summary>
        private int ParseGetVerifyField(TOFSensor sensor, string fieldID)
        {
            // Uses a verify-specific empty-buffer code, so a caller can tell which command family
            // failed even though the text is the same as the other methods'.
            if (sensor.LatestCapture == null)
            {
                _ActiveResponseText = "The image capture buffer is empty";
                return ERROR_DUT_VERIFY_CAPTURE_FIELD_IMAGE_BUFFER_EMPTY;
            }

            // Each if returns on a match, so these independent ifs behave like an else-if chain.
            // Matching is exact and case-sensitive.
            if ( fieldID == "INVALIDSPERCENTAGE")
            {
                // Formats to two decimals in the current culture, so 12.3456 becomes "12.35".
                _ActiveResponseText = String.Format("{0:F2}", sensor.InvalidsPercentage);
                return COMMAND_SUCCESS;
            }
            if ( fieldID == "INTERIORGOODPERCENTAGE")
            {
                _ActiveResponseText = String.Format("{0:F2}", sensor.InteriorGoodPercentage);
                return COMMAND_SUCCESS;
            }
            if (fieldID == "EXTERIORGOODPERCENTAGE")
            {
                _ActiveResponseText = String.Format("{0:F2}", sensor.ExteriorGoodPercentage);
                return COMMAND_SUCCESS;
            }
            if (fieldID == "LARGESTSLOPEDEGREES")
            {
                _ActiveResponseText = String.Format("{0:F2}", sensor.LargestSlopeAngleDegrees);
                return COMMAND_SUCCESS;
            }
            if (fieldID == "LARGESTSSTEPSIZE")
            {
                _ActiveResponseText = String.Format("{0:F2}", sensor.LargestStepSize);
                return COMMAND_SUCCESS;
            }

            // Reached only when none of the five IDs matched.
            _ActiveResponseText = "Specified verify capture field not recognized";
            return ERROR_DUT_VERIFY_CAPTURE_FIELD_NOT_RECOGNIZED;
        }

        /// <summary>
        /// Chooses between two focus measures and hands the work to ParseCommandDUTFOCUSGETVALUE.
        /// That call sets the response text and the return code itself. temporalDepth and
        /// roiAngleDegrees are passed through unchecked here, so any range check happens in the
        /// callee.
        /// </summary>
        private int ParseGetFocusField(TOFSensor sensor, string focusFieldID, int temporalDepth, int roiAngleDegrees)
        {
            // The empty-buffer check runs before the field ID is looked at, so an unknown focus ID
            // on an empty buffer returns the empty-buffer code.
            if (sensor.LatestCapture == null)
            {
                _ActiveResponseText = "The image capture buffer is empty";
                return ERROR_DUT_GET_FOCUS_FIELD_IMAGE_BUFFER_EMPTY;
            }

            // A C# string switch compares exactly and case-sensitively, like the == chains in the
            // other methods.
            switch (focusFieldID)
            {
                case("CONTRAST"):
                    // CONTRAST and MTF differ only in the second argument: false here and true for
                    // MTF. The final false is the same for both.
                    return ParseCommandDUTFOCUSGETVALUE(sensor, false, temporalDepth, roiAngleDegrees, false);
                case("MTF"):
                    return ParseCommandDUTFOCUSGETVALUE(sensor, true, temporalDepth, roiAngleDegrees, false);
                // The default branch is the only path in this method that writes
                // _ActiveResponseText directly.
                default:
                    _ActiveResponseText = "Specified focus field not recognized";
                    return ERROR_DUT_GET_FOCUS_FIELD_NOT_RECOGNIZED;
            }
        }

        /// <summary>
        /// Parses four integer arguments, computes datum values around a pixel of the latest
        /// capture, and returns one of six outputs picked by captureFieldID. The computation runs
        /// on every call, even though only one of the six values is returned.
        /// </summary>
        private int ParseGetDatumField(List<string> arguments, TOFSensor sensor, string captureFieldID)
        {
            // Each plane_ value starts at 0 because ComputeDatum receives them by ref, and C#
            // requires a ref argument to be definitely assigned before the call.
            TOFCapture capture = sensor.LatestCapture;
            int result = 0;
            double plane_a = 0;
            double plane_r = 0;
            double plane_x = 0;
            double plane_y = 0;
            double plane_z = 0;
            double plane_i = 0;
            Int32 calibrated = 0;
            Int32 pixelX = 0;
            Int32 pixelY = 0;
            Int32 datumSize = 0;

            // The capture is checked before any argument is parsed. With an empty buffer, bad
            // arguments are not reported.
            if (capture == null)
            {
                _ActiveResponseText = "The image capture buffer is empty";
                return ERROR_DUT_GET_DATUM_FIELD_IMAGE_BUFFER_EMPTY;
            }

            // The reset right before each extraction means the variable holds 0 unless
            // ExtractInt32ArgumentValue writes to it.
            calibrated = 0;
            // The assignment inside the condition keeps the extractor's own error code, and that
            // code is returned unchanged. The first bad argument stops the method, so later
            // arguments are not parsed. Calibrated is limited to the range 0 to 1 passed here.
            if ((result = ExtractInt32ArgumentValue(arguments, "Calibrated", false, 0, 1, ref calibrated)) != COMMAND_SUCCESS)
                return result;

            pixelX = 0;
            // PixelX, PixelY and DatumSize all pass the bounds 0 and 10000 to the extractor.
            if ((result = ExtractInt32ArgumentValue(arguments, "PixelX", false, 0, 10000, ref pixelX)) != COMMAND_SUCCESS)
                return result;

            pixelY = 0;
            if ((result = ExtractInt32ArgumentValue(arguments, "PixelY", false, 0, 10000, ref pixelY)) != COMMAND_SUCCESS)
                return result;

            datumSize = 0;
            if ((result = ExtractInt32ArgumentValue(arguments, "DatumSize", false, 0, 10000, ref datumSize)) != COMMAND_SUCCESS)
                return result;

            // The datum is computed only after all four arguments have parsed. calibrated == 1
            // converts the 0 or 1 argument into the bool that ComputeDatum takes. The literal 3
            // and the two false flags are passed as they stand. A false result stops the method
            // before any field is selected.
            if (capture.ComputeDatum(pixelX, pixelY, datumSize, 3, false, false, (calibrated == 1), ref plane_a, ref plane_r, ref plane_x, ref plane_y, ref plane_z, ref plane_i) == false)
            {
                // The message names VERIFY.DATUM even though this method serves a get command.
                // Callers should check the return code, not the text.
                _ActiveResponseText = "VERIFY.DATUM: computation failed";
                return ERROR_DUT_GET_DATUM_FIELD_COMPUTE_FAILED;
            }

            // The field is chosen only after a successful computation. A failing computation
            // therefore reports the compute error even when captureFieldID is also unknown.
            if (captureFieldID == "A")
            {
                // The datum values use three decimals, so 1.23456 becomes "1.235", with the
                // current culture's decimal separator.
                _ActiveResponseText = String.Format("{0:F3}", plane_a);
                return COMMAND_SUCCESS;
            }
            if (captureFieldID == "R")
            {
                _ActiveResponseText = String.Format("{0:F3}", plane_r);
                return COMMAND_SUCCESS;
            }
            if (captureFieldID == "X")
            {
                _ActiveResponseText = String.Format("{0:F3}", plane_x);
                return COMMAND_SUCCESS;
            }
            if (captureFieldID == "Y")
            {
                _ActiveResponseText = String.Format("{0:F3}", plane_y);
                return COMMAND_SUCCESS;
            }
            if (captureFieldID == "Z")
            {
                _ActiveResponseText = String.Format("{0:F3}", plane_z);
                return COMMAND_SUCCESS;
            }
            if (captureFieldID == "I")
            {
                // Convert.ToInt32 on a double rounds to the nearest integer and resolves halves to
                // the even neighbour: 2.5 gives "2" and 3.5 gives "4". A value outside the Int32
                // range throws OverflowException instead of returning an error code.
                _ActiveResponseText = Convert.ToInt32(plane_i).ToString();
                return COMMAND_SUCCESS;
            }

            // Reached after a successful computation when captureFieldID is none of A, R, X, Y, Z
            // or I.
            _ActiveResponseText = "Specified datum field not recognized";
            return ERROR_DUT_GET_DATUM_FIELD_NOT_RECOGNIZED;
        }

        /// <summary>
        /// Builds a profile of values sampled along a line between two pixels of the latest capture
        /// and returns them as comma-separated text. It uses the class-level _LineProfile object,
        /// so the profile left there after this call is the one from the most recent request.
        /// </summary>
        private int ParseGetLineField(List<string> arguments, TOFSensor sensor, string lineFieldID)
        {
            TOFCapture capture = sensor.LatestCapture;
            // lineStart.X and similar members are passed by ref below. C# allows ref only on
            // fields, not properties, so X and Y here are fields.
            Integer2DPoint lineStart = new Integer2DPoint();
            Integer2DPoint lineEnd = new Integer2DPoint();
            int calibrated = 0;

            if (capture == null)
            {
                _ActiveResponseText = "The image capture buffer is empty";
                return ERROR_DUT_GET_LINE_FIELD_IMAGE_BUFFER_EMPTY;
            }

            calibrated = 0;
            // Unlike the datum method, the extractor's return code is thrown away. Each bad
            // argument maps to its own ERROR_DUT_GET_LINE_FIELD code instead, so a caller can tell
            // which argument failed from the return value alone.
            if ((ExtractInt32ArgumentValue(arguments, "Calibrated", false, 0, 1, ref calibrated)) != COMMAND_SUCCESS)
                return ERROR_DUT_GET_LINE_FIELD_ARGUMENT_CALIBRATED_INVALID;


            lineStart.X = 0;
            // Both coordinates of both endpoints pass the bounds 0 and 10000. They are parsed in
            // the order StartX, StartY, EndX, EndY, and the first failure returns.
            if ((ExtractInt32ArgumentValue(arguments, "StartX", false, 0, 10000, ref lineStart.X)) != COMMAND_SUCCESS)
                return ERROR_DUT_GET_LINE_FIELD_ARGUMENT_START_X_INVALID;

            lineStart.Y = 0;
            if ((ExtractInt32ArgumentValue(arguments, "StartY", false, 0, 10000, ref lineStart.Y)) != COMMAND_SUCCESS)
                return ERROR_DUT_GET_LINE_FIELD_ARGUMENT_START_Y_INVALID;

            lineEnd.X = 0;
            if ((ExtractInt32ArgumentValue(arguments, "EndX", false, 0, 10000, ref lineEnd.X)) != COMMAND_SUCCESS)
                return ERROR_DUT_GET_LINE_FIELD_ARGUMENT_END_X_INVALID;

            lineEnd.Y = 0;
            if ((ExtractInt32ArgumentValue(arguments, "EndY", false, 0, 10000, ref lineEnd.Y)) != COMMAND_SUCCESS)
                return ERROR_DUT_GET_LINE_FIELD_ARGUMENT_END_Y_INVALID;

            // Initialize must come before ComputeProfile, which samples along the line set here.
            // This call happens before the field ID is checked, so even an unknown field ID resets
            // the shared profile's endpoints.
            _LineProfile.Initialize(lineStart, lineEnd);

            // The field ID only chooses which value type is sampled: amplitude for A, radial
            // distance for R, Z coordinate for Z. All other arguments to ComputeProfile are the
            // same in all three branches and are passed as they stand.
            if (lineFieldID == "A")
            {
                if (_LineProfile.ComputeProfile(capture, ValueSelectionType.AMPLITUDE, (calibrated == 1), false, false, 0, 1) == false)
                {
                    _ActiveResponseText = "GET LINE.A: computation failed";
                    return ERROR_DUT_GET_LINE_FIELD_COMPUTE_A_FAILED;
                }
            }
            else if (lineFieldID == "R")
            {
                if (_LineProfile.ComputeProfile(capture, ValueSelectionType.DISTANCE_RADIAL, (calibrated == 1), false, false, 0, 1) == false)
                {
                    _ActiveResponseText = "GET LINE.R: computation failed";
                    return ERROR_DUT_GET_LINE_FIELD_COMPUTE_R_FAILED;
                }
            }
            else if (lineFieldID == "Z")
            {
                if (_LineProfile.ComputeProfile(capture, ValueSelectionType.POINT_Z, (calibrated == 1), false, false, 0, 1) == false)
                {
                    _ActiveResponseText = "GET LINE.Z: computation failed";
                    return ERROR_DUT_GET_LINE_FIELD_COMPUTE_Z_FAILED;
                }
            }
            else
            {
                // Unknown line fields are reported after parsing and initialization, so bad
                // arguments are reported first.
                _ActiveResponseText = "Specified line field not recognized";
                return ERROR_DUT_GET_LINE_FIELD_COMPUTE_VALUE_NOT_RECOGNIZED;
            }

            // Cleared before joining, because the Length check below uses this text to decide when
            // a separator is needed.
            _ActiveResponseText = "";
            for (int i = 0; i < _LineProfile.TotalPoints; i++)
            {
                // A comma is added before every value except the first. For values 10, 12 and 15
                // the result is "10,12,15" with no trailing comma. With TotalPoints at 0 the reply
                // is an empty string, still with COMMAND_SUCCESS.
                if (_ActiveResponseText.Length > 0)
                {
                    _ActiveResponseText += ",";
                }
                // Each value uses plain ToString, so its formatting follows the value's type and
                // the current culture.
                _ActiveResponseText += _LineProfile.Values[i].ToString();
            }
            // Success is returned only after the full profile text has been built.
            return COMMAND_SUCCESS;
        }
        #endregion PRIVATE_METHODS
    }
}

using MathWorks.MATLAB.NET.Arrays;
using System;

using System.Collections.Generic;

using System.Diagnostics;

using System.IO;
using System.Threading;
using System.Xml;

using System.Windows.Threading;

using System.Windows;

namespace TOF3DLibrary {
	// *****************************************************************************
	// TOF3DInterface class implementation
	// *****************************************************************************
	public partial class TOF3DInterface {

// ********************************
// PRIVATE MEMBERS
// ********************************

#region PRIVATE MEMBERS

		// ********************************************************
		// Parse Command: DUT GET
		// ********************************************************
		// Function Summary: Parses command "DUT GET {Field}".  Assumes already connected to sensor.  
		// Interface commands: 
		/*  1. GET <Field> 
		 *  2. GET <Parent> <Field> 
		 *  3. GET <Parent> <ChildA> <Field>
		 *  4. GET DATUM.Lxy.EyBx.AyBx.INTx:{Field}:Arg1
		 *  5. GET FOCUS.Contrast[:ROIRadius:Temporal]
		 *  4. GET LINE.intX.EyBx.AyBx.PyBx:{Field}:{Line#}
		 *  5. GET CAPTURE.{Field}
		 */
		// Param: sensor - sensor pointer to operate on.
		// Returns: int: error code
		//			string: validation results string for this command only

		private int ParseCommandDUTGET(List<string> arguments, TOFSensor sensor)
		{
			// Arguments 0 and 1 are taken by the command words, so at least one field argument is
			// required.
			if (arguments.Count < 3) {
				_ActiveResponseText = "GET: invalid argument count";
				return ERROR_DUT_GET_ARGUMENT_COUNT_INVALID_LOW;
			}
			if (!sensor.IsConnected) {
				_ActiveResponseText = "GET: must be connected to us this command";
				return ERROR_SENSOR_CONNECTION_REQUIRED;
			}
			// Three arguments means one field name; dotted prefixes are checked in order and
			// anything not matched is sent as a raw GET.
			if (arguments.Count == 3) { //3 Argument case - no ":"
				string fieldName = arguments[2].ToUpper();
				// Length greater than 8 makes sure a field name follows "CAPTURE."; a bare
				// "CAPTURE." goes to the raw GET.
				if (fieldName.StartsWith("CAPTURE.") && fieldName.Length > 8) { //IS ACCESSING ACTIVE CAPTURE FIELD - ARGUMENT 1
					// Format is CAPTURE.{Field name}
					// Command the device to get the selected field name from the device
					// Retrieve the response and store in ActiveResponse
					string commandToSend = fieldName.Remove(0, 8);
					return ParseGetCaptureField(sensor, commandToSend);
				}
				//IS ACCESSING SURFACE
				if (fieldName.StartsWith("SURFACE.") && fieldName.Length > 8) {
					// Format is SURFACE.{Field}
					// Command the device to get the selected field name from the device
					// Retrieve the response and store in ActiveResponse
					string verifyCommandToSend = fieldName.Remove(0, 8);
					return ParseGetVerifyField(sensor, verifyCommandToSend);
				}
				//IS ACCESSING FOCUS CONTRAST
				if (fieldName == "FOCUS.CONTRAST") {
					//Discover Focus Contrast - Validate
					string commandToSend = "CONTRAST";
					return ParseGetFocusField(sensor, commandToSend, 1, 0);
					//End Discover Focus Contrast
				}
				// Boresight values come from the last computation held on the sensor object, not
				// from the device.
				if (fieldName == "BORESIGHT.DATAVALID") {
					_ActiveResponseText = (sensor.BoresightDataValid ? "1" : "0");
					return COMMAND_SUCCESS;
				}
				if (fieldName == "BORESIGHT.CENTERX") {
					// Each boresight value is reported only while the data-valid flag is set; each
					// field has its own not-computed error code.
					if (sensor.BoresightDataValid) {
						_ActiveResponseText = Convert.ToString(sensor.BoresightCenterX);
						return COMMAND_SUCCESS;
					}
					else {
						_ActiveResponseText = "BORESIGHT result not available (either not computed or computation failed)";
						return ERROR_DUT_BORESIGHT_GET_CENTER_X_NOT_COMPUTED;
					}
				}
				if (fieldName == "BORESIGHT.CENTERY") {
					if (sensor.BoresightDataValid) {
						_ActiveResponseText = Convert.ToString(sensor.BoresightCenterY);
						return COMMAND_SUCCESS;
					}
					else {
						_ActiveResponseText = "BORESIGHT result not available (either not computed or computation failed)";
						return ERROR_DUT_BORESIGHT_GET_CENTER_Y_NOT_COMPUTED;
					}
				}

				if (fieldName == "BORESIGHT.DX") {
					if (sensor.BoresightDataValid) {
						_ActiveResponseText = Convert.ToString(sensor.BoresightDX);
						return COMMAND_SUCCESS;
					}
					else {
						_ActiveResponseText = "BORESIGHT result not available (either not computed or computation failed)";
						return ERROR_DUT_BORESIGHT_GET_DX_NOT_COMPUTED;
					}
				}
				if (fieldName == "BORESIGHT.DY") {
					if (sensor.BoresightDataValid) {
						_ActiveResponseText = Convert.ToString(sensor.BoresightDY);
						return COMMAND_SUCCESS;
					}
					else {
						_ActiveResponseText = "BORESIGHT result not available (either not computed or computation failed)";
						return ERROR_DUT_BORESIGHT_GET_DY_NOT_COMPUTED;
					}
				}
				if (fieldName == "BORESIGHT.ANGLE1") {
					if (sensor.BoresightDataValid) {
						_ActiveResponseText = Convert.ToString(sensor.BoresightAngle1Degrees);
						return COMMAND_SUCCESS;
					}
					else {
						_ActiveResponseText = "BORESIGHT result not available (either not computed or computation failed)";
						return ERROR_DUT_BORESIGHT_GET_ANGLE_1_NOT_COMPUTED;
					}
				}
				if (fieldName == "BORESIGHT.ANGLE2") {
					if (sensor.BoresightDataValid) {
						_ActiveResponseText = Convert.ToString(sensor.BoresightAngle2Degrees);
						return COMMAND_SUCCESS;
					}
					else {
						_ActiveResponseText = "BORESIGHT result not available (either not computed or computation failed)";
						return ERROR_DUT_BORESIGHT_GET_ANGLE_2_NOT_COMPUTED;
					}
				}
				if (fieldName == "BORESIGHT.WIDTH") {
					if (sensor.BoresightDataValid) {
						_ActiveResponseText = Convert.ToString(sensor.BoresightWidth);
						return COMMAND_SUCCESS;
					}
					else {
						_ActiveResponseText = "BORESIGHT result not available (either not computed or computation failed)";
						return ERROR_DUT_BORESIGHT_GET_WIDTH_NOT_COMPUTED;
					}
				}

				if (fieldName == "BORESIGHT.HEIGHT") 
				{
					if (sensor.BoresightDataValid) {
						_ActiveResponseText = Convert.ToString(sensor.BoresightHeight);
						return COMMAND_SUCCESS;
					}
					else {
						_ActiveResponseText = "BORESIGHT result not available (either not computed or computation failed)";
						return ERROR_DUT_BORESIGHT_GET_HEIGHT_NOT_COMPUTED;
					}
				}

				string commandToSend_3arg = "GET " + arguments[2]; //"GET" {Parameter Name}
				//Single argument - general purpose 
				// Command the device to get the selected field name from the device
				// Retrieve the response and store in ActiveResponse
				if (!sensor.CommandPort.ExecuteRawCommand(commandToSend_3arg, out _ActiveResponseText) && _ActiveResponseText.ToUpper() != "TARGET OBJECT NOT FOUND\r\n") {
					//If we lost connection, report that.  Else - we failed to send the command.
					if (!sensor.IsConnected) {
						_ActiveResponseText = "GET: must be connected to us this command";
						return ERROR_SENSOR_CONNECTION_LOST;
					}
					else {
						return ERROR_SENSOR_SET_FAILED;
					}
				} //ERROR CHECK COMMAND PORT RECEIVE

				//Got a successful response from the command port, trim CRLF from end of result
				_ActiveResponseText = _ActiveResponseText.TrimEnd(new char[] { '\r', '\n' });
				// The command port fails an unknown name with this reply, which is let through above
				// to be mapped to a not-found error here.
				if (_ActiveResponseText.ToUpper() == "TARGET OBJECT NOT FOUND")
				{
					return ERROR_SENSOR_GET_PARAMETER_NOT_FOUND;
				}
				//return with success
				return COMMAND_SUCCESS;
			} //END 3 ARG CASE
			// Four arguments means the field had one ":" part, e.g. FOCUS.CONTRAST:Temporal.
			if (arguments.Count == 4) //Four Argument Case: 2 ":"
			{
				string type4 = arguments[2].ToUpper();
				if (type4 == "CAPTURE") //CAPTURE:{Field}
				{
					string tofPropertyString = arguments[3].ToUpper();
					return ParseGetCaptureField(sensor, tofPropertyString);
				}
				if (type4 == "FOCUS.CONTRAST") //FOCUS.CONTRAST:TEMPORAL
				{
					string commandToSend = "CONTRAST";
					int Temporal = 1;
					// Temporal must be 2..10 when given; the default of 1 is used by the
					// three-argument form.
					if (ExtractInt32ArgumentValue(arguments, "Temporal", false, 2, 10, ref Temporal) != COMMAND_SUCCESS)
					{
						return ERROR_DUT_GET_ARGUMENT_FOCUS_CONTRAST_TEMPORAL_INVALID;
					}
					return ParseGetFocusField(sensor, commandToSend, Temporal, 0);
				}
				if (type4 == "FOCUS.MTF") //FOCUS.MTF:ROI_ANGLE
				{
					string commandToSend = "MTF";
					int ROIAngle = 1;
					// The ROI angle must lie in -360..360 degrees.
					if (ExtractInt32ArgumentValue(arguments, "ROIAngle", false, -360, 360, ref ROIAngle) != COMMAND_SUCCESS)
					{
						return ERROR_DUT_GET_ARGUMENT_FOCUS_ROI_ANGLE_INVALID;
					}
					return ParseGetFocusField(sensor, commandToSend, 1, ROIAngle);
				}
				//Single argument - general purpose     
				string commandToSend_4arg = "GET " + arguments[2] + " " + arguments[3]; //"GET" {Parameter Name} {Field Name}
				// Command the device to get the selected field name from the device
				// Retrieve the response and store in ActiveResponse
				if (!sensor.CommandPort.ExecuteRawCommand(commandToSend_4arg, out _ActiveResponseText) && _ActiveResponseText.ToUpper() != "TARGET OBJECT NOT FOUND\r\n") {
					//If we lost connection, report that.  Else - we failed to send the command.
					if (!sensor.IsConnected) {
						_ActiveResponseText = "GET: must be connected to us this command";
						return ERROR_SENSOR_CONNECTION_LOST;
					}
					else {
						return ERROR_SENSOR_SET_FAILED;
					}
				} //ERROR CHECK COMMAND PORT RECEIVE

				//Got a successful response from the command port, trim CRLF from end of result
				_ActiveResponseText = _ActiveResponseText.TrimEnd(new char[] { '\r', '\n' });
				if (_ActiveResponseText.ToUpper() == "TARGET OBJECT NOT FOUND") {
					return ERROR_SENSOR_GET_PARAMETER_NOT_FOUND;
				}
				//return with success
				return COMMAND_SUCCESS;
			} //END 4 ARG CASE
			// Five arguments is accepted only for FOCUS.MTF with both Temporal and ROIAngle.
			if (arguments.Count == 5)
			{
				if (arguments[2].ToUpper() == "FOCUS.MTF")   //FOCUS.MTF:TEMPORAL:ROI_ANGLE
				{
					string commandToSend = "MTF";
					int temporal = 1;
					int ROIAngle = 1;
					if (ExtractInt32ArgumentValue(arguments, "Temporal", false, 2, 10, ref temporal) != COMMAND_SUCCESS)
					{
						return ERROR_DUT_GET_ARGUMENT_FOCUS_CONTRAST_TEMPORAL_INVALID;
					}
					if (ExtractInt32ArgumentValue(arguments, "ROIAngle", false, -360, 360, ref ROIAngle) != COMMAND_SUCCESS)
					{
						return ERROR_DUT_GET_ARGUMENT_FOCUS_ROI_ANGLE_INVALID;
					}
					return ParseGetFocusField(sensor, commandToSend, temporal, ROIAngle);
				}
				_ActiveResponseText = "DUT GET command subfield not supported";
				return ERROR_DUT_GET_SUBFIELD_INVALID;
			}
			{
				// Seven arguments is accepted only for DATUM fields and eight only for LINE
				// fields; every other count ends with the argument-count error.
				if (arguments.Count == 7)
				{ //count is 7 - only support two styles
					string type7 = "";
					type7 = arguments[2].ToUpper();
					if (type7.StartsWith("DATUM.") && type7.Length > 6)
					{
						string subField = type7.Remove(0, 6);
						return ParseGetDatumField(arguments, sensor, subField);
					}
				}
				else
					if (arguments.Count == 8)
					{ //count is 8 - only support one style
						string type8 = "";
						type8 = arguments[2].ToUpper();
						if (type8.StartsWith("LINE.") && type8.Length > 5)
						{
							string subField = type8.Remove(0, 5);
							return ParseGetLineField(arguments, sensor, subField);
						}
					}
				_ActiveResponseText = "GET: invalid argument count";
				return ERROR_DUT_GET_ARGUMENT_COUNT_INVALID;
			}
		}//END ParseCommandDUTGET



		// ********************************************************
		// Parse Command: DUT VERIFY {FIELD} {COMPARISON}
		// ********************************************************
		// Function Summary: Executes command to verify field begind to a comparison value and succeeds or fails based on result
		// Interface commands: 
		/*  1. VERIFY <Field> <Value>
	     *  2. VERIFY <Field> Range:xx,yy
	     *  3. VERIFY <Parent> <Field> <Value>
	     *  4. VERIFY <Parent> <Field> Range:xx,yy
	     *  5. VERIFY DATUM.{DatumField} <Number> [Optional Range:xx,yy]
	     *  6. VERIFY LINE.{LineField} <Number> [Optional Range:xx,yy]
	     *  7. VERIFY CAPTURE.{Field}:<Value>
	     *  8. VERIFY CAPTURE.{Field}:<Range:xx,yy]
	     */
		// Param: sensor - sensor pointer to operate on.
		// Returns: int: error code
		//			string result: validation results string for this command only
		private int ParseCommandDUTVERIFY(List<string> arguments, TOFSensor sensor) {
			int retVal = 0;
			bool IsRange = false;
			string argRangeLow = "";
			string argRangeHigh = "";
			double rangeLow = 0.0;
			double rangeHigh = 0.0;
			double receivedNum = 0.0;
			if (arguments.Count < 4)
			{
				_ActiveResponseText = "VERIFY: invalid argument count";
				return ERROR_DUT_VERIFY_ARGUMENT_COUNT_INVALID;
			}

			// The range is parsed before the connection check, so a malformed range is reported
			// even when the sensor is disconnected.
			if (LookupArgumentValue(arguments, "Range",0).Length > 0)
			{//RANGE CHECK
				retVal = ExtractRangeArgumentValue(arguments, "Range", ref rangeLow, ref rangeHigh, ref argRangeLow, ref argRangeHigh);
				if (retVal != COMMAND_SUCCESS)
				{
					return ERROR_DUT_VERIFY_ARGUMENT_RANGE_INVALID;
				}
				IsRange = true;
			} //END RANGE CHECK

			if (!sensor.IsConnected) {
				_ActiveResponseText = "VERIFY: must be connected to us this command";
				return ERROR_SENSOR_CONNECTION_REQUIRED;
			}

			//Now need to get the tof setting
			string type = arguments[2].ToUpper();

			if (type.StartsWith("CAPTURE.") && type.Length > 8)
			{ //IS ACCESSING ACTIVE CAPTURE FIELD - ARGUMENT 1
				// Format is CAPTURE.{Field name}
				// Command the device to get the selected field name from the device
				// Retrieve the response and store in ActiveResponse
				string commandToSend = arguments[2].Remove(0, 8);
				retVal = ParseGetCaptureField(sensor, commandToSend);
				if(retVal != COMMAND_SUCCESS)
				{
					return retVal; //Pass already set error message and code through
				}
				//Leg got result back, now compare
				if (IsRange == true)
				{ //Range compare
					// A non-numeric reply throws here instead of returning an error code; range
					// checks are inclusive, so a value equal to either bound passes.
					receivedNum = Convert.ToDouble(_ActiveResponseText);
					if (receivedNum < rangeLow)
					{
						_ActiveResponseText = "VERIFY: Value out of range low " + "{Expected: " + argRangeLow + " ... " + argRangeHigh + ", Received: " + _ActiveResponseText + "}";
						return ERROR_DUT_VERIFY_CAPTURE_FIELD_FAILED_LOW;
					}
					if (receivedNum > rangeHigh)
					{
						_ActiveResponseText = "VERIFY: Value out of range high " + "{Expected: " + argRangeLow + " ... " + argRangeHigh + ", Received: " + _ActiveResponseText + "}";
						return ERROR_DUT_VERIFY_CAPTURE_FIELD_FAILED_HIGH;
					}
					_ActiveResponseText = "OK";
					return COMMAND_SUCCESS;
				}
				// Without a range the fourth argument is the expected value, compared without
				// case.
				if (_ActiveResponseText.ToUpper() == arguments[3].ToUpper())
				{ //Case insensitve string compare - exact value match
					_ActiveResponseText = "OK";
					return COMMAND_SUCCESS;
				}
				_ActiveResponseText = "VERIFY: Exact value match failed " + "{Expected: " + arguments[3].ToUpper() + ",Received: " + _ActiveResponseText.ToUpper() + "}";
				return ERROR_DUT_VERIFY_CAPTURE_FIELD_FAILED_EXACT;
			}

			if (type.StartsWith("DATUM.") && type.Length > 6)
			{ //DATUM command
				//Range is required because we do not know how many datum to expect
				string subField = arguments[2].Remove(0, 6); //Strip off "DATUM."
				// The datum is fetched before checking for a range, so a missing range is reported
				// only after a successful read.
				retVal = ParseGetDatumField(arguments, sensor, subField);
				if (retVal !=COMMAND_SUCCESS)
				{
					return retVal; //Pass already set error message and code through
				}

				// Datum values are only checked against a range; an exact value is not accepted.
				if (IsRange == false)
				{ //Range required
					_ActiveResponseText = "DUTVERIFY DATUM.*: requires a range parameter";
					return ERROR_DUT_VERIFY_DATUM_ARGUMENT_RANGE_MISSING;
				}
				//Normal default compare
				receivedNum = Convert.ToDouble(_ActiveResponseText);
				if (receivedNum < rangeLow)
				{
					_ActiveResponseText = "VERIFY: Value out of range low " + "{Expected: " + argRangeLow + " ... " + argRangeHigh + ", Received: " + _ActiveResponseText + "}";
					return ERROR_DUT_VERIFY_DATUM_FAILED_LOW;
				}
				if (receivedNum > rangeHigh)
				{
					_ActiveResponseText = "VERIFY: Value out of range high " + "{Expected: " + argRangeLow + " ... " + argRangeHigh + ", Received: " + _ActiveResponseText + "}";
					return ERROR_DUT_VERIFY_DATUM_FAILED_HIGH;
				}
				_ActiveResponseText = "OK";
				return COMMAND_SUCCESS;
			}

			//Next, validate Surface measurements
			if (type == "SURFACE")
			{
				return ParseCommandDUTVERIFYSURFACE(arguments, sensor);
			}
			//General Command Case
			string commandToSend_3arg = "GET " + arguments[2] + (arguments.Count > 4 ? " " + arguments[3] : ""); //"GET" {Parameter Name} [{Field Name}]
			string expectedValue = arguments[arguments.Count > 4 ? 4 : 3];
			//Single argument - general purpose 
			// Command the device to get the selected field name from the device
			// Retrieve the response and store in ActiveResponse
			if (!sensor.CommandPort.ExecuteRawCommand(commandToSend_3arg, out _ActiveResponseText)) {
				// Unlike GET, a lost connection is not told apart here and no response text is
				// set.
				return ERROR_SENSOR_GET_FAILED;
			}
			//ERROR CHECK COMMAND PORT RECEIVE

			//Got a successful response from the command port, trim CRLF from end of result
			_ActiveResponseText = _ActiveResponseText.TrimEnd(new char[] { '\r', '\n' });

			//final verified compare of response - depends on type of expected response
			if (IsRange == true)
			{ //Range compare
				receivedNum = Convert.ToDouble(_ActiveResponseText);
				if (receivedNum < rangeLow)
				{
					_ActiveResponseText = "VERIFY: Value out of range low " + "{Expected: " + argRangeLow + " ... " + argRangeHigh + ", Received: " + _ActiveResponseText + "}";
					return ERROR_DUT_VERIFY_SURFACE_FAILED_LOW;
				}
				if (receivedNum > rangeHigh)
				{
					_ActiveResponseText = "VERIFY: Value out of range high " + "{Expected: " + argRangeLow + " ... " + argRangeHigh + ", Received: " + _ActiveResponseText + "}";
					return ERROR_DUT_VERIFY_SURFACE_FAILED_HIGH;
				}
				_ActiveResponseText = "OK";
				return COMMAND_SUCCESS;
			}
			// General fields fall back to a case-insensitive exact match on the expected value argument.
			if (_ActiveResponseText.ToUpper() == expectedValue.ToUpper())
			{ //Case insensitve string compare - exact value match
				_ActiveResponseText = "OK";
				return COMMAND_SUCCESS;
			}
			_ActiveResponseText = "VERIFY: Exact value match failed " + "{Expected: " + expectedValue.ToUpper() + ",Received: " + _ActiveResponseText.ToUpper() + "}";
			return ERROR_DUT_VERIFY_SURFACE_FAILED_EXACT;
		} //END ParseCommandDUTVERIFY

		// ********************************************************
		// Parse Command: DUT DATALOG VALUE file [capture Field]
		// ********************************************************
		// Function Summary: Gets the specified value from the sensor and appends it to the open data log
		// Interface commands: 
		/*  1. DUT DATALOG VALUE <File>
	     *  2. DUT DATALOG VALUE <File> <Capture Filed>
	     */
		// Param: sensor - sensor pointer to operate on.
		// Returns: int: error code
		//			string result: validation results string for this command only
		private int ParseCommandDUTDATALOGVALUE(List<string> arguments, TOFSensor sensor) {

			int retVal = 0;
			char[] trim = { '\r', '\n' };
			if (arguments.Count < 3)
			{
				_ActiveResponseText = "VERIFY: invalid argument count";
				return ERROR_DUT_DATALOGGER_VALUE_ARGUMENT_COUNT_INVALID;
			}
			if (!sensor.IsConnected)
			{
				_ActiveResponseText= "DUT DATALOG: must be connected to us this command";
				return ERROR_SENSOR_CONNECTION_REQUIRED;
			}
			// The data log must be opened by an earlier command; this method only appends to it.
			if (_DataFileWriter == null)
			{
				_ActiveResponseText = "DUT DATALOG: data log must be open";
				return ERROR_DUT_DATALOGGER_VALUE_FILE_NOT_OPEN;
			}

			string dataText = "";

			string type = arguments[2].ToUpper();

			if (type.StartsWith("CAPTURE.") && type.Length > 8)
			{ 
				//IS ACCESSING ACTIVE CAPTURE FIELD - ARGUMENT 1
				// Format is CAPTURE.{Field name}
				// Command the device to get the selected field name from the device
				// Retrieve the response and store in ActiveResponse
				dataText = arguments[2].Remove(0, 8);
				retVal = ParseGetCaptureField(sensor, dataText);
				if (retVal !=COMMAND_SUCCESS )
				{
					return retVal; //Pass on already set error code
				}
				//Leg got result back, now write to file
				dataText = _ActiveResponseText.TrimEnd(trim);
				// Every logged value is followed by a comma, so values from one run form one
				// comma-separated line until something else ends it.
				_DataFileWriter.Write(dataText + ","); //Just get - no verification needed
				//Overall validation report to indicate success or failure
				_ActiveResponseText = "OK";
				return COMMAND_SUCCESS;

			}
			//Get command was with an identity
			if (!sensor.CommandPort.ExecuteRawCommand("GET " + arguments[2], out _ActiveResponseText)) {
				if (!sensor.IsConnected)
				{
					_ActiveResponseText = "DUT DATALOG: connection lost getting specified value";
					return ERROR_SENSOR_CONNECTION_LOST;
				}
				return ERROR_SENSOR_GET_FAILED;
			} //ERROR CHECK COMMAND PORT RECEIVE

			//Leg got result back, now write to file
			dataText = _ActiveResponseText.TrimEnd(trim);
			_DataFileWriter.Write(dataText + ","); //Just get - no verification needed

			//Overall validation report to indicate success or failure
			_ActiveResponseText = "OK";

			return COMMAND_SUCCESS;
		}//END ParseCommandDUTDATALOGVALUE

		// ********************************************************
		// Parse Command: DUT GENLUTS
		// ********************************************************
		// Function Summary
		// Interface commands: 
		/*  1. DUT GENLUTS [Executable:xxxyyy.exe,
					Generation:<Gen2/Gen3>,
					Wait:(0/1),
					[FilePrefix:capx]
					]
	     */
		// Param: sensor - sensor pointer to operate on.
		// Returns: int: COMMAND_SUCCESS or error code
		//			string result: validation results string for this command only
		private int GENLUTSViaExecutable(List<string> arguments, TOFSensor sensor) {
			string prefix = "";
			string executablefilespec = "";
			string arguments2 = "";
			string generation = "";
			int wait = 0;
			executablefilespec = "";
			if (ExtractStringArgumentValue(arguments, "Executable", false, ref executablefilespec) != COMMAND_SUCCESS) {
				return ERROR_MATLAB_GENLUTS_PROCESS_ARGUMENT_EXECUTABLE_INVALID;
			}

			//Verify the file specified (in full path or relative path second) exists
			if (!File.Exists(executablefilespec)) {
				_ActiveResponseText = "GENLUTS: Specified file does not exist (" + executablefilespec + ")";
				return ERROR_MATLAB_GENLUTS_PROCESS_EXECUTABLE_FILE_NOT_FOUND;
			}
			//Required
			bool required = false;
			generation = "";
			if (ExtractStringArgumentValue(arguments, "Generation", required, ref generation) != COMMAND_SUCCESS) {
				return ERROR_MATLAB_GENLUTS_PROCESS_GENERATION_MISSING;
			}
			if (generation.ToUpper() != "GEN2" && generation.ToUpper() != "GEN3") {
				return ERROR_MATLAB_GENLUTS_PROCESS_GENERATION_INVALID;
			}

			//Optional
			required = true;
			wait = 0;
			if (ExtractInt32ArgumentValue(arguments, "Wait", required, 0, 1, ref wait) != COMMAND_SUCCESS) {
				return ERROR_MATLAB_GENLUTS_PROCESS_ARGUMENT_WAIT_INVALID;
			}
			//Optional
			prefix = "";
			if (ExtractStringArgumentValue(arguments, "FilePrefix", required, ref prefix) != COMMAND_SUCCESS) {
				return ERROR_MATLAB_GENLUTS_ARGUMENT_FILE_PREFIX_INVALID;
			}

			// With no FilePrefix given, the DeviceUniqueID of the latest capture is used, which
			// needs a live connection and at least one capture.
			if (prefix.Length <= 0) {
				//Optional and not specified - get SN from last Capture
				if (!sensor.IsConnected) {
					_ActiveResponseText = "GENLUTS: must be connected to us this command";
					return ERROR_SENSOR_CONNECTION_REQUIRED;
				}

				TOFCapture acap = sensor.LatestCapture;
				if (acap == null) {
					_ActiveResponseText = "GENLUTS: no data captures available";
					return ERROR_MATLAB_GENLUTS_CAPTURE_POOL_EMPTY;
				}
				//Capture available - use sensor Serial number text as prefix
				prefix = acap.SensorParameters.DeviceUniqueID;
			}
			// Double quotes are removed from the prefix and it is wrapped in quotes, so a prefix
			// with spaces stays one argument and cannot split the command line.
			arguments2 = "\"" + prefix.ToUpper().Replace("\"", "") + "\""; //quoted so it stays one argument
			arguments2 += " ";
			// The working path is passed twice, as the output folder and as the calibration
			// folder, each quoted to survive embedded spaces.
			arguments2 = arguments2 + "\"" + _WorkingPath + "\""; //put in double quotes to keep in one computer argument (handles imbedded spaces)
			arguments2 += " ";
			arguments2 = arguments2 + "\"" + _WorkingPath + "\"";
			arguments2 += " ";
			// The generation is passed last, unquoted, in the case the caller gave; only its
			// upper-case form was checked against GEN2 and GEN3.
			arguments2 += generation;
			//Run process and waitforexit until done (or not)
			using (Process myProcess = new Process()) {
				var info = new ProcessStartInfo(executablefilespec);
				info.Arguments = arguments2;
				info.RedirectStandardOutput = false;
				info.RedirectStandardError = false;
				info.UseShellExecute = false;
				info.CreateNoWindow = true;

				myProcess.StartInfo = info;
				try {
					myProcess.Start();
				} catch (Exception e) {
					_ActiveResponseText = "SPAWN: process start failed (" + e.Message + ")";
					return ERROR_MATLAB_GENLUTS_PROCESS_SPAWN__FAILED;
				}
				//check wait option
				if (wait == 1) {
					myProcess.WaitForExit();
				} //else do not wait and just leave the running the process.

				//Try capture output - MAY BLOCK (HANGUP, INDEFINITELY IF FLAGS NOT SET CORRECTLY) if not redirecting output
				if (info.RedirectStandardOutput ==true) {
					string output = myProcess.StandardOutput.ReadToEnd();
					try {
						StreamWriter writer = new StreamWriter(_WorkingPath + "\\GenLuts.log", false, System.Text.Encoding.ASCII);
						writer.Write(output);
						writer.Close();
					} catch (Exception) {
						_ActiveResponseText = "SPAWN: Error saving process standard output file";
						return ERROR_MATLAB_GENLUTS_CAPTURE_STDOUT_FAILED;
					}
				} //END IF output redirection is requested - asssume cannot capture it without blocking
			} //END USING PROCESS

			_ActiveResponseText = "OK";
			return COMMAND_SUCCESS;
		} //END GENLUTSViaExecutable

		private int GENLUTSViaDLL(List<string> arguments, TOFSensor sensor) {
			string prefix = "";
			string workingSpace = "";

			//Load the MATLAB resources if not already loaded
			if (!_MATLABResourcesLoaded) {
				//Needs loading
				if (!PreloadMATLABResources(ref workingSpace)) {
					return ERROR_MATLAB_GENLUTS_DLL_LOAD_FAILED;
				}
			}

			//Optional - with as a key value pair.
			bool required = true;
			prefix = "";
			if (ExtractStringArgumentValue(arguments, "FilePrefix", required, ref prefix) != COMMAND_SUCCESS) {
				return ERROR_MATLAB_GENLUTS_ARGUMENT_FILE_PREFIX_INVALID;
			}

			// Same prefix fallback as the executable path: an empty prefix is replaced by the
			// latest capture's DeviceUniqueID.
			if (prefix.Length <= 0) {
				//Optional and not specified - get SN from last Capture
				if (!sensor.IsConnected) {
					_ActiveResponseText = "GENLUTS: must be connected to us this command";
					return ERROR_SENSOR_CONNECTION_REQUIRED;
				}
				TOFCapture acap = sensor.LatestCapture;
				if (acap == null) {
					_ActiveResponseText = "GENLUTS: no data captures available";
					return ERROR_MATLAB_GENLUTS_CAPTURE_POOL_EMPTY;
				}
				//Capture available - use sensor Serial number text as prefix
				prefix = acap.SensorParameters.DeviceUniqueID;
			}

			object[] param = new object[3];
			MWArray actuatorFilePrefix = new MWCharArray(prefix.ToCharArray());
			// Both paths get a trailing backslash so the MATLAB side can append file names
			// directly.
			MWArray lutWritePath = new MWCharArray((_WorkingPath + "\\").ToCharArray());
			MWArray calPath = new MWCharArray((_WorkingPath + "\\").ToCharArray());
			param[0] = actuatorFilePrefix;
			param[1] = lutWritePath;
			param[2] = calPath;
			try {
				// The MATLAB function must return the scalar 1; any other value is reported as a
				// failure, and an exception from the call is mapped to a separate error code.
				if (((MWNumericArray)_MATLABCalibrationStationMethod.Invoke(_MATLABCalibrationStationInstance, param)).ToScalarInteger() != 1) {
					_ActiveResponseText = "MATLAB.DLL Generate LUT's returned error code";
					return ERROR_MATLAB_GENLUTS_DLL_FUNCTION_CALL_RETURNED_ERROR;
				}
				_ActiveResponseText = "OK";
				return COMMAND_SUCCESS;
			} catch (Exception ex) {
				// The exception text only goes into a local variable, so the response text is not
				// updated on this error.
				workingSpace = ex.Message;
				return ERROR_MATLAB_GENLUTS_DLL_FUNCTION_CALL_FAILED;
			}
		} //END GENLUTSViaDLL

		private int ParseCommandDUTGENLUTS(List<string> arguments, TOFSensor sensor) {
			string filespec = "";

			filespec = "";
			// Without an Executable argument the DLL path is used only if the MATLAB resources are
			// already loaded; otherwise the extraction error is returned as is.
			int retVal = ExtractStringArgumentValue(arguments, "Executable", false, ref filespec);
			if (retVal != COMMAND_SUCCESS) {
				if (_MATLABResourcesLoaded) {
					return GENLUTSViaDLL(arguments, sensor);
				} else {
					return retVal;
				}
			}
			//EXECUTABLE PROVIDED - WE USE IT
			return GENLUTSViaExecutable(arguments, sensor);
		} //END ParseCommandDUTGENLUTS



		//PRIVATE MEMBER
		private bool ValidateBannerTofFile(byte[] bytes, string location, ref string versionString) {
			//Firmware files: expand the file and binary compare the banner
			if (location.ToUpper() == "FWUPDATE") {
				MemoryStream ms = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(ms);
				// The whole input is written 40 times into the stream, so the six header words
				// below are always read from the start of the input bytes; a file shorter than 12
				// bytes is still read from its own repeated copies rather than running off the
				// end.
				for (int r = 0; r < 40; r++) {
					writer.Write(bytes);
				}
				ms.Position = 0;
				BinaryReader b = new BinaryReader(ms);
				// Six little-endian 16-bit words are read in this fixed order; the version is
				// later shown as major.minor.model, e.g. major 2, minor 5, model 1 gives "v2.5.1".
				UInt16 magic = b.ReadUInt16();
				UInt16 type = b.ReadUInt16();
				UInt16 numDL = b.ReadUInt16();
				UInt16 model = b.ReadUInt16();
				UInt16 minor = b.ReadUInt16();
				UInt16 major = b.ReadUInt16();
				// The header must carry the expected marker value, a type of 0 or 1 and a count of
				// 40, or the file is refused and the version string is left unchanged.
				if (magic == 33285 && type <= 1 && numDL == 40) {
					versionString = "v" + major.ToString() + "." + minor.ToString() + "." + model.ToString();
					return true;
				}
				return false;
			}
			//Note no validation on this part yet
			return true;
		} //END ValidateBannerTofFile

		// ********************************************************
		// Parse Command: DUT UPLOADLUT
		// ********************************************************
		// Function Summary
		// Interface commands: 
		/*  1. DUT UPLOADLUT {Slot:7,FileName:DCRTN2.BIN}
	     */
		// Param: sensor - sensor pointer to operate on.
		// Returns: int: COMMAND_SUCCESS or error code
		//			string result: validation results string for this command only
		private int ParseCommandDUTUPLOADLUT(List<string> arguments, TOFSensor sensor) {
			int slotNumber = 0;
			string fileName = "";
			if (!sensor.IsConnected) {
				_ActiveResponseText = "SET: must be connected to us this command";
				return ERROR_SENSOR_CONNECTION_REQUIRED;
			}

			// Only slots 1 to 7 are accepted.
			if (ExtractInt32ArgumentValue(arguments, "Slot", false, 1, 7, ref slotNumber) != COMMAND_SUCCESS) {
				return ERROR_DUT_UPLOAD_LUT_ARGUMENT_SLOT_INVALID;
			}
			if (ExtractStringArgumentValue(arguments, "FileName", false, ref fileName) != COMMAND_SUCCESS) {
				return ERROR_DUT_UPLOAD_LUT_ARGUMENT_FILE_NAME_INVALID;
			}

			//Prepend working directory to file name
			fileName = _WorkingPath + "\\" + fileName;

			//Verify the file specified (in full path or relative path second) exists
			if (!File.Exists(fileName)) {
				_ActiveResponseText = "UPLOADLUT: Specified file does not exist (" + fileName + ")";
				return ERROR_DUT_UPLOAD_LUT_SPECIFIED_FILE_NOT_FOUND;
			}

			String extension = Path.GetExtension(fileName);
			byte[] bytesToUpload = null;

			if (extension.ToUpper() == ".XML") {
				XmlDocument lutxml = new XmlDocument();
				// No resolver is set, so external entities and DTDs referenced by the file are not
				// fetched while loading.
				lutxml.XmlResolver = null;
				lutxml.Load(fileName);
				XmlNodeList lut = lutxml.GetElementsByTagName("StrengthCal");
				// Exactly 100 floats are uploaded whatever the XML holds; missing entries stay 0.0
				// and entries past the 100th are ignored.
				float[] floatArray = new float[100];
				int arrayLength = floatArray.Length;
				UInt16 k = 0;
				//Iterate through the XML and check for the array label and name
				foreach (XmlNode tagName in lut) {
					//Iterate through the XML and check for 100 entries named "LogScalingFactor"
					foreach (XmlNode node in tagName.ChildNodes) {
						//parse through the xml data and conver string to float array
						floatArray[k] = XmlConvert.ToSingle(node.InnerText);
						k += 1;
						// Stops the inner loop after the 100th value so the index never reaches
						// the end of the array.
						if (k >= arrayLength) {
							break; //idea we are done
						}
					} //END ITERATE OVER CHILD NODES - BUT BREAK ONLY INNER LOOP
					// Only the first StrengthCal element is read, even if the document holds
					// several.
					break; //Only the first tag is used
				}
				// copy the float array into the byte array
				//	Buffer.BlockCopy(src_array, src_byteoffset, dst_array, dst_byteoffset, bytecount)
				bytesToUpload = new byte[floatArray.Length * sizeof(float)];
				// The floats are copied as raw bytes in machine order, 4 bytes each, giving a
				// 400-byte payload.
				System.Buffer.BlockCopy(floatArray, 0, bytesToUpload, 0, bytesToUpload.Length);
			} else {
				//Raw file should be binary file - frmware, LUT, configuration, etc 
				bytesToUpload = System.IO.File.ReadAllBytes(fileName);
			}

			if (bytesToUpload == null) {
				_ActiveResponseText = "UPLOADLUT: Error loading the file into memory (" + fileName + ")";
				return ERROR_DUT_UPLOAD_LUT_MAP_XML_TO_BINARY_FAILED;
			}

			//Perform validation check
			String location = "T" + slotNumber.ToString();
			string versionString = "";
			if (!ValidateBannerTofFile(bytesToUpload, location, ref versionString)) {
				_ActiveResponseText = "UPLOADLUT: invalid or unsupported LUT detected (" + fileName + ")";
				return ERROR_DUT_UPLOAD_LUT_FILE_FORMAT_INVALID;
			}

			//Now upload the entire file. (async wrapper operation with timeouts)
			if (!sensor.CommandPort.UploadBytesBlocking(location, bytesToUpload, null)) {
				_ActiveResponseText = "UPLOADLUT: Upload specified LUT to sensor failed. (" + fileName + ")";
				return ERROR_SENSOR_UPLOAD_LUT_FAILED;
			}
			_ActiveResponseText = "OK";
			return COMMAND_SUCCESS;
		} //END ParseCommandDUTUPLOADLUT


		private int ParseCommandDUTFIRMWAREUPDATE(List<string> arguments, TOFSensor sensor) {
			string fileName = "";
			if (!sensor.IsConnected) {
				_ActiveResponseText = "FIRMWAREUPDATE: must be connected to us this command";
				return ERROR_SENSOR_CONNECTION_REQUIRED;
			}
			if (ExtractStringArgumentValue(arguments, "FileName", false, ref fileName) != COMMAND_SUCCESS) {
				return ERROR_DUT_UPLOAD_FIRMWARE_ARGUMENT_FILE_NAME_INVALID;
			}
			//Verify the file specified (in full path or relative path second) exists
			if (!File.Exists(fileName)) {
				_ActiveResponseText = "FIRMWAREUPDATE: Specified firmware file does not exist (" + fileName + ")";
				return ERROR_DUT_UPLOAD_FIRMWARE_SPECIFIED_FILE_NOT_FOUND;
			}
			String extension = Path.GetExtension(fileName);
			byte[] bytesToUpload = null;
			//Raw Hex or binary file.
			bytesToUpload = File.ReadAllBytes(fileName);
			if (bytesToUpload == null) {
				_ActiveResponseText = "FIRMWAREUPDATE: Error loading firmware file into memory (" + fileName + ")";
				return ERROR_DUT_UPLOAD_FIRMWARE_PRELOAD_FILE_INTO_PC_MEMORY_FAILED;
			}
			//Firmware, validate it before uploading
			String location = "FWUpdate";
			string versionString = "";
			if (!ValidateBannerTofFile(bytesToUpload, location, ref versionString)) {
				_ActiveResponseText = "FIRMWAREUPDATE: invalid or unsupported firmware file detected (" + fileName + ")"; //NOTE: may have lost version info here
				return ERROR_DUT_UPLOAD_FIRMWARE_FILE_FORMAT_INVALID;
			}

			//In case big image transfer was busy - close lane camera interface
			if (sensor.CapturePort.IsConnected) {
				sensor.CapturePort.Disconnect(true);
			}

			//Now upload the entire file. (async wrapper operation with timeouts)
			if (!sensor.CommandPort.UpdateFirmware(bytesToUpload)) {
				_ActiveResponseText = "FIRMWAREUPDATE: Upload firmware to sensor failed. (" + fileName + ")";
				return ERROR_SENSOR_UPLOAD_FIRMWARE_FAILED;
			}
			// The counter steps by 100 while each pass sleeps 50 ms, so the wait ends after at
			// most 100 passes, about 5 seconds, or earlier once the upload is no longer active.
			for (int delay = 0; delay < 1000 * 10; delay += 100) {
				//Normal NF=56ms for 349K
				//Delay to get back on to the child network
				if (!sensor.CommandPort.UploadBytesActive) {
					break;
				}
				Thread.Sleep(50);
			}
			//CLEAR SENSOR INFO
			sensor.EndConnection();
			_ActiveResponseText = "OK";
			return COMMAND_SUCCESS;
		} //END ParseCommandDUTFIRMWAREUPDATE

		// ********************************************************
		// Parse Command: DUT BOOTLOADERUPDATE
		// ********************************************************
		// Function Summary
		// Interface commands: 
		/*  1. DUT BOOTLOADERUPDATE {FileName:TOF3DBooterxxx}
	     */
		// Param: sensor - sensor pointer to operate on.
		// Returns: int: COMMAND_SUCCESS or error code
		private int ParseCommandDUTBOOTLOADERUPDATE(List<string> arguments, TOFSensor sensor) {
			string fileName = "";
			if (!sensor.IsConnected) {
				_ActiveResponseText = "BOOTLOADERUPDATE: must be connected to us this command";
				return ERROR_SENSOR_CONNECTION_REQUIRED;
			}
			if (ExtractStringArgumentValue(arguments, "FileName", false, ref fileName) != COMMAND_SUCCESS) {
				return ERROR_DUT_UPLOAD_BOOTLOADER_ARGUMENT_FILE_NAME_INVALID;
			}
			//Verify the file specified (in full path or relative path second) exists
			if (!File.Exists(fileName)) {
				_ActiveResponseText = "BOOTLOADERUPDATE: Specified bootloader file does not exist (" + fileName + ")";
				return ERROR_DUT_UPLOAD_BOOTLOADER_SPECIFIED_FILE_NOT_FOUND;
			}
			String extension = Path.GetExtension(fileName);
			byte[] bytesToUpload = null;

			//Raw Hex or binary file.
			bytesToUpload = File.ReadAllBytes(fileName);
			if (bytesToUpload == null) {
				_ActiveResponseText = "BOOTLOADERUPDATE: Error loading bootloader file into memory (" + fileName + ")";
				return ERROR_DUT_UPLOAD_BOOTLOADER_PRELOAD_FILE_INTO_PC_MEMORY_FAILED;
			}
			String location = "BOOTLOADER";
			string versionString = "";
			if (!ValidateBannerTofFile(bytesToUpload, location, ref versionString)) {
				_ActiveResponseText = "BOOTLOADEREUPDATE: invalid or unsupported firmware file detected (" + fileName + ")"; //NOTE: may have lost version info here
				return ERROR_DUT_UPLOAD_BOOTLOADER_FILE_FORMAT_INVALID;
			}


			//In case big image transfer was busy - close lane camera interface
			if (sensor.CapturePort.IsConnected) {
				sensor.CapturePort.Disconnect(true);
			}

			//Now upload the entire file. (async wrapper operation with timeouts)
			if (!sensor.CommandPort.UpdateBootloader(bytesToUpload)) {
				_ActiveResponseText = "BOOTLOADERUPDATE: Upload bootloader to sensor failed. (" + fileName + ")";
				return ERROR_SENSOR_UPLOAD_BOOTLOADER_FAILED;
			}
			// At most about 5 seconds in total: 100 passes of 50 ms, leaving early when no upload
			// is active.
			for (int delay = 0; delay < 1000 * 10; delay += 100) {
				//Normal NF=56ms for 349K
				//Delay to get back on to the child network
				if (!sensor.CommandPort.UploadBytesActive) {
					break;
				}
				Thread.Sleep(50);
			}
			//CLEAR SENSOR INFO
			sensor.EndConnection();
			_ActiveResponseText = "OK";
			return COMMAND_SUCCESS;
		} //END ParseCommandDUTBOOTLOADERUPDATE

#endregion PRIVATE MEMBERS
	} //END class TOF3DInterface
} //END namespace

/*
 * Keeps the window's datums in step with a text file, the connected sensor, and the on-screen
 * overlays and status panels. A file is read line by line into the parallel lists _DatumInputs and
 * _DatumResults, which AddParsedDatum fills together, and it is written back in the same Key=Value
 * layout. The sensor is read slot by slot with "get datum" and written with "set datum" strings of
 * 19 comma-separated fields. Each new capture, live or offline, recomputes every datum's result
 * and annotations, then refreshes overlays and panels, and sets a flag when the 3D view must be
 * redrawn. Button and combo box handlers edit the selected datum, bring its settings into range
 * and send it to the sensor.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TOF3DLibrary;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Replaces every datum with the ones in fileName. If the file can't be parsed, no datums
        /// are left and the parse error is shown in a message box. Export stays enabled only when
        /// at least one datum was read.
        /// </summary>
        private void ImportDatumsFile(string fileName, int maximumDatums)
        {
            string errorInfo = "";

            _DatumsImportButton.IsEnabled = true;
            _DatumsExportButton.IsEnabled = true;

            // Clearing first makes the import a replacement rather than an append, because
            // ParseAllDatums adds to whatever the lists already hold and numbers each new datum by
            // the list count.
            ClearAllDatums(true);
            if (!ParseAllDatums(fileName, maximumDatums, ref errorInfo))
            {
                // ParseAllDatums keeps the datums it read before an error, so the lists are
                // cleared a second time to leave no partial import behind.
                ClearAllDatums(true);
                MessageBox.Show(errorInfo, "Error Importing Sensor Datums File", MessageBoxButton.OK);
                return;
            }

            SynchDatumsToUserControls();
            // A file with no [DATUM] sections parses successfully but leaves the lists empty, and
            // in that case the remembered file name is cleared.
            if (_DatumInputs.Count > 0)
            {
                _DatumsPreviousFileName = fileName;
            }
            else
            {
                _DatumsPreviousFileName = "";
            }

            _DatumsImportButton.IsEnabled = true;
            _DatumsExportButton.IsEnabled = _DatumInputs.Count > 0;
        }

        /// <summary>
        /// Writes every datum in _DatumInputs to fileName in the layout ParseAllDatums reads, so an
        /// exported file imports back to the same settings. File.Create replaces an existing file.
        /// When the file can't be created, the method returns without a message and nothing is
        /// written.
        /// </summary>
        private void ExportDatumsFile(string fileName)
        {
            FileStream fileStream = null;
            StreamWriter streamWriter = null;

            try
            {
                fileStream = File.Create(fileName);
                streamWriter = new StreamWriter(fileStream);
            }
            catch (Exception)
            {
                return;
            }

            // The header lines start with "//", so ParseAllDatums skips them; they only list value
            // names for someone editing the file by hand.
            streamWriter.WriteLine("// DATUM Operation Types:");
            streamWriter.WriteLine("//   - Average           (Uses MinimumPassingResult, MaximumPassingResult)");
            streamWriter.WriteLine("//   - InsideRangeCount  (Uses LowerThreshold, UpperThreshold, MinimumPassingResult, MaximumPassingResult)");
            streamWriter.WriteLine("//   - OutsideRangeCount (Uses LowerThreshold, UpperThreshold, MinimumPassingResult, MaximumPassingResult)");
            streamWriter.WriteLine("//   - ValidPixelCount   (Uses LowerThreshold, UpperThreshold, MinimumPassingResult, MaximumPassingResult) ");
            streamWriter.WriteLine("//   - InvalidPixelCount (Uses LowerThreshold, UpperThreshold, MinimumPassingResult, MaximumPassingResult)");
            streamWriter.WriteLine("//");
            streamWriter.WriteLine("// ROI Types:");
            streamWriter.WriteLine("//   - Circle2D");
            streamWriter.WriteLine("//   - Rectangle2D");
            streamWriter.WriteLine("//   - Rectangle3D");
            streamWriter.WriteLine("//");
            streamWriter.WriteLine("// Image Source Types:");
            streamWriter.WriteLine("//   - CorrectedAmplitude");
            streamWriter.WriteLine("//   - CorrectedZmm");

            foreach (var datumInputs in _DatumInputs)
            {
                // Each datum begins with its own [DATUM] line, which tells the parser that the
                // previous datum is complete; the keys below match the cases in SetDatumField.
                streamWriter.WriteLine("[DATUM]");

                streamWriter.WriteLine("ID=" + datumInputs.ID);
                // Typed fields are written with Datum's ...ToString methods. SetDatumField finds
                // the enum member by comparing against the same strings, so the two must agree.
                streamWriter.WriteLine("ImageSource=" + Datum.DatumTypeToString(datumInputs.ImageSource));
                streamWriter.WriteLine("DatumOperation=" + Datum.DatumMethodTypeToString(datumInputs.DatumOperation));
                // Booleans are written as "True" or "False", which bool.TryParse accepts on
                // import.
                streamWriter.WriteLine("IncludeInvalidPixels=" + (datumInputs.IncludeInvalidPixels ? "True" : "False"));
                streamWriter.WriteLine("InvertResult=" + (datumInputs.InvertResult ? "True" : "False"));
                streamWriter.WriteLine("Register.Offset=" + datumInputs.RegisterOffset.ToString());
                streamWriter.WriteLine("Register.BitIndex=" + datumInputs.RegisterBitIndex.ToString());
                streamWriter.WriteLine("Debounce.OFFtoON=" + datumInputs.DebounceOFFtoONStart.ToString());
                streamWriter.WriteLine("Debounce.ONtoOFF=" + datumInputs.DebounceONtoOFFStart.ToString());
                streamWriter.WriteLine("LowerThreshold=" + datumInputs.LowerThreshold.ToString());
                streamWriter.WriteLine("UpperThreshold=" + datumInputs.UpperThreshold.ToString());
                streamWriter.WriteLine("MinimumPassingResult=" + datumInputs.MinimumPassingResult.ToString());
                streamWriter.WriteLine("MaximumPassingResult=" + datumInputs.MaximumPassingResult.ToString());

                streamWriter.WriteLine("ROI.Type=" + Datum.DatumROITypeToString(datumInputs.ROI.Type));
                streamWriter.WriteLine("ROI.CX=" + datumInputs.ROI.CX.ToString());
                streamWriter.WriteLine("ROI.CY=" + datumInputs.ROI.CY.ToString());
                // CZ is written only for a Rectangle3D ROI. For 2D ROIs it is left out and, on
                // import, keeps whatever value a new DatumInputs starts with.
                if (datumInputs.ROI.Type == ROIType.Rectangle3D)
                {
                    streamWriter.WriteLine("ROI.CZ=" + datumInputs.ROI.CZ.ToString());
                }
                // A circle writes its SizeX as ROI.Radius and writes no SizeY; SetDatumField
                // stores ROI.Radius back into SizeX.
                if (datumInputs.ROI.Type == ROIType.Circle2D)
                {
                    streamWriter.WriteLine("ROI.Radius=" + datumInputs.ROI.SizeX.ToString());
                }
                else
                {
                    streamWriter.WriteLine("ROI.SizeX=" + datumInputs.ROI.SizeX.ToString());
                    streamWriter.WriteLine("ROI.SizeY=" + datumInputs.ROI.SizeY.ToString());
                }

                streamWriter.WriteLine("");
                // Flushing after each datum pushes its section to the stream before the next one
                // is written.
                streamWriter.Flush();
            }

            streamWriter.WriteLine("");
            streamWriter.Flush();
            // The writer was flushed just above, so its buffered text has reached the stream
            // before the stream is closed.
            fileStream.Close();
            fileStream.Dispose();
        }

        /// <summary>
        /// Reads a datums file as ExportDatumsFile writes it: "//" comment lines, then one [DATUM]
        /// section of Key=Value lines per datum. Each datum is added to _DatumInputs and
        /// _DatumResults. Returns false, with errorInfo telling why, when the file can't be read,
        /// a line is not understood or the file holds more than maximumDatums datums; the datums
        /// read before that stay in the lists.
        /// </summary>
        private bool ParseAllDatums(string fileName, int maximumDatums, ref string errorInfo)
        {
            string[] lines = null;
            DatumInputs inputs = null;

            try
            {
                lines = File.ReadAllLines(fileName);
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
                return false;
            }

            for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
            {
                // Lines are trimmed first, so indented keys, headers and comments are still
                // recognised. The error message, though, quotes the untrimmed line.
                string line = lines[lineIndex].Trim();
                if (line.Length == 0 || line.StartsWith("//"))
                {
                    continue;
                }
                // The header must match exactly. A line such as "[datum]" has no '=' and so fails
                // below as not understood.
                if (line == "[DATUM]")
                {
                    // A section ends where the next one starts or at the end of the file.
                    if (inputs != null)
                    {
                        AddParsedDatum(inputs);
                    }
                    // Example with maximumDatums 2: the first header sees count 0 and starts datum
                    // 0; the second adds datum 0, sees count 1 and starts datum 1; the third adds
                    // datum 1, sees count 2 and fails. At most maximumDatums sections are
                    // accepted, and with 0 the first header fails.
                    if (_DatumInputs.Count >= maximumDatums)
                    {
                        errorInfo = "The file holds more than " + maximumDatums.ToString() + " datums.";
                        return false;
                    }
                    // The new datum is built with the current list count, which equals its
                    // position once AddParsedDatum adds it.
                    inputs = new DatumInputs(_DatumInputs.Count);
                    continue;
                }
                // The line is split at the first '=', so a value may itself contain '='; "ID=a=b"
                // sets ID to "a=b".
                int equalsIndex = line.IndexOf('=');
                // A Key=Value line before the first [DATUM], a line with no '=', an unknown key or
                // a bad value each fails the whole parse. A key repeated within a section
                // overwrites the earlier value.
                if (inputs == null || equalsIndex < 0 || !SetDatumField(inputs, line.Substring(0, equalsIndex).Trim(), line.Substring(equalsIndex + 1).Trim()))
                {
                    // Adding one makes the reported line number one-based, matching what a text
                    // editor shows.
                    errorInfo = "Line " + (lineIndex + 1).ToString() + " is not understood: " + lines[lineIndex];
                    return false;
                }
            }
            // The last section has no following header to close it, so it is added here.
            if (inputs != null)
            {
                AddParsedDatum(inputs);
            }
            return true;
        }

        /// <summary>
        /// Sets one field of a datum from a Key=Value line of a datums file. The typed fields take
        /// the names that Datum's ...ToString methods give. Returns false for an unknown key or a
        /// value that does not fit it.
        /// </summary>
        private bool SetDatumField(DatumInputs inputs, string key, string value)
        {
            // Keys are matched exactly and case-sensitively; both key and value arrive already
            // trimmed.
            switch (key)
            {
                case "ID":
                    inputs.ID = value;
                    return true;
                case "ImageSource":
                    // Walks every member of the enum and compares its file name with the value,
                    // exactly and case-sensitively. If nothing matches, the method returns false.
                    foreach (ImageSourceType imageSource in Enum.GetValues(typeof(ImageSourceType)))
                    {
                        if (Datum.DatumTypeToString(imageSource) == value)
                        {
                            inputs.ImageSource = imageSource;
                            return true;
                        }
                    }
                    return false;
                case "DatumOperation":
                    foreach (DatumOperationType operation in Enum.GetValues(typeof(DatumOperationType)))
                    {
                        if (Datum.DatumMethodTypeToString(operation) == value)
                        {
                            inputs.DatumOperation = operation;
                            return true;
                        }
                    }
                    return false;
                case "ROI.Type":
                    foreach (ROIType roiType in Enum.GetValues(typeof(ROIType)))
                    {
                        if (Datum.DatumROITypeToString(roiType) == value)
                        {
                            inputs.ROI.Type = roiType;
                            return true;
                        }
                    }
                    return false;
                case "IncludeInvalidPixels":
                    // bool.TryParse accepts "True" or "False" in any letter case. The int.TryParse
                    // calls below take a plain signed decimal integer. A failed TryParse writes
                    // the default value into the field, but its false return ends the import
                    // anyway.
                    return bool.TryParse(value, out inputs.IncludeInvalidPixels);
                case "InvertResult":
                    return bool.TryParse(value, out inputs.InvertResult);
                case "Register.Offset":
                    return int.TryParse(value, out inputs.RegisterOffset);
                case "Register.BitIndex":
                    return int.TryParse(value, out inputs.RegisterBitIndex);
                case "Debounce.OFFtoON":
                    return int.TryParse(value, out inputs.DebounceOFFtoONStart);
                case "Debounce.ONtoOFF":
                    return int.TryParse(value, out inputs.DebounceONtoOFFStart);
                case "LowerThreshold":
                    return int.TryParse(value, out inputs.LowerThreshold);
                case "UpperThreshold":
                    return int.TryParse(value, out inputs.UpperThreshold);
                case "MinimumPassingResult":
                    return int.TryParse(value, out inputs.MinimumPassingResult);
                case "MaximumPassingResult":
                    return int.TryParse(value, out inputs.MaximumPassingResult);
                case "ROI.CX":
                    return int.TryParse(value, out inputs.ROI.CX);
                case "ROI.CY":
                    return int.TryParse(value, out inputs.ROI.CY);
                case "ROI.CZ":
                    return int.TryParse(value, out inputs.ROI.CZ);
                case "ROI.SizeX":
                    return int.TryParse(value, out inputs.ROI.SizeX);
                case "ROI.SizeY":
                    return int.TryParse(value, out inputs.ROI.SizeY);
                case "ROI.Radius":
                    // A circle's radius is kept in SizeX.
                    return int.TryParse(value, out inputs.ROI.SizeX);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds a datum whose inputs are complete, with results built for its ROI.
        /// </summary>
        private void AddParsedDatum(DatumInputs inputs)
        {
            // Adding to both lists together keeps _DatumInputs[i] and _DatumResults[i] describing
            // the same datum, which every index loop in this file relies on.
            _DatumInputs.Add(inputs);
            _DatumResults.Add(new DatumResults(inputs.ROI));
        }

        /// <summary>
        /// The datum as the sensor's "set datum {...}" takes it and "get datum" gives it back:
        /// comma-separated values in the order of the datums file, the typed fields as their
        /// numeric codes (Datum's ...ToInt methods), booleans as 0 or 1, every ROI field, and the
        /// ID last so that it may hold commas.
        /// </summary>
        private string DatumToCommandString(DatumInputs inputs)
        {
            // Field positions 0 to 17 are the integers read back by
            // ParseSensorConfigurationIntoList as values[0] to values[17], and position 18 is the
            // ID. CZ, SizeX and SizeY are sent for every ROI type, even a circle, whose SizeY is
            // unused.
            return string.Join(",", new string[] {
                Datum.DatumImageSourceTypeToInt(inputs.ImageSource).ToString(),
                Datum.DatumMethodTypeToInt(inputs.DatumOperation).ToString(),
                inputs.IncludeInvalidPixels ? "1" : "0",
                inputs.InvertResult ? "1" : "0",
                inputs.RegisterOffset.ToString(),
                inputs.RegisterBitIndex.ToString(),
                inputs.DebounceOFFtoONStart.ToString(),
                inputs.DebounceONtoOFFStart.ToString(),
                inputs.LowerThreshold.ToString(),
                inputs.UpperThreshold.ToString(),
                inputs.MinimumPassingResult.ToString(),
                inputs.MaximumPassingResult.ToString(),
                Datum.DatumROITypeToInt(inputs.ROI.Type).ToString(),
                inputs.ROI.CX.ToString(),
                inputs.ROI.CY.ToString(),
                inputs.ROI.CZ.ToString(),
                inputs.ROI.SizeX.ToString(),
                inputs.ROI.SizeY.ToString(),
                inputs.ID });
        }

        /// <summary>
        /// Adds the datum of sensor slot index from the sensor's reply to "get datum", which holds
        /// the fields DatumToCommandString writes, with or without the braces. Returns false, and
        /// adds nothing, when the reply does not hold them all.
        /// </summary>
        private bool ParseSensorConfigurationIntoList(string commandResponse, int index)
        {
            // 18 integer fields followed by the ID.
            const int FIELD_COUNT = 19;
            int[] values = new int[FIELD_COUNT - 1];
            // Split with a count of 19 stops after 18 commas, so everything past the 18th comma,
            // commas included, becomes the ID. For example, a reply ending "...,7,Left,Top}" gives
            // the ID "Left,Top". TrimStart and TrimEnd remove the braces when present.
            string[] fields = commandResponse.Trim().TrimStart('{').TrimEnd('}').Split(new char[] { ',' }, FIELD_COUNT);

            // Fewer than 19 pieces means a field is missing, and nothing is added.
            if (fields.Length != FIELD_COUNT)
            {
                return false;
            }
            // Any non-integer among the first 18 fields rejects the reply before a DatumInputs is
            // created, so a bad reply leaves the lists untouched.
            for (int i = 0; i < values.Length; i++)
            {
                if (!int.TryParse(fields[i].Trim(), out values[i]))
                {
                    return false;
                }
            }

            // The datum is built with the sensor slot number, not its list position. If slot 1 is
            // unused, slot 2's datum is built with 2 while sitting at position 1.
            DatumInputs inputs = new DatumInputs(index);
            // Datum's ...FromInt methods turn the numeric codes back into enum values, reversing
            // the ...ToInt calls in DatumToCommandString.
            inputs.ImageSource = Datum.DatumImageSourceTypeFromInt(values[0]);
            inputs.DatumOperation = Datum.DatumMethodTypeFromInt(values[1]);
            // Any non-zero value counts as true.
            inputs.IncludeInvalidPixels = (values[2] != 0);
            inputs.InvertResult = (values[3] != 0);
            inputs.RegisterOffset = values[4];
            inputs.RegisterBitIndex = values[5];
            inputs.DebounceOFFtoONStart = values[6];
            inputs.DebounceONtoOFFStart = values[7];
            inputs.LowerThreshold = values[8];
            inputs.UpperThreshold = values[9];
            inputs.MinimumPassingResult = values[10];
            inputs.MaximumPassingResult = values[11];
            inputs.ROI.Type = Datum.DatumROITypeFromInt(values[12]);
            inputs.ROI.CX = values[13];
            inputs.ROI.CY = values[14];
            inputs.ROI.CZ = values[15];
            inputs.ROI.SizeX = values[16];
            inputs.ROI.SizeY = values[17];
            inputs.ID = fields[FIELD_COUNT - 1].Trim();
            AddParsedDatum(inputs);
            return true;
        }

        private void OnDatumsExpanderCollapsed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Copies the selected datum's operation, image source, pixel flags, ROI type and size,
        /// thresholds, passing range and debounce settings onto every other datum. Each datum keeps
        /// its own ID, register offset and bit, and ROI center. 2D overlays are then rebuilt, all
        /// datums are written to the sensor and the capture is re-rendered.
        /// </summary>
        private void _OnSynchronizeDatumsButtonClicked(object sender, RoutedEventArgs e)
        {
            DatumInputs datumInputs = null;
            DatumResults datumResults = null;
            DatumROIUserControl datumROI2D = null;

            if (_SelectedDatumInputs == null || _SelectedDatumResults == null)
            {
                return;
            }

            // Every other datum's overlay is unhooked and taken off the canvas before new ones are
            // drawn. The selected datum's own overlay stays where it is.
            foreach (var datumROI in _DatumROIs)
            {
                if (datumROI.Inputs != _SelectedDatumInputs)
                {
                    datumROI.ROISelectedEvent -= OnDatumROISelectedEvent;
                    datumROI.LocationChangedEvent -= OnDatumROILocationChangedEvent;
                    _2DImageScrollArea.Children.Remove(datumROI);
                }
            }

            for (int index = 0; index < _DatumInputs.Count; index++)
            {
                datumInputs = _DatumInputs[index];
                datumResults = _DatumResults[index];
                if (datumInputs != _SelectedDatumInputs)
                {
                    datumInputs.DatumOperation = _SelectedDatumInputs.DatumOperation;
                    datumInputs.ImageSource = _SelectedDatumInputs.ImageSource;
                    datumInputs.IncludeInvalidPixels = _SelectedDatumInputs.IncludeInvalidPixels;
                    datumInputs.InvertResult = _SelectedDatumInputs.InvertResult;

                    datumInputs.ROI.Type = _SelectedDatumInputs.ROI.Type;
                    datumInputs.ROI.SizeX = _SelectedDatumInputs.ROI.SizeX;
                    datumInputs.ROI.SizeY = _SelectedDatumInputs.ROI.SizeY;

                    datumInputs.LowerThreshold = _SelectedDatumInputs.LowerThreshold;
                    datumInputs.UpperThreshold = _SelectedDatumInputs.UpperThreshold;
                    datumInputs.MinimumPassingResult = _SelectedDatumInputs.MinimumPassingResult;
                    datumInputs.MaximumPassingResult = _SelectedDatumInputs.MaximumPassingResult;
                    datumInputs.DebounceOFFtoONStart = _SelectedDatumInputs.DebounceOFFtoONStart;
                    datumInputs.DebounceONtoOFFStart = _SelectedDatumInputs.DebounceONtoOFFStart;

                    // Only 2D ROI types get a new overlay control. A Rectangle3D datum is drawn in
                    // the 3D view, which the _Datums3DRefresh flag below asks to redraw.
                    if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle2D)
                    {
                        // The corner is the center less half the size, using integer division: CX
                        // 100 and SizeX 21 give a left edge of 90 and a width of 21.
                        datumResults.Annotations.InitializeRectangle(datumInputs.ROI.CX - datumInputs.ROI.SizeX / 2, datumInputs.ROI.CY - datumInputs.ROI.SizeY / 2, datumInputs.ROI.SizeX, datumInputs.ROI.SizeY);

                        datumROI2D = new DatumROIUserControl(_2DCursorAreaOverlay);
                        datumROI2D.SetLocation(datumInputs, datumResults);
                        datumROI2D.Visibility = Visibility.Visible;
                        datumROI2D.ROISelectedEvent += OnDatumROISelectedEvent;
                        datumROI2D.LocationChangedEvent += OnDatumROILocationChangedEvent;
                        _2DImageScrollArea.Children.Add(datumROI2D);
                        _DatumROIs.Add(datumROI2D);
                    }
                    else if (_SelectedDatumInputs.ROI.Type == ROIType.Circle2D)
                    {
                        // A circle is set up from its center, with SizeX used as the radius.
                        datumResults.Annotations.InitializeCircle(datumInputs.ROI.CX, datumInputs.ROI.CY, datumInputs.ROI.SizeX);

                        datumROI2D = new DatumROIUserControl(_2DCursorAreaOverlay);
                        datumROI2D.SetLocation(datumInputs, datumResults);
                        datumROI2D.Visibility = Visibility.Visible;
                        datumROI2D.ROISelectedEvent += OnDatumROISelectedEvent;
                        datumROI2D.LocationChangedEvent += OnDatumROILocationChangedEvent;
                        _2DImageScrollArea.Children.Add(datumROI2D);
                        _DatumROIs.Add(datumROI2D);
                    }
                }
            }

            // Every datum is sent, not only the ones changed here.
            SendDatumsToSensor();

            _DatumLiveStatusPanelUserControl.UpdateAllEntryInputs();

            _Show2DAnnotations = true;
            // Clearing _DatumsResultsReceived makes the next status update request a 3D redraw
            // even if no latch state changed.
            _DatumsResultsReceived = false;
            _Datums3DRefresh = true;
            ReRenderTOFCapture(_DisplayParameters, _RenderSelection, _ValueSelection, _DataSourceSelection);
        }

        /// <summary>
        /// Sets the selected datum's minimum passing result to 80% of its current result.
        /// </summary>
        private void _OnTeachLowerPassingValueDatumButtonClicked(object sender, RoutedEventArgs e)
        {
            int minimumDatumPassingResult = 0;

            if (_SelectedDatumInputs == null)
            {
                return;
            }
            if (_SelectedDatumResults == null)
            {
                return;
            }

            minimumDatumPassingResult = _SelectedDatumInputs.MinimumPassingResult;
            // A result below 4 leaves the minimum unchanged.
            if (_SelectedDatumResults.Result >= 4)
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // neighbour: a result of 50 gives 40, and 7 gives 5.6, which becomes 6. If this
                // reaches the maximum, it is pulled just below it: with a result of 50 and a
                // maximum of 40, the minimum becomes 39.
                minimumDatumPassingResult = Convert.ToInt32(_SelectedDatumResults.Result * 0.8);
                if (minimumDatumPassingResult >= _SelectedDatumInputs.MaximumPassingResult)
                {
                    minimumDatumPassingResult = _SelectedDatumInputs.MaximumPassingResult - 1;
                }
                // Only a changed value updates the text box and live status panel and is sent to
                // the sensor.
                if (minimumDatumPassingResult != _SelectedDatumInputs.MinimumPassingResult)
                {
                    _SelectedDatumInputs.MinimumPassingResult = minimumDatumPassingResult;
                    _DatumInputMinimumPassingValueTextBox.Text = _SelectedDatumInputs.MinimumPassingResult.ToString();
                    _DatumLiveStatusPanelUserControl.UpdateSelectedEntryInputs();
                    SendSelectedDatumParameters();
                }
            }
        }

        /// <summary>
        /// Sets the selected datum's maximum passing result to 120% of its current result when that
        /// result is at least 4. A result of 50 gives 60, and 4 gives 4.8, which becomes 5.
        /// </summary>
        private void _OnTeachUpperPassingValueDatumButtonClicked(object sender, RoutedEventArgs e)
        {
            int maximumPixelCount = 0;

            if (_SelectedDatumInputs == null)
            {
                return;
            }
            if (_SelectedDatumResults == null)
            {
                return;
            }

            maximumPixelCount = _SelectedDatumInputs.MaximumPassingResult;
            if (_SelectedDatumResults.Result >= 4)
            {
                maximumPixelCount = Convert.ToInt32(_SelectedDatumResults.Result * 1.2);
                // The new maximum is kept above the minimum: with a result of 50 and a minimum of
                // 70, it becomes 71.
                if (maximumPixelCount <= _SelectedDatumInputs.MinimumPassingResult)
                {
                    maximumPixelCount = _SelectedDatumInputs.MinimumPassingResult + 1;
                }
                if (maximumPixelCount != _SelectedDatumInputs.MaximumPassingResult)
                {
                    _SelectedDatumInputs.MaximumPassingResult = maximumPixelCount;
                    _DatumInputMaximumPassingValueTextBox.Text = _SelectedDatumInputs.MaximumPassingResult.ToString();
                    _DatumLiveStatusPanelUserControl.UpdateSelectedEntryInputs();
                    SendSelectedDatumParameters();
                }
            }
        }

        /// <summary>
        /// After the import, the datums are pushed to the sensor only when it is connected and at
        /// least one datum was read. A failed or empty import sends nothing, so the sensor's datums
        /// stay as they were.
        /// </summary>
        private void OnImportDatumsButtonClicked(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = null;

            openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DefaultExt = "txt";
            openFileDialog.Multiselect = false;
            var openFileDialogResult = openFileDialog.ShowDialog();
            if (openFileDialogResult == false)
            {
                return;
            }

            ImportDatumsFile(openFileDialog.FileName, _SensorApplicationConfig.MaximumDatums);

            if (_DatumInputs.Count > 0 && _bannerCommandPort.IsConnected)
            {
                SendDatumsToSensor();
            }
        }

        private void OnExportDatumsButtonClicked(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = null;

            saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.DefaultExt = "txt";
            // The dialog asks before replacing an existing file; ExportDatumsFile itself
            // overwrites without asking.
            saveFileDialog.OverwritePrompt = true;
            var saveFileDialogResult = saveFileDialog.ShowDialog();

            if (saveFileDialogResult == false)
            {
                return;
            }

            ExportDatumsFile(saveFileDialog.FileName);
        }

        /// <summary>
        /// Replaces the lists with datums read from sensor slots 0 to MaximumDatums - 1, sending
        /// one "get datum" per slot.
        /// </summary>
        private bool ReadDatumsFromSensor(bool synchDatumsToUserControls, ref string errorInfo)
        {
            string commandString = "";
            string commandResponse = "";
            bool commandError = false;

            // The connection is checked before the lists are cleared, so a call made while
            // disconnected leaves the current datums untouched.
            if (_bannerCommandPort.IsConnected == false)
            {
                errorInfo = "Attempt to read Datums when not connected";
                return false;
            }

            _DatumInputs.Clear();
            _DatumResults.Clear();
            _DatumInputsAdvancedSensorSpecificsStackPanel.Visibility = Visibility.Collapsed;
            for (int index = 0; index < _SensorApplicationConfig.MaximumDatums; index++)
            {
                commandString = "get datum " + index.ToString();
                if (_bannerCommandPort.ExecuteRawCommand(commandString, out commandResponse))
                {
                    // A reply containing "NOT USED" in any letter case marks an empty slot and is
                    // skipped. A reply that ParseSensorConfigurationIntoList can't read adds
                    // nothing and is not reported.
                    if (commandResponse.ToUpper().Contains("NOT USED") == false)
                    {
                        ParseSensorConfigurationIntoList(commandResponse, index);
                    }
                }
                else
                {
                    // The first failed command stops the loop. Its response becomes errorInfo and
                    // the method returns false, while datums read before it stay in the lists.
                    commandError = true;
                    break;
                }
            }
            if (commandError)
            {
                errorInfo = commandResponse;
            }
            return !commandError;
        }

        /// <summary>
        /// Writes every datum to the sensor, sending "do datumDisable 255" first; if that command
        /// fails, a message is shown and no datum is written. It returns false only for an empty
        /// list, no connection or that first failure. Once writes were attempted it returns true,
        /// and a write error reaches the user only through the message box.
        /// </summary>
        private bool SendDatumsToSensor()
        {
            string commandString = "";
            string commandResponse = "";
            bool commandError = false;

            if (_DatumInputs.Count <= 0)
            {
                return false;
            }

            if (_bannerCommandPort.IsConnected == false)
            {
                return false;
            }

            // Import and Export are disabled while the commands run, and re-enabled on every path
            // that gets past this point.
            _DatumsImportButton.IsEnabled = false;
            _DatumsExportButton.IsEnabled = false;

            commandString = "do datumDisable 255";
            if (_bannerCommandPort.ExecuteRawCommand(commandString, out commandResponse) == false)
            {
                MessageBox.Show("There was an error reseting datums on the sensor." + Environment.NewLine + commandResponse, "Error Reseting Datums On Sensor", MessageBoxButton.OK);
                _DatumsImportButton.IsEnabled = true;
                _DatumsExportButton.IsEnabled = _DatumInputs.Count > 0;
                return false;
            }

            for (int index = 0; index < _DatumInputs.Count; index++)
            {
                // Datums go out in list order. The first failing write stops the loop, so the
                // datums after it are not sent, and its response is shown below.
                commandString = "set datum {" + DatumToCommandString(_DatumInputs[index]) + "}";
                if (_bannerCommandPort.ExecuteRawCommand(commandString, out commandResponse) == false)
                {
                    commandError = true;
                    break;
                }
            }
            if (commandError)
            {
                MessageBox.Show("There was an error writing datums To Sensor." + Environment.NewLine + commandResponse, "Error Writing Datums To Sensor", MessageBoxButton.OK);
            }

            _DatumsImportButton.IsEnabled = true;
            _DatumsExportButton.IsEnabled = _DatumInputs.Count > 0;
            return true;
        }

        private void UpdateSelectedDatumInformation(TOFCapture capture, DatumInputs inputs, DatumResults results)
        {
            if( capture == null )
            {
                capture = GetDisplayedCapture();
            }
        }

        /// <summary>
        /// Moves the selected datum's on-screen ROI to match its inputs.
        /// </summary>
        private void UpdateSelectedDatumROIPlacement()
        {
            if (_SelectedDatumInputs == null)
            {
                return;
            }

            // A Rectangle3D ROI has no overlay control, so only the 3D redraw flag is set.
            if (_SelectedDatumInputs.ROI.Type == ROIType.Rectangle3D)
            {
                _Datums3DRefresh = true;
                return;
            }

            // Every overlay bound to the selected inputs has its location and state updated.
            foreach (var datumROI in _DatumROIs)
            {
                if (datumROI.Inputs == _SelectedDatumInputs)
                {
                    datumROI.UpdateLocation();
                    datumROI.UpdateState();
                }
            }
        }

        /// <summary>
        /// Handles a capture from the connected sensor. It recomputes each datum's result and 2D
        /// annotations, takes each latched state from the capture's DatumStates bits, refreshes the
        /// panels and overlays, and decides whether the 3D view must be redrawn.
        /// </summary>
        private void UpdateDatumsApplicationStatus(TOFCapture tofCapture)
        {
            DatumInputs datumInputs = null;
            DatumResults datumResults = null;
            byte datumStateArrayIndex = 0, bitIndex = 0, bitMask = 0, datumArrayValue = 0;
            bool datumStateLatch = false;

            for (int index = 0; index < _DatumInputs.Count; index++)
            {
                datumInputs = _DatumInputs[index];
                datumResults = _DatumResults[index];

                if( datumInputs.ROI.Type == ROIType.Rectangle2D )
                {
                    Datum.ComputeDatum2DRectangle(tofCapture, datumInputs, datumResults, false);
                    // Annotations are reset before annotating so that marks from the previous
                    // capture do not remain.
                    datumResults.Annotations.Reset();
                    Datum.AnnotateDatum2DRectangle(tofCapture, datumInputs, datumResults);
                }
                else if (datumInputs.ROI.Type == ROIType.Circle2D)
                {
                    Datum.ComputeDatum2DCircle(tofCapture, datumInputs, datumResults, false);
                    datumResults.Annotations.Reset();
                    Datum.AnnotateDatum2DCircle(tofCapture, datumInputs, datumResults);
                }
                else if( datumInputs.ROI.Type == ROIType.Rectangle3D )
                {
                    // A 3D datum gets a result but no 2D annotation.
                    Datum.ComputeDatum3D(tofCapture, datumInputs, datumResults, false);
                }

                // Map the datum bit to it's corresponding byte value and check to see if it's latched state
                datumStateArrayIndex = Convert.ToByte((datumInputs.RegisterBitIndex - 1) / 8);
                // RegisterBitIndex counts from 1 across a byte array, 8 bits per byte, with bit 0
                // as the lowest. Index 1 is byte 0 mask 1, 8 is byte 0 mask 128, 9 is byte 1 mask
                // 1, and 20 is byte 2 mask 8. The index must be at least 1, because for 0 the
                // remainder is -1 and Convert.ToByte throws OverflowException.
                bitIndex = Convert.ToByte((datumInputs.RegisterBitIndex - 1) % 8);
                bitMask = Convert.ToByte(1 << bitIndex);
                datumArrayValue = tofCapture.SensorParameters.DatumStates[datumStateArrayIndex];
                // The datum counts as latched only when its bit is set.
                datumStateLatch = (datumArrayValue & bitMask) == bitMask;
                datumResults.LatchedState = datumStateLatch;
            }

            _DatumMapEntriesPanelUserControl.UpdateAllResults();
            _DatumLiveStatusPanelUserControl.UpdateAllEntriesResults();
            for (int index = 0; index < _DatumROIs.Count; index++)
            {
                _DatumROIs[index].UpdateState();
            }
            foreach (var datum3D in _Rendered3DDatums)
            {
                // A 3D datum is redrawn when its latch state differs from the state it was last
                // drawn with.
                if (datum3D.RenderedLatchState != datum3D.Results.LatchedState)
                {
                    _Datums3DRefresh = true;
                }
            }

            // The first results after _DatumsResultsReceived was cleared always request a 3D
            // redraw, and the flag then stays true until something clears it.
            if (_DatumsResultsReceived == false)
            {
                _Datums3DRefresh = true;
            }
            _DatumsResultsReceived = true;
        }

        /// <summary>
        /// Works like UpdateDatumsApplicationStatus, but passes true as the compute methods' last
        /// argument and caps each datum's result history. No bits are read from DatumStates;
        /// Datum.UpdateDatumState is called for each datum instead. _GoodStreaks and _BadStreaks
        /// are cleared at the start of every call.
        /// </summary>
        private void UpdateDatumsApplicationStatusOffline(TOFCapture tofCapture, bool reRenderCapture)
        {
            DatumInputs datumInputs = null;
            DatumResults datumResults = null;

            _GoodStreaks.Clear();
            _BadStreaks.Clear();

            for (int index = 0; index < _DatumInputs.Count; index++)
            {
                datumInputs = _DatumInputs[index];
                datumResults = _DatumResults[index];

                if ( datumInputs.ROI.Type == ROIType.Rectangle2D )
                {
                    Datum.ComputeDatum2DRectangle(tofCapture, datumInputs, datumResults, true);
                    datumResults.Annotations.Reset();
                    Datum.AnnotateDatum2DRectangle(tofCapture, datumInputs, datumResults);
                }
                if (datumInputs.ROI.Type == ROIType.Circle2D)
                {
                    Datum.ComputeDatum2DCircle(tofCapture, datumInputs, datumResults, true);
                    datumResults.Annotations.Reset();
                    Datum.AnnotateDatum2DCircle(tofCapture, datumInputs, datumResults);
                }
                else if ( datumInputs.ROI.Type == ROIType.Rectangle3D )
                {
                    Datum.ComputeDatum3D(tofCapture, datumInputs, datumResults, true);
                }

                // Entries are removed from the front until no more than
                // DATUM_TREND_QUEUE_MAX_LENGTH remain.
                while (datumResults.ResultHistoryList.Count > DATUM_TREND_QUEUE_MAX_LENGTH)
                {
                    datumResults.ResultHistoryList.RemoveAt(0);
                }
                Datum.UpdateDatumState(datumInputs, datumResults);
            }

            for (int index = 0; index < _DatumROIs.Count; index++)
            {
                _DatumROIs[index].UpdateState();
            }
            _DatumMapEntriesPanelUserControl.UpdateAllResults();
            _DatumLiveStatusPanelUserControl.UpdateAllEntriesResults();
            foreach (var datum3D in _Rendered3DDatums)
            {
                if (datum3D.RenderedLatchState != datum3D.Results.LatchedState)
                {
                    _Datums3DRefresh = true;
                }
            }
            if (_DatumsResultsReceived == false)
            {
                _Datums3DRefresh = true;
            }
            _DatumsResultsReceived = true;
        }

        /// <summary>
        /// Brings a datum's settings back into range after its operation or ROI type changed, and
        /// rebuilds its 2D overlay.
        /// </summary>
        private void RunStandardAutoAdjustments(DatumInputs inputs, DatumResults results)
        {
            DatumROIUserControl datumROIUserControl = null;
            int passingMinValue = 0, passingMaxValue = 0;
            
            // If more than one overlay is bound to these inputs, the loop keeps the last one.
            for (int datumROIIndex = 0; datumROIIndex < _DatumROIs.Count; datumROIIndex++)
            {
                if (_DatumROIs[datumROIIndex].Inputs == inputs)
                {
                    datumROIUserControl = _DatumROIs[datumROIIndex];
                }
            }
            if (datumROIUserControl != null)
            {
                // The old overlay and its annotations are removed for every ROI type, so a datum
                // switched to 3D is left with no 2D overlay.
                datumROIUserControl.ROISelectedEvent -= OnDatumROISelectedEvent;
                datumROIUserControl.LocationChangedEvent -= OnDatumROILocationChangedEvent;
                _DatumROIs.Remove(datumROIUserControl);
                _2DImageScrollArea.Children.Remove(datumROIUserControl);
            }

            _2DAnnotationMatrices.Remove(results.Annotations);
            // Example: Lower 500 and Upper 400 become Lower 390. Lower 50 and Upper 60 become
            // Lower 100 and then Upper 110. An Upper of 5000 is cut to 3000.
            if (inputs.ROI.Type == ROIType.Rectangle3D)
            {
                if (inputs.LowerThreshold >= inputs.UpperThreshold)
                {
                    inputs.LowerThreshold = inputs.UpperThreshold - 10;
                }
                if (inputs.LowerThreshold <= 100)
                {
                    inputs.LowerThreshold = 100;
                }
                if (inputs.UpperThreshold <= inputs.LowerThreshold)
                {
                    inputs.UpperThreshold = inputs.LowerThreshold + 10;
                }
                if (inputs.UpperThreshold > 3000)
                {
                    inputs.UpperThreshold = 3000;
                }
                _Datums3DRefresh = true;
            }
            else if (inputs.ROI.Type == ROIType.Circle2D)
            {
                // Only the circle's center is limited before its annotation and overlay are
                // rebuilt; the radius is not.
                if (inputs.ROI.CX < 0) { inputs.ROI.CX = 0; }
                if (inputs.ROI.CX > 271) { inputs.ROI.CX = 271; }
                if (inputs.ROI.CY < 0) { inputs.ROI.CY = 0; }
                if (inputs.ROI.CY > 208) { inputs.ROI.CY = 207; }

                results.Annotations.InitializeCircle(inputs.ROI.CX, inputs.ROI.CY, inputs.ROI.SizeX);
                results.Annotations.Reset();
                _2DAnnotationMatrices.Add(results.Annotations);
                datumROIUserControl = new DatumROIUserControl(_2DCursorAreaOverlay);
                datumROIUserControl.SetLocation(inputs, results);
                datumROIUserControl.Visibility = Visibility.Visible;
                datumROIUserControl.ROISelectedEvent += OnDatumROISelectedEvent;
                datumROIUserControl.LocationChangedEvent += OnDatumROILocationChangedEvent;
                _DatumROIs.Add(datumROIUserControl);
                _2DImageScrollArea.Children.Add(datumROIUserControl);
                _Datums3DRefresh = true;
            }
            else if (inputs.ROI.Type == ROIType.Rectangle2D)
            {
                // The rectangle's center is clamped to 0..271 and 0..207. Its size is not limited,
                // so an edge can still lie outside that range.
                if (inputs.ROI.CX < 0) { inputs.ROI.CX = 0; }
                if (inputs.ROI.CX > 271) { inputs.ROI.CX = 271; }
                if (inputs.ROI.CY < 0) { inputs.ROI.CY = 0; }
                if (inputs.ROI.CY > 207) { inputs.ROI.CY = 207; }

                // The corner is the center less half the size, using integer division, as in the
                // synchronize handler.
                results.Annotations.InitializeRectangle(inputs.ROI.CX - inputs.ROI.SizeX / 2, inputs.ROI.CY - inputs.ROI.SizeY / 2, inputs.ROI.SizeX, inputs.ROI.SizeY);
                results.Annotations.Reset();
                _2DAnnotationMatrices.Add(results.Annotations);
                datumROIUserControl = new DatumROIUserControl(_2DCursorAreaOverlay);
                datumROIUserControl.SetLocation(inputs, results);
                datumROIUserControl.Visibility = Visibility.Visible;
                datumROIUserControl.ROISelectedEvent += OnDatumROISelectedEvent;
                datumROIUserControl.LocationChangedEvent += OnDatumROILocationChangedEvent;
                _DatumROIs.Add(datumROIUserControl);
                _2DImageScrollArea.Children.Add(datumROIUserControl);
                _Datums3DRefresh = true;
            }

            // The passing range is ordered first and then clamped. A minimum and maximum of 50 and
            // 50 give a maximum of 60, after which each end is limited to the extents
            // GetPassingExtents reports.
            if (inputs.MinimumPassingResult >= inputs.MaximumPassingResult)
            {
                inputs.MaximumPassingResult = inputs.MinimumPassingResult + 10;
            }
            inputs.GetPassingExtents(ref passingMinValue, ref passingMaxValue);
            if (inputs.MinimumPassingResult < passingMinValue) { inputs.MinimumPassingResult = passingMinValue; }
            if (inputs.MaximumPassingResult > passingMaxValue) { inputs.MaximumPassingResult = passingMaxValue; }

            if (inputs.LowerThreshold >= inputs.UpperThreshold)
            {
                inputs.UpperThreshold = inputs.LowerThreshold + 10;
            }
            // The same two locals are reused for the threshold extents. Thresholds are ordered by
            // raising Upper to Lower + 10, then clamped.
            inputs.GetThresholdExtents(ref passingMinValue, ref passingMaxValue);
            if (inputs.LowerThreshold < passingMinValue) { inputs.LowerThreshold = passingMinValue; }
            if (inputs.UpperThreshold > passingMaxValue) { inputs.UpperThreshold = passingMaxValue; }
        }

        /// <summary>
        /// Applies the operation chosen in the type combo box to the selected datum and sends it to
        /// the sensor.
        /// </summary>
        private void OnDatumInputSensorTypeComboBoxChanged(object sender, SelectionChangedEventArgs e)
        {
            string comboBoxText = "";

            // While _DatumInhibitComboBoxEventDepth is above zero, changes to the combo box are
            // ignored. Nothing happens either when no register bit is selected or when there is no
            // selection.
            if (_DatumInhibitComboBoxEventDepth > 0)
            {
                return;
            }
            if (_DatumInputSensorTypeComboBox == null)
            {
                return;
            }
            if (_SelectedRegisterBitIndex < 1)
            {
                return;
            }
            if (_DatumInputSensorTypeComboBox.SelectedItem == null)
            {
                return;
            }
            // A selected item that is not a string gives null and matches no case; then only the
            // live status panel is updated below.
            comboBoxText = _DatumInputSensorTypeComboBox.SelectedItem as string;
            switch (comboBoxText)
            {
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_DISABLED:
                    // Disabling skips the automatic adjustments and only updates the display and
                    // the sensor.
                    _SelectedDatumInputs.DatumOperation = DatumOperationType.DISABLED;
                    _SelectedDatumInputs.IsEnabled = false;
                    ShowDisabledDatumState();
                    SendSelectedDatumParameters();
                    break;
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_AVERAGE_VALUE:
                    _SelectedDatumInputs.DatumOperation = DatumOperationType.AVERAGE;
                    // Each enabled case runs the same order: adjust, then synchronize the inputs,
                    // then send, so the sensor receives the adjusted values.
                    RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                    SynchronizeDatumInputs(_SelectedDatumInputs);
                    SendSelectedDatumParameters();
                    break;
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_INSIDE_RANGE_COUNT:
                    _SelectedDatumInputs.DatumOperation = DatumOperationType.INSIDE_RANGE_COUNT;
                    RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                    SynchronizeDatumInputs(_SelectedDatumInputs);
                    SendSelectedDatumParameters();
                    break;
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_OUTSIDE_RANGE_COUNT:
                    _SelectedDatumInputs.DatumOperation = DatumOperationType.OUTSIDE_RANGE_COUNT;
                    RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                    SynchronizeDatumInputs(_SelectedDatumInputs);
                    SendSelectedDatumParameters();
                    break;
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_VALID_PIXEL_COUNT:
                    _SelectedDatumInputs.DatumOperation = DatumOperationType.VALID_PIXEL_COUNT;
                    RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                    SynchronizeDatumInputs(_SelectedDatumInputs);
                    SendSelectedDatumParameters();
                    break;
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_INVALID_PIXEL_COUNT:
                    _SelectedDatumInputs.DatumOperation = DatumOperationType.INVALID_PIXEL_COUNT;
                    // These operations need a 2D ROI: a 3D ROI is switched to Rectangle2D, and an
                    // existing circle is kept.
                    if (_SelectedDatumInputs.ROI.Type != ROIType.Rectangle2D && _SelectedDatumInputs.ROI.Type != ROIType.Circle2D)
                    {
                        _SelectedDatumInputs.ROI.Type = ROIType.Rectangle2D;
                    }
                    RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                    SynchronizeDatumInputs(_SelectedDatumInputs);
                    SendSelectedDatumParameters();
                    break;
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_EXCLUSION_MASK_2D:
                    _SelectedDatumInputs.DatumOperation = DatumOperationType.EXCLUSION_MASK_2D;
                    if (_SelectedDatumInputs.ROI.Type != ROIType.Rectangle2D && _SelectedDatumInputs.ROI.Type != ROIType.Circle2D)
                    {
                        _SelectedDatumInputs.ROI.Type = ROIType.Rectangle2D;
                    }
                    RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                    SynchronizeDatumInputs(_SelectedDatumInputs);
                    SendSelectedDatumParameters();
                    break;
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_EXCLUSION_MASK_3D:
                    _SelectedDatumInputs.DatumOperation = DatumOperationType.EXCLUSION_MASK_3D;
                    // 3D operations force a 3D rectangle on the corrected Z image. This is set
                    // before RunStandardAutoAdjustments so that it applies the 3D threshold limits
                    // and drops any 2D overlay.
                    _SelectedDatumInputs.ROI.Type = ROIType.Rectangle3D;
                    _SelectedDatumInputs.ImageSource = ImageSourceType.CORRECTED_Zmm;
                    RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                    SynchronizeDatumInputs(_SelectedDatumInputs);
                    SendSelectedDatumParameters();
                    break;
                case BANNER_SENSOR_DATUM_INPUT_COMBO_BOX_OPERATION_TYPE_BOX_DETECTION_3D:
                    _SelectedDatumInputs.DatumOperation = DatumOperationType.BOX_DETECTION_3D;
                    _SelectedDatumInputs.ROI.Type = ROIType.Rectangle3D;
                    _SelectedDatumInputs.ImageSource = ImageSourceType.CORRECTED_Zmm;
                    RunStandardAutoAdjustments(_SelectedDatumInputs, _SelectedDatumResults);
                    SynchronizeDatumInputs(_SelectedDatumInputs);
                    SendSelectedDatumParameters();
                    break;
            }
            // The live status panel is updated in every case, including a selection that matched
            // no case.
            _DatumLiveStatusPanelUserControl.UpdateSelectedEntryInputs();
        }
    }
}

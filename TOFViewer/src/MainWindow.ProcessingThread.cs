/*
 * Runs the main window's background processing loop and the scan that fills the calibration serial
 * number selector. Each time _ProcessingResetEvent is signalled, the loop reads one TOF3D capture
 * from the port into a pooled or new BannerCapture. It fills in missing amplitude, distance and
 * Cartesian data, may run the correction pipeline, applies vignette removal and the override
 * transform, and computes statistics before handing the capture to the live view. In the same pass
 * it reads the industrial protocol map and any newer protocol data capture, using the same raw
 * buffer and reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;

using TOF3DLibrary;

namespace TOFViewer
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Loops until a wake-up finds _ProcessingThreadStop set. Each wake-up handles at most one
        /// TOF3D frame, one protocol map and one protocol data capture, in that order.
        /// </summary>
        private void ThreadBody()
        {
            while (true)
            {
                // Wait for trigger from port manager
                _ProcessingResetEvent.WaitOne();

                if (_ProcessingThreadStop)
                {
                    // The flag is cleared before returning, so the next run of this loop does not
                    // stop on its first wake-up.
                    _ProcessingThreadStop = false;
                    return;
                }

                // Raised for the duration of one pass and lowered at the end of the loop body, so
                // other code can tell whether a pass is in progress.
                _ProcessingThreadWorking = true;

                // Elapsed time used for the temperature trend charts
                long compDeltaT = _TemperatureTrendStopwatch.ElapsedMilliseconds;

                // These locals are reset on every pass. bc starts null so that the pool lookup
                // below decides between reusing an object and allocating one.
                BannerCapture bc = null;
                IndustrialProtocolDataCapture ipd = null;
                int length = 0;
                UInt16 appID = 0;
                bool resetPipelineCompute = false;
                bool hasX = false, hasP = false;
                UInt32 parameterHash = 0;
                UInt32 frameCounter = 0; ;

                // Process all raw data in the buffer
                // A port for TOF3D capture streams
                // A port for each device's hosted Modbus map
                if (_bannerCapturePort.ReadTOF3DData(_RawDataBuffer, ref length, ref appID, ref parameterHash, ref frameCounter))
                {
                    // Takes the first BannerCapture from the shared pool and drops any other
                    // capture types ahead of it. For example, the pool [ipd, ipd, bc1, bc2]
                    // becomes [bc2], and bc1 is reused.
                    lock (_CaptureLock)
                    {
                        while (_CapturePool.Count > 0)
                        {
                            if (_CapturePool[0] is BannerCapture)
                            {
                                bc = _CapturePool[0] as BannerCapture;
                                _CapturePool.RemoveRange(0, 1);
                                break;
                            }
                            else
                            {
                                _CapturePool.RemoveRange(0, 1);
                            }
                        }
                    }

                    // Restarted after the pool lock is released, so waiting on the lock is not
                    // counted. It is stopped just before the capture is handed off.
                    _CaptureComputeStopwatch.Restart();
                    if (bc == null)
                    {
                        bc = new BannerCapture();
                    }
                    else
                    {
                        // A reused capture is cleared first so that data sets from its previous
                        // frame are not taken as present in this one.
                        bc.ResetAll();
                    }

                    // resetPipelineCompute is latched into _PipelineInputsChanged. That field is
                    // cleared only after a pipeline run, so a change reported on a frame that
                    // skips the pipeline is still seen by the next run.
                    if (bc.ParseFromStream(_SensorApplicationID, _SensorID, _RawDataReader, length, _bannerCapturePort.FrameNumber, parameterHash, frameCounter, _SensorParameters, ref resetPipelineCompute))
                    {
                        _SensorParameters.DevicePartNumber = _SensorDevicePartNumber;
                        if (resetPipelineCompute) _PipelineInputsChanged = true;
                        // Amplitude and distance are derived only when all four phase images are
                        // present and the stream lacks raw amplitudes or raw radial distances.
                        // Statistics are still computed whenever the four phases exist.
                        if (bc.HasDataPackage(TOFCapture.DATA_SET_DCS_0) && bc.HasDataPackage(TOFCapture.DATA_SET_DCS_90) && bc.HasDataPackage(TOFCapture.DATA_SET_DCS_180) && bc.HasDataPackage(TOFCapture.DATA_SET_DCS_270))
                        {
                            bc.ComputeDCSStatistics();
                            if (!bc.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES) || !bc.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES))
                            {
                                if (_DisplayParameters.DCStoAmpDistanceLUTEnabled)
                                {
                                    // The lookup table is reinitialized on every such frame, using
                                    // the current capture's modulation frequency.
                                    _TOFDepthLUT.Initialize(bc.SensorParameters.ModulationFrequencyHz, 1000);
                                    bc.ComputeDCSToAmplitudeAndDistance(_TOFDepthLUT);
                                }
                                else
                                {
                                    bc.ComputeDCSToAmplitudeAndDistance();
                                }
                            }
                        }

                        // if distance is only (1) on the stream compute X, Y, Z coordinates from it
                        // if complete X, Y, Z information is available (Version 0 and Version 1 capture
                        // have it), then do not compute them but leave them as they are in the stream
                        // The Pipeline step will properly pair the information.
                        if (bc.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES))
                        {
                            // Cartesian coordinates are derived when any one of X, Y or Z is
                            // missing. The second argument selects raw (false) or corrected (true)
                            // data.
                            if (!bc.HasDataPackage(TOFCapture.DATA_SET_RAW_Xs) || !bc.HasDataPackage(TOFCapture.DATA_SET_RAW_Ys) || !bc.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs))
                            {
                                ApplyPolarToCartesionTransform(bc, false);
                            }
                        }

                        // same logic as above for output distance 2
                        if (bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES))
                        {
                            if (!bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) || !bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) || !bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
                            {
                                ApplyPolarToCartesionTransform(bc, true);
                            }
                        }


                        // The local pipeline runs only when none of the five corrected data sets
                        // arrived in the stream, so corrected data already on the stream is not
                        // recomputed.
                        if (_PipelineComputeEnabled && !bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) && !bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES) && !bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) && !bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) && !bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
                        {
                            RunBannerCapturePipeline(bc, _PipelineInputsChanged, false);
                            _PipelineInputsChanged = false;
                        }

                        if (bc.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES) && _DisplayParameters.VignetteRemovalEnabled)
                        {
                            // The vignette centre is half the image size; a 320 by 240 image gives
                            // a centre of (160, 120). The model is rebuilt from this capture's
                            // coefficients on every frame.
                            _TOFAmplitudeVignette.Initialize(
                                Convert.ToInt32(bc.SensorParameters.ImageWidth),
                                Convert.ToInt32(bc.SensorParameters.ImageHeight),
                                Convert.ToInt32(bc.SensorParameters.ImageWidth / 2),
                                Convert.ToInt32(bc.SensorParameters.ImageHeight / 2),
                                bc.SensorParameters.VignetteA,
                                bc.SensorParameters.VignetteB,
                                bc.SensorParameters.VignetteC);
                            bc.RemoveRawAmplitudeVignette(_TOFAmplitudeVignette);
                        }

                        // hasX and hasP are computed after vignette removal and before the
                        // override transform. They record whether any raw or any corrected set
                        // exists and tell the statistics step which groups to process.
                        hasX = bc.HasDataPackage(TOFCapture.DATA_SET_RAW_AMPLITUDES) ||
                            bc.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES) ||
                            bc.HasDataPackage(TOFCapture.DATA_SET_RAW_Xs) ||
                            bc.HasDataPackage(TOFCapture.DATA_SET_RAW_Ys) ||
                            bc.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs);

                        hasP = bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES) ||
                            bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_RADIAL_DISTANCES) ||
                            bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Xs) ||
                            bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Ys) ||
                            bc.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs);

                        //Override point cloud stuff
                        if(_IncomingOverridePointCloud && _IncomingOverrideTransform.IsAssigned) //Exists && Loaded from edit
                        {
                            // The override transform is applied to both the raw (false) and the
                            // corrected (true) point cloud.
                            bc.TransformPointCloud(_IncomingOverrideTransform, false);
                            bc.TransformPointCloud(_IncomingOverrideTransform, true);
                        }

                        ComputePipelineStatistics(bc, hasX, hasP);

                        // Called every frame with the current _CursorProfileSamples value.
                        _CursorProfileTrend.Initialize(_CursorProfileSamples, false);

                        _CaptureComputeStopwatch.Stop();
                        _CaptureComputeMsec = _CaptureComputeStopwatch.ElapsedMilliseconds;

                        AddNewLiveCapture(bc);

                        // The trend window is converted from seconds to milliseconds, so 60
                        // seconds gives 60000. Each trend receives compDeltaT, which was read at
                        // the start of this pass.
                        _TemperatureTrend1.Initialize(_TemperatureProfileTimeSeconds * 1000, _TemperatureProfileSamples, false);
                        _TemperatureTrend2.Initialize(_TemperatureProfileTimeSeconds * 1000, _TemperatureProfileSamples, false);
                        _TemperatureTrend3.Initialize(_TemperatureProfileTimeSeconds * 1000, _TemperatureProfileSamples, false);
                        _TemperatureTrend4.Initialize(_TemperatureProfileTimeSeconds * 1000, _TemperatureProfileSamples, false);
                        _TemperatureTrend1.Update(compDeltaT, _SensorParameters.Temperature1);
                        _TemperatureTrend2.Update(compDeltaT, _SensorParameters.Temperature2);
                        _TemperatureTrend3.Update(compDeltaT, _SensorParameters.Temperature3);
                        _TemperatureTrend4.Update(compDeltaT, _SensorParameters.Temperature4);
                    }
                }

                // Runs whether or not a TOF3D frame was read. Because the buffer and the length
                // variable are shared, the reader is rewound to zero before parsing.
                if (_bannerCapturePort.ReadIndustrialProtocolMap(_RawDataBuffer, ref length))
                {
                    _RawDataReader.BaseStream.Position = 0;
                    _IndustrialProtocolCapture.ParseFromStream(_RawDataReader, length);
                }

                // Protocol data is read only when the port has received more captures than the
                // last index handled. The read advances _IndustrialProtocolDataCaptureEventIndex
                // through its ref argument.
                if (_bannerCapturePort.ModbusDataCapturesReceived > _IndustrialProtocolDataCaptureEventIndex)
                {
                    if (_bannerCapturePort.ReadIndustrialProtocolData(_RawDataBuffer, ref length, ref _IndustrialProtocolDataCaptureEventIndex))
                    {
                        ipd = null;
                        lock (_IndustrialProtocolDataCaptureLock)
                        {
                            // The break means at most the head of the pool is taken. When the pool
                            // is empty, a new capture is created below.
                            while (_IndustrialProtocolDataCapturePool.Count > 0)
                            {
                                ipd = _IndustrialProtocolDataCapturePool[0];
                                _IndustrialProtocolDataCapturePool.RemoveRange(0, 1);
                                break;
                            }
                        }
                        if (ipd == null) ipd = new IndustrialProtocolDataCapture();
                        _RawDataReader.BaseStream.Position = 0;
                        if (ipd.ParseFromStream(_RawDataReader, length, _IndustrialProtocolDataCaptureEventIndex))
                        {
                            // Only captures that parse successfully reach the live view. A failed
                            // one is neither added nor returned to the pool here.
                            AddNewLiveCapture(ipd);
                        }
                    }
                }

                _ProcessingThreadWorking = false;
            }
        }

        /// <summary>
        /// Looks at the set of calibration tables selectable by the user when live viewing
        /// This is the same set that would need to be present to perform the pipeline processing.
        /// Selections are made per sensor serial number and required tables include (7) lens calibration
        /// files and 1 XML lens intensity calibration.
        /// </summary>
        private void PreLoadCalibrationSelections()
        {
            // The list is rebuilt from scratch on each call, so serial numbers whose folders have
            // disappeared drop out.
            _CalibrationSerialNumberComboBox.Items.Clear();
            string[] calibrationDirArray, calibrationFileArray;
            string SN = "";
            // If the root folder cannot be listed, the rerun button is hidden and the selector
            // stays empty.
            try { calibrationDirArray = Directory.GetDirectories(CALIBRATION_FILE_SEARCH_PATH, "*.*", SearchOption.TopDirectoryOnly); }
            catch (Exception) { _ReRunPipelineButton.Visibility = System.Windows.Visibility.Collapsed; return; }
            for (int j = 0; j < calibrationDirArray.Length; j++)
            {
                SN = calibrationDirArray[j];
                // Strips the root path and one separator. With a root of "Cal", the entry
                // "Cal\ENG01" becomes "ENG01".
                if (SN.StartsWith(CALIBRATION_FILE_SEARCH_PATH)) SN = SN.Remove(0, CALIBRATION_FILE_SEARCH_PATH.Length + 1);
                // Only folders whose names start with "ENG" are considered, in any letter case.
                if (SN.ToUpper().StartsWith("ENG"))
                {
                    calibrationFileArray = Directory.GetFiles(calibrationDirArray[j], "*.*");
                    for (int k = 0; k < calibrationFileArray.Length; k++)
                    {
                        // Reduces each path to its bare file name. Paths without the expected
                        // root\serial\ prefix stay unchanged and cannot match the required names.
                        if (calibrationFileArray[k].StartsWith(CALIBRATION_FILE_SEARCH_PATH + @"\" + SN + @"\"))
                            calibrationFileArray[k] = calibrationFileArray[k].Remove(0, CALIBRATION_FILE_SEARCH_PATH.Length + 1 + SN.Length + 1);
                    }
                    // The count check is a quick pre-filter; all seven named files must still be
                    // present. Extra files in the folder do not disqualify it.
                    if (calibrationFileArray.Length >= 7 &&
                        calibrationFileArray.Contains("T1_lenscal1.AmplitudeEqualization.bin") &&
                        calibrationFileArray.Contains("T2_lenscal1.CalDistanceMm.bin") &&
                        calibrationFileArray.Contains("T3_lenscal1.CorrectionDistanceMm.bin") &&
                        calibrationFileArray.Contains("T4_lenscal2.AmplitudeEqualization.bin") &&
                        calibrationFileArray.Contains("T5_lenscal2.CalDistanceMm.bin") &&
                        calibrationFileArray.Contains("T6_lenscal2.CorrectionDistanceMm.bin") &&
                        calibrationFileArray.Contains("T7_strengthcal.xml"))
                    {
                        _CalibrationSerialNumberComboBox.Items.Add(SN);
                    }
                }
            }
            // Selects the first qualifying serial and shows the rerun button only when at least
            // one folder qualifies. Otherwise the button's visibility is left as it was.
            if (_CalibrationSerialNumberComboBox.Items.Count > 0)
            {
                _CalibrationSerialNumberComboBox.SelectedIndex = 0;
                _ReRunPipelineButton.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}

/*
 * Runs one depth capture through the native processing pipeline, gathers summary statistics for
 * its raw and filtered buffers, and builds the window title. ApplyTOFPipeline seeds the capture's
 * filtered arrays from its raw arrays, lets the native library filter them in place and times the
 * run. ComputePipelineStatistics writes the raw and corrected summaries back into the capture. The
 * normalized amplitude buffer is static, so every window shares it across captures.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Media3D;
using TOF3DLibrary;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
namespace TOFViewer
{
    public partial class MainWindow : Window, IComponentConnector
    {
        private void ApplyTOFPipeline(TOFCapture capture)
        {
            // The scratch buffer is allocated once and reused; it is reallocated only when a
            // capture of a different size arrives.
            if (MainWindow.dummyNormalizedAmplitudes == null)
            {
                MainWindow.dummyNormalizedAmplitudes = new short[capture.FilteredAmplitudes.Length];
            }
            else if (MainWindow.dummyNormalizedAmplitudes.Length != capture.FilteredAmplitudes.Length)
            {
                MainWindow.dummyNormalizedAmplitudes = new short[capture.FilteredAmplitudes.Length];
            }
            short[] array = MainWindow.dummyNormalizedAmplitudes;
            short[] filteredDistancesMM = capture.FilteredDistancesMM;
            short[] filteredAmplitudes = capture.FilteredAmplitudes;
            short[] rawXsMM = capture.RawXsMM;
            short[] rawYsMM = capture.RawYsMM;
            short[] rawZsMM = capture.RawZsMM;
            short[] filteredXsMM = capture.FilteredXsMM;
            short[] filteredYsMM = capture.FilteredYsMM;
            short[] filteredZsMM = capture.FilteredZsMM;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // The filtered arrays are overwritten with the raw data so the native pipeline filters
            // copies in place and the raw buffers stay unchanged. Each filtered array must be at
            // least as long as its raw source, or Array.Copy throws.
            Array.Copy(capture.RawAmplitudes, filteredAmplitudes, capture.RawAmplitudes.Length);
            Array.Copy(capture.RawDistancesMM, filteredDistancesMM, capture.RawDistancesMM.Length);
            short ampStdev = 0;
            short ampAvg = 0;
            short ampMin = 0;
            short ampMax = 0;
            short xyzStdev = 0;
            short xyzAvg = 0;
            short xyzMinXmm = 0;
            short xyzMinYmm = 0;
            short xyzDeltaZmm = 0;
            short xyzMinZmm = 0;
            // The modulation frequency is passed in kHz with integer division, so 20,000,000 Hz
            // becomes 20000 and any remainder below 1000 Hz is dropped. The filtered amplitude,
            // distance and XYZ arrays are passed by ref and hold the pipeline's output afterwards.
            short pipelineResult = TOF3DInteropLibrary.PipelineCompute(ref filteredAmplitudes, ref filteredDistancesMM, ref array, ref filteredXsMM, ref filteredYsMM, ref filteredZsMM, capture.SensorParameters.Temperature4, capture.SensorParameters.ModulationFrequencyHz / 1000u, capture.SensorParameters.IntegrationTimeUsec);
            TOF3DInteropLibrary.AR_Statistics(filteredAmplitudes, filteredDistancesMM, capture.RawAmplitudes.Length, ref ampAvg, ref ampStdev, ref ampMin, ref ampMax);
            TOF3DInteropLibrary.XYZ_Statistics(filteredXsMM, filteredYsMM, filteredZsMM, capture.RawAmplitudes.Length, ref xyzAvg, ref xyzStdev, ref xyzMinXmm, ref xyzMinYmm, ref xyzMinZmm, ref xyzDeltaZmm);
            if (pipelineResult != 1)
            {
                _SpatialFilterExecutionTime = 0L;
            }
            stopwatch.Stop();
            _SpatialFilterExecutionTime = stopwatch.ElapsedMilliseconds;
        }
        private void ComputePipelineStatistics(TOFCapture capture, bool computeRawStatistics, bool computeCorrectedStatistics)
        {
            short aramp_Avg = 0;
            short aramp_Stdev = 0;
            short aramp_Min = 0;
            short aramp_Max = 0;
            short xyzmin_Avg = 0;
            short xyzmin_Stdev = 0;
            short xyz_MinXmm = 0;
            short xyz_MinYmm = 0;
            short xyz_MinZmm = 0;
            short xyz_DeltaZmm = 0;
            int totalInvalidPointsCount = 0;
            // One value per pixel, so a 320 x 240 image gives 76800 points. The same count bounds
            // both the raw and the filtered statistics calls.
            int pointCount = Convert.ToInt32(capture.ImageWidth * capture.ImageHeight);
            // The two blocks are independent. A caller can refresh either summary alone, and the
            // same locals are reused as output slots for each.
            if (computeRawStatistics)
            {
                TOF3DInteropLibrary.AR_Statistics(capture.RawAmplitudes, capture.RawDistancesMM, pointCount, ref aramp_Avg, ref aramp_Stdev, ref aramp_Min, ref aramp_Max);
                TOF3DInteropLibrary.XYZ_Statistics(capture.RawXsMM, capture.RawYsMM, capture.RawZsMM, pointCount, ref xyzmin_Avg, ref xyzmin_Stdev, ref xyz_MinXmm, ref xyz_MinYmm, ref xyz_MinZmm, ref xyz_DeltaZmm);
                // The flag picks which buffers are checked: false means the raw data and true the
                // filtered data, matching the summary it is stored with.
                totalInvalidPointsCount = capture.ComputeTotalInvalidPoints(false);
                capture.SetRawStatistics(aramp_Avg, aramp_Stdev, aramp_Min, aramp_Max, xyzmin_Avg, xyzmin_Stdev, xyz_MinXmm, xyz_MinYmm, xyz_MinZmm, xyz_DeltaZmm, totalInvalidPointsCount);
            }
            if (computeCorrectedStatistics)
            {
                TOF3DInteropLibrary.AR_Statistics(capture.FilteredAmplitudes, capture.FilteredDistancesMM, pointCount, ref aramp_Avg, ref aramp_Stdev, ref aramp_Min, ref aramp_Max);
                TOF3DInteropLibrary.XYZ_Statistics(capture.FilteredXsMM, capture.FilteredYsMM, capture.FilteredZsMM, pointCount, ref xyzmin_Avg, ref xyzmin_Stdev, ref xyz_MinXmm, ref xyz_MinYmm, ref xyz_MinZmm, ref xyz_DeltaZmm);
                totalInvalidPointsCount = capture.ComputeTotalInvalidPoints(true);
                capture.SetCorrectedStatistics(aramp_Avg, aramp_Stdev, aramp_Min, aramp_Max, xyzmin_Avg, xyzmin_Stdev, xyz_MinXmm, xyz_MinYmm, xyz_MinZmm, xyz_DeltaZmm, totalInvalidPointsCount);
            }
        }
        private void UpdateTitle(string connectedIPAddress = null)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            base.Title = "Northwind 3D Configuration Software";
            if (TOFViewerBuildInfo.RELEASE_TYPE.Length > 0)
            {
                Title += " (" + string.Format("{0}: {1}.{2}.{3}.{4}.{5}", TOFViewerBuildInfo.RELEASE_ID, version.Major, version.Minor, version.Build, TOFViewerBuildInfo.RELEASE_TYPE, version.Revision) + ")";
            }
            else
            {
                Title += " (" + string.Format("{0}: {1}.{2}.{3}.{4}", TOFViewerBuildInfo.RELEASE_ID, version.Major, version.Minor, version.Build, version.Revision) + ")";
            }
            // With the default null argument the sensor suffix is left off. Because the title is
            // rebuilt from scratch on every call, calling it again drops any earlier sensor
            // address.
            if (connectedIPAddress != null)
            {
                Title += " [Sensor: " + connectedIPAddress + "]";
            }
        }
    }
}

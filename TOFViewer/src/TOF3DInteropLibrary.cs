/*
 * Exposes a native time-of-flight library to managed code as one static class: private P/Invoke
 * declarations bind its exported functions, and each public static method passes its arguments
 * straight through and returns the native status unchanged. Arrays cross the boundary as pointers
 * to their first element, so results come back by the native code writing into arrays that the
 * caller allocated. Scalar results come back through ref shorts. The class keeps no fields, so any
 * configuration that lasts between pipeline calls can only be held inside the native library.
 */
using System;
using System.Runtime.InteropServices;

namespace TOFViewer
{
    /// <summary>
    /// Every extern below binds by the exact exported name and by argument position, so the
    /// parameter order and types here must match the native signatures. Swapping two Int32 or two
    /// float arguments still compiles but silently passes wrong values.
    /// </summary>
    public class TOF3DInteropLibrary
    {
        // Import the function.
        [DllImport("Tof3d.Interop.dll")]
        private static extern UInt16 Tof3d_GetLibraryVersion();

        /// <summary>
        /// The only sizes sent are ImageWidth and ImageHeight, because an LPArray carries no length
        /// across the boundary. All four arrays therefore need to be allocated by the caller at a
        /// size that fits those dimensions before the call.
        /// </summary>
        [DllImport("Tof3d.Interop.dll")]
        private static extern UInt16 API_TOF3D_POLAR_TO_CARTESIAN(UInt32  ImageWidth,
                                                                  UInt32  ImageHeight,
                                                                  float  FocalLengthMM,
                                                                  float  PixelPitchXMM,
                                                                  float  PixelPitchYMM,
                                                                  [MarshalAs(UnmanagedType.LPArray)] short[] IncomingRadialDistancesmm,
                                                                  [MarshalAs(UnmanagedType.LPArray)] short[] OutgoingXmm,
                                                                  [MarshalAs(UnmanagedType.LPArray)] short[] OutgoingYmm,
                                                                  [MarshalAs(UnmanagedType.LPArray)] short[] OutgoingZmm);

        /// <summary>
        /// The length argument is the only size the native side receives for both arrays. Passing a
        /// length larger than either array lets native code read past its end, and the four ref
        /// shorts are written back as minimum/maximum results.
        /// </summary>
        [DllImport("Tof3d.Interop.dll")]
        private static extern UInt16 API_TOF3D_PIPELINE_CALCULATE_AR_STATISTICS(
            [MarshalAs(UnmanagedType.LPArray)] short[] argAmplitude,
            [MarshalAs(UnmanagedType.LPArray)] short[] argDistance,
            Int32 length,
            ref short argMinimumValidAmplitude,
            ref short argMaximumValidAmplitude,
            ref short argMinimumValidDistanceMM,
            ref short argMaximumValidDistanceMM
            );


        /// <summary>
        /// Works like the amplitude/distance statistics call but over three coordinate arrays: one
        /// shared length covers X, Y and Z, so all three arrays must hold at least that many
        /// elements.
        /// </summary>
        [DllImport("Tof3d.Interop.dll")]
        private static extern UInt16 API_TOF3D_PIPELINE_CALCULATE_XYZ_STATISTICS(
            [MarshalAs(UnmanagedType.LPArray)] short[] argX,
            [MarshalAs(UnmanagedType.LPArray)] short[] argY,
            [MarshalAs(UnmanagedType.LPArray)] short[] argZ,
            Int32 length,
            ref short argMinimumX,
            ref short argMaximumX,
            ref short argMinimumY,
            ref short argMaximumY,
            ref short argMinimumZ,
            ref short argMaximumZ);

        /// <summary>
        /// Takes no arguments, so any answer it gives reflects state kept inside the native
        /// library.
        /// </summary>
        [DllImport("Tof3d.Interop.dll")]
        private static extern UInt16 API_TOF3D_PIPELINE_IS_INITIALIZED();

        /// <summary>
        /// Twenty-two values, mostly Int32, with three floats at positions ten to twelve; the
        /// on/off settings are plain Int32 values rather than bool, so no bool marshaling
        /// conversion is involved.
        /// </summary>
        [DllImport("Tof3d.Interop.dll")]
        private static extern Int16 API_TOF3D_PIPELINE_UPDATE_INPUTS(
                                             Int32 argImageWidth,
                                             Int32 argImageHeight,
                                             Int32 argFOVLeft,
                                             Int32 argFOVTop,
                                             Int32 argFOVRight,
                                             Int32 argFOVBottom,
                                             Int32 argModulationFreq,
                                             Int32 argPower,
                                             Int32 argIntegrationTime,
                                             float argFocalLengthMM,
                                             float argPixelPitchXMM,
                                             float argPixelPitchYMM,
                                             Int32 argAmplitudeThresholdMinimum,
                                             Int32 argAmplitudeThresholdMaximum,
                                             Int32 argDistanceMMThresholdMinimum,
                                             Int32 argDistanceMMThresholdMaximum,
                                             Int32 argZThresholdMinimum,
                                             Int32 argZThresholdMaximum,
                                             Int32 argDistanceCompensationEnabled,
                                             Int32 argEdgeRemovalEnabled,
                                             Int32 argSpatialFilter,
                                             Int32 argAmplitudeCorrectionEnabled
                                            );

        /// <summary>
        /// Both arguments are raw arrays, so the path goes across as bytes with no string
        /// marshaling. The marshaler adds no encoding and no terminating zero, so whatever the
        /// native side expects must already be in the byte array.
        /// </summary>
        [DllImport("Tof3d.Interop.dll")]
        private static extern Int16 API_TOF3D_PIPELINE_UPDATE_CALIBRATION(
            [MarshalAs(UnmanagedType.LPArray)] Byte[] argCalibrationPathPtr,
            [MarshalAs(UnmanagedType.LPArray)] float[] argIncomingStrengthCalPtr
        );

        /// <summary>
        /// Two arrays are named in/out, so native code may overwrite the caller's raw amplitude and
        /// distance data as well as filling the four output arrays. No image size is passed, so
        /// nothing here bounds how many elements the native side touches.
        /// </summary>
        [DllImport("Tof3d.Interop.dll")]
        private static extern Int16 API_TOF3D_PIPELINE_COMPUTE(
           [MarshalAs(UnmanagedType.LPArray)] Int16[] argInOutRawAmplitudes,
           [MarshalAs(UnmanagedType.LPArray)] Int16[] argInOutRawRadialDistancesMM,
           [MarshalAs(UnmanagedType.LPArray)] Int16[] argOutgoingNormalizedAmplitudes,
           [MarshalAs(UnmanagedType.LPArray)] Int16[] argOutgoingXValuesMM,
           [MarshalAs(UnmanagedType.LPArray)] Int16[] argOutgoingYValuesMM,
           [MarshalAs(UnmanagedType.LPArray)] Int16[] argOutgoingZValuesMM,
           float argCPU_Ext_Temprature,
           float argFrequency_KHz,
           float argIntegrationTimeUs
        );

        /// <summary>
        /// Returns the native version value as-is; callers compare or display the UInt16
        /// themselves.
        /// </summary>
        public static UInt16 GetLibraryVersion()
        {
            return Tof3d_GetLibraryVersion();
        }

        /// <summary>
        /// outgoingXmm, outgoingYmm and outgoingZmm are ref, but only the current array references
        /// are handed on. The native side fills the existing arrays and never replaces them, so
        /// callers must pass arrays already allocated to the image size and not null.
        /// </summary>
        public static UInt16 PolarToCartesian(
            UInt32  imageWidth,
            UInt32  imageHeight,
            float   focalLengthmm,
            float   pixelPitchXmm,
            float   pixelPitchYmm,
            Int16[] incomingRadialDistancesmm, 
            ref Int16[] outgoingXmm,
            ref Int16[] outgoingYmm,
            ref Int16[] outgoingZmm
            )
        {
            // Blittable short arrays are pinned for the duration of the call, which is why values
            // the native code writes into the output arrays are visible to the caller afterwards.
            return API_TOF3D_POLAR_TO_CARTESIAN(
                imageWidth,
                imageHeight,
                focalLengthmm,
                pixelPitchXmm,
                pixelPitchYmm,
                incomingRadialDistancesmm, 
                outgoingXmm,
                outgoingYmm,
                outgoingZmm);
        }

        /// <summary>
        /// Example: with length 4 and amplitudes {5, 0, 9, 7}, the four ref shorts receive whatever
        /// minimum and maximum "valid" values the native code computes. The validity rule itself is
        /// not applied on the managed side.
        /// </summary>
        public static UInt16 AR_Statistics(
            Int16[] incomingRawAmplitudes,
            Int16[] incomingRawRadialDistancesMM,
            Int32 length,
            ref Int16 argMinimumValidAmplitude,
            ref Int16 argMaximumValidAmplitude,
            ref Int16 argMinimumValidDistanceMM,
            ref Int16 argMaximumValidDistanceMM
            )
        {
            // The ref arguments are forwarded as ref, so the caller's own Int16 variables are the
            // storage the native code writes into; no copy is made back afterwards.
            return API_TOF3D_PIPELINE_CALCULATE_AR_STATISTICS(
                incomingRawAmplitudes,
                incomingRawRadialDistancesMM,
                length,
                ref argMinimumValidAmplitude,
                ref argMaximumValidAmplitude,
                ref argMinimumValidDistanceMM,
                ref argMaximumValidDistanceMM
                );
        }

        /// <summary>
        /// Expects three coordinate arrays of equal usable length, such as the X/Y/Z outputs of
        /// PolarToCartesian or PipelineCompute, and reports per-axis extremes through six ref
        /// shorts.
        /// </summary>
        public static UInt16 XYZ_Statistics(
            Int16[] incomingX,
            Int16[] incomingY,
            Int16[] incomingZ,
            Int32 length,
            ref Int16 argMinimumX,
            ref Int16 argMaximumX,
            ref Int16 argMinimumY,
            ref Int16 argMaximumY,
            ref Int16 argMinimumZ,
            ref Int16 argMaximumZ
            )
        {
            return API_TOF3D_PIPELINE_CALCULATE_XYZ_STATISTICS(
                incomingX,
                incomingY,
                incomingZ,
                length,
                ref argMinimumX,
                ref argMaximumX,
                ref argMinimumY,
                ref argMaximumY,
                ref argMinimumZ,
                ref argMaximumZ
                );
        }

        public static UInt16 PipelineIsInitialized()
        {
            // Unlike PipelineUpdateInputs and PipelineCompute, which return Int16, this status is
            // UInt16, so callers must not treat the two kinds of status as the same type.
            return API_TOF3D_PIPELINE_IS_INITIALIZED();
        }

        /// <summary>
        /// The parameter list mirrors the native declaration one to one; adding, removing or
        /// reordering a parameter here requires the same change in the extern and in the forwarding
        /// call below.
        /// </summary>
        public static Int16 PipelineUpdateInputs(
                                                  Int32  imageWidth,
                                                  Int32  imageHeight,
                                                  Int32  fovLeft,
                                                  Int32  fovTop,
                                                  Int32  fovRight,
                                                  Int32  fovBottom,
                                                  Int32  modFreq,
                                                  Int32  power,
                                                  Int32  IntegrationTime,
                                                  float  focalLengthMM,
                                                  float  pixelPitchXMM,
                                                  float  pixelPitchYMM,
                                                  Int32  amplitudeThresholdMinimum,
                                                  Int32  amplitudeThresholdMaximum,
                                                  Int32  distanceMMThresholdMinimum,
                                                  Int32  distanceMMThresholdMaximum,
                                                  Int32  argZThresholdMinimum,
                                                  Int32  argZThresholdMaximum,
                                                  Int32  distanceCompensationEnabled,
                                                  Int32  edgeRemovalEnabled,
                                                  Int32  spatialFilter,
                                                  Int32  amplitudeCorrectionEnabled)
        {
            // Arguments are forwarded in declaration order with no checks, so zero or negative
            // sizes, field-of-view bounds or an inverted minimum/maximum pair reach the native
            // library unchanged.
            return API_TOF3D_PIPELINE_UPDATE_INPUTS(
                imageWidth,
                imageHeight,
                fovLeft,
                fovTop,
                fovRight,
                fovBottom,
                modFreq,
                power,
                IntegrationTime,
                focalLengthMM,
                pixelPitchXMM,
                pixelPitchYMM,
                amplitudeThresholdMinimum,
                amplitudeThresholdMaximum,
                distanceMMThresholdMinimum,
                distanceMMThresholdMaximum,
                argZThresholdMinimum,
                argZThresholdMaximum,
                distanceCompensationEnabled,
                edgeRemovalEnabled,
                spatialFilter,
                amplitudeCorrectionEnabled
                );
        }

        /// <summary>
        /// Both parameters are ref, yet only their current contents are passed on, and neither
        /// array is replaced. A null array is passed to native code as a null pointer.
        /// </summary>
        public static Int16 PipelineUpdateCalibration(ref Byte[] calibrationPathPtr, 
                                                      ref float[] incomingStrengthCalPtr)
        {
            // The calibration call returns its native Int16 status directly; a nonzero or negative
            // value is not turned into an exception here.
            return API_TOF3D_PIPELINE_UPDATE_CALIBRATION(calibrationPathPtr, incomingStrengthCalPtr);
        }

        /// <summary>
        /// The caller allocates all six arrays before the call: the two raw inputs may come back
        /// modified, and the four outputs are filled in place. The temperature, frequency and
        /// integration-time floats are the only per-frame scalars the native compute step receives
        /// from this wrapper.
        /// </summary>
        public static Int16 PipelineCompute(ref Int16[] incomingRawAmplitudes,
                                            ref Int16[] incomingRawRadialDistancesMM,
                                            ref Int16[] outgoingNormalizedAmplitudes,
                                            ref Int16[] outgoingXValuesMM,
                                            ref Int16[] outgoingYValuesMM,
                                            ref Int16[] outgoingZValuesMM,
                                            float  argCPU_Ext_Temprature,
                                            float  argFrequency_KHz,
                                            float  argIntegrationTimeUs)
        {
            // Argument order must match the extern exactly: six arrays followed by temperature,
            // frequency and integration time. Swapping two float arguments would compile but feed
            // the wrong values to the native pipeline.
            return API_TOF3D_PIPELINE_COMPUTE( incomingRawAmplitudes,
                                               incomingRawRadialDistancesMM,
                                               outgoingNormalizedAmplitudes,
                                               outgoingXValuesMM,
                                               outgoingYValuesMM,
                                               outgoingZValuesMM,
                                               argCPU_Ext_Temprature,
                                               argFrequency_KHz,
                                               argIntegrationTimeUs
                                             );
        }
    }

}

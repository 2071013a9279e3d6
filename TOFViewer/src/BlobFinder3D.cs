/*
 * Runs a staged 3D blob scan over per-pixel amplitude and X, Y, Z value arrays, and keeps every
 * intermediate result in static fields that all callers share. ScanBlobs3D is the only public
 * entry point. It wipes the streak table, the streak-to-blob index table and the running totals,
 * then calls DetectStreaks3D, DetectBlobs3D, RejectUnwantedBlobs3D and ComputeResults3D in that
 * fixed order, so each stage starts from the state the previous one left. Because the state is
 * static, each scan replaces the previous scan's data.
 */
using System;

namespace TOFViewer
{
    public class BlobFinder3D
    {
        //===========================================================
        //
        //          Specific structures
        //
        //              Used in database maintenance
        public static readonly int MAXIMUM_STREAKS = 3000;
        public static readonly int MAXIMUM_BLOBS = 2000;
        /// <summary>
        /// Allocated once when the type loads, with MAXIMUM_STREAKS entries, and reused by every
        /// scan; ScanBlobs3D zeroes it rather than reallocating it.
        /// </summary>
        private static Streak3D[] _Streaks = new Streak3D[MAXIMUM_STREAKS];
        private static ushort[] _StreakToBlobIndexes = new ushort[MAXIMUM_BLOBS];

        //
        //          Specific structures
        //
        //===========================================================

        //===========================================================
        //
        //          Internal structures
        //
        //              Used in database maintenance
        private static ushort _TotalStreaksTaken = 0;
        /// <summary>
        /// These counters are ushort, so each holds 0 to 65535, and ScanBlobs3D resets them to zero
        /// before every scan.
        /// </summary>
        private static ushort _TotalBlobsTaken = 0;
        private static float _TotalVolumeUsedM3;
        private static float _TotalAreaUsedM2;
        private static ushort _PeakHeightMM;

        //
        //          Internal structures
        //
        //===========================================================

        //===========================================================
        //
        //          Public functions
        //
        static BlobFinder3D()
        {
            // These are the same starting values that ScanBlobs3D restores before each scan, so
            // totals read before any scan match those of a freshly started one.
            _TotalVolumeUsedM3 = 3.0F;
            _TotalAreaUsedM2 = 0.0F;
            _PeakHeightMM = 0;
        }

        public static void ScanBlobs3D(short[] aValues, short[] xValues, short[] yValues, short[] zValues, uint imageWidth, uint imageHeight, int minimumX, int maximumX, int minimumY, int maximumY, int distanceFloorMM, int distanceObjectThresholdMM, int amplitudeObjectThreshold, int minimumStreakLength)
        {
            // Array.Clear sets every element to its default, which zeroes all Streak3D fields and
            // every index, so no stage sees entries left from an earlier scan.
            System.Array.Clear(_Streaks, 0, _Streaks.Length);
            System.Array.Clear(_StreakToBlobIndexes, 0, _StreakToBlobIndexes.Length);
            _TotalStreaksTaken = 0;
            _TotalBlobsTaken = 0;
            _TotalVolumeUsedM3 = 3.0F;
            _TotalAreaUsedM2 = 0.0F;
            _PeakHeightMM = 0;

            // The stages return nothing and hand work forward only through the static fields, so
            // the order of these four calls must be kept.
            DetectStreaks3D(aValues, xValues, yValues, zValues, imageWidth, imageHeight, minimumX, maximumX, minimumY, maximumY, distanceFloorMM, distanceObjectThresholdMM, amplitudeObjectThreshold, minimumStreakLength);
            DetectBlobs3D();
            // The minimum blob size is fixed here rather than taken from the caller.
            RejectUnwantedBlobs3D(minimumBlobPoints: 500);
            // The focal length and pixel pitch arguments are fixed constants here, not caller
            // parameters.
            ComputeResults3D(aValues, xValues, yValues, zValues, imageWidth, imageHeight, distanceFloorMM, distanceObjectThresholdMM, amplitudeObjectThreshold, focalLengthMM: 3.31F, pixelPitchMM: 0.015F);
        }

        private static void DetectStreaks3D(short[] aValues, short[] xValues, short[] yValues, short[] zValues, uint imageWidth, uint imageHeight, int minimumX, int maximumX, int minimumY, int maximumY, int distanceFloorMM, int distanceObjectThresholdMM, int amplitudeObjectThreshold, int minimumStreakLength)
        {
        }

        private static void DetectBlobs3D()
        {
        }

        private static void RejectUnwantedBlobs3D(int minimumBlobPoints)
        {
        }

        private static void ComputeResults3D(short[] aValues, short[] xValues, short[] yValues, short[] zValues, uint imageWidth, uint imageHeight, int distanceFloorMM, int distanceObjectThresholdMM, int amplitudeObjectThreshold, float focalLengthMM, float pixelPitchMM)
        {
        }

        public BlobFinder3D()
        {
        }

        //
        //          Public functions
        //
        //===========================================================

        //===========================================================
        //
        //          Specific structures
        //
        //              Used in database maintenance
        public struct Streak3D
        {
            /// <summary>
            /// Every field is a ushort, so each value is limited to 0 to 65535.
            /// </summary>
            private ushort State;
            private ushort Row;
            private ushort StartColumn;
            private ushort Length;
        }

        //
        //          Specific structures
        //
        //===========================================================
    }
}

/*
 * Converts two signed sample differences into an amplitude and a radial distance in millimetres by
 * reading precomputed tables. Initialize must run first: it fills two square tables indexed by the
 * magnitudes of the two differences, plus four base distances for the phase angles that lie on the
 * axes. LookupAmplitudeAndDistance picks a quadrant from the signs of the two inputs, reads the
 * tables at their absolute values and adds or subtracts the stored offset from the left or right
 * base. Until Initialize has run, lookups return false with both outputs zero.
 */
using System;

namespace TOF3DLibrary
{
    public class TOFAmpDistLUT
    {
        /// <summary>
        /// Parameters of the last build. Initialize compares against them and skips rebuilding when
        /// they match.
        /// </summary>
        private UInt32  _ModulationFrequencyHz;
        private Int16   _MaximumDCSDelta;
        /// <summary>
        /// Distances in mm for the phase angles on the four axes, set by Initialize. At 10 MHz they
        /// come out as Left 3747, Bottom 7495, Right 11242 and Top 14990.
        /// </summary>
        private Int16   _LeftBaseMM;
        private Int16   _RightBaseMM;
        private Int16   _TopBaseMM;
        private Int16   _BottomBaseMM;
        /// <summary>
        /// Both tables are square and indexed as [first difference magnitude, second difference
        /// magnitude], after reduction by _ReductionStep.
        /// </summary>
        private Int16[,]    _RadialDistanceOffsetsMM;
        private Int16[,]    _Amplitudes;
        /// <summary>
        /// Power-of-two shift applied to the inputs. Each table index step covers 1 &lt;&lt;
        /// _ReductionStep input counts.
        /// </summary>
        private Int32       _ReductionStep;
        private bool        _IsInitialized;

        public TOFAmpDistLUT()
        {
        }

        /// <summary>
        /// Builds both tables and the four base distances for one modulation frequency and input
        /// range. Calling it again with the same parameters leaves the existing tables in place.
        /// </summary>
        public void Initialize(UInt32 modulationFrequencyHz, Int16 maximumDCSDelta)
        {
            Double      theScale;
            Double      theAngleRadians;
            Int16       anAngleMM;
            Int32       maxHalfDistanceTableIndex = 0;
            Int32       maxHalfAmplitudeTableIndex = 0;
            Int32       ampDoubledTableIndex = 0;
            Int32       ampHalfTableIndex = 0;

            // Skips the rebuild only when both parameters match and a table already exists, so
            // changing either parameter reallocates the tables.
            if ((modulationFrequencyHz == _ModulationFrequencyHz) &&
                 (maximumDCSDelta == _MaximumDCSDelta) &&
                 (_RadialDistanceOffsetsMM != null) &&
                 (_IsInitialized == true)) 
                 return;

            // The size n is maximumDCSDelta / 2^step + 1, so indexes 0 through maximumDCSDelta >>
            // step fit. For example, 1000 at step 0 gives 1001 x 1001 tables.
            maxHalfDistanceTableIndex = maximumDCSDelta / (1 << _ReductionStep) + 1;
            maxHalfAmplitudeTableIndex = maximumDCSDelta / (1 << _ReductionStep) + 1;
 
            _ModulationFrequencyHz = modulationFrequencyHz;
            _MaximumDCSDelta = maximumDCSDelta;
            _RadialDistanceOffsetsMM = new Int16[maxHalfDistanceTableIndex, maxHalfDistanceTableIndex];
            _Amplitudes = new Int16[maxHalfAmplitudeTableIndex, maxHalfAmplitudeTableIndex];

            // half the speed of light in m/s
            theScale = 1.49896229e+08 / Convert.ToDouble(_ModulationFrequencyHz) / (2.0 * Math.PI);

            // theScale converts radians to metres. At 10 MHz it is about 2.3857, so 2π radians is
            // about 14990 mm. Adding π moves Atan2's result from the -π..π range to 0..2π.
            // Convert.ToInt16 throws OverflowException once a value passes 32767, which happens
            // for the Top base below roughly 4.575 MHz.
            theAngleRadians =  Math.Atan2(-100.0, 0.0) + Math.PI;
            anAngleMM = Convert.ToInt16(theAngleRadians * theScale * 1000.0);
            _LeftBaseMM = anAngleMM;

            theAngleRadians = Math.Atan2(100.0, 0.0) + Math.PI;
            anAngleMM = Convert.ToInt16(theAngleRadians * theScale * 1000.0);
            _RightBaseMM = anAngleMM;

            theAngleRadians = Math.Atan2(0.0, -100.0) + Math.PI;
            anAngleMM = Convert.ToInt16(theAngleRadians * theScale * 1000.0);
            _TopBaseMM = anAngleMM;

            theAngleRadians = Math.Atan2(0.0, 100.0) + Math.PI;
            anAngleMM = Convert.ToInt16(theAngleRadians * theScale * 1000.0);
            _BottomBaseMM = anAngleMM;

            for (int i = 0; i < maxHalfAmplitudeTableIndex; i++)
            {
                ampHalfTableIndex = (i << _ReductionStep);

                for (int j = 0; j < maxHalfAmplitudeTableIndex; j++)
                {
                    ampDoubledTableIndex = (j << _ReductionStep);

                    // The amplitude is the rounded Euclidean length of the two scaled indexes. For
                    // example, i=3 and j=4 at step 0 give 5.
                    _Amplitudes[i, j] = Convert.ToInt16(Math.Sqrt((ampHalfTableIndex * ampHalfTableIndex) + (ampDoubledTableIndex * ampDoubledTableIndex)));

                    if (i == 0 && j == 0)
                    {
                        // Atan2(0,0) is 0, so the origin entry holds the same π-angle distance as
                        // the Bottom base.
                        theAngleRadians = Math.Atan2(0.0, 0.0) + Math.PI;
                        anAngleMM = Convert.ToInt16(theAngleRadians * theScale * 1000.0);
                        _RadialDistanceOffsetsMM[i, j] = anAngleMM;
                        continue;
                    }
                    // Entries on an axis hold a base distance rather than an offset. The lookup
                    // never reads them for distance, because it uses the bases directly when an
                    // input is zero.
                    if (i == 0)
                    {
                        _RadialDistanceOffsetsMM[i, j] = _RightBaseMM;
                        continue;
                    }
                    if (j == 0)
                    {
                        _RadialDistanceOffsetsMM[i, j] = _BottomBaseMM;
                        continue;
                    }

                    // For i, j > 0 the angle lies between π and 3π/2, so the stored value is how
                    // far it falls short of the Right base. For example, i = j at 10 MHz gives
                    // 9368 mm, which stores an offset of 1874.
                    theAngleRadians = Math.Atan2(ampDoubledTableIndex, ampHalfTableIndex) + Math.PI;

                    anAngleMM = Convert.ToInt16(theAngleRadians * theScale * 1000.0);
                    _RadialDistanceOffsetsMM[i, j] = Convert.ToInt16(Math.Abs(_RightBaseMM - anAngleMM));
                }
            }

            _IsInitialized = true;
        }

        /// <summary>
        /// Returns false before Initialize has run; otherwise it returns true with both outputs
        /// set. A reduced input magnitude larger than the table size throws
        /// IndexOutOfRangeException.
        /// </summary>
        public bool LookupAmplitudeAndDistance(Int16 dcsDeltaPhase0MinusPhase180, Int16 dscDeltaPhase270MinusPhase90, ref Int16 amplitude, ref Int16 radialDistanceMM)
        {
            Int16       anOffsetMM = 0;
            Int16       reductionIndexLeftover = 0;
            Int16       remainingIndexLeftover = 0;

            radialDistanceMM = 0;
            amplitude = 0;

            if (!_IsInitialized)
                return (false);

            // Applying >>= to an Int16 is an arithmetic shift, so negative inputs round toward
            // negative infinity before the sign tests below.
            dcsDeltaPhase0MinusPhase180 >>= _ReductionStep;
            dscDeltaPhase270MinusPhase90 >>= _ReductionStep;
            reductionIndexLeftover = Convert.ToInt16(dcsDeltaPhase0MinusPhase180 % (1 << _ReductionStep));
            remainingIndexLeftover = Convert.ToInt16(dscDeltaPhase270MinusPhase90 % (1 << _ReductionStep));
            
            // The quadrants map as follows: (+,+) gives Right minus offset, (+,-) gives Left plus
            // offset, (-,+) gives Right plus offset, and (-,-) gives Left minus offset. A zero
            // input selects the Bottom, Top, Right or Left base directly.
            if (dcsDeltaPhase0MinusPhase180 > 0)
            {
                if (dscDeltaPhase270MinusPhase90 > 0)
                {
                    anOffsetMM = _RadialDistanceOffsetsMM[dcsDeltaPhase0MinusPhase180 + reductionIndexLeftover, dscDeltaPhase270MinusPhase90 + remainingIndexLeftover];
                    radialDistanceMM = Convert.ToInt16(_RightBaseMM - anOffsetMM);
                    amplitude = _Amplitudes[dcsDeltaPhase0MinusPhase180 + reductionIndexLeftover, dscDeltaPhase270MinusPhase90 + remainingIndexLeftover];
                }
                else if(dscDeltaPhase270MinusPhase90 < 0)
                {
                    anOffsetMM = _RadialDistanceOffsetsMM[dcsDeltaPhase0MinusPhase180 + reductionIndexLeftover, -dscDeltaPhase270MinusPhase90 + remainingIndexLeftover];
                    radialDistanceMM = Convert.ToInt16(_LeftBaseMM + anOffsetMM);
                    amplitude = _Amplitudes[dcsDeltaPhase0MinusPhase180 + reductionIndexLeftover, -dscDeltaPhase270MinusPhase90 + remainingIndexLeftover];
                }
                else
                {
                    radialDistanceMM = _BottomBaseMM;
                    amplitude = _Amplitudes[dcsDeltaPhase0MinusPhase180 + reductionIndexLeftover, 0];
                }
 
            }
            else if (dcsDeltaPhase0MinusPhase180 < 0)
            {
                if (dscDeltaPhase270MinusPhase90 > 0)
                {
                    anOffsetMM = _RadialDistanceOffsetsMM[-dcsDeltaPhase0MinusPhase180 + reductionIndexLeftover, dscDeltaPhase270MinusPhase90 + reductionIndexLeftover];
                    radialDistanceMM = Convert.ToInt16(_RightBaseMM + anOffsetMM);
                    amplitude = _Amplitudes[-dcsDeltaPhase0MinusPhase180 + reductionIndexLeftover, dscDeltaPhase270MinusPhase90 + remainingIndexLeftover];
                }
                else if(dscDeltaPhase270MinusPhase90 < 0)
                {
                    anOffsetMM = _RadialDistanceOffsetsMM[-dcsDeltaPhase0MinusPhase180 + reductionIndexLeftover, -dscDeltaPhase270MinusPhase90 + remainingIndexLeftover];
                    radialDistanceMM = Convert.ToInt16(_LeftBaseMM - anOffsetMM);
                    amplitude = _Amplitudes[-dcsDeltaPhase0MinusPhase180 + reductionIndexLeftover, -dscDeltaPhase270MinusPhase90 + remainingIndexLeftover];
                }
                else
                {
                    radialDistanceMM = _TopBaseMM;
                    amplitude = _Amplitudes[-dcsDeltaPhase0MinusPhase180 + reductionIndexLeftover, 0];
                }
            }
            else
            {
                if (dscDeltaPhase270MinusPhase90 > 0)
                {
                    radialDistanceMM = _RightBaseMM;
                    amplitude = _Amplitudes[0, dscDeltaPhase270MinusPhase90 + remainingIndexLeftover];
                }
                else if (dscDeltaPhase270MinusPhase90 < 0)
                {
                    radialDistanceMM = _LeftBaseMM;
                    amplitude = _Amplitudes[0, -dscDeltaPhase270MinusPhase90 + remainingIndexLeftover];
                }
                else
                {
                    // When both inputs are zero, the distance is the origin entry (the π-angle
                    // value) and the amplitude is 0.
                    radialDistanceMM = _RadialDistanceOffsetsMM[0, 0];   // zero, zero;
                    amplitude = 0;
                }
            }

            return (true);
        }
    }
}

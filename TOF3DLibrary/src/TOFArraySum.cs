using System;

namespace TOF3DLibrary
{
    /// <summary>
    ///     A helper class to add and capture multiple arrays of short integers and then report back the (averages, min, max, etc...)
    /// </summary>

    public class TOFArraySum
    {
        #region Public Member Data

        /// <summary>
        /// Per-index running sum of accepted samples; holds InvalidValue once any sample at that
        /// index falls outside the allowed range.
        /// </summary>
        public long[] SampleSums;
        public short[] SampleMinimums;
        public short[] SampleMaximums;
        /// <summary>
        /// Running total of 2*x per index, used as the "B" term of the single-pass variance formula
        /// in GetStdDevValue.
        /// </summary>
        public long[] SampleStdDevBs;
        /// <summary>
        /// Running total of x*x per index, used as the "C" term of the variance formula.
        /// </summary>
        public long[] SampleStdDevCs;
        /// <summary>
        /// Counts every AddSample call, including calls whose samples were rejected at some
        /// indexes, so averages divide by all frames.
        /// </summary>
        public int TotalSamples = 0;
        public short MinimumAllowableValue = 0;
        public short MaximumAllowableValue = 0;
        public short InvalidValue = 0;
        private bool[] sampleInvalid;

        #endregion

        /// <summary>
        ///     Return the length of the arrays in this class.
        /// </summary>

        public int ArrayLength
        {
            get
            {
                if (SampleSums == null) return 0;

                return SampleSums.Length;
            }
        }


        /// <summary>
        ///     Internal helper method to poison a single array index
        /// </summary>

        private void InvalidateIndex(int arrayIndex)
        {
            sampleInvalid[arrayIndex] = true;
            SampleSums[arrayIndex] = InvalidValue;
            SampleMinimums[arrayIndex] = InvalidValue;
            SampleMaximums[arrayIndex] = InvalidValue;
            SampleStdDevBs[arrayIndex] = 0;
            SampleStdDevCs[arrayIndex] = 0;
        }


        /// <summary>
        ///     Internal helper method to manage adding a single array sample
        /// </summary>

        private void AddSingleSample(int arrayIndex, short sample)
        {
            // TotalSamples == 0 means this is the first frame since Restart, so the slot is
            // overwritten rather than accumulated.
            if (TotalSamples > 0)  // Add the array.
            {
                // A single out-of-range sample poisons the index for the rest of the run; later
                // in-range samples are skipped by the check below.
                if (sample >= MinimumAllowableValue && sample <= MaximumAllowableValue)
                {
                    // A poisoned slot stops accumulating.
                    if (!sampleInvalid[arrayIndex])
                    {
                        SampleSums[arrayIndex] += sample;
                        // Because of the else-if, a sample can update only one of min or max;
                        // after the first frame min <= max, so a new low cannot also be a new
                        // high.
                        if (sample < SampleMinimums[arrayIndex])
                        {
                            SampleMinimums[arrayIndex] = sample;
                        }
                        else if (sample > SampleMaximums[arrayIndex])
                        {
                            SampleMaximums[arrayIndex] = sample;
                        }

                        // sample is a short, so 2*sample and sample*sample are computed as int
                        // before widening to long; 32767*32767 still fits in int.
                        SampleStdDevBs[arrayIndex] += 2 * sample;
                        SampleStdDevCs[arrayIndex] += sample * sample;
                    }
                }
                else
                {
                    // Zeroing B and C makes GetStdDevValue report 0 for this index, since it
                    // requires both to be nonzero.
                    sampleInvalid[arrayIndex] = true;
                    SampleSums[arrayIndex] = InvalidValue;
                    SampleMinimums[arrayIndex] = InvalidValue;
                    SampleMaximums[arrayIndex] = InvalidValue;
                    SampleStdDevBs[arrayIndex] = 0;
                    SampleStdDevCs[arrayIndex] = 0;
                }
            }
            else    // (Re)start the array.
            {
                if (sample >= MinimumAllowableValue && sample <= MaximumAllowableValue)
                {
                    SampleSums[arrayIndex] = sample;
                    SampleMinimums[arrayIndex] = sample;
                    SampleMaximums[arrayIndex] = sample;

                    // Initial Bs and Cs setup.

                    SampleStdDevBs[arrayIndex] = sample * 2 * 1;
                    SampleStdDevCs[arrayIndex] = sample * sample * 1;
                    sampleInvalid[arrayIndex] = false;
                }
                else
                {
                    sampleInvalid[arrayIndex] = true;
                    SampleSums[arrayIndex] = InvalidValue;
                    SampleMinimums[arrayIndex] = InvalidValue;
                    SampleMaximums[arrayIndex] = InvalidValue;
                    SampleStdDevBs[arrayIndex] = 0;
                    SampleStdDevCs[arrayIndex] = 0;
                }
            }
        }

        /// <summary>
        ///     Construct a TOFArraySum object
        /// </summary>

        public TOFArraySum()
        {
        }


        /// <summary>
        ///     Restart the array sum context.
        /// </summary>
        ///
        /// <param name="arraySize">The expected length of all arrays to be provided by the "AddSample" method.</param>
        /// <param name="initialValue">The initial value to place into the array context.</param>
        /// <param name="minimumValue">The minimum valid sample to add to the context.</param>
        /// <param name="maximumValue">The maximum valid sample to add to the context.</param>
        /// <param name="invalidValue">If an invalid value is seen, this is the value the sum array will contain.</param>

        public void Restart(int arraySize, short initialValue, short minimumValue, short maximumValue, short invalidValue)
        {
            // Restart must run before any AddSample, because the arrays are null until it
            // allocates them.
            MinimumAllowableValue = minimumValue;
            MaximumAllowableValue = maximumValue;
            InvalidValue = invalidValue;
            TotalSamples = 0;
            SampleSums = new long[arraySize];
            SampleMinimums = new short[arraySize];
            SampleMaximums = new short[arraySize];
            SampleStdDevBs = new long[arraySize];
            SampleStdDevCs = new long[arraySize];
            sampleInvalid = new bool[arraySize];
            // SampleMaximums is never set here; it stays 0 until the first AddSample overwrites
            // every slot, since TotalSamples is 0 then.
            for (int arrayIndex = 0; arrayIndex < arraySize; arrayIndex++)
            {
                SampleSums[arrayIndex] = initialValue;
                SampleMinimums[arrayIndex] = Convert.ToInt16(initialValue);
                SampleMinimums[arrayIndex] = Convert.ToInt16(initialValue);
                SampleStdDevBs[arrayIndex] = 0;
                SampleStdDevCs[arrayIndex] = 0;
            }
        }


        /// <summary>
        ///     Add a sample array to the array sum context.
        /// </summary>
        ///
        /// <param name="array">A short integer array that was captured from the camera.</param>

        public void AddSample(short[] array)
        {
            // Validate Input

            if (array.Length != SampleSums.Length)
            {
                // Every frame must match the size given to Restart; one mismatched frame aborts
                // without touching any accumulator.
                throw new Exception("Array size mismatch");
            }

            // Add Array

            for (int arrayIndex = 0; arrayIndex < SampleSums.Length; arrayIndex++)
            {
                AddSingleSample(arrayIndex, array[arrayIndex]);
            }

            TotalSamples += 1;
        }

        /// <summary>
        ///     Add a sample array to the array sum context.
        /// </summary>
        ///
        /// <param name="array">A short integer array that was captured from the camera.</param>

        public void AddSample(ushort[] array)
        {
            // Validate Input

            if (array.Length != SampleSums.Length)
            {
                throw new Exception("Array size mismatch");
            }

            // Add Array

            for (int arrayIndex = 0; arrayIndex < SampleSums.Length; arrayIndex++)
            {
                // Values above 32767 do not fit in a short and lie outside any allowed range,
                // so the index is poisoned.
                if (array[arrayIndex] > short.MaxValue)
                {
                    InvalidateIndex(arrayIndex);
                }
                else
                {
                    AddSingleSample(arrayIndex, Convert.ToInt16(array[arrayIndex]));
                }
            }

            TotalSamples += 1;
        }

        /// <summary>
        ///     Add a sample array to the array sum context.
        /// </summary>
        ///
        /// <param name="array">A short integer array that was captured from the camera.</param>

        public void AddSample(short[] array, long invalidValue)
        {
            // Validate Input
            if (array.Length != SampleSums.Length)
            {
                throw new Exception("Array size mismatch");
            }

            // Add Array
            for (int arrayIndex = 0; arrayIndex < SampleSums.Length; arrayIndex++)
            {
                AddSingleSample(arrayIndex, array[arrayIndex]);
            }

            TotalSamples += 1;
        }


        /// <summary>
        ///     Add a sample array to the array sum context where the array is computed from 2 arrays (dcsStartArray,dcsEndArray) for autosynch
        /// </summary>

        public void AddSample(short[] dcsStartArray, short[] dcsEndArray, long invalidValue)
        {
            short currentDcsStart;
            short currentDcsEnd;
            short currentDcsValue;
            // Validate Inputs

            if (dcsStartArray.Length != SampleSums.Length)
            {
                throw new Exception("Array size mismatch");
            }

            if (dcsEndArray.Length != SampleSums.Length)
            {
                throw new Exception("Array size mismatch");
            }

            // Add Computed Array

            for (int arrayIndex = 0; arrayIndex < SampleSums.Length; arrayIndex++)
            {
                currentDcsStart = dcsStartArray[arrayIndex];
                currentDcsEnd = dcsEndArray[arrayIndex];
                // If either input is out of range, the index is poisoned.
                currentDcsValue = InvalidValue;

                if (currentDcsStart >= MinimumAllowableValue && currentDcsStart <= MaximumAllowableValue &&
                    currentDcsEnd >= MinimumAllowableValue && currentDcsEnd <= MaximumAllowableValue)
                {
                    // The difference is computed as int; Convert.ToInt16 throws if it leaves the
                    // short range, for example 30000 - (-10000) = 40000.
                    currentDcsValue = Convert.ToInt16(currentDcsStart - currentDcsEnd);
                    AddSingleSample(arrayIndex, currentDcsValue);
                }
                else
                {
                    InvalidateIndex(arrayIndex);
                }
            }

            TotalSamples += 1;
        }


        /// <summary>
        ///     Return the minimum value for an array index, since the last "Restart" was executed.
        /// </summary>
        ///
        /// <param name="arrayIndex">The array index</param>
        ///
        /// <returns>Returns the minimum value for an array index, since the last "Restart" was executed.</returns>

        public short GetMinimumValue(int arrayIndex)
        {
            if (TotalSamples >= 1)
            {
                if (SampleMinimums[arrayIndex] != InvalidValue)
                {
                    return SampleMinimums[arrayIndex];
                }
            }

            // An invalid index and a true minimum of 0 both return 0, so callers cannot tell them
            // apart.
            return 0;
        }


        /// <summary>
        ///     Return the maximum value for an array index, since the last "Restart" was executed.
        /// </summary>
        ///
        /// <param name="arrayIndex">The array index</param>
        ///
        /// <returns>Returns the maximum value for an array index, since the last "Restart" was executed.</returns>

        public short GetMaximumValue(int arrayIndex)
        {
            if (TotalSamples >= 1)
            {
                if (SampleMaximums[arrayIndex] != InvalidValue)
                {
                    return SampleMaximums[arrayIndex];
                }
            }

            return 0;
        }


        /// <summary>
        ///     Return the average value for an array index, since the last "Restart" was executed.
        /// </summary>
        ///
        /// <param name="arrayIndex">The array index</param>
        ///
        /// <returns>Returns the average value for an array index, since the last "Restart" was executed.</returns>

        public float GetAverageValue(int arrayIndex)
        {
            if (TotalSamples >= 1)
            {
                if (SampleSums[arrayIndex] != InvalidValue)
                {
                    return Convert.ToSingle(SampleSums[arrayIndex]) / Convert.ToSingle(TotalSamples);
                }
            }

            return 0;
        }


        /// <summary>
        ///     Return the span of values at an array index, since the last "Restart" was executed.
        /// </summary>
        ///
        /// <param name="arrayIndex">The array index</param>
        ///
        /// <returns>Returns the span of value (max - min) at an array index, since the last "Restart" was executed.</returns>

        public short GetSpanValue(int arrayIndex)
        {
            // A span needs at least two samples; -1 marks "no span available".
            if (TotalSamples >= 2)
            {
                if (SampleMinimums[arrayIndex] != InvalidValue && SampleMaximums[arrayIndex] != InvalidValue)
                {
                    int minImage = SampleMaximums[arrayIndex] - SampleMinimums[arrayIndex];

                    // Spans above 20000 are treated as unusable and also return -1.
                    if (minImage >= 0 && minImage <= 20000)
                    {
                        return Convert.ToInt16(minImage);
                    }
                }
            }

            return -1;
        }


        /// <summary>
        ///     Returns the Standard Deviation (Noise) value at an array index, since the last "Restart" was executed.
        /// </summary>
        ///
        /// <param name="arrayIndex">The array index</param>
        ///
        /// <returns>Returns the Standard Deviation (Noise) value at an array index, since the last "Restart" was executed.</returns>

        public float GetStdDevValue(int arrayIndex)
        {
            // Variance = (C - B*avg + n*avg^2) / n, where C = sum x^2 and B = 2*sum x. Example
            // with samples 2 and 4: C=20, B=12, avg=3, giving (20 - 36 + 18)/2 = 1, so stddev = 1.
            double averageX;
            double result;

            if (TotalSamples >= 1)
            {
                // Standard Deviation is computed as follows:

                //  Sum(XX)/numSamples - 2 * average * Sum(X)/numSamples + average ^2

                if (SampleStdDevBs[arrayIndex] != 0 && SampleStdDevCs[arrayIndex] != 0)
                {
                    //averageX = Sum(X)/numSamples

                    averageX = GetAverageValue(arrayIndex);

                    // result = Sum(XX)/numSamples - 2 * average * (Sum(X)/numSamples) + average * average

                    result = ((Convert.ToDouble(SampleStdDevCs[arrayIndex] + -((Convert.ToDouble(SampleStdDevBs[arrayIndex])) * averageX) + TotalSamples * averageX * averageX)) / Convert.ToDouble(TotalSamples));
                    // Rounding in the float average can make result slightly negative when the
                    // samples are all equal, and Math.Sqrt then returns NaN.
                    return Convert.ToSingle(Math.Sqrt(result));
                }

            }

            return 0;
        }


    }
}

using System;

namespace TOF3DLibrary
{
    /// <summary>
    /// Holds per-pixel sums over repeated frames. ArrayB accumulates 2*v and ArrayC accumulates
    /// v*v. TotalSamples counts the frames added.
    /// </summary>
    public class TOFStdDevSums
    {
        // Internal variables
        public long[] ArrayB;
        public long[] ArrayC;
        public int TotalSamples;

        /// <summary>
        /// Initializes a newly created instance of the TOFStdDevSums class.
        /// </summary>
        public TOFStdDevSums()
        {

        }

        /// <summary>
        /// Reset the sample count and allocate the Sum arrays with the specified size and initial value.
        /// </summary>
        /// <param name="arraySize">The size of the Sum arrays.</param>
        /// <param name="initialValue">The initial value for the Sum arrays.</param>
        public void Restart(int arraySize, long initialValue)
        {
            // Restart must run before AddSample, because AddSample reads ArrayB.Length.
            TotalSamples = 0;
            ArrayB = new long[arraySize];
            ArrayC = new long[arraySize];

            for (int i = 0; i < arraySize; i++)
            {
                ArrayB[i] = initialValue;
                ArrayC[i] = initialValue;
            }
        }

        /// <summary>
        /// Add sample (short) to the sums arrays.
        /// </summary>
        /// <param name="array"></param>
        public void AddSample(short[] array)
        {
            // The frame must have exactly one entry per pixel of the sum arrays.
            if (array.Length != ArrayB.Length)
            {
                throw new Exception("Array size mismatch");
            }
            else
            {
                int v;
                for (int i = 0; i < ArrayB.Length; i++ )
                {
                    v = array[i];
                    // The first frame overwrites the initial values instead of adding to them, so
                    // initialValue only matters until the first sample arrives.
                    if (TotalSamples <= 0)
                    {
                        // For example, v = 300 gives ArrayB = 600 and ArrayC = 90000.
                        ArrayB[i] = (v * 2);
                        ArrayC[i] = (v * v);
                    }
                    else if (v > 0)
                    {
                        // Once a pixel's sum is 0 it stays 0 for the rest of the run, because
                        // later additions only happen while the sum is positive.
                        if (ArrayB[i] > 0)
                        {
                            ArrayB[i] += (v * 2);
                        }

                        if (ArrayC[i] > 0)
                        {
                            ArrayC[i] += (v * v);
                        }
                    }
                    else        // Zero sample stops further gathering
                    {
                        ArrayB[i] = 0;
                        ArrayC[i] = 0;
                    }
               }
            }

            TotalSamples++;
        }

        /// <summary>
        /// Add sample (ushort) to the sums arrays.
        /// </summary>
        /// <param name="array"></param>
        public void AddSample(ushort[] array)
        {
            if (array.Length != ArrayB.Length)
            {
                throw new Exception("Array size mismatch");
            }
            else
            {
                int v;
                for (int i = 0; i < ArrayB.Length; i++ )
                {
                    v = array[i];
                    if (TotalSamples <= 0)
                    {
                        ArrayB[i] = (v * 2);
                        // The cast to long keeps v*v from overflowing int; ushort values up to
                        // 65535 square to about 4.29e9.
                        ArrayC[i] = ((long)v * v);
                    }
                    else if (v > 0)
                    {
                        if (ArrayB[i] > 0)
                        {
                            ArrayB[i] += (v * 2);
                        }

                        if (ArrayC[i] > 0)
                        {
                            ArrayC[i] += ((long)v * v);
                        }
                    }
                    else        // Zero sample stops further gathering
                    {
                        ArrayB[i] = 0;
                        ArrayC[i] = 0;
                    }
               }
            }

            TotalSamples++;
        }
    }
}

/*
 * Gathers samples over a fixed number of iterations into one buffer and reports their minimum,
 * maximum, span, average and sample standard deviation. Start must run first: it sets the target,
 * sizes the buffer and zeroes the statistics, and before it both add methods ignore input because
 * the target is still 0. AddIteration adds a block of samples and AddValue a single one, and each
 * call counts as one iteration. The call that reaches the target computes the deviation, and later
 * calls are ignored until Start runs again.
 */
using System;

namespace TOF3DLibrary
{
    public class TOFStats
    {
        // Raw values
        double[] _RawValues;

        // Iterative analysis parameters
        int _RequiredIterations;
        int _MaxIterationSamples;
        /// <summary>
        /// _RecordedIterations counts accepted add calls and is compared with the target;
        /// _RecordedValues counts samples and is also the next free buffer index.
        /// </summary>
        int _RecordedIterations;
        int _RecordedValues;
        double _Minimum;        // Minimum value seen
        double _Average;        // Average of all values
        double _Maximum;        // Maximum value seen
        double _StdDev;         // Standard deviation of all values
        double _Sum;            // Sum of all values so far

        public TOFStats()
        {
        }

        /// <summary>
        /// The buffer is reallocated only when the target or the per-iteration limit changes;
        /// otherwise it is reused, and resetting the counters below is enough because writing
        /// restarts at index 0. For example, Start(10, 320) gives 3200 slots.
        /// </summary>
        public void Start(int requiredIterations, int maxIterationSamples)
        {
            if ((_RequiredIterations != requiredIterations) ||
                (_MaxIterationSamples != maxIterationSamples))
            {
                _RequiredIterations = requiredIterations;
                _MaxIterationSamples = maxIterationSamples;
                _RawValues = new double[(_RequiredIterations * _MaxIterationSamples)];
            }

            _RecordedIterations = 0;
            _RecordedValues = 0;

            _Minimum = 0;
            _Average = 0;
            _Maximum = 0;
            _StdDev = 0;
            _Sum = 0;
        }

        /// <summary>
        /// Add iterative values
        /// </summary>
        /// <param name="rawValues"></param>
        /// <param name="totalRawValues"></param>
        public void AddIteration(short[] rawValues, int totalRawValues)
        {
            // Calls made after the target is reached, or before Start, do nothing. Across the
            // whole run, all samples must fit in the buffer, which holds maxIterationSamples per
            // iteration.
            if (_RecordedIterations < _RequiredIterations)
            {
                int rawValue;
                for (int i = 0; i < totalRawValues; i++)
                {
                    rawValue = rawValues[i];
                    // The run's first sample seeds both bounds, so the zeros left by Start never
                    // count. The else-if is enough afterwards, because a value below the minimum
                    // cannot also exceed the maximum.
                    if (_RecordedValues <= 0)
                    {
                        _Minimum = rawValue;
                        _Maximum = rawValue;
                        _Average = 0;
                        _StdDev = 0;
                    }
                    else if (rawValue < _Minimum)
                    {
                        _Minimum = rawValue;
                    }
                    else if (rawValue > _Maximum)
                    {
                        _Maximum = rawValue;
                    }

                    _Sum += rawValue;
                    _RawValues[_RecordedValues] = rawValue;
                    _RecordedValues++;
                }

                _RecordedIterations++;
                // The average is refreshed after every iteration, so Average is usable mid-run,
                // while StdDev stays 0 until the final iteration.
                _Average = _Sum / Convert.ToDouble(_RecordedValues);

                // After reaching the required iterations, precalculate the average and the standard deviation
                if (_RecordedIterations >= _RequiredIterations)
                {
                    double squaresum = 0;
                    for (int i = 0; i < _RecordedValues; i++)
                    {
                        squaresum += Math.Pow(_RawValues[i] - _Average, 2);
                    }

                    // Sample deviation with an n - 1 divisor. For values 2, 4 and 6 the average is
                    // 4, the squared deviations sum to 8, 8 / 2 = 4, and the result is 2.
                    _StdDev = Math.Sqrt(squaresum / Convert.ToDouble(_RecordedValues - 1));
                }
            }
        }

        /// <summary>
        /// This adds a single value and counts it as one iteration, so after the required
        /// iterations the deviation is computed and further values are ignored.
        /// </summary>
        public void AddValue(double newValue)
        {
            // Each value uses one iteration, so after Start(5, n) the fifth call computes the
            // deviation and the sixth is ignored.
            if (_RecordedIterations < _RequiredIterations)
            {
                _RawValues[_RecordedValues] = newValue;         // Index zero-based
                if (_RecordedValues == 0)
                {
                    _Minimum = newValue;
                    _Maximum = newValue;
                    _Average = 0;
                    _StdDev = 0;
                }
                else
                {
                    if (newValue < _Minimum)
                    {
                        _Minimum = newValue;
                    }
                    if (newValue > _Maximum)
                    {
                        _Maximum = newValue;
                    }
                }
                
                _Sum += newValue;
                _RecordedValues++;                              // Count of values
                _RecordedIterations++;
                _Average = _Sum / Convert.ToDouble(_RecordedValues);

                // After reaching the required iterations, precalculate the average and the standard deviation
                if (_RecordedIterations >= _RequiredIterations)
                {
                    double squaresum = 0;
                    for (int i = 0; i < _RecordedValues; i++)
                    {
                        squaresum += Math.Pow(_RawValues[i] - _Average, 2);
                    }

                    _StdDev = Math.Sqrt(squaresum / Convert.ToDouble(_RecordedValues-1));
                }
            }
        }

        public double Minimum
        {
            get
            {
                return _Minimum;
            }
        }

        public double Maximum
        {
            get
            {
                return _Maximum;
            }
        }

        public double Average
        {
            get
            {
                return _Average;
            }
        }

        public double StdDev
        {
            get
            {
                return _StdDev;
            }
        }

        public double Span
        {
            get
            {
                return (_Maximum - _Minimum);
            }
        }

        public bool IsRunning
        {
            get
            {
                if((_RequiredIterations > 0) &&
                    (_RecordedIterations < _RequiredIterations))
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsFinished
        {
            get
            {
                if ((_RequiredIterations > 0) &&
                    (_RecordedIterations >= _RequiredIterations))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// This counts iterations, not samples. With a target of 10 and 3 accepted AddIteration
        /// calls it returns 7, however many samples those calls held.
        /// </summary>
        public int ValuesRemaining
        {
            get
            {
                if(IsRunning)
                {
                    return (_RequiredIterations - _RecordedIterations);
                }
                return 0;
            }
        }
    }
}

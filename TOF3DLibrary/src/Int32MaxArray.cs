/*
 * Tracks the largest integers seen since the last Restart, up to the array length, in descending
 * order, and reports their minimum, maximum, midpoint and average. Restart must come first, since
 * AddValue ignores values until an array exists. TotalValues counts every value added, including
 * those pushed out, while the statistics use only the values kept.
 */
using System;

namespace TOF3DLibrary
{
    /// <summary>
    /// Keeps the largest values added, sorted from largest to smallest
    /// </summary>
    public class Int32MaxArray
    {
        /// <summary>
        /// Sorted largest first; only the first min(_TotalValues, length) entries hold values added
        /// since the last Restart.
        /// </summary>
        private int[] _Values;
        private int _TotalValues;

        public Int32MaxArray()
        {
        }

        public void Restart(int arrayLength)
        {
            if (_Values == null || _Values.Length != arrayLength)
            {
                _Values = new int[arrayLength];
            }
            // An array of matching length is reused; its old entries stay but are ignored once the
            // count is zero.
            _TotalValues = 0;
        }

        public void AddValue(int newValue)
        {
            if (_Values == null)
                return;

            if (_TotalValues <= 0)
            {
                _Values[0] = newValue;
                _TotalValues = 1;
                return;
            }

            int usedCount = (_TotalValues >= _Values.Length) ? _Values.Length : _TotalValues;

            // find where the new value belongs
            int insertIndex = usedCount;
            for (int ii = 0; ii < usedCount; ii++)
            {
                // Using >= places a new value ahead of any equal ones. Example with length 3
                // holding 9, 7, 5: adding 9 inserts at index 0, shifting to 9, 9, 7 and dropping
                // 5; adding 1 then finds no slot and is dropped, though TotalValues still rises to
                // 5.
                if (newValue >= _Values[ii])
                {
                    insertIndex = ii;
                    break;
                }
            }

            if (insertIndex >= usedCount)
            {
                // smaller than all kept values, goes on the end if there is room
                if (insertIndex < _Values.Length)
                {
                    _Values[insertIndex] = newValue;
                }
            }
            else
            {
                // grow if there is room, otherwise the smallest value drops off
                if (usedCount < _Values.Length)
                {
                    usedCount++;
                }
                for (int ii = usedCount - 1; ii > insertIndex; ii--)
                {
                    _Values[ii] = _Values[ii - 1];
                }
                _Values[insertIndex] = newValue;
            }
            _TotalValues++;
        }

        public int TotalValues
        {
            get { return _TotalValues; }
        }

        public double Minimum
        {
            get
            {
                int keptCount = _TotalValues;
                if (keptCount > _Values.Length)
                    keptCount = _Values.Length;

                // Smallest kept value, the last used slot; 0.0 when nothing has been added.
                if (keptCount > 0)
                    return _Values[keptCount - 1];

                return 0.0;
            }
        }

        public double Maximum
        {
            get
            {
                if (_TotalValues > 0)
                    return _Values[0];

                return 0.0;
            }
        }

        public double MidPoint
        {
            get { return (Minimum + Maximum) / 2.0; }
        }

        public double Average
        {
            get
            {
                if (_TotalValues <= 0)
                    return 0.0;

                int keptCount = _TotalValues;
                if (keptCount > _Values.Length)
                    keptCount = _Values.Length;

                // Summed as a long so that adding many large ints cannot overflow.
                long sum = 0;
                for (int ii = 0; ii < keptCount; ii++)
                {
                    sum += _Values[ii];
                }
                return Convert.ToDouble(sum) / Convert.ToDouble(keptCount);
            }
        }
    }
}

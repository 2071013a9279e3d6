/*
 * Smooths a stream of integers: a drop is taken at once, while a rise is taken only after five
 * consecutive updates above the latched value. UpdateValue drives the state and LatchedValue reads
 * it. ReIntialize makes the next update latch whatever value arrives.
 */
namespace TOF3DLibrary
{
    /// <summary>
    /// Follows a falling value at once, but takes a rising value only after
    /// it has been seen several updates in a row
    /// </summary>
    public class IntLatcher
    {
        private const int LATCH_UPDATES = 5;

        private int _LiveValue;
        private int _LatchedValue;
        private int _LatchCount;
        private bool _Initialized;

        public IntLatcher()
        {
        }

        public void ReIntialize()
        {
            _Initialized = false;
        }

        public void UpdateValue(int newValue)
        {
            _LiveValue = newValue;

            if (false == _Initialized)
            {
                _LatchedValue = _LiveValue;
                _LatchCount = 0;
                _Initialized = true;
                return;
            }

            if (_LiveValue == _LatchedValue)
            {
                _LatchCount = 0;
            }
            else if (_LiveValue < _LatchedValue)
            {
                // falling values are taken immediately
                _LatchedValue = _LiveValue;
                _LatchCount = 0;
            }
            else if (_LiveValue > _LatchedValue)
            {
                // Example with 10 latched: five updates of 12 run the count 5→4→3→2→1→0 and the
                // fifth latches 12. The rising updates need not be equal; the fifth one's value is
                // latched. An update equal to the latched value resets the count, and a lower one
                // is latched at once.
                if (_LatchCount <= 0)
                {
                    _LatchCount = LATCH_UPDATES;
                }
                _LatchCount--;
                if (_LatchCount <= 0)
                {
                    _LatchedValue = _LiveValue;
                }
            }
        }

        public int LatchedValue
        {
            get { return _LatchedValue; }
        }
    }
}

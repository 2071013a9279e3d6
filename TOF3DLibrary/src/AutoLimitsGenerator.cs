using System;

namespace TOF3DLibrary
{
    /// <summary>
    /// Computes display limits from the data range, widened to a minimum span, snapped outward to
    /// step boundaries, then clamped.
    /// </summary>
    public class AutoLimitsGenerator
    {
        #region Public Methods

        /// <summary>
        /// Method used to calculate a properly ceilinged/floored "active/rounded" numbers to 
        /// be reported for auto limits calculation purposes.  "active/rounded" limit values
        /// generated will fit within the bounds of the supplied floor and ceiling limits, and
        /// will span at least the span of the supplied minimumSpan.  Values generated are
        /// computed to be as close as possible to the reported lowestDataValue and highestDataValue,
        /// but are adjusted downward (floor) and upward (ceiling) to represent a sized-based
        /// boundary, using the supplied limitStepSize.
        /// </summary>
        /// <param name="lowestDataValue">Input: The lowest value that TOFLibrary is reporting for our range data.</param>
        /// <param name="highestDataValue">Input: The highest value that TOFLibrary is reporting for our range data.</param>
        /// <param name="floorLimit">Input: The lowest that the TOF range nudge sliders will be allowed to be set to.</param>
        /// <param name="ceilingLimit">Input: The highest that the TOF range nudge sliders will be allowed to be set to.</param>
        /// <param name="limitStepSize">Input: The step at which the nudge sliders will be allowed to be changed,
        /// also used to compute the largest possible limit margins.</param>
        /// <param name="minimumSpan">Input: The minimum distance between the floor and ceiling limit_values.</param>
        /// <param name="activeFloor">Output: Computed floor limit that may be used for Auto Limits purposes.</param>
        /// <param name="activeCeiling">Output: Computed ceiling limit that may be used for Auto Limits purposes.</param>
        public static void GenerateLimits( Int32 lowestDataValue, Int32 highestDataValue,
            Int32 floorLimit, Int32 ceilingLimit, Int32 limitStepSize, Int32 minimumSpan,
            ref Int32 activeFloor, ref Int32 activeCeiling )
        {
            // Results go only to the ref outputs; the inputs are not changed.
            Int32 tmpFloor   = 0;
            Int32 tmpCeiling = 0;
            Int32 tmpDiff    = 0;

            // Initialize the user "floor" and "ceiling" limits that will be modified to 
            // meet the minumum displayed span requirement while "tracking" as closely as 
            // possible to lowest and highest reported values.
            tmpFloor = lowestDataValue;
            tmpCeiling = highestDataValue;

            // IF we are in limits auto mode, we need to make sure that the user_floor_limit and
            // user_ceiling_limit values are far enough apart to satisfy the
            // MINIMUM_DISPLAYED_LIMIT requirement before we round and snap,
            // otherwise the user_floor_limit will bunch up too closely to the active_floor_limit.
            if ((tmpCeiling - tmpFloor) < minimumSpan)
            {
                tmpFloor -= (minimumSpan / 2);
                tmpCeiling += (minimumSpan / 2);
            } // if ((tmpCeiling - tmpFloor) < minimumSpan)

            // At this point, we have the active_floor_limit and active_ceiling_limit set from our best guess
            // of the current height range in view.  Now we reset these limit values so they are snapped to the nudge
            // range boundaries.
            tmpDiff = tmpFloor % limitStepSize;
            tmpFloor -= tmpDiff;

            // Snaps up only on a positive remainder; 1234 with step 100 gives 1300. A zero step
            // throws DivideByZeroException.
            tmpDiff = tmpCeiling % limitStepSize;
            if (tmpDiff > 0)
            {
                tmpCeiling += (limitStepSize - tmpDiff);
            } // if (tmpDiff > 0)

            // Always limit the floor and ceiling limits to remain within our physical range.
            if (tmpFloor < floorLimit)
            {
                tmpFloor = floorLimit;
            } // if (tmpFloor < floorLimit)

            if (tmpCeiling > ceilingLimit)
            {
                tmpCeiling = ceilingLimit;
            } // if (tmpCeiling > ceilingLimit)

            // Now set the outputs.
            activeFloor = tmpFloor;
            activeCeiling = tmpCeiling;

            return;
		} // GenerateLimits()

        #endregion
    } // class AutoLimitsGenerator
} // namespace TOF3DLibrary

using System;

namespace Beltato
{
    /// <summary>
    /// Small numeric helpers of the compete screens.
    /// </summary>
    public static class MathUtil
    {
        /// <summary>
        /// The number of steps between two step indexes, whichever comes first.
        /// </summary>
        public static int GetAbsolutePeriodValue(int p_fromStep, int p_toStep)
        {
            return Math.Abs(p_toStep - p_fromStep);
        }
    }
}

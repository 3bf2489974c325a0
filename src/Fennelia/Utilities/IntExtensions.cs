using System;

namespace Fennelia.Utilities
{
    public static class IntExtensions
    {
        /// <summary>The multiple of the given step nearest to the value, halves rounded away from zero; 1250 to 100 gives 1300.</summary>
        public static int RoundToNearestMultiplier(this int value, int multiplier)
        {
            if (multiplier == 0)
            {
                return value;
            }

            return (int)Math.Round(value / (double)multiplier, MidpointRounding.AwayFromZero) * multiplier;
        }
    }
}

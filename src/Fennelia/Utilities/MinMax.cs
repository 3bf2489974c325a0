/*
 * Inclusive integer range offering its midpoint, a random member, copies collapsed to either end
 * and a membership test.
 */
using System;

namespace Fennelia.Utilities
{
    /// <summary>An inclusive integer range.</summary>
    [Serializable]
    public struct MinMax
    {
        public int min;
        public int max;

        public MinMax(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// Integer division truncates toward zero: 1 and 4 give 2, and -3 and 0 give -1.
        /// </summary>
        public int average => (min + max) / 2;

        /// <summary>A uniformly chosen value between min and max, both included.</summary>
        public int GetRandomValue()
        {
            if (max <= min)
            {
                return min;
            }

            // The engine's integer Range excludes its upper bound, so max + 1 makes max reachable.
            return UnityEngine.Random.Range(min, max + 1);
        }

        public MinMax ToMax() => new MinMax(max, max);

        public MinMax ToMin() => new MinMax(min, min);

        public bool IsWithinRange(int value) => value >= min && value <= max;

        public override string ToString() => $"[{min}-{max}]";
    }
}

using Unity.Mathematics;

namespace Fennelia.MapGenerator.Common
{
    public static class RandomExtensions
    {
        /// <summary>
        /// A whole number from range.x to range.y, both included; a reversed range is swapped.
        /// </summary>
        public static int NextInRange(ref this Random random, int2 range)
        {
            var min = math.min(range.x, range.y);
            var max = math.max(range.x, range.y);
            return random.NextInt(min, max + 1);
        }

        /// <summary>
        /// True with the given chance (0 never, 1 always).
        /// </summary>
        public static bool Chance(ref this Random random, float chance)
        {
            return chance >= 1f || random.NextFloat() < chance;
        }
    }
}

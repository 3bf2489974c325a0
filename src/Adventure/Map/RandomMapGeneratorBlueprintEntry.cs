using Fennelia.MapGenerator;
using System;
using Unity.Mathematics;

namespace SongsOfConquest.Adventure.Map
{
    /// <summary>
    /// One line of a blueprint region: what to spawn, where, how often and how it is guarded.
    /// Count, Iterations and guardTiers hold the values a spawn picks from at random.
    /// </summary>
    [Serializable]
    public class RandomMapGeneratorBlueprintEntry
    {
        public AdventureMapEntities[] objects;
        public RandomMapGeneratorBlueprintEntryType type;
        public RandomMapGeneratorBlueprintLocationType[] location;
        public Direction[] direction;
        /// <summary>
        /// Normalized min and max distance from the region's centre.
        /// </summary>
        public float2 distance;
        public bool isClaimed;
        /// <summary>
        /// When false, a count of [min, max] may be any whole number between the two, not only
        /// one of the listed values.
        /// </summary>
        public bool fixedCount = true;
        public int[] difficulty;
        public float guardChance;
        public RandomMapGeneratorBlueprintEntryChild[] children;

        private int[] _count = { 1 };
        private int[] _iterations = { 1 };
        private GuardTier[] _guardTiers = { GuardTier.None };

        public SearchDirection SearchDirection { get; set; }

        public int[] Count
        {
            get
            {
                if (fixedCount || _count.Length < 2)
                {
                    return _count;
                }

                int min = Math.Min(_count[0], _count[1]);
                int max = Math.Max(_count[0], _count[1]);
                var range = new int[max - min + 1];
                for (int i = 0; i < range.Length; i++)
                {
                    range[i] = min + i;
                }

                return range;
            }
        }

        public int[] Iterations => _iterations;

        public GuardTier[] guardTiers => _guardTiers;

        /// <summary>
        /// An empty or missing list keeps a single 0, so a pick never fails.
        /// </summary>
        public void SetCount(int[] count)
        {
            _count = count != null && count.Length > 0 ? count : new[] { 0 };
        }

        public void SetIterations(int[] iterations)
        {
            _iterations = iterations != null && iterations.Length > 0 ? iterations : new[] { 0 };
        }

        public void SetGuardTiers(GuardTier[] guardTiers)
        {
            _guardTiers = guardTiers != null && guardTiers.Length > 0 ? guardTiers : new[] { GuardTier.None };
        }
    }

    /// <summary>
    /// The objects, count and direction arrays are separate parallel fields.
    /// </summary>
    [Serializable]
    public struct RandomMapGeneratorBlueprintEntryChild
    {
        public AdventureMapEntities[] objects;
        public int[] count;
        public Direction[] direction;
    }

    public enum RandomMapGeneratorBlueprintEntryType
    {
        /// <summary>
        /// Synced is 0 and is the default.
        /// </summary>
        Synced = 0,
        Random
    }

    public enum SearchDirection
    {
        Outward,
        Inward
    }

    public enum RandomMapGeneratorBlueprintLocationType
    {
        Any,
        OutInTheOpen,
        NearMapEdge,
        NearRegionEdge,
        NearAreaEdge,
        Corner,
        Edge,
        NearRoad,
        /// <summary>
        /// The default of an entry without a location: anywhere, the same as Any.
        /// </summary>
        Random = Any
    }
}

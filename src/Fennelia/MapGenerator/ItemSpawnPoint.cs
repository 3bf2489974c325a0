using System;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// A spot where the generator may place an object, with what it knows about the surroundings.
    /// </summary>
    [Serializable]
    public struct ItemSpawnPoint
    {
        public int2 point;
        public int region;
        public int group;
        public byte player;
        public float difficultyModifier;
        public float distanceFromRegionOrigin;
        public RegionLocation regionLocation;
        public AreaLocation areaLocation;
        public Direction direction;
        /// <summary>
        /// Many blocked tiles around; such spots are left out of object placement.
        /// </summary>
        public bool isCrowded;
    }
}

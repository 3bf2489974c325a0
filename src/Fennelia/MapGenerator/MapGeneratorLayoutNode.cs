using System;
using Fennelia.Collections;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// A main region of a layout. Its origin is placed somewhere in the rectangle from minPoint to
    /// maxPoint, given as shares of the map size (0 to 1).
    /// </summary>
    [Serializable]
    public struct MapGeneratorLayoutNode
    {
        public int id;
        public float2 minPoint;
        public float2 maxPoint;
        /// <summary>
        /// Relative size of the region against its neighbours.
        /// </summary>
        public float fill;
        public byte player;
        public int group;
        public NativeCollection8<MapGeneratorLayoutNodeChild> children;
        public float spawnChance;
        public bool shouldSpawn;
        public bool largeCenterArea;
        public float clearRoads;
        public float difficultyModifier;
        public NativeCollection8<int> gameMode;
    }
}

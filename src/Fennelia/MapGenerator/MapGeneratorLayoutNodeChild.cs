using System;
using Fennelia.Collections;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// A region that grows out of its parent node's region, joined to it by a connection.
    /// </summary>
    [Serializable]
    public struct MapGeneratorLayoutNodeChild
    {
        public int id;
        public float fill;
        public int group;
        /// <summary>
        /// Road to the parent: 0 none, 1 dirt, 2 cobblestone.
        /// </summary>
        public int road;
        public int2 difficulty;
        public float guardChance;
        public GuardTier guardTier;
        /// <summary>
        /// Share of the parent's size (x to y) reached before the child starts; it sets how far from
        /// the parent the child is placed.
        /// </summary>
        public float2 parentGrowthBeforeBirth;
        public float spawnChance;
        public float difficultyModifier;
        public float clearRoads;
        public bool largeCenterArea;
        public byte player;
        public NativeCollection8<int> gameMode;
    }
}

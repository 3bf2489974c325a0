using System;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// A passage between two regions of a layout, usually guarded, optionally with a road.
    /// </summary>
    [Serializable]
    public struct MapGeneratorLayoutConnection
    {
        public int group;
        public int nodeFrom;
        public int nodeTo;
        public int2 difficulty;
        /// <summary>
        /// 0 none, 1 dirt, 2 cobblestone.
        /// </summary>
        public int road;
        public float guardChance;
        public float spawnChance;
        public GuardTier guardTier;
        /// <summary>
        /// A wide passage leaves a broader gap in the border.
        /// </summary>
        public bool wide;
    }
}

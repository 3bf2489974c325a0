using System;
using Fennelia.Collections;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// A portal placed in region nodeFrom that leads to up to eight other portals; unused target
    /// slots hold -1.
    /// </summary>
    [Serializable]
    public struct MapGeneratorLayoutPortal
    {
        public int id;
        public int nodeFrom;
        public NativeCollection8<int> portalTo;
        public float spawnChance;
        public int group;
        public float guardChance;
        public int2 difficulty;
        public GuardTier guardTier;
    }
}

using System;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// The plan of a random map: its regions, the passages and portals between them, and the map
    /// size in tiles per side.
    /// </summary>
    [Serializable]
    public struct MapGeneratorLayout
    {
        public bool randomizePlayerPositions;
        public MapGeneratorLayoutNode[] nodes;
        public MapGeneratorLayoutConnection[] connections;
        public MapGeneratorLayoutPortal[] portals;
        public byte size;
    }
}

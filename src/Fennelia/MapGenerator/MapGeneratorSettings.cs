using System;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Tuning of the random map generator, read from the generator's JSON settings; fields missing
    /// from the JSON keep these defaults.
    /// </summary>
    [Serializable]
    public class MapGeneratorSettings
    {
        /// <summary>
        /// Distance between neighbouring item spawn points, in tiles.
        /// </summary>
        public int itemSpawnSpacing = 4;

        /// <summary>
        /// Chance per region tile of a scattered obstacle inside the region.
        /// </summary>
        public float innerObstacleChance = 0.02f;

        /// <summary>
        /// Distance of a child region from its parent, as a share of the map size, at full parent
        /// growth.
        /// </summary>
        public float childDistance = 0.2f;

        /// <summary>
        /// Obstacle tiles within two steps that make a spawn point crowded.
        /// </summary>
        public int crowdedThreshold = 6;

        /// <summary>
        /// Tiles kept free of obstacles around a region origin.
        /// </summary>
        public int originClearRadius = 3;
    }
}

using System;
using Fennelia.Grid;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// What the generator produced. tileRegions and roads hold one entry per tile (row-major, see
    /// translator); region 0 is outside every region.
    /// </summary>
    public class MapGeneratorResult
    {
        public int2 size;
        public Translator translator;
        public int[] tileRegions = Array.Empty<int>();
        public RoadTile[] roads = Array.Empty<RoadTile>();
        public RegionOrigin[] origins = Array.Empty<RegionOrigin>();
        public GuardSpawnPoint[] guards = Array.Empty<GuardSpawnPoint>();
        public PortalSpawnPoint[] portalSpawnPoints = Array.Empty<PortalSpawnPoint>();
        public EdgeSpawnPoint[] edges = Array.Empty<EdgeSpawnPoint>();
        public ItemSpawnPoint[] itemSpawnPoints = Array.Empty<ItemSpawnPoint>();
    }
}

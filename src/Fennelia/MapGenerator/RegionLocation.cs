namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Where a tile lies within its region. Edge tiles are Inner (scattered inside a region), Outer
    /// (facing the outside of the map's regions) or Border (between two regions); spawn points are
    /// NextToRoad, RegionEdge, AreaEdge (near the playable area's rim), MapEdge or OutInTheOpen.
    /// </summary>
    public enum RegionLocation
    {
        None = 0,
        Inner = 1,
        Outer = 2,
        Border = 3,
        AreaEdge = 4,
        RegionEdge = 5,
        MapEdge = 6,
        NextToRoad = 7,
        OutInTheOpen = 8
    }
}

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Where a tile lies within its region.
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

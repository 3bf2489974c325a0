namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Compass directions on the map (north is towards y = 0), and where a spot lies relative to
    /// its region origin: Inward towards the map centre, Outward away from it, Across to the side.
    /// </summary>
    public enum Direction
    {
        North = 0,
        East = 1,
        South = 2,
        West = 3,
        Inward = 4,
        Across = 5,
        Outward = 6
    }
}

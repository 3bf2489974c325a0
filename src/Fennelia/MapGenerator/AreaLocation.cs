namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Where a spawn point lies on the map as a whole: in one of the four corner zones, along an
    /// edge, or neither.
    /// </summary>
    public enum AreaLocation
    {
        None = 0,
        Corner = 1,
        Edge = 2
    }
}

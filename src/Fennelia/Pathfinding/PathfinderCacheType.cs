namespace Fennelia.Pathfinding
{
    /// <summary>
    /// Which travel costs a search reads and how it treats its ends. IgnoreDestroyItems and
    /// IgnoreMapOccupation select other cost layers of the team cache; CalculateOnly lets a path end
    /// on an impassable destination (e.g. a building to interact with); the remaining values are
    /// names callers use for ordinary searches over the team's default costs.
    /// </summary>
    public enum PathfinderCacheType
    {
        Default = 0,
        None = 1,
        FullPath = 2,
        Full = 3,
        Normal = 4,
        Regular = 5,
        Hostile = 6,
        Unsafe = 7,
        PointOnly = 8,
        UnclaimedCommanders = 9,
        CalculateOnly = 10,
        IgnoreDestroyItems = 11,
        IgnoreMapOccupation = 12
    }
}

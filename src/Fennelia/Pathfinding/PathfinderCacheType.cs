namespace Fennelia.Pathfinding
{
    /// <summary>
    /// Which travel costs a search reads and how it treats its ends.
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

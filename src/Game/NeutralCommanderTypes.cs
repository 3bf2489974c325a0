namespace SongsOfConquest
{
    /// <summary>
    /// Built-in commanders that no player owns; a commander reference names one by its member
    /// name. The Mr names are the same commanders as the ones they equal.
    /// </summary>
    public enum NeutralCommanderTypes
    {
        None = 0,
        Neutral = 1,
        NomadicRaiders = 2,
        Orc = 3,
        Hidden = 4,
        FakeCommander = 5,
        NeutralGhosts = 6,
        BuildingTiles = 7,
        MrFake = FakeCommander,
        MrGhost = NeutralGhosts,
        MrBuilding = BuildingTiles
    }
}

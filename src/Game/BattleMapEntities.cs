namespace SongsOfConquest
{
    /// <summary>
    /// Identifies a battle map entity blueprint; the number is the blueprint id.
    /// </summary>
    public enum BattleMapEntities
    {
        None = 0,
        Empty = 1,
        LeftSpawn = 2,
        RightSpawn = 3,
    }
}

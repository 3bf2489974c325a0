namespace SongsOfConquest.Server.Battle.Bacterias
{
    /// <summary>
    /// Blueprint ids of battle map entities that the bacteria graph treats specially. A base is
    /// added to the graph even when it is not visible in game.
    /// </summary>
    public enum EntityType
    {
        BASE = 0,
    }
}

namespace SongsOfConquest.Client.Entities.Battle
{
    /// <summary>
    /// The views of the map entities of a battle.
    /// </summary>
    public interface IBattleMapEntityManager : IMapEntityViewManager
    {
    }
}

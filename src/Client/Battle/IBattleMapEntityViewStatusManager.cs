namespace SongsOfConquest.Client.Battle
{
    /// <summary>
    /// Keeps a health status shown over each battle map entity view that has health.
    /// </summary>
    public interface IBattleMapEntityViewStatusManager
    {
    }
}

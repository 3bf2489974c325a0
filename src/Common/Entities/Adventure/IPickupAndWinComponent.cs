namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Marks an entity whose pickup wins the game for the team that collects it.
    /// </summary>
    public interface IPickupAndWinComponent : IMapEntityComponent
    {
    }
}

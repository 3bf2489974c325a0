namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A point of interest of the main menu's map view.
    /// </summary>
    public interface IMainMenuViewNodeComponent : IMapEntityComponent
    {
    }
}

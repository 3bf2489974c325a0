namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// The restrictions that apply to a town while a human team owns it.
    /// </summary>
    public interface IPlayerTownRestrictionsComponent : IMapEntityComponent, ITownRestrictions
    {
    }
}

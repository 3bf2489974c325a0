namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// The restrictions that apply to a town while an AI team owns it.
    /// </summary>
    public interface IAITownRestrictionsComponent : IMapEntityComponent, ITownRestrictions
    {
    }
}

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A town building that lets commanders teleport between the towns of the owning team and its partners.
    /// </summary>
    public interface ITownPortalBuildingComponent : IMapEntityComponent
    {
    }
}

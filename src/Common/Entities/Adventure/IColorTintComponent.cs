namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// A purely decorative coloured overlay on the entity's view; it has no gameplay effect.
    /// </summary>
    public interface IColorTintComponent : IMapEntityComponent
    {
    }
}

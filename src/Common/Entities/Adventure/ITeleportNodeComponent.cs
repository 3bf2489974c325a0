/*
 * Map entity component whose only member of its own is a string Identifier.
 */
namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ITeleportNodeComponent : IMapEntityComponent
    {
        string Identifier { get; }
    }
}

/*
 * Declares a map entity component that exposes a string identifier.
 */
namespace SongsOfConquest.Common.Entities
{
    public interface IIdentifiableMapEntityComponent : IMapEntityComponent
    {
        string Identifier { get; }
    }
}

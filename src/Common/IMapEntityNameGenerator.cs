/*
 * Produces a display name for any map entity.
 */
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common
{
    public interface IMapEntityNameGenerator
    {
        string GetNameOf(IMapEntity entity);
    }
}

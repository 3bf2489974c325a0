/*
 * Server-side map entity with no behaviour beyond the shared base class.
 */
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities
{
    public class ServerMapEntity : AbstractMapEntity, IServerMapEntity
    {
        public ServerMapEntity(IMapEntityState state) : base(state) { }
    }
}

/*
 * Client-side build-site component; it adds nothing to the shared logic and only marks it as a
 * client map entity component.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ClientHasBuildSitesComponent : CommonHasBuildSitesComponent, IClientMapEntityComponent
    {
    }
}

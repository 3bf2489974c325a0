using SongsOfConquest.Common.Gamestate.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Debugging;
using SongsOfConquest.UI.Popups;
using SongsOfConquest.Resource;
using SongsOfConquest.UI.MapUi;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Client half of the build-site owner; it adds nothing to the shared behaviour.
    /// </summary>
    public class ClientHasBuildSitesComponent : CommonHasBuildSitesComponent, IClientMapEntityComponent
    {
    }
}

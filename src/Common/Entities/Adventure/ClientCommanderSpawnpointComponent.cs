/*
 * Client-side commander spawnpoint component that adds only the client interface marker to the
 * shared base.
 */
using SongsOfConquest.Common.Entities.Adventure;
using JetBrains.Annotations;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [UsedImplicitly]
    public class ClientCommanderSpawnpointComponent : CommonCommanderSpawnpointComponent, IClientMapEntityComponent
    {
      
    }
}

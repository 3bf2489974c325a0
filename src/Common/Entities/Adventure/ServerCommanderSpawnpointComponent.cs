/*
 * Server-side commander spawnpoint: adds the server interface, whose interaction and trigger
 * handlers produce no effect.
 */
using Fennelia.Networking;
using JetBrains.Annotations;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [UsedImplicitly]
    public class ServerCommanderSpawnpointComponent : CommonCommanderSpawnpointComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}

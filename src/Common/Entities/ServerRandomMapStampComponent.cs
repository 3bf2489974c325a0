/*
 * Server variant of the random-map stamp component; both result handlers are empty, so
 * interactions and triggers do nothing.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.Entities
{
    public class ServerRandomMapStampComponent : CommonRandomMapStampComponent,
        IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}

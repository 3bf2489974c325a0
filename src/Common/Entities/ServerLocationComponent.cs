/*
 * Server variant of the location component; both result handlers are empty, so interactions and
 * triggers change nothing here.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.Entities
{
    public class ServerLocationComponent : CommonLocationComponent,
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

/*
 * Server-side town pool whose interact and trigger handlers do nothing; all pool logic is
 * inherited from the common town pool.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerTownRecruitmentPoolComponent : CommonTownRecruitmentPoolComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {

        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {

        }
    }
}

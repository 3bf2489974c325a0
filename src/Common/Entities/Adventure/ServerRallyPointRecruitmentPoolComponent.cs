/*
 * Server-side rally point pool whose interact and trigger handlers do nothing; all pool logic is
 * inherited from the common rally point pool.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ServerRallyPointRecruitmentPoolComponent : CommonRallyPointRecruitmentPoolComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {

        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {

        }
    }
}

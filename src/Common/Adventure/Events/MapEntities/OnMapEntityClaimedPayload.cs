/*
 * Plain data holder for one map entity claim: new and previous team ids, interactor id,
 * ClaimMapEntityAction, and claim states before and after.
 */
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnMapEntityClaimedPayload
    {
        public int NewTeamId;
        public int InteractorId;
        public int PreviousOwnerTeamId;
        public int MapEntityId;
        public ClaimMapEntityAction Action;
        public MapEntityClaimState PreviousState;
        public MapEntityClaimState NewState;
    }
}

/*
 * Plain data holder pairing a team id with a DisconnectedTeamDecisionType value.
 */
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnDisconnectedTeamDecisionMadePayload
    {
        public int TeamId;
        public DisconnectedTeamDecisionType Decision;
    }
}

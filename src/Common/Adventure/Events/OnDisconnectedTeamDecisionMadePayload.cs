using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Adventure.Events
{
    public class OnDisconnectedTeamDecisionMadePayload
    {
        public int TeamId;
        /// <summary>
        /// Decision taken for a team whose player disconnected.
        /// </summary>
        public DisconnectedTeamDecisionType Decision;
    }
}

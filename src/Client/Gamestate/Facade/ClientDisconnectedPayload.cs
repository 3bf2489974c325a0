/*
 * Carries the ids of teams reported as disconnected, keeping the same list reference that was
 * passed in.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class ClientDisconnectedPayload
    {
        public List<int> DisconnectedTeams;

        public ClientDisconnectedPayload(List<int> disconnectedTeams)
        {
            this.DisconnectedTeams = disconnectedTeams;
        }
    }
}

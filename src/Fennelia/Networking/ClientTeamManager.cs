using Fennelia.Networking.Commands;
using Fennelia.Networking.Games.Teams;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
    /// <summary>
    /// A client's team manager. The client sees the game's shared team slots; joining a free slot
    /// (or one it already plays) succeeds at once, since the server runs in the same process.
    /// </summary>
    public class ClientTeamManager : TeamManager, IClientTeamManager
    {
        private readonly IClientCommandProcessor _client;

        public ClientTeamManager(NetworkTeamRegistry registry, IClientCommandProcessor client) : base(registry)
        {
            _client = client;
        }

        public ITeam[] GetAllForPlayer(int clientId)
        {
            return _registry.GetAllForClient(clientId);
        }

        public Async<ResponseCodes> Join(int teamId)
        {
            return Join(teamId, string.Empty);
        }

        public Async<ResponseCodes> Join(int teamId, string password)
        {
            return Async<ResponseCodes>.MakePrecompleted(TryJoin(teamId));
        }

        private ResponseCodes TryJoin(int teamId)
        {
            NetworkTeam team = _registry.Get(teamId);
            if (team == null)
            {
                return ResponseCodes.NoSuchTeam;
            }

            if (team.HasClient && !team.ControlledByClient(_client.ClientID))
            {
                return ResponseCodes.TeamTaken;
            }

            _registry.Change(teamId, t => t.Client = _client.ClientID);
            return ResponseCodes.Ok;
        }
    }
}

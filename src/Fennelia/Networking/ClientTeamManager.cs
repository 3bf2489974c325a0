using System;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Games.Teams;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
    /// <summary>
    /// A client's team manager. The client sees the game's shared team slots; joining a free slot
    /// (or one it already plays) succeeds at once, since the server runs in the same process.
    /// </summary>
    public class ClientTeamManager : IClientTeamManager
    {
        private readonly NetworkTeamRegistry _registry;
        private readonly IClientCommandProcessor _client;

        public ClientTeamManager(NetworkTeamRegistry registry, IClientCommandProcessor client)
        {
            _registry = registry;
            _client = client;
        }

        public Action OnChanged
        {
            get => _registry.OnChanged;
            set => _registry.OnChanged = value;
        }

        public ITeam[] All => _registry.All;

        public ITeam Get(int teamId)
        {
            return _registry.Get(teamId);
        }

        public bool IsPlayerInTeam(int clientId, int teamId)
        {
            return _registry.Get(teamId)?.ControlledByClient(clientId) == true;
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

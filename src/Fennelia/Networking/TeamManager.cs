using System;

namespace Fennelia.Networking
{
    /// <summary>
    /// Team manager over the game's shared team slots, for the server or for one client.
    /// </summary>
    public abstract class TeamManager : ITeamManager
    {
        protected readonly NetworkTeamRegistry _registry;

        protected TeamManager(NetworkTeamRegistry registry)
        {
            _registry = registry;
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
    }
}

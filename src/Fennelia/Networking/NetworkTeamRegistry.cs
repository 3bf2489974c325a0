using System;
using System.Collections.Generic;
using System.Linq;

namespace Fennelia.Networking
{
    /// <summary>
    /// The network team slots of one game, shared by the server's and the clients' team managers
    /// of this process. A new game starts with TeamSlotCount slots, ids 0 to 7.
    /// </summary>
    public class NetworkTeamRegistry
    {
        public const int TeamSlotCount = 8;

        private readonly List<NetworkTeam> _teams = new List<NetworkTeam>();

        public Action OnChanged { get; set; }

        public NetworkTeamRegistry()
        {
            for (int i = 0; i < TeamSlotCount; i++)
            {
                _teams.Add(new NetworkTeam(i, $"Player {i + 1}", i));
            }
        }

        public ITeam[] All => _teams.Cast<ITeam>().ToArray();

        public NetworkTeam Get(int teamId)
        {
            return _teams.FirstOrDefault(t => t.TeamID == teamId);
        }

        public ITeam[] GetAllForClient(int clientId)
        {
            return _teams.Where(t => t.ControlledByClient(clientId)).Cast<ITeam>().ToArray();
        }

        /// <summary>
        /// Applies a change to one team and raises OnChanged if the team exists.
        /// </summary>
        public bool Change(int teamId, Action<NetworkTeam> change)
        {
            NetworkTeam team = Get(teamId);
            if (team == null)
            {
                return false;
            }

            change(team);
            OnChanged?.Invoke();
            return true;
        }

        public void RemoveWhere(Func<NetworkTeam, bool> predicate)
        {
            if (_teams.RemoveAll(t => predicate(t)) > 0)
            {
                OnChanged?.Invoke();
            }
        }

        /// <summary>
        /// Frees every team the client plays, for example when it disconnects.
        /// </summary>
        public void ReleaseClient(int clientId)
        {
            bool changed = false;
            foreach (NetworkTeam team in _teams.Where(t => t.ControlledByClient(clientId)))
            {
                team.Client = NetworkTeam.NoClient;
                changed = true;
            }

            if (changed)
            {
                OnChanged?.Invoke();
            }
        }
    }
}

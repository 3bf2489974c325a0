/*
 * Gives the server write access to the shared team slots. Every write goes through
 * NetworkTeamRegistry.Change or RemoveWhere. Unknown team ids are therefore ignored, and OnChanged
 * fires only when a team was found or removed. Master-client checks use the injected command
 * channel, or LocalCommandChannel.Default when none is bound.
 */
using Fennelia.Networking.Commands;
using Zenject;

namespace Fennelia.Networking
{
    /// <summary>
    /// The server's team manager over the game's shared team slots.
    /// </summary>
    public class ServerTeamManager : TeamManager, IServerTeamManager
    {
        private readonly LocalCommandChannel _channel;

        public ServerTeamManager(NetworkTeamRegistry registry, [InjectOptional] LocalCommandChannel channel) : base(registry)
        {
            _channel = channel ?? LocalCommandChannel.Default;
        }

        public void ForceJoin(int clientId, int teamId)
        {
            // Overwrites any client already holding the team, without checking who held it before.
            _registry.Change(teamId, team => team.Client = clientId);
        }

        public void ForceLeave(int clientId, int teamId)
        {
            NetworkTeam team = _registry.Get(teamId);
            // A client can only free a team it actually holds, so a request naming a team held by
            // someone else changes nothing.
            if (team == null || !team.ControlledByClient(clientId))
            {
                return;
            }

            _registry.Change(teamId, t => t.Client = NetworkTeam.NoClient);
        }

        public void ClearTeam(int teamId)
        {
            _registry.Change(teamId, team =>
            {
                team.Client = NetworkTeam.NoClient;
                team.IsComputerControlled = false;
            });
        }

        public void SetComputerControlled(int teamId, bool isComputerControlled)
        {
            _registry.Change(teamId, team => team.IsComputerControlled = isComputerControlled);
        }

        public void SetName(int teamId, string name)
        {
            _registry.Change(teamId, team => team.Name = name);
        }

        public void SetColor(int teamId, int color)
        {
            _registry.Change(teamId, team => team.Color = color);
        }

        public bool IsMasterClient(int clientId)
        {
            // Negative ids, NoClient included, never count as master, whatever the channel
            // reports.
            return clientId >= 0 && _channel.MasterClientId == clientId;
        }

        public void RemoveAllEmpty()
        {
            // Drops slots with neither a client nor computer control. Removed ids are not
            // refilled, so Get returns null for them afterwards.
            _registry.RemoveWhere(team => !team.HasClient && !team.IsComputerControlled);
        }

        public void Remove(int teamId)
        {
            _registry.RemoveWhere(team => team.TeamID == teamId);
        }
    }
}

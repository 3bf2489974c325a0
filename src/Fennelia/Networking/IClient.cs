using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    /// <summary>
    /// The local player's side of a game: its DI scope, command processor, teams and players.
    /// </summary>
    public interface IClient
    {
        int ClientID { get; }

        IContext Context { get; }

        IClientCommandProcessor Commands { get; }

        IClientTeamManager Teams { get; }

        IClientPlayerManager Players { get; }
    }
}

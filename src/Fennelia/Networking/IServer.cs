using Fennelia.Networking.Commands;

namespace Fennelia.Networking
{
    /// <summary>
    /// The hosting side of a game: its DI scope, command processor, teams and players.
    /// </summary>
    public interface IServer
    {
        IContext Context { get; }

        IServerCommandProcessor Commands { get; }

        IServerTeamManager Teams { get; }

        IServerPlayerManager Players { get; }
    }
}

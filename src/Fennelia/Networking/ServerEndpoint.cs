using Fennelia.Networking.Commands;
using Zenject;

namespace Fennelia.Networking
{
    /// <summary>
    /// The server side of the local game, created in the server's container; it attaches itself
    /// to the game when created.
    /// </summary>
    public class ServerEndpoint : IServer
    {
        public IContext Context { get; }
        public IServerCommandProcessor Commands { get; }
        public IServerTeamManager Teams { get; }
        public IServerPlayerManager Players { get; }

        public ServerEndpoint(DiContainer container, IServerCommandProcessor commands, IServerTeamManager teams,
            IServerPlayerManager players, LocalGame game)
        {
            Context = new ContainerContext(container);
            Commands = commands;
            Teams = teams;
            Players = players;
            game.AttachServer(this);
        }
    }
}

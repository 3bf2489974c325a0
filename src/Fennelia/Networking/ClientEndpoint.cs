using Fennelia.Networking.Commands;
using Zenject;

namespace Fennelia.Networking
{
    /// <summary>
    /// The local client side of the game, created in the client's container; it attaches itself
    /// to the game when created.
    /// </summary>
    public class ClientEndpoint : IClient
    {
        public IContext Context { get; }
        public IClientCommandProcessor Commands { get; }
        public IClientTeamManager Teams { get; }
        public IClientPlayerManager Players { get; }

        public int ClientID => Commands.ClientID;

        public ClientEndpoint(DiContainer container, IClientCommandProcessor commands, IClientTeamManager teams,
            IClientPlayerManager players, LocalGame game)
        {
            Context = new ContainerContext(container);
            Commands = commands;
            Teams = teams;
            Players = players;
            game.AttachClient(this);
        }
    }
}

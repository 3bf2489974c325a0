using Zenject;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Binds the server side of a local game in the server's container: the command processor
    /// (IServerCommandProcessor, ICommandProcessor), team and player managers (IServerTeamManager,
    /// ITeamManager, IServerPlayerManager, IPlayerManager), the client connection (INetworkServer)
    /// and the IServer endpoint, which attaches itself to the game at once. The shared parts come
    /// from a parent container set up by NetworkingInstaller.
    /// </summary>
    public class ServerNetworkingInstaller : Installer<ServerNetworkingInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ServerCommandProcessor>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerTeamManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerPlayerManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<LocalNetworkServer>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerEndpoint>().AsSingle().NonLazy();
        }
    }
}

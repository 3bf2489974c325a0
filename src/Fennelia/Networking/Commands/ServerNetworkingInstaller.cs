using Zenject;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Binds the server side of a local game in the server's container.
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

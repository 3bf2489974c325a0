using Zenject;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Binds the local client side in the client's container: the command processor
    /// (IClientCommandProcessor, ICommandProcessor, and ITickable so each frame executes the
    /// responses that arrived), team and player managers (IClientTeamManager, ITeamManager,
    /// IClientPlayerManager, IPlayerManager) and the IClient endpoint, which attaches itself to
    /// the game at once. The shared parts come from a parent container set up by
    /// NetworkingInstaller.
    /// </summary>
    public class ClientNetworkingInstaller : Installer<ClientNetworkingInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ClientCommandProcessor>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientTeamManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientPlayerManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientEndpoint>().AsSingle().NonLazy();
        }
    }
}

/*
 * Binds the client's command processor, team and player managers and endpoint as one shared
 * instance each, reachable through their interfaces and their own types.
 */
using Zenject;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Binds the local client side in the client's container.
    /// </summary>
    public class ClientNetworkingInstaller : Installer<ClientNetworkingInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ClientCommandProcessor>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientTeamManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientPlayerManager>().AsSingle();
            // NonLazy makes the container create the endpoint when it starts, not on first
            // request.
            Container.BindInterfacesAndSelfTo<ClientEndpoint>().AsSingle().NonLazy();
        }
    }
}

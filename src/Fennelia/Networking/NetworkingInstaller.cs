using Fennelia.Networking.Commands;
using Fennelia.Networking.Photon;
using Zenject;

namespace Fennelia.Networking
{
    /// <summary>
    /// Binds what the server and client sides of a local game share, in their parent container.
    /// </summary>
    public class NetworkingInstaller : Installer<NetworkingInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<LocalCommandChannel>().AsSingle();
            Container.Bind<NetworkTeamRegistry>().AsSingle();
            Container.BindInterfacesAndSelfTo<NetworkPlayerRegistry>().AsSingle();
            Container.BindInterfacesAndSelfTo<LocalGame>().AsSingle();
            Container.BindInterfacesAndSelfTo<PhotonNetworkManager>().AsSingle();
        }
    }
}

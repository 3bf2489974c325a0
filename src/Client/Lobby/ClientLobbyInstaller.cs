using SongsOfConquest.Common;
using SongsOfConquest.Common.BattleOnly;
using SongsOfConquest.Common.Lobby;
using Zenject;

namespace SongsOfConquest.Client.Lobby
{
    /// <summary>
    /// Binds the client side of the lobby in the client's container.
    /// </summary>
    public class ClientLobbyInstaller : Installer<ClientLobbyInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<LobbyState>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientCommandsLobbyFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientLobbyFacade>().AsSingle();
            // NonLazy so consent requests are answered from the start.
            Container.BindInterfacesAndSelfTo<ClientLobbyConsentManagementSystem>().AsSingle().NonLazy();

            Container.Bind<IClientSyncStateLookup>().To<ClientSyncStateLookup>().AsSingle();

            Container.Bind<IBattleOnlyLobbyState>().To<BattleOnlyLobbyState>().AsSingle();
            Container.BindInterfacesTo<ClientCommandsBattleOnlyLobbyFacade>().AsSingle();
            Container.BindInterfacesTo<ClientBattleOnlyLobbyFacade>().AsSingle();
        }
    }
}

/*
 * Registers the lobby's state, facades, cache and state factory, two sync systems that are built
 * eagerly, the map loading services, and a parallel set for battle-only lobbies, each as one
 * shared instance per container. Zenject calls Initialize and Dispose on bound classes that
 * implement IInitializable or IDisposable.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.BattleOnly;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Zenject;

namespace SongsOfConquest.Server.Lobby
{
    /// <summary>
    /// Binds the server side of the lobby in the server's container.
    /// </summary>
    public class ServerLobbyInstaller : Installer<ServerLobbyInstaller>
    {
        public override void InstallBindings()
        {
            // BindInterfacesAndSelfTo lets consumers resolve each of these by its concrete class
            // or by any interface it implements, and all of them get the same instance.
            Container.BindInterfacesAndSelfTo<LobbyState>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerCommandsLobbyFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerLobbyFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerLobbyCache>().AsSingle();
            Container.BindInterfacesAndSelfTo<LobbyStateFactory>().AsSingle();
            // NonLazy so both systems listen to the server's executed responses from the start.
            Container.BindInterfacesAndSelfTo<ServerLobbyConsentManagementSystem>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<SyncLobbyStateSystem>().AsSingle().NonLazy();

            // The maps a lobby offers and the server's commands load.
            Container.Bind<IMapCompatibilityManager>().To<MapCompatibilityManager>().AsSingle();
            // Each of these can be reached only through the one interface named here, not by its
            // class.
            Container.Bind<IInternalLevelSerializer>().To<InternalLevelSerializer>().AsSingle();
            Container.Bind<ILocalLevelSerializer>().To<LocalLevelSerializer>().AsSingle();
            Container.Bind<ICommonLevelLoader>().To<CommonLevelLoader>().AsSingle();
            Container.Bind<IAdventureMapProvider>().To<AdventureMapProvider>().AsSingle();
            Container.Bind<IClientSyncStateLookup>().To<ClientSyncStateLookup>().AsSingle();

            Container.Bind<IBattleOnlyLobbyState>().To<BattleOnlyLobbyState>().AsSingle();
            // These are bound only by their interfaces, so unlike the regular lobby's facades they
            // cannot be resolved by their concrete class.
            Container.BindInterfacesTo<ServerCommandsBattleOnlyLobbyFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleOnlyLobbyFacade>().AsSingle();
            // Without NonLazy, this sync system is created only when something first resolves it.
            Container.BindInterfacesAndSelfTo<SyncBattleOnlyLobbyStateSystem>().AsSingle();
            Container.Bind<IBattleOnlyLobbyStateFactory>().To<BattleOnlyLobbyStateFactory>().AsSingle();
        }
    }
}

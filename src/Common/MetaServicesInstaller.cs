using Bitwave.Platform;
using Bitwave.Platform.ModIO;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using Zenject;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Binds the program-wide services around a game in the project (root) container: the
    /// offline platform and mod services with the local user and the names shown for players,
    /// the "Fast" compression of the state syncs, the player stats kept on disk, the campaign progress per campaign, and the game saver. A
    /// platform or mod service already bound is left as is.
    /// </summary>
    public class MetaServicesInstaller : Installer<MetaServicesInstaller>
    {
        public override void InstallBindings()
        {
            if (!Container.HasBinding<IPlatformManager>())
            {
                // The offline platform: the signed-in user is the local one.
                Container.Bind<IPlatformManager>().FromInstance(new OfflinePlatformManager()).AsSingle();
            }

            if (!Container.HasBinding<IModManager>())
            {
                Container.Bind<IModManager>().To<OfflineModManager>().AsSingle();
            }

            if (!Container.HasBindingId<ICompressionUtility>("Fast"))
            {
                // The "Fast" compression the state syncs (lobby, adventure, battle) send with; the
                // one compression there is serves it.
                Container.Bind<ICompressionUtility>().WithId("Fast").To<CompressionUtility>().AsCached();
            }

            // Made at the start, so it hears the game config's first change (GameConfigInitializer).
            Container.BindInterfacesAndSelfTo<LocalUser>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PlatformNameManager>().AsSingle();
            // Reads the stats file once the container is built (IInitializable).
            Container.BindInterfacesAndSelfTo<BasePlayerStatsManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<CampaignStateHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<GameSaver>().AsSingle();

            InstallSystems();
        }

        /// <summary>
        /// The program's running systems: the game config's environment, set once the local user
        /// listens, the network's servicing and log, and the platform's player session.
        /// </summary>
        private void InstallSystems()
        {
            Container.Bind<GameConfigInitializer>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<NetworkProjectUpdater>().AsSingle();
            Container.BindInterfacesAndSelfTo<Logging.NetworkLogger>().AsSingle();
            // The platform's session, offline: the disconnect listener reports the players to it.
            Container.Bind<IPlayerSessionManager>().To<OfflinePlayerSessionManager>().AsSingle();
        }
    }
}

using Bitwave.Platform;
using Bitwave.Platform.ModIO;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using Zenject;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Binds the program-wide services around a game in the project container.
    /// </summary>
    public class MetaServicesInstaller : Installer<MetaServicesInstaller>
    {
        public override void InstallBindings()
        {
            if (!Container.HasBinding<IPlatformManager>())
            {
                Container.Bind<IPlatformManager>().FromInstance(new OfflinePlatformManager()).AsSingle();
            }

            if (!Container.HasBinding<IModManager>())
            {
                Container.Bind<IModManager>().To<OfflineModManager>().AsSingle();
            }

            if (!Container.HasBindingId<ICompressionUtility>("Fast"))
            {
                // The state syncs compress with "Fast".
                Container.Bind<ICompressionUtility>().WithId("Fast").To<CompressionUtility>().AsCached();
            }

            // Made at the start, so it hears the game config's first change (GameConfigInitializer).
            Container.BindInterfacesAndSelfTo<LocalUser>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PlatformNameManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<BasePlayerStatsManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<CampaignStateHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<GameSaver>().AsSingle();

            InstallSystems();
        }

        private void InstallSystems()
        {
            Container.Bind<GameConfigInitializer>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<NetworkProjectUpdater>().AsSingle();
            Container.BindInterfacesAndSelfTo<Logging.NetworkLogger>().AsSingle();
            Container.Bind<IPlayerSessionManager>().To<OfflinePlayerSessionManager>().AsSingle();
        }
    }
}

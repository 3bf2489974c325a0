/*
 * Registers the program-wide services in the Zenject container, mostly by binding each interface
 * to one implementation as a single shared instance, created on first request. The game config
 * binding is NonLazy, so it is created when the container is built. The file system manager and
 * the platform information are made right here, while the bindings are installed.
 */
using Analytics;
using Bitwave.Platform;
using Fennelia.Debugging;
using Fennelia.GameConfig;
using Fennelia.SocialPlatforms;
using Fennelia.Sound;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace Fennelia.Utilities
{
    /// <summary>
    /// Binds the program-wide services in the project container.
    /// </summary>
    public class UtilitiesInstaller : Installer<UtilitiesInstaller>
    {
        public override void InstallBindings()
        {
            // Every interface the processor implements, and its own type, resolve to the same
            // single instance.
            Container.BindInterfacesAndSelfTo<AsyncTaskProcessor>().AsSingle();

            Container.Bind<ITime>().To<UnityTime>().AsSingle();
            Container.Bind<IJsonSerializer>().To<UnityJsonSerializer>().AsSingle();
            Container.Bind<IObjectSerializer>().To<ObjectSerializer>().AsSingle();
            Container.Bind<ICompressionUtility>().To<CompressionUtility>().AsSingle();
            Container.Bind<IDataLoader>().To<ResourcesDataLoader>().AsSingle();
            Container.Bind<IPlayerPrefs>().To<UnityPlayerPrefs>().AsSingle();
            // Constructed here when the bindings are installed, not on first request.
            Container.Bind<IFileSystemManager>().FromInstance(new LocalFileSystemManager()).AsSingle();

            Container.Bind<ILocalFileSerializer>().To<LocalFileSerializer>().AsSingle();
            Container.Bind<ILog>().To<UnityLog>().AsSingle();
            Container.Bind<IDebugValueMonitor>().To<DebugValueMonitor>().AsSingle();

            // NonLazy so GameConfigSingleton is set before anything reads it.
            Container.BindInterfacesTo<GameConfig.GameConfig>().AsSingle().NonLazy();

            Container.Bind<IRemoteConfigProvider>().To<LocalRemoteConfigProvider>().AsSingle();
            Container.Bind<IClientSettings>().To<ClientSettings>().AsSingle();

            Container.Bind<ISoundManager>().To<SoundManager>().AsSingle();
            Container.Bind<IMusicManager>().To<MusicManager>().AsSingle();
            Container.Bind<IWwiseSoundBankLoader>().To<SoundBankLoader>().AsSingle();

            Container.Bind<ISocialManager>().To<LocalSocialManager>().AsSingle();
            Container.Bind<IAchievementManager>().To<LocalAchievementManager>().AsSingle();
            Container.Bind<IPlatformUtility>().To<LocalPlatformUtility>().AsSingle();
            Container.Bind<IUserRelationshipManager>().To<LocalUserRelationshipManager>().AsSingle();
            Container.Bind<IUserPrivilegeManager>().To<LocalUserPrivilegeManager>().AsSingle();
            // Local() is called once here, and that one value goes to every consumer.
            Container.Bind<PlatformInformation>().FromInstance(PlatformInformation.Local()).AsSingle();

            // As with the task processor, the interfaces and the concrete type share one instance.
            Container.BindInterfacesAndSelfTo<TelemetryAnalytics>().AsSingle();
        }
    }
}

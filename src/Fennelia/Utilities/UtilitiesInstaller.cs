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
    /// Binds the program-wide services in the project container; a service already bound is left as is.
    /// </summary>
    public class UtilitiesInstaller : Installer<UtilitiesInstaller>
    {
        public override void InstallBindings()
        {
            if (!Container.HasBinding<IAsyncTaskProcessor>())
            {
                Container.BindInterfacesAndSelfTo<AsyncTaskProcessor>().AsSingle();
            }

            BindSingle<ITime, UnityTime>();
            BindSingle<IJsonSerializer, UnityJsonSerializer>();
            BindSingle<IObjectSerializer, ObjectSerializer>();
            BindSingle<ICompressionUtility, CompressionUtility>();
            BindSingle<IDataLoader, ResourcesDataLoader>();
            BindSingle<IPlayerPrefs, UnityPlayerPrefs>();
            if (!Container.HasBinding<IFileSystemManager>())
            {
                Container.Bind<IFileSystemManager>().FromInstance(new LocalFileSystemManager()).AsSingle();
            }

            BindSingle<ILocalFileSerializer, LocalFileSerializer>();
            BindSingle<ILog, UnityLog>();
            BindSingle<IDebugValueMonitor, DebugValueMonitor>();

            if (!Container.HasBinding<IGameConfig>())
            {
                // NonLazy so GameConfigSingleton is set before anything reads it.
                Container.BindInterfacesTo<GameConfig.GameConfig>().AsSingle().NonLazy();
            }

            BindSingle<IRemoteConfigProvider, LocalRemoteConfigProvider>();
            BindSingle<IClientSettings, ClientSettings>();

            BindSingle<ISoundManager, SoundManager>();
            BindSingle<IMusicManager, MusicManager>();
            BindSingle<IWwiseSoundBankLoader, SoundBankLoader>();

            BindSingle<ISocialManager, LocalSocialManager>();
            BindSingle<IAchievementManager, LocalAchievementManager>();
            BindSingle<IPlatformUtility, LocalPlatformUtility>();
            BindSingle<IUserRelationshipManager, LocalUserRelationshipManager>();
            BindSingle<IUserPrivilegeManager, LocalUserPrivilegeManager>();
            if (!Container.HasBinding<PlatformInformation>())
            {
                Container.Bind<PlatformInformation>().FromInstance(PlatformInformation.Local()).AsSingle();
            }

            if (!Container.HasBinding<IAnalytics>())
            {
                Container.BindInterfacesAndSelfTo<TelemetryAnalytics>().AsSingle();
            }
        }

        private void BindSingle<TContract, TConcrete>() where TConcrete : TContract
        {
            if (!Container.HasBinding<TContract>())
            {
                Container.Bind<TContract>().To<TConcrete>().AsSingle();
            }
        }
    }
}

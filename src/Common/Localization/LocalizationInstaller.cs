using Zenject;

namespace SongsOfConquest.Common.Localization
{
    /// <summary>
    /// Binds the localization handler.
    /// </summary>
    public class LocalizationInstaller : MonoInstaller<LocalizationInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<ILocalizationHandler>().To<LocalizationHandler>().AsSingle();
        }
    }
}

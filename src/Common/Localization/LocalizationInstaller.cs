using Zenject;

namespace SongsOfConquest.Common.Localization
{
    /// <summary>
    /// Binds the one localization handler of the program, which reads the string tables under
    /// assets/localization.
    /// </summary>
    public class LocalizationInstaller : MonoInstaller<LocalizationInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<ILocalizationHandler>().To<LocalizationHandler>().AsSingle();
        }
    }
}

using Zenject;

namespace SongsOfConquest.Addons
{
    /// <summary>
    /// Binds the add-on ownership service.
    /// </summary>
    public class AddonInstaller : Installer<AddonInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<IAddonManager>().To<AddonManager>().AsSingle();
        }
    }
}

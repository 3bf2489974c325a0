using Zenject;

namespace SongsOfConquest.Addons
{
    /// <summary>
    /// Binds the add-on ownership service; install it in the project (root) container before the
    /// manifests that ask for it. A service already bound is left as is.
    /// </summary>
    public class AddonInstaller : Installer<AddonInstaller>
    {
        public override void InstallBindings()
        {
            if (!Container.HasBinding<IAddonManager>())
            {
                Container.Bind<IAddonManager>().To<AddonManager>().AsSingle();
            }
        }
    }
}

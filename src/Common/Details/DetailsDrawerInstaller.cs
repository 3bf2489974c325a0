using Zenject;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// Binds the details drawer, one per user: a drawer holds the entries of its panel.
    /// </summary>
    public class DetailsDrawerInstaller : MonoInstaller<DetailsDrawerInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<IDetailsDrawer>().To<DetailsDrawer>().AsTransient();
        }
    }
}

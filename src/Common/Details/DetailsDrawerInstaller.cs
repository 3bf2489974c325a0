using Zenject;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// Binds the details drawer; each user gets its own drawer, since a drawer holds the entries
    /// of the panel it builds.
    /// </summary>
    public class DetailsDrawerInstaller : MonoInstaller<DetailsDrawerInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<IDetailsDrawer>().To<DetailsDrawer>().AsTransient();
        }
    }
}

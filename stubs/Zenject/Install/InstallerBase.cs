// Stand-in for the DI container's plain installer base: gets its container injected, then InstallBindings adds to it.
namespace Zenject
{
    public abstract class InstallerBase : IInstaller
    {
        [Inject]
        private DiContainer _container = null;

        protected DiContainer Container => _container;

        public abstract void InstallBindings();
    }
}

// Stand-in for the DI container's scene installer component: placed on a context's GameObject, injected, then InstallBindings runs.
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour, IInstaller
    {
        [Inject]
        private DiContainer _container = null;

        protected DiContainer Container => _container;

        public virtual void InstallBindings()
        {
        }
    }

    public class MonoInstaller<TDerived> : MonoInstaller
        where TDerived : MonoInstaller<TDerived>
    {
    }
}

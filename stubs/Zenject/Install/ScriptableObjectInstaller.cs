// Stand-in for the DI container's asset installer: a data asset that is injected and then adds bindings.
using UnityEngine;

namespace Zenject
{
    public class ScriptableObjectInstaller : ScriptableObject, IInstaller
    {
        [Inject]
        private DiContainer _container = null;

        protected DiContainer Container => _container;

        public virtual void InstallBindings()
        {
        }
    }

    public class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller
        where TDerived : ScriptableObjectInstaller<TDerived>
    {
    }
}

// Stand-in for the DI container's context base: a component that owns a container and the installers to run on it.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenject
{
    public abstract class Context : MonoBehaviour
    {
        [SerializeField]
        private List<MonoInstaller> _monoInstallers = new List<MonoInstaller>();

        [SerializeField]
        private List<ScriptableObjectInstaller> _scriptableObjectInstallers = new List<ScriptableObjectInstaller>();

        // Objects already injected by some context; a later context (e.g. a second scene context in the same
        // scene) leaves them alone instead of injecting them again from its own container.
        private static readonly ConditionalWeakTable<object, Context> InjectedBy = new ConditionalWeakTable<object, Context>();

        public abstract DiContainer Container { get; }

        public IEnumerable<MonoInstaller> Installers
        {
            get => _monoInstallers;
            set => _monoInstallers = value?.ToList() ?? new List<MonoInstaller>();
        }

        public IEnumerable<ScriptableObjectInstaller> ScriptableObjectInstallers
        {
            get => _scriptableObjectInstallers;
            set => _scriptableObjectInstallers = value?.ToList() ?? new List<ScriptableObjectInstaller>();
        }

        /// <summary>Injects and runs the context's asset installers, then its component installers.</summary>
        protected void InstallInstallers()
        {
            foreach (var installer in _scriptableObjectInstallers.Where(i => i != null))
            {
                InjectOnce(installer);
                installer.InstallBindings();
            }
            foreach (var installer in _monoInstallers.Where(i => i != null))
            {
                InjectOnce(installer);
                installer.InstallBindings();
            }
        }

        /// <summary>Injects the MonoBehaviours under the root (nested contexts inject their own part).</summary>
        protected void InjectHierarchy(GameObject root)
        {
            foreach (var behaviour in UnityBridge.GetInjectableBehaviours(root, root == gameObject))
            {
                if (!ReferenceEquals(behaviour, this))
                {
                    InjectOnce(behaviour);
                }
            }
        }

        private void InjectOnce(object target)
        {
            if (InjectedBy.TryGetValue(target, out _))
            {
                return;
            }
            InjectedBy.Add(target, this);
            Container.Inject(target);
        }

        internal static LifecycleKernel FindKernel(DiContainer container)
        {
            for (var c = container; c != null; c = c.ParentContainer)
            {
                if (c.Kernel != null)
                {
                    return c.Kernel;
                }
            }
            return null;
        }
    }
}

// Stand-in for the DI container's scene context: the root context of a scene, and what the host drives.
// Host use: var ctx = SceneContext.Create(); ctx.Run(c => SomeInstaller.Install(c), ...) installs, injects the scene, resolves NonLazy roots and calls IInitializable.Initialize.
// Then ctx.Tick() / ctx.LateTick() run one frame of ITickable / ILateTickable (child GameObjectContexts included), and ctx.Dispose() calls IDisposable.Dispose.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class SceneContext : RunnableContext, IDisposable
    {
        /// <summary>Bindings added by ZenjectSceneLoader for the next scene context that runs; consumed by it.</summary>
        public static Action<DiContainer> ExtraBindingsInstallMethod;

        /// <summary>Parent container for the next scene context that runs (additive loads); consumed by it.</summary>
        public static DiContainer NextParentContainer;

        private readonly List<Action<DiContainer>> _installMethods = new List<Action<DiContainer>>();
        private DiContainer _container;
        private LifecycleKernel _kernel;

        public override DiContainer Container => _container;

        public DiContainer ParentContainer { get; set; }

        /// <summary>Makes a new GameObject holding a scene context whose container is a child of parent (or a root).</summary>
        public static SceneContext Create(DiContainer parent = null)
        {
            var context = new GameObject("SceneContext").AddComponent<SceneContext>();
            context.ParentContainer = parent;
            return context;
        }

        /// <summary>Installs (context installers, then the given methods), injects the scene, resolves roots and initializes.</summary>
        public void Run(params Action<DiContainer>[] installMethods)
        {
            _installMethods.AddRange(installMethods);
            base.Run();
        }

        protected override void RunInternal()
        {
            var parent = ParentContainer ?? NextParentContainer;
            NextParentContainer = null;
            var extraBindings = ExtraBindingsInstallMethod;
            ExtraBindingsInstallMethod = null;

            _container = parent == null ? new DiContainer() : parent.CreateSubContainer();
            _kernel = new LifecycleKernel(_container);
            _container.Kernel = _kernel;
            FindKernel(parent)?.AddChild(_kernel);

            _container.Bind<Context>().FromInstance(this);
            _container.Bind<SceneContext>().FromInstance(this);
            _container.Bind<ZenjectSceneLoader>().AsSingle();

            extraBindings?.Invoke(_container);
            InstallInstallers();
            foreach (var install in _installMethods)
            {
                install(_container);
            }

            foreach (var root in gameObject.scene.GetRootGameObjects())
            {
                // Another scene context's objects belong to that context.
                var owner = root.GetComponentInChildren<SceneContext>(true);
                if (owner == null || owner == this)
                {
                    InjectHierarchy(root);
                }
            }
            _container.ResolveRoots();
            _kernel.Initialize();
        }

        public void Tick()
        {
            _kernel?.Tick();
        }

        public void LateTick()
        {
            _kernel?.LateTick();
        }

        public void Dispose()
        {
            _kernel?.Dispose();
        }

        private void OnDestroy()
        {
            Dispose();
        }
    }
}

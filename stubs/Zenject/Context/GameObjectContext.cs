// Stand-in for the DI container's GameObject context: when its parent container injects it, it builds a child container,
// installs, resolves, injects its own hierarchy, and joins the parent's kernel for Initialize/Tick/Dispose.
using System;

namespace Zenject
{
    public class GameObjectContext : RunnableContext
    {
        private DiContainer _parentContainer;
        private DiContainer _container;
        private LifecycleKernel _kernel;

        public event Action PreInstall;

        public event Action PostInstall;

        public event Action PreResolve;

        public event Action PostResolve;

        public override DiContainer Container => _container;

        [Inject]
        public void Construct(DiContainer parentContainer)
        {
            _parentContainer = parentContainer;
            Run();
        }

        protected override void RunInternal()
        {
            _container = _parentContainer.CreateSubContainer();
            _container.Bind<Context>().FromInstance(this);
            _container.Bind<GameObjectContext>().FromInstance(this);
            _kernel = new LifecycleKernel(_container);
            _container.Kernel = _kernel;
            FindKernel(_parentContainer)?.AddChild(_kernel);

            PreInstall?.Invoke();
            InstallInstallers();
            PostInstall?.Invoke();

            PreResolve?.Invoke();
            // The roots (the kernel's objects among them) are made before the hierarchy is injected, as the container's
            // kernel is a root.
            _container.ResolveRoots();
            _kernel.Resolve();
            InjectHierarchy(gameObject);
            PostResolve?.Invoke();

            _kernel.Initialize();
        }

        private void OnDestroy()
        {
            _kernel?.Dispose();
        }
    }
}

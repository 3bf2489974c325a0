// Stand-in for the DI container's kernel: calls Initialize/Tick/LateTick/Dispose on what a context's container binds to those interfaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    internal sealed class LifecycleKernel
    {
        private readonly DiContainer _container;
        private readonly List<LifecycleKernel> _children = new List<LifecycleKernel>();
        private List<IInitializable> _initializables;
        private List<ITickable> _tickables = new List<ITickable>();
        private List<ILateTickable> _lateTickables = new List<ILateTickable>();
        private List<IDisposable> _disposables = new List<IDisposable>();

        public LifecycleKernel(DiContainer container)
        {
            _container = container;
        }

        public LifecycleKernel Parent { get; set; }

        public bool IsInitialized { get; private set; }

        public bool IsDisposed { get; private set; }

        public void AddChild(LifecycleKernel child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        public void RemoveChild(LifecycleKernel child)
        {
            _children.Remove(child);
            child.Parent = null;
        }

        /// <summary>Collects (resolves) the lifecycle objects bound in the container, in binding order, once.</summary>
        public void Resolve()
        {
            if (_initializables != null)
            {
                return;
            }
            // Order is binding order only; Zenject's managers also sort by the priorities given
            // with BindExecutionOrder, which this stub does not look at.
            _initializables = Collect<IInitializable>();
            _tickables = Collect<ITickable>();
            _lateTickables = Collect<ILateTickable>();
            _disposables = Collect<IDisposable>();
        }

        /// <summary>Collects the lifecycle objects bound in the container (binding order) and initializes them.</summary>
        public void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }
            IsInitialized = true;
            Resolve();
            foreach (var initializable in _initializables)
            {
                initializable.Initialize();
            }
        }

        public void Tick()
        {
            if (IsDisposed)
            {
                return;
            }
            foreach (var tickable in _tickables.ToArray())
            {
                tickable.Tick();
            }
            foreach (var child in _children.ToArray())
            {
                child.Tick();
            }
        }

        public void LateTick()
        {
            if (IsDisposed)
            {
                return;
            }
            foreach (var tickable in _lateTickables.ToArray())
            {
                tickable.LateTick();
            }
            foreach (var child in _children.ToArray())
            {
                child.LateTick();
            }
        }

        /// <summary>Disposes child contexts first, then this container's disposables in reverse binding order, as the container's disposable manager does.</summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            foreach (var child in _children.ToArray())
            {
                child.Dispose();
            }
            _children.Clear();
            Parent?.RemoveChild(this);
            foreach (var disposable in Enumerable.Reverse(_disposables))
            {
                disposable.Dispose();
            }
        }

        private List<T> Collect<T>()
        {
            var context = new InjectContext(_container, typeof(T), null, true)
            {
                SourceType = InjectSources.Local,
                ObjectType = typeof(LifecycleKernel),
            };
            return _container.ResolveAll(context).Cast<T>().Distinct().ToList();
        }
    }
}

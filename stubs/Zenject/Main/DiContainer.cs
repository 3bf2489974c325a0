// Stand-in for the DI container itself: bindings, resolution (with parents, ids, conditions, lists), instantiation and injection by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace Zenject
{
    public partial class DiContainer
    {
        [ThreadStatic] private static List<Type> _constructionStack;
        [ThreadStatic] private static int _injectDepth;

        private const int MaxInjectDepth = 200;

        private readonly Dictionary<BindingId, List<ProviderInfo>> _providers = new Dictionary<BindingId, List<ProviderInfo>>();
        private readonly List<ProviderInfo> _providersInOrder = new List<ProviderInfo>();
        private readonly List<BindInfo> _pending = new List<BindInfo>();
        private readonly Dictionary<Type, IProvider> _singletons = new Dictionary<Type, IProvider>();
        private readonly List<object> _injectQueue = new List<object>();
        private readonly HashSet<ProviderInfo> _resolvedRoots = new HashSet<ProviderInfo>();

        public DiContainer()
        {
        }

        public DiContainer(DiContainer parentContainer)
        {
            ParentContainer = parentContainer;
        }

        /// <summary>
        /// Only one parent here; the library's container takes a list of parents and exposes them
        /// as ParentContainers.
        /// </summary>
        public DiContainer ParentContainer { get; }

        public IEnumerable<DiContainer> AncestorContainers
        {
            get
            {
                for (var c = ParentContainer; c != null; c = c.ParentContainer)
                {
                    yield return c;
                }
            }
        }

        /// <summary>Every provider bound directly in this container, in binding order.</summary>
        public IEnumerable<IProvider> AllProviders
        {
            get
            {
                FlushBindings();
                return _providersInOrder.Select(p => p.Provider).Distinct().ToList();
            }
        }

        internal LifecycleKernel Kernel { get; set; }

        // ----- Binding -----

        public ConcreteBinder Bind<TContract>()
        {
            return Bind(typeof(TContract));
        }

        public ConcreteBinder Bind<TContract1, TContract2, TContract3, TContract4>()
        {
            return Bind(typeof(TContract1), typeof(TContract2), typeof(TContract3), typeof(TContract4));
        }

        public ConcreteBinder Bind(params Type[] contractTypes)
        {
            var info = StartBinding();
            info.ContractTypes.AddRange(contractTypes);
            return new ConcreteBinder(this, info);
        }

        public ConcreteBinder BindInterfacesTo<T>()
        {
            return BindInterfacesTo(typeof(T));
        }

        public ConcreteBinder BindInterfacesTo(Type type)
        {
            var binder = Bind(type.GetInterfaces());
            return binder.To(type);
        }

        public ConcreteBinder BindInterfacesAndSelfTo<T>()
        {
            return BindInterfacesAndSelfTo(typeof(T));
        }

        public ConcreteBinder BindInterfacesAndSelfTo(Type type)
        {
            var binder = Bind(type.GetInterfaces().Concat(new[] { type }).ToArray());
            return binder.To(type);
        }

        public ConcreteBinder BindInstance<TContract>(TContract instance)
        {
            return Bind<TContract>().FromInstance(instance);
        }

        public ConcreteBinder BindFactory<TValue, TFactory>() where TFactory : PlaceholderFactory<TValue>
        {
            return BindFactoryInternal(typeof(TValue), typeof(TFactory), typeof(TFactory));
        }

        public ConcreteBinder BindFactory<TParam1, TParam2, TParam3, TValue, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TValue>
        {
            return BindFactoryInternal(typeof(TValue), typeof(TFactory), typeof(TFactory));
        }

        public ConcreteBinder BindFactoryCustomInterface<TValue, TFactory, TFactoryContract>() where TFactory : TFactoryContract
        {
            return BindFactoryInternal(typeof(TValue), typeof(TFactory), typeof(TFactoryContract));
        }

        public ConcreteBinder BindMemoryPool<TItem, TPool>() where TPool : IMemoryPool
        {
            return BindPoolInternal(typeof(TItem), typeof(TPool), new[] { typeof(TPool) });
        }

        public ConcreteBinder BindMemoryPoolCustomInterface<TItem, TPool, TPoolContract>(bool includeConcreteType = false)
            where TPool : TPoolContract
        {
            var contracts = includeConcreteType
                ? new[] { typeof(TPoolContract), typeof(TPool) }
                : new[] { typeof(TPoolContract) };
            return BindPoolInternal(typeof(TItem), typeof(TPool), contracts);
        }

        public ConcreteBinder Rebind<TContract>()
        {
            Unbind<TContract>();
            return Bind<TContract>();
        }

        public bool Unbind<TContract>()
        {
            return UnbindId<TContract>(null);
        }

        public bool UnbindId<TContract>(object identifier)
        {
            FlushBindings();
            var id = new BindingId(typeof(TContract), identifier);
            if (!_providers.TryGetValue(id, out var list))
            {
                return false;
            }
            _providers.Remove(id);
            _providersInOrder.RemoveAll(list.Contains);
            return list.Count > 0;
        }

        private ConcreteBinder BindFactoryInternal(Type valueType, Type factoryType, Type factoryContract)
        {
            var info = StartBinding();
            info.Kind = BindKinds.Factory;
            info.ContractTypes.Add(factoryContract);
            info.OwnerType = factoryType;
            info.ValueType = valueType;
            return new ConcreteBinder(this, info);
        }

        private ConcreteBinder BindPoolInternal(Type itemType, Type poolType, Type[] contracts)
        {
            var info = StartBinding();
            info.Kind = BindKinds.Pool;
            info.ContractTypes.AddRange(contracts);
            info.OwnerType = poolType;
            info.ValueType = itemType;
            return new ConcreteBinder(this, info);
        }

        private BindInfo StartBinding()
        {
            FlushBindings();
            var info = new BindInfo();
            _pending.Add(info);
            return info;
        }

        /// <summary>Turns the binding statements written so far into providers.</summary>
        internal void FlushBindings()
        {
            while (_pending.Count > 0)
            {
                var info = _pending[0];
                _pending.RemoveAt(0);
                FinalizeBinding(info);
            }
        }

        private void FinalizeBinding(BindInfo info)
        {
            switch (info.Kind)
            {
                case BindKinds.Factory:
                {
                    var valueProvider = CreateCreator(info, info.ValueType, info.ToTypes.FirstOrDefault() ?? info.ValueType);
                    var provider = new CachedProvider(new FactoryProvider(this, info.OwnerType, info.ValueType, valueProvider));
                    Register(info, info.ContractTypes, provider);
                    return;
                }
                case BindKinds.Pool:
                {
                    var itemProvider = CreateCreator(info, info.ValueType, info.ToTypes.FirstOrDefault() ?? info.ValueType);
                    var provider = new CachedProvider(new PoolProvider(this, info.OwnerType, info.ValueType, itemProvider, info.InitialSize));
                    Register(info, info.ContractTypes, provider);
                    return;
                }
            }

            if (info.ToTypes.Count == 0)
            {
                // Without To<>, each contract is its own concrete type (or the given instance).
                var statementCache = new Dictionary<Type, IProvider>();
                foreach (var contract in info.ContractTypes)
                {
                    var concrete = info.From == FromKinds.Instance && info.Instance != null ? info.Instance.GetType() : contract;
                    var provider = ApplyScope(info, contract, concrete, statementCache);
                    Register(info, new[] { contract }, provider);
                }
                return;
            }

            var cache = new Dictionary<Type, IProvider>();
            foreach (var concrete in info.ToTypes)
            {
                foreach (var contract in info.ContractTypes)
                {
                    if (info.From == FromKinds.New && !contract.IsAssignableFrom(concrete))
                    {
                        throw new ZenjectException(
                            $"Invalid binding: '{TypeNames.Pretty(concrete)}' does not derive from '{TypeNames.Pretty(contract)}'");
                    }
                }
                var provider = ApplyScope(info, info.ContractTypes[0], concrete, cache);
                Register(info, info.ContractTypes, provider);
            }
        }

        private IProvider ApplyScope(BindInfo info, Type contract, Type concrete, Dictionary<Type, IProvider> statementCache)
        {
            switch (info.Scope)
            {
                case ScopeTypes.Singleton:
                    if (info.From == FromKinds.New || info.From == FromKinds.NewComponentOnNewGameObject)
                    {
                        // One instance per concrete type in this container, shared by every AsSingle binding of it.
                        if (!_singletons.TryGetValue(concrete, out var single))
                        {
                            single = new CachedProvider(CreateCreator(info, contract, concrete));
                            _singletons.Add(concrete, single);
                        }
                        return single;
                    }
                    goto case ScopeTypes.Cached;
                case ScopeTypes.Cached:
                    if (!statementCache.TryGetValue(concrete, out var cached))
                    {
                        cached = new CachedProvider(CreateCreator(info, contract, concrete));
                        statementCache.Add(concrete, cached);
                    }
                    return cached;
                default:
                    return CreateCreator(info, contract, concrete);
            }
        }

        private IProvider CreateCreator(BindInfo info, Type contract, Type concrete)
        {
            switch (info.From)
            {
                case FromKinds.Instance:
                    if (info.Instance != null && !contract.IsInstanceOfType(info.Instance))
                    {
                        throw new ZenjectException(
                            $"Invalid binding: instance of '{TypeNames.Pretty(info.Instance.GetType())}' is not a '{TypeNames.Pretty(contract)}'");
                    }
                    return new InstanceProvider(this, contract, info.Instance, info.OnInstantiated);
                case FromKinds.Method:
                    return new MethodProvider(concrete, info.Method, info.OnInstantiated);
                case FromKinds.Resolve:
                    return new ResolveProvider(this, concrete, info.SubIdentifier);
                case FromKinds.SubContainerMethod:
                    return new SubContainerProvider(this, concrete, info.SubIdentifier, info.SubContainerInstall);
                case FromKinds.Factory:
                    return new SubFactoryProvider(this, concrete, info.SubFactoryType);
                case FromKinds.ComponentInNewPrefab:
                    return new PrefabComponentProvider(this, concrete, info.Prefab, info.ParentTransform, info.Arguments, info.OnInstantiated);
                case FromKinds.NewComponentOnNewGameObject:
                    return new NewComponentProvider(this, concrete, null, info.Arguments, info.OnInstantiated);
                default:
                    if (concrete.IsAbstract || concrete.IsInterface)
                    {
                        throw new ZenjectException(
                            $"Invalid binding of '{TypeNames.Pretty(contract)}': '{TypeNames.Pretty(concrete)}' is abstract and has no concrete type (use To<> or From...)");
                    }
                    return new TransientProvider(this, concrete, info.Arguments, info.OnInstantiated);
            }
        }

        private void Register(BindInfo info, IEnumerable<Type> contracts, IProvider provider)
        {
            var first = true;
            foreach (var contract in contracts)
            {
                var id = new BindingId(contract, info.Identifier);
                var providerInfo = new ProviderInfo(id, provider, info.Condition, info.NonLazy && first);
                first = false;
                if (!_providers.TryGetValue(id, out var list))
                {
                    list = new List<ProviderInfo>();
                    _providers.Add(id, list);
                }
                list.Add(providerInfo);
                _providersInOrder.Add(providerInfo);
            }
        }

        // ----- Sub-containers and roots -----

        public DiContainer CreateSubContainer()
        {
            FlushBindings();
            return new DiContainer(this);
        }

        /// <summary>Adds an object to be injected when the roots are resolved (or when it is first handed out).</summary>
        public void QueueForInject(object instance)
        {
            if (instance == null || instance is string || instance.GetType().IsValueType || instance is DiContainer)
            {
                return;
            }
            if (!_injectQueue.Contains(instance))
            {
                _injectQueue.Add(instance);
            }
        }

        internal void FlushInjectQueueFor(object instance)
        {
            if (_injectQueue.Remove(instance))
            {
                Inject(instance);
            }
        }

        /// <summary>Injects queued instances, then creates every NonLazy binding, in binding order.</summary>
        public void ResolveRoots()
        {
            // Queued instances are injected before the NonLazy roots are made, and _resolvedRoots
            // lets a later call make only the new roots; the library makes the roots first, then
            // injects what is still queued, and asserts that it is called only once.
            FlushBindings();
            while (_injectQueue.Count > 0)
            {
                var instance = _injectQueue[0];
                _injectQueue.RemoveAt(0);
                Inject(instance);
            }

            for (var i = 0; i < _providersInOrder.Count; i++)
            {
                var info = _providersInOrder[i];
                if (!info.NonLazy || !_resolvedRoots.Add(info))
                {
                    continue;
                }
                var context = new InjectContext(this, info.BindingId.Type, info.BindingId.Identifier);
                GetProviderInstances(info.Provider, context, new List<object>());
                FlushBindings();
            }
        }
    }
}

// Stand-in helper for the DI container: everything one binding statement says, read when the statement is finalized.
using System;
using System.Collections.Generic;

namespace Zenject
{
    internal enum ScopeTypes
    {
        Unset,
        Transient,
        Singleton,
        Cached,
    }

    internal enum BindKinds
    {
        Normal,
        Factory,
        Pool,
    }

    internal enum FromKinds
    {
        New,
        Instance,
        Method,
        Resolve,
        SubContainerMethod,
        ComponentInNewPrefab,
        NewComponentOnNewGameObject,
        Factory,
    }

    internal sealed class BindInfo
    {
        public readonly List<Type> ContractTypes = new List<Type>();
        public object Identifier;
        public readonly List<Type> ToTypes = new List<Type>();
        public ScopeTypes Scope;
        public FromKinds From;
        public object Instance;
        public bool HasInstance;
        public Func<InjectContext, object> Method;
        public Action<DiContainer> SubContainerInstall;
        public object SubIdentifier;
        public Type SubFactoryType;
        public object Prefab;
        public object ParentTransform;
        public readonly List<TypeValuePair> Arguments = new List<TypeValuePair>();
        public Func<InjectContext, bool> Condition;
        public bool NonLazy;
        public Action<InjectContext, object> OnInstantiated;

        public BindKinds Kind;

        /// <summary>For factories the factory type, for pools the pool type.</summary>
        public Type OwnerType;

        /// <summary>For factories the made value's contract, for pools the item's contract.</summary>
        public Type ValueType;

        public int InitialSize;
    }
}

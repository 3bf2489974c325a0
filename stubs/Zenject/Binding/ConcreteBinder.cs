// Stand-in for the DI container's fluent binding syntax (To, From..., As..., WithId, WithArguments, When..., NonLazy, ...).
using System;
using System.Linq;

namespace Zenject
{
    /// <summary>
    /// Every step returns this one binder, so any order of calls compiles; Zenject's binders narrow
    /// after each step, so not every order is accepted there.
    /// </summary>
    public class ConcreteBinder
    {
        internal ConcreteBinder(DiContainer container, BindInfo info)
        {
            Container = container;
            Info = info;
        }

        internal DiContainer Container { get; }

        internal BindInfo Info { get; }

        public ConcreteBinder To<TConcrete>()
        {
            return To(typeof(TConcrete));
        }

        public ConcreteBinder To(params Type[] concreteTypes)
        {
            Info.ToTypes.Clear();
            Info.ToTypes.AddRange(concreteTypes);
            return this;
        }

        public ConcreteBinder WithId(object identifier)
        {
            Info.Identifier = identifier;
            return this;
        }

        public ConcreteBinder FromInstance(object instance)
        {
            Info.From = FromKinds.Instance;
            Info.Instance = instance;
            Info.HasInstance = true;
            return this;
        }

        public ConcreteBinder FromMethod(Func<InjectContext, object> method)
        {
            Info.From = FromKinds.Method;
            Info.Method = method;
            return this;
        }

        public ConcreteBinder FromResolve(object identifier = null)
        {
            Info.From = FromKinds.Resolve;
            Info.SubIdentifier = identifier;
            return this;
        }

        public SubContainerBinder FromSubContainerResolve(object identifier = null)
        {
            Info.SubIdentifier = identifier;
            return new SubContainerBinder(this);
        }

        public ConcreteBinder FromFactory<TFactory>()
        {
            Info.From = FromKinds.Factory;
            Info.SubFactoryType = typeof(TFactory);
            return this;
        }

        public ConcreteBinder FromComponentInNewPrefab(UnityEngine.Object prefab)
        {
            Info.From = FromKinds.ComponentInNewPrefab;
            Info.Prefab = prefab;
            return this;
        }

        public ConcreteBinder FromNewComponentOnNewGameObject()
        {
            Info.From = FromKinds.NewComponentOnNewGameObject;
            return this;
        }

        public ConcreteBinder UnderTransform(UnityEngine.Transform parent)
        {
            Info.ParentTransform = parent;
            return this;
        }

        public ConcreteBinder AsSingle()
        {
            Info.Scope = ScopeTypes.Singleton;
            return this;
        }

        public ConcreteBinder AsCached()
        {
            Info.Scope = ScopeTypes.Cached;
            return this;
        }

        public ConcreteBinder AsTransient()
        {
            Info.Scope = ScopeTypes.Transient;
            return this;
        }

        public ConcreteBinder WithArguments(params object[] args)
        {
            foreach (var arg in args)
            {
                // Repeated calls append here, and a null argument is kept with a null type;
                // Zenject replaces the list on each call and rejects nulls, whose type it cannot
                // deduce.
                Info.Arguments.Add(new TypeValuePair(arg?.GetType(), arg));
            }
            return this;
        }

        public ConcreteBinder When(Func<InjectContext, bool> condition)
        {
            Info.Condition = condition;
            return this;
        }

        public ConcreteBinder WhenInjectedInto<T>()
        {
            return WhenInjectedInto(typeof(T));
        }

        public ConcreteBinder WhenInjectedInto(params Type[] targets)
        {
            Info.Condition = context => context.ObjectType != null && targets.Any(t => t.IsAssignableFrom(context.ObjectType));
            return this;
        }

        public ConcreteBinder OnInstantiated<T>(Action<InjectContext, T> callback)
        {
            var previous = Info.OnInstantiated;
            Info.OnInstantiated = (context, instance) =>
            {
                previous?.Invoke(context, instance);
                callback(context, (T)instance);
            };
            return this;
        }

        public ConcreteBinder WithInitialSize(int size)
        {
            Info.InitialSize = size;
            return this;
        }

        public ConcreteBinder NonLazy()
        {
            Info.NonLazy = true;
            return this;
        }
    }
}

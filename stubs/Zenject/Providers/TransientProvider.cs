// Stand-in for the DI container's provider that builds a new object of a concrete type on each request.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class TransientProvider : IProvider
    {
        private readonly DiContainer _container;
        private readonly Type _concreteType;
        private readonly List<TypeValuePair> _extraArgs;
        private readonly Action<InjectContext, object> _onInstantiated;

        public TransientProvider(DiContainer container, Type concreteType, List<TypeValuePair> extraArgs, Action<InjectContext, object> onInstantiated)
        {
            _container = container;
            _concreteType = concreteType;
            _extraArgs = extraArgs ?? new List<TypeValuePair>();
            _onInstantiated = onInstantiated;
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _concreteType;
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            var allArgs = new List<TypeValuePair>(_extraArgs);
            if (args != null)
            {
                allArgs.AddRange(args);
            }
            var instance = _container.InstantiateSplit(_concreteType, allArgs, out var inject);
            buffer.Add(instance);
            injectAction = () =>
            {
                inject();
                _onInstantiated?.Invoke(context, instance);
            };
        }
    }
}

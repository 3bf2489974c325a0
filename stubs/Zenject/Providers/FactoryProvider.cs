// Stand-in for the DI container's provider of a factory object (BindFactory): builds the factory and hands it how to make values.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class FactoryProvider : IProvider
    {
        private readonly DiContainer _container;
        private readonly Type _factoryType;
        private readonly Type _valueType;
        private readonly IProvider _valueProvider;

        public FactoryProvider(DiContainer container, Type factoryType, Type valueType, IProvider valueProvider)
        {
            _container = container;
            _factoryType = factoryType;
            _valueType = valueType;
            _valueProvider = valueProvider;
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _factoryType;
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            var factory = _container.InstantiateSplit(_factoryType, new List<TypeValuePair>(), out var inject);
            if (factory is PlaceholderFactoryBase placeholder)
            {
                placeholder.Setup(_container, _valueType, _valueProvider);
            }
            buffer.Add(factory);
            injectAction = inject;
        }
    }
}

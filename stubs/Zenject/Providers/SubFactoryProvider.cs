// Stand-in for the DI container's provider that asks a custom factory for the value (FromFactory): the factory is made once and its Create is given the arguments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    public class SubFactoryProvider : IProvider
    {
        private readonly DiContainer _container;
        private readonly Type _valueType;
        private readonly Type _factoryType;
        private object _factory;

        public SubFactoryProvider(DiContainer container, Type valueType, Type factoryType)
        {
            _container = container;
            _valueType = valueType;
            _factoryType = factoryType;
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _valueType;
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            _factory ??= _container.Instantiate(_factoryType);
            var create = _factoryType.GetMethod("Create", args.Select(arg => arg.Type).ToArray());
            buffer.Add(create.Invoke(_factory, args.Select(arg => arg.Value).ToArray()));
        }
    }
}

// Stand-in for the DI container's factory base: Create asks the provider set up by BindFactory for a new value.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public abstract class PlaceholderFactoryBase : IFactory
    {
        private DiContainer _container;
        private Type _valueType;
        private IProvider _provider;

        internal void Setup(DiContainer container, Type valueType, IProvider provider)
        {
            _container = container;
            _valueType = valueType;
            _provider = provider;
        }

        protected object CreateInternal(List<TypeValuePair> args)
        {
            if (_provider == null)
            {
                throw new ZenjectException($"Factory '{TypeNames.Pretty(GetType())}' was not bound with BindFactory, so it cannot create");
            }
            var context = new InjectContext(_container, _valueType) { ObjectType = GetType(), ObjectInstance = this };
            var buffer = new List<object>();
            Action inject = null;
            _provider.GetAllInstancesWithInjectSplit(context, args, ref inject, buffer);
            inject?.Invoke();
            if (buffer.Count == 0)
            {
                throw new ZenjectException($"Factory '{TypeNames.Pretty(GetType())}' produced no '{TypeNames.Pretty(_valueType)}'");
            }
            return buffer[0];
        }
    }
}

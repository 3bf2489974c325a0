// Stand-in for the DI container's provider that forwards to another binding (FromResolve).
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class ResolveProvider : IProvider
    {
        private readonly DiContainer _container;
        private readonly Type _contractType;
        private readonly object _identifier;

        public ResolveProvider(DiContainer container, Type contractType, object identifier)
        {
            _container = container;
            _contractType = contractType;
            _identifier = identifier;
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _contractType;
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            var sub = new InjectContext(_container, _contractType, _identifier)
            {
                ParentContext = context,
                ObjectType = context?.ObjectType,
                ObjectInstance = context?.ObjectInstance,
                Optional = context != null && context.Optional,
            };
            buffer.Add(_container.Resolve(sub));
        }
    }
}

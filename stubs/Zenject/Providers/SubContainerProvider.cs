// Stand-in for the DI container's provider that builds a child container and takes the instance from it (FromSubContainerResolve).
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class SubContainerProvider : IProvider
    {
        private readonly DiContainer _container;
        private readonly Type _contractType;
        private readonly object _identifier;
        private readonly Action<DiContainer> _install;

        public SubContainerProvider(DiContainer container, Type contractType, object identifier, Action<DiContainer> install)
        {
            _container = container;
            _contractType = contractType;
            _identifier = identifier;
            _install = install;
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _contractType;
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            var subContainer = _container.CreateSubContainer();
            _install(subContainer);
            subContainer.ResolveRoots();
            var sub = new InjectContext(subContainer, _contractType, _identifier)
            {
                ObjectType = context?.ObjectType,
                ObjectInstance = context?.ObjectInstance,
            };
            buffer.Add(subContainer.Resolve(sub));
        }
    }
}

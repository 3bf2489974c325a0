// Stand-in for the DI container's caching provider: makes its instances once and hands out the same ones after.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class CachedProvider : IProvider
    {
        private readonly IProvider _creator;
        private List<object> _instances;
        private bool _isCreating;

        public CachedProvider(IProvider creator)
        {
            _creator = creator;
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _creator.GetInstanceType(context);
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            // A cached hit leaves injectAction as the caller passed it, where Zenject's out
            // parameter sets it to null.
            if (_instances != null)
            {
                buffer.AddRange(_instances);
                return;
            }

            if (_isCreating)
            {
                var type = TypeNames.Pretty(_creator.GetInstanceType(context));
                var chain = DiContainer.DescribeConstructionChain();
                throw new ZenjectException(chain.Length == 0
                    ? $"Circular dependency detected while creating '{type}'"
                    : $"Circular dependency detected while creating '{type}': {chain} -> {type}");
            }

            _isCreating = true;
            try
            {
                var instances = new List<object>();
                Action innerInject = null;
                _creator.GetAllInstancesWithInjectSplit(context, args, ref innerInject, instances);
                // Cached before injection so members that point back to this instance can get it.
                _instances = instances;
                injectAction = innerInject;
            }
            finally
            {
                _isCreating = false;
            }

            buffer.AddRange(_instances);
        }
    }
}

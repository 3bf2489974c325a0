// Stand-in for the DI container's provider of a memory pool object (BindMemoryPool): builds the pool and fills it to its initial size.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class PoolProvider : IProvider
    {
        private readonly DiContainer _container;
        private readonly Type _poolType;
        private readonly Type _itemType;
        private readonly IProvider _itemProvider;
        private readonly int _initialSize;

        public PoolProvider(DiContainer container, Type poolType, Type itemType, IProvider itemProvider, int initialSize)
        {
            _container = container;
            _poolType = poolType;
            _itemType = itemType;
            _itemProvider = itemProvider;
            _initialSize = initialSize;
        }

        public Type GetInstanceType(InjectContext context)
        {
            return _poolType;
        }

        public void GetAllInstancesWithInjectSplit(InjectContext context, List<TypeValuePair> args, ref Action injectAction, List<object> buffer)
        {
            var pool = _container.InstantiateSplit(_poolType, new List<TypeValuePair>(), out var inject);
            buffer.Add(pool);
            injectAction = () =>
            {
                inject();
                if (pool is IMemoryPoolSetup setup)
                {
                    setup.Setup(_container, _itemType, _itemProvider, _initialSize);
                }
            };
        }
    }
}

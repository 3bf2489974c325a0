// Stand-in for the DI container's memory pool base: keeps inactive items, makes new ones through the bound provider, and calls the hooks.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public abstract class MemoryPoolBase<TContract> : IMemoryPool, IMemoryPoolSetup
    {
        private readonly Stack<TContract> _inactiveItems = new Stack<TContract>();
        private DiContainer _container;
        private IProvider _itemProvider;
        private Type _itemType = typeof(TContract);
        private int _activeCount;

        void IMemoryPoolSetup.Setup(DiContainer container, Type itemType, IProvider itemProvider, int initialSize)
        {
            _container = container;
            _itemType = itemType;
            _itemProvider = itemProvider;
            if (initialSize > 0)
            {
                ExpandBy(initialSize);
            }
        }

        /// <summary>
        /// Zenject also trims the inactive items to the pool's MaxSize setting after each despawn;
        /// this stub keeps them all.
        /// </summary>
        public void Despawn(TContract item)
        {
            if (_inactiveItems.Contains(item))
            {
                throw new ZenjectException($"Tried to return an item to pool '{TypeNames.Pretty(GetType())}' twice");
            }
            _activeCount--;
            _inactiveItems.Push(item);
            OnDespawned(item);
        }

        public void Resize(int desiredPoolSize)
        {
            if (desiredPoolSize < 0)
            {
                throw new ZenjectException($"Pool '{TypeNames.Pretty(GetType())}' cannot be resized to a negative size");
            }
            while (_inactiveItems.Count > desiredPoolSize)
            {
                OnDestroyed(_inactiveItems.Pop());
            }
            while (_inactiveItems.Count < desiredPoolSize)
            {
                _inactiveItems.Push(AllocNew());
            }
        }

        public void Clear()
        {
            Resize(0);
        }

        public void ExpandBy(int numToAdd)
        {
            Resize(_inactiveItems.Count + numToAdd);
        }

        /// <summary>Takes an inactive item (making one if none is left) and marks it spawned.</summary>
        protected TContract GetInternal()
        {
            // Zenject picks growth from the pool's expand setting (one at a time, doubling, or
            // throwing when disabled); this stub always adds one.
            if (_inactiveItems.Count == 0)
            {
                ExpandBy(1);
            }
            var item = _inactiveItems.Pop();
            _activeCount++;
            OnSpawned(item);
            return item;
        }

        private TContract AllocNew()
        {
            if (_itemProvider == null)
            {
                throw new ZenjectException($"Pool '{TypeNames.Pretty(GetType())}' was not bound with BindMemoryPool, so it cannot create items");
            }
            var context = new InjectContext(_container, _itemType) { ObjectType = GetType(), ObjectInstance = this };
            var buffer = new List<object>();
            Action inject = null;
            _itemProvider.GetAllInstancesWithInjectSplit(context, null, ref inject, buffer);
            inject?.Invoke();
            var item = (TContract)buffer[0];
            OnCreated(item);
            return item;
        }

        protected virtual void OnCreated(TContract item)
        {
        }

        protected virtual void OnDestroyed(TContract item)
        {
        }

        protected virtual void OnSpawned(TContract item)
        {
        }

        protected virtual void OnDespawned(TContract item)
        {
        }
    }
}

// Stand-in for the DI container's component pools: items are GameObjects switched on when spawned, off (and back under their parent) when despawned.
using UnityEngine;

namespace Zenject
{
    public class MonoMemoryPool<TParam1, TParam2, TParam3, TValue> : MemoryPool<TParam1, TParam2, TParam3, TValue>
        where TValue : Component
    {
        private readonly MonoPoolItems<TValue> _items = new MonoPoolItems<TValue>();

        protected override void OnCreated(TValue item) => _items.Created(item);

        protected override void OnDestroyed(TValue item) => _items.Destroyed(item);

        protected override void OnSpawned(TValue item) => _items.Spawned(item);

        protected override void OnDespawned(TValue item) => _items.Despawned(item);
    }

    public class MonoMemoryPool<TParam1, TParam2, TParam3, TParam4, TValue> : MemoryPool<TParam1, TParam2, TParam3, TParam4, TValue>
        where TValue : Component
    {
        private readonly MonoPoolItems<TValue> _items = new MonoPoolItems<TValue>();

        protected override void OnCreated(TValue item) => _items.Created(item);

        protected override void OnDestroyed(TValue item) => _items.Destroyed(item);

        protected override void OnSpawned(TValue item) => _items.Spawned(item);

        protected override void OnDespawned(TValue item) => _items.Despawned(item);
    }

    public class MonoMemoryPool<TParam1, TParam2, TParam3, TParam4, TParam5, TValue> : MemoryPool<TParam1, TParam2, TParam3, TParam4, TParam5, TValue>
        where TValue : Component
    {
        private readonly MonoPoolItems<TValue> _items = new MonoPoolItems<TValue>();

        protected override void OnCreated(TValue item) => _items.Created(item);

        protected override void OnDestroyed(TValue item) => _items.Destroyed(item);

        protected override void OnSpawned(TValue item) => _items.Spawned(item);

        protected override void OnDespawned(TValue item) => _items.Despawned(item);
    }

    internal class MonoPoolItems<TValue> where TValue : Component
    {
        private Transform _originalParent;

        public void Created(TValue item)
        {
            item.gameObject.SetActive(false);
            _originalParent = item.transform.parent;
        }

        public void Destroyed(TValue item)
        {
            Object.Destroy(item.gameObject);
        }

        public void Spawned(TValue item)
        {
            item.gameObject.SetActive(true);
        }

        public void Despawned(TValue item)
        {
            item.gameObject.SetActive(false);
            // Items moved elsewhere while spawned go back under the pool's parent.
            if (item.transform.parent != _originalParent)
            {
                item.transform.SetParent(_originalParent, false);
            }
        }
    }
}

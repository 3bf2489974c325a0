// Stand-in for the game engine's UnityEngine API: shared pools of cleared collections.
using System.Collections.Generic;

namespace UnityEngine.Pool {
    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new() {
        internal static readonly ObjectPool<TCollection> s_Pool = new ObjectPool<TCollection>(() => new TCollection(), null, l => l.Clear());

        public static PooledObject<TCollection> Get(out TCollection value) => s_Pool.Get(out value);
    }

    public class ListPool<T> : CollectionPool<List<T>, T> {
    }
}

// Stand-in for the game engine's UnityEngine API: a shared pool of any class with a parameterless constructor.
namespace UnityEngine.Pool {
    public static class GenericPool<T> where T : class, new() {
        internal static readonly ObjectPool<T> s_Pool = new ObjectPool<T>(() => new T());

        public static PooledObject<T> Get(out T value) => s_Pool.Get(out value);
    }
}

// Stand-in for the game engine's UnityEngine API: object pool contract.
namespace UnityEngine.Pool {
    public interface IObjectPool<T> where T : class {
        int CountInactive { get; }

        T Get();

        PooledObject<T> Get(out T v);

        void Release(T element);

        void Clear();
    }
}

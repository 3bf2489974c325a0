// Stand-in for the game engine's UnityEngine API: object pool contract.
namespace UnityEngine.Pool {
    public interface IObjectPool<T> where T : class {
        void Release(T element);
    }
}

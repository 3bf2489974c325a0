// Stand-in for the game engine's UnityEngine API: callback delegates used by UnityEvent.
namespace UnityEngine.Events {
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

// Stand-in for the game engine's UnityEngine API: whether SendMessage requires a receiver.
namespace UnityEngine {
    public enum SendMessageOptions {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}

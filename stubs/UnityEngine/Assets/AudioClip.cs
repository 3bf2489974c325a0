// Stand-in for the game engine's UnityEngine API: an audio clip (length and name only).
namespace UnityEngine {
    public sealed class AudioClip : Object {
    }
}

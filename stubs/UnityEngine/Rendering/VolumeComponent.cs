// Stand-in for the game engine's UnityEngine API: a post-processing settings block inside a VolumeProfile (held values).
namespace UnityEngine.Rendering {
    public class VolumeComponent : ScriptableObject {
    }
}

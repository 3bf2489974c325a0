// Stand-in for the game engine's UnityEngine API: a set of post-processing VolumeComponents.
using System.Collections.Generic;

namespace UnityEngine.Rendering {
    public sealed class VolumeProfile : ScriptableObject {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent {
            foreach (VolumeComponent c in components) {
                if (c is T match) {
                    component = match;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }
}

// Stand-in for the game engine's UnityEngine API: a set of post-processing VolumeComponents.
using System;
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

        public T Add<T>(bool overrides = false) where T : VolumeComponent {
            if (TryGet(out T existing)) {
                throw new InvalidOperationException("Component already exists in the volume");
            }
            var component = CreateInstance<T>();
            components.Add(component);
            return component;
        }

        public bool Has<T>() where T : VolumeComponent => TryGet(out T _);
    }
}

// Stand-in for the game engine's UnityEngine API: a loaded scene (handle into SceneManager's in-memory list).
using System;
using System.Collections.Generic;
using UnityEngine.Internal;

namespace UnityEngine.SceneManagement {
    public struct Scene : IEquatable<Scene> {
        private readonly int _handle;

        internal Scene(int handle) {
            _handle = handle;
        }

        public int handle => _handle;

        public string name => SceneManager.GetInfo(_handle)?.Name;

        public bool isLoaded => SceneManager.GetInfo(_handle)?.IsLoaded ?? false;

        public bool IsValid() => SceneManager.GetInfo(_handle) != null;

        public GameObject[] GetRootGameObjects() {
            var result = new List<GameObject>();
            GetRootGameObjects(result);
            return result.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects) {
            // An unloaded scene gives an empty list here, while Unity throws an ArgumentException.
            rootGameObjects.Clear();
            foreach (GameObject go in ObjectRegistry.GameObjects) {
                if (go._sceneHandle == _handle && (object)go.transform.parent == null && !go._destroyed) {
                    rootGameObjects.Add(go);
                }
            }
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs._handle == rhs._handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs._handle != rhs._handle;

        public bool Equals(Scene other) => _handle == other._handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => _handle;
    }
}

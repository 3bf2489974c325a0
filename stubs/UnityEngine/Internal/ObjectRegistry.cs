// Stand-in for the game engine's UnityEngine API: tracks live scene objects for the Find* queries.
using System;
using System.Collections.Generic;

namespace UnityEngine.Internal {
    /// <summary>
    /// Lists GameObjects and yields undestroyed ones and their components matching a type, skipping
    /// inactive objects and disabled behaviours unless asked.
    /// </summary>
    internal static class ObjectRegistry {
        private static readonly List<GameObject> _gameObjects = new List<GameObject>();

        public static IReadOnlyList<GameObject> GameObjects => _gameObjects;

        public static void AddGameObject(GameObject go) {
            _gameObjects.Add(go);
        }

        public static void RemoveGameObject(GameObject go) {
            _gameObjects.Remove(go);
        }

        public static IEnumerable<Object> EnumerateSceneObjects(Type type, bool includeInactive) {
            foreach (GameObject go in _gameObjects.ToArray()) {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) {
                    continue;
                }
                if (type.IsInstanceOfType(go)) {
                    yield return go;
                }
                foreach (Component c in go.Components) {
                    if (!c._destroyed && type.IsInstanceOfType(c)) {
                        if (!includeInactive && c is Behaviour b && !b.enabled) {
                            continue;
                        }
                        yield return c;
                    }
                }
            }
        }
    }
}

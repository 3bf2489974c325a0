// Stand-in for the DI container itself (engine half): prefab instantiation and GameObject injection.
using UnityEngine;

namespace Zenject
{
    public partial class DiContainer
    {
        public GameObject InstantiatePrefab(Object prefab)
        {
            return InstantiatePrefab(prefab, null);
        }

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            // A null parent leaves the copy at the scene root; the library falls back to the
            // container's default parent, such as a GameObjectContext's transform.
            var gameObject = UnityBridge.InstantiatePrefab(prefab, parentTransform, out var activate);
            InjectGameObject(gameObject);
            if (activate)
            {
                gameObject.SetActive(true);
            }
            return gameObject;
        }

        public T InstantiatePrefabForComponent<T>(Object prefab)
        {
            return InstantiatePrefabForComponent<T>(prefab, null);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform)
        {
            var gameObject = InstantiatePrefab(prefab, parentTransform);
            var component = gameObject.GetComponentInChildren<T>(true);
            if (component == null)
            {
                throw new ZenjectException($"Prefab '{prefab}' has no component of type '{TypeNames.Pretty(typeof(T))}'");
            }
            return component;
        }

        /// <summary>Injects every MonoBehaviour on the GameObject and its children.</summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in UnityBridge.GetInjectableBehaviours(gameObject))
            {
                Inject(behaviour);
            }
        }
    }
}

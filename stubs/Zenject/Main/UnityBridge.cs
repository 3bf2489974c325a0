// Stand-in helper for the DI container: the few engine calls it needs (new components, prefab copies, walking a GameObject).
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    internal static class UnityBridge
    {
        public static bool IsComponentType(Type type)
        {
            return typeof(Component).IsAssignableFrom(type);
        }

        public static bool IsScriptableObjectType(Type type)
        {
            return typeof(ScriptableObject).IsAssignableFrom(type);
        }

        /// <summary>A component on the given (or a new) GameObject, or a new ScriptableObject.</summary>
        public static object CreateUnityObject(Type type, object targetGameObject)
        {
            if (IsScriptableObjectType(type))
            {
                return ScriptableObject.CreateInstance(type);
            }
            var gameObject = targetGameObject as GameObject ?? new GameObject(type.Name);
            return gameObject.AddComponent(type);
        }

        /// <summary>
        /// Copies the prefab while it is switched off, so the copy's Awake/OnEnable run only when the
        /// caller activates it after injection (activate tells whether the prefab was on).
        /// </summary>
        public static GameObject InstantiatePrefab(object prefab, object parent, out bool activate)
        {
            if (prefab == null)
            {
                throw new ZenjectException("Cannot instantiate a null prefab");
            }
            var source = prefab is Component component ? component.gameObject : prefab as GameObject;
            if (source == null)
            {
                throw new ZenjectException($"Prefab '{prefab}' is not a GameObject");
            }
            activate = source.activeSelf;
            if (activate)
            {
                source.SetActive(false);
            }
            try
            {
                var parentTransform = parent as Transform;
                return parentTransform != null ? Object.Instantiate(source, parentTransform) : Object.Instantiate(source);
            }
            finally
            {
                if (activate)
                {
                    source.SetActive(true);
                }
            }
        }

        /// <summary>
        /// The MonoBehaviours to inject under a GameObject. A GameObjectContext is included, but not
        /// what lies under it: that context injects its own part (isContextRoot: the context's own).
        /// </summary>
        public static List<MonoBehaviour> GetInjectableBehaviours(GameObject gameObject, bool isContextRoot = false)
        {
            var result = new List<MonoBehaviour>();
            Collect(gameObject.transform, result, isContextRoot);
            return result;
        }

        private static void Collect(Transform transform, List<MonoBehaviour> result, bool isRoot)
        {
            var behaviours = transform.gameObject.GetComponents<MonoBehaviour>();
            var context = Array.Find(behaviours, b => b is GameObjectContext);
            if (context != null && !isRoot)
            {
                result.Add(context);
                return;
            }
            foreach (var behaviour in behaviours)
            {
                if (behaviour != null && !(behaviour is GameObjectContext))
                {
                    result.Add(behaviour);
                }
            }
            for (var i = 0; i < transform.childCount; i++)
            {
                Collect(transform.GetChild(i), result, false);
            }
        }
    }
}

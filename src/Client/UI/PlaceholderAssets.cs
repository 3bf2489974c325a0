using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Blank stand-ins for the prefabs and scene objects an installer is given in the editor:
    /// where none was assigned (the art is missing), a plain GameObject carrying the component
    /// the code asks for takes its place, with a blank child widget for each widget field of the
    /// component (and of those widgets) that the prefab would have linked.
    /// </summary>
    public static class PlaceholderAssets
    {
        /// <summary>
        /// The assigned component, or the component on a new blank placeholder named after the
        /// field.
        /// </summary>
        public static T OrPlaceholder<T>(T assigned, string name) where T : Component
        {
            if (assigned != null)
            {
                return assigned;
            }
            return (T)Create(typeof(T), name);
        }

        /// <summary>
        /// The assigned prefab, or a new blank placeholder carrying a T, to be copied as the prefab.
        /// </summary>
        public static GameObject OrPlaceholderPrefab<T>(GameObject assigned, string name) where T : Component
        {
            if (assigned != null)
            {
                return assigned;
            }
            return AsPrefab(Create(typeof(T), name).gameObject);
        }

        /// <summary>
        /// Keeps a placeholder prefab out of the loaded scene, as a prefab asset is: the scene's
        /// context does not inject it, only the copies made of it.
        /// </summary>
        public static GameObject AsPrefab(GameObject prefab)
        {
            UnityEngine.Object.DontDestroyOnLoad(prefab);
            return prefab;
        }

        private static Component Create(Type componentType, string name)
        {
            // Built inactive, so the component wakes only once its linked widgets are in place.
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            var component = gameObject.AddComponent(componentType);
            Link(component, new List<Type> { componentType });
            gameObject.SetActive(true);
            return component;
        }

        /// <summary>
        /// Gives each widget field a blank child widget, and so on for the child's own widget
        /// fields; a widget type is not nested inside itself.
        /// </summary>
        private static void Link(Component component, List<Type> parents)
        {
            foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), true);
                if (!serialized || field.IsInitOnly || !typeof(Component).IsAssignableFrom(field.FieldType) || field.FieldType.IsAbstract || parents.Contains(field.FieldType))
                {
                    continue;
                }
                if (field.GetValue(component) as UnityEngine.Object == null)
                {
                    var child = new GameObject(field.Name.TrimStart('_'));
                    child.transform.SetParent(component.transform, false);
                    var linked = child.AddComponent(field.FieldType);
                    field.SetValue(component, linked);
                    Link(linked, new List<Type>(parents) { field.FieldType });
                }
            }
        }
    }
}

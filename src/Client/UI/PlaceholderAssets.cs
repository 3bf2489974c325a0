using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// Blank stand-ins for the prefabs and scene objects an installer is given in the editor, where
    /// none was assigned, with the serialized values that ship for them (Resources/Placeholders/name).
    /// The adventure view's menus, cursor, grid, path renderer and gamepad tooltips are screens and
    /// renderers the first commit lacks: Blank makes them, and they stay blank.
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
            return Create(typeof(T), name, true).gameObject;
        }

        private static GameObject _prefabs;

        /// <summary>
        /// Keeps a placeholder prefab out of the loaded scene and the frame loop, as a prefab asset is.
        /// </summary>
        public static GameObject AsPrefab(GameObject prefab)
        {
            if (_prefabs == null)
            {
                _prefabs = new GameObject("Prefabs");
                _prefabs.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(_prefabs);
            }
            prefab.transform.SetParent(_prefabs.transform, false);
            return prefab;
        }

        /// <summary>
        /// A blank stand-in for a scene object reached through its interface (a menu system):
        /// every call does nothing and answers the default value.
        /// </summary>
        public static T Blank<T>() where T : class
        {
            return DispatchProxy.Create<T, BlankProxy>();
        }

        public class BlankProxy : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        private static Component Create(Type componentType, string name, bool asPrefab = false)
        {
            // Built inactive, so the component wakes only once its linked widgets are in place.
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            var component = gameObject.AddComponent(componentType);
            Link(component, new List<Type> { componentType });
            var data = Resources.Load<TextAsset>("Placeholders/" + name);
            if (data != null)
            {
                JsonUtility.FromJsonOverwrite(data.text, component);
            }
            if (asPrefab)
            {
                AsPrefab(gameObject);
            }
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

// Stand-in for the game engine's UnityEngine API: Instantiate, copying serialized state and remapping
// references that point inside the cloned hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Internal {
    /// <summary>
    /// Copies an engine object in two passes: for a GameObject or component it first rebuilds the
    /// whole hierarchy, creating each component and copying engine-assembly fields, while recording
    /// every source-to-clone pair in a map; only then are serialized fields copied through
    /// CopyValue, so references into the hierarchy resolve to their clones and outside references
    /// stay shared. The clone is then placed by position and rotation or by parent, moved into the
    /// parent's scene, and activated if it is active in the hierarchy. The clone matching the
    /// original is returned. Other objects copy themselves through ICloneableEngineObject or by a
    /// serialized-field copy. CopyValue deep-copies arrays, List&lt;T&gt;, structs and serializable
    /// classes; past MaxDepth it keeps structs as they are and turns class values into null.
    /// </summary>
    internal static class ObjectCloner {
        private const int MaxDepth = 10;

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) {
            if ((object)original == null || original._destroyed) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)sourceGo == null) {
                return CloneStandalone(original);
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var created = new List<GameObject>();
            GameObject cloneRoot = CloneHierarchy(sourceGo, map, created);
            foreach (KeyValuePair<Object, Object> pair in map) {
                if (pair.Key is Component srcComponent && !(srcComponent is Transform)) {
                    CopySerializedFields(srcComponent, pair.Value, map, 0);
                }
            }
            Transform t = cloneRoot.transform;
            Transform src = sourceGo.transform;
            if (position.HasValue) {
                if ((object)parent != null) {
                    t.SetParentWithoutCallbacks(parent);
                }
                t.position = position.Value;
                t.rotation = rotation ?? Quaternion.identity;
            } else if ((object)parent != null) {
                t.SetParentWithoutCallbacks(parent);
                if (worldPositionStays) {
                    t.position = src.position;
                    t.rotation = src.rotation;
                }
            }
            if ((object)parent != null) {
                foreach (GameObject go in created) {
                    go._sceneHandle = parent.gameObject._sceneHandle;
                }
            }
            if (cloneRoot.activeInHierarchy) {
                cloneRoot.PropagateActivation(true);
            }
            return map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map, List<GameObject> created) {
            var clone = new GameObject(created.Count == 0 ? source.name + "(Clone)" : source.name, source.transform, source.activeSelf);
            created.Add(clone);
            clone.layer = source.layer;
            clone.tag = source.tag;
            map[source] = clone;
            Transform srcT = source.transform;
            Transform dstT = clone.transform;
            dstT.CopyFrom(srcT);
            if (srcT is RectTransform srcRect && dstT is RectTransform dstRect) {
                dstRect.anchorMin = srcRect.anchorMin;
                dstRect.anchorMax = srcRect.anchorMax;
                dstRect.pivot = srcRect.pivot;
                dstRect.sizeDelta = srcRect.sizeDelta;
            }
            map[srcT] = dstT;
            foreach (Component c in source.Components) {
                if (c is Transform || c._destroyed) {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                CopyEngineFields(c, copy, map);
                if (c is Behaviour srcB) {
                    ((Behaviour)copy).enabled = srcB.enabled;
                }
                clone.AttachComponent(copy);
                map[c] = copy;
            }
            for (int i = 0; i < srcT.childCount; i++) {
                GameObject child = CloneHierarchy(srcT.GetChild(i).gameObject, map, created);
                child.transform.SetParentWithoutCallbacks(dstT);
            }
            return clone;
        }

        // Engine-side component state (sprites, colours, values) is copied field by field; events start empty.
        private static void CopyEngineFields(Component source, Component target, Dictionary<Object, Object> map) {
            for (Type t = source.GetType(); t != null && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType) {
                if (t.Assembly != typeof(Object).Assembly) {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    object value = f.GetValue(source);
                    if (value is Events.UnityEventBase) {
                        f.SetValue(target, Activator.CreateInstance(value.GetType()));
                    } else if (value is Delegate) {
                        continue;
                    } else if (value is MaterialPropertyBlock block) {
                        var copy = new MaterialPropertyBlock();
                        copy.CopyFrom(block);
                        f.SetValue(target, copy);
                    } else {
                        f.SetValue(target, CopyValue(value, map, 1));
                    }
                }
            }
        }

        private static Object CloneStandalone(Object original) {
            Object copy;
            if (original is ICloneableEngineObject cloneable) {
                copy = cloneable.CloneEngineObject();
            } else {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopySerializedFields(original, copy, null, 0);
            }
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so) {
                so.RaiseCreated();
            }
            return copy;
        }

        public static void CopySerializedFields(object source, object target, Dictionary<Object, Object> map, int depth) {
            foreach (FieldInfo f in SerializationRules.GetSerializedFields(source.GetType())) {
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth + 1));
            }
        }

        public static object CopyValue(object value, Dictionary<Object, Object> map, int depth) {
            switch (value) {
                case null:
                    return null;
                case Object engineObject:
                    if (map != null && map.TryGetValue(engineObject, out Object mapped)) {
                        return mapped;
                    }
                    return engineObject;
                case string _:
                    return value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(decimal)) {
                return value;
            }
            if (depth > MaxDepth) {
                return type.IsValueType ? value : null;
            }
            if (value is Array array) {
                Type elementType = type.GetElementType();
                Array copy = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++) {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var source = (IList)value;
                var copy = (IList)Activator.CreateInstance(type, source.Count);
                foreach (object item in source) {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            if (type.IsValueType) {
                object boxed = value;
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    f.SetValue(copy, CopyValue(f.GetValue(boxed), map, depth + 1));
                }
                return copy;
            }
            if (!SerializationRules.IsSerializableType(type)) {
                return value;
            }
            object instance = CreateInstance(type);
            CopySerializedFields(value, instance, map, depth);
            return instance;
        }

        public static object CreateInstance(Type type) {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }

    // Engine objects whose state lives outside serialized fields (meshes, materials, textures) copy themselves.
    internal interface ICloneableEngineObject {
        Object CloneEngineObject();
    }
}

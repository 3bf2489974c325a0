// Stand-in for the game engine's UnityEngine API: which fields the engine serializes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Internal {
    /// <summary>
    /// Computes, once per type, the fields treated as serialized, base class first, stopping at the
    /// engine's object-model bases. These are public or [SerializeField] fields of a serializable
    /// type, or [SerializeReference] fields holding non-engine reference types, with the element
    /// type checked for arrays and lists.
    /// </summary>
    internal static class SerializationRules {
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> _fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        // Public fields and [SerializeField]/[SerializeReference] fields, from the base type down.
        public static FieldInfo[] GetSerializedFields(Type type) {
            return _fields.GetOrAdd(type, t => {
                var chain = new List<Type>();
                for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType) && !IsObjectModelBase(c); c = c.BaseType) {
                    chain.Insert(0, c);
                }
                var result = new List<FieldInfo>();
                foreach (Type c in chain) {
                    foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (IsSerialized(f)) {
                            result.Add(f);
                        }
                    }
                }
                return result.ToArray();
            });
        }

        // The engine's own object-model bases keep no serialized state of their own.
        private static bool IsObjectModelBase(Type c) =>
            c == typeof(Object) || c == typeof(Component) || c == typeof(Behaviour) || c == typeof(MonoBehaviour) || c == typeof(ScriptableObject) ||
            c == typeof(EventSystems.UIBehaviour);

        private static bool IsSerialized(FieldInfo f) {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) {
                return false;
            }
            // Auto-property backing fields are skipped, so properties marked [field:
            // SerializeField] are not copied here, whereas Unity serializes them.
            if (f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) {
                return false;
            }
            bool byReference = f.IsDefined(typeof(SerializeReference), false);
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !byReference) {
                return false;
            }
            if (byReference) {
                Type element = f.FieldType.IsArray ? f.FieldType.GetElementType()
                    : f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) ? f.FieldType.GetGenericArguments()[0]
                    : f.FieldType;
                return !element.IsValueType && !typeof(Object).IsAssignableFrom(element);
            }
            return IsSerializableType(f.FieldType);
        }

        public static bool IsSerializableType(Type type) {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)) {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type)) {
                return true;
            }
            if (type.Assembly == typeof(object).Assembly && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) && !type.IsArray) {
                // Runtime library types other than List<T> and arrays (dictionaries, sets, nullables ...) are not serialized.
                return false;
            }
            if (type.IsArray) {
                return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                return IsSerializableType(type.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsPointer || type.IsAbstract && !type.IsInterface) {
                return type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract;
            }
            if (type.IsInterface) {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(Object).Assembly && type.IsValueType;
        }
    }
}

// Stand-in for the game engine's UnityEngine API: calls engine messages (Awake, Start, Update ...) by name.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine.Internal {
    /// <summary>
    /// Looks up a named method with no parameter (or one, when asked) on the target's type and its
    /// bases below MonoBehaviour and ScriptableObject, caching hits and misses alike, and invokes
    /// it, logging any exception thrown inside it and returning null.
    /// </summary>
    internal static class MessageDispatcher {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConcurrentDictionary<(Type, string, bool), MethodInfo> _cache = new ConcurrentDictionary<(Type, string, bool), MethodInfo>();

        private static MethodInfo Find(Type type, string name, bool withArgument) {
            return _cache.GetOrAdd((type, name, withArgument), key => {
                for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) {
                    foreach (MethodInfo m in t.GetMethods(Flags)) {
                        if (m.Name != key.Item2 || m.IsGenericMethodDefinition) {
                            continue;
                        }
                        int count = m.GetParameters().Length;
                        if (count == 0 || (key.Item3 && count == 1)) {
                            return m;
                        }
                    }
                }
                return null;
            });
        }

        // Calls a parameterless message; exceptions are logged like the engine does.
        public static void Send(object target, string name) {
            MethodInfo m = Find(target.GetType(), name, false);
            if (m == null) {
                return;
            }
            Invoke(target, m, null);
        }

        public static object Call(object target, string name, object argument, bool withArgument) {
            MethodInfo m = Find(target.GetType(), name, withArgument);
            return m == null ? null : Invoke(target, m, argument);
        }

        private static object Invoke(object target, MethodInfo m, object argument) {
            try {
                object[] args = m.GetParameters().Length == 1 ? new[] { argument } : null;
                return m.Invoke(target, args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}

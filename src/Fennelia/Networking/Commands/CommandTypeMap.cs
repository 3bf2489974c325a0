/*
 * Maps a request or response type to the concrete class that handles it, where a handler is a
 * class whose nearest base built on the given generic definition is parameterized by that exact
 * message type. The search looks first among the nested types of the message's declaring class,
 * for executors then falls back to a nested untyped executor, and last scans the message's whole
 * assembly. Each result, null included, is cached per handler kind, and all lookups run under one
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Finds the handler types of a request or response, nested in its declaring container.
    /// </summary>
    public static class CommandTypeMap
    {
        /// <summary>
        /// One lock guards all four dictionaries; AssemblyTypes is touched only from inside Find,
        /// so it relies on that lock too.
        /// </summary>
        private static readonly object Lock = new object();
        private static readonly Dictionary<Type, Type> ValidatorTypes = new Dictionary<Type, Type>();
        private static readonly Dictionary<Type, Type> BuilderTypes = new Dictionary<Type, Type>();
        private static readonly Dictionary<Type, Type> ExecutorTypes = new Dictionary<Type, Type>();
        private static readonly Dictionary<Assembly, Type[]> AssemblyTypes = new Dictionary<Assembly, Type[]>();

        /// <summary>The RequestValidator type for a request type, or null.</summary>
        public static Type FindValidatorType(Type requestType)
        {
            return Find(ValidatorTypes, requestType, typeof(AbstractCommandRequestValidator<>), false);
        }

        /// <summary>The ResponseBuilder type for a request type, or null.</summary>
        public static Type FindBuilderType(Type requestType)
        {
            return Find(BuilderTypes, requestType, typeof(AbstractCommandResponseBuilder<>), false);
        }

        /// <summary>
        /// The ResponseExecutor type for a response type, or null. An executor that implements
        /// ICommandResponseExecutor directly serves the responses of its own container.
        /// </summary>
        public static Type FindExecutorType(Type responseType)
        {
            return Find(ExecutorTypes, responseType, typeof(AbstractCommandResponseExecutor<>), true);
        }

        private static Type Find(Dictionary<Type, Type> cache, Type messageType, Type genericBase, bool allowUntypedExecutor)
        {
            lock (Lock)
            {
                if (cache.TryGetValue(messageType, out Type cached))
                {
                    return cached;
                }

                Type found = null;
                // A message that is not nested has no declaring type and goes straight to the
                // assembly scan.
                Type container = messageType.DeclaringType;

                if (container != null)
                {
                    Type[] nested = container.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic);
                    // When several nested classes match, the first in reflection order wins.
                    found = nested.FirstOrDefault(t => IsHandlerFor(t, genericBase, messageType));

                    if (found == null && allowUntypedExecutor)
                    {
                        // Used only when no typed executor matches: any concrete executor in the
                        // same container that is not a typed executor serves it.
                        found = nested.FirstOrDefault(t => IsConcrete(t)
                            && typeof(ICommandResponseExecutor).IsAssignableFrom(t)
                            && !typeof(ITypedCommandResponseExecutor).IsAssignableFrom(t));
                    }
                }

                if (found == null)
                {
                    // Only the message's own assembly is scanned, so a handler in another assembly
                    // is never found.
                    found = GetAssemblyTypes(messageType.Assembly).FirstOrDefault(t => IsHandlerFor(t, genericBase, messageType));
                }

                // A null result is cached as well, so a message without a handler is not searched
                // for again.
                cache[messageType] = found;
                return found;
            }
        }

        private static bool IsConcrete(Type type)
        {
            // ContainsGenericParameters leaves out open generic classes, which cannot be created.
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters;
        }

        private static bool IsHandlerFor(Type candidate, Type genericBase, Type messageType)
        {
            if (!IsConcrete(candidate))
            {
                return false;
            }

            // Stops at the first base built on the generic definition: a class deriving from
            // AbstractCommandResponseBuilder<ReqA> is rejected for ReqB, even if a farther base
            // would match.
            for (Type t = candidate.BaseType; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == genericBase)
                {
                    return t.GetGenericArguments()[0] == messageType;
                }
            }

            return false;
        }

        private static Type[] GetAssemblyTypes(Assembly assembly)
        {
            if (!AssemblyTypes.TryGetValue(assembly, out Type[] types))
            {
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // When some types fail to load, the loaded ones are kept and the failed
                    // entries, which are null, are dropped.
                    types = e.Types.Where(t => t != null).ToArray();
                }

                AssemblyTypes[assembly] = types;
            }

            return types;
        }
    }
}

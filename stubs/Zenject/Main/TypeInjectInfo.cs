// Stand-in helper for the DI container: what reflection finds to inject on a type (cached per type).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    internal sealed class TypeInjectInfo
    {
        private const BindingFlags DeclaredInstance =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly ConcurrentDictionary<Type, TypeInjectInfo> Cache = new ConcurrentDictionary<Type, TypeInjectInfo>();

        public Type Type;
        public ConstructorInfo[] Constructors = Array.Empty<ConstructorInfo>();
        public ConstructorInfo InjectConstructor;
        public readonly List<InjectableInfo> Members = new List<InjectableInfo>();
        public readonly List<KeyValuePair<MethodInfo, InjectableInfo[]>> Methods = new List<KeyValuePair<MethodInfo, InjectableInfo[]>>();

        public static TypeInjectInfo Get(Type type)
        {
            return Cache.GetOrAdd(type, Build);
        }

        public static InjectableInfo[] GetParameters(MethodBase method)
        {
            return method.GetParameters().Select(FromParameter).ToArray();
        }

        private static TypeInjectInfo Build(Type type)
        {
            var info = new TypeInjectInfo { Type = type };

            if (!type.IsAbstract && !type.IsInterface)
            {
                var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                info.InjectConstructor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttributeBase), true));
                var publicCtors = ctors.Where(c => c.IsPublic).ToArray();
                info.Constructors = publicCtors.Length > 0 ? publicCtors : ctors.Where(c => !c.IsPrivate || ctors.Length == 1).ToArray();
            }

            // Base classes first, so members of a base are filled before those of the derived type.
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }

            foreach (var t in chain)
            {
                foreach (var field in t.GetFields(DeclaredInstance))
                {
                    var attr = field.GetCustomAttribute<InjectAttributeBase>(true);
                    if (attr == null)
                    {
                        continue;
                    }
                    var f = field;
                    info.Members.Add(FromAttribute(attr, f.FieldType, f.Name, (target, value) => f.SetValue(target, value)));
                }

                foreach (var property in t.GetProperties(DeclaredInstance))
                {
                    var attr = property.GetCustomAttribute<InjectAttributeBase>(true);
                    if (attr == null || IsOverriddenLater(chain, t, property.GetMethod ?? property.SetMethod))
                    {
                        continue;
                    }
                    info.Members.Add(FromAttribute(attr, property.PropertyType, property.Name, MakePropertySetter(t, property)));
                }

                foreach (var method in t.GetMethods(DeclaredInstance))
                {
                    if (method.IsDefined(typeof(InjectAttributeBase), true) && !IsOverriddenLater(chain, t, method))
                    {
                        info.Methods.Add(new KeyValuePair<MethodInfo, InjectableInfo[]>(method, GetParameters(method)));
                    }
                }
            }

            return info;
        }

        /// <summary>True when a type after declaringType in the chain overrides the virtual method (so it is handled there, once).</summary>
        private static bool IsOverriddenLater(List<Type> chain, Type declaringType, MethodInfo method)
        {
            if (method == null || !method.IsVirtual)
            {
                return false;
            }
            var baseDefinition = method.GetBaseDefinition();
            for (var i = chain.IndexOf(declaringType) + 1; i < chain.Count; i++)
            {
                foreach (var other in chain[i].GetMethods(DeclaredInstance))
                {
                    if (other.Name == method.Name && other.GetBaseDefinition() == baseDefinition)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static Action<object, object> MakePropertySetter(Type declaringType, PropertyInfo property)
        {
            var setter = property.GetSetMethod(true);
            if (setter != null)
            {
                return (target, value) => setter.Invoke(target, new[] { value });
            }
            // A get-only auto property keeps its value in a compiler-made backing field.
            var backing = declaringType.GetField($"<{property.Name}>k__BackingField", DeclaredInstance);
            if (backing == null)
            {
                throw new ZenjectException(
                    $"Property '{property.Name}' of '{TypeNames.Pretty(declaringType)}' is marked for injection but cannot be set");
            }
            return (target, value) => backing.SetValue(target, value);
        }

        private static InjectableInfo FromAttribute(InjectAttributeBase attr, Type memberType, string name, Action<object, object> setter)
        {
            return new InjectableInfo
            {
                MemberType = memberType,
                MemberName = name,
                Identifier = attr.Id,
                Optional = attr.Optional,
                Source = attr.Source,
                Setter = setter,
            };
        }

        private static InjectableInfo FromParameter(ParameterInfo parameter)
        {
            var attr = parameter.GetCustomAttribute<InjectAttributeBase>(true);
            return new InjectableInfo
            {
                MemberType = parameter.ParameterType,
                MemberName = parameter.Name,
                Identifier = attr?.Id,
                Optional = attr != null && attr.Optional,
                Source = attr?.Source ?? InjectSources.Any,
                HasDefaultValue = parameter.HasDefaultValue,
                DefaultValue = parameter.HasDefaultValue ? parameter.DefaultValue : null,
            };
        }
    }
}

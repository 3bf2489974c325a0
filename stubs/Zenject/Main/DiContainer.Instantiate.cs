// Stand-in for the DI container itself (creation half): Instantiate, Inject, and the prefab/GameObject forms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Zenject
{
    public partial class DiContainer
    {
        public T Instantiate<T>()
        {
            return (T)Instantiate(typeof(T), null);
        }

        public T Instantiate<T>(IEnumerable<object> extraArgs)
        {
            return (T)Instantiate(typeof(T), extraArgs);
        }

        public object Instantiate(Type concreteType)
        {
            return Instantiate(concreteType, null);
        }

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs)
        {
            var instance = InstantiateSplit(concreteType, ToArgs(extraArgs), out var inject);
            inject();
            return instance;
        }

        internal object InstantiateWithArgs(Type concreteType, List<TypeValuePair> args)
        {
            var instance = InstantiateSplit(concreteType, args, out var inject);
            inject();
            return instance;
        }

        public void Inject(object injectable)
        {
            Inject(injectable, null);
        }

        public void Inject(object injectable, IEnumerable<object> extraArgs)
        {
            if (injectable == null)
            {
                throw new ArgumentNullException(nameof(injectable));
            }
            _injectQueue.Remove(injectable);
            InjectMembers(injectable, injectable.GetType(), ToArgs(extraArgs));
        }

        private static List<TypeValuePair> ToArgs(IEnumerable<object> extraArgs)
        {
            return extraArgs == null
                ? new List<TypeValuePair>()
                : extraArgs.Select(a => new TypeValuePair(a?.GetType(), a)).ToList();
        }

        /// <summary>
        /// Builds the object (constructor injection only) and returns, through inject, the action
        /// that fills its [Inject] fields, properties and methods.
        /// </summary>
        internal object InstantiateSplit(Type concreteType, List<TypeValuePair> args, out Action inject)
        {
            FlushBindings();
            if (concreteType.IsAbstract || concreteType.IsInterface)
            {
                throw new ZenjectException($"Cannot instantiate '{TypeNames.Pretty(concreteType)}': it is abstract or an interface");
            }
            var remaining = new List<TypeValuePair>(args ?? new List<TypeValuePair>());

            // Component types are created through UnityBridge in this stub, whereas Zenject's
            // Instantiate refuses Components and asks for InstantiateComponent or a prefab method
            // instead.
            if (UnityBridge.IsComponentType(concreteType) || UnityBridge.IsScriptableObjectType(concreteType))
            {
                var created = UnityBridge.CreateUnityObject(concreteType, null);
                inject = () => InjectMembers(created, concreteType, remaining);
                return created;
            }

            var stack = _constructionStack ??= new List<Type>();
            if (stack.Contains(concreteType))
            {
                var chain = stack.Skip(stack.IndexOf(concreteType)).Concat(new[] { concreteType }).Select(TypeNames.Pretty);
                throw new ZenjectException($"Circular dependency detected for '{TypeNames.Pretty(concreteType)}': {string.Join(" -> ", chain)}");
            }

            stack.Add(concreteType);
            object instance;
            try
            {
                var typeInfo = TypeInjectInfo.Get(concreteType);
                var ctor = ChooseConstructor(typeInfo, remaining);
                if (ctor == null)
                {
                    instance = Activator.CreateInstance(concreteType, true);
                }
                else
                {
                    var parameters = TypeInjectInfo.GetParameters(ctor);
                    var values = new object[parameters.Length];
                    for (var i = 0; i < parameters.Length; i++)
                    {
                        values[i] = ResolveInjectable(parameters[i], concreteType, null, remaining);
                    }
                    instance = InvokeUnwrapped(() => ctor.Invoke(values));
                }
            }
            finally
            {
                stack.RemoveAt(stack.Count - 1);
            }

            // Extra arguments still left in remaining after the constructor and the members are
            // filled are dropped without error in this stub; Zenject throws when passed parameters
            // go unused.
            inject = () => InjectMembers(instance, concreteType, remaining);
            return instance;
        }

        /// <summary>The types whose constructors are running on this thread, outermost first.</summary>
        internal static string DescribeConstructionChain()
        {
            return _constructionStack == null || _constructionStack.Count == 0
                ? string.Empty
                : string.Join(" -> ", _constructionStack.Select(TypeNames.Pretty));
        }

        private ConstructorInfo ChooseConstructor(TypeInjectInfo typeInfo, List<TypeValuePair> args)
        {
            if (typeInfo.InjectConstructor != null)
            {
                return typeInfo.InjectConstructor;
            }
            var ctors = typeInfo.Constructors;
            if (ctors.Length == 0)
            {
                return null;
            }
            if (ctors.Length == 1)
            {
                return ctors[0];
            }
            // Several constructors: the longest one whose parameters can all be supplied, else the shortest.
            foreach (var ctor in ctors.OrderByDescending(c => c.GetParameters().Length))
            {
                var free = new List<TypeValuePair>(args);
                if (TypeInjectInfo.GetParameters(ctor).All(p => CanSupply(p, free)))
                {
                    return ctor;
                }
            }
            return ctors.OrderBy(c => c.GetParameters().Length).First();
        }

        private bool CanSupply(InjectableInfo info, List<TypeValuePair> freeArgs)
        {
            var index = FindArg(info.MemberType, freeArgs);
            if (index >= 0)
            {
                freeArgs.RemoveAt(index);
                return true;
            }
            return info.Optional || info.HasDefaultValue
                || CanResolve(new InjectContext(this, info.MemberType, info.Identifier) { SourceType = info.Source });
        }

        private void InjectMembers(object instance, Type type, List<TypeValuePair> args)
        {
            if (++_injectDepth > MaxInjectDepth)
            {
                throw new ZenjectException($"Circular dependency detected: injection into '{TypeNames.Pretty(type)}' nests too deeply");
            }
            try
            {
                var typeInfo = TypeInjectInfo.Get(type);
                foreach (var member in typeInfo.Members)
                {
                    if (TryResolveInjectable(member, type, instance, args, out var value))
                    {
                        member.Setter(instance, value);
                    }
                }
                foreach (var method in typeInfo.Methods)
                {
                    var values = method.Value.Select(p => ResolveInjectable(p, type, instance, args)).ToArray();
                    InvokeUnwrapped(() => method.Key.Invoke(instance, values));
                }
            }
            finally
            {
                _injectDepth--;
            }
        }

        private object ResolveInjectable(InjectableInfo info, Type objectType, object instance, List<TypeValuePair> args)
        {
            if (TryResolveInjectable(info, objectType, instance, args, out var value))
            {
                return value;
            }
            return info.HasDefaultValue && !(info.DefaultValue is DBNull) ? info.DefaultValue : DefaultOf(info.MemberType);
        }

        private bool TryResolveInjectable(InjectableInfo info, Type objectType, object instance, List<TypeValuePair> args, out object value)
        {
            var index = FindArg(info.MemberType, args);
            if (index >= 0)
            {
                value = args[index].Value;
                args.RemoveAt(index);
                return true;
            }

            var context = new InjectContext(this, info.MemberType, info.Identifier)
            {
                ObjectType = objectType,
                ObjectInstance = instance,
                MemberName = info.MemberName,
                SourceType = info.Source,
            };
            if (TryResolveInternal(context, out value))
            {
                return true;
            }
            if (info.Optional || info.HasDefaultValue)
            {
                value = null;
                return false;
            }
            throw new ZenjectException(DescribeMissing(context));
        }

        private static int FindArg(Type memberType, List<TypeValuePair> args)
        {
            for (var i = 0; i < args.Count; i++)
            {
                var argType = args[i].Type;
                if (argType == null ? !memberType.IsValueType : memberType.IsAssignableFrom(argType))
                {
                    return i;
                }
            }
            return -1;
        }

        private static object InvokeUnwrapped(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}

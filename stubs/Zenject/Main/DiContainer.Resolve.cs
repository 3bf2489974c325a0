// Stand-in for the DI container itself (resolution half): Resolve/ResolveId/ResolveAll/HasBinding with ids, conditions, parents and lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    public partial class DiContainer
    {
        public TContract Resolve<TContract>()
        {
            return (TContract)Resolve(new InjectContext(this, typeof(TContract)));
        }

        public TContract ResolveId<TContract>(object identifier)
        {
            return (TContract)Resolve(new InjectContext(this, typeof(TContract), identifier));
        }

        public List<TContract> ResolveAll<TContract>()
        {
            return ResolveAll(new InjectContext(this, typeof(TContract), null, true)).Cast<TContract>().ToList();
        }

        public bool HasBinding<TContract>()
        {
            return HasBinding(new InjectContext(this, typeof(TContract)));
        }

        public bool HasBindingId<TContract>(object identifier)
        {
            return HasBinding(new InjectContext(this, typeof(TContract), identifier));
        }

        /// <summary>
        /// Unlike Zenject, which binds DiContainer to the container itself, this stub gives false
        /// for a DiContainer request without an explicit binding, even though Resolve hands back
        /// this container.
        /// </summary>
        public bool HasBinding(InjectContext context)
        {
            return FindMatches(context).Count > 0;
        }

        /// <summary>Resolves one instance for the request; throws ZenjectException if none or several match (unless optional).</summary>
        public object Resolve(InjectContext context)
        {
            if (context.Container == null)
            {
                context.Container = this;
            }
            if (TryResolveInternal(context, out var value))
            {
                return value;
            }
            if (context.Optional)
            {
                return DefaultOf(context.MemberType);
            }
            throw new ZenjectException(DescribeMissing(context));
        }

        /// <summary>All instances for the request, from this container and its parents (as the source allows).</summary>
        public List<object> ResolveAll(InjectContext context)
        {
            if (context.Container == null)
            {
                context.Container = this;
            }
            var result = new List<object>();
            foreach (var container in ContainersFor(context.SourceType))
            {
                foreach (var info in container.LocalMatches(context))
                {
                    container.GetProviderInstances(info.Provider, context, result);
                }
            }
            if (result.Count == 0 && !context.Optional)
            {
                throw new ZenjectException(DescribeMissing(context));
            }
            return result;
        }

        private bool TryResolveInternal(InjectContext context, out object value)
        {
            var type = context.MemberType;
            if (type == typeof(DiContainer) && context.Identifier == null)
            {
                value = this;
                return true;
            }

            var matches = FindMatches(context);
            if (matches.Count > 1)
            {
                throw new ZenjectException(
                    $"Found multiple matches when only one was expected for {new BindingId(type, context.Identifier)}{DescribeTarget(context)}");
            }
            if (matches.Count == 1)
            {
                var buffer = new List<object>();
                matches[0].Container.GetProviderInstances(matches[0].Info.Provider, context, buffer);
                if (buffer.Count == 0)
                {
                    throw new ZenjectException($"Provider of {new BindingId(type, context.Identifier)} returned no instance{DescribeTarget(context)}");
                }
                value = buffer[0];
                return true;
            }

            var elementType = GetListElementType(type);
            if (elementType != null)
            {
                var all = ResolveAll(new InjectContext(this, elementType, context.Identifier, true)
                {
                    SourceType = context.SourceType,
                    ObjectType = context.ObjectType,
                    ObjectInstance = context.ObjectInstance,
                    MemberName = context.MemberName,
                    ParentContext = context.ParentContext,
                });
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, all.Count);
                    for (var i = 0; i < all.Count; i++)
                    {
                        array.SetValue(all[i], i);
                    }
                    value = array;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                    foreach (var item in all)
                    {
                        list.Add(item);
                    }
                    value = list;
                }
                return true;
            }

            value = null;
            return false;
        }

        internal bool CanResolve(InjectContext context)
        {
            return context.MemberType == typeof(DiContainer)
                || FindMatches(context).Count > 0
                || GetListElementType(context.MemberType) != null;
        }

        private readonly struct Match
        {
            public Match(DiContainer container, ProviderInfo info)
            {
                Container = container;
                Info = info;
            }

            public DiContainer Container { get; }

            public ProviderInfo Info { get; }
        }

        /// <summary>Matches from the nearest container (local first, then parents) that has any.</summary>
        private List<Match> FindMatches(InjectContext context)
        {
            foreach (var container in ContainersFor(context.SourceType))
            {
                var local = container.LocalMatches(context).ToList();
                if (local.Count > 0)
                {
                    return local.Select(i => new Match(container, i)).ToList();
                }
            }
            return new List<Match>();
        }

        private IEnumerable<ProviderInfo> LocalMatches(InjectContext context)
        {
            FlushBindings();
            if (!_providers.TryGetValue(new BindingId(context.MemberType, context.Identifier), out var list))
            {
                return Enumerable.Empty<ProviderInfo>();
            }
            return list.Where(i => i.Condition == null || i.Condition(context)).ToList();
        }

        private IEnumerable<DiContainer> ContainersFor(InjectSources source)
        {
            switch (source)
            {
                case InjectSources.Local:
                    return new[] { this };
                case InjectSources.Parent:
                    return ParentContainer == null ? Enumerable.Empty<DiContainer>() : new[] { ParentContainer };
                case InjectSources.AnyParent:
                    return AncestorContainers;
                default:
                    return new[] { this }.Concat(AncestorContainers);
            }
        }

        internal void GetProviderInstances(IProvider provider, InjectContext context, List<object> buffer)
        {
            Action inject = null;
            provider.GetAllInstancesWithInjectSplit(context, null, ref inject, buffer);
            inject?.Invoke();
        }

        private static Type GetListElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            if (!type.IsGenericType)
            {
                return null;
            }
            var definition = type.GetGenericTypeDefinition();
            if (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(IEnumerable<>)
                || definition == typeof(IReadOnlyList<>) || definition == typeof(ICollection<>) || definition == typeof(IReadOnlyCollection<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        internal static object DefaultOf(Type type)
        {
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        }

        private static string DescribeMissing(InjectContext context)
        {
            return $"Unable to resolve {new BindingId(context.MemberType, context.Identifier)}{DescribeTarget(context)}";
        }

        private static string DescribeTarget(InjectContext context)
        {
            if (context.ObjectType == null)
            {
                return string.Empty;
            }
            var text = $" while building object with type '{TypeNames.Pretty(context.ObjectType)}'";
            if (context.MemberName != null)
            {
                text += $" (member '{context.MemberName}')";
            }
            var chain = new List<string>();
            for (var parent = context.ParentContext; parent != null; parent = parent.ParentContext)
            {
                if (parent.ObjectType != null)
                {
                    chain.Add(TypeNames.Pretty(parent.ObjectType));
                }
            }
            if (chain.Count > 0)
            {
                text += ", requested by " + string.Join(" <- ", chain);
            }
            return text;
        }
    }
}

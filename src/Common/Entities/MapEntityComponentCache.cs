/*
 * Indexes an entity's components by concrete type and by every interface each one implements, and
 * keeps a copy of them sorted by interaction priority. Create fills both. Lookups return nothing
 * until Create has run, and again after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SongsOfConquest.Common.Entities
{
    public class MapEntityComponentCache: IDisposable
    {
        private Dictionary<Type, IMapEntityComponent> _components = new Dictionary<Type, IMapEntityComponent>();
        private IMapEntityComponent[] _sortedComponents;

        public bool isCreated { get; private set; }

        public IMapEntityComponent[] sorted => _sortedComponents;
        
        public void Create(IMapEntityComponent[] components)
        {
            _components.Clear();
            foreach (var component in components)
            {
                var interfaces = component.GetType().GetInterfaces();
                    
                // When two components share an interface, the one earlier in the input array keeps
                // it.
                foreach(var i in interfaces)
                {
                    if (_components.ContainsKey(i)) continue;
                    _components.Add(i, component);
                }

                _components.Add(component.GetType(), component);
            }

            // Sorts a copy, so the caller's array keeps its order. The order comes from
            // MapEntityBlueprint.InteractPrioritySorting, using each component's priority and type
            // name.
            var sortedList = components.ToList();
            sortedList.Sort(InteractPrioritySorting);
            _sortedComponents = sortedList.ToArray();
            
            isCreated = true;
        }

        public bool Contains<T>() => Contains(typeof(T));
        public bool Contains(Type type) => isCreated && _components.ContainsKey(type);

        /// <summary>
        /// The cast yields null when the type is absent.
        /// </summary>
        public T Get<T>() where T : IMapEntityComponent => (T)Get(typeof(T));

        public IMapEntityComponent Get(Type type)
        {
            if (!isCreated) return null;
            if (!Contains(type)) return null;

            return _components[type];
        }

        private static int InteractPrioritySorting(IMapEntityComponent a, IMapEntityComponent b)
        {
            return MapEntityBlueprint.InteractPrioritySorting(
                a.Priority,
                a.GetType().Name, 
                    
                b.Priority,
                b.GetType().Name);
        }

        public void Dispose()
        {
            _components.Clear();
            isCreated = false;
        }
    }
}

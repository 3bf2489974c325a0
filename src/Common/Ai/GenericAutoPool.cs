/*
 * Keeps one pool for each concrete class assignable to T, found by scanning every loaded assembly.
 * The pools are built lazily on the first Take. Each type is created through the optional creator
 * or else through the DI container, and it is reset through the optional deactivator or else
 * through Reset. Dispose empties the pool map and clears the initialized flag, so a later Take
 * rebuilds every pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class GenericAutoPool<T> : IDisposable where T : class, IGenericAutoPoolable
    {
        [Inject]
        private DiContainer _container;

        private bool _initialized = false;

        private Func<Type, T> _creator;
        private Action<T> _deactivator;

        private T Create(Type type)
        {
            // If we have a creator function, use that. Otherwise we can create simple ones.
            return (_creator != null ? _creator(type) : _container.Instantiate(type)) as T;
        }

        private void Deactivate(T obj)
        {
            // If we have a deactivator function, use that. Otherwise just use the simple reset functionality
            if (_deactivator != null)
            {
                _deactivator(obj);
            }
            else
            {
                obj.Reset();
            }
        }

        private Dictionary<Type, SimplePool<T>> _pools = new Dictionary<Type, SimplePool<T>>();

        public GenericAutoPool(Func<Type, T> creator = null, Action<T> deactivator = null)
        {
            _creator = creator;
            _deactivator = deactivator;
        }

        private void Initialize()
        {
            if (_initialized) { return; }
            _initialized = true;

            foreach (var type in GetAllTypes())
            { 
                // Each pool starts empty. The lambda captures this iteration's type, because a C#
                // foreach variable is fresh on every pass.
                var pool = new SimplePool<T>(() => { return Create(type); }, 0, true, null, Deactivate, obj => obj.Dispose());

                _pools.Add(type, pool);
            }

            // Takes one instance to read its InitialPoolCount, creates that count minus one more,
            // and then returns the instance to the pool. With the default InitialPoolCount of 1,
            // zero extra items are created.
            foreach (var pair in _pools)
            {
                T temp = pair.Value.Take();
                pair.Value.Create(temp.InitialPoolCount - 1);
                pair.Value.Recycle(temp);
            }
        }

        public void Dispose()
        {
            foreach (var pair in _pools)
            {
                pair.Value.Dispose();
            }

            _pools.Clear();
            _initialized = false;
        }
        
        public T Take(Type type)
        {
            // An unknown type before initialization triggers the scan and one retry. Once
            // initialization has run, a missing type throws KeyNotFoundException, so the recursion
            // goes at most one level deep.
            if (!_pools.ContainsKey(type))
            {
                if (!_initialized)
                {
                    // assume we need to do lazy initialization first.
                    Initialize();
                    return Take(type);
                }
                throw new KeyNotFoundException(string.Format("Could not find a key for {0}", type));
            }

            var found = _pools[type].Take();

            // A null result is only logged and is then returned to the caller as it is.
            if (found == null)
            {
                UnityEngine.Debug.LogWarning("GenericAutoPool found no available instance of T");
            }

            return found;
        }

        /// <summary>
        /// Takes from the pool for T2's exact type and casts the result.
        /// </summary>
        public T2 Take<T2>() where T2 : T
        {
            return (T2)Take(typeof(T2));
        }
        
        /// <summary>
        /// Sums the counts that each pool's RecycleAll returns.
        /// </summary>
        public int RecycleAll()
        {
            return _pools.Sum(pair => pair.Value.RecycleAll());
        }

        public int GetInactiveCount()
        {
            return _pools.Sum(pair => pair.Value.CountInactive);
        }

        public int GetActiveCount()
        {
            return _pools.Sum(pair => pair.Value.CountActive);
        }
        
        public int GetTotalCount()
        {
            return _pools.Sum(pair => pair.Value.Count);
        }

        /// <summary>
        /// Abstract classes and interfaces are excluded, so pools exist only for types that can be
        /// instantiated.
        /// </summary>
        private static IEnumerable<Type> GetAllTypes()
        {
            var typeOfUtility = typeof(T);

            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(s => s.GetName().Name != "Assembly-CSharp-Editor") //exclude Assembly-CSharp-Editor from aot builds as it's not included in aot files and will cause crash on getTypes
                .SelectMany(s => s.GetTypes())
                .Where(p => typeOfUtility.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract);
        }
    }
}

/*
 * Object pool built on a creator delegate: inactive objects wait on a stack, active ones in a
 * list; Take moves one to active and Recycle moves it back, with optional callbacks at each move.
 * Dispose runs the destroy callback over both sets and empties them.
 */
using System;
using System.Collections.Generic;

namespace Fennelia.Utilities
{
    /// <summary>
    /// Keeps created objects for reuse.
    /// </summary>
    public class SimplePool<T> : IDisposable where T : class
    {
        private readonly Func<T> _creator;
        /// <summary>
        /// When false, Take returns null once the stack is empty, unless the pool holds no objects
        /// at all.
        /// </summary>
        private readonly bool _canGrow;
        private readonly Action<T> _onActivate;
        private readonly Action<T> _onDeactivate;
        private readonly Action<T> _onDestroy;
        /// <summary>
        /// Being a stack, the most recently recycled object is handed out next.
        /// </summary>
        private readonly Stack<T> _inactive = new Stack<T>();
        private readonly List<T> _active = new List<T>();

        public SimplePool(Func<T> creator, int initialCount, bool canGrow, Action<T> onActivate = null, Action<T> onDeactivate = null, Action<T> onDestroy = null)
        {
            _creator = creator ?? throw new ArgumentNullException(nameof(creator));
            _canGrow = canGrow;
            _onActivate = onActivate;
            _onDeactivate = onDeactivate;
            _onDestroy = onDestroy;
            Create(initialCount);
        }

        public int Count => _active.Count + _inactive.Count;

        public int CountActive => _active.Count;

        public int CountInactive => _inactive.Count;

        /// <summary>Adds the given number of new, inactive objects.</summary>
        public void Create(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var item = _creator();
                // New objects also get the deactivate callback, so pre-created and recycled items
                // start in the same state.
                _onDeactivate?.Invoke(item);
                _inactive.Push(item);
            }
        }

        /// <summary>An inactive object, or null when none is left and the pool may not grow.</summary>
        public T Take()
        {
            T item;
            if (_inactive.Count > 0)
            {
                item = _inactive.Pop();
            }
            else if (_canGrow || Count == 0)
            {
                item = _creator();
            }
            else
            {
                return null;
            }

            _active.Add(item);
            _onActivate?.Invoke(item);
            return item;
        }

        public void Recycle(T item)
        {
            // Removal from the active list turns away nulls, objects this pool did not hand out
            // and repeat calls, so an item is not pushed twice.
            if (item == null || !_active.Remove(item))
            {
                return;
            }

            _onDeactivate?.Invoke(item);
            _inactive.Push(item);
        }

        /// <summary>Recycles every active object and returns how many there were.</summary>
        public int RecycleAll()
        {
            // Copied first because Recycle removes items from _active, which would break iterating
            // it directly.
            var active = _active.ToArray();
            foreach (var item in active)
            {
                Recycle(item);
            }

            return active.Length;
        }

        public List<T> GetActive()
        {
            return new List<T>(_active);
        }

        public void Dispose()
        {
            foreach (var item in _active)
            {
                _onDestroy?.Invoke(item);
            }

            foreach (var item in _inactive)
            {
                _onDestroy?.Invoke(item);
            }

            _active.Clear();
            _inactive.Clear();
        }
    }
}

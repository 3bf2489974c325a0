using System.Collections.Generic;

namespace SongsOfConquest.Common.Ai.Adventure
{
    /// <summary>
    /// A plain key-value store for values computed once per think loop. Adding a key again
    /// replaces its value; Clear empties the cache.
    /// </summary>
    public class SimpleCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();

        public void Add(TKey key, TValue value)
        {
            _values[key] = value;
        }

        public bool TryGetFromCache(TKey key, out TValue value)
        {
            return _values.TryGetValue(key, out value);
        }

        public void Clear()
        {
            _values.Clear();
        }
    }
}

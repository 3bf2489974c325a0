using System.Collections.Generic;

namespace SongsOfConquest
{
    /// <summary>Values remembered by key until cleared; adding a key again replaces its value.</summary>
    public class SimpleCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _entries = new Dictionary<TKey, TValue>();

        public void Add(TKey key, TValue value)
        {
            _entries[key] = value;
        }

        public bool TryGetFromCache(TKey key, out TValue value)
        {
            return _entries.TryGetValue(key, out value);
        }

        public void Clear()
        {
            _entries.Clear();
        }
    }
}

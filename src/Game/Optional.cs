using System;
using UnityEngine;

namespace SongsOfConquest
{
    /// <summary>A serialized value that may be left unset.</summary>
    [Serializable]
    public struct Optional<T>
    {
        [SerializeField]
        private bool _hasValue;

        [SerializeField]
        private T _value;

        public bool HasValue() => _hasValue;

        /// <summary>The value, or the fallback when unset.</summary>
        public T GetOr(T defaultValue) => _hasValue ? _value : defaultValue;

        /// <summary>The value, or the type's default (null for references) when unset.</summary>
        public T GetOrNull() => _hasValue ? _value : default;
    }
}

using System.Collections.Generic;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI.Blackboard
{
    /// <summary>
    /// A cache that builds each value on first request and keeps it until an invalidation policy
    /// drops it.
    /// </summary>
    public abstract class AbstractDynamicPolicyCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();

        protected AbstractDynamicPolicyCache(List<IInvalidationPolicy<TKey>> keyPolicies, List<IInvalidationPolicy> policies)
        {
            if (keyPolicies != null)
            {
                foreach (var policy in keyPolicies)
                {
                    if (policy == null)
                    {
                        continue;
                    }

                    policy.Invalidate += Invalidate;
                    policy.InvalidateAll += Clear;
                }
            }

            if (policies != null)
            {
                foreach (var policy in policies)
                {
                    if (policy != null)
                    {
                        policy.InvalidateAll += Clear;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the value for a key that is not cached.
        /// </summary>
        protected abstract TValue Create(TKey key);

        /// <summary>
        /// The cached value for the key, built with Create when missing.
        /// </summary>
        public TValue Get(TKey key)
        {
            if (_values.TryGetValue(key, out var value))
            {
                return value;
            }

            value = Create(key);
            _values[key] = value;
            return value;
        }

        public void Clear()
        {
            _values.Clear();
        }

        private void Invalidate(TKey key)
        {
            _values.Remove(key);
        }
    }
}

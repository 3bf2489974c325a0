using System;

namespace Fennelia.Utilities
{
    /// <summary>
    /// Tells a cache when all of its entries are out of date; the cache sets InvalidateAll and
    /// the policy calls it.
    /// </summary>
    public interface IInvalidationPolicy
    {
        Action InvalidateAll { get; set; }
    }

    /// <summary>
    /// Tells a keyed cache when single entries, or all of them, are out of date.
    /// </summary>
    public interface IInvalidationPolicy<TKey>
    {
        Action<TKey> Invalidate { get; set; }
        Action InvalidateAll { get; set; }
    }
}

#nullable enable

namespace SongsOfConquest.Common.Map
{
    /// <summary>
    /// A cache that can rebuild its derived state from values already re-initialized.
    /// </summary>
    public interface IResetableCache
    {
        /// <summary>
        /// This function assumes that the caches have been reset already and re-initialized with the new values.
        /// </summary>
        void Reset();
    }
}

using System;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A loaded asset with a user count that starts at one; when Release brings it to zero the
    /// unload action runs once and the asset is no longer available.
    /// </summary>
    public class RefCountedAsset<T> : IRefCountedAsset<T>
    {
        public RefCountedAsset(T asset, Action unload)
        {
        }
    }
}

using System;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A loaded asset with a user count that starts at one; when Release brings it to zero the
    /// unload action runs once and the asset is no longer available.
    /// </summary>
    public class RefCountedAsset<T> : IRefCountedAsset<T>
    {
        private readonly Action _unload;
        private T _asset;

        public RefCountedAsset(T asset, Action unload)
        {
            _asset = asset;
            _unload = unload;
        }
    }
}

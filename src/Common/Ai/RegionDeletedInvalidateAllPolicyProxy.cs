/*
 * Widens the region-deleted policy's keyed notification into a full invalidation, so a cache using
 * this policy loses all its entries when any region is deleted. It hears nothing until that policy
 * has subscribed in its own Initialize.
 */
using System;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class RegionDeletedInvalidateAllPolicyProxy: IInvalidationPolicy, IDisposable
    {
        public Action InvalidateAll { get; set; }

        [Inject] private RegionDeletedPolicy _regionDeletedPolicy;
        
        [Inject]
        public void Initialize()
        {
            _regionDeletedPolicy.Invalidate += HandleInvalidate;
        }

        /// <summary>
        /// The region id is discarded.
        /// </summary>
        private void HandleInvalidate(int _)
        {
            InvalidateAll?.SafeInvoke();
        }

        public void Dispose()
        {
            _regionDeletedPolicy.Invalidate -= HandleInvalidate;
        }
    }
}

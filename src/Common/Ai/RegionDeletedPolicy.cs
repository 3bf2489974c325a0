/*
 * Raises a keyed invalidation with the region's id when the region manager raises
 * OnRegionPreDelete. It is the source that both region-deleted proxies chain onto.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Regions;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class RegionDeletedPolicy : IInvalidationPolicy<int>, IDisposable
    {
        public Action<int> Invalidate { get; set; }
        public Action InvalidateAll { get; set; }
        
        [Inject] private IRegionManager<AdventureRegionData> _regionManager;
        
        [Inject]
        public void Initialize()
        {
            _regionManager.OnRegionPreDelete += HandleRegionDeleted;
        }

        /// <summary>
        /// Forwards only the region id from the payload.
        /// </summary>
        private void HandleRegionDeleted(OnRegionPreDeletePayload payload)
        {
            Invalidate.SafeInvoke(payload.RegionId);
        }

        public void Dispose()
        {
            _regionManager.OnRegionPreDelete -= HandleRegionDeleted;
        }
    }
}

/*
 * Converts a region-deleted notification into invalidations of (commander, region) pairs, one for
 * each living, non-empty commander recorded in that region's data. It serves caches keyed by
 * commander and region.
 */
using System;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class RegionWithCommanderDeletedPolicyProxy : IInvalidationPolicy<(int, int)>, IDisposable
    {
        public Action<(int, int)> Invalidate { get; set; }
        public Action InvalidateAll { get; set; }

        [Inject] private RegionDeletedPolicy _regionDeletedPolicy;
        [Inject] private IRegionManager<AdventureRegionData> _regionManager;

        [Inject]
        public void Initialize()
        {
            _regionDeletedPolicy.Invalidate += HandleInvalidate;
        }

        private void HandleInvalidate(int regionId)
        {
            // Indexes Data.All by the id from the pre-delete event, so the region must still be
            // present there when the event fires.
            var region = _regionManager.Data.All[regionId];
            // Dead or empty commanders are skipped, and an empty Commanders collection raises
            // nothing.
            var regionCommanders = region.Data.Commanders
                .Where(kvp => kvp.Value.IsAlive && !kvp.Value.GetIsEmpty());
            foreach (var kvp in regionCommanders)
            {
                Invalidate.SafeInvoke((kvp.Value.Id, region.Id));
            }
        }

        public void Dispose()
        {
            _regionDeletedPolicy.Invalidate -= HandleInvalidate;
        }
    }
}

/*
 * Invalidates all cached entries whenever the adventure region manager raises OnRegionsRebuilt.
 * Initialize subscribes once after injection and Dispose unsubscribes.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Regions;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class AllRegionsRebuiltPolicy : IInvalidationPolicy, IDisposable
    {
        public Action InvalidateAll { get; set; }
        
        [Inject] private IRegionManager<AdventureRegionData> _regionManager;
        
        [Inject]
        public void Initialize()
        {
            _regionManager.OnRegionsRebuilt += HandleRegionsRebuilt;
        }

        public void Dispose()
        {
            _regionManager.OnRegionsRebuilt -= HandleRegionsRebuilt;
        }

        /// <summary>
        /// Does not look at which regions changed: any rebuild clears everything.
        /// </summary>
        private void HandleRegionsRebuilt()
        {
            InvalidateAll.SafeInvoke();
        }
    }
}

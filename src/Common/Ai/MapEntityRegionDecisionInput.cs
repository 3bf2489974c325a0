/*
 * Finds, per map entity id, the adventure region the entity lies in by asking the region manager
 * with the entity itself. A missing region is logged as a warning rather than thrown, and Data
 * records whether a region was found alongside the region.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Regions;
using UnityEngine;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class MapEntityRegionDecisionInput :
        AbstractDecisionInputCache<int, MapEntityRegionDecisionInput.Data>
    {
        [Inject] 
        private IRegionManager<AdventureRegionData> _regionManager;

        public MapEntityRegionDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {

        }

        protected override Data Create(int mapEntityId)
        {
            IMapEntity mapEntity = AdventureFacade.MapEntities.Get(mapEntityId);
            bool foundRegion = true;

            IRegion<AdventureRegionData> region = _regionManager.GetRegion(mapEntity, -1);
            // When no region is found, FoundRegion is false and Region is null, so readers must
            // check the flag before using the region.
            if (region == null)
            {
                foundRegion = false;
                UnityEngine.Debug.LogWarning($"Region could not be found for {mapEntity.NameKey} at {mapEntity.Position}. Consideration usage needs looking over.");
            }

            return new Data(foundRegion, region);
        }

        public class Data
        {
            public readonly bool FoundRegion;
            public readonly IRegion<AdventureRegionData> Region;
            public Data(bool foundRegion, IRegion<AdventureRegionData> region)
            {
                FoundRegion = foundRegion;
                Region = region;
            }
        }
    }
}

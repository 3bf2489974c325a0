/*
 * Adds a yes/no overload of the terrain's nearby-region search. It turns a boolean selector into
 * the SelectRegionResult form that the underlying search takes.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Regions;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public static class AiTerrainExtensions
    {
        /// <summary>
        /// Breadth-first search from the start region until maxNumRegions regions are selected.
        /// </summary>
        public static IEnumerable<IRegion<AdventureRegionData>> SelectNearbyRegions(this IAiTerrain terrain,
            IRegion<AdventureRegionData> startingRegion, int lookingTeamId,
            Func<IRegion<AdventureRegionData>, AdventureDecisionInput, bool> selector, int maxNumRegions = 1)
        {
            // A region the selector accepts is selected and expanded. A rejected region is still
            // expanded, so the search passes through it to reach regions beyond.
            return terrain.SelectNearbyRegions(startingRegion, lookingTeamId,
                (region, input) => selector(region, input) ? SelectRegionResult.SelectAndExpand : SelectRegionResult.Expand,
                maxNumRegions);
        }
    }
}

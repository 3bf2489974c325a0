/*
 * Decides whether a commander's trip between two regions is safe and what it costs, using a key of
 * commander id, start region id and end region id. Regions are looked up by id, and the path comes
 * from the nearest-safe-path decision input. The terrain service judges whether that path is
 * dangerous, and the result is inverted into IsSafe.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class RegionPathSafetyDecisionInput : AbstractDecisionInputCache<(int commanderId, int startRegionId, int endRegionId), RegionPathSafetyDecisionInput.Data>
    {
        public class Data
        {
            public bool IsSafe;
            public int Cost;

            public Data(bool isSafe, int cost)
            {
                IsSafe = isSafe;
                Cost = cost;
            }
        }
        
        [Inject] private IRegionManager<AdventureRegionData> _regionManager;
        [Inject] private IAiTerrain _aiTerrain;
        [Inject] private NearestSafeRegionPathDecisionInput _nearestSafeRegionPath;
        
        public RegionPathSafetyDecisionInput([NotNull] List<IInvalidationPolicy<(int commanderId, int startRegionId, int endRegionId)>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies) { }
        
        protected override Data Create((int commanderId, int startRegionId, int endRegionId) key)
        {
            return new Data(
                !IsRegionPathDangerous(AdventureFacade.Commanders.Get(key.commanderId),
                _regionManager.Data.All[key.startRegionId], _regionManager.Data.All[key.endRegionId],
                    out var travelCost), travelCost);
        }
        
        private bool IsRegionPathDangerous(ICommanderState commander, IRegion<AdventureRegionData> start, IRegion<AdventureRegionData> end, out int travelCost)
        {
            var result = false;
            // For the same region no path is searched: the trip counts as safe and the cost is the
            // region's tile count, so a region of 40 tiles gives a cost of 40.
            if (start.Id != end.Id)
            {
                var path = _nearestSafeRegionPath.Get(commander, start, end).Path;
                // When there is no path, the trip counts as dangerous with a cost of int.MaxValue,
                // after a warning that logs both region ids and room ids.
                if (!path.Any())
                {
                    UnityEngine.Debug.LogWarning($"No path between region (Id: {start.Id}, Room: {start.Room.Id}) -> (Id: {end.Id}, Room: {end.Room.Id}) ");
                    result = true;
                    travelCost = int.MaxValue;
                }
                else
                {
                    result = _aiTerrain.IsPathDangerous(commander, path);
                    // The cost is the last path node's TravelCost, which the cast truncates toward
                    // zero.
                    travelCost = (int)path.Last().TravelCost;
                }
            }
            else
            {
                travelCost = start.Tiles.Length;
            }

            return result;
        }
    }
}

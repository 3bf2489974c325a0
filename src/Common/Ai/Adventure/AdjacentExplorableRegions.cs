/*
 * Collects, for one commander and starting region, the nearby regions worth exploring, by a
 * layered breadth-first flood fill over region neighbours and team portals. Create drives the fill
 * with three queues: the current layer, the next layer, and a side queue for regions reached
 * through guarded pockets, which are handled before the fill moves a layer deeper. Select
 * classifies each dequeued region, deciding whether it is kept in the result and whether its
 * neighbours are followed. Once some selected non-door region can be reached without closed gates,
 * a one-way latch narrows expansion and stops the fill after layer 3.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.MapGenerator;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    /// <summary>
    /// Cache entries are keyed by (commanderId, regionId), so each commander gets its own result
    /// per starting region.
    /// </summary>
    public class AdjacentExplorableRegions : AbstractDecisionInputCache<(int commanderId, int regionId), AdjacentExplorableRegions.Data>
    {
        public class Data
        {
            /// <summary>
            /// Holds the list built by Create, in the order regions were selected.
            /// </summary>
            public IEnumerable<IRegion<AdventureRegionData>> AdjacentRegions { get; }
            
            public Data(IEnumerable<IRegion<AdventureRegionData>> adjacentRegions)
            {
                AdjacentRegions = adjacentRegions;
            }
        }
        
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private IRegionManager<AdventureRegionData> _regionManager;
        [Inject] private IAiTerrain _aiTerrain;
        [Inject] private AdventureDecisionInput _decisionInput;
        
        
        public AdjacentExplorableRegions(List<IInvalidationPolicy<(int, int)>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        /// <summary>
        /// Builds the Data for one key. The start region is looked up by index, so the regionId
        /// must be valid for _regionManager.Data.All.
        /// </summary>
        protected override Data Create((int commanderId, int regionId) key)
        {
            var startRegion = _regionManager.Data.All[key.regionId];
            var commander = _adventureFacade.Commanders.Get(key.commanderId);
            var result = new List<IRegion<AdventureRegionData>>();
            var visited = new HashSet<int>();
            /* Queue: Used to find more regions adjacent regions to expand to. Will be fully consumed until it is empty in each pass */
            var bfsQueueCurrentLayer = new Queue<IRegion<AdventureRegionData>>();
            /* Queue: Used to find more regions adjacent regions to expand to. Will be partially fully consumed in each pass */ 
            var bfsQueueNextLayer = new Queue<IRegion<AdventureRegionData>>();
            /* Queue: Used to find more regions adjacent to guarded ones to expand to. Will be partially fully consumed in each pass */
            var exploreRegionQueue = new Queue<IRegion<AdventureRegionData>>();

            bfsQueueCurrentLayer.Enqueue(startRegion);
            var currentBfsLayer = 0;
            var isExhaustOpen = false;
            while (true)
            {
                // Neighbours can be queued more than once, since visited is only updated on
                // dequeue; the visited.Add check below drops the repeats.
                if (bfsQueueCurrentLayer.TryDequeue(out var region))
                {
                    if(!visited.Add(region.Id))
                        continue;

                    var result_ = Select(commander, startRegion, region);
                    if(result_ == SelectRegionResult.StopExpand)
                        continue;

                    if(result_ is SelectRegionResult.SelectAndExpand or SelectRegionResult.SelectAndStopExpand)
                        result.Add(region);

                    var selectAndStopExpand = result_ == SelectRegionResult.SelectAndStopExpand;
                    // Narrowed mode applies only after layer 0 and once the latch is set; regions
                    // classed as plain Expand still spread normally.
                    var isExploring = currentBfsLayer > 0 && isExhaustOpen && result_ != SelectRegionResult.Expand;

                    // While narrowed, a selected leaf region adds nothing further, not even
                    // guarded neighbours.
                    if(selectAndStopExpand && isExploring)
                        continue;
                    
                    foreach(var neighbour in region.Neighbours)
                    {
                        if(visited.Contains(neighbour.Id))
                            continue;

                        // Guard handling is skipped in narrowed mode, so guarded neighbours then
                        // go to the next layer like any other neighbour, unless this region is a
                        // selected leaf.
                        if(!isExploring)
                        {
                            // A region guarding a pocket sends its pocket neighbours to the side
                            // queue instead of the next layer.
                            if(_aiTerrain.IsGuardingPocket(region) && _aiTerrain.IsPocket(neighbour))
                            {
                                exploreRegionQueue.Enqueue(neighbour);
                                continue;
                            }
                            // Neighbours that guard a pocket or guard only value are also sent
                            // aside, unless they are reached from a door region.
                            if (!region.IsDoorRegion 
                                && (_aiTerrain.IsGuardingPocket(neighbour) || _aiTerrain.IsGuardingOnlyValue(neighbour)))
                            {
                                exploreRegionQueue.Enqueue(neighbour);
                                continue;
                            }
                        }

                        if (!selectAndStopExpand)
                        {
                            bfsQueueNextLayer.Enqueue(neighbour);
                        }
                    }

                    // Selected leaf regions do not follow portals either.
                    if(selectAndStopExpand)
                        continue;

                    /* Portals always on team -> Assigned to the main teams commander. Still, oppositions neighbours can encounter enemy portals. */
                    foreach (var neighbourRegionFromPortal in _aiTerrain.GetNeighbourRegionFromPortals(region, commander.TeamId))
                    {
                        // Portal lookups can yield null entries, which are skipped.
                        if(neighbourRegionFromPortal == null || visited.Contains(neighbourRegionFromPortal.Id))
                            continue;
                        
                        bfsQueueNextLayer.Enqueue(neighbourRegionFromPortal);
                    }
                }
                else
                {
                    if (exploreRegionQueue.Count > 0)
                    {
                        // The side queue is drained as part of the same layer: the empty current
                        // queue is swapped in as the new side queue, and currentBfsLayer is not
                        // advanced.
                        var swap = exploreRegionQueue;
                        exploreRegionQueue = bfsQueueCurrentLayer;
                        bfsQueueCurrentLayer = swap;
                    }
                    else
                    {
                        // Both the side queue and the next layer are empty, so the whole reachable
                        // area has been covered.
                        if (bfsQueueNextLayer.Count == 0)
                            break;
                        
                        /* Stop exploring after some iterations without a valid result and if we can reach a non door region.
                         dont even need to flood fill for that. */
                        if (!isExhaustOpen && result.Any())
                        {
                            foreach (var selectedRegion in result)
                            {
                                // The latch sets on the first selected non-door region with no
                                // closed gate on the path from the start region.
                                if (!selectedRegion.IsDoorRegion && !NeedDetourToReach(commander, startRegion, selectedRegion))
                                {
                                    /* Latch so it occures at most once per call. */
                                    isExhaustOpen = true;
                                    break;
                                }
                            }
                        }

                        // Worked example: with the latch set after layer 1, layers 2 and 3 still
                        // run, and the fill stops when currentBfsLayer reaches 3 at a layer
                        // boundary.
                        if (isExhaustOpen && currentBfsLayer > 2)
                            break; 
                        
                        /* Regular BFS Layer expansion without exploring */
                        var swap = bfsQueueNextLayer;
                        // The emptied current queue is reused as the next-layer queue.
                        bfsQueueNextLayer = bfsQueueCurrentLayer;
                        bfsQueueCurrentLayer = swap;
                        currentBfsLayer++;
                    }
                }
            }

            bfsQueueCurrentLayer.Clear();
            bfsQueueNextLayer.Clear();
            return new Data(result);
        }

        /// <summary>
        /// Checks for closed gates on the path to the first tile of the target region, so that
        /// region must have at least one tile.
        /// </summary>
        private bool NeedDetourToReach(ICommanderState commander, IRegion<AdventureRegionData> from, IRegion<AdventureRegionData> to)
        {
            return _decisionInput.Terrain.HasClosedGatesInPath(commander, from, to, to.Tiles.First());
        }

        /// <summary>
        /// Returns StopExpand for disposed regions, for impassable or dangerous doors, and for
        /// unsafe regions other than the start region. Relevant regions are selected, and only the
        /// start region or a door region keeps expanding.
        /// </summary>
        private SelectRegionResult Select(ICommanderState commander, IRegion<AdventureRegionData> startRegion, IRegion<AdventureRegionData> region)
        {
            if (region.IsDisposed)
            {
                UnityEngine.Debug.LogError($"Tried to floodfill through a disposed region with ID: {region.Id}.");
                return SelectRegionResult.StopExpand;
            }
            
            if (region.IsDoorRegion)
            {
                /* If this region is a door we need to verifiy its door is passable or not. */ 
                var door = region.Door;
                // A door that is not the region's main door is treated as closed, after logging an
                // error.
                if (!_adventureFacade.IsMainRegionDoor(door, region))
                {
                    UnityEngine.Debug.LogError($"Could not determine what door makes the region a region door. Assuming it will not be able to pass through");
                    return SelectRegionResult.StopExpand;
                }

                if (!_adventureFacade.IsPassable(door, commander.TeamId))
                {
                    return SelectRegionResult.StopExpand;
                }

                if(_aiTerrain.IsDoorDangerous(commander, door))
                {
                    return SelectRegionResult.StopExpand;
                }
            }

            if (IsRelevantForExploration(_decisionInput, commander, region))
            {
                // The start region and door regions act as passages, so they are selected and
                // their neighbours are still followed. Other relevant regions are selected as
                // leaves.
                if (region.Id == startRegion.Id || region.IsDoorRegion)
                {
                    return SelectRegionResult.SelectAndExpand;
                }

                return SelectRegionResult.SelectAndStopExpand;
            }

            // Only the largest roaming threat in the region decides whether the fill continues
            // past it.
            var threat = _decisionInput.RegionRoamingThreat.Get(commander, region).LargestThreat;
            /* Only explore "from" self; Otherwise halt floodfill. */
            if (!threat.IsSafePlayerOpponent() && region.Id != startRegion.Id)
            {
                return SelectRegionResult.StopExpand;
            }

            return SelectRegionResult.Expand;
        }

        /// <summary>
        /// Returns the input's IsRegionSafeAndRelevantForExploration answer unchanged.
        /// </summary>
        private bool IsRelevantForExploration(AdventureDecisionInput input, ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            if (!input.IsRegionSafeAndRelevantForExploration(commander, region))
            {
                return false;
            }

            return true;
        }
    }
}

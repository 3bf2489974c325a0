using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.KeyModels.Region;

namespace SongsOfConquest.Regions {
    /// <summary>
    /// General class being responsible for rebuilding, updating and managing the map with its regions.
    /// </summary>
    /// <typeparam name="T">The type of data the regions shall hold.</typeparam>
    public class RegionManager<T> : IRegionManager<T> where T : new() {
        /// <summary>
        /// Region settings being exposed by the provider.
        /// </summary>
        [Serializable]
        public class Settings {
            public int BaseRegionTileSize;
            public int RegionTileSize;
            public int RegionMaxSize;
            public int RegionMaxSizeToMerge;

            public bool CanIgnoreMergeRestrictions;
            public int IgnoreMergeRestrictionsMaxSize;
            public int IgnoreMergeRestrictionsMaxNeighbours;
        }

        /// <summary>
        /// Internal bookkeeping record whilst merging regions.
        /// </summary>
        private class MergeRecord {
            public readonly IRegion<T> Region;
            public readonly bool        CanBeMerged;

            public Vector2Int Min;
            public Vector2Int Max;

            public List<Vector2Int> Tiles;
            public bool             IsMerged;

            public MergeRecord(IRegion<T> region, bool canBeMerged, Vector2Int min, Vector2Int max, List<Vector2Int> tiles) {
                this.Region = region;

                this.CanBeMerged = canBeMerged;

                this.Min = min;
                this.Max = max;

                this.Tiles   = tiles;
                this.IsMerged = false;
            }
        }

        /// <summary>
        /// Internal scoring used whilst merging regions.
        /// </summary>
        private class MergeRecordScore {
            public MergeRecord MergeRegion;
            public uint        Score;

            public MergeRecordScore(MergeRecord mergeRegion, uint score) {
                this.MergeRegion = mergeRegion;
                this.Score       = score;
            }
        }
        
        
        private Settings _settings;

        private ICommonAdventureFacade _adventureFacade;
        private IRegionMapCache        _mapCache;

        private readonly IRegionDataFiller<T> _dataFiller;

        private readonly IRegionNeighborLookup _neighborLookup;

        // State
        private IRegionSystemData<T> _regionData;

        private Vector2Int _worldSize;
        private int        _highestRoomIdCounter;

        public Action OnRegionsRebuilt { get; set; }

        public IRegionSystemData<T> Data => _regionData;

        /// <summary>
        /// Instantiates a new <see cref="RegionManager{T}"/> object.
        /// </summary>
        /// <param name="adventureFacade">A facade granting read access to the game's machine data.</param>
        /// <param name="settings">Other settings to be considered when rebuilding.</param>
        /// <param name="mapCache">A cache to be used for checking map data.</param>
        /// <param name="dataFiller">The object to be used when filling regions with data.</param>
        /// <param name="neighborLookup">Lookup of a tile's neighbouring tiles.</param>
        public RegionManager(ICommonAdventureFacade adventureFacade, Settings settings, 
                            IRegionMapCache mapCache, IRegionDataFiller<T> dataFiller, IRegionNeighborLookup neighborLookup) {
            _adventureFacade = adventureFacade;

            _settings     = settings;
            _mapCache     = mapCache;
            _dataFiller   = dataFiller;
            _neighborLookup = neighborLookup;

            _regionData = new RegionSystemData<T>();
        }
        
        public Action<OnRegionPreDeletePayload> OnRegionPreDelete { get; set; }


        /// <summary>
        /// Completely rebuilds the entire map of regions.
        /// </summary>
        /// <param name="worldSize">The size of the world.</param>
        public void Rebuild(Vector2Int worldSize) {
            _worldSize = worldSize;

            // Clear current map/model regions.
            {
                foreach (IRegion<T> region in _regionData.All.Values) {
                    OnRegionPreDelete?.SafeInvoke(new OnRegionPreDeletePayload{ RegionId = region.Id });
                    region.IsDisposed = true;
                }

                _regionData.Clear();
            }

            // Reset base regions.
            _regionData.CreateBaseRegions(_worldSize, _settings.BaseRegionTileSize);

            // Determine all regions.
            {
                // One slot per world tile, all Unassigned at first; CreateRegion only grows into
                // Unassigned tiles, so regions created earlier in this method win their tiles.
                List<int> assignedPositions = new List<int>(_worldSize.x * _worldSize.y);
                for (int i = 0; i < _worldSize.x * _worldSize.y; i++) {
                    assignedPositions.Add((int) RegionId.Unassigned);
                }

                // Determine regions which puts dependencies into place.
                int oldTileSize = _settings.RegionTileSize;
                int oldMaxSize = _settings.RegionMaxSize;
                int oldMergeSize = _settings.RegionMaxSizeToMerge;
                bool oldMergeRestrictions = _settings.CanIgnoreMergeRestrictions;
                {
                    // Seeding pass: door-room regions are capped at 16 tiles per side while the
                    // stored size and merge limits stay as they are, and merge restrictions are
                    // turned off until the last pass.
                    _settings.RegionTileSize                = 16;
                    _settings.RegionMaxSize                 = oldMaxSize;
                    _settings.RegionMaxSizeToMerge          = oldMergeSize;
                    _settings.CanIgnoreMergeRestrictions    = false;
                }

                // Generate regions from all room positions
                List<int> doorRegionIds = new List<int>();
                // Only spawn points that are not door positions start a region here; door tiles
                // are left to be picked up later by the base-region sweep.
                foreach (Vector2Int position in _dataFiller.GetRegionSpawnPoints()) {
                    _mapCache.IsRegionDoorPosition(position, out DoorType spawnDoorType);
                    if (spawnDoorType == DoorType.None) {
                        IRegion<T> newRegion = CreateRegion(position, assignedPositions);
                        if (newRegion != null) {
                            doorRegionIds.Add(newRegion.Id);
                        }
                    }
                }

                // Generate regions from all base regions
                List<int> baseRegionIds = new List<int>();
                // Base regions are swept only after the spawn-point regions exist, so the sweep
                // fills whatever tiles those regions did not claim.
                foreach (BaseRegion<T> baseRegion in _regionData.BaseRegions) {
                    foreach (IRegion<T> newRegion in CreateRegions(baseRegion, assignedPositions)) {
                        baseRegionIds.Add(newRegion.Id);
                    }
                }
                
                // Edges need to be determined to make it possible to determine the rooms DFS is to be performed on
                RecalculateAllEdges();
                
                // Create rooms
                RecalculateAllRooms();
                
                List<int> smallRoomRegionIds = new List<int>();
                List<int> largeRoomRegionIds = new List<int>();
                {
                    HashSet<int> processedRegions = new HashSet<int>();
                    // A BFS over EdgeNeighbours from each door region adds up the tile count of
                    // everything reachable without crossing processed regions. processedRegions is
                    // shared across door regions, so a region counted for one door room is never
                    // counted again for a later one.
                    foreach (int regionId in doorRegionIds) {
                        if (!processedRegions.Contains(regionId) && _regionData.All.TryGetValue(regionId, out IRegion<T> region)) {

                            List<int> neighbourIds = new List<int>(); 
                            int counter = 0;
                            
                            // Go through and assign all neighbours and neighbours' neighbours to this room
                            Queue<IRegion<T>> queue = new Queue<IRegion<T>>();
                            queue.Enqueue(region);
                            while (queue.Count > 0) {
                                IRegion<T> current = queue.Dequeue();
                                
                                if (!processedRegions.Contains(current.Id)) {
                                    // Mark as processed
                                    processedRegions.Add(current.Id);

                                    // Only add non-door regions (door regions already represent rooms)
                                    if (!ReferenceEquals(current, region) && doorRegionIds.Contains(current.Id) && !neighbourIds.Contains(current.Id)) {
                                        neighbourIds.Add(current.Id);
                                    }

                                    // Add to counter to determine how many tiles the entire room consists of (might suffer unnecessarily from tile regions at a later step while regions are merging)
                                    counter += current.Tiles.Length;
                                    
                                    // Add neighbours to queue
                                    foreach (IRegion<T> neighbour in current.EdgeNeighbours) {
                                        if (!processedRegions.Contains(neighbour.Id)) {
                                            queue.Enqueue(neighbour);
                                        }
                                    }
                                }
                            }

                            // Compare number of tiles with maximum number of tiles a door room can occupy (if low, we prefer another merging strategy which allow combining small door rooms).
                            if (counter > 400) {
                                if (!largeRoomRegionIds.Contains(regionId)) { 
                                    largeRoomRegionIds.Add(region.Id);
                                }
                                foreach (int neighId in neighbourIds) {
                                    if (!largeRoomRegionIds.Contains(neighId)) {
                                        largeRoomRegionIds.Add(neighId);
                                    }
                                }
                            }
                            else {
                                // Add all neighbours to the small rooms collection
                                if (!smallRoomRegionIds.Contains(regionId)) { 
                                    smallRoomRegionIds.Add(region.Id);
                                }
                                foreach (int neighId in neighbourIds) {
                                    if (!smallRoomRegionIds.Contains(neighId)) {
                                        smallRoomRegionIds.Add(neighId);
                                    }
                                }
                            }
                        }
                    }
                }
                
                // Create regions fro all neighbours belonging to relatively small door rooms (first retry)
                {
                    List<Vector2Int> neighbourPositions = new List<Vector2Int>();
                    
                    const int FIRST_RETRY_ATTEMPTS = 2;
                    
                    // Settings for first regeneration attempt
                    _settings.RegionTileSize = 36;
                    _settings.RegionMaxSize = 400;
                    _settings.RegionMaxSizeToMerge = 128;
                    _settings.CanIgnoreMergeRestrictions = false;
                    for (int i = 0; i < FIRST_RETRY_ATTEMPTS; i++) {
                        neighbourPositions.Clear();
                        
                        // Gather neighbour positions
                        foreach (int regionId in smallRoomRegionIds) {
                            if (_regionData.All.TryGetValue(regionId, out IRegion<T> region)) {
                                foreach (IRegion<T> neighborRegion in region.EdgeNeighbours) {
                                    if (!doorRegionIds.Contains(neighborRegion.Id)) {
                                        // Tiles[0] is enough to identify a region, because
                                        // RebuildAtPositions looks the region up from any of its
                                        // tiles.
                                        neighbourPositions.Add(neighborRegion.Tiles[0]);
                                    }
                                }
                            }
                        }
                        
                        // Rebuild regions from the positions
                        if (neighbourPositions.Any()) { 
                            RebuildAtPositions(neighbourPositions);
                        }
                    }
                    
                    // Settings for second regeneration attempt
                    _settings.RegionTileSize = 36;
                    _settings.RegionMaxSize = 360;
                    _settings.RegionMaxSizeToMerge = 96;
                    _settings.CanIgnoreMergeRestrictions = false;
                    neighbourPositions.Clear();

                    // Gather neighbour positions
                    foreach (int regionId in largeRoomRegionIds) {
                        if (_regionData.All.TryGetValue(regionId, out IRegion<T> region)) {
                            foreach (IRegion<T> neighborRegion in region.EdgeNeighbours) {
                                if (!doorRegionIds.Contains(neighborRegion.Id)) {
                                    neighbourPositions.Add(neighborRegion.Tiles[0]);
                                }
                            }
                        }
                    }
                    
                    // Rebuild regions from the positions
                    RebuildAtPositions(neighbourPositions);
                }
                
                // Create regions from all base regions (second retry)
                {
                    // Base-region regions are rebuilt at their default tile size and max size, but
                    // merging is capped at 96 instead of the configured value.
                    _settings.RegionTileSize               = oldTileSize;
                    _settings.RegionMaxSize                = oldMaxSize;
                    _settings.RegionMaxSizeToMerge         = 96;
                    _settings.CanIgnoreMergeRestrictions   = false;
                    
                    // Collect base region positions
                    List<Vector2Int> positions = new List<Vector2Int>();
                    foreach (int id in baseRegionIds) {
                        // Regions already disposed by an earlier rebuild are skipped. The IDs may
                        // still be in All if a new region took over the same ID, so the IsDisposed
                        // check does not exclude those.
                        if (_regionData.All.TryGetValue(id, out IRegion<T> region) && !region.IsDisposed && !region.IsDoorRegion) {
                            positions.Add(region.Tiles[0]);
                        }
                    }
                    
                    // Rebuild regions from the positions
                    RebuildAtPositions(positions);
                }
                
                // Determine regions adjacent to door regions
                {
                    // Final pass around door regions: CanIgnoreMergeRestrictions is on, so small
                    // regions next to doors can merge past the size and extent limits, as long as
                    // CanIgnoreMergeRestrictions(region, record) agrees.
                    _settings.RegionTileSize               = 36;
                    _settings.RegionMaxSize                = 400;
                    _settings.RegionMaxSizeToMerge         = oldMergeSize;
                    _settings.CanIgnoreMergeRestrictions   = true;

                    List<Vector2Int> neighborPositions = new List<Vector2Int>();
                    foreach (int regionId in doorRegionIds) {
                        if (_regionData.All.TryGetValue(regionId, out IRegion<T> region)) {
                            foreach (IRegion<T> neighborRegion in region.EdgeNeighbours) {
                                if (!doorRegionIds.Contains(neighborRegion.Id)) {
                                    neighborPositions.Add(neighborRegion.Tiles[0]);
                                }
                            }
                        }
                    }
                    
                    // Rebuild regions from the positions
                    RebuildAtPositions(neighborPositions);
                }
                
                // Reset max values to game defaults.
                {
                    // The caller's settings are always restored, because the passes above change
                    // the shared Settings instance in place.
                    _settings.RegionTileSize = oldTileSize;
                    _settings.RegionMaxSize = oldMaxSize;
                    _settings.RegionMaxSizeToMerge = oldMergeSize;
                    _settings.CanIgnoreMergeRestrictions = oldMergeRestrictions;
                }
            }
            
            OnRegionsRebuilt.SafeInvoke();
        }
        
        /// <summary>
        /// Rebuilds the map at the given positions.
        /// </summary>
        public void RebuildAtPositions(IEnumerable<Vector2Int> positions) {
            // Gather affected regions
            List<BaseRegion<T>> affectedBaseRegions = new List<BaseRegion<T>>();
            List<IRegion<T>> regionsToRebuild = new List<IRegion<T>>();
            {
                foreach (Vector2Int position in positions) {
                    IRegion<T> region = _regionData.GetRegion(position);
                    // A position with no region is an uncovered tile. Its base region, and those
                    // of the tiles around it, are searched again so that the new tiles can join a
                    // region.
                    if (region == null) {
                        BaseRegion<T> baseRegion = _regionData.GetBaseRegion(position);
                        if (baseRegion != null) {
                            affectedBaseRegions.Add(baseRegion);

                            // Make sure nearby base regions are affected
                            IEnumerable<Vector2Int> neighbors = _neighborLookup.GetNeighbors(position, true);
                            foreach (Vector2Int neighbor in neighbors) {
                                BaseRegion<T> neighborBase = _regionData.GetBaseRegion(neighbor);
                                if (neighborBase != null && !ReferenceEquals(neighborBase, baseRegion)) {
                                    affectedBaseRegions.Add(neighborBase);
                                }
                            }
                        }
                    }
                    else {
                        regionsToRebuild.Add(region);
                    }
                }

                regionsToRebuild    = regionsToRebuild.Distinct().ToList();
                affectedBaseRegions = affectedBaseRegions.Distinct().ToList();
            }

            // Get adjacent regions to rebuild
            List<IRegion<T>> adjacentRegions = new List<IRegion<T>>();
            {
                foreach (IRegion<T> regionToRebuild in regionsToRebuild) {
                    // Neighbours of rebuilt regions are recreated as well, because their tiles or
                    // edges may change when the regions beside them change.
                    adjacentRegions.AddRange(regionToRebuild.Neighbours);
                }

                // Add regions from affected base regions
                foreach (BaseRegion<T> baseRegion in affectedBaseRegions) {
                    adjacentRegions.AddRange(baseRegion.Regions);
                }

                adjacentRegions = adjacentRegions
                                  .Where(x => !regionsToRebuild.Contains(x))
                                  .Distinct()
                                  .ToList();
            }
            
            // Collect the base regions we need to invalidate
            List<BaseRegion<T>> allAffectedBaseRegions = new List<BaseRegion<T>>();
            {
                allAffectedBaseRegions.AddRange(affectedBaseRegions);
                foreach (IRegion<T> regionToRebuild in regionsToRebuild) {
                    allAffectedBaseRegions.AddRange(regionToRebuild.BaseRegions);
                }
                foreach (IRegion<T> adjacentRegion in adjacentRegions) {
                    allAffectedBaseRegions.AddRange(adjacentRegion.BaseRegions);
                }
                
                allAffectedBaseRegions = allAffectedBaseRegions.Distinct().ToList();
            }

            // Determine what positions need to be reassigned, and which regions needs to be rebuilt
            List<int> assignedPositions = new List<int>(_worldSize.x * _worldSize.y);
            Dictionary<int, MergeRecord> mergeRecords;
            {
                for (int i = 0; i < _worldSize.x * _worldSize.y; i++) {
                    assignedPositions.Add((int) RegionId.Unassigned);
                }

                // Every current region gets a MergeRecord and writes its ID into
                // assignedPositions. The map starts as a full snapshot, and merges only rewrite
                // parts of it.
                IEnumerable<IRegion<T>> allRegions = _regionData.GetAllRegions();
                
                mergeRecords = new Dictionary<int, MergeRecord>(allRegions.Count());
                foreach (IRegion<T> region in allRegions) {
                    
                    // Only regions being rebuilt are merge candidates. A door region whose first
                    // tile is still a door position is never merged, so it keeps its identity.
                    bool canBeMerged = regionsToRebuild.Contains(region);
                    if (region.IsDoorRegion) {
                        if (_mapCache.IsRegionDoorPosition(region.Tiles[0], out DoorType _)) {
                            canBeMerged = false;
                        }
                    }
                    
                    mergeRecords.Add(region.Id, new MergeRecord(region, canBeMerged, region.Min, region.Max, region.Tiles.ToList()));
                    foreach (Vector2Int position in region.Tiles) {
                        int index = PositionToIndex(position);
                        assignedPositions[index] = region.Id;
                    }
                }
            }

            // Remove affected regions and all data
            List<RegionRoomInfo> affectedRooms = new List<RegionRoomInfo>();
            List<IRegion<T>> regionsToRecreate = new List<IRegion<T>>();
            regionsToRecreate.AddRange(regionsToRebuild);
            regionsToRecreate.AddRange(adjacentRegions);

            foreach (IRegion<T> regionToRemove in regionsToRecreate) {
                bool regionToRebuild = regionsToRebuild.Contains(regionToRemove);
                bool adjacentRegion = adjacentRegions.Contains(regionToRemove);

                if (regionToRebuild || adjacentRegion) {
                    // Only consider merging if region is to be rebuild at the moment
                    if (regionToRebuild && TryGetRegionToMergeWith(regionToRemove, mergeRecords, out IRegion<T> mergeRegion, out List<IRegion<T>> additionalMergeRegions)) {
                        List<IRegion<T>> regions = new List<IRegion<T>>{regionToRemove};
                        if (additionalMergeRegions != null) {
                            regions.AddRange(additionalMergeRegions);
                        }

                        MergeRecord mergeRecord = mergeRecords[mergeRegion.Id];
                        foreach (IRegion<T> region in regions) {
                            regionsToRebuild.Remove(region);
                            
                            MergeRecord regionMergeRecord = mergeRecords[region.Id];
                            mergeRecord.Min = new Vector2Int(Mathf.Min(mergeRecord.Min.x, regionMergeRecord.Min.x), Mathf.Min(mergeRecord.Min.y, regionMergeRecord.Min.y));
                            mergeRecord.Max = new Vector2Int(Mathf.Max(mergeRecord.Max.x, regionMergeRecord.Max.x), Mathf.Max(mergeRecord.Max.y, regionMergeRecord.Max.y));
                            mergeRecord.Tiles.AddRange(regionMergeRecord.Tiles);
                            
                            foreach (Vector2Int position in regionMergeRecord.Tiles) {
                                int positionIndex = PositionToIndex(position);
                                assignedPositions[positionIndex] = mergeRegion.Id;
                            }
                            mergeRecords[region.Id].IsMerged = true;
                        }
                    }
                    else {
                        foreach (Vector2Int position in regionToRemove.Tiles) {
                            int index = PositionToIndex(position);
                            assignedPositions[index] = regionToRemove.Id;
                        }
                    }
                }
            }
            
            // All old regions are deleted before any are recreated. RecreateRegion needs
            // CalculateNextRegionId to hand back the same ID, which is only possible once that ID
            // is free.
            foreach (IRegion<T> regionToRemove in regionsToRecreate) {
                OnRegionPreDelete?.SafeInvoke(new OnRegionPreDeletePayload{ RegionId = regionToRemove.Id });
                regionToRemove.IsDisposed = true;
                if (!affectedRooms.Contains(regionToRemove.Room)) {
                    affectedRooms.Add(regionToRemove.Room);
                }
                foreach (BaseRegion<T> baseRegion in regionToRemove.BaseRegions) {
                    baseRegion.Regions.Remove(regionToRemove);
                }
                _regionData.Delete(regionToRemove);
            }

            // Determine affected positions after merging to find new regions 
            List<IRegion<T>> reassignedRegions = new List<IRegion<T>>();
            List<Vector2Int> remainingPositions = new List<Vector2Int>(_worldSize.x * _worldSize.y);
            {
                // Define smallest regions first to face less problems while generating regions
                regionsToRebuild.Sort((a,b) => a.Tiles.Length.CompareTo(b.Tiles.Length));
                foreach (IRegion<T> regionToRebuild in regionsToRebuild) {
                    Vector2Int? startPosition = null;
                    foreach (Vector2Int position in regionToRebuild.Tiles) {
                        int index = PositionToIndex(position);
                        if (assignedPositions[index] == regionToRebuild.Id && _mapCache.IsValidStartPosition(position)) {
                            startPosition = position;
                            break;
                        }
                    }

                    if (startPosition != null) {
                        HashSet<Vector2Int> tilesToAssign = new HashSet<Vector2Int>();
                        Vector2Int min = new Vector2Int(int.MaxValue, int.MaxValue);
                        Vector2Int max = new Vector2Int(int.MinValue, int.MinValue);

                        List<Vector2Int> emptyPositions = new List<Vector2Int>();
                        // Tiles of the merged record that are no longer connected to the start are
                        // set to Unassigned and gathered in remainingPositions, so they can seed
                        // new regions later.
                        FloodFillExistingRegion((Vector2Int)startPosition, tilesToAssign, assignedPositions, regionToRebuild.Id, ref min, ref max, ref emptyPositions);

                        List<Vector2Int> missingPositions = new List<Vector2Int>(mergeRecords[regionToRebuild.Id].Tiles.Count);
                        foreach (Vector2Int position in mergeRecords[regionToRebuild.Id].Tiles) {
                            if (!tilesToAssign.Contains(position)) {
                                missingPositions.Add(position);
                            }
                        }
                        foreach (Vector2Int position in missingPositions) {
                            int index = PositionToIndex(position);
                            assignedPositions[index] = (int) RegionId.Unassigned;
                        }
                        remainingPositions.AddRange(missingPositions);
                    }
                }
            }

            mergeRecords.Clear();
            // Create new regions from the regions which are to be rebuilt
            {
                // Affected regions and tiles might have been removed
                foreach (IRegion<T> oldRegion in regionsToRebuild) {
                    // oldRegion.Tiles still holds the tiles from before the merge, but
                    // RecreateRegion picks its start from any tile carrying the ID and then
                    // flood-fills through the merged tiles.
                    IRegion<T> newRegion = RecreateRegion(oldRegion.Id, oldRegion.Tiles, assignedPositions);
                    if (newRegion != null) {
                        reassignedRegions.Add(newRegion);
                    }
                }
            }
            
            // Recreate regions that was not modified
            foreach (IRegion<T> adjacentRegion in adjacentRegions) {
                IRegion<T> newRegion = RecreateRegion(adjacentRegion.Id, adjacentRegion.Tiles, assignedPositions);
                // Adjacent regions are only expected to stay the same or grow. A shrink is logged
                // and the region is left out of edge and room updates.
                if (newRegion == null || newRegion.Tiles.Length < adjacentRegion.Tiles.Length) {
                    UnityEngine.Debug.LogError($"Could not update region (Id: {adjacentRegion.Id}), or updated region has fewer tiles than before");
                }
                else {
                    reassignedRegions.Add(newRegion);
                }
            }

            // Create new regions in affected base regions
            foreach (BaseRegion<T> baseRegion in affectedBaseRegions) {
                IEnumerable<IRegion<T>> newRegions = CreateRegions(baseRegion, assignedPositions);
                if (newRegions.Any()) {
                    reassignedRegions.AddRange(newRegions);
                }
            }

            // Create new regions in collected tile selection
            foreach (Vector2Int remainingPosition in remainingPositions) {
                IRegion<T> newRegion = CreateRegion(remainingPosition, assignedPositions);
                if (newRegion != null) {
                    reassignedRegions.Add(newRegion);
                }
            }
           
            // Calculating edges needed to calculate neighbours
            RecalculateEdges(reassignedRegions);

            // Fix other rooms we might have divided between themselves creating a new room
            {
                // Remove the rooms that no longer has any regions
                affectedRooms.RemoveAll(x => x.NumberOfRegions <= 0);
                // Sort descending
                affectedRooms.Sort((a, b) => b.NumberOfRegions.CompareTo(a.NumberOfRegions));

                foreach (RegionRoomInfo roomInfo in affectedRooms) {
                    // The new region found for the room is used as a seed, and ReevaluateRoom
                    // claims everything still connected to it.
                    ReevaluateRoom(_regionData.All.Values.FirstOrDefault(x => x.Room.Id == roomInfo.Id), roomInfo);
                }
            }

            // Find all regions with no room connection
            {
                var allNewOrphanRegions = new List<IRegion<T>>();
                // Regions with no room after the room updates get fresh IDs counted up from
                // _highestRoomIdCounter. The recheck inside the loop skips orphans that an earlier
                // ReevaluateRoom already claimed.
                allAffectedBaseRegions.ForEach(baseRegion =>
                    allNewOrphanRegions.AddRange(baseRegion.Regions.Where(region => region.Room.Id == (int)RoomId.Unassigned)));
                
                foreach (IRegion<T> orphanRegion in allNewOrphanRegions) {
                    if (orphanRegion.Room.Id == (int)RoomId.Unassigned) {
                        var newRoomInfo = new RegionRoomInfo { Id = _highestRoomIdCounter, NumberOfRegions = 0 };
                        ReevaluateRoom(orphanRegion, newRoomInfo);
                        _highestRoomIdCounter++;
                    }
                }
            }
        }
        
        /// <summary>
        /// Finds all tiles that is connected to the roomRegion and assigns them to currentRoom.
        /// </summary>
        private void ReevaluateRoom(IRegion<T> roomRegion, RegionRoomInfo currentRoom) {
            // If no region is available, do nothing
            if (roomRegion == null) {
                return;
            }
            
            // Flood fill to figure out what regions that is still connected to the roomRegion
            Queue<IRegion<T>> queue = new Queue<IRegion<T>>();
            queue.Enqueue(roomRegion);

            HashSet<IRegion<T>> availableRegions = new HashSet<IRegion<T>>();
            
            // Go through and mark everything not removed (i.e. no longer available) as handled
            while (queue.Count > 0) {
                IRegion<T> current = queue.Dequeue();
                                   
                bool addNeighboursToQueue = false;
                if (!availableRegions.Contains(current)) {
                    addNeighboursToQueue = true;
                    
                    // Mark as processed
                    availableRegions.Add(current);

                    if (current.Room.Id != currentRoom.Id) {
                        _regionData.RegisterRoom(current, currentRoom);
                    }
                }

                if (addNeighboursToQueue) {
                    foreach (IRegion<T> neighbour in current.Neighbours) {
                        // Add unhandled neighbours to queue
                        if (!availableRegions.Contains(neighbour)) {
                            queue.Enqueue(neighbour);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refills regions with new data.
        /// </summary>
        /// <param name="regionData">The instance of data to be filled.</param>
        /// <param name="tiles">All tile map tiles covered by the region.</param>
        public void RefillRegionWithData(T regionData, Vector2Int[] tiles) {
            HashSet<Vector2Int> regionSet = new HashSet<Vector2Int>(tiles);

            // Clear data
            _dataFiller.ClearData(regionData);

            // Map Positions Data
            HashSet<Vector2Int> visited = new HashSet<Vector2Int>();
            Queue<Vector2Int>   queue   = new Queue<Vector2Int>();

            queue.Enqueue(regionSet.First());

            // The first team in CurrentTeams is passed to the filler. With no teams, null is
            // passed.
            ITeamState firstTeam = null;
            foreach (var team in _adventureFacade.Teams.CurrentTeams) {
                firstTeam = team;
                break;
            }
            
            while (queue.Count > 0) {
                Vector2Int current = queue.Dequeue();
                if (!visited.Contains(current)) {
                    visited.Add(current);

                    _dataFiller.FillData(regionData, firstTeam, tiles, current);

                    if (regionSet.Contains(current)) {
                        foreach (Vector2Int neighbor in _neighborLookup.GetNeighbors(current, true)) {
                            if (!visited.Contains(neighbor) && _mapCache.IsInteractable(current, neighbor)) {
                                queue.Enqueue(neighbor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates regions for a base region.
        /// </summary>
        /// <param name="baseRegion">The base region containing the tiles we want to generate regions in.</param>
        /// <param name="assignedPositions">The list of positions assigned to regions.</param>
        /// <returns>All regions generated.</returns>
        private IEnumerable<IRegion<T>> CreateRegions(BaseRegion<T> baseRegion, List<int> assignedPositions) {
            List<IRegion<T>> regions = new List<IRegion<T>>();

            // Max is exclusive here, so the bounds of a base region cover [Min, Max).
            for (int x = baseRegion.Min.x; x < baseRegion.Max.x; x++) {
                for (int y = baseRegion.Min.y; y < baseRegion.Max.y; y++) {
                    Vector2Int position = new Vector2Int(x, y);

                    IRegion<T> newRegion = CreateRegion(position, assignedPositions);
                    if (newRegion != null) {
                        regions.Add(newRegion);
                    }
                }
            }

            return regions;
        }
        
        /// <summary>
        /// Recreate region with given id.
        /// </summary>
        private IRegion<T> RecreateRegion(int requestedId, Vector2Int[] tiles, List<int> assignedPositions) {
            if (_regionData.CalculateNextRegionId(requestedId) != requestedId) {
                UnityEngine.Debug.LogError($"Invalid region id ({requestedId}) when trying to recreate region.");
                return null;
            }

            IRegion<T> region = null;
            
            // Determine start position
            Vector2Int? startPosition = null;
            {
                // There is no break, so the last matching tile becomes the start; CreateRegion and
                // the rebuild scan take the first one instead.
                foreach (Vector2Int position in tiles) {
                    int index = PositionToIndex(position);
                    if (assignedPositions[index] == requestedId && _mapCache.IsValidStartPosition(position)) {
                        startPosition = position;
                    }
                }
            }

            if (startPosition == null) {
                return null;
            }

            // Flood fill on an region basis
            HashSet<Vector2Int> tilesToAssign = new HashSet<Vector2Int>();
            Vector2Int min = new Vector2Int(int.MaxValue, int.MaxValue);
            Vector2Int max = new Vector2Int(int.MinValue, int.MinValue);

            List<Vector2Int> emptyPositions = new List<Vector2Int>();
            FloodFillExistingRegion((Vector2Int)startPosition, tilesToAssign, assignedPositions, requestedId, ref min, ref max, ref emptyPositions);

            // Expand in case max size was reached, or because we encountered an empty tile
            foreach (Vector2Int emptyPosition in emptyPositions.Distinct()) {
                // The growth is stopped at RegionMaxSize here. FloodFillNewRegion also stops at
                // that size, but its Count == check assumes the set has not already gone past it.
                if (tilesToAssign.Count == _settings.RegionMaxSize) {
                    break;
                }
                FloodFillNewRegion(emptyPosition, tilesToAssign, assignedPositions, requestedId, ref min, ref max);
                
                // After each growth step the region's ID is stamped on its tiles, so the next
                // empty-position fill treats them as its own and does not count them again.
                foreach (Vector2Int position in tilesToAssign) {
                    int index = PositionToIndex(position);
                    assignedPositions[index] = requestedId;
                }
            }

            if (tilesToAssign.Count > 0) {
                List<BaseRegion<T>> baseRegions = new List<BaseRegion<T>>();

                foreach (Vector2Int position in tilesToAssign) {
                    BaseRegion<T> baseRegion = _regionData.GetBaseRegion(position);
                    if (!baseRegions.Contains(baseRegion)) {
                        baseRegions.Add(baseRegion);
                    }
                }

                HashSet<Door> doors       = _mapCache.GetDoors(tilesToAssign, out Door doorType);
                T             regionData  = new T();

                region = _regionData?.CreateAndRegister(min, max, tilesToAssign, regionData, baseRegions, doors, doorType, requestedId);
                
                RefillRegionWithData(regionData, tilesToAssign.ToArray());

                return region;
            }

            return null;
        }

        /// <summary>
        /// Creates a region at the position.
        /// </summary>
        /// <param name="startPosition">The position where the region originates from.</param>
        /// <param name="assignedPositions">The list of positions assigned to regions.</param>
        /// <returns>The region created.</returns>
        private IRegion<T> CreateRegion(Vector2Int startPosition, List<int> assignedPositions) {
            int index = PositionToIndex(startPosition);

            int assignedRegionId = assignedPositions[index];
            if (assignedRegionId != (int) RegionId.Unassigned) {
                return null;
            }

            bool validStartPosition = _mapCache.IsValidStartPosition(startPosition);
            if (!validStartPosition) {
                return null;
            }

            HashSet<Vector2Int> tilesToAssign = new HashSet<Vector2Int>();

            Vector2Int min = new Vector2Int(int.MaxValue, int.MaxValue);
            Vector2Int max = new Vector2Int(int.MinValue, int.MinValue);

            // assignedRegionId is always Unassigned at this point, so this asks for a fresh ID
            // instead of a specific one.
            int nextRegionId = _regionData.CalculateNextRegionId(assignedRegionId);
            FloodFillNewRegion(startPosition, tilesToAssign, assignedPositions, nextRegionId, ref min, ref max);

            foreach (Vector2Int position in tilesToAssign) {
                int positionIndex = PositionToIndex(position);
                assignedPositions[positionIndex] = nextRegionId;
            }

            if (tilesToAssign.Count > 0) {
                List<BaseRegion<T>> baseRegions = new List<BaseRegion<T>>();

                foreach (Vector2Int position in tilesToAssign) {
                    BaseRegion<T> baseRegion = _regionData.GetBaseRegion(position);
                    if (!baseRegions.Contains(baseRegion)) {
                        baseRegions.Add(baseRegion);
                    }
                }

                HashSet<Door> doors       = _mapCache.GetDoors(tilesToAssign, out Door doorType);
                T             regionData  = new T();
                
                var newRegion = _regionData.CreateAndRegister(min, max, tilesToAssign, regionData, baseRegions, doors, doorType, nextRegionId);
                
                RefillRegionWithData(regionData, tilesToAssign.ToArray());
                
                return newRegion;
            }

            return null;
        }

        /// <summary>
        /// Fills a new region given the target position and tile settings given.
        /// </summary>
        /// <param name="startPosition">The position where the flood fill shall start.</param>
        /// <param name="setToFill">The set to fill with tile positions.</param>
        /// <param name="assignedPositions">The list of assigned positions.</param>
        /// <param name="regionId">The region id of the region being filled.</param>
        /// <param name="regionMin">The region's min position.</param>
        /// <param name="regionMax">The region's max position.</param>
        private void FloodFillNewRegion(Vector2Int startPosition, HashSet<Vector2Int> setToFill, 
                                        List<int> assignedPositions, int regionId, 
                                        ref Vector2Int regionMin, ref Vector2Int regionMax) {

            Queue<Vector2Int> queue = new Queue<Vector2Int>();
            queue.Enqueue(startPosition);

            while (queue.Count > 0) {
                Vector2Int current = queue.Dequeue();
                if (!setToFill.Contains(current)) {
                    int minX = Mathf.Min(regionMin.x, current.x);
                    int maxX = Mathf.Max(regionMax.x, current.x);
                    // Tiles that would push the bounding box past RegionTileSize are skipped but
                    // can still be reached from another direction. With a size of 16 and Min.x at
                    // 3, x = 18 is the furthest allowed, since 18 - 3 + 1 = 16.
                    if (maxX - minX + 1 > _settings.RegionTileSize) {
                        continue;
                    }

                    int minY = Mathf.Min(regionMin.y, current.y);
                    int maxY = Mathf.Max(regionMax.y, current.y);
                    if (maxY - minY + 1 > _settings.RegionTileSize) {
                        continue;
                    }
                
                    // Add
                    setToFill.Add(current);
                    regionMin.x = minX;
                    regionMin.y = minY;
                    regionMax.x = maxX;
                    regionMax.y = maxY;
                
                    // The fill stops as soon as RegionMaxSize tiles are in. Tiles still in the
                    // queue are dropped, and because the check uses ==, a set that starts above
                    // the limit never stops here.
                    if (setToFill.Count == _settings.RegionMaxSize) {
                        break;
                    }
                    
                    // Find
                    IEnumerable<Vector2Int> neighbors = _neighborLookup.GetNeighbors(current, false);
                    foreach (Vector2Int neighbor in neighbors) {
                        int neighborIndex = PositionToIndex(neighbor);
                        if (neighborIndex != -1) {
                            int otherRegion = assignedPositions[neighborIndex];
                            if (otherRegion == (int) RegionId.Unassigned || otherRegion == regionId) {
                                if (_mapCache.IsReachable(current, neighbor)) {
                                    queue.Enqueue(neighbor);
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Fills an existing region given the target position and tile settings given.
        /// </summary>
        /// <param name="startPosition">The position where the flood fill shall start.</param>
        /// <param name="setToFill">The set to fill with tile positions.</param>
        /// <param name="assignedPositions">The list of assigned positions.</param>
        /// <param name="regionId">The region id of the region being filled.</param>
        /// <param name="regionMin">The region's min position.</param>
        /// <param name="regionMax">The region's max position.</param>
        /// <param name="emptyPositions">A list of empty positions we encounter in our search.</param>
        private void FloodFillExistingRegion(Vector2Int startPosition, HashSet<Vector2Int> setToFill, 
                                                     List<int> assignedPositions, int regionId, 
                                                     ref Vector2Int regionMin, ref Vector2Int regionMax, 
                                                     ref List<Vector2Int> emptyPositions) {
            
            Queue<Vector2Int> queue = new Queue<Vector2Int>();
            queue.Enqueue(startPosition);

            while (queue.Count > 0) {
                Vector2Int current = queue.Dequeue();
                if (!setToFill.Contains(current)) {
                    int minX = Mathf.Min(regionMin.x, current.x);
                    int maxX = Mathf.Max(regionMax.x, current.x);

                    int minY = Mathf.Min(regionMin.y, current.y);
                    int maxY = Mathf.Max(regionMax.y, current.y);
                
                    // Add
                    setToFill.Add(current);
                    regionMin.x = minX;
                    regionMin.y = minY;
                    regionMax.x = maxX;
                    regionMax.y = maxY;
                
                    // Find
                    IEnumerable<Vector2Int> neighbors = _neighborLookup.GetNeighbors(current, false);
                    foreach (Vector2Int neighbor in neighbors) {
                        int neighborIndex = PositionToIndex(neighbor);
                        if (neighborIndex != -1) {
                            int otherRegion = assignedPositions[neighborIndex];
                            // The fill spreads only through tiles that already carry this ID.
                            // Reachable Unassigned tiles are written to emptyPositions and not
                            // entered; they may be listed more than once.
                            if (otherRegion == (int) RegionId.Unassigned || otherRegion == regionId) {
                                if (_mapCache.IsReachable(current, neighbor)) {
                                    if (otherRegion == (int) RegionId.Unassigned) {
                                        emptyPositions.Add(neighbor);
                                    }
                                    else {
                                        queue.Enqueue(neighbor);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recalculates the edges for all regions. Is usually used when reevaluating the 
        /// edges being impacted by the changes in the map.
        /// </summary>
        private void RecalculateAllEdges() {
            foreach (IRegion<T> region in _regionData.All.Values) {
                RecalculateEdges(region);
            }
        }
        
        /// <summary>
        /// Recalculates the edges for the provided regions.
        /// </summary>
        private void RecalculateEdges(List<IRegion<T>> regions) {
            foreach (IRegion<T> region in regions) {
                RecalculateEdges(region);
            }
        }

        /// <summary>
        /// Recalculates the edges for a specific region.
        /// </summary>
        /// <param name="region">The region to recalculate the edges for.</param>
        private void RecalculateEdges(IRegion<T> region) {
            _regionData.UnregisterEdges(region);

            HashSet<Edge> newEdges = CalculateEdges(region);
            region.SetEdges(newEdges);

            _regionData.RegisterEdges(newEdges, region);
        }

        /// <summary>
        /// Recalculates all rooms for all regions. Is usually used when reevaluating the 
        /// rooms being impacted by the changes in the map.
        /// </summary>
        public void RecalculateAllRooms() {
            // Room IDs are numbered from 0 again, and each connected group of regions gets the
            // next ID.
            _highestRoomIdCounter = 0;
  
            HashSet<IRegion<T>> availableRegions = new HashSet<IRegion<T>>(_regionData.All.Values);
            while (availableRegions.Count > 0) {
                FloodFillRooms(availableRegions, new RegionRoomInfo { Id = _highestRoomIdCounter, NumberOfRegions = 0 });
                _highestRoomIdCounter++;
            }
        }

        /// <summary>
        /// Fills a room given a specific region.
        /// </summary>
        /// <param name="availableRegions">New regions which has not yet been assigned to a room.</param>
        /// <param name="currentRoom">The current room being filled.
        /// It also contains the updated room <see cref="currentRoom.NumberOfRegions"/>.</param>
        private void FloodFillRooms(HashSet<IRegion<T>> availableRegions, RegionRoomInfo currentRoom) {
            Queue<IRegion<T>> queue = new Queue<IRegion<T>>();
            queue.Enqueue(availableRegions.First());

            while (queue.Count > 0) {
                IRegion<T> current = queue.Dequeue();

                bool addNeighboursToQueue = false;
                if (availableRegions.Contains(current)) {
                    addNeighboursToQueue = true;
                    availableRegions.Remove(current);
                    _regionData.RegisterRoom(current, currentRoom);
                }

                if (addNeighboursToQueue) {
                    foreach (IRegion<T> neighbour in current.Neighbours) {
                        // Add unhandled neighbours to queue
                        if (availableRegions.Contains(neighbour)) {
                            queue.Enqueue(neighbour);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a position to its index in the list.
        /// </summary>
        /// <param name="position">The position we wish to find the index of.</param>
        /// <returns>The found index we are looking for. If position was out of bounds,
        /// -1 is returned instead.</returns>
        private int PositionToIndex(Vector2Int position) {
            // The bounds are exclusive at the top, so x == width or y == height already counts as
            // outside the world.
            if (position.x < 0 || position.y < 0 || position.x >= _worldSize.x || position.y >= _worldSize.y) {
                return -1;
            }
            // Row-major index: x + y * width; e.g. on a 10-wide world, tile (3, 2) maps to 2 * 10
            // + 3 = 23. Callers must check for -1 before indexing assignedPositions, because
            // out-of-range tiles are never stored.
            return (position.y * _worldSize.x + position.x);
        }

        /// <summary>
        /// Tries to figure out if the region given shall merge with any other region, and if so return the merged region(s)
        /// </summary>
        private bool TryGetRegionToMergeWith(IRegion<T> region, Dictionary<int, MergeRecord> mergeRecords, out IRegion<T> mergeRegion, out List<IRegion<T>> additionalMergeRegions) {
            mergeRegion = null;
            additionalMergeRegions = null;
            
            MergeRecord regionMerge = mergeRecords[region.Id];
            if (!regionMerge.CanBeMerged) {
                return false;
            }

            if (regionMerge.Tiles.Count > _settings.RegionMaxSizeToMerge) {
                return false;
            }
            
            // Determine candidates:
            List<MergeRecordScore> broadCandidates = new List<MergeRecordScore>();
            List<MergeRecordScore> candidates = new List<MergeRecordScore>();
            
            // Update state with surrounding neighbors
            if (region.IsDoorRegion) {
                foreach (IRegion<T> neighbor in region.DoorNeighbours) {
                    if (!neighbor.IsDoorRegion) {
                        MergeRecord candidate = mergeRecords[neighbor.Id];
                        if (!candidate.IsMerged) {
                            if (candidate.Tiles.Count > _settings.RegionMaxSizeToMerge) {
                                int index = broadCandidates.FindIndex(x => ReferenceEquals(x.MergeRegion, candidate));
                                if (index >= 0) {
                                    // A door region has no edges, so each door neighbour gets a
                                    // flat score of 6 instead of a shared-edge length.
                                    broadCandidates[index].Score += 6;
                                }
                                else {
                                    broadCandidates.Add(new MergeRecordScore(candidate, 6));
                                }
                            }
                            else {
                                int index = candidates.FindIndex(x => ReferenceEquals(x.MergeRegion, candidate));
                                if (index >= 0) {
                                    candidates[index].Score += 6;
                                }
                                else {
                                    candidates.Add(new MergeRecordScore(candidate, 6));
                                }
                            }
                        }
                    }
                }
            }
            else {
                foreach (Edge edge in region.Edges) {
                    List<IRegion<T>> regionsFromEdge = _regionData.GetFromEdge(edge);
                    if (regionsFromEdge != null) {
                        foreach (IRegion<T> regionFromEdge in regionsFromEdge) {
                            if (!ReferenceEquals(regionFromEdge, region) && !regionFromEdge.IsDoorRegion) {
                                MergeRecord candidate = mergeRecords[regionFromEdge.Id];
                                if (!candidate.IsMerged) {
                                    // The score is the length of the shared edge, taken from the
                                    // edge hash, and it adds up over all edges shared with that
                                    // candidate.
                                    uint score = RegionUtilities.ExtractEdgeData(edge.Hash).Length;
                                    if (candidate.Tiles.Count > _settings.RegionMaxSizeToMerge) {
                                        int index = broadCandidates.FindIndex(x => ReferenceEquals(x.MergeRegion, candidate));
                                        if (index >= 0) {
                                            broadCandidates[index].Score += score;
                                        }
                                        else {
                                            broadCandidates.Add(new MergeRecordScore(candidate, score));
                                        }
                                    }
                                    else {
                                        int index = candidates.FindIndex(x => ReferenceEquals(x.MergeRegion, candidate));
                                        if (index >= 0) {
                                            candidates[index].Score += score;
                                        }
                                        else {
                                            candidates.Add(new MergeRecordScore(candidate, score));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            // Sort by score
            broadCandidates.Sort((a, b) => b.Score.CompareTo(a.Score));
            candidates     .Sort((a, b) => b.Score.CompareTo(a.Score));

            // Join candidates
            broadCandidates.AddRange(candidates);

            if (!broadCandidates.Any()) {
                return false;
            }
            
            int startTileCount = regionMerge.Tiles.Count;
            Vector2Int min = regionMerge.Min;
            Vector2Int max = regionMerge.Max;

            bool ignoreMergeRestrictions = CanIgnoreMergeRestrictions(region, regionMerge);
            
            // Sort by tile count
            candidates.Sort((a, b) => a.MergeRegion.Tiles.Count.CompareTo(b.MergeRegion.Tiles.Count));

            const int MIN_MERGE_COUNT = 0;
            int maxMergeCount = MIN_MERGE_COUNT;

            foreach (MergeRecordScore broadCandidate in broadCandidates) {
                int mergeCount = 0;
                List<IRegion<T>> mergeCandidates = new List<IRegion<T>>();
                
                int tileCount = broadCandidate.MergeRegion.Tiles.Count + startTileCount;
                if (ignoreMergeRestrictions || tileCount <= _settings.RegionMaxSize) {
                    Vector2Int mergeMin = new Vector2Int(Mathf.Min(broadCandidate.MergeRegion.Min.x, min.x), Mathf.Min(broadCandidate.MergeRegion.Min.y, min.y));
                    Vector2Int mergeMax = new Vector2Int(Mathf.Max(broadCandidate.MergeRegion.Max.x, max.x), Mathf.Max(broadCandidate.MergeRegion.Max.y, max.y));
                    if (ignoreMergeRestrictions || mergeMax.x - mergeMin.x + 1 <= _settings.RegionTileSize) {
                        if (ignoreMergeRestrictions || mergeMax.y - mergeMin.y + 1 <= _settings.RegionTileSize) {
                            // Expand bounds
                            mergeCount++;

                            // Add more candidates if we see fit
                            foreach (MergeRecordScore candidate in candidates) {
                                // We can only merge once per iteration. Also cannot merge with ourselves
                                if (!ReferenceEquals(candidate, broadCandidate) && candidate.MergeRegion.CanBeMerged && candidate.MergeRegion.Tiles.Count <= _settings.RegionMaxSizeToMerge) {

                                    int mergeTileCount = candidate.MergeRegion.Tiles.Count;
                                    if (ignoreMergeRestrictions || tileCount + mergeTileCount <= _settings.RegionMaxSize) {
                                        Vector2Int newMin = new Vector2Int(Mathf.Min(mergeMin.x, candidate.MergeRegion.Min.x), Mathf.Min(mergeMin.y, candidate.MergeRegion.Min.y));
                                        Vector2Int newMax = new Vector2Int(Mathf.Max(mergeMax.x, candidate.MergeRegion.Max.x), Mathf.Max(mergeMax.y, candidate.MergeRegion.Max.y));
                                        if (ignoreMergeRestrictions || newMax.x - newMin.x + 1 <= _settings.RegionTileSize) {
                                            if (ignoreMergeRestrictions || newMax.y - newMin.y + 1 <= _settings.RegionTileSize) {
                                                // Accept
                                                tileCount += mergeTileCount;
                                                mergeMin   = newMin;
                                                mergeMax   = newMax;
                                                mergeCandidates.Add(candidate.MergeRegion.Region);
                                                
                                                mergeCount++;
                                            }
                                        }
                                    }
                                }
                            }
                            
                            // Switch winning candidate
                            if (mergeCount > maxMergeCount) { 
                                // The count must be strictly higher than before, so ties go to the
                                // earlier host. Since it starts at 0, any host that passes the
                                // limits can win.
                                mergeRegion = broadCandidate.MergeRegion.Region;
                                additionalMergeRegions = mergeCandidates;
                                
                                maxMergeCount = mergeCount;
                            }
                        }
                    }
                }
            }
            
            return mergeRegion != null;
        }

        /// <summary>
        /// Whether we can ignore max size restrictions.
        /// </summary>
        private bool CanIgnoreMergeRestrictions(IRegion<T> region, MergeRecord mergeRecord) {
            if (!_settings.CanIgnoreMergeRestrictions) {
                return false;
            }
            
            if (mergeRecord.Tiles.Count > _settings.IgnoreMergeRestrictionsMaxSize) {
                return false;
            }

            if (region.Neighbours.Count() > _settings.IgnoreMergeRestrictionsMaxNeighbours) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calculates where the edges are located in the region.
        /// </summary>
        /// <param name="region">The region to calculate the edges for.</param>
        /// <returns>All edges found.</returns>
        private HashSet<Edge> CalculateEdges(IRegion<T> region) {
            if (region.IsDoorRegion) {
                return new HashSet<Edge>();
            }
            
            HashSet<Edge> edges = new HashSet<Edge>();
            Vector2Int max = region.Max;
            Vector2Int[] tiles = region.Tiles;
            
            // Check if all tiles we can reach from this one can reach us, if not we are missing an edge to compute on
            // This assumes that the entire region map collectively can reach all region tiles. If this assumption is wrong this code must be updated and refactored.
            List<Vector2Int> edgePositionsTop = new List<Vector2Int>();
            List<Vector2Int> edgePositionsLeft = new List<Vector2Int>();
            List<Vector2Int> edgePositionsBottom = new List<Vector2Int>();
            List<Vector2Int> edgePositionsRight = new List<Vector2Int>();

            foreach (Vector2Int tile in tiles) {
                foreach (Vector2Int neighbour in _neighborLookup.GetNeighbors(tile, false)) {
                    
                    if (_mapCache.IsReachable(tile, neighbour)) {
                        // If neighbour is part of this region, no edge is found and we can skip
                        bool isCovered = false;
                        for (int i = 0; i < tiles.Length; i++) {
                            if (tiles[i] == neighbour) {
                                isCovered = true;
                                break;
                            }
                        }
                        if (isCovered) {
                            continue;
                        }
                        
                        // If not we save the edge positions for further computation
                        if (neighbour.y < tile.y) {
                            edgePositionsTop.Add(tile);
                        }
                        else if (neighbour.x < tile.x) {
                            edgePositionsLeft.Add(tile);
                        }
                        else if (neighbour.y > tile.y) {
                            edgePositionsBottom.Add(tile);
                        }
                        else if (neighbour.x > tile.x) {
                            edgePositionsRight.Add(tile);
                        }
                        else {
                            UnityEngine.Debug.LogError($"Invalid tile neighbour ({neighbour.x}, {neighbour.y}) for tile ({tile.x}, {tile.y})");
                        }
                    }
                }
            }
            
            // Let's try to be a little consistent by sorting the edge positions into a predictable order
            edgePositionsTop   .Sort((a, b) => a.x.CompareTo(b.x));
            edgePositionsLeft  .Sort((a, b) => a.y.CompareTo(b.y));
            edgePositionsBottom.Sort((a, b) => a.x.CompareTo(b.x));
            edgePositionsRight .Sort((a, b) => a.y.CompareTo(b.y));

            // Compute the found edges, starting from the different edge positions with a flood fill. 
            // The flood fills needs to be "copied" multiple times since they rely on X and Y being the opposite of whats being calculated
            HashSet<Vector2Int> hashSetTop     = new HashSet<Vector2Int>();
            HashSet<Vector2Int> hashSetLeft    = new HashSet<Vector2Int>();
            HashSet<Vector2Int> hashSetBottom  = new HashSet<Vector2Int>();
            HashSet<Vector2Int> hashSetRight   = new HashSet<Vector2Int>();

            #region Top/Bottom

            foreach (Vector2Int edgePosition in edgePositionsTop) {
                if (!hashSetTop.Contains(edgePosition)) {
                    hashSetTop.Add(edgePosition);

                    int tileCounter = 0;
                    IRegion<T> topRegion = null;
                    // The run is walked along x and stops where reachability breaks or either side
                    // changes region. A tile with no region on the far side is logged and gives no
                    // edge.
                    for (int x = edgePosition.x; x <= max.x; x++) {
                        Vector2Int position = new Vector2Int(x, edgePosition.y);
                        Vector2Int neighbor = new Vector2Int(position.x, position.y - 1);

                        bool abortLoop = true;
                        if (tiles.Contains(position) && _mapCache.IsReachable(position, neighbor)) {
                            hashSetTop.Add(position);
                            abortLoop = false;

                            if (tileCounter == 0) {
                                topRegion = _regionData.GetRegion(neighbor);
                                if (topRegion == null) {
                                    UnityEngine.Debug.LogError($"Couldn't find region for neighbour tile");
                                    abortLoop = true;
                                }
                            }

                            // Count number of edges encountered
                            if (!abortLoop) {
                                tileCounter++;
                            }
                        }

                        if (!abortLoop) {
                            // Find edge endings
                            Vector2Int horizontalPosition = new Vector2Int(position.x + 1, position.y);
                            Vector2Int horizontalNeighbor = new Vector2Int(neighbor.x + 1, neighbor.y);

                            if (!_mapCache.IsReachable(position, horizontalPosition) || !_mapCache.IsReachable(neighbor, horizontalNeighbor)) {
                                abortLoop = true;
                            }
                            
                            if (!abortLoop) {
                                if (!ReferenceEquals(_regionData.GetRegion(horizontalPosition), region) ||
                                    !ReferenceEquals(_regionData.GetRegion(horizontalNeighbor), topRegion)) {
                                    abortLoop = true;
                                }
                            }
                        }
                        
                        // Abort loop and create edge if loop was aborted and tileCounter was higher than or equal to desired length
                        if (abortLoop) {
                            // No tiles (or too few) found for this edge, continue to next position
                            if (tileCounter <= 0) {
                                break;
                            }
                            
                            // Add edge before termination
                            edges.Add(new Edge(RegionUtilities.CreateEdgeHash(edgePosition.x, edgePosition.y, (int)RegionOrientationType.Horizontal, tileCounter)));
                            
                            // Terminate loop
                            break;
                        }
                    }
                }
            }

            foreach (Vector2Int edgePosition in edgePositionsBottom) {
                if (!hashSetBottom.Contains(edgePosition)) {
                    hashSetBottom.Add(edgePosition);

                    int tileCounter = 0;
                    IRegion<T> bottomRegion = null;
                    for (int x = edgePosition.x; x <= max.x; x++) {
                        Vector2Int position = new Vector2Int(x, edgePosition.y);
                        Vector2Int neighbor = new Vector2Int(position.x, position.y + 1);

                        bool abortLoop = true;
                        if (tiles.Contains(position) && _mapCache.IsReachable(position, neighbor)) {
                            hashSetBottom.Add(position);
                            abortLoop = false;

                            if (tileCounter == 0) {
                                bottomRegion = _regionData.GetRegion(neighbor);
                                if (bottomRegion == null) {
                                    UnityEngine.Debug.LogError($"Couldn't find region for neighbour tile");
                                    abortLoop = true;
                                }
                            }

                            // Count number of edges encountered
                            if (!abortLoop) {
                                tileCounter++;
                            }
                        }

                        if (!abortLoop) {
                            // Find edge endings
                            Vector2Int horizontalPosition = new Vector2Int(position.x + 1, position.y);
                            Vector2Int horizontalNeighbor = new Vector2Int(neighbor.x + 1, neighbor.y);

                            if (!_mapCache.IsReachable(position, horizontalPosition) || !_mapCache.IsReachable(neighbor, horizontalNeighbor)) {
                                abortLoop = true;
                            }
                            
                            if (!abortLoop) {
                                if (!ReferenceEquals(_regionData.GetRegion(horizontalPosition), region) ||
                                    !ReferenceEquals(_regionData.GetRegion(horizontalNeighbor), bottomRegion)) {
                                    abortLoop = true;
                                }
                            }
                        }
                        
                        // Abort loop and create edge if loop was aborted and tileCounter was higher than or equal to desired length
                        if (abortLoop) {
                            // No tiles (or too few) found for this edge, continue to next position
                            if (tileCounter <= 0) {
                                break;
                            }
                            
                            // Add edge before termination
                            edges.Add(new Edge(RegionUtilities.CreateEdgeHash(edgePosition.x, edgePosition.y + 1, (int)RegionOrientationType.Horizontal, tileCounter)));
                            
                            // Terminate loop
                            break;
                        }
                    }
                }
            }
            
            #endregion Top/Bottom
            
            #region Left/Right
            
            foreach (Vector2Int edgePosition in edgePositionsLeft) {
                if (!hashSetLeft.Contains(edgePosition)) {
                    hashSetLeft.Add(edgePosition);

                    int tileCounter = 0;
                    IRegion<T> leftRegion = null;
                    for (int y = edgePosition.y; y <= max.y; y++) {
                        Vector2Int position = new Vector2Int(edgePosition.x, y);
                        Vector2Int neighbor = new Vector2Int(position.x - 1, position.y);
                        
                        bool abortLoop = true;
                        if (tiles.Contains(position) && _mapCache.IsReachable(position, neighbor)) {
                            hashSetLeft.Add(position);
                            abortLoop = false;

                            if (tileCounter == 0) {
                                leftRegion = _regionData.GetRegion(neighbor);
                                if (leftRegion == null) {
                                    UnityEngine.Debug.LogError($"Couldn't find region for neighbour tile");
                                    abortLoop = true;
                                }
                            }

                            // Count number of edges encountered
                            if (!abortLoop) {
                                tileCounter++;
                            }
                        }

                        if (!abortLoop) {
                            // Find edge endings
                            Vector2Int verticalPosition = new Vector2Int(position.x, position.y + 1);
                            Vector2Int verticalNeighbor = new Vector2Int(neighbor.x, neighbor.y + 1);

                            if (!_mapCache.IsReachable(position, verticalPosition) || !_mapCache.IsReachable(neighbor, verticalNeighbor)) {
                                abortLoop = true;
                            }

                            if (!abortLoop) {
                                if (!ReferenceEquals(_regionData.GetRegion(verticalPosition), region) ||
                                    !ReferenceEquals(_regionData.GetRegion(verticalNeighbor), leftRegion)) {
                                    abortLoop = true;
                                }
                            }
                        }
                        
                        // Abort loop and create edge if loop was aborted and tileCounter was higher than or equal to desired length
                        if (abortLoop) {
                            // No tiles (or too few) found for this edge, continue to next position
                            if (tileCounter <= 0) {
                                break;
                            }
                            
                            // Add edge before termination
                            edges.Add(new Edge(RegionUtilities.CreateEdgeHash(edgePosition.x, edgePosition.y, (int)RegionOrientationType.Vertical, tileCounter)));
                            
                            // Terminate loop
                            break;
                        }
                    }
                }
            }

            foreach (Vector2Int edgePosition in edgePositionsRight) {
                if (!hashSetRight.Contains(edgePosition)) {
                    hashSetRight.Add(edgePosition);

                    int tileCounter = 0;
                    IRegion<T> rightRegion = null;
                    for (int y = edgePosition.y; y <= max.y; y++) {
                        Vector2Int position = new Vector2Int(edgePosition.x, y);
                        Vector2Int neighbor = new Vector2Int(position.x + 1, position.y);
                        
                        bool abortLoop = true;
                        if (tiles.Contains(position) && _mapCache.IsReachable(position, neighbor)) {
                            hashSetRight.Add(position);
                            abortLoop = false;

                            if (tileCounter == 0) {
                                rightRegion = _regionData.GetRegion(neighbor);
                                if (rightRegion == null) {
                                    UnityEngine.Debug.LogError($"Couldn't find region for neighbour tile");
                                    abortLoop = true;
                                }
                            }

                            // Count number of edges encountered
                            if (!abortLoop) {
                                tileCounter++;
                            }
                        }

                        if (!abortLoop) {
                            // Find edge endings
                            Vector2Int verticalPosition = new Vector2Int(position.x, position.y + 1);
                            Vector2Int verticalNeighbor = new Vector2Int(neighbor.x, neighbor.y + 1);

                            if (!_mapCache.IsReachable(position, verticalPosition) || !_mapCache.IsReachable(neighbor, verticalNeighbor)) {
                                abortLoop = true;
                            }

                            if (!abortLoop) {
                                if (!ReferenceEquals(_regionData.GetRegion(verticalPosition), region) ||
                                    !ReferenceEquals(_regionData.GetRegion(verticalNeighbor), rightRegion)) {
                                    abortLoop = true;
                                }
                            }
                        }
                        
                        // Abort loop and create edge if loop was aborted and tileCounter was higher than or equal to desired length
                        if (abortLoop) {
                            // No tiles (or too few) found for this edge, continue to next position
                            if (tileCounter <= 0) {
                                break;
                            }
                            
                            // Add edge before termination
                            edges.Add(new Edge(RegionUtilities.CreateEdgeHash(edgePosition.x + 1, edgePosition.y, (int)RegionOrientationType.Vertical, tileCounter)));
                            
                            // Terminate loop
                            break;
                        }
                    }
                }
            }
            
            #endregion Left/Right

            return edges;
        }
    }
}

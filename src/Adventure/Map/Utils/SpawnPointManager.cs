/*
 * Indexes the generator's item spawn points by region and by group, then hands them out for object
 * placement, each point at most once. Construction moves each point onto a free tile (its own or a
 * diagonal neighbor), drops points with none, soft-blocks crowded points in the shared
 * FreedomChecker and groups the rest per region. A lookup searches a region's points outward or
 * inward from a normalized distance and filters them by location type, direction, soft block and
 * current tile freedom. A returned point is removed from every collection. Lookups only read the
 * checker; nothing here blocks the chosen tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Grid;
using Fennelia.MapGenerator;

namespace SongsOfConquest.Adventure.Map.Utils
{
    public class SpawnPointManager : System.IDisposable
    {
        /// <summary>
        /// Every collection ever created, so that removal, sorting and disposal can reach each one
        /// without going through the region map.
        /// </summary>
        private readonly List<SpawnPointCollection> _allCollections = new();
        /// <summary>
        /// Region id to that region's spawn points; a collection is created when the first point of
        /// that region arrives.
        /// </summary>
        private readonly Dictionary<int, SpawnPointCollection> _regionSpawnPoints = new();
        /// <summary>
        /// Group id to the set of regions holding at least one point of that group; points with
        /// group 0 or below are not tracked here.
        /// </summary>
        private readonly Dictionary<int, HashSet<int>> _groupRegions = new();

        public SpawnPointManager(MapGeneratorResult result, FreedomChecker freedomChecker, Translator translator)
        {
            for (int i = 0; i < result.itemSpawnPoints.Length; i++)
            {
                // The returned point may sit on a different tile than the input, and the returned
                // value is what gets stored.
                var spawnPoint = TryMakeSpawnPointFree(result.itemSpawnPoints[i], freedomChecker, translator, out var successful);
                if (successful == false)
                    continue;

                // Crowded points mark their tile as soft-blocked, so searches run with
                // includeSoftBlock skip them, while searches without it can still return them.
                if (spawnPoint.isCrowded)
                    freedomChecker.SoftBlock(spawnPoint.point);

                if (!_regionSpawnPoints.ContainsKey(spawnPoint.region))
                    _regionSpawnPoints.Add(spawnPoint.region, CreateCollection());

                _regionSpawnPoints[spawnPoint.region].Add(spawnPoint);

                if (spawnPoint.group > 0)
                {
                    if (!_groupRegions.ContainsKey(spawnPoint.group))
                        _groupRegions.Add(spawnPoint.group, new HashSet<int>());

                    // The HashSet lists each region once per group, however many of that group's
                    // points the region holds.
                    _groupRegions[spawnPoint.group].Add(spawnPoint.region);
                }
            }

            // Initial ordering is nearest to the region origin first; TryGet sorts again for its
            // own search direction on each call.
            for (var i = 0; i < _allCollections.Count; i++)
                _allCollections[i].SortAscending();
        }

        /// <summary>
        /// Keeps the tile if it is free, otherwise takes the first free diagonal neighbor in the
        /// translator's order. Freedom is checked without soft blocks. If no tile is free,
        /// successful is false and the point comes back unchanged for the caller to discard.
        /// </summary>
        private static ItemSpawnPoint TryMakeSpawnPointFree(ItemSpawnPoint spawnPoint, FreedomChecker freedomChecker, Translator translator, out bool successful)
        {
            if (freedomChecker.IsFree(spawnPoint.point))
            {
                successful = true;
                return spawnPoint;
            }

            for (var n = 0; n < translator.diagonalNeighborCount; n++)
            {
                var neighbor = translator.GetDiagonalNeighbor(spawnPoint.point, n);
                if (freedomChecker.IsFree(neighbor) == false)
                    continue;

                spawnPoint.point = neighbor;
                successful = true;
                return spawnPoint;
            }

            successful = false;
            return spawnPoint;
        }

        private SpawnPointCollection CreateCollection()
        {
            var collection = new SpawnPointCollection();
            _allCollections.Add(collection);

            return collection;
        }

        /// <summary>
        /// All or nothing: it needs one matching point from every region of the group. If any
        /// region fails, the list is cleared and false is returned with nothing removed. For
        /// example, if group 3 spans regions 1 and 4 and region 4 has no match, region 1's
        /// candidate stays available. An unknown group gives false and an empty list, not null.
        /// </summary>
        public bool TryGetForGroupRegion(FreedomChecker freedomChecker, bool includeSoftBlock, SearchDirection searchDirection, int group, out List<ItemSpawnPoint> spawnPoints, float minNormalizedDistance = 0f,
            RandomMapGeneratorBlueprintLocationType[] locations = null, Direction[] directions = null)
        {
            spawnPoints = new List<ItemSpawnPoint>();
            if (!_groupRegions.ContainsKey(group))
                return false;

            foreach (var id in _groupRegions[group])
            {
                if (_regionSpawnPoints[id].TryGet(freedomChecker, includeSoftBlock, searchDirection, out var successfulSpawnPoint, minNormalizedDistance, locations, directions))
                    spawnPoints.Add(successfulSpawnPoint);
                else
                {
                    spawnPoints.Clear();
                    return false;
                }
            }

            // Removal waits until every region has succeeded, so a failed group search leaves all
            // collections untouched.
            for (var i = 0; i < spawnPoints.Count; i++)
                Remove(spawnPoints[i]);

            return true;
        }

        /// <summary>
        /// Returns at most one point for the region and removes it from all collections on success,
        /// so repeated calls never return the same point.
        /// </summary>
        public bool TryGetForRegion(FreedomChecker freedomChecker, bool includeSoftBlock, SearchDirection searchDirection, int regionId, out ItemSpawnPoint spawnPoint, float minNormalizedDistance = 0f,
            RandomMapGeneratorBlueprintLocationType[] locations = null, Direction[] directions = null)
        {
            if (!_regionSpawnPoints.ContainsKey(regionId))
            {
                spawnPoint = default;
                return false;
            }

            if (_regionSpawnPoints[regionId].TryGet(freedomChecker, includeSoftBlock, searchDirection, out spawnPoint, minNormalizedDistance,
                    locations, directions))
            {
                Remove(spawnPoint);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removal is by equality and is tried on every collection; a collection that lacks the
        /// point is left unchanged.
        /// </summary>
        private void Remove(ItemSpawnPoint spawnPoint)
        {
            for (int i = 0; i < _allCollections.Count; i++)
                _allCollections[i].Remove(spawnPoint);
        }

        /// <summary>
        /// Clears and nulls each collection's list, so the manager can't serve lookups afterward.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < _allCollections.Count; i++)
                _allCollections[i].Dispose();

            _regionSpawnPoints.Clear();
            _groupRegions.Clear();
        }

        /// <summary>
        /// Holds one region's spawn points and the largest distanceFromRegionOrigin seen, which is
        /// used to scale distances to the range 0 to 1.
        /// </summary>
        private class SpawnPointCollection
        {
            private List<ItemSpawnPoint> _list = new();
            /// <summary>
            /// Starts at 0 and only grows in Add; removals never lower it, so normalization stays
            /// relative to the farthest point ever added.
            /// </summary>
            private float _maxDistanceFromOrigin;

            public void Add(ItemSpawnPoint spawnPoint)
            {
                if (spawnPoint.distanceFromRegionOrigin > _maxDistanceFromOrigin)
                    _maxDistanceFromOrigin = spawnPoint.distanceFromRegionOrigin;

                _list.Add(spawnPoint);
            }

            public void SortAscending()
                => _list.Sort((x, y) => x.distanceFromRegionOrigin.CompareTo(y.distanceFromRegionOrigin));

            public void SortDescending()
                => _list.Sort((x, y) => y.distanceFromRegionOrigin.CompareTo(x.distanceFromRegionOrigin));

            /// <summary>
            /// Searches in the requested direction first and then the opposite one as a fallback.
            /// Outward skips points whose normalized distance is below the start distance and takes
            /// the nearest remaining point. Inward skips points above it and takes the farthest
            /// remaining point. For example, with a maximum of 10 and a start of 0.5, Outward
            /// checks distances 5 and up from 5 upward, then Inward checks 5 and down from 5
            /// downward. Any other SearchDirection throws.
            /// </summary>
            public bool TryGet(FreedomChecker freedomChecker,
                bool includeSoftBlock,
                SearchDirection searchDirection,
                out ItemSpawnPoint spawnPoint,
                float normalizedSearchStartDistance = 0f,
                RandomMapGeneratorBlueprintLocationType[] locations = null,
                Direction[] directions = null)
            {
                if (_list.Count == 0)
                {
                    spawnPoint = default;
                    return false;
                }

                // A null array turns its filter off; an empty array also passes every point,
                // because the Contains helpers return true for it.
                var lookForLocations = locations != null;
                var lookForDirections = directions != null;

                switch (searchDirection)
                {
                    case SearchDirection.Outward:
                        if (TrySearchOutward(out spawnPoint))
                            return true;
                        if (TrySearchInward(out spawnPoint))
                            return true;
                        break;
                    case SearchDirection.Inward:
                        if (TrySearchInward(out spawnPoint))
                            return true;
                        if (TrySearchOutward(out spawnPoint))
                            return true;
                        break;
                    default:
                        throw new NotImplementedException($"Missing implementation for {searchDirection}");
                }

                spawnPoint = default;
                return false;

                bool TrySearchOutward(out ItemSpawnPoint searchSpawnPoint)
                {
                    // Sorts the list in place on every call, so its order depends on the last
                    // search; points at equal distances may change order.
                    SortAscending();
                    for (int i = 0; i < _list.Count; i++)
                    {
                        searchSpawnPoint = _list[i];
                        // When the maximum is 0 or less, every point scales to 0, which avoids a
                        // division by zero; for example, distance 3 with a maximum of 12 gives
                        // 0.25.
                        var distFromRegion = _maxDistanceFromOrigin <= 0f ? 0f : searchSpawnPoint.distanceFromRegionOrigin / _maxDistanceFromOrigin;
                        if (distFromRegion < normalizedSearchStartDistance)
                            continue;

                        if (lookForLocations && ContainsLocation(locations, searchSpawnPoint) == false)
                            continue;

                        if (lookForDirections && ContainsDirection(directions, searchSpawnPoint) == false)
                            continue;

                        // This is the only soft-block check in the search; the IsFree call below
                        // checks hard blocks and environment only.
                        if (includeSoftBlock && freedomChecker.IsSoftBlocked(searchSpawnPoint.point))
                            continue;

                        // The first point passing the filters with a free tile decides the result;
                        // taken tiles are skipped in favor of later points.
                        if (freedomChecker.IsFree(searchSpawnPoint.point) == false)
                            continue;

                        return true;
                    }

                    searchSpawnPoint = default;
                    return false;
                }

                bool TrySearchInward(out ItemSpawnPoint searchSpawnPoint)
                {
                    SortDescending();
                    for (int i = 0; i < _list.Count; i++)
                    {
                        searchSpawnPoint = _list[i];
                        var distFromRegion = _maxDistanceFromOrigin <= 0f ? 0f : searchSpawnPoint.distanceFromRegionOrigin / _maxDistanceFromOrigin;
                        // With the default start of 0, Inward accepts only points at scaled
                        // distance 0, so the fallback to Outward usually does the work.
                        if (distFromRegion > normalizedSearchStartDistance)
                            continue;

                        if (lookForLocations && ContainsLocation(locations, searchSpawnPoint) == false)
                            continue;

                        if (lookForDirections && ContainsDirection(directions, searchSpawnPoint) == false)
                            continue;

                        if (includeSoftBlock && freedomChecker.IsSoftBlocked(searchSpawnPoint.point))
                            continue;

                        if (freedomChecker.IsFree(searchSpawnPoint.point) == false)
                            continue;

                        return true;
                    }

                    searchSpawnPoint = default;
                    return false;
                }
            }

            /// <summary>
            /// List.Remove takes out only the first equal entry.
            /// </summary>
            public void Remove(ItemSpawnPoint spawnPoint)
            {
                if (_list.Contains(spawnPoint))
                    _list.Remove(spawnPoint);
            }

            public void Dispose()
            {
                _list.Clear();
                _list = null;
            }

            /// <summary>
            /// The point passes if any listed type matches it, and Any or an empty list passes
            /// every point. Corner and Edge never match a point themselves; they act as exclusions
            /// for points whose areaLocation is Corner or Edge. For example, with NearRoad and
            /// Corner listed, a roadside point at a corner fails, while the same kind of point
            /// elsewhere passes. An unknown type throws.
            /// </summary>
            private static bool ContainsLocation(RandomMapGeneratorBlueprintLocationType[] locations, ItemSpawnPoint spawnPoint)
            {
                bool TryConvert(RandomMapGeneratorBlueprintLocationType blt, ItemSpawnPoint sp) => blt switch
                {
                    RandomMapGeneratorBlueprintLocationType.Any            => true,
                    RandomMapGeneratorBlueprintLocationType.NearAreaEdge   => sp.regionLocation == RegionLocation.AreaEdge,
                    RandomMapGeneratorBlueprintLocationType.NearRegionEdge => sp.regionLocation == RegionLocation.RegionEdge,
                    RandomMapGeneratorBlueprintLocationType.NearMapEdge    => sp.regionLocation == RegionLocation.MapEdge,
                    RandomMapGeneratorBlueprintLocationType.NearRoad       => sp.regionLocation == RegionLocation.NextToRoad,
                    RandomMapGeneratorBlueprintLocationType.OutInTheOpen   => sp.regionLocation == RegionLocation.OutInTheOpen,
                    RandomMapGeneratorBlueprintLocationType.Corner         => false,
                    RandomMapGeneratorBlueprintLocationType.Edge           => false,
                    _                                                      => throw new ArgumentOutOfRangeException(blt.ToString()),
                };

                if (locations == null || locations.Length == 0)
                    return true;

                if (locations.Contains(RandomMapGeneratorBlueprintLocationType.Any))
                    return true;

                if (locations.Contains(RandomMapGeneratorBlueprintLocationType.Corner) && spawnPoint.areaLocation == AreaLocation.Corner)
                    return false;

                if (locations.Contains(RandomMapGeneratorBlueprintLocationType.Edge) && spawnPoint.areaLocation == AreaLocation.Edge)
                    return false;

                for (var i = 0; i < locations.Length; i++)
                {
                    if (TryConvert(locations[i], spawnPoint))
                        return true;
                }

                return false;
            }

            /// <summary>
            /// The point's direction must equal one of the listed directions; a null or empty array
            /// passes every point.
            /// </summary>
            private static bool ContainsDirection(Direction[] directions, ItemSpawnPoint spawnPoint)
            {
                if (directions == null || directions.Length == 0)
                    return true;

                for (var i = 0; i < directions.Length; i++)
                {
                    if (spawnPoint.direction == directions[i])
                        return true;
                }

                return false;
            }
        }
    }
}

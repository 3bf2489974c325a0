/*
 * Acts as the level-wide facade over the adventure map: it answers travel-cost, pathfinding, reach
 * and exploration queries per team, and passes per-tile terrain reads and writes to the map
 * manager. Path and reach queries check the team's pathfinder cache from the cache manager first,
 * call the pathfinder only on a miss, and store the result back. Exploration lives in the level
 * state's per-team list; exploring through a partnership updates each partner's entry and marks
 * those points dirty in that team's dynamic-id cache. Replacing the map goes through the map
 * provider and then resets the caches at the current width and height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Pathfinding.Internal;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Unity.Mathematics;
using UnityEngine;
using static UnityEngine.Mathf;
using static VectorExtensions;
using Debug = UnityEngine.Debug;
using static ActionExtensions;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class CommonLevelFacade : ICommonLevelFacade
    {
        /// <summary>
        /// Eight offsets around a tile for spawning next to a map entity. The tile below is tried
        /// first, then the two lower diagonals, then left and right, and the row above last.
        /// TryGetSpawnPointForMapEntity passes this array as the neighbour order for its ring
        /// search.
        /// </summary>
        public static Vector2Int[] DefaultMapEntitySearchOrder = 
        {
            Vector2Int.down,
            Vector2Int.down + Vector2Int.left,
            Vector2Int.down + Vector2Int.right,
            Vector2Int.left,
            Vector2Int.right,
            Vector2Int.up + Vector2Int.left,
            Vector2Int.up,
            Vector2Int.up + Vector2Int.right
        };

        /// <summary>
        /// Sixteen offsets that form the ring two tiles out, the border of the 5x5 square around a
        /// centre tile. The four straight two-step offsets come first, then the eight mixed
        /// two-and-one offsets, and the four corners such as (-2,-2) last.
        /// </summary>
        public static Vector2Int[] DefaultMapEntityAroundCommanderSearchOrder =
            {
                Vector2Int.down + Vector2Int.down, Vector2Int.left + Vector2Int.left, Vector2Int.right + Vector2Int.right, Vector2Int.up + Vector2Int.up,
                Vector2Int.down + Vector2Int.down + Vector2Int.left, Vector2Int.down + Vector2Int.down + Vector2Int.right,
                Vector2Int.left + Vector2Int.left + Vector2Int.down, Vector2Int.right + Vector2Int.right + Vector2Int.down, Vector2Int.left + Vector2Int.left + Vector2Int.up, Vector2Int.right + Vector2Int.right + Vector2Int.up, Vector2Int.up + Vector2Int.up + Vector2Int.left, Vector2Int.up + Vector2Int.up + Vector2Int.right,
                Vector2Int.down + Vector2Int.down + Vector2Int.left + Vector2Int.left, Vector2Int.down + Vector2Int.down + Vector2Int.right + Vector2Int.right, Vector2Int.up + Vector2Int.up + Vector2Int.left + Vector2Int.left, Vector2Int.up + Vector2Int.up + Vector2Int.right + Vector2Int.right
            };
        
        /// <summary>
        /// The level state reached through this field holds the map metadata, the start info and
        /// the per-team exploration list that the exploration methods read and change.
        /// </summary>
        protected IAdventureState _adventureState;
        private IMapManager _mapManager;
        private IMapProvider _mapProvider;
        protected ICommonMapEntityFacade _mapEntityFacade;
        private IPathfinder _pathfinder;
        protected ICartographyConverter _converter;
        protected ICommonTeamFacade _teamFacade;
        /// <summary>
        /// Provides one pathfinder cache, dynamic-id cache and map-entity cache per team id, and
        /// can reset them all for a new map size.
        /// </summary>
        protected ICacheManager _cacheManager;

        /// <summary>
        /// Created in the constructor with this facade and released in Dispose; RegisterForUpdates
        /// and UnregisterForUpdates pass their callbacks to it.
        /// </summary>
        private MapChangeSubscriber _changeSubscriber;

        public LevelStartInfo StartInfo => _adventureState.LevelState.StartInfo;

        public CommonLevelFacade(
            IAdventureState adventureState,
            IMapManager mapManager,
            IMapProvider mapProvider,
            ICommonMapEntityFacade mapEntityFacade,
            IPathfinder pathfinder,
            ICartographyConverter converter,
            ICommonTeamFacade teamFacade,
            ICacheManager cacheManager
        )
        {
            _adventureState = adventureState;
            _mapManager = mapManager;
            _mapProvider = mapProvider;
            _mapEntityFacade = mapEntityFacade;
            _pathfinder = pathfinder;
            _converter = converter;
            _teamFacade = teamFacade;
            _cacheManager = cacheManager;
            // The subscriber is built last, after every dependency field is assigned, so it
            // receives a facade that is fully set up.
            _changeSubscriber = new MapChangeSubscriber(this);
        }

        public string GetFileName()
        {
            return _adventureState.LevelState.Map.Metadata.PathName;
        }

        public void ReplaceTeamMapExplorationStates(List<MapExploration> teamExplorationStates)
        {
            // The check comes before Clear, so a null argument throws and leaves the current
            // exploration list as it was.
            if (teamExplorationStates == null)
            {
                throw new ArgumentNullException(nameof(teamExplorationStates));
            }

            // Clear followed by AddRange replaces the whole per-team list in place, so code that
            // holds a reference to the list sees the new entries.
            _adventureState.LevelState.Exploration.Clear();
            _adventureState.LevelState.Exploration.AddRange(teamExplorationStates);
        }

        public void AddTeamMapExplorationState(MapExploration teamExplorationState)
        {
            if (teamExplorationState == null)
            {
                throw new ArgumentNullException(nameof(teamExplorationState));
            }
            
            // Nothing checks for an entry that already exists for the same team. The lookups below
            // that use Single throw if a team ends up with two entries.
            _adventureState.LevelState.Exploration.Add(teamExplorationState);
        }

        public void CreateExplorationForTeam(int teamId)
        {
            // The new exploration grid takes the map's current Width and Height. A team that is
            // created before a map with a different size is loaded keeps the old dimensions.
            _adventureState.LevelState.Exploration.Add(new MapExploration(teamId, new Vector2Int(Width, Height)));
        }

        public float GetTravelCost(int teamId, Vector2Int point, bool addExplorationCost = true)
        {
            // Points on or outside the outer border ring count as impassable, and the cache is
            // never asked about them.
            if (!IsPointWithinMapForTravel(point))
            {
                return float.PositiveInfinity;
            }
            
            return _cacheManager.GetPathfinderCache(teamId).GetTravelCost(point, addExplorationCost);
        }

        public bool IsValidMoveDestination(int teamId, Vector2Int point)
        {
            // A point is a valid destination only if its base travel cost, without the exploration
            // surcharge, is finite and the team's dynamic-id cache has nothing recorded there.
            return !float.IsInfinity(GetTravelCost(teamId, point, false)) && !_cacheManager.GetDynamicIdCache(teamId).HasAt(point);
        }

        public bool IsOccupied(int teamId, int2 point)
        {
            // Because && binds tighter than ||, this reads as (inside travel bounds and dynamic-id
            // hit) or map-entity hit. The map-entity cache is asked about the point whether or not
            // it lies inside the travel bounds.
            return IsPointWithinMapForTravel(point) && _cacheManager.GetDynamicIdCache(teamId).HasAt(point) ||
                   _cacheManager.GetMapEntityCache(teamId).HasAt(point.ToVector2Int());
        }

        public float GetStaticTravelCost(int teamId, Vector2Int point)
        {
            // Works like GetTravelCost, but reads the static cost layer, and out-of-bounds points
            // give Mathf.Infinity.
            if (IsPointWithinMapForTravel(point))
            {
                return _cacheManager.GetPathfinderCache(teamId).GetStaticTravelCost(point);
            }

            return Mathf.Infinity;
        }

        public bool IsValidMoveDestinationStatic(int teamId, Vector2Int point)
        {
            return !float.IsInfinity(GetStaticTravelCost(teamId, point));
        }

        public List<Vector2Int> GetLineOfSight(Vector2Int point, float viewRadius)
        {
            // The radius is floored before the circle is built, so a view radius of 3.7 covers the
            // circle of radius 3. The centre point is then appended explicitly.
            var list = PointsInCircle(point, FloorToInt(viewRadius)).Select(t => t.ToVector2Int()).ToList();
            list.Add(point);
            return list;
        }

        public bool IsPointWithinMapForTravel(Vector2Int point)
        {
            // The bounds are exclusive of the outer border. On a 64x64 map, x and y must each be
            // in 1..62, so the 0 and 63 rows and columns never count as travellable.
            return point.x > 0 && point.y > 0 && point.x < Width - 1 && point.y < Height - 1;
        }
        
        /// <summary>
        /// An int2 copy of the same bounds test, used by IsOccupied, which receives an int2 point.
        /// </summary>
        private bool IsPointWithinMapForTravel(int2 point)
        {
            return point.x > 0 && point.y > 0 && point.x < Width - 1 && point.y < Height - 1;
        }
        

        public PathNode[] PointsWithinReach(int teamId, Vector2Int point, float reach, PathfinderCacheType cacheType = PathfinderCacheType.FullPath)
        {
            // Item1 of the tuple says whether the cache had an entry for this point, reach and
            // cache type. Item2 holds the cached nodes, which are cast back to PathNode[].
            var cachedResult = _cacheManager.GetPathfinderCache(teamId).TryGetCachedPointsWithinReach(point, reach, cacheType);
            if (cachedResult.Item1)
            {
                return (PathNode[])cachedResult.Item2;
            }
            
            // On a miss, the pathfinder result is turned into an array and stored under the same
            // key, so a repeated query with the same arguments is served from the cache.
            var result = _pathfinder.PointsInReach(teamId, new int2(point.x, point.y), reach, cacheType).ToArray();
            
            _cacheManager.GetPathfinderCache(teamId).StoreCachedPointsWithinReach(point, reach, cacheType, result);
            
            return result;
        }
        
        public bool IsPointWithinReach(int teamId, Vector2Int from, Vector2Int to, float reach)
        {
            int2 to2 = new int2(to.x, to.y);
            
            // Always asks with the default FullPath cache type and scans the reach set one node at
            // a time. The cost grows with the size of the reachable area.
            var path = PointsWithinReach(teamId, from, reach);

            foreach (var point in path) {
                if (point.point.x == to2.x && point.point.y == to2.y) {
                    return true;
                }
            }
            
            return false;
        }
        
        
        public PathNode[] PointsInPath(int teamId, Vector2Int from, Vector2Int to, PathfinderCacheType cacheType = PathfinderCacheType.FullPath)
        {
            // The callback fires before the cache lookup, so listeners hear about every request,
            // including ones answered from the cache.
            OnPointsInPath?.Invoke(from, to);
            
            var cachedResult = _cacheManager.GetPathfinderCache(teamId).TryGetCachedPointsInPath(from, to, cacheType);
            if (cachedResult.Item1)
            {
                return (PathNode[])cachedResult.Item2;
            }
            
            var result = _pathfinder.PointsInPath(teamId, new int2(from.x, from.y), new int2(to.x, to.y), cacheType).ToArray();
            
            // When a CalculateOnly path ends on a tile whose own travel cost is infinite, the last
            // node gets the cost of the node before it. The total then shows the cost of reaching
            // the tile next to the solid target instead of infinity.
            if (cacheType == PathfinderCacheType.CalculateOnly && result.GetIsValid() && Single.IsInfinity(GetTravelCost(teamId, to, true)))
            {
                result[result.Length - 1].travelCost = result[result.Length - 2].travelCost;
            }

            // The stored result is the one after the adjustment, so cache hits for this key return
            // the adjusted final cost.
            _cacheManager.GetPathfinderCache(teamId).StoreCachedPointsInPath(from, to, cacheType, result);

            return result;
        }

        public PathNode[] PointsInPath(int teamId, Vector2Int from, IMapEntity entity, PathfinderCacheType cacheType = PathfinderCacheType.FullPath)
        {
            // An interactable entity is reached through whichever of its calculated interaction
            // points is cheapest. This branch calls TryGetShortestPathToPoints with its default
            // cache type; the cacheType argument is used only when the entity is not interactable.
            if (entity.TryGetComponent(out IInteractableComponent interactableComponent))
            {
                if (TryGetShortestPathToPoints(teamId, from, interactableComponent.CalculatedInteractionPoints, out _, out var path))
                {
                    return path;
                }
                
                // An interactable entity with no usable interaction point gives an empty path, not
                // a path to its position.
                return Array.Empty<PathNode>();
            }
            
            return PointsInPath(teamId, from, entity.Position, cacheType);
        }

        /// <summary>
        /// Raised from PointsInPath with the from and to points of each request.
        /// </summary>
        public Action<Vector2Int, Vector2Int> OnPointsInPath { get; set; }

        public DebugResult PointsInPathDebug(int teamId, int2 from, int2 to)
        {
            return _pathfinder.PointsInPathDebug(teamId, from, to);
        }

        
        /// <summary>
        /// Both distances come from the cartography converter with the points turned into int2. The
        /// metric is whatever that converter defines.
        /// </summary>
        public int Distance(Vector2Int a, Vector2Int b)
        {
            return _converter.Distance(a.ToInt2(), b.ToInt2());
        }
        
        public int DistancePythagorean(Vector2Int a, Vector2Int b)
        {
            return _converter.DistancePythagorean(a.ToInt2(), b.ToInt2());
        }

        public int2[] PointsInCircle(Vector2Int from, float radius)
        {
            return _converter.PointsInCircle(from.ToInt2(), radius).ToArray();
        }

        public List<Vector2Int> GetExploredPositionsForTeam(int teamId)
        {
            // Single throws if the team has no exploration entry or more than one, so callers must
            // make sure the entry exists first.
            return _adventureState.LevelState.Exploration.Single(x => x.TeamId == teamId).GetExploredPointsAsList();
        }

        public byte[] GetExplorationForTeam(int teamId)
        {
            // Unlike GetExploredPositionsForTeam, a team with no entry gets an empty array here
            // instead of an exception.
            var team = _adventureState.LevelState.Exploration.FirstOrDefault(x => x.TeamId == teamId);

            if (team == null)
            {
                return Array.Empty<byte>();
            }
            
            // Returns the entry's own ExploredTiles array; changes made through it reach the
            // stored exploration.
            return team.ExploredTiles;
        }

        public void ExplorePoint(int teamId, Vector2Int point, int radius = 1)
        {
            // Exploration is shared: the point is explored for every team in the caller's
            // partnership, including the caller, through each team's own entry.
            var partnership = _teamFacade.GetPartnershipByTeamId(teamId);
            var teamsInPartnership = partnership.TeamsInPartnership;

            for (int i = 0; i < teamsInPartnership.Length; i++)
            {
                var teamInPartnershipId = teamsInPartnership[i];

                // First throws if a partner team has no exploration entry. The points that Explore
                // returns are then marked dirty in that team's dynamic-id cache.
                var exploredPoints = _adventureState.LevelState.Exploration.First(x => x.TeamId == teamInPartnershipId).Explore(point, radius);
                _cacheManager.GetDynamicIdCache(teamInPartnershipId).SetAsDirty(exploredPoints);
            }
        }

        public void ExplorePoints(int teamId, IEnumerable<Vector2Int> points, int radius = 1)
        {
            var partnership = _teamFacade.GetPartnershipByTeamId(teamId);
            var teamsInPartnership = partnership.TeamsInPartnership;

            for (int i = 0; i < teamsInPartnership.Length; i++)
            {
                var teamInPartnershipId = teamsInPartnership[i];
                // The entry and the cache are looked up once per partner team. The points sequence
                // is then enumerated again for each partner, so it should be one that can be read
                // more than once.
                var sharedMapExplorationLogic = _adventureState.LevelState.Exploration.First(x => x.TeamId == teamInPartnershipId);
                var dynamicIdCache = _cacheManager.GetDynamicIdCache(teamInPartnershipId);

                foreach (var point in points)
                {
                    var explorePoint = sharedMapExplorationLogic.Explore(point, radius);
                    dynamicIdCache.SetAsDirty(explorePoint);
                }
            }
        }

        /// <summary>
        /// A missing entity is only logged; nothing is explored and no exception is thrown.
        /// </summary>
        public void ExploreMapEntity(int mapEntityId, int teamId = -1, float viewRadiusMultiplier = 1)
        {
            var mapEntity = _mapEntityFacade.Get(mapEntityId);

            if (mapEntity != null)
            {
                ExploreMapEntity(mapEntity, teamId, viewRadiusMultiplier);
                return;
            }
            
            Debug.LogError($"No Map Entity was found with id {mapEntityId}! " + 
                           $"This is probably a race condition and should be investigated.");
        }

        public void ExploreMapEntity(IMapEntity mapEntity, int teamId = -1, float viewRadiusMultiplier = 1)
        {
            // A negative teamId means "use the owner". An owner id outside 0..7 ends the method
            // without exploring anything.
            if (teamId < 0)
            {
                teamId = _mapEntityFacade.GetOwningTeamId(mapEntity.Id);

                if (teamId < 0 || teamId >= 8)
                {
                    return;
                }
            }
            
            int viewRadius = 0;
            
            // The view radius comes from the child component if there is one, otherwise from the
            // claimable component. An entity with neither, or with a radius of zero or less,
            // explores nothing.
            if (mapEntity.TryGetComponent<IIsChildComponent>(out var isChildComponent))
            {
                viewRadius = isChildComponent.ViewRadius;
            }
            else if (mapEntity.TryGetComponent<IClaimableComponent>(out var claimableComponent))
            {
                viewRadius = claimableComponent.ViewRadius;
            }
            
            if (viewRadius <= 0)
            {
                return;
            }

            // Commander spawnpoint entities never reveal anything, even with a positive view
            // radius.
            if (mapEntity.HasComponent<ICommanderSpawnpointComponent>())
            {
                return;
            }
            
            // The multiplier is applied after the zero check, and the result is truncated toward
            // zero. For example, radius 5 with multiplier 0.5 gives 2, and 1 with 0.5 gives 0.
            viewRadius =  (int)(viewRadius * viewRadiusMultiplier);

            // An entity that has blocking points explores around each of them, so a large location
            // reveals the area around its whole footprint, not just around its anchor position.
            if (mapEntity.TryGetComponent<ILocationComponent>(out var locationComponent) && locationComponent.CalculatedBlockingPoints.Length > 0)
            {
                ExplorePoints(teamId, locationComponent.CalculatedBlockingPoints, viewRadius);
                return;
            }
            
            ExplorePoint(teamId, mapEntity.Position, viewRadius);
        }
        
        public void ExploreCommander(ICommanderState commander, float viewRadiusMultiplier = 1)
        {
            // The stat value is scaled first and truncated toward zero only when it is passed on.
            // For example, 4 with multiplier 1.5 explores radius 6, and 3 with 0.5 explores radius
            // 1.
            var viewRadius =  commander.Stats.ViewRadius.GetValue();
            viewRadius *= viewRadiusMultiplier;
            ExplorePoint(commander.TeamId, commander.Position, (int)viewRadius);
        }

        public void UnexplorePoint(int teamId, Vector2Int point, int radius = 1)
        {
            // Unlike ExplorePoint, this affects only the given team and not its partners, and it
            // does not mark any dynamic-id cache points dirty.
            _adventureState.LevelState.Exploration.Single(x => x.TeamId == teamId).Unexplore(point, radius);
        }
        
        public Vector2Int TryGetSpawnPointForMapEntity(int mapEntityId, int teamId)
        {
            var mapEntity = _mapEntityFacade.Get(mapEntityId);

            if (mapEntity == null)
            {
                throw new InvalidOperationException("Cannot find a spawnpoint for a map entity that does not exist! Id:" + mapEntityId);
            }
            
            // This is the default start when the entity has no local interaction points: the
            // position minus Vector2Int.down, which adds one to y.
            var pointBelow = mapEntity.Position - Vector2Int.down;
            
            var interactableComponent = mapEntity.GetComponent<IInteractableComponent>();
            // If the interactable has local interaction points, the search starts from the first
            // of them, offset from the entity's position.
            if (interactableComponent is { LocalInteractionPoints: { Length: > 0 } })
            {
                pointBelow = mapEntity.Position + interactableComponent.LocalInteractionPoints[0];
            }
            
            return TryGetSpawnPoint(pointBelow, DefaultMapEntitySearchOrder, teamId);
        }
        
        public Vector2Int TryGetSpawnPoint(Vector2Int spawnPoint, int teamId)
        {
            // Uses NeighboursRelativeEight from the statically imported VectorExtensions as the
            // expansion order.
            return TryGetSpawnPoint(spawnPoint, NeighboursRelativeEight, teamId);
        }
        
        public Vector2Int TryGetSpawnPoint(Vector2Int spawnPoint, Vector2Int[] neighbourOrder, int teamId)
        {
            // Passes a fresh empty ignore list, so no point is excluded.
            return TryGetSpawnPoint(spawnPoint, neighbourOrder, new List<Vector2Int>(), teamId);
        }

        /// <summary>
        /// Searches outward from spawnPoint in rings (breadth-first) and returns the candidate
        /// whose path back to spawnPoint is cheapest. If nothing is found, it returns
        /// Vector2Int.zero. Point (0,0) lies on the border, so it can never pass
        /// IsValidMoveDestination, and zero can safely mean "not found".
        /// </summary>
        public Vector2Int TryGetSpawnPoint(Vector2Int spawnPoint, Vector2Int[] neighbourOrder, List<Vector2Int> pointsToIgnore, int teamId)
        {
            // If the requested point is free and not ignored, it is returned at once without any
            // search.
            if (IsValidMoveDestination(teamId, spawnPoint) && !pointsToIgnore.Contains(spawnPoint))
            {
                return spawnPoint;
            }

            List<Vector2Int> spawnPointCandidates = new List<Vector2Int> { spawnPoint };

            // Every point that has been queued is recorded here, so a ring never goes back to a
            // point from an earlier ring.
            HashSet<Vector2Int> checkedWorldPoints = new HashSet<Vector2Int> { spawnPoint };

            // Vector2Int.zero doubles as the "none found yet" marker for the stop condition below.
            Vector2Int closestPointWithPath = Vector2Int.zero;

            float cachedTravelCostToSpawnPoint = Single.MaxValue;

            // Each loop pass expands one ring. The search runs at least 3 rings before it can stop
            // on a hit and never more than 80. For example, a hit in ring 1 is returned at the
            // start of pass 4, after rings 2 and 3 have also been checked for a cheaper point.
            int searchDepth = 0;
            int maxSearchDepth = 80;
            int minSearchDepth = 3;

            while (true)
            {
                searchDepth++;

                if (searchDepth > maxSearchDepth || (searchDepth > minSearchDepth && closestPointWithPath != Vector2Int.zero))
                {
                    return closestPointWithPath;
                }

                // The next ring is built from every neighbour offset of every point in the current
                // ring. Points that were already checked are removed, and Distinct drops points
                // reached from two parents.
                var nextCandidates = spawnPointCandidates
                    .SelectMany(worldPoint => neighbourOrder, (worldPoint, neighbour) => worldPoint + neighbour)
                    .Where(neighbourPoint => !checkedWorldPoints.Contains(neighbourPoint))
                    .Distinct()
                    .ToList();

                spawnPointCandidates.Clear();

                foreach (var nextCandidate in nextCandidates)
                {
                    if (IsValidMoveDestination(teamId, nextCandidate) && !pointsToIgnore.Contains(nextCandidate))
                    {
                        // The path runs from the candidate back to spawnPoint in CalculateOnly
                        // mode and calls the pathfinder directly, so this search neither reads nor
                        // fills the facade's path cache.
                        var path = _pathfinder.PointsInPath(teamId, nextCandidate.ToInt2(), spawnPoint.ToInt2(), PathfinderCacheType.CalculateOnly).ToArray();

                        // path[^1] is the last node. Its travelCost is the total cost to reach
                        // spawnPoint, and only a strictly lower total replaces the current best,
                        // so on equal costs the first candidate found is kept.
                        if (path.IsFullyTraversable() && path[^1].travelCost < cachedTravelCostToSpawnPoint)
                        {
                            closestPointWithPath = nextCandidate;
                            cachedTravelCostToSpawnPoint = path[^1].travelCost;
                        }
                    }

                    // Candidates that are invalid or ignored still join the next ring, so the
                    // search can spread past blocked or ignored tiles to free ones beyond them.
                    if (checkedWorldPoints.Add(nextCandidate))
                    {
                        spawnPointCandidates.Add(nextCandidate);
                    }
                }
            }
        }
        
        public (bool, Vector2Int, float, PathNode[]) GetReachablePointInPath(ICommanderState commander, Vector2Int targetPoint)
        {
            var pointsInPath = PointsInPath(commander.TeamId, commander.Position, targetPoint);
            // A target with infinite travel cost is treated as solid, so the search for a stopping
            // point begins one node before it.
            bool isTargetSolid = Single.IsInfinity(GetTravelCost(commander.TeamId, targetPoint, true));
            int2 hostilePointInConnectionToRoute;
            float reachableCostFromPath;
            bool hostilePointWasFound = TryGetLastReachablePointInPath(pointsInPath, commander.TeamId, isTargetSolid, commander.MovesLeft, out hostilePointInConnectionToRoute, out reachableCostFromPath);
            
            var pointTowardsTarget = new Vector2Int(hostilePointInConnectionToRoute.x, hostilePointInConnectionToRoute.y);

            // Item1 is true only if a stopping point was found and it differs from the commander's
            // current tile. Falling back to path[0], the start, therefore counts as "cannot move".
            return (hostilePointWasFound && !commander.Position.Equals(pointTowardsTarget), pointTowardsTarget, reachableCostFromPath, pointsInPath);
        }

        public bool GetIsPointExplored(int teamId, Vector2Int point)
        {
            // These bounds include the border ring, unlike IsPointWithinMapForTravel; any point in
            // 0..Width-1 by 0..Height-1 can be explored.
            if (point.x < 0 || point.y < 0 || point.x >= Width || point.y >= Height)
            {
                return false;
            }

            // A plain loop over the list returns the first entry for the team, and a team with no
            // entry reads as unexplored.
            for (int i = 0; i < _adventureState.LevelState.Exploration.Count; i++)
            {
                if (_adventureState.LevelState.Exploration[i].TeamId == teamId)
                {
                    return _adventureState.LevelState.Exploration[i].IsExplored(point);
                }
            }

            return false;
        }

        /// <summary>
        /// Runs a full PathsInPath query for each target in order and keeps the one whose last
        /// valid end point costs least. The result is true only if some target gave a finite cost.
        /// </summary>
        public bool TryGetShortestPathToPoints(int teamId, Vector2Int from, IReadOnlyList<Vector2Int> to, out Vector2Int destination, out PathNode[] path, PathfinderCacheType cacheType = PathfinderCacheType.FullPath)
        {
            destination = default;
            path = Array.Empty<PathNode>();
            
            float shortestTravelCost = Mathf.Infinity;

            for (var i = 0; i < to.Count; i++)
            {
                var currentPoint = to[i];
                var currentPath = PointsInPath(teamId, from, currentPoint, cacheType);

                if (TryGetLastValidEndPoint(currentPath, teamId, out var endPoint))
                {
                    if (endPoint.travelCost < shortestTravelCost)
                    {
                        destination = to[i];
                        path = currentPath;
                        shortestTravelCost = endPoint.travelCost;
                        
                        // The loop stops early once a path of at most two nodes (start and one
                        // step) or a cost of zero or less is found, because nothing later can beat
                        // it.
                        if (currentPath.Length <= 2 || shortestTravelCost <= 0)
                        {
                            break;
                        }
                    }
                }
            }

            return shortestTravelCost < Mathf.Infinity;
        }

        public bool AreNeighbors(int2 pointA, int2 pointB)
        {
            // Neighbours are points at converter distance exactly 1, so a point is never its own
            // neighbour.
            return _converter.Distance(pointA, pointB) == 1;
        }

        public bool AreNeighbors(Vector2Int pointA, Vector2Int pointB)
        {
            return AreNeighbors(pointA.ToInt2(), pointB.ToInt2());
        }

        public bool HasValidElevationDifference(Vector2Int pointA, Vector2Int pointB)
        {
            byte elevationA = GetElevation(pointA);
            var elevationB = GetElevation(pointB);

            // The bytes are widened to int before subtracting, so the difference can be negative.
            // For example, elevations 3 and 5 give 2, which fails; 4 and 5 pass.
            return Abs(elevationA - elevationB) <= 1;
        }

        public bool AreNeighboursWithValidElevationDifference(Vector2Int pointA, Vector2Int pointB)
        {
            return AreNeighbors(pointA, pointB) && HasValidElevationDifference(pointA, pointB);
        }
        
        public void RegisterForUpdates(Vector2Int position, Action callback)
        {
            _changeSubscriber.RegisterForUpdates(position, callback);
        }

        public void UnregisterForUpdates(Action callback)
        {
            _changeSubscriber.UnregisterForUpdates(callback);
        }

        public PathNode GetClosestReachablePoint(int teamId, Vector2Int from, Vector2Int to, float movesLeft)
        {
            // Runs a fresh path query with the default FullPath cache type and picks the stopping
            // point with the moves given.
            return GetClosestReachablePoint(teamId, from, PointsInPath(teamId, from, to), movesLeft);
        }

        public PathNode GetClosestReachablePoint(int teamId, Vector2Int from, PathNode[] path, float movesLeft)
        {
            if (path.GetIsValid())
            {
                // If the path is invalid or no stopping point is found, the result is the from
                // point with cost 0.
                var isTargetSolid = Single.IsInfinity(GetTravelCost(teamId, path[^1].point.ToVector2Int(), true));
                
                if (TryGetLastReachablePointInPath(path, teamId, isTargetSolid, movesLeft, out int2 hostile, out float reachableCostFromPath))
                {
                    return new PathNode(new int2(hostile.x, hostile.y), reachableCostFromPath);
                }
            }

            return new PathNode(new int2(from.x, from.y), 0);
        }

        public bool HasReachableNeighbour(ICommanderState commander)
        {
            // Runs one full reachable-point query, including a path search, for each neighbouring
            // tile. The first neighbour that can be reached ends the check.
            return commander.Position.GetNeighbourPoints().Any(p => GetReachablePointInPath(commander, p).Item1);
        }

        public void SetMapEntityCachePointAsDirty(Vector2Int point)
        {
            // Dirty marks go to every team's map-entity cache, since a change on the map can
            // affect what each team sees there.
            _cacheManager.AllMapEntityCaches.ForEach(mec => mec.SetPointAsDirty(point));
        }

        public void SetMapEntityCachePointsAsDirty(IEnumerable<Vector2Int> points)
        {
            _cacheManager.AllMapEntityCaches.ForEach(mec => mec.SetPointsAsDirty(points));
        }

        public float3 PointToWorld(int2 point)
        {
            return _converter.PointToWorld(point);
        }

        private float GetSquaredDistance(int2 to, int2 from)
        {
            int x = to.x - from.x;
            int y = to.y - from.y;

            return (x * x) + (y * y);
        }

        /// <summary>
        /// Walks back from the target (or from the node before a solid target) and returns the last
        /// node that the mover can still step onto. A node counts if at least 0.5 moves remain
        /// after reaching the node before it and no dynamic id is at the node. For example, with
        /// costs [0,1,2,3] and 2.2 moves: node 3 leaves 0.2 and is skipped, and node 2 leaves 1.2,
        /// so it is returned with cost 2.
        /// </summary>
        public bool TryGetLastReachablePointInPath(PathNode[] path, int teamId, bool isTargetSolid, float movesLeft, out int2 resultPoint, out float resultCost)
        {
            // An empty path, or fewer than 0.5 moves left, means no step can be taken, and the
            // result is false with a zero point and zero cost.
            if (path.Length == 0 || movesLeft < 0.5f)
            {
                resultPoint = int2.zero;
                resultCost = 0;
                return false;
            }

            var dynamicIdCache = _cacheManager.GetDynamicIdCache(teamId);

            // The loop stops at index 1 and never checks path[0]. The start tile is used only as
            // the fallback after the loop.
            for (int i = path.Length - (isTargetSolid ? 2 : 1); i > 0; i--)
            {
                // Because the check uses the cost to the node before this one, the final step may
                // cost more than the moves left. For example, with 1.6 moves, node 2 (costing 2)
                // is still accepted since 0.6 remains after node 1.
                var movesLeftOnPath = movesLeft - path[i - 1].travelCost;

                if (movesLeftOnPath < 0.5f)
                {
                    continue;
                }
                
                var node = path[i];
                if (!dynamicIdCache.HasAt(node.point))
                {
                    resultPoint = node.point;
                    resultCost = node.travelCost;
                    return true;
                }
            }

            // If every candidate is out of moves or occupied, the result is the start node and
            // true, so callers must compare it with the start position themselves.
            resultPoint = path[0].point;
            resultCost = path[0].travelCost;
            return true;
        }

        /// <summary>
        /// Finds the furthest node that can serve as the end of the path, ignoring moves left.
        /// Nodes with infinite cost and nodes that hold a dynamic id are skipped, and path[0] is
        /// the fallback for any valid path.
        /// </summary>
        public bool TryGetLastValidEndPoint(PathNode[] path, int teamId, out PathNode node)
        {
            if (!path.GetIsValid())
            {
                node = default;
                return false;
            }

            var dynamicIdCache = _cacheManager.GetDynamicIdCache(teamId);

            // The solid-target test here adds the exploration cost, the same as the explicit true
            // passed in GetReachablePointInPath.
            var isTargetSolid = Single.IsInfinity(GetTravelCost(teamId, path[^1].point.ToVector2Int()));
            
            for (int i = path.Length - (isTargetSolid ? 2 : 1); i > 0; i--)
            {
                var currentNode = path[i];
                
                if (Single.IsInfinity(currentNode.travelCost))
                {
                    continue;
                }
                
                if (!dynamicIdCache.HasAt(currentNode.point))
                {
                    node = currentNode;
                    return true;
                }
            }

            node = path[0];
            return true;
        }
        
        public int NumRoundsToReach(PathNode[] path, int teamId, float movementPerRound, bool useFlooredTravelCost = false)
        {
            // int.MaxValue means the path has no valid end point, so it is never reachable.
            int numRounds = int.MaxValue;
                
            if(TryGetLastValidEndPoint(path, teamId, out PathNode endPoint))
            {
                // Rounds are the end cost divided by the movement per round, rounded up. For
                // example, cost 25 with 10 per round gives 3 rounds, and a cost of exactly 20
                // gives 2.
                numRounds = (int)math.ceil((useFlooredTravelCost ? endPoint.flooredTravelCost : endPoint.travelCost) / movementPerRound);
            }

            return numRounds;
        }

        /// <summary>
        /// The members below pass straight through to the map manager, and each index overload
        /// there addresses the same tiles as its position overload.
        /// </summary>
        public int Width => _mapManager.Width;
        public int Height => _mapManager.Height;
        public LevelType MapType => _mapManager.MapType;
        public Action<Vector2Int[]> OnChanged
        {
            get => _mapManager.OnChanged;
            set => _mapManager.OnChanged = value;
        }
        public byte GetTheme(Vector2Int position) => _mapManager.GetTheme(position);
        public byte GetTheme(int index) => _mapManager.GetTheme(index);
        public void SetTheme(Vector2Int position, byte value) => _mapManager.SetTheme(position, value);
        public byte GetType(Vector2Int position) => _mapManager.GetType(position);
        public byte GetType(int index) => _mapManager.GetType(index);
        public void SetType(Vector2Int position, byte value) => _mapManager.SetType(position, value);
        public byte GetCustomType(Vector2Int position) => _mapManager.GetCustomType(position);
        public byte GetCustomType(int index) => _mapManager.GetCustomType(index);
        public void SetCustomType(Vector2Int position, byte value) => _mapManager.SetCustomType(position, value);
        public byte GetElevation(Vector2Int position) => _mapManager.GetElevation(position);
        public byte GetElevation(int index) => _mapManager.GetElevation(index);
        public void SetElevation(Vector2Int position, byte value) => _mapManager.SetElevation(position, value);
        public byte GetDecoration(Vector2Int position) => _mapManager.GetDecoration(position);
        public byte GetDecoration(int index) => _mapManager.GetDecoration(index);
        public void SetDecoration(Vector2Int position, byte value) => _mapManager.SetDecoration(position, value);
        public byte GetEffect(Vector2Int position) => _mapManager.GetEffect(position);
        public byte GetEffect(int index) => _mapManager.GetEffect(index);
        public void SetEffect(Vector2Int position, byte value) => _mapManager.SetEffect(position, value);
        public byte GetWater(Vector2Int position) => _mapManager.GetWater(position);
        public byte GetWater(int index) => _mapManager.GetWater(index);
        public void SetWater(Vector2Int position, byte value) => _mapManager.SetWater(position, value);
        public byte GetStandaloneDecoration(Vector2Int position) => _mapManager.GetStandaloneDecoration(position);
        public byte GetStandaloneDecoration(int index) => _mapManager.GetStandaloneDecoration(index);
        public void SetStandaloneDecoration(Vector2Int position, byte value) => _mapManager.SetStandaloneDecoration(position, value);
        public byte GetVariation(Vector2Int position) => _mapManager.GetVariation(position);
        public byte GetVariation(int index) => _mapManager.GetVariation(index);
        public void SetVariation(Vector2Int position, byte value) => _mapManager.SetVariation(position, value);
        public void AddToVariation(Vector2Int position, int value) => _mapManager.AddToVariation(position, value);
        public byte GetRoad(Vector2Int position) => _mapManager.GetRoad(position);
        public byte GetRoad(int index) => _mapManager.GetRoad(index);
        public void SetRoad(Vector2Int position, byte value) => _mapManager.SetRoad(position, value);
        public byte GetBridge(Vector2Int position) => _mapManager.GetBridge(position);
        public byte GetBridge(int index) => _mapManager.GetBridge(index);
        public void SetBridge(Vector2Int position, byte value) => _mapManager.SetBridge(position, value);
        public float3 GetColor(Vector2Int position) => _mapManager.GetColor(position);
        public float3 GetColor(int index) => _mapManager.GetColor(index);
        public void SetColor(Vector2Int position, float3 value) => _mapManager.SetColor(position, value);
        public int GetColorIndex()  => _mapManager.GetColorIndex();
        public void SetColorIndex(int color) => _mapManager.SetColorIndex(color);
        public void Apply(bool redraw = true) => _mapManager.Apply(redraw);
        public Action<Vector2Int[]> OnElevationChanged { 
            get => _mapManager.OnElevationChanged; 
            set => _mapManager.OnElevationChanged = value; 
        }
        public int2 GetSeedOffset() => _mapManager.GetSeedOffset();

        /// <summary>
        /// Map-replacement notifications belong to the map provider. OnPathfinderCacheReady, below,
        /// is raised only by this facade.
        /// </summary>
        public Action OnMapReplaced { 
            get => _mapProvider.OnMapReplaced;
            set => _mapProvider.OnMapReplaced = value; 
        }
        
        public Action OnPathfinderCacheReady { get; set; }
        
        public MapFormat GetMap() => _mapProvider.GetMap();
        public void ReplaceMap(MapFormat map, bool silent) => ReplaceMap(map, silent, true);

        public void ReplaceMap(MapFormat map, bool silent, bool resetCaches)
        {
            // The provider swaps the map first, and Width and Height are then read for the cache
            // reset, so the caches are sized with the values read after the swap.
            _mapProvider.ReplaceMap(map, silent);
            if (resetCaches)
            {
                _cacheManager.ResetCaches(Width, Height);
                // Listeners hear that the pathfinder cache is ready only when the caches were
                // reset and the replacement was not silent.
                if (!silent)
                {
                    OnPathfinderCacheReady.SafeInvoke();
                }
            }
        }


        public void Dispose()
        {
            // Releases the change subscriber created in the constructor, which also holds the
            // callbacks from RegisterForUpdates.
            _changeSubscriber?.Dispose();
        }

        public IEnumerable<ICommanderState> GetEnemyCommandersInExploredTiles(int teamId)
        {
            // Commanders stored in buildings are not on a tile.
            var partners = _teamFacade.GetPartnershipByTeamId(teamId)?.TeamsInPartnership ?? new[] { teamId };
            // The query runs lazily: exploration, partnership membership and commander state are
            // checked when the result is enumerated, not when this method is called. A team with
            // no partnership falls back to excluding only its own id.
            return _adventureState.Commanders.Where(commander =>
                commander.IsAlive
                && commander.TeamId != teamId
                && !partners.Contains(commander.TeamId)
                && !commander.IsStoredInBuilding()
                && GetIsPointExplored(teamId, commander.Position));
        }
    }
}

/*
 * Finds cheapest paths and reachable areas over one team's tile-cost cache, using Dijkstra's
 * algorithm with a priority queue. Each public call builds a fresh Search that holds per-tile
 * Cost, Previous links and the order in which tiles were settled. The call runs that search and
 * turns the indices back into PathNodes with cumulative costs. FindPath walks Previous back from
 * the target and reverses the result. A blocked target can still be reached through a zero-cost
 * last step. Hex grids also limit elevation change per step, and travel bounds make the map border
 * impassable.
 */
using System;
using System.Collections.Generic;
using Fennelia.Cartography;
using Fennelia.Grid;
using Fennelia.Grid.Pathfinding;
using Fennelia.Pathfinding.Constraints;
using Fennelia.Pathfinding.Cost;
using Fennelia.Pathfinding.Internal;
using Unity.Mathematics;
using Zenject;

namespace Fennelia.Pathfinding
{
    /// <summary>
    /// Dijkstra searches over the tile costs a team's cache provides.
    /// </summary>
    public class Pathfinder : IPathfinder
    {
        private readonly IPathfinderCacheProvider _cacheProvider;
        private readonly TranslatorType _gridType;
        private readonly bool _hasTravelBounds;

        /// <summary>
        /// Zenject uses this constructor. A null converter falls back to a square grid.
        /// </summary>
        [Inject]
        public Pathfinder(IPathfinderCacheProvider cacheProvider, ICartographyConverter converter, bool hasTravelBounds = false)
            : this(cacheProvider, converter != null ? converter.Translator.type : TranslatorType.Square, hasTravelBounds)
        {
        }

        /// <summary>
        /// With travel bounds, as the adventure has them, the outermost row and column are impassable.
        /// </summary>
        public Pathfinder(IPathfinderCacheProvider cacheProvider, TranslatorType gridType, bool hasTravelBounds = false)
        {
            _cacheProvider = cacheProvider;
            _gridType = gridType;
            _hasTravelBounds = hasTravelBounds;
        }

        public IEnumerable<PathNode> PointsInReach(int teamId, int2 point, float reach, PathfinderCacheType cacheType)
        {
            // A new Search per call means no Cost or Previous arrays are shared between queries.
            var search = new Search(_cacheProvider.GetCache(teamId, cacheType), _gridType, _hasTravelBounds);
            var result = new List<PathNode>();
            // A start outside the cache or the map gives an empty list instead of an exception.
            if (!search.Contains(point))
            {
                return result;
            }

            // With no target, Run settles everything within reach. allowBlockedTarget is false, so
            // blocked neighbours are never entered. The start is included even when blocked.
            // SettledOrder is in cost order, so the list starts with the start at cost 0.
            search.Run(point, null, reach, false);
            foreach (var index in search.SettledOrder)
            {
                result.Add(new PathNode(search.PointOf(index), search.Cost[index]));
            }

            return result;
        }

        public IEnumerable<PathNode> PointsInPath(int teamId, int2 from, int2 to, PathfinderCacheType cacheType)
        {
            var search = new Search(_cacheProvider.GetCache(teamId, cacheType), _gridType, _hasTravelBounds);
            // With CalculateOnly, a blocked destination keeps the cost of the way there. Other
            // cache types mark it as infinite.
            return FindPath(search, from, to, cacheType == PathfinderCacheType.CalculateOnly);
        }

        public List<IEnumerable<PathNode>> PointsInPath(int teamId, PathRequest[] requests)
        {
            // A null array gives an empty list. Each request runs its own search, so the results
            // line up with the request order.
            var result = new List<IEnumerable<PathNode>>(requests?.Length ?? 0);
            if (requests == null)
            {
                return result;
            }

            foreach (var request in requests)
            {
                result.Add(PointsInPath(teamId, request.from, request.to, request.cacheType));
            }

            return result;
        }

        public DebugResult PointsInPathDebug(int teamId, int2 from, int2 to)
        {
            // Always uses the Default cache layer, so a blocked destination gets infinite cost, as
            // in a normal search.
            var search = new Search(_cacheProvider.GetCache(teamId, PathfinderCacheType.Default), _gridType, _hasTravelBounds);
            var path = FindPath(search, from, to, false);

            var visited = new List<PathNode>();
            foreach (var index in search.SettledOrder)
            {
                visited.Add(new PathNode(search.PointOf(index), search.Cost[index]));
            }

            // expandedCount equals visited.Count, so it also counts settled tiles that were never
            // expanded, such as a blocked target.
            return new DebugResult
            {
                from = from,
                to = to,
                path = path,
                visited = visited.ToArray(),
                expandedCount = visited.Count
            };
        }

        private static PathNode[] FindPath(Search search, int2 from, int2 to, bool isCalculateOnly)
        {
            if (!search.Contains(from) || !search.Contains(to))
            {
                return Array.Empty<PathNode>();
            }

            var target = search.IndexOf(to);
            var targetBlocked = !search.IsPassable(target);
            // Passing the target index makes Run stop once the target is settled.
            // allowBlockedTarget lets the last step enter it even when it is blocked.
            search.Run(from, target, float.PositiveInfinity, true);
            // A cost that is still infinite means the target was never reached, for example when
            // it is walled off or beyond an elevation step.
            if (float.IsPositiveInfinity(search.Cost[target]))
            {
                return Array.Empty<PathNode>();
            }

            var path = new List<PathNode>();
            // The start's Previous stays -1, which ends the walk. The list is built from target to
            // start and then reversed.
            for (var index = target; index >= 0; index = search.Previous[index])
            {
                path.Add(new PathNode(search.PointOf(index), search.Cost[index]));
            }

            path.Reverse();

            // A blocked destination ends the path; its node reports that it can't be entered, but
            // for a calculation it keeps the cost of the way there.
            if (targetBlocked && !isCalculateOnly && path.Count > 1)
            {
                // Only reached when the path has a step before the target, so a path whose start
                // is the target keeps cost 0. PathNode is a struct, so the copy is changed and
                // written back.
                var last = path[path.Count - 1];
                last.travelCost = float.PositiveInfinity;
                path[path.Count - 1] = last;
            }

            return path.ToArray();
        }

        /// <summary>
        /// State of one search over one cost array.
        /// </summary>
        private sealed class Search
        {
            private readonly PathfinderCache _cache;
            private readonly Translator _translator;
            private readonly bool _hasTravelBounds;

            /// <summary>
            /// Both arrays are indexed like cache.Array. Unreached tiles stay at infinity and -1.
            /// </summary>
            public readonly float[] Cost;
            public readonly int[] Previous;
            public readonly List<int> SettledOrder = new List<int>();

            public Search(PathfinderCache cache, TranslatorType gridType, bool hasTravelBounds)
            {
                _cache = cache;
                _hasTravelBounds = hasTravelBounds;
                _translator = new Translator { type = gridType, size = cache.Dimensions };

                // A null cache array gives empty arrays. Contains then rejects every point, so no
                // public call indexes them.
                var length = cache.Array?.Length ?? 0;
                Cost = new float[length];
                Previous = new int[length];
                for (var i = 0; i < length; i++)
                {
                    Cost[i] = float.PositiveInfinity;
                    Previous[i] = -1;
                }
            }

            public bool Contains(int2 point) => _cache.Array != null && _cache.Contains(point) && _translator.IsWithinMap(point);

            public int IndexOf(int2 point) => _cache.IndexOf(point);

            /// <summary>
            /// Row-major layout: with width 10, index 23 is point (3, 2).
            /// </summary>
            public int2 PointOf(int index) => new int2(index % _cache.Dimensions.x, index / _cache.Dimensions.x);

            /// <summary>
            /// With travel bounds, border tiles count as blocked even when the cache marks them
            /// passable.
            /// </summary>
            public bool IsPassable(int index) => _cache.Array[index].IsPassable && (!_hasTravelBounds || IsWithinTravelBounds(PointOf(index)));

            // As CommonLevelFacade.IsPointWithinMapForTravel, the outermost row and column excluded.
            private bool IsWithinTravelBounds(int2 p) => p.x > 0 && p.y > 0 && p.x < _cache.Dimensions.x - 1 && p.y < _cache.Dimensions.y - 1;

            /// <summary>
            /// Settles tiles in order of cost from the start until the target is settled or nothing
            /// is left. A step is taken only from a tile that leaves at least half a move of maxCost,
            /// as CommonLevelFacade.TryGetLastReachablePointInPath allows it.
            /// </summary>
            public void Run(int2 start, int? target, float maxCost, bool allowBlockedTarget)
            {
                // Relies on Cost starting at infinity and Previous at -1, so each Search is run
                // once.
                var startIndex = IndexOf(start);
                var settled = new bool[Cost.Length];
                var open = new PriorityQueue<int, float>(256);

                Cost[startIndex] = 0f;
                open.Enqueue(startIndex, 0f);

                while (open.TryDequeue(out var current, out var priority))
                {
                    // The queue can hold older, costlier entries for a tile whose cost was lowered
                    // later. These are skipped here instead of being removed from the queue.
                    if (settled[current] || priority > Cost[current])
                    {
                        continue;
                    }

                    settled[current] = true;
                    SettledOrder.Add(current);

                    if (target.HasValue && current == target.Value)
                    {
                        break;
                    }

                    // A blocked target is a dead end, and so is a tile that leaves under half a move.
                    if (current != startIndex && !IsPassable(current) || Cost[current] > maxCost - 0.5f)
                    {
                        // Precedence reads this as (not the start and blocked) or over budget. A
                        // blocked start still expands. With maxCost 3, a tile at cost 2.5 expands
                        // but one at 2.6 does not. Tiles entered from an expanding tile are
                        // settled whatever their cost.
                        continue;
                    }

                    var point = PointOf(current);
                    for (var n = 0; n < _translator.diagonalNeighborCount; n++)
                    {
                        var next = _translator.GetDiagonalNeighbor(point, n);
                        if (!Contains(next))
                        {
                            continue;
                        }

                        var nextIndex = IndexOf(next);
                        if (settled[nextIndex])
                        {
                            continue;
                        }

                        // A blocked tile may be entered only when it is this search's own target
                        // and the caller allowed it.
                        var stepCost = GetStepCost(point, next, current, nextIndex,
                                                   allowBlockedTarget && target.HasValue && nextIndex == target.Value);
                        if (float.IsPositiveInfinity(stepCost))
                        {
                            continue;
                        }

                        var cost = Cost[current] + stepCost;
                        // The strict comparison keeps the first predecessor found on ties. A
                        // re-enqueue leaves the old entry behind, to be skipped at dequeue.
                        if (cost < Cost[nextIndex])
                        {
                            Cost[nextIndex] = cost;
                            Previous[nextIndex] = current;
                            open.Enqueue(nextIndex, cost);
                        }
                    }
                }
            }

            private float GetStepCost(int2 from, int2 to, int fromIndex, int toIndex, bool isBlockedGoalAllowed)
            {
                var destination = _cache.Array[toIndex];

                // On hex grids, elevations more than MaxStep apart block the step both ways, for
                // example 0 to 2. This is checked before blockage, so it also applies to a blocked
                // goal.
                if (_translator.IsHex && !ElevationConstraint.Allows(_cache.Array[fromIndex].elevation, destination.elevation))
                {
                    return float.PositiveInfinity;
                }

                if (!IsPassable(toIndex))
                {
                    // Reaching a blocked goal is ranked by the way there alone.
                    return isBlockedGoalAllowed ? 0f : float.PositiveInfinity;
                }

                var isDiagonal = GridMoves.IsDiagonal(_translator, from, to);
                if (isDiagonal && IsPassable(fromIndex))
                {
                    // A diagonal step may not squeeze between two blocked tiles, unless it leaves a
                    // blocked start, as a step into a blocked goal may.
                    var (sideA, sideB) = GridMoves.GetCornerTiles(from, to);
                    // IsOpen needs the tile inside the map, so a corner off the map counts as
                    // closed. At the edge, a diagonal therefore needs its inner corner open.
                    if (!IsOpen(sideA) && !IsOpen(sideB))
                    {
                        return float.PositiveInfinity;
                    }
                }

                // Entering a tile of cost 2 diagonally costs 2.8; entering it straight costs 2.
                return StepCost.Get(destination.travelCost, isDiagonal);
            }

            private bool IsOpen(int2 point) => Contains(point) && IsPassable(IndexOf(point));
        }
    }
}

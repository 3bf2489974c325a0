/*
 * Builds a square map from a layout in stages that depend on each other's output. PlaceOrigins
 * picks an origin tile for each spawned node and child and collects the passages between them.
 * AssignRegions gives each inner tile to a weighted-nearest origin. OpenPassages routes each
 * passage with a cheapest-path search, writes road types, and records gates and guards. FindEdges
 * marks obstacle tiles while sparing roads, gates and origins; PlacePortals and
 * FindItemSpawnPoints then avoid those marks. The stages share _seeds, _passages, _gates, _isEdge
 * and the Result arrays. All random choices come from translator.random, so the same seed, layout
 * and settings repeat the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Grid;
using Fennelia.MapGenerator.CartogramOutlines;
using Fennelia.MapGenerator.Common;
using Fennelia.MapGenerator.UVX;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Lays out a random map from a layout; Generate runs the steps one by one so a caller can
    /// spread the work over frames.
    /// </summary>
    public class RandomMapGenerator : IDisposable
    {
        /// <summary>
        /// Side used when neither sizeOverride nor size is positive.
        /// </summary>
        private const int DefaultSize = 72;

        /// <summary>
        /// Grid of the generated map; its random stream drives every choice, so the same seed
        /// gives the same map.
        /// </summary>
        public Translator translator;

        private readonly MapGeneratorLayout _layout;
        private readonly MapGeneratorSettings _settings;
        private readonly int[] _gameModes;
        private readonly int _edgeWidth;
        private readonly int _size;

        /// <summary>
        /// One entry per spawned node or child, in spawn order; lookups by id take the first match.
        /// </summary>
        private readonly List<Seed> _seeds = new List<Seed>();
        private readonly List<Passage> _passages = new List<Passage>();
        /// <summary>
        /// Gate tile plus the half-width of the square kept clear around it.
        /// </summary>
        private readonly List<(int2 point, int radius)> _gates = new List<(int2, int)>();
        /// <summary>
        /// Marks tiles taken by obstacles or portals; read by the portal spot search, by item spawn
        /// filtering and by the crowding count.
        /// </summary>
        private bool[] _isEdge;
        private bool _disposed;

        public RandomMapGenerator(uint seed, byte size, int edgeWidth, MapGeneratorLayout layout, int2 sizeOverride,
                                  MapGeneratorSettings settings, int[] gameModes)
        {
            _layout = layout;
            _settings = settings ?? new MapGeneratorSettings();
            _gameModes = gameModes ?? Array.Empty<int>();
            // A negative edge width is treated as no edge.
            _edgeWidth = Math.Max(0, edgeWidth);

            // The override counts only when both sides are positive, and its larger side keeps the
            // map square: override (60, 80) with size 50 gives 80.
            var side = sizeOverride.x > 0 && sizeOverride.y > 0 ? Math.Max(sizeOverride.x, sizeOverride.y) : size;
            _size = side > 0 ? side : DefaultSize;

            translator = new Translator
            {
                type = TranslatorType.Square,
                size = new int2(_size, _size),
                random = new Unity.Mathematics.Random(seed == 0 ? 1u : seed)
            };

            // tileRegions and roads hold size² entries, indexed through translator.PointToIndex.
            Result = new MapGeneratorResult
            {
                size = translator.size,
                translator = translator,
                tileRegions = new int[_size * _size],
                roads = new RoadTile[_size * _size]
            };
            _isEdge = new bool[_size * _size];
        }

        public MapGeneratorResult Result { get; }

        /// <summary>
        /// Each yield hands control back to the caller, so the caller must run the enumerator to
        /// its end for Result to be complete; stopping early leaves the later arrays empty.
        /// </summary>
        public IEnumerator Generate()
        {
            PlaceOrigins();
            yield return null;
            AssignRegions();
            yield return null;
            OpenPassages();
            yield return null;
            FindEdges();
            yield return null;
            PlacePortals();
            yield return null;
            FindItemSpawnPoints();
            // Stores the translator again so Result holds it as it stands after all random draws.
            Result.translator = translator;
        }

        /// <summary>
        /// Repeated calls do nothing. Only working state is cleared; Result is kept.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _seeds.Clear();
            _passages.Clear();
            _gates.Clear();
            _isEdge = Array.Empty<bool>();
        }

        private void PlaceOrigins()
        {
            // Origins are kept between edgeWidth + 2 and size - edgeWidth - 3, so size 72 with
            // edge 4 gives 6 to 65; Clamp collapses an empty range to low.
            var low = _edgeWidth + 2;
            var high = _size - _edgeWidth - 3;

            foreach (var node in _layout.nodes ?? Array.Empty<MapGeneratorLayoutNode>())
            {
                // The conditions short-circuit, so the spawn roll happens only for nodes that pass
                // the earlier checks, and a chance of 1 or more draws nothing. Changing this order
                // changes every later random value.
                if (!node.shouldSpawn || !IsInGameMode(node.gameMode) || !translator.random.Chance(node.spawnChance))
                {
                    continue;
                }

                // A max below min collapses to min, so an inverted rectangle puts the origin at
                // minPoint on that axis.
                var uv = new float2(translator.random.NextFloat(node.minPoint.x, Math.Max(node.minPoint.x, node.maxPoint.x)),
                                    translator.random.NextFloat(node.minPoint.y, Math.Max(node.minPoint.y, node.maxPoint.y)));
                var point = Clamp(LayoutSpace.ToTile(uv, _size), low, high);
                // The parent's index is taken before its children are added, so each child passage
                // refers to this node.
                var parentIndex = _seeds.Count;
                _seeds.Add(new Seed(node.id, point, node.fill, node.player, node.group, node.difficultyModifier));

                for (var i = 0; i < node.children.count; i++)
                {
                    var child = node.children[i];
                    if (!IsInGameMode(child.gameMode) || !translator.random.Chance(child.spawnChance))
                    {
                        continue;
                    }

                    var growth = translator.random.NextFloat(Math.Min(child.parentGrowthBeforeBirth.x, child.parentGrowthBeforeBirth.y),
                                                             Math.Max(child.parentGrowthBeforeBirth.x, child.parentGrowthBeforeBirth.y));
                    // Example: size 72, childDistance 0.2 and growth 0.5 give 7.2 tiles; growth
                    // 0.1 is floored to 0.25, giving 3.6. No child is ever closer than 3 tiles
                    // before clamping.
                    var distance = Math.Max(3f, _size * _settings.childDistance * Math.Max(0.25f, growth));
                    var angle = translator.random.NextFloat(0f, (float)(Math.PI * 2));
                    // The child lands in a random direction; clamping can pull it closer to the
                    // parent or onto another origin.
                    var childPoint = Clamp(new int2(point.x + (int)Math.Round(Math.Cos(angle) * distance),
                                                    point.y + (int)Math.Round(Math.Sin(angle) * distance)), low, high);

                    _seeds.Add(new Seed(child.id, childPoint, child.fill, child.player, child.group, child.difficultyModifier));
                    // Each spawned child gets a narrow passage from its parent, built from the
                    // child's road and guard settings.
                    _passages.Add(new Passage(_seeds[parentIndex].id, child.id, child.road, child.guardChance, child.difficulty,
                                              child.guardTier, false));
                }
            }

            // Connections are kept whether or not their nodes spawned; OpenPassages later drops
            // those whose ends are missing.
            foreach (var connection in _layout.connections ?? Array.Empty<MapGeneratorLayoutConnection>())
            {
                if (translator.random.Chance(connection.spawnChance))
                {
                    _passages.Add(new Passage(connection.nodeFrom, connection.nodeTo, connection.road, connection.guardChance,
                                              connection.difficulty, connection.guardTier, connection.wide));
                }
            }

            Result.origins = _seeds.Select(s => new RegionOrigin { point = s.point, region = s.id, player = s.player }).ToArray();
        }

        /// <summary>
        /// Each land tile goes to the origin with the smallest distance divided by the square root of
        /// its fill.
        /// </summary>
        private void AssignRegions()
        {
            for (var y = 0; y < _size; y++)
            {
                for (var x = 0; x < _size; x++)
                {
                    var index = translator.PointToIndex(x, y);
                    // Tiles inside the edge band, or every tile when nothing spawned, stay region
                    // 0.
                    if (x < _edgeWidth || y < _edgeWidth || x >= _size - _edgeWidth || y >= _size - _edgeWidth || _seeds.Count == 0)
                    {
                        Result.tileRegions[index] = 0;
                        continue;
                    }

                    var best = 0;
                    var bestScore = float.MaxValue;
                    foreach (var seed in _seeds)
                    {
                        var dx = x - seed.point.x;
                        var dy = y - seed.point.y;
                        // Fill is floored at 0.05. Example: a tile 10 away from a fill-4 origin
                        // scores 5, while 6 away from a fill-1 origin scores 6, so the larger
                        // region wins. Ties keep the earlier seed, because the comparison is
                        // strict.
                        var score = (float)Math.Sqrt(dx * dx + dy * dy) / (float)Math.Sqrt(Math.Max(0.05f, seed.fill));
                        if (score < bestScore)
                        {
                            bestScore = score;
                            best = seed.id;
                        }
                    }

                    Result.tileRegions[index] = best;
                }
            }
        }

        /// <summary>
        /// Each passage runs the cheapest way between two origins; its gate gets a guard, the way a road.
        /// </summary>
        private void OpenPassages()
        {
            var guards = new List<GuardSpawnPoint>();
            foreach (var passage in _passages)
            {
                var from = _seeds.FindIndex(s => s.id == passage.from);
                var to = _seeds.FindIndex(s => s.id == passage.to);
                // A passage whose end did not spawn, or whose two ends share an id, gets no way
                // and no guard.
                if (from < 0 || to < 0 || from == to)
                {
                    continue;
                }

                var path = FindWay(_seeds[from].point, _seeds[to].point, passage.from, passage.to);
                if (path.Count == 0)
                {
                    continue;
                }

                // The gate is the last tile of the way still in the from region before the way
                // first leaves it: for regions A, A, A, B, B it is the third tile. A way that
                // never leaves gives the goal tile.
                var gate = path[path.Count - 1];
                for (var i = 1; i < path.Count; i++)
                {
                    if (Result.tileRegions[translator.PointToIndex(path[i])] != passage.from)
                    {
                        gate = path[i - 1];
                        break;
                    }
                }

                // Road values above Cobblestone are capped to Cobblestone.
                var type = (RoadType)Math.Min(passage.road, (int)RoadType.Cobblestone);
                foreach (var point in path)
                {
                    var index = translator.PointToIndex(point);
                    // Where ways overlap, a tile's road type only rises. A type is written on each
                    // tile of the way whatever the road value, so TryFindFreeSpot, which wants no
                    // type at all, avoids every way.
                    if (Result.roads[index].type == null || Result.roads[index].type < type)
                    {
                        Result.roads[index].type = type;
                    }
                }

                // IsNearGate tests a square, so a wide gate clears 7×7 tiles and a normal one 5×5.
                _gates.Add((gate, passage.wide ? 3 : 2));
                // A guard entry is added for every routed passage, even when the roll leaves it
                // invalid; the guard roll and the difficulty roll are drawn in that order.
                guards.Add(new GuardSpawnPoint
                {
                    point = gate,
                    isValidGuard = translator.random.Chance(passage.guardChance),
                    difficulty = translator.random.NextInRange(passage.difficulty),
                    guardTier = passage.guardTier
                });
            }

            Result.guards = guards.ToArray();
        }

        /// <summary>
        /// Dijkstra search over the translator's neighbours that never enters region-0 tiles. It
        /// returns the way from start to goal, both included, or an empty list when the goal cannot
        /// be reached.
        /// </summary>
        private List<int2> FindWay(int2 start, int2 goal, int regionA, int regionB)
        {
            var length = _size * _size;
            var cost = new float[length];
            var previous = new int[length];
            for (var i = 0; i < length; i++)
            {
                cost[i] = float.PositiveInfinity;
                previous[i] = -1;
            }

            var open = new PriorityQueue<int, float>();
            var startIndex = translator.PointToIndex(start);
            var goalIndex = translator.PointToIndex(goal);
            cost[startIndex] = 0f;
            open.Enqueue(startIndex, 0f);

            while (open.TryDequeue(out var current, out var priority))
            {
                // Stale queue entries left by later cost improvements are skipped instead of being
                // removed from the queue.
                if (priority > cost[current])
                {
                    continue;
                }

                // Stopping once the goal is dequeued is sound because its cost is final at that
                // point.
                if (current == goalIndex)
                {
                    break;
                }

                var point = translator.IndexToPoint(current);
                for (var n = 0; n < translator.neighborCount; n++)
                {
                    var next = translator.GetNeighbor(point, n);
                    if (!translator.IsWithinMap(next))
                    {
                        continue;
                    }

                    var nextIndex = translator.PointToIndex(next);
                    var region = Result.tileRegions[nextIndex];
                    if (region == 0)
                    {
                        continue;
                    }

                    // Existing roads are cheap to share; other regions' land is expensive to cross.
                    var step = region == regionA || region == regionB ? 1f : 8f;
                    // Halving the cost on tiles already carrying a road makes later passages merge
                    // onto earlier ones, so passage order shapes the road network.
                    if (Result.roads[nextIndex].type > RoadType.None)
                    {
                        step *= 0.5f;
                    }

                    var total = cost[current] + step;
                    if (total < cost[nextIndex])
                    {
                        cost[nextIndex] = total;
                        previous[nextIndex] = current;
                        open.Enqueue(nextIndex, total);
                    }
                }
            }

            var path = new List<int2>();
            if (float.IsPositiveInfinity(cost[goalIndex]))
            {
                return path;
            }

            // Walks the predecessors back from the goal until the start, whose predecessor is -1.
            for (var index = goalIndex; index >= 0; index = previous[index])
            {
                path.Add(translator.IndexToPoint(index));
            }

            path.Reverse();
            return path;
        }

        /// <summary>
        /// Borders towards the outside become Outer edges, borders between regions Border edges
        /// (except at gates and on roads), and a few scattered tiles Inner edges.
        /// </summary>
        private void FindEdges()
        {
            var edges = new List<EdgeSpawnPoint>();
            for (var y = 0; y < _size; y++)
            {
                for (var x = 0; x < _size; x++)
                {
                    var point = new int2(x, y);
                    var index = translator.PointToIndex(point);
                    // Roads, gate squares and origin circles stay free of obstacles, so passages
                    // remain open and origins remain reachable.
                    if (Result.tileRegions[index] == 0 || Result.roads[index].type > RoadType.None || IsNearGate(point) || IsNearOrigin(point))
                    {
                        continue;
                    }

                    RegionLocation type;
                    if (RegionOutline.IsOutline(Result.tileRegions, translator, point, out var other))
                    {
                        // When RegionOutline reports an outline tile, the neighbouring region it
                        // gives sets the kind: 0 means Outer, anything else means Border.
                        type = other == 0 ? RegionLocation.Outer : RegionLocation.Border;
                    }
                    else if (translator.random.Chance(_settings.innerObstacleChance))
                    {
                        type = RegionLocation.Inner;
                    }
                    else
                    {
                        continue;
                    }

                    // The mark is read by portal placement, item spawn filtering and the crowding
                    // count.
                    _isEdge[index] = true;
                    edges.Add(new EdgeSpawnPoint { point = point, type = type });
                }
            }

            Result.edges = edges.ToArray();
        }

        private void PlacePortals()
        {
            var portals = new List<PortalSpawnPoint>();
            foreach (var portal in _layout.portals ?? Array.Empty<MapGeneratorLayoutPortal>())
            {
                var seedIndex = _seeds.FindIndex(s => s.id == portal.nodeFrom);
                // A portal whose region did not spawn is skipped before its chance is rolled, so
                // it consumes no random draw.
                if (seedIndex < 0 || !translator.random.Chance(portal.spawnChance))
                {
                    continue;
                }

                if (!TryFindFreeSpot(_seeds[seedIndex], out var point))
                {
                    continue;
                }

                var targets = new int[8];
                for (var i = 0; i < targets.Length; i++)
                {
                    // All eight slots are copied, including unused -1 slots.
                    targets[i] = portal.portalTo[i];
                }

                // Marking the portal tile keeps later portals and item spawn points off it and
                // counts it toward crowding.
                _isEdge[translator.PointToIndex(point)] = true;
                portals.Add(new PortalSpawnPoint
                {
                    point = point,
                    id = portal.id,
                    to = targets,
                    difficulty = translator.random.NextInRange(portal.difficulty),
                    tier = portal.guardTier
                });
            }

            Result.portalSpawnPoints = portals.ToArray();
        }

        /// <summary>
        /// A free tile of the seed's region a few steps from its origin, tried at random.
        /// </summary>
        private bool TryFindFreeSpot(Seed seed, out int2 point)
        {
            // Up to 64 tries, each at 4 to 8 tiles (NextInt's upper bound is exclusive) in a
            // random direction. The tile must belong to the same region, carry no edge mark and no
            // road type, and lie outside every gate square.
            for (var attempt = 0; attempt < 64; attempt++)
            {
                var distance = translator.random.NextInt(4, 9);
                var angle = translator.random.NextFloat(0f, (float)(Math.PI * 2));
                point = new int2(seed.point.x + (int)Math.Round(Math.Cos(angle) * distance),
                                 seed.point.y + (int)Math.Round(Math.Sin(angle) * distance));
                if (!translator.IsWithinMap(point))
                {
                    continue;
                }

                var index = translator.PointToIndex(point);
                if (Result.tileRegions[index] == seed.id && !_isEdge[index] && Result.roads[index].type == null && !IsNearGate(point))
                {
                    return true;
                }
            }

            // On failure the origin is returned with false, and the caller drops the portal.
            point = seed.point;
            return false;
        }

        private void FindItemSpawnPoints()
        {
            // Candidates sit on a grid with at least 2 tiles of spacing, starting at half the
            // spacing: spacing 4 gives rows and columns 2, 6, 10 and so on.
            var spacing = Math.Max(2, _settings.itemSpawnSpacing);
            // Map centre in tile coordinates, 35.5 for size 72.
            var center = new float2((_size - 1) * 0.5f, (_size - 1) * 0.5f);
            var spawnPoints = new List<ItemSpawnPoint>();

            for (var gy = spacing / 2; gy < _size; gy += spacing)
            {
                for (var gx = spacing / 2; gx < _size; gx += spacing)
                {
                    // Each candidate is jittered by -1, 0 or +1 per axis, and both draws happen
                    // before any test, so each grid cell consumes two draws.
                    var point = new int2(gx + translator.random.NextInt(-1, 2), gy + translator.random.NextInt(-1, 2));
                    if (!translator.IsWithinMap(point))
                    {
                        continue;
                    }

                    var index = translator.PointToIndex(point);
                    var region = Result.tileRegions[index];
                    var seedIndex = _seeds.FindIndex(s => s.id == region);
                    if (region == 0 || seedIndex < 0 || _isEdge[index] || Result.roads[index].type > RoadType.None || IsNearGate(point))
                    {
                        continue;
                    }

                    var seed = _seeds[seedIndex];
                    // Spots within originClearRadius of their own origin are left free.
                    if (Distance(point, seed.point) <= _settings.originClearRadius)
                    {
                        continue;
                    }

                    spawnPoints.Add(new ItemSpawnPoint
                    {
                        point = point,
                        region = region,
                        group = seed.group,
                        player = seed.player,
                        difficultyModifier = seed.difficultyModifier,
                        distanceFromRegionOrigin = Distance(point, seed.point),
                        regionLocation = GetRegionLocation(point, region),
                        areaLocation = GetAreaLocation(point),
                        direction = GetDirection(point, seed.point, center),
                        isCrowded = CountEdges(point, 2) >= _settings.crowdedThreshold
                    });
                }
            }

            Result.itemSpawnPoints = spawnPoints.ToArray();
        }

        /// <summary>
        /// Roads count only within one tile, while outside and other-region tiles count within two.
        /// The tests apply in this order: road, map edge, outside, other region, open ground.
        /// </summary>
        private RegionLocation GetRegionLocation(int2 point, int region)
        {
            var nearRoad = false;
            var nearOutside = false;
            var nearOtherRegion = false;
            for (var dy = -2; dy <= 2; dy++)
            {
                for (var dx = -2; dx <= 2; dx++)
                {
                    var p = new int2(point.x + dx, point.y + dy);
                    if (!translator.IsWithinMap(p))
                    {
                        continue;
                    }

                    var index = translator.PointToIndex(p);
                    if (Math.Abs(dx) <= 1 && Math.Abs(dy) <= 1 && Result.roads[index].type > RoadType.None)
                    {
                        nearRoad = true;
                    }

                    var other = Result.tileRegions[index];
                    nearOutside |= other == 0;
                    nearOtherRegion |= other != 0 && other != region;
                }
            }

            if (nearRoad)
            {
                return RegionLocation.NextToRoad;
            }

            var fromMapEdge = Math.Min(Math.Min(point.x, point.y), Math.Min(_size - 1 - point.x, _size - 1 - point.y));
            // Example: with size 72 and edgeWidth 4, any spot 6 or fewer tiles from a map side is
            // MapEdge.
            if (fromMapEdge <= _edgeWidth + 2)
            {
                return RegionLocation.MapEdge;
            }

            if (nearOutside)
            {
                return RegionLocation.AreaEdge;
            }

            return nearOtherRegion ? RegionLocation.RegionEdge : RegionLocation.OutInTheOpen;
        }

        private AreaLocation GetAreaLocation(int2 point)
        {
            var uv = LayoutSpace.ToUV(point, _size);
            // Corner requires both axes outside the middle half; Edge requires one axis in the
            // outer 15%. A spot at (0.2, 0.5) therefore gets None.
            var outerX = uv.x < 0.25f || uv.x > 0.75f;
            var outerY = uv.y < 0.25f || uv.y > 0.75f;
            if (outerX && outerY)
            {
                return AreaLocation.Corner;
            }

            if (uv.x < 0.15f || uv.x > 0.85f || uv.y < 0.15f || uv.y > 0.85f)
            {
                return AreaLocation.Edge;
            }

            return AreaLocation.None;
        }

        /// <summary>
        /// Inward when the spot is clearly nearer the map centre than its origin, Outward when clearly
        /// farther, Across otherwise.
        /// </summary>
        private static Direction GetDirection(int2 point, int2 origin, float2 center)
        {
            var pointToCenter = Distance(new float2(point.x, point.y), center);
            var originToCenter = Distance(new float2(origin.x, origin.y), center);
            // The 2-tile margin keeps spots at about the origin's distance from the centre as
            // Across: with an origin 10 tiles from the centre, a spot 7 away is Inward and one 11
            // away is Across.
            if (pointToCenter < originToCenter - 2f)
            {
                return Direction.Inward;
            }

            return pointToCenter > originToCenter + 2f ? Direction.Outward : Direction.Across;
        }

        private int CountEdges(int2 point, int radius)
        {
            var count = 0;
            for (var dy = -radius; dy <= radius; dy++)
            {
                for (var dx = -radius; dx <= radius; dx++)
                {
                    var p = new int2(point.x + dx, point.y + dy);
                    if (translator.IsWithinMap(p) && _isEdge[translator.PointToIndex(p)])
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        private bool IsNearGate(int2 point)
        {
            foreach (var gate in _gates)
            {
                // A square test, so a gate clears all tiles within radius on both axes.
                if (Math.Abs(point.x - gate.point.x) <= gate.radius && Math.Abs(point.y - gate.point.y) <= gate.radius)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsNearOrigin(int2 point)
        {
            foreach (var seed in _seeds)
            {
                // Clears the circle around every origin, not only the tile's own.
                if (Distance(point, seed.point) <= _settings.originClearRadius)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A node takes part when no game mode is asked for or when one of its listed modes is.
        /// </summary>
        private bool IsInGameMode(Fennelia.Collections.NativeCollection8<int> modes)
        {
            if (_gameModes.Length == 0)
            {
                return true;
            }

            // All eight slots are checked, and negative entries mark unused slots.
            for (var i = 0; i < 8; i++)
            {
                if (modes[i] >= 0 && Array.IndexOf(_gameModes, modes[i]) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        private static int2 Clamp(int2 point, int low, int high)
        {
            // An empty range collapses to low, so every point clamps to (low, low).
            if (high < low)
            {
                high = low;
            }

            return new int2(Math.Max(low, Math.Min(high, point.x)), Math.Max(low, Math.Min(high, point.y)));
        }

        private static float Distance(int2 a, int2 b) => Distance(new float2(a.x, a.y), new float2(b.x, b.y));

        private static float Distance(float2 a, float2 b)
        {
            var dx = a.x - b.x;
            var dy = a.y - b.y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Snapshot of a spawned node or child, holding its origin tile and the values later copied
        /// into spawn points.
        /// </summary>
        private readonly struct Seed
        {
            public readonly int id;
            public readonly int2 point;
            public readonly float fill;
            public readonly byte player;
            public readonly int group;
            public readonly float difficultyModifier;

            public Seed(int id, int2 point, float fill, byte player, int group, float difficultyModifier)
            {
                this.id = id;
                this.point = point;
                this.fill = fill;
                this.player = player;
                this.group = group;
                this.difficultyModifier = difficultyModifier;
            }
        }

        /// <summary>
        /// A passage to route, naming its end regions by id rather than by seed index.
        /// </summary>
        private readonly struct Passage
        {
            public readonly int from;
            public readonly int to;
            public readonly int road;
            public readonly float guardChance;
            public readonly int2 difficulty;
            public readonly GuardTier guardTier;
            public readonly bool wide;

            public Passage(int from, int to, int road, float guardChance, int2 difficulty, GuardTier guardTier, bool wide)
            {
                this.from = from;
                this.to = to;
                this.road = road;
                this.guardChance = guardChance;
                this.difficulty = difficulty;
                this.guardTier = guardTier;
                this.wide = wide;
            }
        }
    }
}

/*
 * Tests pathfinding on a small hand-built cost grid, and the splitting of an adventure map into
 * regions after the server loads it. WalledMap gives the Pathfinder a single 5x5 cache and flat
 * elevation. The first two tests check routes around the wall, a path whose target is a wall tile,
 * an off-map target and a movement budget. The last test starts the full host, builds a one-team
 * adventure in the "ServerAdventure" container, loads an 8x8 map and looks up regions from the
 * region manager.
 */
using System.Linq;
using Fennelia.Grid;
using Fennelia.Pathfinding;
using Fennelia.Cartography.Sky;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Regions;
using SongsOfConquest.Server.Gamestate;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RegionTests
    {
        /// <summary>
        /// A 5x5 map of cost-1 tiles with a wall down column 2, open only at the top row.
        /// </summary>
        private class WalledMap : IPathfinderCacheProvider
        {
            /// <summary>
            /// One cache instance serves every GetCache call, so every cache id and cache type sees
            /// the same grid.
            /// </summary>
            private readonly PathfinderCache _cache = new PathfinderCache(5, 5);

            public WalledMap()
            {
                for (var y = 0; y < 5; y++)
                {
                    for (var x = 0; x < 5; x++)
                    {
                        // Column 2 is blocked for rows 0 to 3, which leaves (2,4) as the only
                        // crossing between the left and right halves.
                        var wall = x == 2 && y < 4;
                        // A wall gets infinite travel cost and cannot be a move's end point; every
                        // other tile costs 1.
                        _cache.Array[_cache.IndexOf(new int2(x, y))] = new CachePoint { travelCost = wall ? float.PositiveInfinity : 1f, canEndMoveAt = !wall };
                    }
                }
            }

            /// <summary>
            /// The cache id and cache type are ignored.
            /// </summary>
            public PathfinderCache GetCache(int cacheId, PathfinderCacheType type) => _cache;

            public sbyte GetElevation(Vector2Int point) => 0;
        }

        [Fact]
        public void APathIsFoundAroundAWallOnASmallMap()
        {
            IPathfinder pathfinder = new Pathfinder(new WalledMap(), TranslatorType.Square);

            // Start and target sit on opposite sides of the wall, so any route has to climb to row
            // 4 and come back down.
            var path = pathfinder.PointsInPath(0, new int2(0, 0), new int2(4, 0), PathfinderCacheType.Default).ToArray();

            Assert.Equal(new int2(0, 0), path.First().point);
            Assert.Equal(new int2(4, 0), path.Last().point);
            // The path must pass through the gap, the only open tile of column 2.
            Assert.Contains(path, node => node.point.Equals(new int2(2, 4)));
            Assert.DoesNotContain(path, node => node.point.x == 2 && node.point.y < 4);
            // Costs only grow along the path.
            Assert.True(path.Zip(path.Skip(1), (a, b) => a.travelCost < b.travelCost).All(x => x));
        }

        [Fact]
        public void APathToAWallTileEndsOnItAtACostNoMoveCanPayAndReachStopsAtTheWall()
        {
            IPathfinder pathfinder = new Pathfinder(new WalledMap(), TranslatorType.Square);

            // The target (2,1) is itself a wall. The test expects the path to still end on it,
            // with an infinite cost on that last node.
            var toWall = pathfinder.PointsInPath(0, new int2(0, 0), new int2(2, 1), PathfinderCacheType.Default).Last();
            Assert.Equal(new int2(2, 1), toWall.point);
            Assert.True(float.IsPositiveInfinity(toWall.travelCost));
            // (7,7) lies outside the 5x5 grid, so no path is expected at all.
            Assert.Empty(pathfinder.PointsInPath(0, new int2(0, 0), new int2(7, 7), PathfinderCacheType.Default));
            // With a budget of 2 from (0,0), column 1 is reachable. Every column-2 tile below row
            // 4 is a wall, and (2,4) is at least four steps away, so nothing at x >= 2 may appear.
            var reach = pathfinder.PointsInReach(0, new int2(0, 0), 2f, PathfinderCacheType.Default).ToArray();
            Assert.DoesNotContain(reach, node => node.point.x >= 2);
        }

        [Fact]
        public void ASmallAdventureMapLoadedOnTheServerIsSplitIntoRegions()
        {
            // Start returns the host's scene contexts keyed by name, and each test resolves its
            // services from those containers.
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var adventure = contexts["ServerAdventure"].Container;
            var state = adventure.Resolve<IAdventureState>();
            state.Teams.Add(adventure.Resolve<IAdventureStateFactory>().CreateTeam(1, 0, 1, "One"));
            var facade = adventure.Resolve<IServerAdventureFacade>();
            facade.IsGameStarted = true;
            state.RoundData = facade.CreateRoundData(TurnStyle.Strict);
            var map = new MapFormat(8, 8);
            // Every tile is set to Temperate, so the whole map is one terrain type.
            System.Array.Fill(map.Contents.TypesArray, (byte)TileVisualType.Temperate);
            facade.Level.ReplaceMap(map, true);
            facade.Level.CreateExplorationForTeam(1);

            // The map is loaded a second time, with the flag false. The regions asserted below
            // come from this second load.
            facade.Level.ReplaceMap(map, false);

            var regions = adventure.Resolve<IRegionManager<AdventureRegionData>>().Data;
            // Tiles near opposite corners must both belong to some region.
            Assert.NotNull(regions.GetRegion(new Vector2Int(1, 1)));
            Assert.NotNull(regions.GetRegion(new Vector2Int(6, 6)));
            Host.Program.Stop(contexts);
        }
    }
}

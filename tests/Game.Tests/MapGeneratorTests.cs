/*
 * Drives the random map generator through the Project container. One test checks that the shipped
 * Small layout yields the same map for the same seed. Another checks roads, water and decorations
 * from a two-node layout added as a mod, and a third checks that every library a blueprint asks
 * for is placed. Generation returns an async result that advances only as frames run, so each test
 * runs at most 2000 frames and then reads the result. The layouts give nodes as fractional points
 * of the map, with player seats, groups and road connections between nodes.
 */
using System;
using System.Linq;
using SongsOfConquest;
using SongsOfConquest.Adventure.Map;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MapGeneratorTests
    {
        /// <summary>
        /// Two player nodes at a quarter and at three quarters of the width, in separate groups,
        /// joined by one connection with a road on a 32-tile map.
        /// </summary>
        private const string LayoutJson = "{\"name\":\"small\",\"playerCount\":2,\"size\":32,\"layouts\":[{\"name\":\"a\",\"randomizeStartingPositions\":false,"
            + "\"nodes\":[{\"id\":1,\"point\":{\"x\":0.25,\"y\":0.5},\"player\":1,\"group\":0},{\"id\":2,\"point\":{\"x\":0.75,\"y\":0.5},\"player\":2,\"group\":1}],"
            + "\"connections\":[{\"group\":0,\"nodeFrom\":1,\"nodeTo\":2,\"road\":1}]}]}";

        [Fact]
        public void ASmallTwoPlayerLayoutGeneratesTheSameSquareMapForTheSameSeed()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var generator = contexts["Project"].Container.Resolve<IRandomMapGenerator>();
            var layouts = contexts["Project"].Container.Resolve<IRandomMapGeneratorLayoutManifest>();
            var layout = layouts.GetByName("Small");
            Assert.Equal(2, layout.playerCount);

            // Each call generates with the same seed, layout and factions, so two calls can be
            // compared.
            MapFormat Generate()
            {
                var async = generator.Generate(7, "Small", 0, new AdventureWinCondition[0], new[] { FactionTypes.Arleon, FactionTypes.Loth });
                // At most 2000 frames; if the generator has not finished by then, the assert below
                // fails.
                for (int i = 0; i < 2000 && !async.IsCompleted; i++)
                {
                    Host.Program.Frame(contexts);
                }
                Assert.True(async.IsCompleted);
                Assert.True(async.Result.Success, async.Result.Message);
                return async.Result.Value;
            }

            var first = Generate();
            var second = Generate();

            Assert.True(first.Metadata.IsRandomlyGenerated);
            Assert.Equal(2, first.Metadata.HumanPlayers);
            Assert.Equal(first.Metadata.Size.x, first.Metadata.Size.y);
            Assert.True(first.Metadata.Size.x >= 32);
            // The map holds one theme per tile, so a 32-by-32 map has 1024 entries.
            Assert.Equal(first.Metadata.Size.x * first.Metadata.Size.y, first.Contents.ThemesArray.Length);
            // The same seed must give the same themes.
            Assert.Equal(first.Contents.ThemesArray, second.Contents.ThemesArray);
            // Each player gets the town the shipped layout names, and a road runs from beside one to beside the other.
            var towns = first.Contents.MapEntities.Where(e => e.Id == (ushort)AdventureMapEntities.HumanTownCapital).Select(e => new Vector2Int(e.X, e.Y)).ToArray();
            Assert.Equal(2, towns.Length);
            // Road tiles are recovered from the flat array in row order, with x = i % width and y
            // = i / width; with a width of 32, index 70 gives (6, 2).
            var roads = Enumerable.Range(0, first.Contents.RoadsArray.Length).Where(i => first.Contents.RoadsArray[i] > 0)
                .Select(i => new Vector2Int(i % first.Metadata.Size.x, i / first.Metadata.Size.x)).ToList();
            // Seeds the search with the road tiles within distance 2 of the first town.
            var joined = roads.Where(road => Vector2Int.Distance(road, towns[0]) < 2).ToList();
            // The list grows while it is walked: each tile's road neighbours, diagonals included,
            // are appended if they are new, so the loop ends once no connected road tile is left.
            for (var i = 0; i < joined.Count; i++)
            {
                joined.AddRange(roads.Where(road => !joined.Contains(road) && Mathf.Abs(road.x - joined[i].x) <= 1 && Mathf.Abs(road.y - joined[i].y) <= 1).ToList());
            }
            // A road tile joined to the first town must lie within distance 2 of the second town.
            Assert.Contains(joined, road => Vector2Int.Distance(road, towns[1]) < 2);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void APassageWithARoadIsWrittenAsRoadAndTheRestOfTheMapKeepsItsDecorations()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var generator = contexts["Project"].Container.Resolve<IRandomMapGenerator>();
            var layouts = contexts["Project"].Container.Resolve<IRandomMapGeneratorLayoutManifest>();
            // AddFromMod reports false with an error message, which the assert shows on failure.
            Assert.True(layouts.AddFromMod("test", "small", LayoutJson, "test", "1.0", out var error), error);
            // A blueprint whose single region has no entries.
            var blueprint = new RandomMapGeneratorBlueprint("default", "default", true, "1.0", null,
                new[] { new RandomMapGeneratorBlueprintRegion { id = "default", entries = new RandomMapGeneratorBlueprintEntry[0] } });
            // Generates from the layout object just added, with that blueprint, instead of by a
            // layout name.
            var async = generator.Generate(7, layouts.GetByName("small"), 0, new AdventureWinCondition[0], blueprint, new[] { FactionTypes.Arleon, FactionTypes.Loth });
            for (int i = 0; i < 2000 && !async.IsCompleted; i++)
            {
                Host.Program.Frame(contexts);
            }
            Assert.True(async.Result.Success, async.Result.Message);
            var map = async.Result.Value;
            // The connection asks for road 1, and the road array must hold that value.
            Assert.Contains((byte)1, map.Contents.RoadsArray);
            Assert.Contains(map.Contents.WaterArray, water => water > 0);
            Assert.Contains(map.Contents.DecorationsArray, decoration => decoration > 0);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void EveryLibraryTheBlueprintAsksOfARoomyRegionIsPlaced()
        {
            // Three regions on a 96-tile map, each asked for twelve libraries; a point taken by an
            // earlier library is passed over for the next free one.
            const string roomyLayoutJson = "{\"name\":\"roomy\",\"playerCount\":2,\"size\":96,\"layouts\":[{\"name\":\"a\",\"randomizeStartingPositions\":false,"
                + "\"nodes\":[{\"id\":1,\"point\":{\"x\":0.25,\"y\":0.5},\"player\":1,\"group\":0,\"primary_building\":\"HumanTownCapital\"},"
                + "{\"id\":2,\"point\":{\"x\":0.75,\"y\":0.5},\"player\":2,\"group\":0,\"primary_building\":\"HumanTownCapital\"},{\"id\":3,\"point\":{\"x\":0.5,\"y\":0.2},\"group\":0}],"
                + "\"connections\":[{\"group\":0,\"nodeFrom\":1,\"nodeTo\":2,\"road\":1},{\"group\":0,\"nodeFrom\":1,\"nodeTo\":3,\"road\":1}]}]}";
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var generator = contexts["Project"].Container.Resolve<IRandomMapGenerator>();
            var layouts = contexts["Project"].Container.Resolve<IRandomMapGeneratorLayoutManifest>();
            Assert.True(layouts.AddFromMod("test", "roomy", roomyLayoutJson, "test", "1.0", out var error), error);
            // Libraries only, each at a random location, with no difficulty values.
            var libraries = new RandomMapGeneratorBlueprintEntry { objects = new[] { AdventureMapEntities.HumanLibrary }, location = new[] { RandomMapGeneratorBlueprintLocationType.Random }, difficulty = new int[0] };
            // Twelve libraries, placed in one iteration.
            libraries.SetCount(new[] { 12 });
            libraries.SetIterations(new[] { 1 });
            var blueprint = new RandomMapGeneratorBlueprint("default", "default", true, "1.0", null,
                new[] { new RandomMapGeneratorBlueprintRegion { id = "default", iterations = 1, entries = new[] { libraries } } });
            var async = generator.Generate(2, layouts.GetByName("roomy"), 0, new AdventureWinCondition[0], blueprint, new[] { FactionTypes.Arleon, FactionTypes.Loth });
            for (int i = 0; i < 2000 && !async.IsCompleted; i++)
            {
                Host.Program.Frame(contexts);
            }
            Assert.True(async.Result.Success, async.Result.Message);
            // Twelve libraries in each of three regions gives 3 × 12 = 36; a library lost to a
            // taken point would lower the count.
            Assert.Equal(36, async.Result.Value.Contents.MapEntities.Count(e => e.Id == (ushort)AdventureMapEntities.HumanLibrary));
            Host.Program.Stop(contexts);
        }
    }
}

using System;
using System.Linq;
using SongsOfConquest;
using SongsOfConquest.Adventure.Map;
using SongsOfConquest.Common.Map;
using Xunit;

namespace Game.Tests
{
    public class MapGeneratorTests
    {
        [Fact]
        public void ASmallTwoPlayerLayoutGeneratesTheSameSquareMapForTheSameSeed()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var generator = contexts["Project"].Container.Resolve<IRandomMapGenerator>();
            var layouts = contexts["Project"].Container.Resolve<IRandomMapGeneratorLayoutManifest>();
            var layout = layouts.GetByName("Small");
            Assert.Equal(2, layout.playerCount);

            MapFormat Generate()
            {
                var async = generator.Generate(7, "Small", 0, new AdventureWinCondition[0], new[] { FactionTypes.Arleon, FactionTypes.Loth });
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
            Assert.Equal(first.Metadata.Size.x * first.Metadata.Size.y, first.Contents.ThemesArray.Length);
            Assert.Equal(first.Contents.ThemesArray, second.Contents.ThemesArray);
            // Each player gets the town the shipped layout names.
            Assert.Equal(2, first.Contents.MapEntities.Count(e => e.Id == (ushort)AdventureMapEntities.HumanTownCapital));
            Host.Program.Stop(contexts);
        }
    }
}

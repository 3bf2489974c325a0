using System.Collections.Generic;
using Bitwave.Platform;
using SongsOfConquest.Mods;
using Xunit;

namespace Game.Tests
{
    public class ModsTests
    {
        [Fact]
        public void TheOfflinePlatformLetsModTextThroughWithoutACache()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var project = contexts["Project"].Container;
            var cache = project.Resolve<IProfanityCacheManager>();
            var modPath = new FileSystemPath("Mods/TestMod");
            var entries = new Dictionary<string, string> { { "title", "Some rude words" }, { "count", "12" } };

            // The offline platform masks nothing, so no filtering is needed: the text stays as it
            // is and every map counts as filtered.
            Assert.False(cache.ShouldFilterProfanitiesOnThisPlatform());
            // GetAwaiter().GetResult() blocks and rethrows the task's own exception, not an
            // AggregateException.
            cache.ApplyProfanityFilter("en", entries, modPath, "lang.json", "1.0", default).GetAwaiter().GetResult();
            Assert.Equal("Some rude words", entries["title"]);
            // Asked of a map path unrelated to the mod, and still true.
            Assert.True(cache.IsMapFiltered(new FileSystemPath("Maps/Test.map"), "1.0", default).GetAwaiter().GetResult());
            Host.Program.Frame(contexts);
            Host.Program.Stop(contexts);
        }
    }
}

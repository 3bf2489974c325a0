/*
 * Checks the host's start: the server and client command processors resolve, both scenes share one
 * IGame instance, a frame runs, and the contexts stop. It also checks that a start from a copied
 * assets folder reads its string tables from that copy.
 */
using System;
using System.IO;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Newtonsoft.Json.Linq;
using SongsOfConquest.Common.Localization;
using Xunit;

namespace Game.Tests
{
    public class HostTests
    {
        [Fact]
        public void StartInstallsTheScenesRunsFramesAndDisposes()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            Assert.NotNull(contexts["Server"].Container.Resolve<IServerCommandProcessor>());
            Assert.NotNull(contexts["Client"].Container.Resolve<IClientCommandProcessor>());
            // Assert.Same requires the very same instance, not an equal one.
            Assert.Same(contexts["Server"].Container.Resolve<IGame>(), contexts["Client"].Container.Resolve<IGame>());
            Host.Program.Frame(contexts);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AStartFromAnAssetsFolderElsewhereTakesItsStringTables()
        {
            var assets = Host.Program.FindAssets();
            var elsewhere = Path.Combine(Path.GetTempPath(), "assets-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(elsewhere, Path.GetRelativePath(assets, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var table = Path.Combine(elsewhere, "localization", "English.json");
            var texts = JObject.Parse(File.ReadAllText(table));
            // Only the copy's table is changed, so reading back "Harm" shows the strings come from
            // the folder given to Start.
            texts["texts"]["Units/Tooltip/Damage"] = "Harm";
            File.WriteAllText(table, texts.ToString());

            var contexts = Host.Program.Start(elsewhere);
            Assert.Equal("Harm", contexts["Project"].Container.Resolve<ILocalizationHandler>().GetText("Units/Tooltip/Damage"));
            Host.Program.Stop(contexts);
            // Deletes the copied folder and everything in it.
            Directory.Delete(elsewhere, true);
        }
    }
}

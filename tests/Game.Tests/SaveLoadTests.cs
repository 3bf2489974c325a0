using System;
using System.Collections.Generic;
using Bitwave.Platform;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Server.Gamestate;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class SaveLoadTests
    {
        /// <summary>Runs frames until done; files are written and read on worker threads.</summary>
        private static void FramesUntil(Dictionary<string, SceneContext> contexts, Func<bool> done)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Host.Program.Frame(contexts);
                System.Threading.Thread.Sleep(1);
            }
            Assert.True(done());
        }

        [Fact]
        public void ASavedGameLoadsBackIntoTheServersState()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var adventure = contexts["ServerAdventure"].Container;
            var state = adventure.Resolve<IAdventureState>();
            var factory = adventure.Resolve<IAdventureStateFactory>();
            state.Teams.Add(factory.CreateTeam(1, 0, 0, "One"));
            state.Teams[0].Resources.AddResource(ResourceType.Gold, 100);
            var facade = adventure.Resolve<IServerAdventureFacade>();
            facade.IsGameStarted = true;

            var name = "SaveLoad" + Guid.NewGuid().ToString("N");
            var save = contexts["Project"].Container.Resolve<IGameSaver>().SaveAs(AdventureGameMode.Skirmish, name);
            FramesUntil(contexts, () => save.GetAwaiter().IsCompleted);
            save.GetAwaiter().GetResult();

            // Change the live game, then load the save file over it.
            state.Teams[0].Resources.AddResource(ResourceType.Gold, 50);
            var files = contexts["Project"].Container.Resolve<ILocalFileSerializer>();
            var load = files.LoadRaw(FileSystemPath.ForPrimaryUser($"Savegames/{name}.sav"));
            FramesUntil(contexts, () => load.GetAwaiter().IsCompleted);
            facade.Deserialize(load.GetAwaiter().GetResult().File);
            Assert.Equal(100, facade.Teams.Get(1).Resources.Gold.Amount);

            var delete = files.Delete("Savegames", name, "sav");
            FramesUntil(contexts, () => delete.GetAwaiter().IsCompleted);
            Host.Program.Stop(contexts);
        }
    }
}

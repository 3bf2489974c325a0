/*
 * Checks campaign progress and the server's objective and win handling across the Project, Server,
 * ServerAdventure and ClientAdventure scenes started by Host.Program. The handler's Save and Get
 * return pending operations that complete only while frames run, so each one is awaited with
 * Frames.Until before its result is read. NewProfile removes the Campaign folder under the
 * persistent data path, so the tests that start a campaign begin with no saved progress. Those
 * tests may start the host twice and stop it between starts.
 */
using System;
using System.IO;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Objectives;
using SongsOfConquest.Common.Objectives.Story;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Xunit;

namespace Game.Tests
{
    public class CampaignTests
    {
        /// <summary>Runs frames until done; files are read and written on worker threads.</summary>
        [Fact]
        public void ACampaignsProgressIsWrittenAndReadBack()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var project = contexts["Project"].Container;
            var handler = project.Resolve<ICampaignStateHandler>();
            // The shipped campaign of two levels.
            var identifier = "Arleon";

            // Only the first level starts open.
            var state = handler.Create(identifier);
            // On a fresh state the first level is open and the second locked.
            Assert.Equal(new[] { false, true }, state.Levels.ConvertAll(l => l.IsLocked).ToArray());
            // The saved state holds level one completed at Hard difficulty. The load below must
            // return exactly these values.
            state.Levels[0].IsCompleted = true;
            state.Difficulty = CampaignDifficulty.Hard;
            var save = handler.Save(state);
            // The save has to finish before Get is called, or the read could find no file yet.
            Frames.Until(contexts, () => save.IsCompleted);

            var load = handler.Get(identifier);
            Frames.Until(contexts, () => load.IsCompleted);
            // The loaded state must be a separate object, so the checks below read values that
            // went through the stored file rather than the instance kept in memory.
            Assert.NotSame(state, load.Result);
            Assert.Equal(identifier, load.Result.Identifier);
            Assert.Equal(CampaignDifficulty.Hard, load.Result.Difficulty);
            Assert.True(load.Result.Levels[0].IsCompleted);
            Assert.False(load.Result.Levels[1].IsCompleted);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void UnknownCampaignsAndUnsupportedSavesAreRefused()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var project = contexts["Project"].Container;
            var handler = project.Resolve<ICampaignStateHandler>();

            // A campaign the manifest does not know gets no state, even when asked to create one.
            Assert.Null(handler.Create("NoSuchCampaign"));
            // Passing createIfNotExist: true does not change the result for a campaign the
            // manifest lacks; the load still completes with null.
            var load = handler.Get("NoSuchCampaign", createIfNotExist: true);
            Frames.Until(contexts, () => load.IsCompleted);
            Assert.Null(load.Result);

            // Online games have no quick saves; the saver refuses before looking for a name.
            var quickSave = project.Resolve<IGameSaver>().QuickSave(AdventureGameMode.Online);
            // Blocking through the awaiter surfaces the refusal as the InvalidOperationException
            // itself, which Assert.Throws expects.
            Assert.Throws<InvalidOperationException>(() => quickSave.GetAwaiter().GetResult());
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AStoryObjectiveAddedByTheServerReachesTheTeamsClient()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var clientId = contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID;
            // Joining the client to team 0 makes it the receiver of any objective for team 0.
            contexts["Server"].Container.Resolve<IServerTeamManager>().ForceJoin(clientId, 0);
            var server = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            var clientObjectives = contexts["ClientAdventure"].Container.Resolve<IStoryObjectiveManager>();
            var objective = new TeamObjective(0, new Objective { identifier = "HoldTheBridge", name = "Hold the bridge", maxValue = 1 });
            var add = new StoryObjectiveCommand.Request { Type = StoryObjectiveCommand.StoryObjectiveCommandType.Add, Objective = objective };

            // Only the server adds objectives; the team's client receives them.
            Assert.False(server.ValidateRequest(add, clientId).success);
            server.ProcessServerRequest(add);
            Frames.Until(contexts, () => clientObjectives.Has(objective));

            // Once added it cannot be added again, and an unknown one cannot be updated.
            Assert.Equal(StoryObjectiveCommand.RequestValidator.ObjectiveAlreadyExists, server.ValidateRequest(add, -1).errorCode);
            var other = new TeamObjective(0, new Objective { identifier = "Unknown" });
            var update = new StoryObjectiveCommand.Request { Type = StoryObjectiveCommand.StoryObjectiveCommandType.Update, Objective = other };
            Assert.Equal(StoryObjectiveCommand.RequestValidator.NoSuchObjectiveFound, server.ValidateRequest(update, -1).errorCode);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheShippedCampaignsFirstLevelBeginsFromTheStartAndOnceWonTheSecondBegins()
        {
            // The assets are found once and reused for both host starts below.
            var assets = Host.Program.FindAssets();
            NewProfile();

            // The extra arguments start the Arleon campaign without naming a level, so the start
            // picks the first open level on the cleared profile.
            var contexts = Host.Program.Start(assets, "campaign", "Arleon");
            var startInfo = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>().Level.StartInfo;
            Assert.Equal(AdventureGameMode.Campaign, startInfo.Mode);
            Assert.Equal("Arleon1", startInfo.Campaign.CampaignLevelIdentifier);
            Assert.Equal(LevelType.Campaign, startInfo.MapProviderData.levelType);
            // The local client's team wins the level.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>()
                .ProcessServerRequest(new WinConditionCompletedCommand.Request(0, AdventureWinCondition.LastTeamStanding));
            var handler = contexts["Project"].Container.Resolve<ICampaignStateHandler>();
            // Each pass issues a fresh Get and waits for it inside, then retries until the stored
            // state shows level one completed and level two unlocked.
            Frames.Until(contexts, () =>
            {
                var load = handler.Get("Arleon");
                Frames.Until(contexts, () => load.IsCompleted);
                // The save is written on a worker thread; a read while it is written finds none.
                return load.Result != null && load.Result.Levels[0].IsCompleted && !load.Result.Levels[1].IsLocked;
            });
            Host.Program.Stop(contexts);

            // A second start with the same arguments now resumes at the unlocked second level, and
            // the game is already running.
            contexts = Host.Program.Start(assets, "campaign", "Arleon");
            startInfo = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>().Level.StartInfo;
            Assert.Equal("Arleon2", startInfo.Campaign.CampaignLevelIdentifier);
            Assert.True(contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>().IsGameStarted);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheStartRefusesALockedCampaignLevel()
        {
            NewProfile();
            // Console.Error is captured only for the duration of Start, so the refusal text can be
            // searched afterwards. It is restored before the asserts, so later output reaches the
            // real stream.
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(log);
            // The fourth argument asks for the second level by name, which a fresh profile keeps
            // locked.
            var contexts = Host.Program.Start(Host.Program.FindAssets(), "campaign", "Arleon", "Arleon2");
            Console.SetError(error);
            // The second level is locked on a new profile; the refusal names the open one.
            Assert.False(contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>().IsGameStarted);
            Assert.Contains("its open levels are Arleon1.", log.ToString());
            Host.Program.Stop(contexts);
        }

        /// <summary>A new profile: no campaign has been saved yet.</summary>
        private static void NewProfile()
        {
            // Deleting recursively drops every saved campaign. The existence check is needed
            // because Directory.Delete throws when the folder is missing, which it is on a first
            // run.
            var campaigns = Path.Combine(UnityEngine.Application.persistentDataPath, "Campaign");
            if (Directory.Exists(campaigns))
            {
                Directory.Delete(campaigns, true);
            }
        }
    }
}

/*
 * Checks how the host starts a game: scene loading, the shipped save set up on server and client,
 * a resync after the start, and a round trip through save and load. It also covers a new game
 * begun from the lobby with the turn handed to the AI and back, and a game on a randomly generated
 * map. Each test starts the host, resolves services from the named contexts, drives frames
 * directly or through Frames.Until, and stops the host at the end. Event handlers are attached
 * before the requests whose responses they record, because those responses arrive only in later
 * frames. WithoutIdCounter lets two serialized states be compared apart from their id counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Fennelia.Networking.Commands;
using Newtonsoft.Json.Linq;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameStartTests
    {
        [Fact]
        public void TheStartLoadsTheAdventureSceneWhoseAchievementTrackersAreCreated()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            Assert.Equal(SceneType.Adventure, contexts["Project"].Container.Resolve<ISceneLoader>().Current);
            var achievements = contexts["ClientAdventure"].Container.Resolve<AdventureAchievementsManager>();
            // The tracker list is private, so it is read by reflection, and the field name must
            // match the one in AdventureAchievementsManager.
            var trackers = (IList)typeof(AdventureAchievementsManager).GetField("_trackers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(achievements);
            Assert.NotEmpty(trackers);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheShippedGameIsSetUpExploredAndStartedOnServerAndClient()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            // Teams 0 and 1 are the map's seats; team 8 is neutral.
            Assert.Equal(new[] { 0, 1, 8 }, server.Teams.All.Select(team => team.Id));
            Assert.True(server.IsGameStarted);
            // Every team explores the map, so its travel costs can be looked up.
            Assert.Equal(3, server.Level.GetTeamExplorationStates().Count);
            // A finite cost to (9, 9) for team 1 shows that team's exploration state can answer
            // travel queries.
            Assert.True(float.IsFinite(server.Level.GetTravelCost(1, new Vector2Int(9, 9))));
            // The local client plays the human team alone.
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            Assert.True(server.Teams.IsClientAllowedToMakeTurn(client.ClientID));

            // One frame is enough for the client to see the game as started.
            Host.Program.Frame(contexts);
            Assert.True(contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>().IsGameStarted);
            // Once the client's sync is complete the AI gives its commander a role.
            Assert.NotEqual(SongsOfConquest.Common.Ai.AiRole.None, server.Commanders.GetForTeam(1).Single().Ai.Role.SelectedRole);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AForcedResyncOfTheClientAfterTheStartDoesNotCompleteTheStartsSyncAgain()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            // A first frame lets the start's own sync run before the counter is attached, so only
            // completions sent after that are counted.
            Host.Program.Frame(contexts);
            var allComplete = 0;
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().OnResponseExecuted += response =>
            {
                if (response is SyncAdventureStateAllClientsCompleteCommand.Response)
                {
                    allComplete++;
                }
            };
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var resynced = false;
            // The |= keeps resynced true once any sync response has arrived.
            client.OnResponseExecuted += response => resynced |= response is SyncAdventureStateCommand.Response;

            // A client that reconnects asks for the state again and confirms it, as the start's sync does.
            client.SendRequest(new RequestAdventureStateSyncCommand.Request(true));
            Frames.Until(contexts, () => resynced);
            client.SendRequest(new SyncAdventureStateCompleteCommand.Request());
            // One more frame processes the confirmation; a count of zero means the server did not
            // send the all-clients-complete response a second time.
            Host.Program.Frame(contexts);

            Assert.Equal(0, allComplete);
            Host.Program.Stop(contexts);
        }

        /// <summary>
        /// Parses the state as JSON and removes the top-level _highestID field, so two states that
        /// differ only in their id counter print the same text.
        /// </summary>
        private static string WithoutIdCounter(string state)
        {
            var json = JObject.Parse(state);
            json.Remove("_highestID");
            return json.ToString();
        }

        [Fact]
        public void AGameSavedByTheGameSaverLoadsInTheNextStartWithTheSameState()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            // A point explored before the save and checked after the reload shows that exploration
            // is written into the save.
            server.Level.ExplorePoint(0, new Vector2Int(14, 14));
            var saved = server.Serialize();
            // The GUID keeps runs from overwriting each other's save files.
            var name = "GameStart" + Guid.NewGuid().ToString("N");
            // The save is awaited by polling its awaiter between frames, and GetResult rethrows
            // any failure of the save.
            var save = contexts["Project"].Container.Resolve<IGameSaver>().SaveAs(AdventureGameMode.Skirmish, name).GetAwaiter();
            Frames.Until(contexts, () => save.IsCompleted);
            save.GetResult();
            Host.Program.Stop(contexts);

            // The saver writes under the persistent data path's Savegames folder with a .sav
            // extension, and the test deletes the file at the end.
            var path = Path.Combine(Application.persistentDataPath, "Savegames", name + ".sav");
            contexts = Host.Program.Start(assets, path);
            server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            // Through the lobby rebuilt from the save: the local client on the human team's seat.
            var lobby = contexts["Server"].Container.Resolve<IServerLobbyFacade>();
            Assert.Equal(LobbyStateType.Loading, lobby.StateType);
            Assert.True(lobby.IsClientInTeam(0, contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID));
            Assert.Equal(AiMode.On, lobby.GetTeamState(1).AiMode);
            // The setup of a load gives the towns' effects new ids, so the id counter moves on.
            Assert.Equal(WithoutIdCounter(saved), WithoutIdCounter(server.Serialize()));
            Assert.True(server.Level.GetIsPointExplored(0, new Vector2Int(14, 14)));
            Host.Program.Stop(contexts);
            File.Delete(path);
        }

        [Fact]
        public void ANewGameOnTheShippedMapBeginsFromTheLobbyAndTheHumansEndOfTurnPassesToTheAiAndBack()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            // Collects the commander id of each AiSetCommanderBehavior request as the server
            // begins to process it; the handler is attached before the lobby begins, so requests
            // sent during the start are caught.
            var behaviours = new List<int>();
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().OnRequestProcessedStarted += request =>
            {
                if (request is AiSetCommanderBehaviorCommand.Request behaviour)
                {
                    behaviours.Add(behaviour.CommanderId);
                }
            };
            // Begins a new game on the shipped map through the lobby instead of loading a save.
            Host.Lobby.Begin(contexts, new[] { "new", Host.Program.ShippedMap });
            var server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            var client = contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>();
            var lobby = contexts["Server"].Container.Resolve<IServerLobbyFacade>();

            // The local client on its seat, faction and name; the map's AI seat to the computer.
            Assert.True(lobby.IsClientInTeam(0, contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID));
            // Each team as an (id, faction, AI mode, stored name) tuple, in the order the server
            // lists them.
            Assert.Equal(new[] { (0, FactionTypes.Arleon, AiMode.Off, "Player"), (1, FactionTypes.Loth, AiMode.On, "Computer"), (8, FactionTypes.Neutral, AiMode.Off, "Neutral") },
                server.Teams.All.Select(team => (team.Id, (FactionTypes)team.FactionIndex, team.AiMode, team.StoredName)));
            // AiSetup's new-game branch gives each starting commander its spawn point's behaviours.
            Assert.Equal(server.Commanders.All.Select(commander => commander.Id).OrderBy(id => id), behaviours.OrderBy(id => id));
            // Team 0's single commander starts at (3, 2).
            Assert.Equal(new Vector2Int(3, 2), server.Commanders.GetForTeam(0).Single().Position);

            // The client must know all three teams before the human ends the turn.
            Frames.Until(contexts, () => client.Teams.All.Count() == 3);
            var turns = new List<int>();
            // Records the first team of each new turn the server announces.
            server.Commands.OnNewTurn += payload => turns.Add(payload.NewTurn.Teams[0].TeamId);
            var savedOnThread = 0;
            // Records the thread that raises OnGameSaved, for comparison with the thread running
            // the frames.
            contexts["Project"].Container.Resolve<IGameSaver>().OnGameSaved += () => savedOnThread = Environment.CurrentManagedThreadId;
            // The same request, team 0 ready, ends the human turn in each round.
            var endTurn = new UpdateRoundDataCommand.Request(0, UpdateRoundDataAction.SetTeamAsReady);

            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SendRequest(endTurn);
            Frames.Until(contexts, () => client.Teams.CurrentRound == 1);

            // After team 0 ends its turn, the turn passes to team 1, then to neutral team 8, and
            // back to team 0.
            Assert.Equal(new[] { 1, 8, 0 }, turns);
            Assert.True(server.Teams.IsInCurrentTurn(0));
            Assert.True(client.Teams.IsInCurrentTurn(0));
            // The human team's town pays its 500 gold at the new round.
            Assert.Equal(1500, server.Teams.Get(0).Resources.Gold.Amount);
            // The client must show the same amount, so the round's income has been synced to it.
            Assert.Equal(1500, client.Teams.Get(0).Resources.Gold.Amount);
            // The new round's auto save resumes on the frame's thread, not beside the frame.
            Frames.Until(contexts, () => savedOnThread != 0);
            // The test's own thread runs the frames, so the save's thread must match it.
            Assert.Equal(Environment.CurrentManagedThreadId, savedOnThread);

            // The AI's budget takes in its town's income of the new round.
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SendRequest(endTurn);
            Frames.Until(contexts, () => client.Teams.CurrentRound == 2);
            var ai = server.Teams.Get(1);
            // The gold summed over every budget area must equal the AI team's gold, so none of it
            // is left outside the budget.
            Assert.Equal(ai.Resources.Gold.Amount, Enum.GetValues<AiBudget.BudgetArea>().Sum(area => ai.Ai.Budget.Get(area).GetResource(ResourceType.Gold).Amount));
            // Ambertina walked to the artifact pickup two tiles from her and took its artifact.
            var ambertina = server.Commanders.GetForTeam(1).Single();
            // Single requires exactly one artifact on each side, and its owner must be Ambertina
            // on both server and client.
            Assert.Equal(ambertina.Id, server.Artifacts.All.Single().OwnerId);
            Assert.Equal(ambertina.Id, client.Artifacts.All.Single().OwnerId);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AGameOnARandomMapFromTheShippedLayoutBeginsFromTheLobby()
        {
            // The extra arguments "random", "Small" and "7" make the start generate a map instead
            // of loading the shipped one.
            var contexts = Host.Program.Start(Host.Program.FindAssets(), "random", "Small", "7");
            var server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();

            Assert.True(server.Level.GetMap().Metadata.IsRandomlyGenerated);
            Assert.Equal(MapProviderType.Random, server.Level.StartInfo.MapProviderData.type);
            Assert.Equal(new[] { (0, AiMode.Off), (1, AiMode.On), (8, AiMode.Off) }, server.Teams.All.Select(team => (team.Id, team.AiMode)));
            // Each seat's town, and its starting commander at the town's camp.
            foreach (var team in new[] { 0, 1 })
            {
                var town = server.MapEntities.All.Single(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanTownCapital && server.MapEntities.GetOwningTeamId(e.Id) == team);
                var commander = server.Commanders.GetForTeam(team).Single();
                // Under three tiles from the town counts as at its camp.
                Assert.True(Vector2Int.Distance(town.Position, commander.Position) < 3);
            }
            Assert.True(server.IsGameStarted);
            Host.Program.Stop(contexts);
        }
    }
}

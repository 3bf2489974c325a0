/*
 * Each test starts the host's scene contexts, drives the computer player's reasoning, pathfinding,
 * budget or command validation through resolved services, then checks the outcome and ends with
 * Host.Program.Stop. Some tests build a tiny state by hand in both the server and client adventure
 * contexts. The rest load the shipped save, whose commanders, town and positions the per-test
 * comments describe. Thinking and command round trips are not awaited. The tests call
 * Host.Program.Frame or Frames.Until and poll a flag or a position until it holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fennelia.Networking.Commands;
using Fennelia.Pathfinding;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.UtilityAI.Core;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AdventureAiTests
    {
        [Fact]
        public void TheTeamReasonerPicksAndRunsAnOptionForAComputerTeam()
        {
            // Start returns the scene contexts keyed by name. The server and client adventure
            // contexts each resolve their own IAdventureState, so the team and its turn are added
            // to both.
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var container = contexts["ServerAdventure"].Container;
            var state = container.Resolve<IAdventureState>();
            // Team 1 is marked alive in a single turn entry on the queue. The server-side entry,
            // `turn`, is the one whose IsReadyToEndTurn flag is read after the option runs.
            var team = new TeamState(1, null, 0, 0, "computer") { AiMode = AiMode.On };
            state.Teams.Add(team);
            var turn = new AdventureTurn();
            turn.Teams.Add(new AdventureTurnTeamData { TeamId = 1, IsAlive = true });
            state.RoundData.TurnQueue.Add(turn);
            // The client applies the responses to its own copy of the same state.
            var clientState = contexts["ClientAdventure"].Container.Resolve<IAdventureState>();
            clientState.Teams.Add(new TeamState(1, null, 0, 0, "computer") { AiMode = AiMode.On });
            var clientTurn = new AdventureTurn();
            clientTurn.Teams.Add(new AdventureTurnTeamData { TeamId = 1, IsAlive = true });
            clientState.RoundData.TurnQueue.Add(clientTurn);

            // The reasoner is bound under the id "ai_team_reasoner". Think returns an object whose
            // IsCompleted is polled while frames are pumped, up to 600 of them. If it is still
            // incomplete after that, the assertion below fails rather than the loop running on.
            var reasoner = container.ResolveId<IAiReasoner<ITeamState>>("ai_team_reasoner");
            var think = reasoner.Think(team);
            for (var frame = 0; frame < 600 && !think.IsCompleted; frame++)
            {
                Host.Program.Frame(contexts);
            }

            Assert.True(think.IsCompleted);
            // Result is read only after completion has been asserted.
            AiThinkResult result = think.Result;
            Assert.False(result.Aborted);
            // With nothing to recruit, build or explore, ending the turn is what is left.
            Assert.IsType<EndAdventureTurnOption>(result.Option);

            // Running it asks the server to mark the team ready to end its turn.
            result.Option.Execute();
            // Five frames are pumped before the server-side turn entry is checked, so the request
            // sent by Execute has been handled by then.
            for (var frame = 0; frame < 5; frame++)
            {
                Host.Program.Frame(contexts);
            }
            Assert.True(turn.Teams[0].IsReadyToEndTurn);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheComputerCountsATreasureAsWorthGathering()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var input = contexts["ServerAdventure"].Container.Resolve<AdventureDecisionInput>();
            var team = new TeamState(1, null, 0, 0, "computer") { AiMode = AiMode.On };
            // The chest has no components and no overridable data. Between the two checks below
            // only the category changes, so it alone decides the result.
            var treasure = new ServerMapEntity(new MapEntityState("chest", 7, 0, new IMapEntityComponentOverridableData[0], true,
                MapEntityCategory.Treasure, default));
            treasure.SetComponents(new IMapEntityComponent[0]);
            treasure.SetCategory(MapEntityCategory.Treasure);

            Assert.True(input.IsGatherableCandidate(treasure, team));
            // An obstacle is not.
            treasure.SetCategory(MapEntityCategory.Obstacle);
            Assert.False(input.IsGatherableCandidate(treasure, team));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheComputersCommanderMovesToThePointItsPathReachesAndTheServerAcceptsIt()
        {
            // With Aleah at (5,2), Ambertina's way from (8,1) ends at (6,5), on a step begun with
            // at least half a move left, as the last reachable point of a path is picked.
            var assets = Host.Program.FindAssets();
            // Passing the save path loads the shipped save instead of an empty state. That
            // supplies the single commanders of teams 0 and 1 used here.
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            var processor = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            // The handler counts every move request that fails server validation, including the
            // computer's own. The final check requires zero, so Ambertina reaching (6,5) must come
            // from accepted moves only.
            var refused = 0;
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().OnRequestProcessFailedValidation += request =>
            {
                if (request is MoveCommanderCommand.Request)
                {
                    refused++;
                }
            };
            var aleah = server.Commanders.GetForTeam(0).Single();
            var ambertina = server.Commanders.GetForTeam(1).Single();
            // Aleah is moved by the client's request. The test waits until the server state shows
            // her at (5,2) before the turn is handed on.
            processor.SendRequest(new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(5, 2)));
            Frames.Until(contexts, () => aleah.Position == new Vector2Int(5, 2));

            // Team 0 is marked ready, which the test relies on to let team 1 act. The wait then
            // needs Ambertina at exactly (6,5).
            processor.SendRequest(new UpdateRoundDataCommand.Request(0, UpdateRoundDataAction.SetTeamAsReady));
            Frames.Until(contexts, () => ambertina.Position == new Vector2Int(6, 5));

            Assert.Equal(0, refused);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AleahsReachAndHerWayToTheMapsEdgeStayInsideTheTravelBounds()
        {
            // The server refuses moves onto the outermost row and column. The way to (7,0) ran
            // along them to (6,0); its neighbours inside are blocked, so no point is picked.
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            var aleah = server.Commanders.GetForTeam(0).Single();

            // The query uses team 0, Aleah's position and her remaining moves. Every returned
            // node's point is converted to Vector2Int and must pass the travel-bounds check.
            var reach = server.Level.PointsWithinReach(0, aleah.Position, aleah.MovesLeft);

            Assert.All(reach, node => Assert.True(server.Level.IsPointWithinMapForTravel(node.point.ToVector2Int())));
            // Item1 of the returned tuple is false: no reachable point is found for a way to
            // (7,0).
            Assert.False(server.Level.GetReachablePointInPath(aleah, new Vector2Int(7, 0)).Item1);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ThePathOutOfTheDoorOfTeam0sTownIsFound()
        {
            // With Aleah at (2,1), the blocked door (3,3) has one open neighbour for team 1, (4,2),
            // a diagonal step between (3,2), in her zone of control, and a town tile (4,3).
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            var aleah = server.Commanders.GetForTeam(0).Single();
            // Aleah is moved through the client and the test waits for her arrival. The path query
            // then runs for team 1 from the door (3,3) to (8,1) using the hostile cache.
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SendRequest(new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(2, 1)));
            Frames.Until(contexts, () => aleah.Position == new Vector2Int(2, 1));

            Assert.NotEmpty(server.Level.PointsInPath(1, new Vector2Int(3, 3), new Vector2Int(8, 1), PathfinderCacheType.Hostile));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheComputerWeighsTheBuildingsForItsTownsBuildSiteAndSavesForOne()
        {
            // Loth's town has a medium build site; with 1000 gold and 500 a round, the computer
            // keeps the site for a building it can pay for next round.
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            // Team 1 owns exactly one town in the save, and that town has exactly one child with a
            // build-site component. Single throws if either count differs.
            var town = server.MapEntities.GetAllOwnedEntitiesWithinCategory(1, MapEntityCategory.Town).Single();
            var site = server.MapEntities.GetChildEntities(town.Id).Single(e => e.HasComponent<IIsBuildSiteComponent>());
            // Console.Error is redirected into a StringWriter for the round so the logged text can
            // be searched. It is restored before any assertion.
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(log);

            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SendRequest(new UpdateRoundDataCommand.Request(0, UpdateRoundDataAction.SetTeamAsReady));
            // Team 0 is readied and the wait ends once the round counter reaches 1. After that the
            // log and the blackboard are inspected.
            Frames.Until(contexts, () => server.Teams.CurrentRound == 1);
            Console.SetError(error);

            Assert.DoesNotContain("failed to give options", log.ToString());
            var blackboard = contexts["ServerAdventure"].Container.Resolve<IAdventureState>().Ai.BlackboardObjects;
            // Team 1's building blackboard object must hold a reservation of this site in this
            // town.
            Assert.True(blackboard.OfType<BuildingBlackboardObject>().Single(o => o.TeamId == 1).HasReservedBuildSite(town, site));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheGoldKeptForARecruitmentIsFreedWhenItsCommanderIsRemoved()
        {
            // Ambertina keeps 300 gold to recruit at Loth's town; once she is removed, the
            // computer's next think frees it.
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var container = contexts["ServerAdventure"].Container;
            var server = container.Resolve<IServerAdventureFacade>();
            var team = server.Teams.Get(1);
            var ambertina = server.Commanders.GetForTeam(1).Single();
            var town = server.MapEntities.GetAllOwnedEntitiesWithinCategory(1, MapEntityCategory.Town).Single();
            // A cost of 300 gold is reserved through the budget lifecycle, tied to Ambertina and
            // the town. The test waits until any budget entry exists, then records the id of the
            // single one.
            var cost = new Cost { CostEntries = new List<Cost.CostEntry> { new Cost.CostEntry(ResourceType.Gold, 300) } };
            container.Resolve<AdventureDecisionInput>().BudgetLifecycle.AddRecruitment(ambertina, town, cost, 1);
            Frames.Until(contexts, () => team.Ai.Budget.Entries.Any());
            var entry = team.Ai.Budget.Entries.Single().Id;
            // The removal is processed as a server request. The wait confirms the commander is
            // gone before Think starts, so the think sees her missing.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerRequest(new RemoveCommanderCommand.Request(ambertina.Id));
            Frames.Until(contexts, () => server.Commanders.Get(ambertina.Id) == null);

            // The last wait passes once no budget entry still has the recorded id.
            var think = container.ResolveId<IAiReasoner<ITeamState>>("ai_team_reasoner").Think(team);
            Frames.Until(contexts, () => think.IsCompleted);

            Frames.Until(contexts, () => team.Ai.Budget.Entries.All(e => e.Id != entry));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TheComputerSeekingARandomEnemyGivesItsOptionsWhenNoEnemyCommanderIsLeft()
        {
            // Ambertina is told to seek and destroy a random enemy commander; Aleah, the only one,
            // is removed before the computer thinks.
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var container = contexts["ServerAdventure"].Container;
            var server = container.Resolve<IServerAdventureFacade>();
            var processor = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            var aleah = server.Commanders.GetForTeam(0).Single();
            var ambertina = server.Commanders.GetForTeam(1).Single();
            // The behaviour is SeekAndDestroy with a random target commander. Both this request
            // and Aleah's removal go straight to the server processor.
            var seek = new AiBehaviorReference(AiBehaviorType.SeekAndDestroy) { TargetCommanderToKill = CommanderReference.Random };
            processor.ProcessServerRequest(new AiSetCommanderBehaviorCommand.Request { CommanderId = ambertina.Id, Behaviors = new[] { seek } });
            processor.ProcessServerRequest(new RemoveCommanderCommand.Request(aleah.Id));
            Frames.Until(contexts, () => server.Commanders.Get(aleah.Id) == null);
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(log);

            // Unlike the first test, the reasoner resolved here is the one bound as
            // "ai_scripted_team_reasoner". Error output is captured while it thinks and must not
            // contain "failed to give options".
            var think = container.ResolveId<IAiReasoner<ITeamState>>("ai_scripted_team_reasoner").Think(server.Teams.Get(1));
            Frames.Until(contexts, () => think.IsCompleted);
            Console.SetError(error);

            Assert.DoesNotContain("failed to give options", log.ToString());
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ACleanChoiceOfARegionThatIsGoneAndCannotBeFoundAgainIsDropped()
        {
            // Ambertina's clean choice names a region the manager does not hold, kept for a point
            // off the map, where no region is found.
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var container = contexts["ServerAdventure"].Container;
            var ambertina = container.Resolve<IServerAdventureFacade>().Commanders.GetForTeam(1).Single();
            // The region id 9999 and the point (-50,-50) match the test's comment. The object is
            // added straight to the blackboard without any command.
            container.Resolve<IBlackboard>().AddObject(new SelectedRegionBlackboardObject(ambertina.Id, SelectReason.Explore, 9999, new Vector2Int(-50, -50)));

            // The commander's region info must come back with a null SelectedRegion rather than
            // the stored choice.
            Assert.Null(container.Resolve<AdventureDecisionInput>().CommanderRegion.Get(ambertina).SelectedRegion);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void OnlyTheServerAltersTheMoodOfTheComputersCommander()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var processor = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            var ambertina = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>().Commanders.GetForTeam(1).Single();
            var alter = new AiAlterCommanderMoodCommand.Request { CommanderId = ambertina.Id, Mood = AiCommanderMood.Offend, AlterType = AiAlterCommanderMoodCommand.AlterType.Set, Value = 1 };

            // Validation with the client's id must fail. Validation without an id, the form the
            // test treats as the server's own, must succeed.
            Assert.False(processor.ValidateRequest(alter, contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID).success);
            Assert.True(processor.ValidateRequest(alter).success);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void OnlyTheServerSetsOrAltersTheComputersBudget()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            var processor = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            var clientId = contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID;
            // Two requests are checked, each from the client and from the server: a full budget
            // set with an empty resource state, and adding 100 gold to team 1's Army area.
            var set = new AiSetBudgetCommand.Request(1, AiBudget.BudgetArea.Army, new TeamResourcesState());
            var add = new AiAlterBudgetCommand.Request(1, AiBudget.BudgetArea.Army, AiAlterBudgetCommand.AlterType.Add, ResourceType.Gold, 100);

            Assert.False(processor.ValidateRequest(set, clientId).success);
            Assert.False(processor.ValidateRequest(add, clientId).success);
            Assert.True(processor.ValidateRequest(set).success);
            Assert.True(processor.ValidateRequest(add).success);
            Host.Program.Stop(contexts);
        }
    }
}

/*
 * Drives the turn and round systems through server commands on a started two-team adventure. The
 * tests check income payment, per-round statistics, loss when a team has nothing, and the nickname
 * carried by a lobby join. StartAdventure builds the same state in both the ServerAdventure and
 * ClientAdventure containers, so the client mirrors the server before any responses arrive.
 * EndTurn marks a team ready through a server request and then advances the host one frame. Each
 * test stops the host at the end.
 */
using System.Collections.Generic;
using Bitwave.Platform;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Lobby.Commands;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class SystemsTests
    {
        /// <summary>
        /// A started adventure on a blank map in the server's and the client's state, with teams
        /// 1 and 2 of faction 1 in turns one after the other. The client executes responses as
        /// they arrive. On a map whose end comes by trigger only, a team with nothing does not lose.
        /// </summary>
        private static Dictionary<string, SceneContext> StartAdventure(bool endsByTrigger = false)
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var server = contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
            // Server and client get identical teams, maps and round data. This lets the client's
            // copy be compared directly with the server's in the assertions.
            foreach (var scene in new[] { "ServerAdventure", "ClientAdventure" })
            {
                var container = contexts[scene].Container;
                var state = container.Resolve<IAdventureState>();
                var factory = container.Resolve<IAdventureStateFactory>();
                state.GameMode = GameMode.Adventure;
                state.Teams.Add(factory.CreateTeam(1, 0, 1, "One"));
                state.Teams.Add(factory.CreateTeam(2, 1, 1, "Two"));
                // Each scene gets its own 4x4 map instance.
                var map = new MapFormat(4, 4);
                if (endsByTrigger)
                {
                    // Win and lose conditions are switched to Trigger only. Without this, the
                    // empty teams in the income tests would lose after the first turn and end the
                    // game.
                    map.Metadata.WinConditions = new[] { AdventureWinCondition.Trigger };
                    foreach (var lose in map.Metadata.LoseConditionDefinitions)
                    {
                        lose.Type = LoseConditionType.Trigger;
                    }
                }
                container.Resolve<IMapProvider>().ReplaceMap(map, true);
                var facade = container.Resolve<ICommonAdventureFacade>();
                // Both scenes use round data made by the server facade, with the strict turn
                // style.
                facade.Teams.ReplaceRoundData(server.CreateRoundData(TurnStyle.Strict));
                facade.IsGameStarted = true;
            }

            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SetProcessingMode(CommandProcessingMode.Immediate);
            return contexts;
        }

        /// <summary>
        /// The team's turn ends as when its time runs out.
        /// </summary>
        private static void EndTurn(Dictionary<string, SceneContext> contexts, int teamId)
        {
            var ready = new UpdateRoundDataMapping { TeamId = teamId, RoundDataAction = UpdateRoundDataAction.SetTeamAsReady };
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerRequest(new UpdateRoundDataCommand.Request(new[] { ready }, true));
            // One frame lets the request's effects reach both scenes before the caller asserts.
            Host.Program.Frame(contexts);
        }

        [Fact]
        public void ATeamIsPaidItsIncomeAtANewRound()
        {
            // The map ends by trigger only, so the teams survive both turns.
            var contexts = StartAdventure(true);
            var server = contexts["ServerAdventure"].Container.Resolve<ICommonAdventureFacade>();
            var client = contexts["ClientAdventure"].Container.Resolve<ICommonAdventureFacade>();
            var income = new IncomeDefinition(new List<Resource> { new Resource(ResourceType.Gold, 50) }, new List<TroopIncome>());
            // Registers 50 gold of income for team 1 from entities.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>()
                .ProcessServerRequest(new RegisterIncomeCommand.Request(1, 7, income, IncomeSourceType.Entities));

            EndTurn(contexts, 1);
            // Ending team 1's turn alone pays nothing yet; income is expected only when a new
            // round begins.
            Assert.Equal(0, server.Teams.Get(1).Resources.Gold.Amount);
            // Team 2 is last in turn order, so its ready closes round 0 and starts round 1.
            EndTurn(contexts, 2);

            Assert.Equal(1, server.Teams.CurrentRound);
            Assert.Equal(50, server.Teams.Get(1).Resources.Gold.Amount);
            // The client's copy must show the same payment, applied from the server's response.
            Assert.Equal(50, client.Teams.Get(1).Resources.Gold.Amount);
            // Team 2 registered no income and stays at 0 gold.
            Assert.Equal(0, server.Teams.Get(2).Resources.Gold.Amount);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ANewRoundIsRecordedInTheTeamsStatistics()
        {
            var contexts = StartAdventure(true);
            var server = contexts["ServerAdventure"].Container.Resolve<ICommonAdventureFacade>();
            var client = contexts["ClientAdventure"].Container.Resolve<ICommonAdventureFacade>();
            var income = new IncomeDefinition(new List<Resource> { new Resource(ResourceType.Wood, 5) }, new List<TroopIncome>());
            contexts["Server"].Container.Resolve<IServerCommandProcessor>()
                .ProcessServerRequest(new RegisterIncomeCommand.Request(1, 7, income, IncomeSourceType.Entities));

            EndTurn(contexts, 1);
            EndTurn(contexts, 2);

            // The income paid at the start of round 1 is recorded under round 1 in the team's
            // statistics, on both the server and the client.
            Assert.Equal(5, server.Teams.Get(1).Statistics.GetRoundData(1).GetIncome(ResourceType.Wood));
            Assert.Equal(5, client.Teams.Get(1).Statistics.GetRoundData(1).GetIncome(ResourceType.Wood));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ATeamWithNothingLeftLosesAndTheGameIsOver()
        {
            // Default win and lose conditions apply here, unlike in the income tests.
            var contexts = StartAdventure();
            var server = contexts["ServerAdventure"].Container.Resolve<ICommonAdventureFacade>();

            // A single end of turn is expected to mark team 1 as not alive and stop the game.
            EndTurn(contexts, 1);

            Assert.False(server.Teams.Get(1).IsAlive);
            Assert.False(server.IsGameStarted);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ALobbyJoinCarriesTheLocalUsersName()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var sent = new List<JoinTeamLobbyCommand.Request>();
            // Collects only join-team requests out of everything the client sends.
            client.OnRequestSent += r =>
            {
                if (r is JoinTeamLobbyCommand.Request join)
                {
                    sent.Add(join);
                }
            };

            contexts["Client"].Container.Resolve<ICommonCommandsLobbyFacade>().JoinTeam(1, client.ClientID);

            var name = contexts["Project"].Container.Resolve<IPlatformManager>().PrimaryUser.Name;
            // Assert.Single also requires that exactly one join request was sent, and its nickname
            // must match the platform's primary user.
            Assert.Equal(name, Assert.Single(sent).Nickname);
            Host.Program.Stop(contexts);
        }
    }
}

/*
 * Tests check a client request's round trip through server validation to both peers, server-issued
 * withdrawals, map edits on a 4x4 map and a faction stamp. StartAdventure fills both adventure
 * states the same way and makes the client play team 1 in immediate mode. It returns the server
 * facade, so gold can be compared on both sides after a frame. The map and stamp tests use only
 * the server adventure context. Every test stops the contexts at its end.
 */
using System.Collections.Generic;
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class AdventureTests
    {
        /// <summary>
        /// The same small adventure in the server's and the client's state: teams 1 and 2 in one
        /// partnership, team 1 with 100 gold, played by the client. The client executes responses
        /// as they arrive.
        /// </summary>
        private static IServerAdventureFacade StartAdventure(Dictionary<string, SceneContext> contexts)
        {
            // Both adventure contexts get identical teams, partnership and gold, since the tests
            // compare balances on the server and client facades.
            foreach (var scene in new[] { "ServerAdventure", "ClientAdventure" })
            {
                var container = contexts[scene].Container;
                var state = container.Resolve<IAdventureState>();
                var factory = container.Resolve<IAdventureStateFactory>();
                state.Teams.Add(factory.CreateTeam(1, 0, 0, "One"));
                state.Teams.Add(factory.CreateTeam(2, 1, 0, "Two"));
                state.AddPartnership(new PartnershipState(1, new[] { 1, 2 }));
                // Teams[0] is team 1, the first added, so only it starts with 100 gold.
                state.Teams[0].Resources.AddResource(ResourceType.Gold, 100);
            }

            // ForceJoin puts the client on team 1, the team whose gold its requests move. The
            // client processor is then set to Immediate mode.
            contexts["Server"].Container.Resolve<IServerTeamManager>().ForceJoin(contexts["Client"].Container.Resolve<IClientCommandProcessor>().ClientID, 1);
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SetProcessingMode(CommandProcessingMode.Immediate);
            return contexts["ServerAdventure"].Container.Resolve<IServerAdventureFacade>();
        }

        /// <summary>
        /// Both facade types are passed in, so one helper reads gold from either side through
        /// ICommonAdventureFacade.
        /// </summary>
        private static int Gold(ICommonAdventureFacade facade, int teamId)
        {
            return facade.Teams.Get(teamId).Resources.Gold.Amount;
        }

        [Fact]
        public void AClientRequestIsValidatedBuiltAndExecutedOnServerAndClient()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var server = StartAdventure(contexts);
            var client = contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>();
            Assert.Equal(100, Gold(client, 1));

            // Team 1 sends 40 of its 100 gold to partner team 2. After one frame both states must
            // show 60 and 40.
            contexts["Client"].Container.Resolve<IClientCommandProcessor>()
                .SendRequest(new SendResourcesToAllyCommand.Request(1, 2, ResourceType.Gold, 40));
            Host.Program.Frame(contexts);

            Assert.Equal(60, Gold(server, 1));
            Assert.Equal(40, Gold(server, 2));
            Assert.Equal(60, Gold(client, 1));
            Assert.Equal(40, Gold(client, 2));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void RefusedTradesCarryTheirErrorCodeAndChangeNothing()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var server = StartAdventure(contexts);
            var client = contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>();
            var clientProcessor = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var serverProcessor = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            // Team 3 is added to the server state only and belongs to no partnership, which
            // produces NotInPartnerShip.
            contexts["ServerAdventure"].Container.Resolve<IAdventureState>().Teams
                .Add(contexts["ServerAdventure"].Container.Resolve<IAdventureStateFactory>().CreateTeam(3, 2, 0, "Three"));

            var notAllied = new SendResourcesToAllyCommand.Request(1, 3, ResourceType.Gold, 10);
            // 101 is one more than team 1's 100 gold, which produces CantAfford.
            var tooMuch = new SendResourcesToAllyCommand.Request(1, 2, ResourceType.Gold, 101);
            // Only the server may grant resources.
            var grant = new AddResourceCommand.Request(1, ResourceType.Gold, 50, ResourceOrigin.Coop);
            Assert.Equal(SendResourcesToAllyCommand.NotInPartnerShip, serverProcessor.ValidateRequest(notAllied, clientProcessor.ClientID).errorCode);
            Assert.Equal(SendResourcesToAllyCommand.CantAfford, serverProcessor.ValidateRequest(tooMuch, clientProcessor.ClientID).errorCode);
            Assert.False(serverProcessor.ValidateRequest(grant, clientProcessor.ClientID).success);

            // The three refused requests are then actually sent. After a frame, 100 and 0 gold on
            // the server and 100 on the client show that none changed any state.
            clientProcessor.SendRequest(notAllied);
            clientProcessor.SendRequest(tooMuch);
            clientProcessor.SendRequest(grant);
            Host.Program.Frame(contexts);

            Assert.Equal(100, Gold(server, 1));
            Assert.Equal(0, Gold(server, 2));
            Assert.Equal(100, Gold(client, 1));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void APartnerCannotSendItselfTheGoldOfATeamItDoesNotPlay()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var server = StartAdventure(contexts);
            var clientProcessor = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            var teams = contexts["Server"].Container.Resolve<IServerTeamManager>();
            // The client leaves team 1 and joins team 2, so it plays only the receiving team. Its
            // request to move team 1's gold must leave both balances as they were.
            teams.ForceLeave(clientProcessor.ClientID, 1);
            teams.ForceJoin(clientProcessor.ClientID, 2);

            clientProcessor.SendRequest(new SendResourcesToAllyCommand.Request(1, 2, ResourceType.Gold, 40));
            Host.Program.Frame(contexts);

            Assert.Equal(100, Gold(server, 1));
            Assert.Equal(0, Gold(server, 2));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AServerExpenseIsPaidOnBothPeersAndOneBeyondTheTreasuryIsRefused()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var server = StartAdventure(contexts);
            var client = contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>();
            var serverProcessor = contexts["Server"].Container.Resolve<IServerCommandProcessor>();

            // Two withdrawals come from 100 gold. The 30 leaves 70, and 71 is more than 70, so the
            // second is refused and both peers end at 70.
            serverProcessor.ProcessServerRequest(new WithdrawResourceCommand.Request(1, ResourceType.Gold, 30, WithdrawResourceCommand.ExpenseType.Army));
            serverProcessor.ProcessServerRequest(new WithdrawResourceCommand.Request(1, ResourceType.Gold, 71, WithdrawResourceCommand.ExpenseType.Army));
            Host.Program.Frame(contexts);

            Assert.Equal(70, Gold(server, 1));
            Assert.Equal(70, Gold(client, 1));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void MapEditsWaitForApplyDropPointsOutsideTheMapAndAreReportedOnRedraw()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var container = contexts["ServerAdventure"].Container;
            // The map is replaced by a fresh 4x4 one, so (9,9) lies outside it.
            container.Resolve<IMapProvider>().ReplaceMap(new MapFormat(4, 4), true);
            var map = container.Resolve<IMapManager>();
            var reported = new List<Vector2Int>();
            map.OnChanged += positions => reported.AddRange(positions);

            // SetType only stages the change: reading (1,2) before Apply still gives 0.
            map.SetType(new Vector2Int(1, 2), 3);
            map.SetType(new Vector2Int(9, 9), 5);
            Assert.Equal(0, map.GetType(new Vector2Int(1, 2)));

            // Apply(false) commits the staged type without raising OnChanged. Apply(true) then
            // raises it with only (1,2), so the out-of-map (9,9) is never reported.
            map.Apply(false);
            Assert.Equal(3, map.GetType(new Vector2Int(1, 2)));
            Assert.Empty(reported);

            map.Apply(true);
            Assert.Equal(new[] { new Vector2Int(1, 2) }, reported);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void ATintSetBeforeTheMapIsFirstReplacedIsAppliedAndRead()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var container = contexts["ServerAdventure"].Container;
            container.Resolve<IMapProvider>().ReplaceMap(new MapFormat(4, 4), true);
            var map = container.Resolve<IMapManager>();

            // The red tint is staged, committed with Apply called without an argument, then read
            // back from the same position.
            map.SetColor(new Vector2Int(1, 2), new float3(1, 0, 0));
            map.Apply();

            Assert.Equal(new float3(1, 0, 0), map.GetColor(new Vector2Int(1, 2)));
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AFactionStampForAnOwnedTeamLeavesTheBlueprintsStampValuesAsTheyWere()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var factory = contexts["ServerAdventure"].Container.Resolve<IAdventureStateFactory>();
            // The single theme is in Faction mode and holds one value byte, 5. After stamping for
            // team 3 the array must still hold exactly that byte.
            var entry = new StampEntry
            {
                themeOverrideSprites = new Sprite[0],
                themes = new[] { new StampSpecificEntry { sprites = new[] { new Sprite() }, values = new byte[] { 5 }, mode = CartographyValueUpdateMode.Faction } },
            };

            CommonStampComponent.CreateStamps(0, factory.CreateTeam(3, 0, 3, "Three"), default, entry);

            Assert.Equal(new byte[] { 5 }, entry.themes[0].values);
            Host.Program.Stop(contexts);
        }
}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class CommandHandlerTests
    {
        // IBattleStateFactory has no implementation yet; it belongs to the battles issue.
        [Fact]
        public void EveryCommandHandlerCanBeCreatedInItsProcessorsContainer()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var sides = new[] { ("Server", contexts["Server"].Container), ("Client", contexts["Client"].Container) };
            var handlers = typeof(ICommandRequest).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters);
            foreach (var type in handlers)
            {
                // Both processors validate requests and execute responses; only the server builds.
                var isHandler = typeof(ICommandRequestValidator).IsAssignableFrom(type) || typeof(ICommandResponseExecutor).IsAssignableFrom(type);
                var isBuilder = typeof(ICommandResponseBuilder).IsAssignableFrom(type);
                foreach (var (side, container) in sides.Where(s => isHandler || isBuilder && s.Item1 == "Server"))
                {
                    try
                    {
                        container.Instantiate(type);
                    }
                    catch (Exception e)
                    {
                        Assert.Fail($"{type.FullName} cannot be created on the {side}: {e.Message}");
                    }
                }
            }
            Host.Program.Stop(contexts);
        }

        /// <summary>
        /// The start's game; the client executes responses as they arrive.
        /// </summary>
        private static Dictionary<string, SceneContext> StartGame()
        {
            var assets = Host.Program.FindAssets();
            var contexts = Host.Program.Start(assets, Path.Combine(assets, Host.Program.ShippedSave));
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SetProcessingMode(CommandProcessingMode.Immediate);
            return contexts;
        }

        private static ICommonAdventureFacade[] Peers(Dictionary<string, SceneContext> contexts)
        {
            return new[] { "ServerAdventure", "ClientAdventure" }.Select(scene => contexts[scene].Container.Resolve<ICommonAdventureFacade>()).ToArray();
        }

        private static void Send(Dictionary<string, SceneContext> contexts, ICommandRequest request)
        {
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SendRequest(request);
            Host.Program.Frame(contexts);
        }

        [Fact]
        public void AMoveOfTheHumanCommanderChangesBothPeers()
        {
            var contexts = StartGame();
            var aleah = Peers(contexts)[0].Commanders.GetForTeam(0).Single();
            var moves = aleah.MovesLeft;

            Send(contexts, new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(5, 2)));

            foreach (var peer in Peers(contexts))
            {
                var commander = peer.Commanders.Get(aleah.Id);
                Assert.Equal(new Vector2Int(5, 2), commander.Position);
                Assert.True(commander.MovesLeft < moves);
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AResearchBoughtAtTheHumanTeamsLibraryChangesBothPeers()
        {
            var contexts = StartGame();
            var library = Peers(contexts)[0].MapEntities.All.Single(e => e.BlueprintId == (ushort)AdventureMapEntities.HumanLibrary);
            // Drills, research 1 of the shipped data, costs 100 gold.
            var drills = (ResearchTypes)1;

            Send(contexts, new BuyResearchCommand.Request(drills, 0, library.Id));

            foreach (var peer in Peers(contexts))
            {
                Assert.True(peer.Research.HasResearch(drills, 0, library.Id, true));
                Assert.Equal(900, peer.Teams.Get(0).Resources.Gold.Amount);
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AMarketplaceTradeChangesBothPeersAndOneBeyondTheTreasuryIsRefusedOnBoth()
        {
            var contexts = StartGame();
            var clientProcessor = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            MarketplaceCommand.Request Buy(int wood) => new MarketplaceCommand.Request { Type = MarketplaceType.Standalone, TeamId = 0, From = ResourceType.Gold, To = ResourceType.Wood, Amount = wood };

            // Three wood cost 1050 gold at one marketplace; the human team has 1000.
            Assert.False(clientProcessor.ValidateRequest(Buy(3)).success);
            Assert.False(contexts["Server"].Container.Resolve<IServerCommandProcessor>().ValidateRequest(Buy(3), clientProcessor.ClientID).success);
            Send(contexts, Buy(2));

            foreach (var peer in Peers(contexts))
            {
                var resources = peer.Teams.Get(0).Resources;
                Assert.Equal(300, resources.Gold.Amount);
                Assert.Equal(2, resources.Wood.Amount);
            }
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AnArtifactPickedUpByTheHumanCommanderChangesBothPeers()
        {
            var contexts = StartGame();
            var aleah = Peers(contexts)[0].Commanders.GetForTeam(0).Single();
            Send(contexts, new MoveCommanderCommand.Request(aleah.Id, new Vector2Int(5, 2)));

            // The pickup beside the commander, as the player's controller interacts with it.
            contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>().MapEntities
                .GetAt<IClientMapEntity>(0, new Vector2Int(6, 1)).Interact(aleah.Id, new Vector2Int(6, 1), out _);
            Host.Program.Frame(contexts);

            foreach (var peer in Peers(contexts))
            {
                var artifact = Assert.Single(peer.Artifacts.All);
                Assert.Equal(ArtifactTypes.AmuletOfMagicShield, artifact.Type);
                Assert.Equal(aleah.Id, artifact.OwnerId);
                Assert.DoesNotContain(peer.MapEntities.AllStates, e => e.BlueprintId == MapEntityPrefab.ArtifactPickupPrefab);
            }
            Host.Program.Stop(contexts);
        }
    }
}

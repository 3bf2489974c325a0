using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using Xunit;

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

        [Fact]
        public void AMarketplaceTradeChangesBothPeersAndOneBeyondTheTreasuryIsRefusedOnBoth()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var clientProcessor = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            contexts["Server"].Container.Resolve<IServerTeamManager>().ForceJoin(clientProcessor.ClientID, 1);
            foreach (var scene in new[] { "ServerAdventure", "ClientAdventure" })
            {
                var container = contexts[scene].Container;
                var team = container.Resolve<IAdventureStateFactory>().CreateTeam(1, 0, 0, "One");
                team.Resources.AddResource(ResourceType.Gold, 1000);
                container.Resolve<IAdventureState>().Teams.Add(team);
            }
            clientProcessor.SetProcessingMode(CommandProcessingMode.Immediate);
            MarketplaceCommand.Request Buy(int wood) => new MarketplaceCommand.Request { Type = MarketplaceType.Standalone, TeamId = 1, From = ResourceType.Gold, To = ResourceType.Wood, Amount = wood };

            // Three wood cost 1050 gold at one marketplace.
            Assert.False(clientProcessor.ValidateRequest(Buy(3)).success);
            Assert.False(contexts["Server"].Container.Resolve<IServerCommandProcessor>().ValidateRequest(Buy(3), clientProcessor.ClientID).success);
            Assert.True(clientProcessor.ValidateRequest(Buy(2)).success);
            clientProcessor.SendRequest(Buy(2));
            Host.Program.Frame(contexts);

            foreach (var scene in new[] { "ServerAdventure", "ClientAdventure" })
            {
                var resources = contexts[scene].Container.Resolve<ICommonAdventureFacade>().Teams.Get(1).Resources;
                Assert.Equal(300, resources.Gold.Amount);
                Assert.Equal(2, resources.Wood.Amount);
            }
            Host.Program.Stop(contexts);
        }
    }
}

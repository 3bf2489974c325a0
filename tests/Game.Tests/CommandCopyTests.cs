/*
 * Checks that a commander spawned by a server response reaches the client adventure as its own
 * copy. Immediate processing mode makes the client apply the response during the next host frame.
 * The test then compares stats, and changing the client's copy must leave the server's object
 * untouched, so the two share no stat state.
 */
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate.Commander;
using Xunit;

namespace Game.Tests
{
    public class CommandCopyTests
    {
        [Fact]
        public void ACommanderSpawnedOnTheServerArrivesOnTheClientWithItsStats()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            contexts["Client"].Container.Resolve<IClientCommandProcessor>().SetProcessingMode(CommandProcessingMode.Immediate);
            // Movement 7 and Order essence 3 are set on the server's object. The client's
            // commander 5 must show the same values.
            var commander = new CommanderState(5) { TeamId = 1 };
            commander.Stats.Movement.Overwrite(7f);
            commander.Stats.Essences.Order.Overwrite(3);

            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerResponse(new SpawnCommanderCommand.Response
            {
                commander = commander,
                reason = SpawnCommanderCommand.SpawnCommanderReason.FreeSpawn
            }, ResponseProcessType.ClientsOnly);
            Host.Program.Frame(contexts);

            var copy = contexts["ClientAdventure"].Container.Resolve<IClientAdventureFacade>().Commanders.Get(5);
            Assert.NotSame(commander, copy);
            Assert.Equal(7f, copy.Stats.Movement.GetValue());
            Assert.Equal(3, copy.Stats.Essences.Order.GetValue());
            copy.Stats.Movement.Overwrite(4f);
            Assert.Equal(7f, commander.Stats.Movement.GetValue());
            Host.Program.Stop(contexts);
        }
    }
}

/*
 * Checks that battle effects (bacterias) on troops can be added or updated only through the
 * server. Both tests start the tiny battle from BattleTests and then compare what the server's and
 * the client's troops hold. ProcessServerRequest is the accepted path; the same request sent by
 * the client, or validated under the client's id, is refused.
 */
using Fennelia.Networking.Commands;
using SongsOfConquest;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Client.Battle;
using Xunit;

namespace Game.Tests
{
    [Collection("Battle")]
    public class BacteriaTests
    {
        [Fact]
        public void AnEffectAddedByTheServerReachesTheTroopOnBothSidesAndOneSentByAClientIsRefused()
        {
            var (contexts, battle, client) = BattleTests.StartTinyBattle();
            var server = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            // The shipped generic effect, under type 1.
            var type = (BacteriaTypes)1;

            // Adds the effect to troop 10 for one battle round. Both the server's and the client's
            // copies of troop 10 must then carry it.
            server.ProcessServerRequest(new AddBattleBacteriaCommand.Request(10, typeof(BattleTroopState), type,
                new BacteriaDuration(BacteriaDurationType.BattleRound, 1)));

            Assert.Contains(battle.Troops.Get(10).Bacterias, b => b.BacteriaType == type);
            var clientBattle = contexts["ClientBattle"].Container.Resolve<IClientBattleFacade>();
            Assert.Contains(clientBattle.Troops.Get(10).Bacterias, b => b.BacteriaType == type);

            // Clients can never add effects.
            client.SendRequest(new AddBattleBacteriaCommand.Request(20, typeof(BattleTroopState), type,
                new BacteriaDuration(BacteriaDurationType.BattleRound, 1)));
            // Troop 20 must stay without the effect, so the client's request was not applied.
            Assert.DoesNotContain(battle.Troops.Get(20).Bacterias, b => b.BacteriaType == type);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void OnlyTheServerUpdatesAnEffectOnATroop()
        {
            var (contexts, battle, client) = BattleTests.StartTinyBattle();
            var server = contexts["Server"].Container.Resolve<IServerCommandProcessor>();
            server.ProcessServerRequest(new AddBattleBacteriaCommand.Request(10, typeof(BattleTroopState), (BacteriaTypes)1,
                new BacteriaDuration(BacteriaDurationType.BattleRound, 1)));
            // The update is built from the effect just added, read as the troop's first entry.
            var update = new UpdateBattleBacteriaCommand.Request(10, battle.Troops.Get(10).Bacterias[0], typeof(BattleTroopState));

            // Validation fails when the request carries the client's id and succeeds when no
            // client id is given.
            Assert.False(server.ValidateRequest(update, client.ClientID).success);
            Assert.True(server.ValidateRequest(update).success);
            Host.Program.Stop(contexts);
        }
    }
}

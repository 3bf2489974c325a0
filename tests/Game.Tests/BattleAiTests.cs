using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Core;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Ai.Battle.Options;
using SongsOfConquest.Common.Battle;
using Xunit;

namespace Game.Tests
{
    [Collection("Battle")]
    public class BattleAiTests
    {
        [Fact]
        public void TheTroopReasonerOfTheComputerSidePicksAndRunsEndingItsTurn()
        {
            var (contexts, battle, client) = BattleTests.StartTinyBattle();
            var container = contexts["ServerBattle"].Container;
            // The client's attacker ends its turn; the defender's troop 20 (computer side) is next.
            client.SendRequest(new EndBattleTurnCommand.Request(10));
            Assert.Equal(20, battle.Troops.Current.Id);
            // The commander's strategy decides each team's aggression; here the defender is aggressive.
            container.Resolve<IBlackboard>().AddObject(new IsAggressorBlackboardObject(BattleTests.DefenderTeam, true, 0.9f, 0));

            // Its ability is spent, so moves, attacks and ending the turn are its options.
            battle.Troops.Get(20).HasActivatedAbility = true;

            var reasoner = container.ResolveId<IAiReasoner<IBattleTroopState>>("ai_battle_troop_reasoner");
            var think = reasoner.Think(battle.Troops.Get(20));
            for (var frame = 0; frame < 600 && !think.IsCompleted; frame++)
            {
                Host.Program.Frame(contexts);
            }

            Assert.True(think.IsCompleted);
            AiThinkResult result = think.Result;
            Assert.False(result.Aborted);
            // Without tuned scores every move and attack scores 0, so the fixed low score of
            // ending the turn wins.
            Assert.IsType<BattleEndTurnOption>(result.Option);

            // Running it ends troop 20's turn on the server: the queue comes back to troop 10.
            result.Option.Execute();
            Host.Program.Frame(contexts);
            Assert.Equal(10, battle.Troops.Current.Id);
            Assert.Equal(BattleTests.AttackerTeam, battle.Teams.Current.Id);
            Assert.Equal(0, battle.Troops.Get(10).HealthLost);
            Host.Program.Stop(contexts);
        }
    }
}

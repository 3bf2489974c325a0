using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Core;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Ai.Battle.Options;
using SongsOfConquest.Common.Battle;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Battle")]
    public class BattleAiTests
    {
        [Fact]
        public void TheTroopReasonerOfTheComputerSidePicksAndRunsAnAttackOnTheAdjacentEnemy()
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
            // With the shipped scores, attacking troop 10 next to it beats the fixed low score of
            // ending the turn.
            Assert.IsType<BattleMoveAndMeleeAttackOption>(result.Option);

            // Running it attacks on the server, which ends troop 20's turn: the queue comes back
            // to troop 10.
            result.Option.Execute();
            Host.Program.Frame(contexts);
            var target = battle.Troops.Get(10);
            Assert.True(target.HealthLost > 0 || target.Stats.Size < 5);
            Assert.Equal(10, battle.Troops.Current.Id);
            Assert.Equal(BattleTests.AttackerTeam, battle.Teams.Current.Id);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void FaeyFireCountsTheEnemiesItsShotWouldWipe()
        {
            var (contexts, battle, _) = BattleTests.StartTinyBattle();
            var container = contexts["ServerBattle"].Container;
            var defines = container.Resolve<BattleDecisionInput>().Defines;
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            typeof(Ability).GetField("_baseScore", flags).SetValue(defines.Considerations.Ability, 1);
            typeof(Ability).GetField("_faeyFireScore", flags).SetValue(defines.Considerations.Ability, 1);
            // Troop 20 shoots and has moved; troop 10 is one unit of 3 health out of its reach:
            // a shot at 0.4 of the damage wipes it, the least damage a hit does (a tenth) not.
            var archer = battle.Troops.Get(20);
            archer.Stats.RangedAttack.Offense.Overwrite(5);
            archer.MovesTaken = 1;
            var target = battle.Troops.Get(10);
            target.Position = new Vector2Int(5, 3);
            target.Stats.Size = 1;
            target.Stats.MaxHealth.Overwrite(3);

            var option = container.Resolve<IAiPool>().Option.Take<TroopAbilityFaeyFireOption>();
            option.Reinitialize(archer, archer.Position, ScriptableObject.CreateInstance<EditableConsiderationProvider>());
            var steps = Coroutines.Flatten(option.EvaluateConsiderations());
            while (steps.MoveNext())
            {
            }

            // Every enemy can be wiped from where it stands: the full score.
            var kill = Assert.Single(option.Considerations, c => c.DebugName == "(Faey Fire) Kill consideration");
            Assert.Equal(1f, kill.BaseScore);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void DrainEssenceOfASmallStackIsDroppedWhenItsAttackWouldKillTheEnemyItMovesNextTo()
        {
            var (contexts, battle, _) = BattleTests.StartTinyBattle();
            var container = contexts["ServerBattle"].Container;
            // Troop 20 (2 units) stands away from troop 10 (1 unit of 10 health, 3 essence) and
            // would drain it from (2, 1), next to it; one of its units deals 5, so only both
            // together kill it.
            var drainer = battle.Troops.Get(20);
            drainer.Position = new Vector2Int(4, 1);
            drainer.Stats.Size = 2;
            drainer.Stats.Damage.Overwrite(new Fennelia.Utilities.MinMax(5, 5));
            var enemy = battle.Troops.Get(10);
            enemy.Stats.Size = 1;
            enemy.Stats.Essences.Order.Overwrite(3);

            var option = container.Resolve<IAiPool>().Option.Take<TroopAbilityDrainEssenceOption>();
            option.Reinitialize(drainer, new Vector2Int(2, 1), ScriptableObject.CreateInstance<EditableConsiderationProvider>());
            var steps = Coroutines.Flatten(option.EvaluateConsiderations());
            while (steps.MoveNext())
            {
            }

            // The attack from the new place kills the enemy, so the drain is thrown away.
            var use = Assert.Single(option.Considerations, c => c.DebugName == "(Drain Essence) Use ability");
            Assert.Equal(0f, use.Multiplier);
            Host.Program.Stop(contexts);
        }
    }
}

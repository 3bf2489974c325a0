/*
 * Runs battle rules end to end through a started host. Each test builds a small two-team battle
 * state, loads it into the server's battle facade, puts the client on the attacking team and sends
 * requests as that client. It then reads the server-side battle to see whether each request took
 * effect. Some checks come right after a request and others after one Host.Program.Frame, and
 * every test stops the host at the end.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// xUnit never runs tests in the same collection in parallel with each other, so these host
    /// starts never overlap.
    /// </summary>
    [Collection("Battle")]
    public class BattleTests
    {
        /// <summary>
        /// These ids serve both as TeamState ids and as each commander's and troop's TeamId; the
        /// client is joined to AttackerTeam.
        /// </summary>
        public const int AttackerTeam = 0;
        public const int DefenderTeam = 1;

        /// <summary>
        /// Two teams on a 6x4 map, each with a commander and one troop; the attacker's troop
        /// (id 10, faster) is first in the queue, the defender's troop (id 20) second.
        /// </summary>
        public static BattleState TinyBattle()
        {
            var state = new BattleState(1) { Map = new MapFormat(6, 4), IsActive = true };
            state.AttackingTeamId = AttackerTeam;
            state.DefendingTeamId = DefenderTeam;
            state.BattleTeams.Add(new TeamState(AttackerTeam, null, 0, 0, "attacker"));
            state.BattleTeams.Add(new TeamState(DefenderTeam, null, 1, 0, "defender"));
            state.BattleCommanders.Add(new CommanderState(1) { TeamId = AttackerTeam });
            state.BattleCommanders.Add(new CommanderState(2) { TeamId = DefenderTeam });
            // Troop 10 at (1,1) and troop 20 at (2,1) are neighbouring cells, which puts the
            // defender within melee reach in the attack test.
            state.BattleTroops.Add(Troop(10, AttackerTeam, 1, new Vector2Int(1, 1), 6));
            state.BattleTroops.Add(Troop(20, DefenderTeam, 2, new Vector2Int(2, 1), 4));
            // The queue order has to agree with CurrentTroopId, because ending troop 10's turn is
            // expected to bring troop 20 to the front.
            state.Queue = new List<QueuedTroop> { new QueuedTroop(10, new Vector2Int(1, 1)), new QueuedTroop(20, new Vector2Int(2, 1)) };
            state.CurrentTroopId = 10;
            state.HighestID = 100;
            return state;
        }

        /// <summary>
        /// Every troop gets size 5, max health 10, movement 3, damage 4 to 4 and melee offense 5.
        /// Only initiative differs, 6 for the attacker and 4 for the defender.
        /// </summary>
        public static BattleTroopState Troop(int id, int teamId, int commanderId, Vector2Int position, int initiative)
        {
            var troop = new BattleTroopState(id) { TeamId = teamId, CommanderId = commanderId, Position = position };
            troop.Stats.Size = 5;
            troop.Stats.MaxHealth.Overwrite(10);
            troop.Stats.Initiative.Overwrite(initiative);
            troop.Stats.Movement.Overwrite(3);
            troop.Stats.Damage.Overwrite(new MinMax(4, 4));
            troop.Stats.MeleeAttack.Offense.Overwrite(5);
            return troop;
        }

        /// <summary>
        /// Starts the scenes, loads the tiny battle into the server's battle, gives the attacking
        /// team to the client and lets the client execute responses at once.
        /// </summary>
        public static (Dictionary<string, SceneContext> contexts, IServerBattleFacade battle, IClientCommandProcessor client) StartTinyBattle()
        {
            var contexts = Host.Program.Start(Host.Program.FindAssets());
            var battle = contexts["ServerBattle"].Container.Resolve<IServerBattleFacade>();
            var client = contexts["Client"].Container.Resolve<IClientCommandProcessor>();
            client.SetProcessingMode(CommandProcessingMode.Immediate);
            // The team is joined before the state is loaded. This gives the client commander 1 and
            // troop 10, which the ownership checks in the tests depend on.
            contexts["Server"].Container.Resolve<IServerTeamManager>().ForceJoin(client.ClientID, AttackerTeam);
            battle.ReplaceState(TinyBattle(), false);
            // The client joins the battle: the server sends it the battle state.
            client.SendRequest(new SyncBattleCommand.Request(false));
            return (contexts, battle, client);
        }

        [Fact]
        public void EndingTheTurnThroughTheClientAdvancesTheQueueToTheNextTroop()
        {
            var (contexts, battle, client) = StartTinyBattle();

            client.SendRequest(new EndBattleTurnCommand.Request(10));
            Host.Program.Frame(contexts);

            // After one frame, the queue front, the current troop and the current team have all
            // moved to the defender.
            Assert.Equal(20, battle.Queue[0].Id);
            Assert.Equal(20, battle.Troops.Current.Id);
            Assert.Equal(DefenderTeam, battle.Teams.Current.Id);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void TurnRequestsForAnotherTroopOrFromTheOtherSideAreRefused()
        {
            var (contexts, battle, client) = StartTinyBattle();

            // Not the current troop.
            client.SendRequest(new EndBattleTurnCommand.Request(20));
            // Troop 10 stays current because the request named troop 20.
            Assert.Equal(10, battle.Troops.Current.Id);

            // The client's team is the attacker; once the defender holds the turn, the client
            // cannot end it.
            contexts["Server"].Container.Resolve<IServerCommandProcessor>().ProcessServerRequest(new EndBattleTurnCommand.Request(10));
            // The server's own request skips the client's team check, so troop 20 now holds the
            // turn and the client's next request must be refused.
            Assert.Equal(20, battle.Troops.Current.Id);
            client.SendRequest(new EndBattleTurnCommand.Request(20));
            Assert.Equal(20, battle.Troops.Current.Id);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AMeleeAttackThroughTheClientDamagesTheTargetAndEndsTheTurn()
        {
            var (contexts, battle, client) = StartTinyBattle();

            client.SendRequest(new AttackBattleTroopCommand.Request(10, 20));
            Host.Program.Frame(contexts);

            var target = battle.Troops.Get(20);
            // The attack counts as landed if it took health from a unit or reduced the size below
            // its starting 5.
            Assert.True(target.HealthLost > 0 || target.Stats.Size < 5);
            Assert.Equal(1, battle.Troops.Get(10).AttacksMade);
            // One attack made and the turn passed to troop 20 together show that attacking ended
            // troop 10's turn.
            Assert.Equal(20, battle.Troops.Current.Id);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void AnAttackOnATroopOutOfReachIsRefused()
        {
            var (contexts, battle, client) = StartTinyBattle();
            // At (5,3) the target is four columns and two rows from (1,1), no longer next to the
            // attacker.
            battle.Troops.Get(20).Position = new Vector2Int(5, 3);

            client.SendRequest(new AttackBattleTroopCommand.Request(10, 20));

            Assert.Equal(0, battle.Troops.Get(20).HealthLost);
            Assert.Equal(10, battle.Troops.Current.Id);
            Host.Program.Stop(contexts);
        }

        [Fact]
        public void APlayerSetsTheSpellQuickbarOfItsOwnCommanderOnly()
        {
            var (contexts, battle, client) = StartTinyBattle();

            client.SendRequest(new UpdateBattleSpellQuickbarCommand.Request(1, new[] { 4 }));
            // Commander 2 belongs to the defender team, so this request is refused and its
            // quickbar stays empty.
            client.SendRequest(new UpdateBattleSpellQuickbarCommand.Request(2, new[] { 4 }));

            Assert.Equal(new[] { 4 }, battle.Commanders.Get(1).SpellbookQuickbar);
            Assert.Empty(battle.Commanders.Get(2).SpellbookQuickbar);
            Host.Program.Stop(contexts);
        }
    }
}

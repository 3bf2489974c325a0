/*
 * Decides whether to cast chaos step, which takes two points: the position of one of the
 * commander's own troops and the point that troop is teleported to. Only the must-cast path can
 * choose a cast; FindTargets always declines. FindMustCastTargets first rules out defenders in a
 * walled siege and teams with very low aggression. It then tries FindBestMeleeTarget, which
 * teleports a melee troop next to a valuable enemy it can survive fighting, and falls back to
 * FindBestRangedTarget, which moves a ranged troop out of melee contact. Both helpers fill a
 * two-element array: troop position, then destination.
 */
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellChaosStepOption : AbstractBattleCastSpellOption
    {
        public BattleSpellChaosStepOption(
            ICommonBattleFacade battleFacade,
            ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler,
            IFactionLookup factionLookup) : base(
            battleFacade,
            spellsLookup,
            spellHandler,
            factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.SpellOfChaosStep;

        protected override bool FindMustCastTargets(
            BattleDecisionInput decisionInput,
            out Vector2Int[] targets)
        {
            targets = null;

            var isSiegeWithWalls = decisionInput.BattleFacade.Level.MapType.IsSiegeWithWalls();
            var isAttackerTroop = Commander.TeamId == decisionInput.BattleFacade.Teams.AttackingTeam.Id;
            // In a walled siege, only the attacking team may cast it.
            if (isSiegeWithWalls && !isAttackerTroop)
            {
                return false;
            }

            // Reads the blackboard entry for the commander's team; very low aggression rules the
            // cast out.
            var teamInBattle = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == Commander.TeamId);
            if (teamInBattle.VeryLowAggression)
            {
                return false;
            }

            // Passed on so the melee search can lift its role restriction for attackers of a
            // walled siege.
            var isAttackerInSiegeWithWalls = isAttackerTroop && isSiegeWithWalls;

            if (FindBestMeleeTarget(
                decisionInput,
                isAttackerInSiegeWithWalls,
                out var meleeTargets))
            {
                // Both helpers fill exactly two points, troop position first and destination
                // second, so these indexes hold.
                targets = new[] { meleeTargets[0], meleeTargets[1] };
                return true;
            }

            // The ranged fallback is tried only when no melee move was found for the acting troop.
            if (FindBestRangedTarget(decisionInput, out var rangedTargets))
            {
                targets = new[] { rangedTargets[0], rangedTargets[1] };
                return true;
            }

            return false;
        }

        protected override bool FindTargets(
            BattleDecisionInput decisionInput,
            out Vector2Int[] targets)
        {
            targets = null;
            // Chaos step is never chosen as a normal cast; only FindMustCastTargets can pick it.
            return false;
        }

        private bool FindBestMeleeTarget(
            BattleDecisionInput decisionInput,
            bool isAttackerInSiegeWithWalls,
            out Vector2Int[] targets)
        {
            targets = null;

            // Radius of the circle of candidate destinations around each troop.
            var maxTeleport = decisionInput.MaxTeleportRange(Commander, SpellDefinition);
            IBattleTroopState bestTroop = null;
            Vector2Int? bestPosition = null;
            var bestValue = 0;

            var queue = BattleFacade.Queue;
            // Walks the turn queue from its front and stops at the first troop of another team.
            // Only the run of own troops that act before any enemy is considered.
            for (var i = 0; i < queue.Count; i++)
            {
                var queueTroop = BattleFacade.Troops.Get(queue[i].Id);
                if (queueTroop.TeamId != Commander.TeamId)
                {
                    break;
                }

                if (!queueTroop.GetCanAttackMelee() || queueTroop.GetIsRanged())
                {
                    continue;
                }

                var teleportRestriction = Blackboard
                    .GetObjects<SelectedTroopRoleBlackboardObject>()
                    .FirstOrDefault(o => o.TroopId == queueTroop.Id)
                    .TroopRole;
                // Troops holding a Guard, Reserve, Support or Protector role are not moved, except
                // when attacking in a walled siege.
                var canTeleport = teleportRestriction is not (TroopRole.Guard or TroopRole.Reserve or
                    TroopRole.Support or TroopRole.Protector) || isAttackerInSiegeWithWalls;
                if (!canTeleport)
                {
                    continue;
                }

                var canBeMeleeAttacked = BattleFacade.Level.AllEnemiesWithinMeleeReach(queueTroop)
                    .Any();
                // Troops already within reach of an enemy melee attack are left where they are.
                if (canBeMeleeAttacked)
                {
                    continue;
                }

                foreach (var teleportPointFp in BattleFacade.Level.PointsInCircle(
                             queueTroop.Position,
                             maxTeleport))
                {
                    var teleportPoint = teleportPointFp.ToVector2Int();

                    if (!BattleFacade.Level.IsWalkable(queueTroop.TeamId, teleportPoint))
                    {
                        continue;
                    }

                    foreach (var enemyTroopAtTarget in BattleFacade.Level.AllAttackableEnemiesFromPosition(
                                 queueTroop,
                                 teleportPoint))
                    {
                        var troopValue = decisionInput.GetTroopValue(enemyTroopAtTarget);
                        // Destinations are compared by the value of the enemy they allow
                        // attacking. Ties pass this check, so a later option of equal value
                        // replaces an earlier one.
                        if (troopValue < bestValue)
                        {
                            continue;
                        }

                        // sizeLeft estimates how much of the moved troop remains after the
                        // exchange. If the enemy cannot retaliate or cannot melee the destination,
                        // the full size is kept.
                        var sizeLeft = queueTroop.Stats.Size;
                        if (enemyTroopAtTarget.GetCanRetaliate() &&
                            BattleFacade.Level.CanMeleeFromCurrentPosition(
                                enemyTroopAtTarget,
                                teleportPoint))
                        {
                            var attackerSize = queueTroop.Stats.Size;
                            var defenderSize = enemyTroopAtTarget.Stats.Size;
                            var hasMeleeAttackWasWithoutRetaliate = enemyTroopAtTarget.Bacterias.Any(
                                x => x.BacteriaType == BacteriaTypes.MeleeAttackWasWithoutRetaliate);
                            // Without the MeleeAttackWasWithoutRetaliate effect on the enemy, its
                            // size is first reduced by the average kills from a melee preview of
                            // the moved troop against it. The return preview then uses the
                            // weakened defender.
                            if (!hasMeleeAttackWasWithoutRetaliate)
                            {
                                var killedByRetaliation = BattleFacade.Troops.GetAttackPreview(
                                    queueTroop,
                                    enemyTroopAtTarget,
                                    DamageType.Melee);
                                defenderSize -= killedByRetaliation.KillRange.average;
                            }

                            // A defender reduced to zero or below is not previewed further, and
                            // sizeLeft stays at the full size.
                            if (defenderSize > 0)
                            {
                                var killedByMelee = BattleFacade.Troops.GetAttackPreview(
                                    enemyTroopAtTarget,
                                    queueTroop,
                                    DamageType.Melee,
                                    defenderSize,
                                    attackerSize);

                                // When the enemy carries that effect, the option is dropped if the
                                // maximum kills of the preview would wipe out the moved troop.
                                if (hasMeleeAttackWasWithoutRetaliate &&
                                    (sizeLeft - killedByMelee.KillRange.max <= 0))
                                {
                                    continue;
                                }

                                // Otherwise the average kills are subtracted: a troop of size 10
                                // losing on average 4 keeps 6 and qualifies, while losing 10
                                // leaves 0 and the destination is not recorded.
                                sizeLeft -= killedByMelee.KillRange.average;
                            }
                        }

                        if (sizeLeft > 0)
                        {
                            bestTroop = queueTroop;
                            bestPosition = teleportPoint;
                            bestValue = troopValue;
                        }
                    }
                }
            }

            // The best move is only used when it belongs to the troop whose turn it is. A better
            // move for a later troop in the queue blocks the cast for now.
            var currentTroop = BattleFacade.Troops.Get(BattleFacade.Queue.CurrentTroopId);
            if (bestTroop != currentTroop)
            {
                return false;
            }

            targets = new[] { bestTroop.Position, bestPosition.Value };
            return true;
        }

        private bool FindBestRangedTarget(
            BattleDecisionInput decisionInput,
            out Vector2Int[] targets)
        {
            targets = null;

            var currentTroop = BattleFacade.Troops.Get(BattleFacade.Queue.CurrentTroopId);
            // Only the acting troop is considered, and only when it can make a ranged attack.
            if (!currentTroop.GetCanAttackRanged())
            {
                return false;
            }

            var tieResolutionOrder = BattleFacade.Troops.GetAllEnemiesOf(currentTroop.TeamId);
            var allOtherEnemiesWithMeleeAttack = tieResolutionOrder.Where(t =>
                t.GetCanAttackOtherTroopMelee(currentTroop) &&
                BattleCalculator.GetIsWithinRange(
                    t,
                    currentTroop.Position,
                    DamageType.Melee,
                    decisionInput.BattleFacade.Level));
            // The spell is only worth casting when the troop is currently within melee range of at
            // least one enemy able to attack it.
            if (!allOtherEnemiesWithMeleeAttack.Any())
            {
                return false;
            }

            var maxTeleport = decisionInput.MaxTeleportRange(Commander, SpellDefinition);
            var isAttacker = currentTroop.TeamId == BattleFacade.Teams.AttackingTeam.Id;
            // Attackers are moved toward negative x and defenders toward positive x, keeping the
            // same y.
            var teleportRestriction = new Vector2Int(isAttacker ? -1 : 1, 0);
            var currentPosition = currentTroop.Position;

            // Tries the farthest distance first and stops at the first point that fits. For an
            // attacker at (5,2) with range 3, the candidates are (2,2), (3,2) and (4,2), in that
            // order.
            for (; maxTeleport > 0; maxTeleport--)
            {
                var teleportPosition = currentPosition + teleportRestriction * maxTeleport;

                if (!BattleFacade.Level.IsWalkable(currentTroop.TeamId, teleportPosition))
                {
                    continue;
                }

                var existingEnemy = tieResolutionOrder.Any(t =>
                    t.GetCanAttackOtherTroopMelee(currentTroop) &&
                    BattleCalculator.GetIsWithinRange(
                        t,
                        teleportPosition,
                        DamageType.Melee,
                        decisionInput.BattleFacade.Level));
                // A destination still in an enemy's melee range gives no benefit and is skipped.
                if (existingEnemy)
                {
                    continue;
                }

                var anyEnemyAvailableWhenTeleporting = BattleFacade.Level
                    .AllAttackableEnemiesFromPosition(currentTroop, teleportPosition)
                    .Any();
                // The destination must also leave the troop at least one enemy to attack.
                if (!anyEnemyAvailableWhenTeleporting)
                {
                    continue;
                }

                targets = new[] { currentTroop.Position, teleportPosition };
                return true;
            }

            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}

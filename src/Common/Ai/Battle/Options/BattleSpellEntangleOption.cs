/*
 * Chooses an enemy to entangle through two separate searches. FindMustCastTargets runs only for
 * teams with low aggression. It looks for a high-value mobile enemy that the commander's troops
 * cannot yet attack but that could reach one of them, preferring the shortest path; against a lone
 * enemy, most of those tests are skipped. FindTargets is skipped at high aggression and takes the
 * most valuable mobile enemy that none of the commander's troops can currently attack.
 * ExtraGoodToCast always returns false.
 */
using System;
using System.Linq;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellEntangleOption : AbstractBattleCastSpellOption
    {
        private const int MinTroopValueForMustCast = 5000;
        /// <summary>
        /// Steps added to an enemy's base movement when judging whether it could reach an ally.
        /// </summary>
        private const int ExtraMovementFromSpells = 4;

        public BattleSpellEntangleOption(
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

        protected override SpellTypes SpellType => SpellTypes.SpellOfEntangle;

        protected override bool FindMustCastTargets(
            BattleDecisionInput decisionInput,
            out Vector2Int[] targets)
        {
            targets = null;

            var teamInBattle = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == Commander.TeamId);
            if (!teamInBattle.LowAggression)
            {
                return false;
            }

            var allies = BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId);
            var enemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId);

            // With a single enemy left, the value threshold and the ranged, reload and path tests
            // are skipped.
            var single = enemies.Count() == 1;

            var highestTroopValue = 0;
            var lowestMovementAmount = int.MaxValue;
            var lowestDistanceToAlly = int.MaxValue;
            IBattleTroopState foundTarget = null;

            foreach (var enemy in enemies)
            {
                var baseMovement = enemy.Stats.Movement.GetValue();
                // Enemies whose movement is 0 are never targeted.
                if (baseMovement == 0)
                {
                    continue;
                }

                var troopValue = decisionInput.GetTroopValue(enemy);
                if (!single && troopValue < MinTroopValueForMustCast)
                {
                    continue;
                }

                // A candidate worth less than the current pick is skipped, and one of equal value
                // may replace it.
                if (troopValue < highestTroopValue)
                {
                    continue;
                }

                var canBeMeleeAttacked = BattleFacade.Level.AllEnemiesWithinMeleeAttackRange(enemy, true)
                    .Any();
                // An enemy that the commander's troops can already attack in melee is skipped.
                if (canBeMeleeAttacked)
                {
                    continue;
                }

                if (!single)
                {
                    var canBeRangedAttacked = BattleFacade.Level.AllEnemiesWithinRangedAttackRange(enemy, true)
                        .Any();
                    var isReloading = enemy.GetIsRanged() &&
                                      enemy.Restrictions.Contains(BattleTroopRestriction.Reloading);
                    if (canBeRangedAttacked || isReloading)
                    {
                        continue;
                    }

                    var lowestPathLengthWithBuff = int.MaxValue;
                    var lowestPathLengthWithoutBuff = int.MaxValue;

                    foreach (var ally in allies)
                    {
                        // Cheap filter before pathfinding: an ally whose distance minus 1 exceeds
                        // base movement plus 4 cannot be reached.
                        var distance = BattleFacade.Level.Distance(enemy.Position, ally.Position) - 1;
                        if (distance > baseMovement + ExtraMovementFromSpells)
                        {
                            continue;
                        }

                        // The Static path type gives the buffed path length and the Default type
                        // gives the unbuffed one. Both lengths are taken as Length minus 2.
                        var pathWithBuff = BattleFacade.Level.PointsInPath(
                            enemy,
                            enemy.Position,
                            ally.Position,
                            BattlePathType.Static);
                        if (!pathWithBuff.GetIsValid())
                        {
                            continue;
                        }

                        var pathLengthWithBuff = pathWithBuff.Length - 2;
                        if (pathLengthWithBuff > baseMovement + ExtraMovementFromSpells ||
                            pathLengthWithBuff > lowestPathLengthWithBuff)
                        {
                            continue;
                        }

                        var pathWithoutBuff = BattleFacade.Level.PointsInPath(
                            enemy,
                            enemy.Position,
                            ally.Position,
                            BattlePathType.Default);
                        // An invalid unbuffed path counts as int.MaxValue, so it never beats a
                        // valid one.
                        var pathLengthWithoutBuff = pathWithoutBuff.GetIsValid()
                            ? pathWithoutBuff.Length - 2
                            : int.MaxValue;

                        // Keeps the pair of lengths from the ally with the shorter buffed path.
                        // Equal buffed paths pass the check above, so an ally with the same buffed
                        // length but a shorter unbuffed path also replaces it.
                        if (pathLengthWithBuff < lowestPathLengthWithBuff ||
                            pathLengthWithoutBuff < lowestPathLengthWithoutBuff)
                        {
                            lowestPathLengthWithBuff = pathLengthWithBuff;
                            lowestPathLengthWithoutBuff = pathLengthWithoutBuff;
                        }
                    }

                    // A candidate must reach an ally in no more buffed steps than the current
                    // pick. On equal buffed steps, it must have a strictly shorter unbuffed path
                    // to win.
                    if (lowestPathLengthWithBuff > lowestMovementAmount ||
                        lowestPathLengthWithBuff == lowestMovementAmount &&
                        lowestPathLengthWithoutBuff >= lowestDistanceToAlly)
                    {
                        continue;
                    }

                    // If no ally was reachable, both lengths stay int.MaxValue, equal to the
                    // initial bests, and fail the check above, so such an enemy is never picked.
                    // The bests carry over between candidates, so a later enemy, even one worth
                    // more, must also beat the stored path lengths.
                    lowestDistanceToAlly = lowestPathLengthWithoutBuff;
                    lowestMovementAmount = lowestPathLengthWithBuff;
                }

                // In the single-enemy case this is reached without any path checks, so the lone
                // mobile enemy that is out of melee reach is chosen.
                highestTroopValue = troopValue;
                foundTarget = enemy;
            }

            if (foundTarget != null)
            {
                targets = new Vector2Int[] { foundTarget.Position };
                return true;
            }

            return false;
        }

        protected override bool FindTargets(
            BattleDecisionInput decisionInput,
            out Vector2Int[] targets)
        {
            targets = null;

            // No normal cast at high aggression.
            if (Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == Commander.TeamId).HighAggression)
            {
                return false;
            }

            var enemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId);
            var targetEnemy = (IBattleTroopState)null;
            var highestValue = 0;

            foreach (var enemy in enemies)
            {
                if (enemy.Stats.Movement.GetValue() == 0)
                {
                    continue;
                }

                var canBeMeleeAttacked = BattleFacade.Level.AllEnemiesWithinMeleeAttackRange(enemy, true)
                    .Any();
                if (canBeMeleeAttacked)
                {
                    continue;
                }

                var canBeRangedAttacked = BattleFacade.Level.AllEnemiesWithinRangedAttackRange(enemy, true)
                    .Any();
                // Ranged enemies that are reloading are skipped, as are enemies the commander's
                // troops can hit at range.
                var isReloading = enemy.GetIsRanged() &&
                                  enemy.Restrictions.Contains(BattleTroopRestriction.Reloading);
                if (canBeRangedAttacked || isReloading)
                {
                    continue;
                }

                var enemyValue = FactionLookup.GetTroopValue(enemy.Reference);
                // Only a strictly greater value replaces the pick, so the first of equally valued
                // enemies is kept. Values here come from FactionLookup rather than from
                // decisionInput.
                if (enemyValue <= highestValue)
                {
                    continue;
                }

                highestValue = enemyValue;
                targetEnemy = enemy;
            }

            if (targetEnemy == null)
            {
                return false;
            }

            return decisionInput.FinishFindTargets(Commander, SpellDefinition, targetEnemy, out targets);
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}

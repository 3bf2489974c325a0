/*
 * Picks one enemy troop to pacify by scanning the turn queue for the enemy with the highest
 * maximum damage × size. The enemy must reach at least 30 and be able to attack something. The
 * scan covers the enemies queued before the next allied turn. If no potent target was found there,
 * it may also cover the following run of enemies, within a limited queue depth. FindTargets
 * records in _extraGood whether the chosen enemy reaches 100. ExtraGoodToCast only returns that
 * flag, so it reflects the last FindTargets call.
 */
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellPacifyOption : AbstractBattleCastSpellOption
    {
        private const int MinDamageForNormalCast = 30;
        private const int MinDamageForExtraGood = 100;

        /// <summary>
        /// Set by FindTargets and read by ExtraGoodToCast. It is reset at the start of every
        /// search.
        /// </summary>
        private bool _extraGood;

        private const byte TowerDecoration = 6;
        private const byte WallDecoration = 7;

        public BattleSpellPacifyOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup,
            spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Pacify;

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            _extraGood = false;

            IBattleTroopState bestTargetState = null;
            int bestTargetValue = 0;

            // enemyMoved marks an allied entry that follows the first run of enemies.
            // firstEnemyMoved marks that the second run of enemies has begun. comingComingEnemy
            // marks that any enemy has been seen.
            bool enemyMoved = false;
            bool comingComingEnemy = false;
            bool firstEnemyMoved = false;

            for (int i = 0; i < BattleFacade.Queue.Count; i++)
            {
                IBattleTroopState troop = BattleFacade.Troops.Get(BattleFacade.Queue[i].Id);

                // Allied entries are never targets. They only end the first or second run of
                // enemies. Allies queued before any enemy are skipped.
                if (troop.TeamId == Commander.TeamId)
                {
                    if (firstEnemyMoved) break;

                    if (!enemyMoved && comingComingEnemy)
                    {
                        if (bestTargetValue >= MinDamageForExtraGood)
                        {
                            // There is a potent enemy queued right after us
                            break;
                        }

                        enemyMoved = true;
                    }

                    continue;
                }

                if (enemyMoved)
                {
                    // The second run of enemies is considered only if it starts no later than
                    // index 8, or no later than index 6 when it falls in a later round than the
                    // queue front.
                    if (i > 8 || (i > 6 && BattleFacade.Queue[i].Round > BattleFacade.Queue[0].Round))
                    {
                        break;
                    }

                    enemyMoved = false;
                    firstEnemyMoved = true;
                }
                else
                {
                    comingComingEnemy = true;
                }

                // A melee troop with no enemy in melee attack range and no movement left cannot
                // threaten anyone, so it is skipped.
                if (!troop.GetIsRanged() && !BattleFacade.Level.AllEnemiesWithinMeleeAttackRange(troop, true).Any() &&
                    troop.Stats.Movement.GetValue() <= 0)
                {
                    continue;
                }

                // A ranged troop that cannot shoot right now and stands on a tower or wall
                // decoration with no melee target is skipped.
                if (troop.GetIsRanged() && !troop.GetCanAttackRanged())
                {
                    byte decoration = BattleFacade.Level.GetDecoration(troop.Position);

                    if (decoration is TowerDecoration or WallDecoration &&
                        !BattleFacade.Level.AllEnemiesWithinMeleeAttackRange(troop, true).Any())
                    {
                        continue;
                    }
                }

                // Uses maximum damage, not average damage. For example, max 12 × size 10 = 120
                // makes the troop a target and marks the cast as extra good.
                int damageValue = troop.Stats.Damage.GetValue().max * troop.Stats.Size;

                // Equal values keep the earlier-queued troop, because the comparison is `<=`. A
                // troop with no attackable enemy is skipped whatever its damage.
                if (damageValue < MinDamageForNormalCast || damageValue <= bestTargetValue ||
                    !BattleFacade.Level.AllAttackableEnemies(troop, true).Any())
                {
                    continue;
                }

                bestTargetState = troop;
                bestTargetValue = damageValue;

                if (damageValue >= MinDamageForExtraGood)
                {
                    _extraGood = true;
                }
            }

            if (bestTargetState is null)
            {
                return false;
            }

            // The spell targets the chosen troop's tile.
            targets = new[] { bestTargetState.Position };

            return true;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return _extraGood;
        }

        protected override bool CanSaveFor => true;
    }
}

/*
 * Decides whether and where the AI should cast Onslaught on an allied troop. Both paths first
 * compute the primary targets, which are the allies queued at the very front of the turn order in
 * the current round. Candidate allies are then ranked by estimated damage. A cast happens only if
 * one of the first AmountOfTargets candidates is a primary target, so the buffed troop acts before
 * any enemy does. The must-cast path adds a fallback to high-value allies. The normal path also
 * accepts troops that could reach two adjacent enemies. ExtraGoodToCast is always true.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellOnslaughtOption : AbstractBattleCastSpellOption
    {
        /// <summary>
        /// The minimum troop value from decisionInput.GetTroopValue that an ally needs for the
        /// fallback must-cast list.
        /// </summary>
        private const int MustCastValueThreshold = 5000;
        /// <summary>
        /// The minimum average damage times stack size for a Charge-ability troop to stay a
        /// candidate. For example, average 4 × size 8 = 32 is skipped, while 5 × 8 = 40 is kept.
        /// </summary>
        private const int AbilityChargeEssenceDamageThreshold = 40;

        public BattleSpellOnslaughtOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup,
            spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Onslaught;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            // Only allies in this list may receive the spell; see DoesContainPrimaryTarget.
            List<IBattleTroopState> primaryTargets = CalculatePrimaryTargets(decisionInput);
            var potentialTargets = new List<IBattleTroopState>();

            foreach (IBattleTroopState alliedTroop in BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId))
            {
                bool isMaspen = TroopAbilityUtility.GetAbilityTypeForTroop(alliedTroop.Id) == TroopAbilityType.Charge;
                int alliedDamage = alliedTroop.Stats.Damage.GetValue().average * alliedTroop.Stats.Size;

                if (isMaspen && alliedDamage < AbilityChargeEssenceDamageThreshold)
                {
                    continue;
                }

                // The must-cast path only takes troops that can attack two or more enemies without
                // moving.
                if (BattleFacade.Level.AllAttackableEnemiesFromCurrentPosition(alliedTroop).Count() >= 2)
                {
                    potentialTargets.Add(alliedTroop);
                }
            }

            // Ranks candidates by average damage × size, doubled once for ranged troops or troops
            // that cannot be retaliated on. For example, a ranged 6 × 10 = 120 ranks above a melee
            // 8 × 10 = 80.
            potentialTargets = potentialTargets
                .OrderByDescending(t =>
                {
                    int damage = t.Stats.Damage.GetValue().average * t.Stats.Size;

                    if (t.GetIsRanged())
                    {
                        damage *= 2;
                    } 
                    else if (t.Restrictions.Contains(BattleTroopRestriction.CantBeRetaliatedOn))
                    {
                        damage *= 2;
                    }
                 
                    return damage;
                } )
                .ToList();

            // An empty candidate list or no primary target among the top entries falls through to
            // the value-based fallback below.
            if (potentialTargets.Any() && DoesContainPrimaryTarget(decisionInput, potentialTargets, primaryTargets))
            {
                return decisionInput.FinishFindTargetsFromOrderedList(Commander, SpellDefinition, potentialTargets,
                    out targets);
            }

            // If there were any mandatory that didn't hit primary targets, try to cast Onslaught to work as a buff
            potentialTargets = BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId)
                .Where(t => t.GetCanAttackAtAll() &&
                            decisionInput.GetTroopValue(t) >= MustCastValueThreshold &&
                            BattleFacade.Level.AllAttackableEnemiesFromCurrentPosition(t).Any())
                .OrderByDescending(t => t.Stats.Damage.GetValue().average * t.Stats.Size)
                .ToList();

            // The fallback is ordered by plain damage with no doubling, and it must still place a
            // primary target within the first AmountOfTargets entries.
            return potentialTargets.Any() && DoesContainPrimaryTarget(decisionInput, potentialTargets, primaryTargets)
                                          && decisionInput.FinishFindTargetsFromOrderedList(Commander, SpellDefinition,
                                              potentialTargets, out targets);
        }

        /// <summary>
        /// Normal cast. It uses the same damage ranking and primary-target gate as the must-cast
        /// path, but it has no value fallback. An empty list needs no check, because
        /// DoesContainPrimaryTarget returns false for it.
        /// </summary>
        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            List<IBattleTroopState> primaryTargets = CalculatePrimaryTargets(decisionInput);
            var potentialTargets = new List<IBattleTroopState>();

            foreach (IBattleTroopState alliedTroop in BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId))
            {
                bool isMaspen = TroopAbilityUtility.GetAbilityTypeForTroop(alliedTroop.Id) == TroopAbilityType.Charge;
                int alliedDamage = alliedTroop.Stats.Damage.GetValue().average * alliedTroop.Stats.Size;

                if (isMaspen && alliedDamage < AbilityChargeEssenceDamageThreshold)
                {
                    continue;
                }

                // If we find a position with at least two targets might as well use that
                if (BattleFacade.Level.AllAttackableEnemiesFromCurrentPosition(alliedTroop).Count() >= 2)
                {
                    potentialTargets.Add(alliedTroop);
                    continue;
                }

                // If double ranged attack is possible from a position where we can attack two targets
                var attackableEnemies = BattleFacade.Level.AllAttackableEnemies(alliedTroop, true);

                foreach (IBattleTroopState enemy in attackableEnemies)
                {
                    // One adjacent pair is enough; the troop is added once and the search stops.
                    bool hitTwoTargets = attackableEnemies
                        .Exists(t =>
                            t != enemy && BattleFacade.Level.AreTraversableNeighbors(t.Position, enemy.Position));

                    if (hitTwoTargets)
                    {
                        potentialTargets.Add(alliedTroop);
                        break;
                    }
                }
            }

            potentialTargets = potentialTargets
                .OrderByDescending(t =>
                {
                    int damage = t.Stats.Damage.GetValue().average * t.Stats.Size;

                    if (t.GetIsRanged())
                    {
                        damage *= 2;
                    } 
                    else if (t.Restrictions.Contains(BattleTroopRestriction.CantBeRetaliatedOn))
                    {
                        damage *= 2;
                    }
                 
                    return damage;
                } )
                .ToList();

            return DoesContainPrimaryTarget(decisionInput, potentialTargets, primaryTargets)
                   && decisionInput.FinishFindTargetsFromOrderedList(Commander, SpellDefinition,
                       potentialTargets, out targets);
        }

        /// <summary>
        /// Walks the turn queue from the front and collects this team's troops until it meets an
        /// enemy or an entry from a later round. For example, the queue [ally r1, ally r1, enemy
        /// r1, ally r1] yields the first two allies. A queue led by an enemy yields an empty list,
        /// so no cast follows.
        /// </summary>
        private List<IBattleTroopState> CalculatePrimaryTargets(BattleDecisionInput decisionInput)
        {
            var primaryTargets = new List<IBattleTroopState>();
            int currentRound = decisionInput.BattleFacade.Queue.CurrentRound;

            for (int i = 0; i < decisionInput.BattleFacade.Queue.Count; i++)
            {
                IBattleTroopState state = decisionInput.BattleFacade.Troops.Get(decisionInput.BattleFacade.Queue[i].Id);

                if (state.TeamId != Commander.TeamId || decisionInput.BattleFacade.Queue[i].Round > currentRound)
                {
                    break;
                }

                primaryTargets.Add(state);
            }

            return primaryTargets;
        }

        /// <summary>
        /// Only the first AmountOfTargets entries of the ordered list are checked against primary
        /// targets by Id. For example, with an amount of 1, only the top-ranked candidate can
        /// satisfy the check. An amount of zero or less returns false.
        /// </summary>
        private bool DoesContainPrimaryTarget(BattleDecisionInput decisionInput, List<IBattleTroopState> targets,
            List<IBattleTroopState> primaryTargets)
        {
            int amountOfTargetsToTry = decisionInput.AmountOfTargets(Commander, SpellDefinition);
            int entriesTried = 0;

            foreach (IBattleTroopState target in targets)
            {
                if (entriesTried >= amountOfTargetsToTry)
                {
                    break;
                }

                foreach (IBattleTroopState primaryTarget in primaryTargets)
                {
                    if (primaryTarget.Id == target.Id)
                    {
                        return true;
                    }
                }

                entriesTried++;
            }

            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return true;
        }

        protected override bool CanSaveFor => true;
    }
}

/*
 * Chooses which allied troops the AI targets with Ethereal Scales, ranking allies by how exposed
 * they are to enemy melee attacks. FindTargets puts each ally without melee resistance into an
 * in-reach group or a nearby-threat group. It returns false when both groups are empty. Otherwise
 * it orders each group, appends every other unresisted ally and passes the combined list to
 * FinishFindTargetsFromOrderedList to produce the targets. ExtraGoodToCast always reports false.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellEtherealScalesOption : AbstractBattleCastSpellOption
    {
        /// <summary>
        /// Tile distance within which a mobile melee-only enemy that cannot yet hit an ally still
        /// places that ally in the second-priority group.
        /// </summary>
        private const int DistanceToConsiderEnemyThreatening = 3;

        public BattleSpellEtherealScalesOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) 
            : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.EtherealScales;

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            var aggressorBlackboardObject = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == Commander.TeamId);
            
            var allies = BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId).ToArray();
            var meleeEnemies = BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId)
                .Where(t => t.GetIsMelee() && !t.GetIsRanged()).ToArray();

            var validAllies = new List<IBattleTroopState>();
            var aggressiveAttackingAllies = new List<IBattleTroopState>();
            foreach (var ally in allies)
            {
                // Allies that already resist melee damage are left out here, and again when the
                // remaining allies are appended.
                if (ally.Stats.MeleeAttack.ResistancePercent.GetValue() > 0)
                    continue;

                var reachable = false;
                var currentlyAttacking = false;
                
                // The team's blackboard entry picks the test: low aggression uses the narrower
                // melee attack range check, otherwise the melee reach check with a zero argument.
                // In both cases enemies with zero movement do not count.
                if (aggressorBlackboardObject.LowAggression)
                {
                    foreach (var enemy in BattleFacade.Level.AllEnemiesWithinMeleeAttackRange(ally, true))
                    {
                        if (enemy.Stats.Movement.GetValue() == 0) 
                            continue;
                        reachable = true;
                        break;
                    }
                }
                else
                {
                    foreach (var enemy in BattleFacade.Level.AllEnemiesWithinMeleeReach(ally, true, 0))
                    {
                        if (enemy.Stats.Movement.GetValue() == 0) 
                            continue;
                        reachable = true;
                        break;
                    }
                }

                if (reachable)
                {
                    validAllies.Add(ally);
                    continue;
                }

                // Fallback for allies that no enemy reaches yet. The loop stops at the first
                // mobile melee-only enemy that is either within its own max melee range (in-reach)
                // or within 3 tiles (nearby threat), so enemy order decides the group when both
                // tests could match.
                foreach (var enemy in meleeEnemies)
                {
                    if (enemy.Stats.Movement.GetValue() == 0)
                        continue;
                    
                    var distance = BattleFacade.Level.Distance(enemy.Position, ally.Position);
                    
                    if (distance <= enemy.Stats.MeleeAttack.Range.GetValue().max)
                    {
                        reachable = true;
                        break;
                    }
                    
                    if (distance <= DistanceToConsiderEnemyThreatening)
                    {
                        currentlyAttacking = true;
                        break;
                    }
                }
                
                if (reachable)
                {
                    validAllies.Add(ally);
                }
                else if (currentlyAttacking)
                {
                    aggressiveAttackingAllies.Add(ally);
                }
            }

            if (!validAllies.Any() && !aggressiveAttackingAllies.Any())
                return false;

            // Within each group, allies are ranked highest first by the value of a single unit
            // divided by max health. In-reach allies come before nearby-threat allies.
            var orderedTroops = validAllies.OrderByDescending(t => 
                FactionLookup.GetTroopValue(t.Reference, 1) / t.Stats.MaxHealth.GetValue()).ToList();
            orderedTroops.AddRange(aggressiveAttackingAllies.OrderByDescending(t => 
                FactionLookup.GetTroopValue(t.Reference, 1) / t.Stats.MaxHealth.GetValue()));
            
            if (!orderedTroops.Any())
                return false;
            
            // The remaining unresisted allies follow, ordered by full troop value, so the list
            // covers every eligible ally even when the first two groups are small.
            orderedTroops.AddRange(allies.Where(t => !orderedTroops.Contains(t) && 
                    !(t.Stats.MeleeAttack.ResistancePercent.GetValue() > 0))
                .OrderByDescending(t => FactionLookup.GetTroopValue(t.Reference)));

            return decisionInput.FinishFindTargetsFromOrderedList(Commander, SpellDefinition,
                orderedTroops, out targets);
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}

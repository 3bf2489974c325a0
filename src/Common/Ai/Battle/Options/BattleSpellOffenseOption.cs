/*
 * Chooses targets for an offense spell cast by the AI commander during a battle turn. A team whose
 * aggression entry on the blackboard is low never casts through this option. If the troop whose
 * turn it is can attack any enemy, that troop is handed straight to FinishFindTargets. Otherwise
 * the allies that can actually hit an enemy right now are collected, ranked by faction troop value
 * and passed to FinishFindTargetsFromOrderedList. The option never reports the cast as extra good.
 */
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellOffenseOption : AbstractBattleCastSpellOption
    {
        public BattleSpellOffenseOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup,
            spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Offense;

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            // Reads this commander's team entry from the shared blackboard; low aggression ends
            // the search with no targets.
            var isAggressorObject = Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o =>
                o.TeamId == Commander.TeamId);

            if (isAggressorObject.LowAggression)
            {
                return false;
            }

            // The acting troop is preferred. An ally is searched for only when the acting troop
            // has no attackable enemy at all.
            bool currentTroopCantAttack = !BattleFacade.Level.AllAttackableEnemies(BattleFacade.Troops.Current).Any();

            if (currentTroopCantAttack)
            {
                var troopsThatCanAttack = new List<IBattleTroopState>();

                foreach (IBattleTroopState troop in BattleFacade.Troops.GetAllAlliesOf(Commander.TeamId))
                {
                    if (troop.GetCanAttackAtAll())
                    {
                        // A ranged ally counts only if it can currently use its ranged attack and
                        // some enemy is within ranged range. A melee ally only needs an enemy
                        // within melee reach.
                        if (troop.GetIsRanged())
                        {
                            if (!troop.GetCanAttackRanged()) continue;
                            if (!BattleFacade.Level.AllEnemiesWithinRangedAttackRange(troop).Any()) continue;
                        }
                        else
                        {
                            if (!BattleFacade.Level.AllEnemiesWithinMeleeReach(troop).Any()) continue;
                        }

                        troopsThatCanAttack.Add(troop);
                    }
                }

                // If no ally can hit anything, there is nothing for the spell to support, so the
                // option fails.
                if (troopsThatCanAttack.IsEmpty())
                {
                    return false;
                }
                else
                {
                    // The most valuable attacker comes first, so the finishing call sees it first;
                    // for example, values 300, 1200 and 800 become 1200, 800, 300.
                    troopsThatCanAttack = troopsThatCanAttack
                        .OrderByDescending(t => FactionLookup.GetTroopValue(t.Reference))
                        .ToList();

                    return decisionInput.FinishFindTargetsFromOrderedList(Commander, SpellDefinition,
                        troopsThatCanAttack, out targets);
                }
            }
            else
            {
                return decisionInput.FinishFindTargets(Commander, SpellDefinition, BattleFacade.Troops.Current, out targets);
            }
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}

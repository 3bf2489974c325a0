/*
 * Picks Rejuvenation targets among allies that have already acted this turn, in the value order
 * supplied by decisionInput. The must-cast path runs only when one of them has a faction troop
 * value of at least 5000. Both paths prune the list when this team's aggression is low, then hand
 * it to FinishFindTargetsFromOrderedList. The option never reports extra good.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellRejuvenationOption : AbstractBattleCastSpellOption
    {
        private const int MustCastValueThreshold = 5000;

        public BattleSpellRejuvenationOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup,
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup,
            spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Rejuvenation;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            List<IBattleTroopState> potentialTargets =
                decisionInput.GetTroopsThatHasAlreadyGoneThisTurnOrderedByValue(Commander);

            // The value test runs before pruning, so the troop that passed it may be removed, and
            // a lower-value troop can still be chosen.
            if (potentialTargets.Any(t => FactionLookup.GetTroopValue(t.Reference) >= MustCastValueThreshold))
            {
                PruneListBasedOnAggression(potentialTargets);
                return decisionInput.FinishFindTargetsFromOrderedList(Commander, SpellDefinition, potentialTargets,
                    out targets);
            }

            targets = null;
            return false;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            List<IBattleTroopState> potentialTargets =
                decisionInput.GetTroopsThatHasAlreadyGoneThisTurnOrderedByValue(Commander);
            PruneListBasedOnAggression(potentialTargets);

            return decisionInput.FinishFindTargetsFromOrderedList(Commander, SpellDefinition, potentialTargets, out targets);
        }

        /// <summary>
        /// Changes the list in place, and only for a low-aggression team. It removes troops whose
        /// blackboard role is a support or threaten role, and troops with no enemy within melee
        /// reach.
        /// </summary>
        private void PruneListBasedOnAggression(List<IBattleTroopState> potentialTargets)
        {
            var isAggressorObject = base.Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o =>
                o.TeamId == Commander.TeamId);
            
            if (!isAggressorObject.LowAggression)
            {
                return;
            }

            potentialTargets.RemoveAll(x =>
            {
                // Each troop's role is looked up on the blackboard by troop Id, once per troop in
                // the list.
                var selectedTroopRole = Blackboard.GetObjects<SelectedTroopRoleBlackboardObject>().FirstOrDefault(o =>
                    o.TroopId == x.Id).TroopRole;
                
                // Do not rejuvenate threaten or support led troops
                if (selectedTroopRole is TroopRole.SupportStriker or TroopRole.SupportDefensive or TroopRole.SupportRanged or
                    TroopRole.ThreatenStriker or TroopRole.ThreatenRanged)
                {
                    return true;
                }

                // Only rejuvenate troops in danger
                // Do not rejuvenate troops not in danger
                if (!BattleFacade.Level.AllEnemiesWithinMeleeReach(x, true).Any())
                {
                    return true;
                }

                return false;
            });
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}

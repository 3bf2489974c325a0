/*
 * Estimates how many turn-order places the commander's team would gain from Invigorate, and uses
 * that count and the team's aggression to decide whether to cast. FindTargets walks the current
 * round of the battle queue. For each allied troop that already has an enemy in its attack range,
 * it counts the enemies queued ahead that would no longer act first once the spell's initiative
 * modifier is added. Targets stay null on success.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Spells;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellInvigorateOption : AbstractBattleCastSpellOption
    {
        private const int MinPositionsGainedForExtraGood = 4;
        private const int MinPositionsGainedForLowAggression = 2;
        private const int MinPositionsGainedForNonAggressor = 1;
        /// <summary>
        /// Written by FindTargets and read by ExtraGoodToCast, so ExtraGoodToCast relies on a
        /// preceding FindTargets call.
        /// </summary>
        private int _positionsGained;
        
        public BattleSpellInvigorateOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, 
            ICommonSpellHandler spellHandler, IFactionLookup factionLookup) 
            : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.Invigorate;

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;
            _positionsGained = 0;

            var invigorateDef = SpellsLookup.GetSpellDefinition(SpellTypes.Invigorate);
            var decreasedInitiative = decisionInput.GetBacteriaModifierValue(Commander, invigorateDef,
                BacteriaModifierType.TroopInitiative);
            
            // Only entries from the round at the head of the queue are considered; the loop stops
            // at the first entry from a later round.
            var currentRound = BattleFacade.Queue[0].Round;
            for (var i = 0; i < BattleFacade.Queue.Count; i++)
            {
                var queuedTroop = BattleFacade.Queue[i];
                if (queuedTroop.Round != currentRound)
                    break;

                var troopState = BattleFacade.Troops.Get(queuedTroop.Id);
                if (troopState.TeamId != Commander.TeamId)
                    continue;
                
                // Allies with no enemy in attack range right now are skipped.
                if (troopState.GetIsRanged())
                {
                    if (BattleFacade.Level.AllEnemiesWithinRangedAttackRange(troopState, true).Count == 0)
                        continue;
                }
                else
                {
                    if (BattleFacade.Level.AllEnemiesWithinMeleeAttackRange(troopState, true).Count == 0)
                        continue;
                }

                // Walks backward from the ally toward the front of the queue, skipping allies and
                // stopping at the first enemy whose initiative still matches or beats the boosted
                // value. Example: initiative 5 plus a modifier of 3 gives 8; enemies met at 6 and
                // 7 each count, then one at 9 stops the walk.
                for (var j = i - 1; j >= 0; j--)
                {
                    var otherQueuedTroop = BattleFacade.Queue[j];
                    var otherTroop = BattleFacade.Troops.Get(otherQueuedTroop.Id);

                    if (otherTroop.TeamId == troopState.TeamId) 
                        continue;
                    
                    if (otherTroop.Stats.Initiative.GetValue() >= troopState.Stats.Initiative.GetValue() + decreasedInitiative)
                        break;

                    _positionsGained++;
                }
            }

            var aggressorBlackboardObject = Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId);
            // Aggressors cast regardless of the count. Low aggression needs two places gained, and
            // any other team needs one.
            if (aggressorBlackboardObject.IsAggressor)
                return true;

            if (aggressorBlackboardObject.LowAggression)
            {
                if (_positionsGained >= MinPositionsGainedForLowAggression)
                    return true;
                
                return false;
            }

            if (_positionsGained >= MinPositionsGainedForNonAggressor)
                return true;
            
            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            if (_positionsGained >= MinPositionsGainedForExtraGood)
                return true;

            if (!Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId).IsAggressor)
                return false;

            // An aggressor with fewer than four places gained still rates the cast extra good in
            // the opening rounds, while the current round is 1 or lower.
            return BattleFacade.Queue.CurrentRound <= 1;
        }

        protected override bool CanSaveFor => true;
    }
}

using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    /// <summary>
    /// Smoke Bomb option: target valuable allied melee troops acting after the first remaining
    /// enemy this round.
    /// </summary>
    public class BattleSpellSmokeBombOption : AbstractBattleCastSpellOption
    {
        public BattleSpellSmokeBombOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup) { }
        
        protected override SpellTypes SpellType => SpellTypes.SmokeBomb;

        protected override bool FindTargets(BattleDecisionInput decisionInput, out UnityEngine.Vector2Int[] targets)
        {
            // Verify aggression
            if (Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Commander.TeamId).HighAggression)
            {
                targets = null;
                return false;
            }
            
            var targetsToChooseFrom = new List<IBattleTroopState>();
            var isAfterBoomKill = false;
            var enemiesInMeleeRangeCount = 0;
            foreach (var troop in BattleFacade.Queue.GetTroopsRemainingInRound())
            {
                if (troop.TeamId != Commander.TeamId)
                {
                    // Set by the first enemy in turn order; allies queued before it are never
                    // added.
                    isAfterBoomKill = true;
                    
                    // If enemies are in melee range or ranged range then let's find someone to kill
                    if (troop.GetIsRanged() && BattleFacade.Level.AllEnemiesWithinRangedReach(troop).Any() ||
                        BattleFacade.Level.AllEnemiesWithinMeleeReach(troop).Any())
                    {
                        enemiesInMeleeRangeCount++;
                    }
                }

                // Ignore anyone before the boom enemy death
                else if (isAfterBoomKill && !troop.GetIsRanged() && !troop.Restrictions.Contains(BattleTroopRestriction.Invulnerable))
                {
                    targetsToChooseFrom.Add(troop);
                }
            }

            // Return false since no enemies live in range of the boom or if no targets to choose from
            if (enemiesInMeleeRangeCount == 0 || targetsToChooseFrom.Count == 0)
            {
                targets = null;
                return false;
            }
            // Prioritize to target the most valuable first
            var maxTargets = targetsToChooseFrom.OrderByDescending(t => FactionLookup.GetTroopValue(t.Reference)).ToList();
            // Final last check to find if we can hit the required amount of enemies. If so, find the best target and return
            return decisionInput.FinishFindTargetsFromOrderedList(Commander, SpellDefinition, maxTargets, out targets);
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}

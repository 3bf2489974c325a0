/*
 * Must-cast only: the normal path always reports no target. For each enemy with damage of at least
 * MinDamage, the points within radius one of it are scanned. A commander's-team troop there, or an
 * enemy value under MinTargetValue, rules the enemy out; otherwise a troop found at a point
 * becomes the candidate. Enemies are compared by their own troop value, and the chosen candidate's
 * position is returned.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    /// <summary>
    /// If the enemy troop is valuable enough and dangerous enough, 
    /// find a position next to that enemy to self-destruct.
    /// </summary>
    public class BattleSpellBlindHatredOption : AbstractBattleCastSpellOption
    {
        private const int MinDamage = 80;
        private const int MinTargetValue = 1000;

        public BattleSpellBlindHatredOption(ICommonBattleFacade battleFacade, ISpellsLookup spellsLookup, ICommonSpellHandler spellHandler, IFactionLookup factionLookup) : base(battleFacade, spellsLookup, spellHandler, factionLookup)
        {
        }

        protected override SpellTypes SpellType => SpellTypes.BlindHatred;

        protected override bool FindMustCastTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            targets = null;

            IBattleTroopState bestTarget = null;
            var bestTargetValue = int.MinValue;
            foreach (var currentTroop in BattleFacade.Troops.GetAllEnemiesOf(Commander.TeamId))
            {
                var damageOfTroop = decisionInput.CalcDamageOfTroop(currentTroop);
                if (damageOfTroop < MinDamage)
                {
                    continue;
                }

                IBattleTroopState bestAdjacent = null;
                var bestAdjacentValue = int.MinValue;
                foreach (var adjacentPoint in BattleFacade.Level.PointsInCircle(currentTroop.Position, 1f))
                {
                    var adjacentTroop = BattleFacade.Troops.GetAtPoint(BattleFacade.Teams.Current.Id, adjacentPoint.ToVector2Int());
                    if (adjacentTroop == null)
                    {
                        continue;
                    }
                    // One commander's-team troop beside the enemy discards that enemy, even if an
                    // earlier point already gave a candidate.
                    if (adjacentTroop.TeamId == Commander.TeamId)
                    {
                        bestAdjacent = null;
                        break;
                    }
                    // This is the enemy's own value, the same at every point: it either beats the
                    // best enemy so far at each point, so the last occupied point passing the
                    // checks becomes the candidate, or at none, so the enemy is skipped.
                    var currentTargetValue = decisionInput.GetTroopValue(currentTroop);
                    if (currentTargetValue < MinTargetValue)
                    {
                        bestAdjacent = null;
                        break;
                    }
                    if (currentTargetValue <= bestTargetValue)
                    {
                        continue;
                    }
                    bestAdjacent = adjacentTroop;
                    bestAdjacentValue = currentTargetValue;
                }
                if (bestAdjacent == null)
                {
                    continue;
                }
                bestTarget = bestAdjacent;
                bestTargetValue = bestAdjacentValue;
            }

            if (bestTarget != null)
            {
                targets = new Vector2Int[] { bestTarget.Position };
                return true;
            }

            return false;
        }

        protected override bool FindTargets(BattleDecisionInput decisionInput, out Vector2Int[] targets)
        {
            // Normal casting never picks a target for this spell.
            targets = null;
            return false;
        }

        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}

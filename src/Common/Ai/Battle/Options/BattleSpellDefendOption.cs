/*
 * Decides whether to cast the cover-me spell on the acting troop. That troop must be one of the
 * commander's own melee troops that is not ranged, and at least one enemy must be near enough to
 * fight it.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleSpellDefendOption : AbstractBattleCastSpellOption
    {
        public BattleSpellDefendOption(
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

        protected override SpellTypes SpellType => SpellTypes.CoverMe;

        protected override bool FindTargets(
            BattleDecisionInput decisionInput,
            out Vector2Int[] targets)
        {
            targets = null;

            var troop = BattleFacade.Troops.Current;
            if (troop.TeamId != Commander.TeamId || !troop.GetIsMelee() || troop.GetIsRanged())
            {
                return false;
            }

            var teamInBattle = Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .FirstOrDefault(o => o.TeamId == Commander.TeamId);
            // Low aggression uses the AllEnemiesWithinMeleeAttackRange check, and other aggression
            // levels use the AllEnemiesWithinMeleeReach check. Either check needs at least one
            // enemy to pass.
            if (teamInBattle.LowAggression)
            {
                if (!BattleFacade.Level.AllEnemiesWithinMeleeAttackRange(troop).Any())
                {
                    return false;
                }
            }
            else
            {
                if (!BattleFacade.Level.AllEnemiesWithinMeleeReach(troop).Any())
                {
                    return false;
                }
            }

            // The acting troop itself is the only candidate passed on as the target.
            return decisionInput.FinishFindTargets(
                Commander,
                SpellDefinition,
                troop,
                out targets);
        }

        /// <summary>
        /// Never marked extra good, so this cast depends on its normal rating alone.
        /// </summary>
        protected override bool ExtraGoodToCast(BattleDecisionInput decisionInput)
        {
            return false;
        }

        protected override bool CanSaveFor => true;
    }
}

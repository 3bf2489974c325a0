/*
 * Scores the AI option of using Spearwall at the tile the base class's move action targets. The
 * score depends on how many enemies could walk into this troop's melee range there. The base class
 * supplies Troop, MoveAction and BattleFacade; this class adds one consideration.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class TroopAbilitySpearwallOption : AbstractTroopAbilityOption
    {
        /// <summary>
        /// Three qualifying enemies already give the full score.
        /// </summary>
        private const float PotentialTargetsForMaxScore = 3;

        public TroopAbilitySpearwallOption(ICommonBattleFacade battleFacade,
            ICommonBattleCommandsFacade commandsFacade,
            ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
        {
        }

        protected override TroopAbilityType Ability => TroopAbilityType.Spearwall;
        protected override bool UsePositionConsiderations => true;
        protected override bool UseTargetPosition => false;

        public override bool AlwaysGood => true;

        protected override void InitAbilityConsiderations()
        {
            Consider("(Spearwall) Possible walk-inside-melee-range targets", input =>
            {
                // This troop's maximum melee range is added to each enemy's movement.
                int meleeRange = Troop.Stats.MeleeAttack.Range.GetValue().max;

                // The count covers enemies that are not ranged, not in a zone of control, and
                // close enough that their movement plus that range reaches the destination tile.
                // It is divided by 3 and clamped to 0..1, so two such enemies give about 0.67 and
                // three or more give 1.
                float result = Mathf.Clamp01(BattleFacade.Troops.GetAllEnemiesOf(Troop.TeamId)
                                                           .Count(enemy => !enemy.GetIsRanged() &&
                                                                           !BattleFacade.Level.IsInAZoneOfControl(enemy) &&
                                                                           BattleFacade.Level.Distance(MoveAction.TargetPosition, enemy.Position) <= enemy.Stats.Movement.GetValue() + meleeRange) /
                                             PotentialTargetsForMaxScore);
                // With no such enemy the option is discarded instead of scoring zero.
                if (result == 0) return UtilityCalculation.ThrowAway;

                var calc = TakeCalculation();
                calc.Score = result * input.Defines.Considerations.Ability.SpearwallScore;
                return calc;
            });
        }
    }
}

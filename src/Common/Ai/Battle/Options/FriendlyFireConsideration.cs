/*
 * Adds a consideration that penalises attacks whose splash would land on the acting troop's own
 * team. It finds the initial attack's damage type from the move tile and picks the acting troop's
 * first bacteria that can splash with that damage type. It then asks the matching splash helper
 * for the affected tiles and scores the share of allied troops standing there. The context needs a
 * move position and either a target troop or a target map entity.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class FriendlyFireConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool,
                                                 BattleOptionContext context)
        {
            option.Consider("Friendly fire", input =>
            {
                var movePosition = context.MoveToPosition.Value;
                Vector2Int attackTargetPosition;
                
                DamageType damageTypeOfInitialAttack;

                // A target troop takes precedence; otherwise the map entity is used, and it must
                // then be non-null.
                if (context.TargetTroop != null)
                {
                    attackTargetPosition = context.TargetTroop.Position;
                    damageTypeOfInitialAttack = input.BattleFacade.Troops.GetDamageType(context.ActingTroop, movePosition,
                        context.TargetTroop);
                }
                else
                {
                    attackTargetPosition = context.TargetMapEntity.Position;
                    damageTypeOfInitialAttack = input.BattleFacade.Troops.GetDamageType(context.ActingTroop, movePosition,
                        context.TargetMapEntity);
                }

                // Only the first qualifying bacteria is used; with none, the attack cannot hit
                // friends and the consideration is neutral.
                var bacteriaWithCounterAttack = context.ActingTroop.Bacterias.FirstOrDefault(br =>
                    CanCauseFriendlyFire(br.BacteriaType, damageTypeOfInitialAttack));
                if (bacteriaWithCounterAttack == null)
                    return UtilityCalculation.Indifferent;

                IEnumerable<Vector2Int> splashedPositions = bacteriaWithCounterAttack.BacteriaType switch
                {
                    BacteriaTypes.FLAMING_SKELETON =>
                        BattleAttackUtilities.GetFlameSplashPositions(movePosition, attackTargetPosition,
                            input.BattleFacade.Level),
                    BacteriaTypes.SKELETON_RAIDER => BattleAttackUtilities.GetSweepSplashPositions(movePosition,
                        attackTargetPosition),
                    BacteriaTypes.SKELETON_ARCHER => BattleAttackUtilities.GetBarrageSplashPositions(attackTargetPosition),
                    _ => throw new ArgumentOutOfRangeException()
                };

                // Keeps only troops on the acting team that can be attacked; empty tiles yield
                // null and are dropped.
                var friendliesInRange = splashedPositions
                    .Select(position => input.BattleFacade.Troops.GetAtPoint(input.BattleFacade.Teams.Current.Id,
                        position))
                    .Where(troop => troop != null
                                    && troop.TeamId == context.ActingTroop.TeamId
                                    && troop.GetCanBeAttacked())
                    .ToArray();

                if (friendliesInRange.Length == 0)
                {
                    return UtilityCalculation.Indifferent;
                }

                // Six allies saturate the ratio: 3 allies give 0.5, and 6 or more give 1.
                var countRatio = Mathf.Clamp01(friendliesInRange.Length / 6.0f);

                return Evaluate(countRatio, aiPool,
                    input.Defines.Considerations.AttackTroop.FriendlyFireScore);
            });
        }

        /// <summary>
        /// Flame splash only follows melee attacks and barrage only follows ranged attacks; any
        /// other pairing causes no friendly fire.
        /// </summary>
        private bool CanCauseFriendlyFire(BacteriaTypes type, DamageType damageType)
        {
            return damageType == DamageType.Melee && type == BacteriaTypes.FLAMING_SKELETON ||
                   damageType == DamageType.Ranged && type == BacteriaTypes.SKELETON_ARCHER;
        }
    }
}

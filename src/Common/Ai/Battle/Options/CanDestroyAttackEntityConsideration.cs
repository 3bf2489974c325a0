/*
 * Adds a consideration that rates what share of a map entity's remaining health the acting troop's
 * attack from the chosen hex would remove. It scores that share against the configured can-destroy
 * weight.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Entities;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class CanDestroyAttackEntityConsideration : AbstractEditableConsideration<BattleDecisionInput>{
        
        protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Can Destroy", input => {
                // MoveToPosition must be set, since its Value is read directly.
                var damageType = input.BattleFacade.Troops.GetDamageType(context.ActingTroop, context.MoveToPosition.Value, context.TargetMapEntity);
                var targetCanRetaliate = input.BattleFacade.Level.Distance(context.TargetMapEntity.Position, context.MoveToPosition.Value) <= context.ActingTroop.Stats.RangedAttack.DeadlyRange.GetValue();
                var troopWillMove = context.ActingTroop.Position != context.MoveToPosition.Value;
                // Average previewed damage, treated as if the troop had already moved, is divided
                // by health left and clamped to 0..1. For example, 30 damage against 60 health
                // gives 0.5, and 90 against 60 caps at 1.
                float nonRetaliatedRatioToDestroy = Mathf.Clamp01(
                    (float)input.BattleFacade.Troops.GetAttackPreview(context.ActingTroop, context.TargetMapEntity, damageType, 
                    forceHasMoved: true).DamageRange.average / (float)context.TargetMapEntity.GetComponent<IHealthComponent>().HealthLeft);

                return Evaluate(nonRetaliatedRatioToDestroy, aiPool, input.Defines.Considerations.AttackEntity.CanDestroyScore);
            });
        }
    }
}

/*
 * Adds a consideration for troops of the attacking team on walled siege maps, aimed at the entity
 * whose BlueprintId is 20. Non-aggressors drop the option. A troop already adjacent to the entity
 * is scored straight away. One farther off is scored only if it is among the two highest-damage
 * allied melee troops able to reach the entity.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class IsGateAttackEntityConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Should attack gate", input =>
            {
                if (!input.BattleFacade.Level.MapType.IsSiegeWithWalls()) return UtilityCalculation.Indifferent;
                if (context.ActingTroop.TeamId != input.BattleFacade.Teams.AttackingTeam.Id) return UtilityCalculation.Indifferent;
                // Any other blueprint leaves the score unchanged.
                if (context.TargetMapEntity.BlueprintId != 20) return UtilityCalculation.Indifferent;
                if ( !input.Targets.Get(context.ActingTroop).AggressorData.IsAggressor ) { return UtilityCalculation.ThrowAway; }
                
                bool neighbour = false;
                // Adjacency uses the plain hex neighbours of the current position, not
                // MoveToPosition.
                var allNeighbours = context.ActingTroop.Position.GetNeighbourHexes();
                foreach (var n in allNeighbours)
                {
                    if (n == context.TargetMapEntity.Position)
                    {
                        neighbour = true;
                        break;
                    }
                }

                if (!neighbour)
                {
                    // A troop level with or past the entity's x coordinate is left unscored rather
                    // than dropped.
                    if (context.ActingTroop.Position.x >= context.TargetMapEntity.Position.x) return UtilityCalculation.Indifferent;
                    
                    //Choose the right troop to attack that gate
                    IBattleTroopState bestTroop = null;
                    var bestTroopDamage = 0;
                    
                    IBattleTroopState bestTroop2 = null;
                    var bestTroopDamage2 = 0;
                    
                    // Keeps the two highest CalcDamageOfTroop values among allies that are not
                    // ranged, can move, stand at a lower x than the entity and have a valid path
                    // to it. Comparisons are strict, so ties keep the earlier troop and zero
                    // damage is never picked. For example, damages 50, 80 and 60 end with 80 first
                    // and 60 second.
                    foreach (var troop in input.BattleFacade.Troops.GetAllAlliesOf(context.ActingTroop.TeamId))
                    {
                        if ( troop.GetIsRanged() ) {continue;}
                        if (troop.Stats.Movement.GetValue() <= 0) continue;
                        if (troop.Position.x >= context.TargetMapEntity.Position.x) continue;
                        if (!input.BattleFacade.Level.PointsInPath(troop, troop.Position, context.TargetMapEntity.Position).GetIsValid()) continue;

                        var dmg = input.CalcDamageOfTroop(troop);

                        if (dmg > bestTroopDamage)
                        {
                            bestTroop2 = bestTroop;
                            bestTroopDamage2 = bestTroopDamage;
                            bestTroop = troop;
                            bestTroopDamage = dmg;
                        }
                        else if (dmg > bestTroopDamage2)
                        {
                            bestTroop2 = troop;
                            bestTroopDamage2 = dmg;
                        }
                    }
                    
                    // The acting troop must be one of the two picked, which also excludes it
                    // whenever it fails those filters.
                    if (context.ActingTroop != bestTroop && context.ActingTroop != bestTroop2) return UtilityCalculation.ThrowAway;
                }
                
                // Adjacent or picked troops score a flat 1 against the configured weight.
                return Evaluate(1f, aiPool, input.Defines.Considerations.AttackEntity.IsGateScore);
            });
        }
    }
}

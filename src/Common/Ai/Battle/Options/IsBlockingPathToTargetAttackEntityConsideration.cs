/*
 * Adds a consideration that rewards attacking a map entity standing on the route a troop of the
 * acting team needs to reach its own target. It first filters out cases that do not apply, then
 * asks a local helper about the acting troop's own path and, failing that, about the other
 * entries. Each check walks the acting troop's target list and skips entries already in contact,
 * or whose blocked route would not save enough steps. It reports true if the route that ignores
 * attackable entities passes through the entity's hex.
 */
using System;
using System.Linq;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class IsBlockingPathToTargetAttackEntityConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Is blocking anyone's target", input => {
                // Target data for the acting troop; each AllTargetEnemiesInTeam entry pairs an
                // attacker with its target and two precomputed paths.
                var decisionInput = input.Targets.Get(context.ActingTroop);
                if (input.BattleFacade.Level.MapType.IsSiege() && context.ActingTroop.TeamId == input.BattleFacade.Teams.AttackingTeam.Id && context.TargetMapEntity.TryGetComponent<ILocationComponent>(out var locationComponent) && locationComponent.GetStatus() == LocationComponentStatus.BlocksNotPartners) {
                    return UtilityCalculation.Indifferent; // because we can't go over a wall
                }
                if (context.ActingTroop.GetIsRanged()) {
                    if ( !decisionInput.AggressorData.IsAggressor ) { return UtilityCalculation.ThrowAway; }// because if we're ranged and not the aggressor, we won't be using our ranged attacks first
                    if (input.BattleFacade.Level.AllAttackableEnemies(context.ActingTroop).Any()) {
                        return UtilityCalculation.ThrowAway;// because if we're ranged and the aggressor, we use our ranged  attacks first, then if we can't attack anything, we can do something else that blocks a path for allies
                    }
                }

                int movement = context.ActingTroop.Stats.Movement.GetValue();

                // The own-path check runs first and the allied check only when it fails; which one
                // succeeded picks the score at the end.
                bool fromActing = IsBlockingAlliedPathToTarget(forActingTroop: true);
                if (!fromActing && !IsBlockingAlliedPathToTarget(forActingTroop: false)) {
                    return UtilityCalculation.ThrowAway;
                }
                
                // With forActingTroop true only the acting troop's own entry is examined; with
                // false, every other entry.
                bool IsBlockingAlliedPathToTarget(bool forActingTroop) {
                    var actingTroopIsNextToTarget = input.BattleFacade.Level.AreTraversableNeighbors(context.ActingTroop.Position, context.TargetMapEntity.Position);
                    foreach (var teammate in decisionInput.AllTargetEnemiesInTeam) {
                        var attacker = teammate.Attacker;
                        if (forActingTroop && attacker != context.ActingTroop || !forActingTroop && attacker == context.ActingTroop) {
                            continue;
                        }

                        if (input.BattleFacade.Level.AreTraversableNeighbors(attacker.Position, teammate.Target.Position)) {
                            // ally is already attacking something
                            continue;
                        }
                        // A ranged attacker facing a non-ranged target is examined only for the
                        // acting troop's own entry, and only when the acting troop is the
                        // aggressor.
                        if (attacker.GetIsRanged() && !teammate.Target.GetIsRanged()) {
                            if (!decisionInput.AggressorData.IsAggressor || !forActingTroop) {
                                // because if we are ranged and are aggressive, we would take attackable range attacks first (if any)
                                continue;
                            }
                        }
                        
                        if (!teammate.IgnoringAttackableEntitiesPath.GetIsValid()) {
                            continue;
                        }
                        
                        // For other entries, the entity counts only when the acting troop already
                        // stands next to it and that attacker does not. This uses the current hex,
                        // not MoveToPosition.
                        if (!forActingTroop && (input.BattleFacade.Level.AreTraversableNeighbors(attacker.Position, context.TargetMapEntity.Position) || !actingTroopIsNextToTarget)) {
                            continue;
                        }

                        if (teammate.NormalPath.GetIsValid()) {
                            // we are some moves away from reaching the target due to enemies blocking us
                            int stepsToTarget = teammate.NormalPath.Count() - 2;
                            if ( stepsToTarget < movement) {
                                // because the path is only blocked by enemies and not us
                                continue;
                            }

                            // The index of the destination hex along the normal path is subtracted
                            // as steps already covered; it stays 0 when the hex is not on the
                            // path.
                            int actingTroopStepSkippedFromNormalPath = 0;
                            for (int i = 0; i < teammate.NormalPath.Length; i++) {
                                if (teammate.NormalPath[i].point.ToVector2Int() == context.MoveToPosition) {
                                    actingTroopStepSkippedFromNormalPath = i;
                                    break;
                                }
                            }

                            stepsToTarget -= actingTroopStepSkippedFromNormalPath; // this is now the distance away from its attack target
                            
                            var teammateStepsToTarget = teammate.IgnoringAttackableEntitiesPath.Count() - 2;
                            
                            // Here a destination hex that is not on the ignoring path rules the
                            // entry out instead.
                            int teammateStepSkippedfromNormalPath = -1;
                            for (int i = 0; i < teammate.IgnoringAttackableEntitiesPath.Length; i++) {
                                if (teammate.IgnoringAttackableEntitiesPath[i].point.ToVector2Int() == context.MoveToPosition) {
                                    teammateStepSkippedfromNormalPath = i;
                                    break;
                                }
                            }
                            if (teammateStepSkippedfromNormalPath == -1) { continue; }
                            teammateStepsToTarget -= teammateStepSkippedfromNormalPath;
                            
                            int RemainingMovement = movement - actingTroopStepSkippedFromNormalPath;
                            // Worked example, with movement 4. The normal path has 10 points,
                            // giving 8, and the destination at index 2 leaves 6. The ignoring path
                            // has 7 points, giving 5, and the destination at index 2 leaves 3.
                            // Remaining movement is 4-2=2, and 6-3-2=1 is above zero, so the entry
                            // goes on to the final check.
                            if (stepsToTarget - teammateStepsToTarget - RemainingMovement <= 0) {
                                continue;
                            }
                        }

                        // Also reached directly when NormalPath is not valid; the entity blocks
                        // when its hex lies on the route that ignores attackable entities.
                        foreach (var point in teammate.IgnoringAttackableEntitiesPath) {
                            var hex = point.point.ToVector2Int();
                            if (hex == context.TargetMapEntity.Position) {
                                return true;
                            }
                        }
                    }

                    return false;
                }
                
                // Both cases score a flat 1 against different configured weights.
                return Evaluate(1f, aiPool, fromActing ? input.Defines.Considerations.AttackEntity.IsBlockingOwnPathToTargetScore : input.Defines.Considerations.AttackEntity.IsBlockingPathToTargetScore);
            });
        }
    }
}

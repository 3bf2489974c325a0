/*
 * Adds one consideration that estimates how much of the acting troop would survive a melee
 * exchange with the target from the planned tile, and turns the share lost into a score. It
 * simulates the exchange with attack previews in the order set by first strike. It returns
 * ThrowAway when a first-striking target could wipe out the acting troop, and it is neutral when
 * no units would be lost. The context must carry a move position and a target troop, because
 * MoveToPosition.Value throws on an empty nullable and TargetTroop is read without a null check.
 */
#nullable enable
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle.Facade;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class CanSafelyAttackTroopConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Risk of being counter-attacked", input =>
            {
                // The count starts from the acting troop's full size and drops only if the target
                // can both retaliate and reach the move tile in melee.
                var numUnitsLeftAfterRetaliation = context.ActingTroop.Stats.Size;

                if (context.TargetTroop.GetCanRetaliate())
                {
                    var canTargetAttackBackAtMovePosition =
                        input.BattleFacade.Level.CanMeleeFromCurrentPosition(context.TargetTroop, context.MoveToPosition.Value);

                    if (canTargetAttackBackAtMovePosition)
                    {
                        // This is the target's unit count before it strikes back. Without first
                        // strike, the acting troop's average melee kills come off first, e.g. 12
                        // minus 4 leaves 8.
                        var numUnitsAfterRetaliationMovePosition = context.TargetTroop.Stats.Size;

                        var targetStrikesFirst =
                            context.TargetTroop.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.FIRST_STRIKE);

                        if (!targetStrikesFirst)
                        {
                            var movePositionActingAttackPreview = input.BattleFacade.Troops.GetAttackPreview(context.ActingTroop,
                                                                                                             context.TargetTroop,
                                                                                                             DamageType.Melee);

                            numUnitsAfterRetaliationMovePosition -= movePositionActingAttackPreview.KillRange.average;
                        }

                        // A target with no units left after the first blow cannot retaliate, so
                        // the acting troop keeps its full size.
                        if (numUnitsAfterRetaliationMovePosition > 0)
                        {
                            var numUnitsLeft = input.BattleFacade.Troops.GetAttackPreview(context.TargetTroop,
                                                                                          context.ActingTroop,
                                                                                          DamageType.Melee,
                                                                                          numUnitsAfterRetaliationMovePosition, numUnitsLeftAfterRetaliation);

                            // When the target strikes first and its maximum kills would leave
                            // nothing of the acting troop, the option is thrown away unless an
                            // exception below applies.
                            if (targetStrikesFirst && numUnitsLeftAfterRetaliation - numUnitsLeft.KillRange.max <= 0)
                            {
                                var aiHasLostObject = input.Blackboard.GetObjects<HasLostBlackboardObject>().FirstOrDefault(o => o.TeamId == context.ActingTroop.TeamId);
                                // A team already marked as lost on the blackboard skips the
                                // throw-away check entirely.
                                var aiHasLost = aiHasLostObject is { HasLost: true };

                                if (aiHasLost == false)
                                {
                                    var attackingPlayerSuicideTime = false;

                                    // Only a neutral team that is staying put with no ranged ally
                                    // left may make the suicidal attack; every other case returns
                                    // ThrowAway.
                                    if (context.ActingTroop.Position == context.MoveToPosition.Value)
                                    {
                                        var actingTeam = input.BattleFacade.Teams.Get(context.ActingTroop.TeamId);

                                        if (actingTeam.GetIsNeutral())
                                        {
                                            // Don't attack if it leaves us stranded. Don't want to allow the player to commit poor decisions on our behalf.
                                            var teamTroops = input.BattleFacade.Troops.GetAllAlliesOf(context.ActingTroop);

                                            var stilRangedThreat = false;

                                            foreach (var teamTroop in teamTroops)
                                            {
                                                if (teamTroop.GetIsRanged())
                                                {
                                                    stilRangedThreat = true;
                                                    break;
                                                }
                                            }

                                            if (stilRangedThreat == false)
                                            {
                                                attackingPlayerSuicideTime = true;
                                            }
                                        }
                                    }

                                    if (attackingPlayerSuicideTime == false)
                                    {
                                        return UtilityCalculation.ThrowAway;
                                    }
                                }
                            }

                            // With a maximum of exactly 1 kill, the loss counts as 1 rather than
                            // the average.
                            var numTargetUnitsKilled = numUnitsLeft.KillRange.max == 1 ? 1 : numUnitsLeft.KillRange.average;

                            numUnitsLeftAfterRetaliation -= numTargetUnitsKilled;
                        }
                    }
                }

                // This check guards the division below against a zero or negative size.
                if (context.ActingTroop.Stats.Size < 1)
                {
                    UnityEngine.Debug.LogError($"Troop size was less than one when trying to calculate units-left-after-attack-ratio " +
                                   $"for unit Id: {context.ActingTroop.Id}, this is undefined and probably wrong");
                    return UtilityCalculation.Indifferent;
                }

                // No losses gives a neutral result rather than a score of zero.
                if (numUnitsLeftAfterRetaliation == context.ActingTroop.Stats.Size)
                {
                    return UtilityCalculation.Indifferent;
                }

                // This is the share of units lost: size 10 with 7 left gives 0.3, clamped to 0..1
                // before the CanSafelyAttackScore curve is applied.
                var unitsRatioLeft = Mathf.Clamp01(1 - (float)numUnitsLeftAfterRetaliation / context.ActingTroop.Stats.Size);

                return Evaluate(unitsRatioLeft, aiPool, input.Defines.Considerations.AttackTroop.CanSafelyAttackScore);
            });
        }
    }
}

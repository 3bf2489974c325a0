using System.Linq;
using System.Runtime.CompilerServices;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Ai.Adventure.Considerations;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using static SongsOfConquest.Common.Extensions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    /// <summary>
    /// Scores holding this region by defending the best owned town or settlement in it, once the
    /// commander's situation calls for hunkering down.
    /// </summary>
    public class CommanderHunkerDownInRegionOption : CommanderRegionReasoningOption, IAiOptionDebugDetails
    {
        protected override SelectReason Reason => SelectReason.HunkerDown;

        protected override bool WillDefendWinObjective => true;

        protected override void AdditionalConsiderations()
        {
            Consider("Is it time to hunker down",
                input =>
                {
                    // This team value is not used afterwards; the decision depends only on
                    // ShouldHunkerDown.
                    var team = input.AdventureFacade.Teams.Get(Commander.TeamId);
                    if (!input.ShouldHunkerDown(Commander))
                    {
                        return UtilityCalculation.ThrowAway;
                    }

                    return UtilityCalculation.Indifferent;
                });

            Consider("Is this a valid region for hunkering down",
                input =>
                    input.IsRegionRelevantForHunkeringDown(Commander, Region)
                        ? UtilityCalculation.Indifferent
                        : UtilityCalculation.ThrowAway);

            Consider("Lower score if dangerous",
                input =>
                {
                    var calculation = TakeCalculation();
                    calculation.Score =
                        input.IsSafe(Commander, Region)
                            ? AiUtilityScore.Always
                            : AiUtilityScore.Sometimes;

                    return calculation;
                });

            Consider("Already selected this region for hunkering down",
                input =>
                {
                    var calculation = UtilityCalculation.Indifferent;
                    var data = input.CommanderRegion.Get(Commander);
                    // SelectedRegion is read whenever the reason matches, so a hunker-down
                    // selection is expected to always carry a region.
                    if (data.SelectedReason == SelectReason.HunkerDown && data.SelectedRegion.Id == Region.Id)
                    {
                        calculation = TakeCalculation();
                        calculation.Score = AiUtilityScore.Always;
                        // The 1.5 multiplier favours the region chosen last time, so the commander
                        // does not switch between regions of similar value.
                        calculation.Multiplier = 1.5f;
                    }

                    return calculation;
                });

            Consider("Score and select high value target",
                input =>
                {
                    // Starting at -1 lets the first town that passes the filters be selected even
                    // when its blended score is 0.
                    var score = -1f;
                    IMapEntity selected = null;
                    foreach (var entity in input.GetOwnedRecruitmentEntities(Commander))
                    {
                        // Only consider settlements/towns
                        if (!entity.Category.IsTownOrSettlement()) continue;

                        // We kinda fudge this by using the pendinglevelups of the region the AI received
                        // Which is fine, since this option is about hunkering down in this region
                        // Ignore it if this region doesn't consider this entity valid
                        // e.g. if it's occupied, or stronger than the AI can handle (based on the regions filter)
                        if (!Region.Data.Entities.ContainsKey(entity.Id)) continue;

                        // Ignore any entities that's been selected as a high-priority hunker down target by someone else
                        if (input.IsChosenForHunkeringDown(entity, out var otherCommander) && otherCommander.Id != Commander.Id)
                        {
                            continue;
                        }

                        // First grab town development score
                        // We use that as the main score although it might not necessarily support this commander
                        var townDevelopment = AiPool.Calculator.Take<TownDevelopmentScoreCalculator>();
                        townDevelopment.Reinitialize(entity);
                        townDevelopment.Calculate();

                        // Check how close the township is
                        var recruitmentCommander = input.CommanderRecruitmentScoreAtEntity.Get(Commander, entity);
                        var recruitmentScore = recruitmentCommander.RecruitmentScore;

                        // Blend scores
                        var finalScore = AiUtilityScore.Average(recruitmentScore, townDevelopment.NeedScore);

                        if (finalScore > score)
                        {
                            selected = entity;
                            score = finalScore;
                        }
                    }

                    // Only if we have a worthy option
                    if (selected != null)
                    {
                        // Select it
                        HighValuePosition = selected.Position;

                        // Boost
                        var calculation = TakeCalculation();
                        // The score is floored at AlmostNever, and the 1000 multiplier makes this
                        // pick outweigh the other considerations of this option.
                        calculation.Score = Mathf.Max((float)AiUtilityScore.AlmostNever, score);
                        calculation.Multiplier = 1000f;
                        return calculation;
                    }

                    return UtilityCalculation.ThrowAway;
                });
        }

        public override string Name => $"Hunker down in region ({PrettyDebug(Region)}) ({MaybePosition?.ToString() ?? "No specific position"}) with {PrettyDebug(Commander)})";

        public override byte Icon => AiDebuggerIcon.wielderDefend;

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
    }
}

using System;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Regions;
using Unity.Mathematics;
using UnityEngine;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Considerations;
using Fennelia.Cartography;
using System.Linq;
using SongsOfConquest.Common.Entities;
using static SongsOfConquest.Common.Extensions;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    /// <summary>
    /// Scores whether the commander should explore this region, aiming at its highest-scored entity
    /// while keeping clear of unsafe regions along the way.
    /// </summary>
    public class CommanderExploreRegionOption : CommanderRegionReasoningOption, IAiOptionDebugDetails
    {
        protected override SelectReason Reason => SelectReason.Explore;

        protected override bool WillAttackWinObjective => true;

        protected override void AdditionalConsiderations()
        {
            Consider("Is this a valid region for exploration",
                input =>
                    input.IsRegionSafeAndRelevantForExploration(Commander, Region)
                    ? UtilityCalculation.Indifferent
                    : UtilityCalculation.ThrowAway);

            Consider("Value of gatherables",
                input =>
                {
                    // Base score
                    var score = input.RegionExploreScore.Get(Commander, Region).Score;

                    // Score is influenced by the extent of previous exploration efforts,
                    // Because of that and because our score is not 100% deterministic (random for instance)
                    // It fluctuates between the number of times this option was considered
                    // Therefor we need to 'solidify' it a bit
                    // Otherwise it might explore region after region, instead of using its movement points efficiently
                    if (score > 0f && score < 0.9f)
                    {
                        // If the region was already selected previously we boost it a bit
                        // We also only do this when the score is not yet (almost) maximum
                        // This is because we still want other commanders to explore other regions
                        // Even if they are (almost) done exploring the current one
                        var data = input.CommanderRegion.Get(Commander);
                        if (data.SelectedRegion != null && !data.SelectedRegionIsDirty && data.SelectedRegion.Id == Region.Id)
                        {
                            // Raising only to 0.89 keeps a region the commander already picked
                            // ahead of fresh ones, yet below 0.9, so scores near the top are left
                            // untouched.
                            score = Math.Max(score, 0.89f);
                        }
                    }

                    // Whatever the explore score, the result is floored at 0.4, so a region with
                    // little left to gather still scores 0.4 here rather than near zero.
                    var calculation = TakeCalculation(-10);
                    calculation.Score = Mathf.Max(score, 0.4f);
                    return calculation;
                });

            Consider("Region is busy",
                input =>
                {
                    // Prioritise doing something
                    // Besides the tiny/small probability of taking another random action, we'll explore instead
                    // If there's nothing in this region to explore, this will be removed in raw filtering later
                    var calculation = TakeCalculation(40);
                    calculation.Score = AiUtilityScore.Always;
                    // A region another commander is already exploring drops to Sometimes rather
                    // than being thrown away, so it can still win when nothing else does.
                    if (input.IsRegionBusy(Commander, Region, SelectReason.Explore))
                    {
                        calculation.Score = AiUtilityScore.Sometimes;
                    }

                    return calculation;
                });

            Consider("Is current region",
                input =>
                {
                    var calculation = TakeCalculation(40);
                    // Assigns the same value twice; the score starts at Always and is lowered only
                    // when the commander is elsewhere.
                    calculation.Score = calculation.Score = AiUtilityScore.Always;

                    var isInRegion = Region.Id == input.CommanderRegion.Get(Commander).CurrentRegion.Id;
                    if (!isInRegion)
                    {
                        // Check for commanders in this region, region states only update once per turn so since a AI might not be in the right stance yet
                        foreach (var commander in Region.Data.Commanders)
                        {
                            if (commander.Key == Commander.Id)
                            {
                                isInRegion = true;
                                break;
                            }
                        }
                    }

                    // If we're not in this region, but sent commander to explore it, we want to match score with waiting
                    if (!isInRegion)
                    {
                        // 0.97 is just below Always, which makes travelling to a region score
                        // lower than exploring the one the commander is already in.
                        calculation.Score = 0.97f;
                    }

                    return calculation;
                });

            Consider("Set option parameters",
                input =>
                {
                    // The chosen position is stored before the danger check, which needs it as the
                    // path target, so this consideration must stay ahead of that one.
                    if (TryDetermineHighValuePosition(input, out var position))
                    {
                        HighValuePosition = position;
                        return UtilityCalculation.Indifferent;
                    }

                    return UtilityCalculation.ThrowAway;
                });

            Consider("Avoid if path is dangerous",
                input =>
                {
                    // We prefer not to wander in dangerous regions
                    // However, we do ignore it if we're already in this region
                    var currentRegion = input.CommanderRegion.Get(Commander).CurrentRegion;
                    if (currentRegion.Id == Region.Id)
                    {
                        return UtilityCalculation.Indifferent;
                    }

                    // Take a look at our route to this region
                    var path = input.NearestSafeRegionPath.Get(Commander, currentRegion, Region, HighValuePosition).Path;
                    // Paths of two entries or fewer are not checked, so only a route that passes
                    // through at least one other region is judged by its next step.
                    if (path!= null && path.Count() > 2)
                    {
                        // 0th is our current position, 1th is our next destination
                       var region = path.ElementAt(1).Region;
                       // Only the first region along the path is checked; danger further along the
                       // route does not throw the option away.
                       if (!input.IsSafe(Commander, region))
                       {
                           // It's dangerous
                           return UtilityCalculation.ThrowAway;
                       }
                    }
                    
                    return UtilityCalculation.Indifferent;
                });
        }

        /// <summary>
        /// Gives no position, and returns false, when the region has no scored entity; the caller
        /// then throws the option away.
        /// </summary>
        private bool TryDetermineHighValuePosition(AdventureDecisionInput input, out Vector2Int position)
        {
            var data = input.RegionExploreScore.Get(Commander, Region);
            if (data.HighestScoredEntity != null)
            {
                position = data.HighestScoredEntity.Position;
                return true;
            }

            position = Vector2Int.zero;
            return false;
        }

        public override string Name => $"Explore region ({PrettyDebug(Region)}) ({MaybePosition?.ToString() ?? "No specific position"}) with {PrettyDebug(Commander)})";

        public override Vector2Int? Position => MaybePosition;

        public override byte Icon => AiDebuggerIcon.wielderExplore;

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
    }
}

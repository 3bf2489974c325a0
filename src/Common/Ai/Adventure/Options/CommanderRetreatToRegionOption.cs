/*
 * Adds retreat-specific considerations to the region-reasoning base, scoring Region as a place for
 * Commander to fall back to. A candidate is dropped when it is the commander's current region or
 * when nothing calls for fleeing. It is favoured when it is safe, close to regions holding the
 * team's originally owned towns and settlements, and contains a good recruitment spot. The
 * recruitment consideration also sets HighValuePosition, which gives the retreat a concrete
 * destination.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Considerations;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CommanderRetreatToRegionOption : CommanderRegionReasoningOption, IAiOptionDebugDetails
    {
        protected override SelectReason Reason => SelectReason.Retreat;


        protected override void AdditionalConsiderations()
        {
            Consider("Don't retreat to current region", input => input.CommanderRegion.Get(Commander).CurrentRegion.Id == Region.Id
                ? UtilityCalculation.ThrowAway
                : UtilityCalculation.Indifferent);

            Consider("Should flee/continue fleeing", input =>
            {
                var currentRegionData = input.CommanderRegion.Get(Commander);
                var regionData = input.CommanderRegion.Get(Commander);

                var calculation = UtilityCalculation.ThrowAway;
                // A retreat already under way to this same region gets Always with a 1.5
                // multiplier, so the commander keeps fleeing there. Otherwise fleeing is
                // considered only when the current region is unsafe or the threat map shows
                // danger. In that case a safe target gets Always with a 1000 multiplier and an
                // unsafe one gets only Rarely. When neither case applies, the option is thrown
                // away.
                if (regionData.SelectedReason == SelectReason.Retreat && regionData.SelectedRegion.Id == Region.Id)
                {
                    calculation = TakeCalculation();
                    calculation.Score = (float)AiUtilityScore.Always;
                    calculation.Multiplier = 1.5f;
                }
                else if (!input.IsSafe(Commander, currentRegionData.CurrentRegion) || input.ThreatMapShowsDanger(Commander))
                {
                    calculation = TakeCalculation();
                    if (input.IsSafe(Commander, Region))
                    {
                        calculation.Score = (float)AiUtilityScore.Always;
                        calculation.Multiplier = 1000;
                    }
                    else
                    {
                        calculation.Score = (float)AiUtilityScore.Rarely;
                    }
                }

                return calculation;
            });

            Consider("Close to already controlled regions", input =>
            {
                // Gathers the distinct regions of towns and settlements the team originally owned.
                // If there are none, this consideration stays neutral.
                var regions = new HashSet<Regions.IRegion<Regions.AdventureRegionData>>();
                input.AdventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(Commander.TeamId, MapEntityCategory.Town).ForEach(t => regions.Add(input.Terrain.GetRegion(t)));
                input.AdventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(Commander.TeamId, MapEntityCategory.Settlement).ForEach(s => regions.Add(input.Terrain.GetRegion(s)));

                if (regions.Count == 0)
                    return UtilityCalculation.Indifferent;

                var closestRegionDistance = regions.Select(r => input.Terrain.CalculatePathCost(Commander, r, Region)).Min();
                var calculation = TakeCalculation();
                // The smallest path cost from those regions to Region lowers the score by a tenth
                // per unit, with the reduction capped at half. A cost of 3 gives 1 - 0.3 = 0.7,
                // and any cost of 5 or more gives 0.5.
                calculation.Score = 1 - Mathf.Min(closestRegionDistance / 10f, 0.5f);

                return calculation;
            });

            Consider("Recruitment score and location", input =>
            {
                var calculation = TakeCalculation();
                var (bestRegionEntity, bestRegionScore) = input.GetBestRecruitmentLocationInRegion(Region, Commander);
                // If the region has a recruitment location, the destination becomes that entity's
                // position and its score is scaled between Often and Always. Otherwise a random
                // tile of the region becomes the destination and the score is a flat Sometimes.
                if (bestRegionEntity != null)
                {
                    HighValuePosition = bestRegionEntity.Position;
                    calculation.Score = (float)bestRegionScore.ScaleBetween(AiUtilityScore.Often, AiUtilityScore.Always);
                }
                else
                {
                    calculation.Score = (float)AiUtilityScore.Sometimes;
                    HighValuePosition = Region.Tiles.Random();
                }

                return calculation;
            });
        }


        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

        public override string Name => $"Retreating to region ({PrettyDebug(Region)}) ({MaybePosition?.ToString() ?? "No specific position"}) with {PrettyDebug(Commander)})";
    }
}

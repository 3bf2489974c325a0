/*
 * Scores building or levelling a small wood generator by how many turns it saves the team in
 * reaching the wood it still needs. The team's BuildingBlackboardObject supplies the wood need and
 * whether this building at the next level is wanted. The team predicament supplies current wood
 * surplus, and the town's region supplies reachable wood. When regional wood covers the shortfall,
 * the score is a 0.15 base plus a scarcity bonus. Otherwise up to 0.3 is given for turns saved.
 */
using System.Linq;
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    public class SmallWoodGenerator1BuildingOption : AbstractBuildingOption
    {
        public SmallWoodGenerator1BuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.SmallWoodGenerator1;

        protected override void AdditionalConsiderations()
        {
            Consider("Need wood", input =>
            {
                var building = Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o => o.TeamId == _team.Id);
                var needsBuilding = building.NeedsBuilding(_townOrSettlement, _buildingBlueprintId, _nextLevel);

                int woodNeeded = building.GetNeed(ResourceType.Wood);
                // If no wood is needed, or current surplus already meets the need, the option is
                // neutral when the blackboard wants this building and thrown away when it does
                // not.
                if (woodNeeded <= 0)
                {
                    return needsBuilding ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
                }

                int currentProduction = input.Predicaments.Get(_team.Id).TurnResourceSurplus[ResourceType.Wood];

                if (woodNeeded <= currentProduction)
                {
                    return needsBuilding ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
                }
                float score = 0;
                var woodInRegion = BuildingOptionUtility.CalculateResourceAmountInRegion(_townOrSettlement, _teamBuildingContext.MainCommander, ResourceType.Wood, input);

                if (woodNeeded <= currentProduction + woodInRegion)
                {
                    SetBaseScore(0.15f);
                    // The bonus shrinks as regional wood grows: 25 wood adds (30-25)/100 = 0.05,
                    // and 30 or more adds 0.
                    score += Mathf.Max(0, 30 - woodInRegion) / 100f;
                }
                else
                {
                    var incomeGeneratorComponent = _buildingBlueprint.GetComponentBlueprint<IncomeGeneratorComponent>();

                    int incomeOfThisBuilding = 0;
                    // Counts only the wood entries of the target level's income. For a level-up,
                    // the current level's wood is then subtracted, since the new level replaces
                    // it.
                    foreach (var resource in incomeGeneratorComponent.IncomePerLevel[GetLevelIndex()].Definition.Resources)
                    {
                        if (resource.Type == ResourceType.Wood)
                        {
                            incomeOfThisBuilding += resource.Amount;
                        }
                    }

                    if (_optionType == OptionType.LevelUp)
                    {
                        // subtract the current income because we are gonna replace it
                        foreach (var resource in incomeGeneratorComponent.IncomePerLevel[GetLevelIndex() - 1].Definition.Resources)
                        {
                            if (resource.Type == ResourceType.Wood)
                            {
                                incomeOfThisBuilding -= resource.Amount;
                            }
                        }
                    }

                    // At least 1, so the following division is never by zero or by a negative
                    // surplus.
                    var smoothedPositiveSurplus = Mathf.Max(1, currentProduction + incomeOfThisBuilding);

                    // Example with integer division: need 30, surplus 3, building adds 2, size
                    // counts as 2. That is 30/5+2 = 8 turns with the building and 30/3 = 10
                    // without, so 2 turns are saved and the score is 0.1. With zero surplus, the
                    // wait without the building is the wait with it plus 6.
                    int turnsLeftUntilWeHaveWood = (woodNeeded / smoothedPositiveSurplus) + (int)_buildingComponent.Size; // Building now will take buildTime turns, so adding that to the left turns
                    var turnsLeftUntilWeHaveWoodWithCurrentIncome = currentProduction > 0 ? (woodNeeded / currentProduction) : turnsLeftUntilWeHaveWood + 6;

                    var turnsSavedByBuilding = turnsLeftUntilWeHaveWoodWithCurrentIncome - turnsLeftUntilWeHaveWood;
                    // One turn saved or fewer falls back to the blackboard's wish for this
                    // building.
                    if (turnsSavedByBuilding <= 1)
                    {
                        return needsBuilding ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
                    }

                    score = 0.1f;
                    // Building has a faster positive impact
                    if (turnsSavedByBuilding >= 4)
                    {
                        score += 0.1f;
                    }

                    // Building is waaaaay faster
                    if (turnsSavedByBuilding >= 6)
                    {
                        score += 0.1f;
                    }
                }
                var calculation = TakeCalculation();
                calculation.Score = score;
                return calculation;
            });
        }

        protected override bool CanSaveFor => true;
    }
}

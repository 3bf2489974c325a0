/*
 * Scores building or levelling a small stone generator by how much sooner it lets the team reach
 * the stone it still needs. The team's BuildingBlackboardObject gives that need and whether this
 * building at the next level is wanted. Current surplus comes from the team's predicament, and
 * reachable stone from the town's region. If regional stone can close the gap, the score is a low
 * base plus a bonus that grows as regional stone gets scarcer. Otherwise the code compares turns
 * to reach the need with and without this building's income.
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
    public class SmallStoneGenerator1BuildingOption : AbstractBuildingOption
    {
        public SmallStoneGenerator1BuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.SmallStoneGenerator1;

        protected override void AdditionalConsiderations()
        {
            Consider("Need stone", input =>
            {
                var building = Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o => o.TeamId == _team.Id);
                var needsBuilding = building.NeedsBuilding(_townOrSettlement, _buildingBlueprintId, _nextLevel);

                int stoneNeeded = building.GetNeed(ResourceType.Stone);
                // With no stone needed, or with current surplus already covering it, the option
                // stays neutral only if the blackboard wants this building; otherwise it is thrown
                // away.
                if (stoneNeeded <= 0)
                {
                    return needsBuilding ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
                }

                int currentProduction = input.Predicaments.Get(_team.Id).TurnResourceSurplus[ResourceType.Stone];

                if (stoneNeeded <= currentProduction)
                {
                    return needsBuilding ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
                }
                float score = 0;
                var stoneInRegion = BuildingOptionUtility.CalculateResourceAmountInRegion(_townOrSettlement, _teamBuildingContext.MainCommander, ResourceType.Stone, input);

                if (stoneNeeded <= currentProduction + stoneInRegion)
                {
                    // Base 0.15, plus (30 - regional stone) / 100, floored at zero. For example,
                    // 10 stone in the region adds 0.2, and 30 or more adds nothing.
                    SetBaseScore(0.15f);
                    score += Mathf.Max(0, 30 - stoneInRegion) / 100f;
                }
                else
                {
                    var incomeGeneratorComponent = _buildingBlueprint.GetComponentBlueprint<IncomeGeneratorComponent>();

                    int incomeOfThisBuilding = 0;
                    // Adds up the stone income of the target level. For a level-up, the prior
                    // level's stone is taken off below, leaving only the gain.
                    foreach (var resource in incomeGeneratorComponent.IncomePerLevel[GetLevelIndex()].Definition.Resources)
                    {
                        if (resource.Type == ResourceType.Stone)
                        {
                            incomeOfThisBuilding += resource.Amount;
                        }
                    }

                    if (_optionType == OptionType.LevelUp)
                    {
                        // subtract the current income because we are gonna replace it
                        foreach (var resource in incomeGeneratorComponent.IncomePerLevel[GetLevelIndex() - 1].Definition.Resources)
                        {
                            if (resource.Type == ResourceType.Stone)
                            {
                                incomeOfThisBuilding -= resource.Amount;
                            }
                        }
                    }

                    // Clamped to at least 1 so the next division cannot divide by zero or by a
                    // negative number.
                    var smoothedPositiveSurplus = Mathf.Max(1, currentProduction + incomeOfThisBuilding);

                    // Example with integer division: need 20, surplus 2, building adds 3, size
                    // counts as 1. That gives 20/5+1 = 5 turns with the building and 20/2 = 10
                    // without, so 5 are saved and the score is 0.2. With zero surplus, the wait
                    // without the building is taken as 6 turns longer, so 6 are saved and the
                    // score is 0.3.
                    int turnsLeftUntilWeHaveStone = (stoneNeeded / smoothedPositiveSurplus) + (int)_buildingComponent.Size; // Building now will take buildTime turns, so adding that to the left turns
                    var turnsLeftUntilWeHaveStoneWithCurrentIncome = currentProduction > 0 ? (stoneNeeded / currentProduction) : turnsLeftUntilWeHaveStone + 6;

                    var turnsSavedByBuilding = turnsLeftUntilWeHaveStoneWithCurrentIncome - turnsLeftUntilWeHaveStone;
                    // When one turn or fewer is saved, the result depends only on whether the
                    // blackboard wants the building.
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

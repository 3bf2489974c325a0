/*
 * Adds troop-recruitment considerations to the base building-option scoring for the adventure AI.
 * AdditionalConsiderations registers five named considerations through Consider. Each is a lambda
 * that reads the decision input and returns Indifferent, ThrowAway, or a calculation from
 * TakeCalculation with a score set. They all read state held by the base class: town or
 * settlement, build plan, option type, blueprint, next level, team and building contexts.
 * Subclasses only choose BuildingType and CanSaveFor, and nothing is registered unless that type
 * is a recruitment type and the plan is not an auxiliary small settlement.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Builder;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public abstract class AbstractTroopBuildingOption : AbstractBuildingOption
    {
        protected AbstractTroopBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable)
            : base(adventureFacade, convertTownTable)
        {
        }

        /// <summary>
        /// The guards run before any Consider call, so an option whose BuildingType is not a
        /// recruitment type gets none of these five considerations.
        /// </summary>
        protected override void AdditionalConsiderations()
        {
            if (!BuildingOptionUtility.IsTroopBuildingType(BuildingType))
                return;

            // settlements don't need their own unit trainer
            if (_buildPlan == BuildPlan.AuxiliarySmallSettlement)
                return;

            // Favours the first troop building of a town. A level-up option, or any existing
            // building that maps to a recruitment type, gives Indifferent. In a found region under
            // 250 tiles it scores 0.1 only on a small build site. In a larger or unfound region it
            // scores 0.1 when the town has fewer than two build sites.
            Consider("Need first troop building", (input) =>
            {
                // if already building level up, skip
                if (_optionType == OptionType.LevelUp || _optionType == OptionType.LevelUpWalls)
                    return UtilityCalculation.Indifferent;

                // any troop building?
                foreach (IMapEntity entity in _townBuildingContext.Buildings)
                {
                    // Buildings that are not adventure map entities cannot be mapped to a building
                    // type, so they are skipped.
                    if (!entity.TryGetAdventureMapEntity(out AdventureMapEntities mapEntity))
                        continue;

                    if (BuildingOptionUtility.IsTroopBuildingType(_convertTownTable.GetBuildingType(mapEntity)))
                        return UtilityCalculation.Indifferent;
                }

                // when in small spot, no
                MapEntityRegionDecisionInput.Data mapEntityRegionData = input.MapEntityRegion.Get(_townOrSettlement);

                // An unfound region falls to the else branch below, not to the small-site check.
                // Example: a 200-tile region with a medium site skips both branches and ends
                // Indifferent.
                if (mapEntityRegionData.FoundRegion && mapEntityRegionData.Region.Tiles.Length < 250)
                {
                    if (_buildSite.GetSize() == BuildSiteSize.Small)
                    {
                        var calc = TakeCalculation();
                        calc.Score = 0.1f;
                        return calc;
                    }
                }
                // Almost want a second build place to build defenses
                else if (_townBuildingContext.BuildSites.Count < 2)
                {
                    var calc = TakeCalculation();
                    calc.Score = 0.1f;
                    return calc;
                }

                return UtilityCalculation.Indifferent;
            });

            // Weighs the team's spare gold per turn against its committed income. Below a 0.2
            // ratio, or with negative surplus, the option is thrown away unless the board needs it
            // or it is a level-up with no pending need on its cost types.
            Consider("Need troops", (input) =>
            {
                // if already have too many troops
                BuildingBlackboardObject buildingTeamBoard = Blackboard.GetObjects<BuildingBlackboardObject>().FirstOrDefault(o => o.TeamId == _team.Id);

                // Asks the team board whether this blueprint at the next level is wanted for this
                // town.
                bool needsBuilding = buildingTeamBoard.NeedsBuilding(_townOrSettlement, _buildingBlueprintId, _nextLevel);

                // is this a level-up option and we can afford it right now
                bool isNeededAndAffordable = false;

                // Only level-ups can set this. The flag starts true, and the first cost type with
                // a positive need on the board clears it.
                if (_optionType == OptionType.LevelUp)
                {
                    isNeededAndAffordable = true;
                    foreach (Cost.CostEntry costEntry in GetCost().CostEntries)
                    {
                        if (buildingTeamBoard.GetNeed(costEntry.Type) <= 0)
                            continue;

                        isNeededAndAffordable = false;
                        break;
                    }
                }

                int resourceSurplus = input.Predicaments.Get(_team.Id).TurnResourceSurplus[ResourceType.Gold];

                if (resourceSurplus < 0)
                {
                    if (needsBuilding || isNeededAndAffordable)
                        return UtilityCalculation.Indifferent;

                    return UtilityCalculation.ThrowAway;
                }

                // goldIncome is income minus surplus, the part already spent, and percentage is
                // surplus over that. Example: income 100 and surplus 40 give 40/60 ≈ 0.67. A
                // goldIncome of 0 yields 1.
                int goldIncome = _adventureFacade.Teams.GetIncome(_team.Id, ResourceType.Gold).Amount - resourceSurplus;

                float percentage = goldIncome == 0
                    ? 1f
                    : (float)resourceSurplus / goldIncome;

                if (percentage < 0.2f)
                {
                    if (needsBuilding || isNeededAndAffordable)
                        return UtilityCalculation.Indifferent;

                    return UtilityCalculation.ThrowAway;
                }

                // The thresholds stack: above 0.5 scores 0.1, above 1 scores 0.2, and above 2
                // scores 0.3. Exactly 1 scores only 0.1.
                var calc = TakeCalculation();

                calc.Score = 0f;

                if (percentage > 2f)
                    calc.Score += 0.1f;

                if (percentage > 1f)
                    calc.Score += 0.1f;

                if (percentage > 0.5f)
                    calc.Score += 0.1f;

                return calc;
            });

            // For each troop the building yields at the current level, counts the main commander's
            // specializations for that troop. Each troop with one point adds 0.1, and one with two
            // or more adds 0.2.
            Consider("Commander troop specialization", (input) =>
            {
                if (!_buildingBlueprint.TryGetComponentBlueprint<IncomeGeneratorComponent>(out IncomeGeneratorComponent incomeGeneratorComponent))
                    return UtilityCalculation.Indifferent;

                var calc = TakeCalculation();

                calc.Score = 0f;

                // GetLevelIndex selects which level's income definition is read.
                foreach (TroopIncome troopIncome in incomeGeneratorComponent.IncomePerLevel[GetLevelIndex()].Definition.Troops)
                {
                    var specializations = 0;

                    BacteriaReference[] bacterias = input.CommanderSpecialization.GetTroopSpecializations(_teamBuildingContext.MainCommander, troopIncome.Reference).ToArray();

                    foreach (BacteriaReference bacteria in bacterias)
                    {
                        switch (bacteria.BacteriaType)
                        {
                            case BacteriaTypes.UpgradeOmniondra:
                            case BacteriaTypes.UpgradeSunflare:
                            case BacteriaTypes.UpgradeValgar:
                            case BacteriaTypes.UpgradeWasteland:
                            case BacteriaTypes.SpecializeCommon:
                            case BacteriaTypes.RandomSpecializeCommon:
                                specializations++;
                                // continue applies to the foreach, so listed types add 1 and skip
                                // the +2 below.
                                continue;
                        }

                        // Reached only for types not listed in the switch. Example: one
                        // SpecializeCommon plus one other type totals 3, which adds 0.2.
                        specializations += 2;
                    }

                    if (specializations >= 2)
                        calc.Score += 0.1f;

                    if (specializations >= 1)
                        calc.Score += 0.1f;
                }

                return calc;
            });

            // Sums how well the essences of this building's troops match the main commander's
            // essence profile, then maps that sum to a score from 0 to 0.4.
            Consider("Commander essence need", (input) =>
            {
                if (!_buildingBlueprint.TryGetComponentBlueprint<IncomeGeneratorComponent>(out IncomeGeneratorComponent incomeGeneratorComponent))
                    return UtilityCalculation.Indifferent;

                if (_teamBuildingContext.MainCommander == null)
                    return UtilityCalculation.Indifferent;

                AiCommanderExtensions.CalculatePrimaryAndSecondaryEssenceTypes(_teamBuildingContext.MainCommander,
                    out Dictionary<EssenceType, int> teamCounts,
                    out List<EssenceType> secondaryTypes,
                    out List<EssenceType> sanctuaryDefenders);

                var count = 0;

                const int secondaryWeight = 4;
                const int sanctuaryWeight = 3;

                TroopReference[] troops = incomeGeneratorComponent.IncomePerLevel[GetLevelIndex()].Definition.Troops
                    .Select(t => t.Reference).ToArray();

                foreach (KeyValuePair<EssenceType, int> essence in input.Faction.GetEssencesForTroops(troops))
                {
                    // Essence types the commander has none of contribute nothing.
                    if (!teamCounts.ContainsKey(essence.Key))
                        continue;

                    if (teamCounts[essence.Key] < 2)
                    {
                        count += essence.Value;
                        continue;
                    }

                    // A type held at least twice that is neither secondary nor a sanctuary
                    // defender adds nothing.
                    if (secondaryTypes.Contains(essence.Key))
                    {
                        // Example: essence value 2, team count 3, secondary gives 2*3*4 = 24,
                        // which scores 0.3 via the 16, 8 and 4 thresholds.
                        count += essence.Value * teamCounts[essence.Key] * secondaryWeight;
                    }
                    else if (sanctuaryDefenders.Contains(essence.Key))
                    {
                        count += essence.Value * teamCounts[essence.Key] * sanctuaryWeight;
                    }
                }

                var calc = TakeCalculation();

                calc.Score = 0f;

                if (count >= 36)
                    calc.Score += 0.1f;

                if (count >= 16)
                    calc.Score += 0.1f;

                if (count >= 8)
                    calc.Score += 0.1f;

                if (count >= 4)
                    calc.Score += 0.1f;

                // This overrides the sum so that counts of 1 to 3 score 0.1. A count of 0 stays at
                // 0.
                if (count > 0 && count < 4)
                    calc.Score = 0.1f;

                return calc;
            });

            // Gives -0.1 when any troop this building yields costs a resource the team would be
            // short of after paying for this building. Otherwise it is Indifferent.
            Consider("Resource income for troop cost", (input) =>
            {
                if (!_buildingBlueprint.TryGetComponentBlueprint<IncomeGeneratorComponent>(out IncomeGeneratorComponent incomeGeneratorComponent))
                    return UtilityCalculation.Indifferent;

                PredicamentsDecisionInput.Data teamPredicamentsData = input.Predicaments.Get(_team.Id);

                Cost cost = GetCost();

                var lowIncome = false;

                foreach (TroopIncome troop in incomeGeneratorComponent.IncomePerLevel[GetLevelIndex()].Definition.Troops)
                {
                    Cost troopCost = input.Faction.GetBaseTroopCost(troop.Reference, 1);
                    foreach (Cost.CostEntry costEntry in troopCost.CostEntries)
                    {
                        // Cost types that are not defined ResourceType values are skipped.
                        if (!System.Enum.IsDefined(typeof(ResourceType), costEntry.Type))
                            continue;

                        // max is stock left after this building's cost, lowered further by a
                        // negative per-turn surplus. Example: 12 wood, cost 8, surplus -1 gives
                        // max 3.
                        int max = _team.Resources.GetResource(costEntry.Type).Amount
                                  - cost.GetAmount(costEntry.Type);

                        int resourceSurplus = teamPredicamentsData.TurnResourceSurplus[costEntry.Type];

                        if (resourceSurplus < 0)
                        {
                            max += resourceSurplus;
                        }

                        // Any positive surplus clears the resource. Otherwise a max below 5, as in
                        // 3, marks low income.
                        if (resourceSurplus > 0 || max >= 5)
                            continue;

                        lowIncome = true;
                    }
                }

                if (lowIncome)
                {
                    var calc = TakeCalculation();
                    calc.Score = -0.1f;
                    return calc;
                }

                return UtilityCalculation.Indifferent;
            });
        }
    }
}

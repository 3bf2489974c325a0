/*
 * Caps how many small guard towers the AI builds in a town or settlement and adds a push toward an
 * extra tower in large towns. AdditionalConsiderations first sets the cap: none on a level-1 site
 * unless the build plan is an auxiliary small settlement, two in towns above level 3, and one
 * otherwise. Three considerations then run against that cap. They share _currentNumberOfTowers, so
 * the count made by the first is what the second compares. Level-ups skip all three.
 */
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Builder;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;


namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    public class SmallTower1BuildingOption : AbstractBuildingOption
    {
        private int _maxNumberOfTowers;
        private int _currentNumberOfTowers;
        /// <summary>
        /// Set only for towns above level 3, and it enables the 0.25 score in the Important city
        /// consideration.
        /// </summary>
        private bool _importantCity;

        public SmallTower1BuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.SmallTower1;

        protected override void AdditionalConsiderations()
        {
            // Reset at the start so a reused instance begins from a cap of one tower and a count
            // of zero.
            _maxNumberOfTowers = 1;
            _currentNumberOfTowers = 0;
            _importantCity = false;

            if (_townOrSettlementLevel == 1 && !AllowTowerOnLevelOne())
            {
                _maxNumberOfTowers = 0;
            }
            else if (_townOrSettlement.Category == MapEntityCategory.Town && _townOrSettlementLevel > 3)
            {
                // Let the AI build an extra tower in large towns
                _maxNumberOfTowers++;
                _importantCity = true;
            }

            Consider("Too many guard towers", input =>
            {
                if (_optionType == OptionType.LevelUp)
                {
                    return UtilityCalculation.Indifferent;
                }
                // Counts small buildings that share this tower's blueprint. For example, one
                // existing tower in a level-4 town gives 1 against a cap of 2, so the option
                // stays.
                foreach (var building in _townBuildingContext.SmallBuildings)
                {
                    if (building.BlueprintId == _buildingBlueprintId)
                    {
                        _currentNumberOfTowers++;
                    }
                }
                
                if (_currentNumberOfTowers >= _maxNumberOfTowers)
                {
                    return UtilityCalculation.ThrowAway;
                }

                return UtilityCalculation.Indifferent;
            });


            Consider("Important city", _ =>
            {
                if (_optionType == OptionType.LevelUp)
                {
                    return UtilityCalculation.Indifferent;
                }

                if (!_importantCity)
                {
                    return UtilityCalculation.Indifferent;
                }

                // Uses the count made by the Too many guard towers consideration; until that one
                // has run, the count is still zero.
                if (_currentNumberOfTowers >= _maxNumberOfTowers)
                {
                    return UtilityCalculation.Indifferent;
                }
                
                
                var conf = TakeCalculation();
                conf.Score = 0.25f;
                return conf;
            });

            Consider("Need a troop building first", input =>
            {
                if (_optionType == OptionType.LevelUp)
                {
                    return UtilityCalculation.Indifferent;
                }

                // Only the normal build plan requires an existing troop building; any other plan
                // leaves this consideration neutral.
                if (_buildPlan != BuildPlan.Normal)
                {
                    return UtilityCalculation.Indifferent;
                }

                // Throws the tower away unless at least one building in the town maps to a troop
                // building type.
                foreach (var building in _townBuildingContext.Buildings)
                {
                    if (building.TryGetAdventureMapEntity(out var mapEntity))
                    {
                        if (BuildingOptionUtility.IsTroopBuildingType(_convertTownTable.GetBuildingType(mapEntity)))
                        {
                            return UtilityCalculation.Indifferent;
                        }
                    }
                }
                return UtilityCalculation.ThrowAway;
            });
        }

        private bool AllowTowerOnLevelOne()
        {
            if (_buildPlan == BuildPlan.AuxiliarySmallSettlement)
            {
                return true;
            }

            return false;
        }

        protected override bool CanSaveFor => true;
    }
}

/*
 * Scores the AI option to build a SmallSpecialBuilding1, allowed only under the
 * AuxiliarySmallSettlement build plan and only once per settlement. When both checks pass, it adds
 * a flat 0.25.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Builder;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class SmallSpecialBuilding1BuildingOption : AbstractBuildingOption
    {
        public SmallSpecialBuilding1BuildingOption(Common.Gamestate.ICommonAdventureFacade adventureFacade,
            Common.Adventure.IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable) { }

        protected override Common.Adventure.ConvertTownBuildingType BuildingType =>
            Common.Adventure.ConvertTownBuildingType.SmallSpecialBuilding1;

        protected override void AdditionalConsiderations()
        {
            Consider("Only in auxiliary small settlements", _ =>
            {
                return _buildPlan == BuildPlan.AuxiliarySmallSettlement ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
            });
            // Returns ThrowAway when any small building in this settlement's context already has
            // this blueprint id, so a second one is never built there.
            Consider("Already have a rally point", input =>
            {
                foreach (var town in _townBuildingContext.SmallBuildings)
                {
                    if (town.BlueprintId == _buildingBlueprintId)
                        return UtilityCalculation.ThrowAway;
                }
                
                return UtilityCalculation.Indifferent;
            });
            Consider("Rally Point", _ => 
            {
                var calc = TakeCalculation(40);
                calc.Score = 0.25f;
                return calc;
            });
        }

        protected override bool CanSaveFor => true;
    }
}

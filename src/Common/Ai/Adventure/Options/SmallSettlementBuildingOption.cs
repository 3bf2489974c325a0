/*
 * Scores the AI option to upgrade a SmallSettlement. Every candidate gets a flat 0.1, plus a bonus
 * that grows as the settlement's build sites run out.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class SmallSettlementBuildingOption : AbstractBuildingOption
    {
        public SmallSettlementBuildingOption(Common.Gamestate.ICommonAdventureFacade adventureFacade,
            Common.Adventure.IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable) { }

        protected override Common.Adventure.ConvertTownBuildingType BuildingType =>
            Common.Adventure.ConvertTownBuildingType.SmallSettlement;

        protected override void AdditionalConsiderations()
        {
            Consider("Upgrade small settlement", _ =>
            {
                var calc = TakeCalculation(40);
                calc.Score = 0.1f;
                return calc;
            });
            // Three or more build sites return Indifferent. Two score 0.1, one scores 0.3 (0.1 +
            // 0.2), and none scores 0.4 (0.1 + 0.2 + 0.1).
            Consider("Build site needed", input =>
            {
                var buildSites = _townBuildingContext.BuildSites.Count;
                if (buildSites >= 3)
                    return UtilityCalculation.Indifferent;

                var calc = TakeCalculation(40);
                calc.Score = 0.1f;
                if (buildSites < 2)
                {
                    calc.Score += 0.2f;
                }

                if (buildSites < 1)
                {
                    calc.Score += 0.1f;
                }
                
                return calc;
            });
        }

        protected override bool CanSaveFor => true;
    }
}

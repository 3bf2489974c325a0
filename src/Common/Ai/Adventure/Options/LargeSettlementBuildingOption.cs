/*
 * Scores large settlement upgrades through three considerations. The first gives a flat 0.1. The
 * second gives 0.2 when the next level is 2. The third gives up to 0.4 when the town has fewer
 * than three build sites.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class LargeSettlementBuildingOption : AbstractBuildingOption
    {
        public LargeSettlementBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable)
            : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.LargeSettlement;

        protected override void AdditionalConsiderations()
        {
            Consider("Upgrade large settlement", (_) => // always upgrade if possible
            {
                var calc = TakeCalculation();

                calc.Score = 0.1f;

                return calc;
            });

            Consider("First upgrade", (_) =>
            {
                if (_nextLevel != 2)
                    return UtilityCalculation.Indifferent;

                var calc = TakeCalculation();

                calc.Score = 0.2f;

                return calc;
            });

            // Scores by how few build sites the town has: 2 sites score 0.1, 1 scores 0.3 and 0
            // scores 0.4. Three or more are Indifferent.
            Consider("Build site needed", (input) =>
            {
                int buildSitesCount = _townBuildingContext.BuildSites.Count;

                if (buildSitesCount >= 3)
                    return UtilityCalculation.Indifferent;

                var calc = TakeCalculation();

                calc.Score = 0.1f;

                if (buildSitesCount < 2)
                    calc.Score += 0.2f;

                if (buildSitesCount < 1)
                    calc.Score += 0.1f;

                return calc;
            });
        }

        protected override bool CanSaveFor => true;
    }
}

/*
 * Scores upgrading the town itself with three considerations: a flat 0.1 for any upgrade, 0.2 more
 * only when the next level is 2, and a score that rises as free build sites run out. CanSaveFor
 * always returns true.
 */
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    public class TownBuildingOption : AbstractBuildingOption
    {
        public TownBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.Town;

        protected override void AdditionalConsiderations()
        {
            Consider("Upgrade town", _ =>
            {
                var calculation = TakeCalculation();
                calculation.Score = 0.1f;
                return calculation;
            });

            Consider("First upgrade", _ =>
            {
                // Only the upgrade to level 2 gets this score; every other level is neutral.
                if (_nextLevel != 2)
                {
                    return UtilityCalculation.Indifferent;
                }
                var calculation = TakeCalculation();
                calculation.Score = 0.2f;
                return calculation;
            });

            Consider("Build site needed", input =>
            {
                // Each lower threshold adds on top of the last. Three or more sites is neutral,
                // two gives 0.1, one gives 0.3, and none gives 0.4.
                var numberOfBuildSites = _townBuildingContext.BuildSites.Count;
                if (numberOfBuildSites >= 3)
                {
                    return UtilityCalculation.Indifferent;
                }

                var calculation = TakeCalculation();
                calculation.Score = 0.1f;
                if (numberOfBuildSites < 2)
                {
                    calculation.Score += 0.2f;
                }

                if (numberOfBuildSites < 1)
                {
                    calculation.Score += 0.1f;
                }

                return calculation;
            });
        }

        protected override bool CanSaveFor => true;
    }
}

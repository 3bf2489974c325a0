/*
 * Troop building option that keeps the base troop scoring, targets the LargeRecruitment1 type (the
 * same type as the smoldering cave option), and returns true for CanSaveFor.
 */
using JetBrains.Annotations;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    public class SummoningCircleBuildingOption : AbstractTroopBuildingOption
    {
        public SummoningCircleBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.LargeRecruitment1;

        protected override bool CanSaveFor => true;
    }
}

/*
 * Troop-building option for the LargeRecruitment1 type that reports CanSaveFor as true; its
 * scoring all comes from AbstractTroopBuildingOption and its base.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class FactoryBuildingOption : AbstractTroopBuildingOption
    {
        public FactoryBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable)
            : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.LargeRecruitment1;

        protected override bool CanSaveFor => true;
    }
}

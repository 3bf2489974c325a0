/*
 * Troop-building option for the SmallRecruitment1 type that reports CanSaveFor as true; its
 * scoring all comes from AbstractTroopBuildingOption and its base.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class LeanToBuildingOption : AbstractTroopBuildingOption
    {
        public LeanToBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable)
            : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.SmallRecruitment1;

        protected override bool CanSaveFor => true;
    }
}

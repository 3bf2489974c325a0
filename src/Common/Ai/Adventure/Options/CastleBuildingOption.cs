/*
 * Troop-building option for the MediumRecruitment3 type that reports CanSaveFor as true; its
 * scoring all comes from AbstractTroopBuildingOption and its base.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CastleBuildingOption : AbstractTroopBuildingOption
    {
        public CastleBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable)
            : base(adventureFacade, convertTownTable)
        {
        }


        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.MediumRecruitment3;

        protected override bool CanSaveFor => true;
    }
}

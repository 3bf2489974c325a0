/*
 * Troop-building option for the MediumRecruitment2 type that reports CanSaveFor as true; its
 * scoring all comes from AbstractTroopBuildingOption and its base.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class FortaliceBuildingOption : AbstractTroopBuildingOption
    {
        public FortaliceBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable)
            : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.MediumRecruitment2;

        protected override bool CanSaveFor => true;
    }
}

/*
 * Troop building option that uses the base troop scoring unchanged, targets the MediumRecruitment3
 * building type, and returns true for CanSaveFor.
 */
using JetBrains.Annotations;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    public class WorkshopBuildingOption : AbstractTroopBuildingOption
    {
        public WorkshopBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.MediumRecruitment3;

        protected override bool CanSaveFor => true;
    }
}

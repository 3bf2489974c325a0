/*
 * Binds the MudHuts troop-building option to the MediumRecruitment1 building type, with all
 * scoring inherited from AbstractTroopBuildingOption.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class MudHutsBuildingOption : AbstractTroopBuildingOption
    {
        public MudHutsBuildingOption(Common.Gamestate.ICommonAdventureFacade adventureFacade,
            Common.Adventure.IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable) { }

        /// <summary>
        /// MercenaryQuartersBuildingOption maps to this same MediumRecruitment1 type.
        /// </summary>
        protected override Common.Adventure.ConvertTownBuildingType BuildingType =>
            Common.Adventure.ConvertTownBuildingType.MediumRecruitment1;

        protected override bool CanSaveFor => true;
    }
}

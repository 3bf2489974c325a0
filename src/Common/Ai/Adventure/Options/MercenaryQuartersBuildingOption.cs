/*
 * Binds the MercenaryQuarters troop-building option to the MediumRecruitment1 building type, with
 * all scoring inherited from AbstractTroopBuildingOption.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class MercenaryQuartersBuildingOption : AbstractTroopBuildingOption
    {
        public MercenaryQuartersBuildingOption(Common.Gamestate.ICommonAdventureFacade adventureFacade,
            Common.Adventure.IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable) { }

        /// <summary>
        /// MudHutsBuildingOption maps to this same MediumRecruitment1 type.
        /// </summary>
        protected override Common.Adventure.ConvertTownBuildingType BuildingType =>
            Common.Adventure.ConvertTownBuildingType.MediumRecruitment1;

        protected override bool CanSaveFor => true;
    }
}

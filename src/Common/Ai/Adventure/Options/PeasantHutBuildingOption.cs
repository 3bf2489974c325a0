/*
 * Binds the PeasantHut troop-building option to the SmallRecruitment1 building type, with all
 * scoring inherited from AbstractTroopBuildingOption.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class PeasantHutBuildingOption : AbstractTroopBuildingOption
    {
        public PeasantHutBuildingOption(Common.Gamestate.ICommonAdventureFacade adventureFacade,
            Common.Adventure.IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable) { }

        /// <summary>
        /// PipersPost and RatWarren options map to this same type.
        /// </summary>
        protected override Common.Adventure.ConvertTownBuildingType BuildingType =>
            Common.Adventure.ConvertTownBuildingType.SmallRecruitment1;

        protected override bool CanSaveFor => true;
    }
}

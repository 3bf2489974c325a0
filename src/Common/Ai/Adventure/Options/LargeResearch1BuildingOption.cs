/*
 * Building option for the LargeResearch1 type that reports CanSaveFor as true and registers no
 * considerations of its own.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class LargeResearch1BuildingOption : AbstractBuildingOption
    {
        public LargeResearch1BuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.LargeResearch1;

        /// <summary>
        /// Left empty, so only the considerations of AbstractBuildingOption score this option.
        /// </summary>
        protected override void AdditionalConsiderations()
        {
            // dummy
        }

        protected override bool CanSaveFor => true;
    }
}

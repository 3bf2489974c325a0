/*
 * Troop building option that relies on the base troop scoring, maps to the SmallRecruitment2
 * building type, and returns true for CanSaveFor.
 */
using JetBrains.Annotations;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    [UsedImplicitly]
    public class TavernBuildingOption : AbstractTroopBuildingOption
    {
        public TavernBuildingOption(ICommonAdventureFacade adventureFacade, IConvertTownTable convertTownTable) : base(adventureFacade, convertTownTable)
        {
        }

        protected override ConvertTownBuildingType BuildingType => ConvertTownBuildingType.SmallRecruitment2;

        protected override bool CanSaveFor => true;
    }
}

/*
 * Draws the large tooltip for upgrading a building's walls: what the garrison holds, the ballista
 * it gains, and the requirements of the current walls level. FactionLookup resolves units from the
 * garrison entries and from the faction's ballista reference. Every unit line goes through the
 * same steps: plural upper-case name, localized text, garrison coloring and the TroopIcon prefix.
 * When IsDisabledByMap is set, only a warning follows the header.
 */
using System.Linq;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public struct WallsBuildingDetails : IDetails
    {
        public IFactionLookup FactionLookup;
        public AdventureMapEntityDetails MapEntityDetails;
        public GarrisonComponent GarrisonComponent;
        public string TroopIcon;
        public int FactionId;
        public bool IsDisabledByMap;
        
        public DetailsFrame Frame => DetailsFrame.Large;
        public bool IsSecondary {readonly get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            var entityName = loc.GetText(MapEntityDetails.Description.NameKey);
            drawer.AddHeaderDivider(loc.GetText("GameActions/Adventure/LevelUpBuildingWalls", entityName),
                string.Empty,
                Color.clear, FontType.Header, FontType.Medium,
                HorizontalAlignment.Center, VerticalAlignment.Center);

            // The early return skips the garrison lists and requirements, leaving just the header,
            // the warning and spacing.
            if (IsDisabledByMap)
            {
                drawer.AddText(loc.GetText("Adventure/NowAllowed/Town"), FontType.Medium, 
                    HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.WarningSecondary);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.x24);
                return;
            }
            
            drawer.AddTextLeftRight(loc.GetText("Adventure/TroopManagementMenu/DefendingTowerDetailIncomeHeader"), string.Empty);
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.x8);
            
            // The first pass lists each entry's maximum size. The same MaxGarrison value is used
            // both to look up the unit and to supply Size.
            foreach (var troopSize in GarrisonComponent.GarrisonEntries.Select(g => g.MaxGarrison))
            {
                var unitType = FactionLookup.GetUnit(troopSize);
                var unitName = loc.GetPluralTextGeneric(unitType.NameKey).ToUpper();
                var text = loc.GetText("Adventure/BuildMenu/Garrison/MaxSize", troopSize.Size, unitName);
                text = GarrisonDetails.ColorGarrisonText(text);
                text = TroopIcon + " " + text;
                drawer.AddText(text, FontType.Medium, HorizontalAlignment.Left, VerticalAlignment.Center, FontColor.Default);
            }

            // The second pass walks the same entries again for growth rates, so all size lines
            // come before all growth lines. Two entries give size, size, growth, growth.
            foreach (var growthEntry in GarrisonComponent.GarrisonEntries)
            {
                var unitType = FactionLookup.GetUnit(growthEntry.MaxGarrison);
                var unitName = loc.GetPluralTextGeneric(unitType.NameKey).ToUpper();
                var text = loc.GetText("Adventure/BuildMenu/Garrison/Growth", growthEntry.GrowthRate, unitName);
                text = GarrisonDetails.ColorGarrisonText(text);
                text = TroopIcon + " " + text;
                drawer.AddText(text, FontType.Medium, HorizontalAlignment.Left, VerticalAlignment.Center, FontColor.Default);
            }
            
            var faction = FactionLookup.GetFaction(FactionId);
            var ballistaType = FactionLookup.GetUnit(faction.BallistaReference);
            var ballistaName = loc.GetPluralTextGeneric(ballistaType.NameKey).ToUpper();
            // The ballista line always passes a count of 1.
            var ballistaText = loc.GetText("Adventure/BuildMenu/Garrison/Ballista", 1, ballistaName);
            ballistaText = GarrisonDetails.ColorGarrisonText(ballistaText);
            ballistaText = TroopIcon + " " + ballistaText;
            drawer.AddText(ballistaText, FontType.Medium, HorizontalAlignment.Left, VerticalAlignment.Center, FontColor.Default);
            
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.x24);
            // CurrentWalls indexes WallsDetails directly, so it must be a valid index into that
            // array. The null-conditional call skips drawing when that level has no requirements.
            var buildingLevel = MapEntityDetails.CurrentWalls;
            MapEntityDetails.WallsDetails[buildingLevel].Requirements?.Draw(drawer, loc);
        }
    }
}

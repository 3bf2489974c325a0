/*
 * Builds a medium-sized details panel for a defence tower by feeding rows to an IDetailsDrawer,
 * using public fields that the caller fills in before Draw. Draw writes a header and an income
 * heading, then either the garrison lines or a pillaged notice. For an intact tower it writes one
 * max-size line per garrison entry, then one growth line per entry, then a single ballista line
 * when Level exceeds 1. Each of these lines gets TroopIcon as a prefix and its colour from
 * GarrisonDetails.ColorGarrisonText. A pillaged tower shows only a centred red notice in place of
 * those lines.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    //=======================================================================================================================
    public class DefenceTowerDetails : IDetails
    {
        //--------------------------------------------------------------------------------------------------------------
        public string Header;
        public string IntroText;
        public int Level;
        /// <summary>
        /// GarrisonComp and FactionLookup are read only when the tower is not pillaged, and
        /// FactionId is read only when Level is above 1.
        /// </summary>
        public GarrisonComponent GarrisonComp;
        public Common.IFactionLookup FactionLookup;
        public string TroopIcon;
        public int FactionId;
        public bool IsPillaged;
        
        //--------------------------------------------------------------------------------------------------------------
        public DetailsFrame Frame
        {
            get { return DetailsFrame.Medium; }
        }

        //--------------------------------------------------------------------------------------------------------------
        public bool IsSecondary { get; set; }

        //--------------------------------------------------------------------------------------------------------------
        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawDefenceTowerDetails(drawer, loc);
        }

        //--------------------------------------------------------------------------------------------------------------
        private void DrawDefenceTowerDetails(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // The divider colour is clear. The income label gets an empty right-hand text, so only
            // the left column shows.
            drawer.AddHeaderDivider(Header, IntroText, Color.clear);
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
            drawer.AddTextLeftRight(loc.GetText("Adventure/TroopManagementMenu/DefendingTowerDetailIncomeHeader"), string.Empty);
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.ExtraSmall);

            if (!IsPillaged) {

                // Each entry's unit reference is taken from MaxGarrison and resolved through
                // FactionLookup. The upper-cased plural name is then formatted with
                // GetMaxStackSize into the max-size line.
                foreach (var garrisonTroop in GarrisonComp.GarrisonEntries) {

                    var refe = garrisonTroop.MaxGarrison;
                    IUnitDefinition iUni = FactionLookup.GetUnit(refe);
                    var troopName = loc.GetPluralTextGeneric(iUni.NameKey).ToUpper();

                    var maxGarrison = loc.GetText("Adventure/BuildMenu/Garrison/MaxSize",
                        garrisonTroop.GetMaxStackSize(), troopName);

                    maxGarrison = Common.Details.GarrisonDetails.ColorGarrisonText(maxGarrison);

                    maxGarrison = TroopIcon + " " + maxGarrison;
                    drawer.AddText(maxGarrison, FontType.PixelFontSmall, HorizontalAlignment.Left, VerticalAlignment.Middle, FontColor.Main);
                }

                // This is a second pass over the same entries, so all max-size lines come before
                // all growth lines. For example, entries A and B give max A, max B, growth A,
                // growth B.
                foreach (var garrisonTroop in GarrisonComp.GarrisonEntries) {
                    IUnitDefinition iUni = FactionLookup.GetUnit(garrisonTroop.MaxGarrison);
                    var troopName = loc.GetPluralTextGeneric(iUni.NameKey).ToUpper();
                    var growth = loc.GetText("Adventure/BuildMenu/Garrison/Growth",
                        garrisonTroop.GrowthRate, troopName);

                    growth = Common.Details.GarrisonDetails.ColorGarrisonText(growth);

                    growth = TroopIcon + " " + growth;
                    drawer.AddText(growth, FontType.PixelFontSmall, HorizontalAlignment.Left, VerticalAlignment.Middle, FontColor.Main);
                }
        
                // A level 1 tower shows no ballista. From level 2 upward, one line with a fixed
                // count of 1 names the faction's ballista unit.
                if (Level > 1) {
                    var faction = FactionLookup.GetFaction(FactionId);
                    IUnitDefinition iUni = FactionLookup.GetUnit(faction.BallistaReference);
                    var troopName = loc.GetPluralTextGeneric(iUni.NameKey).ToUpper();

                    var ballista = loc.GetText("Adventure/BuildMenu/Garrison/Ballista",
                        1, troopName);

                    ballista = Common.Details.GarrisonDetails.ColorGarrisonText(ballista);

                    ballista = TroopIcon + " " + ballista;
                    drawer.AddText(ballista, FontType.PixelFontSmall, HorizontalAlignment.Left, VerticalAlignment.Middle, FontColor.Main);
                }

            }
            else {
                // The pillaged message is coloured red inline through the font manifest and drawn
                // large, bold and centred. It replaces all garrison and ballista lines.
                drawer.AddText(loc.GetText("Adventure/TroopManagementMenu/TowerPillaged").Color(FontManifest.Load().GetColor(FontColor.ErrorRed)),
                    FontType.PixelFontLargeBold, HorizontalAlignment.Center, VerticalAlignment.Middle,
                    FontColor.Main);
            }


            // The trailing medium space closes the panel in both branches.
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
        }
    }
}

/*
 * Builds the tooltip for an army on the adventure map, which may be hostile or friendly. What it
 * shows depends on ScoutingDetailLevel, on whether a threat level is known, and on the input mode.
 * The threat level appears once detail is past Close. The scouting source, troop list, modifier
 * traces and bacterias appear only with mouse and keyboard or when expanded tooltips are forced
 * on. Hostile armies are named through AdventureDetailUtilities; others use the commander's plural
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.InputManagement;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class AdventureHostileDetails : IDetails
    {
        public DetailsFrame Frame => DetailsFrame.Unframed;

        public CommanderDetails CommanderDetails;
        public IList<BacteriaReference> Bacterias;
        public List<TroopDetails> Troops;
        public List<string> ModifierTraces;
        public int Id;
        public bool IsSecondary { get; set; }
        public bool IsHostile;
        public ThreatLevel ThreatLevel;
        public bool HasThreatLevel;
        public string FactionNameKey;
        public string BaseFactionNameKey;
        /// <summary>
        /// Empty by default, so hostile naming falls through to the faction-based name unless an
        /// encounter name is set.
        /// </summary>
        public string EncounterName = "";
        public ScoutingDetailLevel ScoutingDetailLevel;
        public string ScoutingProviderKey;
        public Color TeamColor;
        public string ComparisonCommanderShortNameKey;
        public bool BattlefieldIsOccupied;

        public string TeamName;

        public bool HasExpandedContent
        {
            // True only past Close detail, and only when there is either a threat level with at
            // least one troop or a scouting source to report.
            get { return ScoutingDetailLevel > ScoutingDetailLevel.Close && ((HasThreatLevel && Troops.Count > 0) || HasScoutingInfo); }
        }

        private bool HasScoutingInfo
        {
            // A source equal to the comparison commander's key is not reported as separate
            // scouting info.
            get { return !string.IsNullOrEmpty(ScoutingProviderKey) && ScoutingProviderKey != ComparisonCommanderShortNameKey; }
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            var expandTooltipsOverride = GamepadGlobalHotkeysStaticAccessUnsafe.Current.ExpandedTooltipsActive;
            var inputManager = InputManagerStaticAccessUnsafe.Current;
            // True for mouse and keyboard, or when expanded tooltips are forced on; it gates the
            // detailed sections below.
            var showDetails = (inputManager != null && inputManager.CurrentInputMode == InputMode.MouseAndKeyboard) || expandTooltipsOverride;

            // The team name appears in the header only for non-hostile armies.
            drawer.AddHeaderDivider(GetLocalizedName(loc), IsHostile ? "" : TeamName, TeamColor);

            var armyName = ComparisonCommanderShortNameKey.Localize(loc);
            if (ScoutingDetailLevel > ScoutingDetailLevel.Close)
            {
                if (HasThreatLevel)
                {
                    if (HasScoutingInfo && showDetails)
                    {
                        drawer.AddImageDivider();
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                        // Names who supplied the scouting information, ahead of the threat level
                        // row.
                        drawer.AddText(loc.GetText("Adventure/Scouting/ProvidingSource", loc.GetText(ScoutingProviderKey)), font: FontType.LabelDark);
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
                    }

                    AdventureHostileTownDetails.DrawThreatLevel(drawer, loc, armyName, ThreatLevel, false);

                    if (Troops.Count > 0 && showDetails)
                    {
                        drawer.AddTextLeftRight(loc.GetText("Commanders/Tooltip/Troops"), string.Empty);
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                        AdventureDetailUtilities.AddTroopTexts(Troops, ScoutingDetailLevel, BaseFactionNameKey, drawer, loc);
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
                    }
                }
            }
            else
            {
                // At Close detail or below, the threat level is drawn as Insignificant with the
                // final flag set, instead of the stored ThreatLevel.
                AdventureHostileTownDetails.DrawThreatLevel(drawer, loc, armyName, ThreatLevel.Insignificant, true);
            }

            if (showDetails)
            {
                DetailUtilities.DrawModifierTraces(drawer, loc, ModifierTraces, Id);
                DetailUtilities.DrawBacterias(drawer, loc, Bacterias, Id);
            }
            
            // The attack hint depends only on HasThreatLevel, not on detail level or input mode.
            // When the battlefield is occupied, a red notice without an input icon replaces it.
            if (HasThreatLevel)
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
                if (!BattlefieldIsOccupied)
                {
                    drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Attack"), InputType.RightMouseClickOrCursorConfirm);
                }
                else
                {
                    var attackText = loc.GetText("Adventure/Tooltips/BattlefieldIsOccupied");
                    drawer.AddLabelWithImage(attackText.Red(), InputType.NoInput);
                }
            }
        }
       
        public string GetLocalizedName(ILocalizationHandler loc)
        {
            if (IsHostile)
            {
                // The hostile name sizes the army by summing every troop's amount, even at detail
                // levels where troops are not listed.
                return AdventureDetailUtilities.GetLocalizedHostileName(loc, EncounterName, Troops.Sum(troop=>troop.Description.Amount), ScoutingDetailLevel, BaseFactionNameKey, FactionNameKey);
            }

            // Non-hostile armies take the commander's name, pluralised by its amount.
            return loc.GetPluralText(CommanderDetails.Description.NameKey, CommanderDetails.Description.Amount);
        }
    }
}

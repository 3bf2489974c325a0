/*
 * Builds the tooltip for a hostile town by adding rows to an IDetailsDrawer from top to bottom:
 * header, upgrade level, a scouting-dependent threat and defender section, status, reclaim hint,
 * modifier traces and bacterias, and a closing action hint or occupied-battlefield warning. The
 * caller fills the public fields first, and Draw only reads them. Most of the longer descriptive
 * rows appear only in keyboard mode or when gamepad expanded tooltips are on. The scouting branch
 * also picks the interaction type, and its enum name forms the localization key of the closing
 * instruction.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class AdventureHostileTownDetails : IDetails
    {
        public DetailsFrame Frame => DetailsFrame.SlimTimerAndMessage;
        public bool IsSecondary { get; set; }
        public bool HasExpandedContent => true;

        public DescriptionDetails Description;

        public List<TroopDetails> Troops;

        public string TeamName;
        public Color TeamColor;

        public IMapEntity Town;
        public ICommanderState StoredCommander;
        public string StoredCommanderName;

        public ThreatLevelPayload ThreatLevel;
        public bool HasThreatLevel;

        public int Id;
        public IList<BacteriaReference> Bacterias;
        public List<string> ModifierTraces;

        public string BaseFactionNameKey;

        public ScoutingDetailLevel ScoutingDetailLevel;
        public string ScoutingProviderKey;

        public bool IsOriginalOwner;
        public bool CanBeAttackedByCurrentWielder;
        public string ComparisonCommanderShortNameKey;

        /// <summary>
        /// Stays -1 unless the caller sets it, and is passed unchanged to
        /// AdventureTownDetails.DrawStatusInformation.
        /// </summary>
        public int RoundsTillTakeover = -1;

        /// <summary>
        /// With the default MaxLevel of -1, the MaxLevel &gt; 0 check in Draw fails and the upgrade
        /// row is hidden.
        /// </summary>
        public int Level = -1;
        public int MaxLevel = -1;

        public bool BattlefieldIsOccupied;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            bool expandedTooltipActive = GamepadGlobalHotkeysStaticAccessUnsafe.Current.ExpandedTooltipsActive;
            // drawDescription gates each optional row below. If the input manager is null, the
            // null-conditional gives null, which is not Keyboard, so only expanded tooltips can
            // turn it on.
            bool drawDescription = (InputManagerStaticAccessUnsafe.Current?.CurrentInputMode == InputMode.Keyboard) || expandedTooltipActive;

            // The header name is pluralised by Description.Amount, and TeamColor tints the header.
            drawer.AddHeaderDivider(loc.GetPluralTextGeneric(Description.NameKey, Description.Amount), Description.CustomNameKey, TeamColor);

            // Shows a row such as Level 2 of MaxLevel 3 only for upgradable towns, and only when
            // descriptions are drawn.
            if (MaxLevel > 0 & drawDescription)
            {
                drawer.AddImageDivider();
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.M);

                drawer.AddUpgradeLevel(loc.GetText("Adventure/MapEntityHUD/Upgrades"), Level, MaxLevel);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.M);
            }

            // The localized comparison commander name fills the threat-level sentence in both the
            // scouted and the unscouted branch.
            string text = ComparisonCommanderShortNameKey.Localize(loc);
            // Attack holds unless a branch below changes it: scouted with no threat level gives
            // Claim, and unscouted with a comparison commander gives Interact.
            AdventureInteractionType expectedInteractionType = AdventureInteractionType.Attack;

            // Any scouting level above None reveals the town's defence. Otherwise only an
            // unknown-threat block can appear.
            if (ScoutingDetailLevel > ScoutingDetailLevel.None)
            {
                if (HasThreatLevel)
                {
                    // The source of the scouting is named only when a provider key exists.
                    if (!string.IsNullOrEmpty(ScoutingProviderKey) & drawDescription)
                    {
                        drawer.AddImageDivider();
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.M);

                        drawer.AddText(loc.GetText("Adventure/Scouting/ProvidingSource", loc.GetText(ScoutingProviderKey)), FontType.Small, color: FontColor.Grey);
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.L);
                    }

                    DrawThreatLevel(drawer, loc, text, ThreatLevel.threatLevel);

                    AdventureTownDetails.DrawStoredCommanderInformation(drawer, loc, StoredCommander, StoredCommanderName);

                    // Troops must be non-null here, because the non-short-circuit & reads Count
                    // even when drawDescription is false.
                    if (Troops.Count > 0 & drawDescription)
                    {
                        drawer.AddTextLeftRight(loc.GetText("Adventure/TroopManagementMenu/DefendingTroopsHeader"), string.Empty);
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.M);

                        // Passes ScoutingDetailLevel and the base faction key so that the troop
                        // lines match what scouting reveals.
                        AdventureDetailUtilities.AddTroopTexts(Troops, ScoutingDetailLevel, BaseFactionNameKey, drawer, loc);
                        drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.L);
                    }
                }
                else
                {
                    // Without a threat level the town counts as undefended, so the hint switches
                    // to Claim.
                    drawer.AddImageDivider();
                    drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.M);

                    drawer.AddText(loc.GetText("Adventure/HostileTownTooltip/Undefended", loc.GetText(ScoutingProviderKey)), FontType.Small, color: FontColor.Grey);
                    drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.L);

                    expectedInteractionType = AdventureInteractionType.Claim;
                }
            }
            else if (!string.IsNullOrEmpty(ComparisonCommanderShortNameKey))
            {
                // Unscouted but with a commander to compare: shows the unknown-threat block. The
                // Insignificant value is ignored when isUnknown is true.
                DrawThreatLevel(drawer, loc, text, SongsOfConquest.Common.ThreatLevel.Insignificant, true);
                expectedInteractionType = AdventureInteractionType.Interact;
            }

            if (drawDescription)
            {
                AdventureTownDetails.DrawStatusInformation(drawer, loc, Town, TeamName, TeamColor, RoundsTillTakeover);
            }

            if (IsOriginalOwner)
            {
                // The reclaim hint is shown in every input mode, unlike the status rows above.
                drawer.AddLabelWithImage(loc.GetText("Adventure/TownListHUD/ReclaimTooltipInstruction"), InputType.NoInput);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.S);
            }

            if (drawDescription)
            {
                // Modifier traces and bacterias are both keyed by Id and drawn only in description
                // mode.
                DetailUtilities.DrawModifierTraces(drawer, loc, ModifierTraces, Id);
                DetailUtilities.DrawBacterias(drawer, loc, Bacterias, Id);
            }

            if (BattlefieldIsOccupied)
            {
                // An occupied battlefield replaces the interaction instruction, so no action hint
                // is shown.
                drawer.AddText(loc.GetText("Adventure/Tooltips/BattlefieldIsOccupied"), FontType.SmallItalic, color: FontColor.Red).FontColor = FontColor.Warning;
            }
            else
            {
                // The key comes from the enum name, for example Claim gives
                // "Adventure/TooltipInstruction/Claim".
                drawer.AddLabelWithImage(loc.GetText($"Adventure/TooltipInstruction/{expectedInteractionType}"), InputType.RightMouseClickOrCursorConfirm);
            }
        }

        /// <summary>
        /// Adds a threat block: a label or divider, the commander sentence, then either the known
        /// level's coloured description or two unknown-threat lines. Each path ends with a large
        /// space.
        /// </summary>
        public static void DrawThreatLevel(IDetailsDrawer drawer, ILocalizationHandler loc, string localizedCommanderName, ThreatLevel threatLevel, bool isUnknown = false)
        {
            // The unknown case opens with a plain divider instead of the threat-level label.
            if (isUnknown)
            {
                drawer.AddImageDivider();
            }
            else
            {
                drawer.AddTextLeftRight(loc.GetText("Commanders/Tooltip/ThreatLevelLabel"), string.Empty);
            }

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.M);

            drawer.AddText("Commanders/Tooltip/ThreatLevel".Localize(loc, localizedCommanderName));

            if (isUnknown)
            {
                // Both unknown lines use the Unknown threat colour, which is applied through Color
                // on the string.
                string detailsText = "Adventure/ThreatLevel/Unknown".Localize(loc).Color(ColorUtilities.ThreatLevelColors.Unknown);
                string detailsWork = "Adventure/ThreatLevel/Unknown/WalkCloser".Localize(loc).Color(ColorUtilities.ThreatLevelColors.Unknown);
                drawer.AddText(detailsText, color: FontColor.Red);
                drawer.AddText(detailsWork, color: FontColor.Red);
            }
            else
            {
                // The key uses the enum's numeric value. An underlying value of 3 would give
                // "Adventure/ThreatLevel/3".
                string level = ((int)threatLevel).ToString();
                string description = $"Adventure/ThreatLevel/{level}".Localize(loc).Color(threatLevel.GetColor());
                drawer.AddText(description, color: FontColor.Red);
            }

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.L);
        }
    }
}

/*
 * Draws a commander's details panel through an IDetailsDrawer. It draws a header with name and
 * level, then stats, then separate sections for equipment, skills, powers, specialisations and
 * statuses, each added only when its list is non-empty. Modifier traces and bacterias go last as
 * side panels. Every field has to be filled in by the caller before Draw runs, because Draw reads
 * all of them directly.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    public class BattleCommanderDetails : IDetails
    {
        /// <summary>
        /// Supplies only the name key for the header.
        /// </summary>
        public CommanderDetails CommanderDetails;
        /// <summary>
        /// Source of experience, offense, defense, spell damage power and statuses shown below.
        /// </summary>
        public ICommanderStats CurrentStats;
        public IList<BacteriaReference> Bacterias;
        public IList<SkillReference> Skills;
        public IList<SkillReference> Powers;
        /// <summary>
        /// Read only when drawing the gamepad essence summary.
        /// </summary>
        public List<TroopDetails> Troops;
        public List<ArtifactDetails> Artifacts;
        /// <summary>
        /// ModifierTraces, Bacterias and Id are used only for the side panels drawn at the end.
        /// </summary>
        public List<string> ModifierTraces;
        public List<IDetails> Specialisations;
        public int Id;
        public Color TeamColor;
        
        public DetailsFrame Frame => DetailsFrame.AffinityNestedLarge;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // The level shown is computed from CurrentStats.Experience through
            // CommanderLevelUtility, then inserted into the localized level text.
            drawer.AddHeaderDivider(
                loc.GetText(CommanderDetails.Description.NameKey),
                loc.GetText("Adventure/CommanderLevelUp/LevelDescription", CommanderLevelUtility.GetLevelFromExperience(CurrentStats.Experience)),
                TeamColor,
                FontType.BoldExtraSmall,
                FontType.BoldMedium,
                HorizontalAlignment.Center,
                VerticalAlignment.Middle);

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Mini);
            
            drawer.AddTextLeftRight(loc.GetText("Common/CommanderInventory/Stats"), string.Empty);
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
            drawer.AddTextWithBackground(loc.Localize("Commanders/Tooltip/Offense"), CurrentStats.Offense.GetValue() + "");
            drawer.AddTextWithBackground(loc.Localize("Commanders/Tooltip/Defense"), CurrentStats.Defense.GetValue() + "");
            // The spell damage power row appears only when the value is positive; 15 renders as
            // "+15%".
            if (CurrentStats.SpellDamagePowerPercent.GetValue() > 0)
            {
                drawer.AddTextWithBackground(loc.Localize("Commanders/Tooltip/SpellDamagePower"), string.Format("+{0}%", CurrentStats.SpellDamagePowerPercent.GetValue()));
            }
            // The static input manager can be null, so the essence summary is drawn only when it
            // exists and the current input mode is gamepad.
            var inputManager = InputManagerStaticAccessUnsafe.Current;
            if (inputManager != null && inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                DetailUtilities.DrawGamepadEssenceDetails(drawer, loc, CurrentStats, Troops); 
            }

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Mini);

            // Artifacts, Skills, Powers, Specialisations and CurrentStats.Statuses are read
            // through Count, so each must be non-null; an empty list leaves out its whole section,
            // including header and spacing.
            if (Artifacts.Count > 0)
            {
                drawer.AddTextLeftRight(loc.GetText("Common/CommanderInventory/Equipment"), string.Empty);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
                foreach (var artifact in Artifacts)
                {
                    // Each artifact name is tinted with its power level colour.
                    drawer.AddEntry(artifact.Icon, loc.GetText(artifact.NameKey).Color(artifact.PowerLevelColor));
                }

                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            }
            
            
            if (Skills.Count > 0)
            {
                // secondRow starts false and flips after each entry, so the flag alternates false,
                // true, false down the list.
                var secondRow = false;
                drawer.AddTextLeftRight(loc.GetText("Commanders/Tooltip/Skills"), loc.GetText("Common/Stats/Level/Header"));
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
                // Highest level first; skills at levels 1, 3, 2 are listed as 3, 2, 1, and ties
                // keep their original order.
                foreach (var skill in Skills.OrderByDescending(s => s.Level))
                {
                    drawer.AddEntry(null, loc.GetText(skill.GetLocalizationNameKey()), skill.Level + "", secondRow);
                    secondRow = !secondRow;
                }
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            }

            if (Powers.Count > 0)
            {
                var secondRow = false;
                drawer.AddTextLeftRight(loc.GetText("Commanders/Tooltip/Powers"), loc.GetText("Common/Stats/Level/Header"));
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
                // Powers use the same descending order and row alternation as skills.
                foreach (var power in Powers.OrderByDescending(p => p.Level))
                {
                    drawer.AddEntry(null, loc.GetText(power.GetLocalizationNameKey()), power.Level + "", secondRow);
                    secondRow = !secondRow;
                }
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            }

            if (Specialisations.Count > 0)
            {
                drawer.AddTextLeftRight(loc.GetText("Commanders/Tooltip/Specializations"), string.Empty);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
                for (var i = 0; i < Specialisations.Count; i++)
                {
                    // i % 2 != 0 yields the same false, true, false pattern as the secondRow
                    // toggle; the string returned by GetBacteriaDescription is passed through
                    // GetText again.
                    drawer.AddEntry(null,
                        loc.GetText(Specialisations[i].GetBacteriaDescription(loc)),
                        string.Empty,
                        i % 2 != 0);
                }

                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            }

            if (CurrentStats.Statuses.Count > 0)
            {
                drawer.AddTextLeftRight(loc.GetText("Units/Tooltip/Status"), string.Empty);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
                for (var i = 0; i < CurrentStats.Statuses.Count; i++)
                {
                    // The key is built by appending the status's string form, so a status X
                    // becomes "Common/BacteriaOwnerStatus/X".
                    drawer.AddEntry(null,
                        loc.GetText("Common/BacteriaOwnerStatus/" + CurrentStats.Statuses[i]),
                        string.Empty,
                        i % 2 != 0);
                }

                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            }

            //Side panels
            DetailUtilities.DrawModifierTraces(drawer, loc, ModifierTraces, Id);
            // Both side panels receive the commander Id along with their lists.
            DetailUtilities.DrawBacterias(drawer, loc, Bacterias, Id);
        }
    }
}

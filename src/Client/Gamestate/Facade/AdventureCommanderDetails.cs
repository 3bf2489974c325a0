/*
 * Fills a commander tooltip by pushing rows into an IDetailsDrawer in a fixed order: name header,
 * combat stats, level, experience, movement, view radius, optional spell and pillage bonuses,
 * skills, statuses, modifier traces and bacterias. The caller sets the public fields before
 * calling Draw, which only reads them. When the tooltip is for the adventure HUD and a gamepad is
 * the current input mode, some rows switch to progress fractions, an essence section is added, and
 * a block of button hints closes the tooltip.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.InputManagement;
using UnityEngine;
using UnityEngine.Pool;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public class AdventureCommanderDetails : IDetails
    {
        /// <summary>
        /// Holds a clone of the invariant number format with a space as the group separator, so
        /// "N0" turns 1234567 into "1 234 567". The clone is needed because the invariant culture's
        /// NumberFormat is read-only.
        /// </summary>
        private static readonly NumberFormatInfo XpFormatInfo;

        static AdventureCommanderDetails()
        {
            XpFormatInfo = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            XpFormatInfo.NumberGroupSeparator = " ";
        }

        public DetailsFrame Frame => DetailsFrame.Unframed;

        public CommanderDetails CommanderDetails;
        public ICommanderStats CurrentStats;
        public IList<BacteriaReference> Bacterias;
        public IList<SkillReference> Skills;
        public List<TroopDetails> Troops;
        public List<ArtifactDetails> Artifacts;
        public List<string> ModifierTraces;
        public int Level;
        public int? LevelLimit;
        public float MovesLeft;
        public bool HasUnspentSkillPoints;
        public int Id;
        public Color TeamColor;
        public bool IsSecondary { get; set; }
        public bool ForAdventureHUD;
        public bool CanMoveToDestination;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            var inputManager = InputManagerStaticAccessUnsafe.Current;
            // A missing input manager counts as not using a gamepad, so every gamepad-only row is
            // skipped.
            var areControllerOn = inputManager != null && inputManager.CurrentInputMode == InputMode.Gamepad;

            drawer.AddHeaderDivider(loc.GetText(CommanderDetails.Description.NameKey), string.Empty, TeamColor);
            drawer.AddImageDivider();

            drawer.AddTextWithBackground("Commanders/Tooltip/Offense".Localize(loc), CurrentStats.Offense.GetValue().ToString());
            drawer.AddTextWithBackground("Commanders/Tooltip/Defense".Localize(loc), CurrentStats.Defense.GetValue().ToString());

            // This also decides the experience colouring below. When LevelLimit is null, the
            // lifted comparison yields false, so the commander is never treated as at max level.
            var isAtMaxLevel = Level >= LevelLimit;

            var levelText = Level.ToString();
            // In the gamepad HUD form, Level 7 with LevelLimit 10 gives an orange "7" followed by
            // " / 10". Level 10 of 10 skips the orange and passes the whole "10 / 10" through
            // ColorPositive.
            if (ForAdventureHUD && areControllerOn && LevelLimit.HasValue)
            {
                if (!isAtMaxLevel)
                {
                    levelText = levelText.ColorOrange();
                }
                levelText += $" / {LevelLimit}";
                if (isAtMaxLevel)
                {
                    levelText = levelText.ColorPositive();
                }
            }
            drawer.AddTextWithBackground("Commanders/Tooltip/Level".Localize(loc), levelText);

            var experienceKey = "Commanders/Tooltip/Experience";
            var experienceValue = CurrentStats.Experience.ToString("N0", XpFormatInfo);
            if (ForAdventureHUD && areControllerOn)
            {
                if (!isAtMaxLevel)
                {
                    // Shows progress inside the current level rather than the total. If
                    // GetExperienceForLevel returns 1000 for this level and 2500 for the next,
                    // 1600 experience reads as an orange "600" then " / 1 500". This row comes
                    // before the total row and reuses the plain Experience label.
                    var currentXpThreshold = CommanderLevelUtility.GetExperienceForLevel(Level);
                    var nextXpThreshold = CommanderLevelUtility.GetExperienceForLevel(Level + 1);
                    var xpToSpend = CurrentStats.Experience - currentXpThreshold;
                    var xpNeededToLevelUp = nextXpThreshold - currentXpThreshold;

                    var coloredXP = xpToSpend.ToString("N0", XpFormatInfo).ColorOrange();
                    var required = xpNeededToLevelUp.ToString("N0", XpFormatInfo);
                    var xpString = $"{coloredXP} / {required}";

                    drawer.AddTextWithBackground("Commanders/Tooltip/Experience".Localize(loc), xpString);
                }

                // In gamepad HUD mode the total row is relabelled so it is not confused with the
                // progress row above, and its value is coloured by whether the level cap is
                // reached.
                experienceKey = "Commanders/Tooltip/TotalExperience.Gamepad";
                if (isAtMaxLevel)
                {
                    experienceValue = experienceValue.ColorPositive();
                }
                else
                {
                    experienceValue = experienceValue.ColorOrange();
                }
            }

            drawer.AddTextWithBackground(experienceKey.Localize(loc), experienceValue);

            string movementValue;
            if (ForAdventureHUD && areControllerOn)
            {
                float min_move = MovesLeft;
                // Fractions below half a move show as 0. "g2" keeps two significant digits, so
                // 12.3 shows as "12" and 2.4 as "2.4".
                if (min_move < 0.5f)
                {
                    min_move = 0f;
                }
                var move_string = min_move.ToString("g2").ColorMovement();
                movementValue = $"{move_string} / {CurrentStats.Movement.GetValue()}";
            }
            else
            {
                movementValue = CurrentStats.Movement.GetValue().ToString();
            }
            drawer.AddTextWithBackground("Commanders/Tooltip/Movement".Localize(loc), movementValue);

            drawer.AddTextWithBackground("Commanders/Tooltip/ViewRadius".Localize(loc), CurrentStats.ViewRadius.ToString());

            // Bonus rows appear only for positive percentages; zero or negative values add
            // nothing.
            if (CurrentStats.SpellDamagePowerPercent.GetValue() > 0)
            {
                drawer.AddTextWithBackground("Commanders/Tooltip/SpellDamagePower".Localize(loc), $"+{CurrentStats.SpellDamagePowerPercent.GetValue()}%");
            }

            if(CurrentStats.PillageBonusPercent.GetValue() > 0)
            {
                drawer.AddTextWithBackground("Commanders/Tooltip/PillageBonus".Localize(loc), $"+{CurrentStats.PillageBonusPercent.GetValue()}%");
            }

            drawer.AddImageDivider();

            // With a controller on the HUD, the essence section built from stats and troops comes
            // before the skills list and has its own divider.
            if (areControllerOn && ForAdventureHUD)
            {
                DetailUtilities.DrawGamepadEssenceDetails(drawer, loc, CurrentStats, Troops);
                drawer.AddImageDivider();
            }
            if (Skills.Count > 0)
            {
                // Each skill's name key is localized with the skill's level as an argument, and
                // the results are joined into one header block.
                drawer.AddTextWithHeader("Commanders/Tooltip/Skills".Localize(loc), Skills.Select(x => SkillReferenceUtility.GetLocalizationNameKey(x).Localize(loc, x.Level)).ToArray().FormatArrayValues());
            }
            
            if (CurrentStats.Statuses.Count > 0)
            {
                drawer.AddImageDivider();
                // Each status is looked up by appending its string form to the
                // Common/BacteriaOwnerStatus/ key prefix.
                drawer.AddTextWithHeader("Units/Tooltip/Status".Localize(loc), CurrentStats.Statuses.Select(x=> $"Common/BacteriaOwnerStatus/{x}".Localize(loc)).ToArray().FormatArrayValues());
            }

            DetailUtilities.DrawModifierTraces(drawer, loc, ModifierTraces, Id);
            DetailUtilities.DrawBacterias(drawer, loc, Bacterias, Id);

            if (ForAdventureHUD && areControllerOn)
            {
                // The builder comes from a shared pool and goes back to it when the using block
                // ends. Length is reset because a pooled instance may still hold text from an
                // earlier use.
                using (GenericPool<StringBuilder>.Get(out var stringBuilder))
                {
                    stringBuilder.Length = 0;
                    stringBuilder.Append(UIStringCache.GetInputActionTag(InputActions.UI.Confirm));
                    // A non-breaking space binds each button tag to its label, while the plain
                    // spaces between pairs are where the line may wrap.
                    stringBuilder.Append('\u00A0');
                    stringBuilder.Append(loc.GetText("Adventure/TooltipInstruction/Select"));
                    stringBuilder.Append(' ');
                    stringBuilder.Append(UIStringCache.GetInputActionTag(InputActions.Gamepad.WielderListOpenWielderSheet));
                    stringBuilder.Append('\u00A0');
                    stringBuilder.Append(loc.GetText("Adventure/HUD/InventoryButton"));
                    stringBuilder.Append(' ');
                    stringBuilder.Append(UIStringCache.GetInputActionTag(InputActions.Gamepad.WielderListOpenSpellbook));
                    stringBuilder.Append('\u00A0');
                    stringBuilder.Append(loc.GetText("Common/HUD/SpellbookButton"));
                    drawer.AddLabelWithImage(stringBuilder.ToString(), InputType.NoInput);

                    // The level-up and move hints are separate lines after the fixed
                    // select/inventory/spellbook line, and each is added only when its flag is
                    // set.
                    if (HasUnspentSkillPoints)
                    {
                        var skillLevelUpTooltip = UIStringCache.GetInputActionTag(InputActions.Gamepad.WielderListLevelUp) + " " +
                                                loc.GetText("Adventure/HUD/LevelUpButtonTooltip");
                        drawer.AddLabelWithImage(skillLevelUpTooltip, InputType.NoInput);
                    }

                    if (CanMoveToDestination)
                    {
                        var moveToTooltip = UIStringCache.GetInputActionTag(InputActions.Gamepad.WielderListMoveToDestination) + " " +
                                            loc.GetText("Adventure/HUD/MoveToDestination.Gamepad");
                        drawer.AddLabelWithImage(moveToTooltip, InputType.NoInput);
                    }
                }
            }
        }
    }
}

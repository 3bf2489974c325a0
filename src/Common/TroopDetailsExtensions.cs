/*
 * Renders a troop's bacterias, battle restrictions and troop ability into an IDetailsDrawer.
 * DrawBacteriasAndRestrictionsAndAbilities groups the troop's bacteria references by type and
 * classes each group as a trait, a troop ability or a plain entry. Plain entries are colored by
 * target category and joined into one comma-separated line. The restrictions follow as a list,
 * then DrawAbility draws the ability, and each remaining trait or ability gets its own section.
 * DrawSeparateBacteriaSection is the shared step that puts each titled section either on a side
 * panel or on the main panel, depending on useSidePanels.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Spells;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common
{
    public static class TroopDetailsExtensions
    {
        private static BacteriaTypes[] _allBacteriaTypes;
        /// <summary>
        /// A coarse grouping of spell target types, used only to pick the color of a plain entry's
        /// text.
        /// </summary>
        private enum TargetCategory
        {
            None,
            Friendly,
            Neutral,
            Enemy,
        }

        private enum BacteriaMappingType
        {
            Trait,
            TroopAbility,
            PlainBacteria,
        }

        /// <summary>
        /// One entry per bacteria type found on the troop. Title stays empty for plain entries, and
        /// IsActive is set later to style the section as an active trait.
        /// </summary>
        private class BacteriaMapping
        {
            public BacteriaMappingType Type;
            public BacteriaReference BacteriaReference;
            public string Title;
            public string Description;
            public BacteriaInformation BacteriaInformation;
            public bool IsActive;
        }

        public static void DrawBacteriasAndRestrictionsAndAbilities(
            this IDetailsDrawer drawer,
            ILocalizationHandler loc,
            IList<BacteriaReference> bacterias,
            IList<BattleTroopRestriction> restrictions,
            IBacteriaLookup bacteriaLookup,
            BacteriaCasterInformation casterInformation,
            ITroopAbilityDefinition abilityDefinition,
            bool troopAbilityActivated,
            bool useSidePanels)
        {
            var allBacterias = new List<BacteriaMapping>();
            var displayedBacteriaCount = 0;

            // Sets of types that are checked below with Contains to decide whether a group counts
            // as a trait or as a troop ability.
            var traitBacterias = BacteriaTypesUtility.GetEnumContaining("trait");
            var bacteriaAbilities = BacteriaTypesUtility.GetEnumContaining("troopability");

            var hasUnicitySong = bacterias.Any(x => x.BacteriaType == BacteriaTypes.SpellbreakerSongPassive);
            // Counts the IsUnique restrictions hidden because of the unicity song. It ends at 0 or
            // 1, and later it decides whether that song's entry is shown as active.
            var removedUniqueRestrictions = 0;

            if (bacterias.Count > 0)
            {
                foreach (var bacteriaGroup in bacterias.GroupBy(x => x.BacteriaType))
                {
                    // Only the first reference of a group supplies the duration and caster data.
                    // The group's size matters only for plain entries.
                    var bacteria = bacteriaGroup.FirstOrDefault();
                    if (bacteria is null) continue;

                    // A type in the trait set counts as a trait only with a permanent or
                    // whole-battle duration. Otherwise it may still count as an ability, and if
                    // neither applies it becomes a plain entry.
                    var isTrait = (bacteria.Duration.Type == BacteriaDurationType.Permanent || bacteria.Duration.Type == BacteriaDurationType.EntireBattle) && traitBacterias.Contains(bacteria.BacteriaType);
                    var isAbility = !isTrait && bacteriaAbilities.Contains(bacteria.BacteriaType);

                    if (isTrait || isAbility)
                    {
                        //If this is a permanent bacteria or is only here as an ability and not as a bacteria, we do not write it out as trait
                        var details = bacteriaLookup.GetDetails(bacteria.BacteriaType, bacteria.Duration.Type, bacteria.Duration.Duration, casterInformation);
                        allBacterias.Add(new BacteriaMapping()
                        {
                            Type = isTrait ? BacteriaMappingType.Trait : BacteriaMappingType.TroopAbility,
                            BacteriaReference = bacteria,
                            Title = bacteria.GetLocalizationNameKey().Localize(loc),
                            Description = DetailUtilities.GetBacteriaDescription(details, loc),
                            BacteriaInformation = bacteriaLookup.GetInformation(bacteria.BacteriaType)
                        });
                    }
                    else
                    {
                        var description = bacteria.GetLocalizationNameKey().Localize(loc);
                        // For example, three references of one type produce a single entry built
                        // from the MultipleOfSame text with count 3 and the name.
                        var bacteriaCount = bacteriaGroup.Count();
                        //This hack displays [duplicate] instead of [duplicate][duplicate] if the unit has from the same duplicate buff
                        if (bacteriaCount > 1)
                        {
                            description = loc.GetText("Units/Tooltip/Bacterias/MultipleOfSame", bacteriaCount, description);
                        }
                        allBacterias.Add(new BacteriaMapping()
                        {
                            Type = BacteriaMappingType.PlainBacteria,
                            BacteriaReference = bacteria,
                            Title = string.Empty,
                            Description = description
                        });

                        // Only plain entries are counted, so that the comma loop below knows when
                        // it has reached the last one.
                        displayedBacteriaCount++;
                    }
                }
            }

            // The sort is ordinal by title. Plain entries all have an empty title, so they come
            // before the titled ones, in no guaranteed order among themselves because List.Sort is
            // not stable.
            allBacterias.Sort((a, b) => string.Compare(a.Title, b.Title, StringComparison.Ordinal));

            var result = string.Empty;
            var written = 0;
            for (int i = 0; i < allBacterias.Count; i++)
            {
                var bacteriaMapping = allBacterias[i];
                if (bacteriaMapping.BacteriaReference.BacteriaType == BacteriaTypes.Vanishing ||
                    (bacteriaMapping.BacteriaReference.BacteriaType == BacteriaTypes.Camouflage && useSidePanels))
                {
                    //Vanish and Camouflage act different than other trait based bacterias. Only display its default bacteria description here
                    var desc = new DetailsSidePanelDescription();
                    desc.IsActive = true;
                    desc.Title =  bacteriaMapping.Description;
                    // The description is looked up again with the reference's own caster
                    // information rather than the casterInformation argument. The mapping's
                    // Description becomes the panel title.
                    desc.Description =  DetailUtilities.GetBacteriaDescription(bacteriaLookup.GetDetails(bacteriaMapping.BacteriaReference.BacteriaType, bacteriaMapping.BacteriaReference.Duration.Type, bacteriaMapping.BacteriaReference.Duration.Duration, bacteriaMapping.BacteriaReference.CasterInformation), loc);
                    drawer.RegisterSidePanelDescription(desc);
                }
                else if (bacteriaMapping.Type == BacteriaMappingType.PlainBacteria)
                {
                    var colored = ColorTextForBacteria(bacteriaMapping.BacteriaReference, bacteriaMapping.Description);
                    result += colored;
                    written++;
                    // A separator follows each written plain entry until the count of plain
                    // entries is reached, so three plain entries read a, b, c.
                    if (written < displayedBacteriaCount)
                    {
                        result += ", ";
                    }
                }
            }

            // The header section is added only when at least one plain entry was written.
            if (!string.IsNullOrEmpty(result))
            {
                drawer.AddImageDivider();
                drawer.AddTextWithHeader("Units/Tooltip/Bacterias".Localize(loc), result);
            }

            var filteredRestrictions = restrictions;
            if (hasUnicitySong)
            {
                // Copying leaves the caller's restriction list untouched. The loop runs from the
                // end and stops at the first match, so only one IsUnique is removed: [IsUnique, X,
                // IsUnique] becomes [IsUnique, X].
                filteredRestrictions = new List<BattleTroopRestriction>(restrictions);
                for (int i = filteredRestrictions.Count - 1; i >= 0; i--)
                {
                    //Unicity song restriction should only show once
                    if (filteredRestrictions[i] == BattleTroopRestriction.IsUnique)
                    {
                        removedUniqueRestrictions++;
                        filteredRestrictions.RemoveAt(i);
                        break;
                    }
                }
            }
            if (filteredRestrictions.Count > 0)
            {
                // Each restriction becomes a localization key made of Units/Restrictions/ and the
                // enum name. The list is drawn left-aligned in the script font with the negative
                // color.
                drawer.AddText(TooltipDescription.FormatArray(
                        "Units/Tooltip/Restrictions".Localize(loc),
                        filteredRestrictions.Select(x => string.Format("Units/Restrictions/{0}", x).Localize(loc)).ToArray()
                    ),
                    alignment: HorizontalAlignment.Left,
                    textAlignment: VerticalAlignment.Left,
                    fontType: FontType.Script,
                    color: FontColor.Negative
                );
            }

            if (abilityDefinition is not null)
            {
                if (troopAbilityActivated)
                {
                    // An active ability's own section lists the bacterias it applies, so ability
                    // entries of those types are dropped here to avoid showing them twice.
                    // Iterating backwards keeps RemoveAt from skipping items.
                    for (int i = allBacterias.Count - 1; i >= 0; i--)
                    {
                        var mapping = allBacterias[i];
                        if (mapping.Type == BacteriaMappingType.TroopAbility && abilityDefinition.Bacterias.Any(x => x.BacteriaType == mapping.BacteriaReference.BacteriaType))
                        {
                            allBacterias.RemoveAt(i);
                        }
                    }
                }

                // The ability section is drawn before the remaining traits and abilities, so it
                // appears above them.
                DrawAbility(drawer, loc, abilityDefinition, bacteriaLookup, casterInformation, troopAbilityActivated, useSidePanels);
            }

            var activatedBacterias = new List<BacteriaMapping>();
            foreach (var bacteriaMapping in allBacterias)
            {
                if (bacteriaMapping.Type == BacteriaMappingType.Trait &&
                    bacteriaMapping.BacteriaInformation?.AddsBacteriaOnUse == true)
                {
                    //If this bacteria is only triggered on use, we print it under the bacteria instead of listing it above
                    var addedBacteria = allBacterias.FirstOrDefault(x => x.BacteriaReference.BacteriaType == bacteriaMapping.BacteriaInformation.AddedBacteriaOnUse.BacteriaType);
                    if (addedBacteria != null)
                    {
                        activatedBacterias.Add(addedBacteria);
                        bacteriaMapping.IsActive = true;
                    }
                }
            }
            // Removal happens after the scan because the list can't change while foreach is
            // enumerating it.
            foreach (var bacteriaMapping in activatedBacterias)
            {
                allBacterias.Remove(bacteriaMapping);
            }

            foreach (var bacteriaMapping in allBacterias)
            {
                // Plain entries were already written in the combined line above.
                if (bacteriaMapping.Type == BacteriaMappingType.PlainBacteria)
                {
                    continue;
                }

                if (bacteriaMapping.BacteriaReference.BacteriaType == BacteriaTypes.SpellbreakerSongPassive)
                {
                    // The song entry is marked active only when an IsUnique restriction was
                    // actually hidden, so that uniqueness is shown once through the song's
                    // section.
                    if (removedUniqueRestrictions > 0)
                    {
                        //This is a Spelbreaker song troop. We display the active unicity song only once here
                        bacteriaMapping.IsActive = true;
                    }
                }

                var titleText = bacteriaMapping.Title;
                if (bacteriaMapping.IsActive)
                {
                    // Active entries get their title wrapped in the ActiveTrait text and drawn in
                    // the positive color.
                    titleText = loc.GetText("Bacterias/Tooltip/ActiveTrait", titleText).ColorPositive();
                }
                DrawSeparateBacteriaSection(drawer, titleText, bacteriaMapping.Description, useSidePanels, bacteriaMapping.IsActive);
            }
        }

        /// <summary>
        /// Draws the troop ability as one section after a divider. The title comes from the
        /// ability's name key placed into the header text, and it is colored positive when the
        /// ability is activated.
        /// </summary>
        private static void DrawAbility(IDetailsDrawer drawer, ILocalizationHandler loc, ITroopAbilityDefinition abilityDefinition, IBacteriaLookup bacteriaLookup, BacteriaCasterInformation casterInformation, bool isActivated, bool useSidePanels)
        {
            string baseString = "Units/Tooltip/TroopAbility";
            if (isActivated)
            {
                // When the ability is activated, this gives the key
                // Units/Tooltip/TroopAbilityActivated.
                baseString += "Activated";
            }
            drawer.AddImageDivider();

            switch (abilityDefinition.Category)
            {
                case TroopAbilityCategory.Song:
                case TroopAbilityCategory.Bacteria:

                    //Get all bacteria descriptions of all bacterias applied by this ability
                    var abilityName = loc.GetText(baseString, loc.GetText(abilityDefinition.NameKey));
                    if (isActivated)
                    {
                        abilityName = abilityName.ColorPositive();
                    }
                    var fullAbilityDescription = string.Empty;
                    // Song and bacteria abilities are described through the bacterias they apply.
                    // Each description is followed by a newline, and the trim below removes the
                    // trailing one, so two bacterias give two lines.
                    foreach (var bacteria in abilityDefinition.Bacterias)
                    {
                        var bacteriaDetails = bacteriaLookup.GetDetails(bacteria.BacteriaType, bacteria.DurationType, bacteria.DurationLength, casterInformation);
                        fullAbilityDescription += DetailUtilities.GetBacteriaDescription(bacteriaDetails, loc) + "\n";
                    }
                    DrawSeparateBacteriaSection(drawer, abilityName, fullAbilityDescription.Trim(' ', '\n'), useSidePanels, isActivated, abilityDefinition.Icon);

                    break;
                case TroopAbilityCategory.Default:
                case TroopAbilityCategory.SummonTroop:
                default:
                    // Every other category, including values not named here, uses the ability's
                    // own description key.
                    var defaultAbilityName = loc.GetText(baseString, loc.GetText(abilityDefinition.NameKey));
                    if (isActivated)
                    {
                        defaultAbilityName = defaultAbilityName.ColorPositive();
                    }

                    var defaultDescription = loc.GetText(abilityDefinition.DescriptionKey);
                    DrawSeparateBacteriaSection(drawer, defaultAbilityName, defaultDescription, useSidePanels, isActivated, abilityDefinition.Icon);

                    break;
            }
        }

        /// <summary>
        /// Returns the text unchanged when the target category is None.
        /// </summary>
        private static string ColorTextForBacteria(BacteriaReference bacteriaReference, string textToColor)
        {
            var result = textToColor;
            switch (BacteriaType(bacteriaReference))
            {
                case TargetCategory.Friendly:
                    result = textToColor.ColorPositive();
                    break;
                case TargetCategory.Enemy:
                    result = textToColor.ColorNegative();
                    break;
                case TargetCategory.Neutral:
                    result = textToColor.ColorOrange();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Title, description and active flag go either into a registered side panel or under a
        /// divider on the main panel. The icon is used only by the side panel.
        /// </summary>
        private static void DrawSeparateBacteriaSection(IDetailsDrawer drawer, string title, string description, bool useSidePanels, bool isActivated, Sprite icon = null)
        {
            //If this is a troop trait and we are using side panels, we display this on the side panel instead of the main panel
            if (useSidePanels)
            {
                drawer.RegisterSidePanelDescription(new DetailsSidePanelDescription()
                {
                    Title = title,
                    Description = description,
                    IsActive = isActivated,
                    Icon = icon
                });
            }
            else
            {
                //If not we draw to main panel
                drawer.AddImageDivider();

                drawer.AddTextWithHeader(title, description);
            }
        }

        private static TargetCategory BacteriaType(BacteriaReference bacteria)
        {
            // Any target type not listed falls back to None, which leaves the text uncolored.
            return bacteria.TargetType switch
            {
                SpellTargetType.Friendly or
                SpellTargetType.AllFriendlies or
                SpellTargetType.RangedFriendly or
                SpellTargetType.AllRangedFriendlies => TargetCategory.Friendly,
                SpellTargetType.Enemy or
                SpellTargetType.AllEnemies or
                SpellTargetType.RangedEnemy or
                SpellTargetType.AllRangedEnemies => TargetCategory.Enemy,
                SpellTargetType.Tiles or
                SpellTargetType.AllTroops or
                SpellTargetType.Troop or
                SpellTargetType.EveryTile => TargetCategory.Neutral,
                _ => TargetCategory.None,
            };
        }
    }
}

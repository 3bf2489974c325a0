/*
 * Static helpers that turn details entries, essence totals and bacteria data into rows on an
 * IDetailsDrawer or into plain description strings. Draw methods push rows straight to the drawer,
 * so the order of calls inside each method is the order shown on screen. Text methods build
 * strings by appending lines and trimming, and GetBacteriaDescriptions calls
 * GetBacteriaDescription once per entry. GenerateLocalizationKeyFromInformations builds a key path
 * segment by segment while filling the caller's parameter dictionary, recursing for aura effects
 * and sorting the caller's lists in place. The two debug drawers show nothing unless a PlayerPrefs
 * flag is set to 1.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Bacterias;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    public static class DetailUtilities
    {
        /// <summary>
        /// Fixed row order for the essence list; every value here must also have a case in the
        /// header switch below, which throws for any other value.
        /// </summary>
        private static readonly EssenceType[] EssenceTypes = new EssenceType[]
        {
            EssenceType.Arcana,
            EssenceType.Creation,
            EssenceType.Destruction,
            EssenceType.Chaos,
            EssenceType.Order,
        };

        /// <summary>
        /// Draws a title and then one row per essence type, where the row value is the commander's
        /// own essence plus the sum over all troops. Example: commander Order 2 and troops with
        /// Order 1 and 0 give 3, shown as the Order header then "+3"; an empty troop list adds 0.
        /// </summary>
        public static void DrawGamepadEssenceDetails(IDetailsDrawer drawer, ILocalizationHandler localization, ICommanderStats currentStats, IList<TroopDetails> troops)
        {
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
            drawer.AddTextLeftRight(localization.GetText("Common/CommanderInventory/Essences"), string.Empty);
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);

            foreach (EssenceType type in EssenceTypes)
            {
                string header = type switch
                {
                    EssenceType.Order => UIStringCache.GetEssenceOrder(),
                    EssenceType.Creation => UIStringCache.GetEssenceCreation(),
                    EssenceType.Chaos => UIStringCache.GetEssenceChaos(),
                    EssenceType.Arcana => UIStringCache.GetEssenceArcana(),
                    EssenceType.Destruction => UIStringCache.GetEssenceDestruction(),
                    _ => throw new ArgumentOutOfRangeException(),
                };

                // The enum name forms the key, so Arcana looks up "Units/Types/Arcana".
                string essenceType = localization.GetText("Units/Types/" + type);

                int essenceCount = currentStats.Essences.GetValue(type);
                int troopEssence = troops.Sum(t => t.Stats.Essences.GetValue(type));
                int essenceSum = essenceCount + troopEssence;

                // A zero total gets no plus sign and, below, is wrapped in the dark colour tag, so
                // zero rows are drawn in a different colour from non-zero ones.
                string value = essenceSum == 0 ? "0" : $"+{essenceSum}";

                value = header + " " + value;

                if (essenceSum == 0)
                {
                    value = UIStringCache.GetColorTag(FontColor.IconDarkBlight) + value + "</color>";
                }

                drawer.AddTextWithBackground(essenceType, value);
            }
        }

        /// <summary>
        /// Public entry point that adds no header row and draws durations only when asked.
        /// </summary>
        public static void DrawBacteriaDetails(this List<IDetails> _bacterias, IDetailsDrawer drawer, ILocalizationHandler loc, bool includeDuration = false)
        {
            DrawBacteriaDetailsInternal(_bacterias, drawer, loc, false, includeDuration);
        }

        /// <summary>
        /// Debug variant that always adds the header row and always draws durations.
        /// </summary>
        public static void DrawBacteriaDetailsDebug(this List<IDetails> _bacterias, IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawBacteriaDetailsInternal(_bacterias, drawer, loc, true, true);
        }
      
        private static void DrawBacteriaDetailsInternal(this List<IDetails> _bacterias, IDetailsDrawer drawer, ILocalizationHandler loc, bool debug, bool includeDuration = false)
        {
            // A null or empty list draws nothing, not even the debug header.
            if (_bacterias == null || _bacterias.Count <= 0)
            {
                return;
            }
            if (debug)
            {
                drawer.AddTextLeftRight("<uppercase>"+ "Common/Details/BacteriaDetails".Localize(loc) + "</uppercase>", string.Empty);
            }
            for (int i = 0; i < _bacterias.Count; i++)
            {
                IDetails bacteria = _bacterias[i];
                switch (bacteria)
                {
                    case PlainTextDetails plainText:
                        {
                            // TextKey wins over Text; an entry with both empty adds no row.
                            if (!string.IsNullOrEmpty(plainText.TextKey))
                            {
                                drawer.AddText(loc.GetText(plainText.TextKey)).FontColor = FontColor.GreyText;
                            }
                            else if (!string.IsNullOrEmpty(plainText.Text))
                            {
                                drawer.AddText(plainText.Text).FontColor = FontColor.GreyText;
                            }
                        }
                        break;

                    // Rows appear in this order: modifiers, then custom effects, then the optional
                    // duration.
                    case BacteriaDetails bacteriaDetails:
                        bacteriaDetails.DrawModifiers(drawer, loc);
                        bacteriaDetails.DrawCustomEffects(drawer, loc);
                        if (includeDuration)
                        {
                            bacteriaDetails.DrawDuration(drawer, loc);
                        }
                        break;
                    // Any other details type draws itself through its own Draw.
                    default:
                        bacteria.Draw(drawer,loc);
                        break;
                }
            }
        }
        /// <summary>
        /// Joins the non-empty descriptions with a line break. Each one has its trailing newlines
        /// trimmed, so the added break keeps consecutive entries on separate lines.
        /// </summary>
        public static string GetBacteriaDescriptions(this List<IDetails> bacterias, ILocalizationHandler loc, bool hasDifferentDurations)
        {
            string description = string.Empty;
            for (int i = 0; i < bacterias.Count; i++)
            {
                IDetails current = bacterias[i];
                string part = current.GetBacteriaDescription(loc, hasDifferentDurations);
                // The separator is added only when both sides have text, so empty parts leave no
                // blank lines: parts "A", "", "B" give "A\nB".
                if (!string.IsNullOrEmpty(description) && !string.IsNullOrEmpty(part))
                {
                    description += "\n";
                }
                description += part;
            }
            return description;
        }

        /// <summary>
        /// Builds one entry's text; hasDifferentDurations decides whether a bacteria's duration
        /// line is appended, and ignoreBacteriaCustomDescription forces the composed text even when
        /// a custom description key exists.
        /// </summary>
        public static string GetBacteriaDescription(this IDetails current, ILocalizationHandler loc, bool hasDifferentDurations, bool ignoreBacteriaCustomDescription = false)
        {
            string description = string.Empty;
            switch (current)
            {
                case PlainTextDetails plain:
                    if (!string.IsNullOrEmpty(plain.TextKey))
                    {
                        description += loc.GetText(plain.TextKey)+"\n";
                    }
                    else if(!string.IsNullOrEmpty(plain.Text))
                    {
                        description += plain.Text+"\n";
                    }
                    break;

                case BacteriaDetails bacteria:
                    // A localized custom description replaces the composed text and returns early,
                    // skipping the final trim.
                    if (!ignoreBacteriaCustomDescription && loc.HasKey(bacteria.DescriptionKey))
                    {
                        return loc.GetText(bacteria.DescriptionKey);
                    }
                    else
                    {
                        string modifiers = bacteria.GetModifiersString(loc);
                        if (!string.IsNullOrEmpty(modifiers))
                        {
                            description += modifiers+ "\n";
                        }
                        string customEffects = bacteria.GetCustomEffectString(loc);
                        if (!string.IsNullOrEmpty(customEffects)) {
                            // Each colon starts a new line: "Burn: 3" becomes "Burn:\n 3".
                            customEffects = customEffects.Replace(":", ":\n");
                            description += customEffects + "\n"; 
                        }

                        if (hasDifferentDurations)
                        {
                            string duration = bacteria.GetDurationString(loc);
                            if (!string.IsNullOrEmpty(duration))
                            {
                                description += duration + "\n";
                            }
                        }
                    }
                    break;

                case IncomeDetails income:
                    // Income text is appended as IncomeDetails builds it.
                    description+=income.GetIncomeString(loc);
                    break;

                default:
                    // Unknown types log an error and yield an empty string.
                    Debug.LogError("Cannot Get Description for:"+(current).GetType());
                    break;
            }
            // Trims spaces, newlines and carriage returns at both ends, which removes the newline
            // added after the last line.
            return description.Trim(new char[] {' ','\n','\r'});
        }
        /// <summary>
        /// Debug listing of raw modifier trace strings under a header carrying the owner id; draws
        /// nothing unless the PlayerPrefs flag is exactly 1 and the list has entries.
        /// </summary>
        public static void DrawModifierTraces(IDetailsDrawer drawer, ILocalizationHandler loc, List<string> modifierTraces, int ownerId)
        {
            if (PlayerPrefs.GetInt(ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1)
            {
                if (modifierTraces != null && modifierTraces.Count > 0)
                {
                    drawer.AddTextLeftRight("<uppercase>" + "Common/Details/BacteriaDetails".Localize(loc) + "</uppercase>", $"OwnerId:{ownerId}");
                    for (int i = 0; i < modifierTraces.Count; i++)
                    {
                        drawer.AddText(modifierTraces[i], FontType.Small, HorizontalAlignment.Right);
                    }
                }
            }
        }
        /// <summary>
        /// Same gating as DrawModifierTraces, but lists one row per bacteria reference using its
        /// localization name key.
        /// </summary>
        public static void DrawBacterias(IDetailsDrawer drawer, ILocalizationHandler loc, IList<BacteriaReference> bacterias, int ownerId)
        {
            if (PlayerPrefs.GetInt(ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1)
            {
                if (bacterias!=null && bacterias.Count>0)
                {
                    drawer.AddTextLeftRight("<uppercase>" + "Common/Details/BacteriaDetails".Localize(loc) + "</uppercase>", $"OwnerId:{ownerId}");
                    for (int i = 0; i < bacterias.Count; i++)
                    {
                        string locaKey = BacteriaReferenceUtility.GetLocalizationNameKey(bacterias[i]);
                        // Shows the raw key when no localization exists for it.
                        string name = loc.HasKey(locaKey) ? locaKey.Localize(loc) : locaKey;
                        drawer.AddText(name, FontType.Small, HorizontalAlignment.Right);
                    }
                }
            }
        }
        /// <summary>
        /// Returns keyPrefix extended by one path segment per custom effect and per modifier group,
        /// and fills locParams with the values the localized text needs. Both allInformations and
        /// each item's ModifierData are sorted in place, so the caller's lists change order.
        /// </summary>
        public static string GenerateLocalizationKeyFromInformations(ILocalizationHandler loc, List<BacteriaInformation> allInformations, string keyPrefix, Dictionary<string, object> locParams, IFactionLookup factionLookup, BacteriaCasterInformation casterInformation, IBacteriaLookup bacteriaLookup)
        {
            string localizationKey = keyPrefix;
            string modifierDescription = string.Empty;
            // Entries without modifiers sort before entries with them, and within each group by
            // custom effect enum value, so the segment order in the key does not depend on the
            // input order.
            allInformations.Sort( (a, b) => { 
                var sortA = (a.ModifierData == null || a.ModifierData.Count <= 0 ? 0 : 1);
                var sortB = (b.ModifierData == null || b.ModifierData.Count <= 0 ? 0 : 1);
                if (sortA == sortB)
                {
                    sortA = (int)a.CustomEffectData.CustomEffect;
                    sortB = (int)b.CustomEffectData.CustomEffect;
                }
                return sortA.CompareTo(sortB);
            } );
            foreach (var item in allInformations)
            {                
                if (item.CustomEffectData.CustomEffect != GenericBacteriaCustomEffect.None)
                {
                    // The Aura segment is added in its own case below, because an aura chooses
                    // between two segment names.
                    if (item.CustomEffectData.CustomEffect != GenericBacteriaCustomEffect.Aura)
                    {
                        localizationKey += string.Format("/{0}", item.CustomEffectData.CustomEffect);
                    }

                    switch (item.CustomEffectData.CustomEffect)
                    {
                        case GenericBacteriaCustomEffect.Refresh:
                        case GenericBacteriaCustomEffect.InvulnerableRestriction:
                        case GenericBacteriaCustomEffect.TargetAdjacent:
                        case GenericBacteriaCustomEffect.MagicImmunityRestriction:
                            {
                                // Nothing / nothing extra we need to know for the localization!
                            }
                            break;
                        // Dictionary.Add throws when a name is already present, so each parameter
                        // name can be filled only once per call tree, aura recursion included.
                        case GenericBacteriaCustomEffect.Damage:
                            locParams.Add("damageAmount", item.CustomEffectData.CustomEffectValue);
                            break;
                        case GenericBacteriaCustomEffect.ChainFromTarget:
                            locParams.Add("damageAmount", item.CustomEffectData.CustomEffectValue);
                            locParams.Add("spreadAmount", item.CustomEffectData.SecondaryCustomEffectValue);
                            locParams.Add("maxHexagonDistance", AttackChainFromTargetCommand.MaxHexagonDistance);
                            break;
                        case GenericBacteriaCustomEffect.Push:
                            locParams.Add("pushDistance", item.CustomEffectData.CustomEffectValue);
                            break;
                        case GenericBacteriaCustomEffect.KillAmount:
                            locParams.Add("killAmount", item.CustomEffectData.CustomEffectValue);
                            break;
                        case GenericBacteriaCustomEffect.Aura:
                            // A radius of 0 selects the "/StepOnto" segment; any other radius adds
                            // "/Aura".
                            if (item.AuraSettings.HexRadius == 0)
                            {
                                localizationKey += "/StepOnto";
                            }
                            else
                            {
                                localizationKey += string.Format("/{0}", item.CustomEffectData.CustomEffect);
                            }

                            // Recurses on the information of the bacteria the aura adds, passing
                            // the current key as prefix, so its segments follow the aura segment
                            // and its parameters land in the same dictionary.
                            localizationKey = GenerateLocalizationKeyFromInformations(loc, new List<BacteriaInformation>() { bacteriaLookup.GetInformation( item.AuraSettings.BacteriaToAdd.BacteriaType, casterInformation) },
                                localizationKey, locParams, factionLookup, casterInformation, bacteriaLookup);
                            break;
                        default:
                            {
                                Debug.LogError($"Localization for spell with:{item.CustomEffectData.CustomEffect} is not handled in code. Needs code and localization!");
                            }
                            break;

                    }
                } 

                if (item.ModifierData!= null && item.ModifierData.Count >0)
                {
                    if (item.ModifierData.Count == 1)
                    {
                        localizationKey += "/WithSingleModifier";
                    }
                    else
                    {
                        localizationKey += "/WithMultipleModifiers";
                    }

                    // A newline goes before this list when an earlier list exists or this one has
                    // several entries, so a first item with two modifiers gives "\nM1\nM2".
                    if (!string.IsNullOrEmpty(modifierDescription) || item.ModifierData.Count > 1)
                    {
                        modifierDescription += "\n";
                    }

                    modifierDescription+=GetModifierList(item, loc, factionLookup);
                }
            }
            // Only non-empty modifier text is passed as the "modifiers" parameter.
            if(!string.IsNullOrEmpty(modifierDescription))
            {
                locParams.Add("modifiers", modifierDescription);
            }
                        
            // Example: prefix P with one Damage entry without modifiers and one None entry with a
            // single modifier yields "P/Damage/WithSingleModifier", with damageAmount and
            // modifiers filled.
            return localizationKey;
        }

        /// <summary>
        /// Sorts the entry's modifiers by Type in place and joins their tooltip texts with
        /// newlines, leaving none after the last.
        /// </summary>
        private static string GetModifierList(BacteriaInformation information, ILocalizationHandler loc, IFactionLookup factionLookup)
        {
            string list = string.Empty;
            var modifierData = information.ModifierData;
            modifierData.Sort((a, b) => a.Type.CompareTo(b.Type));
            for (int i = 0; i < modifierData.Count; i++)
            {
                list += modifierData[i].GetTooltip(loc, factionLookup).Text;
                if (i < modifierData.Count - 1)
                {
                    list += "\n";
                }
            }
            return list;
        }

        /// <summary>
        /// One entry's text for a single bacteria, with no other durations to tell apart.
        /// </summary>
        public static string GetBacteriaDescription(this IDetails current, ILocalizationHandler loc)
        {
            return GetBacteriaDescription(current, loc, false);
        }
    }
}

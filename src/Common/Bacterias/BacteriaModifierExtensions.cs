/*
 * Turns bacteria modifiers into localized tooltip text. GetTooltip builds a title and a
 * description from localization keys derived from the modifier type, formats the amount with a
 * sign and an optional percent, and appends a localized filter list when filters exist. The trace
 * methods sort an owner's modifiers and pair each tooltip with the name of the bacteria that
 * produced it. They find that bacteria through a state-specific resolver delegate and return one
 * localized line per modifier.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Bacterias
{
    public static class BacteriaModifierExtensions
    {
        /// <summary>
        /// Convenience overload that unpacks a BacteriaModifierData into the full GetTooltip below.
        /// </summary>
        public static TooltipDescription GetTooltip(this BacteriaModifierData modifier, ILocalizationHandler lh, IFactionLookup factionLookup)
        {
            return GetTooltip(lh, factionLookup, modifier.Type, modifier.AmountToAdd, modifier.ApplicationType, modifier.Filters);
        }
        
        public static List<string> GetModifierTraces(this IAdventureState state, IBacteriaOwner owner, ILocalizationHandler localizationHandler, IFactionLookup factionLookup)
        {
            // The resolver finds the owner by id and type in the adventure state, then the
            // bacteria with the matching id. A missing owner or bacteria yields null, which the
            // trace shows as an unknown source.
            return GetModifierTraces(owner, localizationHandler, factionLookup, (ownerId, ownerType, bacteriaId) =>
            {
                var o = state.GetBacteriaOwner(ownerId, ownerType);
                return o?.Bacterias.FirstOrDefault(x => x.Id == bacteriaId);
            });
        }

        public static List<string> GetModifierTraces(this IBattleState state, IBacteriaOwner owner, ILocalizationHandler localizationHandler, IFactionLookup factionLookup)
        {
            // Same resolver shape, reading owners from the battle state.
            return GetModifierTraces(owner, localizationHandler, factionLookup, (ownerId, ownerType, bacteriaId) =>
            {
                var o = state.GetBacteriaOwner(ownerId, ownerType);
                return o.Bacterias.FirstOrDefault(x => x.Id == bacteriaId);
            });
        }
        
        private static List<string> GetModifierTraces(IBacteriaOwner owner, ILocalizationHandler localizationHandler, IFactionLookup factionLookup, System.Func<int, System.Type, int, BacteriaReference> getBacteriaOwnerFunc)
        {
            List<string> modifierTraces = new List<string>();

            // A null or empty modifier collection gives an empty list. ToList makes a new list, so
            // the in-place sort below does not reorder the owner's own collection.
            if (owner.BacteriaModifiers != null && owner.BacteriaModifiers.Count > 0)
            {
                modifierTraces = GetModifierTracesFromModifiers(owner.BacteriaModifiers.ToList(), localizationHandler, factionLookup, getBacteriaOwnerFunc);
            }

            return modifierTraces;
        }
        
        
        /// <summary>
        /// Sorts the given list in place, so a caller passing its own list sees it reordered. The
        /// result holds one string per modifier, in sorted order.
        /// </summary>
        public static List<string> GetModifierTracesFromModifiers(List<BacteriaModifier> modifiers, ILocalizationHandler localizationHandler, IFactionLookup factionLookup, System.Func<int, System.Type, int, BacteriaReference> getBacteriaOwnerFunc)
        {
            var modifierTraces = new List<string>();

            // Orders by modifier type ascending, then by amount descending, so within one type +5
            // comes before +2 and +2 before -1.
            modifiers.Sort((a, b) =>
            {
                var typeComp = a.Type.CompareTo(b.Type);
                if (typeComp != 0)
                {
                    return typeComp;
                }
                return b.AmountToAdd.CompareTo(a.AmountToAdd);
            });
            
            for (int i = 0; i < modifiers.Count; i++)
            {
                var bacteriaModifier = modifiers[i];
                var tooltip = GetTooltip(localizationHandler, factionLookup, bacteriaModifier.Type, bacteriaModifier.AmountToAdd, bacteriaModifier.ApplicationType, bacteriaModifier.Filters);

                var bacteria = getBacteriaOwnerFunc(bacteriaModifier.BacteriaReferenceOwnerId,
                    bacteriaModifier.BacteriaReferenceOwnerType, bacteriaModifier.BacteriaReferenceId);

                // An unresolved source shows the localized unknown-source text in the negative
                // color.
                var bacteriaName = bacteria == null ? "Units/Tooltip/ModifierTraceUnknown".Localize(localizationHandler).ColorNegative() : bacteria.GetLocalizationNameKey().Localize(localizationHandler);

                // The anonymous object supplies the Modifier and Source values that the trace text
                // is formatted with.
                var propagationString = new { Modifier = tooltip.Text, Source = bacteriaName };

                var localizationKey = "Units/Tooltip/ModifierTrace";
                // EssenceBurst is checked second, so a skill bacteria whose name contains it gets
                // the first-round key. An unresolved source keeps the plain trace key.
                if (bacteria != null)
                {
                    if (bacteria.IsFromSkill())
                    {
                        localizationKey = "Units/Tooltip/ModifierTraceSkill";
                    }
                    if (bacteria.IsOnlyFirstRound())
                    {
                        localizationKey = "Units/Tooltip/ModifierTraceSkillOnlyFirstRound";
                    }
                }
                modifierTraces.Add(localizationKey.Localize(localizationHandler, propagationString));
                
            }

            return modifierTraces;
        }

        
        /// <summary>
        /// True only for the nine listed types. GetTooltip also treats any modifier with Percentage
        /// application as percentage based.
        /// </summary>
        public static bool IsPercentageBased(this BacteriaModifierType modifierType)
        {
            switch (modifierType)
            {
                case BacteriaModifierType.TroopMeleeAttackResistance:
                case BacteriaModifierType.TroopRangedAttackResistance:
                case BacteriaModifierType.TroopSpellDamageResistance:
                case BacteriaModifierType.CommanderSpellDamagePower:
                case BacteriaModifierType.CommanderPillageBonus:
                case BacteriaModifierType.CommanderXPMultiplier:
                case BacteriaModifierType.CommanderDiplomacyBonus:
                case BacteriaModifierType.CommanderTutorPercent:
                case BacteriaModifierType.TroopDamageMultiplier:
					return true;
            }
            return false;
        }
        
        
        public static string GetLocalizedFilters(this IEnumerable<BacteriaPropagationFilter> propagationFilter, ILocalizationHandler lh, IFactionLookup factionLookup, BacteriaModifierType modifierType)
        {
            // Derives the key suffix from the modifier type's name prefix: Troop gives Troops,
            // Commander gives Commanders, and anything else gives Unknown. Only the OnlyWithStatus
            // branch uses it.
            System.Func<string> getKeyForModifierType = () =>
            {
                if (modifierType.ToString().StartsWith("Troop"))
                {
                    return "Troops";
                }
                else if (modifierType.ToString().StartsWith("Commander"))
                {
                    return "Commanders";
                }
                return "Unknown";
            };

            string bacteriaOwnerIdKey = getKeyForModifierType();
            
            string str = string.Empty;
            // Filters are joined in their given order with a comma and a space, with none after
            // the last. For OnlyFriendly followed by OnlyWithStatus on TroopMeleeAttackResistance,
            // the second part uses the key Modifiers/Filter/OnlyWithStatus/Troops.
            var propagationFilters = propagationFilter.ToArray();
            for (int i = 0; i < propagationFilters.Length; i++)
            {
                var filter = propagationFilters[i];
                switch (filter.FilterType)
                {
                    case BacteriaPropagationFilterType.OnlyTroopOfType:
                        // The troop name is taken in its plural form by passing a count of 2.
                        string unitCnp = factionLookup.GetUnit(filter.Troop).NameKey;
                        str += lh.GetPluralTextGeneric(unitCnp, 2);
                        break;
                    case BacteriaPropagationFilterType.OnlyWithStatus: 
                        string local = $"Common/BacteriaOwnerStatus/{filter.Status}".Localize(lh);
                        str += lh.GetText($"Modifiers/Filter/{filter.FilterType}/{bacteriaOwnerIdKey}", local);
                        break;
                    case BacteriaPropagationFilterType.OnlyFriendly:
                    // OnlyFriendly and every filter type not listed above use a key built from the
                    // filter type alone, with no arguments.
                    default:
                        str += lh.GetText($"Modifiers/Filter/{filter.FilterType}");
                        break;
                }

                if (i < propagationFilters.Length - 1)
                {
                    str += ", ";
                }
            }

            return str;
        }
        
        public static TooltipDescription GetTooltip(ILocalizationHandler lh, IFactionLookup factionLookup, BacteriaModifierType modifierType, int amountToAdd, BacteriaModifierApplicationType applicationType, IEnumerable<BacteriaPropagationFilter> filters)
        {
            // Example: an amount of 15 with a percentage-based type formats as +15%, and -3 with a
            // flat type formats as -3.
            bool modIsPercentageBased = applicationType == BacteriaModifierApplicationType.Percentage || modifierType.IsPercentageBased();
            var localizationVariable = amountToAdd.GetFormattedNumber(modIsPercentageBased);
            string title = lh.GetText(GetModifierLocalizedNameKey(modifierType));
            // Trailing carriage returns and newlines are trimmed from the localized text here, and
            // again after the filter format wraps it.
            string description = lh.GetText(GetModifierLocalizedDescriptionKey(modifierType), localizationVariable).TrimEnd('\r','\n');
            // A null or empty filter list leaves the description unwrapped.
            if (filters != null && filters.Any())
            {
                description = lh.GetText("Modifiers/Filter/DescriptionFormat", description, GetLocalizedFilters(filters, lh, factionLookup, modifierType));
            }
            return new TooltipDescription(title, description.TrimEnd('\r','\n'));
        }
        
        private static string GetModifierLocalizedDescriptionKey(BacteriaModifierType type)
        {
            return GetModifierLocalizedNameKey(type) + "/Description";
        }

        private static string GetModifierLocalizedNameKey(BacteriaModifierType type)
        {
            // Every occurrence of Troop is removed from the type name. TroopMeleeAttackResistance
            // gives Modifiers/MeleeAttackResistance, while CommanderXPMultiplier keeps its full
            // name.
            return "Modifiers/" + type.ToString().Replace("Troop", string.Empty);
        }

        /// <summary>
        /// A modifier amount as shown in tooltips: signed ("+3", "-2"), with a percent sign when
        /// the modifier is percentage based.
        /// </summary>
        public static string GetFormattedNumber(this int number, bool isPercentage)
        {
            // Zero is not positive, so it prints as 0 with no sign; negative numbers carry their
            // own minus.
            string formatted = number > 0 ? "+" + number : number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return isPercentage ? formatted + "%" : formatted;
        }
    }
}

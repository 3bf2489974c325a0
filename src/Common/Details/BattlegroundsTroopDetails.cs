/*
 * Draws a troop's stat tooltip in the wide frame, comparing most stats' original values with their
 * current modified values through TooltipDescription.FormatStatisticCompareValues. Draw runs top
 * to bottom through the header icon and name, size and combat stats, optional range and
 * resistance, essence tags, permanent trait effects, the troop ability and current statuses. Trait
 * effects are found by keeping the permanent entries of Bacterias whose type name starts with
 * "trait", then turning each into text through BacteriaLookup, the same lookup used for ability
 * effects. Stats and Bacterias must be set before Draw; BacteriaLookup is needed whenever a trait
 * or a Song or Bacteria ability is present.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;

using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;

using System;
using System.Collections.Generic;
using System.Linq;




namespace SongsOfConquest.Common.Details
{
    public struct BattlegroundsTroopDetails : IDetails
    {
        public DescriptionDetails Description;
        public ITroopStats Stats;
        public TroopReference Reference;
        /// <summary>
        /// -1 means no override: Draw then shows the current max troop size on both sides of the
        /// comparison.
        /// </summary>
        public int BacteriaAlteredMaxTroopSize;
        public IBacteriaLookup BacteriaLookup;
        public BacteriaReference[] Bacterias;
        public ITroopAbilityDefinition AbilityDefinition;
        
        public DetailsFrame Frame => DetailsFrame.WideFrame;
        public bool IsSecondary { get => IsSecondaryPart; set => IsSecondaryPart = value; }
        private bool IsSecondaryPart;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddFrameTopHex(Description.Icon);
            drawer.AddHeaderDivider(loc.GetPluralTextGeneric(Description.NameKey, Description.Amount), string.Empty, Color.clear);

            // The troop size line appears only for a positive size.
            if (Stats.Size > 0)
            {
                drawer.AddTextWithBackground("Common/Troop size".Localize(loc), Stats.Size.ToString());
            }
            int currentMaxTroopSize = Stats.MaxTroopSize.GetValue();

            // Example: a current max of 20 with the field at -1 compares 20 with 20; with the
            // field at 25 it compares 20 with 25.
            int alteredMaxTroopSize = BacteriaAlteredMaxTroopSize == -1 ? currentMaxTroopSize : BacteriaAlteredMaxTroopSize;
            drawer.AddTextWithBackground("Units/Tooltip/MaxTroopSize".Localize(loc), TooltipDescription.FormatStatisticCompareValues(currentMaxTroopSize, alteredMaxTroopSize));
            string damageValue = TooltipDescription.FormatStatisticCompareValues(Stats.Damage.OriginalValue, Stats.Damage.GetValue());
            int damageMultiplierValue = Stats.DamageMultiplier.GetValue();
            // A non-zero multiplier is appended under the damage value on a new line; the sign is
            // taken first and Mathf.Abs stops it doubling, e.g. -15 becomes "-15%" colored
            // negative and 10 becomes "+10%" colored positive.
            if (damageMultiplierValue != 0)
            {
                bool bonusPositive = damageMultiplierValue > 0;
                damageMultiplierValue = Mathf.Abs(damageMultiplierValue);
                string damageAdditiveValue = bonusPositive ? $"+{damageMultiplierValue}%".ColorPositive() : $"-{damageMultiplierValue}%".ColorNegative();
                damageValue = damageValue + "\n" + damageAdditiveValue;
            }
            drawer.AddTextWithBackground("Units/Tooltip/Damage".Localize(loc), damageValue);
            drawer.AddTextWithBackground("Units/Tooltip/Health".Localize(loc), TooltipDescription.FormatStatisticCompareValues(Stats.MaxHealth.OriginalValue, Stats.MaxHealth.GetValue()));
            // Melee and ranged offense lines each appear only when the current value is above
            // zero.
            if (Stats.MeleeAttack.Offense.GetValue() > 0)
            {
                drawer.AddTextWithBackground("Units/Tooltip/MeleeOffense".Localize(loc), TooltipDescription.FormatStatisticCompareValues(Stats.MeleeAttack.Offense.OriginalValue, Stats.MeleeAttack.Offense.GetValue()));
            }
            if (Stats.RangedAttack.Offense.GetValue() > 0)
            {
                drawer.AddTextWithBackground("Units/Tooltip/RangedOffense".Localize(loc), TooltipDescription.FormatStatisticCompareValues(Stats.RangedAttack.Offense.OriginalValue, Stats.RangedAttack.Offense.GetValue()));
            }
            drawer.AddTextWithBackground("Units/Tooltip/Defense".Localize(loc), TooltipDescription.FormatStatisticCompareValues(Stats.Defense.OriginalValue, Stats.Defense.GetValue()));
            drawer.AddTextWithBackground("Units/Tooltip/Movement".Localize(loc), TooltipDescription.FormatStatisticCompareValues(Stats.Movement.OriginalValue, Stats.Movement.GetValue()));
            drawer.AddTextWithBackground("Units/Tooltip/Initiative".Localize(loc), TooltipDescription.FormatStatisticCompareValues(Stats.Initiative.OriginalValue, Stats.Initiative.GetValue()));
            // The range section needs an original max range above zero. If the original min is
            // above 1, the whole range is compared; otherwise only the max ends are, e.g. an
            // original range of 1 to 6 shows 6 against the current max. Deadly range is shown with
            // either form.
            if (Stats.RangedAttack.Range.OriginalValue.max > 0)
            {
                if (Stats.RangedAttack.Range.OriginalValue.min > 1)
                {
                    drawer.AddTextWithBackground("Units/Tooltip/Range".Localize(loc), TooltipDescription.FormatStatisticCompareValues(Stats.RangedAttack.Range.OriginalValue, Stats.RangedAttack.Range.GetValue()));
                }
                else
                {
                    drawer.AddTextWithBackground("Units/Tooltip/Range".Localize(loc), TooltipDescription.FormatStatisticCompareValues(Stats.RangedAttack.Range.OriginalValue.max, Stats.RangedAttack.Range.GetValue().max));
                }
                
                drawer.AddTextWithBackground("Units/Tooltip/DeadlyRange".Localize(loc), TooltipDescription.FormatStatisticCompareValues(Stats.RangedAttack.DeadlyRange.OriginalValue, Stats.RangedAttack.DeadlyRange.GetValue()));
            }

            // The resistance line, with its trailing space and divider, appears only when the
            // current resistance is above zero.
            if (Stats.SpellDamageResistancePercent.GetValue() > 0)
            {
                drawer.AddTextWithBackground("Units/Tooltip/SpellDamageResistance".Localize(loc), Stats.SpellDamageResistancePercent.ToString());
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
                drawer.AddImageDivider();
                
            }
           drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);

            DrawEssenceTypes(drawer, loc, Stats);

            // Traits are the permanent entries whose type is in the prefix-matched set; if there
            // are none, the divider and trait block are skipped.
            List<BacteriaReference> traits = new List<BacteriaReference>();
            if (Bacterias.Length > 0)
            {
                // The matching type set is built once per Draw, not once per entry.
                var traitTypes = GetEnumContaining("trait");
                foreach (BacteriaReference bacteria in Bacterias)
                {
                    
                    if (bacteria.Duration.Type == BacteriaDurationType.Permanent
                        && traitTypes.Contains(bacteria.BacteriaType))
                    {
                        traits.Add(bacteria);
                        
                    }
                    
                }
            }
            if (traits.Count > 0)
            {
                drawer.AddImageDivider();
                foreach (BacteriaReference bacteria in traits)
                {
                    var details = BacteriaLookup.GetDetails(bacteria.BacteriaType, 
                        bacteria.Duration.Type, 
                        bacteria.Duration.Duration, 
                        default);
                    drawer.AddTextWithHeader(LocalizationStringExtensions.Localize(bacteria.GetLocalizationNameKey(), loc), 
                        DetailUtilities.GetBacteriaDescription(details, loc));
                  
                }
            }

            if (AbilityDefinition != null)
            {
                drawer.AddImageDivider();
                // Song and Bacteria abilities are described by their effect definitions, one per
                // line; every other category uses the text of its DescriptionKey.
                switch (AbilityDefinition.Category)
                {
                    case TroopAbilityCategory.Song:
                    case TroopAbilityCategory.Bacteria:
                    {
                        string abilityName = loc.GetText(loc.GetText(AbilityDefinition.NameKey).ColorOrange());
                        string description = string.Empty;
                        foreach (SerializableBacteriaDef bacteria in AbilityDefinition.Bacterias)
                        {
                            IDetails details = BacteriaLookup.GetDetails(bacteria.BacteriaType,
                                bacteria.DurationType,
                                bacteria.DurationLength,
                                default);
                            
                            // Every description gets a trailing newline, and the Trim below
                            // removes the last one along with any spaces at either end.
                            description += DetailUtilities.GetBacteriaDescription(details, loc) + "\n";
                        }
                        drawer.AddTextWithHeader(abilityName,
                            description.Trim(' ', '\n'));
                        break;
                    }
                    default:
                        drawer.AddTextWithHeader(loc.GetText(loc.GetText(AbilityDefinition.NameKey)).ColorOrange(), loc.GetText(AbilityDefinition.DescriptionKey));
                        break;
                }
            }

            // Each status is shown through the key Common/BacteriaOwnerStatus/<status>, and all of
            // them are joined under one Status header.
            if (Stats.Statuses.Count > 0)
            {
                drawer.AddImageDivider();
                drawer.AddTextWithHeader("Units/Tooltip/Status".Localize(loc), TooltipDescription
                    .FormatArrayValues(Stats.Statuses.Select(x => 
                        $"Common/BacteriaOwnerStatus/{x}".Localize(loc)
                    ).ToArray()));
            }
        }

        /// <summary>
        /// Draws the essences list as a tooltip header.
        /// </summary>
        /// <param name="drawer"></param>
        /// <param name="loc"></param>
        public void DrawEssenceTypes(IDetailsDrawer drawer, ILocalizationHandler loc, ITroopStats troopStats)
        {
	        // When a count is above 1, the key gains the suffix Multiple and is localized with the
	        // count, e.g. two of type X use Units/Types/XMultiple with 2. Each entry starts with a
	        // rich-text tag named after the lower-cased type name, and nothing is drawn for an
	        // empty list.
	        List<(EssenceType, int)> essence = troopStats.Essences.GetAllEssences();
	        if (essence.Count > 0)
	        {
		        drawer.AddImageDivider();
		        drawer.AddTextWithHeader("Units/Tooltip/Tags".Localize(loc), TooltipDescription.FormatArrayValues(
			        essence.Select(x =>
			        {
				        string key = $"Units/Types/{x.Item1.ToString()}";
				        int count = x.Item2;
				        string styleName = x.Item1.ToString().ToLower();
				        if (count > 1)
				        {
					        return $"<{styleName}>" + (key + "Multiple").Localize(loc, count);
				        }
				        else
				        {
					        return $"<{styleName}>" + key.Localize(loc);
				        }
			        }).ToArray()));
	        }
        }
        
        

        /// <summary>
        /// Matches members whose name starts with the given text, ignoring case, not ones that
        /// merely contain it; it reflects over every BacteriaTypes member on each call.
        /// </summary>
        private IEnumerable<BacteriaTypes> GetEnumContaining(string partOfEnum)
        {
            return Enum.GetValues(typeof(BacteriaTypes)).Cast<BacteriaTypes>().Where(x => Enum.GetName(typeof(BacteriaTypes), x).StartsWith(partOfEnum, StringComparison.OrdinalIgnoreCase));
        }
    
    }
}

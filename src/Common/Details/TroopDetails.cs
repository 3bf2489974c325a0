/*
 * Renders a troop's stat tooltip: icon and header, then rows for size, damage, health, offense,
 * defense, movement, initiative and range, followed by essence tags and statuses. Most rows pair
 * OriginalValue with GetValue() so that FormatStatisticCompareValues can show the base and current
 * value together. Rows for stats a troop lacks, such as ranged offense, are skipped by value
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using HorizontalAlignment = SongsOfConquest.Common.Details.HorizontalAlignment;
using VerticalAlignment = SongsOfConquest.Common.Details.VerticalAlignment;

namespace SongsOfConquest.Common.Details {
    public struct TroopDetails : IDetails {
        public DetailsFrame Frame => DetailsFrame.FrameTopHex;
        private bool _isSecondary;
        public bool IsSecondary { get => _isSecondary; set => _isSecondary = value; }

        public DescriptionDetails Description;
        public Gamestate.ITroopStats Stats;
        public TroopReference Reference;
        /// <summary>
        /// Max troop size after bacteria effects. A value of -1 means no override, and the stat's
        /// own value is used instead.
        /// </summary>
        public int BacteriaAlteredMaxTroopSize;
        
        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc) {
            drawer.AddFrameTopHex(Description.Icon);

            // The name is pluralized by Description.Amount, and the description is shown in
            // italics.
            drawer.AddHeaderDivider(loc.GetPluralTextGeneric(Description.NameKey, Description.Amount),
                loc.GetText(Description.DescriptionKey).Italic());

            if (Stats.Size > 0) {
                drawer.AddTextWithBackground("Common/Troop size".Localize(loc), Stats.Size.ToString());
            }

            int size = Stats.MaxTroopSize.GetValue();
            // For example, size 20 with an override of 25 compares 20 against 25. With -1, both
            // sides are 20.
            int armySize = BacteriaAlteredMaxTroopSize == -1 ? size : BacteriaAlteredMaxTroopSize;
            drawer.AddTextWithBackground("Units/Tooltip/MaxTroopSize".Localize(loc),
                TooltipDescription.FormatStatisticCompareValues(size, armySize));

            string damageWithMultiplier = TooltipDescription.FormatStatisticCompareValues(Stats.Damage.OriginalValue, Stats.Damage.GetValue());
            int damageMultipler = Stats.DamageMultiplier.GetValue();
            // A non-zero percentage multiplier adds a second signed, colored line under damage.
            // For example, -15 becomes "-15%" in the negative color and 10 becomes "+10%" in the
            // positive color, while 0 adds nothing.
            if (damageMultipler != 0) {
                bool isBonus = damageMultipler > 0;
                damageMultipler = Mathf.Abs(damageMultipler);
                string bonusLabel = isBonus ? $"+{damageMultipler}%".ColorPositive() : $"-{damageMultipler}%".ColorNegative();
                damageWithMultiplier = $"{damageWithMultiplier}\n{bonusLabel}";
            }
            drawer.AddTextWithBackground("Units/Tooltip/Damage".Localize(loc), damageWithMultiplier);

            drawer.AddTextWithBackground("Units/Tooltip/Health".Localize(loc),
                TooltipDescription.FormatStatisticCompareValues(Stats.MaxHealth.OriginalValue, Stats.MaxHealth.GetValue()));
            // Offense rows appear only when the current value is above 0, so a troop with no melee
            // or no ranged attack omits that row.
            if (Stats.MeleeAttack.Offense.GetValue() > 0) {
                drawer.AddTextWithBackground("Units/Tooltip/MeleeOffense".Localize(loc),
                    TooltipDescription.FormatStatisticCompareValues(Stats.MeleeAttack.Offense.OriginalValue, Stats.MeleeAttack.Offense.GetValue()));
            }

            if (Stats.RangedAttack.Offense.GetValue() > 0) {
                drawer.AddTextWithBackground("Units/Tooltip/RangedOffense".Localize(loc),
                    TooltipDescription.FormatStatisticCompareValues(Stats.RangedAttack.Offense.OriginalValue, Stats.RangedAttack.Offense.GetValue()));
            }

            drawer.AddTextWithBackground("Units/Tooltip/Defense".Localize(loc),
                TooltipDescription.FormatStatisticCompareValues(Stats.Defense.OriginalValue, Stats.Defense.GetValue()));

            drawer.AddTextWithBackground("Units/Tooltip/Movement".Localize(loc),
                TooltipDescription.FormatStatisticCompareValues(Stats.Movement.OriginalValue, Stats.Movement.GetValue()));
            drawer.AddTextWithBackground("Units/Tooltip/Initiative".Localize(loc),
                TooltipDescription.FormatStatisticCompareValues(Stats.Initiative.OriginalValue, Stats.Initiative.GetValue()));

            // Range rows need an original maximum above 0. When the original minimum is above 1,
            // the whole range is compared. Otherwise only the maxima are compared, so an original
            // range from 1 to 6 shows as 6 against the current maximum.
            if (Stats.RangedAttack.Range.OriginalValue.max > 0) {
                if (Stats.RangedAttack.Range.OriginalValue.min > 1) {
                    drawer.AddTextWithBackground("Units/Tooltip/Range".Localize(loc),
                        TooltipDescription.FormatStatisticCompareValues(Stats.RangedAttack.Range.OriginalValue, Stats.RangedAttack.Range.GetValue()));
                } else {
                    drawer.AddTextWithBackground("Units/Tooltip/Range".Localize(loc),
                        TooltipDescription.FormatStatisticCompareValues(Stats.RangedAttack.Range.OriginalValue.max, Stats.RangedAttack.Range.GetValue().max));
                }

                // Deadly range is shown only alongside the ranged rows.
                drawer.AddTextWithBackground("Units/Tooltip/DeadlyRange".Localize(loc),
                    TooltipDescription.FormatStatisticCompareValues(Stats.RangedAttack.DeadlyRange.OriginalValue, Stats.RangedAttack.DeadlyRange.GetValue()));
            }
            
            if(Stats.SpellDamageResistancePercent.GetValue() > 0) {
                drawer.AddTextWithBackground("Units/Tooltip/SpellDamageResistance".Localize(loc), Stats.SpellDamageResistancePercent.ToString());
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);
                drawer.AddImageDivider();
            }

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);

            DrawEssenceTypes(drawer, loc, Stats);

            // Each status is localized through its key under Common/BacteriaOwnerStatus, and all
            // of them are joined by FormatArrayValues.
            if (Stats.Statuses.Count > 0) {
                drawer.AddImageDivider();
                drawer.AddTextWithHeader("Units/Tooltip/Status".Localize(loc),
                    TooltipDescription.FormatArrayValues(Stats.Statuses
                        .Select(x => $"Common/BacteriaOwnerStatus/{x}"
                            .Localize(loc)).ToArray()));
            }
        }
        
        /// <summary>
        /// Adds an essence tag row when the troop has any essences. Each tag is prefixed with its
        /// lowercased essence name in angle brackets. An amount above 1 switches to the key with
        /// Multiple appended and passes the amount. So essence E with amount 3 uses
        /// Units/Types/EMultiple with 3, while amount 1 uses Units/Types/E.
        /// </summary>
        public void DrawEssenceTypes(IDetailsDrawer drawer, ILocalizationHandler loc, Gamestate.ITroopStats troopStats) {
            List<(Gamestate.EssenceType, int)> allEssences = troopStats.Essences.GetAllEssences();
            if (allEssences.Count > 0) {
                drawer.AddImageDivider();
                drawer.AddTextWithHeader("Units/Tooltip/Tags".Localize(loc),
                    TooltipDescription.FormatArrayValues(allEssences.Select(x => {
                        string key = "Units/Types/" + x.Item1;
                        int amount = x.Item2;
                        string lowerValue = x.Item1.ToString().ToLower();
                        return amount > 1 ? $"<{lowerValue}>" + (key + "Multiple").Localize(loc, amount) : $"<{lowerValue}>" + key.Localize(loc);
                    }).ToArray()));
            }
        }
    }
}

/*
 * Holds one battle troop's state and lookups, as filled in by ClientBattleTroopFacade.GetDetails,
 * and renders them into a tooltip through an IDetailsDrawer. Draw calls the section methods in a
 * fixed order: top icon, name header, stats, Bacterias with restrictions and abilities, then
 * modifier traces. The drawer receives rows in that display order. Most stat rows compare a stat's
 * OriginalValue with its current GetValue(). Optional rows appear only when a stat departs from
 * its default: nonzero resistance, attacks other than one, or a ranged range. Every field is read
 * at draw time, so all must be set before Draw is called.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using UnityEngine;


namespace SongsOfConquest.Common.Battle.Facade
{
    public class BattleTroopDetails : IDetails
    {
        /// <summary>
        /// Defaults to white and tints the name header; the troop facade also falls back to white
        /// when the troop has no matching team.
        /// </summary>
        public Color                             TeamColor = Color.white;
        
        /// <summary>
        /// Source of every row in DrawStats, so it must be non-null before Draw or DrawStats runs.
        /// </summary>
        public IBattleTroopState                 TroopState;

        /// <summary>
        /// Supplies the name key and amount for the header and draws the essence types at the end
        /// of the stats.
        /// </summary>
        public TroopDetails                      TroopDetails;
        public IList<BacteriaReference>          Bacterias;
        public IList<BattleTroopRestriction>     Restrictions;
        /// <summary>
        /// May be null; the troop facade fills it only when the extensive-Bacteria debug setting is
        /// on. It is passed with Id to DetailUtilities.
        /// </summary>
        public List<string>                      ModifierTraces;
        public int                               Id;
        public int                               CurrentHealth;
        public Sprite                            Icon;
        public bool                              IsFakeCommander;

        public ITroopAbilityDefinition AbilityDefinition;
        public bool                    UseSidePanels;
        public bool                    TroopAbilityIsActivated;

        public BacteriaCasterInformation CasterInformation;
        public IBacteriaLookup            BacteriaLookup;

        public DetailsFrame Frame => DetailsFrame.Circle;
        public bool         IsSecondary { get; set; }

        public void SetUseSidePanels(bool useSidePanels)
        {
            UseSidePanels = useSidePanels;
        }


        /// <summary>
        /// Order matters because each call appends rows to the same drawer.
        /// </summary>
        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawTopIcon(drawer);
            DrawName(drawer, loc);
            DrawStats(drawer, loc);
            DrawTraitsAndAbilities(drawer, loc);
            DrawModifierTraces(drawer, loc);
        }

        public void DrawModifierTraces(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
           DetailUtilities.DrawModifierTraces(drawer, loc, ModifierTraces, Id);
        }

        public void DrawTopIcon(IDetailsDrawer drawer)
        {
            drawer.AddFrameTopHex(Icon);
        }

        public void DrawTraitsAndAbilities(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // Forwards the Bacteria, restriction, lookup, caster and ability fields unchanged, so
            // the shared helper decides layout, including whether side panels are used.
            TroopDetailsExtensions.DrawBacteriasAndRestrictionsAndAbilities(drawer, loc, Bacterias, Restrictions, BacteriaLookup, CasterInformation, AbilityDefinition, TroopAbilityIsActivated, UseSidePanels);
        }

        public void DrawStats(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // Damage compares the base value with DamageWithBlessedStatus rather than with
            // Damage.GetValue(), so the shown current damage includes that status.
            string damage = TooltipDescription.FormatStatisticCompareValues(TroopState.Stats.Damage.OriginalValue, TroopState.Stats.DamageWithBlessedStatus);

            // A nonzero multiplier adds a second, signed line. With -25 the sign is kept aside,
            // the absolute value 25 gives "-25%" in the negative color; with 10 the line is
            // "+10%". At zero no line is added.
            int damageMultiplier = TroopState.Stats.DamageMultiplier.GetValue();
            if (damageMultiplier != 0)
            {
                bool isPositive = damageMultiplier > 0;
                damageMultiplier = Mathf.Abs(damageMultiplier); // to not have -- in text

                string multiplierText = isPositive
                    ? StringColorExtensions.ColorPositive($"+{damageMultiplier}%")
                    : StringColorExtensions.ColorNegative($"-{damageMultiplier}%");

                damage += $"\n{multiplierText}";
            }

            drawer.AddTextWithBackground("Units/Tooltip/Damage".Localize(loc), damage);

            // Current health is coloured green and set against the current maximum health, not the
            // original.
            drawer.AddTextWithBackground(
                "Units/Tooltip/Health".Localize(loc), TooltipDescription.FormatStatisticSlashValues(CurrentHealth.ToString().Green(), TroopState.Stats.MaxHealth.GetValue()));

            // The melee and ranged checks are independent, so a troop reporting both gets both
            // offense rows.
            if (TroopState.GetIsMelee())
            {
                drawer.AddTextWithBackground(
                    "Units/Tooltip/MeleeOffense".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopState.Stats.MeleeAttack.Offense.OriginalValue, TroopState.Stats.MeleeAttack.Offense.GetValue()));
            }

            if (TroopState.GetIsRanged())
            {
                drawer.AddTextWithBackground(
                    "Units/Tooltip/RangedOffense".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopState.Stats.RangedAttack.Offense.OriginalValue, TroopState.Stats.RangedAttack.Offense.GetValue()));
            }

            drawer.AddTextWithBackground(
                "Units/Tooltip/Defense".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopState.Stats.Defense.OriginalValue, TroopState.Stats.Defense.GetValue()));
            drawer.AddTextWithBackground(
                "Units/Tooltip/Movement".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopState.Stats.Movement.OriginalValue, TroopState.Stats.Movement.GetValue()));
            drawer.AddTextWithBackground(
                "Units/Tooltip/Initiative".Localize(loc), TooltipDescription.FormatStatisticCompareValues(TroopState.Stats.Initiative.OriginalValue, TroopState.Stats.Initiative.GetValue()));

            // Hidden only when both values equal 1. For example, original 1 and current 2 shows
            // the row; original 1 and current 1 does not.
            if (TroopState.Stats.Attacks.GetValue() != 1 || TroopState.Stats.Attacks.OriginalValue != 1)
            {
                drawer.AddTextWithBackground(
                    "Units/Tooltip/Attacks".Localize(loc),
                    TooltipDescription.FormatStatisticCompareValues(TroopState.Stats.Attacks.OriginalValue, TroopState.Stats.Attacks.GetValue()));
            }

            // Gated on the original maximum range, so a troop with no base ranged reach shows no
            // range rows even if modified.
            if (TroopState.Stats.RangedAttack.Range.OriginalValue.max > 0)
            {
                // The whole min–max range is shown only when the current minimum is above 1 and
                // below the maximum. Range 3–6 shows both ends; range 1–6 falls to the else branch
                // and shows only the maximum, 6.
                if (TroopState.Stats.RangedAttack.Range.GetValue().min > 1 && TroopState.Stats.RangedAttack.Range.GetValue().min < TroopState.Stats.RangedAttack.Range.GetValue().max)
                {
                    drawer.AddTextWithBackground(
                        "Units/Tooltip/Range".Localize(loc),
                        TooltipDescription.FormatStatisticCompareValues(TroopState.Stats.RangedAttack.Range.OriginalValue, TroopState.Stats.RangedAttack.Range.GetValue())
                    );
                }
                else
                {
                    drawer.AddTextWithBackground(
                        "Units/Tooltip/Range".Localize(loc),
                        TooltipDescription.FormatStatisticCompareValues(TroopState.Stats.RangedAttack.Range.OriginalValue.max, TroopState.Stats.RangedAttack.Range.GetValue().max)
                    );
                }

                // Deadly range is drawn only inside the ranged section.
                drawer.AddTextWithBackground(
                    "Units/Tooltip/DeadlyRange".Localize(loc),
                    TooltipDescription.FormatStatisticCompareValues(TroopState.Stats.RangedAttack.DeadlyRange.OriginalValue, TroopState.Stats.RangedAttack.DeadlyRange.GetValue())
                );
            }
            
            // Negative values already carry their minus sign and get the negative colour; positive
            // values get no plus sign. For example, -20 shows "-20%" and 15 shows "15%".
            if (TroopState.Stats.MeleeAttack.ResistancePercent.GetValue() != 0)
            {
                string resistMelee = TroopState.Stats.MeleeAttack.ResistancePercent.GetValue() < 0
                    ? $"{TroopState.Stats.MeleeAttack.ResistancePercent.GetValue()}%".ColorNegative()
                    : $"{TroopState.Stats.MeleeAttack.ResistancePercent.GetValue()}%".ColorPositive();
                drawer.AddTextWithBackground("Units/Resistance/MeleeAttack".Localize(loc), resistMelee);
            }
            if (TroopState.Stats.RangedAttack.ResistancePercent.GetValue() != 0)
            {
                string resistRanged = TroopState.Stats.RangedAttack.ResistancePercent.GetValue() < 0
                    ? $"{TroopState.Stats.RangedAttack.ResistancePercent.GetValue()}%".ColorNegative()
                    : $"{TroopState.Stats.RangedAttack.ResistancePercent.GetValue()}%".ColorPositive();
                drawer.AddTextWithBackground("Units/Resistance/RangedAttack".Localize(loc), resistRanged);
            }
            if (TroopState.Stats.SpellDamageResistancePercent.GetValue() != 0)
            {
                string resistSpell = TroopState.Stats.SpellDamageResistancePercent.GetValue() < 0
                    ? $"{TroopState.Stats.SpellDamageResistancePercent.GetValue()}%".ColorNegative()
                    : $"{TroopState.Stats.SpellDamageResistancePercent.GetValue()}%".ColorPositive();
                drawer.AddTextWithBackground("Units/Tooltip/SpellDamageResistance".Localize(loc), resistSpell);
            }

            TroopDetails.DrawEssenceTypes(drawer, loc, TroopState.Stats);
        }

        public void DrawName(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // Description.Amount picks the plural form of the name.
            string name = loc.GetPluralTextGeneric(TroopDetails.Description.NameKey, TroopDetails.Description.Amount);
            drawer.AddHeaderDivider(name, string.Empty, TeamColor, Client.UI.FontType.Secondary2, Client.UI.FontType.Primary1, HorizontalAlignment.Center, VerticalAlignment.Center);
        }
    }
}

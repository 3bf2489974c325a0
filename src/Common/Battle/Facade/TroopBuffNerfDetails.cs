/*
 * Draws a nested details panel listing a troop's buffs and nerfs from its bacteria references.
 * References that share a localization name key but have different ids are grouped and drawn as
 * one entry titled with the name and an "xN" count, with each modifier and custom effect amount
 * multiplied by N and coloured by sign. All other references are drawn one by one with the
 * lookup's own description text. Bacterias and BacteriaLookup must be set before Draw is called.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Bacterias;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.Facade
{
    public class TroopBuffNerfDetails : IDetails
    {
        public IList<BacteriaReference> Bacterias;
        /// <summary>
        /// Supplies both the modifier data for grouped entries and the descriptions for single
        /// entries.
        /// </summary>
        public IBacteriaLookup BacteriaLookup;


        #region IDetails implementation

        public DetailsFrame Frame { get { return DetailsFrame.NestedWithHeader; } }

        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            DrawBuffsAndNerfs(drawer, loc);
        }

        #endregion

        #region Drawing methods

        private void DrawBuffsAndNerfs(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // An empty list draws nothing.
            if (this.Bacterias.Count > 0)
            {

                var sameNamedBacterias = new List<List<BacteriaReference>>();
                // Working pool of references not yet matched; entries are removed as they are
                // handled so each same-named reference joins at most one group.
                var nonIdenticalBacterias = new List<BacteriaReference>(this.Bacterias);

                foreach (var first in Bacterias)
                {
                    var group = new List<BacteriaReference>();
                    // Walks backwards so RemoveAt does not shift the indexes still to be visited.
                    for (int i = nonIdenticalBacterias.Count - 1; i >= 0; i--)
                    {
                        var second = nonIdenticalBacterias[i];

                        // Example with A (id 1), B (id 2), C (id 3) sharing one name key: on A's
                        // pass C then B are added and removed, then A is removed by its own id,
                        // giving group [A, C, B]; the later passes for B and C find an empty pool.
                        if (first.Id != second.Id)
                        {
                            if (first.GetLocalizationNameKey() == second.GetLocalizationNameKey())
                            {
                                if (!group.Contains(first))
                                {
                                    group.Add(first);
                                }

                                if (!group.Contains(second))
                                {
                                    group.Add(second);
                                    nonIdenticalBacterias.RemoveAt(i);
                                }
                            }
                        }
                        else
                        {
                            // References with the same id as first, including first itself, leave
                            // the pool without joining this group.
                            nonIdenticalBacterias.RemoveAt(i);
                        }
                    }

                    // First is added only together with a peer, so a kept group always holds at
                    // least two references.
                    if (group.Count > 1)
                    {
                        sameNamedBacterias.Add(group);
                    }
                }

                var alreadyAddedBacteria = new List<BacteriaReference>();

                foreach (var group in sameNamedBacterias)
                {
                    if(group.Count > 1)
                    {
                        var amountToAdd = group.Count;
                        var first = group[0];
                        // The title uses the first member's localized name plus the group size,
                        // e.g. three references give "Name x3".
                        var nameString = first.GetLocalizationNameKey().Localize(loc) + " x" + amountToAdd;
                        string descString = string.Empty;

                        // Only the first member's type and caster information are looked up, and
                        // its amounts are scaled by the group size as if every member were
                        // identical.
                        var info = BacteriaLookup.GetInformation(first.BacteriaType, first.CasterInformation);
                        foreach (var d in info.ModifierData)
                        {
                            // Example: a percentage modifier adding 10 in a group of 3 gives 30,
                            // shown as "+30%".
                            var val = d.AmountToAdd * amountToAdd;
                            bool isTroopDamage = d.Type == BacteriaModifierType.TroopDamage;
                            bool isPercent = d.ApplicationType == BacteriaModifierApplicationType.Percentage;
                            var prefixString = SetAmountColor(val, isPercent, isTroopDamage);
                            // Each localized description template gets the coloured amount as its
                            // argument, and every line ends with a newline.
                            descString += loc.GetText(GetModifierLocalizedDescriptionKey(d.Type), prefixString) + "\n";
                        }

                        // A zero custom effect value adds no line; otherwise the scaled amount is
                        // shown without a percent sign.
                        if (info.CustomEffectData.CustomEffectValue != 0)
                        {
                            var val = info.CustomEffectData.CustomEffectValue * amountToAdd;
                            bool isDamage = info.CustomEffectData.CustomEffect == GenericBacteriaCustomEffect.Damage;
                            var prefixString = SetAmountColor(val, false, isDamage);

                            descString += loc.GetText(GetCustomEffectLocalisedNameKey(info.CustomEffectData.CustomEffect), prefixString) + "\n";
                        }
                        drawer.AddTextWithHeader(nameString, descString);                    }

                    // Members are recorded so the per-reference pass below skips them.
                    foreach (var bacteriaName in group)
                    {
                        alreadyAddedBacteria.Add(bacteriaName);
                    }
                }

                // References that joined no group are drawn individually.
                foreach (var bacteria in Bacterias)
                {
                    if (!alreadyAddedBacteria.Contains(bacteria))
                    {
                        var details = BacteriaLookup.GetDetails(bacteria.BacteriaType, bacteria.Duration.Type, bacteria.Duration.Duration, bacteria.CasterInformation);
                        drawer.AddTextWithHeader(bacteria.GetLocalizationNameKey().Localize(loc), details.GetBacteriaDescription(loc, false, true));
                    }
                }
            }
        }

        /// <summary>
        /// Zero gives an empty string. Damage amounts are coloured negative whatever their sign,
        /// without "+" or "%". Otherwise positive values get "+" and the positive colour and others
        /// the negative colour, with "%" appended when percentage-based, e.g. 5 gives "+5%" and -2
        /// gives "-2%".
        /// </summary>
        private string SetAmountColor(int value, bool percentageBased, bool isDamage = false)
        {
            if (value == 0)
            {
                return "";
            }
            
            if (isDamage)
            {
                return value.ToString().ColorNegative();
            }

            return value <= 0 ? 
                (value.ToString() + (percentageBased ? "%" : "")).ColorNegative() : ("+" + value.ToString() + (percentageBased ? "%" : "")).ColorPositive();
        }

        /// <summary>
        /// Example: TroopDamage becomes "Modifiers/Damage/Description".
        /// </summary>
        private string GetModifierLocalizedDescriptionKey(BacteriaModifierType type)
        {
            return GetModifierLocalizedNameKey(type) + "/Description";
        }

        /// <summary>
        /// Removes every occurrence of "Troop" from the enum name, not only a leading one.
        /// </summary>
        private string GetModifierLocalizedNameKey(BacteriaModifierType type)
        {
            return "Modifiers/" + type.ToString().Replace("Troop", string.Empty);
        }

        /// <summary>
        /// Unlike modifier keys, the enum name is used unchanged.
        /// </summary>
        private string GetCustomEffectLocalisedNameKey(GenericBacteriaCustomEffect type)
        {
            return "Modifiers/" + type.ToString() + "/Description";
        }

        #endregion
    }
}

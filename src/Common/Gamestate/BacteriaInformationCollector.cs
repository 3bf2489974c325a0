/*
 * Collects max troop size modifiers from bacteria and turns them into a troop's effective maximum.
 * Modifiers without filters accumulate in one generic mapping. Filtered ones go to the specific
 * mapping whose filter set and evaluation match, and a new mapping is created when none does.
 * Applying adds a modifier's flat value or percentage to that mapping, and removing subtracts the
 * same amount. GetCalculatedTroopSize adds the generic totals and those of each specific mapping
 * whose filters accept the unit and troop, then applies them to the unit's base max troop size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public class BacteriaInformationCollector : IBacteriaInformationCollector
    {
        /// <summary>
        /// Holds one filter set, its evaluation rule and the flat and percent modifiers summed for
        /// modifiers sharing those filters.
        /// </summary>
        [Serializable]
        public class Mapping
        {
            [SerializeField] private int _maxTroopSize = 0;

            public BacteriaPropagationFilterEvaluation FilterEvaluation;
            public List<BacteriaPropagationFilter> Filters;
            public IMinMaxModifiableStats<int> MaxTroopSize { get; }

            public Mapping()
            {
                // The stats read and write the serialized _maxTroopSize field through these
                // lambdas.
                MaxTroopSize = new ModifiableStatsInt(
                    () => _maxTroopSize, 
                    (x) => _maxTroopSize = x,
                    null,null,null,null );
            }
            

            /// <summary>
            /// Compares as sets: counts must match and each stored filter must equal some filter of
            /// the modifier, so order does not matter; the evaluation must match too.
            /// </summary>
            public bool HasSameFilters(IBacteriaModifier modifier)
            {
                if (modifier.HasFilters)
                {
                    if (Filters == null || Filters.Count == 0)
                    {
                        return false;
                    }
                }

                
                
                if (modifier.FilterEvaluation != FilterEvaluation)
                {
                    return false;
                }

                if (Filters.Count != modifier.Filters.Count())
                {
                    return false;
                }

                for (int i = 0; i < Filters.Count; i++)
                {
                    var filter = Filters[i];
                    if (modifier.Filters.FirstOrDefault(x => x.IsEqual(filter)) == null)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Checks filters in list order. With AND the first failing filter returns false, and
            /// with OR the first passing one returns true. Otherwise the loop ends and the last
            /// filter's result decides, and no filters means true. Example: OR over OnlyEnemies
            /// then a matching OnlyTroopOfType gives false, then true, so true is returned.
            /// </summary>
            public bool IsWithinFilter(IUnitDefinition unitDefinition,
                TroopReference troopReference)
            {
                bool applyBacteria = true;
                if (Filters != null && Filters.Count > 0)
                {
                    foreach (var filter in Filters)
                    {
                        switch (filter.FilterType)
                        {
                            case BacteriaPropagationFilterType.OnlyFriendly:
                                applyBacteria = true;
                                //ignore since this logic assumes this is only true for friendlies
                                break;
                            case BacteriaPropagationFilterType.OnlyEnemies:
                                Debug.LogWarning("Skipping for enemies in this case. Intended to be used for checking max troop sizes in purchase menus.");
                                // Enemy-only filters never match in this check.
                                applyBacteria = false;
                                break;
                            case BacteriaPropagationFilterType.OnlyTroopOfType:
                                applyBacteria = troopReference == filter.Troop;
                                break;
                            case BacteriaPropagationFilterType.OnlyWithStatus:
                                // Matches when the unit definition's statuses include the filter's
                                // status.
                                applyBacteria = unitDefinition.Stats.Statuses.Contains(filter.Status);
                                break;
                            default:
                                throw new InvalidOperationException(
                                    $"Cannot handle filter type {filter.FilterType}! A developer must code for it to work!");

                        }

                        switch (FilterEvaluation)
                        {
                            case BacteriaPropagationFilterEvaluation.AND:
                                if (!applyBacteria)
                                {
                                    return false;
                                }

                                break;
                            case BacteriaPropagationFilterEvaluation.OR:
                                if (applyBacteria)
                                {
                                    return true;
                                }

                                break;
                        }
                    }
                }

                //since we've found nothing previously, now return the answer
                return applyBacteria;
            }

            /// <summary>
            /// Delegates to the max troop size stats, the only modifiable stat a mapping holds.
            /// </summary>
            public void PurgeModifiableStats()
            {
                MaxTroopSize.PurgeModifiableStats();
            }
        }
        
        public Mapping GenericMapping = new Mapping();
        public List<Mapping> SpecificMappings = new List<Mapping>();

        /// <summary>
        /// Purges modifiers in every mapping but keeps the mappings themselves in the list.
        /// </summary>
        public void PurgeBacteriaModifiers()
        {
            GenericMapping.PurgeModifiableStats();
            foreach (var specificMapping in SpecificMappings)
            {
                specificMapping.PurgeModifiableStats();
            }
        }

        /// <summary>
        /// Returns false and changes nothing for any modifier type other than max troop size.
        /// </summary>
        public bool CollectApplyInformation(IBacteriaModifier modifier)
        {
            if (modifier.Type == BacteriaModifierType.TroopMaxTroopSize)
            {
                var mapping = GetMappingToAlter(modifier);
                switch (modifier.ApplicationType)
                {
                    case BacteriaModifierApplicationType.Value:
                        mapping.MaxTroopSize.ValueModifier += modifier.AmountToAdd;
                        break;
                    case BacteriaModifierApplicationType.Percentage:
                        //convert a whole value of the percent to decimal, ex. 10 --> 0.1 = 10%
                        mapping.MaxTroopSize.PercentModifier += (modifier.AmountToAdd * .01f);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors CollectApplyInformation with negated amounts, so applying then removing one
        /// modifier sums back to the previous totals; the same filters lead it to the same mapping.
        /// </summary>
        public bool CollectRemoveInformation(IBacteriaModifier modifier)
        {
            if (modifier.Type == BacteriaModifierType.TroopMaxTroopSize)
            {
                var mapping = GetMappingToAlter(modifier);
                switch (modifier.ApplicationType)
                {
                    case BacteriaModifierApplicationType.Value:
                        mapping.MaxTroopSize.ValueModifier += ((modifier.AmountToAdd * (-1)));
                        break;
                    case BacteriaModifierApplicationType.Percentage:
                        //convert a whole value of the percent to decimal, ex. 10 --> 0.1 = 10%
                        mapping.MaxTroopSize.PercentModifier += ((modifier.AmountToAdd * -1f) *.01f);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                return true;
            }
            return false;
        }

        public int GetCalculatedTroopSize(IUnitDefinition unitDefinition, TroopReference reference)
        {
            var baseTroopSize = unitDefinition.Stats.MaxTroopSize.GetValue();
            // The generic mapping always counts, whatever the unit.
            int valueToAdd = GenericMapping.MaxTroopSize.ValueModifier;
            float percentToAdd = GenericMapping.MaxTroopSize.PercentModifier;

            foreach (var specificMapping in SpecificMappings)
            {
                if (specificMapping.IsWithinFilter(unitDefinition, reference))
                {
                    valueToAdd += specificMapping.MaxTroopSize.ValueModifier;
                    percentToAdd += specificMapping.MaxTroopSize.PercentModifier;
                }
            }

            // Flat modifiers are added before the percentage is applied, and the result is rounded
            // down. Example: base 10, +2 flat and 10 percent gives floor(12 * 1.1) = 13.
            return Mathf.FloorToInt((baseTroopSize + valueToAdd) * (1 + percentToAdd));
        }

        /// <summary>
        /// Unfiltered modifiers share the generic mapping; otherwise the first specific mapping
        /// with the same filters is reused.
        /// </summary>
        private Mapping GetMappingToAlter(IBacteriaModifier modifier)
        {
            if (!modifier.HasFilters)
            {
                return GenericMapping;
            }

            for (int i = 0; i < SpecificMappings.Count; i++)
            {
                if (SpecificMappings[i].HasSameFilters(modifier))
                {
                    return SpecificMappings[i];
                }
            }
            
            // With no match, a new mapping gets a copy of the modifier's filters and its
            // evaluation and is appended, so later removal finds it again.
            var map = new Mapping();
            map.Filters = new List<BacteriaPropagationFilter>(modifier.Filters);
            map.FilterEvaluation = modifier.FilterEvaluation;
            SpecificMappings.Add(map);
            
            return map;
        }

        /// <summary>
        /// Matches the type test used by both collect methods.
        /// </summary>
        public bool CanCollectInformation(IBacteriaModifier modifier)
        {
            return modifier.Type == BacteriaModifierType.TroopMaxTroopSize;
        }
    }
}

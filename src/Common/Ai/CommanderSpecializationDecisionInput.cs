/*
 * Works out which of a commander's bacteria references count as specializations for a troop type,
 * keyed by commander id and troop reference. Create walks the commander's bacterias and sends each
 * down one of two paths. Essence and movement range types are checked against the troop
 * definition's stats, and every other type is checked against the filters on its modifier data
 * from the bacteria lookup. Passing TroopReference.Empty makes both checks pass, which is how the
 * one-argument overload gets all troop-related specializations. HasSpecializationInMagic is a
 * separate direct scan that needs no troop.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Unit;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class CommanderSpecializationDecisionInput :
        AbstractDecisionInputCache<(int commanderId, TroopReference troopRef), CommanderSpecializationDecisionInput.Data>
    {
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        [Inject]
        private IBacteriaLookup _bacteriaLookup;
        [Inject]
        private ITroopLookup _troopLookup;

        public CommanderSpecializationDecisionInput(
            List<IInvalidationPolicy<(int commanderId, TroopReference troopRef)>> keyPolicies,
            List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        { }

        protected override Data Create((int commanderId, TroopReference troopRef) key)
        {
            ICommanderState commander = _adventureFacade.Commanders.Get(key.commanderId);
            
            return new Data(CreateTroopSpecializations(commander, key.troopRef));
        }

        /// <summary>
        /// Gets commander specializations.
        /// </summary>
        /// <returns> Collection of commander specializations in relation to troops. </returns>
        public IEnumerable<BacteriaReference> GetTroopSpecializations(ICommanderState commander) => GetTroopSpecializations(commander, TroopReference.Empty);

        /// <summary>
        /// Gets commander specializations for a specific troop type.
        /// </summary>
        /// <param name="commander">The commander. </param>
        /// <param name="troop">The specific troop type.</param>
        /// <returns> Collection of commander specializations in relation the specific troop type. </returns>
        public IEnumerable<BacteriaReference> GetTroopSpecializations(ICommanderState commander, TroopReference troop)
        {
            // A null commander yields an empty sequence without calling Get, so no key is built
            // for it.
            if (commander == null)
            {
                return Enumerable.Empty<BacteriaReference>();
            }
            // Get returns the Data that Create builds for this commander id and troop pair.
            return Get((commander.Id, troop)).Specializations;
        }

        /// <summary>
        /// Creates specialization relevant for troops coming from AI-Bacteria data and some hardcoded checks for bacteriatypes.
        /// </summary>
        /// <param name="commander">The commander</param>
        /// <param name="troop">specific troop type.</param>
        private IEnumerable<BacteriaReference> CreateTroopSpecializations(ICommanderState commander, TroopReference troop)
        {
            // A new list is built on every call and becomes the Data's sequence.
            List<BacteriaReference> relevantSpecializations = new List<BacteriaReference>();

            foreach (BacteriaReference troopSpecializationReference in commander.Bacterias)
            {
                BacteriaTypes bacteriaType = troopSpecializationReference.BacteriaType;
                // These six types are judged by fixed stat rules and skip the bacteria lookup
                // entirely.
                if (bacteriaType
                    is BacteriaTypes.ESSENCE_ARCANA_TYPE
                    or BacteriaTypes.ESSENCE_CHAOS_TYPE
                    or BacteriaTypes.ESSENCE_CREATION_TYPE
                    or BacteriaTypes.ESSENCE_DESTRUCTION_TYPE
                    or BacteriaTypes.ESSENCE_ORDER_TYPE
                    or BacteriaTypes.MOVEMENT_RANGE_TYPE)
                {
                    if (IsRelevantTroopBacteriaType(troopSpecializationReference.BacteriaType, troop))
                    {
                        relevantSpecializations.Add(troopSpecializationReference);
                    }
                }
                else
                {
                    // Every other type is relevant when any of its modifier entries carries a
                    // filter matching the troop.
                    BacteriaInformation information = _bacteriaLookup.GetInformation(troopSpecializationReference.BacteriaType);
                    foreach (BacteriaModifierData data in information.ModifierData)
                    {
                        // Entries without filters never make a type relevant, even for an empty
                        // troop. The reference is added once per matching entry, so it can appear
                        // more than once in the list.
                        if (data.HasFilters && data.Filters.Any(filter => IsRelevantTroopFilter(filter, troop)))
                        {
                            relevantSpecializations.Add(troopSpecializationReference);
                        }
                    }

                }
            }
            return relevantSpecializations;
        }

        /// <summary>
        /// Returns true at the first bacteria whose type is magical damage or one of four essence
        /// types; order essence is not in this set. A commander with no bacterias gives false.
        /// </summary>
        public bool HasSpecializationInMagic(ICommanderState commander)
        {
            foreach (BacteriaReference troopSpecializationReference in commander.Bacterias)
            {
                BacteriaTypes bacteriaType = troopSpecializationReference.BacteriaType;
                if (bacteriaType is BacteriaTypes.MAGICAL_DMG_TYPE
                    or BacteriaTypes.ESSENCE_ARCANA_TYPE
                    or BacteriaTypes.ESSENCE_CHAOS_TYPE
                    or BacteriaTypes.ESSENCE_CREATION_TYPE
                    or BacteriaTypes.ESSENCE_DESTRUCTION_TYPE)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if specific bacteriatype is relevant for a troop.
        /// </summary>
        /// <param name="bacteriaType">The bacteriatype</param>
        /// <param name="troop">The specific troop.</param>
        /// <returns> True if bacteriatype is relevant for troop. </returns>
        private bool IsRelevantTroopBacteriaType(BacteriaTypes bacteriaType, TroopReference troop)
        {
            // An empty troop matches every stat-based type, which is what the one-argument
            // overload relies on.
            if (troop.Equals(TroopReference.Empty))
            {
                return true;
            }

            IUnitDefinition definition = _troopLookup.GetDefinition(troop);

            switch (bacteriaType)
            {
                // An essence type counts when the troop's unmodified essence of that kind is above
                // zero.
                case BacteriaTypes.ESSENCE_ARCANA_TYPE:
                    return definition.Stats.Essences.Arcana.OriginalValue > 0;
                case BacteriaTypes.ESSENCE_CHAOS_TYPE:
                    return definition.Stats.Essences.Chaos.OriginalValue > 0;
                case BacteriaTypes.ESSENCE_CREATION_TYPE:
                    return definition.Stats.Essences.Creation.OriginalValue > 0;
                case BacteriaTypes.ESSENCE_DESTRUCTION_TYPE:
                    return definition.Stats.Essences.Destruction.OriginalValue > 0;
                case BacteriaTypes.ESSENCE_ORDER_TYPE:
                    return definition.Stats.Essences.Order.OriginalValue > 0;
                case BacteriaTypes.MOVEMENT_RANGE_TYPE:
                    int movement = definition.Stats.Movement.OriginalValue;
                    // Movement range counts only at the extremes: a base movement of 2 gives true,
                    // 6 gives true, and 3 or 4 give false.
                    return movement >= 5 || movement <= 2;
                default:
                    // Any other type reaching this switch is not relevant.
                    return false;
            }
        }

        /// <summary>
        /// Checks if a filter is relevant for troop.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="troop">The specific troop.</param>
        private bool IsRelevantTroopFilter(BacteriaPropagationFilter filter, TroopReference troop)
        {
            // As with the stat check, an empty troop makes every filter relevant, so any filtered
            // modifier entry qualifies.
            if (troop.Equals(TroopReference.Empty))
            {
                return true;
            }

            BacteriaPropagationFilterType filterType = filter.FilterType;
            switch (filterType)
            {
                case BacteriaPropagationFilterType.OnlyTroopOfType:
                    // A type filter matches when the filter's troop equals the requested troop.
                    return filter.Troop.Equals(troop);
                case BacteriaPropagationFilterType.OnlyWithStatus:
                    IUnitDefinition definition = _troopLookup.GetDefinition(troop);
                    // A status filter matches when the troop definition lists the filter's status;
                    // if no status matches, the result is false.
                    foreach (BacteriaOwnerStatus status in definition.Stats.Statuses)
                    {
                        if (status == filter.Status)
                        {
                            return true;
                        }
                    }
                    return false;
                default:
                    // Other filter types never match.
                    return false;
            }
        }

        public class Data
        {
            /// <summary>
            /// This field is publicly writable and holds the list built by
            /// CreateTroopSpecializations.
            /// </summary>
            public IEnumerable<BacteriaReference> Specializations;
            public Data(IEnumerable<BacteriaReference> specializations)
            {
                Specializations = specializations;
            }
        }
    }
}

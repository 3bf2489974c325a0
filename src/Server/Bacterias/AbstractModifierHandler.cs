/*
 * Provides the shared machinery that modifier handlers use to spread bacteria modifiers through
 * the nodes of an IBacteriaSystem. Subclasses decide how a modifier is applied and removed, and
 * they supply team and troop lookups. The base class turns those lookups into filter checks that
 * decide whether a target owner is affected. Apply and remove walk recursively down inherited
 * relations from a start node, test each owner against the origin's owner, and record each
 * successful change in the change set passed in. Two search helpers find nodes by owner type,
 * either across the whole system or through directed relations.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Bacterias {
    public abstract class AbstractModifierHandler : IModifierHandler {
        /// <summary>
        /// Set only by the constructor, which rejects null, so the search helpers read AllNodes
        /// from it without checking.
        /// </summary>
        protected IBacteriaSystem _bacteriaSystem;

        public abstract BacteriaPropagation Propagation { get; }

        protected IBacteriaSystem BacteriaSystem => _bacteriaSystem;

        public AbstractModifierHandler(IBacteriaSystem bacteriaSystem) {
            if (bacteriaSystem == null) {
                throw new ArgumentNullException(nameof(bacteriaSystem));
            }
            _bacteriaSystem = bacteriaSystem;
        }
        public abstract void ApplyModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet);

        public abstract void RemoveModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet);

        /// <summary>
        /// IsInTheSameTeam treats a result of -1 as having no team, so an owner that gets -1 never
        /// counts as friendly.
        /// </summary>
        protected abstract int GetTeamIdForOwner(IBacteriaOwner owner);

        /// <summary>
        /// Two owners are teammates only when both team ids are known and equal. For example, ids 2
        /// and 2 give true, while 2 and -1 give false, so an OnlyEnemies filter, which negates
        /// this, matches an owner that has no team.
        /// </summary>
        private bool IsInTheSameTeam(IBacteriaOwner originOwner, IBacteriaOwner other) {
            int myTeamId = GetTeamIdForOwner(originOwner);
            int otherTeamId = GetTeamIdForOwner(other);
            if (myTeamId == -1 || otherTeamId == -1) {
                return false;
            }
            return myTeamId == otherTeamId;
        }

        /// <summary>
        /// Call this for instant calls that don't require a node (like battle)
        /// </summary>
        public bool IsWithinFilter(IBacteriaOwner originOwner, IBacteriaOwner other, IBacteriaModifier modifier) {
            // Passes on the modifier's own filters and evaluation mode, so node-based spreading
            // and instant checks use the same rules.
            return IsWithinFilter(originOwner, other, modifier.Filters, modifier.FilterEvaluation);
        }

        /// <summary>
        /// Call this for instant calls that don't require a node (like battle)
        /// </summary>
        private bool IsWithinFilter(IBacteriaOwner originOwner, IBacteriaOwner other, IReadOnlyList<BacteriaPropagationFilter> filters, BacteriaPropagationFilterEvaluation evaluation) {
            // AND Filters => true
            // OR Filters => false
            bool match = true;
            // Each filter overwrites match with its own result. Under AND the first false returns
            // at once, and under OR the first true returns at once, so later filters are never
            // evaluated. With no filters the loop never runs and true is returned. Under OR with
            // no match, the last filter's false is returned. Example: OR with OnlyFriendly false,
            // then OnlyWithStatus true gives false after the first filter, and the method returns
            // true at the second.
            for (int i = 0; i < filters.Count; ++i) {
                BacteriaPropagationFilter filter = filters[i];
                switch (filter.FilterType) {
                    case BacteriaPropagationFilterType.OnlyFriendly:
                        match = IsInTheSameTeam(originOwner, other);
                        break;
                    case BacteriaPropagationFilterType.OnlyEnemies:
                        match = !IsInTheSameTeam(originOwner, other);
                        break;
                    case BacteriaPropagationFilterType.OnlyTroopOfType:
                        // The troop test is left to the subclass and checks the target owner, not
                        // the origin.
                        match = GetIsTroopOfType(other, filter.Troop);
                        break;
                    case BacteriaPropagationFilterType.OnlyWithStatus:
                        // Checks the target's statuses, not the origin's.
                        match = other.Statuses.Contains(filter.Status);
                        break;
                    default:
                        // An unknown filter type throws instead of matching, so a new filter type
                        // fails here until a case is written for it, both in this overload and in
                        // the static one.
                        throw new InvalidOperationException($"Cannot handle filter type {filter.FilterType}! A developer must code for it to work!");
                }

                // An evaluation value other than AND or OR never returns early, so the result is
                // whatever the last filter produced.
                switch (evaluation) {
                    case BacteriaPropagationFilterEvaluation.AND:
                        if (match == false) {
                            return false;
                        }
                        break;
                    case BacteriaPropagationFilterEvaluation.OR:
                        if (match) {
                            return true;
                        }
                        break;
                }
            }
            // No filters or no match
            return match;
        }

        /// <summary>
        /// The subclass decides whether the owner's troop matches the filter's troop reference.
        /// </summary>
        protected abstract bool GetIsTroopOfType(IBacteriaOwner owner, TroopReference troop);

        /// <summary>
        /// Static version of the filter check for callers that have no handler instance: the team
        /// and troop tests come in as delegates. When hasFilters is false the result is true,
        /// whatever the filters or evaluation. Team membership is whatever isInSameTeamFunc
        /// returns, with no -1 rule applied here.
        /// </summary>
        public static bool IsWithinFilter(IBacteriaOwner originOwner, IBacteriaOwner other, bool hasFilters, IEnumerable<BacteriaPropagationFilter> filters, BacteriaPropagationFilterEvaluation evaluation, Func<IBacteriaOwner, IBacteriaOwner, bool> isInSameTeamFunc, Func<IBacteriaOwner, TroopReference, bool> isTroopOfTypeFunc) {
            // AND Filters => true
            // OR Filters => false
            bool match = true;
            if (hasFilters) {
                foreach (BacteriaPropagationFilter filter in filters) {
                    switch (filter.FilterType) {
                        case BacteriaPropagationFilterType.OnlyFriendly:
                            match = isInSameTeamFunc(originOwner, other);
                            break;
                        case BacteriaPropagationFilterType.OnlyEnemies:
                            match = !isInSameTeamFunc(originOwner, other);
                            break;
                        case BacteriaPropagationFilterType.OnlyTroopOfType:
                            match = isTroopOfTypeFunc(other, filter.Troop);
                            break;
                        case BacteriaPropagationFilterType.OnlyWithStatus:
                            match = other.Statuses.Contains(filter.Status);
                            break;
                        default:
                            throw new InvalidOperationException($"Cannot handle filter type {filter.FilterType}! A developer must code for it to work!");
                    }

                    switch (evaluation) {
                        case BacteriaPropagationFilterEvaluation.AND:
                            if (match == false) {
                                return false;
                            }
                            break;
                        case BacteriaPropagationFilterEvaluation.OR:
                            if (match) {
                                return true;
                            }
                            break;
                    }
                }
            }
            // No filters or no match!
            return match;
        }

        /// <summary>
        /// Scans every node in the system in order and collects those whose owner's runtime type is
        /// typeToFind or derives from or implements it. Each call returns a new list, which is
        /// empty when nothing matches.
        /// </summary>
        public List<IBacteriaSystemNode> FindAllNodesOfType(Type typeToFind) {
            List<IBacteriaSystemNode> search = new List<IBacteriaSystemNode>();
            for (int i = 0; i < _bacteriaSystem.AllNodes.Count; ++i) {
                IBacteriaSystemNode node = _bacteriaSystem.AllNodes[i];
                if (typeToFind.IsAssignableFrom(node.Owner.GetType())) {
                    search.Add(node);
                }
            }
            return search;
        }

        /// <summary>
        /// Searches depth first for a node whose owner is of typeToFind. The origin itself is
        /// checked first, then its direct directed relations, and only then the relations of those
        /// relations, recursively. Returns null when no node is found.
        /// </summary>
        public IBacteriaSystemNode FindNodeInDirectedRelations(IBacteriaSystemNode origin, Type typeToFind) {
            if (typeToFind.IsInstanceOfType(origin.Owner)) {
                return origin;
            }
            IBacteriaSystemNode nodeApplyTo = null;
            for (int i = 0; i < origin.DirectedRelations.Count; ++i) {
                IBacteriaSystemNode searchNode = origin.DirectedRelations[i];
                if (typeToFind.IsAssignableFrom(searchNode.Owner.GetType())) {
                    nodeApplyTo = searchNode;
                    break;
                }
            }
            // If unable to find the type through first degree search, go deeper
            if (nodeApplyTo == null) {
                for (int i = 0; i < origin.DirectedRelations.Count; ++i) {
                    // Each recursive call repeats the same order from that relation, so the whole
                    // subtree of the first relation is searched before the second relation's
                    // subtree.
                    nodeApplyTo = FindNodeInDirectedRelations(origin.DirectedRelations[i], typeToFind);
                    if (nodeApplyTo != null) {
                        break;
                    }
                }
            }
            return nodeApplyTo;
        }

        /// <summary>
        /// Recursive function to spread a bacteria modifier down the chain of inherited relations
        /// </summary>
        /// <param name="start">Current node which also contains the owner</param>
        /// <param name="modifier">The modifier that is spread down the inheritance</param>
        protected void ApplyInheritance(IBacteriaSystemNode origin, IBacteriaSystemNode start, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet) {
            // A node without an owner is neither filtered nor changed, but its inherited relations
            // are still visited.
            if (start.Owner != null) {
                bool canApply = true;
                // An owner that fails the filter still gets the modifier if it is an information
                // collector that accepts this modifier; otherwise canApply becomes false.
                if (!IsWithinFilter(origin.Owner, start.Owner, modifier)) {
                    // We can still collect information on enemies!
                    canApply = start.Owner is IBacteriaInformationCollector infoCollector && infoCollector.CanCollectInformation(modifier);
                }
                // Apply is called only when canApply is true, and its result decides whether a
                // change is recorded, so the change set lists only owners that the modifier
                // reports as changed.
                if (canApply && modifier.Apply(start.Owner)) {
                    changeSet.AddModifierChange(BacteriaModifierChangeType.Apply, start.Owner, modifier);
                }
            }

            // Children are visited whether or not this owner was changed, so a parent that was
            // filtered out does not stop the modifier from reaching its inherited relations.
            for (int i = 0; i < start.InheritedRelations.Count; ++i) {
                ApplyInheritance(origin, start.InheritedRelations[i], modifier, changeSet);
            }
        }

        /// <summary>
        /// Recursive function to spread the removal of a bacteria modifier down the chain of inherited relations
        /// </summary>
        /// <param name="start">Current node which also contains the owner</param>
        /// <param name="modifier">The modifier that is removed from the inheritance</param>
        protected void RemoveInheritance(IBacteriaSystemNode origin, IBacteriaSystemNode start, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet) {
            if (start.Owner != null) {
                bool canRemove = true;
                if (!IsWithinFilter(origin.Owner, start.Owner, modifier)) {
                    // We can still collect information on enemies!
                    canRemove = start.Owner is IBacteriaInformationCollector infoCollector && infoCollector.CanCollectInformation(modifier);
                }
                // Only removals that the modifier reports as done are recorded, with the Remove
                // change type.
                if (canRemove && modifier.Remove(start.Owner)) {
                    changeSet.AddModifierChange(BacteriaModifierChangeType.Remove, start.Owner, modifier);
                }
            }

            for (int i = 0; i < start.InheritedRelations.Count; ++i) {
                RemoveInheritance(origin, start.InheritedRelations[i], modifier, changeSet);
            }
        }


    }

}

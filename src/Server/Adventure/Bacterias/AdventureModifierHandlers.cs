/*
 * Adventure-side modifier handlers, one per propagation kind. Each accepts only modifiers whose
 * Propagation equals its own and throws on null arguments or a mismatch. A handler picks a target
 * node and passes it to the base ApplyInheritance or RemoveInheritance. Inheritance uses the
 * origin itself; Commander, Team and Global look up a commander, team or adventure-state node
 * through the origin's directed relations; and AllTroops instead visits every troop node in the
 * graph. The shared abstract base answers team and troop-type questions through the adventure
 * facade and builds debug text for error messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;

namespace SongsOfConquest.Server.Adventure.Bacterias
{
    /// <summary>
    /// Supplies the adventure-specific answers the base handler asks for, reading team ids and
    /// troop states through the facade given at construction.
    /// </summary>
    public abstract class AbstractAdventureModifierHandler : AbstractModifierHandler
    {
        private ICommonAdventureFacade _facade;

        public AbstractAdventureModifierHandler(IBacteriaSystem bacteriaSystem, ICommonAdventureFacade facade) : base(bacteriaSystem)
        {
            _facade = facade;
        }

        /// <summary>
        /// Team ownership is resolved by the facade's bacteria service, not by walking this
        /// handler's graph.
        /// </summary>
        override protected int GetTeamIdForOwner(IBacteriaOwner owner)
        {
            return _facade.Bacterias.GetTeamIdForOwner(owner);
        }

        /// <summary>
        /// Returns true only when the facade's troop with the owner's id is the very same object as
        /// the owner, and its faction index, unit index and upgrade type all match troopRef. For
        /// example, a commander whose id also belongs to a troop fails the ReferenceEquals check
        /// and gives false.
        /// </summary>
        override protected bool GetIsTroopOfType(IBacteriaOwner owner, TroopReference troopRef)
        {
            // A null result means no troop has this id, which gives false.
            var troopState = _facade.Troops.Get(owner.Id);

            if(troopState != null)
            {
                if(ReferenceEquals(owner, troopState))
                {
                    if (troopState.Reference.FactionIndex == troopRef.FactionIndex
                        && troopState.Reference.UnitIndex == troopRef.UnitIndex
                        && troopState.Reference.UpgradeType == troopRef.UpgradeType)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds text naming the owner's kind and key fields for exception messages. The switch
        /// takes the first matching case, so an object implementing several of these interfaces is
        /// described by the earliest one, and anything else falls back to its runtime type name.
        /// </summary>
        protected string GetPrintableDebugIndentification(IBacteriaOwner owner)
        {
            string returnValue = $"(Unknown owner of type:{owner.GetType().Name})";
            switch (owner)
            {
                case ITroopState troopState:
                    returnValue = $"(ITroopState w. id:{troopState.Id}. ParentId:{troopState.ParentId}. ParentType:{troopState.ParentType})";
                    break;
                case ICommanderState commanderState:
                    returnValue = $"(ICommanderState w. id:{commanderState.Id}. Position:{commanderState.Position}. Reference:{commanderState.Reference})";
                    break;
                case ITeamState teamState:
                    returnValue = $"(ITeamState w. id:{teamState.Id})";
                    break;
                case IResearchState researchState:
                    returnValue = $"(IResearchState w. id:{researchState.Id}. Owner:{researchState.OwnerId})";
                    break;
                case IMapEntityState mapEntity:
                    // BlueprintId is cast to the AdventureMapEntities enum only for printing; a
                    // value with no named member prints as its number.
                    returnValue = $"(IMapEntityState w. id:{mapEntity.Id}. Position:{mapEntity.Position}. Type:{(AdventureMapEntities)mapEntity.BlueprintId})";
                    break;
                case IArtifactState artifactState:
                    returnValue = $"(IArtifactState w. id:{artifactState.Id}. Type:{artifactState.Type}. OwnerId:{artifactState.OwnerId})";
                    break;
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Handles AllTroops modifiers by visiting every troop node in the graph instead of following
    /// relations from the origin.
    /// </summary>
    public class AllTroopsAdventureModifierHandler : AbstractAdventureModifierHandler
    {
         public override BacteriaPropagation Propagation => BacteriaPropagation.AllTroops;

        public AllTroopsAdventureModifierHandler(IBacteriaSystem system, ICommonAdventureFacade facade) : base(system, facade)
        {
        }

        public override void ApplyModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if(origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if(modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            // A modifier routed to the wrong handler throws here instead of being spread the wrong
            // way.
            if(modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }


            // The search covers the whole graph, so the origin's place in the graph does not limit
            // which troops are reached.
            var allTroopNodes = FindAllNodesOfType(typeof(ITroopState));

            for (int i = 0; i < allTroopNodes.Count; i++)
            {
                // Each node's Owner is the gamestate object the graph builder spawned the node
                // for.
                var ownerOfTroop = allTroopNodes[i].Owner;

                // A troop outside the modifier's filter, judged against the origin's owner, is
                // still visited when it is an information collector that accepts this modifier;
                // otherwise it is skipped.
                if(!IsWithinFilter(origin.Owner, ownerOfTroop, modifier))
                {
                    if(!(ownerOfTroop is IBacteriaInformationCollector informationCollector && informationCollector.CanCollectInformation(modifier)))
                    {
                        continue;
                    }
                }

                // A troop is recorded in the change set only when Apply reports a change, so
                // unchanged troops produce no entry.
                if(modifier.Apply(ownerOfTroop))
                {
                    changeSet.AddModifierChange(BacteriaModifierChangeType.Apply, ownerOfTroop, modifier);
                }
            }
        }

        /// <summary>
        /// Mirrors ApplyModifier: the same troops pass the same filter, and each successful Remove
        /// is recorded as a Remove change.
        /// </summary>
        public override void RemoveModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if(origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if(modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if(modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            var allTroopNodes = FindAllNodesOfType(typeof(ITroopState));

            for (int i = 0; i < allTroopNodes.Count; i++)
            {
                var ownerOfTroop = allTroopNodes[i].Owner;

                if(!IsWithinFilter(origin.Owner, ownerOfTroop, modifier))
                {
                    if(!(ownerOfTroop is IBacteriaInformationCollector informationCollector && informationCollector.CanCollectInformation(modifier)))
                    {
                        continue;
                    }
                }

                // Like Apply, Remove reports whether the troop changed, and only then is an entry
                // added.
                if (modifier.Remove(ownerOfTroop))
                {
                    changeSet.AddModifierChange(BacteriaModifierChangeType.Remove, ownerOfTroop, modifier);
                }
            }
        }
    }

    /// <summary>
    /// Handles Commander modifiers by passing the effect from the origin to the commander node
    /// reached through the origin's directed relations.
    /// </summary>
    public class CommanderAdventureModifierHandler : AbstractAdventureModifierHandler
    {
        public override BacteriaPropagation Propagation => BacteriaPropagation.Commander;

        public CommanderAdventureModifierHandler(IBacteriaSystem system, ICommonAdventureFacade facade) : base(system, facade)
        {
        }

        public override void ApplyModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if(origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if(modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if(modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            // In the graph built for adventure, troop and artifact nodes hold a directed relation
            // to their commander node.
            var connectedCommanderNode = FindNodeInDirectedRelations(origin, typeof(ICommanderState));

            // Unlike the Team handler, a missing commander is an error. The message names the
            // origin and the type of the bacteria whose id matches the modifier's
            // BacteriaReferenceId, or Unknown when none of the owner's bacterias has that id.
            if(connectedCommanderNode == null)
            {
                var bacteria = origin.Owner.Bacterias.FirstOrDefault((x) => x.Id == modifier.BacteriaReferenceId);
                var printBType = bacteria == null ? "Unknown" : bacteria.BacteriaType.ToString();
                throw new InvalidOperationException("Cannot apply modifier to commander. Commander was not found in relation to origin! origin: " + GetPrintableDebugIndentification(origin.Owner) + ". bacteria: " + printBType);
            }

            ApplyInheritance(origin, connectedCommanderNode, modifier, changeSet);
        }

        /// <summary>
        /// Uses the same lookup and error as ApplyModifier, then hands the commander node to
        /// RemoveInheritance.
        /// </summary>
        public override void RemoveModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if(origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if(modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if(modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            var connectedCommanderNode = FindNodeInDirectedRelations(origin, typeof(ICommanderState));

            if(connectedCommanderNode == null)
            {
                var bacteria = origin.Owner.Bacterias.FirstOrDefault((x) => x.Id == modifier.BacteriaReferenceId);
                var printBType = bacteria == null ? "Unknown" : bacteria.BacteriaType.ToString();
                throw new InvalidOperationException("Cannot remove modifier from commander. Commander was not found in relation to origin! origin: " + GetPrintableDebugIndentification(origin.Owner) + ". bacteria: " + printBType);
            }

            RemoveInheritance(origin, connectedCommanderNode, modifier, changeSet);
        }
    }

    /// <summary>
    /// Handles Global modifiers by routing the effect to a node whose owner is an IAdventureState,
    /// found through the origin's directed relations.
    /// </summary>
    public class GlobalAdventureModifierHandler : AbstractAdventureModifierHandler
    {
        public override BacteriaPropagation Propagation => BacteriaPropagation.Global;

        public GlobalAdventureModifierHandler(IBacteriaSystem system, ICommonAdventureFacade facade) : base(system, facade)
        {
        }

        public override void ApplyModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if(origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if(modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if(modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            // In the graph built for adventure, team nodes and unowned map entity nodes hold a
            // directed relation to the adventure node.
            var connectedBattleNode = FindNodeInDirectedRelations(origin, typeof(IAdventureState));

            // No adventure-state node is an error, and nothing is applied.
            if (connectedBattleNode == null)
            {
                throw new InvalidOperationException("Cannot apply modifier to battle. IAdventureState was not found in relation to origin! origin: " + GetPrintableDebugIndentification(origin.Owner));
            }

            ApplyInheritance(origin, connectedBattleNode, modifier, changeSet);
        }

        public override void RemoveModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if(origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if(modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if(modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            var connectedBattleNode = FindNodeInDirectedRelations(origin, typeof(IAdventureState));
            if (connectedBattleNode == null)
            {
                throw new InvalidOperationException("Cannot remove modifier to battle. IAdventureState was not found in relation to origin! origin: " + GetPrintableDebugIndentification(origin.Owner));
            }

            RemoveInheritance(origin, connectedBattleNode, modifier, changeSet);
        }
    }

    /// <summary>
    /// Handles Inheritance modifiers by passing the origin itself as the target.
    /// </summary>
    public class InheritanceAdventureModifierHandler : AbstractAdventureModifierHandler
    {
        public override BacteriaPropagation Propagation => BacteriaPropagation.Inheritance;

        public InheritanceAdventureModifierHandler(IBacteriaSystem system, ICommonAdventureFacade facade) : base(system, facade)
        {
        }

        public override void ApplyModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if(origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if(modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if(modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            // The origin doubles as the target, so there is no lookup and no not-found case.
            ApplyInheritance(origin, origin, modifier, changeSet);
        }

        public override void RemoveModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if(origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if(modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if(modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            RemoveInheritance(origin, origin, modifier, changeSet);
        }
    }
    
    /// <summary>
    /// Handles Team modifiers by routing the effect to the team node found through the origin's
    /// directed relations.
    /// </summary>
    public class TeamAdventureModifierHandler : AbstractAdventureModifierHandler
    {
        public override BacteriaPropagation Propagation => BacteriaPropagation.Team;

        public TeamAdventureModifierHandler(IBacteriaSystem system, ICommonAdventureFacade facade) : base(system, facade)
        {
        }

        public override void ApplyModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if(origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if(modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if(modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            // In the graph built for adventure, owned entity nodes and commander nodes hold a
            // directed relation to their team node, while troops and artifacts point at their
            // commander instead.
            var connectedTeamNode = FindNodeInDirectedRelations(origin, typeof(ITeamState));

            // Unlike Commander and Global, a missing team is not an error: the modifier is quietly
            // not applied and the change set is left untouched.
            if(connectedTeamNode == null)
            {
                return;
            }
            
            ApplyInheritance(origin, connectedTeamNode, modifier, changeSet);
        }

        public override void RemoveModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier, IBacteriaSystemChangeSet changeSet)
        {
            if(origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if(modifier == null)
            {
                throw new ArgumentNullException(nameof(modifier));
            }

            if (changeSet == null)
            {
                throw new ArgumentNullException(nameof(changeSet));
            }

            if(modifier.Propagation != Propagation)
            {
                throw new InvalidOperationException($"{GetType().Name} cannot handle modifier with propagation type:{modifier.Propagation}");
            }

            var connectedTeamNode = FindNodeInDirectedRelations(origin, typeof(ITeamState));

            // Removal skips quietly in the same case, matching ApplyModifier when no team node is
            // found.
            if(connectedTeamNode == null)
            {
                return;
            }

            RemoveInheritance(origin, connectedTeamNode, modifier, changeSet);
        }
    }
}

/*
 * Keeps the server's graph of bacteria nodes and routes modifier changes through it. Rebuild asks
 * the graph builder for fresh nodes, subscribes to each node's apply and remove events, then
 * applies global and inheritance modifiers across the graph, recording results in the shared
 * change set. When a node raises a modifier event, the handler registered for that modifier's
 * propagation type does the work, so RegisterModifierHandlers must have run first. Bacterias
 * reported removed are queued and destroyed at the next Clear, which Rebuild, SetupSystem and
 * Dispose all call.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Bacterias
{
    public class BacteriaSystem : IBacteriaSystem, IDisposable
    {
        /// <summary>
        /// Returns the live node list, not a copy, so callers see it emptied by Clear and refilled
        /// by Rebuild.
        /// </summary>
        public List<IBacteriaSystemNode> AllNodes { get { return _nodes; } }
        /// <summary>
        /// Set by FlagToRebuild and HandleRemovedBacteria and reset only by Clear; Rebuild itself
        /// never reads it.
        /// </summary>
        public bool IsFlaggedToRebuild { get { return _shouldRebuild; } }
        public IBacteriaSystemChangeSet ChangeSet { get { return _changeSet; } }

        private List<IBacteriaSystemNode> _nodes;
        private IBacteriaSystemGraphBuilder _graphBuilder;
        /// <summary>
        /// At most one handler per propagation type; filled by RegisterModifierHandlers and looked
        /// up on every propagated apply or remove.
        /// </summary>
        private Dictionary<BacteriaPropagation, IModifierHandler> _modifierHandlers;
        private IBacteriaSystemChangeSet _changeSet;
        private IBacteriaManager _bacteriaManager;
        private bool _shouldRebuild = false;
        /// <summary>
        /// References queued by HandleRemovedBacteria; destroyed in Clear, which Rebuild calls only
        /// after stripping their modifiers.
        /// </summary>
        private List<BacteriaReference> _bacteriasToDestroy = new List<BacteriaReference>();

        public BacteriaSystem(IBacteriaSystemGraphBuilder graphBuilder, IBacteriaManager bacteriaManager, IBacteriaSystemChangeSet changeSet)
        {
            if (graphBuilder == null) { throw new ArgumentNullException("graphbuilder"); }
            if (bacteriaManager == null) { throw new ArgumentNullException("bacteriaManager"); }
            if (changeSet == null) { throw new ArgumentNullException("changeSet"); }
            _graphBuilder = graphBuilder;
            _changeSet = changeSet;
            _nodes = new List<IBacteriaSystemNode>();
            _modifierHandlers = new Dictionary<BacteriaPropagation, IModifierHandler>();
            _bacteriaManager = bacteriaManager;
        }

        /// <summary>
        /// Runs through Zenject injection after construction. Dictionary.Add throws
        /// ArgumentException if two resolved handlers share a propagation type, so each type may
        /// have at most one handler.
        /// </summary>
        [Zenject.Inject]
        public void RegisterModifierHandlers(Zenject.DiContainer container)
        {
            if (container == null) { throw new ArgumentNullException("container"); }
            var modifierHandlers = container.ResolveAll<IModifierHandler>();
            for (var i = 0; i < modifierHandlers.Count; i++)
            {
                var handler = modifierHandlers[i];
                _modifierHandlers.Add(handler.Propagation, handler);
            }
        }

        public void Dispose()
        {
            _modifierHandlers.Clear();
            Clear();
        }

        #region Methods
        /// <summary>
        /// Subscribes the system to the node's modifier events before storing it; Clear undoes
        /// both.
        /// </summary>
        private IBacteriaSystemNode AddNode(IBacteriaSystemNode node)
        {
            if (node == null) { throw new ArgumentNullException("node"); }
            node.OnApplyModifier += PropagateApplyModifier;
            node.OnRemoveModifier += PropagateRemoveModifier;
            _nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Called through a node's OnApplyModifier event. Throws InvalidOperationException when no
        /// handler is registered for the modifier's propagation type, for instance if
        /// RegisterModifierHandlers has not run.
        /// </summary>
        public void PropagateApplyModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier)
        {
            if (origin == null) { throw new ArgumentNullException("origin"); }
            if (modifier == null) { throw new ArgumentNullException("modifier"); }
            if (!_modifierHandlers.ContainsKey(modifier.Propagation))
            {
                throw new InvalidOperationException("ApplyModifier: Propagation Type of :" + modifier.Propagation.ToString() + " is not supported in the bacterias system!");
            }
            _modifierHandlers[modifier.Propagation].ApplyModifier(origin, modifier, _changeSet);
        }

        public void PropagateRemoveModifier(IBacteriaSystemNode origin, IBacteriaModifier modifier)
        {
            if (origin == null) { throw new ArgumentNullException("origin"); }
            if (modifier == null) { throw new ArgumentNullException("modifier"); }
            if (!_modifierHandlers.ContainsKey(modifier.Propagation))
            {
                throw new InvalidOperationException("RemoveModifier: Propagation Type of :" + modifier.Propagation.ToString() + " is not supported in the bacterias system!");
            }
            _modifierHandlers[modifier.Propagation].RemoveModifier(origin, modifier, _changeSet);
        }


        public void FlagToRebuild()
        {
            _shouldRebuild = true;
        }

        /// <summary>
        /// Resets the flag, detaches every node's event subscriptions, and destroys each queued
        /// bacteria the manager still returns, skipping ones already gone. Modifiers are not
        /// removed here; Rebuild does that before calling Clear.
        /// </summary>
        public void Clear()
        {
            _shouldRebuild = false;
            for (var i = 0; i < _nodes.Count; i++)
            {
                var node = _nodes[i];
                node.OnApplyModifier -= PropagateApplyModifier;
                node.OnRemoveModifier -= PropagateRemoveModifier;
            }

            for (var i = 0; i < _bacteriasToDestroy.Count; i++)
            {
                var bacteriaRef = _bacteriasToDestroy[i];
                if(_bacteriaManager.GetBacteria(bacteriaRef) != null)
                {
                    _bacteriaManager.DestroyBacteria(bacteriaRef.Id);                    
                }
            }
            _bacteriasToDestroy.Clear();
            _nodes.Clear();
        }

        /// <summary>
        /// Order matters: modifiers come off current nodes and off queued bacterias before Clear
        /// destroys those bacterias and drops the nodes. On the new graph every node applies global
        /// modifiers before any node applies inheritance modifiers, then each node removes or
        /// updates its flagged bacterias, and the change set is trimmed last.
        /// </summary>
        public void Rebuild()
        {
            if(_nodes.Count > 0)
            {
                RemoveAllModifiers();
            }
            for (var i = 0; i < _bacteriasToDestroy.Count; i++)
            {
                var bacteria = _bacteriaManager.GetBacteria(_bacteriasToDestroy[i]);
                if (bacteria != null)
                {
                    bacteria.RemoveAllModifiers();                    
                }
            }
            Clear();
            var nodes = _graphBuilder.Rebuild();
            for (var i = 0; i < nodes.Count; i++)
            {
                AddNode(nodes[i]);
            }
            ApplyAllGlobalModifiers();
            ApplyAllInheritanceModifiers();
            for (var i = 0; i < _nodes.Count; i++)
            {
                _nodes[i].HandleBacteriaSystemRebuilt(_changeSet);
            }
            _changeSet.TrimRedundantChanges();
        }

        private void ApplyAllGlobalModifiers()
        {
            for (var i = 0; i < _nodes.Count; i++)
            {
                _nodes[i].ApplyGlobalModifiers(_changeSet);
            }
        }

        private void ApplyAllInheritanceModifiers()
        {
            for (var i = 0; i < _nodes.Count; i++)
            {
                _nodes[i].ApplyInheritanceModifiers(_changeSet);
            }
        }

        private void RemoveAllModifiers()
        {
            for (var i = 0; i < _nodes.Count; i++)
            {
                _nodes[i].RemoveAllModifiers();
            }
        }
        
        /// <summary>
        /// Destruction is deferred: the reference is queued and the system flagged, and the
        /// bacteria is destroyed at the next Clear.
        /// </summary>
        public void HandleRemovedBacteria(BacteriaReference bacteriaRef)
        {
            FlagToRebuild();
            _bacteriasToDestroy.Add(bacteriaRef);
        }

        /// <summary>
        /// Empties nodes and queued bacterias via Clear, then the change set and the manager's
        /// cached bacterias; it does not build a new graph.
        /// </summary>
        public void SetupSystem()
        {
            Clear();
            _changeSet.Clear();
            _bacteriaManager.ClearCachedBacterias();
        }

        /// <summary>
        /// Builds a full snapshot rather than a diff: one ModifierChangeSet per node whose owner
        /// has at least one modifier, listing every modifier as an Apply change. Owners with a null
        /// or empty list are skipped, so an empty graph yields an empty array.
        /// </summary>
        public SongsOfConquest.Common.Bacterias.ModifierChangeSet[] GetAllModifiers()
        {
            
            List<SongsOfConquest.Common.Bacterias.ModifierChangeSet> changeSets = new List<SongsOfConquest.Common.Bacterias.ModifierChangeSet>();

            foreach (var node in _nodes)
            {
                if(node.Owner.BacteriaModifiers != null && node.Owner.BacteriaModifiers.Count > 0)
                {
                    SongsOfConquest.Common.Bacterias.ModifierChangeSet change = new SongsOfConquest.Common.Bacterias.ModifierChangeSet();
                    change.TargetId = node.Owner.Id;
                    change.TargetTypeName = node.Owner.GetType().AssemblyQualifiedName;
                    
                    List<SongsOfConquest.Common.Bacterias.ModifierChangeSet.Change> modChanges = new List<SongsOfConquest.Common.Bacterias.ModifierChangeSet.Change>();

                    foreach (var modifier in node.Owner.BacteriaModifiers)
                    {
                        modChanges.Add(new SongsOfConquest.Common.Bacterias.ModifierChangeSet.Change()
                        {
                            ChangeType = SongsOfConquest.Common.Bacterias.BacteriaModifierChangeType.Apply,
                            Modifier = modifier
                        });
                    }

                    change.Changes = modChanges.ToArray();
                    changeSets.Add(change);
                }
            }
            return changeSets.ToArray();
        }

        #endregion
    }
}

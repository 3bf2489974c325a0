/*
 * Represents one bacteria owner in the server's bacteria graph, holding its inherited and directed
 * relations to other nodes. The node reaches its owner's bacterias through the manager, creating
 * them when applying global or inheritance modifiers but only fetching existing ones when removing
 * modifiers or forwarding battle and adventure events. After a rebuild or event it removes
 * bacterias flagged for deletion through the change set and passes those flagged for update to the
 * updater. Modifier changes are raised as events carrying this node as origin, and the nested pool
 * sets and clears the owner as nodes are reused.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Bacterias
{
    public class BacteriaSystemNode : IBacteriaSystemNode
    {
        /// <summary>
        /// Subscribed to by BacteriaSystem when the node is added; PropagateApplyModifier raises it
        /// with this node as origin.
        /// </summary>
        public Action<IBacteriaSystemNode, IBacteriaModifier> OnApplyModifier { get; set; }
        public Action<IBacteriaSystemNode, IBacteriaModifier> OnRemoveModifier { get; set; }
        public List<IBacteriaSystemNode> InheritedRelations { get { return _inheritedRelations; } }
        public List<IBacteriaSystemNode> DirectedRelations { get { return _directedRelations; } }
        /// <summary>
        /// Null after despawn; every method below that walks the owner's bacterias does nothing
        /// while it is null.
        /// </summary>
        public IBacteriaOwner Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        private List<IBacteriaSystemNode> _inheritedRelations = new List<IBacteriaSystemNode>();
        private List<IBacteriaSystemNode> _directedRelations = new List<IBacteriaSystemNode>();
        private IBacteriaUpdater _updater;
        private IBacteriaOwner _owner;
        private IBacteriaManager _bacteriaManager;

        /// <summary>
        /// The bacteriaFactory argument is stored as the manager used for every bacteria lookup and
        /// creation.
        /// </summary>
        public BacteriaSystemNode(IBacteriaManager bacteriaFactory, IBacteriaUpdater updater)
        {
            if (bacteriaFactory == null) { throw new ArgumentNullException("bacteriaFactory"); }
            if (updater == null) { throw new ArgumentNullException("updater"); }
            _bacteriaManager = bacteriaFactory;
            _updater = updater;
        }

        public void PropagateApplyModifier(IBacteriaModifier modifier)
        {
            if (modifier == null) { throw new ArgumentNullException("modifier"); }
            OnApplyModifier.SafeInvoke(this, modifier);
        }

        public void PropagateRemoveModifier(IBacteriaModifier modifier)
        {
            if (modifier == null) { throw new ArgumentNullException("modifier"); }
            OnRemoveModifier.SafeInvoke(this, modifier);
        }

        /// <summary>
        /// Rejects null and self-relations; duplicates are not checked, so adding the same node
        /// twice stores it twice.
        /// </summary>
        public void AddInheritedRelation(IBacteriaSystemNode node)
        {
            if (node == null) { throw new ArgumentNullException("node"); }
            if (node == this) { throw new InvalidOperationException("Cannot set a relation to the same node!"); }
            InheritedRelations.Add(node);
        }

        public void AddDirectedRelation(IBacteriaSystemNode node)
        {
            if (node == null) { throw new ArgumentNullException("node"); }
            if (node == this) { throw new InvalidOperationException("Cannot set a directed relation to the same node!"); }
            DirectedRelations.Add(node);
        }

        /// <summary>
        /// Uses GetOrCreateBacteria, so a bacteria referenced by the owner but not yet instantiated
        /// is created here, with this node passed to the manager; null results are skipped.
        /// </summary>
        public void ApplyGlobalModifiers(IBacteriaSystemChangeSet changeSet)
        {
            if (_owner != null)
            {
                for (var i = 0; i < Owner.Bacterias.Count; i++)
                {
                    var bacteria = GetOrCreateBacteria(Owner.Bacterias[i], changeSet);
                    if (bacteria != null) { bacteria.ApplyGlobalModifiers(); }
                }                
            }
        }

        /// <summary>
        /// Creates or fetches all bacterias first, then applies inheritance modifiers in two
        /// passes: every bacteria not based on dynamic data goes before any that is, whatever their
        /// order in the owner's list. For example, references [dynamic A, static B] apply B, then
        /// A.
        /// </summary>
        public void ApplyInheritanceModifiers(IBacteriaSystemChangeSet changeSet)
        {
            if (_owner != null)
            {
                var bacterias = new List<IBacteria>();
                for (var i = 0; i < Owner.Bacterias.Count; i++)
                {
                    var bacteria = GetOrCreateBacteria(Owner.Bacterias[i], changeSet);
                    if (bacteria != null) { bacterias.Add(bacteria); }
                }

                for (var i = 0; i < bacterias.Count; i++)
                {
                    if (!bacterias[i].IsBasedOnDynamicData)
                    {
                        bacterias[i].ApplyInheritanceModifiers();
                    }
                }

                for (var i = 0; i < bacterias.Count; i++)
                {
                    if (bacterias[i].IsBasedOnDynamicData)
                    {
                        bacterias[i].ApplyInheritanceModifiers();
                    }
                }
            }
        }

        /// <summary>
        /// Fetches only; unlike the apply methods it never creates a bacteria, so references with
        /// no instance are skipped.
        /// </summary>
        public void RemoveAllModifiers()
        {
            if (_owner != null)
            {
                for (var i = 0; i < Owner.Bacterias.Count; i++)
                {
                    var bacteria = _bacteriaManager.GetBacteria(Owner.Bacterias[i]);
                    if (bacteria != null)
                    {
                        bacteria.RemoveAllModifiers();                        
                    }
                }
            }
        }

        public void HandleBacteriaSystemRebuilt(IBacteriaSystemChangeSet changeSet)
        {
            RemoveOrUpdateFlaggedBacterias(changeSet);
        }

        /// <summary>
        /// Every existing bacteria sees the event before any flagged one is removed or updated, so
        /// flags set while handling the event are acted on in the same call.
        /// </summary>
        public void OnBacteriaBattleEvent(BacteriaBattleEventType type, object args, IBacteriaSystemChangeSet changeSet)
        {
            if (_owner != null)
            {
                for (var i = 0; i < Owner.Bacterias.Count; i++)
                {
                    var bacteria = _bacteriaManager.GetBacteria(Owner.Bacterias[i]);
                    if (bacteria != null)
                    {
                        bacteria.OnBacteriaBattleEvent(type, args);
                    }
                }
                RemoveOrUpdateFlaggedBacterias(changeSet);
            }
        }

        /// <summary>
        /// Same flow as OnBacteriaBattleEvent, for adventure events.
        /// </summary>
        public void OnBacteriaAdventureEvent(BacteriaAdventureEventType type, object args, IBacteriaSystemChangeSet changeSet)
        {
            if (_owner != null)
            {
                for (var i = 0; i < Owner.Bacterias.Count; i++)
                {
                    var bacteria = _bacteriaManager.GetBacteria(Owner.Bacterias[i]);
                    if (bacteria != null)
                    {
                        bacteria.OnBacteriaAdventureEvent(type, args);
                    }
                }
                RemoveOrUpdateFlaggedBacterias(changeSet);
            }
        }

        private IBacteria GetOrCreateBacteria(BacteriaReference bacteriaRef, IBacteriaSystemChangeSet changeSet)
        {
            return _bacteriaManager.GetOrCreateBacteria(bacteriaRef, this, changeSet);
        }

        /// <summary>
        /// Deletion wins over update: a bacteria flagged for both is only removed. Removals are
        /// collected during the scan, with the list allocated on first need, and applied through
        /// the change set afterwards, last collected first.
        /// </summary>
        private void RemoveOrUpdateFlaggedBacterias(IBacteriaSystemChangeSet changeSet)
        {
            if (_owner != null)
            {
                List<BacteriaReference> removedBacterias = null;
                for (var i = 0; i < Owner.Bacterias.Count; i++)
                {
                    var bacteriaRef = Owner.Bacterias[i];
                    var bacteria = _bacteriaManager.GetBacteria(bacteriaRef);
                    if (bacteria != null)
                    {
                        if (bacteria.IsFlaggedForDeletion)
                        {
                            if (removedBacterias == null) { removedBacterias = new List<BacteriaReference>(); }
                            removedBacterias.Add(bacteriaRef);
                        }
                        else if (bacteria.IsFlaggedForUpdate)
                        {
                            _updater.UpdateBacteria(Owner, bacteriaRef, changeSet);
                        }
                    }
                }
                if (removedBacterias != null)
                {
                    for (var i = removedBacterias.Count - 1; i >= 0; i--)
                    {
                        changeSet.RemoveBacteria(Owner.Id, Owner.GetType(), removedBacterias[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Zenject pool keyed by owner: Reinitialize assigns the owner on spawn, and OnDespawned
        /// clears the owner and both relation lists so a reused node starts with no links.
        /// </summary>
        public class Pool : Zenject.MemoryPool<IBacteriaOwner, BacteriaSystemNode>
        {
            protected override void Reinitialize(IBacteriaOwner owner, BacteriaSystemNode node)
            {
                node.Owner = owner;
            }

            protected override void OnDespawned(BacteriaSystemNode node)
            {
                node.Owner = null;
                node.InheritedRelations.Clear();
                node.DirectedRelations.Clear();
            }
        }
    }
}

/*
 * Gathers the bacteria system's pending work during an update and turns it into command requests.
 * Callers queue modifier applies and removes, bacteria additions and removals, and ready-made
 * requests. TrimRedundantChanges can then collapse matching applies and removes. ConvertToRequests
 * emits, in order, one modifier-change command, one remove command, one add command, and then the
 * queued requests. Clear must follow, because conversion empties only the add and remove lists.
 * Modifier changes are pooled objects that are handed back on Clear, while the trim step reuses
 * its own pooled helper objects between calls.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Server.Bacterias
{
    /// <summary>
    /// Server-side base for all <see cref="IBacteriaSystemChangeSet"/>(s).
    /// </summary>
    public abstract class AbstractBacteriaSystemChangeSet : IBacteriaSystemChangeSet
    {
        /// <summary>
        /// Pending additions, emptied once ConvertToRequests has packed them into a command, or by
        /// Clear.
        /// </summary>
        List<AddBacteriaCommandEntry> _bacteriasToAdd = new List<AddBacteriaCommandEntry>();
        /// <summary>
        /// Entries are (state id, state type, reference), and RemoveBacteria keeps out a second
        /// entry with the same state id and reference id.
        /// </summary>
        List<(int, Type, BacteriaReference)> _bacteriasToRemove = new List<(int, Type, BacteriaReference)>();

        List<ICommandRequest> _addedRequests = new List<ICommandRequest>();
        List<BacteriaModifierChange> _modifierChanges = new List<BacteriaModifierChange>();

        /// <summary>
        /// Every BacteriaModifierChange comes from this pool, so one object can be reused for a new
        /// change after Clear.
        /// </summary>
        SimplePool<BacteriaModifierChange> _modifierChangePool = null;

        public List<BacteriaModifierChange> ModifierChanges => _modifierChanges;

        /// <summary>
        /// Still true after ConvertToRequests if any modifier changes or raw requests were queued,
        /// since only Clear empties those two lists.
        /// </summary>
        public bool IsDirty => _addedRequests.Count > 0 || _modifierChanges.Count > 0 || _bacteriasToAdd.Count > 0 || _bacteriasToRemove.Count > 0;

        /// <summary>
        /// Tally for one modifier UniqueId within one owner. It keeps the last Apply and the last
        /// Remove change seen so that the net result can reuse one of them.
        /// </summary>
        private class RedundantChangeData
        {
            public int NumberOfApplies = 0;
            public int NumberOfRemoves = 0;

            public BacteriaModifierChange ApplyChange = null;
            public BacteriaModifierChange RemoveChange = null;
        }

        /// <summary>
        /// Three-part pool for change data: idle objects wait in the queue, handed-out ones sit in
        /// the active list, and the dictionary looks them up by modifier UniqueId.
        /// </summary>
        Queue<RedundantChangeData> _inactiveRedundantChangeData = new Queue<RedundantChangeData>();
        List<RedundantChangeData> _activeRedundantChangeData = new List<RedundantChangeData>();
        Dictionary<int, RedundantChangeData> _redundantChangeData = new Dictionary<int, RedundantChangeData>();

        private class OwnerMapping
        {
            public List<BacteriaModifierChange> Changes = new List<BacteriaModifierChange>();
        }

        /// <summary>
        /// The same three-part pool for per-owner grouping, keyed by owner Id.
        /// </summary>
        Queue<OwnerMapping> _inactiveOwnerMappings = new Queue<OwnerMapping>();
        List<OwnerMapping> _activeOwnerMappings = new List<OwnerMapping>();
        Dictionary<int, OwnerMapping> _ownerMappingDict = new Dictionary<int, OwnerMapping>();

        protected AbstractBacteriaSystemChangeSet()
        {
            _modifierChangePool = new SimplePool<BacteriaModifierChange>(() => { return new BacteriaModifierChange(); }, 0, true, null, null, null);
        }

        #region Public interface

        /// <summary>
        /// Add a request that needs to be commited.
        /// </summary>
        /// <param name="commandRequest">Request that has to be ran when a commit is called.</param>
        public void AddRequest(ICommandRequest commandRequest)
        {
            if (commandRequest == null)
                throw new ArgumentNullException(nameof(commandRequest));

            _addedRequests.Add(commandRequest);
        }

        /// <summary>
        /// Add a modifier change regarding a <see cref="IBacteriaOwner"/>.
        /// </summary>
        /// <param name="changeType"></param>
        /// <param name="owner"></param>
        /// <param name="modifier"></param>
        public void AddModifierChange(BacteriaModifierChangeType changeType, IBacteriaOwner owner, IBacteriaModifier modifier)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));

            if (modifier == null)
                throw new ArgumentNullException(nameof(modifier));

            // The pooled object is filled in place. A caller that keeps it past Clear may see it
            // later overwritten by another change.
            var change = _modifierChangePool.Take();
            change.ModifierChangeType = changeType;
            change.Owner = owner;
            change.Modifier = modifier;

            _modifierChanges.Add(change);
        }

        /// <summary>
        /// Clears all requests that were added.
        /// </summary>
        public void Clear()
        {
            _bacteriasToAdd.Clear();
            _bacteriasToRemove.Clear();

            _addedRequests.Clear();
            _modifierChanges.Clear();

            // Runs after the lists are emptied, so nothing here still points at the pooled changes
            // once they go back to the pool.
            _modifierChangePool.RecycleAll();
        }

        /// <summary>
        /// Will convert all necessary objects and cleanup physical requests and delete objects.
        /// </summary>
        /// <returns></returns>
        public IList<ICommandRequest> ConvertToRequests()
        {
            List<ICommandRequest> requests = new List<ICommandRequest>();

            // Returns null when no modifier changes are queued, so no empty modifier command is
            // sent.
            var request = ConvertModifiersToRequest(_modifierChanges);

            if (request != null)
                requests.Add(request);

            // Removes are placed before adds in the output, and each list is emptied once its
            // command exists.
            if (_bacteriasToRemove.Count > 0)
            {
                requests.Add(CreateRemoveBacteriaCommand(_bacteriasToRemove));
                _bacteriasToRemove.Clear();
            }

            if (_bacteriasToAdd.Count > 0)
            {
                requests.Add(CreateAddBacteriaCommand(_bacteriasToAdd));
                _bacteriasToAdd.Clear();
            }

            // Raw requests go last and stay queued until Clear.
            requests.AddRange(_addedRequests);

            return requests;
        }

        public void TrimRedundantChanges()
        {
            // Swaps in a new list. The old change objects still belong to the pool and are handed
            // back on Clear.
            _modifierChanges = TrimRedundantChanges(_modifierChanges);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Implementation of creating a command request to support adding bacterias.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        protected abstract ICommandRequest CreateAddBacteriaCommand(IEnumerable<AddBacteriaCommandEntry> entries);
        /// <summary>
        /// Implementation of creating a command request to support removing bacterias.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        protected abstract ICommandRequest CreateRemoveBacteriaCommand(IEnumerable<(int, Type, BacteriaReference)> entries);
        /// <summary>
        /// Implementation of creating a command request to support updating modifiers.
        /// </summary>
        /// <param name="changeSets"></param>
        /// <returns></returns>
        protected abstract ICommandRequest CreateModifierChangeCommand(List<ModifierChangeSet> changeSets);

        #endregion
        #region Helpers

        private ICommandRequest ConvertModifiersToRequest(List<BacteriaModifierChange> listToConvert)
        {
            if (listToConvert.Count == 0)
                return null;

            List<ModifierChangeSet> changeSets = new List<ModifierChangeSet>();

            // Groups by owner object, giving one change set per owner that carries its Id and
            // assembly-qualified type name.
            foreach (var group in listToConvert.GroupBy(x => x.Owner))
            {
                ModifierChangeSet cs = new ModifierChangeSet();

                cs.TargetId = group.Key.Id;
                cs.TargetTypeName = group.Key.GetType().AssemblyQualifiedName;

                List<ModifierChangeSet.Change> changes = new List<ModifierChangeSet.Change>();
                foreach (var change in group)
                {
                    // The cast expects every modifier to be a BacteriaModifier, and any other
                    // IBacteriaModifier would throw InvalidCastException here.
                    changes.Add(new ModifierChangeSet.Change()
                    {
                        Modifier = (BacteriaModifier)change.Modifier,
                        ChangeType = change.ModifierChangeType
                    });
                }
                cs.Changes = changes.ToArray();
                changeSets.Add(cs);
            }

            return CreateModifierChangeCommand(changeSets);
        }

        private List<BacteriaModifierChange> TrimRedundantChanges(List<BacteriaModifierChange> listToTrim)
        {
            List<BacteriaModifierChange> redundantChanges = new List<BacteriaModifierChange>();

            // Get all changes per Id in the listToTrim.
            foreach (var change in listToTrim)
            {
                // Groups by owner Id, so two owner objects that share an Id are trimmed together.
                if (!_ownerMappingDict.TryGetValue(change.Owner.Id, out OwnerMapping mapping))
                {
                    mapping = SpawnOwnerMapping();
                    _ownerMappingDict.Add(change.Owner.Id, mapping);
                }

                mapping.Changes.Add(change);
            }

            // - Per owner, get all changes.
            foreach (var ownerChanges in _ownerMappingDict)
            {
                // - Determine all modifiers that applied to that state.
                // - Get their inverse applies/removes.
                foreach (var change in ownerChanges.Value.Changes)
                {
                    // The tally is keyed only by modifier UniqueId, which stays correct because
                    // the tallies are reset after each owner.
                    if (!_redundantChangeData.TryGetValue(change.Modifier.UniqueId, out RedundantChangeData changeData))
                    {
                        changeData = SpawnChangeData();
                        _redundantChangeData.Add(change.Modifier.UniqueId, changeData);
                    }

                    switch (change.ModifierChangeType)
                    {
                        case BacteriaModifierChangeType.Apply:
                            changeData.NumberOfApplies++;
                            changeData.ApplyChange = change;
                            break;
                        case BacteriaModifierChangeType.Remove:
                            changeData.NumberOfRemoves++;
                            changeData.RemoveChange = change;
                            break;
                    }
                }
                // - Remove extraneous changes. For example, add a cost, remove a cost, add it back again. The net change is that
                // we're adding a cost for 1. We could also, for example, call an apply twice in one phase.
                foreach (var changeDataPair in _redundantChangeData)
                {
                    var numberOfApplies = changeDataPair.Value.NumberOfApplies;
                    var numberOfRemoves = changeDataPair.Value.NumberOfRemoves;

                    BacteriaModifierChange finalChangeType = null;
                    int numberOfChanges = 0;
                    // For example, apply, remove, apply gives 2 applies and 1 remove, so one copy
                    // of the last Apply change is kept. Equal counts keep nothing. One apply with
                    // three removes keeps two copies of the last Remove change.
                    if (numberOfApplies > numberOfRemoves)
                    {
                        numberOfChanges = (numberOfApplies - numberOfRemoves);
                        finalChangeType = changeDataPair.Value.ApplyChange;
                    }
                    else if (numberOfRemoves > numberOfApplies)
                    {
                        numberOfChanges = (numberOfRemoves - numberOfApplies);
                        finalChangeType = changeDataPair.Value.RemoveChange;
                    }

                    // The same object can be added several times, and the output is ordered by
                    // owner and modifier rather than by the order of the input.
                    for (int a = 0; a < numberOfChanges; a++)
                        redundantChanges.Add(finalChangeType);
                }

                // Resets the tallies so that the next owner's counts start at zero and never mix
                // with this owner's.
                DespawnAllChangeDatas();
            }

            // Returns every owner mapping to its pool and clears the dictionary, leaving nothing
            // for the next trim call.
            DespawnAllOwnerMappings();

            return redundantChanges;
        }

        public void AddBacteria(int stateId, Type stateType, BacteriaTypes bacteriaType, BacteriaDuration duration, BacteriaCasterInformation casterInformation, BacteriaReference parent = null)
        {
            // The state type is stored as its assembly-qualified name, and ParentID is -1 when no
            // parent reference is given.
            _bacteriasToAdd.Add(new AddBacteriaCommandEntry()
            {
                StateId = stateId,
                StateTypeName = stateType.AssemblyQualifiedName,
                BacteriaType = bacteriaType,
                Duration = duration,
                CasterInformation = casterInformation,
                ParentID = parent?.Id ?? -1
            });
        }

        public void RemoveBacteria(int stateId, Type stateType, BacteriaReference bacteriaReference)
        {
            // Linear duplicate check that matches state id and reference Id but ignores the state
            // type.
            for (int a = 0; a < _bacteriasToRemove.Count; a++)
            {
                if (_bacteriasToRemove[a].Item1 == stateId && _bacteriasToRemove[a].Item3.Id == bacteriaReference.Id)
                    return;
            }
            _bacteriasToRemove.Add((stateId, stateType, bacteriaReference));
        }

        #endregion
        #region Pooling Dictionaries

        /// <summary>
        /// Reuses an idle mapping when one is queued, otherwise creates one. Either way it is
        /// tracked as active so that DespawnAllOwnerMappings can return it.
        /// </summary>
        OwnerMapping SpawnOwnerMapping()
        {
            OwnerMapping mapping = null;
            if (_inactiveOwnerMappings.Count == 0)
            {
                mapping = new OwnerMapping();
            }
            else
            {
                mapping = _inactiveOwnerMappings.Dequeue();
            }

            _activeOwnerMappings.Add(mapping);

            return mapping;
        }
        void DespawnOwnerMapping(OwnerMapping mapping)
        {
            // Emptying Changes before the mapping is queued again stops it from holding this
            // round's change objects into the next trim.
            mapping.Changes.Clear();
            _inactiveOwnerMappings.Enqueue(mapping);
        }
        void DespawnAllOwnerMappings()
        {
            if (_activeOwnerMappings.Count > 0)
            {
                for (int a = _activeOwnerMappings.Count - 1; a >= 0; a--)
                {
                    DespawnOwnerMapping(_activeOwnerMappings[a]);
                }
            }

            // DespawnOwnerMapping only enqueues, so the active list and the dictionary are emptied
            // here to end the round.
            _activeOwnerMappings.Clear();
            _ownerMappingDict.Clear();
        }

        /// <summary>
        /// Same reuse-or-create path as SpawnOwnerMapping, for the tallies.
        /// </summary>
        RedundantChangeData SpawnChangeData()
        {
            RedundantChangeData changeData = null;
            if (_inactiveRedundantChangeData.Count == 0)
            {
                changeData = new RedundantChangeData();
            }
            else
            {
                changeData = _inactiveRedundantChangeData.Dequeue();
            }

            _activeRedundantChangeData.Add(changeData);

            return changeData;
        }
        /// <summary>
        /// Zeroes the counts and drops both change references so that a reused tally starts clean.
        /// </summary>
        void DespawnChangeData(RedundantChangeData changeData)
        {
            changeData.NumberOfApplies = 0;
            changeData.NumberOfRemoves = 0;
            changeData.ApplyChange = null;
            changeData.RemoveChange = null;
            _inactiveRedundantChangeData.Enqueue(changeData);
        }
        void DespawnAllChangeDatas()
        {
            if (_activeRedundantChangeData.Count > 0)
            {
                for (int a = _activeRedundantChangeData.Count - 1; a >= 0; a--)
                {
                    DespawnChangeData(_activeRedundantChangeData[a]);
                }
            }

            // Clears the dictionary as well, so the next owner's UniqueIds always get fresh
            // tallies.
            _activeRedundantChangeData.Clear();
            _redundantChangeData.Clear();
        }

        #endregion
    }
}

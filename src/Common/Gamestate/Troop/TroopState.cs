/*
 * Serializable state of one troop: its reference, stats, team, parent, formation slot and
 * bacteria. The stats object is the source of truth for size and statuses; Reference copies the
 * size in on each read, and Statuses passes straight through to Stats.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Troop
{
    [Serializable]
    public class TroopState : ITroopState, ICommonTroopState, IBacteriaOwner
    {
        [SerializeField] 
        private int _id;
        
        [SerializeField] 
        private TroopReference _reference;

        [SerializeField] 
        private TroopParentType _parentType;

        [SerializeField] 
        private List<BacteriaReference> _bacterias = new List<BacteriaReference>();
        
        [SerializeField]
        private TroopStats _stats = new TroopStats();
        /// <summary>
        /// Team, parent and formation default to -1 until they are assigned.
        /// </summary>
        [SerializeField] 
        private int _teamId = -1;

        [SerializeField] 
        private int _parentId = -1;

        [SerializeField] 
        private int _formationIndex = -1;
        
        /// <summary>
        /// Not marked with SerializeField, so these modifiers are not serialized with the troop.
        /// </summary>
        private List<BacteriaModifier> _bacteriaModifiers = new List<BacteriaModifier>();
        
        public TroopState()
        {
            // The parameterless constructor leaves the id at -1.
            _id = -1;
        }
        
        public TroopState(int id)
        {
            this._id = id;
        }

        public int Id => _id;

        public IList<BacteriaReference> Bacterias
        {
            get => _bacterias;
            // The setter casts to List, so assigning any other IList implementation throws
            // InvalidCastException; Stats behaves the same with TroopStats.
            set => _bacterias = (List<BacteriaReference>) value;
        }

        public IList<BacteriaModifier> BacteriaModifiers
        {
            get => _bacteriaModifiers;
            set => _bacteriaModifiers = (List<BacteriaModifier>) value;
        }

        public IList<BacteriaOwnerStatus> Statuses
        {
            get => Stats.Statuses;
            set
            {
                Stats.Statuses = value;
            }
        }

        public TroopReference Reference
        {
            get
            {
                // Overwrites the stored size with the current stat size on every read, so the
                // returned reference follows Stats.Size.
                _reference.Size = Stats.Size;
                return _reference;
            }
            set => _reference = value;
        }
        
        public virtual ITroopStats Stats
        {
            get => _stats;
            set => _stats = (TroopStats) value;
        }
        public int TeamId
        {
            get => _teamId;
            set => _teamId = value;
        }
        
        public int ParentId => _parentId;

        public TroopParentType ParentType => _parentType;

        public int FormationIndex
        {
            get => _formationIndex;
            set => _formationIndex = value;
        }
        
        /// <summary>
        /// Fixed values: the troop always reports enabled and level 1.
        /// </summary>
        public bool IsEnabled => true;
        public Action<bool> OnEnableStateChanged { get; set; }

        public int Level => 1;

        public void SetParent(int parentId, TroopParentType parentType)
        {
            _parentId = parentId;
            _parentType = parentType;
        }

        public void PurgeBacteriaModifiers()
        {
            // Purging works through the stats object.
            _stats.PurgeModifiableStats();
        }

    }
}

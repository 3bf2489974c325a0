/*
 * Stores one troop's battle state: ids linking it to its team, commander and parent troop, its
 * board position, a stats object, restrictions and per-battle usage counters. Most "left" values
 * are derived as a stat's current value minus the matching counter, clamped at zero, so resetting
 * a counter restores the full allowance. Position changes are reported through a callback with the
 * old and new cell. Statuses and modifier purging are delegated to the stats object.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Battle.States
{
    [Serializable]
    public class BattleTroopState : IBattleTroopState, ICommonTroopState, IBacteriaOwner
    {
        [SerializeField] private int _id;
        [SerializeField] private int _parentId;
        [SerializeField] private int _teamId;
        [SerializeField] private int _commanderId;

        [SerializeField] private Vector2Int _position;

        [SerializeField] private List<BacteriaReference> _bacterias = new();
        [SerializeField] private TroopStats _stats = new();
        [SerializeField] private TroopReference _reference;
        [SerializeField] private List<BattleTroopRestriction> _restrictions = new();

        /// <summary>
        /// These usage counters are serialized but hidden in the inspector; the derived "left"
        /// properties read them.
        /// </summary>
        [SerializeField, HideInInspector]
        private int _healthLost;
        [SerializeField, HideInInspector]
        private int _attacksMade;
        [SerializeField, HideInInspector]
        private int _retaliationsMade;
        [SerializeField, HideInInspector]
        private int _attacksOfOpportunityMade;
        [SerializeField, HideInInspector]
        private int _movesTaken;
        [SerializeField, HideInInspector]
        private bool _hasGivenEssence;
        [SerializeField, HideInInspector]
        private bool _hasActivatedAbility;
        
        /// <summary>
        /// Not serialized, so any burrow in progress is lost across a save and load; a null value
        /// means the troop is not burrowing.
        /// </summary>
        private Vector2Int? _burrowTarget;

        private List<BacteriaModifier> _bacteriaModifiers = new();

        public BattleTroopState(int id)
        {
            _id = id;
        }

        public int Id => _id;

        public IList<BacteriaReference> Bacterias
        {
            get => _bacterias;
            set => _bacterias = (List<BacteriaReference>)value;
        }

        public IList<BacteriaModifier> BacteriaModifiers
        {
            get => _bacteriaModifiers;
            set => _bacteriaModifiers = (List<BacteriaModifier>)value;
        }

        public int TeamId
        {
            get => _teamId;
            set => _teamId = value;
        }

        public IList<BattleTroopRestriction> Restrictions
        {
            get => _restrictions;
            set => _restrictions = (List<BattleTroopRestriction>)value;
        }

        public Vector2Int Position
        {
            get => _position;
            set
            {
                var previousPosition = _position;
                _position = value;
                // Fires on every assignment, even when the new cell equals the old one.
                OnPositionChanged?.Invoke(previousPosition, _position);
            }
        }
        public ITroopStats Stats
        {
            get => _stats;
            // The cast requires the concrete TroopStats type; any other ITroopStats implementation
            // throws.
            set => _stats = (TroopStats)value;
        }

        public TroopReference Reference
        {
            get
            {
                // Each read copies the current stat size into the stored reference, so the
                // reference's size follows stat changes; the getter has this side effect.
                _reference.Size = _stats.Size;
                return _reference;
            }
            set => _reference = value;
        }

        public Action<Vector2Int, Vector2Int> OnPositionChanged { get; set; }

        public int ParentTroopId
        {
            get => _parentId;
            set => _parentId = value;
        }

        public int CommanderId
        {
            get => _commanderId;
            set => _commanderId = value;
        }

        public bool IsEnabled => true;

        public int Level => 1;

        /// <summary>
        /// Example: with MaxHealth 30 and HealthLost 35 the result is 0, not -5.
        /// </summary>
        public int CurrentHealth => Mathf.Max(0, _stats.MaxHealth.GetValue() - HealthLost);
        
        public int AttacksLeft  => Mathf.Max(0, _stats.Attacks.GetValue() - AttacksMade);

        public int RetaliationsLeft => Mathf.Max(0, _stats.Retaliations.GetValue() - RetaliationsMade);

        /// <summary>
        /// A troop whose stats forbid attacks of opportunity reports 0, whatever its counter says.
        /// </summary>
        public int AttacksOfOpportunityLeft => _stats.CanPerformAttacksOfOpportunity
            ? Mathf.Max(0, _stats.AttacksOfOpportunity.GetValue() - AttacksOfOpportunityMade)
            : 0;

        /// <summary>
        /// Reports 0 when GetCanMoveInCurrentState is false; otherwise it is Movement minus
        /// MovesTaken, floored at 0.
        /// </summary>
        public int MovesLeft => this.GetCanMoveInCurrentState() ? Mathf.Max(0, _stats.Movement.GetValue() - MovesTaken) : 0;

        public int AttacksMade
        {
            get => _attacksMade;
            set => _attacksMade = value;
        }

        public int RetaliationsMade
        {
            get => _retaliationsMade;
            set => _retaliationsMade = value;
        }

        public int AttacksOfOpportunityMade
        {
            get => _attacksOfOpportunityMade;
            set => _attacksOfOpportunityMade = value;
        }

        public bool CanPerformAttacksOfOpportunity => _stats.CanPerformAttacksOfOpportunity && AttacksOfOpportunityLeft > 0;

        public int MovesTaken
        {
            get => _movesTaken;
            set => _movesTaken = value;
        }

        public int HealthLost
        {
            get => _healthLost;
            set => _healthLost = value;
        }

        public bool HasGivenEssence
        {
            get => _hasGivenEssence;
            set => _hasGivenEssence = value;
        }

        public bool HasActivatedAbility
        {
            get => _hasActivatedAbility;
            set => _hasActivatedAbility = value;
        }

        /// <summary>
        /// True if either the stat counter is at least 1 or the restriction list contains the flag.
        /// </summary>
        public bool IgnoresZoneOfControl =>
            Stats.IgnoresZoneOfControlCounter.GetValue() >= 1 ||
            Restrictions.Contains(BattleTroopRestriction.IgnoresZoneOfControl);

        public Vector2Int? BurrowTarget
        {
            get => _burrowTarget;
            set => _burrowTarget = value;
        }

        public bool IsBurrowing => _burrowTarget.HasValue;
        /// <summary>
        /// The sign of the Blessed stat decides the state: positive means blessed, negative means
        /// cursed, and zero means neither.
        /// </summary>
        public bool IsBlessed => _stats.Blessed.GetValue() > 0;
        public bool IsCursed => _stats.Blessed.GetValue() < 0;

        public IList<BacteriaOwnerStatus> Statuses
        {
            get => _stats.Statuses;
            set => _stats.Statuses = value;
        }

        public Action<bool> OnEnableStateChanged { get; set; }


        public void PurgeBacteriaModifiers()
        {
            _stats.PurgeModifiableStats();
        }
    }
}

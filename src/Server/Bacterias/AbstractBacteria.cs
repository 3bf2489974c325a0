using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Server.Bacterias
{
    /// <summary>
    /// Base for all bacterias <see cref="IBacteria"/>
    /// </summary>
    public abstract class AbstractBacteria : IBacteria
    {
        [Serializable]
        public class BacteriaDef
        {
            public BacteriaTypes BacteriaType;
            public BacteriaDuration Duration;
        }

        bool _isEnabled = false;
        bool _isDirty = false;

        IBacteriaOwner _registeredOwner = default;

        IBacteriaSystemNode _node = null;
        protected BacteriaReference _bacteriaReference = default;
        IBacteriaSystemChangeSet _changeSet = null;
        // Store when this bacteria got used last, so we are not decreasing our round anymore.
        int _previouslyUsedStackRound = -1;
        [SerializeField]
        [FormerlySerializedAs("EffectPath")]
        string _effectPath;

        /// <summary>
        /// Determines whether this bacteria contains global modifiers. Global modifier bacterias need to be added/updated every time
        /// a new unit is added or removed.
        /// </summary>
        public abstract bool ContainsGlobals { get; }
        /// <summary>
        /// Determines whether this bacteria is dependent on state data. If it's dependent, it'll update its own modifiers when it's data was changed.
        /// </summary>
        public abstract bool IsBasedOnDynamicData { get; }

        #region IBacteria interface
        /// <summary>
        /// Gets/sets whether this bacteria is dirty.
        /// </summary>
        public bool IsDirty { get => _isDirty; set => _isDirty = value; }
        /// <summary>
        /// Gets/sets whether this bacteria is enabled. If it is enabled, it should also listen to other events.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled; set
            {
                // Handlers fire only on a real transition, so setting the same value twice does
                // not subscribe or unsubscribe twice.
                bool wasDifferent = _isEnabled != value;
                _isEnabled = value;

                if (wasDifferent)
                {
                    // Make sure that during the next update we do a new sweep through everything to determine the new modifier stack
                    IsDirty = true;

                    if (value)
                        HandleEnabled();
                    else
                        HandleDisabled();
                }
            }
        }
        /// <summary>
        /// Gets the change set for this bacteria system.
        /// </summary>
        protected IBacteriaSystemChangeSet BacteriaSystemChangeSet => _changeSet;
        /// <summary>
        /// Gets the node at which this bacteria is registered.
        /// </summary>
        public IBacteriaSystemNode Node { get => _node; set => _node = value; }
        /// <summary>
        /// Gets information regarding the origin of this bacteria.
        /// </summary>
        public BacteriaReference BacteriaReference { get => _bacteriaReference; set => _bacteriaReference = value; }
        /// <summary>
        /// Gets the effect path required to gather an effect for this bacteria.
        /// </summary>
        public string EffectPath { get => _effectPath; set => this._effectPath = value; }
        /// <summary>
        /// Determines whether this bacteria wants to be updated prior to running the bacteria sweep.
        /// Default behaviour is waiting for bacteria duration's is dirty flag to be set.
        /// </summary>
        public virtual bool IsFlaggedForUpdate { get => _bacteriaReference != null ? _bacteriaReference.Duration.IsDirty : false; }
        /// <summary>
        /// Determines whether this bacteria is flagged for removal and can thus be removed.
        /// Default behaviour is containing an expired duration.
        /// </summary>
        public virtual bool IsFlaggedForDeletion { get => _bacteriaReference != null ? _bacteriaReference.Duration.HasExpired : false; }
        /// <summary>
        /// Gets/sets the <see cref="IBacteriaOwner"/> this bacteria is registered to.
        /// </summary>
        protected IBacteriaOwner RegisteredOwner { get => _registeredOwner; set => _registeredOwner = value; }

        /// <summary>
        /// Initialize this bacteria using the change-set provided.
        /// </summary>
        /// <param name="changeSet"></param>
        public virtual void Initialize(IBacteriaSystemChangeSet changeSet)
        {
            // The change set and owner must be set before HandleInitialize so subclasses can use
            // them. _node must already be assigned, or this throws.
            this._changeSet = changeSet;
            this._previouslyUsedStackRound = -1;
            this._registeredOwner = _node.Owner;

            HandleInitialize();

            // Setting IsEnabled here may call HandleEnabled, which still happens before
            // subscribing. Owner state changes after this point are followed through the event.
            IsEnabled = _registeredOwner.IsEnabled;
            _registeredOwner.OnEnableStateChanged += HandleOwnerEnableStateChanged;

            // One and done bacterias expire immediately
            if (_bacteriaReference.Duration.Type == BacteriaDurationType.Once)
                ReduceDuration();
        }

        private void HandleOwnerEnableStateChanged(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
        /// <summary>
        /// Dispose this bacteria
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing before disabling means the owner can no longer re-enable this bacteria
            // during or after disposal.
            if (_registeredOwner != null)
                _registeredOwner.OnEnableStateChanged -= HandleOwnerEnableStateChanged;

            // Disabling first lets HandleDisabled unsubscribe while the node and reference are
            // still set. They are nulled only afterwards.
            IsEnabled = false;
            HandleDispose();
            _node = null;
            _bacteriaReference = null;
        }

        /// <summary>
        /// Implementation of initializing.
        /// </summary>
        protected virtual void HandleInitialize() { }
        /// <summary>
        /// Implementation of enabling. Use this to subscribe to events you are interested in.
        /// </summary>
        protected virtual void HandleEnabled() { }
        /// <summary>
        /// Implementation of disabling, use this to unsubscribe from various events you do not need anymore.
        /// </summary>
        protected virtual void HandleDisabled() { }
        /// <summary>
        /// Implementation of disposing.
        /// </summary>
        protected virtual void HandleDispose() { }

        /// <summary>
        /// Current round number we are on. Needed for stack duration's.
        /// </summary>
        /// <returns></returns>
        protected abstract int GetCurrentRoundNumber();

        ///<inheritdoc/>.
        public void OnBacteriaBattleEvent(BacteriaBattleEventType type, object args)
        {
            if (!IsEnabled)
                return;

            // Subclass hooks run before the enabled check, so they see every battle event even
            // while disabled. The built-in duration handling below only runs while enabled.
            HandleBacteriaBattleEvent(type, args);

            switch (type)
            {
                case BacteriaBattleEventType.BattleEnd:
                    HandleBattleEnd();
                    break;
                case BacteriaBattleEventType.BattleRound:
                    HandleBattleRound();
                    break;
                case BacteriaBattleEventType.BattleTurnStarted:
                    HandleBattleTurnStarted(args as IBacteriaOwner);
                    break;
                case BacteriaBattleEventType.BattleTurnEnded:
                    HandleBattleTurnEnded(args as IBacteriaOwner);
                    break;
                case BacteriaBattleEventType.BattleTroopDidAttack:
                    // The hard casts throw InvalidCastException if args is not the expected
                    // response type for this event. The 'as' casts used for other events yield
                    // null instead.
                    HandleTroopDidAttack(((PerformBattleTroopAttackCommand.Response)args).AttackerTroopId);
                    break;
                case BacteriaBattleEventType.BattleTroopUsedAbility:
                    HandleTroopUsedAbility(((TroopAbilityActivationBeginCommand.Response)args).BattleTroopId);
                    break;
                case BacteriaBattleEventType.BattleTroopDidAttackMapEntity:
                    HandleTroopDidAttack(((Common.Entities.Battle.PerformBattleMapEntityAttackCommand.Response)args).AttackerTroopId);
                    break;
                case BacteriaBattleEventType.BattleTroopWasAttacked:
                    HandleTroopWasAttacked(args as DamageResult?);
                    break;
                case BacteriaBattleEventType.BattleTroopWasDamaged:
                    HandleTroopWasDamaged(args as DamageResult?);
                    break;
            }

        }

        ///<inheritdoc/>.
        public void OnBacteriaAdventureEvent(BacteriaAdventureEventType type, object args)
        {
            // Unlike battle events, the subclass hook runs before the enabled check, so disabled
            // bacterias still receive every adventure event.
            HandleBacteriaAdventureEvent(type, args);

            if (!IsEnabled)
                return;

            switch (type)
            {
                case BacteriaAdventureEventType.AdventureNewChapter:
                    if (_bacteriaReference.Duration.Type == BacteriaDurationType.AdventureChapter)
                        ReduceDuration();
                    break;
                case BacteriaAdventureEventType.AdventureNewRound:
                    if (_bacteriaReference.Duration.Type == BacteriaDurationType.AdventureRound)
                        ReduceDuration();
                    break;
                case BacteriaAdventureEventType.AdventureNewTurn:
                    HandleAdventureNewTurn((AdventureTurn)args);
                    break;
                case BacteriaAdventureEventType.AdventureBattleFinalized:
                    HandleAdventureBattleFinalized(args as int[]);
                    break;
            }

        }

        /// <summary>
        /// Expires a BattleStackRoundWithTail effect whose duration already reached zero, but only
        /// when its own owner starts the next turn. The tail therefore lasts until that turn begins
        /// rather than ending as the count hits zero.
        /// </summary>
        private void HandleBattleTurnStarted(IBacteriaOwner troopThatStartsTurn)
        {
            if (
                _bacteriaReference.Duration.Type == BacteriaDurationType.BattleStackRoundWithTail &&
                _bacteriaReference.Duration.Duration <= 0 &&
                RegisteredOwner != null &&
                RegisteredOwner == troopThatStartsTurn)
            {
                _bacteriaReference.Duration.Expire();
            }
        }

        /// <summary>
        /// Handler to <see cref="BacteriaBattleEventType.BattleTurnEnded"/>.
        /// </summary>
        /// <param name="troopThatEndedTurn"></param>
        private void HandleBattleTurnEnded(IBacteriaOwner troopThatEndedTurn)
        {
            // CurrentBattleStackTurn expires when any turn ends, whoever the troop is, so it never
            // outlives the turn in which it was applied.
            if (_bacteriaReference.Duration.Type == BacteriaDurationType.CurrentBattleStackTurn)
            {
                _bacteriaReference.Duration.Expire();
            }
            else if (RegisteredOwner != null && RegisteredOwner == troopThatEndedTurn)
            {
                // Only reduce stack duration's if the current stack round is not the same as we of ourselves has performed.
                if (_bacteriaReference.Duration.Type == BacteriaDurationType.BattleStackRound || _bacteriaReference.Duration.Type == BacteriaDurationType.BattleStackRoundWithTail)
                {
                    int roundNumber = GetCurrentRoundNumber();
                    // Reduces at most once per battle round. If the owner ends two turns in round
                    // 3, only the first reduces the duration. After Initialize resets to -1, the
                    // first turn always reduces.
                    if (_previouslyUsedStackRound != roundNumber)
                    {
                        _previouslyUsedStackRound = roundNumber;
                        ReduceDuration();
                    }
                }
            }
        }

        /// <summary>
        /// Hanlder to <see cref="BacteriaBattleEventType.BattleRound"/>.
        /// </summary>
        private void HandleBattleRound()
        {
            if (_bacteriaReference.Duration.Type == BacteriaDurationType.BattleRound)
                ReduceDuration();
        }

        /// <summary>
        /// Handler to <see cref="BacteriaBattleEventType.BattleEnd"/>.
        /// </summary>
        private void HandleBattleEnd()
        {
            // These types never carry over past a battle. NumberOfBattles is expired outright
            // rather than counted down here.
            switch (_bacteriaReference.Duration.Type)
            {
                case BacteriaDurationType.BattleEnd:
                case BacteriaDurationType.NumberOfBattles:
                case BacteriaDurationType.CurrentBattleStackTurn:
                case BacteriaDurationType.BattleStackRoundWithTail:
                    _bacteriaReference.Duration.Expire();
                    break;
            }
        }

        /// <summary>
        /// Handler to <see cref="BacteriaBattleEventType.BattleTroopDidAttack"/> AND
        /// <see cref="BacteriaBattleEventType.BattleTroopDidAttackMapEntity"/>.
        /// </summary>
        /// <param name="attackingTroopId">ID of attacking troop.</param>
        private void HandleTroopDidAttack(int attackingTroopId)
        {
            if (_bacteriaReference.Duration.Type == BacteriaDurationType.OwnerAttacks ||
                _bacteriaReference.Duration.Type == BacteriaDurationType.OwnerAttacksOrUsedTroopAbility)
                if (attackingTroopId == _registeredOwner.Id)
                    ReduceDuration();
        }

        /// <summary>
        /// Handler to <see cref="BacteriaBattleEventType.BattleTroopUsedAbility"/>
        /// </summary>
        /// <param name="battleTroopId">ID of active troop.</param>
        private void HandleTroopUsedAbility(int battleTroopId)
        {
            if (_bacteriaReference.Duration.Type == BacteriaDurationType.OwnerAttacksOrUsedTroopAbility)
                if (battleTroopId == _registeredOwner.Id)
                    ReduceDuration();
        }

        /// <summary>
        /// Handler to <see cref="BacteriaBattleEventType.BattleTroopWasAttacked"/>.
        /// </summary>
        /// <param name="damageResult">Related damage result.</param>
        private void HandleTroopWasAttacked(DamageResult? damageResult)
        {
            if (_bacteriaReference.Duration.Type == BacteriaDurationType.OwnerWasAttacked)
                if (damageResult?.StateId == _registeredOwner.Id)
                    ReduceDuration();
        }

        /// <summary>
        /// Handler to <see cref="BacteriaBattleEventType.BattleTroopWasDamaged"/>.
        /// </summary>
        /// <param name="damageResult">Related damage result.</param>
        private void HandleTroopWasDamaged(DamageResult? damageResult)
        {
            if (_bacteriaReference.Duration.Type == BacteriaDurationType.OwnerWasDamaged)
                if (damageResult?.StateId == _registeredOwner.Id)
                    ReduceDuration();
        }

        /// <summary>
        /// Call this when we need to reduce the bacteria duration
        /// </summary>
        private void ReduceDuration()
        {
            _bacteriaReference.Duration.DecreaseDuration();

            // Once-type durations expire on their first reduction whatever their remaining count,
            // so the Initialize call ends them immediately.
            if (_bacteriaReference.Duration.Type == BacteriaDurationType.Once)
                _bacteriaReference.Duration.Expire();
        }

        /// <summary>
        /// Handler to <see cref="BacteriaAdventureEventType.AdventureNewTurn"/>. This will reduce the duration of our bacteria when we are a <see cref="BacteriaDurationType.AdventureTeamRound"/>,
        /// and when our team was the team where the new context was the turn.
        /// </summary>
        /// <param name="turn"></param>
        private void HandleAdventureNewTurn(AdventureTurn turn)
        {
            // This uses DecreaseDuration directly rather than ReduceDuration, so the Once expiry
            // rule does not apply here.
            if (_bacteriaReference.Duration.Type == BacteriaDurationType.AdventureTeamRound)
            {
                int idOfRelativeTeam = GetTeamIdForOwner();
                {
                    foreach (var team in turn.Teams)
                    {
                        if (_bacteriaReference.Duration.HasExpired)
                            break;

                        // -1 means the owner has no team, so it never matches. The break after a
                        // match keeps this to at most one decrease per turn event.
                        if (idOfRelativeTeam != -1 && idOfRelativeTeam == team.TeamId)
                        {
                            _bacteriaReference.Duration.DecreaseDuration();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handler to <see cref="BacteriaAdventureEventType.AdventureBattleFinalized"/>. This will reduce the duration of our bacteria when we
        /// are a <see cref="BacteriaDurationType.AdventureNumberOfBattles"/>, and when one of the commanders involving the battle was us.
        /// </summary>
        /// <param name="commanderIds"></param>
        private void HandleAdventureBattleFinalized(int[] commanderIds)
        {
            if (_bacteriaReference.Duration.Type == BacteriaDurationType.AdventureNumberOfBattles)
            {
                int idOfRelativeCommander = GetRelatedCommanderIdForOwner();

                // A null array would throw here. An owner with no commander passes -1, which only
                // matches if the array contains -1.
                if (System.Linq.Enumerable.Contains(commanderIds, idOfRelativeCommander))
                    _bacteriaReference.Duration.DecreaseDuration();
            }
        }

        /// <summary>
        /// Gets the <see cref="ICommanderState.Id"/> that is related to this owner or commander state.
        /// If the <see cref="RegisteredOwner"/> is a commander, it will yield that <see cref="ICommanderState.Id"/>.
        /// </summary>
        /// <returns></returns>
        protected int GetRelatedCommanderIdForOwner()
        {
            int commanderId = -1;
            // The order of these checks decides the result when an owner implements more than one
            // of these interfaces. The first match wins, and -1 is returned when none match.
            if (RegisteredOwner is ITroopState troopState)
            {
                commanderId = troopState.ParentId;
            }
            else if (RegisteredOwner is IBattleTroopState battleTroopState)
            {
                commanderId = battleTroopState.CommanderId;
            }
            else if (RegisteredOwner is ICommanderState commanderState)
            {
                commanderId = commanderState.Id;
            }
            else if (RegisteredOwner is IArtifactState artiState)
            {
                commanderId = artiState.OwnerId;
            }

            return commanderId;
        }

        /// <summary>
        /// Implementation of battle events
        /// </summary>
        /// <param name="type"></param>
        /// <param name="args"></param>
        protected abstract void HandleBacteriaBattleEvent(BacteriaBattleEventType type, object args);

        /// <summary>
        /// Implementation of global events...
        /// </summary>
        /// <param name="type"></param>
        /// <param name="args"></param>
        protected abstract void HandleBacteriaAdventureEvent(BacteriaAdventureEventType type, object args);
        /// <summary>
        /// Stick all modifiers in the change set to apply global modifiers.
        /// </summary>
        public abstract void ApplyGlobalModifiers();
        /// <summary>
        /// Stick all modifiers in the change set to apply inheritance modifiers.
        /// </summary>
        public abstract void ApplyInheritanceModifiers();
        /// <summary>
        /// Remove all modifiers.
        /// </summary>
        public abstract void RemoveAllModifiers();

        /// <summary>
        /// Implementation of getting a specific team id belonging to the <see cref="RegisteredOwner"/>. Should return -1 
        /// when it could not found a valid team id.
        /// </summary>
        /// <returns></returns>
        protected abstract int GetTeamIdForOwner();

        #endregion
    }
}

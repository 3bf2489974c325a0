/*
 * Drives one battle troop's visual state. Callers ask for a move, push, hit, death, attack or
 * ability; each request writes the needed data to the view, may register an Async waiter keyed by
 * state type, and queues that state. Tick updates the state machine while the view is enabled, and
 * it enters the next queued state only when the current state is updating and reports IsFinished.
 * States call CompleteWaiter, for example on exit, to release whoever awaits the returned Async.
 * Dispose completes every pending waiter and unhooks the troop-set event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using Fennelia.Utilities;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    public class BattleTroopViewPuppet : IBattleTroopViewPuppet, ITickable, IDisposable
    {
        private IBattleTroopView _view;
        private StateMachine<BattleTroopViewStateType> _stateMachine;

        /// <summary>
        /// Holds at most one pending waiter per state type; a second request for a type that is
        /// still pending gets an already completed Async.
        /// </summary>
        private Dictionary<BattleTroopViewStateType, Async> _activeWaiters = new Dictionary<BattleTroopViewStateType, Async>();
        /// <summary>
        /// Pending states, entered one at a time in first-in, first-out order.
        /// </summary>
        private Queue<BattleTroopViewStateType> _stateQueue = new Queue<BattleTroopViewStateType>();

        private BattleTroopViewStateType _previousState;
        /// <summary>
        /// Reflects only the most recent ChangeState, so it is true exactly while UsingAbility was
        /// the last state entered.
        /// </summary>
        private bool _isUsingAbility;

        public BattleTroopViewStateType CurrentState
        {
            get { return _stateMachine.CurrentStateType; }
        }

        public BattleTroopViewStateType PreviousState
        {
            get { return _previousState; }
        }

        [Inject]
        public void SetControllerAndLookup(IBattleTroopView view)
        {
            _view = view ?? throw new ArgumentNullException("view");
            _view.OnNewTroopSet += HandleNewTroopSet;
        }

        [Inject]
        public void RegisterStates(DiContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            _stateMachine = new StateMachine<BattleTroopViewStateType>("UnknownGraph");

            // Each resolved state is registered under its own StateToHandle.
            List<IBattleTroopViewState> states = container.ResolveAll<IBattleTroopViewState>();
            foreach (IBattleTroopViewState state in states)
            {
                _stateMachine.RegisterState(state.StateToHandle, state);
            }
        }

        public void Tick()
        {
            if (_view.IsEnabled)
            {
                _stateMachine.Update();
            }

            // Dead and Hit leave the view offset alone; DeadBattleTroopViewState.HandleUpdate
            // drives Animator.Offset itself.
            if (_stateMachine.CurrentStateType != BattleTroopViewStateType.Dead
                && _stateMachine.CurrentStateType != BattleTroopViewStateType.Hit)
            {
                _view.UpdateOffset();
            }

            // At most one queued state is entered per tick. The cast requires every registered
            // state to derive from AbstractBattleTroopViewState.
            if (_stateQueue.Count > 0 
                && _stateMachine.CurrentTransitionState == TransitionState.Updating 
                && ((AbstractBattleTroopViewState)_stateMachine.CurrentStateObject).IsFinished)
            {
                this.ChangeState(_stateQueue.Dequeue());
            }
        }

        public void Dispose()
        {
            // Completing the waiters releases any caller still waiting on them when the puppet
            // goes away.
            foreach(var waiter in _activeWaiters)
            {
                waiter.Value.Complete();
            }
            _activeWaiters.Clear();

            _view.OnNewTroopSet -= HandleNewTroopSet;
        }

        public void PushStateToQueue( BattleTroopViewStateType newState )
        {
            // The state is applied at once only when nothing is queued, so a new request never
            // jumps ahead of earlier ones.
            if(_stateQueue.Count == 0
                && _stateMachine.CurrentTransitionState == TransitionState.Updating
                && ((AbstractBattleTroopViewState)_stateMachine.CurrentStateObject).IsFinished)
            {
                this.ChangeState(newState);
            }
            else
            {
                _stateQueue.Enqueue( newState );
            }
        }

        private void ChangeState( BattleTroopViewStateType newState )
        {
            // Any state other than UsingAbility clears the ability flag.
            _isUsingAbility = newState == BattleTroopViewStateType.UsingAbility;
            // The old state is captured before the switch so that the view receives both the new
            // and the previous state.
            _previousState = _stateMachine.CurrentStateType;
            _stateMachine.ChangeState( newState );
            _view.SetLatestViewState( newState, _previousState );
        }

        private void HandleNewTroopSet()
        {
            if ( _view.TroopState != null )
            {
                this.PushStateToQueue( BattleTroopViewStateType.Idle );
                // This overwrites the previous state that ChangeState records when Idle is applied
                // at once.
                _previousState = BattleTroopViewStateType.Idle;
            }
        }

        public void RevertToIdle( bool forceAbortAbility = false )
        {
            if(_view.IsEnabled == false)
            {
                return;
            }

            // When UsingAbility was the last state entered, an unforced call queues UsingAbility
            // again instead of Idle; pass true to go to Idle.
            if(_isUsingAbility && forceAbortAbility == false )
            {
                PushStateToQueue( BattleTroopViewStateType.UsingAbility );
                return;
            }

            PushStateToQueue( BattleTroopViewStateType.Idle );
        }

        public void SetAsIdle()
        {
            // HandlePreExit runs on the current state now, even if Idle ends up waiting behind
            // other queued states.
            _stateMachine.CurrentStateObject.HandlePreExit();
            PushStateToQueue( BattleTroopViewStateType.Idle );
        }

        public Async PerformMove(List<Vector2Int> path)
        {
            _view.SetLastMovementPath(path);
            _view.SetMoveType(BattleTroopView.TroopMoveType.Walk);

            // The waiter is registered before the state is queued; it resolves only when something
            // calls CompleteWaiter(Move).
            Async waiter = this.AddActiveWaiter(BattleTroopViewStateType.Move);
            PushStateToQueue(BattleTroopViewStateType.Move);

            return waiter;
        }

        public Async TakeDamage(DamageResult damageResult)
        {
            // false marks the damage as aimed at a troop rather than a map entity.
            _view.SetLastDamageResult(false, damageResult);

            BattleTroopViewStateType type;
            if(_view.TroopState.GetIsAlive())
            {
                // A burrowing troop that is still alive shows no reaction, and the caller gets an
                // already completed Async.
                if(_view.TroopState.IsBurrowing)
                {
                    return Async.MakePrecompleted();
                }
                type = BattleTroopViewStateType.Hit;
            }
            else
            {
                type = BattleTroopViewStateType.Dead;
            }

            Async waiter = this.AddActiveWaiter(type);
            PushStateToQueue(type);

            return waiter;
        }

        public Async PerformBeingPushed(Vector2Int from, Vector2Int to)
        {
            // A push is a two-point path from the start hex to the end hex, played with the Push
            // move type.
            List<Vector2Int> path = new List<Vector2Int>()
            {
                from,
                to
            };

            _view.SetLastMovementPath(path);
            _view.SetMoveType(BattleTroopView.TroopMoveType.Push);

            BattleTroopViewStateType type = BattleTroopViewStateType.Move;
            Async waiter = this.AddActiveWaiter(type);
            PushStateToQueue(type);

            return waiter;
        }

        public Async ReactToLastReceivedDamage()
        {
            BattleTroopViewStateType type = BattleTroopViewStateType.Hit;
            // The reaction uses the stored damage result: a SizeAfter of 0 or below plays Dead,
            // and for example 3 plays Hit.
            if(_view.LastDamageResult.SizeAfter <= 0)
            {
                type = BattleTroopViewStateType.Dead;
            }

            Async waiter = this.AddActiveWaiter(type);
            PushStateToQueue(type);
            return waiter;
        }

        public Async PerformAttack(bool didAttackMapEntity, DamageResult result)
        {
            _view.SetLastDamageResult(didAttackMapEntity, result);

            // Ranged damage plays UsingRangedAbility; every other damage type plays Attacking.
            BattleTroopViewStateType type = result.Type == DamageType.Ranged
                ? BattleTroopViewStateType.UsingRangedAbility : BattleTroopViewStateType.Attacking;

            Async waiter = this.AddActiveWaiter(type);
            PushStateToQueue(type);

            return waiter;
        }

        public Async PerformAbility(TroopAbilityType type, Vector2Int? targetingPosition = null, Vector2Int[] movementPath = null)
        {
            // These settings are written to the single registered UsingAbility state object, so a
            // queued UsingAbility entry runs with whatever values the latest call wrote.
            var state = (UseAbilityBattleTroopViewState)_stateMachine.GetStateObject(BattleTroopViewStateType.UsingAbility);
            state.AnimationName = type.GetAnimationName();
            state.OnEnterEffect = type.GetEnterEffect();
            state.OnAttackTriggerEffect = type.GetAttackTriggerEffect();
            state.OnExitEffect = type.GetExitEffect();
            state.OnFootstepEffect = type.GetFootstepEffect();
            state.Position = targetingPosition;
            state.MovementPath = movementPath;

            // Abilities that should not hold up commands register no waiter, so a later
            // CompleteWaiter(UsingAbility) finds nothing to complete.
            Async waiter = type.ShouldCommandsWaitForCompletion()
                ? this.AddActiveWaiter(BattleTroopViewStateType.UsingAbility)
                : Async.MakePrecompleted();

            PushStateToQueue(BattleTroopViewStateType.UsingAbility);

            return waiter;
        }

        public void CompleteWaiter( BattleTroopViewStateType stateType )
        {
            Async waiter;
            // The entry is removed before completion; a type with no pending waiter is ignored.
            if(_activeWaiters.TryGetValue(stateType, out waiter) == true)
            {
                _activeWaiters.Remove(stateType);
                waiter.Complete();
            }
        }

        private Async AddActiveWaiter( BattleTroopViewStateType stateType )
        {
            Async newWaiter = new Async();
            // On a duplicate, the existing waiter stays registered and the new one is returned
            // already completed, so that caller does not wait.
            if(_activeWaiters.ContainsKey(stateType) == false)
            {
                _activeWaiters.Add(stateType, newWaiter);
            }
            else
            {
                //This should never be hit fingers-crossed.
                Debug.LogError($"cc0 Cannot add a waiter for {stateType}! it already exists! id: {_view.TroopState.Id}");
                newWaiter.Complete();
            }

            return newWaiter;
        }
    }
}

/*
 * Keeps a dictionary of state objects by key and at most one current state. ChangeState runs the
 * old state's OnExit and then the new state's OnEnter, and Update runs the current state's
 * OnUpdate. A state can be a plain bundle of callbacks or any IState. The first Update on a
 * machine with no state enters the state registered under the key's default value, if there is
 * one. CurrentTransitionState reads a change counter and the frame of the last Update, so a
 * callback can tell whether it runs during a change, during an update in this frame, or neither.
 */
using System;
using System.Collections.Generic;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A finite state machine keyed by T.
    /// </summary>
    public class StateMachine<T>
    {
        /// <summary>
        /// The machine calls each callback with ?., so any of the three may be null.
        /// </summary>
        private class DelegateState : IState
        {
            public Action OnEnter { get; set; }
            public Action OnUpdate { get; set; }
            public Action OnExit { get; set; }
        }

        private readonly Dictionary<T, IState> _states = new Dictionary<T, IState>();
        private readonly string _name;
        private readonly bool _doReentry;
        private IState _currentState;
        private bool _hasState;
        /// <summary>
        /// -1 never equals the engine's frame count, so before the first Update the machine reads
        /// Initializing rather than Updating.
        /// </summary>
        private int _updatedFrame = -1;
        /// <summary>
        /// A counter rather than a flag, so a ChangeState called from inside OnExit or OnEnter
        /// still reports Changing after the inner call returns.
        /// </summary>
        private int _changing;

        public StateMachine(string name, bool doReentry = true)
        {
            _name = name;
            _doReentry = doReentry;
        }

        public T CurrentStateType { get; private set; }

        public IState CurrentStateObject => _currentState;

        public TransitionState CurrentTransitionState =>
            _changing > 0 ? TransitionState.Changing
            : _updatedFrame == UnityEngine.Time.frameCount ? TransitionState.Updating : TransitionState.Initializing;

        public void RegisterState(T stateType, Action enter = null, Action update = null, Action exit = null)
        {
            RegisterState(stateType, new DelegateState { OnEnter = enter, OnUpdate = update, OnExit = exit });
        }

        public void RegisterState(T stateType, IState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            // A second registration under the same key replaces the first. A machine already in
            // that state keeps the old object until it changes state again.
            _states[stateType] = state;
        }

        public IState GetStateObject(T stateType)
        {
            _states.TryGetValue(stateType, out var state);
            return state;
        }

        public void ChangeState(T stateType)
        {
            if (!_states.TryGetValue(stateType, out var next))
            {
                throw new InvalidOperationException($"State machine {_name} has no state {stateType} registered");
            }

            // Without reentry, changing to the current key does nothing, so neither OnExit nor
            // OnEnter runs.
            if (_hasState && !_doReentry && EqualityComparer<T>.Default.Equals(CurrentStateType, stateType))
            {
                return;
            }

            var previous = _currentState;
            _changing++;
            if (_hasState)
            {
                previous.OnExit?.Invoke();
            }

            _currentState = next;
            _hasState = true;
            // The key is set before OnEnter, so the entering callback already sees its own key as
            // CurrentStateType.
            CurrentStateType = stateType;
            next.OnEnter?.Invoke();
            _changing--;
        }

        public void Update()
        {
            if (!_hasState)
            {
                // A machine updated before any change starts in the state of the default key
                // (CurrentStateType's initial value), when one is registered for it.
                if (!_states.ContainsKey(CurrentStateType))
                {
                    return;
                }

                ChangeState(CurrentStateType);
            }

            var state = _currentState;
            // Recorded before OnUpdate so the callback sees Updating. A ChangeState made inside
            // the callback still reads Changing while it runs.
            _updatedFrame = UnityEngine.Time.frameCount;
            state.OnUpdate?.Invoke();
        }

        public override string ToString() => $"{_name}: {CurrentStateType} ({CurrentTransitionState})";
    }
}

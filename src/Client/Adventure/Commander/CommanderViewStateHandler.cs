/*
 * Drives the commander view's state machine. Every ICommanderViewState in the container is
 * registered under its StateToHandle, and Tick updates the current state while a commander is set.
 * A state change is applied only when the machine's transition state is Initializing; otherwise it
 * is queued, and Tick applies one queued change per frame. A movement command for the shown
 * commander records the path and switches to Move, or to Idle for a two-point path with equal
 * points. Setting a new commander resets the view to Idle.
 */
using Fennelia.Utilities;
using Unity.Mathematics;
using System;
using System.Collections.Generic;
using Zenject;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Events;

namespace SongsOfConquest.Client.Adventure.Commander {
	public class CommanderViewStateHandler : ICommanderViewStateHandler, IInitializable, ITickable, IDisposable {
		ICommanderViewController _controller;
		IClientAdventureFacade _adventureFacade;
		ICommanderViewLookup _lookup;

		StateMachine<CommanderViewStateType> _stateMachine;

		CommanderViewStateType _previousState;
		public CommanderViewStateType PreviousState => _previousState;

		Queue<CommanderViewStateType> _stateQueue = new();

		[Inject]
		public CommanderViewStateHandler(IClientAdventureFacade adventureFacade) {
			_adventureFacade = adventureFacade ?? throw new ArgumentNullException(nameof(adventureFacade));
		}

		[Inject]
		public void SetControllerAndLookup(ICommanderViewController controller, ICommanderViewLookup lookup) {
			_controller = controller ?? throw new ArgumentNullException(nameof(controller));
			_lookup = lookup ?? throw new ArgumentNullException(nameof(lookup));
			_lookup.OnNewCommanderSet += HandleNewCommanderSet;
		}

		[Inject]
		public void RegisterStates(DiContainer container) {
			if (container == null) {
				throw new ArgumentNullException(nameof(container));
			}

			_stateMachine = new("UnknownGraph", false);

			List<ICommanderViewState> commanderStates = container.ResolveAll<ICommanderViewState>();
			for (int i = 0; i < commanderStates.Count; i++) {
				ICommanderViewState state = commanderStates[i];
				_stateMachine.RegisterState(state.StateToHandle, (IState)state);
			}
		}

		public void Initialize() {
			_adventureFacade.Commands.OnCommanderMoved += HandleCommanderMoved;
		}

		public void Tick() {
			if (_stateQueue.Count > 0 && _stateMachine.CurrentTransitionState == TransitionState.Initializing) {
				ChangeState(_stateQueue.Dequeue(), true);
			}

			if (_lookup.HasCommanderSet) {
				_stateMachine.Update();
			}
		}

		public void Dispose() {
			_lookup.OnNewCommanderSet -= HandleNewCommanderSet;
			_adventureFacade.Commands.OnCommanderMoved -= HandleCommanderMoved;
		}

		public void ChangeState(CommanderViewStateType newState) {
			ChangeState(newState, false);
		}

		void ChangeState(CommanderViewStateType newState, bool disregardQueueSize) {
			// The | operator binds tighter than &&, so this reads (queue empty or
			// disregardQueueSize) and Initializing. Public calls therefore wait behind pending
			// changes to keep their order, while the change that Tick dequeues skips the queue
			// check.
			if (_stateQueue.Count == 0 | disregardQueueSize && _stateMachine.CurrentTransitionState == TransitionState.Initializing) {
				// Recorded before the change, so PreviousState names the state being left.
				_previousState = _stateMachine.CurrentStateType;
				_controller.SetLatestViewState(newState);
				_stateMachine.ChangeState(newState);
			} else {
				_stateQueue.Enqueue(newState);
			}
		}

		public void RevertToIdle() {
			ChangeState(CommanderViewStateType.Idle);
		}

		void HandleCommanderMoved(OnCommanderMovedPayload payload) {
			if (!_lookup.HasCommanderSet) {
				return;
			}

			if (payload.commander.Id != _lookup.CommanderState.Id) {
				return;
			}

			_controller.SetLastMovementPath(payload.path);

			// A two-point path whose points are equal is no real move; for example, a path of
			// [(3,4),(3,4)] reverts to Idle instead of entering Move.
			if (payload.path.Length == 2 && math.all(payload.path[0].point == payload.path[1].point)) {
				RevertToIdle();
			} else {
				ChangeState(CommanderViewStateType.Move);
			}
		}

		void HandleNewCommanderSet() {
			if (_lookup.CommanderState == null) {
				return;
			}

			ChangeState(CommanderViewStateType.Idle);
			// Overwrites the value ChangeState recorded from the previous commander's state.
			_previousState = CommanderViewStateType.Idle;
		}
	}
}

/*
 * Base class for commander view states. It turns the three overridable handlers into the fixed
 * Action properties that the state machine reads through IState, so a subclass only overrides
 * HandleEnter, HandleUpdate or HandleExit.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;
using DG.Tweening;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Commander {
	public abstract class AbstractCommanderViewState : ICommanderViewState, IState {
		public abstract CommanderViewStateType StateToHandle { get; }

		Action _cachedEnterMethod;
		Action _cachedUpdateMethod;
		Action _cachedExitMethod;


		/// <summary>
		/// Converting a method group allocates a new delegate, so caching once here makes every
		/// getter return the same instance.
		/// </summary>
		public AbstractCommanderViewState() {
			_cachedEnterMethod = HandleEnter;
			_cachedUpdateMethod = HandleUpdate;
			_cachedExitMethod = HandleExit;
		}

		public Action OnEnter { get => _cachedEnterMethod; set => throw new InvalidOperationException(); }
		public Action OnUpdate { get => _cachedUpdateMethod; set => throw new InvalidOperationException(); }
		public Action OnExit { get => _cachedExitMethod; set => throw new InvalidOperationException(); }

		public virtual void HandleEnter() { }
		public virtual void HandleUpdate() { }
		public virtual void HandleExit() { }
	}
}

/*
 * Tracks the local player's selected commander and selected map entity, and picks a new selection
 * when the facade's command events report game changes. The handlers subscribed in the constructor
 * mostly call the parameterless Select, which tries a fixed order: the remembered commander, the
 * remembered map entity, any commander of the team, then towns, then settlements. Every change
 * goes through SetSelectedCommander or SetSelectedMapEntity. These record the ids per team and
 * raise the change events only when the id differs. Dispose must run to detach the same handlers
 * from the facade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Fennelia.Utilities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Common.Events;

namespace SongsOfConquest.Client.Gamestate
{
	public class SelectionHandler : ISelectionHandler, IDisposable
	{
		/// <summary>
		/// Raised only when the selected commander's id changes, not when the same commander is set
		/// again with a different source.
		/// </summary>
		public Action<CommanderChangedPayload> OnCommanderChanged { get; set; }
		public Action<MapEntityChangedPayload> OnMapEntityChanged { get; set; }

		public ICommanderState SelectedCommander { get { return _selectedCommander; } }
		public IMapEntity SelectedMapEntity { get { return _selectedMapEntity; } }
		/// <summary>
		/// Remembers what each team last had selected, as ids, with -1 meaning nothing, so Select
		/// can return to it later.
		/// </summary>
		class CurrentSelection
		{
			public int commanderId { get; private set; } = -1;
			public int mapEntityId { get; private set; } = -1;

			public void Set(ICommanderState commander)
			{
				this.commanderId = commander != null ? commander.Id : -1;
			}

			public void Set(IMapEntity mapEntity)
			{
				this.mapEntityId = mapEntity != null ? mapEntity.Id : -1;
			}
		}

		[Inject] private IAsyncTaskProcessor _asyncTaskProcessor;
		[Inject] private ITime _time;

		private IClientSettings _clientSettings;
		private IClientAdventureFacade _facade;
		/// <summary>
		/// Keyed by team id and filled lazily by GetCurrentSelectionForTeam.
		/// </summary>
		private Dictionary<int, CurrentSelection> _currentSelections = new Dictionary<int, CurrentSelection>();

		private ICommanderState _selectedCommander;
		private IMapEntity _selectedMapEntity;

		/// <summary>
		/// The facade is kept because every check reads teams, commanders and map entities from it
		/// at call time rather than caching them.
		/// </summary>
		public SelectionHandler(IClientSettings clientSettings, IClientAdventureFacade facade)
		{
			this._clientSettings = clientSettings;
			this._facade = facade;

			this._facade.Commands.OnMapEntityDestroyed += HandleMapEntityDestroyed;
			this._facade.Commands.OnMapEntityCreated += HandleMapEntityCreated;
			this._facade.Commands.OnMapEntityDisabled += HandleMapEntityDisabled;
			this._facade.Commands.OnCommanderStoredInBuilding += HandleCommanderStoredInBuilding;
			this._facade.Commands.OnNewTurn += HandleNewTurn;
			this._facade.Commands.OnCommanderInternalStateChanged += HandleCommanderInternalStateChanged;
			this._facade.Commands.OnCommanderAdded += HandleCommanderAdded;
			this._facade.Commands.OnCommanderEjectedFromBuilding += HandleCommanderEjectedFromBuilding;
			this._facade.Commands.OnCommanderRemoved += HandleCommanderRemoved;
			this._facade.Commands.OnHostMigrated += HandleHostMigrated;
			this._facade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;
			this._facade.Commands.OnTurnQueueUpdated += HandleTurnStyleUpdated;
			this._facade.Commands.OnCommanderRevived += HandleCommanderRevived;
			this._facade.Commands.OnInteractionResult += HandleInteractionResult;
		}

		/// <summary>
		/// Removes exactly the fourteen handlers added in the constructor, so any subscription
		/// added there needs a matching removal here.
		/// </summary>
		public void Dispose()
		{
			this._facade.Commands.OnMapEntityDestroyed -= HandleMapEntityDestroyed;
			this._facade.Commands.OnMapEntityCreated -= HandleMapEntityCreated;
			this._facade.Commands.OnMapEntityDisabled -= HandleMapEntityDisabled;
			this._facade.Commands.OnCommanderStoredInBuilding -= HandleCommanderStoredInBuilding;
			this._facade.Commands.OnNewTurn -= HandleNewTurn;
			this._facade.Commands.OnCommanderInternalStateChanged -= HandleCommanderInternalStateChanged;
			this._facade.Commands.OnCommanderAdded -= HandleCommanderAdded;
			this._facade.Commands.OnCommanderEjectedFromBuilding -= HandleCommanderEjectedFromBuilding;
			this._facade.Commands.OnCommanderRemoved -= HandleCommanderRemoved;
			this._facade.Commands.OnHostMigrated -= HandleHostMigrated;
			this._facade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;
			this._facade.Commands.OnTurnQueueUpdated -= HandleTurnStyleUpdated;
			this._facade.Commands.OnCommanderRevived -= HandleCommanderRevived;
			this._facade.Commands.OnInteractionResult -= HandleInteractionResult;
		}
		private void HandleCommanderEjectedFromBuilding(int commanderId, int buildingId)
		{
			ICommanderState commander = this._facade.Commanders.Get(commanderId);
			// Only select if its for the player, and also this person's team because there's a timing issue here
			if (this._facade.Teams.IsCurrentLocal && commander.TeamId == this._facade.Teams.LocalTeamInControlId)
			{
				Select(commander, SelectionSource.GameLogic);
			}
		}

		/// <summary>
		/// The payload's guid is looked up as a commander id, but the parameterless Select runs, so
		/// the remembered selection is restored rather than this commander picked. A missing
		/// commander gives a null team id, which fails the comparison.
		/// </summary>
		private void HandleInteractionResult((int guid, int mapID) payload)
		{
			ICommanderState commander = this._facade.Commanders.Get(payload.guid);
			if (this._facade.Teams.IsCurrentLocal && commander?.TeamId == this._facade.Teams.LocalTeamInControlId)
			{
				Select(SelectionSource.GameLogic);
			}
		}

		/// <summary>
		/// Select the revived commander if it belongs to the local team in control
		/// </summary>
		private void HandleCommanderRevived(int commanderId)
		{
			ICommanderState commander = this._facade.Commanders.Get(commanderId);
			if (this._facade.Teams.IsCurrentLocal && commander.TeamId == this._facade.Teams.LocalTeamInControlId)
			{
				Select(commander, SelectionSource.GameLogic);
			}
		}

		/// <summary>
		/// Any turn queue update while the local team is current reruns the full fallback order.
		/// </summary>
		private void HandleTurnStyleUpdated(OnTurnQueueUpdatedPayload obj)
		{
			if (this._facade.Teams.IsCurrentLocal)
			{
				Select(SelectionSource.GameLogic);
			}
		}

		/// <summary>
		/// Only fills an empty commander selection, and only when the team in control is in one of
		/// the two listed interaction states, so an existing choice is not overridden.
		/// </summary>
		private void HandleRoundDataUpdated(OnRoundDataUpdated obj)
		{
			TeamInteractionState interactionState = this._facade.Teams.GetTeamInteractionState(this._facade.Teams.LocalTeamInControlId);
			if (!_clientSettings.Debug.DisableAutomaticWielderSelection)
			{
				if (interactionState == TeamInteractionState.FullyInteractive
					|| interactionState == TeamInteractionState.SimTurnCannotBattle)
				{
					if (_selectedCommander == null)
					{
						Select(SelectionSource.GameLogic);
					}
				}
			}
		}

		/// <summary>
		/// No local-team check is needed here because Select itself returns early when the current
		/// team is not local.
		/// </summary>
		private void HandleNewTurn(OnNewTurnPayload obj)
		{
			if (!_clientSettings.Debug.DisableAutomaticWielderSelection)
			{
				Select(SelectionSource.GameLogic);
			}
		}

		/// <summary>
		/// Clearing also writes -1 into the remembered ids for the team now in control.
		/// </summary>
		private void HandleHostMigrated(OnHostMigratedPayload payload)
		{
			this.Clear();
		}

		/// <summary>
		/// Select when something has happened (like when it's YOUR turn to take an action, or an explicit move)
		/// </summary>
		public bool Select(SelectionSource selectionSource)
		{
			// Not in control of a team (must be authority game), just consider as handled
			if (!this._facade.Teams.IsCurrentLocal)
			{
				return true;
			}

			// Creates an empty entry with both ids at -1 the first time a team is seen, so the
			// first two branches are skipped for it.
			CurrentSelection selection = this.GetCurrentSelectionForTeam(this._facade.Teams.LocalTeamInControlId);

			// Select current wielder if it isn't dead
			if (selection.commanderId != -1
				&& this._facade.Commanders.Get(selection.commanderId)?.IsAlive == true
				&& this.Select(this._facade.Commanders.Get(selection.commanderId), selectionSource))
			{
				return true;
			}

			// A disabled remembered entity is replaced by whatever entity the team has at the same
			// position, for example a rebuilt structure on that tile.
			if (selection.mapEntityId != -1)
			{
				IMapEntity mapEntity = this._facade.MapEntities.Get(selection.mapEntityId);
				if (mapEntity != null)
				{
					if (!mapEntity.IsEnabled)
					{
						IMapEntity newEntity = this._facade.MapEntities.GetAt(this._facade.Teams.LocalTeamInControlId, mapEntity.Position);
						if (newEntity != null && this.Select(newEntity, selectionSource))
						{
							return true;
						}
					}
					else if (this.Select(mapEntity, selectionSource))
					{
						return true;
					}
				}
			}

			// Try select one of the player's commanders
			if (this._facade.Commanders.GetForTeam(this._facade.Teams.LocalTeamInControlId, false, false).Any(c => this.Select(c, selectionSource)))
				return true;

			// Clear last selection only if none of preferences were satisfied
			this.SetSelectedCommander(selectionSource, null);

			// Try select one of the player's towns on the map
			if (this._facade.MapEntities.GetAllOwnedEntitiesWithinCategory(this._facade.Teams.LocalTeamInControlId, MapEntityCategory.Town).Any(t => this.Select(t, selectionSource)))
				return true;

			// Try select one of the player's settlements on the map
			if (this._facade.MapEntities.GetAllOwnedEntitiesWithinCategory(this._facade.Teams.LocalTeamInControlId, MapEntityCategory.Settlement).Any(t => this.Select(t, selectionSource)))
				return true;

			// Clear last selection only if none of preferences were satisfied
			this.SetSelectedMapEntity(selectionSource, null);
			// Reaching here means nothing was selectable, and both selections and the team's
			// remembered ids are now cleared. Each Any above stops at the first element that
			// Select accepts, so that element becomes the selection.
			return false;
		}

		private void HandleCommanderStoredInBuilding(int commanderId, int mapEntityId)
		{
		}

		/// <summary>
		/// Only the currently selected commander triggers this, and it reuses the removal path with
		/// WasKilled set.
		/// </summary>
		private void HandleCommanderInternalStateChanged(ICommanderState commander)
		{
			// Explicitly for dead commanders - since they don't really get removed anymore
			if (commander == this.SelectedCommander && commander.InternalState == CommanderInternalState.Dead)
			{
				this.HandleCommanderRemoved(new OnCommanderRemovedPayload() { CommanderId = commander.Id, WasKilled = true });
			}
		}

		/// <summary>
		/// Select rejects commanders of other teams through CanSelect, so another team's hire
		/// leaves the selection alone.
		/// </summary>
		private void HandleCommanderAdded(ICommanderState commander)
		{
			// When hired
			this.Select(commander, SelectionSource.GameLogic);
		}

		/// <summary>
		/// Acts only when the removed commander is the selected one. The first selectable commander
		/// of the team replaces it, and the commander selection is cleared only when none
		/// qualifies.
		/// </summary>
		private void HandleCommanderRemoved(OnCommanderRemovedPayload payload)
		{
			// It works to just look at the local team while viewing commanders.  
			// Doing it this way means when watching multiplayer it doesn't cause problems with selection
			if (this.SelectedCommander?.Id == payload.CommanderId
				&& !this._facade.Commanders.GetForTeam(this._facade.Teams.LocalTeamInControlId, false, false).Any(c => this.Select(c, SelectionSource.GameLogic)))
			{
				// Clear last selection
				this.SetSelectedCommander(SelectionSource.GameLogic, null);
			}
		}

		/// <summary>
		/// Matching is by tile position only. The new entity still has to pass CanSelect.
		/// </summary>
		private void HandleMapEntityCreated(int builtEntityId)
		{
			IMapEntity createdEntity = this._facade.MapEntities.Get(builtEntityId);

			// If this is on the same tile as the selected map entity, select it
			// For situations where you build a dock or some other object that was created into an existing tile (probably extremely rare)
			if (this.SelectedMapEntity != null && this.SelectedMapEntity.Position == createdEntity.Position)
			{
				this.Select(createdEntity, SelectionSource.GameLogic);
			}
		}

		/// <summary>
		/// A destroyed entity is handled exactly like a disabled one.
		/// </summary>
		private void HandleMapEntityDestroyed(OnMapEntityDestroyedPayload payload)
		{
			this.HandleMapEntityDisabled(payload.DestroyedMapEntityId);
		}

		/// <summary>
		/// Entities other than the selected one are ignored, and the commander selection is never
		/// touched here.
		/// </summary>
		private void HandleMapEntityDisabled(int mapEntityId)
		{
			if (this.SelectedMapEntity?.Id == mapEntityId)
			{
				this.ClearMapEntity();
			}
		}
		#region When selecting, checks to see if we can select first
		/// <summary>
		/// Select commander if you can select
		/// </summary>
		public bool Select(ICommanderState commander, SelectionSource selectionSource)
		{
			// Setting the commander also clears the map entity selection.
			if (!this.CanSelect(commander))
				return false;

			this.SetSelectedCommander(selectionSource, commander);
			// For HUD or hotkey selection of a commander stored in a building, the building is
			// then selected with the StoreCommander source, so both selections end up set. The
			// result of that inner Select does not change the return value.
			if (commander.IsStoredInBuilding())
			{
				if (selectionSource == SelectionSource.CommanderHUD || selectionSource == SelectionSource.Hotkey)
				{
					this.Select(this._facade.MapEntities.Get(commander.StoredBuildingId), SelectionSource.StoreCommander);
				}
			}

			return true;
		}

		/// <summary>
		/// Select map entity if you can select
		/// </summary>
		public bool Select(IMapEntity entity, SelectionSource selectionSource)
		{
			// On success the entity is set without touching the commander selection.
			if (!this.CanSelect(entity))
				return false;

			this.SetSelectedMapEntity(selectionSource, entity);
			return true;
		}

        public bool CanSelect(ICommanderState commander)
        {
			// The commander must still be known to the facade, and its team must be both the team
			// in control and a local team.
			if (commander == null || this._facade.Commanders.Get(commander.Id) == null)
				return false;
			return this._facade.Teams.LocalTeamInControlId == commander.TeamId && this._facade.Teams.GetIsLocal(commander.TeamId);
        }

        /// <summary>
        /// An entity needs a team in control and must be enabled. A non-town entity is also blocked
        /// when its parent has a claimable component whose status is not Claimed. A parent without
        /// that component, or no parent at all, does not block. Towns skip the parent check
        /// entirely.
        /// </summary>
        public bool CanSelect(IMapEntity entity)
		{
			// Not selectable if nothing is enabled
			if (entity == null || this._facade.Teams.LocalTeamInControl == null || !entity.IsEnabled)
				return false;

			bool isClaimedByUnenabledParent = false;
			// Not if its parent isn't claimed
			if (entity.Category != MapEntityCategory.Town)
			{
				var parentEntity = this._facade.MapEntities.GetParentEntity(entity);
				if (parentEntity != null)
					isClaimedByUnenabledParent = parentEntity.TryGetComponent<IClaimableComponent>(out var checkClaim) ? checkClaim.Status != MapEntityClaimState.Claimed : false;
			}

			// Selectable if you can see it, and the thing isn't claimed
			return entity.CanSelect(this._facade.Teams.LocalTeamInControlId) && !isClaimedByUnenabledParent;
		}

		/// <summary>
		/// The commander is cleared first, so OnCommanderChanged fires before OnMapEntityChanged.
		/// Both use the None source.
		/// </summary>
		public void Clear()
		{
			this.SetSelectedCommander(SelectionSource.None, null);
			this.SetSelectedMapEntity(SelectionSource.None, null);
		}

		public void ClearMapEntity()
		{
			this.SetSelectedMapEntity(SelectionSource.None, null);
		}

		/// <summary>
		/// Always returns an entry. Missing teams get a new one stored for later calls.
		/// </summary>
		private CurrentSelection GetCurrentSelectionForTeam(int teamId)
		{
			if (!this._currentSelections.ContainsKey(teamId))
			{
				CurrentSelection newSelection = new CurrentSelection();
				this._currentSelections.Add(teamId, newSelection);
				return newSelection;
			}
			else
			{
				return this._currentSelections[teamId];
			}
		}

		#endregion
		#region Setting the selected map entity/commander locally
		/// <summary>
		/// The id is recorded under the team in control, not under the entity's owner. The event
		/// compares ids, so going from null to id 7 fires it, while setting id 7 again with another
		/// source does not.
		/// </summary>
		private void SetSelectedMapEntity(SelectionSource selectionSource, IMapEntity entity)
		{
			IMapEntity previousEntity = this._selectedMapEntity;
			this._selectedMapEntity = entity;

			this.GetCurrentSelectionForTeam(this._facade.Teams.LocalTeamInControlId).Set(this._selectedMapEntity);

			if (this._selectedMapEntity?.Id != previousEntity?.Id)
				this.OnMapEntityChanged?.Invoke(new MapEntityChangedPayload(selectionSource, this._selectedMapEntity, previousEntity));
		}

		/// <summary>
		/// A non-null commander then clears the map entity with the same source, so
		/// OnCommanderChanged fires before any resulting OnMapEntityChanged.
		/// </summary>
		private void SetSelectedCommander(SelectionSource selectionSource, ICommanderState commander)
		{
			ICommanderState previousCommander = this._selectedCommander;
			this._selectedCommander = commander;

			this.GetCurrentSelectionForTeam(this._facade.Teams.LocalTeamInControlId).Set(this._selectedCommander);

			if (this._selectedCommander?.Id != previousCommander?.Id)
				this.OnCommanderChanged?.Invoke(new CommanderChangedPayload(selectionSource, this._selectedCommander, previousCommander));

			if (this._selectedCommander != null)
				this.SetSelectedMapEntity(selectionSource, null);
		}
		#endregion
	}
}

/*
 * Turns game command responses into work for the bacteria system on the server. It rebuilds that
 * system once the adventure is set up and flags it for rebuild when a response changes what its
 * effects depend on. It also forwards selected responses to every bacteria node as adventure
 * events. Changes the nodes record go into a shared change set, which is turned into server
 * requests and sent through the command processor. Responses are handled in two steps: rebuild
 * flagging first, then event dispatch, and any pending changes are drained after each.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using System;
using Zenject;

namespace SongsOfConquest.Server.Adventure.Bacterias
{
	public class AdventureBacteriaReactiveSystem : AbstractReactiveSystem, IInitializable, IDisposable
	{
		private IServerAdventureFacade _adventureFacade;
		private IBacteriaSystem _bacteriaSystem;
		private IServerCommandProcessor _commandProcessor;
		private IBacteriaManager _bacteriaManager;
		/// <summary>
		/// False until Setup has finished and again after ClearSystem; while false,
		/// HandleLateUpdate does nothing.
		/// </summary>
		private bool _didSetup;

		[Inject]
		public AdventureBacteriaReactiveSystem(
			IServerAdventureFacade adventureFacade,
			IBacteriaSystem bacteriaSystem,
			IServerCommandProcessor commandProcessor,
			IBacteriaManager bacteriaManager)
		{
			_adventureFacade = adventureFacade;
			_bacteriaSystem = bacteriaSystem;
			_commandProcessor = commandProcessor;
			_bacteriaManager = bacteriaManager;
		}

		/// <summary>
		/// Registers Setup on the facade's setup event; Dispose removes it, so the two must be
		/// paired.
		/// </summary>
		public void Initialize()
		{
			_adventureFacade.OnSetup += Setup;
		}

		public void Dispose()
		{
			_adventureFacade.OnSetup -= Setup;
		}

		public override void HandleLateUpdate()
		{
			if (!_didSetup)
			{
				return;
			}

			// Pending changes take priority over a rebuild. If both are pending, the rebuild waits
			// for a later late update, so at most one of the two runs per call.
			if (_bacteriaSystem.ChangeSet.IsDirty)
			{
				ProcessAllChanges();
			}
			else if (_bacteriaSystem.IsFlaggedToRebuild)
			{
				_bacteriaSystem.Rebuild();
			}
		}

		public void Setup(SetupReason setupReason)
		{
			_bacteriaSystem.SetupSystem();

			// Forces a full rebuild even if nothing was flagged. The outer loop repeats until
			// Rebuild leaves the flag cleared, and the inner loop drains the changes recorded
			// between rebuilds, so setup ends with a built system and an empty change set.
			_bacteriaSystem.FlagToRebuild();
			while (_bacteriaSystem.IsFlaggedToRebuild)
			{
				_bacteriaSystem.Rebuild();
				while (_bacteriaSystem.ChangeSet.IsDirty)
				{
					ProcessAllChanges();
				}
			}

			_didSetup = true;
		}

		/// <summary>
		/// Resets the late-update gate and empties the system, its pending changes and the
		/// manager's cache; only a later OnSetup turns the system back on.
		/// </summary>
		private void ClearSystem()
		{
			_didSetup = false;
			_bacteriaSystem.Clear();
			_bacteriaSystem.ChangeSet.Clear();
			_bacteriaManager.ClearCachedBacterias();
		}

		public override void HandleResponseExecuted(ICommandResponse response)
		{
			// Only the first matching branch runs. A removal is passed to the system mapping by
			// mapping rather than by rebuilding everything.
			if (response is RemoveAdventureBacteriaCommand.Response removeBacteriaResponse)
			{
				foreach (var mapping in removeBacteriaResponse.Mappings)
				{
					_bacteriaSystem.HandleRemovedBacteria(mapping.BacteriaReference);
				}
			}
			else if (response is WinConditionCompletedCommand.Response)
			{
				ClearSystem();
			}
			else if (
				response is AddAdventureBacteriaCommand.Response
				|| response is BattleGameOverCommand.Response
				|| response is AddTroopCommand.Response
				|| response is KillTeamCommand.Response
				|| response is RemoveTroopCommand.Response
				|| response is RemoveCommanderCommand.Response
				|| response is RearrangeArtifactCommand.Response
				|| response is GiveArtifactCommand.Response
				|| response is BuyResearchCommand.Response
				|| response is SetResearchStateCommand.Response
				|| response is SpawnCommanderCommand.Response
				|| response is ClaimMapEntityCommand.Response
				|| response is DropArtifactOnGroundCommand.Response
				|| response is SellArtifactToMarketCommand.Response
				)
			{
				_bacteriaSystem.FlagToRebuild();
			}
			else if (response is ChangeTroopFormationCommand.Response formationResponse
				&& formationResponse.ParentId != formationResponse.PreviousParentId)
			{
				_bacteriaSystem.FlagToRebuild();
			}
			else if (response is ChangeCommanderInternalStateCommand.Response commanderStateResponse
				&& (commanderStateResponse.InternalState == Common.Gamestate.Commander.CommanderInternalState.Dead || commanderStateResponse.PreviousState == Common.Gamestate.Commander.CommanderInternalState.Dead))
			{
				_bacteriaSystem.FlagToRebuild();
			}
			else if (response is EnableMapEntityCommand.Response enableMapEntityResponse)
			{
				// The entity is read from the facade after the change, so a missing entity flags
				// nothing.
				var mapEntity = _adventureFacade.MapEntities.Get(enableMapEntityResponse.MapEntityId);
				CheckMapEntityAndFlag(mapEntity);
			}
			else if (response is CreateAdventureMapEntityCommand.Response createMapEntityResponse)
			{
				var mapEntity = _adventureFacade.MapEntities.Get(createMapEntityResponse.State.Id);
				CheckMapEntityAndFlag(mapEntity);
			}			
			else if (response is DisableMapEntityCommand.Response disableMapEntityResponse)
			{
				var mapEntity = _adventureFacade.MapEntities.Get(disableMapEntityResponse.MapEntityId);
				CheckMapEntityAndFlag(mapEntity);
			}
			else if (response is DestroyMapEntityCommand.Response destroyMapEntityResponse)
			{
				// The destroyed entity can no longer be looked up, so the response's own flags
				// decide whether it mattered.
				if (destroyMapEntityResponse.WasVisibleInGame && (destroyMapEntityResponse.HadBacterias || destroyMapEntityResponse.HadModifiers))
				{
					_bacteriaSystem.FlagToRebuild();
				}
			}

			// Runs for every response, including those that only flagged a rebuild, so for example
			// an added troop both flags a rebuild and raises a troop-added event.
			ProcessBacteriaEvents(response);

			if (_bacteriaSystem.ChangeSet.IsDirty)
			{
				ProcessAllChanges();
			}
		}

		/// <summary>
		/// Flags a rebuild only for a visible entity that carries at least one bacteria or
		/// modifier; null lists count as empty.
		/// </summary>
		private void CheckMapEntityAndFlag(IMapEntity mapEntity)
		{
			if (mapEntity != null)
			{
				if (mapEntity.IsVisibleInGame && ((mapEntity.Bacterias?.Count > 0) || (mapEntity.BacteriaModifiers?.Count > 0)))
				{
					_bacteriaSystem.FlagToRebuild();
				}
			}
		}

		private void ProcessBacteriaEvents(ICommandResponse r)
		{
			if (r is Common.Adventure.EndAdventureTurnCommand.Response endTurnResponse)
			{
				// Events go out in a fixed order: new chapter, then new round, then new turn.
				if (endTurnResponse.IsNewChapter)
				{
					SendEvent(BacteriaAdventureEventType.AdventureNewChapter, null);
				}
				if (endTurnResponse.IsNewRound)
				{
					SendEvent(BacteriaAdventureEventType.AdventureNewRound, null);
				}

				// when a battle occurs the turn does still change, however a winner/loser might be in charge of the team.
				var allNonNeutral = true;
				// If any team in the new turn is neutral, no new-turn event is sent; with an empty
				// team list the flag stays true and the event is sent.
				foreach (var t in endTurnResponse.NewTurn.Teams)
				{
					var team = _adventureFacade.Teams.Get(t.TeamId);
					if (team.GetIsNeutral())
					{
						allNonNeutral = false;
					}
				}
				if (allNonNeutral)
				{
					SendEvent(BacteriaAdventureEventType.AdventureNewTurn, endTurnResponse.NewTurn);
				}
				return;
			}
			else if (r is Common.Battle.FinalizeBattleCommand.Response finalizeBattleResponse)
			{
				// The payload is a two-element array with the winner first and the loser second.
				SendEvent(BacteriaAdventureEventType.AdventureBattleFinalized, new int[] { finalizeBattleResponse.WinningCommanderId, finalizeBattleResponse.LosingCommanderId });
				return;
			}
			else if (r is Common.Adventure.AddTroopCommand.Response addTroopResponse)
			{
				SendEvent(BacteriaAdventureEventType.AdventureTroopAdded, addTroopResponse);
				return;
			}
			else if (r is Common.Adventure.ChangeTroopFormationCommand.Response changeTroopFormationResponse
				&& changeTroopFormationResponse.ParentId != changeTroopFormationResponse.PreviousParentId)
			{
				SendEvent(BacteriaAdventureEventType.AdventureTroopMoved, new AdventureTroopMovedPayload()
				{
					TroopId = changeTroopFormationResponse.TroopId
				});
				return;
			}
			else if (r is Common.Adventure.SwapTroopsCommand.Response swapTroopsResponse)
			{
				SendEvent(BacteriaAdventureEventType.AdventureTroopMoved, new AdventureTroopMovedPayload()
				{
					TroopId = swapTroopsResponse.TroopId1
				});
				SendEvent(BacteriaAdventureEventType.AdventureTroopMoved, new AdventureTroopMovedPayload()
				{
					TroopId = swapTroopsResponse.TroopId2
				});
				return;
			}
			else if (r is Common.Adventure.SwapAllTroopsCommand.Response swapAllTroopsResponse)
			{
				// The troops are read after the swap, so each commander's current troops each get
				// their own event.
				foreach (var troop in _adventureFacade.Troops.GetForCommander(swapAllTroopsResponse.Commander1Id))
				{
					SendEvent(BacteriaAdventureEventType.AdventureTroopMoved, new AdventureTroopMovedPayload()
					{
						TroopId = troop.Id
					});
				}
				foreach (var troop in _adventureFacade.Troops.GetForCommander(swapAllTroopsResponse.Commander2Id))
				{
					SendEvent(BacteriaAdventureEventType.AdventureTroopMoved, new AdventureTroopMovedPayload()
					{
						TroopId = troop.Id
					});
				}
				return;
			}
			else if (r is Common.Adventure.GiveArtifactCommand.Response giveArtifactResponse)
			{
				// A null change list sends no event.
				if (giveArtifactResponse.Changes != null)
				{
					foreach (var change in giveArtifactResponse.Changes)
					{
						SendEvent(BacteriaAdventureEventType.AdventureArtifactChangeOwner, new AdventureArtifactChangeOwnerPayload()
						{
							ArtifactId = change.artifactId
						});
					}
				}
				return;
			}
			else if (r is Common.Adventure.PickupArtifactCommand.Response pickupResponse)
			{
				if (pickupResponse.DidChangeOwner)
				{
					SendEvent(BacteriaAdventureEventType.AdventureArtifactChangeOwner, new AdventureArtifactChangeOwnerPayload()
					{
						ArtifactId = pickupResponse.ArtifactId
					});
				}
				return;
			}
			else if (r is Common.Adventure.DropArtifactOnGroundCommand.Response dropResponse)
			{
				SendEvent(BacteriaAdventureEventType.AdventureArtifactChangeOwner, new AdventureArtifactChangeOwnerPayload()
				{
					ArtifactId = dropResponse.ArtifactId
				});
				return;
			}
			else if (r is Common.Adventure.SellArtifactToMarketCommand.Response sellResponse)
			{
				SendEvent(BacteriaAdventureEventType.AdventureArtifactChangeOwner, new AdventureArtifactChangeOwnerPayload()
				{
					ArtifactId = sellResponse.Artifact
				});
				return;
			}
		}

		private void SendEvent(BacteriaAdventureEventType type, object args)
		{
			// Every node receives the same change set, so the changes from all nodes for one event
			// are processed together before the next event is sent.
			for (var i = 0; i < _bacteriaSystem.AllNodes.Count; i++)
			{
				_bacteriaSystem.AllNodes[i].OnBacteriaAdventureEvent(type, args, _bacteriaSystem.ChangeSet);
			}
			if (_bacteriaSystem.ChangeSet.IsDirty)
			{
				ProcessAllChanges();
			}
		}

		private void ProcessAllChanges()
		{
			// Clearing before sending the requests means anything added to the change set while
			// they are processed stays for a later pass instead of being discarded.
			var requests = _bacteriaSystem.ChangeSet.ConvertToRequests();
			_bacteriaSystem.ChangeSet.Clear();
			for (var i = 0; i < requests.Count; i++)
			{
				_commandProcessor.ProcessServerRequest(requests[i]);
			}
		}
	}
}

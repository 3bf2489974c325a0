/*
 * Declares what a human player's adventure controller exposes to other code: settable callbacks
 * for denied moves and interactions, destinations, trades and cursor tile picks. It also exposes a
 * state machine with movement state and operations for tile lookup, click effects, fast-forwarding
 * commanders and marking commander interactions.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
	public interface IHumanAdventureControllerFacade
	{
		/// <summary>
		/// These callbacks are settable delegate properties, so assigning with = replaces every
		/// existing handler; use += to add one alongside others.
		/// </summary>
		public Action<OnDeniedEntityInteractionPayload> OnDeniedEntityInteraction { get; set; }
		public Action<DeniedMoveReason> OnDeniedMove { get; set; }
		public Action<int> OnDestinationSet { get; set; }
		public Action<TradeInitiatedPayload> OnTradeInitiated { get; set; }
		public Action<Vector2Int?> OnCursorSelectedTile { get; set; }

		public Fennelia.Utilities.StateMachine<HumanAdventureController.State> StateMachine { get; }
		public Vector2Int CurrentDestinationTile { get; set; }
		public bool CanUseScreenInput { get; }
		public HumanAdventureController.MovementReason Reason { get; set; }
		public HumanAdventureController.State NewState { get; set; }
		public Vector2Int InteractDestination { get; set; }

		public void GetConnectedTiles(Vector2Int tilePos, List<Vector2Int> tiles,
			out IMapEntity mapEntityAtPosition, out ICommanderState commanderAtPosition);

		/// <summary>
		/// Default interface method that forwards to the full overload and discards the entity and
		/// commander outputs. Implementers inherit it, but it can only be called through a
		/// reference typed as this interface.
		/// </summary>
		public void GetConnectedTiles(Vector2Int tilePos, List<Vector2Int> tiles)
		{
			GetConnectedTiles(tilePos, tiles, out _, out _);
		}

		public void ClearDestination();
		public void PlayClickOnGroundSpecialEffect();
		public void PlayClickOnGroundSpecialEffect(Vector2 screenPos);
		public void FastForwardSelectedCommander(bool playSound);
		public void FastForwardCommander(ICommanderState commander, bool playSound);

		public void MarkInteractionStateWithCommander(ICommanderState commanderAtPoint, bool areNeighbours);
		public void MarkTradeTroopsWithCommander(ICommanderState commanderAtPoint, bool areNeighbours);
	}
}

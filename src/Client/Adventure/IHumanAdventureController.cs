/*
 * Declares the local player's adventure-map controller: enable and disable calls, callbacks for
 * denied interactions and moves, set destinations, started trades and cursor tile picks, flags for
 * whether the turn can end and whether interaction is possible, and cycling to the next idle
 * commander or town. IInputReporter supplies the pointer position as Point.
 */
using System;
using SongsOfConquest.Client.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
	public interface IHumanAdventureController : IInputReporter
	{
		void EnableController();
		void DisableController();
		Action<OnDeniedEntityInteractionPayload> OnDeniedEntityInteraction { get; set; }
		Action<DeniedMoveReason> OnDeniedMove { get; set; }
		Action<int> OnDestinationSet { get; set; }
		Action<TradeInitiatedPayload> OnTradeInitiated { get; set; }
		/// <summary>
		/// The payload is a nullable Vector2Int, so listeners must handle a call that carries no
		/// tile.
		/// </summary>
		Action<Vector2Int?> OnCursorSelectedTile { get; set; }
		bool CanEndTurn { get; }
		bool CanInteract { get; }

		void TrySelectNextIdleCommander();
		void TrySelectNextTown();
	}

	public interface IInputReporter
	{
		Vector2 Point { get; }
	}
}

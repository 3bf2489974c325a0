/*
 * Signals troop steps and troop deaths by id and tile. The interface offers a callback only for
 * steps, and that callback reuses the commander StepPayload.
 */
using SongsOfConquest.Client.Adventure.Commander;
using UnityEngine;
using System;

namespace SongsOfConquest.Client.Battle
{
	public interface IBattleTroopMovementDetector
	{
		void SignalTroopDead(int id, Vector2Int position);
		void SignalTroopStepped(int id, Vector2Int from, Vector2Int to);
		Action<StepPayload> OnTroopStepped { get; set; }
	}
}

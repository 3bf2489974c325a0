/*
 * Declares a commander step signal and a settable callback that receives StepPayload, which holds
 * an id with its from and to tiles; battle troop steps reuse the same payload.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Commander
{
	public interface ICommanderMovementDetector
	{
		void SignalCommanderStepped(int id, Vector2Int from, Vector2Int to);
		Action<StepPayload> OnCommanderStepped { get; set; }
	}

	public struct StepPayload
	{
		public int id;
		public Vector2Int from;
		public Vector2Int to;
	}
}

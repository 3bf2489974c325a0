using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
	public interface ICommanderAiState
	{
		IAiRoleState Role { get; }
		List<Vector2Int> MoveToPointReachedPositions { get; }
		/// <summary>
		/// Id of the commander picked as a random seek-and-destroy target.
		/// </summary>
		int SeekAndDestroyRandomCommanderId { get; set; }
		/// <summary>
		/// The commander's current mood and the mood it is moving toward.
		/// </summary>
		IAiMoodState Mood { get; }
	}
}

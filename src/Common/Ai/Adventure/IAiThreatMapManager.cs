using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
	/// <summary>
	/// This interface describes the external point of reference for querying about the current threat levels in the current local neighbour
	/// </summary>
	public interface IAiThreatMapManager
	{
		/// <summary>
		/// Threat is measured from the asking team's point of view, so the same position can differ
		/// per team.
		/// </summary>
		float GetThreatValueFor(int askingTeamId, Vector2Int position);
	}
}

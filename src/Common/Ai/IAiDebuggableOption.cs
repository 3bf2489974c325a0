/*
 * What an AI debug view needs per option: sort order, icon, name, optional position, team.
 */
using UnityEngine;

namespace SongsOfConquest.Common.Ai
{
	public interface IAiDebuggableOption
	{
		int Sorting { get; }
		byte Icon { get; }
		string Name { get; }
		Vector2Int? Position { get; }
		int TeamId { get; }
	}
}

/*
 * Declares the write side of a commander's map view: placing it by world or tile position,
 * recording its last movement path and view state, playing animations, posting sounds and setting
 * sound switches, and selecting or deselecting it. ICommanderViewLookup in the same namespace
 * exposes the matching reads, such as TilePosition, LastMovementPath and LatestViewState.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.View.Animation;
using Fennelia.Selection;
using Fennelia.Pathfinding;
using Fennelia.Sound;
using Fennelia.Utilities;
using UnityEngine;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Client.Adventure.Commander
{
	public interface ICommanderViewController : IOutlineable
	{
		string AudioIdentifier { get; }

		ISpriteAnimator Animator { get; }
		bool IsVisible { get; }
		void SetWorldPosition(Vector3 worldPosition, Vector3 lookDirection, bool updateDirection);
		void SetTilePosition(Vector2Int tilePosition, bool updateDirection);
		/// <summary>
		/// The path is an array of pathfinding nodes, the same type the lookup returns as
		/// LastMovementPath.
		/// </summary>
		void SetLastMovementPath(PathNode[] path);
		void PlayAnimation(string animationName);
		void SetLatestViewState(CommanderViewStateType latestViewState);
		IEventController PostSoundEvent(string key, GameObject gameObject);
		void SetSwitch(string groupName, string switchValue, GameObject gameObject);
		void SetAsIdle();
		void Select();
		void Deselect();
	}
}

/*
 * Idle state. On entry it snaps the commander to the last point of the last movement path if its
 * tile differs, then plays the Idle animation.
 */
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.Adventure.Commander {
	public class IdleCommanderViewState : AbstractCommanderViewState {
		public const string AnimationName = "Idle";

		readonly ICommanderViewController _controller;
		readonly ICommanderViewLookup _viewLookup;

		public override CommanderViewStateType StateToHandle => CommanderViewStateType.Idle;

		public IdleCommanderViewState(ICommanderViewController controller, ICommanderViewLookup viewLookup) {
			_controller = controller;
			_viewLookup = viewLookup;
		}

		public override void HandleEnter() {
			// A null or empty path skips the snap, and the state only plays the animation.
			if (_viewLookup.LastMovementPath != null && _viewLookup.LastMovementPath.Length > 0) {
				// Only the final point matters; a path ending at (5,2) puts the commander on tile
				// (5,2).
				Vector2Int endPosition = _viewLookup.LastMovementPath.Last().point.ToVector2Int();
				if (_viewLookup.TilePosition != endPosition) {
					_controller.SetTilePosition(endPosition, false);
				}
			}

			_controller.PlayAnimation(AnimationName);
		}
	}
}

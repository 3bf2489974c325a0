/*
 * Holds gamepad tile info as a settable mode, tile position and screen position; Hidden is the
 * first mode and therefore the default.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Battle.View
{
	public interface IBattleGamepadTileInfo
	{
		BattleGamepadTileInfoMode Mode { get; set; }
		Vector2Int TilePosition { get; set; }
		Vector2 ScreenPosition { get; set; }
	}

	public enum BattleGamepadTileInfoMode
	{
		Hidden,
		Inspect,
		Move,
		InspectOrCantAttack,
		InspectOrAttack
	}
}

/*
 * Shows a hover or static tooltip for a tile position and has a single HideTileTooltip call that
 * takes no tile.
 */
using Fennelia.Cartography;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Map
{
	public interface IAdventureTooltipManager
	{
		void ShowHoverTooltipForTile(Vector2Int tilePos);
		void ShowStaticTooltipForTile(Vector2Int tilePos);
		void HideTileTooltip();
	}
}

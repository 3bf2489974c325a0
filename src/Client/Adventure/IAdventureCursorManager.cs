/*
 * Gives the adventure cursor the destination tile, the hovered tile and whether the destination is
 * reachable, and switches its state.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public interface IAdventureCursorManager
    {
        void SetCurrentTile(Vector2Int currentDestinationTile, Vector2Int currentHoverTile, bool canReach);
        void SetState(AdventureCursorManager.State state);
    }
}

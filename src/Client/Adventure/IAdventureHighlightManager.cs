/*
 * Updates tile highlighting from the current tile, UI hover and reachability, switches highlight
 * state, and is told when a commander moves.
 */
using SongsOfConquest.Client.Adventure;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public interface IAdventureHighlightManager
    {
        void SetCurrentTile(Vector2Int currentTile, bool isCurrentlyOverUI, bool canReach);
        void SetState(AdventureHighlightManager.State state);
        void SetCommanderIsMoving();
    }
}

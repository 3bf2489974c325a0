/*
 * Path preview control: current tile and UI hover, a state, and notice of a commander moving with
 * separate movement and interaction destinations.
 */
using SongsOfConquest.Client.Adventure;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public interface IAdventurePathManager
    {
        void SetCurrentTile(Vector2Int currentTile, bool isOverUI);
        void SetState(AdventurePathManager.State state);
        void SetCommanderIsMoving(Vector2Int movementDestination, Vector2Int interactDestination);
    }
}

/*
 * Drives the adventure grid overlay: it takes the current tile and a UI-hover flag, sets or clears
 * the movement range, and checks and reports whether the cursor is in range.
 */
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public interface IAdventureGridManager
    {
        void SetCurrentTile(Vector2Int currentTile, bool isCurrentlyOverUI);
        void SetState(AdventureGridManager.State state);
        void SetMovementRange();
        void ClearMovementRange();
        void CheckCursorInRange();
        bool CursorInRange { get; }
    }
}

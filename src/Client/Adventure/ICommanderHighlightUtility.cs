/*
 * Sets or clears per-commander outline colours and selection markers by commander id, with
 * clear-all variants for both.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public interface ICommanderHighlightUtility
    {
        void SetOutline(int commanderId, Color outlineColor);
        void ClearOutline(int commanderId);
        void ClearOutlines();
        void SetSelectionMarker(int commanderId);
        void ClearSelectionMarkers();
    }
}

/*
 * Sets and clears outlines and selection markers on map entities, by id or all at once.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
	public interface IMapEntityHighlightUtility
	{
		void SetOutline(int mapEntityId, Color outlineColor);
		void ClearOutline(int mapEntityId);
		void ClearOutlines();
		void SetSelectionMarkers(int mapEntityId);
		void ClearSelectionMarkers();
	}
}

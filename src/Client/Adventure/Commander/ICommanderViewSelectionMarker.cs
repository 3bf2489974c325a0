/*
 * Sets or clears a commander's selection marker; hasMovesLeft defaults to false.
 */
namespace SongsOfConquest.Client.Adventure.Commander
{
	public interface ICommanderViewSelectionMarker
	{
		void SetSelected(bool hasMovesLeft = false);
		void ClearSelection();
	}
}

/*
 * Holds the player-preferences key that SetMap reads to restore the previously selected lobby map.
 */
namespace SongsOfConquest.Common.Lobby
{
    public abstract class LobbyConstants
    {
        public const string PreviouslySelectedMapPlayerPrefsKey = "adventure.lobby.map";
    }
}

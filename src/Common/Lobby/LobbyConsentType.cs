/*
 * The four kinds of consent request: joining, user-generated content, a specific map, or switching
 * crossplay realm.
 */
namespace SongsOfConquest.Common.Lobby
{
	public enum LobbyConsentType
	{
		AskToJoin,
		AskToUseUGC,
		AskToPlayASpecificMap,
		AskToSwitchCrossplayRealm
	}
}

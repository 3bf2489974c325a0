/*
 * Result of a lobby consent request. Success is 0, and so the default value, followed by denial,
 * an unknown failure and four specific refusals.
 */
namespace SongsOfConquest.Common.Lobby
{
	public enum LobbyConsentResponseType
	{
		Success,
		Denied,
		UnknownFailure,
		JoiningPlayerIsBlocked,
		JoiningPlayerIsDRMFree,
		JoiningPlayerRequiresDRM,
		MapCreatorIsBlocked
	}
}

/*
 * The localization key is a fixed prefix plus the enum member's name, so renaming a member changes
 * its key.
 */
namespace SongsOfConquest.Common.Lobby
{
    public static class LobbyConsentResponseTypeExtensions
    {
        public static string GetLocalizationKey(this LobbyConsentResponseType consentResponseType)
        {
            return $"Networking/LobbyConsentResponseType/{consentResponseType}";
        }
    }
}

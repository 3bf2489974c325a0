/*
 * Picks which side an aura reaches. Allies is an alias of Friends.
 */
namespace SongsOfConquest.Server.Bacterias.Utilities
{
    public enum AuraRecipients
    {
        Friends,
        Enemies,
        All,
        Allies = Friends,
    }
}

/*
 * Commander classes numbered implicitly from Erudite at 0, so reordering changes their numbers.
 */
namespace SongsOfConquest.Common
{
    public enum CommanderClassType
    {
        Erudite,
        Commander,
        Warden,
        Reaver,
        Magi,
        Chosen,
        Freeblade,
        Tinkersmith,
        Mercenary,
        Raider,
        Seer,
        Awakened,
    }
}

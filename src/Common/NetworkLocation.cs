/*
 * Session kinds: none, online, hotseat, player against AI, or AI against AI.
 */
namespace SongsOfConquest.Common
{
    public enum NetworkLocation
    {
        None = 0,
        Online = 1,
        Hotseat = 2,
        VSAI = 3,
        AIVSAI = 4,
    }
}

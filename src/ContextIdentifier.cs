/*
 * Which game context applies: adventure or battle, with Unknown as zero.
 */
namespace SongsOfConquest
{
    public enum ContextIdentifier
    {
        Unknown = 0,
        Adventure,
        Battle,
    }
}

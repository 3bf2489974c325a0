/*
 * Unit usage: normal, special or summoned.
 */
namespace SongsOfConquest.Common
{
    public enum UnitUsage
    {
        Normal,
        Special,
        Summoned
    }
}

/*
 * Preset map sizes; each member's integer value is set explicitly rather than running in sequence.
 */
namespace SongsOfConquest.Common.Map
{
    public enum MapSize
    {
        Small = 45,
        Medium = 65,
        Large = 125,
        Extra_Large = 155,
        Huge = 255
    }
}

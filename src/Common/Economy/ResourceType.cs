/*
 * Lists resource kinds, numbered implicitly in declaration order with Gold as 0.
 */
namespace SongsOfConquest.Common.Economy
{
    public enum ResourceType
    {
        Gold,
        Wood,
        Stone,
        AncientAmber,
        Glimmerweave,
        CelestialOre
    }
}

/*
 * Terrain ground kinds, numbered implicitly from zero in declaration order.
 */
namespace SongsOfConquest.Common.Map
{
    public enum MapGroundType
    {
        Grass,
        Sand,
        Dirt,
        Water
    }
}

/*
 * Names effects for applying a stamp; SameAsPrimed shares Destruction's value, 1.
 */
namespace SongsOfConquest.Common
{
    public enum ApplyStampEffect
    {
        None = 0,
        Destruction = 1,
        SimpleSpawn = 2,
        MagicSpawn = 3,
        SmallSmoke = 4,
        DiffuseSmoke = 5,
        LothMagic = 6,
        SameAsPrimed = Destruction,
    }
}

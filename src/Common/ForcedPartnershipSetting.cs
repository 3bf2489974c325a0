/*
 * Either no forced partnership at -1 or one of eight partnership slots, 0 to 7, backed by int.
 */
namespace SongsOfConquest.Common
{
    public enum ForcedPartnershipSetting : int
    {
        NotForced = -1,
        Partnership0 = 0,
        Partnership1 = 1,
        Partnership2 = 2,
        Partnership3 = 3,
        Partnership4 = 4,
        Partnership5 = 5,
        Partnership6 = 6,
        Partnership7 = 7,
    }
}

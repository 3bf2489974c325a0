
/*
 * Two states, Enabled at 0 and so the default, and Disabled.
 */
namespace SongsOfConquest.Common
{
    public enum ComponentStatusType
    {
        Enabled = 0,
        Disabled,
    }
}

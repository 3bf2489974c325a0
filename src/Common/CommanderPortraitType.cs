/*
 * Portrait variants: Default at 0, the value of an uninitialised field, and Scared at 10.
 */
namespace SongsOfConquest.Common
{
    public enum CommanderPortraitType
    {
        Default = 0,
        Scared = 10,
    }
}

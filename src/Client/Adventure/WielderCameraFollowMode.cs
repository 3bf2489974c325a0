/*
 * Wielder camera follow options: gamepad only, always, or never.
 */
namespace SongsOfConquest.Client.Adventure
{
    public enum WielderCameraFollowMode
    {
        FollowOnlyWithGamepad,
        AlwaysFollow,
        DoNotFollow
    }
}

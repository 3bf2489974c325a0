/*
 * Commander events that can carry custom audio, from Select to Revive.
 */
namespace SongsOfConquest.Common
{
    public enum CommanderCustomAudio
    {
        Select,
        Deselect,
        Death,
        Store,
        Eject,
        Trade,
        Spawn,
        Revive,
    }
}

/*
 * Distinguishes automatic from manual commander spawn points, as queried through the server level
 * facade.
 */
namespace SongsOfConquest.Server
{
    public enum CommanderSpawnPointType
    {
        Automatic,
        Manual
    }
}

/*
 * Top-level game mode, where None is an alias of Undefined and both are 0.
 */
namespace SongsOfConquest.Common.Game
{
    public enum GameMode
    {
        Undefined,
        Battle,
        Adventure,
        None = Undefined,
    }
}

/*
 * Battle modes spaced by tens from Adventure at 0, with Battle_Legacy at 100.
 */
namespace SongsOfConquest.Common
{
    public enum BattleMode
    {
        Adventure = 0, 
        Battle_vs_Online = 10,
        Battle_vs_AI = 20,
        Battle_vs_Friend = 30,
        Battle_vs_Hotseat = 40,
        Battle_Legacy = 100,
    }
}

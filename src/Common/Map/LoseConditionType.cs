/*
 * Defeat rules selectable for a map, numbered explicitly from zero.
 */
namespace SongsOfConquest.Common.Map
{
    public enum LoseConditionType
    {
        Default = 0,
        AllWieldersAndTownsGone = 1,
        CommanderCantDie = 2,
        WinBeforeRound = 3,
        Trigger = 4,
    }
}

/*
 * How an objective's progress is shown: nothing, counts, a percentage or a name parameter.
 */
namespace SongsOfConquest.Common.Objectives
{
    public enum ObjectiveProgressType
    {
        None = 0,
        Numbers = 1,
        Percentage = 2,
        NameParam = 3
    }
}

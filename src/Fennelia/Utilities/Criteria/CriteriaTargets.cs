/*
 * Criteria enums: targets, comparison operators, And/Or, variable owner types and variable
 * operations Set, Add and Subtract.
 */
namespace Fennelia.Utilities.Criteria
{
    public enum Targets
    {
        Team = 0,
        Wielder = 1,
        MapEntity = 3,
        Global = 4,

        /// <summary>
        /// Hidden from the level editor, with value 255.
        /// </summary>
        [SongsOfConquest.LevelEditorHide]
        Test = 255
    }

    public enum Comparisons
    {
        Equals = 0,
        NotEqual = 1,
        Greater = 2,
        GreaterOrEqual = 3,
        Less = 4,
        LessOrEqual = 5
    }

    public enum LogicalOperators
    {
        And = 0,
        Or = 1
    }

    public enum GameCriteriaVariableType
    {
        Team,
        Wielder,
    }

    public enum GameCriteriaVariableOperator
    {
        Set,
        Add,
        Subtract
    }
}

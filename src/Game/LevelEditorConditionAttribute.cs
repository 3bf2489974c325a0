using System;

namespace SongsOfConquest
{
    /// <summary>
    /// A level editor condition on another member of the same object: it holds while that
    /// member's value equals the expected value (true when none is given).
    /// </summary>
    public abstract class LevelEditorConditionAttribute : Attribute
    {
        public string MemberName { get; }
        public object ExpectedValue { get; }

        protected LevelEditorConditionAttribute(string memberName, object expectedValue)
        {
            MemberName = memberName;
            ExpectedValue = expectedValue ?? true;
        }
    }
}

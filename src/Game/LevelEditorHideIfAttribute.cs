using System;

namespace SongsOfConquest
{
    /// <summary>
    /// Hides a field in the level editor while the named member has the given value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class LevelEditorHideIfAttribute : LevelEditorConditionAttribute
    {
        public LevelEditorHideIfAttribute(string memberName, object expectedValue = null)
            : base(memberName, expectedValue)
        {
        }
    }
}

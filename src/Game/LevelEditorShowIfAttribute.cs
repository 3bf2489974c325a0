using System;

namespace SongsOfConquest
{
    /// <summary>
    /// Shows a field in the level editor only while the named member has the given value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class LevelEditorShowIfAttribute : LevelEditorConditionAttribute
    {
        public LevelEditorShowIfAttribute(string memberName, object expectedValue = null)
            : base(memberName, expectedValue)
        {
        }
    }
}

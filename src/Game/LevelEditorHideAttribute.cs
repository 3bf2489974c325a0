using System;

namespace SongsOfConquest
{
    /// <summary>
    /// Keeps a field out of the level editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class LevelEditorHideAttribute : Attribute
    {
    }
}
